using System;
using System.Collections;
using BepInEx.Configuration;
using GameNetcodeStuff;
using PlaguesOfDoom.src.Soul_Devourer.PlaguesOfDoom;
using Unity.Netcode;
using UnityEngine;

namespace PlaguesOfDoom;
class PoopPlague : NetworkBehaviour {
    [HideInInspector]
    public EnemyAI enemyVictim = null;
    [HideInInspector]
    public PlayerControllerB playerVictim = null;

    public float pileLifetime = 120f;

    public float infectionSeverity = 0f;

    //  Timed Symptoms
    [HideInInspector] // Number of seconds until next symptom occurrence, should be updated ONLY by the server.
    public float secondsToFart = 0f;
    [HideInInspector]
    public float secondsToFartChain = 0f;
    [HideInInspector]
    public float secondsToPoop = 0f;
    // The server pushes the severity to the victim only every few frames instead of every frame (4 updates per second)
    public float severitySyncInterval = 0.25f;
    [HideInInspector] // Server-side countdown until the next severity broadcast, triggers right-away when the infection first starts
    public float severitySyncTimer = 0f;
    //  Config settings
    static public float fartMinTime = 0f;
    static public float fartMaxTime = 14f;
    static public float fartChainMinTime = 3f;
    static public float fartChainMaxTime = 120.0f;
    static public float poopMinTime = 4f;
    static public float poopMaxTime = 240f;
    static public float modelPlaceOffsetY = 0.12f;
    static public float playerReferenceHeight = 2f;
    static public float lateralForceMult = 0.15f;
    static public float upwardForceMult = 0.015f;

    /// <summary>
    /// The divisor grows by 0.004 per second of severity. At 250 seconds it is 1 + 1 = 2, so every
    /// symptom gap halves. It reaches the 4x cap when severity times 0.004 equals 3, which is at
    /// 750 seconds.
    /// </summary>
    public float getSeverityDivisor() { return Math.Min(1f + infectionSeverity * progressionSpeed, 4f); } // Caps at 4x, but only after ~750 seconds, most real-world games end before that. infinite cap is potentially dangerous.
    private float progressionSpeed = 0.004f;

    private bool chainActive = false;
    public float fartPlaceOffsetY = 0.1f;

    private Vector3 burstBaseScale = Vector3.one;

    public ParticleSystem plagueParticles;
    public GameObject poopBurstParticles;
    public GameObject poopPile;
    public AudioSource[] fartnoises;
    public AudioSource fartLaunchNoise;
    public AudioSource poopNoise;

    // AI Debug
    [Header("AI Debug")]
    public bool debugThoughts = true;

    public enum State
    {
        SearchingForPlayer
    }

    public static Action<Vector3> SpawnRequested;

    public bool IsRiding(EnemyAI mob)
    {
        // A dead monster no longer counts as ridden, even while still referenced.
        return enemyVictim != null && enemyVictim == mob && !enemyVictim.isEnemyDead;
    }

    public bool IsRiding(PlayerControllerB ply)
    {
        return playerVictim != null && playerVictim == ply;
    }

    public void Start()
    {
        PlagueInfectionHUD.EnsureExists();

        // At start severity is zero and the divisor is 1, so the raw ranges are used.
        secondsToFart = UnityEngine.Random.Range(fartMinTime, fartMaxTime);
        secondsToFartChain = UnityEngine.Random.Range(fartChainMinTime, fartChainMaxTime);
        secondsToPoop = UnityEngine.Random.Range(poopMinTime, poopMaxTime);
        // Find closest player by distance
        float bestDistance = 99999f;
        PlayerControllerB bestPlayer = null;
        EnemyAI bestMonster = null;

        // Players first
        foreach (var ply in RoundManager.Instance.playersManager.allPlayerScripts)
        {
            if (ply == null || ply.isPlayerDead)
                continue;

            float d = Vector3.Distance(ply.transform.position, transform.position);
            if (d < bestDistance)
            {
                bestPlayer = ply;
                bestMonster = null;
                bestDistance = d;
            }
        }

        // Monsters second
        var list = RoundManager.Instance.SpawnedEnemies;
        if (list != null)
        {
            foreach (var m in list)
            {
                if (m == null || m.isEnemyDead)
                    continue;

                float d = Vector3.Distance(m.transform.position, transform.position);
                if (d < bestDistance)
                {
                    bestMonster = m;
                    bestPlayer = null;
                    bestDistance = d;
                }
            }
        }
        // Closest detected thing wins
        if (bestMonster != null)
        {
            enemyVictim = bestMonster;
            Think($"attached to monster -> {EnemyLabel(enemyVictim)} at {bestDistance:F1}m");
        }
        else if (bestPlayer != null)
        {
            playerVictim = bestPlayer;
            Think($"attached to player -> {playerVictim.playerUsername} at {bestDistance:F1}m");
        }
        else
        {
            Debug.LogError("Attachment Failure Error, the plague will not function properly.");
        }

        // The base scale is captured once, before any scaling. StartFartChainClientRpc multiplies
        // this stored value, so repeated chains do not compound the size.
        burstBaseScale = poopBurstParticles.transform.localScale;
        poopBurstParticles.SetActive(false);
    }

