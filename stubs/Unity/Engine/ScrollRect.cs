// Stand-in for Unity (UnityEngine.UI.ScrollRect), written from its callers: drags and scrolls move the content.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        private float verticalPosition = 1f;

        public RectTransform content;

        public float verticalNormalizedPosition
        {
            get { return verticalPosition; }
            set { verticalPosition = Mathf.Clamp01(value); }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Adds the raw delta with no clamping, elasticity or inertia, and
        /// verticalNormalizedPosition is not tied to content.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (isActiveAndEnabled && content is not null && eventData != null)
            {
                content.anchoredPosition += eventData.delta;
            }
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }

        public virtual void OnScroll(PointerEventData eventData)
        {
            if (isActiveAndEnabled && content is not null && eventData != null)
            {
                content.anchoredPosition += new Vector2(eventData.scrollDelta.x, -eventData.scrollDelta.y);
            }
        }
    }
}
