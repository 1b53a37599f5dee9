/*
 * Checks what loading the plugin sets up and what a new level or new weather undoes; LoadTests
 * load it themselves, after preparing the config file or hiding the asset bundle.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LethalConfig;
using PlaguesOfDoom.src.Soul_Devourer;
using StandIn;
using Unity.Netcode;
using Xunit;
using Object = UnityEngine.Object;

namespace PlaguesOfDoom.Tests
{
    public class LoadTests : GameTest
    {
        public LoadTests() : base(load: false) { }

        /// <summary>
        /// Each pair names an On.* class and the event the plugin must subscribe to; such an event
        /// keeps its delegate in a private static field of the same name.
        /// </summary>
        static readonly (Type hooks, string name)[] Hooks =
        {
            (typeof(On.StartOfRound), "SetPlanetsWeather"), (typeof(On.RoundManager), "LoadNewLevel"),
            (typeof(On.TimeOfDay), "OnHourChanged"), (typeof(On.EnemyAI), "OnCollideWithPlayer"),
            (typeof(On.GameNetcodeStuff.PlayerControllerB), "DamagePlayerClientRpc"), (typeof(On.TetraChemicalItem), "ItemActivate"),
        };

        /// <summary>
        /// A non-null backing field means at least one hook is attached to that event.
        /// </summary>
        static bool Hooked((Type hooks, string name) hook) => hook.hooks.GetField(hook.name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) != null;

        [Fact]
        public void Awake_binds_the_settings_fills_the_menu_registers_prefabs_and_rpcs_and_hooks_the_game()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            // Only the base force is pre-set: the load must read 9 for it, keep defaults such as 5
            // and 34 for the rest and write missing keys, such as the 60 s maximum delay, back
            // into the file.
            File.WriteAllText(ConfigPath, "[Loadstone Rot]\n\nCar Attraction Base Force = 9\n");

            Game.LoadPlugin<Plugin>();

            Assert.Equal(9f, Plugin.magnetCarBaseForce.Value);
            Assert.Equal(5f, Plugin.poopInfectionChance.Value);
            Assert.Equal(34f, Plugin.magnetCarMinSpawnDelay.Value);
            Assert.Contains("Maximum Base Car Spawn Delay = 60", File.ReadAllText(ConfigPath));
            // The menu keeps items in the order added, so this also checks the order of
            // registration; the infection chance name is expected twice.
            Assert.Equal(new[]
            {
                "Enemy Infection Chance", "Enemy Infection Chance", "Minimum Base Car Spawn Delay", "Maximum Base Car Spawn Delay",
                "Car Attraction Base Force", "Spawn X", "Spawn Y", "Spawn Z", "Spawn Diarrhea Diabolica", "Spawn Loadstone Rot", "My Coordinates",
            }, LethalConfigManager.items.Select(i => i.Name));
            Assert.Equal(new[] { "FartPlague", "MagnetPlague", "bcs_PlagueNetRelay" }, NetworkManager.Singleton.NetworkPrefabs.Select(p => p.name));
            Assert.Equal(9, NetworkManager.__rpc_func_table.Count);
            Assert.All(Hooks, hook => Assert.True(Hooked(hook)));
        }

        [Fact]
        public void A_missing_bundle_logs_the_error_and_the_hooks_still_work()
        {
            // The asset bundle sits beside the plugin's assembly; moving it aside makes the load
            // fail to find it.
            string bundle = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "bcs_plaguesofdoom");
            var log = new StringWriter();
            TextWriter stdout = Console.Out;
            File.Move(bundle, bundle + ".away");
            // Debug writes to standard output here, so capturing Console.Out captures the plugin's
            // log.
            Console.SetOut(log);
            try
            {
                Game.LoadPlugin<Plugin>();
            }
            finally
            {
                // Restored in finally so a throwing load cannot leave the bundle missing or output
                // captured for later tests.
                Console.SetOut(stdout);
                File.Move(bundle + ".away", bundle);
            }

            Assert.Contains("Failed to load custom assets.", log.ToString());
            Assert.Empty(NetworkManager.Singleton.NetworkPrefabs);
            Assert.All(Hooks, hook => Assert.True(Hooked(hook)));
            // Even without assets, a new level must still cure an infection and leave one
            // infection HUD.
            PlagueStatus.ReportInfection(10f);
            RoundManager.Instance.LoadNewLevel(0, new SelectableLevel());
            Assert.False(PlagueStatus.IsLocalPlayerInfected);
            Assert.Single(Object.FindObjectsOfType<PlagueInfectionHUD>());
        }
    }

    public class NewLevelTests : GameTest
    {
        [Fact]
        public void A_new_level_cures_destroys_diarrhea_and_spawns_one_relay_on_the_host()
        {
            Plugin.SpawnPoopPlague(small.transform.position, true);
            Plugin.SpawnMagnetPlague(small.transform.position, true);
            Game.Frame();
            PlagueStatus.ReportInfection(100f);

            RoundManager.Instance.LoadNewLevel(0, new SelectableLevel());
            // Loading twice checks that the host keeps a single relay instead of one per level.
            RoundManager.Instance.LoadNewLevel(1, new SelectableLevel());

            Assert.False(PlagueStatus.IsLocalPlayerInfected);
            Assert.Empty(Object.FindObjectsOfType<PoopPlague>());
            Assert.Single(Object.FindObjectsOfType<CarPlague>());
            Assert.Single(Object.FindObjectsOfType<PlagueInfectionHUD>());
            PlagueNetRelay relay = Assert.Single(Object.FindObjectsOfType<PlagueNetRelay>());
            Assert.Same(relay.NetworkObject, NetworkManager.Singleton.SpawnedObjects[relay.NetworkObjectId]);
        }

        [Fact]
        public void New_weather_or_a_level_on_a_client_cures_and_destroys_diarrhea_without_a_relay()
        {
            Plugin.SpawnPoopPlague(small.transform.position, true);
            Game.Frame();
            PlagueStatus.ReportInfection(100f);

            RoundManager.Instance.playersManager.SetPlanetsWeather(2);

            Assert.False(PlagueStatus.IsLocalPlayerInfected);
            Assert.Empty(Object.FindObjectsOfType<PoopPlague>());
            Assert.Single(Object.FindObjectsOfType<PlagueInfectionHUD>());
            // Turned into a pure client, the peer must get no relay from a new level.
            NetworkManager.Singleton.IsServer = false;
            RoundManager.Instance.LoadNewLevel(0, new SelectableLevel());
            Assert.Empty(Object.FindObjectsOfType<PlagueNetRelay>());
        }
    }
}
