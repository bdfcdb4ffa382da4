/*
 * Declares the mod's BepInEx settings and offers helpers that read the held keys. Bind must run
 * before anything reads a property, because every entry stays null until then and reading .Value
 * first would throw. Entries are keyed by section plus key name, in four sections: General,
 * Compatibility, Replacement and Batch Replacement. The key helpers poll Unity's Input on every
 * call, so they reflect the current frame. IsBatchModeHeld and IsSingleReplaceHeld are built so
 * that at most one of them is true at a time.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace Galtezo.PieceReplacer.Config
{
    internal static class ModConfig
    {
        /// <summary>
        /// The null! initialisers only silence nullable warnings; the real entries are assigned in
        /// Bind.
        /// </summary>
        internal static ConfigEntry<bool> Enabled { get; private set; } = null!;
        internal static ConfigEntry<KeyCode> ModifierKey { get; private set; } = null!;
        internal static ConfigEntry<KeyCode> BatchModifierKey { get; private set; } = null!;
        internal static ConfigEntry<bool> RequireRemovalPermission { get; private set; } = null!;
        internal static ConfigEntry<bool> DebugLogging { get; private set; } = null!;
        internal static ConfigEntry<string> ReplacementGroups { get; private set; } = null!;
        internal static ConfigEntry<bool> AutoCompatibility { get; private set; } = null!;
        internal static ConfigEntry<bool> RequireSameCategory { get; private set; } = null!;
        internal static ConfigEntry<bool> RequireSameUsageTags { get; private set; } = null!;
        internal static ConfigEntry<float> SnapPointTolerance { get; private set; } = null!;
        internal static ConfigEntry<bool> AllowBoundsFallback { get; private set; } = null!;
        internal static ConfigEntry<float> BoundsTolerance { get; private set; } = null!;
        internal static ConfigEntry<bool> BatchReplaceEnabled { get; private set; } = null!;
        internal static ConfigEntry<int> MaxBatchPieces { get; private set; } = null!;
        internal static ConfigEntry<bool> IncludeDiagonalConnections { get; private set; } = null!;
        internal static ConfigEntry<float> BatchConnectionTolerance { get; private set; } = null!;
        internal static ConfigEntry<float> BatchPlaneTolerance { get; private set; } = null!;
        internal static ConfigEntry<bool> ShowBatchHud { get; private set; } = null!;

        /// <summary>
        /// Each config.Bind call loads the stored value for its section and key, or writes the
        /// given default if there is none. A second call with the same pair returns that same
        /// setting.
        /// </summary>
        internal static void Bind(ConfigFile config)
        {
            Enabled = config.Bind(
                "General",
                nameof(Enabled),
                true,
                "Enables PieceReplacer.");

            ModifierKey = config.Bind(
                "General",
                nameof(ModifierKey),
                KeyCode.LeftAlt,
                "Hold this key while placing a compatible hammer piece to replace the aimed piece.");

            BatchModifierKey = config.Bind(
                "General",
                nameof(BatchModifierKey),
                KeyCode.LeftShift,
                "Hold this together with ModifierKey to replace an connected group of compatible pieces.");

            RequireRemovalPermission = config.Bind(
                "General",
                nameof(RequireRemovalPermission),
                true,
                "Respect Valheim's normal removal restrictions (wards, no-build locations, etc.).");

            DebugLogging = config.Bind(
                "General",
                nameof(DebugLogging),
                false,
                "Writes additional replacement diagnostics to the BepInEx log.");

            AutoCompatibility = config.Bind(
                "Compatibility",
                nameof(AutoCompatibility),
                true,
                "Automatically allows structurally equivalent build pieces based on local snap-point geometry and Valheim usage tags.");

            RequireSameCategory = config.Bind(
                "Compatibility",
                nameof(RequireSameCategory),
                true,
                "Requires the same legacy Piece category when both pieces expose one.");

            RequireSameUsageTags = config.Bind(
                "Compatibility",
                nameof(RequireSameUsageTags),
                true,
                "Requires identical Valheim 1.0 Hammer usage tags when both pieces expose them. Recommended for safe replacements.");

            // None of the float tolerances carries an acceptable-value range, so zero or negative
            // values from the file are passed through unchanged.
            SnapPointTolerance = config.Bind(
                "Compatibility",
                nameof(SnapPointTolerance),
                0.035f,
                "Maximum local-space distance in metres between corresponding snap points.");

            AllowBoundsFallback = config.Bind(
                "Compatibility",
                nameof(AllowBoundsFallback),
                false,
                "Allow pieces without at least two snap points to match by local mesh bounds. Disabled by default because snap matching is safer.");

            BoundsTolerance = config.Bind(
                "Compatibility",
                nameof(BoundsTolerance),
                0.075f,
                "Maximum local mesh bounds difference in metres when BoundsFallback is enabled.");

            // The key is "Groups", not the property name, so renaming either string changes which
            // line in the config file is read. The value is stored as the raw string; this class
            // does not parse it.
            ReplacementGroups = config.Bind(
                "Replacement",
                "Groups",
                "floor-2x2:wood_floor,ashwood_floor_2x2;floor-1x1:wood_floor_1x1,ashwood_floor_1x1",
                "Optional explicit overrides. Format: group-name:prefab1,prefab2;other-group:prefab3,prefab4. Explicit groups override automatic checks.");

            // This "Enabled" key does not clash with General/Enabled because entries are told
            // apart by section as well as key.
            BatchReplaceEnabled = config.Bind(
                "Batch Replacement",
                "Enabled",
                true,
                "Enables connected-surface replacement with ModifierKey + BatchModifierKey.");

            IncludeDiagonalConnections = config.Bind(
                "Batch Replacement",
                nameof(IncludeDiagonalConnections),
                false,
                "Include pieces touching only at corners or diagonal edges. Disabled by default; beam end connections remain supported.");

            // No range is attached, so any int from the file reaches callers. The description's
            // meaning of 0 has to be honoured wherever the limit is applied.
            MaxBatchPieces = config.Bind(
                "Batch Replacement",
                "MaxPieces",
                250,
                "Maximum pieces per batch; 0 disables the limit. Default 250 limits frame stalls and network bursts. Large unlimited batches may freeze the game temporarily.");

            BatchConnectionTolerance = config.Bind(
                "Batch Replacement",
                "ConnectionTolerance",
                0.08f,
                "World-space tolerance in metres used to decide whether snap points from two surface pieces are connected.");

            BatchPlaneTolerance = config.Bind(
                "Batch Replacement",
                "PlaneTolerance",
                0.12f,
                "Maximum distance in metres from the seed surface plane. Prevents a connected corner from pulling in another wall face.");

            ShowBatchHud = config.Bind(
                "Batch Replacement",
                "ShowHud",
                true,
                "Shows piece count, total material cost and missing materials while connected-surface replacement is active.");
        }

        /// <summary>
        /// This is also true while batch mode is held, since it checks only the first key. Code
        /// that needs the single-piece case alone should call IsSingleReplaceHeld.
        /// </summary>
        internal static bool IsModifierHeld()
        {
            return Enabled.Value && Input.GetKey(ModifierKey.Value);
        }

        /// <summary>
        /// Batch mode needs both the general and the batch switch enabled, with both keys down.
        /// With the defaults, holding LeftAlt and LeftShift gives true.
        /// </summary>
        internal static bool IsBatchModeHeld()
        {
            return Enabled.Value
                && BatchReplaceEnabled.Value
                && Input.GetKey(ModifierKey.Value)
                && Input.GetKey(BatchModifierKey.Value);
        }

        /// <summary>
        /// With LeftAlt and LeftShift held, this returns false while batch replacement is enabled.
        /// If BatchReplaceEnabled is false, the same keys return true and fall back to single
        /// replacement.
        /// </summary>
        internal static bool IsSingleReplaceHeld()
        {
            return IsModifierHeld() && !IsBatchModeHeld();
        }
    }
}
