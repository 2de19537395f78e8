#pragma warning disable 1591

using System.Security.Cryptography;
using BepInEx.Configuration;
using JetBrains.Annotations;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace ServerSync;

#nullable enable
[PublicAPI]
internal abstract class OwnConfigEntryBase
{
    /// Each syncronized config must be able to be disabled
    /// containing true allows it to be synced
    public bool SynchronizedConfig = true;

    public abstract ConfigEntryBase BaseConfig { get; }

    public object? LocalBaseValue; // if the config is not synced, this is the value of the config before replacing it with the value from the server
}

[PublicAPI]
internal class SyncedConfigEntry<T> : OwnConfigEntryBase
{
    public readonly ConfigEntry<T> SourceConfig;

    public override ConfigEntryBase BaseConfig => SourceConfig;

    public SyncedConfigEntry(ConfigEntry<T> sourceConfig)
    {
        SourceConfig = sourceConfig;
    }

    public T Value
    {
        get => SourceConfig.Value;
        set => SourceConfig.Value = value;
    }

    /// <summary>
    /// A non-null LocalBaseValue means a server value is in force. The new local value is then
    /// stored aside instead of being applied.
    /// </summary>
    public void AssignLocalValue(T value)
    {
        if (LocalBaseValue == null)
        {
            Value = value;
        }
        else
        {
            LocalBaseValue = value;
        }
    }
}

[PublicAPI]
internal sealed class CustomSyncedValue<T> : CustomSyncedValueBase
{
    public new T Value
    {
        // Unboxes directly. If BoxedValue is null and T is a value type, the cast throws.
        get => (T)BoxedValue;
        set => BoxedValue = value!;
    }

    public CustomSyncedValue(ConfigSync configSync, string identifier, T value = default!, int priority = 0) : base(configSync, identifier, typeof(T), priority) => Value = value;

    /// <summary>
    /// The value takes effect only when localIsOwner is set. Otherwise it is kept in
    /// LocalBaseValue.
    /// </summary>
    public void AssignLocalValue(T value)
    {
        if (localIsOwner)
        {
            Value = value;
        }
        else
        {
            LocalBaseValue = value;
        }
    }
}
#nullable disable

// ReSharper disable once InconsistentNaming
internal class ConfigurationManagerAttributes
{
    [UsedImplicitly]
    public bool? ReadOnly = false;
}
