// Stand-in for Unity (UnityEngine.Transform), written from its callers: one flat 2-D space, 1 unit = 1 pixel.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Parent and child links of the object tree; position adds local positions up the parent chain
    /// and ignores scale, unlike Unity, which also applies parent rotation and scale.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPositionValue;
        internal Vector3 localScaleValue = Vector3.one;

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return localPositionValue; }
            set { localPositionValue = value; }
        }

        public Vector3 position
        {
            get { return parentValue is null ? localPositionValue : parentValue.position + localPositionValue; }
            set { localPositionValue = parentValue is null ? value : value - parentValue.position; }
        }

        public Vector3 localScale
        {
            get { return localScaleValue; }
            set { localScaleValue = value; }
        }

        public Transform parent
        {
            get { return parentValue; }
            set { SetParent(value, true); }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count)
            {
                throw new System.ArgumentOutOfRangeException(nameof(index), "Transform child out of bounds");
            }
            return children[index];
        }

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.owner.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next is null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentValue))
            {
                return;
            }
            for (Transform t = parent; t is not null; t = t.parentValue)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("SetParent: " + owner.name + " cannot become a child of its own descendant");
                    return;
                }
            }
            bool was = owner.activeInHierarchy;
            Vector3 world = position;
            if (parentValue is not null)
            {
                owner.scene = Root.owner.scene;
                parentValue.children.Remove(this);
            }
            parentValue = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = world;
            }
            StandIn.ActivationChanged(owner, was);
        }

        internal Transform Root
        {
            get
            {
                Transform t = this;
                while (t.parentValue is not null)
                {
                    t = t.parentValue;
                }
                return t;
            }
        }

        public void SetSiblingIndex(int index)
        {
            if (parentValue is null)
            {
                return;
            }
            List<Transform> list = parentValue.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Vector3 TransformPoint(Vector3 p) => position + p;

        /// <summary>
        /// Walks a copy of the children, so ones moved away mid-loop are still visited, unlike
        /// Unity's enumerator, which reads the live children by index.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }
}
