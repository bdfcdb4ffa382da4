/*
 * Holds one configured group's name and its member prefabs, matched without regard to case.
 * ReplacementRegistry shares one instance across all its members, so membership can be compared by
 * reference.
 */
using System;
using System.Collections.Generic;

namespace Galtezo.PieceReplacer.Replacement;

/// <summary>
/// Represents an explicit replacement group parsed from the configuration.
/// </summary>
internal sealed class ReplacementGroup
{
    private readonly HashSet<string> _prefabs;

    internal ReplacementGroup(string name, IEnumerable<string> prefabs)
    {
        Name = name;
        _prefabs = new HashSet<string>(prefabs, StringComparer.OrdinalIgnoreCase);
    }

    internal string Name { get; }

    internal bool Contains(string prefabName)
    {
        return _prefabs.Contains(prefabName);
    }
}