    public void Update()
    {
        // Follow the victim locally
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

        //  THE SERVER -- RUNS THE SYMPTOMS
        if (RoundManager.Instance.IsHost)
        {
            //Server controls the severity!
            infectionSeverity += Time.deltaTime;
            if (playerVictim)
            {
                if (playerVictim.isPlayerDead)
                {
                    // Stop the client's infection indicator before this plague vanishes
                    InfectionClearedClientRpc(playerVictim.NetworkObjectId);
                    Destroy(this.gameObject);
                    return;
                }
                // Periodically re-sync the client-side severity/HUD bar
                severitySyncTimer -= Time.deltaTime;
                if (severitySyncTimer <= 0f)
                {
                    // The timer starts at zero, so the first sync goes out on the host's first
                    // frame.
                    severitySyncTimer = severitySyncInterval;
                    InfectionSyncClientRpc(playerVictim.NetworkObjectId, infectionSeverity);
                }
                RunSymptoms();
            }
            else if (enemyVictim)
            {
                // A dead monster ends the plague without any HUD RPC, since only players have the
                // indicator.
                if (enemyVictim.isEnemyDead)
                {
                    Destroy(this.gameObject);
                    return;
                }
                RunSymptoms();
            }

            //  COUNTDOWN ACTIONS
            secondsToFart -= Time.deltaTime;
            secondsToFartChain -= Time.deltaTime;
            secondsToPoop -= Time.deltaTime;
        }
    }
    //Symptoms are run and reset here. Called ONLY BY Server.
    private void RunSymptoms()
    {
        float srd = getSeverityDivisor();   // This number will grow larger as the game progresses, decreasing the time gaps between symptoms and increasing their frequency.

        if (secondsToFart <= 0f)
        {
            SendFart();
            secondsToFart = UnityEngine.Random.Range(fartMinTime, fartMaxTime) / srd; // Divisor is always at least 1
        }
        if (secondsToFartChain <= 0f)
        {
            // While a chain runs, the timer stays at or below zero and is not reset. The next
            // chain therefore starts on the first frame after the current one ends.
            if (!chainActive)
            {
                StartFartChainClientRpc();
                // The base delay is scaled by severity. The count is an int range with an
                // exclusive upper bound, so each chain has 3 to 17 farts.
                StartCoroutine(FartChainCoroutine(UnityEngine.Random.Range(0.1f, 2.2f) / srd, UnityEngine.Random.RandomRangeInt(3, 18)));  //LOCAL server coroutine
                secondsToFartChain = UnityEngine.Random.Range(fartChainMinTime, fartChainMaxTime) / srd;
            }
        }
        if (secondsToPoop <= 0f)
        {
            SendPoop();
            float f99 = 1f;
            if (infectionSeverity > 128f)
            {
                // Past 128 seconds the upper bound of the poop gap drops from 240 to 160 seconds
                // before dividing.
                f99 += 0.5f;
            }
            // This gap shrinks faster than the others because severity/60 is added to the divisor.
            // At 180 seconds severity the divisor is 1.72 and f99 is 1.5, so Range(4, 160) is
            // divided by 4.72, giving about 0.85 to 33.9 seconds.
            secondsToPoop = UnityEngine.Random.Range(poopMinTime, poopMaxTime / f99) / (srd + infectionSeverity / 60f);
        }
    }

    // PC/MOB senders. Called only by Server.
    private void SendFart() // Take the base values, multiply with modifiers, and send to RPCs to actually issue the force
    {
        // The int range excludes its upper bound, so the index is always valid for fartnoises. It
        // is picked here so every client plays the same sound.
        int srd = UnityEngine.Random.RandomRangeInt(0, fartnoises.Length);
        if (playerVictim != null)
        {
            // The knockback decision is made on the server and sent as a flag, so all clients
            // agree. Knockback starts after 56 seconds of severity and is skipped while the victim
            // is on a ladder.
            FartPlayerClientRpc(playerVictim.NetworkObjectId, GetRandomLateralPosition(playerVictim.transform), srd, infectionSeverity > 56f && !playerVictim.isClimbingLadder);
        }
        else if (enemyVictim != null)
        {
            Vector3 mobUpPos = enemyVictim.transform.position;
            mobUpPos.y -= fartPlaceOffsetY;
            // Only the server's severity grows, so it decides the knockback, as for players.
            FartMonsterClientRpc(GetRandomLateralPosition(enemyVictim.transform), mobUpPos, srd, infectionSeverity > 56f);
        }
    }
    private void SendPoop()
    {
        if (playerVictim != null)
        {
            PoopClientRpc(playerVictim.NetworkObjectId);
        }
        else if (enemyVictim != null) // Create the mess at the right positions
        {
            Vector3 mobDownPos = enemyVictim.transform.position;
            mobDownPos.y -= modelPlaceOffsetY;
            PoopMonsterClientRpc(mobDownPos, enemyVictim.transform.rotation);
        }
    }
    // THE RPCs
    [ServerRpc(RequireOwnership = false)]
    public void DestroySelfServerRpc()
    {
        Destroy(this.gameObject);
    }

