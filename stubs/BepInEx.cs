/*
 * Stand-in for BepInEx, the loader that runs the plugin inside the game: the plugin base class and
 * its attributes, in-memory settings, log sources that write to the console, the loader's paths
 * and its list of installed plugins. The host (the example) fills and drives them.
 */
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    /// <summary>Names a plugin to the loader.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string GUID { get; } = guid;

        public string Name { get; } = name;

        public string Version { get; } = version;
    }

    /// <summary>Another plugin this one needs, or only loads after.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2,
        }

        public BepInDependency(string guid, string version)
        {
            DependencyGUID = guid;
            VersionRange = version;
            Flags = DependencyFlags.HardDependency;
        }

        public BepInDependency(string guid, DependencyFlags flags)
        {
            DependencyGUID = guid;
            VersionRange = "";
            Flags = flags;
        }

        public string DependencyGUID { get; }

        public string VersionRange { get; }

        public DependencyFlags Flags { get; }
    }

    /// <summary>The loader's folders; the host points them where it likes.</summary>
    public static class Paths
    {
        public static string BepInExRootPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "BepInEx");
    }

    /// <summary>A plugin the loader says is installed.</summary>
    public sealed class PluginInfo(string guid, string version)
    {
        public string Guid { get; } = guid;

        public string Version { get; } = version;
    }
}

namespace BepInEx.Unity.IL2CPP
{
    /// <summary>The base of an IL2CPP plugin: its log, its settings, and components on the game's frame.</summary>
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            var name = GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name;
            Log = Logger.CreateLogSource(name);
            Config = new ConfigFile();
        }

        public ManualLogSource Log { get; }

        public ConfigFile Config { get; }

        public abstract void Load();

        /// <summary>Creates the component through its pointer constructor and puts it on the engine's frame list.</summary>
        public T AddComponent<T>() where T : UnityEngine.MonoBehaviour
        {
            var component = (T)Activator.CreateInstance(typeof(T), Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase.NewPointer())!;
            UnityEngine.Frames.Add(component);
            return component;
        }
    }

    /// <summary>The loader itself: which plugins are installed, by GUID.</summary>
    public sealed class IL2CPPChainloader
    {
        public static IL2CPPChainloader Instance { get; } = new();

        public Dictionary<string, PluginInfo> Plugins { get; } = new();
    }
}

namespace BepInEx.Logging
{
    /// <summary>A named log: every line goes to the console with its level and source.</summary>
    public sealed class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;

        public void LogInfo(object data) => Write("Info", data);

        public void LogWarning(object data) => Write("Warning", data);

        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
    }
}

namespace BepInEx.Configuration
{
    /// <summary>A plugin's settings, kept in memory; the host changes them by section and key.</summary>
    public sealed class ConfigFile
    {
        private readonly Dictionary<(string Section, string Key), ConfigEntryBase> _entries = new();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription? configDescription)
        {
            if (_entries.TryGetValue((section, key), out var existing))
            {
                return (ConfigEntry<T>)existing;
            }

            var entry = new ConfigEntry<T>(defaultValue, configDescription);
            _entries[(section, key)] = entry;
            return entry;
        }

        /// <summary>The entry bound under a section and key, or null.</summary>
        public ConfigEntryBase? this[string section, string key] => _entries.TryGetValue((section, key), out var entry) ? entry : null;
    }

    /// <summary>One setting, whatever its type.</summary>
    public abstract class ConfigEntryBase(ConfigDescription? description)
    {
        public ConfigDescription? Description { get; } = description;

        public abstract object BoxedValue { get; set; }

        /// <summary>Raised when the value is set to a new one.</summary>
        public event EventHandler? SettingChanged;

        /// <summary>Sets the value from its text, as a settings screen saves it.</summary>
        public void SetSerializedValue(string text)
        {
            var type = BoxedValue.GetType();
            try
            {
                BoxedValue = type == typeof(bool) ? bool.Parse(text)
                    : Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException or OverflowException)
            {
                // Text that does not read as the setting's type is refused; the value stays.
                Console.WriteLine($"[Warning:BepInEx] '{text}' is not a valid {type.Name}; the setting keeps {BoxedValue}");
            }
        }

        protected void OnSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>One typed setting.</summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        public ConfigEntry(T defaultValue, ConfigDescription? description)
            : base(description)
        {
            _value = defaultValue;
        }

        public T Value
        {
            get => _value;
            set
            {
                var clamped = Description?.AcceptableValues is { } acceptable ? (T)acceptable.Clamp(value!) : value;
                if (EqualityComparer<T>.Default.Equals(clamped, _value))
                {
                    return;
                }

                _value = clamped;
                OnSettingChanged();
            }
        }

        public override object BoxedValue
        {
            get => _value!;
            set => Value = (T)value;
        }
    }

    public sealed class ConfigDescription(string description, AcceptableValueBase? acceptableValues = null, params object[] tags)
    {
        public string Description { get; } = description;

        public AcceptableValueBase? AcceptableValues { get; } = acceptableValues;

        public object[] Tags { get; } = tags;
    }

    /// <summary>What values a setting accepts.</summary>
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase
        where T : IComparable
    {
        public override object Clamp(object value) =>
            minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;
    }
}
