// Stand-in for the game's own classes that the plug-in calls (global namespace, as in the game), and
// GameHost: the world start and the frame that the game itself would run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

public static class StringExtensionMethods
{
    /// <summary>A fixed string hash (FNV-1a), the same in every run.</summary>
    public static int GetStableHashCode(this string s)
    {
        // This FNV-1a hash differs from the game's own GetStableHashCode, so hashes made here do
        // not match the game's, though they agree within this process.
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in s) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}

public static class ZLog
{
    public static void Log(object o) => Debug.Log(o);
    public static void LogWarning(object o) => Debug.LogWarning(o);
    public static void LogError(object o) => Debug.LogError(o);
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    internal static bool s_server, s_dedicated, s_admin;
    private const long LocalUID = 1;

    /// <summary>
    /// This stub fixes the ID at 1 for every caller; the game gives each session its own ID.
    /// </summary>
    public static long GetUID() => LocalUID;
    public bool IsServer() => s_server;
    public bool IsDedicated() => s_dedicated;
    public bool LocalPlayerIsAdminOrHost() => s_server || s_admin;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        ZRoutedRpc.instance = new ZRoutedRpc(s_server);
    }
}

public struct ZDOID
{
    public long UserID;
    public uint ID;
    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }
}

/// <summary>A binary package over a MemoryStream. Writing a package writes its length, then its bytes.</summary>
public class ZPackage
{
    public MemoryStream m_stream = new();
    public BinaryWriter m_writer;
    public BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public ZPackage(byte[] data) : this()
    {
        m_writer.Write(data);
        m_writer.Flush();
        m_stream.Position = 0;
    }

    public void Write(int data) => m_writer.Write(data);
    public void Write(long data) => m_writer.Write(data);
    public void Write(string data) => m_writer.Write(data);
    public void Write(ZDOID id) { m_writer.Write(id.UserID); m_writer.Write(id.ID); }

    public void Write(ZPackage pkg)
    {
        byte[] data = pkg.GetArray();
        m_writer.Write(data.Length);
        m_writer.Write(data);
    }

    public int ReadInt() => m_reader.ReadInt32();
    public long ReadLong() => m_reader.ReadInt64();
    public string ReadString() => m_reader.ReadString();
    public ZDOID ReadZDOID() => new(m_reader.ReadInt64(), m_reader.ReadUInt32());
    public ZPackage ReadPackage() => new(m_reader.ReadBytes(m_reader.ReadInt32()));

    public byte[] GetArray()
    {
        m_writer.Flush();
        return m_stream.ToArray();
    }

    public void SetPos(int pos) => m_stream.Position = pos;

    public void Clear()
    {
        m_writer.Flush();
        m_stream.SetLength(0);
        m_stream.Position = 0;
    }
}

/// <summary>Routed calls in one process: a call reaches the handler registered under its name, as a
/// client's call reaches the server.</summary>
public class ZRoutedRpc
{
    public static ZRoutedRpc instance;
    public readonly bool m_server;
    private readonly Dictionary<int, Action<long, ZPackage>> m_functions = new();
    private long m_rpcMsgID;

    public class RoutedRPCData
    {
        public long m_msgID;
        public long m_senderPeerID;
        public long m_targetPeerID;
        public ZDOID m_targetZDO;
        public int m_methodHash;
        public ZPackage m_parameters = new();
    }

    public ZRoutedRpc(bool server) => m_server = server;

    public void Register<T>(string name, Action<long, T> f) =>
        m_functions[name.GetStableHashCode()] = (sender, pkg) => f(sender, (T)Read(pkg, typeof(T)));

    /// <summary>
    /// The handler runs at once, inside this call and in this process, even on a client; in the
    /// game a client's call travels to the server and runs there.
    /// </summary>
    public void InvokeRoutedRPC(string methodName, params object[] parameters)
    {
        var data = new RoutedRPCData { m_msgID = ++m_rpcMsgID, m_senderPeerID = ZNet.GetUID(), m_methodHash = methodName.GetStableHashCode() };
        foreach (object p in parameters)
        {
            switch (p)
            {
                case int i: data.m_parameters.Write(i); break;
                case long l: data.m_parameters.Write(l); break;
                case string s: data.m_parameters.Write(s); break;
                case ZPackage z: data.m_parameters.Write(z); break;
                default: throw new ArgumentException("unsupported parameter " + p?.GetType());
            }
        }
        if (!m_functions.TryGetValue(data.m_methodHash, out var handler))
        {
            ZLog.LogWarning("no routed handler for " + methodName);
            return;
        }
        data.m_parameters.SetPos(0);
        handler(data.m_senderPeerID, data.m_parameters);
    }

    private static object Read(ZPackage pkg, Type type) =>
        type == typeof(int) ? pkg.ReadInt() :
        type == typeof(long) ? pkg.ReadLong() :
        type == typeof(string) ? pkg.ReadString() :
        type == typeof(ZPackage) ? pkg.ReadPackage() :
        throw new ArgumentException("unsupported parameter " + type);
}

