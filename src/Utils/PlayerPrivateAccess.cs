/*
 * Reads the player's non-public m_placementGhost through a field reference built once. A null or
 * destroyed player gives null.
 */
using HarmonyLib;
using UnityEngine;

namespace Galtezo.PieceReplacer.Utils
{
    internal static class PlayerPrivateAccess
    {
        private static readonly AccessTools.FieldRef<Player, GameObject> PlacementGhost =
            AccessTools.FieldRefAccess<Player, GameObject>("m_placementGhost");

        internal static GameObject? GetPlacementGhost(Player player)
        {
            return player ? PlacementGhost(player) : null;
        }
    }
}
