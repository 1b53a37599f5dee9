// The host's part in the stand-in game, for the example and the tests: a fresh game with its
// managers, players, monsters, the vehicle prefab and a camera; loading a plugin as the mod
// loader does; the frame loop; and the config menu's fields and buttons.
using System.Linq;
using BepInEx;
using GameNetcodeStuff;
using LethalConfig;
using LethalConfig.ConfigItems;
using Unity.Netcode;
using UnityEngine;

namespace StandIn
{
    public static class Game
    {
        /// <summary>
        /// Empties the scene, the hooks, the rpc table, the network prefabs and the config menu,
        /// sets the clock back, and starts a host session with the round's managers.
        /// </summary>
        public static void New()
        {
            Scene.Reset();
            On.Hooks.Clear();
            NetworkManager.__rpc_func_table.Clear();
            NetworkManager.Singleton = new NetworkManager();
            LethalConfigManager.items.Clear();
            Landmine.explosions.Clear();
            GUI.drawn.Clear();
            GUIUtility.systemCopyBuffer = "";
            var round = new GameObject("Round");
            round.AddComponent<RoundManager>().playersManager = round.AddComponent<StartOfRound>();
            round.AddComponent<TimeOfDay>();
            round.AddComponent<HUDManager>();
        }

        /// <summary>The first player added is the local one.</summary>
        public static PlayerControllerB AddPlayer(string name, Vector3 position)
        {
            PlayerControllerB player = Spawn<PlayerControllerB>(name, position, new Vector3(1f, 2f, 1f));
            player.playerUsername = name;
            player.isPlayerControlled = true;
            StartOfRound round = RoundManager.Instance.playersManager;
            round.allPlayerScripts = round.allPlayerScripts.Append(player).ToArray();
            round.localPlayerController ??= player;
            return player;
        }

        /// <summary>A monster with one solid box collider of the given size.</summary>
        public static EnemyAI AddEnemy(string name, Vector3 position, Vector3 size)
        {
            EnemyAI enemy = Spawn<EnemyAI>(name, position, size);
            enemy.enemyType = new EnemyType { enemyName = name };
            RoundManager.Instance.SpawnedEnemies.Add(enemy);
            return enemy;
        }

        static T Spawn<T>(string name, Vector3 position, Vector3 size) where T : Component
        {
            var go = new GameObject(name);
            go.transform.position = position;
            go.AddComponent<Collider>().size = size;
            go.AddComponent<NetworkObject>().Spawn();
            return go.AddComponent<T>();
        }

        /// <summary>The game's vehicle, as a prefab asset (not in the scene).</summary>
        public static GameObject AddVehiclePrefab()
        {
            var car = new GameObject("Vehicle", true);
            car.AddComponent<NetworkObject>();
            car.AddComponent<Rigidbody>();
            car.AddComponent<VehicleController>();
            return car;
        }

        public static Camera AddCamera(string name, Vector3 position, bool listener)
        {
            var go = new GameObject(name) { tag = "MainCamera" };
            go.transform.position = position;
            if (listener)
            {
                go.AddComponent<AudioListener>();
            }
            return go.AddComponent<Camera>();
        }

        /// <summary>Loads a plugin as the mod loader does: its class added to a new object.</summary>
        public static T LoadPlugin<T>() where T : BaseUnityPlugin => new GameObject("BepInEx_Manager").AddComponent<T>();

        public static void Frame(float deltaTime = 0.02f) => Scene.Frame(deltaTime);

        public static void Run(float seconds, float deltaTime = 0.02f)
        {
            for (float end = Time.time + seconds - deltaTime / 2; Time.time < end;)
            {
                Scene.Frame(deltaTime);
            }
        }

        public static void Press(string button) => LethalConfigManager.items.OfType<GenericButtonConfigItem>().First(b => b.Name == button).Press();

        public static void Type(string field, float value) => LethalConfigManager.items.OfType<FloatInputFieldConfigItem>().First(f => f.Name == field).Type(value);
    }
}
