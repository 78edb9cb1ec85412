// Stand-in for the BepInEx loader: settings bound to a .cfg file in BepInEx's plain form
// ([Section], ## description, Key = value). The file is read when the ConfigFile is made and
// written whenever a value is set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public T MinValue { get; }
        public T MaxValue { get; }
        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description; AcceptableValues = acceptableValues; }
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class ConfigEntryBase
    {
        public string Section, Key;
        public ConfigDescription Description;
        internal abstract string Text { get; }
        internal abstract void Read(string text);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile file;
        T value;
        internal ConfigEntry(ConfigFile file, T defaultValue) { this.file = file; value = defaultValue; }

        public T Value
        {
            get => value;
            set { this.value = Clamp(value); file.Save(); }
        }

        T Clamp(T v) => Description?.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(v) : v;

        internal override string Text => value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value is bool b ? (b ? "true" : "false") : Convert.ToString(value);

        internal override void Read(string text)
        {
            try
            {
                object v = typeof(T).IsEnum ? Enum.Parse(typeof(T), text, true) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                value = Clamp((T)v);
            }
            catch (Exception) { }
        }
    }

    public class ConfigFile
    {
        readonly Dictionary<(string, string), string> stored = new Dictionary<(string, string), string>();
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        /// <summary>
        /// saveOnInit is ignored in this stub, so no file is written until the first Bind or Save;
        /// BepInEx saves at once when it is true and no file exists yet.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    stored[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// Binding the same section and key twice adds a second entry in this stub, while BepInEx
        /// hands back the entry already bound, or throws when the type differs.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var e = new ConfigEntry<T>(this, defaultValue) { Section = section, Key = key, Description = configDescription };
            if (stored.TryGetValue((section, key), out string text)) e.Read(text);
            entries.Add(e);
            Save();
            return e;
        }

        public void Save()
        {
            foreach (ConfigEntryBase e in entries) stored[(e.Section, e.Key)] = e.Text;
            var sb = new StringBuilder();
            var sections = new SortedDictionary<string, List<string>>(StringComparer.Ordinal);
            foreach (var kv in stored)
            {
                if (!sections.TryGetValue(kv.Key.Item1, out var lines)) sections[kv.Key.Item1] = lines = new List<string>();
                ConfigEntryBase e = entries.Find(x => x.Section == kv.Key.Item1 && x.Key == kv.Key.Item2);
                if (e?.Description?.Description != null) lines.Add("## " + e.Description.Description);
                lines.Add(kv.Key.Item2 + " = " + kv.Value);
                lines.Add("");
            }
            foreach (var s in sections) { sb.Append('[').Append(s.Key).Append("]\n\n"); foreach (string l in s.Value) sb.Append(l).Append('\n'); }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }
}
