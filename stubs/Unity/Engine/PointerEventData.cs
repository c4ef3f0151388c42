// Stand-in for Unity (UnityEngine.EventSystems.PointerEventData), written from its callers: the host fills it in.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 scrollDelta { get; set; }
        public GameObject pointerPress { get; set; }
        public InputButton button { get; set; }
    }
}
