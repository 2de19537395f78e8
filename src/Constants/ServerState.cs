/*
 * Holds server-side shared data: timers, groups, skills, the whitelist and raw recipe, piece and
 * skill text. It writes moderation records by starting an Api.LogInsert coroutine on ZNet.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using SimpleJson;
using ServerSync;
namespace ObroVio.Constants;

public static class ServerState
{
    public static Dictionary<string, int> timers = new Dictionary<string, int>();
    public static List<DbGroup> groups = new List<DbGroup>();
    public static List<DbSkills> skills = new List<DbSkills>();
    public static string recipesraw = "";
    public static string piecesraw = "";
    public static string skillsraw = "";
    public static List<DbWhitelist> whitelist = new List<DbWhitelist>();

        /// <summary>
        /// isAdmin comes before subaction here, the reverse of ClientState.SendModerationLog.
        /// </summary>
        public static void ServerModerationLog(String player, String steamId, String item, String action, String creator, String raw, int isAdmin = 0, string subaction = "")
    {
        var dbLog = new DbLog
        {
            p = player,
            s = steamId,
            i = item,
            a = action,
            c = creator,
            r = raw,
            m = isAdmin,
            b = subaction,
        };
        // Without a ZNet instance the record is built and then dropped.
        if (ZNet.instance != null)
        {
            ZNet.instance.StartCoroutine(Api.LogInsert(dbLog));
        }
    }
}