    // SYNC: server pushes the severity value; only the infected client reports it
    [ClientRpc]
    public void InfectionSyncClientRpc(ulong pid, float severity)
    {
        // Every client receives this RPC. Only the client whose local player matches pid reports
        // the severity.
        PlayerControllerB victim = RoundManager.Instance.playersManager.localPlayerController;
        if (victim == null)
        {
            return;
        }
        if (victim.NetworkObjectId != pid)
        {
            return;
        }
        PlagueStatus.ReportInfection(severity);
    }

    // Only the victim acts on this, when its plague ends.
    [ClientRpc]
    public void InfectionClearedClientRpc(ulong pid)
    {
        PlayerControllerB victim = RoundManager.Instance.playersManager.localPlayerController;
        if (victim == null)
        {
            return;
        }
        if (victim.NetworkObjectId != pid)
        {
            return;
        }
        PlagueStatus.ReportClear();
    }

    [ClientRpc]
    public void PoopClientRpc(ulong pid) // Apply the poop effect on player-victim
    {
        PlayerControllerB poopVictim = GetPlayer(pid);
        Vector3 itemUp = poopVictim.transform.position;
        itemUp.y -= modelPlaceOffsetY;
        // Each client creates its own local pile. Piles are not network objects.
        GameObject gopel = UnityEngine.Object.Instantiate(poopPile, itemUp, poopVictim.transform.rotation);
        poopNoise.PlayOneShot(poopNoise.clip);

        // DESPAWN SYSTEM
        UnityEngine.Object.Destroy(gopel, pileLifetime);
    }

    [ClientRpc]
    public void PoopMonsterClientRpc(Vector3 position, Quaternion rotation)  // Applies the poop effect on monster-victim
    {
        GameObject gopel = UnityEngine.Object.Instantiate(poopPile, position, rotation);
        gopel.transform.localScale *= MeasureMonsterScale(enemyVictim);
        poopNoise.PlayOneShot(poopNoise.clip);

        // DESPAWN SYSTEM
        UnityEngine.Object.Destroy(gopel, pileLifetime);
    }

    // Helper function: Measure the victim's size relative to a player
    public static float MeasureMonsterScale(EnemyAI mob)
    {
        if (mob == null) return 1f;

        float primaryBodyHeight = 0f, primaryBodyWidth = 0f;
        float anyBodyHeight = 0f, anyBodyWidth = 0f;

        // Bounds are world-space boxes, so the largest single collider decides the size. Sizes are
        // not summed.
        foreach (var col in mob.GetComponentsInChildren<Collider>())
        {
            if (col == null) continue;
            Vector3 b = col.bounds.size;

            // Fall-back in case the model has no physical bodies: takes trigger collider(s) instead
            anyBodyHeight = Mathf.Max(anyBodyHeight, b.y);
            anyBodyWidth = Mathf.Max(anyBodyWidth, Mathf.Max(b.x, b.z));

            // THIS is the primary body measurement.
            if (col.isTrigger) continue;
            primaryBodyHeight = Mathf.Max(primaryBodyHeight, b.y);
            primaryBodyWidth = Mathf.Max(primaryBodyWidth, Mathf.Max(b.x, b.z));
        }

        // Fallback: if primaryBodyHeight is very small (or zero), use the anyBodyHeight quantity.
        if (primaryBodyHeight <= 0.01f)
        { primaryBodyHeight = anyBodyHeight; primaryBodyWidth = anyBodyWidth; }
        // If no collider gives a usable height, the pile keeps its normal size.
        if (primaryBodyHeight <= 0.01f) return 1f;

        // Ratios of height and width relative to player's height and width values (this is fixed and always relative to the player, since the entire logic is balanced around players)
        float hRatio = primaryBodyHeight / playerReferenceHeight;
        float wRatio = primaryBodyWidth / playerReferenceHeight;

        // Common middle ground between the height and width: sqrt(h*w), clamped between 0.5x and 6x.
        return Mathf.Clamp(Mathf.Sqrt(hRatio * wRatio), 0.5f, 6f);
    }

