/*
 * A plague component attaches at startup to whichever living player or monster is nearest, follows
 * it every frame on every peer, and lets only the host advance the infection and its timers. The
 * host's Update feeds RunSymptoms, which calls SendFart and SendPoop and starts chains of repeated
 * bursts; these pick player or monster client RPCs that play sounds, spawn piles and push things
 * around on every client. For a player carrier the host also broadcasts the severity on a fixed
 * interval and sends a clear message on death, and only the matching local client updates its
 * PlagueStatus readout. The component destroys itself when its carrier dies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameNetcodeStuff;
using PlaguesOfDoom.src.Soul_Devourer;
using Unity.Netcode;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PlaguesOfDoom {
    public class PoopPlague : NetworkBehaviour {
        public enum State {
            SearchingForPlayer
        }

        /// <summary>
        /// Static registry of live plagues: each instance adds itself at the end of Start and
        /// removes itself in OnDestroy, so the list holds only started, not yet destroyed
        /// components.
        /// </summary>
        public static List<PoopPlague> plagues = new List<PoopPlague>();

        /// <summary>
        /// When true, Start skips every player, so only monsters can become the carrier.
        /// </summary>
        public bool noPlayerInfectionAllowed = false;
        [HideInInspector]
        public EnemyAI enemyVictim = null;
        [HideInInspector]
        public PlayerControllerB playerVictim = null;
        public float pileLifetime = 120f;
        /// <summary>
        /// Grows by Time.deltaTime in the host's Update, so on the host it counts seconds since
        /// attachment. The thresholds 56 and 128 compared against it switch on knockback and extra
        /// droppings.
        /// </summary>
        public float infectionSeverity = 0f;
        [HideInInspector]
        public float secondsToFart = 0f;
        [HideInInspector]
        public float secondsToFartChain = 0f;
        [HideInInspector]
        public float secondsToPoop = 0f;
        public float severitySyncInterval = 0.25f;
        [HideInInspector]
        public float severitySyncTimer = 0f;

        /// <summary>
        /// Per-second growth of the divisor from getSeverityDivisor, e.g. 0.004 adds 1 to the
        /// divisor every 250 seconds.
        /// </summary>
        private float progressionSpeed = 0.004f;
        /// <summary>
        /// Set for the whole run of FartChainCoroutine so RunSymptoms never starts a second chain
        /// on top of a running one.
        /// </summary>
        private bool chainActive = false;

        public float fartPlaceOffsetY = 0.1f;
        /// <summary>
        /// The burst's scale before any chain, captured in Start; each chain start scales this,
        /// so repeated chains do not compound the size.
        /// </summary>
        private Vector3 burstBaseScale;

        public ParticleSystem plagueParticles;
        public GameObject poopBurstParticles;
        public GameObject poopPile;
        public AudioSource[] fartnoises;
        public AudioSource fartLaunchNoise;
        public AudioSource poopNoise;

        [Header("AI Debug")]
        public bool debugThoughts = true;

        /// <summary>
        /// Shared ranges, in seconds, for the random intervals; RunSymptoms divides them by the
        /// severity divisor, so intervals shrink as the infection worsens.
        /// </summary>
        public static float fartMinTime = 0f;
        public static float fartMaxTime = 14f;
        public static float fartChainMinTime = 3f;
        public static float fartChainMaxTime = 120f;
        public static float poopMinTime = 4f;
        public static float poopMaxTime = 240f;
        public static float modelPlaceOffsetY = 0.12f;
        /// <summary>
        /// Height in units that a monster's collider size is compared against in
        /// MeasureMonsterScale.
        /// </summary>
        public static float playerReferenceHeight = 2f;
        /// <summary>
        /// Multipliers on the strength values passed to Landmine.SpawnExplosion: 17 × 0.15 = 2.55
        /// for the lateral burst and 15 × 0.015 = 0.225 for the burst under the carrier.
        /// </summary>
        public static float lateralForceMult = 0.15f;
        public static float upwardForceMult = 0.015f;
        public static Action<Vector3> SpawnRequested;

        /// <summary>
        /// A monster counts as ridden only while it is still alive; a player counts even after
        /// death, since that case is handled by Update destroying the plague.
        /// </summary>
        public bool IsRiding(EnemyAI mob) => enemyVictim != null && enemyVictim == mob && !enemyVictim.isEnemyDead;
        public bool IsRiding(PlayerControllerB ply) => playerVictim != null && playerVictim == ply;

        public void Start() {
            PlagueInfectionHUD.EnsureExists();
            // Initial countdowns are rolled without the severity divisor because infectionSeverity
            // is still 0 here.
            secondsToFart = Random.Range(fartMinTime, fartMaxTime);
            secondsToFartChain = Random.Range(fartChainMinTime, fartChainMaxTime);
            secondsToPoop = Random.Range(poopMinTime, poopMaxTime);

            // Sentinel distance; any entity found will be closer than this.
            float bestDist = 99999f;
            PlayerControllerB bestPlayer = null;
            EnemyAI bestEnemy = null;

            foreach (PlayerControllerB ply in RoundManager.Instance.playersManager.allPlayerScripts) {
                // Dead or null entries are skipped so a carrier is always alive at attachment
                // time.
                if (ply == null || ply.isPlayerDead || noPlayerInfectionAllowed)
                    continue;
                float dist = Vector3.Distance(ply.transform.position, transform.position);
                if (dist < bestDist) {
                    bestPlayer = ply;
                    bestEnemy = null;
                    bestDist = dist;
                }
            }

            // Monsters are compared against the best player distance, so a monster replaces the
            // player only when strictly closer; a tie keeps the player.
            List<EnemyAI> mobs = RoundManager.Instance.SpawnedEnemies;
            if (mobs != null) {
                foreach (EnemyAI mob in mobs) {
                    if (mob == null || mob.isEnemyDead) continue;
                    float dist = Vector3.Distance(mob.transform.position, transform.position);
                    if (dist < bestDist) {
                        bestEnemy = mob;
                        bestPlayer = null;
                        bestDist = dist;
                    }
                }
            }

            if (bestEnemy != null) {
                enemyVictim = bestEnemy;
                Think("attached to monster -> " + EnemyLabel(enemyVictim) + " at " + bestDist.ToString("F1") + "m");
            } else if (bestPlayer != null) {
                playerVictim = bestPlayer;
                Think("attached to player -> " + playerVictim.playerUsername + " at " + bestDist.ToString("F1") + "m");
            } else {
                // With no carrier both victim fields stay null, so Update neither follows anything
                // nor runs symptoms.
                Debug.LogError("Attachment Failure Error, the plague will not function properly.");
            }

            // The burst particle object stays hidden until StartFartChainClientRpc shows it.
            burstBaseScale = poopBurstParticles.transform.localScale;
            poopBurstParticles.SetActive(false);
            plagues.Add(this);
        }

        public override void OnDestroy() {
            base.OnDestroy();
            plagues.Remove(this);
        }

        /// <summary>
        /// Runs on every peer: the plague object snaps to its carrier's position and rotation each
        /// frame, so sounds and particles parented to it come from the carrier.
        /// </summary>
        public void Update() {
            if (playerVictim) {
                transform.position = playerVictim.transform.position;
                transform.rotation = playerVictim.transform.rotation;
            }
            if (enemyVictim) {
                transform.position = enemyVictim.transform.position;
                transform.rotation = enemyVictim.transform.rotation;
            }

            // Everything below is host only; clients receive results through the client RPCs.
            if (!RoundManager.Instance.IsHost)
                return;

            infectionSeverity += Time.deltaTime;

            if (playerVictim) {
                if (playerVictim.isPlayerDead) {
                    // Clients are told the infection cleared before the object is destroyed,
                    // because the RPC is sent from this object.
                    InfectionClearedClientRpc(playerVictim.NetworkObjectId);
                    Destroy(gameObject);
                    return;
                }
                severitySyncTimer -= Time.deltaTime;
                // With a 0.25 s interval this sends about four severity updates per second, only
                // for player carriers.
                if (severitySyncTimer <= 0f) {
                    severitySyncTimer = severitySyncInterval;
                    InfectionSyncClientRpc(playerVictim.NetworkObjectId, infectionSeverity);
                }
                RunSymptoms();
            }
            else if (enemyVictim) {
                if (enemyVictim.isEnemyDead) {
                    Destroy(gameObject);
                    return;
                }
                RunSymptoms();
            }

            // Timers are decremented after RunSymptoms, so a timer that hit zero last frame has
            // already been re-rolled before this subtraction.
            secondsToFart -= Time.deltaTime;
            secondsToFartChain -= Time.deltaTime;
            secondsToPoop -= Time.deltaTime;
        }

        // Common stuff that both player and enemy "carriers" experience
        private void RunSymptoms() {
            // Divisor from getSeverityDivisor; at 500 seconds it is 1 + 500 × 0.004 = 3, so a fart
            // interval rolled from 0 to 14 s becomes 0 to about 4.7 s.
            float divisor = getSeverityDivisor();

            if (secondsToFart <= 0f) {
                SendFart();
                secondsToFart = Random.Range(fartMinTime, fartMaxTime) / divisor;
            }
            if (secondsToFartChain <= 0f) {
                // While a chain is running, the chain timer is not re-rolled and keeps going
                // negative, so a new chain starts on the first frame after the current one ends.
                if (!chainActive) {
                    StartFartChainClientRpc();
                    // The gap between bursts in the chain shrinks with severity, and the count
                    // comes from RandomRangeInt(3, 18).
                    StartCoroutine(FartChainCoroutine(Random.Range(0.1f, 2.2f) / divisor, Random.RandomRangeInt(3, 18)));
                    secondsToFartChain = Random.Range(fartChainMinTime, fartChainMaxTime) / divisor;
                }
            }
            if (secondsToPoop <= 0f) {
                SendPoop();
                float mult = 1f;
                // Past 128 seconds the upper bound of the dropping interval is divided by 1.5 and
                // chains also drop piles.
                if (infectionSeverity > 128f) {
                    mult += 0.5f;
                }
                // The divisor also adds infectionSeverity / 60. At 150 s: divisor 1.6 + 2.5 = 4.1
                // and the range 4 to 160 becomes about 1 to 39 seconds.
                secondsToPoop = Random.Range(poopMinTime, poopMaxTime / mult) / (divisor + (infectionSeverity / 60f));
            }
        }

        private void SendFart() {
            // The sound index is rolled on the host and sent, so every client plays the same clip.
            int fartsound = Random.RandomRangeInt(0, fartnoises.Length);
            if (playerVictim != null) {
                // Knockback is enabled only past 56 seconds of infection and never while the
                // player is on a ladder.
                FartPlayerClientRpc(playerVictim.NetworkObjectId, GetRandomLateralPosition(playerVictim.transform), fartsound, infectionSeverity > 56f && !playerVictim.isClimbingLadder);
            }
            else if (enemyVictim != null) {
                // The monster's ground point is computed on the host, unlike the player path,
                // where each client reads the player's position. Knockback, past 56 seconds, is
                // decided here too, since only the host's severity grows.
                Vector3 groundPos = enemyVictim.transform.position;
                groundPos.y -= fartPlaceOffsetY;
                FartMonsterClientRpc(GetRandomLateralPosition(enemyVictim.transform), groundPos, fartsound, infectionSeverity > 56f);
            }
        }

        private void SendPoop() {
            if (playerVictim != null) {
                PoopClientRpc(playerVictim.NetworkObjectId);
            }
            else if (enemyVictim != null) {
                Vector3 groundPos = enemyVictim.transform.position;
                groundPos.y -= modelPlaceOffsetY;
                PoopMonsterClientRpc(groundPos, enemyVictim.transform.rotation);
            }
        }

        // -------------------------
        // SERVER RPCs
        // -------------------------

        [ServerRpc(RequireOwnership = false)]
        public void DestroySelfServerRpc() {
            // Any client may call this since ownership is not required. A client-side call
            // serializes an empty message to the server, and the server-side execution destroys
            // the plague object.
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;
            ServerRpcParams serverRpcParams = default;
            if (__rpc_exec_stage != __RpcExecStage.Server && (nm.IsClient || nm.IsHost)) {
                {
                    var bufferWriter = __beginSendServerRpc(1962921830u, serverRpcParams, RpcDelivery.Reliable);
                    __endSendServerRpc(ref bufferWriter, 1962921830u, serverRpcParams, RpcDelivery.Reliable);
                }
            }
            if (__rpc_exec_stage == __RpcExecStage.Server && (nm.IsServer || nm.IsHost)) {
                __rpc_exec_stage = __RpcExecStage.None;
                Destroy(gameObject);
            }
        }

        // -------------------------
        // CLIENT RPCs
        // -------------------------

        [ClientRpc]
        public void InfectionSyncClientRpc(ulong pid, float severity) {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;
            ClientRpcParams clientRpcParams = default;
            if (__rpc_exec_stage != __RpcExecStage.Execute && (nm.IsServer || nm.IsHost)) {
                {
                    var bufferWriter = __beginSendClientRpc(2651633768u, clientRpcParams, RpcDelivery.Reliable);
                    BytePacker.WriteValueBitPacked(bufferWriter, pid);
                    bufferWriter.WriteValueSafe(in severity, default(FastBufferWriter.ForPrimitives));
                    __endSendClientRpc(ref bufferWriter, 2651633768u, clientRpcParams, RpcDelivery.Reliable);
                }
            }
            if (__rpc_exec_stage == __RpcExecStage.Execute && (nm.IsClient || nm.IsHost)) {
                __rpc_exec_stage = __RpcExecStage.None;

                PlayerControllerB localPlayer = RoundManager.Instance.playersManager.localPlayerController;
                if (localPlayer == null) return;
                if (localPlayer.NetworkObjectId != pid) return;

                // The virus names and stage labels are rewritten before every report, so the
                // readout shows this plague's text even if other code changed PlagueStatus.
                SetInfectionDetails();
                PlagueStatus.ReportInfection(severity);
            }
        }

        [ClientRpc]
        public void InfectionClearedClientRpc(ulong pid) {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;
            ClientRpcParams clientRpcParams = default;
            if (__rpc_exec_stage != __RpcExecStage.Execute && (nm.IsServer || nm.IsHost)) {
                {
                    var bufferWriter = __beginSendClientRpc(3451390639u, clientRpcParams, RpcDelivery.Reliable);
                    BytePacker.WriteValueBitPacked(bufferWriter, pid);
                    __endSendClientRpc(ref bufferWriter, 3451390639u, clientRpcParams, RpcDelivery.Reliable);
                }
            }
            if (__rpc_exec_stage == __RpcExecStage.Execute && (nm.IsClient || nm.IsHost)) {
                __rpc_exec_stage = __RpcExecStage.None;

                PlayerControllerB localPlayer = RoundManager.Instance.playersManager.localPlayerController;
                if (localPlayer == null) return;
                if (localPlayer.NetworkObjectId != pid) return;

                PlagueStatus.ReportClear();
            }
        }

        /// <summary>
        /// Fills the static PlagueStatus text fields used by the status readout; the five stage
        /// names are replaced by a new array each call.
        /// </summary>
        public static void SetInfectionDetails() {
            PlagueStatus.VirusName = "Diarrhea Diabolica";
            PlagueStatus.VirusStrain = "STRAIN RN-7";
            PlagueStatus.CureHint = "CURE: TZP";
            PlagueStatus.StageNames = new[] {
                "STAGE 1 - INCUBATING VIRUS",
                "STAGE 2 - GUT INFLAMMATION/COLONIZATION",
                "STAGE 3 - MICROBIOME COLONIZED",
                "STAGE 4 - CELLULAR DESTRUCTION",
                "STAGE 5 - TERMINAL" 
            };
        }

        /// <summary>
        /// Grows linearly from 1 and caps at 4, which with progressionSpeed 0.004 happens at 750
        /// seconds; all intervals divided by it therefore shrink to at most a quarter.
        /// </summary>
        public float getSeverityDivisor() {
            return Math.Min(1f + infectionSeverity * progressionSpeed, 4f);
        }

        [ClientRpc]
        public void PoopClientRpc(ulong pid) {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;
            ClientRpcParams clientRpcParams = default;
            if (__rpc_exec_stage != __RpcExecStage.Execute && (nm.IsServer || nm.IsHost)) {
                {
                    var bufferWriter = __beginSendClientRpc(3280028637u, clientRpcParams, RpcDelivery.Reliable);
                    BytePacker.WriteValueBitPacked(bufferWriter, pid);
                    __endSendClientRpc(ref bufferWriter, 3280028637u, clientRpcParams, RpcDelivery.Reliable);
                }
            }
            if (__rpc_exec_stage == __RpcExecStage.Execute && (nm.IsClient || nm.IsHost)) {
                __rpc_exec_stage = __RpcExecStage.None;
                // Each client looks the player up by network object id and places the pile
                // slightly below the player's feet, facing the player's way.
                PlayerControllerB player = GetPlayer(pid);
                Vector3 poopPlace = player.transform.position;
                poopPlace.y -= modelPlaceOffsetY;
                GameObject pile = Instantiate(poopPile, poopPlace, player.transform.rotation);
                poopNoise.PlayOneShot(poopNoise.clip);
                // Piles are removed locally after pileLifetime seconds, 120 by default.
                Destroy(pile, pileLifetime);
            }
        }

        [ClientRpc]
        public void PoopMonsterClientRpc(Vector3 position, Quaternion rotation) {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;
            ClientRpcParams clientRpcParams = default;
            if (__rpc_exec_stage != __RpcExecStage.Execute && (nm.IsServer || nm.IsHost)) {
                {
                    var bufferWriter = __beginSendClientRpc(3614122076u, clientRpcParams, RpcDelivery.Reliable);
                    bufferWriter.WriteValueSafe(position);
                    bufferWriter.WriteValueSafe(rotation);
                    __endSendClientRpc(ref bufferWriter, 3614122076u, clientRpcParams, RpcDelivery.Reliable);
                }
            }
            if (__rpc_exec_stage == __RpcExecStage.Execute && (nm.IsClient || nm.IsHost)) {
                __rpc_exec_stage = __RpcExecStage.None;

                GameObject pile = Instantiate(poopPile, position, rotation);
                // Pile size follows the monster's size as measured on this client, e.g. a factor
                // of 1.41 for a 4-unit tall, 2-unit wide monster.
                pile.transform.localScale *= MeasureMonsterScale(enemyVictim);
                poopNoise.PlayOneShot(poopNoise.clip);
                Destroy(pile, pileLifetime);
            }
        }

        //Crude method for measuring how tall and wide a monster is, for particle purposes
        public static float MeasureMonsterScale(EnemyAI mob) {
            // A null monster, which includes the player path, gives the neutral scale 1.
            if (mob == null) return 1f;

            float baseH = 0f;
            float baseW = 0f;
            float fallbackH = 0f;
            float fallbackW = 0f;
            // The largest height and width are tracked over all colliders as a fallback and over
            // solid, non-trigger colliders as the preferred measure.
            foreach (Collider col in mob.GetComponentsInChildren<Collider>()) {
                if (col == null) continue;
                Vector3 s = col.bounds.size;
                fallbackH = Mathf.Max(fallbackH, s.y);
                fallbackW = Mathf.Max(fallbackW, Mathf.Max(s.x, s.z));
                if (col.isTrigger) continue;
                baseH = Mathf.Max(baseH, s.y);
                baseW = Mathf.Max(baseW, Mathf.Max(s.x, s.z));
            }

            // If no solid collider has a height above 0.01, trigger colliders are used instead; if
            // those are also flat, the scale stays 1.
            if (baseH <= 0.01f) {
                baseH = fallbackH;
                baseW = fallbackW;
            }
            if (baseH <= 0.01f) return 1f;

            float heightRatio = baseH / playerReferenceHeight;
            float widthRatio = baseW / playerReferenceHeight;
            // Geometric mean of the ratios: a 4-unit tall, 2-unit wide monster gives sqrt(2 × 1) ≈
            // 1.41, clamped to the range 0.5 to 6.
            return Mathf.Clamp(Mathf.Sqrt(heightRatio * widthRatio), 0.5f, 6f);
        }

        /// <summary>
        /// Shifts the target's position by up to half a unit on x and z, keeping its height, so
        /// knockback pushes sideways in a random direction.
        /// </summary>
        public Vector3 GetRandomLateralPosition(Transform target) {
            Vector3 lateralForcePos = target.position;
            lateralForcePos.x += Random.Range(-0.5f, 0.5f);
            lateralForcePos.z += Random.Range(-0.5f, 0.5f);
            return lateralForcePos;
        }

        /// <summary>
        /// Runs on the host, started from RunSymptoms, and sends one burst per iteration through
        /// the same RPCs as single bursts.
        /// </summary>
        public IEnumerator FartChainCoroutine(float baseDelay, int quantity) {
            chainActive = true;
            for (int i = 0; i < quantity; i++) {
                SendFart();
                if (infectionSeverity > 128f) {
                    SendPoop();
                }
                // Each wait is 40 to 100 percent of baseDelay but never shorter than 0.15 s, so
                // high severity cannot make bursts nearly simultaneous.
                yield return new WaitForSeconds(Mathf.Max(0.15f, baseDelay * Random.Range(0.4f, 1f)));
            }
            // Only the host tells clients to hide the burst particles, matching the host-only
            // start in RunSymptoms.
            if (RoundManager.Instance.IsHost) {
                StopFartChainClientRpc();
            }
            // Cleared last so RunSymptoms can start the next chain on a later frame.
            chainActive = false;
        }

        [ClientRpc]
        public void StartFartChainClientRpc() {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;
            ClientRpcParams clientRpcParams = default;
            if (__rpc_exec_stage != __RpcExecStage.Execute && (nm.IsServer || nm.IsHost)) {
                {
                    var bufferWriter = __beginSendClientRpc(976496214u, clientRpcParams, RpcDelivery.Reliable);
                    __endSendClientRpc(ref bufferWriter, 976496214u, clientRpcParams, RpcDelivery.Reliable);
                }
            }
            if (__rpc_exec_stage == __RpcExecStage.Execute && (nm.IsClient || nm.IsHost)) {
                __rpc_exec_stage = __RpcExecStage.None;

                // On every client a chain start plays the launch sound, shows the burst particles
                // and sets them to their base size times the monster's measured size.
                fartLaunchNoise.PlayOneShot(fartLaunchNoise.clip);
                poopBurstParticles.SetActive(true);
                poopBurstParticles.transform.localScale = burstBaseScale * MeasureMonsterScale(enemyVictim);
            }
        }

        [ClientRpc]
        public void StopFartChainClientRpc() {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;
            ClientRpcParams clientRpcParams = default;
            if (__rpc_exec_stage != __RpcExecStage.Execute && (nm.IsServer || nm.IsHost)) {
                {
                    var bufferWriter = __beginSendClientRpc(2807728605u, clientRpcParams, RpcDelivery.Reliable);
                    __endSendClientRpc(ref bufferWriter, 2807728605u, clientRpcParams, RpcDelivery.Reliable);
                }
            }
            if (__rpc_exec_stage == __RpcExecStage.Execute && (nm.IsClient || nm.IsHost)) {
                __rpc_exec_stage = __RpcExecStage.None;
                // Hides the burst particles shown when the chain started.
                poopBurstParticles.SetActive(false);
            }
        }

        [ClientRpc]
        public void FartPlayerClientRpc(ulong pid, Vector3 lateralForcePosition, int soundIndex, bool pastlatent) {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;
            ClientRpcParams clientRpcParams = default;
            if (__rpc_exec_stage != __RpcExecStage.Execute && (nm.IsServer || nm.IsHost)) {
                {
                    var bufferWriter = __beginSendClientRpc(361897538u, clientRpcParams, RpcDelivery.Reliable);
                    BytePacker.WriteValueBitPacked(bufferWriter, pid);
                    bufferWriter.WriteValueSafe(lateralForcePosition);
                    BytePacker.WriteValueBitPacked(bufferWriter, soundIndex);
                    bufferWriter.WriteValueSafe(in pastlatent, default(FastBufferWriter.ForPrimitives));
                    __endSendClientRpc(ref bufferWriter, 361897538u, clientRpcParams, RpcDelivery.Reliable);
                }
            }
            if (__rpc_exec_stage == __RpcExecStage.Execute && (nm.IsClient || nm.IsHost)) {
                __rpc_exec_stage = __RpcExecStage.None;

                // The affected player is looked up by id; only the client that controls that
                // player gets the added drunkness, 0.14 per burst.
                PlayerControllerB player = GetPlayer(pid);
                PlayerControllerB LocalPlayer = RoundManager.Instance.playersManager.localPlayerController;
                if (LocalPlayer.NetworkObjectId == player.NetworkObjectId) {
                    LocalPlayer.drunkness += 0.14f;
                }
                // The host sets pastlatent past 56 s of infection and off on ladders. Two
                // explosions follow, a stronger one beside the player and a weak one just below
                // them.
                if (pastlatent) {
                    Vector3 upwardForcePos = player.transform.position;
                    upwardForcePos.y -= fartPlaceOffsetY;
                    Landmine.SpawnExplosion(lateralForcePosition, false, 0f, 0f, 0, 17f * lateralForceMult, null, false);
                    Landmine.SpawnExplosion(upwardForcePos, false, 0f, 0f, 0, 15f * upwardForceMult, null, false);
                }
                // The sound index chosen by the host selects the same clip on every client.
                fartnoises[soundIndex].PlayOneShot(fartnoises[soundIndex].clip);
            }
        }

        [ClientRpc]
        public void FartMonsterClientRpc(Vector3 lateralForcePosition, Vector3 upwardForcePosition, int soundIndex, bool pastlatent) {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;
            ClientRpcParams clientRpcParams = default;
            if (__rpc_exec_stage != __RpcExecStage.Execute && (nm.IsServer || nm.IsHost)) {
                {
                    var bufferWriter = __beginSendClientRpc(2110591788u, clientRpcParams, RpcDelivery.Reliable);
                    bufferWriter.WriteValueSafe(lateralForcePosition);
                    bufferWriter.WriteValueSafe(upwardForcePosition);
                    BytePacker.WriteValueBitPacked(bufferWriter, soundIndex);
                    bufferWriter.WriteValueSafe(in pastlatent, default(FastBufferWriter.ForPrimitives));
                    __endSendClientRpc(ref bufferWriter, 2110591788u, clientRpcParams, RpcDelivery.Reliable);
                }
            }
            if (__rpc_exec_stage == __RpcExecStage.Execute && (nm.IsClient || nm.IsHost)) {
                __rpc_exec_stage = __RpcExecStage.None;

                // The host sets pastlatent past 56 s of infection.
                if (pastlatent) {
                    Landmine.SpawnExplosion(lateralForcePosition, false, 0f, 0f, 0, 17f * lateralForceMult, null, false);
                    Landmine.SpawnExplosion(upwardForcePosition, false, 0f, 0f, 0, 15f * upwardForceMult, null, false);
                }
                fartnoises[soundIndex].PlayOneShot(fartnoises[soundIndex].clip);
            }
        }

        // -------------------------
        // RPC RECEIVE HANDLERS
        // -------------------------

        /// <summary>
        /// Puts a receive handler for each rpc hash into the network library's table; Plugin.Awake
        /// runs it. Each handler reads the arguments in the order they were written, marks the
        /// message as arrived and runs the rpc's body.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        internal static void InitializeRPCS_PoopPlague() {
            NetworkManager.__rpc_func_table.Add(1962921830u, __rpc_handler_1962921830);
            NetworkManager.__rpc_func_table.Add(2651633768u, __rpc_handler_2651633768);
            NetworkManager.__rpc_func_table.Add(3451390639u, __rpc_handler_3451390639);
            NetworkManager.__rpc_func_table.Add(3280028637u, __rpc_handler_3280028637);
            NetworkManager.__rpc_func_table.Add(3614122076u, __rpc_handler_3614122076);
            NetworkManager.__rpc_func_table.Add(976496214u, __rpc_handler_976496214);
            NetworkManager.__rpc_func_table.Add(2807728605u, __rpc_handler_2807728605);
            NetworkManager.__rpc_func_table.Add(361897538u, __rpc_handler_361897538);
            NetworkManager.__rpc_func_table.Add(2110591788u, __rpc_handler_2110591788);
        }

        private static void __rpc_handler_1962921830(NetworkBehaviour target, FastBufferReader reader) {
            NetworkManager nm = target.NetworkManager;
            if (nm == null || !nm.IsListening) return;
            target.__rpc_exec_stage = __RpcExecStage.Server;
            ((PoopPlague)target).DestroySelfServerRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }

        private static void __rpc_handler_2651633768(NetworkBehaviour target, FastBufferReader reader) {
            NetworkManager nm = target.NetworkManager;
            if (nm == null || !nm.IsListening) return;
            ByteUnpacker.ReadValueBitPacked(reader, out ulong pid);
            reader.ReadValueSafe(out float severity, default(FastBufferWriter.ForPrimitives));
            target.__rpc_exec_stage = __RpcExecStage.Execute;
            ((PoopPlague)target).InfectionSyncClientRpc(pid, severity);
            target.__rpc_exec_stage = __RpcExecStage.None;
        }

        private static void __rpc_handler_3451390639(NetworkBehaviour target, FastBufferReader reader) {
            NetworkManager nm = target.NetworkManager;
            if (nm == null || !nm.IsListening) return;
            ByteUnpacker.ReadValueBitPacked(reader, out ulong pid);
            target.__rpc_exec_stage = __RpcExecStage.Execute;
            ((PoopPlague)target).InfectionClearedClientRpc(pid);
            target.__rpc_exec_stage = __RpcExecStage.None;
        }

        private static void __rpc_handler_3280028637(NetworkBehaviour target, FastBufferReader reader) {
            NetworkManager nm = target.NetworkManager;
            if (nm == null || !nm.IsListening) return;
            ByteUnpacker.ReadValueBitPacked(reader, out ulong pid);
            target.__rpc_exec_stage = __RpcExecStage.Execute;
            ((PoopPlague)target).PoopClientRpc(pid);
            target.__rpc_exec_stage = __RpcExecStage.None;
        }

        private static void __rpc_handler_3614122076(NetworkBehaviour target, FastBufferReader reader) {
            NetworkManager nm = target.NetworkManager;
            if (nm == null || !nm.IsListening) return;
            reader.ReadValueSafe(out Vector3 position);
            reader.ReadValueSafe(out Quaternion rotation);
            target.__rpc_exec_stage = __RpcExecStage.Execute;
            ((PoopPlague)target).PoopMonsterClientRpc(position, rotation);
            target.__rpc_exec_stage = __RpcExecStage.None;
        }

        private static void __rpc_handler_976496214(NetworkBehaviour target, FastBufferReader reader) {
            NetworkManager nm = target.NetworkManager;
            if (nm == null || !nm.IsListening) return;
            target.__rpc_exec_stage = __RpcExecStage.Execute;
            ((PoopPlague)target).StartFartChainClientRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }

        private static void __rpc_handler_2807728605(NetworkBehaviour target, FastBufferReader reader) {
            NetworkManager nm = target.NetworkManager;
            if (nm == null || !nm.IsListening) return;
            target.__rpc_exec_stage = __RpcExecStage.Execute;
            ((PoopPlague)target).StopFartChainClientRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }

        private static void __rpc_handler_361897538(NetworkBehaviour target, FastBufferReader reader) {
            NetworkManager nm = target.NetworkManager;
            if (nm == null || !nm.IsListening) return;
            ByteUnpacker.ReadValueBitPacked(reader, out ulong pid);
            reader.ReadValueSafe(out Vector3 lateralForcePosition);
            ByteUnpacker.ReadValueBitPacked(reader, out int soundIndex);
            reader.ReadValueSafe(out bool pastlatent, default(FastBufferWriter.ForPrimitives));
            target.__rpc_exec_stage = __RpcExecStage.Execute;
            ((PoopPlague)target).FartPlayerClientRpc(pid, lateralForcePosition, soundIndex, pastlatent);
            target.__rpc_exec_stage = __RpcExecStage.None;
        }

        private static void __rpc_handler_2110591788(NetworkBehaviour target, FastBufferReader reader) {
            NetworkManager nm = target.NetworkManager;
            if (nm == null || !nm.IsListening) return;
            reader.ReadValueSafe(out Vector3 lateralForcePosition);
            reader.ReadValueSafe(out Vector3 upwardForcePosition);
            ByteUnpacker.ReadValueBitPacked(reader, out int soundIndex);
            reader.ReadValueSafe(out bool pastlatent, default(FastBufferWriter.ForPrimitives));
            target.__rpc_exec_stage = __RpcExecStage.Execute;
            ((PoopPlague)target).FartMonsterClientRpc(lateralForcePosition, upwardForcePosition, soundIndex, pastlatent);
            target.__rpc_exec_stage = __RpcExecStage.None;
        }

        /// <summary>
        /// Linear search of all player scripts by network object id; returns null when none match.
        /// </summary>
        public PlayerControllerB GetPlayer(ulong pid) {
            PlayerControllerB[] allPlayers = RoundManager.Instance.playersManager.allPlayerScripts;
            foreach (PlayerControllerB p in allPlayers) {
                if (p.NetworkObjectId == pid)
                    return p;
            }
            return null;
        }

        /// <summary>
        /// Readable monster name for debug messages, falling back to the object name when there is
        /// no enemy type.
        /// </summary>
        private string EnemyLabel(EnemyAI mob) {
            if (mob == null) return "null";
            if (mob.enemyType == null) return mob.name;
            return mob.enemyType.enemyName;
        }

        /// <summary>
        /// Writes a log line tagged with the game time to one decimal place, only while
        /// debugThoughts is on.
        /// </summary>
        private void Think(string msg) {
            if (!debugThoughts) return;
            Debug.Log("[PoopPlague@" + Time.time.ToString("F1") + "] " + msg);
        }
    }
}
