// Stand-in for Unity (UnityEngine.UI.Graphic), written from its callers.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }
}
