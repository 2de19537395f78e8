/*
 * Registers every armor recipe listed in StoneAgeBundleData.VRP_Armor as a custom item and loads
 * each asset bundle only once. Entries are grouped by bundle key, and each group's bundle is
 * opened in a scope. Every entry then becomes an ItemConfig passed to RecipeHelper. The handler
 * unsubscribes itself afterwards.
 */
using Jotunn.Configs;
using Jotunn.Managers;
using System;
using System.Linq;
using UnityEngine;
using ObroVio.Data;
using ObroVio.Helpers;

namespace ObroVio.Patches
{
    public class StoneAgePatch
    {
        public static void StoneAgeItems()
        {
            try
            {
                // Keys are compared ignoring case, so "ArmorBundle" and "armorbundle" share one
                // group and one bundle load.
                var groupedArmor = StoneAgeBundleData.VRP_Armor
                                     .GroupBy(kv => kv.Value.BundleKey, StringComparer.OrdinalIgnoreCase);
                foreach (var group in groupedArmor)
                {
                    // The scope is disposed at the end of each loop pass, before the next group's
                    // bundle is opened.
                    using var scope = new BundleCache.Scope(group.Key);
                    AssetBundle stoneAgeBundle = scope.Bundle;
                    if (stoneAgeBundle == null)
                    {
                        Jotunn.Logger.LogWarning($"Missing bundle for recipe group: {group.Key}");
                        // A missing bundle skips only its own group, and the other groups still
                        // load.
                        continue;
                    }
                    foreach (var (prefabKey, recipe) in group)
                    {
                        // Each requirement key becomes the item name and its tuple sets the
                        // amounts, so Wood with (4, 2) needs 4 Wood plus 2 more per item level.
                        var itemconfig = new ItemConfig
                        {
                            CraftingStation = recipe.CraftingStation,
                            MinStationLevel = recipe.StationLevel,
                            Requirements = recipe.Requirements
                                                 .Select(req => new RequirementConfig
                                                 {
                                                     Item = req.Key,
                                                     Amount = req.Value.amount,
                                                     AmountPerLevel = req.Value.amountPerLevel
                                                 })
                        .ToArray()
                        };
                        RecipeHelper.AddVRPItem(prefabKey, ref stoneAgeBundle, itemconfig);
                    }

                }
            }
            catch (Exception e)
            {
                ZLog.LogError("error adding vrp armor items");
                if (VRPMod.DebugMode())
                {
                    ZLog.LogError(e.Message);
                }
            }
            finally
            {
                // An exception thrown in any group ends all remaining groups, but the handler is
                // still removed here.
                PrefabManager.OnVanillaPrefabsAvailable -= StoneAgeItems;
            }
        }

    }

}
