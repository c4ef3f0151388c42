// Stand-in for Unity (UnityEngine.UI.Button), written from its callers: the host clicks it with OnPointerClick or onClick.Invoke().
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable && GroupsAllow())
            {
                try
                {
                    onClick.Invoke();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // As in Unity, a CanvasGroup that is not interactable on this object or a parent blocks the click.
        private bool GroupsAllow()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && !group.interactable)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
