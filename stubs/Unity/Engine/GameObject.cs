// Stand-in for Unity (UnityEngine.GameObject), written from its callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Every GameObject holds its own RectTransform as its first component, where Unity gives
    /// non-UI objects a plain Transform; activation changes and added components are reported to
    /// StandIn.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly RectTransform rectTransform;
        internal SceneData scene;
        internal bool isPrefab;
        internal bool activeValue = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            rectTransform = new RectTransform();
            rectTransform.owner = this;
            components.Add(rectTransform);
            StandIn.ObjectCreated(this);
        }

        // Every object here already has its RectTransform; other components are added.
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type componentType in components)
            {
                if (componentType != typeof(RectTransform))
                {
                    AddComponent(componentType);
                }
            }
        }

        public GameObject gameObject => this;

        public Transform transform => rectTransform;

        public bool activeSelf => activeValue;

        public bool activeInHierarchy
        {
            get
            {
                Transform t = rectTransform;
                while (true)
                {
                    if (!t.owner.activeValue)
                    {
                        return false;
                    }
                    if (t.parentValue is null)
                    {
                        return !t.owner.isPrefab;
                    }
                    t = t.parentValue;
                }
            }
        }

        public void SetActive(bool value)
        {
            if (activeValue == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            activeValue = value;
            StandIn.ActivationChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.owner = this;
            components.Add(c);
            StandIn.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            foreach (Transform child in go.rectTransform.children)
            {
                Collect(child.owner, includeInactive, found);
            }
        }

        public void SendMessage(string methodName, object value = null)
        {
            StandIn.SendMessage(this, methodName, value, true, null);
        }
    }
}
