/*
 * Runs a networked plague that attaches to the nearest eligible player or monster. For a player
 * host, it periodically spawns copies of a vehicle near that player and pulls them toward the
 * player with growing strength. Start picks the victim once and registers the instance in a static
 * list. Update then glues the object to its victim on every peer, while only the host advances
 * severity, sends the RPCs that drive the infected player's HUD and everyone's sparks, and runs
 * the symptoms. One severity value, counted in seconds of infection, both shortens the spawn delay
 * and raises the pull force through getSeverityDivisor.
 */
using BepInEx.Logging;
using GameNetcodeStuff;
using PlaguesOfDoom.src;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using PlaguesOfDoom.src.Soul_Devourer;

namespace PlaguesOfDoom
{
    public class CarPlague : NetworkBehaviour
    {
        /// <summary>
        /// Registry of live instances: each one adds itself at the end of Start and removes itself
        /// in OnDestroy.
        /// </summary>
        public static List<CarPlague> plagues = [];
        public enum State
        {
            SearchingForPlayer
        };
        /// <summary>
        /// Seconds that a spawned car and its empty holder object exist before the host destroys
        /// them.
        /// </summary>
        public static float carLifetime = 100f;

        [HideInInspector]
        public EnemyAI? enemyVictim = null;
        [HideInInspector]
        public PlayerControllerB? playerVictim = null;
        /// <summary>
        /// On the host this grows by Time.deltaTime each frame, so it equals seconds since
        /// attachment; other peers only receive it as RPC arguments.
        /// </summary>
        public float infectionSeverity = 0f;
        /// <summary>
        /// When true, Start skips every player, so only a monster can become the victim.
        /// </summary>
        public bool noPlayerInfectionAllowed = false;
        [HideInInspector]
        public float secondsToSpawnCar = 0f;
        public float severitySyncInterval = 0.25f;
        [HideInInspector]
        public float severitySyncTimer = 0f;
        /// <summary>
        /// Stays 1 for player victims; for monsters it holds MeasureMonsterScale's result, which
        /// each particle sync sends so clients scale the sparks.
        /// </summary>
        private float enemyScaleEst = 1f;
        /// <summary>
        /// Per-axis bounds of the random offset that SendCar adds to the player's position before
        /// snapping to the NavMesh.
        /// </summary>
        private float spawnCarMinRadius = 5f;
        private float spawnCarMaxRadius = 30f;

        /// <summary>
        /// Starts at zero, so the first RunSymptoms call with a player victim pulls cars at once.
        /// </summary>
        public float secondsToGravitate = 0f;
        public static float gravitateMinTime = 0.25f; // how often the checking for force happens
        public static float gravitateMaxTime = 1f;
        public ParticleSystem sparkParticleStream;
        public GameObject burstParticles;
        public List<Rigidbody> carRigidBodies = [];

        public static float playerReferenceHeight = 2f; // empiric medium estimation for players
        public static float lateralForceMult = 0.15f; // sideways pull
        public static float upwardForceMult = 0.015f; // vertical lift
        private float particleSyncTimer = 0f; // client side timer to reset particle rate even if no sync occurs
        /// <summary>
        /// Severity gain per second inside the divisor; at 0.004 the divisor reaches its cap of 4
        /// after 750 seconds.
        /// </summary>
        private float progressionSpeed = 0.004f;

        [Header("AI Debug")]
        public bool debugThoughts = true;
        public AudioSource magnetContinuousNoise;
        public static Action<Vector3> SpawnRequested;
        /// <summary>
        /// Returns false once the ridden monster dies, even before the host destroys this plague.
        /// </summary>
        public bool IsRiding(EnemyAI mob) => enemyVictim != null && enemyVictim == mob && !enemyVictim.isEnemyDead;
        public bool IsRiding(PlayerControllerB ply) => playerVictim != null && playerVictim == ply;

