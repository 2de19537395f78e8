using UnityEngine;
using ServerSync;
using static UnityEngine.UI.Image;
using static ObroVio.Constants.MessageFormat;

namespace ObroVio.Constants;

public static class MessageFormat
{
    public static string FormatPos(Vector3 pos)
    {
        return string.Format("{0} {1} {2}", (int)Mathf.Round(pos.x), (int)Mathf.Round(pos.z), (int)Mathf.Round(pos.y));
    }
}
