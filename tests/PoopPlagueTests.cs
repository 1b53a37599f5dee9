/*
 * Drives single PoopPlague instances through their timers and client RPCs, then checks the sounds,
 * explosions, piles, particle bursts and HUD status they produce. Each test spawns a plague on me,
 * friend or giant with SpawnOn. It forces an event by zeroing one of the plague's countdown fields
 * and then calls Game.Frame or Game.Run. Assertions read shared statics such as
 * PoopPlague.plagues, Landmine.explosions and PlagueStatus, so the expected counts add up across
 * the steps of a test.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace PlaguesOfDoom.Tests
{
    public class PoopPlagueTests : GameTest
    {
        /// <summary>
        /// Spawns through Plugin.SpawnPoopPlague, with the monster flag taken from the victim's
        /// type, lets one frame pass, then takes the newest entry in PoopPlague.plagues.
        /// </summary>
        static PoopPlague SpawnOn(Component victim)
        {
            Plugin.SpawnPoopPlague(victim.transform.position, victim is EnemyAI);
            Game.Frame();
            return PoopPlague.plagues.Last();
        }

        /// <summary>
        /// Finds dropped piles by their instantiated name, searching every Transform in the scene.
        /// </summary>
        static GameObject[] Piles() => Object.FindObjectsOfType<Transform>().Where(t => t.name == "poopPile(Clone)").Select(t => t.gameObject).ToArray();

        [Fact]
        public void Farts_play_a_sound_make_the_victim_drunker_and_explode_past_56_s_off_the_ladder()
        {
            PoopPlague plague = SpawnOn(me);

            plague.secondsToFart = 0f;
            Game.Frame();
            // A fart at severity 0 adds 0.14 drunkness and one sound, but no explosion.
            Assert.Equal(0.14f, me.drunkness, 4);
            Assert.Equal(1, plague.fartnoises.Sum(f => f.played));
            Assert.Empty(Landmine.explosions);

            // 60 is past the 56 threshold, so the next fart explodes; that single fart adds two
            // entries to Landmine.explosions.
            plague.infectionSeverity = 60f;
            plague.secondsToFart = 0f;
            Game.Frame();
            Assert.Equal(2, Landmine.explosions.Count);

            // On a ladder the fart still sounds, for a third play, but adds no explosion.
            me.isClimbingLadder = true;
            plague.secondsToFart = 0f;
            Game.Frame();
            Assert.Equal(2, Landmine.explosions.Count);
            Assert.Equal(3, plague.fartnoises.Sum(f => f.played));
        }

        [Fact]
        public void A_chain_shows_the_burst_at_the_monsters_size_then_hides_it_and_the_next_is_no_bigger()
        {
            PoopPlague plague = SpawnOn(giant);
            float size = PoopPlague.MeasureMonsterScale(giant);

            for (int chain = 0; chain < 2; chain++)
            {
                // Zeroing the chain timer starts a chain on the next frame; resetting it to 1000
                // keeps a second chain from starting during the 40 s run.
                plague.secondsToFartChain = 0f;
                Game.Frame();
                plague.secondsToFartChain = 1000f;
                Assert.True(plague.poopBurstParticles.activeInHierarchy);
                // The burst matches the giant's measured size on both passes, so a second chain
                // doesn't scale it further.
                Assert.Equal(size, plague.poopBurstParticles.transform.localScale.x, 4);
                Game.Run(40f);
                Assert.False(plague.poopBurstParticles.activeInHierarchy);
            }
            Assert.Equal(2, plague.fartLaunchNoise.played);
        }

        [Fact]
        public void A_dropping_places_a_pile_that_is_gone_after_120_s()
        {
            PoopPlague plague = SpawnOn(me);

            plague.secondsToPoop = 0f;
            Game.Frame();
            GameObject pile = Assert.Single(Piles());
            Assert.Equal(1, plague.poopNoise.played);
            // The pile must survive 119.9 s and be gone by 120.1 s.
            Game.Run(119.9f);
            Assert.True(pile != null);
            Game.Run(0.2f);
            Assert.True(pile == null);
        }

        [Fact]
        public void The_victims_client_gets_severity_stage_and_names_and_death_ends_it()
        {
            // A plague on another player must not mark the local player infected.
            SpawnOn(friend);
            Game.Run(0.5f);
            Assert.False(PlagueStatus.IsLocalPlayerInfected);

            PoopPlague plague = SpawnOn(me);
            plague.infectionSeverity = 130f;
            Game.Run(0.3f);
            Assert.True(PlagueStatus.IsLocalPlayerInfected);
            // Severity 130 lies in stage index 2 (128 to 231.9, see StageFor), which is displayed
            // as STAGE 3; the severity range allows for growth over the 0.3 s run.
            Assert.Equal("Diarrhea Diabolica", PlagueStatus.VirusName);
            Assert.Equal("STAGE 3 - MICROBIOME COLONIZED", PlagueStatus.CurrentStageName);
            Assert.InRange(PlagueStatus.Severity, 130f, 130.3f);

            // Death clears the HUD status and destroys the plague within one frame.
            me.isPlayerDead = true;
            Game.Frame();
            Assert.False(PlagueStatus.IsLocalPlayerInfected);
            Assert.True(plague == null);
        }

        [Fact]
        public void Client_rpc_arguments_arrive_as_sent()
        {
            PoopPlague plague = SpawnOn(giant);
            var at = new Vector3(1.5f, -2.25f, 3.125f);
            var rotation = new Quaternion { x = 0.1f, y = 0.2f, z = 0.3f, w = 0.9f };

            // Each RPC is called directly, as if received, and the asserts below check that its
            // arguments took effect.
            plague.FartPlayerClientRpc(me.NetworkObjectId, at, 2, true);
            plague.InfectionSyncClientRpc(me.NetworkObjectId, 123.5f);
            plague.PoopMonsterClientRpc(at, rotation);
            // The host's knockback decision holds on a client, whose own severity stays 0.
            plague.FartMonsterClientRpc(at, at, 1, true);

            Assert.Equal(0.14f, me.drunkness, 4);
            Assert.Equal(1, plague.fartnoises[2].played);
            // Every explosion from these calls is compared by position, in order.
            Assert.Equal(new[] { at, new Vector3(0f, -0.1f, 0f), at, at }, Landmine.explosions.Select(e => e.position));
            Assert.Equal(1, plague.fartnoises[1].played);
            Assert.Equal(123.5f, PlagueStatus.Severity);
            Transform pile = Assert.Single(Piles()).transform;
            Assert.Equal(at, pile.position);
            Assert.Equal(rotation, pile.rotation);
        }

        [Fact]
        public void DestroySelfServerRpc_removes_the_plague_on_the_host()
        {
            PoopPlague plague = SpawnOn(me);

            // The plague is checked as gone without any frame passing.
            plague.DestroySelfServerRpc();

            Assert.True(plague == null);
        }
    }
}
