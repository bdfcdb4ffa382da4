/*
 * Decides whether two prefabs are interchangeable by looking both names up in one table that maps
 * each prefab name to a family name, and requiring the same family. The static constructor fills
 * the table through AddGroup before first use, and AreCompatible is the only code that reads it.
 */
using System;
using System.Collections.Generic;

namespace Galtezo.PieceReplacer.Replacement
{
    /// <summary>
    /// Explicit vanilla structural families.
    /// </summary>
    internal static class VanillaStructuralCompatibility
    {
        /// <summary>
        /// Keys compare case-insensitively, so "WOODWALL" finds the same family as "woodwall".
        /// Family names themselves are compared exactly.
        /// </summary>
        private static readonly Dictionary<string, string> GroupByPrefab =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Each AddGroup call names one family and lists its members. A prefab missing from every
        /// call has no family and is never compatible with anything.
        /// </summary>
        static VanillaStructuralCompatibility()
        {
            // Wood, ashwood and scale variants have separate icons and prefabs, but they occupy the same
            // vanilla structural slot.
            AddGroup("vanilla:wall:full:2x2",
                "woodwall", "ashwood_wall_2x2", "scale_wall_2x2");
            AddGroup("vanilla:wall:half:1x2",
                "wood_wall_half", "ashwood_halfwall_1x2", "scale_halfwall_1x2");
            AddGroup("vanilla:wall:quarter:1x1",
                "wood_wall_quarter", "ashwood_quarterwall_1x1", "scale_quarterwall_1x1");

            // The floor and stair families pair wood prefabs with ashwood prefabs only.
            AddGroup("vanilla:floor:1x1",
                "wood_floor_1x1", "ashwood_floor_1x1");
            AddGroup("vanilla:floor:2x2",
                "wood_floor", "ashwood_floor_2x2");
            AddGroup("vanilla:stair:standard",
                "wood_stair", "ashwood_stair");

            // The roof families pair each wood roof shape with its darkwood counterpart, one
            // family per shape and name suffix.
            AddGroup("vanilla:roof:panel:26",
                "wood_roof", "darkwood_roof");
            AddGroup("vanilla:roof:panel:45",
                "wood_roof_45", "darkwood_roof_45");
            AddGroup("vanilla:roof:panel:67",
                "wood_roof_67", "darkwood_roof_67");
            AddGroup("vanilla:roof:inner:26",
                "wood_roof_icorner", "darkwood_roof_icorner");
            AddGroup("vanilla:roof:inner:45",
                "wood_roof_icorner_45", "darkwood_roof_icorner_45");
            AddGroup("vanilla:roof:inner:67",
                "wood_roof_icorner_67", "darkwood_roof_icorner_67");
            AddGroup("vanilla:roof:outer:26",
                "wood_roof_ocorner", "darkwood_roof_ocorner");
            AddGroup("vanilla:roof:outer:45",
                "wood_roof_ocorner_45", "darkwood_roof_ocorner_45");
            AddGroup("vanilla:roof:outer:67",
                "wood_roof_ocorner_67", "darkwood_roof_ocorner_67");
            AddGroup("vanilla:roof:ridge:26",
                "wood_roof_top", "darkwood_roof_top");
            AddGroup("vanilla:roof:ridge:45",
                "wood_roof_top_45", "darkwood_roof_top_45");
            AddGroup("vanilla:roof:ridge:67",
                "wood_roof_top_67", "darkwood_roof_top_67");

            // The gable families hold the wood, ashwood and scale versions, with the scale ones
            // also in flipped form. Each upside-down set forms its own family.
            AddGroup("vanilla:gable:26",
                "wood_wall_roof", "wood_wall_roof_a", "ashwood_wall_roof_26", "scale_wall_roof_26", "scale_wall_roof_26_flipped");
            AddGroup("vanilla:gable:26:inverted",
                "wood_wall_roof_upsidedown", "ashwood_wall_roof_26_upsidedown", "scale_wall_roof_26_upsidedown", "scale_wall_roof_26_upsidedown_flipped");
            AddGroup("vanilla:gable:45",
                "wood_wall_roof_45", "ashwood_wall_roof_45", "scale_wall_roof_45", "scale_wall_roof_45_flipped");
            AddGroup("vanilla:gable:45:inverted",
                "wood_wall_roof_45_upsidedown", "ashwood_wall_roof_45_upsidedown", "scale_wall_roof_45_upsidedown", "scale_wall_roof_45_upsidedown_flipped");
            AddGroup("vanilla:gable:67",
                "wood_wall_roof_67_a", "ashwood_wall_roof_67_a", "scale_wall_roof_67", "scale_wall_roof_67_flipped");
            AddGroup("vanilla:gable:67:inverted",
                "wood_wall_roof_67_upsidedown", "ashwood_wall_roof_67_upsidedown", "scale_wall_roof_67_upsidedown", "scale_wall_roof_67_upsidedown_flipped");
            // The cross-wall families add stave prefabs. The 67 family has no ashwood alternate
            // member.
            AddGroup("vanilla:roof-cross:26",
                "wood_wall_roof_top", "ashwood_wall_cross_26", "ashwood_wall_cross_26_alt", "stave_wall_cross_26");
            AddGroup("vanilla:roof-cross:45",
                "wood_wall_roof_top_45", "ashwood_wall_cross_45", "ashwood_wall_cross_45_alt", "stave_wall_cross_45");
            AddGroup("vanilla:roof-cross:67",
                "wood_wall_roof_top_67", "ashwood_wall_cross_67", "stave_wall_cross_67");

            // The beam families group wood, log, darkwood, ashwood, stave and woodiron prefabs by
            // the length or suffix in their names. For example, "wood_beam" and "woodiron_beam"
            // can replace one another.
            AddGroup("vanilla:beam:horizontal:1m",
                "wood_beam_1", "ashwood_beam_1m");
            AddGroup("vanilla:beam:horizontal:2m",
                "wood_beam", "wood_wall_log", "darkwood_beam", "ashwood_beam_2m", "stave_beam_2m", "stave_deco_beam_2m", "woodiron_beam");
            AddGroup("vanilla:beam:horizontal:4m",
                "wood_wall_log_4x0.5", "darkwood_beam4x4", "stave_beam_4m");
            AddGroup("vanilla:beam:26",
                "wood_beam_26", "wood_log_26", "darkwood_beam_26", "ashwood_wall_beam_26", "ashwood_wall_beam_26_alt", "stave_beam_26", "stave_deco_beam_26", "woodiron_beam_26");
            AddGroup("vanilla:beam:45",
                "wood_beam_45", "wood_log_45", "darkwood_beam_45", "ashwood_wall_beam_45", "ashwood_wall_beam_45_alt", "stave_beam_45", "stave_deco_beam_45", "woodiron_beam_45");
            AddGroup("vanilla:beam:67",
                "wood_beam_67", "wood_log_67", "darkwood_beam_67", "ashwood_wall_beam_67", "stave_beam_67", "stave_deco_beam_67", "woodiron_beam_67");

            // The vertical pole families follow the same pattern as the beams, split by the length
            // in their names.
            AddGroup("vanilla:pole:vertical:1m",
                "wood_pole", "ashwood_pole_1m");
            AddGroup("vanilla:pole:vertical:2m",
                "wood_pole2", "wood_pole_log", "darkwood_pole", "ashwood_pole_2m", "stave_pole_2m", "stave_deco_pole_2m", "woodiron_pole");
            AddGroup("vanilla:pole:vertical:4m",
                "wood_pole_log_4", "darkwood_pole4", "stave_pole_4m");
        }

        /// <summary>
        /// Example: "wood_floor" against "ashwood_floor_2x2" finds "vanilla:floor:2x2" for both and
        /// returns true with that family. "wood_floor" against "wood_floor_1x1" returns false with
        /// groupName null, as does any unlisted name.
        /// </summary>
        internal static bool AreCompatible(string sourcePrefab, string targetPrefab, out string groupName)
        {
            // groupName stays null unless every condition below holds.
            groupName = null;

            // The last term assigns the family only after both lookups have succeeded and matched.
            // Family names are never null, so that term is always true and serves only to set the
            // out value.
            return GroupByPrefab.TryGetValue(sourcePrefab, out string sourceGroup) &&
                   GroupByPrefab.TryGetValue(targetPrefab, out string targetGroup) &&
                   string.Equals(sourceGroup, targetGroup, StringComparison.Ordinal) &&
                   (groupName = sourceGroup) != null;
        }

        /// <summary>
        /// Later calls overwrite earlier ones, so a prefab listed in two families ends up only in
        /// the last one.
        /// </summary>
        private static void AddGroup(string name, params string[] prefabs)
        {
            foreach (string prefab in prefabs)
            {
                GroupByPrefab[prefab] = name;
            }
        }
    }
}
