// Stand-in for Unity (UnityEngine.Events.UnityAction), written from its callers.
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);
}
