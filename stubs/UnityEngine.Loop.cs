// Stand-in for the game engine's frame loop, clock and keyboard (UnityEngine). EngineLoop is the
// stand-in's own entry point: the host runs frames with it; the real engine has no such class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        LeftShift,
        RightShift,
        LeftControl,
        RightControl,
        LeftAlt,
        RightAlt,
        Mouse0,
        Mouse1,
        Mouse2
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        /// <summary>
        /// realtimeSinceStartup grows by the fixed step each frame and deltaTime is always that
        /// step, whereas the engine measures both from the real clock.
        /// </summary>
        public static float realtimeSinceStartup { get; internal set; }
        public static float deltaTime => EngineLoop.FrameSeconds;
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_pressedThisFrame = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_pressedThisFrame.Contains(key);

        /// <summary>Stand-in only: the host holds or releases a key.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (!held)
            {
                s_held.Remove(key);
            }
            else if (s_held.Add(key))
            {
                s_pressedThisFrame.Add(key);
            }
        }

        internal static void EndFrame() => s_pressedThisFrame.Clear();

        internal static void Reset()
        {
            s_held.Clear();
            s_pressedThisFrame.Clear();
        }
    }

    public static class EngineLoop
    {
        /// <summary>Each frame advances the clock by this fixed step, so every run is the same.</summary>
        public const float FrameSeconds = 1f / 60f;

        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<(MonoBehaviour Owner, IEnumerator Routine)> s_coroutines = new List<(MonoBehaviour, IEnumerator)>();
        private static readonly List<Object> s_pendingDestroy = new List<Object>();

        internal static void Register(GameObject gameObject) => s_objects.Add(gameObject);

        internal static IEnumerable<GameObject> SceneObjects() =>
            s_objects.Where(gameObject => !gameObject.transform.root.gameObject.m_isPrefab).ToArray();

        /// <summary>One frame: Update, then LateUpdate, then coroutines, then pending destroys.</summary>
        public static void Step()
        {
            Time.frameCount++;
            Time.realtimeSinceStartup += FrameSeconds;
            // Only Update and LateUpdate are called. Start, OnEnable and the fixed-step physics
            // messages that the engine sends are never sent here.
            CallAll("Update");
            CallAll("LateUpdate");

            foreach (var coroutine in s_coroutines.ToArray())
            {
                // Coroutines resume after LateUpdate, where the engine resumes a plain yield
                // before it. Any yielded value, such as a wait for seconds, lasts just one frame
                // here.
                if (!coroutine.Owner || !coroutine.Routine.MoveNext())
                {
                    Stop(coroutine);
                }
            }

            foreach (Object obj in s_pendingDestroy.ToArray())
            {
                DestroyNow(obj);
            }

            s_pendingDestroy.Clear();
            Input.EndFrame();
        }

        public static void Run(int frames)
        {
            for (int frame = 0; frame < frames; frame++)
            {
                Step();
            }
        }

        /// <summary>Destroys every object, prefabs included, stops coroutines and releases keys.</summary>
        public static void Reset()
        {
            foreach (GameObject gameObject in s_objects.ToArray())
            {
                DestroyNow(gameObject);
            }

            foreach (var coroutine in s_coroutines.ToArray())
            {
                Stop(coroutine);
            }

            s_pendingDestroy.Clear();
            Input.Reset();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                s_coroutines.Add((owner, routine));
            }

            return new Coroutine();
        }

        internal static void DestroyAtEndOfFrame(Object obj)
        {
            if (obj && !s_pendingDestroy.Contains(obj))
            {
                s_pendingDestroy.Add(obj);
            }
        }

        internal static void Call(Component component, string method)
        {
            if (component is MonoBehaviour behaviour)
            {
                behaviour.GetType()
                    .GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                    ?.Invoke(behaviour, null);
            }
        }

        private static void CallAll(string method)
        {
            foreach (MonoBehaviour behaviour in Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
            {
                if (behaviour && behaviour.enabled)
                {
                    Call(behaviour, method);
                }
            }
        }

        private static void Stop((MonoBehaviour Owner, IEnumerator Routine) coroutine)
        {
            // As in the engine, a stopped coroutine is dropped without being disposed, so its
            // finally blocks never run.
            s_coroutines.Remove(coroutine);
        }

        private static void DestroyNow(Object obj)
        {
            if (!obj)
            {
                return;
            }

            if (obj is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.m_children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }

                bool active = gameObject.activeInHierarchy;
                foreach (Component component in gameObject.m_components)
                {
                    if (active)
                    {
                        Call(component, "OnDestroy");
                    }

                    component.m_destroyed = true;
                }

                gameObject.transform.parent?.m_children.Remove(gameObject.transform);
                s_objects.Remove(gameObject);
            }
            else if (obj is Component component)
            {
                if (component.m_gameObject.activeInHierarchy)
                {
                    Call(component, "OnDestroy");
                }

                component.m_gameObject.m_components.Remove(component);
            }

            obj.m_destroyed = true;
        }
    }
}
