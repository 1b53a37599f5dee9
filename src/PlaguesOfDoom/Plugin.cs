/*
 * Runs two contagious plagues, Diarrhea Diabolica (PoopPlague) and Lodestone Rot (CarPlague), as
 * networked objects by hooking the game's round, time, collision, damage and item methods. Awake
 * loads the asset bundle and config, runs the netcode initialisers, registers the prefabs and
 * installs the hooks. Each in-game hour the host rolls random enemy infections, and it spreads
 * plagues from enemies to players on contact or damage; clients forward their contacts to the host
 * through a spawned PlagueNetRelay. Level and weather changes reset the local plague status, and a
 * TZP Inhalant used while drunk cures the local player. The static fields hold the loaded prefabs,
 * the relay instance and the config entries the hooks read during play.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;
using Unity.Netcode;
using GameNetcodeStuff;
using PlaguesOfDoom.src.Soul_Devourer;
using LethalLib;
using BepInEx.Logging;
using LethalLib.Modules;

namespace PlaguesOfDoom {
    [BepInPlugin("lorneNor", "Plagues", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {   public static Harmony _harmony;
        /// <summary>
        /// Set from base.Logger at the start of Awake, so static code such as Assets.PopulateAssets
        /// can use it.
        /// </summary>
        public static ManualLogSource Logger;
        /// <summary>
        /// Prefab loaded from the bundle under the name FartPlague; SpawnPoopPlague instantiates
        /// copies of it.
        /// </summary>
        public static GameObject PoopPlagueGO;
        public static GameObject MagnetPlagueGO;
        
        /// <summary>
        /// The live relay instance shared by the hooks. The host spawns it in the LoadNewLevel
        /// hook, and a client looks it up on its first relayed contact.
        /// </summary>
        public static GameObject NetRelay;
        /// <summary>
        /// Registered with NetworkPrefabs so clients can create the relay that the host spawns.
        /// </summary>
        public static GameObject NetRelayPrefab;

        // Infection chance
        public static ConfigEntry<float> poopInfectionChance;
        public static ConfigEntry<float> magnetInfectionChance;

        // Magnet disease customizations
        public static ConfigEntry<float> magnetCarMinSpawnDelay;
        /// <summary>
        /// Bound and shown in the config menu by bindVars; nothing in this class reads them.
        /// </summary>
        public static ConfigEntry<float> magnetCarMaxSpawnDelay;
        public static ConfigEntry<float> magnetCarBaseForce;

        /// <summary>
        /// Order matters here. Logger must be set before PopulateAssets can report a failed load,
        /// and the bundle must be loaded before the content loader below reads prefabs from it. The
        /// hooks registered here run only when the game calls the hooked methods.
        /// </summary>
        private void Awake() {

            Logger = base.Logger;
            Assets.PopulateAssets();
            bindVars();

            // Since our Grabbable Object script is in a different file, we need to do this to ensure our asset is correctly setup.
            // This searches for all NetworkBehaviour types and runs any methods with the RuntimeInitializeOnLoadMethodAttribute, which is what Netcode Patcher added.
            var types = Assembly.GetExecutingAssembly().GetTypes();
            foreach (var type in types)
            {
                // Non-public static and instance methods are scanned. Each one carrying
                // RuntimeInitializeOnLoadMethodAttribute is invoked with no target and no
                // arguments.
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

            // Seeds Unity's global random generator from the clock, so the hourly rolls and enemy
            // picks differ between launches. The long tick count is narrowed to int for InitState.
            UnityEngine.Random.InitState((int)System.DateTime.Now.Ticks);

            // The game's own SetPlanetsWeather runs first. The local plague state is then reset:
            // the HUD is created if needed, the local status is cured, and every PoopPlague object
            // in the scene is destroyed. Errors are logged rather than rethrown, so the original
            // call, which has already completed, is not affected.
            On.StartOfRound.SetPlanetsWeather += (orig, self, connectedPlayersOnServer) =>
            {
                orig(self, connectedPlayersOnServer);
                try {
                    PlagueInfectionHUD.EnsureExists();
                    PlagueStatus.Cure();

                    PoopPlague[] plagues = GameObject.FindObjectsOfType<PoopPlague>();
                    for (int i = 0; i < plagues.Length; i++)
                    {
                        GameObject.Destroy(plagues[i].gameObject);
                    }
                }
                catch (System.Exception err) {
                    Debug.LogError("LordeLia Error: " + err.ToString());
                }
            };

            // Same reset after a new level loads, plus creating the relay. The NetRelay == null
            // check stops the host from spawning a second relay on later levels while the static
            // reference is still alive.
            On.RoundManager.LoadNewLevel += (orig, self, randomSeed, newLevel) =>
            {
                orig(self, randomSeed, newLevel);
                try {
                    PlagueInfectionHUD.EnsureExists();
                    PlagueStatus.Cure();

                    PoopPlague[] plagues = GameObject.FindObjectsOfType<PoopPlague>();
                    for (int i = 0; i < plagues.Length; i++)
                    {
                        GameObject.Destroy(plagues[i].gameObject);
                    }

                    if (RoundManager.Instance.IsHost && NetRelay == null)
                    {
                        NetRelay = GameObject.Instantiate(NetRelayPrefab);
                        // The host does the spawn; clients receive the relay through the
                        // registered NetRelayPrefab.
                        NetRelay.GetComponent<NetworkObject>().Spawn();
                    }
                }
                catch (System.Exception err) {
                    Debug.LogError("LordeLia Error: " + err.ToString());
                }
            };

            // Content Loader
            try {

                // Asset names must match the names inside the bundle. If PopulateAssets failed,
                // MainAssetBundle is null, the first LoadAsset throws and the catch logs it. The
                // prefabs then stay null, and later spawns throw inside their hooks' catch blocks.
                PoopPlagueGO = Assets.MainAssetBundle.LoadAsset<GameObject>("FartPlague");
                NetworkPrefabs.RegisterNetworkPrefab(PoopPlagueGO);

                MagnetPlagueGO = Assets.MainAssetBundle.LoadAsset<GameObject>("MagnetPlague");
                NetworkPrefabs.RegisterNetworkPrefab(MagnetPlagueGO);

                NetRelayPrefab = Assets.MainAssetBundle.LoadAsset<GameObject>("bcs_PlagueNetRelay");
                NetworkPrefabs.RegisterNetworkPrefab(NetRelayPrefab);

                Debug.Log("LordeLia loaded! -> " + NetRelayPrefab);

            } catch (System.Exception err) {
                Debug.LogError("Error initializing Plagues of Doom: error -> " + err.ToString());
            }

            // 
            //       EVENT HOOKING
            // 
            // Random infections are rolled by the host every in-game hour.

            On.TimeOfDay.OnHourChanged += (orig, self, amount) =>
            {
                // Only the host rolls, so each hour adds at most one new infection per plague type
                // for the whole lobby. Random.Range(0, 100) with int arguments returns 0 to 99. A
                // chance of 5 passes on 0 to 4, which is 5 in 100; a chance of 0 never passes and
                // 100 always does. Each roll reads .Value when the hour changes, so config edits
                // apply from the next hour.
                orig(self, amount);
                if (RoundManager.Instance.IsHost)
                {
                    try {
                        // Poop Plague random spawn logic
                        if (UnityEngine.Random.Range(0, 100) < poopInfectionChance.Value)
                        {
                            PoopPlague[] plagues = GameObject.FindObjectsOfType<PoopPlague>();
                            // Enemies already carrying a PoopPlague are filtered out, so the same
                            // enemy is not given this plague twice. If every enemy is infected, or
                            // none exist, the roll is used up with no spawn.
                            EnemyAI[] validEnemies = GameObject.FindObjectsOfType<EnemyAI>().Where((enemy) => !plagues.Any((p) => p.IsRiding(enemy))).ToArray();
                            if (validEnemies.Length > 0)
                            {
                                // The upper bound is exclusive, so any index from 0 to Length - 1
                                // can be picked.
                                Vector3 enemypos = validEnemies[UnityEngine.Random.RandomRangeInt(0, validEnemies.Length)].transform.position;
                                SpawnPoopPlague(enemypos, true); // Spawns a poop plague invisibly on the enemy
                            }
                        }

                        // Car Plague random spawn logic
                        if (UnityEngine.Random.Range(0, 100) < magnetInfectionChance.Value)
                        {
                            CarPlague[] plagues = GameObject.FindObjectsOfType<CarPlague>();
                            // Same filter for CarPlague. The two rolls are independent, so one
                            // hour can give the same enemy both plagues.
                            EnemyAI[] validEnemies = GameObject.FindObjectsOfType<EnemyAI>().Where((enemy) => !plagues.Any((p) => p.IsRiding(enemy))).ToArray();
                            if (validEnemies.Length > 0)
                            {
                                Vector3 enemypos = validEnemies[UnityEngine.Random.RandomRangeInt(0, validEnemies.Length)].transform.position;
                                SpawnMagnetPlague(enemypos, true); // Spawns a magnet plague invisibly on the enemy
                            }
                        }
                    }
                    catch (System.Exception err)
                    {
                        Debug.LogError(err);
                    } 
                }
            };

            // When any EnemyAI collides with another thing, if the thing is a player, and the collidee is infected
            // The collider becomes infected
            On.EnemyAI.OnCollideWithPlayer += (orig, self, other) =>
            {
                // Clients relay the collision to the host, at most once per enemy within the relay cooldown.
                orig(self, other);
                try {
                    // Clients do not process the contact locally; they send the enemy's
                    // NetworkObjectId to the host. The per-enemy timestamp in lastRelaySent drops
                    // repeats. With relayCooldown 0.5, a send at 10.0 s blocks a contact at 10.3 s
                    // and allows one at 10.6 s.
                    if (!RoundManager.Instance.IsHost) {
                        
                        
                        if(lastRelaySent.TryGetValue(self.NetworkObjectId, out float lastSentTime)){
                            if(Time.time - lastSentTime < relayCooldown){
                                return;
                            }
                        }
                        // The time is recorded before the send, so a send that throws still starts
                        // the cooldown for this enemy.
                        lastRelaySent[self.NetworkObjectId] = Time.time;

                        // We are client. Run an RPC
                        if (!NetRelay)
                        {
                            // If this client has no relay in the scene, indexing [0] throws and
                            // the catch logs it. That contact is lost, and the recorded timestamp
                            // still blocks retries until the cooldown passes.
                            NetRelay = GameObject.FindObjectsOfType<PlaguesOfDoom.src.Soul_Devourer.PlagueNetRelay>()[0].gameObject;
                        }
                        NetRelay.GetComponent<PlaguesOfDoom.src.Soul_Devourer.PlagueNetRelay>().RelayCollisionServerRpc(self.NetworkObjectId);
                        return;
                    }
                } catch (System.Exception err) 
                {
                    Debug.Log("LordeLia: Client Net Relay Error -> " + err.ToString());
                    return;
                }
                
                // HOST LOGIC (And only host logic is run from here)
                SpreadByContact(self);
            };


            // When a player takes damage, the host spreads the infection from infected enemies close to that player.
            On.GameNetcodeStuff.PlayerControllerB.DamagePlayerClientRpc += (orig, self, damageNumber, newHealthAmount) =>
            {
                orig(self, damageNumber, newHealthAmount);
                // Only the host continues. It finds the closest controlled, living player to the
                // damaged player. When the damaged player is alive and controlled, this is
                // normally that player itself, at distance 0.
                if (!RoundManager.Instance.IsHost)
                {
                    return;
                }
                PlayerControllerB player = null;
                float lastdist = float.MaxValue;

                foreach (var obj in RoundManager.Instance.playersManager.allPlayerScripts)
                {
                    if (obj == null || !obj.isPlayerControlled || obj.isPlayerDead)
                    {
                        continue;
                    }
                    float distance = Vector3.Distance(obj.transform.position, self.transform.position);
                    if (distance < lastdist)
                    {
                        lastdist = distance;
                        player = obj;
                    }
                }

                if (player == null)
                {
                    return;
                }

                
                // Get all enemies nearby & therefore killing player
                List<EnemyAI> nearbyEnemies = new List<EnemyAI>();
                EnemyAI[] enemies = GameObject.FindObjectsOfType<EnemyAI>();
                for (int i = 0; i < enemies.Length; i++)
                {
                    // The catch radius scales with the monster's size. With
                    // infectionDistanceThreshold 1, a monster of scale 3 infects within 3 units,
                    // and a small one within 0.5, the floor set by MeasureMonsterScale. The
                    // distance is measured between transform positions.
                    if (Vector3.Distance(enemies[i].transform.position, player.transform.position) < infectionDistanceThreshold * MeasureMonsterScale(enemies[i]))
                    {
                        nearbyEnemies.Add(enemies[i]);
                    }
                }

                // Check if any of these enemies are farting or magnets, and if so, spread it. The
                // new plague attaches only at its Start, so each loop stops after its first spawn.
                // POOPY ENEMIES (DIARRHEA DIABOLICA) ======
                PoopPlague[] plaguesFart = GameObject.FindObjectsOfType<PoopPlague>();
                foreach (var monster in nearbyEnemies)
                {
                    bool enemyInfected = plaguesFart.Any((p) => p.IsRiding(monster));
                    bool playerInfected = plaguesFart.Any((p) => p.IsRiding(player));
                    if (enemyInfected && !playerInfected)
                    {
                        // Enemy is diarrhea diabolica, player is not. Spawn diarrhea diabolica on player.
                        SpawnPoopPlague(player.transform.position, false);
                        break;
                    }
                }

                // LODESTONE ENEMIES (LOADSTONE ROT)
                CarPlague[] plaguesCar = GameObject.FindObjectsOfType<CarPlague>();
                foreach (var monster in nearbyEnemies)
                {
                    bool enemyInfected = plaguesCar.Any((p) => p.IsRiding(monster));
                    bool playerInfected = plaguesCar.Any((p) => p.IsRiding(player));
                    if (enemyInfected && !playerInfected)
                    {
                        // Enemy is loadstone rot, player is not. Spawn loadstone rot on player.
                        SpawnMagnetPlague(player.transform.position, false);
                        break;
                    }
                }
            };

            // Inhalant: the local player using TZP Inhalant while highly drunk is cured of their plague
            On.TetraChemicalItem.ItemActivate += (orig, self, used, buttonDown) =>
            {
                // The original activation runs first. Every client runs this hook, but only a
                // player holding the item on this client is checked.
                orig(self, used, buttonDown);
                try {
                            PlayerControllerB LOCAL_PLAYER = RoundManager.Instance.playersManager.localPlayerController;

                // Check if we are holding the Inhalant
                if (self.playerHeldBy == RoundManager.Instance.playersManager.localPlayerController)
                {
                    // Diarrhea Diabolica requires high drunkness to cure
                    if (PlagueStatus.VirusName.Equals("Diarrhea Diabolica") && PlagueStatus.IsLocalPlayerInfected && LOCAL_PLAYER.drunkness > 0.72f)
                    {
                        // Reached only when VirusName matches exactly, IsLocalPlayerInfected is
                        // set and drunkness is strictly above 0.72; a value of exactly 0.72 does
                        // not cure.
                        Debug.Log("LordeLia: Diarrhea Diabolica Cure attempted");
                        // The local status is cleared first. Then every PoopPlague whose
                        // playerVictim is this player is removed: directly on the host, or through
                        // DestroySelfServerRpc from a client, because a client cannot despawn a
                        // networked object itself.
                        PlagueStatus.Cure();
                        foreach (PoopPlague plague in GameObject.FindObjectsOfType(typeof(PoopPlague)))
                        {                            
                            if (plague.playerVictim == LOCAL_PLAYER)
                            {
                                if (RoundManager.Instance.IsHost)
                                {
                                    GameObject.Destroy(plague.gameObject);
                                } else
                                {
                                    plague.DestroySelfServerRpc();
                                }
                            }
                            
                        }
                    }
                    // Loadstone Rot requires high drunkness to cure
                    if (PlagueStatus.VirusName.Equals("Lodestone Rot") && PlagueStatus.IsLocalPlayerInfected && LOCAL_PLAYER.drunkness > 0.72f)
                    {
                        Debug.Log("LordeLia: Lodestone Rot Cure attempted");
                        // Same removal for CarPlague objects whose playerVictim is the local
                        // player.
                        PlagueStatus.Cure();
                        foreach (CarPlague plague in GameObject.FindObjectsOfType(typeof(CarPlague)))
                        {
                            if (plague.playerVictim == LOCAL_PLAYER)
                            {
                                if (RoundManager.Instance.IsHost)
                                {
                                    GameObject.Destroy(plague.gameObject);
                                }
                                else
                                {
                                    plague.DestroySelfServerRpc();
                                }
                            }
                        }
                    }
                }
                } catch (System.Exception err) {
                    Debug.LogError("LordeLia: Error with TZP Inhalant: error -> " + err.ToString());
                }
            };

            // Custom enemy spawner config
            PlagueSpawnerConfig.Init(Config);
        }
        
        /// <summary>
        /// The host's part of a monster's contact: the nearest living player catches each plague the
        /// monster carries and the player lacks. Called by the contact hook and by PlagueNetRelay.
        /// </summary>
        public static void SpreadByContact(EnemyAI self)
        {
            // Checks the static PoopPlague.plagues and CarPlague.plagues lists instead of
            // searching the scene. Each plague is checked separately, so one contact can pass on
            // both.
            PlayerControllerB player = null;
            float lastdist = float.MaxValue;

            foreach (var obj in RoundManager.Instance.playersManager.allPlayerScripts)
            {
                // Dead and uncontrolled player slots are skipped. If none remain, player stays
                // null and nothing spreads.
                if (obj == null || !obj.isPlayerControlled || obj.isPlayerDead)
                {
                    continue;
                }
                // Distance is measured from the enemy, so the player it touched is normally the
                // nearest one.
                float distance = Vector3.Distance(obj.transform.position, self.transform.position);
                if (distance < lastdist)
                {
                    lastdist = distance;
                    player = obj;
                }
            }

            if (player == null)
            {
                return;
            }

            // Check if this enemy is a player & is diarrhea diabolica
            List<PoopPlague> plaguesFart = PoopPlague.plagues;
            bool enemyInfected = plaguesFart.Any((p) => p.IsRiding(self));
            bool playerInfected = plaguesFart.Any((p) => p.IsRiding(player));
            if (enemyInfected && !playerInfected)
            {
                // Enemy is diarrhea diabolica, player is not. Spawn diarrhea diabolica on player.
                SpawnPoopPlague(player.transform.position, false);
            }
            // Check if this enemy is a player & is loadstone rot 
            List<CarPlague> plaguesCar = CarPlague.plagues;
            enemyInfected = plaguesCar.Any((p) => p.IsRiding(self));
            playerInfected = plaguesCar.Any((p) => p.IsRiding(player));
            if (enemyInfected && !playerInfected)
            {
                // Enemy is loadstone rot, player is not. Spawn loadstone rot on player.
                SpawnMagnetPlague(player.transform.position, false);
            }
        }

        /// <summary>
        /// Runs on the host. The flag is written on the local instance before NetworkObject.Spawn.
        /// Random enemy infections pass true and spreads to players pass false.
        /// </summary>
        public static void SpawnPoopPlague(Vector3 pos, bool dontInfectPlayer)
        {
            GameObject gameObject = GameObject.Instantiate(PoopPlagueGO, pos, Quaternion.identity);
            gameObject.GetComponent<PoopPlague>().noPlayerInfectionAllowed = dontInfectPlayer; // Prevents the poop plague from being applied instantly on spawning in a player
            gameObject.GetComponent<NetworkObject>().Spawn();
        }
        /// <summary>
        /// Same as SpawnPoopPlague, using the magnet prefab and its CarPlague component.
        /// </summary>
        public static void SpawnMagnetPlague(Vector3 pos, bool dontInfectPlayer)
        {
            GameObject gameObject = GameObject.Instantiate(MagnetPlagueGO, pos, Quaternion.identity);
            gameObject.GetComponent<CarPlague>().noPlayerInfectionAllowed = dontInfectPlayer; // Prevents the magnet plague from being applied instantly on spawning in a player
            gameObject.GetComponent<NetworkObject>().Spawn();
        }

        /// <summary>
        /// Seconds a client waits before relaying another contact with the same enemy. Entries are
        /// keyed by the enemy's NetworkObjectId and are only ever overwritten.
        /// </summary>
        public static float relayCooldown = 0.5f;
        public static Dictionary<ulong, float> lastRelaySent = new Dictionary<ulong, float>();

        // How close a player must be to an infected enemy to "catch" the infection
        public static float infectionDistanceThreshold = 1f;
        /// <summary>
        /// The height, in units, that counts as scale 1 in MeasureMonsterScale; both the height and
        /// the width are divided by it.
        /// </summary>
        public static float playerReferenceHeight = 2f;

        // Measures the size of a monster by finding its collider bounds
        public static float MeasureMonsterScale(EnemyAI mob)
        {
            // A null mob counts as player-sized and returns scale 1.
            if (mob == null)
            {
                return 1f;
            }

            float largestSolidHeight = 0f;
            float largestSolidWidth = 0f;

            float largestFallbackHeight = 0f;
            float largestFallbackWidth = 0f;

            Collider[] colliders = mob.GetComponentsInChildren<Collider>();
            for (int i = 0; i < colliders.Length; i++)
            {
                Collider collider = colliders[i];
                if (collider == null)
                {
                    continue;
                }

                // bounds is the world-space box, so it already includes the object's scale and
                // rotation.
                Vector3 colliderSize = collider.bounds.size;

                // Every collider, trigger or not, feeds the fallback sizes; only non-trigger
                // colliders feed the solid sizes below.
                largestFallbackHeight = Mathf.Max(largestFallbackHeight, colliderSize.y);
                largestFallbackWidth = Mathf.Max(largestFallbackWidth, Mathf.Max(colliderSize.x, colliderSize.z));

                if (collider.isTrigger)
                {
                    continue;
                }

                largestSolidHeight = Mathf.Max(largestSolidHeight, colliderSize.y);
                largestSolidWidth = Mathf.Max(largestSolidWidth, Mathf.Max(colliderSize.x, colliderSize.z));
            }

            // Solid colliders are preferred; a monster made only of trigger colliders is measured
            // by those instead. A height of 0.01 or less counts as having no usable collider.
            if (largestSolidHeight <= 0.01f)
            {
                largestSolidHeight = largestFallbackHeight;
                largestSolidWidth = largestFallbackWidth;
            }

            if (largestSolidHeight <= 0.01f)
            {
                return 1f;
            }

            float heightRatio = largestSolidHeight / playerReferenceHeight;
            float widthRatio = largestSolidWidth / playerReferenceHeight;
            // Geometric mean of the two ratios. A body 4 tall and 1 wide gives 2 and 0.5, so
            // sqrt(1) = 1. A 6 by 6 body gives 3 and 3, so scale 3. A 30 by 30 body gives 15,
            // which is clamped to 6. A 0.5 by 0.5 body gives 0.25, which is raised to 0.5.
            float combinedRatio = Mathf.Sqrt(heightRatio * widthRatio);

            return Mathf.Clamp(combinedRatio, 0.5f, 6f);
        }

        /// <summary>
        /// Binds each setting by section, key, default and description, then adds it to
        /// LethalConfig as a float field. RequiresRestart is false; the infection chances are read
        /// through .Value on every hourly roll, so menu edits apply from the next hour.
        /// </summary>
        public void bindVars() {
            poopInfectionChance = Config.Bind("Diarrhea Diabolica", "Enemy Infection Chance", 5f,
            "% Chance for an enemy to be randomly infected every lethal company hour. The illness can spread to players if the enemy contacts you OR when you take dmg while they are very close.");
            magnetInfectionChance = Config.Bind("Loadstone Rot", "Enemy Infection Chance", 5f,
            "% Chance for an enemy to be randomly infected every lethal company hour. The illness can spread to players if the enemy contacts you OR when you take dmg while they are very close.");

            magnetCarMinSpawnDelay = Config.Bind("Loadstone Rot", "Minimum Base Car Spawn Delay", 34f,
            "Minimum time in seconds before a murderous car spawns while affected with the disease. Reduced as disease progresses (cars despawn in 100 seconds).");
            magnetCarMaxSpawnDelay = Config.Bind("Loadstone Rot", "Maximum Base Car Spawn Delay", 60f,
            "Maximum time in seconds before a murderous car spawns while affected with the disease. Reduced as disease progresses (cars despawn in 100 seconds).");
            magnetCarBaseForce = Config.Bind("Loadstone Rot", "Car Attraction Base Force", 6f,
            "The higher this number, the stronger the attraction cars have to you (i.e more murderous)");

            LethalConfig.LethalConfigManager.AddConfigItem(
            new LethalConfig.ConfigItems.FloatInputFieldConfigItem(poopInfectionChance, new LethalConfig.ConfigItems.Options.FloatInputFieldOptions() { RequiresRestart = false, Min = 0, Max = 100 }));
            LethalConfig.LethalConfigManager.AddConfigItem(
            new LethalConfig.ConfigItems.FloatInputFieldConfigItem(magnetInfectionChance, new LethalConfig.ConfigItems.Options.FloatInputFieldOptions() { RequiresRestart = false, Min = 0, Max = 100 }));

            LethalConfig.LethalConfigManager.AddConfigItem(
            new LethalConfig.ConfigItems.FloatInputFieldConfigItem(magnetCarMinSpawnDelay, new LethalConfig.ConfigItems.Options.FloatInputFieldOptions() { RequiresRestart = false, Min = 0, Max = 100000 }));
            LethalConfig.LethalConfigManager.AddConfigItem(
            new LethalConfig.ConfigItems.FloatInputFieldConfigItem(magnetCarMaxSpawnDelay, new LethalConfig.ConfigItems.Options.FloatInputFieldOptions() { RequiresRestart = false, Min = 0, Max = 100000 }));
            LethalConfig.LethalConfigManager.AddConfigItem(
            new LethalConfig.ConfigItems.FloatInputFieldConfigItem(magnetCarBaseForce, new LethalConfig.ConfigItems.Options.FloatInputFieldOptions() { RequiresRestart = false, Min = -100, Max = 100 }));
        }

        public static class Assets
        {
            /// <summary>
            /// Null when the bundle file could not be loaded; Awake's content loader reads every
            /// prefab from it.
            /// </summary>
            public static AssetBundle MainAssetBundle;
            public static void PopulateAssets()
            {
                // The bundle file must sit in the same folder as the executing plugin assembly.
                string sAssemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                MainAssetBundle = AssetBundle.LoadFromFile(Path.Combine(sAssemblyLocation, "bcs_plaguesofdoom"));
                // AssetBundle.LoadFromFile returns null on a missing or invalid file instead of
                // throwing, so this check is the only sign of failure.
                if (MainAssetBundle == null)
                {
                    Plugin.Logger.LogError("Failed to load custom assets.");
                }
            }
        }
    }
}
