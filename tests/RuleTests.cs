/*
 * Checks rules shared by the plague types. All three MeasureMonsterScale implementations must turn
 * a monster's colliders into the same size, and PoopPlague and CarPlague must follow the same
 * severity divisor curve.
 */
using System;
using UnityEngine;
using Xunit;

namespace PlaguesOfDoom.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// The three scale functions run through one theory, picked by index.
        /// </summary>
        static readonly Func<EnemyAI, float>[] Measures = { Plugin.MeasureMonsterScale, PoopPlague.MeasureMonsterScale, CarPlague.MeasureMonsterScale };

        /// <summary>
        /// Builds a fresh game with one EnemyAI whose children each carry a collider of the given
        /// size and trigger flag.
        /// </summary>
        static EnemyAI Monster(params (Vector3 size, bool trigger)[] colliders)
        {
            StandIn.Game.New();
            var monster = new GameObject("Monster").AddComponent<EnemyAI>();
            foreach ((Vector3 size, bool trigger) in colliders)
            {
                var part = new GameObject("Part").AddComponent<Collider>();
                part.size = size;
                part.isTrigger = trigger;
                part.transform.parent = monster.transform;
            }
            return monster;
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void MeasureMonsterScale_prefers_solid_colliders_falls_back_to_triggers_and_clamps(int measure)
        {
            Func<EnemyAI, float> scale = Measures[measure];

            // A solid 2x4x1 part gives √2 even beside a far larger trigger. A solid part of zero
            // height is passed over for the trigger. 40³ clamps to 6 and 0.2³ to 0.5. A
            // zero-height solid part alone, or a null monster, gives 1.
            Assert.Equal(MathF.Sqrt(2f), scale(Monster((new Vector3(2f, 4f, 1f), false), (new Vector3(20f, 20f, 20f), true))), 4);
            Assert.Equal(2f, scale(Monster((new Vector3(3f, 0f, 3f), false), (new Vector3(4f, 4f, 1f), true))), 4);
            Assert.Equal(6f, scale(Monster((new Vector3(40f, 40f, 40f), false))));
            Assert.Equal(0.5f, scale(Monster((new Vector3(0.2f, 0.2f, 0.2f), false))));
            Assert.Equal(1f, scale(Monster((new Vector3(3f, 0f, 3f), false))));
            Assert.Equal(1f, scale(null));
        }

        [Fact]
        public void The_severity_divisor_grows_from_1_and_caps_at_4()
        {
            StandIn.Game.New();
            var poop = new GameObject("Poop").AddComponent<PoopPlague>();
            var car = new GameObject("Car").AddComponent<CarPlague>();
            // Severity 0 gives 1 and 250 gives 2; from 750 on, the divisor stays at 4.
            foreach ((float severity, float divisor) in new[] { (0f, 1f), (250f, 2f), (750f, 4f), (5000f, 4f) })
            {
                poop.infectionSeverity = car.infectionSeverity = severity;
                Assert.Equal(divisor, poop.getSeverityDivisor(), 4);
                Assert.Equal(divisor, car.getSeverityDivisor(), 4);
            }
        }
    }
}
