/*
 * Provides the single plug-in and client world that every test reaches through World.Plugin. It
 * also has helpers to capture Unity log output, step frames until a condition holds, and spawn a
 * player with a chosen drunk chance. Parallel test runs are disabled for the assembly because all
 * tests share this static world and the plug-in's static state.
 */
using BepInEx;
using ObroVio;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ObroVio.Tests;

/// <summary>The plug-in as the example starts it: loaded on a GameObject, then a client world.</summary>
internal static class World
{
    /// <summary>
    /// The process id keeps separate test processes from sharing one config folder.
    /// </summary>
    public static readonly string ConfigDir = Path.Combine(Path.GetTempPath(), $"obrovio-tests-{Environment.ProcessId}");

    /// <summary>
    /// Lazy runs this setup once, on first access, and is thread-safe by default. The BepInEx paths
    /// are set before the component is added so the plug-in finds its config and files there.
    /// </summary>
    private static readonly Lazy<VRPMod> s_plugin = new(() =>
    {
        // The config folder is deleted when the process exits.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(ConfigDir, recursive: true);
        Paths.ConfigPath = ConfigDir;
        Paths.PluginPath = AppContext.BaseDirectory;
        VRPMod plugin = new GameObject("BepInEx_Manager").AddComponent<VRPMod>();
        GameHost.StartWorld(server: false);
        return plugin;
    });

    public static VRPMod Plugin => s_plugin.Value;

    /// <summary>Runs the action and returns what was logged meanwhile.</summary>
    public static List<string> Logs(Action action)
    {
        _ = Plugin;
        var logs = new List<string>();
        // Records each message as "Type: message", for example "Warning: …", the form the tests
        // assert.
        Application.LogCallback keep = (message, _, type) => logs.Add($"{type}: {message}");
        Application.logMessageReceived += keep;
        // The handler is removed even when the action throws, so capture does not spill into later
        // tests.
        try { action(); }
        finally { Application.logMessageReceived -= keep; }
        return logs;
    }

    /// <summary>Runs frames until the condition holds, failing after a few seconds.</summary>
    public static void FramesUntil(Func<bool> condition, float deltaTime = 0.1f)
    {
        _ = Plugin;
        // A wall-clock deadline of ten seconds, independent of the simulated deltaTime.
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "condition not reached");
            GameHost.Frame(deltaTime);
            // Gives other threads a chance to run between frames.
            Thread.Yield();
        }
    }

    public static Player SpawnPlayer(float drunkChance)
    {
        _ = Plugin;
        // Writes the config value directly, so it holds for every later consume until it is
        // changed again.
        VRPMod._drunkChance.Value = drunkChance;
        return GameHost.SpawnPlayer("Astrid");
    }
}
