// A small working replacement for BepInEx, which no registry serves: the plug-in attribute, the plug-in
// base class, and the plug-in's config file BepInEx/config/<GUID>.cfg, really read and written.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Config = new ConfigFile(Path.Combine("BepInEx", "config", GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public ConfigDescription(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here only changes the property, whereas BepInEx's ConfigFile has
        /// SaveOnConfigSet on by default, so a set there also rewrites the file.
        /// </summary>
        public T Value { get; set; }
        public ConfigDescription Description { get; init; }
    }

    public class ConfigFile
    {
        readonly Dictionary<string, string> saved = new Dictionary<string, string>();
        readonly List<(string Section, string Key, string Description, Func<object> Value)> bound = new List<(string, string, string, Func<object>)>();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            string section = "";
            foreach (var line in File.Exists(configPath) ? File.ReadAllLines(configPath) : new string[0])
            {
                string[] pair = line.Split('=', 2);
                if (line.StartsWith("["))
                    section = line.Trim().Trim('[', ']');
                else if (!line.StartsWith("#") && pair.Length == 2)
                    saved[section + "." + pair[0].Trim()] = pair[1].Trim();
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue, Description = new ConfigDescription(description) };
            if (saved.TryGetValue(section + "." + key, out string text))
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            // A second Bind of the same section and key adds another record here and writes the
            // key twice, while BepInEx returns the entry already bound.
            bound.Add((section, key, description, () => entry.Value));
            Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllLines(ConfigFilePath, bound.GroupBy(b => b.Section).SelectMany(section => section
                .SelectMany(b => new[] { "", "## " + b.Description, b.Key + " = " + Convert.ToString(b.Value(), CultureInfo.InvariantCulture) })
                .Prepend("[" + section.Key + "]")));
        }
    }
}
