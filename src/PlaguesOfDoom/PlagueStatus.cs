/*
 * Keeps the local player's infection state in static fields shared by every caller: a severity
 * value, the stage derived from it and the time of the last report. ReportInfection stores the
 * severity and recomputes the stage. On first infection it raises OnInfected and then
 * OnStageChanged; later it raises OnStageChanged only when the stage moves. ReportClear and Cure
 * zero the state and raise OnCleared only if the player was infected, while ResetState zeroes
 * everything, LastSyncTime included, without raising events.
 */
using System;
using UnityEngine;

namespace PlaguesOfDoom
{
    public static class PlagueStatus
    {
        public const string DefaultVirusName = "Diarrhea Diabolica";
        public const string DefaultVirusStrain = "STRAIN RN-7";
        public const float SeverityAtFullProgress = 400f;

        public static string VirusName = DefaultVirusName;
        public static string VirusStrain = DefaultVirusStrain;
        public static string CureHint = "CURE: TZP";
        /// <summary>
        /// Fractions of SeverityAtFullProgress in ascending order, one for each entry in
        /// StageNames; StageFor depends on that order.
        /// </summary>
        public static readonly float[] StageThresholds = new float[] { 0f, 0.14f, 0.32f, 0.58f, 0.82f };
        public static string[] StageNames = new string[]
        {
            "STAGE 1 - INCUBATING VIRUS",
            "STAGE 2 - GUT INFLAMMATION/COLONIZATION",
            "STAGE 3 - MICROBIOME COLONIZED",
            "STAGE 4 - CELLULAR DESTRUCTION",
            "STAGE 5 - TERMINAL"
        };

        public static bool IsLocalPlayerInfected { get; private set; }
        public static float Severity { get; private set; }
        public static int StageIndex { get; private set; }
        public static float LastSyncTime { get; private set; }

        public static float NormalizedSeverity
        {
            get { return Mathf.Clamp01(Severity / SeverityAtFullProgress); }
        }

        public static string CurrentStageName
        {
            get
            {
                if (StageNames == null || StageNames.Length == 0)
                {
                    return string.Empty;
                }
                // The clamp keeps the lookup in range if StageNames is replaced with a shorter
                // array.
                return StageNames[Mathf.Clamp(StageIndex, 0, StageNames.Length - 1)];
            }
        }

        public static event Action OnInfected;
        public static event Action OnCleared;
        public static event Action<int> OnStageChanged;

        public static void ReportInfection(float severity)
        {
            var wasInfected = IsLocalPlayerInfected;
            var previousStage = StageIndex;

            // Negative reports are floored at zero, so stage 0 is the lowest possible.
            Severity = Mathf.Max(0f, severity);
            LastSyncTime = Time.time;
            StageIndex = StageFor(Severity);
            IsLocalPlayerInfected = true;

            // A first infection raises OnStageChanged even when the stage is 0, so listeners
            // always get an initial stage.
            if (!wasInfected)
            {
                OnInfected?.Invoke();
                OnStageChanged?.Invoke(StageIndex);
            }
            else if (StageIndex != previousStage)
            {
                OnStageChanged?.Invoke(StageIndex);
            }
        }

        public static void ReportClear()
        {
            // Because of this guard, repeated clears raise OnCleared only once.
            if (!IsLocalPlayerInfected)
            {
                return;
            }

            IsLocalPlayerInfected = false;
            Severity = 0f;
            StageIndex = 0;
            OnCleared?.Invoke();
        }

        public static void Cure()
        {
            ReportClear();
        }

        public static void ResetState()
        {
            // No events are raised here, unlike ReportClear.
            IsLocalPlayerInfected = false;
            Severity = 0f;
            StageIndex = 0;
            LastSyncTime = 0f;
        }

        public static int StageFor(float severity)
        {
            // For example, severity 150 gives 0.375, which meets 0, 0.14 and 0.32, so the result
            // is index 2; values of 400 or more clamp to 1 and give index 4.
            var normalized = Mathf.Clamp01(severity / SeverityAtFullProgress);
            var stageIndex = 0;

            // The loop does not break, so the last threshold met wins.
            for (var i = 0; i < StageThresholds.Length; i++)
            {
                if (normalized >= StageThresholds[i])
                {
                    stageIndex = i;
                }
            }

            return stageIndex;
        }
    }
}
