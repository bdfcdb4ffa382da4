/*
 * Builds a descriptor for each building piece from its category, usage-tag bits, a signature of
 * known interaction components, local snap anchors and a local mesh-bounds box. It then compares
 * two descriptors to decide whether one piece may stand in for the other. GetDescriptor reads from
 * the registered prefab when ZNetScene has one and falls back to the live instance otherwise. Only
 * prefab-derived descriptors go into a shared cache keyed by prefab name without regard to case,
 * and ClearCache empties it. AreCompatible applies the config filters first, then matches snap
 * anchors point by point, and uses bounds only when neither piece has two or more anchors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Galtezo.PieceReplacer.Config;
using Galtezo.PieceReplacer.Utils;
using HarmonyLib;
using UnityEngine;

namespace Galtezo.PieceReplacer.Replacement;

// Detects equivalent pieces using public, serialized Piece metadata plus reflection over
// immutable connection anchors. Costs, recipes, display names and use counts are deliberately
// ignored so kit pieces and rotated variants can be used as donors.
internal static class PieceCompatibility
{
    /// <summary>
    /// Keys ignore case, so "WoodFloor" and "woodfloor" share one entry, and entries stay until
    /// ClearCache runs.
    /// </summary>
    private static readonly Dictionary<string, Descriptor> Cache = new Dictionary<string, Descriptor>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Resolved once by reflection and null when the field does not exist, in which case
    /// ReadCategory yields an empty string and the category filter in AreCompatible is skipped.
    /// </summary>
    private static readonly FieldInfo? CategoryField = AccessTools.Field(typeof(Piece), "m_category");
    /// <summary>
    /// Tries "m_usage" first, then "m_usageTags". If neither exists, ReadUsageTags returns 0, which
    /// AreCompatible treats as unknown.
    /// </summary>
    private static readonly FieldInfo? UsageTagsField = AccessTools.Field(typeof(Piece), "m_usage") ?? AccessTools.Field(typeof(Piece), "m_usageTags");

    /// <summary>
    /// Gathers every instance overload named GetSnapPoints, public or not, so ReadSnapPoints can
    /// try whichever signatures the Piece type offers.
    /// </summary>
    private static readonly MethodInfo[] GetSnapPointMethods = typeof(Piece)
        .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        .Where(method => string.Equals(method.Name, "GetSnapPoints", StringComparison.Ordinal))
        .ToArray();

    /// <summary>
    /// Matched ordinally against component.GetType().Name, so only these exact simple type names
    /// count; a derived type with another name is ignored.
    /// </summary>
    private static readonly HashSet<string> FunctionalComponentNames = new HashSet<string>(StringComparer.Ordinal)
    {
        "Door",
        "Container",
        "Ship",
        "TeleportWorld",
        "Bed",
        "Chair",
        "ItemStand",
        "ArmorStand",
        "Smelter",
        "CookingStation",
        "Fireplace",
        "CraftingStation",
        "StationExtension",
        "Fermenter",
        "Beehive",
        "Windmill",
        "SapCollector",
        "ShieldGenerator",
        "Turret",
        "Trap",
        "PrivateArea",
        "Sign",
        "Incinerator",
        "Vagon",
        "MineRock5"
    };

    /// <summary>
    /// ReplacementRegistry.Reload calls this so descriptors are rebuilt after the configuration is
    /// reloaded.
    /// </summary>
    internal static void ClearCache() => Cache.Clear();

    /// <summary>
    /// The local anchors may come from the prefab, but they are placed with this instance's
    /// transform, so the result follows the live piece's position, rotation and scale.
    /// </summary>
    internal static Vector3[] GetWorldSnapPoints(Piece piece)
    {
        if (!piece)
        {
            return Array.Empty<Vector3>();
        }

        string prefab = PieceUtils.PrefabName(piece);
        Descriptor descriptor = GetDescriptor(piece, prefab);
        return descriptor.SnapPoints
            .Select(point => piece.transform.TransformPoint(point))
            .ToArray();
    }

    /// <summary>
    /// ToArray returns a copy, so callers cannot alter the cached descriptor's array.
    /// </summary>
    internal static Vector3[] GetLocalSnapPoints(Piece piece)
    {
        if (!piece)
        {
            return Array.Empty<Vector3>();
        }

        string prefab = PieceUtils.PrefabName(piece);
        Descriptor descriptor = GetDescriptor(piece, prefab);
        return descriptor.SnapPoints.ToArray();
    }

    // Surfaces are detected from at least three coplanar local snap anchors first. Mesh bounds
    // are only a fallback, because they include collider blocks, supports and other model parts.
    internal static bool TryGetSurfaceNormal(Piece piece, out Vector3 worldNormal)
    {
        worldNormal = Vector3.zero;
        if (!piece)
        {
            return false;
        }

        string prefab = PieceUtils.PrefabName(piece);
        Descriptor descriptor = GetDescriptor(piece, prefab);
        // Pieces with any known interaction component, such as a door or chest, never report a
        // surface, even when they are flat.
        if (descriptor.FunctionalSignature.Length != 0)
        {
            return false;
        }

        // Worked example: floor corners (0,0,0),(0,0,2),(2,0,0),(2,0,2) are coplanar, and
        // TryGetSnapPlane returns local (0,-1,0) for them.
        if (TryGetSnapPlane(descriptor.SnapPoints, out Vector3 localNormal))
        {
            worldNormal = piece.transform.TransformDirection(localNormal).normalized;
            // Normalizing a near-zero vector gives zero, and this check turns that case into a
            // failure.
            return worldNormal.sqrMagnitude > 0.9f;
        }

        if (!descriptor.LocalBounds.HasValue)
        {
            return false;
        }

        // Bounds fallback: the thinnest axis of the local box is taken as the surface normal.
        Vector3 size = descriptor.LocalBounds.Value.size;
        float width = Mathf.Abs(size.x);
        float height = Mathf.Abs(size.y);
        float depth = Mathf.Abs(size.z);
        float thickness;
        float shorterPlanarEdge;
        Vector3 localSurfaceNormal;

        // Ties go to x, then y, then z. For size (2,0.2,2) the y branch wins, giving thickness
        // 0.2, a shorter planar edge of 2 and normal up.
        if (width <= height && width <= depth)
        {
            thickness = width;
            shorterPlanarEdge = Mathf.Min(height, depth);
            localSurfaceNormal = Vector3.right;
        }
        else if (height <= width && height <= depth)
        {
            thickness = height;
            shorterPlanarEdge = Mathf.Min(width, depth);
            localSurfaceNormal = Vector3.up;
        }
        else
        {
            thickness = depth;
            shorterPlanarEdge = Mathf.Min(width, height);
            localSurfaceNormal = Vector3.forward;
        }

        // Reject cubes, beams and posts. A true surface is thin relative to its planar footprint.
        if (shorterPlanarEdge <= 0.001f || thickness > shorterPlanarEdge * 0.6f)
        {
            // A beam of size (0.2,0.2,2) gives thickness 0.2 against edge 0.2 and is rejected
            // because 0.2 > 0.12. A 2×2×0.2 wall gives 0.2 against 1.2 and passes.
            return false;
        }

        worldNormal = piece.transform.TransformDirection(localSurfaceNormal).normalized;
        return worldNormal.sqrMagnitude > 0.9f;
    }

    /// <summary>
    /// On success compatibilityName is "auto:snap:N" or "auto:bounds". It stays null for a missing
    /// piece, the same prefab, the feature switched off or any failed check.
    /// </summary>
    internal static bool AreCompatible(Piece source, Piece target, out string? compatibilityName)
    {
        compatibilityName = null;
        if (!ModConfig.AutoCompatibility.Value || !source || !target)
        {
            return false;
        }

        string sourcePrefab = PieceUtils.PrefabName(source);
        string targetPrefab = PieceUtils.PrefabName(target);
        // A prefab is never reported as compatible with itself, because that would not be a
        // replacement.
        if (string.Equals(sourcePrefab, targetPrefab, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        Descriptor sourceDescriptor = GetDescriptor(source, sourcePrefab);
        Descriptor targetDescriptor = GetDescriptor(target, targetPrefab);

        // An empty category on either side means unknown, so the filter lets the pair through
        // instead of rejecting it.
        if (ModConfig.RequireSameCategory.Value &&
            sourceDescriptor.Category.Length > 0 &&
            targetDescriptor.Category.Length > 0 &&
            !string.Equals(sourceDescriptor.Category, targetDescriptor.Category, StringComparison.Ordinal))
        {
            return false;
        }

        // Usage tags are compared as a whole bitmask with no subset matching. A zero on either
        // side skips the check.
        if (ModConfig.RequireSameUsageTags.Value &&
            sourceDescriptor.UsageTags != 0UL &&
            targetDescriptor.UsageTags != 0UL &&
            sourceDescriptor.UsageTags != targetDescriptor.UsageTags)
        {
            return false;
        }

        // Functional components are deliberately not copied between pieces. Equal functional
        // signatures are therefore required for compatibility.
        if (!string.Equals(sourceDescriptor.FunctionalSignature, targetDescriptor.FunctionalSignature, StringComparison.Ordinal))
        {
            // Two plain structural pieces both have an empty signature and so pass this check.
            return false;
        }

        // The 0.001 floor keeps a zero or negative setting from demanding exact float equality.
        float tolerance = Mathf.Max(0.001f, ModConfig.SnapPointTolerance.Value);
        // If either piece has at least two anchors, both must have the same count of two or more,
        // and the bounds fallback is never tried. For example, 4 vs 4 continues, while 4 vs 1
        // fails. Pairs with zero or one anchor each fall through to bounds.
        if (sourceDescriptor.SnapPoints.Length >= 2 || targetDescriptor.SnapPoints.Length >= 2)
        {
            if (sourceDescriptor.SnapPoints.Length != targetDescriptor.SnapPoints.Length ||
                sourceDescriptor.SnapPoints.Length < 2)
            {
                return false;
            }

            // Anchors are local to each piece's own root, so two pieces whose pivots sit
            // differently fail here even if their shapes match.
            if (!PointSetsMatch(sourceDescriptor.SnapPoints, targetDescriptor.SnapPoints, tolerance))
            {
                return false;
            }

            compatibilityName = $"auto:snap:{sourceDescriptor.SnapPoints.Length}";
            return true;
        }

        if (!ModConfig.AllowBoundsFallback.Value ||
            !sourceDescriptor.LocalBounds.HasValue ||
            !targetDescriptor.LocalBounds.HasValue)
        {
            return false;
        }

        // Center and size are compared per axis. With tolerance 0.05, sizes (2,0.2,2) and
        // (2,0.22,2) match.
        float boundsTolerance = Mathf.Max(0.001f, ModConfig.BoundsTolerance.Value);
        Bounds sourceBounds = sourceDescriptor.LocalBounds.Value;
        Bounds targetBounds = targetDescriptor.LocalBounds.Value;
        if (!VectorApproximately(sourceBounds.center, targetBounds.center, boundsTolerance) ||
            !VectorApproximately(sourceBounds.size, targetBounds.size, boundsTolerance))
        {
            return false;
        }

        compatibilityName = "auto:bounds";
        return true;
    }

    /// <summary>
    /// Prefers the ZNetScene prefab's Piece over the passed instance, so the descriptor reflects
    /// the registered prefab rather than one placed copy.
    /// </summary>
    private static Descriptor GetDescriptor(Piece piece, string prefab)
    {
        if (Cache.TryGetValue(prefab, out Descriptor? cached))
        {
            return cached;
        }

        // When ZNetScene.instance is missing or lacks the prefab, the instance itself is read and
        // the result is not cached.
        GameObject? prefabObject = ZNetScene.instance ? ZNetScene.instance.GetPrefab(prefab) : null;
        Piece? prefabPiece = prefabObject ? prefabObject!.GetComponent<Piece>() : null;
        if (prefabPiece)
        {
            piece = prefabPiece!;
        }

        Descriptor descriptor = new Descriptor
        {
            Prefab = prefab,
            Category = ReadCategory(piece),
            UsageTags = ReadUsageTags(piece),
            FunctionalSignature = ReadFunctionalSignature(piece),
            SnapPoints = ReadSnapPoints(piece),
            LocalBounds = ReadLocalMeshBounds(piece)
        };

        // Instance-level results can depend on runtime state, so only prefab descriptors are cached.
        if (prefabPiece)
        {
            Cache[prefab] = descriptor;
        }

        if (ModConfig.DebugLogging.Value)
        {
            PieceReplacerPlugin.Log.LogDebug(
                $"Descriptor {prefab}: category={descriptor.Category}, usage=0x{descriptor.UsageTags:X}, " +
                $"functional={descriptor.FunctionalSignature}, snaps={descriptor.SnapPoints.Length}, " +
                $"bounds={(descriptor.LocalBounds.HasValue ? descriptor.LocalBounds.Value.size.ToString() : "none")}");
        }
        return descriptor;
    }

    /// <summary>
    /// Empty strings, an empty array, zero tags and null bounds all mean the value could not be
    /// read. The comparison code treats each of them as unknown or absent.
    /// </summary>
    private sealed class Descriptor
    {
        internal string Prefab = string.Empty;
        internal string Category = string.Empty;
        /// <summary>
        /// A bitmask read from the usage field, or 0 when unread.
        /// </summary>
        internal ulong UsageTags;
        /// <summary>
        /// Sorted component names joined with "+", empty when the piece has none of the listed
        /// types.
        /// </summary>
        internal string FunctionalSignature = string.Empty;
        /// <summary>
        /// Root-local anchor positions, deduplicated within 0.001 and sorted by x, then y, then z.
        /// </summary>
        internal Vector3[] SnapPoints = Array.Empty<Vector3>();
        /// <summary>
        /// Null when no mesh was found; only the bounds fallbacks use it.
        /// </summary>
        internal Bounds? LocalBounds;
    }

    private static string ReadCategory(Piece piece)
    {
        try
        {
            // Whatever value the field holds is turned into a string with ToString, and
            // AreCompatible compares those strings ordinally.
            return CategoryField?.GetValue(piece)?.ToString() ?? string.Empty;
        }
        catch (Exception ex)
        {
            LogFailure("m_category", piece, ex);
            return string.Empty;
        }
    }

    private static ulong ReadUsageTags(Piece piece)
    {
        try
        {
            object? value = UsageTagsField?.GetValue(piece);
            // Convert.ToUInt64 widens enum or integer flags into one bitmask. A negative value
            // throws, lands in the catch and yields 0.
            return value == null ? 0UL : Convert.ToUInt64(value, CultureInfo.InvariantCulture);
        }
        catch (Exception ex)
        {
            LogFailure("m_usage", piece, ex);
            return 0UL;
        }
    }

    private static string ReadFunctionalSignature(Piece piece)
    {
        try
        {
            // Only known interaction components determine functional similarity; all other
            // scripts on the piece are ignored.
            string[] componentNames = piece.GetComponents<UnityEngine.Component>()
                .Where(component => component)
                .Select(component => component.GetType().Name)
                .Where(name => FunctionalComponentNames.Contains(name))
                .Distinct(StringComparer.Ordinal)
                .OrderBy(name => name, StringComparer.Ordinal)
                .ToArray();

            // A piece with both Door and Container yields "Container+Door" whatever order the
            // components are attached in, because the names are sorted first.
            return string.Join("+", componentNames);
        }
        catch (Exception ex)
        {
            LogFailure("functional components", piece, ex);
            return string.Empty;
        }
    }

    /// <summary>
    /// Tries the GetSnapPoints overloads with the fewest parameters first and stops at the first
    /// that yields any anchor. Failing that, it takes child transforms whose names contain "snap".
    /// Every anchor is then turned into a root-local position, deduplicated and sorted.
    /// </summary>
    private static Vector3[] ReadSnapPoints(Piece piece)
    {
        List<Transform> result = new List<Transform>();

        // A parameterless overload is tried before a list-filling one.
        foreach (MethodInfo method in GetSnapPointMethods.OrderBy(m => m.GetParameters().Length))
        {
            try
            {
                ParameterInfo[] parameters = method.GetParameters();
                object? value;

                if (parameters.Length == 0)
                {
                    value = method.Invoke(piece, null);
                }
                else if (parameters.Length == 1 && typeof(IList<Transform>).IsAssignableFrom(parameters[0].ParameterType))
                {
                    // The list-filling overload delivers its results through the buffer. If it
                    // also returns an enumerable, those items are added below too, and the
                    // duplicates collapse in the later Distinct step.
                    List<Transform> buffer = new List<Transform>();
                    value = method.Invoke(piece, new object[] { buffer });
                    result.AddRange(buffer.Where(transform => transform));
                }
                else
                {
                    continue;
                }

                // Items may be Transforms, Components or GameObjects, and destroyed objects are
                // skipped.
                if (value is IEnumerable enumerable)
                {
                    foreach (object? item in enumerable)
                    {
                        if (item is Transform transform && transform)
                        {
                            result.Add(transform);
                        }
                        else if (item is Component component && component)
                        {
                            result.Add(component.transform);
                        }
                        else if (item is GameObject gameObject && gameObject)
                        {
                            result.Add(gameObject.transform);
                        }
                    }
                }

                // Once one overload has produced anchors, the remaining overloads are not tried.
                if (result.Count > 0)
                {
                    break;
                }
            }
            catch (Exception ex)
            {
                // A failing overload is only logged, and the loop moves on to the next.
                if (ModConfig.DebugLogging.Value)
                {
                    PieceReplacerPlugin.Log.LogDebug($"GetSnapPoints variant '{method}' failed for {PieceUtils.PrefabName(piece)}: {ex.Message}");
                }
            }
        }

        // Hierarchy fallback: it includes inactive children, excludes the root and matches "snap"
        // anywhere in the name without regard to case.
        if (result.Count == 0)
        {
            try
            {
                result.AddRange(piece.GetComponentsInChildren<Transform>(true)
                    .Where(transform => transform &&
                        transform != piece.transform &&
                        transform.name.IndexOf("snap", StringComparison.OrdinalIgnoreCase) >= 0));
            }
            catch (Exception ex)
            {
                LogFailure("snap-point hierarchy", piece, ex);
            }
        }

        Transform root = piece.transform;
        // The shared sort order makes the point arrays deterministic, which TryGetSnapPlane relies
        // on for the sign of its normal.
        return result
            .Where(point => point)
            .Select(point => root.InverseTransformPoint(point.position))
            .Distinct(new Vector3ToleranceComparer(0.001f))
            .OrderBy(point => point.x)
            .ThenBy(point => point.y)
            .ThenBy(point => point.z)
            .ToArray();
    }

    /// <summary>
    /// Unions every mesh filter's box, including those on inactive children, into one axis-aligned
    /// box in the root's space. It returns null when there are no meshes.
    /// </summary>
    private static Bounds? ReadLocalMeshBounds(Piece piece)
    {
        try
        {
            MeshFilter[] filters = piece.GetComponentsInChildren<MeshFilter>(true);
            if (filters.Length == 0)
            {
                return null;
            }

            bool initialized = false;
            Bounds result = default;
            Transform root = piece.transform;

            foreach (MeshFilter filter in filters)
            {
                // Filters without a shared mesh contribute nothing.
                if (!filter || !filter.sharedMesh)
                {
                    continue;
                }

                Bounds localBounds = filter.sharedMesh.bounds;
                Vector3 min = localBounds.min;
                Vector3 max = localBounds.max;

                // Transform all eight corners. A full AABB is conservative for rotated pieces and
                // deterministic for compatibility checks.
                for (int x = 0; x < 2; x++)
                {
                    for (int y = 0; y < 2; y++)
                    {
                        for (int z = 0; z < 2; z++)
                        {
                            Vector3 corner = new Vector3(
                                x == 0 ? min.x : max.x,
                                y == 0 ? min.y : max.y,
                                z == 0 ? min.z : max.z);

                            Vector3 world = filter.transform.TransformPoint(corner);
                            Vector3 local = root.InverseTransformPoint(world);
                            if (!initialized)
                            {
                                // The first corner seeds a zero-size box so the root origin is not
                                // enclosed by mistake, as a default Bounds would do.
                                result = new Bounds(local, Vector3.zero);
                                initialized = true;
                            }
                            else
                            {
                                result.Encapsulate(local);
                            }
                        }
                    }
                }
            }

            // Null when every filter lacked a mesh.
            return initialized ? result : null;
        }
        catch (Exception ex)
        {
            LogFailure("mesh bounds", piece, ex);
            return null;
        }
    }

    /// <summary>
    /// Takes the farthest point from the first as an axis, picks the point farthest off that axis,
    /// and uses their cross product as the plane normal. Every point must then lie within 0.025 of
    /// that plane.
    /// </summary>
    internal static bool TryGetSnapPlane(Vector3[] points, out Vector3 normal)
    {
        normal = Vector3.zero;
        if (points.Length < 3)
        {
            return false;
        }

        Vector3 origin = points[0];
        Vector3 longest = Vector3.zero;
        foreach (Vector3 point in points)
        {
            if ((point - origin).sqrMagnitude > longest.sqrMagnitude)
            {
                longest = point - origin;
            }
        }

        // When all points lie within 0.1 of the first one, there is no usable axis.
        if (longest.sqrMagnitude < 0.01f)
        {
            return false;
        }

        Vector3 normalCandidate = Vector3.zero;
        foreach (Vector3 point in points)
        {
            Vector3 cross = Vector3.Cross(longest, point - origin);
            if (cross.sqrMagnitude > normalCandidate.sqrMagnitude)
            {
                normalCandidate = cross;
            }
        }

        // The ratio |axis × v| / |axis| is the distance of the best point from the axis line.
        // Points (0,0,0),(2,0,0),(0,0,0.05) give 0.05 < 0.1 and are rejected as collinear.
        if (normalCandidate.magnitude / longest.magnitude < 0.1f)
        {
            return false;
        }

        // For the sorted floor corners above, the axis is (2,0,2) and the best cross product is
        // (0,-4,0), so the normal is (0,-1,0).
        normal = normalCandidate.normalized;
        foreach (Vector3 point in points)
        {
            if (Mathf.Abs(Vector3.Dot(point - origin, normal)) > 0.025f)
            {
                normal = Vector3.zero;
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Greedy matching: each point in the first set claims the nearest unused point in the second
    /// set within tolerance. With equal lengths checked by the caller, success means a one-to-one
    /// pairing.
    /// </summary>
    private static bool PointSetsMatch(Vector3[] first, Vector3[] second, float tolerance)
    {
        bool[] used = new bool[second.Length];
        float toleranceSquared = tolerance * tolerance;

        foreach (Vector3 point in first)
        {
            int bestIndex = -1;
            float bestDistanceSquared = float.MaxValue;

            for (int i = 0; i < second.Length; i++)
            {
                if (used[i])
                {
                    continue;
                }

                float distanceSquared = (point - second[i]).sqrMagnitude;
                if (distanceSquared <= toleranceSquared && distanceSquared < bestDistanceSquared)
                {
                    bestDistanceSquared = distanceSquared;
                    bestIndex = i;
                }
            }

            if (bestIndex < 0)
            {
                return false;
            }

            used[bestIndex] = true;
        }

        return true;
    }

    /// <summary>
    /// Each axis is tested on its own, so (0.01,0.01,0.01) apart passes at tolerance 0.01 even
    /// though the straight-line distance is about 0.017.
    /// </summary>
    private static bool VectorApproximately(Vector3 a, Vector3 b, float tolerance)
    {
        return Mathf.Abs(a.x - b.x) <= tolerance &&
               Mathf.Abs(a.y - b.y) <= tolerance &&
               Mathf.Abs(a.z - b.z) <= tolerance;
    }

    /// <summary>
    /// Used with Distinct to merge anchors closer than the tolerance on every axis.
    /// </summary>
    private sealed class Vector3ToleranceComparer : IEqualityComparer<Vector3>
    {
        private readonly float _tolerance;

        internal Vector3ToleranceComparer(float tolerance)
        {
            _tolerance = tolerance;
        }

        public bool Equals(Vector3 a, Vector3 b) => VectorApproximately(a, b, _tolerance);

        public int GetHashCode(Vector3 value)
        {
            // Hashes by rounding each coordinate to a grid cell of tolerance size. With tolerance
            // 0.001, x = 1.0004 rounds to cell 1000.
            int x = Mathf.RoundToInt(value.x / _tolerance);
            int y = Mathf.RoundToInt(value.y / _tolerance);
            int z = Mathf.RoundToInt(value.z / _tolerance);
            return ((17 * 31 + x) * 31 + y) * 31 + z;
        }
    }

    /// <summary>
    /// Inspection failures are written only while debug logging is on; otherwise they pass silently
    /// and the default value is used.
    /// </summary>
    private static void LogFailure(string member, Piece piece, Exception ex)
    {
        if (ModConfig.DebugLogging.Value)
        {
            PieceReplacerPlugin.Log.LogWarning($"Could not inspect {member} on '{PieceUtils.PrefabName(piece)}': {ex.Message}");
        }
    }
}