        public void Start()
        {
            PlagueInfectionHUD.EnsureExists();

            // Severity is still zero here, so the delay is not shortened yet.
            secondsToSpawnCar = UnityEngine.Random.Range(Plugin.magnetCarMinSpawnDelay.Value, Plugin.magnetCarMaxSpawnDelay.Value);

            // Shared by both loops, so a monster wins only if it is strictly closer than the best
            // player found.
            float best = 99999f;

            // closest player
            PlayerControllerB? bestPlayer = null;
            foreach (var p in RoundManager.Instance.playersManager.allPlayerScripts)
            {
                if (p == null || p.isPlayerDead || noPlayerInfectionAllowed)
                    continue;
                float d = Vector3.Distance(p.transform.position, transform.position);
                if (d < best)
                {
                    bestPlayer = p;
                    enemyVictim = null;
                    best = d;
                }
            }

            // closest monster
            EnemyAI? bestMob = null;
            var spawned = RoundManager.Instance.SpawnedEnemies;
            if (spawned != null)
            {
                foreach (var s in spawned)
                {
                    if (s == null || s.isEnemyDead) continue;
                    float d = Vector3.Distance(s.transform.position, transform.position);
                    if (d < best)
                    {
                        bestMob = s;
                        // A closer monster discards the player candidate, so at most one victim is
                        // set below.
                        bestPlayer = null;
                        best = d;
                    }
                }
            }

            if (bestMob != null)
            {
                enemyVictim = bestMob;
                Think($"attached to monster -> {EnemyLabel(enemyVictim)} at {best:F1}m");
                // Scales the spark stream to the monster's body relative to a player-sized one.
                float scale = MeasureMonsterScale(enemyVictim);
                sparkParticleStream.transform.localScale = new Vector3(scale, scale, scale);
                enemyScaleEst = scale;
            }
            else if (bestPlayer != null)
            {
                playerVictim = bestPlayer;
                Think($"attached to player -> {playerVictim.playerUsername} at {best:F1}m");
            }
            else
            {
                Debug.LogError("Loadstone Rot -> Attachment Failure Error, the plague will not function properly.");
            }
            sparkParticleStream.Play();
            plagues.Add(this);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            plagues.Remove(this);
        }

        public void Update()
        {
            // Restarts the stream if anything has stopped it.
            if (!sparkParticleStream.isPlaying)
                sparkParticleStream.Play();

            // Glue To Host
            if (playerVictim)
            {
                transform.position = playerVictim.transform.position;
                transform.rotation = playerVictim.transform.rotation;
            }
            if (enemyVictim)
            {
                transform.position = enemyVictim.transform.position;
                transform.rotation = enemyVictim.transform.rotation;
            }
            // Host plague progression
            if (!RoundManager.Instance.IsHost)
                return;
            // Increment the virus severity as time goes on
            infectionSeverity += Time.deltaTime;
            if (playerVictim)
            {
                // The dead player's HUD is cleared by RPC before the plague object is destroyed.
                if (playerVictim.isPlayerDead)
                {
                    InfectionClearedClientRpc(playerVictim.NetworkObjectId);
                    Destroy(gameObject);
                    return;
                }
                severitySyncTimer -= Time.deltaTime;
                // Throttles HUD updates to one RPC per severitySyncInterval, four per second at
                // the default 0.25.
                if (severitySyncTimer <= 0f)
                {
                    severitySyncTimer = severitySyncInterval;
                    InfectionSyncClientRpc(playerVictim.NetworkObjectId, infectionSeverity);
                }

                // The RPC also runs on the host and resets particleSyncTimer to 0.5, so particles
                // resync about every half second rather than every frame.
                if (particleSyncTimer < 0f)
                    ParticleSyncClientRpc(infectionSeverity, enemyScaleEst);

                RunSymptoms();
            }
            else if (enemyVictim)
            {
                if (enemyVictim.isEnemyDead)
                {
                    Destroy(gameObject);
                    return;
                }

                if (particleSyncTimer < 0f)
                    ParticleSyncClientRpc(infectionSeverity, enemyScaleEst);

                RunSymptoms();
            }
            // These countdowns tick every host frame that reaches here, including frames with no
            // victim attached.
            secondsToSpawnCar -= Time.deltaTime;
            secondsToGravitate -= Time.deltaTime;
            particleSyncTimer -= Time.deltaTime;
        }

        private void RunSymptoms()
        {
            // Both symptoms require a player victim, so with a monster host this only computes the
            // divisor. For example, a rolled 20 s delay at severity 250 gives divisor 2 and a 10 s
            // wait.
            float divisor = getSeverityDivisor();
            if (secondsToSpawnCar <= 0f && playerVictim != null)
            {
                SendCar();
                secondsToSpawnCar = UnityEngine.Random.Range(Plugin.magnetCarMinSpawnDelay.Value, Plugin.magnetCarMaxSpawnDelay.Value) / divisor;
            }
            if (secondsToGravitate <= 0f && playerVictim != null)
            {
                Gravitate();
                // The pull interval is random and not scaled, so severity changes only the force
                // of each pull.
                secondsToGravitate = UnityEngine.Random.Range(gravitateMinTime, gravitateMaxTime);
            }
        }

