// Stand-in for the game's own classes that the plug-in calls (the player's building, pieces,
// items, wards, no-build locations, the camera and the message display). Not the game: a plain
// world on the stand-in engine, written from the plug-in's calls and the facts in the README.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private void Awake() => instance = this;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    private readonly Dictionary<string, GameObject> m_namedPrefabs = new Dictionary<string, GameObject>();

    private void Awake() => instance = this;

    public GameObject GetPrefab(string name) => m_namedPrefabs.TryGetValue(name, out GameObject prefab) ? prefab : null;

    /// <summary>Stand-in only: registers a prefab, which takes it out of the scene.</summary>
    public void AddPrefab(GameObject prefab)
    {
        prefab.m_isPrefab = true;
        m_namedPrefabs[prefab.name] = prefab;
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public int m_stack = 1;
        public SharedData m_shared = new SharedData();

        public ItemData Clone() => (ItemData)MemberwiseClone();

        public class SharedData
        {
            public string m_name = string.Empty;
        }
    }
}

public class Inventory
{
    private readonly Dictionary<string, int> m_items = new Dictionary<string, int>();

    public int CountItems(string name) => m_items.TryGetValue(name, out int count) ? count : 0;
    public void AddItem(string name, int amount) => m_items[name] = CountItems(name) + amount;
    public void RemoveItem(string name, int amount) => m_items[name] = Math.Max(0, CountItems(name) - amount);
    public IEnumerable<KeyValuePair<string, int>> GetAllItems() => m_items.Where(item => item.Value > 0);
}

public class Piece : MonoBehaviour
{
    public enum PieceCategory
    {
        Misc,
        Crafting,
        Building,
        Furniture
    }

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }

    public bool m_repairPiece;
    public PieceCategory m_category;
    public ulong m_usage;
    public Requirement[] m_resources = Array.Empty<Requirement>();
    public bool m_canBeRemoved = true;

    /// <summary>Snap points are the children named "_snappoint".</summary>
    public void GetSnapPoints(List<Transform> points) =>
        points.AddRange(transform.m_children.Where(child => child.gameObject.name == "_snappoint"));
}

public class WearNTear : MonoBehaviour
{
    /// <summary>The ground is the plane at height 0.</summary>
    private const float GroundHeight = 0.05f;
    private const float Contact = 0.05f;

    public void Remove(bool blockDrop = false)
    {
        Piece piece = GetComponent<Piece>();
        if (!blockDrop && piece != null)
        {
            foreach (Piece.Requirement requirement in piece.m_resources.Where(requirement => requirement.m_resItem != null))
            {
                ItemDrop drop = Instantiate(requirement.m_resItem.gameObject, transform.position, Quaternion.identity).GetComponent<ItemDrop>();
                drop.m_itemData = drop.m_itemData.Clone();
                drop.m_itemData.m_stack = requirement.m_amount;
            }
        }

        Destroy(gameObject);
    }

    /// <summary>A piece that neither the ground nor an enabled collider of another piece holds breaks.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateSupport()
    {
        // Support here is plain contact with any other enabled box, with none of the game's
        // support values that fall off from piece to piece by material. A tower of any height
        // stands while each piece touches the next.
        BoxCollider[] own = GetComponentsInChildren<BoxCollider>().Where(box => box.enabled).ToArray();
        if (own.Length == 0 || own.Any(box => box.bounds.min.y <= GroundHeight))
        {
            return;
        }

        bool held = FindObjectsByType<BoxCollider>(FindObjectsSortMode.None)
            .Where(other => other.enabled && other.transform.root != transform.root)
            .Any(other => own.Any(box => Touches(box.bounds, other.bounds)));
        if (!held)
        {
            Remove();
        }
    }

    private static bool Touches(Bounds a, Bounds b) =>
        a.min.x <= b.max.x + Contact && b.min.x <= a.max.x + Contact &&
        a.min.y <= b.max.y + Contact && b.min.y <= a.max.y + Contact &&
        a.min.z <= b.max.z + Contact && b.min.z <= a.max.z + Contact;
}

/// <summary>A ward: inside its radius only the permitted players may build or remove.</summary>
public class PrivateArea : MonoBehaviour
{
    public float m_radius = 10f;
    public List<Player> m_permitted = new List<Player>();

    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false) =>
        !FindObjectsByType<PrivateArea>(FindObjectsSortMode.None).Any(area =>
            Vector3.Distance(area.transform.position, point) <= area.m_radius + radius &&
            !area.m_permitted.Contains(Player.m_localPlayer));
}

public class Location : MonoBehaviour
{
    public bool m_noBuild = true;
    public float m_exteriorRadius = 10f;

    public static bool IsInsideNoBuildLocation(Vector3 point) =>
        FindObjectsByType<Location>(FindObjectsSortMode.None).Any(location =>
            location.m_noBuild && Vector3.Distance(location.transform.position, point) <= location.m_exteriorRadius);
}

