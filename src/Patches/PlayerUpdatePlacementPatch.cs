/*
 * Hooks the game's placement update for the local player while the mod is enabled. The prefix
 * refreshes either the batch or the single-piece runtime, depending on whether batch mode is held,
 * clears the other, and withholds input when nothing is replaceable. The postfix then hides the
 * placement ghost when the modifier is held but the aim has no compatible target.
 */
using Galtezo.PieceReplacer.Config;
using Galtezo.PieceReplacer.Replacement;
using Galtezo.PieceReplacer.Utils;
using HarmonyLib;
using UnityEngine;

namespace Galtezo.PieceReplacer.Patches
{
    [HarmonyPatch(typeof(Player), "UpdatePlacement")]
    internal static class PlayerUpdatePlacementPatch
    {
        [HarmonyPrefix]
        private static void Prefix(Player __instance, ref bool takeInput)
        {
            if (!ModConfig.Enabled.Value || __instance != Player.m_localPlayer)
            {
                return;
            }

            if (ModConfig.IsBatchModeHeld())
            {
                // The other mode's state is cleared first so a candidate from an earlier frame in
                // that mode cannot linger.
                ReplacementRuntime.Clear();
                BatchReplacementRuntime.Refresh(__instance);
                if (!BatchReplacementRuntime.IsCandidateFor(__instance))
                {
                    // With no batch candidate, the original method runs with takeInput false.
                    takeInput = false;
                }
                return;
            }

            BatchReplacementRuntime.Clear();
            ReplacementRuntime.Refresh(__instance);
            if (ModConfig.IsModifierHeld() && !ReplacementRuntime.IsCompatibleFor(__instance))
            {
                takeInput = false;
            }
        }

        [HarmonyPostfix]
        internal static void Postfix(Player __instance)
        {
            if (!ModConfig.Enabled.Value ||
                __instance != Player.m_localPlayer ||
                !ModConfig.IsModifierHeld())
            {
                return;
            }

            // The postfix reads the state that the prefix refreshed during this same call.
            bool compatible = ModConfig.IsBatchModeHeld()
                ? BatchReplacementRuntime.IsCandidateFor(__instance)
                : ReplacementRuntime.IsCompatibleFor(__instance);
            if (!compatible)
            {
                GameObject ghost = PlayerPrivateAccess.GetPlacementGhost(__instance);
                if (ghost != null)
                {
                    ghost.SetActive(false);
                }
            }
        }
    }
}
