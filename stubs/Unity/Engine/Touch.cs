// Stand-in for Unity (UnityEngine.Touch), written from its callers.
namespace UnityEngine
{
    public struct Touch
    {
        public Vector2 position { get; set; }
    }
}
