// The start: plays the host's part in the stand-in game from stubs/, loads the plugin as the mod
// loader does, and prints what the plugin did.
using System;
using System.Linq;
using GameNetcodeStuff;
using PlaguesOfDoom;
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

// Host stands at the origin and Friend 80 units away along x. Later steps move the infected enemy
// next to each of them in turn.
Game.New();
PlayerControllerB me = Game.AddPlayer("Host", new Vector3(0f, 0f, 0f));
PlayerControllerB friend = Game.AddPlayer("Friend", new Vector3(80f, 0f, 0f));
Game.AddEnemy("Small monster", new Vector3(30f, 0f, 30f), new Vector3(1f, 1f, 1f));
Game.AddEnemy("Giant", new Vector3(-40f, 0f, 40f), new Vector3(6f, 10f, 6f));
Game.AddVehiclePrefab();
Game.AddCamera("Player camera", new Vector3(0f, 1.6f, 0f), true);
Game.LoadPlugin<Plugin>();
RoundManager.Instance.LoadNewLevel(1, new SelectableLevel());
Game.Frame();

// Runs one more frame first, because GUI.drawn only holds what the latest frame's OnGUI calls
// drew. Piles are counted by the "(Clone)" suffix that Instantiate gives every copy.
void Show(string when)
{
    Game.Frame();
    Console.WriteLine($"== {when}: {me.playerUsername} drunkness {me.drunkness:F2}, explosions {Landmine.explosions.Count}, " +
        $"piles {Object.FindObjectsOfType<Transform>().Count(t => t.name == "poopPile(Clone)")}, cars {Object.FindObjectsOfType<VehicleController>().Length}");
    Console.WriteLine("   HUD: " + (GUI.drawn.Count == 0 ? "(nothing)" : string.Join(" | ", GUI.drawn)));
}

// Advances the clock one hour at a time until some plague has an enemyVictim set. The loop has no
// other exit, and hour ends as the number of hour changes that took.
int hour = 0;
while (!PoopPlague.plagues.Any(p => p.enemyVictim != null))
{
    hour++;
    // Only the first TimeOfDay among live objects receives the hour change.
    Object.FindObjectsOfType<TimeOfDay>()[0].OnHourChanged(1);
    Game.Frame();
}
EnemyAI carrier = PoopPlague.plagues.First(p => p.enemyVictim != null).enemyVictim;
Console.WriteLine($"== Hour {hour}: the hourly roll infected {carrier.enemyType.enemyName}; it touches {me.playerUsername}.");
// The carrier is put 1 unit from the host, who stands at the origin, before the contact call.
carrier.transform.position = new Vector3(1f, 0f, 0f);
carrier.OnCollideWithPlayer(me.GetComponent<Collider>());
Game.Run(70f);
Show("70 s after contact");

Console.WriteLine($"== {friend.playerUsername} is hurt beside {carrier.enemyType.enemyName}.");
// The carrier is placed 0.3 units from Friend along x just before Friend takes damage, so the
// infection check sees them side by side.
carrier.transform.position = friend.transform.position + new Vector3(0.3f, 0f, 0f);
friend.DamagePlayerClientRpc(20, 80);
Game.Frame();
Console.WriteLine($"   {friend.playerUsername} carries Diarrhea Diabolica: {PoopPlague.plagues.Any(p => p.IsRiding(friend))}");

Console.WriteLine($"== {me.playerUsername} uses the inhalant until cured.");
var inhalant = new GameObject("Inhalant").AddComponent<TetraChemicalItem>();
inhalant.playerHeldBy = me;
// Uses the inhalant once every half second of game time until PlagueStatus no longer reports the
// local player infected.
while (PlagueStatus.IsLocalPlayerInfected)
{
    inhalant.ItemActivate(true);
    Game.Run(0.5f);
}
Show("after the inhalant");

Console.WriteLine($"== {friend.playerUsername} and {carrier.enemyType.enemyName} die.");
// Death is set directly on both. One frame follows so that per-frame code can react before the
// plagues are counted.
friend.isPlayerDead = true;
carrier.isEnemyDead = true;
Game.Frame();
Console.WriteLine($"   Diarrhea Diabolica plagues left on players: {PoopPlague.plagues.Count(p => p.playerVictim != null)}");

Console.WriteLine("== The spawner panel: My Coordinates, then Spawn Loadstone Rot there.");
Game.Press("My Coordinates");
Console.WriteLine("   clipboard: " + GUIUtility.systemCopyBuffer);
Game.Press("Spawn Loadstone Rot");
// The car count is taken before the press, and the wait loop runs frames until it grows. Last()
// then picks the vehicle on the most recently created object, because live objects are kept in
// creation order.
int carsBefore = Object.FindObjectsOfType<VehicleController>().Length;
while (Object.FindObjectsOfType<VehicleController>().Length == carsBefore)
{
    Game.Frame();
}
Show("a car lands");
VehicleController car = Object.FindObjectsOfType<VehicleController>().Last();
// 1.5 s plus 98.5 s puts the removal check 100 s after the car appeared.
float spawned = Time.time;
float before = Vector3.Distance(car.transform.position, me.transform.position);
Game.Run(1.5f);
Console.WriteLine($"   it is pulled toward {me.playerUsername}: {before:F1} -> {Vector3.Distance(car.transform.position, me.transform.position):F1} units");
Game.Run(100f - 1.5f);
// car == null uses the engine's overloaded equality, so it is true once the car is destroyed even
// though the reference is still held.
Console.WriteLine($"   {Time.time - spawned:F0} s after it came, the car is gone: {car == null}");

// Dead enemies are skipped, so the carrier marked dead above is not picked.
EnemyAI monster = RoundManager.Instance.SpawnedEnemies.First(e => !e.isEnemyDead);
Console.WriteLine($"== Spawn Diarrhea Diabolica at {monster.enemyType.enemyName}.");
// The three coordinate fields get the monster's position before the spawn button is pressed.
Game.Type("Spawn X", monster.transform.position.x);
Game.Type("Spawn Y", monster.transform.position.y);
Game.Type("Spawn Z", monster.transform.position.z);
Game.Press("Spawn Diarrhea Diabolica");
Game.Frame();
Console.WriteLine("== As a client, the spawn buttons only show a tip.");
// Clearing IsServer makes the next press take the client path.
Unity.Netcode.NetworkManager.Singleton.IsServer = false;
Game.Press("Spawn Diarrhea Diabolica");
