// Stand-in for Jotunn: the item, piece and prefab managers, their configs and entities, bundle
// loading and the logger.
using System;
using System.Collections.Generic;
using System.IO;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Jotunn
{
    public static class Logger
    {
        public static void LogInfo(object data) => Application.Log(LogType.Log, "[Jotunn] " + data);
        public static void LogWarning(object data) => Application.Log(LogType.Warning, "[Jotunn] " + data);
        public static void LogError(object data) => Application.Log(LogType.Error, "[Jotunn] " + data);
    }
}

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public string Item { get; set; } = "";
        public int Amount { get; set; } = 1;
        public int AmountPerLevel { get; set; }
    }

    public class ItemConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Amount { get; set; } = 1;
        public string CraftingStation { get; set; } = "";
        public int MinStationLevel { get; set; } = 1;
        public RequirementConfig[] Requirements { get; set; } = Array.Empty<RequirementConfig>();
    }

    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string PieceTable { get; set; } = "";
        public string Category { get; set; } = "";
        public RequirementConfig[] Requirements { get; set; } = Array.Empty<RequirementConfig>();
    }

    public class FermenterConversionConfig
    {
        public string FromItem { get; set; }
        public string ToItem { get; set; }
        public int ProducedItems { get; set; } = 1;
        public string Station { get; set; } = "fermenter";
    }

    public static class PieceTables
    {
        public const string Hammer = "Hammer";
        public const string ServingTray = "ServingTray";
    }

    public static class CraftingStations
    {
        public const string MeadKetill = "piece_MeadCauldron";
    }
}

namespace Jotunn.Entities
{
    public class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public ItemConfig Config { get; }

        /// <summary>Clones the vanilla prefab under the new name.</summary>
        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
            : this(Clone(basePrefabName, name), false, itemConfig) { }

        public CustomItem(AssetBundle assetBundle, string assetName, bool fixReference, ItemConfig itemConfig)
            : this(assetBundle.LoadAsset<GameObject>(assetName), fixReference, itemConfig) { }

        /// <summary>A config's Name and Description, where given, become the shared name and description.</summary>
        public CustomItem(GameObject itemPrefab, bool fixReference, ItemConfig itemConfig)
        {
            // This stub ignores fixReference; in Jotunn, when it is true, the prefab's mock
            // references are replaced with the vanilla objects they name.
            ItemPrefab = itemPrefab;
            ItemDrop = itemPrefab.GetComponent<ItemDrop>();
            Config = itemConfig;
            if (itemConfig.Name != null) ItemDrop.m_itemData.m_shared.m_name = itemConfig.Name;
            if (itemConfig.Description != null) ItemDrop.m_itemData.m_shared.m_description = itemConfig.Description;
        }

        private static GameObject Clone(string basePrefabName, string name)
        {
            GameObject clone = Object.Instantiate(Managers.PrefabManager.Instance.GetPrefab(basePrefabName));
            clone.name = name;
            return clone;
        }
    }

    public class CustomPiece
    {
        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public PieceConfig Config { get; }

        /// <summary>Takes the prefab's Piece, adding one where it has none.</summary>
        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            // This stub ignores fixReference here as well.
            PiecePrefab = piecePrefab;
            Piece = piecePrefab.GetComponent<Piece>() ?? piecePrefab.AddComponent<Piece>();
            Config = pieceConfig;
            if (pieceConfig.Name != null) Piece.m_name = pieceConfig.Name;
            if (pieceConfig.Description != null) Piece.m_description = pieceConfig.Description;
        }
    }

    public class CustomStatusEffect
    {
        public StatusEffect StatusEffect { get; }
        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference) => StatusEffect = statusEffect;
    }

    public class CustomItemConversion
    {
        public FermenterConversionConfig Config { get; }
        public CustomItemConversion(FermenterConversionConfig config) => Config = config;
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new();
        public static event Action OnVanillaPrefabsAvailable;
        public static event Action OnPrefabsRegistered;

        internal static void RaiseWorldEvents()
        {
            OnVanillaPrefabsAvailable?.Invoke();
            OnPrefabsRegistered?.Invoke();
        }

        /// <summary>Added items and pieces first, then the vanilla prefabs.</summary>
        public GameObject GetPrefab(string name) =>
            ItemManager.Instance.Items.Find(i => i.ItemPrefab.name == name)?.ItemPrefab
            ?? PieceManager.Instance.GetPiece(name)?.PiecePrefab
            ?? (ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(name) : null);
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new();
        public List<CustomItem> Items { get; } = new();
        public List<CustomItemConversion> ItemConversions { get; } = new();
        public List<CustomStatusEffect> StatusEffects { get; } = new();

        /// <summary>Refuses a second item of one name.</summary>
        public bool AddItem(CustomItem customItem)
        {
            if (Items.Exists(i => i.ItemPrefab.name == customItem.ItemPrefab.name))
            {
                Logger.LogWarning($"Custom item {customItem.ItemPrefab.name} already added");
                return false;
            }
            customItem.ItemDrop.m_itemData.m_dropPrefab = customItem.ItemPrefab;
            Items.Add(customItem);
            return true;
        }

        /// <summary>Puts the effect into ObjectDB.</summary>
        public bool AddStatusEffect(CustomStatusEffect customStatusEffect)
        {
            // Jotunn refuses an effect that is already added and puts it into ObjectDB only once
            // ObjectDB is loaded; this stub accepts duplicates and needs ObjectDB.instance to
            // exist already.
            StatusEffects.Add(customStatusEffect);
            ObjectDB.instance.m_StatusEffects.Add(customStatusEffect.StatusEffect);
            return true;
        }

        public bool AddItemConversion(CustomItemConversion conversion)
        {
            ItemConversions.Add(conversion);
            return true;
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new();
        public List<CustomPiece> Pieces { get; } = new();

        /// <summary>Refuses a second piece of one name.</summary>
        public bool AddPiece(CustomPiece customPiece)
        {
            if (GetPiece(customPiece.PiecePrefab.name) != null)
            {
                Logger.LogWarning($"Custom piece {customPiece.PiecePrefab.name} already added");
                return false;
            }
            Pieces.Add(customPiece);
            return true;
        }

        public CustomPiece GetPiece(string pieceName) => Pieces.Find(p => p.PiecePrefab.name == pieceName);
    }
}

namespace Jotunn.Utils
{
    public static class AssetUtils
    {
        /// <summary>Loads relative to the plug-in folder; a missing file logs and gives null.</summary>
        public static AssetBundle LoadAssetBundle(string bundlePath)
        {
            string path = Path.Combine(BepInEx.Paths.PluginPath, bundlePath);
            if (!File.Exists(path))
            {
                Logger.LogError($"AssetBundle not found at {path}");
                return null;
            }
            return AssetBundle.LoadFromFile(path);
        }
    }
}
