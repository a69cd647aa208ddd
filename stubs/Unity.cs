// Stand-in for the Unity engine's core (UnityEngine): objects, components, transforms, maths and
// the player loop. It renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        private float endAt = float.MaxValue;
        public string name;
        internal virtual bool Ended => Time.time >= endAt;
        /// <summary>
        /// Only marks the end time; the object leaves the live list in the first Frame at or after
        /// it, and unlike Unity, child GameObjects are not destroyed with their parent, only its
        /// own components.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f) { obj.endAt = Time.time + t; }
        public static T[] FindObjectsOfType<T>() where T : Object => Live.OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public int layer;
        public readonly Transform transform;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            Live.Add(this);
            transform = (Transform)AddComponent(typeof(Transform));
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            Live.Add(c);
            PlayerLoop.Call(c, "Awake");
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        internal override bool Ended => base.Ended || gameObject.Ended;

        /// <summary>
        /// includeInactive is ignored, since nothing here has an inactive state.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            IEnumerable<T> found = gameObject.components.OfType<T>();
            foreach (Transform child in transform.children)
                found = found.Concat(child.GetComponentsInChildren<T>(includeInactive));
            return found.ToArray();
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        // Runs to the first yield at once, as Unity does.
        public void StartCoroutine(IEnumerator routine) { if (routine.MoveNext()) PlayerLoop.Coroutines.Add(routine); }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent;
        /// <summary>
        /// World values stored directly: unlike Unity, a child does not follow when its parent
        /// later moves or turns.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        public Vector3 forward => rotation * new Vector3(0f, 0f, 1f);
        public Vector3 lossyScale
        {
            get
            {
                Vector3 p = parent == null ? Vector3.one : parent.lossyScale;
                return new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
            }
        }

        // Only worldPositionStays false is used: the child sits at the parent's origin.
        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent = p;
            p.children.Add(this);
            position = p.position;
            rotation = p.rotation;
        }
    }

    public class Renderer : Component { public bool forceRenderingOff; }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public bool flipY;
    }
    public class Camera : Behaviour { }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
    }

    // The engine's frame, which the host calls.
    public static class PlayerLoop
    {
        internal static readonly List<IEnumerator> Coroutines = new List<IEnumerator>();

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            MonoBehaviour[] live = Object.Live.OfType<MonoBehaviour>().ToArray();
            foreach (MonoBehaviour b in live.Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in live) Call(b, "Update");
            foreach (MonoBehaviour b in live) Call(b, "LateUpdate");
            // Coroutines resume after LateUpdate here, whereas Unity resumes a coroutine that
            // yielded null after Update and before LateUpdate.
            foreach (IEnumerator c in Coroutines.ToArray())
                if (!c.MoveNext()) Coroutines.Remove(c);
            Object.Live.RemoveAll(o => o.Ended);
        }

        internal static void Call(object target, string method)
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(target, null);
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public float sqrMagnitude => Dot(this, this);
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1f;
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() { return $"({x:0.00}, {y:0.00}, {z:0.00})"; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        // Turns about the vertical axis only: every direction the plug-in passes is flat.
        public static Quaternion LookRotation(Vector3 forward)
        {
            float yaw = Mathf.Atan2(forward.x, forward.z) / 2f;
            return new Quaternion(0f, Mathf.Sin(yaw), 0f, Mathf.Cos(yaw));
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color clear => new Color(0f, 0f, 0f, 0f);
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Repeat(float t, float length) => t - (float)Math.Floor(t / length) * length;
    }

    public static class Random
    {
        private static readonly System.Random rng = new System.Random();
        public static float value => (float)rng.NextDouble();
        public static float Range(float min, float max) => min + value * (max - min);
    }
}
