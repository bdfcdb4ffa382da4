/*
 * Exercise single replacement: each test places a floor or block with World scripts, holds
 * LeftAlt, aims and clicks, then checks the resulting pieces, inventory, item drops and messages.
 * The cases cover alignment by snap points, free building, incompatible targets, a failed
 * stability check, an original removed late, the Enabled switch, removal rights, and the config
 * file's defaults and groups. One test patches WearNTear.Remove with Harmony and unpatches it in a
 * finally block.
 */
using System.IO;
using System.Linq;
using Galtezo.PieceReplacer.Config;
using Galtezo.PieceReplacer.Replacement;
using Galtezo.PieceReplacer.Utils;
using HarmonyLib;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace PieceReplacer.Tests
{
    public class SingleReplacementTests
    {
        /// <summary>
        /// The 30 frames after the click give the replacement time to finish before the asserts
        /// run.
        /// </summary>
        private const string ReplaceTileAtOrigin =
            "hold LeftAlt\naim 1 3 -1 1 0 1\nframes 1\nclick\nframes 30";

        [Fact]
        public void ReplacesTheAimedPieceInItsPlaceAndPaysForOne()
        {
            using World world = new World();
            world.Run(World.Floors + "\nplace wood_floor 1 0 1\ngive Wood 5\ngive Ashwood 5");
            Vector3[] oldAnchors = PieceCompatibility.GetWorldSnapPoints(world.Pieces("wood_floor")[0]);

            world.Run(ReplaceTileAtOrigin);

            Assert.Empty(world.Pieces("wood_floor"));
            Piece placed = Assert.Single(world.Pieces("ashwood_floor_2x2"));
            Vector3[] newAnchors = PieceCompatibility.GetWorldSnapPoints(placed);
            // ashwood_floor_2x2 has its pivot at a corner, yet its world snap points match the old
            // tile's within 0.01, so placement follows the snap points and not the pivot.
            Assert.All(oldAnchors.Zip(newAnchors), pair => Assert.True(Vector3.Distance(pair.First, pair.Second) < 0.01f));
            // One ashwood tile costs Wood 1 and Ashwood 2, taken from 5 of each, which gives (4,
            // 3). The wood_floor's own cost, Wood 2, lands as one dropped stack.
            Assert.Equal((4, 3), (world.Count("Wood"), world.Count("Ashwood")));
            ItemDrop drop = Assert.Single(Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None));
            Assert.Equal(("Wood", 2), (drop.m_itemData.m_shared.m_name, drop.m_itemData.m_stack));
        }

        [Fact]
        public void FreeBuildingNeitherPaysNorDrops()
        {
            using World world = new World();
            world.Run(World.Floors + "\nplace wood_floor 1 0 1\nfree on");

            world.Run(ReplaceTileAtOrigin);

            Assert.Single(world.Pieces("ashwood_floor_2x2"));
            Assert.Empty(world.Pieces("wood_floor"));
            Assert.Empty(Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None));
        }

        [Fact]
        public void AnIncompatibleTargetHidesTheGhostAndPlacesNothing()
        {
            using World world = new World();
            world.Run(World.Floors + "\nprefab stone_block Building 1 1 1 Stone:2\nplace stone_block 1 0.5 1\ngive Wood 5\ngive Ashwood 5");

            world.Run("hold LeftAlt\naim 1 3 -1 1 0.5 1\nframes 2");
            // After two frames of aiming at the stone block, the ghost is hidden because the floor
            // can't replace it.
            Assert.False(PlayerPrivateAccess.GetPlacementGhost(world.Player)!.activeSelf);
            world.Run("click\nframes 30");

            Assert.Empty(world.Pieces("ashwood_floor_2x2"));
            Assert.Single(world.Pieces("stone_block"));
            Assert.Equal((5, 5), (world.Count("Wood"), world.Count("Ashwood")));
        }

        [Fact]
        public void AReplacementThatOnlyTheOriginalHeldIsUndoneAndTheOriginalKept()
        {
            using World world = new World();
            // At height 2 no other piece supports the tile, so its replacement fails the stability
            // check.
            world.Run(World.Floors + "\nplace wood_floor 1 2 1\ngive Wood 5\ngive Ashwood 5");

            world.Run("hold LeftAlt\naim 1 5 -1 1 2 1\nframes 1\nclick\nframes 30");

            Piece original = Assert.Single(world.Pieces("wood_floor"));
            Assert.True(original.GetComponent<BoxCollider>().enabled);
            Assert.Empty(world.Pieces("ashwood_floor_2x2"));
            Assert.Contains("Replacement failed stability check; original piece was kept.", world.Messages);
        }

        private static GameObject? s_removedLate;

        /// <summary>
        /// A Harmony prefix that returns false skips the original method, so WearNTear.Remove does
        /// nothing for the piece held in s_removedLate. The prefix is static for Harmony.
        /// </summary>
        private static bool RemoveUnlessLate(WearNTear __instance) => __instance.gameObject != s_removedLate;

        [Fact]
        public void AnOriginalRemovedLateOverTheNetworkLeavesTheReplacementStanding()
        {
            using World world = new World();
            world.Run(World.Floors + "\nplace wood_floor 1 0 1\nfree on");
            s_removedLate = world.Pieces("wood_floor")[0].gameObject;
            var harmony = new Harmony("piecereplacer.tests.late-removal");
            harmony.Patch(
                AccessTools.Method(typeof(WearNTear), nameof(WearNTear.Remove)),
                prefix: new HarmonyMethod(typeof(SingleReplacementTests), nameof(RemoveUnlessLate)));
            try
            {
                // The removal request takes effect 1.5 s after the click, as for a piece another client owns.
                world.Run(ReplaceTileAtOrigin + "\nframes 60");
                // The original is destroyed by hand only after the replacement has waited, and the
                // replacement must survive it.
                Object.Destroy(s_removedLate);
                world.Run("frames 30");
            }
            finally
            {
                // Unpatching in finally keeps the prefix out of later tests even if a run throws.
                harmony.UnpatchAll(harmony.Id);
            }

            Assert.Empty(world.Pieces("wood_floor"));
            Assert.Single(world.Pieces("ashwood_floor_2x2"));
        }

        [Fact]
        public void DisabledPlacesAsTheGameDoes()
        {
            using World world = new World();
            world.Run(World.Floors + "\nplace wood_floor 1 0 1\ngive Wood 5\ngive Ashwood 5");
            ModConfig.Enabled.Value = false;

            world.Run(ReplaceTileAtOrigin);

            Assert.Single(world.Pieces("wood_floor"));
            Piece placed = Assert.Single(world.Pieces("ashwood_floor_2x2"));
            // With Enabled off, the ashwood tile is added as an extra piece with y above 0.04 and
            // the wood tile is kept.
            Assert.True(placed.transform.position.y > 0.04f);
        }

        [Theory]
        [InlineData("ward 1 0 1 3", "A ward protects this area.")]
        [InlineData("nobuild 1 0 1 3", "You can't build or remove here.")]
        [InlineData("fixed", "This piece can't be removed.")]
        [InlineData("ward 1 0 1 3\npermission off", null)]
        public void RemovalPermissionKeepsWhatTheGameWouldNotLetThePlayerRemove(string restriction, string? reason)
        {
            using World world = new World();
            world.Run(World.Floors + "\nplace wood_floor 1 0 1\ngive Wood 5\ngive Ashwood 5");
            // Lines other than the two keywords run as World commands. Turning permission off with
            // a ward present lets the replacement go ahead, with no message expected.
            foreach (string line in restriction.Split('\n'))
            {
                if (line == "fixed")
                {
                    world.Pieces("wood_floor")[0].m_canBeRemoved = false;
                }
                else if (line == "permission off")
                {
                    ModConfig.RequireRemovalPermission.Value = false;
                }
                else
                {
                    world.Run(line);
                }
            }

            world.Run(ReplaceTileAtOrigin);

            // A reason means the original stays and nothing is placed; a null reason means one
            // replacement and no original.
            Assert.Equal(reason == null ? 0 : 1, world.Pieces("wood_floor").Length);
            Assert.Equal(reason == null ? 1 : 0, world.Pieces("ashwood_floor_2x2").Length);
            if (reason != null)
            {
                Assert.Contains(reason, world.Messages);
            }
        }

        [Fact]
        public void FirstStartWritesTheDefaultsAndGroupsEditedInTheFileApplyAfterTheNextStart()
        {
            using World world = new World();
            string settings = File.ReadAllText(world.ConfigFile);
            Assert.Contains("[Batch Replacement]", settings);
            Assert.Contains("MaxPieces = 250", settings);
            Assert.Contains("Groups = floor-2x2:wood_floor,ashwood_floor_2x2;floor-1x1:wood_floor_1x1,ashwood_floor_1x1", settings);
            const string Script =
                "prefab stone_block Building 1 1 1 Stone:2\nprefab bench Furniture 1 1 0.5 Wood:1\n" +
                "place stone_block 1 0.5 1\nselect bench\ngive Wood 1\nhold LeftAlt\naim 1 3 -1 1 0.5 1\nframes 1\nclick\nframes 30";
            // bench is Furniture and stone_block is Building, so before any group exists the bench
            // isn't placed.
            world.Run(Script);
            Assert.Empty(world.Pieces("bench"));

            File.WriteAllText(world.ConfigFile, settings.Replace("Groups = ", "Groups = seats:stone_block,bench;"));
            // Start builds a new Host that reads the edited file and leaves the world empty again,
            // so the script defines its prefabs anew. The seats group now lets bench replace
            // stone_block.
            world.Start();
            world.Run(Script);

            Assert.Empty(world.Pieces("stone_block"));
            Assert.Single(world.Pieces("bench"));
        }
    }
}
