/*
 * Sends the local player's TryPlacePiece to batch replacement, single replacement or vanilla
 * placement, depending on the held keys. In single mode, BeginCommit runs before the original and
 * CompleteCommit or CancelCommit after it. The finalizer clears pending state if anything throws.
 */
using System;
using HarmonyLib;
using Galtezo.PieceReplacer.Config;
using Galtezo.PieceReplacer.Replacement;

namespace Galtezo.PieceReplacer.Patches
{
    [HarmonyPatch(typeof(Player), "TryPlacePiece")]
    internal static class PlayerTryPlacePiecePatch
    {
        /// <summary>
        /// Returning false skips the original, and __result then becomes the method's return value.
        /// </summary>
        [HarmonyPrefix]
        private static bool Prefix(Player __instance, Piece piece, ref bool __result)
        {
            if (!ModConfig.Enabled.Value || __instance != Player.m_localPlayer)
            {
                return true;
            }

            if (ModConfig.IsBatchModeHeld())
            {
                // Execute runs only when MatchesPlacement is true, because && stops early. Vanilla
                // placement is always skipped in batch mode.
                __result = BatchReplacementRuntime.MatchesPlacement(__instance, piece) &&
                           BatchReplacementRuntime.Execute(__instance, piece);
                return false;
            }

            if (!ModConfig.IsSingleReplaceHeld())
            {
                return true;
            }

            // A placement that does not match in single mode is refused outright instead of being
            // placed normally.
            if (!ReplacementRuntime.MatchesPlacement(__instance, piece))
            {
                __result = false;
                ReplacementRuntime.CancelCommit();
                return false;
            }

            if (!ReplacementRuntime.BeginCommit(__instance, piece))
            {
                __result = false;
                ReplacementRuntime.CancelCommit();
                return false;
            }

            // The original placement now runs with a commit open, and the postfix closes it.
            return true;
        }

        /// <summary>
        /// Harmony runs postfixes even when the prefix skipped the original, so this also sees the
        /// refused single-mode cases. Batch mode returns early because its result was already
        /// handled in the prefix.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix(Player __instance, Piece piece, bool __result)
        {
            if (__instance != Player.m_localPlayer || ModConfig.IsBatchModeHeld())
            {
                return;
            }

            if (ReplacementRuntime.MatchesPlacement(__instance, piece))
            {
                ReplacementRuntime.CompleteCommit(__instance, __result);
            }
            else
            {
                ReplacementRuntime.CancelCommit();
            }
        }

        /// <summary>
        /// The exception is returned unchanged, so it is still thrown, but only after both runtimes
        /// drop their pending state.
        /// </summary>
        [HarmonyFinalizer]
        private static Exception? Finalizer(Exception? __exception)
        {
            if (__exception is not null)
            {
                ReplacementRuntime.CancelCommit();
                BatchReplacementRuntime.Clear();
            }

            return __exception;
        }
    }
}
