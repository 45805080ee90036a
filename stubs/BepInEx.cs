// Stand-in for the BepInEx plugin loader, with a working ConfigFile for the plugin's settings.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using BepInEx.Configuration;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public readonly string GUID;
        public readonly string Name;

        /// <summary>
        /// The version argument is dropped here; BepInEx's attribute keeps it as Version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }
    }

    public class BepInDependency : Attribute
    {
        /// <summary>
        /// The GUID is ignored here; BepInEx keeps it as DependencyGUID.
        /// </summary>
        public BepInDependency(string guid)
        {
        }
    }

    public static class Paths
    {
        public static string ConfigPath = "config";
    }

    public abstract class BaseUnityPlugin
    {
        public readonly ConfigFile Config;
        protected readonly ManualLogSource Logger = new ManualLogSource();

        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile { ConfigFilePath = Path.Combine(Paths.ConfigPath, info.GUID + ".cfg") };
            Logger.SourceName = info.Name;
        }
    }

    public class ManualLogSource
    {
        public string SourceName;

        public void LogInfo(object data) { Console.WriteLine("[Info:" + SourceName + "] " + data); }
        public void LogWarning(object data) { Console.WriteLine("[Warning:" + SourceName + "] " + data); }
        public void LogError(object data) { Console.WriteLine("[Error:" + SourceName + "] " + data); }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Value is a plain field here, so assigning it neither saves the file nor raises
        /// SettingChanged as BepInEx's ConfigEntry does.
        /// </summary>
        public T Value;
    }

    public class ConfigFile
    {
        public string ConfigFilePath;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue };
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            List<string> lines = new List<string>(File.Exists(ConfigFilePath) ? File.ReadAllLines(ConfigFilePath) : new string[0]);
            int end = lines.IndexOf("[" + section + "]") + 1;

            for (; end > 0 && end < lines.Count && !lines[end].StartsWith("["); end++)
            {
                string[] pair = lines[end].Split('=');
                if (pair[0].Trim() != key)
                    continue;

                // A value that does not parse keeps the default.
                if (converter.IsValid(pair[1].Trim()))
                    entry.Value = (T)converter.ConvertFromInvariantString(pair[1].Trim());
                return entry;
            }

            // A missing setting is written under its section, for the user to edit.
            if (end == 0)
            {
                lines.Add("[" + section + "]");
                end = lines.Count;
            }
            lines.InsertRange(end, new[] { "## " + description, key + " = " + converter.ConvertToInvariantString(defaultValue), "" });
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllLines(ConfigFilePath, lines);
            return entry;
        }
    }
}
