/*
 * Plugin entry point. Awake binds config entries and registers them with ServerSync, hooks Unity's
 * log callback, loads YAML data and watches its folder, applies the assembly's Harmony patches
 * plus Patcher.Loader, then watches the .cfg file. Update feeds frame time to the moderation log
 * each frame. OnDestroy saves the config and removes this plugin's patches. Keyboard shortcut
 * helpers sit alongside.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using JetBrains.Annotations;
using ServerSync;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using ObroVio.Data;
using ObroVio.Patches;

namespace ObroVio;

[BepInPlugin(ModGUID, ModName, ModVersion)]
[BepInDependency(VRPCoreGUID)]
[BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.HardDependency)]
public class VRPMod : BaseUnityPlugin
{
    internal const string ModName = "ObroVio";
    internal const string ModVersion = "0.0.1";
    internal const string Author = "Meldevia";
    private const string VRPCoreGUID = "Meldevia.VRPCore";
    private const string ModGUID = "Meldevia.ObroVio";
    private readonly Harmony _harmony = new Harmony(ModGUID);

    private static readonly string ConfigFileName = "Meldevia.ObroVio.cfg";
    private static readonly string ConfigFileFullPath = BepInEx.Paths.ConfigPath + System.IO.Path.DirectorySeparatorChar + ConfigFileName;
    public static readonly string YamlConfigDirectory = System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "ValheimRoleplay");

    public static VRPMod Instance;

    private static readonly ConfigSync ConfigSync = new(ModGUID)
    {
        DisplayName = ModName, CurrentVersion = ModVersion, MinimumRequiredVersion = ModVersion
    };

    public static ConfigEntry<float> _drunkChance;

    internal static string ConnectionError = "";
    public static readonly ManualLogSource ValheimRoleplayLogger = Logger.CreateLogSource(ModName);
    private static ConfigEntry<Toggle> _serverConfigLocked = null;
    internal static ConfigEntry<Toggle> _debugMode = null;
    /// <summary>
    /// Must not be called before Awake binds the entry, since the field starts null.
    /// </summary>
    public static bool DebugMode() => _debugMode.Value is Toggle.On;


    public void Awake()
    {
        Instance = this;
        // Registered as ServerSync's locking entry, which decides whether synced values are locked
        // to server admins.
        _serverConfigLocked = config("1 - General", "Lock Configuration", Toggle.On,
            "If on, the configuration is locked and can be changed by server admins only.");
        ConfigSync.AddLockingConfigEntry(_serverConfigLocked);
        
        _debugMode = config("1 - General", "Debug Mode", Toggle.Off,
            "If on, will write extra logs. May cause performance issues.");
        ConfigSync.AddConfigEntry(_debugMode);

        _drunkChance = config("3 - Custom", "Drunk Chance", 0.25f,
            "Chance [0..1] to gain Drunk when consuming an alcoholic drink.");
        ConfigSync.AddConfigEntry(_drunkChance);

        Application.logMessageReceived += SuppressMissingScriptLogs;

       
        // Data is initialized before the watcher is set up, and the watcher is created only if the
        // directory exists at that moment; a folder made later is not watched until the next
        // start.
        YamlDataManager.Initialize(YamlConfigDirectory);
        SetupYamlWatcher();

        _harmony.PatchAll();
        Patcher.Loader();
        SetupWatcher();
    }

    private void Update() => Constants.ClientState.PumpModerationLog(Time.deltaTime);

    
    
    private void SuppressMissingScriptLogs(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Warning && condition.Contains("The referenced script on this Behaviour"))
        {
            return;
        }
    }
    
    
    private void OnDestroy()
    {
        Config.Save();
        _harmony?.UnpatchAll(_harmony.Id);
    }

    private void SetupWatcher()
    {
        // Watches only the plugin's .cfg name; with IncludeSubdirectories a same-named file in a
        // subfolder also fires, though the existence check and reload use the top-level file.
        FileSystemWatcher watcher = new(BepInEx.Paths.ConfigPath, ConfigFileName);
        watcher.Changed += ReadConfigValues;
        watcher.Created += ReadConfigValues;
        watcher.Renamed += ReadConfigValues;
        watcher.IncludeSubdirectories = true;
        // Events are marshalled through BepInEx's synchronizing object, so Config.Reload runs on
        // the main thread rather than a watcher thread.
        watcher.SynchronizingObject = ThreadingHelper.SynchronizingObject;
        watcher.EnableRaisingEvents = true;
    }

    private void SetupYamlWatcher()
    {
        if (!System.IO.Directory.Exists(YamlConfigDirectory)) return;
        
        FileSystemWatcher yamlWatcher = new FileSystemWatcher(YamlConfigDirectory, "*.yaml");
        // Each change, creation or rename reloads only the file named in the event.
        yamlWatcher.Changed += (s, e) => YamlDataManager.ReloadServerFile(e.FullPath);
        yamlWatcher.Created += (s, e) => YamlDataManager.ReloadServerFile(e.FullPath);
        yamlWatcher.Renamed += (s, e) => YamlDataManager.ReloadServerFile(e.FullPath);
        yamlWatcher.SynchronizingObject = ThreadingHelper.SynchronizingObject;
        yamlWatcher.EnableRaisingEvents = true;
    }
    
    private void ReadConfigValues(object sender, FileSystemEventArgs e)
    {
        if (!System.IO.File.Exists(ConfigFileFullPath)) return;
        // Any exception from Reload is caught and reported as two error lines instead of escaping
        // the event handler.
        try
        {
            ValheimRoleplayLogger.LogDebug("ReadConfigValues called");
            Config.Reload();
        }
        catch
        {
            ValheimRoleplayLogger.LogError(
                $"There was an issue loading your {ConfigFileName}");
            ValheimRoleplayLogger.LogError("Please check your config entries for spelling and format!");
        }
    }

    #region ConfigOptions
    
    private ConfigEntry<T> config<T>
    (string group, string name, T value, ConfigDescription description, bool synchronizedSetting = true
    )
    {
    // The description gets a sync tag, so "...alcoholic drink." becomes "...alcoholic drink.
    // [Synced with Server]" under the default synchronizedSetting of true.
    ConfigDescription extendedDescription =
        new ConfigDescription(
            description.Description +
            (synchronizedSetting ? " [Synced with Server]" : " [Not Synced with Server]"),
            description.AcceptableValues, description.Tags);
        ConfigEntry<T> configEntry = Config.Bind(group, name, value, extendedDescription);

        // Every entry bound here is registered with ServerSync, and SynchronizedConfig decides
        // whether the server's value overrides the local one.
        SyncedConfigEntry<T> syncedConfigEntry = ConfigSync.AddConfigEntry(configEntry);
        syncedConfigEntry.SynchronizedConfig = synchronizedSetting;

        return configEntry;
    }

    /// <summary>
    /// Wraps a plain string in a ConfigDescription with no value range and no tags.
    /// </summary>
    private ConfigEntry<T> config<T>(string group, string name, T value, string description, bool synchronizedSetting = true)
        => config(group, name, value,
            new ConfigDescription(description, (AcceptableValueBase) null,
                Array.Empty<object>()), synchronizedSetting);

    private class ConfigurationManagerAttributes
    {
        [UsedImplicitly] public int? Order;
        [UsedImplicitly] public bool? Browsable;
        [UsedImplicitly] public string? Category;
        [UsedImplicitly] public Action<ConfigEntryBase>? CustomDrawer;
    }
    
    public enum Toggle
    {
        On = 1,
        Off = 0
    }

    #endregion
}
    
public static class KeyboardExtensions
{
    /// <summary>
    /// IsKeyDown is true only on the frame the main key goes down while every listed modifier is
    /// held; no main key means it never fires, and unlisted modifiers are not checked, so
    /// Ctrl+Shift+K also matches Ctrl+K. IsKeyHeld is the same test on every frame the key stays
    /// down.
    /// </summary>
    public static bool IsKeyDown(this KeyboardShortcut shortcut) => shortcut.MainKey != KeyCode.None && Input.GetKeyDown(shortcut.MainKey) && shortcut.Modifiers.All(Input.GetKey);
    public static bool IsKeyHeld(this KeyboardShortcut shortcut) => shortcut.MainKey != KeyCode.None && Input.GetKey(shortcut.MainKey) && shortcut.Modifiers.All(Input.GetKey);
}
