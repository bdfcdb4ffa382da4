// Stand-in for the game engine's object model (UnityEngine): live objects, game objects,
// components, the transform hierarchy, colliders and meshes. No rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None
    }

    public class Object
    {
        private static int s_nextInstanceId;
        internal int m_instanceId = ++s_nextInstanceId;
        internal bool m_destroyed;
        private string m_name = string.Empty;

        public virtual string name
        {
            get => m_name;
            set => m_name = value;
        }

        public int GetInstanceID() => m_instanceId;

        public override string ToString() => name;
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => m_instanceId;

        private static bool IsAlive(Object o) => o is not null && !o.m_destroyed;

        public static implicit operator bool(Object o) => IsAlive(o);

        /// <summary>A destroyed object equals null, as in the engine.</summary>
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!IsAlive(a) && !IsAlive(b));
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) => EngineLoop.DestroyAtEndOfFrame(obj);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject clone = CloneHierarchy(original, original.name + "(Clone)");
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            foreach (MonoBehaviour behaviour in clone.GetComponentsInChildren<MonoBehaviour>())
            {
                EngineLoop.Call(behaviour, "Awake");
            }

            return clone;
        }

        private static GameObject CloneHierarchy(GameObject original, string name)
        {
            GameObject clone = new GameObject(name) { m_activeSelf = original.m_activeSelf };
            clone.transform.localPosition = original.transform.localPosition;
            clone.transform.localRotation = original.transform.localRotation;
            foreach (Component component in original.m_components.Skip(1))
            {
                // Each component is a shallow member copy. Lists, arrays and class fields are
                // shared with the original, and references into the copied hierarchy still point
                // at the original's objects. The engine instead copies serialized fields and
                // remaps such references to the clones.
                Component copy = (Component)component.MemberwiseClone();
                copy.m_instanceId = ++s_nextInstanceId;
                copy.m_gameObject = clone;
                clone.m_components.Add(copy);
            }

            foreach (Transform child in original.transform.m_children)
            {
                GameObject childClone = CloneHierarchy(child.gameObject, child.gameObject.name);
                childClone.transform.SetParent(clone.transform, false);
            }

            return clone;
        }

        /// <summary>Components of the type on live, active scene objects; never prefabs.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            EngineLoop.SceneObjects()
                .Where(gameObject => gameObject.activeInHierarchy)
                .SelectMany(gameObject => gameObject.m_components.OfType<T>())
                .ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;

        /// <summary>Set for registered prefabs, which are not part of the scene.</summary>
        internal bool m_isPrefab;

        public GameObject(string name)
        {
            this.name = name;
            m_components.Add(new Transform { m_gameObject = this });
            EngineLoop.Register(this);
        }

        public Transform transform => (Transform)m_components[0];
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag. The engine would also call OnEnable or OnDisable, and Awake on a
        /// behaviour that has not yet woken, but none of these run here.
        /// </summary>
        public void SetActive(bool value) => m_activeSelf = value;

        /// <summary>Calls Awake on the new behaviour, as the engine does.</summary>
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.m_gameObject = this;
            m_components.Add(component);
            if (activeInHierarchy)
            {
                EngineLoop.Call(component, "Awake");
            }

            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return Array.Empty<T>();
            }

            return m_components.OfType<T>()
                .Concat(transform.m_children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                T found = current.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;

        public override string name
        {
            get => m_gameObject.name;
            set => m_gameObject.name = value;
        }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
    }

    /// <summary>Position and rotation; the stand-in has no scale.</summary>
    public sealed class Transform : Component
    {
        internal readonly List<Transform> m_children = new List<Transform>();
        private Transform m_parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent
        {
            get => m_parent;
            set => SetParent(value);
        }

        public Transform root => m_parent == null ? this : m_parent.root;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            m_parent?.m_children.Remove(this);
            m_parent = newParent;
            newParent?.m_children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? localRotation : m_parent.rotation * localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;
        public Vector3 InverseTransformPoint(Vector3 point) => Quaternion.Inverse(rotation) * (point - position);
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs to the first yield now, then one step a frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
    }

    public sealed class Coroutine
    {
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>World-space box around the rotated collider.</summary>
        public Bounds bounds
        {
            // Computed even for a disabled collider or one on an inactive object, where the engine
            // returns an empty box.
            get
            {
                Bounds result = new Bounds(transform.TransformPoint(center), Vector3.zero);
                for (int corner = 0; corner < 8; corner++)
                {
                    Vector3 offset = new Vector3(
                        (corner & 1) == 0 ? -size.x : size.x,
                        (corner & 2) == 0 ? -size.y : size.y,
                        (corner & 4) == 0 ? -size.z : size.z) * 0.5f;
                    result.Encapsulate(transform.TransformPoint(center + offset));
                }

                return result;
            }
        }

        /// <summary>Slab test in the box's own space; distance is along the normalized direction.</summary>
        internal bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance)
        {
            Vector3 localOrigin = transform.InverseTransformPoint(origin) - center;
            Vector3 localDirection = transform.InverseTransformDirection(direction);
            float[] o = { localOrigin.x, localOrigin.y, localOrigin.z };
            float[] d = { localDirection.x, localDirection.y, localDirection.z };
            float[] half = { size.x * 0.5f, size.y * 0.5f, size.z * 0.5f };
            float near = 0f;
            float far = maxDistance;
            distance = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                if (MathF.Abs(d[axis]) < 1e-6f)
                {
                    if (MathF.Abs(o[axis]) > half[axis])
                    {
                        return false;
                    }

                    continue;
                }

                float t1 = (-half[axis] - o[axis]) / d[axis];
                float t2 = (half[axis] - o[axis]) / d[axis];
                near = MathF.Max(near, MathF.Min(t1, t2));
                far = MathF.Min(far, MathF.Max(t1, t2));
                if (near > far)
                {
                    return false;
                }
            }

            distance = near;
            return true;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public sealed class Mesh : Object
    {
        public Bounds bounds;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
    }

    public static class Physics
    {
        /// <summary>Every enabled collider that the ray meets within maxDistance, in no order.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
        {
            direction = direction.normalized;
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (BoxCollider box in Object.FindObjectsByType<BoxCollider>(FindObjectsSortMode.None))
            {
                // Only box colliders are tested, with no layer mask or trigger setting. A ray that
                // starts inside a box hits it at distance 0, whereas the engine's raycasts miss
                // colliders that contain their origin.
                if (box.enabled && box.Raycast(origin, direction, maxDistance, out float distance))
                {
                    hits.Add(new RaycastHit { collider = box, point = origin + direction * distance, distance = distance });
                }
            }

            return hits.ToArray();
        }
    }
}
