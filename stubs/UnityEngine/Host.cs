// Stand-in for the Unity host program: the scene, the player loop (Awake, Start, Update,
// coroutines, then the frame's Destroys), and the input and assets that the editor would supply.
using System;
using System.Collections.Generic;
using System.Linq;
using XInputDotNetPure;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>
        /// Unscaled time gains a fixed 0.02 s each frame, where Unity's frame length follows the
        /// real clock.
        /// </summary>
        public const float FrameTime = 0.02f;

        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frameCount;
        static readonly HashSet<KeyCode> lastHeld = new HashSet<KeyCode>();
        static bool lastMouseHeld;

        public static void Frame()
        {
            frameCount++;
            Time.time += Time.deltaTime;
            Time.unscaledTime += FrameTime;
            Input.down.Clear();
            Input.down.UnionWith(Input.held.Except(lastHeld));
            Input.mouseDown = Input.mouseHeld && !lastMouseHeld;

            foreach (var behaviour in Behaviours().Where(b => !b.started))
            {
                if (Live(behaviour))
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
            }
            // Only Start and Update are called; Unity's loop also calls FixedUpdate, LateUpdate,
            // OnEnable and OnDisable, which no frame here does.
            foreach (var behaviour in Behaviours().Where(b => b.started))
            {
                if (Live(behaviour))
                {
                    behaviour.Call("Update");
                }
            }
            foreach (var coroutine in coroutines.ToList())
            {
                if (!coroutine.stopped && coroutine.owner.gameObject.activeInHierarchy && !coroutine.owner.destroyed && coroutine.Ready)
                {
                    coroutine.Step();
                }
                if (coroutine.stopped)
                {
                    coroutines.Remove(coroutine);
                    coroutine.owner.coroutines.Remove(coroutine);
                }
            }
            FlushDestroys();

            lastHeld.Clear();
            lastHeld.UnionWith(Input.held);
            lastMouseHeld = Input.mouseHeld;
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / FrameTime); i++)
            {
                Frame();
            }
        }

        // Destroys every scene object and clears input and time scale; registered prefabs stay.
        public static void Reset()
        {
            for (int pass = 0; pass < 3 && scene.Count > 0; pass++)
            {
                pendingDestroy.AddRange(scene.Where(go => go.transform.parent == null));
                FlushDestroys();
            }
            coroutines.Clear();
            Input.held.Clear();
            Input.down.Clear();
            Input.mouseHeld = false;
            lastHeld.Clear();
            lastMouseHeld = false;
            Time.timeScale = 1f;
            GamePad.Clear();
        }

        public static void SetKey(KeyCode key, bool held)
        {
            if (held)
            {
                Input.held.Add(key);
            }
            else
            {
                Input.held.Remove(key);
            }
        }

        public static void SetMouse(Vector3 position, bool leftButtonHeld)
        {
            Input.mousePosition = position;
            Input.mouseHeld = leftButtonHeld;
        }

        // Takes the hierarchy out of the scene and serves it from Resources.LoadAll.
        public static void RegisterPrefab(string path, GameObject prefab)
        {
            foreach (var transform in prefab.transform.GetComponentsInChildren<Transform>(true))
            {
                scene.Remove(transform.gameObject);
            }
            RegisterAsset(path, prefab);
        }

        // Serves an asset of any kind, such as a material, from Resources.LoadAll.
        public static void RegisterAsset(string path, Object asset)
        {
            Resources.assets[path] = asset;
        }

        // As in Unity, an exception in a script is logged and the frame goes on.
        internal static void LogException(Exception e)
        {
            // Only the type name and message are logged; Unity's Debug.LogException also keeps the
            // stack trace.
            Debug.LogError(e.GetType().Name + ": " + e.Message);
        }

        static List<MonoBehaviour> Behaviours()
        {
            return scene.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
        }

        static bool Live(MonoBehaviour behaviour)
        {
            return !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }

        static void FlushDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToList();
                pendingDestroy.Clear();
                foreach (var obj in batch.Where(o => !o.destroyed))
                {
                    var component = obj as Component;
                    var objects = component != null ? new List<Component> { component } : ((GameObject)obj).transform.GetComponentsInChildren<Component>(true).ToList();
                    foreach (var behaviour in objects.OfType<MonoBehaviour>().Where(b => b.awoken))
                    {
                        behaviour.Call("OnDestroy");
                        behaviour.StopAllCoroutines();
                    }
                    if (component != null)
                    {
                        component.gameObject.components.Remove(component);
                        component.destroyed = true;
                        continue;
                    }
                    var root = ((GameObject)obj).transform;
                    if (root.parent != null)
                    {
                        root.parent.children.Remove(root);
                    }
                    foreach (var part in objects)
                    {
                        part.destroyed = true;
                        part.gameObject.destroyed = true;
                        scene.Remove(part.gameObject);
                    }
                }
            }
        }
    }
}
