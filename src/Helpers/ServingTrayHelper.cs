/*
 * Registers food items as buildable pieces on the serving tray piece table. Both public overloads
 * gather a prefab, a name, a description and a display name, and pass them to one builder. That
 * builder makes a piece whose only requirement is one of the named item, so placing the piece uses
 * up one of that item.
 */
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using ObroVio.Data;

namespace ObroVio.Helpers
{
    using Jotunn.Managers;

    public static class ServingTrayHelper
    {
        private static void CreatePrefabForServingTray(GameObject prefab, string name, string description, string category = "VRP", string displayName = null)
        {
            // The piece title falls back to the item name when no display name is given.
            PieceConfig pieceConfig = new PieceConfig
            {
                Name = displayName ?? name,
                Description = description,
                PieceTable = PieceTables.ServingTray,
                Category = category,
                Requirements = new[]
                {
            new RequirementConfig
            {
                Item = name,     // consumes specified items to build your new Piece. Mandatory
                Amount = 1           // Amount of items. Mandatory
            }
        }
            };
            CustomPiece prefab_piece = new CustomPiece(prefab, false, pieceConfig);
            PieceManager.Instance.AddPiece(prefab_piece);
        }
        /// <summary>
        /// This overload takes an already registered custom item and, unlike the string overload,
        /// does no duplicate check.
        /// </summary>
        public static void AddToServingTray(CustomItem item, string category = "VRP")
        {
            CreatePrefabForServingTray(item.ItemPrefab, item.ItemDrop.name, item.ItemDrop.m_itemData.m_shared.m_description, category, item.ItemDrop.GetHoverName());
        }
        public static void AddToServingTray(string foodPrefabName, string category = "VRP")
        {
            // Fetch the prefab to get hover name and description
            GameObject foodPrefab = PrefabManager.Instance.GetPrefab(foodPrefabName);
            var itemDrop = foodPrefab ? foodPrefab.GetComponent<ItemDrop>() : null;

            // A missing prefab and a prefab without an ItemDrop both end with the same warning and
            // add no piece.
            if (!itemDrop)
            {
                ZLog.LogWarning($"Food prefab '{foodPrefabName}' not found or missing ItemDrop.");
                return;
            }

            // The piece is built from the food prefab itself, so it carries the prefab's name.
            string pieceName = foodPrefab.name;

            // The lookup uses the prefab's own name, so a repeated call for the same food is
            // skipped.
            if (PieceManager.Instance.GetPiece(pieceName) != null)
            {
                ZLog.Log($"Piece '{pieceName}' already added; skipping.");
                return; // Avoid duplicate
            }

            // Extract info for the piece
            string displayName = itemDrop.GetHoverName();
            // Null item data or null shared data leaves the description empty instead of throwing.
            string description = itemDrop.m_itemData?.m_shared?.m_description ?? "";

            CreatePrefabForServingTray(foodPrefab, foodPrefabName, description, category, displayName);
        }
    }
}
