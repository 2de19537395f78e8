/*
 * Loads YAML config files from one directory into typed objects and into synced string values.
 * Initialize must run first to set the directory. With the default empty _configDir, Path.Combine
 * returns the bare file name, which resolves against the working directory. Both serializer and
 * deserializer use camelCase names, and unknown YAML keys are ignored on read.
 */
using System;
using System.IO;
using ServerSync;
using static ObroVio.VRPMod;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace ObroVio.Data;

public static class YamlDataManager
{
    private static readonly IDeserializer Deserializer = new DeserializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .IgnoreUnmatchedProperties()
        .Build();

    private static readonly ISerializer Serializer = new SerializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .Build();

    private static string _configDir = "";

    public static void Initialize(string configDir)
    {
        _configDir = configDir;

        if (!Directory.Exists(_configDir))
        {
            Directory.CreateDirectory(_configDir);
        }
    }

    /// <summary>
    /// A missing file is created from the current targetInstance, and that text is pushed to
    /// syncedValue. An existing file is parsed into a new T that replaces targetInstance through
    /// ref, and its raw text is pushed. On a parse error both are left unchanged and only a log
    /// line is written. CustomSyncedValue.AssignLocalValue sets Value when local is owner,
    /// otherwise LocalBaseValue.
    /// </summary>
    private static void InitFile<T>(string fileName, ref T targetInstance, CustomSyncedValue<string> syncedValue)
        where T : new()
    {
        var fullPath = Path.Combine(_configDir, fileName);

        if (!File.Exists(fullPath))
        {
            // No file yet: write the defaults.
            var defaultContent = Serializer.Serialize(targetInstance!);
            File.WriteAllText(fullPath, defaultContent);

            syncedValue.AssignLocalValue(defaultContent);
        }
        else
        {
            // File exists: read it and parse. NEVER write it back here.
            var content = File.ReadAllText(fullPath);
            try
            {
                targetInstance = Deserializer.Deserialize<T>(content);
                syncedValue.AssignLocalValue(content);
            }
            catch (Exception e)
            {
                ValheimRoleplayLogger.LogError($"Error parsing {fileName}: {e.Message}");
            }
        }
    }


    /// <summary>
    /// Returns silently when the path does not exist. A read failure is logged with the lower-cased
    /// file name and not rethrown.
    /// </summary>
    public static void ReloadServerFile(string fullPath)
    {
        if (!File.Exists(fullPath)) return;

        var fileName = Path.GetFileName(fullPath).ToLower();
        try
        {
            File.ReadAllText(fullPath);
        }
        catch (Exception e)
        {
            ValheimRoleplayLogger.LogError($"Failed live reloading {fileName}: {e.Message}");
        }
    }
}
