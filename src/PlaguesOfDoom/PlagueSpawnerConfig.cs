/*
 * Registers three coordinate settings and three buttons in the LethalConfig menu, all under one
 * section. The two spawn buttons read the stored X/Y/Z and, only when the local player is host of
 * a running round, pass them to the matching Plugin spawn method, then confirm on the HUD. The
 * coordinates button fills those same entries from the camera picked by GetActiveDisplayCamera and
 * copies them to the clipboard. Init must run before any button is pressed, since every handler
 * dereferences the entries it binds.
 */
using BepInEx.Configuration;
using LethalConfig;
using LethalConfig.ConfigItems;
using LethalConfig.ConfigItems.Options;
using UnityEngine;

namespace PlaguesOfDoom
{
    public static class PlagueSpawnerConfig
    {
        private const string Section = "Plague Spawner";

        /// <summary>
        /// Shared state: Init binds these, both spawn handlers read them, and OnPrintCoordsClicked
        /// overwrites them.
        /// </summary>
        private static ConfigEntry<float> _spawnX;
        private static ConfigEntry<float> _spawnY;
        private static ConfigEntry<float> _spawnZ;

        public static void Init(ConfigFile config)
        {
            _spawnX = config.Bind(Section, "Spawn X", 0f, "World X coordinate to spawn the plague at.");
            _spawnY = config.Bind(Section, "Spawn Y", 0f, "World Y coordinate to spawn the plague at.");
            _spawnZ = config.Bind(Section, "Spawn Z", 0f, "World Z coordinate to spawn the plague at.");

            // Each handler reads Value at click time, so RequiresRestart false is consistent: an
            // edited coordinate takes effect on the next click. The menu field limits input to
            // plus or minus 10000.
            LethalConfigManager.AddConfigItem(new FloatInputFieldConfigItem(_spawnX, new FloatInputFieldOptions
            {
                RequiresRestart = false,
                Min = -10000f,
                Max = 10000f,
            }));
            LethalConfigManager.AddConfigItem(new FloatInputFieldConfigItem(_spawnY, new FloatInputFieldOptions
            {
                RequiresRestart = false,
                Min = -10000f,
                Max = 10000f,
            }));
            LethalConfigManager.AddConfigItem(new FloatInputFieldConfigItem(_spawnZ, new FloatInputFieldOptions
            {
                RequiresRestart = false,
                Min = -10000f,
                Max = 10000f,
            }));
            // Two button registrations sit on this statement line; both pass a handler that runs
            // later, on click.
            LethalConfigManager.AddConfigItem(new GenericButtonConfigItem(
                Section,
                "Spawn Diarrhea Diabolica",
                "Spawns a Fart plague at the X/Y/Z specified. It attaches to the nearest monster or player. Host only.",
                "Spawn",
                OnSpawnClickedFart)); LethalConfigManager.AddConfigItem(new GenericButtonConfigItem(
                Section,
                "Spawn Loadstone Rot",
                "Spawns a Loadstone Rot plague at the X/Y/Z specified. It attaches to the nearest monster or player. Host only.",
                "Spawn",
                OnSpawnClickedLoadstone));
            LethalConfigManager.AddConfigItem(new GenericButtonConfigItem(
                Section,
                "My Coordinates",
                "Fills X/Y/Z with your active camera position and copies it to the clipboard. Useful for filling in the fields above.",
                "Print/Inject Current Coords",
                OnPrintCoordsClicked));
        }

        private static void OnSpawnClickedFart()
        {
            // A null RoundManager means no round is loaded; returning here leaves the coordinates
            // unread and nothing spawned.
            if (RoundManager.Instance == null || !RoundManager.Instance.IsHost)
            {
                HUDManager.Instance?.DisplayTip("Poop Plague Spawner", "Host only, and only in a game.", true, false, "LC_Tip1");
                return;
            }
            // The position is rebuilt from the entries on each click rather than cached, so it
            // reflects the latest menu edits or injected coordinates.
            Vector3 pos = new Vector3(_spawnX.Value, _spawnY.Value, _spawnZ.Value);
            Plugin.SpawnPoopPlague(pos, false);
            HUDManager.Instance?.DisplayTip("Poop Plague Spawner", $"Spawned at X: {pos.x:F1}  Y: {pos.y:F1}  Z: {pos.z:F1}", false, false, "LC_Tip1");
        }
        private static void OnSpawnClickedLoadstone()
        {
            // Same host and in-game guard as the other spawn handler, with its own tip title.
            if (RoundManager.Instance == null || !RoundManager.Instance.IsHost)
            {
                HUDManager.Instance?.DisplayTip("Magnet Spawner", "Host only, and only in a game.", true, false, "LC_Tip1");
                return;
            }
            Vector3 pos = new Vector3(_spawnX.Value, _spawnY.Value, _spawnZ.Value);
            Plugin.SpawnMagnetPlague(pos, false);
            HUDManager.Instance?.DisplayTip("Magnet Spawner", $"Spawned at X: {pos.x:F1}  Y: {pos.y:F1}  Z: {pos.z:F1}", false, false, "LC_Tip1");
        }

