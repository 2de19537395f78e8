/*
 * Registers one helmet item from the "valonbundle" asset bundle when vanilla prefabs become
 * available, then removes the handler from that event.
 */
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using System;
using UnityEngine;
using ObroVio.Helpers;

namespace ObroVio.Patches
{
    public class ValonPatch
    {
        public static void ValonItems()
        {
            try
            {
                using var scope = new BundleCache.Scope("valonbundle");
                AssetBundle valonBundle = scope.Bundle;

                // The prefab is loaded as ValonHelm while the config names it BanditHelm, crafted
                // from 10 Wood at a level 1 workbench.
                var banditHelmData = new ItemConfig
                {
                    Name = "BanditHelm",
                    Description = "A weird hat to hide your identity",
                    CraftingStation = "piece_workbench",
                    MinStationLevel = 1,
                    Requirements = new[]
                                {
                                    new RequirementConfig { Item = "Wood", Amount = 10 }
                                }
                };
                // Unlike RecipeHelper, this builds the item straight from the bundle, so any
                // failure lands in this method's catch.
                var newHelm = new CustomItem(valonBundle, "ValonHelm", false, banditHelmData);
                ItemManager.Instance.AddItem(newHelm);
            }
            catch (Exception e)
            {
                ZLog.LogError("error adding gold items");
                if (VRPMod.DebugMode())
                {
                    ZLog.LogError(e.Message);
                }
            }
            finally
            {
                PrefabManager.OnVanillaPrefabsAvailable -= ValonItems;
            }
        }
    }
}
