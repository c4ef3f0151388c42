// Stand-in for Unity (UnityEngine.Events.UnityEventBase), written from its callers: a list of listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public abstract class UnityEventBase
    {
        internal List<Delegate> listeners = new List<Delegate>();

        internal UnityEventBase CloneWith(Func<Delegate, Delegate> remap)
        {
            UnityEventBase copy = (UnityEventBase)MemberwiseClone();
            copy.listeners = listeners.ConvertAll(d => remap(d));
            return copy;
        }
    }
}
