/*
 * Static recipe table for armor pieces, keyed by item name. Every key equals its entry's Item. All
 * 30 entries use piece_workbench, Amount 1, BundleKey "stoneagebundle" and no Description. Nine
 * leather pieces need station level 1, with DeerHide (6, 10) and BoneFragments (0, 10). Nine troll
 * pieces need level 2, with TrollHide (5, 5) and BoneFragments (2, 5). Twelve spirit pieces need
 * level 99 and require only SledgeCheat (1, 0). The dictionary is built once in a static
 * initializer, and code that reads it shares the same ComplexRecipe instances.
 */
using System.Collections.Generic;

namespace ObroVio.Data;

/// <summary>
/// VRP_Armor is readonly only as a reference. Its entries and their setters can still be changed,
/// and any change is seen by every reader.
/// </summary>
public static class StoneAgeBundleData
{
    /// <summary>
    /// A mutable recipe description. Item, Requirements and BundleKey have no initializer and stay
    /// null unless set; every VRP_Armor entry sets all three.
    /// </summary>
    public class ComplexRecipe
    {
        /// <summary>
        /// Prefab name of the crafted item. The table keys repeat this value, so the two must be
        /// kept in step when adding entries.
        /// </summary>
        public string Item { get; set; }
        /// <summary>
        /// Defaults to 1, which every VRP_Armor entry also states explicitly.
        /// </summary>
        public int Amount { get; set; } = 1;
        /// <summary>
        /// Defaults to an empty string rather than null. Every VRP_Armor entry sets
        /// "piece_workbench".
        /// </summary>
        public string CraftingStation { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to 1. Values in VRP_Armor are 1, 2 or 99.
        /// </summary>
        public int StationLevel { get; set; } = 1;
        /// <summary>
        /// Nullable and unset in every VRP_Armor entry, so readers must handle null.
        /// </summary>
        public string? Description { get; set; }
        /// <summary>
        /// Maps a resource name to a pair. Example: DeerHide = (6, 10) stores amount 6 and
        /// amountPerLevel 10. BoneFragments = (0, 10) stores an amount of 0 with a per-level value
        /// of 10. A requirement name can appear at most once per recipe, since a repeated
        /// dictionary-initializer key overwrites the earlier one.
        /// </summary>
        public Dictionary<string, (int amount, int amountPerLevel)> Requirements { get; set; }
        /// <summary>
        /// Every VRP_Armor entry uses "stoneagebundle".
        /// </summary>
        public string BundleKey { get; set; }
    }

    // ###### ARMORS ###### //

