// Stand-in for Unity (UnityEngine.EventSystems.EventTriggerType), written from its callers.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Numbered in declaration order from PointerEnter as 0 to Cancel as 16.
    /// </summary>
    public enum EventTriggerType
    {
        PointerEnter,
        PointerExit,
        PointerDown,
        PointerUp,
        PointerClick,
        Drag,
        Drop,
        Scroll,
        UpdateSelected,
        Select,
        Deselect,
        Move,
        InitializePotentialDrag,
        BeginDrag,
        EndDrag,
        Submit,
        Cancel
    }
}