    // SERVER-SIDE logic
    public Vector3 GetRandomLateralPosition(Transform target) // Server side
    {
        Vector3 lateralVector = target.position;
        lateralVector.x += UnityEngine.Random.Range(-0.5f, 0.5f); //  Attack from a range on the x axis
        lateralVector.z += UnityEngine.Random.Range(-0.5f, 0.5f); //  Attack from a range on the z axis
        return lateralVector;
    }

    // SERVER-SIDE fart chain, runs until finished
    public IEnumerator FartChainCoroutine(float baseDelay, int quantity)
    {
        chainActive = true;
        for (int i = 0; i < quantity; i++)
        {
            SendFart();
            // Once severity passes 128 seconds, every step of a chain also drops a pile.
            if (infectionSeverity > 128f)
            {
                SendPoop();
            }
            // Each gap is 40 to 100 percent of the base delay but never under 0.15 seconds, so a
            // high divisor cannot collapse the chain into one frame.
            yield return new WaitForSeconds(Mathf.Max(0.15f, baseDelay * UnityEngine.Random.Range(0.4f, 1f)));
        }
        // This allows the poopBurstParticles to end.
        if (RoundManager.Instance.IsHost)
        {
            StopFartChainClientRpc();
        }
        chainActive = false;
    }
    [ClientRpc]
    public void StartFartChainClientRpc()
    {
        fartLaunchNoise.PlayOneShot(fartLaunchNoise.clip);
        poopBurstParticles.SetActive(true);
        // MeasureMonsterScale returns 1 for a null monster, so player victims get the unscaled
        // burst.
        poopBurstParticles.transform.localScale = burstBaseScale * MeasureMonsterScale(enemyVictim);
    }

    [ClientRpc]
    public void StopFartChainClientRpc()
    {
        poopBurstParticles.SetActive(false);
    }

    [ClientRpc]
    public void FartPlayerClientRpc(ulong pid, Vector3 lateralForcePosition, int soundIndex, bool pastlatent) // Applies the fart effect on player-victim
    {
        PlayerControllerB stinkCarrier = GetPlayer(pid);
        PlayerControllerB localPlayerController = RoundManager.Instance.playersManager.localPlayerController;
        if (localPlayerController.NetworkObjectId == stinkCarrier.NetworkObjectId)
        {
            // Only the infected player's own client adds dizziness. The other clients only see and
            // hear the effect.
            localPlayerController.drunkness += 0.14f;
        }
        if (pastlatent)
        {
            Vector3 fartingPosition = stinkCarrier.transform.position;
            fartingPosition.y -= fartPlaceOffsetY;
            // The lateral burst is placed at a random point within half a unit of the victim on x
            // and z, so the push direction varies.
            Landmine.SpawnExplosion(lateralForcePosition, false, 0f, 0f, 0, 17f * lateralForceMult);
            Landmine.SpawnExplosion(fartingPosition, false, 0f, 0f, 0, 15f * upwardForceMult);
        }
        fartnoises[soundIndex].PlayOneShot(fartnoises[soundIndex].clip);
    }

    [ClientRpc]
    public void FartMonsterClientRpc(Vector3 lateralForcePosition, Vector3 upwardForcePosition, int soundIndex, bool pastlatent) // Applies the fart effect on monster-victim
    {
        if (pastlatent)
        {
            Landmine.SpawnExplosion(lateralForcePosition, false, 0f, 0f, 0, 17f * lateralForceMult);
            Landmine.SpawnExplosion(upwardForcePosition, false, 0f, 0f, 0, 15f * upwardForceMult);
        }
        fartnoises[soundIndex].PlayOneShot(fartnoises[soundIndex].clip);
    }

    // HELPER
    public PlayerControllerB GetPlayer(ulong pid)
    {
        PlayerControllerB[] array = RoundManager.Instance.playersManager.allPlayerScripts;
        foreach (PlayerControllerB playerControllerB in array)
        {
            if (playerControllerB.NetworkObjectId == pid)
            {
                return playerControllerB;
            }
        }
        return null;

    }

    // ---------- AI LOGGING HELPERS ----------

    private string EnemyLabel(EnemyAI mob) // Readable monster name for the log
    {
        if (mob == null) return "null";
        if (mob.enemyType == null) return mob.name;
        return mob.enemyType.enemyName;
    }

    private void Think(string msg) // Logs a thought when debugThoughts is on
    {
        // Logging is skipped when debugThoughts is off.
        if (!debugThoughts) return;

        Debug.Log($"[PoopPlague@{Time.time:F1}] {msg}");
    }
}
