using System;
using UnityEngine;

namespace Galtezo.PieceReplacer.Utils
{
    internal static class PieceUtils
    {
        private const string CloneSuffix = "(Clone)";

        /// <summary>
        /// The prefab's name for a prefab, a placed instance or the ghost: instances carry the
        /// engine's "(Clone)" behind the prefab's name.
        /// </summary>
        internal static string PrefabName(Piece piece)
        {
            if (!piece)
            {
                return string.Empty;
            }

            string name = piece.gameObject.name;
            while (name.EndsWith(CloneSuffix, StringComparison.Ordinal))
            {
                name = name.Substring(0, name.Length - CloneSuffix.Length);
            }

            return name.Trim();
        }

        internal static bool IsPlacementGhost(Player player, Piece piece)
        {
            GameObject? ghost = PlayerPrivateAccess.GetPlacementGhost(player);
            return ghost != null && piece != null && piece.gameObject == ghost;
        }
    }
}
