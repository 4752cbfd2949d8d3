// Stand-in for the mod loader (BepInEx, .Configuration, .Logging): a plugin gets a log on the console and
// a config file at <Paths.ConfigPath>/<plugin GUID>.cfg that holds bool, int, float, enum and
// KeyboardShortcut values. It loads no plugins itself: the host adds the plugin to a GameObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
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

        /// <summary>
        /// The Version argument is dropped in this stub; BepInEx keeps it as the plugin's Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    /// <summary>
    /// Both constructor arguments are ignored in this stub. BepInEx keeps the GUID and the flags,
    /// and its loader uses them to order plugins and to skip a plugin whose hard dependency is
    /// missing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        // The host loads the options-menu stand-in with the mod, so the dependency is always there.
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
    }

    public static class Paths
    {
        /// <summary>Host: the folder of the config files; BepInEx/config under the current directory.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), false);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        /// <summary>
        /// This stub writes straight to the console; BepInEx passes each message to its log
        /// listeners, of which the console is one.
        /// </summary>
        void Log(string level, object data) => Console.WriteLine("[" + level.PadRight(7) + ":" + SourceName + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }

        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public override string ToString() => Section + "." + Key;
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public string Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type type, object defaultValue, string description)
        {
            ConfigFile = file;
            Definition = definition;
            SettingType = type;
            DefaultValue = defaultValue;
            Description = description;
        }

        /// <summary>The value as the config file writes it.</summary>
        public string GetSerializedValue() => Serialize(BoxedValue);

        internal static string Serialize(object value)
            => value is float f ? f.ToString(CultureInfo.InvariantCulture) : value is bool b ? (b ? "true" : "false") : value.ToString();

        /// <summary>Sets the value from the config file's text; text that does not parse is logged and ignored.</summary>
        public void SetSerializedValue(string value)
        {
            try
            {
                BoxedValue = SettingType == typeof(KeyboardShortcut) ? KeyboardShortcut.Parse(value)
                    : SettingType.IsEnum ? Enum.Parse(SettingType, value.Trim(), true)
                    : Convert.ChangeType(value.Trim(), SettingType, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                Console.WriteLine("[Warning:BepInEx] Config value of " + Definition + " could not be read (" + value + "): " + e.Message);
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;

        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, string description)
            : base(file, definition, typeof(T), defaultValue, description)
        {
            value = defaultValue;
        }

        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        readonly Dictionary<(string, string), string> fileValues = new Dictionary<(string, string), string>();

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(configPath))
                {
                    string line = raw.Trim();
                    int equals = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]"))
                        section = line.Substring(1, line.Length - 2).Trim();
                    else if (!line.StartsWith("#") && equals > 0)
                        fileValues[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
            if (saveOnInit) Save();
        }

        /// <summary>
        /// Each call adds a new entry in this stub, even for a section and key that are already
        /// bound. BepInEx returns the existing entry when the type is the same and throws when it
        /// differs.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, description);
            entries.Add(entry);
            if (fileValues.TryGetValue((section, key), out string text))
            {
                bool saveOnSet = SaveOnConfigSet;
                SaveOnConfigSet = false;
                entry.SetSerializedValue(text);
                SaveOnConfigSet = saveOnSet;
            }
            return entry;
        }

        /// <summary>Writes every entry: [Section] headers, the description, the default and Key = value.</summary>
        public void Save()
        {
            var text = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.Definition.Section))
            {
                text.Append("[").Append(section.Key).AppendLine("]").AppendLine();
                foreach (ConfigEntryBase entry in section)
                {
                    text.Append("## ").AppendLine(entry.Description);
                    text.Append("# Default value: ").AppendLine(ConfigEntryBase.Serialize(entry.DefaultValue));
                    text.Append(entry.Definition.Key).Append(" = ").AppendLine(entry.GetSerializedValue()).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator()
            => entries.Select(e => new KeyValuePair<ConfigDefinition, ConfigEntryBase>(e.Definition, e)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct KeyboardShortcut
    {
        readonly KeyCode[] modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            this.modifiers = modifiers;
        }

        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => modifiers ?? new KeyCode[0];

        /// <summary>For example "F8 + LeftControl"; Parse reads it back.</summary>
        public override string ToString() => string.Join(" + ", new[] { MainKey }.Concat(Modifiers));

        /// <summary>
        /// A key name that does not parse throws here, and SetSerializedValue logs it; BepInEx logs
        /// the error itself and returns an empty shortcut.
        /// </summary>
        internal static KeyboardShortcut Parse(string text)
        {
            KeyCode[] keys = text.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true)).ToArray();
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
    }
}
