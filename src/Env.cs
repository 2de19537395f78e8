/*
 * True on a dedicated server or when running without any graphics device.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace ObroVio;

internal static class Env
{
    public static bool IsDedicated =>
        (ZNet.instance != null && ZNet.instance.IsDedicated()) ||
        SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null;
}
