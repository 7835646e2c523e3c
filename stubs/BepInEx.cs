// Stand-in for the BepInEx loader: the plug-in attribute and base class, its log and its config file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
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
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;
        public ManualLogSource(string sourceName) { this.sourceName = sourceName; }

        public void LogInfo(object data) { Log("Info", data); }
        public void LogWarning(object data) { Log("Warning", data); }
        public void LogError(object data) { Log("Error", data); }

        private void Log(string level, object data) { Console.WriteLine("[" + level.PadRight(7) + ":" + sourceName + "] " + data); }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; protected set; }
        internal string Description { get; set; }
        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value { get; set; }

        internal ConfigEntry(ConfigDefinition definition, T value, string description)
        {
            Definition = definition; Value = value; Description = description;
        }

        internal override string Text { get { return Convert.ToString(Value, CultureInfo.InvariantCulture); } }
    }

    // A plain "[Section]" / "Key = value" file, "#" starting a comment line.
    public class ConfigFile
    {
        private readonly string filePath;
        private readonly Dictionary<string, string> fileValues = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            filePath = path;
            if (!File.Exists(path)) return;
            var section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (line.Length > 0 && !line.StartsWith("#") && line.Contains('='))
                {
                    var at = line.IndexOf('=');
                    fileValues[section + "\n" + line.Substring(0, at).Trim()] = line.Substring(at + 1).Trim();
                }
            }
        }

        // Binding a key again gives back the entry it already has.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            foreach (var bound in entries)
                if (bound.Definition.Section == section && bound.Definition.Key == key) return (ConfigEntry<T>)bound;

            var value = defaultValue;
            if (fileValues.TryGetValue(section + "\n" + key, out var text) && TryParse(text, out T parsed)) value = parsed;
            var entry = new ConfigEntry<T>(new ConfigDefinition(section, key), value, description);
            entries.Add(entry);
            Save();
            return entry;
        }

        private static bool TryParse<T>(string text, out T value)
        {
            value = default;
            object result = null;
            if (typeof(T) == typeof(bool) && bool.TryParse(text, out var b)) result = b;
            else if (typeof(T) == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var f)) result = f;
            else if (typeof(T).IsEnum && Enum.TryParse(typeof(T), text, out var e) && Enum.IsDefined(typeof(T), e)) result = e;
            if (result == null) return false;
            value = (T)result;
            return true;
        }

        private void Save()
        {
            var text = new StringBuilder();
            var sections = new List<string>();
            foreach (var entry in entries) if (!sections.Contains(entry.Definition.Section)) sections.Add(entry.Definition.Section);
            foreach (var section in sections)
            {
                text.Append('[').Append(section).Append("]\n\n");
                foreach (var entry in entries)
                    if (entry.Definition.Section == section)
                        text.Append("# ").Append(entry.Description).Append('\n').Append(entry.Definition.Key).Append(" = ").Append(entry.Text).Append("\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.WriteAllText(filePath, text.ToString());
        }
    }
}
