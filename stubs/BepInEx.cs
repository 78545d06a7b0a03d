// Stand-in for BepInEx, the plug-in loader that hosts the plug-in inside the game. Not BepInEx:
// only the members that the plug-in and the start call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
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

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    /// <summary>
    /// Declares another plug-in that this one needs or can use; the stand-in loads no plug-ins
    /// itself, so the host decides what is installed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }

        public BepInDependency(string DependencyGUID, string MinimumDependencyVersion) { }
    }

    /// <summary>
    /// An installed plug-in, as the chainloader lists it.
    /// </summary>
    public class PluginInfo { }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", metadata.GUID + ".cfg"));
            Logger = new ManualLogSource(metadata.Name);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>
        /// Installed plug-ins by GUID, filled by the host.
        /// </summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; internal set; }
    }

    /// <summary>
    /// A config file: values already in the file win over the defaults, and every bind writes
    /// the file anew with every entry bound so far, so that a user can edit it.
    /// </summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string, string), string> fileValues = new Dictionary<(string, string), string>();
        private readonly List<(string section, string key, string description, Func<string> value)> entries = new List<(string, string, string, Func<string>)>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                int separator = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && separator > 0) fileValues[(section, line.Substring(0, separator).Trim())] = line.Substring(separator + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (fileValues.TryGetValue((section, key), out string text))
            {
                try
                {
                    entry.Value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
                }
                catch (Exception)
                {
                    // An unparsable value leaves the default in place.
                }
            }
            entries.Add((section, key, description, () => entry.Value is bool flag ? (flag ? "true" : "false") : Convert.ToString(entry.Value, CultureInfo.InvariantCulture)));
            Save();
            return entry;
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var writer = new StreamWriter(path))
            {
                foreach (var section in entries.GroupBy(e => e.section))
                {
                    writer.WriteLine($"[{section.Key}]");
                    foreach (var entry in section)
                    {
                        writer.WriteLine();
                        writer.WriteLine("# " + entry.description);
                        writer.WriteLine($"{entry.key} = {entry.value()}");
                    }
                    writer.WriteLine();
                }
            }
        }
    }
}