    public static readonly Dictionary<string, ComplexRecipe> VRP_Armor = new()
    {
        ["LeatherChestRed"] = new ComplexRecipe
        {
            Item = "LeatherChestRed",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 1,
            Requirements = new()
            {
                ["DeerHide"] = (6, 10),
                ["BoneFragments"] = (0,10)
            },
            BundleKey = "stoneagebundle"
        },
        ["LeatherChestGreen"] = new ComplexRecipe
        {
            Item = "LeatherChestGreen",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 1,
            Requirements = new()
            {
                ["DeerHide"] = (6, 10),
                ["BoneFragments"] = (0,10)
            },
            BundleKey = "stoneagebundle"
        },
        ["LeatherChestBlue"] = new ComplexRecipe
        {
            Item = "LeatherChestBlue",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 1,
            Requirements = new()
            {
                ["DeerHide"] = (6, 10),
                ["BoneFragments"] = (0,10)
            },
            BundleKey = "stoneagebundle"
        },
        ["LeatherTrousersRed"] = new ComplexRecipe
        {
            Item = "LeatherTrousersRed",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 1,
            Requirements = new()
            {
                ["DeerHide"] = (6, 10),
                ["BoneFragments"] = (0,10)
            },
            BundleKey = "stoneagebundle"
        },
        ["LeatherTrousersGreen"] = new ComplexRecipe
        {
            Item = "LeatherTrousersGreen",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 1,
            Requirements = new()
            {
                ["DeerHide"] = (6, 10),
                ["BoneFragments"] = (0,10)
            },
            BundleKey = "stoneagebundle"
        },
        ["LeatherTrousersBlue"] = new ComplexRecipe
        {
            Item = "LeatherTrousersBlue",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 1,
            Requirements = new()
            {
                ["DeerHide"] = (6, 10),
                ["BoneFragments"] = (0,10)
            },
            BundleKey = "stoneagebundle"
        },
        ["LeatherHelmRed"] = new ComplexRecipe
        {
            Item = "LeatherHelmRed",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 1,
            Requirements = new()
            {
                ["DeerHide"] = (6, 10),
                ["BoneFragments"] = (0,10)
            },
            BundleKey = "stoneagebundle"
        },
        ["LeatherHelmBlue"] = new ComplexRecipe
        {
            Item = "LeatherHelmBlue",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 1,
            Requirements = new()
            {
                ["DeerHide"] = (6, 10),
                ["BoneFragments"] = (0,10)
            },
            BundleKey = "stoneagebundle"
        },
        ["LeatherHelmGreen"] = new ComplexRecipe
        {
            Item = "LeatherHelmGreen",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 1,
            Requirements = new()
            {
                ["DeerHide"] = (6, 10),
                ["BoneFragments"] = (0,10)
            },
            BundleKey = "stoneagebundle"
        },
        ["TrollChestBlack"] = new ComplexRecipe
        {
            Item = "TrollChestBlack",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 2,
            Requirements = new()
            {
                ["TrollHide"] = (5, 5),
                ["BoneFragments"] = (2,5)
            },
            BundleKey = "stoneagebundle"
        },
        ["TrollChestBrown"] = new ComplexRecipe
        {
            Item = "TrollChestBrown",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 2,
            Requirements = new()
            {
                ["TrollHide"] = (5, 5),
                ["BoneFragments"] = (2,5)
            },
            BundleKey = "stoneagebundle"
        },
        ["TrollChestWhite"] = new ComplexRecipe
        {
            Item = "TrollChestWhite",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 2,
            Requirements = new()
            {
                ["TrollHide"] = (5, 5),
                ["BoneFragments"] = (2,5)
            },
            BundleKey = "stoneagebundle"
        },
        ["TrollHoodBlack"] = new ComplexRecipe
        {
            Item = "TrollHoodBlack",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 2,
            Requirements = new()
            {
                ["TrollHide"] = (5, 5),
                ["BoneFragments"] = (2,5)
            },
            BundleKey = "stoneagebundle"
        },
        ["TrollHoodBrown"] = new ComplexRecipe
        {
            Item = "TrollHoodBrown",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 2,
            Requirements = new()
            {
                ["TrollHide"] = (5, 5),
                ["BoneFragments"] = (2,5)
            },
            BundleKey = "stoneagebundle"
        },
        ["TrollHoodWhite"] = new ComplexRecipe
        {
            Item = "TrollHoodWhite",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 2,
            Requirements = new()
            {
                ["TrollHide"] = (5, 5),
                ["BoneFragments"] = (2,5)
            },
            BundleKey = "stoneagebundle"
        },
        ["TrollLegsBlack"] = new ComplexRecipe
        {
            Item = "TrollLegsBlack",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 2,
            Requirements = new()
            {
                ["TrollHide"] = (5, 5),
                ["BoneFragments"] = (2,5)
            },
            BundleKey = "stoneagebundle"
        },
        ["TrollLegsBrown"] = new ComplexRecipe
        {
            Item = "TrollLegsBrown",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 2,
            Requirements = new()
            {
                ["TrollHide"] = (5, 5),
                ["BoneFragments"] = (2,5)
            },
            BundleKey = "stoneagebundle"
        },
        ["TrollLegsWhite"] = new ComplexRecipe
        {
            Item = "TrollLegsWhite",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 2,
            Requirements = new()
            {
                ["TrollHide"] = (5, 5),
                ["BoneFragments"] = (2,5)
            },
            BundleKey = "stoneagebundle"
        },
        ["BWspiritChest"] = new ComplexRecipe
        {
            Item = "BWspiritChest",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 99,
            Requirements = new()
            {
                ["SledgeCheat"] = (1, 0)
            },
            BundleKey = "stoneagebundle"
        },
        ["BWspiritLegs"] = new ComplexRecipe
        {
            Item = "BWspiritLegs",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 99,
            Requirements = new()
            {
                ["SledgeCheat"] = (1, 0)
            },
            BundleKey = "stoneagebundle"
        },
        ["BWspiritHood"] = new ComplexRecipe
        {
            Item = "BWspiritHood",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 99,
            Requirements = new()
            {
                ["SledgeCheat"] = (1, 0)
            },
            BundleKey = "stoneagebundle"
        },
        ["GoldSpiritChest"] = new ComplexRecipe
        {
            Item = "GoldSpiritChest",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 99,
            Requirements = new()
            {
                ["SledgeCheat"] = (1, 0)
            },
            BundleKey = "stoneagebundle"
        },
        ["GoldSpiritLegs"] = new ComplexRecipe
        {
            Item = "GoldSpiritLegs",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 99,
            Requirements = new()
            {
                ["SledgeCheat"] = (1, 0)
            },
            BundleKey = "stoneagebundle"
        },
        ["GoldSpiritHelm"] = new ComplexRecipe
        {
            Item = "GoldSpiritHelm",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 99,
            Requirements = new()
            {
                ["SledgeCheat"] = (1, 0)
            },
            BundleKey = "stoneagebundle"
        },
        ["RedSpiritChest"] = new ComplexRecipe
        {
            Item = "RedSpiritChest",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 99,
            Requirements = new()
            {
                ["SledgeCheat"] = (1, 0)
            },
            BundleKey = "stoneagebundle"
        },
        ["RedSpiritLegs"] = new ComplexRecipe
        {
            Item = "RedSpiritLegs",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 99,
            Requirements = new()
            {
                ["SledgeCheat"] = (1, 0)
            },
            BundleKey = "stoneagebundle"
        },
        ["RedSpiritHelm"] = new ComplexRecipe
        {
            Item = "RedSpiritHelm",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 99,
            Requirements = new()
            {
                ["SledgeCheat"] = (1, 0)
            },
            BundleKey = "stoneagebundle"
        },
        ["WarSpiritChest"] = new ComplexRecipe
        {
            Item = "WarSpiritChest",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 99,
            Requirements = new()
            {
                ["SledgeCheat"] = (1, 0)
            },
            BundleKey = "stoneagebundle"
        },
        ["WarSpiritHelm"] = new ComplexRecipe
        {
            Item = "WarSpiritHelm",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 99,
            Requirements = new()
            {
                ["SledgeCheat"] = (1, 0)
            },
            BundleKey = "stoneagebundle"
        },
        ["WarSpiritLegs"] = new ComplexRecipe
        {
            Item = "WarSpiritLegs",
            Amount = 1,
            CraftingStation = "piece_workbench",
            StationLevel = 99,
            Requirements = new()
            {
                ["SledgeCheat"] = (1, 0)
            },
            BundleKey = "stoneagebundle"
        },
    };
}
