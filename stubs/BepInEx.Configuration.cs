// Stand-in for the plug-in loader's settings (BepInEx.Configuration): a config file of sections and
// "Key = value" lines with the description as a comment, entries bound to it, limits on their values
// and keyboard shortcuts read from the engine stand-in's keyboard.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        readonly Dictionary<string, string> stored = new Dictionary<string, string>();   // "Section\nKey" -> text in the file

        public string ConfigFilePath { get; }

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            Reload();
            if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        // The value stored in the file, or the default; the file is saved with the entry in it.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            foreach (ConfigEntryBase e in entries)
                if (e.Section == section && e.Key == key) return (ConfigEntry<T>)e;
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            if (stored.TryGetValue(section + "\n" + key, out string text)) entry.SetSerializedValue(text);
            entries.Add(entry);
            Save();
            return entry;
        }

        // Reads the file again; bound entries take the values found in it.
        public void Reload()
        {
            stored.Clear();
            if (!File.Exists(ConfigFilePath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                int eq = line.IndexOf('=');
                if (eq > 0) stored[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            foreach (ConfigEntryBase e in entries)
                if (stored.TryGetValue(e.Section + "\n" + e.Key, out string text)) e.SetSerializedValue(text);
        }

        public void Save()
        {
            var sb = new StringBuilder();
            var sections = new List<string>();
            foreach (ConfigEntryBase e in entries)
                if (!sections.Contains(e.Section)) sections.Add(e.Section);
            foreach (string section in sections)
            {
                sb.Append('[').Append(section).Append("]\n\n");
                foreach (ConfigEntryBase e in entries)
                {
                    if (e.Section != section) continue;
                    // Each entry is written without the "# Setting type:" line that BepInEx's
                    // config file adds.
                    sb.Append("## ").Append(e.Description.Description).Append('\n');
                    sb.Append("# Default value: ").Append(ConfigEntryBase.Serialize(e.DefaultValue)).Append('\n');
                    if (e.Description.AcceptableValues != null)
                        sb.Append("# Acceptable values: ").Append(e.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                    sb.Append(e.Key).Append(" = ").Append(ConfigEntryBase.Serialize(e.BoxedValue)).Append("\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }

    public sealed class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        // The value itself when it is acceptable, else the nearest acceptable one.
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public sealed class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public T[] AcceptableValues { get; }

        public AcceptableValueList(params T[] acceptableValues) => AcceptableValues = acceptableValues;

        public override object Clamp(object value) => Array.IndexOf(AcceptableValues, (T)value) >= 0 ? value : AcceptableValues[0];
        public override string ToDescriptionString() => string.Join(", ", AcceptableValues);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        public override string ToDescriptionString() => "From " + MinValue + " to " + MaxValue;
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, string section, string key, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file;
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; }

        // Sets the value from the file's text without saving; unreadable text leaves the value as it is.
        internal abstract void SetSerializedValue(string text);

        internal static string Serialize(object value) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>
        /// Only string, bool, int and KeyboardShortcut text is read back. BepInEx's converter also
        /// reads other types such as float and enums, which in this stub keep their current value.
        /// </summary>
        internal static bool TryParse(Type type, string text, out object value)
        {
            value = null;
            if (type == typeof(string)) value = text;
            else if (type == typeof(bool) && bool.TryParse(text, out bool b)) value = b;
            else if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) value = i;
            else if (type == typeof(KeyboardShortcut) && Enum.TryParse(text, true, out KeyCode key)) value = new KeyboardShortcut(key);
            return value != null;
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
            : base(file, section, key, defaultValue, description ?? new ConfigDescription(""))
        {
            value = Limit(defaultValue);
        }

        // A new value is kept inside the acceptable values and saved to the file.
        public T Value
        {
            get => value;
            // No SettingChanged event is raised here, unlike BepInEx, whose ConfigEntry raises it
            // when a new value is set.
            set
            {
                T limited = Limit(value);
                if (Equals(limited, this.value)) return;
                this.value = limited;
                ConfigFile.Save();
            }
        }

        public override object BoxedValue => value;

        T Limit(T v) => Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(v) : v;

        internal override void SetSerializedValue(string text)
        {
            if (TryParse(typeof(T), text, out object parsed)) value = Limit((T)parsed);
        }
    }

    /// <summary>
    /// Holds a main key only; BepInEx's KeyboardShortcut also takes modifier keys.
    /// </summary>
    public struct KeyboardShortcut
    {
        public KeyCode MainKey { get; }

        public KeyboardShortcut(KeyCode mainKey) => MainKey = mainKey;

        // True in the frame in which the key went down.
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey);

        public override string ToString() => MainKey.ToString();
    }
}
