// Stand-in for Unity (UnityEngine.UI.InputField), written from its callers.
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public string text { get; set; } = string.Empty;
    }
}
