// Stand-in for Unity (UnityEngine.UI.InputField), written from its callers.
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEngine.Events.UnityEvent<string>
        {
        }

        public string text { get; set; } = string.Empty;
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
    }
}
