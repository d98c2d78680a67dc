// Stand-in for the Unity engine (UnityEngine), which is not rebuilt here: a plain in-process scene of
// GameObjects and components with Unity's life cycle (Awake, OnEnable, Start, Update, OnDisable),
// coroutines, invokes and delayed destroys. Application.RunFrame runs one frame of the loop; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        internal bool destroyed;
        static readonly List<(Object obj, float time)> doomed = new List<(Object, float)>();

        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();
        static bool Alive(Object o) => !(o is null) && !o.destroyed;

        /// <summary>
        /// Position is ignored and the clone keeps the original's rotation, unlike Unity, which
        /// places the clone at the given position and rotation.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject copy = original.Clone(parent);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        /// <summary>
        /// A zero delay destroys at once, unlike Unity, which defers destruction to the end of the
        /// current frame.
        /// </summary>
        public static void Destroy(Object obj, float t = 0)
        {
            if (t > 0) doomed.Add((obj, Time.time + t));
            else if (Alive(obj)) obj.Die();
        }

        /// <summary>
        /// A destroyed component is only marked: it stays in its object's list, so GetComponent
        /// still returns it, unlike Unity, which removes it.
        /// </summary>
        internal virtual void Die() => destroyed = true;

        internal static void DestroyDue()
        {
            foreach (var d in doomed.Where(d => d.time <= Time.time).ToList())
            {
                doomed.Remove(d);
                Destroy(d.obj);
            }
        }

        public static T FindObjectOfType<T>() where T : Component =>
            GameObject.all.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

        public static void DontDestroyOnLoad(Object target) { }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            all.Add(this);
        }

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            (c as MonoBehaviour)?.Notify();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        internal IEnumerable<T> Components<T>() => components.OfType<T>();

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            Refresh();
        }

        internal void Refresh()
        {
            foreach (var b in components.OfType<MonoBehaviour>().ToList()) b.Notify();
            foreach (var child in transform.children.ToList()) child.gameObject.Refresh();
        }

        /// <summary>
        /// No OnDisable or OnDestroy is called on the object's behaviours, unlike Unity, which
        /// calls both.
        /// </summary>
        internal override void Die()
        {
            base.Die();
            foreach (var c in components) c.destroyed = true;
            all.Remove(this);
            foreach (var child in transform.children.ToList()) child.gameObject.Die();
            transform.SetParent(null);
        }

        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(name) { activeSelf = false };
            copy.transform.rotation = transform.rotation;
            foreach (var c in components.Where(c => !(c is Transform))) copy.Attach(c.Copy());
            foreach (var child in transform.children.ToList()) child.gameObject.Clone(copy.transform);
            copy.transform.SetParent(parent);
            copy.SetActive(activeSelf);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        /// <summary>
        /// This is a shallow copy: fields pointing at objects inside the copied hierarchy still
        /// point at the originals, and reference fields such as lists are shared. Unity instead
        /// remaps references to the clone's own objects.
        /// </summary>
        internal virtual Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component, IEnumerable
    {
        public Transform parent { get; private set; }
        internal readonly List<Transform> children = new List<Transform>();
        public Quaternion rotation = Quaternion.identity;

        public void SetParent(Transform p)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            gameObject.Refresh();
        }

        public Transform Find(string path) =>
            path.Split('/').Aggregate(this, (t, part) => t?.children.FirstOrDefault(c => c.name == part));

        public void Rotate(Vector3 eulers) => rotation = rotation * Quaternion.Euler(eulers);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class MonoBehaviour : Component
    {
        class Routine { public IEnumerator it; public float wake; public int frame; }
        class Invoker { public string method; public float due, rate; }

        bool awoken, started;
        /// <summary>
        /// Follows only whether the object is active in the hierarchy, since there is no
        /// per-behaviour enabled flag, unlike Unity, where isActiveAndEnabled also needs enabled.
        /// </summary>
        internal bool enabledNow;
        public bool isActiveAndEnabled => enabledNow;
        List<Routine> routines = new List<Routine>();
        List<Invoker> invokes = new List<Invoker>();

        internal override Component Copy()
        {
            var copy = (MonoBehaviour)base.Copy();
            copy.awoken = copy.started = copy.enabledNow = false;
            copy.routines = new List<Routine>();
            copy.invokes = new List<Invoker>();
            return copy;
        }

        internal void Notify()
        {
            bool now = gameObject.activeInHierarchy;
            if (now == enabledNow) return;
            enabledNow = now;
            if (now)
            {
                if (!awoken)
                {
                    awoken = true;
                    Call("Awake");
                }
                if (enabledNow) Call("OnEnable");
            }
            else
            {
                StopAllCoroutines();
                Call("OnDisable");
            }
        }

        object Call(string method)
        {
            try
            {
                return GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
                return null;
            }
        }

        internal void Frame()
        {
            if (!started)
            {
                started = true;
                Call("Start");
            }
            Call("Update");
        }

        internal void Tick()
        {
            foreach (var r in routines.ToList())
                if (routines.Contains(r) && Time.time >= r.wake && Application.frameCount > r.frame) Step(r);
            foreach (var i in invokes.ToList())
                if (invokes.Contains(i) && Time.time >= i.due)
                {
                    i.due = Time.time + i.rate;
                    if (i.rate < 0) invokes.Remove(i);
                    Call(i.method);
                }
        }

        public void StartCoroutine(IEnumerator routine)
        {
            var r = new Routine { it = routine };
            routines.Add(r);
            Step(r);
        }

        public void StartCoroutine(string method) => StartCoroutine((IEnumerator)Call(method));

        void Step(Routine r)
        {
            if (!r.it.MoveNext()) routines.Remove(r);
            r.frame = Application.frameCount;
            // Any yielded value other than WaitForSeconds, a nested IEnumerator included, waits a
            // single frame, unlike Unity, which runs a yielded coroutine to its end first.
            r.wake = r.it.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
        }

        public void StopAllCoroutines() => routines = new List<Routine>();

        public void Invoke(string method, float time) =>
            invokes.Add(new Invoker { method = method, due = Time.time + time, rate = -1 });

        public void InvokeRepeating(string method, float time, float repeatRate) =>
            invokes.Add(new Invoker { method = method, due = Time.time + time, rate = repeatRate });

        public void CancelInvoke(string method) => invokes.RemoveAll(i => i.method == method);

        public static void print(object message) => Debug.Log(message);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }

        internal static void Advance(float delta)
        {
            deltaTime = delta;
            time += delta;
        }
    }

    public static class Application
    {
        static readonly ConcurrentQueue<Action> calls = new ConcurrentQueue<Action>();
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static int frameCount { get; private set; }
        public static event Action quitting;

        /// <summary>
        /// Only raises quitting and keeps running, unlike a Unity player, which then shuts down.
        /// </summary>
        public static void Quit() => quitting?.Invoke();

        // Queues a call for the main thread: it runs during the next frame.
        internal static void Enqueue(Action call) => calls.Enqueue(call);

        // One frame of the player loop: queued calls, Start and Update, coroutines and invokes, delayed destroys.
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            frameCount++;
            for (int n = calls.Count; n > 0 && calls.TryDequeue(out var call); n--) Guard(call);
            var live = GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.Components<MonoBehaviour>()).ToList();
            foreach (var b in live.Where(b => b.enabledNow)) Guard(b.Frame);
            foreach (var b in live.Where(b => b.enabledNow)) Guard(b.Tick);
            Object.DestroyDue();
        }

        static void Guard(Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public class HideInInspector : Attribute { }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 left => new Vector3(-1, 0, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        System.Numerics.Quaternion q;
        public float x => q.X;
        public float y => q.Y;
        public float z => q.Z;
        public float w => q.W;
        public static Quaternion identity => new Quaternion { q = System.Numerics.Quaternion.Identity };

        // Unity's order: about Z, then X, then Y.
        public static Quaternion Euler(Vector3 e) => new Quaternion
        {
            q = System.Numerics.Quaternion.CreateFromYawPitchRoll(e.y * MathF.PI / 180, e.x * MathF.PI / 180, e.z * MathF.PI / 180)
        };

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion { q = a.q * b.q };
        public override string ToString() => $"({x:0.###}, {y:0.###}, {z:0.###}, {w:0.###})";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
        public static Color black => new Color(0, 0, 0);
    }

    public class Camera : Component { }

    public class MeshRenderer : Component
    {
        public Material material = new Material();
    }

    public class Material
    {
        public Texture2D mainTexture;
    }

    // Keeps the image's bytes: nothing is decoded or drawn.
    public class Texture2D : Object
    {
        public byte[] bytes;
        public Texture2D(int width, int height) { }

        /// <summary>
        /// Returns true for any bytes, unlike Unity, which returns false on data it can't decode.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            bytes = data;
            return true;
        }
    }
}
