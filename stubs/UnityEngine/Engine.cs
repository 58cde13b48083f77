/*
 * Stand-in for the Unity engine, which does not run here: objects, components, maths, the
 * global random generator and the player loop, as src/ and the other stand-ins call them. GUI.cs
 * holds the drawing and input part.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", x, y, z);
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Mathf
    {
        /// <summary>
        /// Halves round to the even neighbour.
        /// </summary>
        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f);
        }
    }

    /// <summary>
    /// The engine's global generator: a xorshift generator whose whole state is State, so putting
    /// a saved State back replays the same sequence. It is seeded from the clock at start.
    /// </summary>
    public static class Random
    {
        public struct State
        {
            internal uint a;
            internal uint b;
            internal uint c;
            internal uint d;
        }

        public static State state;

        static Random()
        {
            InitState(Environment.TickCount ^ (int)DateTime.Now.Ticks);
        }

        public static void InitState(int seed)
        {
            state.a = (uint)seed;
            state.b = state.a * 1812433253u + 1;
            state.c = state.b * 1812433253u + 1;
            state.d = state.c * 1812433253u + 1;
        }

        /// <summary>
        /// Returns a value from min up to, but not including, max; min when the range is empty.
        /// </summary>
        public static int Range(int min, int max)
        {
            uint t = state.a ^ (state.a << 11);
            state.a = state.b;
            state.b = state.c;
            state.c = state.d;
            state.d = state.d ^ (state.d >> 19) ^ t ^ (t >> 8);
            return max <= min ? min : min + (int)(state.d % (uint)(max - min));
        }
    }

    public class GameObject
    {
        private readonly List<Component> _components = new List<Component>();

        public string name;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform(this);
        }

        public bool activeSelf { get; private set; } = true;

        public Transform transform { get; }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        /// <summary>
        /// Adds the component and, as the engine does, runs its Awake.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            _components.Add(component);
            Send(component, "Awake");
            return component;
        }

        /// <summary>
        /// Finds the components of this object and of every object under it; objects switched
        /// off, and what is under them, count only when includeInactive is true.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!activeSelf && !includeInactive)
                return;
            found.AddRange(_components.OfType<T>());
            foreach (Transform child in transform.children)
                child.gameObject.Collect(found, includeInactive);
        }

        /// <summary>
        /// Runs the named message method (such as OnGUI or LateUpdate) on each component that has
        /// one, as the engine's player loop does.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (Component component in _components.ToArray())
                Send(component, methodName);
        }

        private static void Send(Component component, string methodName)
        {
            MethodInfo method = component.GetType().GetMethod(
                methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null)
                method.Invoke(component, null);
        }
    }

    public class Transform
    {
        private Transform _parent;

        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 position;

        internal Transform(GameObject owner)
        {
            gameObject = owner;
        }

        public GameObject gameObject { get; }

        public Transform parent
        {
            get { return _parent; }
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                _parent?.children.Add(this);
            }
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }
    }

    public class MonoBehaviour : Component
    {
    }

    /// <summary>
    /// The engine's player loop, which the host runs one frame at a time.
    /// </summary>
    public static class PlayerLoop
    {
        /// <summary>
        /// Runs OnGUI for the player's input, if any, then OnGUI for the repaint, whose drawing
        /// GUILayout.Lines then holds; the game in play locks the cursor, then LateUpdate runs.
        /// </summary>
        public static void Frame(GameObject host, Event input)
        {
            if (input != null)
            {
                Event.current = input;
                host.SendMessage("OnGUI");
            }
            GUILayout.Lines.Clear();
            Event.current = new Event { type = EventType.Repaint };
            host.SendMessage("OnGUI");
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            host.SendMessage("LateUpdate");
        }
    }
}
