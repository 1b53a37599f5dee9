/*
 * Checks the car plague both ways it can start: near the local player it brings, pulls and later
 * removes one vehicle; on a monster it brings none and dies with the monster.
 */
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace PlaguesOfDoom.Tests
{
    public class CarPlagueTests : GameTest
    {
        [Fact]
        public void After_the_configured_delay_a_car_lands_on_the_floor_nearby_is_pulled_in_and_goes_after_100_s()
        {
            // Equal min and max pin the delay at exactly 10 s, so the car must appear between 9.9
            // and 10.1 s.
            Plugin.magnetCarMinSpawnDelay.Value = 10f;
            Plugin.magnetCarMaxSpawnDelay.Value = 10f;
            Plugin.magnetCarBaseForce.Value = 1f;
            Plugin.SpawnMagnetPlague(me.transform.position, false);

            Game.Run(9.9f);
            Assert.Empty(Object.FindObjectsOfType<VehicleController>());
            Game.Run(0.2f);
            VehicleController car = Assert.Single(Object.FindObjectsOfType<VehicleController>());
            Vector3 landed = car.transform.position;
            Assert.Equal(0f, landed.y);
            Assert.InRange(Math.Abs(landed.x), 5f, 30f);
            Assert.InRange(Math.Abs(landed.z), 5f, 30f);
            Assert.True(car.hasBeenSpawned);
            Assert.Equal("Lodestone Rot", PlagueStatus.VirusName);
            Assert.Equal("STAGE 1 - INCUBATING FUNGUS", PlagueStatus.CurrentStageName);

            Game.Run(1f);
            Assert.True(Vector3.Distance(car.transform.position, me.transform.position) < Vector3.Distance(landed, me.transform.position));
            // Spawned at about 10 s and checked at 11.1 s; 98.8 more reaches 109.9 s, still under
            // 100 s after the spawn, and 0.3 more passes it.
            Game.Run(98.8f);
            Assert.True(car != null);
            Game.Run(0.3f);
            Assert.True(car == null);

            // A dead local player must clear the infection and the plague list within one frame.
            me.isPlayerDead = true;
            Game.Frame();
            Assert.False(PlagueStatus.IsLocalPlayerInfected);
            Assert.Empty(CarPlague.plagues);
        }

        [Fact]
        public void On_a_monster_the_sparks_take_its_size_no_car_comes_and_its_death_ends_the_rot()
        {
            Plugin.SpawnMagnetPlague(giant.transform.position, true);
            Game.Frame();
            CarPlague plague = CarPlague.plagues.Single();

            // Zeroing the countdown makes the next frame reach the moment a car would spawn.
            plague.secondsToSpawnCar = 0f;
            Game.Frame();
            Assert.Equal(CarPlague.MeasureMonsterScale(giant), plague.sparkParticleStream.transform.localScale.x, 4);
            Assert.Empty(Object.FindObjectsOfType<VehicleController>());

            giant.isEnemyDead = true;
            Game.Frame();
            Assert.True(plague == null);
        }
    }
}
