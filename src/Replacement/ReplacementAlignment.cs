using UnityEngine;

namespace Galtezo.PieceReplacer.Replacement;

// Computes the replacement pivot from connection anchors instead of naively reusing
// the source pivot with the target rotation, so the anchor centres of both pieces coincide.
internal static class ReplacementAlignment
{
    /// <summary>
    /// World units; a larger correction is treated as a mismatch and the source pivot is used
    /// instead.
    /// </summary>
    private const float MaximumReasonablePivotCorrection = 10f;

    internal static Vector3 GetAlignedPosition(
        Piece sourcePiece,
        Piece replacementPiece,
        Quaternion replacementRotation,
        out Vector3 correction)
    {
        correction = Vector3.zero;
        if (!sourcePiece || !replacementPiece)
        {
            return sourcePiece ? sourcePiece.transform.position : Vector3.zero;
        }

        Vector3 sourcePosition = sourcePiece.transform.position;
        Vector3[] sourceAnchors = PieceCompatibility.GetWorldSnapPoints(sourcePiece);
        Vector3[] replacementAnchors = PieceCompatibility.GetLocalSnapPoints(replacementPiece);

        if (sourceAnchors.Length == 0 || replacementAnchors.Length == 0)
        {
            return sourcePosition;
        }

        // Align the anchor centres rather than insisting on matching pivot-local coordinates,
        // since variants may place their pivot differently while exposing the same anchors.
        Vector3 sourceCenter = Average(sourceAnchors);
        Vector3 replacementCenter = Average(replacementAnchors);

        // The replacement's local anchor centre is rotated with the new rotation, and the pivot is
        // placed so this centre lands on the source's world centre. Example: a source centre of
        // (5,1,0) and a rotated local centre of (1,0,0) give a pivot of (4,1,0).
        Vector3 aligned = sourceCenter - (replacementRotation * replacementCenter);
        if (!IsFinite(aligned))
        {
            return sourcePosition;
        }

        correction = aligned - sourcePosition;

        // A legitimately aligned variant should move only by a small pivot delta. A very large
        // delta falls back to the source pivot instead of making the replacement fail.
        if (correction.magnitude > MaximumReasonablePivotCorrection)
        {
            correction = Vector3.zero;
            return sourcePosition;
        }

        return aligned;
    }

    internal static Vector3 Average(Vector3[] points)
    {
        Vector3 result = Vector3.zero;
        for (int i = 0; i < points.Length; i++)
        {
            result += points[i];
        }

        // Callers ensure the array is non-empty, so there is no division by zero.
        return result / points.Length;
    }

    private static bool IsFinite(Vector3 value)
    {
        return !float.IsNaN(value.x) && !float.IsInfinity(value.x) &&
               !float.IsNaN(value.y) && !float.IsInfinity(value.y) &&
               !float.IsNaN(value.z) && !float.IsInfinity(value.z);
    }
}
