// Stand-ins for the two helper mods: LethalLib (network prefab registration) and LethalConfig (the
// in-game config menu). The menu keeps its items in order; the host's part can type a number into
// a float field and press a button.
using System.Collections.Generic;
using BepInEx.Configuration;
using LethalConfig.ConfigItems;
using LethalConfig.ConfigItems.Options;
using Unity.Netcode;
using UnityEngine;

namespace LethalLib.Modules
{
    public static class NetworkPrefabs
    {
        public static void RegisterNetworkPrefab(GameObject prefab) => NetworkManager.Singleton.NetworkPrefabs.Add(prefab);
    }
}

namespace LethalConfig
{
    public static class LethalConfigManager
    {
        public static readonly List<BaseConfigItem> items = new List<BaseConfigItem>();

        public static void AddConfigItem(BaseConfigItem item) => items.Add(item);
    }
}

namespace LethalConfig.ConfigItems
{
    public abstract class BaseConfigItem
    {
        public string Name { get; protected set; }
    }

    public class FloatInputFieldConfigItem : BaseConfigItem
    {
        readonly ConfigEntry<float> entry;
        readonly FloatInputFieldOptions options;

        public FloatInputFieldConfigItem(ConfigEntry<float> configEntry, FloatInputFieldOptions options)
        {
            entry = configEntry;
            this.options = options;
            Name = configEntry.Key;
        }

        /// <summary>Types a number into the field: kept within Min..Max and saved to the entry.</summary>
        public void Type(float value) => entry.Value = Mathf.Clamp(value, options.Min, options.Max);
    }

    public delegate void GenericButtonHandler();

    public class GenericButtonConfigItem : BaseConfigItem
    {
        readonly GenericButtonHandler handler;

        public GenericButtonConfigItem(string section, string name, string description, string buttonText, GenericButtonHandler buttonHandler)
        {
            Name = name;
            handler = buttonHandler;
        }

        public void Press() => handler();
    }
}

namespace LethalConfig.ConfigItems.Options
{
    public class FloatInputFieldOptions
    {
        public bool RequiresRestart { get; set; }
        public float Min { get; set; }
        public float Max { get; set; }
    }
}
