/*
 * Registers gold versions of items from the "goldbundle" asset bundle once vanilla prefabs are
 * available, and wires each content patch to Jotunn's prefab events. Loader subscribes the
 * handlers, and each handler shown here removes its own subscription in finally, so it runs once
 * whether or not it succeeds.
 */
using Jotunn.Configs;
using Jotunn.Managers;
using System;
using UnityEngine;
using ObroVio.Helpers;
using ObroVio.Patches.Building;

namespace ObroVio.Patches
{
    public class GoldItemPatch
    {
        public static void CraftGoldItems()
        {
            try
            {
                // The scope is disposed when the try block ends, after both items are registered.
                using var scope = new BundleCache.Scope("goldbundle");
                AssetBundle goldBundle = scope.Bundle;
                // Add ValheimRaidPlus tankard gold item
                var tankardgold = "TankardGold";

                var itemconfig = new ItemConfig();
                // TankardGold costs one Tankard plus 999 Coins, and BandGold below costs 20000
                // Coins alone.
                itemconfig.Requirements = new[]
                {
                    new RequirementConfig { Item = "Tankard", Amount = 1 },
                    new RequirementConfig { Item = "Coins", Amount = 999 }
                };
                RecipeHelper.AddVRPItem(tankardgold, ref goldBundle, itemconfig);
                //Add ValheimRaidPlus band gold item

                var bandgold = "BandGold";
                itemconfig = new ItemConfig();
                itemconfig.Requirements = new[]
                {
                        new RequirementConfig { Item = "Coins", Amount = 20000 }
                };
                RecipeHelper.AddVRPItem(bandgold, ref goldBundle, itemconfig);
            }
            catch (Exception e)
            {
                ZLog.LogError("error adding gold items");
                // Any failure outside AddVRPItem skips the rest of the method, and the exception
                // text is logged only in debug mode.
                if (VRPMod.DebugMode())
                {
                    ZLog.LogError(e.Message);
                }
            }
            finally
            {
                PrefabManager.OnVanillaPrefabsAvailable -= CraftGoldItems;
            }
        }
    }

    internal class Patcher
    {
        public static void Loader()
        {
            PrefabManager.OnVanillaPrefabsAvailable += BonefirePatch.BuildPieceBonefire;
            PrefabManager.OnVanillaPrefabsAvailable += GoldItemPatch.CraftGoldItems;
            PrefabManager.OnVanillaPrefabsAvailable += ValonPatch.ValonItems;
            PrefabManager.OnVanillaPrefabsAvailable += StoneAgePatch.StoneAgeItems;
            // The drinks handler waits on a different event, OnPrefabsRegistered, instead of the
            // vanilla prefabs event.
            PrefabManager.OnPrefabsRegistered += DrinkablesPatch.AddCustomDrinks;
        }
    }
}
