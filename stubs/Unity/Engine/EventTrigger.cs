// Stand-in for Unity (UnityEngine.EventSystems.EventTrigger), written from its callers: the host delivers taps and drags through its On* methods.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Only nine pointer and drag kinds have handler methods here, so entries for Drop, Select,
    /// Submit and the other kinds never run in this stub, unlike Unity's EventTrigger.
    /// </summary>
    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        /// <summary>
        /// Unlike Unity, nothing is delivered while this trigger is not active and enabled, a
        /// callback's exception is logged and later entries still run, and entries are read from a
        /// copy.
        /// </summary>
        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            foreach (Entry entry in triggers.ToArray())
            {
                if (entry.eventID == id && entry.callback != null)
                {
                    try
                    {
                        entry.callback.Invoke(eventData);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);

        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);

        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);

        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);

        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);

        public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);

        public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);

        public virtual void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);

        public virtual void OnScroll(PointerEventData eventData) => Execute(EventTriggerType.Scroll, eventData);
    }
}
