/*
 * Plain data shapes for records exchanged with the HTTP service, serialized and parsed by
 * SimpleJson; DbLog can also build its own JSON string.
 */
using System;
using HarmonyLib;
using BepInEx;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Networking;

namespace ObroVio;

[Serializable]
public class DbLog
{
    public int m { get; set; } = 0;
    public string p { get; set; } = "";
    public string s { get; set; } = "";
    public string i { get; set; } = "";
    public string a { get; set; } = "";
    public string b { get; set; } = "";
    public string c { get; set; } = "";
    public string r { get; set; } = "";
    
    /// <summary>
    /// Builds the JSON by string interpolation: m is written as a bare number, every other value is
    /// wrapped in quotes, and r goes through Escape, so r = say "hi" becomes "r":"say \"hi\"".
    /// </summary>
    public string ToJson() {
        return $"{{\"p\":\"{p}\",\"s\":\"{s}\",\"m\":{m},\"i\":\"{i}\",\"a\":\"{a}\",\"b\":\"{b}\",\"c\":\"{c}\",\"r\":\"{Escape(r)}\"}}";
    }
    
    /// <summary>
    /// Prefixes each double quote with a backslash; a null input yields an empty string.
    /// </summary>
    private string Escape(string str) {
        return str?.Replace("\"", "\\\"") ?? "";
    }
}

[Serializable]
public class DbPlayer
{
    public string player { get; set; }
}

[Serializable]
public class DbWhitelist
{
    public int pid { get; set; }
    public int cid { get; set; }
    public string steamid { get; set; }
    public string charactername { get; set; }
    public bool isnew { get; set; }
    /// <summary>
    /// Set to true by WhitelistPermadeath before the entry is sent.
    /// </summary>
    public bool permadeath { get; set; }
    public string season { get; set; }
    public int admincharacter { get; set; }
    /// <summary>
    /// A public field, unlike the other members; WhitelistAuth clears it when its request
    /// completes.
    /// </summary>
    public bool isAuthenticating;
}

[Serializable]
public class DbWhitelistNew
{
    public int pid { get; set; }
    public int cid { get; set; }
    public string steamid { get; set; }
    public string charName { get; set; }
}

[Serializable]
public class DbSkills
{
    public string charactername { get; set; }
    public string skill { get; set; }
    public int cap { get; set; }
}

[Serializable]
public class DbPieces
{
    public string itemName { get; set; }
    public string recipeName { get; set; }
    public string groups { get; set; }
    public int is_enabled { get; set; }
    public bool deleted { get; set; }
}

[Serializable]
public class DbGroup
{
    public string charactername { get; set; }
    public string craftgroup { get; set; }
    public bool deleted { get; set; }
}

[Serializable]
public class DbRecipe
{
    public string itemName { get; set; }
    public string recipeName { get; set; }
    public string groups { get; set; }
    public int is_enabled { get; set; }
    public bool deleted { get; set; }
}
