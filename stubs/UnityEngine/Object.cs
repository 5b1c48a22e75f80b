// Stand-in for Unity's object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// coroutines): plain C# objects that the Host class drives frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class Object
    {
        internal bool destroyed;
        string name_;

        // A component goes by its GameObject's name.
        public string name
        {
            get
            {
                return this is Component component ? component.gameObject.name : name_;
            }
            set
            {
                // On a component this value is stored but the getter never reads it; Unity's
                // setter renames the GameObject.
                name_ = value;
            }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return o != null;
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
            return name + " (" + GetType().FullName + ")";
        }

        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                Host.pendingDestroy.Add(obj);
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Host.scene.Where(go => go.activeInHierarchy).SelectMany(go => go.components).OfType<T>().FirstOrDefault();
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<object, object>();
            // A component as original fails this cast; Unity would clone its GameObject and return
            // the matching component.
            GameObject copy = Clone(((GameObject)original).transform, null, map);
            foreach (var pair in map.Where(p => p.Key is Component))
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (var component in copy.GetComponentsInChildren<MonoBehaviour>())
            {
                component.RunAwake();
            }
            return copy;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        static GameObject Clone(Transform original, Transform parent, Dictionary<object, object> map)
        {
            // The copy keeps the exact name; Unity adds (Clone) to the root copy's name.
            var go = new GameObject(original.gameObject.name);
            go.layer = original.gameObject.layer;
            go.activeSelf_ = original.gameObject.activeSelf;
            go.transform.parent = parent;
            go.transform.localPosition = original.localPosition;
            go.transform.localRotation = original.localRotation;
            go.transform.localScale = original.localScale;
            map[original.gameObject] = go;
            map[original] = go.transform;
            foreach (var component in original.gameObject.components.Skip(1))
            {
                var created = (Component)Activator.CreateInstance(component.GetType(), true);
                created.gameObject = go;
                go.components.Add(created);
                map[component] = created;
            }
            foreach (Transform child in original)
            {
                Clone(child, go.transform, map);
            }
            return go;
        }

        // Public and [SerializeField] fields are copied; references into the cloned hierarchy
        // point to the copies, arrays are copied, materials are duplicated.
        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // NonSerialized and readonly public fields are copied too, as are types Unity
                    // cannot serialize, such as a Dictionary; Unity's Instantiate copies none of
                    // these.
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                    {
                        field.SetValue(to, CopyValue(field.GetValue(from), map));
                    }
                }
            }
            if (from is Behaviour behaviour)
            {
                ((Behaviour)to).enabled = behaviour.enabled;
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null)
            {
                return null;
            }
            if (map.TryGetValue(value, out object copy))
            {
                return copy;
            }
            if (value is Material material)
            {
                // Unity would keep the same material, as with any asset outside the cloned
                // hierarchy.
                return new Material(material);
            }
            if (value is Array array)
            {
                var newArray = (Array)array.Clone();
                for (int i = 0; i < array.Length; i++)
                {
                    newArray.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return newArray;
            }
            // A List or plain serializable object ends up shared with the original; Unity's copy
            // gets its own.
            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf_ = true;

        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            Host.scene.Add(this);
        }

        public Transform transform
        {
            get
            {
                return (Transform)components[0];
            }
        }

        public bool activeSelf
        {
            get
            {
                return activeSelf_;
            }
        }

        public bool activeInHierarchy
        {
            get
            {
                return activeSelf_ && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
            }
        }

        /// <summary>
        /// No OnEnable or OnDisable is called, unlike Unity: activating only runs a first Awake and
        /// deactivating only stops coroutines.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf_ = value;
            foreach (var behaviour in transform.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (value && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.RunAwake();
                }
                else if (!value)
                {
                    behaviour.StopAllCoroutines();
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
            {
                behaviour.RunAwake();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return transform.GetComponentsInChildren<T>(false).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return transform.GetComponentsInChildren<T>(false).ToArray();
        }

        public static GameObject Find(string name)
        {
            // Only a whole name matches; Unity's Find also takes a path such as Parent/Child.
            return Host.scene.FirstOrDefault(go => go.name == name && go.activeInHierarchy && !go.destroyed);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get
            {
                return gameObject.transform;
            }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        bool enabled_ = true;

        public bool enabled
        {
            get
            {
                return enabled_;
            }
            set
            {
                // Unity would call OnEnable or OnDisable here; this just stores the flag.
                enabled_ = value;
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal void RunAwake()
        {
            if (!awoken)
            {
                awoken = true;
                Call("Awake");
            }
        }

        // Finds the most derived parameterless method of that name, whatever its visibility.
        internal void Call(string method)
        {
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (info != null)
                {
                    try
                    {
                        // The result is dropped, so an IEnumerator Start never runs its body;
                        // Unity runs such a Start as a coroutine.
                        info.Invoke(this, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Host.LogException(e.InnerException);
                    }
                    return;
                }
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            coroutines.Add(coroutine);
            Host.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            coroutine.stopped = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var coroutine in coroutines)
            {
                coroutine.stopped = true;
            }
            coroutines.Clear();
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool stopped;
        internal int resumeFrame;
        internal double resumeTime;
        internal bool realtime;

        internal bool Ready
        {
            get
            {
                return Host.frameCount >= resumeFrame && (realtime ? Time.unscaledTime : Time.time) >= resumeTime - 1e-6;
            }
        }

        internal void Step()
        {
            bool running = false;
            try
            {
                running = routine.MoveNext();
            }
            catch (Exception e)
            {
                Host.LogException(e);
            }
            if (!running)
            {
                stopped = true;
                return;
            }
            resumeFrame = Host.frameCount + 1;
            // Any other yielded value, another Coroutine included, resumes next frame; Unity waits
            // for a yielded coroutine to end.
            var wait = routine.Current as WaitForSeconds;
            realtime = wait is WaitForSecondsRealtime;
            resumeTime = wait == null ? 0 : (realtime ? Time.unscaledTime : Time.time) + wait.seconds;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForSecondsRealtime : WaitForSeconds
    {
        public WaitForSecondsRealtime(float time) : base(time)
        {
        }
    }
}
