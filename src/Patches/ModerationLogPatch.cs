using HarmonyLib;

namespace ObroVio.Patches
{
    /// <summary>
    /// Registers the server side of the moderation log once ZNet has made the routed RPC: the JSON
    /// that a client's ClientState.PumpModerationLog sends is posted to the web service.
    /// </summary>
    [HarmonyPatch(typeof(ZNet), "Awake")]
    internal static class ModerationLogPatch
    {
        private static void Postfix()
        {
            ZRoutedRpc.instance.Register<string>("ServerModerationLog",
                (sender, logjson) => ZNet.instance.StartCoroutine(Api.LogInsert(logjson)));
        }
    }
}
