using Galtezo.PieceReplacer.Config;
using UnityEngine;

namespace Galtezo.PieceReplacer.Utils
{
    internal static class VanillaAccess
    {
        /// <summary>
        /// With RequireRemovalPermission, the game's own removal restrictions: the piece can be
        /// removed, stands in no no-build location and in no ward that this player may not use.
        /// </summary>
        internal static bool CanRemoveForReplacement(Player player, Piece piece, out string reason)
        {
            reason = string.Empty;
            if (!ModConfig.RequireRemovalPermission.Value)
            {
                return true;
            }

            Vector3 position = piece.transform.position;
            if (!piece.m_canBeRemoved)
            {
                reason = "This piece can't be removed.";
            }
            else if (Location.IsInsideNoBuildLocation(position))
            {
                reason = "You can't build or remove here.";
            }
            else if (!PrivateArea.CheckAccess(position, 0f, true, false))
            {
                reason = "A ward protects this area.";
            }

            return reason.Length == 0;
        }

        internal static void ShowCenterMessage(Player player, string text)
        {
            if (player)
            {
                player.Message(MessageHud.MessageType.Center, text);
            }
        }
    }
}
