// Stand-in for the core of the Unity engine (objects, components, lifecycle, frames, coroutines,
// Invoke, Destroy, Instantiate): written from what src/ calls. It is not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        internal bool destroyed;

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Clones the original's object and its components, placed and activated.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copy = new GameObject(source.name + "(Clone)", false) { layer = source.layer };
            // Only the source's own components are copied, not its child objects, unlike Unity,
            // whose Instantiate clones the whole hierarchy below the original.
            foreach (Component c in source.components.Where(c => !(c is Transform)))
                copy.Attach(c.CloneFor(copy));
            copy.transform.SetPositionAndRotation(position, rotation);
            copy.transform.localScale = source.transform.localScale;
            copy.transform.parent = parent;
            copy.SetActive(source.activeSelf);
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.components.First(c => c.GetType() == original.GetType());
        }

        /// <summary>Destroys at the end of the frame in which the delay runs out.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj) Host.destroys.Add((obj, Host.now + t));
        }

        internal virtual void Teardown() => destroyed = true;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal bool awoken;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t; t = t.parent)
                if (t.GetComponent<T>() is T found) return found;
            return default;
        }

        /// <summary>
        /// This search ignores whether objects are active, unlike Unity, whose
        /// GetComponentInChildren without includeInactive returns only components found on active
        /// objects.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            if (GetComponent<T>() is T found) return found;
            return transform.children.Select(c => c.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        }

        internal virtual Component CloneFor(GameObject owner)
        {
            var c = (Component)MemberwiseClone();
            c.gameObject = owner;
            c.awoken = false;
            return c;
        }

        internal virtual void Activate() => awoken = true;
        internal virtual void Deactivate() { }

        internal override void Teardown()
        {
            if (!this) return;
            if (gameObject.activeSelf) Deactivate();
            base.Teardown();
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (awoken && gameObject.activeSelf) Message(value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => this && gameObject.activeSelf && isEnabled;

        /// <summary>Calls a message method (public or private) by name, when the script has one.</summary>
        internal void Message(string method, object arg = null)
        {
            var key = (GetType(), method);
            if (!messages.TryGetValue(key, out MethodInfo m))
                messages[key] = m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            m?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { arg }, null);
        }

        internal override void Activate()
        {
            if (!awoken)
            {
                awoken = true;
                Message("Awake");
            }
            if (isEnabled && this) Message("OnEnable");
        }

        internal override void Deactivate()
        {
            if (isEnabled) Message("OnDisable");
        }

        internal override void Teardown()
        {
            bool ran = awoken && this;
            base.Teardown();
            if (ran) Message("OnDestroy");
        }
    }

    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal double due;
        internal int dueFrame;
        internal bool stopped;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        /// <summary>Runs to the next yield: null waits a frame, WaitForSeconds that long, an IEnumerator runs nested.</summary>
        internal void Step()
        {
            while (stack.Count > 0 && !stopped)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                due = Host.now + (top.Current is WaitForSeconds wait ? wait.seconds : 0f);
                dueFrame = Host.frame + 1;
                return;
            }
            stopped = true;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            Host.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void Invoke(string methodName, float time) => Host.invokes.Add((this, methodName, Host.now + time));

        public void CancelInvoke() => Host.invokes.RemoveAll(i => i.owner == (object)this);

        internal void StopCoroutines()
        {
            foreach (Coroutine c in Host.coroutines.Where(c => c.owner == (object)this)) c.stopped = true;
        }

        internal override Component CloneFor(GameObject owner)
        {
            var c = (MonoBehaviour)base.CloneFor(owner);
            c.started = false;
            return c;
        }

        internal override void Deactivate()
        {
            base.Deactivate();
            StopCoroutines();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public int layer;
        public bool activeSelf { get; private set; }

        public GameObject(string name) : this(name, true) { }

        /// <summary>Host-side: a scene object built inactive, so it can be wired before its Awake.</summary>
        public GameObject(string name, bool active)
        {
            this.name = name;
            activeSelf = active;
            transform = Attach(new Transform());
            Host.objects.Add(this);
        }

        internal T Attach<T>(T c) where T : Component
        {
            c.gameObject = this;
            components.Add(c);
            if (activeSelf) c.Activate();
            return c;
        }

        public T AddComponent<T>() where T : Component, new() => Attach(new T());

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault(c => (Object)(object)c);

        /// <summary>Host-side: every live component, for the example's show.</summary>
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// Only this object's own components are activated or deactivated, unlike Unity, where
        /// deactivating a parent also makes its children inactive in the hierarchy.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelf == value || !this) return;
            activeSelf = value;
            foreach (Component c in components.ToArray())
                if (value) c.Activate(); else c.Deactivate();
        }

        /// <summary>Host-side: delivers a message such as OnCollisionEnter to every script.</summary>
        public void SendMessage(string methodName, object value)
        {
            // A message that no script defines is dropped silently, unlike Unity's SendMessage,
            // whose default option logs an error when nothing receives it.
            foreach (Behaviour b in components.OfType<MonoBehaviour>().ToArray()) b.Message(methodName, value);
        }

        internal override void Teardown()
        {
            if (!this) return;
            foreach (Transform child in transform.children.ToArray()) child.gameObject.Teardown();
            foreach (Component c in components.ToArray()) c.Teardown();
            base.Teardown();
            transform.parent = null;
            Host.objects.Remove(this);
        }
    }

    public class Transform : Component
    {
        /// <summary>World values: the stand-in does not compose a child's pose with its parent's.</summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Quaternion localRotation { get => rotation; set => rotation = value; }
        public Vector3 up => rotation * Vector3.up;

        internal Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            rotation = relativeTo == Space.World ? turn * rotation : rotation * turn;
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }
    }

    public enum Space { World, Self }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time => (float)Host.now;
    }

    /// <summary>
    /// Host-side entries, with no counterpart in src/: the scene's objects, stepping frames with a fixed
    /// time step, resetting for a new room, and the one line a sound, effect or pulse prints.
    /// </summary>
    public static class Host
    {
        public const float frameTime = 0.02f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, double due)> invokes = new List<(MonoBehaviour, string, double)>();
        internal static readonly List<(Object target, double due)> destroys = new List<(Object, double)>();
        internal static int frame;
        internal static double now => frame * (double)frameTime;

        public static void Reset()
        {
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            frame = 0;
            RenderSettings.skybox = null;
            AudioListener.pause = false;
        }

        /// <summary>One frame: Start/Update of each active, enabled script, then the coroutines, Invokes and Destroys due.</summary>
        public static void Step()
        {
            frame++;
            Time.deltaTime = frameTime;
            foreach (GameObject go in objects.ToArray())
                foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (!b.isActiveAndEnabled) continue;
                    if (!b.started)
                    {
                        b.started = true;
                        b.Message("Start");
                    }
                    if (b.isActiveAndEnabled) b.Message("Update");
                }

            foreach (Coroutine c in coroutines.ToArray())
                if (!c.stopped && c.dueFrame <= frame && Due(c.due)) c.Step();
            coroutines.RemoveAll(c => c.stopped);

            foreach (var call in invokes.Where(i => Due(i.due)).ToArray())
            {
                invokes.Remove(call);
                if (call.owner) call.owner.Message(call.method);
            }

            foreach (var d in destroys.Where(d => Due(d.due)).ToArray())
            {
                destroys.Remove(d);
                d.target.Teardown();
            }
        }

        private static bool Due(double due) => due <= now + 1e-6;

        internal static void Log(FormattableString line) => Console.WriteLine(FormattableString.Invariant($"[{now,6:0.00}] ") + FormattableString.Invariant(line));
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    /// <summary>
    /// Does nothing here, and AddComponent never reads it, unlike Unity, which adds the required
    /// component when the script is added.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { }
    }
}
