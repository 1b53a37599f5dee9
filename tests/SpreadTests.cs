/*
 * Covers three ways the poop and magnet plagues spread: an hourly roll that infects monsters,
 * contact between an infected monster and a player, and a player taking damage near an infected
 * monster. The roll is driven through TimeOfDay.OnHourChanged, contact through the monster's
 * OnCollideWithPlayer, and damage through DamagePlayerClientRpc. A frame passes before plague
 * lists are read. The infection chances are Plugin config entries, set to 100 or 0 so each roll's
 * outcome is fixed.
 */
using System.Linq;
using StandIn;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace PlaguesOfDoom.Tests
{
    public class HourlyRollTests : GameTest
    {
        /// <summary>
        /// Fires the first TimeOfDay's hour change and lets a frame pass for any spawned plague.
        /// </summary>
        static void Hour()
        {
            Object.FindObjectsOfType<TimeOfDay>()[0].OnHourChanged(1);
            Game.Frame();
        }

        [Fact]
        public void At_100_each_hour_infects_a_monster_not_yet_carrying_the_plague_and_no_player()
        {
            Plugin.poopInfectionChance.Value = 100f;
            Plugin.magnetInfectionChance.Value = 100f;

            // After one hour each plague type has exactly one monster victim.
            Hour();
            Assert.NotNull(PoopPlague.plagues.Single().enemyVictim);
            Assert.NotNull(CarPlague.plagues.Single().enemyVictim);
            Hour();
            Hour();

            // Three hours with two monsters still leave two plagues per type, so the third hour
            // finds no uninfected monster. Sorting on the Giant name puts small first, whatever
            // the spawn order.
            Assert.Equal(new[] { small, giant }, PoopPlague.plagues.Select(p => p.enemyVictim).OrderBy(e => e.name == "Giant"));
            Assert.Equal(new[] { small, giant }, CarPlague.plagues.Select(p => p.enemyVictim).OrderBy(e => e.name == "Giant"));
            Assert.DoesNotContain(PoopPlague.plagues, p => p.playerVictim != null);
            Assert.DoesNotContain(CarPlague.plagues, p => p.playerVictim != null);
        }

        [Fact]
        public void At_0_no_hour_infects()
        {
            Plugin.poopInfectionChance.Value = 0f;
            Plugin.magnetInfectionChance.Value = 0f;

            // Twenty rolls at 0% must spawn nothing.
            for (int i = 0; i < 20; i++)
            {
                Hour();
            }

            Assert.Empty(Object.FindObjectsOfType<PoopPlague>());
            Assert.Empty(Object.FindObjectsOfType<CarPlague>());
        }
    }

    public class ContactTests : GameTest
    {
        /// <summary>
        /// Spawns both plagues on small, then moves small away from its spawn point to x = 2.
        /// </summary>
        void InfectSmall()
        {
            Plugin.SpawnPoopPlague(small.transform.position, true);
            Plugin.SpawnMagnetPlague(small.transform.position, true);
            Game.Frame();
            small.transform.position = new Vector3(2f, 0f, 0f);
        }

        [Fact]
        public void On_the_host_an_infected_monster_infects_the_nearest_living_player_once_with_each_plague()
        {
            // friend sits 1 unit from small but is dead, so the infection must pass it over.
            friend.transform.position = new Vector3(1f, 0f, 0f);
            friend.isPlayerDead = true;
            InfectSmall();

            small.OnCollideWithPlayer(me.GetComponent<Collider>());
            Game.Frame();
            // Repeated contact, and contact from the uninfected giant, add nothing: two plagues
            // per type remain, one on small and one on me.
            small.OnCollideWithPlayer(me.GetComponent<Collider>());
            giant.OnCollideWithPlayer(me.GetComponent<Collider>());
            Game.Frame();

            Assert.Single(PoopPlague.plagues, p => p.IsRiding(me));
            Assert.Single(CarPlague.plagues, p => p.IsRiding(me));
            Assert.Equal(2, PoopPlague.plagues.Count);
            Assert.Equal(2, CarPlague.plagues.Count);
        }

        [Fact]
        public void On_a_client_contact_goes_through_the_relay_at_most_once_per_enemy_per_half_second()
        {
            RoundManager.Instance.LoadNewLevel(0, new SelectableLevel());
            InfectSmall();
            // From here the code runs as a client with no relay object set.
            NetworkManager.Singleton.IsServer = false;
            Plugin.NetRelay = null;
            // Moves the clock to 10 s before the first contact, which stamps lastRelaySent for
            // small's network id.
            Game.Run(10f - Time.time);

            small.OnCollideWithPlayer(me.GetComponent<Collider>());
            float sent = Plugin.lastRelaySent[small.NetworkObjectId];
            Game.Frame();
            Assert.Single(PoopPlague.plagues, p => p.IsRiding(me));
            Assert.Single(CarPlague.plagues, p => p.IsRiding(me));

            // A contact 0.28 s later falls inside the half-second window and leaves the stamp
            // unchanged; one at 0.58 s after the first is stamped anew.
            Game.Run(0.28f);
            small.OnCollideWithPlayer(me.GetComponent<Collider>());
            Assert.Equal(sent, Plugin.lastRelaySent[small.NetworkObjectId]);
            Game.Run(0.3f);
            small.OnCollideWithPlayer(me.GetComponent<Collider>());
            Assert.Equal(Time.time, Plugin.lastRelaySent[small.NetworkObjectId]);
            Assert.InRange(Time.time - sent, 0.5f, 0.7f);
        }
    }

    public class DamageSpreadTests : GameTest
    {
        [Fact]
        public void A_hurt_player_catches_the_plague_of_a_monster_within_the_threshold_times_its_scale()
        {
            Plugin.SpawnPoopPlague(giant.transform.position, true);
            Plugin.SpawnMagnetPlague(small.transform.position, true);
            Game.Frame();
            // The giant measures about 3.9, the small monster 0.5.
            giant.transform.position = friend.transform.position + new Vector3(3.5f, 0f, 0f);
            small.transform.position = me.transform.position + new Vector3(0.6f, 0f, 0f);

            // friend, 3.5 from the giant, falls within the threshold times 3.9, while me, 0.6 from
            // the small monster, lies beyond the threshold times 0.5.
            friend.DamagePlayerClientRpc(10, 90);
            me.DamagePlayerClientRpc(10, 90);
            Game.Frame();

            Assert.Single(PoopPlague.plagues, p => p.IsRiding(friend));
            Assert.DoesNotContain(CarPlague.plagues, p => p.IsRiding(me));

            // Two monsters carrying both plagues beside the hurt player give one copy of each.
            Plugin.SpawnPoopPlague(small.transform.position, true);
            Plugin.SpawnMagnetPlague(giant.transform.position, true);
            Game.Frame();
            small.transform.position = me.transform.position + new Vector3(0.3f, 0f, 0f);
            giant.transform.position = me.transform.position + new Vector3(-1f, 0f, 0f);
            me.DamagePlayerClientRpc(10, 90);
            Game.Frame();
            // Even with two carriers of each plague type near me, me ends up with one copy of
            // each.
            Assert.Single(PoopPlague.plagues, p => p.IsRiding(me));
            Assert.Single(CarPlague.plagues, p => p.IsRiding(me));
        }
    }
}
