/*
 * Checks what the loaded plug-in registers with Jotunn: items, pieces, status effects, conversions
 * and serving-tray entries. Each is looked up by prefab name, and its requirements are compared as
 * one compact string. Every test touches World.Plugin first, directly or through Item, so the
 * shared plug-in and client world exist before any manager is queried. One test adds recipes to
 * the static StoneAgeBundleData.VRP_Armor table and reruns StoneAgePatch.StoneAgeItems while
 * capturing logs. It removes those keys in a finally block so the other tests see the table
 * unchanged.
 */
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using ObroVio.Data;
using ObroVio.Helpers;
using ObroVio.Patches;

namespace ObroVio.Tests;

public class ContentTests
{
    /// <summary>
    /// Touching World.Plugin first ensures registration has already run. Assert.Single fails both
    /// when no registered item has that prefab name and when two do, so a duplicate registration is
    /// caught as well.
    /// </summary>
    private static CustomItem Item(string name)
    {
        _ = World.Plugin;
        return Assert.Single(ItemManager.Instance.Items, i => i.ItemPrefab.name == name);
    }

    /// <summary>
    /// Renders requirements in array order as "Amount Item +AmountPerLevel" joined by ", ". For
    /// example, Tankard x1 and Coins x999 with no per-level amount give "1 Tankard +0, 999 Coins
    /// +0", and an empty array gives an empty string.
    /// </summary>
    private static string Needs(RequirementConfig[] requirements) =>
        string.Join(", ", requirements.Select(r => $"{r.Amount} {r.Item} +{r.AmountPerLevel}"));

    [Fact]
    public void GoldItemsComeFromTheGoldBundle()
    {
        Assert.Equal("1 Tankard +0, 999 Coins +0", Needs(Item("TankardGold").Config.Requirements));
        Assert.Equal("20000 Coins +0", Needs(Item("BandGold").Config.Requirements));
        // Assert.Same requires the registered item's prefab to be the very object PrefabManager
        // returns for that name, not a second copy.
        Assert.Same(Item("BandGold").ItemPrefab, PrefabManager.Instance.GetPrefab("BandGold"));
    }

    [Fact]
    public void ValonHelmIsTheBanditHelmAtALevelOneWorkbench()
    {
        CustomItem helm = Item("ValonHelm");
        Assert.Equal("BanditHelm", helm.ItemDrop.GetHoverName());
        Assert.Equal(("piece_workbench", 1), (helm.Config.CraftingStation, helm.Config.MinStationLevel));
        Assert.Equal("10 Wood +0", Needs(helm.Config.Requirements));
    }

    [Fact]
    public void EveryStoneAgeArmourIsRegisteredWithItsStationAndPerLevelAmounts()
    {
        // Walks the whole data table, so any armour added to it is checked without editing this
        // test. The expected string uses the same format as Needs, so the registered requirements
        // must keep the dictionary's order.
        foreach (var (name, recipe) in StoneAgeBundleData.VRP_Armor)
        {
            CustomItem item = Item(name);
            Assert.Equal((recipe.CraftingStation, recipe.StationLevel), (item.Config.CraftingStation, item.Config.MinStationLevel));
            Assert.Equal(string.Join(", ", recipe.Requirements.Select(r => $"{r.Value.amount} {r.Key} +{r.Value.amountPerLevel}")), Needs(item.Config.Requirements));
        }
    }

    [Fact]
    public void AMissingBundleSkipsOnlyItsGroupAndAMissingPrefabOnlyWarns()
    {
        // The file names only TestArmor with an ItemDrop. That is why TestArmor registers while
        // NoSuchArmor, from the same bundle path, only warns.
        string bundle = Path.Combine(World.ConfigDir, "testbundle");
        File.WriteAllText(bundle, "TestArmor ItemDrop\n");
        // Three cases: a bundle key that does not exist, a prefab present in the bundle, and a
        // prefab absent from an existing bundle.
        var added = new Dictionary<string, StoneAgeBundleData.ComplexRecipe>
        {
            ["LostArmor"] = new() { Requirements = new() { ["Wood"] = (1, 0) }, BundleKey = "nosuchbundle" },
            ["TestArmor"] = new() { Requirements = new() { ["Wood"] = (2, 1) }, BundleKey = bundle },
            ["NoSuchArmor"] = new() { Requirements = new() { ["Wood"] = (3, 1) }, BundleKey = bundle },
        };
        try
        {
            // Indexer assignment rather than Add, so a same-named key is overwritten instead of
            // throwing.
            foreach (var (key, recipe) in added) StoneAgeBundleData.VRP_Armor[key] = recipe;
            // StoneAgeItems is run again under log capture so its warnings for the missing bundle
            // and the missing prefab can be asserted.
            List<string> logs = World.Logs(StoneAgePatch.StoneAgeItems);
            Assert.Contains("Warning: [Jotunn] Missing bundle for recipe group: nosuchbundle", logs);
            Assert.Contains("Warning: vrp did not find prefab NoSuchArmor", logs);
            Assert.Equal("2 Wood +1", Needs(Item("TestArmor").Config.Requirements));
            // Neither failure may leave a registered item behind.
            Assert.DoesNotContain(ItemManager.Instance.Items, i => i.ItemPrefab.name is "LostArmor" or "NoSuchArmor");
        }
        finally
        {
            // Restores the shared static table, which the armour test above iterates in full.
            foreach (string key in added.Keys) StoneAgeBundleData.VRP_Armor.Remove(key);
        }
    }

