// Stand-in for the game engine's object model (UnityEngine): objects, game objects, components,
// transforms, and the scene with its frame loop (Start, Update, coroutines, OnGUI, delayed
// Destroy, OnDestroy). Not the engine: only what the plugin calls and the host's part needs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static GameObject Instantiate(GameObject original) => Scene.Copy(original, null, null, null);
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) => Scene.Copy(original, position, rotation, null);
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent) => Scene.Copy(original, position, rotation, parent);

        public static void Destroy(Object obj) => Scene.Destroy(obj);
        public static void Destroy(Object obj, float t) => Scene.delayed.Add((obj, Time.time + t));
        // No scene is ever unloaded here, so every object already lives across level loads.
        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => Scene.Find(type, Scene.Live());
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;
        internal bool isAsset;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            transform = (Transform)Attach(new Transform(), false);
            Scene.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes in this stub. Unity also sends OnEnable or OnDisable, and Awake on
        /// a first activation, to the object's components.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        internal Component AddComponent(Type type) => Attach((Component)Activator.CreateInstance(type), true);

        internal Component Attach(Component c, bool awake)
        {
            c.gameObject = this;
            components.Add(c);
            if (awake && !isAsset && activeInHierarchy)
            {
                Scene.Send(c, "Awake");
            }
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.Where(t => t.gameObject.activeSelf).SelectMany(t => t.gameObject.GetComponentsInChildren<T>())).ToArray();

        public static GameObject[] FindGameObjectsWithTag(string tag) => Scene.Live().Where(g => g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine) => Scene.Step(new Scene.Routine { owner = this, steps = routine });
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Transform : Component
    {
        internal Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 position
        {
            // World position is the parent's position plus the local offset. The parent's rotation
            // and scale are ignored here, unlike Unity.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        /// <summary>Setting the parent keeps the world position; children follow their parent.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 world = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = world;
            }
        }

        internal Vector3 lossyScale
        {
            get
            {
                Vector3 up = parent == null ? new Vector3(1f, 1f, 1f) : parent.lossyScale;
                return new Vector3(up.x * localScale.x, up.y * localScale.y, up.z * localScale.z);
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    /// <summary>The one scene of the stand-in engine, with its assets and its frame loop.</summary>
    internal static class Scene
    {
        internal class Routine
        {
            internal MonoBehaviour owner;
            internal IEnumerator steps;
            internal float due;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(Object obj, float due)> delayed = new List<(Object, float)>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static List<GameObject> Live() => objects.Where(g => !g.isAsset && g.activeInHierarchy).ToList();

        internal static Object[] Find(Type type, IEnumerable<GameObject> among) =>
            among.SelectMany(g => type == typeof(GameObject) ? new Object[] { g } : g.components.Where(type.IsInstanceOfType).ToArray()).ToArray();

        /// <summary>Calls a life-cycle method (Awake, Start, Update, OnGUI, OnDestroy) where the component has one.</summary>
        internal static void Send(Component c, string message)
        {
            Type type = c.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }
            try
            {
                method?.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static void Step(Routine r)
        {
            bool more;
            try
            {
                more = r.steps.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                more = false;
            }
            routines.Remove(r);
            if (more)
            {
                r.due = Time.time + ((r.steps.Current as WaitForSeconds)?.seconds ?? 0f);
                routines.Add(r);
            }
        }

        internal static void Frame(float dt)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            List<GameObject> scene = Live();
            List<MonoBehaviour> live = scene.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in live.Where(b => !b.started))
            {
                if (b.isActiveAndEnabled && !b.destroyed)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (MonoBehaviour b in live.Where(b => b.started))
            {
                if (b.isActiveAndEnabled && !b.destroyed)
                {
                    Send(b, "Update");
                }
            }
            // Bodies only drift at their velocity, with no gravity, drag or collisions, unlike
            // Unity's physics.
            foreach (Rigidbody body in Find(typeof(Rigidbody), scene).Cast<Rigidbody>())
            {
                body.transform.position += body.velocity * dt;
            }
            // A routine started during this frame's Start or Update already has due equal to
            // Time.time, so it takes its second step in the same frame. Unity resumes a yield-null
            // coroutine only on the next frame.
            foreach (Routine r in routines.ToList())
            {
                if (r.owner.destroyed)
                {
                    routines.Remove(r);
                }
                else if (r.due <= Time.time && r.owner.isActiveAndEnabled)
                {
                    Step(r);
                }
            }
            // OnGUI runs once per frame here, while Unity may call it several times a frame, once
            // per GUI event.
            GUI.drawn.Clear();
            foreach (MonoBehaviour b in live.Where(b => b.isActiveAndEnabled && !b.destroyed))
            {
                Send(b, "OnGUI");
            }
            foreach ((Object obj, float due) d in delayed.Where(d => d.due <= Time.time).ToList())
            {
                delayed.Remove(d);
                Destroy(d.obj);
            }
        }

        /// <summary>
        /// Destruction is immediate here, so the object compares equal to null at once. Unity
        /// delays actual destruction until after the current Update loop.
        /// </summary>
        internal static void Destroy(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList())
                {
                    Destroy(child.gameObject);
                }
                foreach (Component c in go.components.ToList())
                {
                    Destroy(c);
                }
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                Send(c, "OnDestroy");
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        /// <summary>
        /// Copies an object with its children and components. Fields that point inside the original
        /// point at the copy's counterpart; other references stay.
        /// </summary>
        internal static GameObject Copy(GameObject original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<Object, Object>();
            GameObject root = Clone(original, map);
            root.name = original.name + "(Clone)";
            root.transform.parent = parent;
            root.transform.position = position ?? original.transform.position;
            root.transform.rotation = rotation ?? original.transform.rotation;
            foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                // The walk up the type chain stops at MonoBehaviour, so a script's
                // Behaviour.enabled is not copied and a disabled script comes back enabled. Every
                // other instance field, private and unserialized ones included, is copied. Unity's
                // Instantiate copies enabled and only serialized fields.
                for (Type t = pair.Key.GetType(); t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        f.SetValue(pair.Value, Remap(f.GetValue(pair.Key), map));
                    }
                }
            }
            foreach (Component c in map.Values.OfType<Component>().ToList())
            {
                if (c.gameObject.activeInHierarchy)
                {
                    Send(c, "Awake");
                }
            }
            return root;
        }

        static GameObject Clone(GameObject from, Dictionary<Object, Object> map)
        {
            var go = new GameObject(from.name) { tag = from.tag, activeSelf = from.activeSelf };
            map[from] = go;
            map[from.transform] = go.transform;
            go.transform.localPosition = from.transform.localPosition;
            go.transform.rotation = from.transform.rotation;
            go.transform.localScale = from.transform.localScale;
            foreach (Component c in from.components.Where(c => !(c is Transform)))
            {
                map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType()), false);
            }
            foreach (Transform child in from.transform.children)
            {
                GameObject copy = Clone(child.gameObject, map);
                copy.transform.parent = go.transform;
                copy.transform.localPosition = child.localPosition;
            }
            return go;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object counterpart) ? counterpart : o;
                case Array array:
                    var copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++)
                    {
                        copy.SetValue(Remap(array.GetValue(i), map), i);
                    }
                    return copy;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        newList.Add(Remap(item, map));
                    }
                    return newList;
                default:
                    // Other references, dictionaries among them, end up shared between the
                    // original and the copy. Unity does not copy an unserialized field at all.
                    return value;
            }
        }

        /// <summary>Empties the scene and its assets and sets the clock back.</summary>
        internal static void Reset()
        {
            foreach (GameObject go in objects.ToList())
            {
                Destroy(go);
            }
            objects.Clear();
            delayed.Clear();
            routines.Clear();
            Time.time = 0f;
            Time.deltaTime = 0f;
        }
    }
}
