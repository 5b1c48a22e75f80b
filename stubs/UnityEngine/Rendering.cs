// Stand-in for Unity's rendering side: there is no renderer here, so Camera only turns screen
// points into rays, renderers hold their state, animators keep nothing, and Debug writes lines
// to stdout.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                // Any enabled camera counts here, while Unity's Camera.main requires the
                // MainCamera tag.
                return Host.scene.Where(go => go.activeInHierarchy).Select(go => go.GetComponent<Camera>()).FirstOrDefault(camera => camera != null && camera.enabled);
            }
        }

        // A plain orthographic view of 640x480 pixels, 32 pixels to a world unit, centred on the
        // camera and looking along its forward axis.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Quaternion rotation = transform.rotation;
            Vector3 origin = transform.position + rotation * Vector3.right * ((position.x - 320) / 32) + rotation * Vector3.up * ((position.y - 240) / 32);
            return new Ray(origin, rotation * Vector3.forward);
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;

        public Material(string name)
        {
            this.name = name;
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] materials = { new Material("Default") };

        public Material material
        {
            get
            {
                // Returns the stored material itself, while Unity's getter first swaps in a copy
                // that belongs to this renderer.
                return materials[0];
            }
            set
            {
                materials[0] = value;
            }
        }
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public class Animator : Behaviour
    {
        public static int StringToHash(string name)
        {
            return name.Aggregate(17, (hash, c) => hash * 31 + c);
        }

        public void SetBool(int id, bool value)
        {
        }

        public void SetFloat(int id, float value)
        {
        }

        public void SetTrigger(int id)
        {
        }

        public void Rebind()
        {
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void DrawRay(Vector3 start, Vector3 dir)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color;

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}
