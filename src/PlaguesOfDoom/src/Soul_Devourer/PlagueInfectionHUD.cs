using UnityEngine;

namespace PlaguesOfDoom.src.Soul_Devourer
{
    /// <summary>
    /// On-screen readout of the local player's infection, drawn each frame from PlagueStatus while
    /// the player is infected.
    /// </summary>
    public class PlagueInfectionHUD : MonoBehaviour
    {
        private static PlagueInfectionHUD instance;

        public static void EnsureExists()
        {
            // The Unity null check is also true for a destroyed HUD, so a new one is made then.
            if (instance != null)
                return;
            GameObject hud = new GameObject("PlagueInfectionHUD");
            DontDestroyOnLoad(hud);
            instance = hud.AddComponent<PlagueInfectionHUD>();
        }

        private void OnGUI()
        {
            if (!PlagueStatus.IsLocalPlayerInfected)
                return;
            GUI.Box(new Rect(10f, 10f, 340f, 120f), PlagueStatus.VirusName);
            GUI.Label(new Rect(20f, 35f, 320f, 20f), PlagueStatus.VirusStrain);
            GUI.Label(new Rect(20f, 55f, 320f, 20f), PlagueStatus.CurrentStageName);
            GUI.Label(new Rect(20f, 75f, 320f, 20f), $"SEVERITY: {PlagueStatus.NormalizedSeverity * 100f:F0}%");
            GUI.Label(new Rect(20f, 95f, 320f, 20f), PlagueStatus.CureHint);
        }
    }
}