        public void Gravitate()
        {
            // Drops cars Unity has already destroyed, for example after carLifetime, so the loop
            // never touches them.
            carRigidBodies.RemoveAll(c => c == null);
            foreach (var carRigidBody in carRigidBodies)
            {

                if (carRigidBody != null && carRigidBody.gameObject != null)
                {
                    // VelocityChange ignores mass, so each pull adds base × divisor to the car's
                    // speed toward the player; a base of 2 at divisor 4 adds 8 m/s.
                    float force = Plugin.magnetCarBaseForce.Value * getSeverityDivisor();
                    Vector3 directionToPlayer = Vector3.Normalize(playerVictim.transform.position - carRigidBody.transform.position);
                    carRigidBody.AddForce(directionToPlayer * force, ForceMode.VelocityChange);
                }
            }
        }

        private void SendCar()
        {
            if (playerVictim == null)
                return;

            try
            {
                Debug.Log("LordeLia: Spawning Magnetized Car (Lodestone Rot)");

                Vector3 target = playerVictim.transform.position;
                // Each axis moves 5–30 m in a random direction, since an integer Range(0, 2)
                // returns 0 or 1.
                target.x += UnityEngine.Random.Range(spawnCarMinRadius, spawnCarMaxRadius) * (UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1);
                target.y += UnityEngine.Random.Range(spawnCarMinRadius, spawnCarMaxRadius) * (UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1);
                target.z += UnityEngine.Random.Range(spawnCarMinRadius, spawnCarMaxRadius) * (UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1);
                // Snaps to the nearest NavMesh point within 60 m; if none exists, no car appears,
                // but RunSymptoms still resets the timer.
                if (NavMesh.SamplePosition(target, out NavMeshHit hit, spawnCarMaxRadius * 2, NavMesh.AllAreas))
                {
                    // FindObjectsOfTypeAll also returns inactive objects and loaded assets, and
                    // the first VehicleController becomes the template; with none, the index
                    // throws into the catch below.
                    VehicleController originalCar = Resources.FindObjectsOfTypeAll(typeof(VehicleController))[0] as VehicleController;

                    // The car is parented under a new empty GameObject, which is why that parent
                    // is destroyed with it later.
                    GameObject car = Instantiate(originalCar.gameObject, hit.position, playerVictim.transform.rotation, new GameObject().transform);
                    // Passing true makes the network object be destroyed with the scene.
                    car.GetComponent<NetworkObject>().Spawn(true);
                    car.GetComponent<VehicleController>().hasBeenSpawned = true;
                    carRigidBodies.Add(car.GetComponent<Rigidbody>());

                    // Each client sets the same flag on its own replica of the car.
                    SetSpawnedStatusClientRpc(car.GetComponent<NetworkObject>());
                    // Only the host spawned the car, so only the host schedules its removal, and
                    // that of the empty holder it was placed under, after carLifetime seconds.
                    if (RoundManager.Instance.IsHost)
                    {
                        Destroy(car, carLifetime);
                        Destroy(car.transform.parent.gameObject, carLifetime);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"LordeLia Exception from spawning Magnetized Car -> {ex}");
            }
        }

        [ClientRpc]
        public void SetSpawnedStatusClientRpc(NetworkObjectReference carReference)
        {
            // The reference may not resolve on a client that lacks the object; the flag then stays
            // unset there and only a warning is logged.
            if (!carReference.TryGet(out var networkObject))
            {
                Debug.LogWarning("Could not resolve spawned car.");
                return;
            }

            VehicleController car = networkObject.GetComponent<VehicleController>();
            // These are the main fixes preventing persistent issues with spawned cars
            car.hasBeenSpawned = true;
        }

        [ServerRpc(RequireOwnership = false)]
        public void DestroySelfServerRpc()
        {
            Destroy(gameObject);
        }

        // Client side
        [ClientRpc]
        public void InfectionSyncClientRpc(ulong pid, float severity)
        {
            // Sent to all clients; each compares its own player's network id, so only the infected
            // player's HUD changes.
            PlayerControllerB localplayer = RoundManager.Instance.playersManager.localPlayerController;
            if (localplayer == null)
                return;
            if (localplayer.NetworkObjectId != pid)
                return;

            // Details are written before the severity report so the HUD shows this plague's names.
            SetInfectionDetails();
            PlagueStatus.ReportInfection(severity);
        }

        // Client side to enforce updates on any late joiners
        [ClientRpc]
        public void ParticleSyncClientRpc(float severity, float scale)
        {
            // Emission is severity / 5 particles per second, capped at 100: severity 100 gives 20,
            // and the cap is reached at 500.
            sparkParticleStream.emissionRate = Math.Min(severity / 5, 100);
            sparkParticleStream.gameObject.transform.localScale = new Vector3(scale, scale, scale);
            // This also runs on the host, where Update counts it down; the next sync fires once it
            // drops below zero.
            particleSyncTimer = 0.5f;
        }

        // Client side
        [ClientRpc]
        public void InfectionClearedClientRpc(ulong pid)
        {
            PlayerControllerB localplayer = RoundManager.Instance.playersManager.localPlayerController;
            if (localplayer == null)
                return;
            if (localplayer.NetworkObjectId != pid)
                return;

            PlagueStatus.ReportClear();
        }

        /// <summary>
        /// Overwrites static PlagueStatus text fields; the five stage names are kept in order from
        /// first to terminal.
        /// </summary>
        public static void SetInfectionDetails()
        {
            PlagueStatus.VirusName = "Lodestone Rot";
            PlagueStatus.VirusStrain = "STRAIN MG-TO";
            PlagueStatus.CureHint = "CURE: TZP";
            PlagueStatus.StageNames =
            [
                "STAGE 1 - INCUBATING FUNGUS",
                "STAGE 2 - CONSTRUCTING MAGNETIC FIELD",
                "STAGE 3 - SKELETAL COMPOUNDS COMPROMISED",
                "STAGE 4 - LIVING MAGNET",
                "STAGE 5 - TERMINAL"
            ];
        }

        public float getSeverityDivisor()
        {
            // Rises linearly from 1 to a cap of 4, e.g. 2 at severity 250. It divides spawn delays
            // and multiplies pull force.
            return Math.Min(1f + infectionSeverity * progressionSpeed, 4);
        }

        public static float MeasureMonsterScale(EnemyAI mob)
        {
            if (mob == null)
                return 1f;
            // Solid and all-collider extents are tracked separately, so trigger colliders count
            // only as a fallback.
            float height = 0f, width = 0f;
            float anyHeight = 0f, anyWidth = 0f;
            foreach (var col in mob.GetComponentsInChildren<UnityEngine.Collider>())
            {
                if (col == null)
                    continue;
                Vector3 size = col.bounds.size;
                anyHeight = Mathf.Max(anyHeight, size.y);
                // Width is the larger horizontal axis of each collider's world bounds.
                anyWidth = Mathf.Max(anyWidth, Mathf.Max(size.x, size.z));
                if (col.isTrigger)
                    continue;
                height = Mathf.Max(height, size.y);
                width = Mathf.Max(width, Mathf.Max(size.x, size.z));
            }
            // Used when no solid collider has a meaningful height.
            if (height <= 0.01f)
            {
                height = anyHeight;
                width = anyWidth;
            }
            // With no usable collider at all, the neutral scale is returned.
            if (height <= 0.01f)
                return 1f;
            float heightScale = height / playerReferenceHeight;
            float widthScale = width / playerReferenceHeight;
            // Geometric mean of height and width relative to a 2 m player, clamped to 0.5–6; a
            // monster 6 m tall and 3 m wide gives sqrt(3 × 1.5) ≈ 2.12.
            return Mathf.Clamp(Mathf.Sqrt(heightScale * widthScale), 0.5f, 6f);
        }

        public Vector3 GetRandomLateralPosition(Transform target)
        {
            // Adds up to 0.5 m of jitter on x and z and leaves the height unchanged.
            Vector3 newPos = target.position;
            newPos.x += UnityEngine.Random.Range(-0.5f, 0.5f);
            newPos.z += UnityEngine.Random.Range(-0.5f, 0.5f);
            return newPos;
        }

        public PlayerControllerB? GetPlayer(ulong pid)
        {
            // Linear search by network object id; returns null when no player matches.
            foreach (var p in RoundManager.Instance.playersManager.allPlayerScripts)
                if (p.NetworkObjectId == pid)
                    return p;
            return null;
        }

        private string EnemyLabel(EnemyAI mob)
        {
            // Falls back from the enemy type name to the object name, or to "null" for a missing
            // monster.
            if (mob == null) return "null";
            if (mob.enemyType == null) return mob.name;
            return mob.enemyType.enemyName;
        }

        private void Think(string msg)
        {
            // Logs only while debugThoughts is set, which is true by default.
            if (!debugThoughts) return;
            Debug.Log($"[PoopPlague@{Time.time:F1}] {msg}");
        }
    }
}
