/*
 * Each frame, Refresh either rebuilds a State from the aimed seed piece and the selected piece or
 * clears it. Execute acts only if a placement matches that State by prefab name. Once past that
 * check, it replaces the group piece by piece and then clears the State. The group is grown across
 * snap-point contacts, starting from the seed. Each new piece is placed through the game's
 * PlacePiece, called by reflection at the old piece's aligned pose. An old piece is removed only
 * when an extra matching piece is counted at that pose. _current and _hudText are shared static
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Galtezo.PieceReplacer.Config;
using Galtezo.PieceReplacer.Utils;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Galtezo.PieceReplacer.Replacement
{
    /// <summary>
    /// Connected-surface replacement: the aimed compatible piece seeds a group of connected pieces
    /// that the selected piece may replace, and one placement replaces them all.
    /// </summary>
    internal static class BatchReplacementRuntime
    {
        /// <summary>
        /// Holds one frame's group. SelectedPrefab is kept so that a later placement is matched by
        /// prefab name rather than by object.
        /// </summary>
        internal sealed class State
        {
            internal Player Player = null!;
            internal Piece SelectedPiece = null!;
            internal string SelectedPrefab = string.Empty;
            internal List<Piece> Pieces = new List<Piece>();
        }

        /// <summary>
        /// Holds data computed once per piece per Refresh: world snap points, their average as the
        /// centre (the transform position when there are none), and whether the piece has a surface
        /// normal.
        /// </summary>
        private sealed class Candidate
        {
            internal Piece Piece = null!;
            internal Vector3[] Anchors = Array.Empty<Vector3>();
            internal Vector3 Center;
            internal bool IsSurface;
        }

        /// <summary>
        /// Looked up once, by name and exact parameter types, so a method with the same name but
        /// other parameters is not matched.
        /// </summary>
        private static readonly MethodInfo PlacePieceMethod = AccessTools.Method(
            typeof(Player),
            "PlacePiece",
            new[] { typeof(Piece), typeof(Vector3), typeof(Quaternion), typeof(bool), typeof(bool) });

        private static State? _current;
        /// <summary>
        /// Holds the last HUD text shown, so the message is sent only when it changes. Clear
        /// empties it so the same text shows again for the next group.
        /// </summary>
        private static string _hudText = string.Empty;

        /// <summary>
        /// Rebuilds the group every frame while batch mode is held; any failed precondition clears
        /// it, as in ReplacementRuntime.Refresh.
        /// </summary>
        internal static void Refresh(Player player)
        {
            // Only the local player builds a group.
            if (!ModConfig.IsBatchModeHeld() || player != Player.m_localPlayer)
            {
                Clear();
                return;
            }

            Piece selected = player.GetSelectedPiece();
            // With the repair tool selected there is nothing to place.
            if (selected == null || selected.m_repairPiece)
            {
                Clear();
                return;
            }

            // The seed must itself be replaceable by the selected piece. Aiming at anything else,
            // or at nothing, clears the group.
            Piece? seed = PieceTargeting.FindAimedPiece(
                player,
                candidate => ReplacementRegistry.CanReplace(candidate, selected, out _));
            if (seed == null)
            {
                Clear();
                return;
            }

            List<Piece> pieces = CollectConnected(player, selected, seed);
            _current = new State
            {
                Player = player,
                SelectedPiece = selected,
                SelectedPrefab = PieceUtils.PrefabName(selected),
                Pieces = pieces
            };

            if (ModConfig.DebugLogging.Value)
            {
                PieceReplacerPlugin.Log.LogDebug(
                    $"Batch candidate: {pieces.Count} piece(s) from {PieceUtils.PrefabName(seed)} -> {_current.SelectedPrefab}");
            }

            ShowHud(player, selected, pieces.Count);
        }

        /// <summary>
        /// The Unity bool test on SelectedPiece is false once that object is destroyed.
        /// </summary>
        internal static bool IsCandidateFor(Player player)
        {
            return _current != null &&
                   _current.Player == player &&
                   _current.SelectedPiece &&
                   _current.Pieces.Count > 0;
        }

        /// <summary>
        /// The prefab names are compared with ==, which is ordinal and case-sensitive.
        /// </summary>
        internal static bool MatchesPlacement(Player player, Piece placementPiece)
        {
            return IsCandidateFor(player) &&
                   _current != null &&
                   PieceUtils.PrefabName(placementPiece) == _current.SelectedPrefab;
        }

        /// <summary>
        /// Replaces the group. The game takes one piece's cost after TryPlacePiece returns true, so
        /// the rest is paid here; when the group can't be paid for, nothing is replaced.
        /// </summary>
        internal static bool Execute(Player player, Piece placementPiece)
        {
            if (!MatchesPlacement(player, placementPiece) || _current == null)
            {
                return false;
            }

            Piece selected = _current.SelectedPiece;
            List<Piece> targets = new List<Piece>();
            string refusal = string.Empty;
            // Destroyed pieces are skipped, and so are pieces without WearNTear, because removal
            // goes through WearNTear.Remove.
            foreach (Piece piece in _current.Pieces.Where(piece => piece && piece.GetComponent<WearNTear>()))
            {
                if (VanillaAccess.CanRemoveForReplacement(player, piece, out string reason))
                {
                    targets.Add(piece);
                }
                else if (refusal.Length == 0)
                {
                    // Only the first refusal is kept. It is shown after the allowed pieces have
                    // been replaced, and refused pieces stay where they are.
                    refusal = reason;
                }
            }

            // The cost covers every removable target, even if some placements fail later. For
            // example, with a cost of Wood 2 and five targets, 10 Wood is needed; with 7 in the
            // inventory the message reads "missing Wood 3".
            string missing = DescribeMissing(player, selected, targets.Count);
            if (missing.Length > 0)
            {
                VanillaAccess.ShowCenterMessage(player, $"Not enough materials to replace {targets.Count} pieces; missing {missing}.");
                Clear();
                return false;
            }

            // Drops are blocked when building is free, as for a single replacement.
            bool blockDrop = player.PlacementCostDisabled;
            int replaced = 0;
            foreach (Piece target in targets)
            {
                Quaternion rotation = target.transform.rotation;
                Vector3 position = ReplacementAlignment.GetAlignedPosition(target, selected, rotation, out _);
                // Pieces of the new prefab are counted at this pose before and after the call.
                // Only an increase shows that PlacePiece actually put one there, since the Invoke
                // result is not used.
                int before = CountPlacedAt(player, _current.SelectedPrefab, position, rotation);
                PlacePieceMethod.Invoke(player, new object[] { selected, position, rotation, false, false });
                // The old piece is removed only once its replacement stands.
                if (CountPlacedAt(player, _current.SelectedPrefab, position, rotation) <= before)
                {
                    PieceReplacerPlugin.Log.LogWarning(
                        $"Batch replacement kept '{PieceUtils.PrefabName(target)}': no '{_current.SelectedPrefab}' appeared in its place.");
                    continue;
                }

                target.GetComponent<WearNTear>().Remove(blockDrop);
                replaced++;
            }

            if (!player.PlacementCostDisabled)
            {
                // The loop starts at 1, so the game's own charge covers one piece. For example,
                // replaced = 4 runs for paid 1, 2 and 3, taking three more costs.
                for (int paid = 1; paid < replaced; paid++)
                {
                    player.ConsumeResources(selected.m_resources, 0);
                }
            }

            if (refusal.Length > 0)
            {
                VanillaAccess.ShowCenterMessage(player, refusal);
            }

            if (ModConfig.DebugLogging.Value)
            {
                PieceReplacerPlugin.Log.LogInfo($"Batch replaced {replaced} of {_current.Pieces.Count} piece(s) with '{_current.SelectedPrefab}'.");
            }

            Clear();
            // The result is true when at least one piece was replaced.
            return replaced > 0;
        }

        internal static void Clear()
        {
            _current = null;
            _hudText = string.Empty;
        }

        /// <summary>
        /// Grows the group from the seed over connected replaceable pieces, nearest to the seed
        /// first, up to MaxPieces (0: no limit). With a surface seed, pieces off its plane are left out.
        /// </summary>
        private static List<Piece> CollectConnected(Player player, Piece selected, Piece seed)
        {
            Candidate seedCandidate = Describe(seed);
            // The candidates are every piece except the seed and the ghost that the selected piece
            // may replace. This scan runs on every Refresh.
            List<Candidate> remaining = Object.FindObjectsByType<Piece>(FindObjectsSortMode.None)
                .Where(piece => piece != seed &&
                                !PieceUtils.IsPlacementGhost(player, piece) &&
                                ReplacementRegistry.CanReplace(piece, selected, out _))
                .Select(Describe)
                .ToList();

            // Candidates off the seed's plane are dropped. With normal (0,1,0) and a tolerance of
            // 0.1, a centre offset of (3,0.05,0) gives 0.05 and is kept, while (3,0.5,0) gives 0.5
            // and is dropped.
            if (PieceCompatibility.TryGetSurfaceNormal(seed, out Vector3 normal))
            {
                remaining.RemoveAll(candidate =>
                    Mathf.Abs(Vector3.Dot(candidate.Center - seedCandidate.Center, normal)) > ModConfig.BatchPlaneTolerance.Value);
            }

            int maxPieces = ModConfig.MaxBatchPieces.Value;
            List<Candidate> group = new List<Candidate>();
            List<Candidate> frontier = new List<Candidate>();
            // Each pass adds one piece and moves every remaining piece that touches it into the
            // frontier, so a piece enters the frontier at most once. The loop stops when the
            // frontier is empty or the group reaches maxPieces; otherwise the frontier piece
            // nearest the seed is added next. With maxPieces 3 the group ends at three pieces, and
            // with maxPieces 1 it holds only the seed. A value of 0 or below sets no limit.
            Candidate added = seedCandidate;
            while (true)
            {
                group.Add(added);
                // The loop runs backwards so that RemoveAt does not shift indexes still to be
                // visited.
                for (int index = remaining.Count - 1; index >= 0; index--)
                {
                    if (AreConnected(added, remaining[index]))
                    {
                        frontier.Add(remaining[index]);
                        remaining.RemoveAt(index);
                    }
                }

                if (frontier.Count == 0 || (maxPieces > 0 && group.Count >= maxPieces))
                {
                    break;
                }

                added = frontier.OrderBy(candidate => (candidate.Center - seedCandidate.Center).sqrMagnitude).First();
                frontier.Remove(added);
            }

            return group.Select(candidate => candidate.Piece).ToList();
        }

        private static Candidate Describe(Piece piece)
        {
            Vector3[] anchors = PieceCompatibility.GetWorldSnapPoints(piece);
            return new Candidate
            {
                Piece = piece,
                Anchors = anchors,
                Center = anchors.Length > 0 ? ReplacementAlignment.Average(anchors) : piece.transform.position,
                IsSurface = PieceCompatibility.TryGetSurfaceNormal(piece, out _)
            };
        }

        /// <summary>
        /// Pieces connect where their world snap points meet within ConnectionTolerance: surfaces
        /// must share an edge (two points) unless IncludeDiagonalConnections; beams meet at an end.
        /// </summary>
        private static bool AreConnected(Candidate first, Candidate second)
        {
            // The tolerance is floored so that a zero or negative setting still joins coincident
            // points.
            float tolerance = Mathf.Max(0.001f, ModConfig.BatchConnectionTolerance.Value);
            // The count is over the first piece's points. Two of its points near one single point
            // of the other piece both count.
            int shared = first.Anchors.Count(point =>
                second.Anchors.Any(other => (point - other).sqrMagnitude <= tolerance * tolerance));
            // If either piece is a surface, two shared points are needed. Two floor tiles that
            // touch only at a corner share one point, so they do not connect unless diagonal
            // connections are enabled.
            bool needsEdge = (first.IsSurface || second.IsSurface) && !ModConfig.IncludeDiagonalConnections.Value;
            return shared >= (needsEdge ? 2 : 1);
        }

        /// <summary>
        /// The prefab name is compared ignoring case, and the ghost is left out.
        /// </summary>
        private static int CountPlacedAt(Player player, string prefab, Vector3 position, Quaternion rotation)
        {
            return Object.FindObjectsByType<Piece>(FindObjectsSortMode.None).Count(piece =>
                !PieceUtils.IsPlacementGhost(player, piece) &&
                string.Equals(PieceUtils.PrefabName(piece), prefab, StringComparison.OrdinalIgnoreCase) &&
                ReplacementRuntime.TransformMatches(piece.transform, position, rotation));
        }

        private static Dictionary<string, int> TotalCost(Piece selected, int count)
        {
            Dictionary<string, int> totals = new Dictionary<string, int>();
            // Requirements with no item are skipped. The same item listed twice is summed, so Wood
            // 2 plus Wood 1 for five pieces gives Wood 15.
            foreach (Piece.Requirement requirement in selected.m_resources.Where(requirement => requirement.m_resItem))
            {
                string item = requirement.m_resItem.m_itemData.m_shared.m_name;
                totals[item] = (totals.TryGetValue(item, out int total) ? total : 0) + requirement.m_amount * count;
            }

            return totals;
        }

        private static string DescribeMissing(Player player, Piece selected, int count)
        {
            if (player.PlacementCostDisabled)
            {
                return string.Empty;
            }

            // Only shortfalls are listed, for example "Wood 3, Stone 1". The result is empty when
            // building is free or when nothing is short.
            return string.Join(", ", TotalCost(selected, count)
                .Select(cost => (Item: cost.Key, Missing: cost.Value - player.GetInventory().CountItems(cost.Key)))
                .Where(cost => cost.Missing > 0)
                .Select(cost => $"{cost.Item} {cost.Missing}"));
        }

        /// <summary>The piece count, the total cost and what is missing, shown when it changes.</summary>
        private static void ShowHud(Player player, Piece selected, int count)
        {
            if (!ModConfig.ShowBatchHud.Value)
            {
                return;
            }

            string cost = string.Join(", ", TotalCost(selected, count).Select(total => $"{total.Key} {total.Value}"));
            string missing = DescribeMissing(player, selected, count);
            // This produces text such as "Replace 5 piece(s); cost: Wood 10; missing: Wood 3". A
            // piece with no requirements shows "cost: none".
            string text = $"Replace {count} piece(s); cost: {(cost.Length > 0 ? cost : "none")}" +
                          (missing.Length > 0 ? $"; missing: {missing}" : string.Empty);
            if (text != _hudText)
            {
                _hudText = text;
                player.Message(MessageHud.MessageType.TopLeft, text);
            }
        }
    }
}
