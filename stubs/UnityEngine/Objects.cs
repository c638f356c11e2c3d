// Stand-in for the Unity engine (not rebuilt): objects, components, the transform hierarchy and
// the MonoBehaviour messages, only as far as the game's scripts call them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        /// <summary>A destroyed object counts as null, as in the engine.</summary>
        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a;
            bool bNull = !b;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        /// <summary>
        /// Destruction happens at once here, and no OnDisable or OnDestroy message is sent. Unity
        /// sends both and removes the object only at the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.DestroyTree();
            }
            else if (obj is Component c)
            {
                c.destroyed = true;
                if (c.gameObject != null)
                {
                    c.gameObject.components.Remove(c);
                }
            }
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.keepOnLoad = true;
            }
        }

        /// <summary>The active objects' components of that type, in drawing order.</summary>
        public static T[] FindObjectsOfType<T>() where T : Component
        {
            // Only the first matching component of each object is taken, so two scripts of one
            // type on one object give one entry here. Unity returns every matching component.
            return GameObject.InDrawingOrder().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).Where(c => c != null).ToArray();
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            // The copy is rebuilt by the prefab's registered code, so changes made to the original
            // after it was built are not carried over. Unity clones the original as it stands.
            GameObject copy = Player.Build(original.prefabBuilder);
            copy.transform.SetParent(parent, false);
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal Func<GameObject> prefabBuilder;
        internal bool keepOnLoad;
        bool active = true;

        public string tag = "Untagged";
        public RectTransform transform { get; private set; }

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            transform = new RectTransform();
            transform.gameObject = this;
            components.Add(transform);
            if (inScene)
            {
                roots.Add(this);
            }
        }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Only Awake is sent on activation. Unlike Unity, no OnEnable or OnDisable message follows
        /// a change of active state.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
            if (activeInHierarchy)
            {
                foreach (MonoBehaviour mb in Tree().SelectMany(g => g.GetComponents<MonoBehaviour>()).ToList())
                {
                    mb.WakeUp();
                }
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                // As the engine's serializer leaves them, a script's public lists start empty.
                foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) && f.GetValue(c) == null)
                    {
                        f.SetValue(c, Activator.CreateInstance(f.FieldType));
                    }
                }
                Player.Register(mb);
                if (activeInHierarchy && Player.building == 0)
                {
                    mb.WakeUp();
                }
            }
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    return t;
                }
            }
            return null;
        }

        public T[] GetComponents<T>() where T : class
        {
            return components.Where(c => !c.destroyed).OfType<T>().ToArray();
        }

        internal void DestroyTree()
        {
            foreach (Transform child in transform.children.ToList())
            {
                child.gameObject.DestroyTree();
            }
            foreach (Component c in components)
            {
                c.destroyed = true;
            }
            destroyed = true;
            if (transform.parent != null)
            {
                transform.parent.children.Remove(transform);
            }
            roots.Remove(this);
        }

        /// <summary>Every object in drawing order: parents before children, later siblings over earlier ones.</summary>
        internal static IEnumerable<GameObject> InDrawingOrder()
        {
            foreach (GameObject root in roots.ToList())
            {
                foreach (GameObject go in root.Tree())
                {
                    yield return go;
                }
            }
        }

        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (Transform child in transform.children.ToList())
            {
                foreach (GameObject go in child.gameObject.Tree())
                {
                    yield return go;
                }
            }
        }

        /// <summary>Finds an active object by name, or by a path such as "Columns/Col3" that ends its hierarchy path.</summary>
        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            foreach (GameObject go in InDrawingOrder())
            {
                if (go.activeInHierarchy && go.EndsWithPath(path))
                {
                    return go;
                }
            }
            return null;
        }

        bool EndsWithPath(string[] path)
        {
            Transform t = transform;
            for (int i = path.Length - 1; i >= 0; i--)
            {
                if (t == null || t.gameObject.name != path[i])
                {
                    return false;
                }
                t = t.parent;
            }
            return true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject != null ? gameObject.name : null; }
            set { gameObject.name = value; }
        }

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return parentTransform; } }

        public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }

        /// <summary>
        /// The world position is just the sum of local positions up the chain, ignoring the
        /// parents' rotation and scale, which Unity applies.
        /// </summary>
        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        /// <summary>
        /// Returns the local angles, unlike Unity, where eulerAngles combines the rotations of all
        /// parents.
        /// </summary>
        public Vector3 eulerAngles
        {
            get { return localEulerAngles; }
            set { localEulerAngles = value; }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        /// <summary>
        /// Only the position is kept in world space when worldPositionStays is true. Unlike Unity,
        /// rotation and scale are not adjusted for the new parent.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
            }
            else
            {
                GameObject.roots.Remove(gameObject);
            }
            parentTransform = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
            else
            {
                GameObject.roots.Add(gameObject);
            }
            if (worldPositionStays)
            {
                position = world;
            }
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        /// <summary>An index past the end places the transform last.</summary>
        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null)
            {
                GameObject.roots.Remove(gameObject);
                GameObject.roots.Insert(Math.Min(index, GameObject.roots.Count), gameObject);
                return;
            }
            parentTransform.children.Remove(this);
            parentTransform.children.Insert(Math.Min(index, parentTransform.children.Count), this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        /// <summary>The rectangle around the pivot, which lies in the middle.</summary>
        public Rect rect
        {
            // In Unity the size comes from the anchors together with sizeDelta. Here sizeDelta
            // alone is the size, which matches Unity only when the anchors coincide.
            get { return new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y); }
        }

        /// <summary>The rectangle in world (screen) space.</summary>
        internal Rect worldRect
        {
            get
            {
                Vector3 p = position;
                return new Rect(p.x - sizeDelta.x / 2f, p.y - sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class YieldInstruction
    {
        internal virtual bool keepWaiting { get { return false; } }
    }

    public class WaitForSeconds : YieldInstruction
    {
        readonly float until;

        /// <summary>
        /// The deadline is fixed when the object is made, so a WaitForSeconds kept and yielded
        /// again later does not wait. In Unity the wait starts when the coroutine yields it.
        /// </summary>
        public WaitForSeconds(float seconds)
        {
            until = Time.time + seconds;
        }

        internal override bool keepWaiting { get { return Time.time < until - 1e-5f; } }
    }

    public class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly IEnumerator routine;
        internal readonly MonoBehaviour owner;
        internal object waitingFor;
        internal int lastFrame = -1;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        internal override bool keepWaiting { get { return !done; } }

        internal bool Ready
        {
            get
            {
                if (waitingFor is YieldInstruction y)
                {
                    return !y.keepWaiting;
                }
                return lastFrame < Time.frameCount;
            }
        }

        /// <summary>Runs the routine up to its next yield; a yielded routine runs nested.</summary>
        internal void Step()
        {
            lastFrame = Time.frameCount;
            waitingFor = null;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                    stack.Clear();
                    break;
                }
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitingFor = top.Current;
                return;
            }
            done = true;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool awoken;
        internal bool started;
        internal int order;

        internal static MethodInfo Message(Type type, string name)
        {
            if (!messages.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, name)] = method;
            }
            return method;
        }

        internal void Send(string message)
        {
            MethodInfo method = Message(GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal void WakeUp()
        {
            if (!awoken && !destroyed)
            {
                awoken = true;
                Send("Awake");
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine co = new Coroutine(this, routine);
            Player.coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in Player.coroutines.Where(c => c.routine == routine))
            {
                co.done = true;
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.done = true;
            }
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
