// Stand-in for Unity (UnityEngine.Sprite), written from its callers: a blank image with a size.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        public Sprite()
        {
            name = string.Empty;
        }

        public Rect rect { get; set; } = new Rect(0f, 0f, 100f, 100f);
    }
}
