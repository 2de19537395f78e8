/*
 * Loads a named prefab from an asset bundle and registers it as a craftable custom item with
 * Jotunn's ItemManager, using the given recipe config.
 */
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using System;
using UnityEngine;
using ObroVio.Data;

namespace ObroVio.Helpers
{
    public static class RecipeHelper
    {
        public static void AddVRPItem(string prefabname, ref AssetBundle ab, ItemConfig ic)
        {
            try
            {
                GameObject go = ab.LoadAsset<GameObject>(prefabname);
                if (go)
                {
                    CustomItem customItem = new CustomItem(go, true, ic);
                    ItemManager.Instance.AddItem(customItem);
                    if (VRPMod.DebugMode())
                    {
                        ZLog.Log("vrp added item " + prefabname);
                    }
                }
                else { ZLog.LogWarning("vrp did not find prefab " + prefabname); }
            }
            catch (Exception e)
            {
                // The prefab name is put directly in front of the message, and catching here means
                // one bad item does not stop the caller's loop.
                Jotunn.Logger.LogError(prefabname + e.Message);
            }
        }
    }

}
