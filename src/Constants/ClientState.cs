/*
 * Keeps the client's shared static state: group and skill data, recipe and piece lists with their
 * loaded flags, case-insensitive lookup sets and an admin name list. isAdmin and GetDisplayName
 * read live game objects on each call and cache nothing. Moderation logs pass through a token
 * bucket. SendModerationLog serializes and filters a record and queues it. PumpModerationLog must
 * be called repeatedly with the elapsed seconds to send queued entries as ServerModerationLog
 * routed RPCs. The queue is the only state those two share, and _modLogLock guards it.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using ServerSync;
using UnityEngine;
using SimpleJson;
using System;
using static ObroVio.VRPMod;
using ObroVio.Patches.Building;
using YamlDotNet.Core.Tokens;
using System.Text.RegularExpressions;
namespace ObroVio.Constants;

public static class ClientState
{
    public static List<string> groups = new List<string>();
    /// <summary>
    /// Keys compare case-insensitively, so "Running" and "running" address the same entry.
    /// </summary>
    public static Dictionary<string, int> playerskills = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    public static bool IsSkillDataLoaded = false;
    public static List<DbRecipe> recipes = new List<DbRecipe>();

    public static bool IsRecipeDataLoaded = false;
    public static List<DbPieces> pieces = new List<DbPieces>();

    public static bool IsPieceDataLoaded = false;
    /// <summary>
    /// Case-insensitive like the two caches below, so a lookup for "GroupA" finds a stored
    /// "groupa".
    /// </summary>
    public static HashSet<string> groupSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    public static HashSet<string> disabledPiecesCache = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    public static HashSet<string> disabledRecipesCache = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    public static bool canWard = false;

    /// <summary>
    /// isAdmin trims and upper-cases both sides before comparing, so entries need not match a
    /// profile name's case or surrounding spaces.
    /// </summary>
    public static List<string> admins = new List<string> { "Admin", "Unknown" };

    public static bool isAdmin()
    {
        // A listed name counts only for a player the server has made admin; the name alone grants nothing.
        if (Game.instance != null && Game.instance.m_playerProfile != null && ZNet.instance != null && ZNet.instance.LocalPlayerIsAdminOrHost())
        {
            var playerName = Game.instance.m_playerProfile.m_playerName.Trim().ToUpperInvariant();
            // Example: the profile name "  admin " becomes "ADMIN" and matches the "Admin" entry.
            return admins.Any(admin => admin.Trim().ToUpperInvariant() == playerName);
        }
        return false;
    }


    /// <summary>
    /// Returns playerName unchanged when no player has that name, when it has no network view or
    /// ZDO, or when isAnonymous is false. Otherwise it returns the ZDO's secretName, which itself
    /// falls back to playerName when unset.
    /// </summary>
    public static string GetDisplayName(string playerName)
    {
        Player? targetplayer = null;
        foreach (var player in Player.s_players)
        {
            // This is an exact, case-sensitive match, and the first player in s_players with that
            // name is used.
            if (player.GetPlayerName().Equals(playerName))
            {
                targetplayer = player;
                break;
            }
        }


        if (targetplayer == null || targetplayer.m_nview == null)
        {
            return playerName;
        }


        var zdo = targetplayer.m_nview.GetZDO();

        if (zdo == null)
        {
            return playerName;
        }

        bool anonymous = zdo.GetBool("isAnonymous", false);
        string secretName = zdo.GetString("secretName", playerName);

        if (!anonymous)
        {
            return playerName;
        }
        else
        {
            return secretName;
        }
    }

    /// <summary>
    /// Token bucket limits: up to 8 sends in a burst, a refill of 8 tokens per second, and at most
    /// 500 entries waiting.
    /// </summary>
    private const int MODLOG_BURST = 8;
    private const float MODLOG_RATE = 8f;
    private const int MODLOG_MAX_QUEUE = 500;
    private static readonly Queue<string> _modLogQueue = new();
    private static readonly object _modLogLock = new();
    /// <summary>
    /// Starts full, so up to 8 queued logs can go out on the first pump.
    /// </summary>
    private static float _modLogTokens = MODLOG_BURST;



    private static void EnqueueModerationLog(string logjson)
    {
        lock (_modLogLock)
        {
            // At 500 entries the oldest is removed before the new one is added, so the queue never
            // grows past 500.
            if (_modLogQueue.Count >= MODLOG_MAX_QUEUE)
            {
                _modLogQueue.Dequeue(); // shed oldest log
            }
            _modLogQueue.Enqueue(logjson);
        }
    }

    /// <summary>
    /// dt is the elapsed time in seconds. Example: from 0 tokens, dt = 0.25 adds 2 tokens, so at
    /// most 2 payloads are sent. Unspent tokens carry over, up to the cap of 8.
    /// </summary>
    public static void PumpModerationLog(float dt)
    {
        // Only a client sends. On the server, or before the routed RPC system exists, nothing is
        // refilled or sent.
        if (ZRoutedRpc.instance == null || ZRoutedRpc.instance.m_server) return;

        _modLogTokens = Mathf.Min(MODLOG_BURST, _modLogTokens + MODLOG_RATE * dt);

        while (_modLogTokens >= 1f)
        {
            string? payload = null;

            lock (_modLogLock)
            {
                // An empty queue ends the loop without spending a token, so the bucket keeps
                // refilling toward 8.
                if (_modLogQueue.Count == 0) break;
                payload = _modLogQueue.Dequeue();
            }
            if(VRPMod.DebugMode())
            {
            ValheimRoleplayLogger.LogInfo("SEND PAYLOAD " + payload);
            }
                                    
            // An empty payload ends this pump without sending it or spending a token.
            if (string.IsNullOrEmpty(payload)) break;

            ZRoutedRpc.instance.InvokeRoutedRPC("ServerModerationLog", new object[] { payload });

            _modLogTokens -= 1f;
        }
    }

    /// <summary>
    /// subaction comes before isAdmin here, the reverse of the order in
    /// ServerState.ServerModerationLog, so positional callers must not mix the two up.
    /// </summary>
    public static void SendModerationLog(string player, string steamId, string item, string action, string creator, string raw, string subaction = "", int isAdmin = 0)
    {
        var dbLog = new DbLog
        {
            p = player,
            s = steamId,
            m = isAdmin,
            i = item,
            a = action,
            b = subaction,
            c = creator,
            r = raw
        };
        // Keep only tabs/newlines and normal text, drop invisible stuff
        var logjson = SimpleJson.SimpleJson.SerializeObject(dbLog);
        // Runs on the whole serialized JSON text, not on each field separately.
        logjson = Regex.Replace(logjson, @"[^\u0009\u000A\u000D\u0020-\u007E]", "");
        // On the server, or with no routed RPC instance, the record is discarded and never queued.
        if (ZRoutedRpc.instance != null && !ZRoutedRpc.instance.m_server)
        {
            EnqueueModerationLog(logjson);
        }
    }
}
