// Stand-in for the game that loads the plugin: its round, players, monsters, clock, inhalant, HUD,
// landmine explosions and vehicle. Each game method that the plugin hooks runs its hooks around
// its own body (see Hooks.cs). Not the game: a plain stand-in that lets the plugin's code run.
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class SelectableLevel { }

public class EnemyType
{
    public string enemyName;
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance { get; internal set; }
    public StartOfRound playersManager;
    public List<EnemyAI> SpawnedEnemies = new List<EnemyAI>();

    void Awake() => Instance = this;

    public void LoadNewLevel(int randomSeed, SelectableLevel newLevel) =>
        On.RoundManager.Wrap((self, seed, level) => Debug.Log("The game: landed on a new level.")).Invoke(this, randomSeed, newLevel);
}

public class StartOfRound : NetworkBehaviour
{
    public PlayerControllerB[] allPlayerScripts = new PlayerControllerB[0];
    public PlayerControllerB localPlayerController;

    /// <summary>
    /// The game sets the planets' weather here; this body is empty, so only hooks act.
    /// </summary>
    public void SetPlanetsWeather(int connectedPlayersOnServer = 0) => On.StartOfRound.Wrap((self, players) => { }).Invoke(this, connectedPlayersOnServer);
}

public class TimeOfDay : NetworkBehaviour
{
    public void OnHourChanged(int amount = 1) => On.TimeOfDay.Wrap((self, hours) => { }).Invoke(this, amount);
}

public class EnemyAI : NetworkBehaviour
{
    public bool isEnemyDead;
    public EnemyType enemyType;

    public void OnCollideWithPlayer(Collider other) => On.EnemyAI.Wrap((self, collider) => { }).Invoke(this, other);
}

public class GrabbableObject : NetworkBehaviour
{
    public PlayerControllerB playerHeldBy;
}

/// <summary>The inhalant: each use makes its holder drunker.</summary>
public class TetraChemicalItem : GrabbableObject
{
    public void ItemActivate(bool used, bool buttonDown = true) => On.TetraChemicalItem.Wrap((self, isUsed, down) =>
    {
        if (self.playerHeldBy != null)
        {
            self.playerHeldBy.drunkness += 0.1f;
        }
    }).Invoke(this, used, buttonDown);
}

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance { get; internal set; }
    public string lastTip;

    void Awake() => Instance = this;

    public void DisplayTip(string headerText, string bodyText, bool isWarning = false, bool useSave = false, string prefsKey = "LC_Tip1")
    {
        lastTip = headerText + ": " + bodyText;
        Debug.Log("The game shows a tip -> " + lastTip);
    }
}

public class Landmine : NetworkBehaviour
{
    /// <summary>Where each explosion was asked for, with its physics force.</summary>
    public static readonly List<(Vector3 position, float physicsForce)> explosions = new List<(Vector3, float)>();

    /// <summary>
    /// Only position and force are recorded; no one in kill or damage range is hurt, as the game
    /// would do.
    /// </summary>
    public static void SpawnExplosion(Vector3 explosionPosition, bool spawnExplosionEffect = false, float killRange = 1f, float damageRange = 1f,
        int nonLethalDamage = 50, float physicsForce = 0f, GameObject overridePrefab = null, bool goThroughCar = false)
    {
        explosions.Add((explosionPosition, physicsForce));
        Debug.Log($"The game: explosion at {explosionPosition}, force {physicsForce:F3}");
    }
}

public class VehicleController : NetworkBehaviour
{
    public bool hasBeenSpawned;
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public string playerUsername;
        public bool isPlayerControlled;
        public bool isPlayerDead;
        public float drunkness;
        public bool isClimbingLadder;

        public void DamagePlayerClientRpc(int damageNumber, int newHealthAmount) =>
            On.GameNetcodeStuff.PlayerControllerB.Wrap((self, damage, health) => { }).Invoke(this, damageNumber, newHealthAmount);
    }
}
