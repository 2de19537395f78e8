/*
 * Drives the drink patches through Player.ConsumeItem on a freshly spawned player whose drunk
 * chance is set first, then reads the names of its active status effects. A chance of 1 makes the
 * drunk roll always succeed and 0 makes it always fail, so the outcomes are deterministic. The
 * tests cover Drunk escalating to Wasted, the cases that must not make a player drunk, and
 * RolledThistle's effect on food timers and Rested.
 */
using Jotunn.Managers;
using ObroVio.Patches;

namespace ObroVio.Tests;

public class DrinkTests
{
    /// <summary>
    /// Consumes the item data from the registered prefab's ItemDrop and returns whether ConsumeItem
    /// accepted it.
    /// </summary>
    private static bool Consume(Player player, string item) =>
        player.ConsumeItem(PrefabManager.Instance.GetPrefab(item).GetComponent<ItemDrop>().m_itemData);

    /// <summary>
    /// Joins effect names in SEMan's order, so assertions also check which effect was added first.
    /// </summary>
    private static string Effects(Player player) =>
        string.Join(",", player.GetSEMan().GetStatusEffects().Select(se => se.m_name));

    [Fact]
    public void AlcoholRollsForDrunkThenDrunkBecomesWastedThenWastedIsRefreshed()
    {
        Player player = World.SpawnPlayer(drunkChance: 1f);

        Assert.True(Consume(player, "JoyWine"));
        Assert.Equal("Joy,Drunk", Effects(player));

        Assert.True(Consume(player, "JoyWine"));
        Assert.Equal("Joy,Wasted", Effects(player));

        // Wasted's m_time is set to 50 and must read 0 after a third drink. This shows that
        // drinking while Wasted restarts the existing effect rather than adding another.
        StatusEffect wasted = player.GetSEMan().GetStatusEffect(DrinkablesPatch.VeryDrunkHash);
        wasted.m_time = 50f;
        Assert.True(Consume(player, "JoyWine"));
        Assert.Equal("Joy,Wasted", Effects(player));
        Assert.Equal(0f, wasted.m_time);
    }

    [Theory]
    [InlineData("JoyWine", 0f, true)]         // the roll fails
    [InlineData("SurtlingBrew", 1f, true)]    // not alcohol
    [InlineData("MushJoy", 1f, true)]         // a mash is not consumed
    [InlineData("JoyWine", 1f, false)]        // someone else's player
    public void NoDrunkWithoutARollAlcoholAConsumeAndOwnership(string item, float chance, bool owner)
    {
        Player player = World.SpawnPlayer(chance);
        // A different ZDO owner id means this client does not own the player, which must block the
        // drunk effects.
        if (!owner) player.m_nview.GetZDO().m_owner = 2;

        Consume(player, item);

        Assert.False(player.GetSEMan().HaveStatusEffect(DrinkablesPatch.DrunkHash));
        Assert.False(player.GetSEMan().HaveStatusEffect(DrinkablesPatch.VeryDrunkHash));
    }

    [Fact]
    public void RolledThistleHalvesEveryFoodAndExtendsRestedByFive()
    {
        Player player = World.SpawnPlayer(drunkChance: 0f);
        // Two foods with different timers show that halving applies to each one: 1200 becomes 600
        // and 20 becomes 10.
        player.m_foods.Add(new Player.Food { m_name = "CookedMeat", m_time = 1200f });
        player.m_foods.Add(new Player.Food { m_name = "Raspberry", m_time = 20f });
        StatusEffect rested = player.GetSEMan().AddStatusEffect("Rested".GetStableHashCode());
        // Valheim's StatusEffect.m_time counts elapsed time. Lowering it from 100 to 95 therefore
        // leaves five more seconds of Rested.
        rested.m_time = 100f;

        Assert.True(Consume(player, "RolledThistle"));

        Assert.Equal(new[] { 600f, 10f }, player.m_foods.Select(f => f.m_time));
        Assert.Equal(95f, rested.m_time);
        Assert.Contains("Thistled", Effects(player));
    }

    [Fact]
    public void RolledThistleWithoutRestedOnlyHalvesFood()
    {
        Player player = World.SpawnPlayer(drunkChance: 0f);
        player.m_foods.Add(new Player.Food { m_name = "CookedMeat", m_time = 100f });

        Assert.True(Consume(player, "RolledThistle"));

        Assert.Equal(50f, player.m_foods[0].m_time);
        Assert.Equal("Thistled", Effects(player));
    }
}
