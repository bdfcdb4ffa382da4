/*
 * Check ReplacementRegistry.CanReplace on prefab pairs registered in a World. The tests cover
 * explicit groups loaded with Reload, the automatic match on category, m_usage, components and
 * snap points with its size tolerance, and the bounds match for pieces without snap points.
 * Settings are flipped between asserts to show that each switch changes the answer.
 */
using Galtezo.PieceReplacer.Config;
using Galtezo.PieceReplacer.Replacement;
using UnityEngine;
using Xunit;

namespace PieceReplacer.Tests
{
    public class CompatibilityTests
    {
        [Fact]
        public void ExplicitGroupsComeFirstThenTheStructuralFamilies()
        {
            using World world = new World();
            world.Run("prefab a Building 1 1 1\nprefab b Furniture 2 0.5 0.5\nprefab c Misc 3 0.2 0.2\n" +
                      "prefab woodwall Building 2 2 0.2\nprefab scale_wall_2x2 Misc 2 2 0.4");
            // b is listed in both groups, yet it pairs with c and not with a, and c is not a
            // replacement for itself. woodwall and scale_wall_2x2 differ in category and depth but
            // still match as one structural family.
            ReplacementRegistry.Reload("first:a,b;second:b,c");

            Assert.False(CanReplace(world, "a", "b"));
            Assert.True(CanReplace(world, "c", "b"));
            Assert.False(CanReplace(world, "c", "c"));
            Assert.True(CanReplace(world, "woodwall", "scale_wall_2x2"));
        }

        [Fact]
        public void TheAutomaticCheckNeedsTheSameCategoryTagsComponentsAndSnapPoints()
        {
            using World world = new World();
            world.Run("prefab tile Building 2 0.1 2\nprefab near Building 2.06 0.1 2\nprefab far Building 2.08 0.1 2\n" +
                      "prefab chair Furniture 2 0.1 2\nprefab tagged Building 2 0.1 2\nprefab door Building 2 0.1 2");
            world.Prefab("tile").m_usage = 1;
            world.Prefab("tagged").m_usage = 2;
            world.Prefab("door").gameObject.AddComponent<Door>();
            ReplacementRegistry.Reload(string.Empty);

            // Widths of 2.06 and 2.08 against 2 bound the tolerance: a difference of 0.06 passes
            // and 0.08 fails. The other prefabs fail on category, on m_usage or on the extra Door
            // component.
            Assert.True(CanReplace(world, "tile", "near"));
            Assert.False(CanReplace(world, "tile", "far"));
            Assert.False(CanReplace(world, "tile", "chair"));
            Assert.False(CanReplace(world, "tile", "tagged"));
            Assert.False(CanReplace(world, "tile", "door"));
            ModConfig.AutoCompatibility.Value = false;
            Assert.False(CanReplace(world, "tile", "near"));
        }

        [Fact]
        public void PiecesWithoutSnapPointsMatchByBoundsOnlyWhenAllowed()
        {
            using World world = new World();
            Bare("crate", new Vector3(1f, 1f, 1f));
            Bare("barrel", new Vector3(1.05f, 1f, 1f));
            Bare("cask", new Vector3(1.1f, 1f, 1f));

            // Without snap points the pair is refused until AllowBoundsFallback is on; after that,
            // 0.05 off in x passes and 0.1 off fails.
            Assert.False(CanReplace(world, "crate", "barrel"));
            ModConfig.AllowBoundsFallback.Value = true;
            Assert.True(CanReplace(world, "crate", "barrel"));
            Assert.False(CanReplace(world, "crate", "cask"));
        }

        private static bool CanReplace(World world, string source, string target) =>
            ReplacementRegistry.CanReplace(world.Prefab(source), world.Prefab(target), out _);

        private static void Bare(string name, Vector3 size)
        {
            // The prefab gets only a Piece and mesh bounds, with no snap points, so only the
            // bounds fallback can match it.
            GameObject prefab = new GameObject(name);
            prefab.AddComponent<Piece>();
            prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, size) };
            ZNetScene.instance.AddPrefab(prefab);
        }

        /// <summary>Named like one of the game's functional components.</summary>
        private sealed class Door : MonoBehaviour
        {
        }
    }
}
