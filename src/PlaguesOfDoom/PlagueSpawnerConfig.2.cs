using BepInEx.Configuration;
using LethalConfig;
using LethalConfig.ConfigItems;
using LethalConfig.ConfigItems.Options;
using LethalConfig.Exceptions;
using UnityEngine;
using Random = UnityEngine.Random;
using static PlaguesOfDoom.Plugin;
using GameNetcodeStuff; 

namespace PlaguesOfDoom
{
public static class PlagueSpawnerConfig
{
    private const string Section = "Plague Spawner";

    private static ConfigEntry<float> _spawnX;
    private static ConfigEntry<float> _spawnY;
    private static ConfigEntry<float> _spawnZ;

    public static void Init(ConfigFile config)
    {
        _spawnX = config.Bind(Section, "Spawn X", 0f, "World X coordinate to spawn the plague at.");
        _spawnY = config.Bind(Section, "Spawn Y", 0f, "World Y coordinate to spawn the plague at.");
        _spawnZ = config.Bind(Section, "Spawn Z", 0f, "World Z coordinate to spawn the plague at.");

        // The spawn fields are limited to ±10000 in the config menu.
        var xField = new FloatInputFieldConfigItem(_spawnX, new FloatInputFieldOptions { RequiresRestart = false, Min = -10000f, Max = 10000f });
        var yField = new FloatInputFieldConfigItem(_spawnY, new FloatInputFieldOptions { RequiresRestart = false, Min = -10000f, Max = 10000f });
        var zField = new FloatInputFieldConfigItem(_spawnZ, new FloatInputFieldOptions { RequiresRestart = false, Min = -10000f, Max = 10000f });

        var spawnButton = new GenericButtonConfigItem(
            Section, "Spawn Plague", "Spawns a plague at the X/Y/Z above. It attaches to the nearest monster or player. Host only.",
            "Spawn", OnSpawnClicked);

        var printCoordsButton = new GenericButtonConfigItem(
            Section, "My Coordinates", "Fills X/Y/Z with your active camera position and copies it to the clipboard. Useful for filling in the fields above.",
            "Print/Inject Current Coords", OnPrintCoordsClicked);

        LethalConfigManager.AddConfigItem(xField);
        LethalConfigManager.AddConfigItem(yField);
        LethalConfigManager.AddConfigItem(zField);
        LethalConfigManager.AddConfigItem(spawnButton);
        LethalConfigManager.AddConfigItem(printCoordsButton);
    }

    private static void OnSpawnClicked()
    {
        // Spawning a network object needs the host in a running round, so everyone else gets a tip
        // and nothing is spawned.
        if (RoundManager.Instance == null || !RoundManager.Instance.IsHost)
        {
            HUDManager.Instance?.DisplayTip(Section, "Host only, and only in a game.", true, false, "LC_Tip1");
            return;
        }

        // Reads the values as they are at click time, including ones just filled by the
        // coordinates button.
        Vector3 pos = new Vector3(_spawnX.Value, _spawnY.Value, _spawnZ.Value);
        SpawnPoopPlague(pos);

        HUDManager.Instance?.DisplayTip(
            Section, $"Spawned at X: {pos.x:F1}  Y: {pos.y:F1}  Z: {pos.z:F1}",
            false, false, "LC_Tip1");
    }

    private static void OnPrintCoordsClicked()
    {
        Camera cam = GetActiveDisplayCamera();
        if (cam == null)
        {
            Debug.Log("Plague Spawner: Failed to Get Camera.");
            HUDManager.Instance?.DisplayTip(Section, "Not in a game.", true, false, "LC_Tip1");
            return;
        }

        Vector3 pos = cam.transform.position;
        // Writing the config entries updates the fields above and saves them to the config file.
        _spawnX.Value = pos.x;
        _spawnY.Value = pos.y;
        _spawnZ.Value = pos.z;

        // The clipboard gets two decimals and the tip and log get one, so the copied text is the
        // more precise.
        GUIUtility.systemCopyBuffer = $"{pos.x:F2}, {pos.y:F2}, {pos.z:F2}";
        Debug.Log($"Coords injected/copied X: {pos.x:F1}  Y: {pos.y:F1}  Z: {pos.z:F1}");
        HUDManager.Instance?.DisplayTip(
            "Coords injected/copied", $"X: {pos.x:F1}  Y: {pos.y:F1}  Z: {pos.z:F1}",
            false, false, "LC_Tip1");
    }
    
    /// <summary>
    /// Lethal Company has a bunch of cameras (DebugCam, spawn cam that fades out, head cam when spamating that disables everything else for example) 
    /// This method tries to determine which camera the player is currently using so the coords are more accurate
    /// </summary>
    public static Camera GetActiveDisplayCamera()
    {
        // Find ALL cameras tagged "MainCamera" — this catches disabled/debug cams too.
        GameObject[] taggedCams = GameObject.FindGameObjectsWithTag("MainCamera");
        // No tagged camera returns null, and the caller then treats the player as not in a game.
        if (taggedCams == null || taggedCams.Length == 0)
            return null;

        Camera bestCam = null;
        float bestScore = float.NegativeInfinity;

        foreach (GameObject camGO in taggedCams)
        {
            if (camGO == null) continue;
            Camera cam = camGO.GetComponent<Camera>();
            if (cam == null) continue;

            // Hard filter — disabled or inactive cams are never displaying anything.
            if (!cam.gameObject.activeInHierarchy || !cam.enabled || !cam.isActiveAndEnabled)
                continue;

            float score = 0f;

            // AudioListener component is the strongest single "this is THE listener" signal. Basically the game can display all the cameras at the same time for things like spray cans but has only one active listener
            var audioListener = camGO.GetComponent<AudioListener>();
            // An enabled listener outweighs every other signal except rendering into a texture,
            // which cancels it.
            if (audioListener != null && audioListener.enabled) score += 1000f;

            // Renders into a RenderTexture, doesn't show on the player's screen.(not the case if you are spamating)
            if (cam.targetTexture != null)                      score -= 1000f;

            // Actually rendering to a window right now.
            if (cam.targetDisplay == 0)                         score +=  100f;
            else                                                score -=  500f;

            // Higher depth = drawn on top
            score += cam.depth * 10f;

            // Normalized viewport area — full-screen cams have sorta area ~1, yours mostly has area ~ 0.x
            Rect r = cam.rect;
            // The viewport rect is normalized, so a full-screen camera adds 50 and a
            // quarter-screen one about 12.5.
            float area = Mathf.Abs(r.width * r.height);
            score += area * 50f;

            // If it's not rendering into the whole scene, it's a debug/overlay cam
            if (cam.cullingMask == 0) score -= 200f;

            // Strictly greater, so on a tie the camera found first wins.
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
