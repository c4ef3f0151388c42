// Stand-in for Unity (UnityEngine.HideInInspector), written from its callers.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }
}
