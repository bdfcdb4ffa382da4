/*
 * Exercise batch replacement end to end: each test lays out pieces with World scripts, holds both
 * modifier keys, aims and clicks, then checks which pieces changed prefab, what the inventory
 * holds and which messages were shown. The cases vary how the connected group forms and what
 * limits it.
 */
using System.Linq;
using Galtezo.PieceReplacer.Config;
using Xunit;

namespace PieceReplacer.Tests
{
    public class BatchReplacementTests
    {
        /// <summary>
        /// Holding LeftShift as well as LeftAlt is what sets these runs apart from the single
        /// replacements, which hold LeftAlt alone; the one frame lets the HUD report before any
        /// click.
        /// </summary>
        private const string BatchAtOrigin = "hold LeftAlt\nhold LeftShift\naim 1 3 -1 1 0 1\nframes 1";

        [Fact]
        public void ReplacesTheConnectedCompatibleTilesAndTheHudShowsCountCostAndMissing()
        {
            using World world = new World();
            world.Run(World.Floors + "\nprefab stone_floor Misc 2 0.1 2 Stone:1");
            // The 2-wide tiles sit on a 2-unit grid and share edges, so the eight wood tiles form
            // one ring around the Misc stone tile, which must stay.
            foreach (int x in new[] { 1, 3, 5 })
            {
                foreach (int z in new[] { 1, 3, 5 })
                {
                    world.Run(x == 3 && z == 3 ? "place stone_floor 3 0 3" : $"place wood_floor {x} 0 {z}");
                }
            }

            // Eight ashwood tiles at Wood 1 and Ashwood 2 each cost Wood 8 and Ashwood 16. The
            // first frame reports all of it missing; once Wood 8 and Ashwood 10 are given, only
            // Ashwood 6 is short.
            world.Run(BatchAtOrigin + "\ngive Wood 8\ngive Ashwood 10\nframes 1");
            Assert.Contains("Replace 8 piece(s); cost: Wood 8, Ashwood 16; missing: Wood 8, Ashwood 16", world.Messages);
            Assert.Contains("Replace 8 piece(s); cost: Wood 8, Ashwood 16; missing: Ashwood 6", world.Messages);
            world.Run("give Ashwood 6\nclick\nframes 2");

            Assert.Equal(8, world.Pieces("ashwood_floor_2x2").Length);
            Assert.Empty(world.Pieces("wood_floor"));
            Assert.Single(world.Pieces("stone_floor"));
            // Both counts end at zero, so the removed wood tiles' materials don't come back into
            // the inventory.
            Assert.Equal((0, 0), (world.Count("Wood"), world.Count("Ashwood")));
        }

        [Fact]
        public void AnLOfWallsReplacesTheAimedFaceOnly()
        {
            using World world = new World();
            world.Run("prefab woodwall Building 2 2 0.2\nprefab ashwood_wall_2x2 Building 2 2 0.2\nselect ashwood_wall_2x2\n" +
                      "place woodwall 1 1 0\nplace woodwall 3 1 0\nplace woodwall 0 1 1 90\nplace woodwall 0 1 3 90\n" +
                      "hold LeftAlt\nhold LeftShift\naim 1 1 -3 1 1 0\nframes 1\nclick\nframes 2");

            // The walls at x 1 and 3 lie in the aimed face; the two turned 90 degrees stay
            // woodwall.
            Assert.Equal(new[] { 1f, 3f }, world.Pieces("ashwood_wall_2x2").Select(wall => wall.transform.position.x).OrderBy(x => x));
            Assert.Equal(2, world.Pieces("woodwall").Length);
        }

        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 2)]
        public void TilesTouchingAtOneCornerJoinOnlyWithDiagonalConnections(bool diagonal, int replaced)
        {
            using World world = new World();
            // Tiles centred at (1, 1) and (3, 3) touch only at the corner (2, 2), so only diagonal
            // connections join them.
            world.Run(World.Floors + "\nplace wood_floor 1 0 1\nplace wood_floor 3 0 3\nfree on");
            ModConfig.IncludeDiagonalConnections.Value = diagonal;

            world.Run(BatchAtOrigin + "\nclick\nframes 2");

            Assert.Equal(replaced, world.Pieces("ashwood_floor_2x2").Length);
        }

        [Fact]
        public void BeamsJoinAtTheirEnds()
        {
            using World world = new World();
            world.Run("prefab wood_beam Building 2 0.2 0.2\nprefab darkwood_beam Building 2 0.2 0.2\nselect darkwood_beam\nfree on\n" +
                      "place wood_beam 1 1 0\nplace wood_beam 3 1 0\nplace wood_beam 5 1 0\nplace wood_beam 1 1 0.3\n" +
                      "hold LeftAlt\nhold LeftShift\naim 3 1 -3 3 1 0\nframes 1\nclick\nframes 2");

            // The beams at x 1, 3 and 5 meet end to end; the one shifted 0.3 in z touches no end
            // and stays.
            Assert.Equal(3, world.Pieces("darkwood_beam").Length);
            Assert.Equal(0.3f, Assert.Single(world.Pieces("wood_beam")).transform.position.z, 3);
        }

        [Fact]
        public void MaxPiecesCapsTheGroupNearestFirst()
        {
            using World world = new World();
            world.Run(World.Floors + "\nfree on");
            foreach (int x in new[] { 1, 3, 5, 7, 9 })
            {
                world.Run($"place wood_floor {x} 0 1");
            }

            ModConfig.MaxBatchPieces.Value = 3;
            world.Run(BatchAtOrigin + "\nclick\nframes 2");

            // With the cap at 3, counting out from the tile at x 1, the tiles at 1, 3 and 5 are
            // replaced.
            Assert.Equal(new[] { 7f, 9f }, world.Pieces("wood_floor").Select(tile => tile.transform.position.x).OrderBy(x => x));
        }

        [Fact]
        public void WithTooFewMaterialsNothingIsReplaced()
        {
            using World world = new World();
            world.Run(World.Floors + "\nplace wood_floor 1 0 1\nplace wood_floor 3 0 1\ngive Wood 1\ngive Ashwood 3");

            world.Run(BatchAtOrigin + "\nclick\nframes 2");

            // Two tiles need Wood 2 and Ashwood 4, and only 1 and 3 are held, so nothing is
            // replaced or paid for.
            Assert.Equal(2, world.Pieces("wood_floor").Length);
            Assert.Empty(world.Pieces("ashwood_floor_2x2"));
            Assert.Equal((1, 3), (world.Count("Wood"), world.Count("Ashwood")));
            Assert.Contains("Not enough materials to replace 2 pieces; missing Wood 1, Ashwood 1.", world.Messages);
        }

        [Fact]
        public void PiecesThePlayerMayNotRemoveAreSkippedAndNotPaidFor()
        {
            using World world = new World();
            world.Run(World.Floors + "\nplace wood_floor 1 0 1\nplace wood_floor 3 0 1\nplace wood_floor 5 0 1\nward 5 0 1 0.5\n" +
                      "give Wood 2\ngive Ashwood 4");

            world.Run(BatchAtOrigin + "\nclick\nframes 2");

            // The warded tile is skipped, and Wood 2 and Ashwood 4 pay exactly for the other two.
            Assert.Equal(2, world.Pieces("ashwood_floor_2x2").Length);
            Assert.Single(world.Pieces("wood_floor"));
            Assert.Equal((0, 0), (world.Count("Wood"), world.Count("Ashwood")));
            Assert.Contains("A ward protects this area.", world.Messages);
        }
    }
}
