// Stand-in for Unity: Instantiate's deep copy of an object tree, remapping references inside the tree to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// Copies a GameObject tree for Instantiate: CloneTree builds the copied objects and components
    /// and fills the map from each original to its copy, then CopyFields copies the fields of each
    /// non-Transform component through that map, so references into the tree point at the copies.
    /// </summary>
    internal static class Cloner
    {
        private const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static Object Instantiate(Object original, Transform parent)
        {
            if (original is null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.owner;
            if (source is null)
            {
                // Anything not on a GameObject is copied memberwise, so its reference fields stay
                // shared with the original, unlike Unity, which copies the object's serialized
                // data.
                return original.ShallowCopy();
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            StandIn.deferDepth++;
            try
            {
                copy = CloneTree(source, map);
                foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
                {
                    if (pair.Key is Component c && c is not Transform)
                    {
                        CopyFields(c, (Component)pair.Value, map);
                    }
                }
                copy.name = source.name + "(Clone)";
                if (parent is not null)
                {
                    copy.transform.SetParent(parent, false);
                }
            }
            finally
            {
                StandIn.EndDefer();
            }
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name) { activeValue = source.activeValue };
            map[source] = copy;
            RectTransform st = source.rectTransform;
            RectTransform ct = copy.rectTransform;
            map[st] = ct;
            ct.localPositionValue = st.localPositionValue;
            ct.localScaleValue = st.localScaleValue;
            ct.sizeDeltaValue = st.sizeDeltaValue;
            ct.pivotValue = st.pivotValue;
            foreach (Component c in source.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                // Built without running constructors or field initializers; fields declared on
                // MonoBehaviour, Behaviour and Component keep their defaults, and CopyFields
                // overwrites the rest.
                Component componentCopy = (Component)RuntimeHelpers.GetUninitializedObject(c.GetType());
                componentCopy.owner = copy;
                if (c is Behaviour b)
                {
                    ((Behaviour)componentCopy).enabledValue = b.enabledValue;
                }
                copy.components.Add(componentCopy);
                map[c] = componentCopy;
                StandIn.ComponentAdded(componentCopy);
            }
            foreach (Transform child in source.rectTransform.children)
            {
                GameObject childCopy = CloneTree(child.owner, map);
                childCopy.rectTransform.parentValue = ct;
                ct.children.Add(childCopy.rectTransform);
            }
            return copy;
        }

        private static void CopyFields(Component source, Component copy, Dictionary<object, object> map)
        {
            // Copies every instance field, private and non-serialized ones and delegates included,
            // where Unity copies only serialized fields.
            for (Type t = source.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    f.SetValue(copy, CloneValue(f.GetValue(source), map));
                }
            }
        }

        private static object CloneValue(object value, Dictionary<object, object> map)
        {
            if (value == null)
            {
                return null;
            }
            if (map.TryGetValue(value, out object mapped))
            {
                return mapped;
            }
            if (value is Object || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            switch (value)
            {
                case Array array:
                    Array newArray = (Array)array.Clone();
                    Type element = array.GetType().GetElementType();
                    if (!element.IsValueType && element != typeof(string))
                    {
                        for (int i = 0; i < newArray.Length; i++)
                        {
                            newArray.SetValue(CloneValue(array.GetValue(i), map), i);
                        }
                    }
                    return newArray;
                case Delegate d:
                    return Remap(d, map);
                case UnityEventBase ue:
                    return ue.CloneWith(d => Remap(d, map));
                case EventTrigger.Entry entry:
                    return new EventTrigger.Entry { eventID = entry.eventID, callback = (EventTrigger.TriggerEvent)CloneValue(entry.callback, map) };
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(CloneValue(item, map));
                }
                return list;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary dict = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in (IDictionary)value)
                {
                    dict[CloneValue(e.Key, map)] = CloneValue(e.Value, map);
                }
                return dict;
            }
            return value;
        }

        private static Delegate Remap(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate single in d.GetInvocationList())
            {
                Delegate part = single;
                if (single.Target != null && map.TryGetValue(single.Target, out object target))
                {
                    part = Delegate.CreateDelegate(single.GetType(), target, single.Method);
                }
                result = Delegate.Combine(result, part);
            }
            return result;
        }
    }
}
