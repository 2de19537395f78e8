// Stand-in for the config-sync library's ConfigSync and CustomSyncedValueBase, the part that is
// missing beside src/ServerSync/SyncedConfigEntry.cs. No network: it keeps what is registered.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ServerSync;

internal class ConfigSync
{
    public readonly string Name;
    public string DisplayName;
    public string CurrentVersion;
    public string MinimumRequiredVersion;

    private readonly Dictionary<ConfigEntryBase, OwnConfigEntryBase> configEntries = new();
    private readonly List<CustomSyncedValueBase> customValues = new();
    private OwnConfigEntryBase lockedConfig;

    public ConfigSync(string name) => Name = name;

    /// <summary>Each entry is kept once: adding it again returns the same SyncedConfigEntry.</summary>
    public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
    {
        if (!configEntries.TryGetValue(configEntry, out OwnConfigEntryBase synced))
            configEntries[configEntry] = synced = new SyncedConfigEntry<T>(configEntry);
        return (SyncedConfigEntry<T>)synced;
    }

    public SyncedConfigEntry<T> AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig)
    {
        SyncedConfigEntry<T> synced = AddConfigEntry(lockingConfig);
        lockedConfig = synced;
        return synced;
    }

    internal void AddCustomValue(CustomSyncedValueBase customValue) => customValues.Add(customValue);
}

internal abstract class CustomSyncedValueBase
{
    public object LocalBaseValue;
    public readonly string Identifier;
    public readonly Type Type;
    public readonly int Priority;
    protected bool localIsOwner = true;
    public object BoxedValue { get; set; }

    protected CustomSyncedValueBase(ConfigSync configSync, string identifier, Type type, int priority)
    {
        Identifier = identifier;
        Type = type;
        Priority = priority;
        configSync.AddCustomValue(this);
    }
}
