/*
 * Formats a position as rounded whole numbers in x, z, y order, height last.
 */
using UnityEngine;
using ServerSync;

namespace ObroVio.Constants;

public static class MessageFormat
{
    public static string FormatPos(Vector3 pos)
    {
        return string.Format("{0} {1} {2}", (int)Mathf.Round(pos.x), (int)Mathf.Round(pos.z), (int)Mathf.Round(pos.y));
    }
}
