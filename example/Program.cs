// The start: does the game's part. It loads the plug-in as the game would, starts a world (a client
// of a server in this process), prints what the plug-in registered, then lets a local player consume
// each item named on the command line and runs a few frames, which send its moderation logs to the
// web service (stubs/VrpApi, when it runs).
using BepInEx;
using Jotunn.Configs;
using Jotunn.Managers;
using ObroVio;
using ObroVio.Constants;
using UnityEngine;

Paths.ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
Paths.PluginPath = AppContext.BaseDirectory;
new GameObject("BepInEx_Manager").AddComponent<VRPMod>();
GameHost.StartWorld(server: false);

static string Needs(RequirementConfig[] requirements) =>
    string.Join(", ", requirements.Select(r => $"{r.Amount} {r.Item}" + (r.AmountPerLevel > 0 ? $" (+{r.AmountPerLevel}/level)" : "")));

Console.WriteLine("\n== Items");
foreach (var item in ItemManager.Instance.Items)
{
    var station = string.IsNullOrEmpty(item.Config.CraftingStation) ? "no station" : $"{item.Config.CraftingStation} level {item.Config.MinStationLevel}";
    Console.WriteLine($"{item.ItemPrefab.name} \"{item.ItemDrop.GetHoverName()}\" at {station}: {Needs(item.Config.Requirements)}");
}
Console.WriteLine("\n== Pieces");
foreach (var piece in PieceManager.Instance.Pieces)
    Console.WriteLine($"{piece.PiecePrefab.name} in {piece.Config.PieceTable}/{piece.Config.Category}: {Needs(piece.Config.Requirements)}");
Console.WriteLine("\n== Fermenter conversions");
foreach (var conversion in ItemManager.Instance.ItemConversions)
    Console.WriteLine($"{conversion.Config.FromItem} -> {conversion.Config.ProducedItems} {conversion.Config.ToItem} ({conversion.Config.Station})");
Console.WriteLine("\n== Status effects");
foreach (var effect in ItemManager.Instance.StatusEffects)
    Console.WriteLine($"{effect.StatusEffect.name} \"{effect.StatusEffect.m_name}\" {effect.StatusEffect.m_ttl} s");

Player player = GameHost.SpawnPlayer("Astrid");
player.m_foods.Add(new Player.Food { m_name = "CookedMeat", m_time = 1200f });
player.GetSEMan().AddStatusEffect("Rested".GetStableHashCode());
foreach (string name in args)
{
    GameObject prefab = PrefabManager.Instance.GetPrefab(name);
    if (!prefab)
    {
        Console.WriteLine($"\n{name}: no such item");
        continue;
    }
    bool consumed = player.ConsumeItem(prefab.GetComponent<ItemDrop>().m_itemData);
    Console.WriteLine($"\n{name}: {(consumed ? "consumed" : "not consumed")}");
    Console.WriteLine("  effects: " + string.Join(", ", player.GetSEMan().GetStatusEffects().Select(se => $"{se.m_name} ({se.m_time} s in)")));
    Console.WriteLine("  foods: " + string.Join(", ", player.m_foods.Select(f => $"{f.m_name} {f.m_time} s left")));
    ClientState.SendModerationLog(player.GetPlayerName(), "0", name, "consume", player.GetPlayerName(), consumed ? "consumed" : "not consumed");
}

for (int frame = 0; frame < 3; frame++) GameHost.Frame(1f / 60f);