public class ZDO
{
    private readonly Dictionary<string, object> m_values = new();
    public long m_owner = ZNet.GetUID();

    public void Set(string name, bool value) => m_values[name] = value;
    public void Set(string name, string value) => m_values[name] = value;
    public bool GetBool(string name, bool defaultValue = false) => m_values.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;
    public string GetString(string name, string defaultValue = "") => m_values.TryGetValue(name, out var v) && v is string s ? s : defaultValue;
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;
    /// <summary>
    /// Each view gets a fresh ZDO owned by this process, so IsOwner holds for every view; the game
    /// takes the ZDO from the network, where another peer may own it.
    /// </summary>
    private void Awake() => m_zdo = new ZDO();
    public ZDO GetZDO() => m_zdo;
    public bool IsOwner() => m_zdo != null && m_zdo.m_owner == ZNet.GetUID();
}

public class PlayerProfile
{
    public string m_playerName = "";
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public PlayerProfile m_playerProfile;
    private void Awake() => instance = this;
}

public class HitData
{
    public enum DamageType { Blunt, Slash, Pierce, Fire, Frost, Poison }
    public enum DamageModifier { Normal, Resistant, Weak, Immune }

    public struct DamageModPair
    {
        public DamageType m_type;
        public DamageModifier m_modifier;
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    public Sprite m_icon;
    public float m_ttl;
    public float m_cooldown;
    /// <summary>Seconds since the effect started.</summary>
    public float m_time;

    public int NameHash() => name.GetStableHashCode();
}

public class SE_Stats : StatusEffect
{
    public float m_healthOverTime;
    public float m_staminaOverTime;
    public float m_staminaOverTimeDuration;
    public float m_healthRegenMultiplier = 1f;
    public float m_staminaRegenMultiplier = 1f;
    public float m_eitrRegenMultiplier = 1f;
    public float m_speedModifier;
    public float m_runStaminaDrainModifier;
    public float m_jumpStaminaUseModifier;
    public float m_addMaxCarryWeight;
    public float m_repeatInterval;
    public List<HitData.DamageModPair> m_mods = new();
}

/// <summary>A character's status effects, found by NameHash.</summary>
public class SEMan
{
    private readonly List<StatusEffect> m_statusEffects = new();

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;
    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.Find(se => se.NameHash() == nameHash);
    public bool HaveStatusEffect(int nameHash) => GetStatusEffect(nameHash) != null;
    public bool RemoveStatusEffect(int nameHash, bool quiet = false) => m_statusEffects.RemoveAll(se => se.NameHash() == nameHash) > 0;

    /// <summary>Adds a copy of the ObjectDB effect with this hash.</summary>
    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false)
    {
        StatusEffect se = ObjectDB.instance.GetStatusEffect(nameHash);
        return se == null ? null : AddStatusEffect(se, resetTime);
    }

    /// <summary>An effect already present is kept, its time restarted when resetTime is set.</summary>
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false)
    {
        StatusEffect present = GetStatusEffect(statusEffect.NameHash());
        if (present != null)
        {
            if (resetTime) present.m_time = 0f;
            return present;
        }
        StatusEffect copy = Object.Instantiate(statusEffect);
        copy.m_time = 0f;
        m_statusEffects.Add(copy);
        return copy;
    }
}

public class Attack
{
    public string m_attackAnimation = "";
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    /// <summary>
    /// Returns the raw name, which the game would localize.
    /// </summary>
    public string GetHoverName() => m_itemData.m_shared.m_name;

    public class ItemData
    {
        public enum ItemType { None, Material, Consumable, Misc }

        public SharedData m_shared = new();
        public GameObject m_dropPrefab;

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Material;
            public int m_maxStackSize = 1;
            public float m_weight = 1f;
            public string m_ammoType = "";
            public Attack m_attack = new();
            public StatusEffect m_consumeStatusEffect;
        }
    }
}

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public string m_description = "";
}

public class Player : MonoBehaviour
{
    public static readonly List<Player> s_players = new();
    public static Player m_localPlayer;

    public ZNetView m_nview;
    public SEMan m_seman;
    public List<Food> m_foods = new();
    public string m_name = "";

    public class Food
    {
        public string m_name = "";
        public float m_time;
    }

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_seman = new SEMan();
        s_players.Add(this);
    }

    public string GetPlayerName() => m_name;
    public SEMan GetSEMan() => m_seman;

    /// <summary>Only a consumable is consumed; its consume effect goes on through the SEMan.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ConsumeItem(ItemDrop.ItemData item)
    {
        // Unlike the game, this stub adds no food and takes nothing from an inventory. When the
        // consume effect is already active, it restarts the effect and reports success, where the
        // game refuses.
        if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable) return false;
        if (item.m_shared.m_consumeStatusEffect) m_seman.AddStatusEffect(item.m_shared.m_consumeStatusEffect, resetTime: true);
        return true;
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new();
    public List<StatusEffect> m_StatusEffects = new();

    private void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.Find(i => i.name == name);
    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.Find(se => se.NameHash() == nameHash);
}

