/*
 * Parses the group definition string into a map from prefab name to group, ignoring case, and
 * answers whether one piece may replace another. Reload clears the map and PieceCompatibility's
 * descriptor cache before parsing, so it must run again whenever the configuration string changes.
 * CanReplace tries a shared explicit group first, then VanillaStructuralCompatibility, then
 * automatic structural matching, and hands back the name of whichever succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galtezo.PieceReplacer.Utils;

namespace Galtezo.PieceReplacer.Replacement;

// Replacement groups are configured as:
// GroupName:WoodFloor,WoodFloor1x1,WoodFloor2x2;GroupName2:PieceA,PieceB
// Prefab names are Unity prefab names, not localized names or hover text.
internal static class ReplacementRegistry
{
    private static readonly Dictionary<string, ReplacementGroup> GroupByPrefab = new Dictionary<string, ReplacementGroup>(StringComparer.OrdinalIgnoreCase);

    internal static void Reload(string definition)
    {
        GroupByPrefab.Clear();
        PieceCompatibility.ClearCache();

        if (string.IsNullOrWhiteSpace(definition))
        {
            PieceReplacerPlugin.Log.LogInfo("No explicit replacement groups configured; automatic compatibility remains available.");
            return;
        }

        // Empty segments such as those from ";;" or a trailing ";" are dropped.
        string[] definitions = definition.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string definitionEntry in definitions)
        {
            string trimmed = definitionEntry.Trim();
            if (trimmed.Length == 0)
            {
                continue;
            }

            string groupName;
            string prefabList;
            // Only the first colon separates the name, so any later colons become part of the
            // prefab list.
            int separator = trimmed.IndexOf(':');
            if (separator >= 0)
            {
                groupName = trimmed.Substring(0, separator).Trim();
                prefabList = trimmed.Substring(separator + 1);
            }
            else
            {
                // N is one more than the number of prefabs mapped so far, not the number of
                // groups. After one group of three prefabs, the next unnamed group is "group-4".
                groupName = $"group-{GroupByPrefab.Count + 1}";
                prefabList = trimmed;
            }

            string[] prefabNames = prefabList
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Trim())
                .Where(p => p.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();

            // A group with a single member leaves nothing to swap with.
            if (prefabNames.Length < 2)
            {
                PieceReplacerPlugin.Log.LogWarning($"Ignoring replacement group '{groupName}' because it contains fewer than two prefabs.");
                continue;
            }

            ReplacementGroup group = new ReplacementGroup(groupName, prefabNames);
            foreach (string prefabName in prefabNames)
            {
                // The later group takes over the map entry. The earlier group object still lists
                // the prefab in its own set, but lookups here no longer reach it.
                if (GroupByPrefab.TryGetValue(prefabName, out ReplacementGroup existing))
                {
                    PieceReplacerPlugin.Log.LogWarning($"Prefab '{prefabName}' occurs in both '{existing.Name}' and '{groupName}'. '{groupName}' wins.");
                }

                GroupByPrefab[prefabName] = group;
            }
        }

        // Counting distinct group references gives only the groups that still own at least one
        // mapped prefab.
        PieceReplacerPlugin.Log.LogInfo($"Loaded {GroupByPrefab.Values.Distinct().Count()} explicit replacement group(s) covering {GroupByPrefab.Count} prefab(s). " +
                                        "Automatic structural compatibility is evaluated for all other pieces.");
    }

    internal static bool CanReplace(Piece source, Piece target, out string? groupName)
    {
        string sourcePrefab = PieceUtils.PrefabName(source);
        string targetPrefab = PieceUtils.PrefabName(target);

        groupName = null;
        if (string.Equals(sourcePrefab, targetPrefab, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Both prefabs must map to the same group instance. Groups that merely share a name stay
        // separate.
        if (GroupByPrefab.TryGetValue(sourcePrefab, out ReplacementGroup sourceGroup) &&
            GroupByPrefab.TryGetValue(targetPrefab, out ReplacementGroup targetGroup) &&
            ReferenceEquals(sourceGroup, targetGroup))
        {
            groupName = sourceGroup.Name;
            return true;
        }

        // groupName is overwritten by each stage, so it holds whatever the last attempted check
        // produced.
        if (VanillaStructuralCompatibility.AreCompatible(sourcePrefab, targetPrefab, out groupName))
        {
            return true;
        }

        return PieceCompatibility.AreCompatible(source, target, out groupName);
    }
}
