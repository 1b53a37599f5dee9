// Stand-in for the mod loader (BepInEx): the plugin attribute, the plugin base class with its
// logger and config file (BepInEx/config/<guid>.cfg under the working folder), and config entries
// whose saved values win over their defaults and are written back with their descriptions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The Version argument is dropped here, so this attribute has no Version property, unlike
        /// BepInEx's, which keeps it.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", info.GUID + ".cfg"), true);
        }

        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string sourceName;

        public ManualLogSource(string sourceName) { this.sourceName = sourceName; }

        public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly string path;
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        // Every value in the file, bound or not, so that saving keeps the ones not bound yet.
        readonly Dictionary<(string section, string key), string> saved = new Dictionary<(string, string), string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = configPath;
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    section = text.Substring(1, text.Length - 2);
                }
                else if (!text.StartsWith("#") && text.Contains('='))
                {
                    string[] pair = text.Split('=', 2);
                    saved[(section, pair[0].Trim())] = pair[1].Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(this, section, key, description, defaultValue);
            if (saved.TryGetValue((section, key), out string text))
            {
                entry.value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            // A second Bind of the same section and key adds another entry in this stub. BepInEx
            // returns the entry already bound instead.
            entries.Add(entry);
            Save();
            return entry;
        }

        internal void Save()
        {
            foreach (ConfigEntryBase entry in entries)
            {
                saved[(entry.Section, entry.Key)] = entry.Text;
            }
            var file = new StringBuilder();
            foreach (string section in saved.Keys.Select(k => k.section).Distinct())
            {
                file.Append($"[{section}]\n\n");
                foreach ((string section, string key) k in saved.Keys.Where(k => k.section == section))
                {
                    ConfigEntryBase entry = entries.FirstOrDefault(e => e.Section == k.section && e.Key == k.key);
                    // Only the description line is written above each key here. BepInEx also
                    // writes setting-type and default-value comment lines and a file header.
                    file.Append(entry == null ? "" : $"## {entry.Description}\n").Append($"{k.key} = {saved[k]}\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, file.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public string Description { get; protected set; }
        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile file;
        internal T value;

        internal ConfigEntry(ConfigFile file, string section, string key, string description, T defaultValue)
        {
            this.file = file;
            Section = section;
            Key = key;
            Description = description;
            value = defaultValue;
        }

        /// <summary>Setting the value saves the file.</summary>
        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                file.Save();
            }
        }

        internal override string Text => Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
