// Stand-in for the hook library's generated On.* hooks: each is an event taking (orig, self,
// args...). Calling the game method runs the hooks, each wrapping the next, around the game's own
// body (orig); the hook added last runs outermost.
using System;
using System.Linq;

namespace On
{
    internal static class Hooks
    {
        internal static TOrig Wrap<THook, TOrig>(THook hooks, TOrig body, Func<THook, TOrig, TOrig> around) where THook : Delegate =>
            hooks == null ? body : hooks.GetInvocationList().Cast<THook>().Aggregate(body, (inner, hook) => around(hook, inner));

        /// <summary>Removes every hook.</summary>
        internal static void Clear()
        {
            // Each event's backing field is a private static delegate; nulling it drops all its
            // hooks at once, a reset the library's generated hooks lack, where each is removed
            // with -=.
            foreach (Type type in typeof(Hooks).Assembly.GetTypes().Where(t => t.Namespace != null && t.Namespace.StartsWith("On")))
            {
                foreach (var field in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
                {
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        field.SetValue(null, null);
                    }
                }
            }
        }
    }

    public static class StartOfRound
    {
        public delegate void orig_SetPlanetsWeather(global::StartOfRound self, int connectedPlayersOnServer);
        public delegate void hook_SetPlanetsWeather(orig_SetPlanetsWeather orig, global::StartOfRound self, int connectedPlayersOnServer);
        public static event hook_SetPlanetsWeather SetPlanetsWeather;

        internal static orig_SetPlanetsWeather Wrap(orig_SetPlanetsWeather body) =>
            Hooks.Wrap(SetPlanetsWeather, body, (hook, inner) => (self, a) => hook(inner, self, a));
    }

    public static class RoundManager
    {
        public delegate void orig_LoadNewLevel(global::RoundManager self, int randomSeed, global::SelectableLevel newLevel);
        public delegate void hook_LoadNewLevel(orig_LoadNewLevel orig, global::RoundManager self, int randomSeed, global::SelectableLevel newLevel);
        public static event hook_LoadNewLevel LoadNewLevel;

        internal static orig_LoadNewLevel Wrap(orig_LoadNewLevel body) =>
            Hooks.Wrap(LoadNewLevel, body, (hook, inner) => (self, a, b) => hook(inner, self, a, b));
    }

    public static class TimeOfDay
    {
        public delegate void orig_OnHourChanged(global::TimeOfDay self, int amount);
        public delegate void hook_OnHourChanged(orig_OnHourChanged orig, global::TimeOfDay self, int amount);
        public static event hook_OnHourChanged OnHourChanged;

        internal static orig_OnHourChanged Wrap(orig_OnHourChanged body) =>
            Hooks.Wrap(OnHourChanged, body, (hook, inner) => (self, a) => hook(inner, self, a));
    }

    public static class EnemyAI
    {
        public delegate void orig_OnCollideWithPlayer(global::EnemyAI self, UnityEngine.Collider other);
        public delegate void hook_OnCollideWithPlayer(orig_OnCollideWithPlayer orig, global::EnemyAI self, UnityEngine.Collider other);
        public static event hook_OnCollideWithPlayer OnCollideWithPlayer;

        internal static orig_OnCollideWithPlayer Wrap(orig_OnCollideWithPlayer body) =>
            Hooks.Wrap(OnCollideWithPlayer, body, (hook, inner) => (self, a) => hook(inner, self, a));
    }

    public static class TetraChemicalItem
    {
        public delegate void orig_ItemActivate(global::TetraChemicalItem self, bool used, bool buttonDown);
        public delegate void hook_ItemActivate(orig_ItemActivate orig, global::TetraChemicalItem self, bool used, bool buttonDown);
        public static event hook_ItemActivate ItemActivate;

        internal static orig_ItemActivate Wrap(orig_ItemActivate body) =>
            Hooks.Wrap(ItemActivate, body, (hook, inner) => (self, a, b) => hook(inner, self, a, b));
    }
}

namespace On.GameNetcodeStuff
{
    public static class PlayerControllerB
    {
        public delegate void orig_DamagePlayerClientRpc(global::GameNetcodeStuff.PlayerControllerB self, int damageNumber, int newHealthAmount);
        public delegate void hook_DamagePlayerClientRpc(orig_DamagePlayerClientRpc orig, global::GameNetcodeStuff.PlayerControllerB self, int damageNumber, int newHealthAmount);
        public static event hook_DamagePlayerClientRpc DamagePlayerClientRpc;

        internal static orig_DamagePlayerClientRpc Wrap(orig_DamagePlayerClientRpc body) =>
            Hooks.Wrap(DamagePlayerClientRpc, body, (hook, inner) => (self, a, b) => hook(inner, self, a, b));
    }
}
