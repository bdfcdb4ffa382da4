using System;
using System.IO;
using System.Linq;
using Example;
using Galtezo.PieceReplacer.Utils;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The plug-in's state and its patches are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PieceReplacer.Tests
{
    /// <summary>A started game on the stand-ins, driven by the example's commands.</summary>
    internal sealed class World : IDisposable
    {
        /// <summary>Two floors of one family; the ashwood one has its pivot at a corner.</summary>
        internal const string Floors =
            "prefab wood_floor Building 2 0.1 2 Wood:2\n" +
            "prefab ashwood_floor_2x2 Building 2 0.1 2 Wood:1,Ashwood:2 1 0 1\n" +
            "select ashwood_floor_2x2";

        internal World()
        {
            ConfigFolder = Path.Combine(Path.GetTempPath(), "piecereplacer-tests", Guid.NewGuid().ToString("N"));
            Start();
        }

        internal string ConfigFolder { get; }
        internal string ConfigFile => Path.Combine(ConfigFolder, "galtezo.piecereplacer.cfg");
        internal Host Host { get; private set; } = null!;
        internal Player Player => Host.Player;
        internal string[] Messages => Player.m_shownMessages.Select(message => message.Text).ToArray();

        /// <summary>Starts the game anew, as the mod loader does; the world is empty again.</summary>
        internal void Start() => Host = new Host(ConfigFolder);

        internal void Run(string script)
        {
            foreach (string line in script.Split('\n'))
            {
                Host.Run(line);
            }
        }

        internal Piece[] Pieces(string prefab) =>
            Object.FindObjectsByType<Piece>(FindObjectsSortMode.None)
                .Where(piece => !PieceUtils.IsPlacementGhost(Player, piece) && PieceUtils.PrefabName(piece) == prefab)
                .ToArray();

        internal Piece Prefab(string name) => ZNetScene.instance.GetPrefab(name).GetComponent<Piece>();

        internal int Count(string item) => Player.GetInventory().CountItems(item);

        public void Dispose()
        {
            EngineLoop.Reset();
            Directory.Delete(ConfigFolder, true);
        }
    }
}
