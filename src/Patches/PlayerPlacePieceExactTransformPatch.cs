/*
 * Before the five-argument Player.PlacePiece runs for the local player, this asks
 * ReplacementRuntime for a pending transform. If one exists, it overwrites the position and
 * rotation arguments, so the piece lands exactly where the preview was.
 */
using HarmonyLib;
using Galtezo.PieceReplacer.Config;
using Galtezo.PieceReplacer.Replacement;
using UnityEngine;

namespace Galtezo.PieceReplacer.Patches
{
    /// <summary>
    /// The argument-type array selects one PlacePiece overload, so changing its signature makes the
    /// patch fail to bind.
    /// </summary>
    [HarmonyPatch(
        typeof(Player),
        "PlacePiece",
        new[] { typeof(Piece), typeof(Vector3), typeof(Quaternion), typeof(bool), typeof(bool) })]
    internal static class PlayerPlacePieceExactTransformPatch
    {
        // __0, __1 and __2 are Harmony's names for the first three arguments by position. The void
        // return means the original always runs, only with the changed arguments.
        [HarmonyPrefix]
        private static void Prefix(Player __instance, Piece __0, ref Vector3 __1, ref Quaternion __2)
        {
            if (!ModConfig.Enabled.Value || __instance != Player.m_localPlayer)
            {
                return;
            }

            // With no pending transform, the vanilla position and rotation are kept.
            if (!ReplacementRuntime.TryGetPendingPlacementTransform(
                __instance,
                __0,
                out Vector3 exactPosition,
                out Quaternion exactRotation))
            {
                return;
            }

            if (ModConfig.DebugLogging.Value)
            {
                Vector3 vanillaRotationEuler = __2.eulerAngles;
                Vector3 exactRotationEuler = exactRotation.eulerAngles;
                PieceReplacerPlugin.Log.LogDebug(
                    "Forcing Player.PlacePiece transform. " +
                    $"Vanilla pos={__1:F3}, rot=({vanillaRotationEuler.x:F2},{vanillaRotationEuler.y:F2},{vanillaRotationEuler.z:F2}); " +
                    $"preview pos={exactPosition:F3}, rot=({exactRotationEuler.x:F2},{exactRotationEuler.y:F2},{exactRotationEuler.z:F2})");
            }

            // Assigning through ref changes the values the original method receives.
            __1 = exactPosition;
            __2 = exactRotation;
        }
    }
}
