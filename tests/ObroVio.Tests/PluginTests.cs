/*
 * Checks what the plug-in's Awake leaves behind in the config directory and in Harmony, and that
 * an edit to the config file on disk reaches the running value. The edit test restores the file
 * and waits for the value to change back, so later tests do not inherit a 0.6 drunk chance.
 */
using HarmonyLib;

namespace ObroVio.Tests;

public class PluginTests
{
    private static string ConfigFile => Path.Combine(World.ConfigDir, "Meldevia.ObroVio.cfg");

    [Fact]
    public void AwakeWritesTheConfigMakesTheYamlFolderAndAppliesThePatches()
    {
        _ = World.Plugin;

        string cfg = File.ReadAllText(ConfigFile);
        Assert.Contains("Lock Configuration = On", cfg);
        Assert.Contains("Debug Mode = Off", cfg);
        Assert.Contains("Drunk Chance = 0.25", cfg);
        // Split part count minus one is the number of occurrences: exactly three entries carry the
        // synced marker.
        Assert.Equal(3, cfg.Split("[Synced with Server]").Length - 1);
        Assert.True(Directory.Exists(VRPMod.YamlConfigDirectory));
        // GetPatchInfo reports every patch on the method, so applying the patches twice would
        // double these counts.
        Assert.Equal(2, Harmony.GetPatchInfo(AccessTools.Method(typeof(Player), nameof(Player.ConsumeItem))).Postfixes.Count);
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(ZNet), "Awake")).Postfixes);
    }

    [Fact]
    public void AnEditOfTheConfigFileReachesDrunkChance()
    {
        _ = World.Plugin;
        string cfg = File.ReadAllText(ConfigFile);
        try
        {
            File.WriteAllText(ConfigFile, System.Text.RegularExpressions.Regex.Replace(cfg, "Drunk Chance = .*", "Drunk Chance = 0.6"));
            // The reload is polled across frames rather than read at once.
            World.FramesUntil(() => VRPMod._drunkChance.Value == 0.6f);
        }
        finally
        {
            File.WriteAllText(ConfigFile, cfg);
            World.FramesUntil(() => VRPMod._drunkChance.Value != 0.6f);
        }
    }
}
