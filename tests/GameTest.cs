using System.IO;
using GameNetcodeStuff;
using StandIn;
using UnityEngine;
using Xunit;

// The stand-ins hold static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlaguesOfDoom.Tests
{
    /// <summary>
    /// A fresh stand-in game per test: the local player at the origin, a friend 80 units away, a
    /// small and a giant monster far from both, the vehicle prefab, and (unless asked not to) the
    /// plugin loaded as the mod loader does, with a fixed random seed.
    /// </summary>
    public abstract class GameTest
    {
        protected static readonly string ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", "lorneNor.cfg");
        protected readonly PlayerControllerB me;
        protected readonly PlayerControllerB friend;
        protected readonly EnemyAI small;
        protected readonly EnemyAI giant;

        protected GameTest(bool load = true)
        {
            if (File.Exists(ConfigPath))
            {
                File.Delete(ConfigPath);
            }
            Game.New();
            PlagueStatus.ResetState();
            Plugin.lastRelaySent.Clear();
            me = Game.AddPlayer("Host", new Vector3(0f, 0f, 0f));
            friend = Game.AddPlayer("Friend", new Vector3(80f, 0f, 0f));
            small = Game.AddEnemy("Small", new Vector3(30f, 0f, 30f), new Vector3(1f, 1f, 1f));
            giant = Game.AddEnemy("Giant", new Vector3(-40f, 0f, 40f), new Vector3(6f, 10f, 6f));
            Game.AddVehiclePrefab();
            if (load)
            {
                Game.LoadPlugin<Plugin>();
                UnityEngine.Random.InitState(7);
            }
        }

        protected static TetraChemicalItem Inhalant(PlayerControllerB holder, float drunkness)
        {
            var inhalant = new GameObject("Inhalant").AddComponent<TetraChemicalItem>();
            inhalant.playerHeldBy = holder;
            holder.drunkness = drunkness;
            return inhalant;
        }
    }
}
