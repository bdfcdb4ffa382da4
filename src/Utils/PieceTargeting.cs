using System;
using System.Linq;
using UnityEngine;

namespace Galtezo.PieceReplacer.Utils
{
    internal static class PieceTargeting
    {
        /// <summary>
        /// The first piece along the game camera's forward ray within the player's placement reach,
        /// if the filter accepts it. The ghost is skipped; anything else that is not a piece ends
        /// the aim.
        /// </summary>
        internal static Piece? FindAimedPiece(Player player, Func<Piece, bool> filter)
        {
            GameCamera camera = GameCamera.instance;
            if (!player || !camera)
            {
                return null;
            }

            RaycastHit[] hits = Physics.RaycastAll(camera.transform.position, camera.transform.forward, player.m_maxPlaceDistance);
            foreach (RaycastHit hit in hits.OrderBy(hit => hit.distance))
            {
                Piece piece = hit.collider.GetComponentInParent<Piece>();
                if (piece != null && PieceUtils.IsPlacementGhost(player, piece))
                {
                    continue;
                }

                return piece != null && filter(piece) ? piece : null;
            }

            return null;
        }
    }
}
