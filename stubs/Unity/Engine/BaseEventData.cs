// Stand-in for Unity (UnityEngine.EventSystems.BaseEventData), written from its callers.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }
}