        private static void OnPrintCoordsClicked()
        {
            var cam = GetActiveDisplayCamera();

            // Null means no active, enabled MainCamera-tagged camera was found; the stored
            // coordinates stay unchanged.
            if (cam == null) { Debug.Log("Plague Spawner: Failed to Get Camera."); HUDManager.Instance?.DisplayTip(Section, "Not in a game.", true, false, "LC_Tip1"); return; }
            Vector3 pos = cam.transform.position;
            // Writing Value updates the bound config entries, so the next spawn click uses this
            // camera position.
            _spawnX.Value = pos.x;
            _spawnY.Value = pos.y;
            _spawnZ.Value = pos.z;
            // The clipboard gets two decimals while the log and HUD show one, so pasted values are
            // more precise than the tip.
            GUIUtility.systemCopyBuffer = $"{pos.x:F2}, {pos.y:F2}, {pos.z:F2}";
            Debug.Log($"Coords injected/copied X: {pos.x:F1}  Y: {pos.y:F1}  Z: {pos.z:F1}");
            HUDManager.Instance?.DisplayTip("Coords injected/copied", $"X: {pos.x:F1}  Y: {pos.y:F1}  Z: {pos.z:F1}", false, false, "LC_Tip1");
        }

        /// <summary>
        /// Scores every active MainCamera-tagged camera and returns the highest; returns null if
        /// none are tagged or none pass the enabled checks.
        /// </summary>
        public static Camera GetActiveDisplayCamera()
        {
            var camObjects = GameObject.FindGameObjectsWithTag("MainCamera");

            if (camObjects == null || camObjects.Length == 0)
                return null;

            Camera bestCam = null;
            // Starting at negative infinity lets the first eligible camera win even with a
            // negative score, so a result is returned whenever any camera qualifies.
            float bestScore = float.NegativeInfinity;

            foreach (var go in camObjects)
            {
                if (go == null) continue;

                var cam = go.GetComponent<Camera>();
                if (cam == null) continue;

                // Inactive or disabled cameras are never scored, whatever their settings.
                if (!go.activeInHierarchy || !cam.enabled || !cam.isActiveAndEnabled)
                    continue;

                float score = 0f;

                // AudioListener is unique — only one per scene normally.
                // Massive bonus if this camera owns it.
                var listener = go.GetComponent<AudioListener>();
                if (listener != null && listener.enabled)
                    score += 1000f;

                // Heavy penalty for render textures — these are minimaps,
                // reflection probes, portal cams etc, never the player's view.
                if (cam.targetTexture != null)
                    score -= 1000f;

                // Strongly prefer Display 1 (index 0). A camera set to another
                // display is not the one the player is looking at.
                if (cam.targetDisplay == 0)
                    score += 100f;
                else
                    score -= 500f;

                // Higher depth = rendered last = typically the main camera.
                score += cam.depth * 10f;

                // Fullscreen rect favors the main camera over split-screen
                // or PiP cameras.
                var rect = cam.rect;
                // A full-screen rect of 1 by 1 adds 50; a half-width split view of 0.5 by 1 adds
                // 25. Abs keeps a negative width or height from subtracting.
                float viewArea = Mathf.Abs(rect.width * rect.height);
                score += viewArea * 50f;

                // Culling mask of 0 = renders nothing, definitely not player cam.
                if (cam.cullingMask == 0)
                    score -= 200f;

                // The comparison is strict, so on a tie the camera found first is kept. Example:
                // listener, display 0, depth -1, full rect gives 1000 + 100 - 10 + 50 = 1140,
                // beating a render-texture camera on display 0 at depth 0 with full rect: -1000 +
                // 100 + 0 + 50 = -850.
                if (score > bestScore)
                {
                    bestScore = score;
                    bestCam = cam;
                }
            }

            return bestCam;
        }
    }
}
