/*
 * Unity coroutines that talk to a local HTTP service: they post log entries, register new
 * whitelist characters and permadeaths, and pull the whitelist, groups, recipes, pieces and skill
 * caps into Constants.ServerState. Each method except LogInsert(DbLog) is an iterator, so its
 * request is sent only once a caller runs it as a coroutine, and it then spans several frames. The
 * fetch methods overwrite server-state lists or raw strings only when the request succeeds, and
 * the lists only when parsing also succeeds; otherwise the previous data stays.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using SimpleJson;
using UnityEngine.Networking;

namespace ObroVio;

internal class Api
{
    /// <summary>
    /// This overload is not an iterator: the entry is serialized with SimpleJson at call time, and
    /// the coroutine returned by the string overload does the sending.
    /// </summary>
    public static IEnumerator LogInsert(DbLog logEntry)
    {
        string json = SimpleJson.SimpleJson.SerializeObject(logEntry);
        return LogInsert(json);
    }
    public static IEnumerator LogInsert(string json)
    {
        // Post with a content type sends the JSON string as the raw body, and the using block
        // disposes the request when the iterator completes.
        using (UnityWebRequest request = UnityWebRequest.Post("http://127.0.0.1:3333/logs/add", json, "application/json"))
        {
            yield return request.SendWebRequest();
            // Only failures are reported, as a warning carrying the error text, HTTP status code
            // and response body; the ?. guards against a missing download handler.
            if (request.result != UnityWebRequest.Result.Success)
            {
                VRPMod.ValheimRoleplayLogger.LogWarning("[LogInsert Error]: " + request.error + " | " +
                                                 $"HTTP {request.responseCode} | " +
                                                 $"Response: " + request.downloadHandler?.text);
            }
        }
    }

    
    public static IEnumerator WhitelistAuth(string steamid, string charName, int pid, int cid, DbWhitelist originalObj)
    {
        // The body uses charName, not the charactername property of DbWhitelist, so the two shapes
        // are not interchangeable.
        string jsonBody = SimpleJson.SimpleJson.SerializeObject(new DbWhitelistNew
        {
            steamid = steamid,
            charName = charName,
            cid = cid,
            pid = pid
        });
        
        // The request is assembled by hand: the JSON goes up as UTF-8 bytes, the Content-Type
        // header is set explicitly and the response is buffered.
        using (UnityWebRequest request = new UnityWebRequest("http://127.0.0.1:3333/whitelist/new", "POST"))
        {
            byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonBody);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();
                
            VRPMod.ValheimRoleplayLogger.LogInfo("api whitelist sent " + charName + " " + steamid);

            // The caller's flag is reset once the request completes, whatever its result;
            // request.result is not checked here.
            originalObj.isAuthenticating = false;
        }
    }

    public static IEnumerator WhitelistPermadeath(DbWhitelist deadplayer)
    {
        // The caller's object is marked dead before serializing, so the flag is set in memory even
        // if the POST later fails, and the sent body carries permadeath true.
        deadplayer.permadeath = true;
        string jsonBody = SimpleJson.SimpleJson.SerializeObject(deadplayer);
        
        using (UnityWebRequest request = new UnityWebRequest("http://127.0.0.1:3333/whitelist/dead", "POST"))
        {
            byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonBody);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();
                
            VRPMod.ValheimRoleplayLogger.LogInfo("api permadeath sent " + deadplayer.charactername + " " + deadplayer.steamid);
        }
    }

    public static IEnumerator ServerGetWhitelist()
    {
        using UnityWebRequest request = UnityWebRequest.Get("http://127.0.0.1:3333/whitelist/");
        
        yield return request.SendWebRequest();  
        
        if (request.result == UnityWebRequest.Result.Success)
        {
            string responseText = System.Text.Encoding.UTF8.GetString(request.downloadHandler.data);

            DbWhitelist[] players = SimpleJson.SimpleJson.DeserializeObject<DbWhitelist[]>(responseText);
            
            // The list is cleared only after a successful parse; an array with zero entries still
            // empties it, while a null result leaves the old entries in place.
            if (players != null)
            {
                Constants.ServerState.whitelist.Clear();
                
                foreach (DbWhitelist player in players)
                {
                    Constants.ServerState.whitelist.Add(player);
                }
            }
            else
            {
                VRPMod.ValheimRoleplayLogger.LogError("error whitelist json");
            }
        }
        else
        {
            VRPMod.ValheimRoleplayLogger.LogError("error in whitelist request");
        }
    }

    public static IEnumerator ServerGetGroups()
    {
        using UnityWebRequest request = UnityWebRequest.Get("http://127.0.0.1:3333/groups/");
        
        yield return request.SendWebRequest();  
            
        if (request.result == UnityWebRequest.Result.Success)
        {
            string responseText = System.Text.Encoding.UTF8.GetString(request.downloadHandler.data);

            DbGroup[] list = SimpleJson.SimpleJson.DeserializeObject<DbGroup[]>(responseText);
            
            if (list != null)
            {
                // Same replace-on-success rule as the whitelist: groups are cleared and refilled
                // only when parsing returns an array.
                Constants.ServerState.groups.Clear();
                
                foreach (DbGroup obj in list)
                {
                    Constants.ServerState.groups.Add(obj);
                }
                VRPMod.ValheimRoleplayLogger.LogInfo("[VRP] Server now has " + Constants.ServerState.groups.Count + " groups in memory.");
            }
            else
            {
                VRPMod.ValheimRoleplayLogger.LogError("error groups json");
            }
        }
        else
        {
            VRPMod.ValheimRoleplayLogger.LogError("error in groups request");
        }
    }
    
    public static IEnumerator ServerGetRecipes()
    {
        using UnityWebRequest request = UnityWebRequest.Get("http://127.0.0.1:3333/recipes");
        
        yield return request.SendWebRequest();  
            
        if (request.result == UnityWebRequest.Result.Success)
        {
            // Kept as unparsed JSON text; a failed request leaves the previous string unchanged.
            Constants.ServerState.recipesraw = System.Text.Encoding.UTF8.GetString(request.downloadHandler.data);
        }
        else
        {
            VRPMod.ValheimRoleplayLogger.LogError("error in recipes request");
        }
    }
    
    public static IEnumerator ServerGetPieces()
    {
        using UnityWebRequest request = UnityWebRequest.Get("http://127.0.0.1:3333/pieces");
        
        yield return request.SendWebRequest();  
            
        if (request.result == UnityWebRequest.Result.Success)
        {
            // As with recipes, raw JSON is stored without parsing, and only on success.
            Constants.ServerState.piecesraw = System.Text.Encoding.UTF8.GetString(request.downloadHandler.data);
        }
        else
        {
            VRPMod.ValheimRoleplayLogger.LogError("error in pieces request");
        }
    }
    
    public static IEnumerator ServerGetSkillcaps()
    {
        using UnityWebRequest request = UnityWebRequest.Get("http://127.0.0.1:3333/skills");
        
        yield return request.SendWebRequest();  
            
        if (request.result == UnityWebRequest.Result.Success)
        {
            string responseText = System.Text.Encoding.UTF8.GetString(request.downloadHandler.data);
            // The raw text is stored before parsing, so skillsraw changes even when parsing yields
            // null and skills keeps its old entries; the two can then disagree.
            Constants.ServerState.skillsraw = responseText;

            DbSkills[] list = SimpleJson.SimpleJson.DeserializeObject<DbSkills[]>(responseText);
            
            if (list != null)
            {
                Constants.ServerState.skills.Clear();
                
                foreach (DbSkills skill in list)
                {
                    Constants.ServerState.skills.Add(skill);
                }
                VRPMod.ValheimRoleplayLogger.LogInfo("[VRP] Server now has " + Constants.ServerState.skills.Count + " skill groups in memory.");
            }
            else
            {
                VRPMod.ValheimRoleplayLogger.LogError("error skills json");
            }
        }
        else
        {
            VRPMod.ValheimRoleplayLogger.LogError("error in skills request");
        }
    }
}
