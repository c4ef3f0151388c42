// Stand-in for Unity (UnityEngine.UI.Text), written from its callers.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
    }
}
