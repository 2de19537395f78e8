/*
 * Reference-counted cache of Unity asset bundles. Resolve turns an alias or path into the path
 * that keys the cache. Acquire loads a bundle once and raises its count on later calls. Release
 * lowers the count and unloads the bundle at zero. Every Acquire, including one made through
 * GetBundle, needs a matching Release, and Scope pairs the two with a using block.
 */
using System;
using System.Collections.Generic;
using Jotunn.Utils;
using UnityEngine;

namespace ObroVio;

internal static class BundleCache
{
    /// <summary>
    /// Keyed by resolved path, so "GoldBundle" and its full path share one entry and one count.
    /// </summary>
    private static readonly Dictionary<string, (AssetBundle bundle, int count)> _cache = new();

    private static readonly Dictionary<string, string> _aliases
        = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["bonefirebundle"] = "Meldevia-ObroVio/Assets/bonefire",
            ["goldbundle"] = "Meldevia-ObroVio/Assets/gold",
            ["stoneagebundle"] = "Meldevia-ObroVio/Assets/stoneage",
            ["valonbundle"] = "Meldevia-ObroVio/Assets/valon"
        };

    private static string Resolve(string keyOrPath)
    {
        if (string.IsNullOrWhiteSpace(keyOrPath))
            throw new ArgumentException("Bundle key/path is null or empty.", nameof(keyOrPath));
        
        // Anything containing a slash or backslash is taken as a path; otherwise the
        // case-insensitive alias table is tried, and an unknown name is returned unchanged.
        if (keyOrPath.Contains("/") || keyOrPath.Contains("\\"))
            return keyOrPath;
        
        if (_aliases.TryGetValue(keyOrPath, out var path))
            return path;
        
        return keyOrPath;
    }

    public static AssetBundle GetBundle(string keyOrPath)
    {
        return Acquire(keyOrPath);
    }

    public static AssetBundle Acquire(string keyOrPath)
    {
        string path = Resolve(keyOrPath);

        if (_cache.TryGetValue(path, out var entry))
        {
            _cache[path] = (entry.bundle, entry.count + 1);
            return entry.bundle;
        }

        AssetBundle bundle = AssetUtils.LoadAssetBundle(path);
        
        if (bundle != null)
        {
            // Runs only on first load: every GameObject is loaded and searched, inactive children
            // included, and a null component marks a missing script.
            GameObject[] allAssets = bundle.LoadAllAssets<GameObject>();
            foreach (GameObject go in allAssets)
            {
                Component[] components = go.GetComponentsInChildren<Component>(true);
                foreach (Component c in components)
                {
                    if (c == null)
                    {
                        ZLog.LogError($"[VRP ERROR] Bundle '{keyOrPath}' contains a MISSING SCRIPT on Prefab: '{go.name}'");
                        ZLog.LogError($"[VRP FIX] Open Unity, find '{go.name}', remove the 'Missing (Script)' component, and re-export.");
                    }
                }
            }

            // Only a loaded bundle is cached; one that failed to load is tried again next Acquire.
            _cache[path] = (bundle, 1);
        }

        return bundle;
    }

    public static void Release(string keyOrPath)
    {
        string path = Resolve(keyOrPath);
        
        if (!_cache.TryGetValue(path, out var entry))
            return;

        int next = entry.count - 1;
        // Example: two Acquire calls give count 2; the first Release leaves 1, and the second
        // unloads with false, which keeps objects already taken from the bundle, then drops the
        // entry. Releasing an unknown key does nothing.
        if (next <= 0)
        {
            entry.bundle.Unload(false);
            _cache.Remove(path);
        }
        else
        {
            _cache[path] = (entry.bundle, next);
        }
    }

    public sealed class Scope : IDisposable
    {
        private readonly string _path;
        public AssetBundle Bundle { get; }

        /// <summary>
        /// The resolved path is stored so Dispose releases exactly the entry that Acquire counted.
        /// </summary>
        public Scope(string keyOrPath)
        {
            _path = Resolve(keyOrPath);
            Bundle = Acquire(_path);
        }

        public void Dispose() => Release(_path);
    }
}
