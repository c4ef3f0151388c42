// Stand-in for Unity (UnityEngine.TextAsset), written from its callers.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }
}
