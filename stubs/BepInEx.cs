// Stand-in for BepInEx, the mod loader: plugin attributes, the plugin base with its settings file and log.
using BepInEx.Configuration;
using BepInEx.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    public sealed class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
    }

    public sealed class BepInDependency(string DependencyGUID) : Attribute;

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource();
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        /// <summary>
        /// Writes straight to the console, without the level and source prefix that BepInEx puts on
        /// its log lines.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine(data);
    }
}

namespace BepInEx.Configuration
{
    // `Key = value` lines under `[Section]` headers; a key not there keeps its default.
    public sealed class ConfigFile
    {
        private readonly Dictionary<(string, string), string> values = new();

        public ConfigFile(string path)
        {
            var section = "";
            foreach (var raw in File.Exists(path) ? File.ReadAllLines(path) : [])
            {
                var line = raw.Trim();
                if (line.StartsWith('['))
                    section = line.Trim('[', ']');
                else if (!line.StartsWith('#') && line.Split('=', 2) is [var key, var value])
                    values[(section, key.Trim())] = value.Trim();
            }
        }

        /// <summary>
        /// Unlike BepInEx, Bind here neither writes the file back nor clamps the value to the
        /// description's acceptable range. It only converts a value found in the file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) => new()
        {
            Value = values.TryGetValue((section, key), out var text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue
        };
    }

    public sealed class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public sealed class ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags);

    public abstract class AcceptableValueBase;

    public sealed class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase;
}
