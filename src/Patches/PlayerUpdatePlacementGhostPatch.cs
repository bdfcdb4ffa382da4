using Galtezo.PieceReplacer.Config;
using Galtezo.PieceReplacer.Replacement;
using Galtezo.PieceReplacer.Utils;
using HarmonyLib;
using UnityEngine;

namespace Galtezo.PieceReplacer.Patches
{
    /// <summary>
    /// The game sets the ghost from the aim after UpdatePlacement. While a single replacement is
    /// current, the ghost is put on the target instead, so the new piece is placed where the old
    /// one stands; with no compatible target it stays hidden.
    /// </summary>
    [HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
    internal static class PlayerUpdatePlacementGhostPatch
    {
        [HarmonyPostfix]
        private static void Postfix(Player __instance)
        {
            PlayerUpdatePlacementPatch.Postfix(__instance);
            ReplacementRuntime.State current = ReplacementRuntime.Current;
            if (!ModConfig.IsSingleReplaceHeld() || !ReplacementRuntime.IsCompatibleFor(__instance))
            {
                return;
            }

            GameObject? ghost = PlayerPrivateAccess.GetPlacementGhost(__instance);
            if (ghost == null)
            {
                return;
            }

            Quaternion rotation = current.TargetPiece.transform.rotation;
            ghost.transform.position = ReplacementAlignment.GetAlignedPosition(current.TargetPiece, current.SelectedPiece, rotation, out _);
            ghost.transform.rotation = rotation;
        }
    }
}
