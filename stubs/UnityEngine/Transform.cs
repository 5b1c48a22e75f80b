// Stand-in for Unity's Transform: a plain hierarchy where a world position is the parent's world
// position plus the local one and a world rotation is the parent's times the local one.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform parent_;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Vector3 position
        {
            get
            {
                return parent_ == null ? localPosition : parent_.position + localPosition;
            }
            set
            {
                localPosition = parent_ == null ? value : value - parent_.position;
            }
        }

        public Quaternion rotation
        {
            get
            {
                return parent_ == null ? localRotation : parent_.rotation * localRotation;
            }
            set
            {
                localRotation = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value;
            }
        }

        public Transform parent
        {
            get
            {
                return parent_;
            }
            set
            {
                SetParent(value);
            }
        }

        public int childCount
        {
            get
            {
                return children.Count;
            }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            if (parent_ != null)
            {
                parent_.children.Remove(this);
            }
            parent_ = p;
            if (p != null)
            {
                p.children.Add(this);
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string name)
        {
            // Matches direct children by exact name only, while Unity also accepts a
            // slash-separated path further down the hierarchy.
            return children.FirstOrDefault(child => child.gameObject.name == name);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }

        internal IEnumerable<T> GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy)
            {
                return Enumerable.Empty<T>();
            }
            return gameObject.components.OfType<T>().Concat(children.ToList().SelectMany(child => child.GetComponentsInChildren<T>(includeInactive)));
        }
    }
}