/// <summary>What the game does around the plug-in: starting a world and running frames.</summary>
public static class GameHost
{
    /// <summary>Creates ZNet and its routed RPC (server or client), the game and its player profile,
    /// an ObjectDB with the vanilla content, then raises Jotunn's two events in order.</summary>
    public static void StartWorld(bool server, string playerName = "Unknown")
    {
        ZNet.s_server = server;
        ZNet.s_dedicated = false;
        new GameObject("_NetScene").AddComponent<ZNet>();
        new GameObject("_GameMain").AddComponent<Game>().m_playerProfile = new PlayerProfile { m_playerName = playerName };
        FillVanilla(new GameObject("_ObjectDB").AddComponent<ObjectDB>());
        Jotunn.Managers.PrefabManager.RaiseWorldEvents();
    }

    /// <summary>The server's admin list names the local player, or no longer does.</summary>
    public static void GrantAdmin(bool admin) => ZNet.s_admin = admin;

    /// <summary>The local player: a networked object owned here, with an empty SEMan and no food.</summary>
    public static Player SpawnPlayer(string name)
    {
        var go = new GameObject("Player");
        go.AddComponent<ZNetView>();
        Player player = go.AddComponent<Player>();
        player.m_name = name;
        return Player.m_localPlayer = player;
    }

    /// <summary>One frame: queued main-thread work, then Update on every active behaviour.</summary>
    public static void Frame(float deltaTime)
    {
        Time.deltaTime = deltaTime;
        BepInEx.ThreadingHelper.RunQueued();
        MonoBehaviour.UpdateAll();
        Input.EndFrame();
    }

    private static void FillVanilla(ObjectDB db)
    {
        SE_Stats tasty = Effect<SE_Stats>(db, "Potion_tasty", "Tasty Mead");
        tasty.m_staminaRegenMultiplier = 2f;
        tasty.m_ttl = 600f;
        Effect<StatusEffect>(db, "Burning", "Burning").m_ttl = 5f;
        Effect<StatusEffect>(db, "Smoked", "Smoked");
        Effect<SE_Stats>(db, "GP_Moder", "Moder").m_addMaxCarryWeight = 50f;
        Effect<StatusEffect>(db, "Wishbone", "Wishbone");
        Effect<StatusEffect>(db, "Rested", "Rested").m_ttl = 480f;

        Item(db, "MeadTasty", "Tasty Mead", ItemDrop.ItemData.ItemType.Consumable, tasty);
        Item(db, "BarleyWine", "Fire Resistance Barley Wine", ItemDrop.ItemData.ItemType.Consumable, null);
        Item(db, "MeadTamer", "Animal Whisperer Mead", ItemDrop.ItemData.ItemType.Consumable, null);
        Item(db, "MeadSwimmer", "Vananidir Mead", ItemDrop.ItemData.ItemType.Consumable, null);
        Item(db, "MeadLightfoot", "Lightfoot Mead", ItemDrop.ItemData.ItemType.Consumable, null);
        Item(db, "MeadEitrLingering", "Lingering Eitr Mead", ItemDrop.ItemData.ItemType.Consumable, null);
        foreach (string mash in new[] { "MeadBaseTasty", "MeadBaseTamer", "MeadBaseSwimmer", "MeadBaseLightFoot" })
            Item(db, mash, mash, ItemDrop.ItemData.ItemType.Material, null);
        Item(db, "Tankard", "Tankard", ItemDrop.ItemData.ItemType.Misc, null);
        Item(db, "Thistle", "Thistle", ItemDrop.ItemData.ItemType.Material, null);
    }

    private static T Effect<T>(ObjectDB db, string name, string shownName) where T : StatusEffect
    {
        var se = ScriptableObject.CreateInstance<T>();
        se.name = name;
        se.m_name = shownName;
        db.m_StatusEffects.Add(se);
        return se;
    }

    private static void Item(ObjectDB db, string name, string shownName, ItemDrop.ItemData.ItemType type, StatusEffect consume)
    {
        var prefab = new GameObject(name);
        ItemDrop drop = prefab.AddComponent<ItemDrop>();
        drop.m_itemData.m_shared.m_name = shownName;
        drop.m_itemData.m_shared.m_itemType = type;
        drop.m_itemData.m_shared.m_consumeStatusEffect = consume;
        if (name.StartsWith("Mead")) drop.m_itemData.m_shared.m_ammoType = "mead";
        drop.m_itemData.m_dropPrefab = prefab;
        db.m_items.Add(prefab);
    }
}
