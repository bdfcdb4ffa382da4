/*
 * Replaces one placed building piece with another in three phases that share static state. Refresh
 * rebuilds the aimed, compatible target into Current on every placement update. BeginCommit copies
 * that target and the placement ghost's transform into the pending fields. CompleteCommit
 * snapshots and clears those fields and, if placement succeeded, starts a coroutine on the player.
 * That coroutine finds the newly spawned piece by prefab and transform, checks that it stands with
 * the old piece's colliders off, then removes the old piece and waits for it to vanish, rolling
 * back if it does not. Only one verification runs at a time, tracked by a flag that is cleared
 * when the coroutine ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Galtezo.PieceReplacer.Config;
using Galtezo.PieceReplacer.Utils;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Galtezo.PieceReplacer.Replacement
{
    internal static class ReplacementRuntime
    {
        /// <summary>
        /// Holds the candidate for the current frame. Refresh rebuilds it whole, and ClearCurrent
        /// drops it whenever the modifier is released or the aim no longer yields a compatible
        /// pair.
        /// </summary>
        internal sealed class State
        {
            internal Player Player;
            internal Piece SelectedPiece;
            internal Piece TargetPiece;
            internal string SelectedPrefab = string.Empty;
            internal string TargetPrefab = string.Empty;
            internal string GroupName = string.Empty;
            internal int UpdatedFrame;
        }

        /// <summary>
        /// A copy of the pending fields taken by CompleteCommit, so the coroutine keeps its data
        /// after ClearPending resets the static fields and a later BeginCommit fills them again.
        /// </summary>
        private sealed class CommitSnapshot
        {
            internal Player Player;
            internal Piece OldPiece;
            internal string OldPrefab = string.Empty;
            internal string NewPrefab = string.Empty;
            internal Vector3 Position;
            internal Quaternion Rotation;
            /// <summary>
            /// Instance IDs of pieces of the new prefab that already sat at the captured transform
            /// before placement. Verification skips them, so a pre-existing duplicate is never
            /// taken for the new piece.
            /// </summary>
            internal HashSet<int> ExistingMatchingInstances = new HashSet<int>();
        }

        /// <summary>
        /// These are the match tolerances for TransformMatches. A piece 0.15 units from the
        /// captured position and turned 3 degrees matches; one 0.25 units away, or turned 6
        /// degrees, does not.
        /// </summary>
        private const float VerificationPositionTolerance = 0.20F;
        private const float VerificationRotationToleranceDegrees = 5F;
        /// <summary>
        /// Each attempt waits one frame before searching, so the new piece is looked for on the
        /// four frames after CompleteCommit.
        /// </summary>
        private const int VerificationAttempts = 4;
        private const float RemovalVerificationSeconds = 5F;
        /// <summary>
        /// The windows below are measured in real seconds, not frames. At 60 frames per second,
        /// 0.10 s is about six frames and 0.05 s about three.
        /// </summary>
        private const float PlacementStabilizationSeconds = 0.10F;
        private const float SupportIsolationSeconds = 0.05F;
        private const float PostRemovalVerificationSeconds = 0.05F;

        /// <summary>
        /// Looked up once with public and non-public instance flags. A null result makes
        /// TryRefreshSupport do nothing.
        /// </summary>
        private static readonly MethodInfo WearNTearUpdateSupportMethod =
            typeof(WearNTear).GetMethod(
                "UpdateSupport",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>
        /// Built by Refresh and null whenever there is no valid candidate.
        /// </summary>
        private static State _current;
        /// <summary>
        /// The pending fields are written by BeginCommit, read by TryGetPendingPlacementTransform
        /// and CompleteCommit, and reset by ClearPending.
        /// </summary>
        private static Piece _pendingRemoval;
        private static Player _pendingPlayer;
        private static string _pendingSelectedPrefab = string.Empty;
        private static string _pendingTargetPrefab = string.Empty;
        private static Vector3 _pendingPlacementPosition;
        private static Quaternion _pendingPlacementRotation;
        private static bool _hasPendingPlacementTransform;
        /// <summary>
        /// ClearPending empties this set in place, while BeginCommit replaces it with a new set.
        /// </summary>
        private static HashSet<int> _pendingExistingMatchingInstances = new HashSet<int>();
        /// <summary>
        /// Set by CompleteCommit before starting the coroutine; _verificationPlayer records whose
        /// coroutine holds it.
        /// </summary>
        private static bool _verificationInProgress;
        private static Player _verificationPlayer;

        internal static State Current => _current;

        /// <summary>
        /// Every early exit clears Current, so IsCompatibleFor stays false until a later call finds
        /// a target again.
        /// </summary>
        internal static void Refresh(Player player)
        {
            if (!ModConfig.IsModifierHeld() || player != Player.m_localPlayer)
            {
                ClearCurrent();
                return;
            }

            Piece selected = player.GetSelectedPiece();
            // With no selection, or with a repair selection, there is nothing to replace with.
            if (selected == null || selected.m_repairPiece)
            {
                ClearCurrent();
                return;
            }

            // Only pieces that the selection can replace are accepted by the predicate handed to
            // the targeting search.
            Piece target = PieceTargeting.FindAimedPiece(
                player,
                candidate => ReplacementRegistry.CanReplace(candidate, selected, out _));

            if (target == null)
            {
                ClearCurrent();
                return;
            }

            string selectedPrefab = PieceUtils.PrefabName(selected);
            string targetPrefab = PieceUtils.PrefabName(target);
            // Asked again on the chosen target to obtain the group name that the predicate above
            // discards.
            if (!ReplacementRegistry.CanReplace(target, selected, out string groupName))
            {
                ClearCurrent();
                return;
            }

            _current = new State
            {
                Player = player,
                SelectedPiece = selected,
                TargetPiece = target,
                SelectedPrefab = selectedPrefab,
                TargetPrefab = targetPrefab,
                GroupName = groupName ?? string.Empty,
                UpdatedFrame = Time.frameCount
            };

            if (ModConfig.DebugLogging.Value)
            {
                PieceReplacerPlugin.Log.LogDebug(
                    $"Replace candidate: {targetPrefab} -> {selectedPrefab} [{groupName}]");
            }
        }

        /// <summary>
        /// Unity's implicit bool on the two pieces makes a destroyed target or selection count as
        /// incompatible, even while Current still holds it.
        /// </summary>
        internal static bool IsCompatibleFor(Player player)
        {
            return _current != null &&
                   _current.Player == player &&
                   _current.TargetPiece &&
                   _current.SelectedPiece;
        }

        /// <summary>
        /// Prefab names compare exactly here, case included.
        /// </summary>
        internal static bool MatchesPlacement(Player player, Piece placementPiece)
        {
            return IsCompatibleFor(player) &&
                   _current != null &&
                   PieceUtils.PrefabName(placementPiece) == _current.SelectedPrefab;
        }

        /// <summary>
        /// Verifies the vanilla placement path but intentionally does not remove the target.
        /// This prevents accidental demolition when vanilla placement fails for any reason.
        /// </summary>
        internal static bool BeginCommit(Player player, Piece placementPiece)
        {
            // Only one verification may run at a time; the pending fields would otherwise be
            // overwritten while a coroutine still relies on them. One whose player was destroyed
            // was stopped with it, and Unity runs no finally for a stopped coroutine.
            if (_verificationInProgress && _verificationPlayer)
            {
                if (ModConfig.DebugLogging.Value)
                {
                    PieceReplacerPlugin.Log.LogWarning(
                        "Replacement commit ignored because the previous placement is still being verified.");
                }

                return false;
            }

            if (!MatchesPlacement(player, placementPiece) || _current == null)
            {
                return false;
            }

            Piece oldPiece = _current.TargetPiece;
            // Permission to remove the target is checked before anything is recorded, so a refusal
            // shows its reason and leaves the pending fields untouched.
            if (!VanillaAccess.CanRemoveForReplacement(player, oldPiece, out string removalReason))
            {
                VanillaAccess.ShowCenterMessage(player, removalReason);
                return false;
            }

            GameObject placementGhost = PlayerPrivateAccess.GetPlacementGhost(player);
            // The ghost's transform is what the placed piece is matched against later, so without
            // an active ghost there is nothing to match.
            if (placementGhost == null || !placementGhost.activeInHierarchy)
            {
                if (ModConfig.DebugLogging.Value)
                {
                    PieceReplacerPlugin.Log.LogWarning(
                        "Replacement commit aborted because the placement ghost is missing/inactive.");
                }

                return false;
            }

            _pendingPlacementPosition = placementGhost.transform.position;
            _pendingPlacementRotation = placementGhost.transform.rotation;
            _hasPendingPlacementTransform = true;
            _pendingSelectedPrefab = _current.SelectedPrefab;
            _pendingTargetPrefab = _current.TargetPrefab;
            _pendingPlayer = player;
            _pendingRemoval = oldPiece;
            // Captured before placement so that the new instance can be told apart from identical
            // pieces already at that spot.
            _pendingExistingMatchingInstances = CaptureExistingMatchingInstances(
                player,
                _pendingSelectedPrefab,
                _pendingPlacementPosition,
                _pendingPlacementRotation,
                oldPiece);

            if (ModConfig.DebugLogging.Value)
            {
                Vector3 euler = _pendingPlacementRotation.eulerAngles;
                PieceReplacerPlugin.Log.LogDebug(
                    $"Replacement commit begin: target='{_pendingTargetPrefab}', replacement='{_pendingSelectedPrefab}', " +
                    $"pos={_pendingPlacementPosition:F3}, rot=({euler.x:F2},{euler.y:F2},{euler.z:F2}), " +
                    $"preexistingMatches={_pendingExistingMatchingInstances.Count}.");
            }

            return true;
        }

        /// <summary>
        /// Returns the captured ghost transform only to the player who began the commit, and only
        /// for a piece of the pending prefab. Otherwise it outputs a zero position and identity
        /// rotation.
        /// </summary>
        internal static bool TryGetPendingPlacementTransform(
            Player player,
            Piece placementPiece,
            out Vector3 position,
            out Quaternion rotation)
        {
            position = default;
            rotation = Quaternion.identity;

            if (!_hasPendingPlacementTransform ||
                _pendingPlayer != player ||
                placementPiece == null ||
                string.IsNullOrEmpty(_pendingSelectedPrefab))
            {
                return false;
            }

            if (PieceUtils.PrefabName(placementPiece) != _pendingSelectedPrefab)
            {
                return false;
            }

            position = _pendingPlacementPosition;
            rotation = _pendingPlacementRotation;
            return true;
        }

        /// <summary>
        /// Finalizes the pending commit.
        /// The target remains in the world until a new instance is actually found.
        /// </summary>
        internal static void CompleteCommit(Player player, bool placementSucceeded)
        {
            Piece oldPiece = _pendingRemoval;
            // Both values are read before ClearPending wipes the pending fields.
            bool belongsToPlayer = _pendingPlayer == player;
            // The set is copied because ClearPending clears the shared set in place, which would
            // otherwise empty the snapshot's set too.
            var snapshot = new CommitSnapshot
            {
                Player = player,
                OldPiece = oldPiece,
                OldPrefab = _pendingTargetPrefab,
                NewPrefab = _pendingSelectedPrefab,
                Position = _pendingPlacementPosition,
                Rotation = _pendingPlacementRotation,
                ExistingMatchingInstances = new HashSet<int>(_pendingExistingMatchingInstances)
            };

            if (ModConfig.DebugLogging.Value)
            {
                PieceReplacerPlugin.Log.LogDebug(
                    $"Replacement TryPlacePiece result: success={placementSucceeded}, " +
                    $"pendingPlayer={belongsToPlayer}, oldPiece={(oldPiece ? PieceUtils.PrefabName(oldPiece) : "<missing>")}, " +
                    $"replacement='{snapshot.NewPrefab}'.");
            }

            ClearPending();

            // Unity's null check also covers a target destroyed since BeginCommit. In each of
            // these cases no verification starts and the target is left alone.
            if (!placementSucceeded || !belongsToPlayer || oldPiece == null || string.IsNullOrEmpty(snapshot.NewPrefab))
            {
                return;
            }

            // From here until the coroutine ends, BeginCommit refuses new commits.
            _verificationInProgress = true;
            _verificationPlayer = player;
            player.StartCoroutine(VerifyPlacementThenRemove(snapshot));
        }

        /// <summary>
        /// Drops the pending fields without touching Current.
        /// </summary>
        internal static void CancelCommit()
        {
            ClearPending();
        }

        /// <summary>
        /// Resets both the candidate and the pending commit. A running verification keeps its own
        /// snapshot and is not stopped.
        /// </summary>
        internal static void Clear()
        {
            ClearCurrent();
            ClearPending();
        }

        /// <summary>
        /// Removal of the original is requested only after the new piece has been found, has
        /// persisted through the stabilization window, and has survived with the original's
        /// colliders disabled. Every check reads the snapshot rather than the static fields.
        /// </summary>
        private static IEnumerator VerifyPlacementThenRemove(CommitSnapshot snapshot)
        {
            Piece placedPiece = null;

            try
            {
                for (int attempt = 1; attempt <= VerificationAttempts; attempt++)
                {
                    // Yielding first gives the spawn at least one frame to appear before the first
                    // search.
                    yield return null;
                    placedPiece = FindPlacedReplacement(snapshot);
                    if (placedPiece != null)
                    {
                        if (ModConfig.DebugLogging.Value)
                        {
                            Vector3 placedEuler = placedPiece.transform.rotation.eulerAngles;
                            PieceReplacerPlugin.Log.LogDebug(
                                $"Replacement spawn verification succeeded on attempt {attempt}: " +
                                $"instance={placedPiece.GetInstanceID()}, prefab='{PieceUtils.PrefabName(placedPiece)}', " +
                                $"pos={placedPiece.transform.position:F3}, rot=({placedEuler.x:F2},{placedEuler.y:F2},{placedEuler.z:F2}).");
                        }

                        break;
                    }

                    if (ModConfig.DebugLogging.Value)
                    {
                        PieceReplacerPlugin.Log.LogDebug(
                            $"Replacement spawn verification attempt {attempt}/{VerificationAttempts} found no new " +
                            $"'{snapshot.NewPrefab}' instance at the captured transform.");
                    }
                }

                if (placedPiece != null)
                {
                    // realtimeSinceStartup keeps the window in wall-clock time regardless of time
                    // scale. The piece must pass IsValidPlacedReplacement on every frame of the
                    // window.
                    float stableUntil = Time.realtimeSinceStartup + PlacementStabilizationSeconds;
                    while (Time.realtimeSinceStartup < stableUntil)
                    {
                        yield return null;
                        if (!IsValidPlacedReplacement(snapshot, placedPiece))
                        {
                            PieceReplacerPlugin.Log.LogWarning(
                                $"Replacement instance '{snapshot.NewPrefab}' disappeared during the network stabilization window. Original '{snapshot.OldPrefab}' was kept.");
                            // Clearing placedPiece routes this case into the shared failure report
                            // below.
                            placedPiece = null;
                            break;
                        }
                    }
                }

                if (placedPiece == null)
                {
                    PieceReplacerPlugin.Log.LogWarning(
                        $"Replacement aborted safely: vanilla reported placement success for '{snapshot.NewPrefab}', but no matching placed instance could be verified. Original '{snapshot.OldPrefab}' was kept.");
                    VanillaAccess.ShowCenterMessage(snapshot.Player, "Replacement failed; original piece was kept.");
                    yield break;
                }

                // The original was destroyed elsewhere after the new piece was verified, so there
                // is nothing left to remove and the new piece stays.
                if (snapshot.OldPiece == null)
                {
                    PieceReplacerPlugin.Log.LogWarning(
                        $"Replacement '{snapshot.NewPrefab}' was verified, but original '{snapshot.OldPrefab}' disappeared before removal.");
                    ClearCurrent();
                    yield break;
                }

                // Without WearNTear there is no Remove to call, so both pieces stay.
                WearNTear oldWearNTear = snapshot.OldPiece.GetComponent<WearNTear>();
                if (oldWearNTear == null)
                {
                    PieceReplacerPlugin.Log.LogWarning(
                        $"Replacement '{snapshot.NewPrefab}' was verified but old piece '{snapshot.OldPrefab}' no longer has WearNTear; old piece was not removed.");
                    yield break;
                }

                // Turning off the old structure's child colliders before removal lets us prove that the
                // replacement stands on its own before the original disappears.
                Collider[] oldColliders = snapshot.OldPiece.GetComponentsInChildren<Collider>(true);
                // Earlier enabled states are kept per index so RestoreColliders re-enables only
                // the colliders that were on. Passing true includes colliders on inactive
                // children.
                bool[] oldColliderStates = new bool[oldColliders.Length];
                for (int index = 0; index < oldColliders.Length; index++)
                {
                    Collider collider = oldColliders[index];
                    oldColliderStates[index] = collider != null && collider.enabled;
                    if (collider != null && collider.enabled)
                    {
                        collider.enabled = false;
                    }
                }

                WearNTear replacementWearNTear = placedPiece.GetComponent<WearNTear>();
                // During this window the new piece's support is recalculated each frame while the
                // original's colliders are off. If the piece stops passing the check, the
                // colliders are restored and the original stays.
                float isolationUntil = Time.realtimeSinceStartup + SupportIsolationSeconds;
                while (Time.realtimeSinceStartup < isolationUntil)
                {
                    TryRefreshSupport(replacementWearNTear);
                    yield return null;
                    if (!IsValidPlacedReplacement(snapshot, placedPiece))
                    {
                        RestoreColliders(oldColliders, oldColliderStates);
                        PieceReplacerPlugin.Log.LogWarning(
                            $"Replacement aborted safely: '{snapshot.NewPrefab}' did not survive without support from the original '{snapshot.OldPrefab}'. Original piece was kept.");
                        VanillaAccess.ShowCenterMessage(snapshot.Player, "Replacement failed stability check; original piece was kept.");
                        ClearCurrent();
                        yield break;
                    }
                }

                // The same flag is passed to both Remove calls below.
                bool blockDrop = snapshot.Player.PlacementCostDisabled;

                oldWearNTear.Remove(blockDrop);

                bool oldRemoved = false;
                // Removal may finish on a later frame, or a network round trip later for a piece
                // another client owns, so this polls for up to 5 s of real time at any frame rate;
                // Unity's overloaded null check turns true once the object is destroyed.
                float removalUntil = Time.realtimeSinceStartup + RemovalVerificationSeconds;
                while (Time.realtimeSinceStartup < removalUntil)
                {
                    yield return null;
                    if (snapshot.OldPiece == null)
                    {
                        oldRemoved = true;
                        break;
                    }
                }

                // After five real seconds without the original vanishing, its colliders are
                // restored to their earlier states.
                if (!oldRemoved)
                {
                    RestoreColliders(oldColliders, oldColliderStates);
                    PieceReplacerPlugin.Log.LogWarning(
                        $"Replacement rollback: new '{snapshot.NewPrefab}' was placed, but original '{snapshot.OldPrefab}' did not disappear after its removal request.");

                    // Never leave both structures behind when removal failed.
                    if (placedPiece != null)
                    {
                        WearNTear newWearNTear = placedPiece.GetComponent<WearNTear>();
                        if (newWearNTear != null)
                        {
                            newWearNTear.Remove(blockDrop);
                        }
                    }

                    VanillaAccess.ShowCenterMessage(snapshot.Player, "Replacement failed; original piece was kept.");
                    ClearCurrent();
                    yield break;
                }

                // Support is recalculated once right after removal and again on every frame of the
                // short window below.
                TryRefreshSupport(replacementWearNTear);
                float postRemovalUntil = Time.realtimeSinceStartup + PostRemovalVerificationSeconds;
                while (Time.realtimeSinceStartup < postRemovalUntil)
                {
                    yield return null;
                    TryRefreshSupport(replacementWearNTear);
                    // Failing here means the original is already gone, so this is logged as an
                    // error with no rollback.
                    if (!IsValidPlacedReplacement(snapshot, placedPiece))
                    {
                        PieceReplacerPlugin.Log.LogError(
                            $"Replacement '{snapshot.NewPrefab}' disappeared after original '{snapshot.OldPrefab}' was removed. This indicates an external/networked destruction after commit.");
                        VanillaAccess.ShowCenterMessage(snapshot.Player, "Replacement vanished after server commit; see log.");
                        ClearCurrent();
                        yield break;
                    }
                }

                if (ModConfig.DebugLogging.Value)
                {
                    PieceReplacerPlugin.Log.LogInfo(
                        $"Replaced '{snapshot.OldPrefab}' with verified '{snapshot.NewPrefab}' (instance={placedPiece.GetInstanceID()}).");
                }

                // The colliders are not restored on success because they were destroyed with the
                // original.
                ClearCurrent();
            }
            finally
            {
                // Cleared in finally so that an early yield break never leaves BeginCommit
                // rejecting every later commit.
                _verificationInProgress = false;
            }
        }

        /// <summary>
        /// Scans every active Piece once, skipping the old piece and this player's ghost, and
        /// compares prefab names ignoring case.
        /// </summary>
        private static HashSet<int> CaptureExistingMatchingInstances(
            Player player,
            string prefabName,
            Vector3 position,
            Quaternion rotation,
            Piece oldPiece)
        {
            var result = new HashSet<int>();
            Piece[] pieces = Object.FindObjectsByType<Piece>(FindObjectsSortMode.None);

            foreach (Piece piece in pieces)
            {
                if (piece == null || piece == oldPiece || PieceUtils.IsPlacementGhost(player, piece))
                {
                    continue;
                }

                if (!string.Equals(PieceUtils.PrefabName(piece), prefabName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (TransformMatches(piece.transform, position, rotation))
                {
                    result.Add(piece.GetInstanceID());
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first piece in the unsorted result that passes IsValidPlacedReplacement, or
        /// null if none does.
        /// </summary>
        private static Piece FindPlacedReplacement(CommitSnapshot snapshot)
        {
            Piece[] pieces = Object.FindObjectsByType<Piece>(FindObjectsSortMode.None);

            foreach (Piece piece in pieces)
            {
                if (piece == null || piece == snapshot.OldPiece || PieceUtils.IsPlacementGhost(snapshot.Player, piece))
                {
                    continue;
                }

                if (snapshot.ExistingMatchingInstances.Contains(piece.GetInstanceID()))
                {
                    continue;
                }

                if (IsValidPlacedReplacement(snapshot, piece))
                {
                    return piece;
                }
            }

            return null;
        }

        /// <summary>
        /// A valid replacement is a live, non-ghost piece other than the original. It must be of
        /// the new prefab (ignoring case), not recorded before placement, and within the transform
        /// tolerances of the captured ghost.
        /// </summary>
        private static bool IsValidPlacedReplacement(CommitSnapshot snapshot, Piece piece)
        {
            if (piece == null ||
                piece == snapshot.OldPiece ||
                PieceUtils.IsPlacementGhost(snapshot.Player, piece))
            {
                return false;
            }

            if (!string.Equals(
                    PieceUtils.PrefabName(piece),
                    snapshot.NewPrefab,
                    StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (snapshot.ExistingMatchingInstances.Contains(piece.GetInstanceID()))
            {
                return false;
            }

            return TransformMatches(piece.transform, snapshot.Position, snapshot.Rotation);
        }

        /// <summary>
        /// Both limits are inclusive: a distance of exactly 0.20 or an angle of exactly 5 degrees
        /// still matches.
        /// </summary>
        internal static bool TransformMatches(Transform transform, Vector3 position, Quaternion rotation)
        {
            return Vector3.Distance(transform.position, position) <= VerificationPositionTolerance &&
                   Quaternion.Angle(transform.rotation, rotation) <= VerificationRotationToleranceDegrees;
        }

        /// <summary>
        /// UpdateSupport is invoked with no arguments. Any exception from the call is caught and
        /// logged only when debug logging is on.
        /// </summary>
        private static void TryRefreshSupport(WearNTear wearNTear)
        {
            if (wearNTear == null || WearNTearUpdateSupportMethod == null)
            {
                return;
            }

            try
            {
                WearNTearUpdateSupportMethod.Invoke(wearNTear, null);
            }
            catch (Exception ex)
            {
                if (ModConfig.DebugLogging.Value)
                {
                    PieceReplacerPlugin.Log.LogWarning($"WearNTear.UpdateSupport refresh failed: {ex.Message}");
                }
            }
        }

        private static void RestoreColliders(Collider[] colliders, bool[] states)
        {
            // Taking the shorter length keeps the loop inside both arrays. Entries that Unity
            // reports as null, because the collider has since been destroyed, are skipped.
            int count = Math.Min(colliders.Length, states.Length);
            for (int index = 0; index < count; index++)
            {
                Collider collider = colliders[index];
                if (collider != null)
                {
                    collider.enabled = states[index];
                }
            }
        }

        private static void ClearPending()
        {
            _pendingRemoval = null;
            _pendingPlayer = null;
            _pendingSelectedPrefab = string.Empty;
            _pendingTargetPrefab = string.Empty;
            _pendingPlacementPosition = default;
            _pendingPlacementRotation = Quaternion.identity;
            // Cleared in place rather than replaced, which is why CompleteCommit copies it first.
            _pendingExistingMatchingInstances.Clear();
            _hasPendingPlacementTransform = false;
        }

        private static void ClearCurrent()
        {
            // Only the candidate is dropped; the pending fields and the verification flag are
            // untouched.
            _current = null;
        }
    }
}
