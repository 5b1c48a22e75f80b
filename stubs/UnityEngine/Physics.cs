// Stand-in for Unity's physics: axis-aligned box colliders of active objects, ray and box queries
// over them, and a Rigidbody that moves its transform directly (no simulation).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        Ignore
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezeRotation = 112
    }

    public class BoxCollider : Component
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        public bool isTrigger;

        internal Vector3 Min
        {
            get
            {
                return transform.position + center - Scaled / 2;
            }
        }

        internal Vector3 Scaled
        {
            get
            {
                // Scales by this object's localScale only, while Unity sizes a box collider by its
                // world (lossy) scale.
                return new Vector3(size.x * transform.localScale.x, size.y * transform.localScale.y, size.z * transform.localScale.z);
            }
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        public RigidbodyConstraints constraints;

        public Vector3 position
        {
            get
            {
                return transform.position;
            }
        }

        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
        {
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Transform transform;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            // Tests every layer, while Unity's Raycast without a mask skips the Ignore Raycast
            // layer.
            hitInfo = Hits(ray.origin, ray.direction, maxDistance, ~0).FirstOrDefault();
            return hitInfo.transform != null;
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask)
        {
            int count = 0;
            foreach (var hit in Hits(origin, direction, maxDistance, layerMask).Take(results.Length))
            {
                results[count++] = hit;
            }
            return count;
        }

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // The orientation argument is ignored and the box stays axis-aligned, while Unity
            // rotates the checked box by it.
            return Colliders(layerMask, queryTriggerInteraction != QueryTriggerInteraction.Ignore).Any(box =>
            {
                Vector3 min = box.Min;
                Vector3 max = min + box.Scaled;
                return min.x < center.x + halfExtents.x && center.x - halfExtents.x < max.x
                    && min.y < center.y + halfExtents.y && center.y - halfExtents.y < max.y
                    && min.z < center.z + halfExtents.z && center.z - halfExtents.z < max.z;
            });
        }

        static IEnumerable<BoxCollider> Colliders(int layerMask, bool triggers)
        {
            return Host.scene.Where(go => go.activeInHierarchy && (layerMask & 1 << go.layer) != 0)
                .SelectMany(go => go.GetComponents<BoxCollider>()).Where(box => triggers || !box.isTrigger).ToList();
        }

        // Slab test of the ray against each box, nearest first.
        static IEnumerable<RaycastHit> Hits(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            direction.Normalize();
            var hits = new List<RaycastHit>();
            foreach (var box in Colliders(layerMask, true))
            {
                float[] o = { origin.x, origin.y, origin.z };
                float[] d = { direction.x, direction.y, direction.z };
                Vector3 minV = box.Min;
                Vector3 maxV = minV + box.Scaled;
                float[] min = { minV.x, minV.y, minV.z };
                float[] max = { maxV.x, maxV.y, maxV.z };
                // Starting at 0 means a ray whose origin is inside a box hits it at distance 0,
                // while Unity reports no hit for colliders that contain the origin.
                float near = 0;
                float far = maxDistance;
                for (int i = 0; i < 3 && near <= far; i++)
                {
                    if (d[i] == 0)
                    {
                        if (o[i] < min[i] || o[i] > max[i])
                        {
                            far = -1;
                        }
                        continue;
                    }
                    float t1 = (min[i] - o[i]) / d[i];
                    float t2 = (max[i] - o[i]) / d[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far)
                {
                    hits.Add(new RaycastHit { point = origin + direction * near, distance = near, transform = box.transform });
                }
            }
            return hits.OrderBy(hit => hit.distance);
        }
    }
}
