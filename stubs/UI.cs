// Stands in for Unity's UI, its event system and TextMeshPro, which no package registry serves:
// only the members the game and its start call.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color;
        public RectTransform rectTransform => gameObject.transform;
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 delta;
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public enum EventTriggerType
    {
        Drag,
        EndDrag
    }

    /// <summary>
    /// Hands each drag event that its object gets on to the callbacks of its entries of that type.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IDragHandler, IEndDragHandler
    {
        public class TriggerEvent
        {
            Action<BaseEventData> listeners;

            public void AddListener(Action<BaseEventData> call) => listeners += call;

            internal void Invoke(BaseEventData eventData) => listeners?.Invoke(eventData);
        }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        public void OnDrag(PointerEventData eventData) => send(EventTriggerType.Drag, eventData);

        public void OnEndDrag(PointerEventData eventData) => send(EventTriggerType.EndDrag, eventData);

        void send(EventTriggerType eventID, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.FindAll(e => e.eventID == eventID))
            {
                entry.callback.Invoke(eventData);
            }
        }

        internal override Component Copy()
        {
            EventTrigger copy = (EventTrigger)base.Copy();
            copy.triggers = new List<Entry>(triggers);
            return copy;
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Component
    {
        public string text;
    }
}
