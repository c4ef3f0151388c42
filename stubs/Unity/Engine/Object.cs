// Stand-in for Unity (UnityEngine.Object), written from its callers.
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Destroyed is only a flag: a destroyed Object still exists as a C# reference but compares
    /// equal to null and converts to false, while two live objects are equal only as the same
    /// reference.
    /// </summary>
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() => objectName;

        internal virtual void SetName(string value) => objectName = value;

        internal Object ShallowCopy()
        {
            Object copy = (Object)MemberwiseClone();
            copy.destroyed = false;
            return copy;
        }

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (a is null || b is null)
            {
                return !a && !b;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other)
        {
            if (other is not null && other is not Object)
            {
                return false;
            }
            return this == (Object)other;
        }

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null);

        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent);

        public static void Destroy(Object obj) => StandIn.Destroy(obj, 0f);

        public static void Destroy(Object obj, float t) => StandIn.Destroy(obj, t);

        public static void DontDestroyOnLoad(Object target) => StandIn.DontDestroyOnLoad(target);

        public static T FindObjectOfType<T>() where T : Object => StandIn.FindObjectOfType<T>();
    }
}