    [Fact]
    public void BonefireIsAHammerPieceFromTheBonefireBundle()
    {
        _ = World.Plugin;
        CustomPiece bonefire = PieceManager.Instance.GetPiece("Bonefire");
        Assert.Equal(PieceTables.Hammer, bonefire.Config.PieceTable);
        Assert.Equal("5 Wood +0, 10 BoneFragments +0", Needs(bonefire.Config.Requirements));
        Assert.NotNull(bonefire.Piece);
    }

    [Fact]
    public void DrinksRegisterEffectsMashesDrinksConversionsAndServingTrays()
    {
        _ = World.Plugin;
        // Status effects are looked up by the stable hash of their name, which is the key
        // ObjectDB.GetStatusEffect takes.
        foreach (string effect in new[] { "se_alcohol", "Musty", "se_juiced", "se_juiced2", "se_hot", "se_joy", "Poozy", "se_drunk", "se_verydrunk", "Thistled", "se_mead_moder", "se_wishbone" })
            Assert.NotNull(ObjectDB.instance.GetStatusEffect(effect.GetStableHashCode()));

        Assert.Equal("Joy", Item("MushJoy").ItemDrop.m_itemData.m_shared.m_consumeStatusEffect.m_name);
        Assert.Equal("Flower Wine", Item("JoyWine").ItemDrop.GetHoverName());
        Assert.Equal("Wasted", Item("WyrmwoodSpirit").ItemDrop.m_itemData.m_shared.m_consumeStatusEffect.m_name);
        Assert.Equal("Sailor's Favor", Item("MeadModer").ItemDrop.m_itemData.m_shared.m_consumeStatusEffect.m_name);

        // Each conversion is flattened to "From>To:Produced". Assert.Equal on sequences is
        // order-sensitive, so this also pins the registration order.
        var conversions = ItemManager.Instance.ItemConversions.Select(c => $"{c.Config.FromItem}>{c.Config.ToItem}:{c.Config.ProducedItems}");
        Assert.Equal(new[] { "MushJoy>JoyWine:10", "MeadBaseFire>SurtlingBrew:10", "MushSwamp>BeerSwamp:10", "MushForest>BeerForest:10",
            "MushWyrmwood>WyrmwoodSpirit:10", "MushWayfinder>MeadModer:10", "MushDowser>MeadWishbone:10" }, conversions);

        // Only serving-tray pieces in the Mead category are listed. Tray pieces added under the
        // VRP category, as ServingTrayHelper does in the last test, do not change this list.
        var trays = PieceManager.Instance.Pieces.Where(p => p.Config.PieceTable == PieceTables.ServingTray && p.Config.Category == "Mead");
        Assert.Equal(new[] { "JoyWine", "BeerForest", "WyrmwoodSpirit", "MeadModer", "MeadWishbone" }, trays.Select(p => p.PiecePrefab.name));
        Assert.Equal("Flower Wine", PieceManager.Instance.GetPiece("JoyWine").Piece.m_name);
    }

    [Fact]
    public void ServingTrayByFoodNameAddsThePieceAndAnUnknownFoodWarns()
    {
        // Both calls run under log capture so the warning for the unknown food can be seen. The
        // known food gets a tray piece named after its prefab.
        List<string> logs = World.Logs(() =>
        {
            ServingTrayHelper.AddToServingTray("MeadTasty");
            ServingTrayHelper.AddToServingTray("NoSuchFood");
        });
        CustomPiece tray = PieceManager.Instance.GetPiece("MeadTasty");
        Assert.Equal(("Tasty Mead", PieceTables.ServingTray, "VRP"), (tray.Piece.m_name, tray.Config.PieceTable, tray.Config.Category));
        // A tray piece costs exactly one of the food item itself.
        Assert.Equal("1 MeadTasty +0", Needs(tray.Config.Requirements));
        Assert.Contains("Warning: Food prefab 'NoSuchFood' not found or missing ItemDrop.", logs);
    }
}
