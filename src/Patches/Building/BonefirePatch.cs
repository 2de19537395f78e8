/*
 * Adds a bonefire building piece, loaded from an asset bundle, to Jotunn's piece manager, then
 * removes itself from PrefabManager.OnVanillaPrefabsAvailable so that a later raise of that event
 * does not add the piece a second time.
 */
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using System;
using UnityEngine;

namespace ObroVio.Patches.Building
{
    public class BonefirePatch
    {
        public static void BuildPieceBonefire()
        {
            try
            {
                // The scope is disposed when the try block ends, after AddPiece has taken the
                // prefab.
                using var scope = new BundleCache.Scope("bonefirebundle");
                AssetBundle bonefireBundle = scope.Bundle;

                // The bonefire is built with the Hammer from 5 Wood and 10 BoneFragments.
                var bonefireConfig = new PieceConfig
                {
                    PieceTable = PieceTables.Hammer,
                    Requirements = new[]
                                {
                                    new RequirementConfig { Item = "Wood", Amount = 5 },
                                    new RequirementConfig { Item = "BoneFragments", Amount = 10 }
                                }
                };
                var bonefire = new CustomPiece(bonefireBundle.LoadAsset<GameObject>("Bonefire"), false, bonefireConfig);
                PieceManager.Instance.AddPiece(bonefire);
            }
            catch (Exception e)
            {
                // A failure in any step lands here. Only debug mode adds the exception's message,
                // so otherwise the log names the piece but not the cause.
                ZLog.LogError("error adding bonefire piece");
                if (VRPMod.DebugMode())
                {
                    ZLog.LogError(e.Message);
                }
            }
            finally
            {
                // Because this is in finally, the handler detaches after a failure as well as
                // after a success.
                PrefabManager.OnVanillaPrefabsAvailable -= BuildPieceBonefire;
            }
        }
    }
}
