// Stand-in for BepInEx: the plug-in base class, its config file, the paths the host sets, the
// main-thread queue and log sources.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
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

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        /// <summary>
        /// This stub drops both arguments; BepInEx keeps them as the attribute's DependencyGUID and
        /// Flags.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }

    /// <summary>Set by the host before it loads a plug-in.</summary>
    public static class Paths
    {
        public static string ConfigPath { get; set; } = "";
        public static string PluginPath { get; set; } = "";
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>The file &lt;ConfigPath&gt;/&lt;plug-in GUID&gt;.cfg.</summary>
        public Configuration.ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
            Config = new Configuration.ConfigFile(Path.Combine(Paths.ConfigPath, guid + ".cfg"));
        }
    }

    /// <summary>Work handed to the main thread runs at the start of the next frame.</summary>
    public static class ThreadingHelper
    {
        private static readonly MainThreadQueue s_queue = new();
        public static ISynchronizeInvoke SynchronizingObject => s_queue;
        internal static void RunQueued() => s_queue.Run();

        private sealed class MainThreadQueue : ISynchronizeInvoke
        {
            private readonly Queue<Action> m_work = new();

            /// <summary>
            /// Always true in this stub, so callers always queue their work; in BepInEx it is true
            /// only off the main thread.
            /// </summary>
            public bool InvokeRequired => true;

            public IAsyncResult BeginInvoke(Delegate method, object[] args)
            {
                lock (m_work) m_work.Enqueue(() => method.DynamicInvoke(args));
                // This stub gives null, where BepInEx returns an IAsyncResult that EndInvoke can
                // wait on.
                return null;
            }

            public object EndInvoke(IAsyncResult result) => null;
            /// <summary>
            /// Runs the delegate at once on the calling thread; BepInEx hands it to the main thread
            /// and waits when it is called from another thread.
            /// </summary>
            public object Invoke(Delegate method, object[] args) => method.DynamicInvoke(args);

            public void Run()
            {
                while (true)
                {
                    Action next;
                    lock (m_work)
                    {
                        if (m_work.Count == 0) return;
                        next = m_work.Dequeue();
                    }
                    next();
                }
            }
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase { }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags ?? Array.Empty<object>();
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(string section, string key, object defaultValue, ConfigDescription description)
        {
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription("");
        }

        public string GetSerializedValue() => Convert.ToString(BoxedValue, CultureInfo.InvariantCulture);

        public void SetSerializedValue(string value)
        {
            Type type = DefaultValue.GetType();
            // In this stub, text that does not parse throws; BepInEx logs a warning and keeps the
            // current value.
            BoxedValue = type.IsEnum ? Enum.Parse(type, value, true) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// Setting Value here neither saves the file nor raises SettingChanged, as BepInEx does,
        /// and acceptable values are never applied.
        /// </summary>
        public T Value { get; set; }
        public override object BoxedValue { get => Value; set => Value = (T)value; }

        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
            : base(section, key, defaultValue, description) => Value = defaultValue;
    }

    /// <summary>A .cfg file of [sections] and "key = value" lines, with the descriptions as comments.</summary>
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> m_entries = new();
        private Dictionary<(string, string), string> m_fileValues = new();
        public string ConfigFilePath { get; }

        public ConfigFile(string path)
        {
            ConfigFilePath = path;
            if (File.Exists(path)) m_fileValues = ReadFile();
        }

        /// <summary>Takes the value the file already holds, else writes the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            // The lookup matches the type as well, so binding one section and key with another
            // type adds a second entry; BepInEx throws instead.
            if (m_entries.OfType<ConfigEntry<T>>().FirstOrDefault(e => e.Section == section && e.Key == key) is { } bound) return bound;
            var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription);
            if (m_fileValues.TryGetValue((section, key), out string text)) entry.SetSerializedValue(text);
            m_entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            var text = new StringBuilder();
            foreach (var section in m_entries.GroupBy(e => e.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                text.Append('[').Append(section.Key).AppendLine("]").AppendLine();
                foreach (ConfigEntryBase e in section)
                {
                    text.Append("## ").AppendLine(e.Description.Description);
                    text.Append("# Setting type: ").AppendLine(e.DefaultValue.GetType().Name);
                    text.Append("# Default value: ").AppendLine(Convert.ToString(e.DefaultValue, CultureInfo.InvariantCulture));
                    text.Append(e.Key).Append(" = ").AppendLine(e.GetSerializedValue()).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        /// <summary>Reads the file again into the bound entries.</summary>
        public void Reload()
        {
            m_fileValues = ReadFile();
            foreach (ConfigEntryBase e in m_entries)
                if (m_fileValues.TryGetValue((e.Section, e.Key), out string text)) e.SetSerializedValue(text);
        }

        private Dictionary<(string, string), string> ReadFile()
        {
            var values = new Dictionary<(string, string), string>();
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (!line.StartsWith('#') && line.IndexOf('=') is var eq and > 0)
                    values[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
            }
            return values;
        }
    }

    public struct KeyboardShortcut
    {
        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers { get; }

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            Modifiers = modifiers;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public void LogDebug(object data) => Application.Log(LogType.Log, $"[Debug:{SourceName}] {data}");
        public void LogInfo(object data) => Application.Log(LogType.Log, $"[Info:{SourceName}] {data}");
        public void LogWarning(object data) => Application.Log(LogType.Warning, $"[{SourceName}] {data}");
        public void LogError(object data) => Application.Log(LogType.Error, $"[{SourceName}] {data}");
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
    }
}
