/*
 * Drives the PieceReplacer plug-in from text commands, one per line. The constructor resets the
 * engine loop and sets the settings folder, then loads the plug-in, whose Awake binds its settings
 * and applies its patches, and only then creates the scene registry, camera and player. Run drops
 * blank lines and lines whose first word starts with '#', echoes the rest and hands the
 * lower-cased first word to Execute. Execute defines prefabs in the ZNetScene, places copies,
 * gives items, moves the camera, sets keys, steps frames and prints the world's state. Bad
 * numbers, unknown names and too few words are printed as errors, and the line is skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Plays the game's part on the stand-ins: starts the plug-in as the mod loader does, then runs
    /// one command a line for the world and the player.
    /// </summary>
    public sealed class Host
    {
        private readonly ZNetScene _scene;
        private readonly GameCamera _camera;

        public Host(string configFolder)
        {
            EngineLoop.Reset();
            // This must come before the plug-in is loaded, because the plug-in base constructor
            // builds its .cfg path from Paths.ConfigPath.
            Paths.ConfigPath = configFolder;
            Chainloader.LoadPlugins(Assembly.Load("PieceReplacer"));
            _scene = new GameObject("_ZNetScene").AddComponent<ZNetScene>();
            _camera = new GameObject("GameCamera").AddComponent<GameCamera>();
            Player = new GameObject("Player").AddComponent<Player>();
        }

        public Player Player { get; }

        public void Run(string line)
        {
            // Runs of spaces and tabs count as one separator, so "place  wall 1 2 3" gives the
            // same words as single spaces.
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return;
            }

            Console.WriteLine($"> {line.Trim()}");
            try
            {
                Execute(words[0].ToLowerInvariant(), words.Skip(1).ToArray());
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is IndexOutOfRangeException)
            {
                Console.WriteLine($"  ! {(ex is IndexOutOfRangeException ? "missing argument" : ex.Message)}");
            }
        }

        private void Execute(string command, string[] args)
        {
            switch (command)
            {
                case "prefab":
                    DefinePrefab(args);
                    break;
                case "place":
                    // Usage is place NAME X Y Z [YAW]. The yaw is args[4] and turns the copy about
                    // the vertical axis only. Without a yaw the rotation is zero.
                    Object.Instantiate(Prefab(args[0]).gameObject, Vector(args, 1), Quaternion.Euler(0f, args.Length > 4 ? Number(args[4]) : 0f, 0f));
                    break;
                case "give":
                    // The amount is parsed as a float and truncated, so "give Wood 2.7" adds 2.
                    Player.GetInventory().AddItem(args[0], (int)Number(args[1]));
                    break;
                case "select":
                    Player.SetSelectedPiece(Prefab(args[0]));
                    break;
                case "aim":
                    _camera.transform.position = Vector(args, 0);
                    // Usage is aim X Y Z TX TY TZ. The camera is placed at the first point and
                    // turned to face the second.
                    _camera.transform.rotation = Quaternion.LookRotation(Vector(args, 3) - Vector(args, 0));
                    break;
                case "hold":
                case "release":
                    // Key names are parsed ignoring case. An unknown name throws
                    // ArgumentException, which Run prints.
                    Input.SetKey(Enum.Parse<KeyCode>(args[0], true), command == "hold");
                    break;
                case "click":
                    // The left button is held for exactly one EngineLoop.Step, so code that reads
                    // it during that step sees it down, and it is up again afterwards.
                    Input.SetKey(KeyCode.Mouse0, true);
                    EngineLoop.Step();
                    Input.SetKey(KeyCode.Mouse0, false);
                    break;
                case "free":
                    // Any word other than "on" turns free placement off.
                    Player.SetNoPlacementCost(args[0] == "on");
                    break;
                case "ward":
                    // Usage is ward X Y Z RADIUS.
                    PrivateArea ward = new GameObject("guard_stone").AddComponent<PrivateArea>();
                    ward.transform.position = Vector(args, 0);
                    ward.m_radius = Number(args[3]);
                    break;
                case "nobuild":
                    // Usage is nobuild X Y Z RADIUS. The radius is stored as the location's
                    // exterior radius.
                    Location location = new GameObject("location").AddComponent<Location>();
                    location.transform.position = Vector(args, 0);
                    location.m_exteriorRadius = Number(args[3]);
                    break;
                case "frames":
                    EngineLoop.Run((int)Number(args[0]));
                    break;
                case "pieces":
                    PrintPieces();
                    break;
                case "inventory":
                    Console.WriteLine("  inventory: " + string.Join(", ", Player.GetInventory().GetAllItems().OrderBy(item => item.Key).Select(item => $"{item.Key} {item.Value}")));
                    break;
                case "drops":
                    Console.WriteLine("  drops: " + string.Join(", ", Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None).Select(drop => $"{drop.m_itemData.m_shared.m_name} {drop.m_itemData.m_stack}")));
                    break;
                default:
                    throw new ArgumentException($"unknown command '{command}'");
            }
        }

        /// <summary>
        /// prefab NAME CATEGORY SX SY SZ [COST|-] [OX OY OZ]: a box with its centre at the offset
        /// from the pivot; anchors at the corners of its largest face when flat, else at the two
        /// ends of its longest axis. COST is ITEM:AMOUNT,...
        /// </summary>
        private void DefinePrefab(string[] args)
        {
            Vector3 size = Vector(args, 2);
            // The offset is read only when all three values at args 6 to 8 are present. With seven
            // or eight words the box stays centred on the pivot.
            Vector3 offset = args.Length > 8 ? Vector(args, 6) : Vector3.zero;
            GameObject prefab = new GameObject(args[0]);
            Piece piece = prefab.AddComponent<Piece>();
            piece.m_category = Enum.Parse<Piece.PieceCategory>(args[1], true);
            prefab.AddComponent<WearNTear>();
            BoxCollider box = prefab.AddComponent<BoxCollider>();
            box.center = offset;
            box.size = size;
            // The mesh carries only bounds, matching the collider's centre and size.
            prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(offset, size) };
            // Each anchor becomes a child named "_snappoint", placed relative to the box centre.
            foreach (Vector3 anchor in Anchors(size))
            {
                Transform snap = new GameObject("_snappoint").transform;
                snap.SetParent(prefab.transform);
                snap.localPosition = offset + anchor;
            }

            // A "-" in the cost slot lets an offset follow with no cost. For example,
            // "Wood:2,Stone:1" gives two requirements. A cost written without ':' makes cost[1]
            // throw, which is reported as a missing argument.
            if (args.Length > 5 && args[5] != "-")
            {
                piece.m_resources = args[5].Split(',').Select(cost => cost.Split(':')).Select(cost => new Piece.Requirement
                {
                    m_resItem = Item(cost[0]),
                    m_amount = (int)Number(cost[1])
                }).ToArray();
            }

            _scene.AddPrefab(prefab);
        }

        private static IEnumerable<Vector3> Anchors(Vector3 size)
        {
            // The axes are ordered by half size, shortest first. OrderBy keeps ties in x, y, z
            // order. With size 2,2,0.2 the halves are 1,1,0.1, so the order is z,x,y and y is the
            // longest. Since 1 >= 0.5 the box is flat, giving four points (±1 on x, ±1 on y). With
            // size 0.2,0.2,2 the box is not flat, giving two points (0,0,±1). The shortest axis
            // stays 0 in both cases, so the points lie on the box's middle plane.
            float[] half = { size.x / 2f, size.y / 2f, size.z / 2f };
            int[] axes = Enumerable.Range(0, 3).OrderBy(axis => half[axis]).ToArray();
            int middle = axes[1];
            int longest = axes[2];
            bool flat = half[middle] >= half[longest] / 2f;
            foreach (float along in new[] { -1f, 1f })
            {
                foreach (float across in flat ? new[] { -1f, 1f } : new[] { 0f })
                {
                    float[] point = new float[3];
                    point[longest] = along * half[longest];
                    point[middle] = across * half[middle];
                    yield return new Vector3(point[0], point[1], point[2]);
                }
            }
        }

        /// <summary>
        /// An existing prefab of this name is reused, so each item is created once. A prefab of
        /// that name without an ItemDrop gives null.
        /// </summary>
        private ItemDrop Item(string name)
        {
            GameObject existing = _scene.GetPrefab(name);
            if (existing != null)
            {
                return existing.GetComponent<ItemDrop>();
            }

            GameObject prefab = new GameObject(name);
            ItemDrop item = prefab.AddComponent<ItemDrop>();
            item.m_itemData.m_shared.m_name = name;
            _scene.AddPrefab(prefab);
            return item;
        }

        /// <summary>
        /// An unknown name and a prefab without a Piece both throw the same ArgumentException.
        /// </summary>
        private Piece Prefab(string name) =>
            _scene.GetPrefab(name)?.GetComponent<Piece>() ?? throw new ArgumentException($"unknown prefab '{name}'");

        private void PrintPieces()
        {
            // The ghost is read through the player's non-public field so it can be left out of the
            // list and reported on its own.
            GameObject? ghost = typeof(Player).GetField("m_placementGhost", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(Player) as GameObject;
            // Sorting by x, then y, then z keeps the output order independent of how the engine
            // lists objects.
            foreach (Piece piece in Object.FindObjectsByType<Piece>(FindObjectsSortMode.None)
                         .Where(piece => piece.gameObject != ghost)
                         .OrderBy(piece => piece.transform.position.x).ThenBy(piece => piece.transform.position.y).ThenBy(piece => piece.transform.position.z))
            {
                // "(Clone)" is removed so copies print under their prefab name. The yaw is printed
                // rounded to whole degrees.
                Console.WriteLine($"  {piece.name.Replace("(Clone)", string.Empty)} at {piece.transform.position} yaw {piece.transform.rotation.eulerAngles.y:F0}");
            }

            Console.WriteLine(ghost != null && ghost.activeSelf ? $"  ghost at {ghost.transform.position}" : "  ghost hidden");
        }

        private static Vector3 Vector(string[] args, int start) =>
            new Vector3(Number(args[start]), Number(args[start + 1]), Number(args[start + 2]));

        /// <summary>
        /// The invariant culture makes "1.5" parse the same under any system locale.
        /// </summary>
        private static float Number(string text) =>
            float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
    }
}
