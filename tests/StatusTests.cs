/*
 * Checks PlagueStatus, the static record of the local player's infection that the HUD draws, along
 * with the inhalant cure. Infection is reported with a severity, and StageFor turns that severity
 * into a stage index. The OnInfected, OnStageChanged and OnCleared events follow those reports.
 */
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Xunit;

namespace PlaguesOfDoom.Tests
{
    public class StatusTests : GameTest
    {
        [Fact]
        public void The_HUD_shows_the_synced_plague_until_the_inhalant_cures_it()
        {
            Plugin.SpawnMagnetPlague(me.transform.position, false);
            Game.Run(0.1f);
            // Right after infection the HUD draws the name, strain, stage, severity and cure
            // lines, in that order.
            Assert.Equal(new[] { "Lodestone Rot", "STRAIN MG-TO", "STAGE 1 - INCUBATING FUNGUS", "SEVERITY: 0%", "CURE: TZP" }, GUI.drawn);

            // One use of an inhalant set to 0.8 cures the magnet plague and empties the HUD.
            Inhalant(me, 0.8f).ItemActivate(true);
            Game.Frame();

            Assert.Empty(GUI.drawn);
            Assert.Empty(CarPlague.plagues);
        }

        [Fact]
        public void The_inhalant_cures_diarrhea_only_when_the_holder_ends_drunker_than_0_72()
        {
            Plugin.SpawnPoopPlague(me.transform.position, false);
            Game.Frame();
            TetraChemicalItem inhalant = Inhalant(me, 0.6f);

            // At 0.6, one use leaves the player infected; only the second use cures.
            inhalant.ItemActivate(true);
            Assert.True(PlagueStatus.IsLocalPlayerInfected);
            Assert.Single(PoopPlague.plagues);

            inhalant.ItemActivate(true);
            Assert.False(PlagueStatus.IsLocalPlayerInfected);
            Assert.Empty(PoopPlague.plagues);
        }

        [Fact]
        public void StageFor_keeps_the_last_threshold_reached()
        {
            var cases = new (float severity, int stage)[]
            {
                (-5f, 0), (0f, 0), (55.9f, 0), (56f, 1), (127.9f, 1), (128f, 2), (231.9f, 2), (232f, 3), (327.9f, 3), (328f, 4), (5000f, 4),
            };
            foreach ((float severity, int stage) in cases)
            {
                Assert.Equal(stage, PlagueStatus.StageFor(severity));
            }
        }

        [Fact]
        public void Status_events_fire_on_infection_on_stage_changes_and_once_on_clear()
        {
            var seen = new List<string>();
            Action infected = () => seen.Add("infected");
            Action<int> staged = stage => seen.Add("stage " + stage);
            Action cleared = () => seen.Add("cleared");
            PlagueStatus.OnInfected += infected;
            PlagueStatus.OnStageChanged += staged;
            PlagueStatus.OnCleared += cleared;
            // The handlers are removed in finally because the events are static and would outlive
            // the test.
            try
            {
                PlagueStatus.ReportInfection(10f);
                PlagueStatus.ReportInfection(20f);
                PlagueStatus.ReportInfection(130f);
                PlagueStatus.ReportClear();
                PlagueStatus.ReportClear();
            }
            finally
            {
                PlagueStatus.OnInfected -= infected;
                PlagueStatus.OnStageChanged -= staged;
                PlagueStatus.OnCleared -= cleared;
            }

            // Severity 20 stays in stage 0 and fires nothing. Severity 130 jumps straight to stage
            // 2 with no stage 1 event. The second clear fires nothing.
            Assert.Equal(new[] { "infected", "stage 0", "stage 2", "cleared" }, seen);
        }
    }
}