public class Player : MonoBehaviour
{
    public enum RequirementMode
    {
        CanBuild
    }

    public static Player m_localPlayer;

    /// <summary>How far from the camera the player can place and aim.</summary>
    public float m_maxPlaceDistance = 8f;

    /// <summary>Every message shown, in order.</summary>
    public readonly List<(MessageHud.MessageType Type, string Text)> m_shownMessages = new List<(MessageHud.MessageType, string)>();

    private readonly Inventory m_inventory = new Inventory();
    private Piece m_selectedPiece;
    private GameObject m_placementGhost;
    private bool m_noPlacementCost;

    public bool PlacementCostDisabled => m_noPlacementCost;

    public Piece GetSelectedPiece() => m_selectedPiece;
    public Inventory GetInventory() => m_inventory;

    /// <summary>Stand-in only: building costs nothing while on.</summary>
    public void SetNoPlacementCost(bool value) => m_noPlacementCost = value;

    /// <summary>Stand-in only: selects a hammer piece; the ghost is an instance of its prefab without colliders.</summary>
    public void SetSelectedPiece(Piece prefabPiece)
    {
        if (m_placementGhost)
        {
            Destroy(m_placementGhost);
        }

        m_selectedPiece = prefabPiece;
        m_placementGhost = null;
        if (prefabPiece != null)
        {
            m_placementGhost = Instantiate(prefabPiece.gameObject, transform.position, Quaternion.identity);
            foreach (Collider collider in m_placementGhost.GetComponentsInChildren<Collider>(true))
            {
                collider.enabled = false;
            }
        }
    }

    /// <summary>
    /// The message is recorded and printed to the console instead of being shown on the game's
    /// message display, so nothing is drawn and the type only tags the entry.
    /// </summary>
    public void Message(MessageHud.MessageType type, string msg)
    {
        m_shownMessages.Add((type, msg));
        Console.WriteLine($"[{type}] {msg}");
    }

    public bool HaveRequirements(Piece piece, RequirementMode mode) =>
        piece.m_resources.All(requirement => requirement.m_resItem == null ||
            m_inventory.CountItems(requirement.m_resItem.m_itemData.m_shared.m_name) >= requirement.m_amount);

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel)
    {
        foreach (Piece.Requirement requirement in requirements.Where(requirement => requirement.m_resItem != null))
        {
            m_inventory.RemoveItem(requirement.m_resItem.m_itemData.m_shared.m_name, requirement.m_amount);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryPlacePiece(Piece piece)
    {
        UpdatePlacementGhost(false);
        if (m_placementGhost == null || !m_placementGhost.activeSelf)
        {
            Message(MessageHud.MessageType.Center, "Invalid placement");
            return false;
        }

        PlacePiece(piece, m_placementGhost.transform.position, m_placementGhost.transform.rotation, true, false);
        return true;
    }

    /// <summary>The stand-in's world has one player, the local one.</summary>
    private void Awake() => m_localPlayer = this;

    private void Update() => UpdatePlacement(true, Time.deltaTime);

    private void LateUpdate() => UpdatePlacementGhost(false);

    /// <summary>A place click (Mouse0) places the selected piece when the player can pay for it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdatePlacement(bool takeInput, float dt)
    {
        if (!takeInput || m_selectedPiece == null || m_placementGhost == null || !Input.GetKeyDown(KeyCode.Mouse0))
        {
            return;
        }

        if (!m_noPlacementCost && !HaveRequirements(m_selectedPiece, RequirementMode.CanBuild))
        {
            Message(MessageHud.MessageType.Center, "Missing requirements");
            return;
        }

        if (TryPlacePiece(m_selectedPiece) && !m_noPlacementCost)
        {
            ConsumeResources(m_selectedPiece.m_resources, 0);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void PlacePiece(Piece piece, Vector3 pos, Quaternion rot, bool doAttack, bool skipEffects)
    {
        // Only instantiates the piece at the given pose. doAttack and skipEffects are ignored, and
        // no placement effects are played, unlike the game.
        Instantiate(piece.gameObject, pos, rot);
    }

    /// <summary>Shows the ghost where the camera's ray meets a collider within reach; hides it otherwise.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdatePlacementGhost(bool flashGuardStone)
    {
        if (m_placementGhost == null)
        {
            return;
        }

        RaycastHit[] hits = GameCamera.instance
            ? Physics.RaycastAll(GameCamera.instance.transform.position, GameCamera.instance.transform.forward, m_maxPlaceDistance)
            : Array.Empty<RaycastHit>();
        m_placementGhost.SetActive(hits.Length > 0);
        if (hits.Length > 0)
        {
            // Unlike the game, the ghost sits exactly at the nearest hit, with no snapping to snap
            // points, and its rotation is reset each frame, so the player cannot turn it.
            m_placementGhost.transform.position = hits.OrderBy(hit => hit.distance).First().point;
            m_placementGhost.transform.rotation = Quaternion.identity;
        }
    }
}
