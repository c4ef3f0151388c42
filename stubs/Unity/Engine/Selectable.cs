// Stand-in for Unity (UnityEngine.UI.Selectable), written from its callers.
namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }
}
