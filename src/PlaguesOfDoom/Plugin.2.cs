/*
 * Sets up the mod when BepInEx loads it: loads an asset bundle beside the assembly, binds the
 * infection chance, registers two network prefabs and hooks several game methods. Weather setup
 * and level loads cure the local status and destroy every PoopPlague, and on level load the host
 * also spawns one network relay. Each in-game hour the host may start an infection on an unridden
 * enemy. Enemy contact and player damage spread a plague from a ridden enemy to the nearest living
 * player, with clients forwarding contact through the relay, while using the TZP item drunk enough
 * cures the local player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using LethalConfig;
using LethalConfig.ConfigItems;
using LethalConfig.ConfigItems.Options;
using LethalLib.Modules;
using PlaguesOfDoom.src.Soul_Devourer;
using UnityEngine;

namespace PlaguesOfDoom
{
    [BepInPlugin("lorneNor", "Plagues", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        public static Harmony _harmony;
        public static ManualLogSource Logger;
        /// <summary>
        /// Scaled by MeasureMonsterScale in the damage hook, so a monster of scale 3 counts as very
        /// close within 3 units of the player.
        /// </summary>
        public static float infectionDistanceThreshold = 1f;
        /// <summary>
        /// Divisor for both collider height and width in MeasureMonsterScale, so a collider of this
        /// size scores a ratio of 1.
        /// </summary>
        public static float playerReferenceHeight = 2f;
        
        public static GameObject PoopPlague;
        /// <summary>
        /// Live relay instance: created by the host on level load, and found lazily on a client the
        /// first time a collision must be forwarded.
        /// </summary>
        public static GameObject NetRelay;
        public static GameObject NetRelayPrefab;
        public static ConfigEntry<float> infectionChance;
        public static class Assets
        {
            public static AssetBundle MainAssetBundle;
            //helper to load assets, I havent done this in other mods since, Ive needed it bc we are loading multiple prefabs and do desire this to be the main way we load items vs. other modding ways
            public static void PopulateAssets()
            {
                // The bundle file is looked up in the same folder as this plugin's assembly.
                string sAssemblyLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                MainAssetBundle = AssetBundle.LoadFromFile(System.IO.Path.Combine(sAssemblyLocation, "fenratra_plaguesofdoom"));
                // On failure only an error is logged; the later LoadAsset calls on the null bundle
                // then throw inside the prefab try block and are logged there.
                if (MainAssetBundle == null)
                {
                    Plugin.Logger.LogError("Failed to load custom assets.");
                }
            }
        }
        
        private void Awake()
        {
            //logger
            Logger = base.Logger;

            //load asset bundle
            Assets.PopulateAssets();
            
            //Add Configs
            bindVars();
            
            //check to ensure certain methods are loaded
            var types = Assembly.GetExecutingAssembly().GetTypes();
            // Every non-public method in this assembly that carries RuntimeInitializeOnLoadMethod
            // is invoked with no target and no arguments, so only parameterless static methods fit
            // this scan.
            foreach (var type in types)
            {
                var methods = type.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                foreach (var method in methods)
                {
                    var attributes = method.GetCustomAttributes(typeof(RuntimeInitializeOnLoadMethodAttribute), false);
                    if (attributes.Length > 0)
                    {
                        method.Invoke(null, null);
                    }
                }
            }

            // Reseeds Unity's global generator from the clock, which changes the hourly infection
            // roll and enemy pick between sessions and affects every other user of
            // UnityEngine.Random.
            UnityEngine.Random.InitState((int)System.DateTime.Now.Ticks);

            //on map load...
            On.StartOfRound.SetPlanetsWeather += (orig, self, connectedPlayersOnServer) =>
            {
                // The original method runs first, so the game's own weather setup finishes even if
                // the cleanup below throws.
                orig(self, connectedPlayersOnServer);
                try
                {
                    PlaguesOfDoom.src.Soul_Devourer.PlaguesOfDoom.PlagueInfectionHUD.EnsureExists();
                    // Local infection status and all plague objects are reset here, so a new round
                    // starts with nobody infected.
                    PlagueStatus.Cure();
                    foreach(PoopPlague plague in UnityEngine.Object.FindObjectsOfType<PoopPlague>())
                    {
                        Destroy(plague.gameObject);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("LordeLia Error: " + e.ToString());   
                }
            };

            On.RoundManager.LoadNewLevel += (orig, self, randomSeed, newLevel) =>
            {
                // Same reset as the weather hook, run after the level has loaded.
                orig(self, randomSeed, newLevel);
                try
                {
                    PlaguesOfDoom.src.Soul_Devourer.PlaguesOfDoom.PlagueInfectionHUD.EnsureExists();
                    PlagueStatus.Cure();
                    foreach(PoopPlague plague in UnityEngine.Object.FindObjectsOfType<PoopPlague>())
                    {
                        Destroy(plague.gameObject);
                    }
                    // The host creates the relay only while NetRelay is null, so it is spawned
                    // once and reused on later level loads.
                    if (RoundManager.Instance.IsHost && NetRelay == null)
                    {
                        NetRelay = UnityEngine.Object.Instantiate(NetRelayPrefab);
                        NetRelay.GetComponent<Unity.Netcode.NetworkObject>().Spawn();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("LordeLia Error: " + e.ToString());   
                }
            };
            
            try
            {
                // Both prefabs are registered with the network here so that NetworkObject.Spawn
                // can create them later; the asset names must match the bundle contents.
                PoopPlague = Assets.MainAssetBundle.LoadAsset<GameObject>("FartPlague");
                NetworkPrefabs.RegisterNetworkPrefab(PoopPlague);
                NetRelayPrefab = Assets.MainAssetBundle.LoadAsset<GameObject>("fenratra_PlagueNetRelay");
                NetworkPrefabs.RegisterNetworkPrefab(NetRelayPrefab);
                UnityEngine.Debug.Log("LordeLia loaded! -> " + NetRelayPrefab);
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogError("Error initializing Plagues of Doom: error -> " + ex.ToString());    
            }

            On.TimeOfDay.OnHourChanged += (orig, self, amount) =>
            {
                orig(self, amount);
                // Only the host rolls. Range(0, 100) yields an integer from 0 to 99 compared
                // against the float percentage, so the default 3.1 passes for 0, 1, 2 and 3, which
                // is four chances in a hundred.
                if(RoundManager.Instance.IsHost){
                try
                           {
                               if (UnityEngine.Random.Range(0, 100) < infectionChance.Value)
                               {
                                   PoopPlague[] plagues = UnityEngine.Object.FindObjectsOfType<PoopPlague>();
                                   // Enemies already ridden by some plague are filtered out, so a
                                   // new plague is only placed on an uninfected enemy.
                                   EnemyAI[] enemies = UnityEngine.Object.FindObjectsOfType<EnemyAI>().Where(enemy => !plagues.Any(p => p.IsRiding(enemy))).ToArray();
                                   if (enemies.Length > 0)
                                   {
                                       // The integer range excludes its maximum, so every index
                                       // from 0 to enemies.Length - 1 can be picked; the plague
                                       // spawns at that enemy's position.
                                       Vector3 masterPos = enemies[UnityEngine.Random.RandomRangeInt(0, enemies.Length)].transform.position;
                                       SpawnPoopPlague(masterPos);   
                                   }
                                     
                               }
                           }
                           catch (System.Exception exception)
                           {
                               Debug.LogError((object) exception);
                           }
                        
                }   
            };

            On.EnemyAI.OnCollideWithPlayer += (orig, self, other) =>
            {
                orig(self, other);
                try
                {
                    // A client only forwards the enemy's network id to the server through the
                    // relay and stops, so the infection decision below runs on the host alone.
                    if (!RoundManager.Instance.IsHost)
                    {
                        if (!NetRelay)
                        {
                            // The first relay found in the scene is used; if none exists, indexing
                            // the empty array throws and the catch logs and returns.
                            NetRelay = UnityEngine.Object.FindObjectsOfType<PlagueNetRelay>()[0].gameObject;
                        }
                        NetRelay.GetComponent<PlagueNetRelay>().RelayCollisionServerRpc(self.NetworkObjectId);
                        return;
                    }
                }
                catch (Exception e)
                {
                    Debug.Log("LordeLia: Client Net Relay Error -> " + e.ToString());
                    return;
                }
                Debug.Log("OnCollideWithPlayerHook");
                PlayerControllerB player = null;
                float distance = float.MaxValue;
                // The touched player is taken as the controlled, living player nearest to the
                // enemy, found by a linear minimum-distance search.
                foreach (PlayerControllerB p in RoundManager.Instance.playersManager.allPlayerScripts)
                {
                    if (p == null || !p.isPlayerControlled || p.isPlayerDead) continue;

                    float dist = Vector3.Distance(p.transform.position, self.transform.position);
                    if (dist < distance)
                    {
                        distance = dist;
                        player = p;
                    }
                }

                if (player == null)
                {
                    Debug.Log("return -> no meetsstandardplayercollisioncondition");
                    return; // Something is wrong with the victim
                }

                PoopPlague[] plagues = UnityEngine.Object.FindObjectsOfType<PoopPlague>();

                bool enemyInfected = plagues.Any(p => p.IsRiding(self));
                bool playerInfected = plagues.Any(p => p.IsRiding(player));
                
                Debug.Log($"enemyInfected: {enemyInfected} playerInfected: {playerInfected}");

                // Infection passes only from a ridden enemy to a player not already ridden, and
                // the new plague is placed at the player's position.
                if (enemyInfected && !playerInfected)
                {
                    SpawnPoopPlague(player.transform.position);
                }
            };
            
            On.GameNetcodeStuff.PlayerControllerB.DamagePlayerClientRpc += (orig, self, damageNumber, newHealthAmount) =>
            {
                orig(self, damageNumber, newHealthAmount);
                // After every damage RPC, only the host continues; the victim is the nearest
                // living controlled player to the damaged one, which is the damaged player
                // whenever that player qualifies.
                if (!RoundManager.Instance.IsHost) return;
                Debug.Log("OnDamageWithPlayerHook");
                PlayerControllerB player = null;
                float distance = float.MaxValue;
                foreach (PlayerControllerB p in RoundManager.Instance.playersManager.allPlayerScripts)
                {
                    if (p == null || !p.isPlayerControlled || p.isPlayerDead) continue;

                    float dist = Vector3.Distance(p.transform.position, self.transform.position);
                    if (dist < distance)
                    {
                        distance = dist;
                        player = p;
                    }
                }

                if (player == null)
                {
                    Debug.Log("return -> no meetsstandardplayercollisioncondition");
                    return; // Something is wrong with the victim
                }

                List<EnemyAI> veryCloseMonsters = new List<EnemyAI>();
                // look through all monsters for ones near to the player
                EnemyAI[] allMonsters = UnityEngine.Object.FindObjectsOfType<EnemyAI>();
                foreach (var monster in allMonsters)
                {
                    Debug.Log("dist => " + Vector3.Distance(monster.transform.position, player.transform.position).ToString());
                    // A monster counts as very close when its distance is below the threshold
                    // times its size scale; with threshold 1 and scale 2, anything within 2 units
                    // qualifies.
                    if (Vector3.Distance(monster.transform.position, player.transform.position) < infectionDistanceThreshold * MeasureMonsterScale(monster))
                    {
                        veryCloseMonsters.Add(monster);
                        Debug.Log("Added very close monster");
                    }
                }
                
                PoopPlague[] plagues = UnityEngine.Object.FindObjectsOfType<PoopPlague>();

                foreach (var monster in veryCloseMonsters)
                {
                    // The first very close ridden monster decides, and the player must not already
                    // carry a plague.
                    bool enemyInfected = plagues.Any(p => p.IsRiding(monster));
                    bool playerInfected = plagues.Any(p => p.IsRiding(player));
                    
                    Debug.Log($"enemyInfected: {enemyInfected} playerInfected: {playerInfected}");

                    if (enemyInfected && !playerInfected)
                    {
                        // The new plague attaches only at its Start, so one spawn is enough.
                        SpawnPoopPlague(player.transform.position);
                        break;
                    }
                }
            };

            On.TetraChemicalItem.ItemActivate += (orig, self, used, buttonDown) =>
            {
                orig(self, used, buttonDown);
                try
                {
                    PlayerControllerB player = RoundManager.Instance.playersManager.localPlayerController;
                    // Only the local player holding the item can cure themselves; remote players
                    // using it change nothing on this machine.
                    if (self.playerHeldBy == RoundManager.Instance.playersManager.localPlayerController
                      )
                    {
                        // A cure needs this exact virus name, an active local infection and
                        // drunkness above 0.72, so a short puff of the inhalant may not be enough.
                        if (PlagueStatus.VirusName.Equals("Diarrhea Diabolica") && PlagueStatus.IsLocalPlayerInfected && player.drunkness > 0.72f)
                        {
                            Debug.Log("LordeLia: Diarrhea Diabolica Cure attempted");
                            PlagueStatus.Cure();

                            foreach (PoopPlague plague in UnityEngine.Object.FindObjectsOfType<PoopPlague>())
                            {
                                // Only plagues whose playerVictim is the local player are removed;
                                // plagues riding enemies or other players stay.
                                if (plague.playerVictim == player)
                                {
                                    // Synchronize removal: ask server (or destroy directly if we are the server)
                                    if (RoundManager.Instance.IsHost)
                                    {
                                        Destroy(plague.gameObject);
                                    }
                                    else
                                    {
                                        plague.DestroySelfServerRpc();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Debug.LogError("LordeLia: Error with TZP Inhalant: error -> " + exception.ToString());
                }

            };

            // The spawner menu is registered last, against the same config file as the infection
            // chance.
            PlagueSpawnerConfig.Init(Config);
        }
        
        /// <summary>
        /// NetworkObject.Spawn must run on the server, and each caller here checks IsHost before
        /// calling.
        /// </summary>
        public static void SpawnPoopPlague(Vector3 pos)
        {
            GameObject spawned = UnityEngine.Object.Instantiate(PoopPlague, pos, Quaternion.identity);
            spawned.GetComponent<Unity.Netcode.NetworkObject>().Spawn();
        }
        
        /// <summary>
        /// Estimates how large a monster is compared with a player from its collider bounds; a null
        /// monster gets the neutral scale 1.
        /// </summary>
        public static float MeasureMonsterScale(EnemyAI mob)
        {
            if (mob == null)
                return 1f;

            float maxColliderY = 0f;
            float maxColliderXZ = 0f;
            float maxAnyColliderY = 0f;
            float maxAnyColliderXZ = 0f;

            foreach (var col in mob.GetComponentsInChildren<Collider>())
            {
                if (col == null) continue;

                Vector3 size = col.bounds.size; // world-space, already scale-aware

                // These maxima include trigger colliders, and they are used only when no solid
                // collider has a usable height.
                maxAnyColliderY = Mathf.Max(maxAnyColliderY, size.y);
                maxAnyColliderXZ = Mathf.Max(maxAnyColliderXZ, Mathf.Max(size.x, size.z));

                if (col.isTrigger) continue; // optional filter for weird cosmetic colliders

                maxColliderY = Mathf.Max(maxColliderY, size.y);
                maxColliderXZ = Mathf.Max(maxColliderXZ, Mathf.Max(size.x, size.z));
            }

            // Falls back to the trigger-inclusive sizes when solid colliders are missing or flat
            // (height at most 0.01).
            if (maxColliderY <= 0.01f)
            {
                maxColliderY = maxAnyColliderY;
                maxColliderXZ = maxAnyColliderXZ;
            }

            // No usable collider at all gives the neutral scale 1.
            if (maxColliderY <= 0.01f)
                return 1f;

            // For example, a collider 3 tall and 6 wide gives ratios 1.5 and 3 and a scale of
            // sqrt(4.5), about 2.12; results are clamped to between 0.5 and 6.
            float heightRatio = maxColliderY / playerReferenceHeight;
            float widthRatio = maxColliderXZ / playerReferenceHeight;

            // Geometric-mean scale
            return Mathf.Clamp(Mathf.Sqrt(heightRatio * widthRatio), 0.5f, 6.0f);
        }
        
        /// <summary>
        /// Uses the instance Config, so it must run from Awake before any hook reads
        /// infectionChance.
        /// </summary>
        public void bindVars()
        {
            infectionChance = Config.Bind(
                "Diarrhea Diabolica",
                "Enemy Infection Chance",
                3.1f,
                "% Chance for an enemy to be randomly infected every lethal company hour. The illness can spread to players if the enemy contacts you OR when you take dmg while they are very close."
            );
            
            // The menu field limits the value to 0 to 100 and applies it live, since the hour hook
            // reads infectionChance.Value on every roll.
            var infectionChanceSetting = new FloatInputFieldConfigItem(infectionChance, new FloatInputFieldOptions
            {
                RequiresRestart = false,
                Min = 0.0f,
                Max = 100f
            });
            
            LethalConfigManager.AddConfigItem(infectionChanceSetting);
        }
    }
}
