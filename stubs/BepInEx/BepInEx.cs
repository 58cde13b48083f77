/*
 * Replacement for the BepInEx 5 mod loader's plugin API: the plugin attributes, BaseUnityPlugin
 * with the Logger and Config that the loader makes from the plugin's BepInPlugin attribute, a
 * console log source, and a config file kept in BepInEx/config/<GUID>.cfg under the working
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public BepInDependency(string guid, DependencyFlags flags)
        {
            DependencyGUID = guid;
            Flags = flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            // This stub's log source writes straight to the console; in BepInEx it hands each
            // message to the logging system, whose listeners do the writing.
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Writes each line to the console as [level : source] message.
    /// </summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data)
        {
            Log("Info", data);
        }

        public void LogWarning(object data)
        {
            Log("Warning", data);
        }

        public void LogError(object data)
        {
            Log("Error", data);
        }

        private void Log(string level, object data)
        {
            Console.WriteLine("[" + level + " : " + SourceName + "] " + data);
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// Reads the file once when made; Bind takes an entry's value from it when the file holds it,
    /// else the default, and every bind or change writes the file again with all bound entries.
    /// </summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _stored = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path))
                return;

            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0)
                    _stored[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = defaultValue;
            string text;
            if (_stored.TryGetValue(section + "." + key, out text))
            {
                value = typeof(T).IsEnum
                    ? (T)Enum.Parse(typeof(T), text)
                    : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }

            var entry = new ConfigEntry<T>(this, section, key, description, value);
            _entries.Add(entry);
            Save();
            return entry;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            using (var writer = new StreamWriter(_path))
            {
                foreach (var group in _entries.GroupBy(e => e.Section))
                {
                    writer.WriteLine("[" + group.Key + "]");
                    foreach (ConfigEntryBase entry in group)
                    {
                        writer.WriteLine();
                        writer.WriteLine("# " + entry.Description);
                        // BepInEx also writes each setting's type and default value; this stub
                        // writes only the description and key = value.
                        writer.WriteLine(entry.Key + " = " + entry.ValueText);
                    }
                    writer.WriteLine();
                }
            }
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, string description)
        {
            Section = section;
            Key = key;
            Description = description;
        }

        public string Section { get; }
        public string Key { get; }
        public string Description { get; }

        internal abstract string ValueText { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, string description, T value)
            : base(section, key, description)
        {
            _file = file;
            _value = value;
        }

        /// <summary>
        /// Setting the value saves the file, so it is still in force at the next start.
        /// </summary>
        public T Value
        {
            get { return _value; }
            set
            {
                // Unlike BepInEx, no SettingChanged event is raised and the value is not checked
                // against acceptable values before saving.
                _value = value;
                _file.Save();
            }
        }

        internal override string ValueText
        {
            get { return Convert.ToString(_value, CultureInfo.InvariantCulture); }
        }
    }
}
