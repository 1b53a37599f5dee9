/*
 * Exercises the plague spawner's GUI through Game.Type and Game.Press. The X, Y and Z fields set
 * the spawn point, the spawn buttons report through HUD tips, and My Coordinates copies a camera's
 * position into the fields and the clipboard. That camera comes from
 * PlagueSpawnerConfig.GetActiveDisplayCamera, which the last test probes by spoiling one property
 * of a rival camera at a time.
 */
using System;
using StandIn;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace PlaguesOfDoom.Tests
{
    public class SpawnerTests : GameTest
    {
        /// <summary>
        /// The newest HUD tip, which each button press here is checked against.
        /// </summary>
        static string Tip => HUDManager.Instance.lastTip;

        [Fact]
        public void The_spawn_buttons_spawn_at_the_fields_on_the_host_and_only_tip_on_a_client()
        {
            Game.Type("Spawn X", 80f);
            Game.Type("Spawn Z", 1f);

            Game.Press("Spawn Diarrhea Diabolica");
            // The untyped Y stays 0, and the tip prints each coordinate with one decimal.
            Assert.Equal("Poop Plague Spawner: Spawned at X: 80.0  Y: 0.0  Z: 1.0", Tip);
            Game.Press("Spawn Loadstone Rot");
            Assert.Equal("Magnet Spawner: Spawned at X: 80.0  Y: 0.0  Z: 1.0", Tip);
            // Both plagues are checked as riding friend only after a frame has passed.
            Game.Frame();
            Assert.True(PoopPlague.plagues[0].IsRiding(friend));
            Assert.True(CarPlague.plagues[0].IsRiding(friend));

            // As a client, each button only shows the host-only tip, and the single plague of each
            // kind is still the one from before.
            NetworkManager.Singleton.IsServer = false;
            Game.Press("Spawn Diarrhea Diabolica");
            Assert.Equal("Poop Plague Spawner: Host only, and only in a game.", Tip);
            Game.Press("Spawn Loadstone Rot");
            Assert.Equal("Magnet Spawner: Host only, and only in a game.", Tip);
            Assert.Single(Object.FindObjectsOfType<PoopPlague>());
            Assert.Single(Object.FindObjectsOfType<CarPlague>());
        }

        [Fact]
        public void My_Coordinates_fills_the_fields_and_clipboard_from_the_players_camera()
        {
            // The minimap camera is added first and renders into a texture, so the player camera
            // must still be chosen over it.
            Game.AddCamera("Minimap", new Vector3(5f, 50f, 5f), true).targetTexture = new RenderTexture();
            Game.AddCamera("Player", new Vector3(1f, 2f, 3f), true);

            Game.Press("My Coordinates");
            Game.Press("Spawn Diarrhea Diabolica");

            // The clipboard gets two decimals while the tip shows one.
            Assert.Equal("1.00, 2.00, 3.00", GUIUtility.systemCopyBuffer);
            Assert.Equal("Poop Plague Spawner: Spawned at X: 1.0  Y: 2.0  Z: 3.0", Tip);
        }

        [Fact]
        public void My_Coordinates_without_a_usable_camera_says_so_and_changes_nothing()
        {
            Game.AddCamera("Switched off", new Vector3(1f, 2f, 3f), true).enabled = false;
            Game.Type("Spawn X", 4f);

            Game.Press("My Coordinates");
            // A disabled camera counts as none, so the clipboard stays empty and X keeps its typed
            // 4.
            Assert.Equal("Plague Spawner: Not in a game.", Tip);
            Assert.Equal("", GUIUtility.systemCopyBuffer);
            Game.Press("Spawn Diarrhea Diabolica");
            Assert.Equal("Poop Plague Spawner: Spawned at X: 4.0  Y: 0.0  Z: 0.0", Tip);
        }

        [Fact]
        public void Camera_scoring_prefers_the_players_view_over_each_kind_of_other_camera()
        {
            // Each entry spoils one camera property: audio listener, render target, display,
            // depth, viewport, culling mask or enabled state.
            var worse = new Action<Camera>[]
            {
                c => c.GetComponent<AudioListener>().enabled = false,
                c => c.targetTexture = new RenderTexture(),
                c => c.targetDisplay = 1,
                c => c.depth = -1f,
                c => c.rect = new Rect(0f, 0f, 0.5f, 1f),
                c => c.cullingMask = 0,
                c => c.enabled = false,
            };
            foreach (Action<Camera> spoil in worse)
            {
                // Cameras from the previous round are removed so only the two new ones compete.
                foreach (GameObject old in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Object.Destroy(old);
                }
                // The spoiled camera comes first, so it would win a tie.
                spoil(Game.AddCamera("Spoiled", default, true));
                Camera player = Game.AddCamera("Player", default, true);
                Assert.Same(player, PlagueSpawnerConfig.GetActiveDisplayCamera());
            }

            foreach (GameObject old in GameObject.FindGameObjectsWithTag("MainCamera"))
            {
                Object.Destroy(old);
            }
            // Alone, even a camera with a heavily negative score is taken.
            Camera minimap = Game.AddCamera("Minimap", default, false);
            minimap.targetTexture = new RenderTexture();
            minimap.targetDisplay = 1;
            Assert.Same(minimap, PlagueSpawnerConfig.GetActiveDisplayCamera());
        }
    }
}
