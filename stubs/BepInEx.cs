/*
 * Stand-in for the BepInEx 5 mod loader: only the members that the plugin, the game's stand-in and
 * the stand-in mods call. The config library does the real work: each plugin's file is
 * <game folder>/BepInEx/config/<GUID>.cfg in plain "[Section]" and "Key = value" lines, read back
 * on Bind and written whenever an entry is bound or set. The log appends to BepInEx/LogOutput.log.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; private set; }
        public string Name { get; private set; }
        public string Version { get; private set; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID; this.Name = Name; this.Version = Version;
        }
    }

    public static class Paths
    {
        // Set by the game's stand-in before it creates any plugin.
        public static string GameRootPath;
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; private set; }
        public ManualLogSource Logger { get; private set; }

        protected BaseUnityPlugin()
        {
            BepInPlugin meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine(Paths.GameRootPath, "BepInEx", "config", meta.GUID + ".cfg"));
            Logger = new ManualLogSource(meta.Name);
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public BaseUnityPlugin Instance { get; set; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static readonly Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string source;

        public ManualLogSource(string source)
        {
            this.source = source;
        }

        public void LogInfo(object data)
        {
            Log("Info", data);
        }

        public void LogWarning(object data)
        {
            Log("Warning", data);
        }

        private void Log(string level, object data)
        {
            string line = "[" + level + ": " + source + "] " + data;
            Console.WriteLine(line);
            File.AppendAllText(Path.Combine(Paths.GameRootPath, "BepInEx", "LogOutput.log"), line + Environment.NewLine);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public string Section { get; private set; }
        public string Key { get; private set; }

        public ConfigDefinition(string section, string key)
        {
            Section = section; Key = key;
        }
    }

    /// <summary>
    /// Declares no Clamp or IsValid, so an acceptable range never bounds a value in this stub,
    /// unlike BepInEx, whose entries clamp each value they are given to their acceptable values.
    /// </summary>
    public abstract class AcceptableValueBase
    {
    }

    public class AcceptableValueRange<T> : AcceptableValueBase
    {
        public T MinValue { get; private set; }
        public T MaxValue { get; private set; }

        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue; MaxValue = maxValue;
        }
    }

    public class ConfigDescription
    {
        public string Description { get; private set; }
        public AcceptableValueBase AcceptableValues { get; private set; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description; AcceptableValues = acceptableValues;
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; protected set; }
        public ConfigDescription Description { get; protected set; }
        public Type SettingType { get; protected set; }
        public object DefaultValue { get; protected set; }
        public abstract object BoxedValue { get; set; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile file;
        private T value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description, object saved)
        {
            this.file = file;
            Definition = definition;
            Description = description;
            SettingType = typeof(T);
            DefaultValue = defaultValue;
            value = saved != null ? (T)saved : defaultValue;
        }

        public T Value
        {
            get { return value; }
            // Stores and rewrites the file on every set, even for an equal value, and raises no
            // SettingChanged event, unlike BepInEx, whose setter returns early on an equal value
            // and otherwise raises that event.
            set { this.value = value; file.Store(this); }
        }

        public override object BoxedValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        // Text of every value by section and key: those read from the file, which stay until an
        // entry is bound to them, and those of the bound entries.
        private readonly SortedDictionary<string, Dictionary<string, string>> text =
            new SortedDictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (eq > 0 && !line.StartsWith("#"))
                    Section(section)[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ICollection<ConfigDefinition> Keys
        {
            get
            {
                List<ConfigDefinition> keys = new List<ConfigDefinition>();
                foreach (ConfigEntryBase e in entries) keys.Add(e.Definition);
                return keys;
            }
        }

        public ConfigEntryBase this[ConfigDefinition key]
        {
            get { return Find(key.Section, key.Key); }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            ConfigEntryBase found = Find(section, key);
            if (found != null) return (ConfigEntry<T>)found;
            string s;
            object saved = null;
            if (Section(section).TryGetValue(key, out s))
            {
                // Text that does not parse leaves the default.
                try
                {
                    saved = typeof(T).IsEnum ? Enum.Parse(typeof(T), s)
                        : Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture);
                }
                catch { }
            }
            ConfigEntry<T> entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key),
                defaultValue, configDescription, saved);
            entries.Add(entry);
            Store(entry);
            return entry;
        }

        private ConfigEntryBase Find(string section, string key)
        {
            foreach (ConfigEntryBase e in entries)
                if (e.Definition.Section == section && e.Definition.Key == key) return e;
            return null;
        }

        private Dictionary<string, string> Section(string name)
        {
            Dictionary<string, string> keys;
            if (!text.TryGetValue(name, out keys)) text[name] = keys = new Dictionary<string, string>();
            return keys;
        }

        // Takes the entry's value as text and writes the whole file.
        internal void Store(ConfigEntryBase entry)
        {
            // Writes only section headers and "Key = value" lines, and a bool as True or False,
            // unlike BepInEx, which also writes each entry's description, type and default as #
            // comments and writes bools in lower case.
            Section(entry.Definition.Section)[entry.Definition.Key] =
                Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture);
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, Dictionary<string, string>> section in text)
            {
                sb.AppendLine("[" + section.Key + "]");
                foreach (KeyValuePair<string, string> kv in section.Value)
                    sb.AppendLine(kv.Key + " = " + kv.Value);
                sb.AppendLine();
            }
            File.WriteAllText(path, sb.ToString());
        }
    }
}
