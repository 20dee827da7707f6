// Stand-in for UnityEngine.EventSystems: UIBehaviour, EventSystem (the current one, the selected object and a
// raycast over the live Graphics by their screen rects), the pointer event data, the I*Handler interfaces and
// EventTrigger, whose entries run when their event reaches it.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Gives UI code an event system with no input modules. A selection change notifies the
    /// deselected object, and RaycastAll orders hits by canvas sorting order, then by hierarchy.
    /// IsPointerOverGameObject raycasts on demand.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnTransformParentChanged() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        bool alreadySelecting;

        protected override void OnEnable() { if (current == null) current = this; }
        protected override void OnDisable() { if (current == this) current = null; }

        // The object that loses the selection hears OnDeselect.
        public void SetSelectedGameObject(GameObject selected)
        {
            // Unlike Unity, the newly selected object gets no OnSelect, and a call made while a
            // selection is in progress is dropped without the error Unity logs.
            if (alreadySelecting || selected == currentSelectedGameObject) return;
            alreadySelecting = true;
            GameObject previous = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            if (previous != null)
                foreach (IDeselectHandler h in previous.GetComponents<IDeselectHandler>()) h.OnDeselect(new BaseEventData(this));
            alreadySelecting = false;
        }

        // Hits are the active, raycast-target Graphics whose screen rect holds the point, topmost (latest drawn) first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            List<Graphic> hits = new List<Graphic>();
            foreach (Graphic g in FindObjectsByType<Graphic>(FindObjectsSortMode.None))
            {
                // Unlike Unity's graphic raycast, CanvasGroup.blocksRaycasts and
                // ICanvasRaycastFilter components are never consulted, so neither stops a hit
                // here.
                if (!g.raycastTarget || !g.isActiveAndEnabled || !(g.transform is RectTransform rt)) continue;
                Canvas canvas = g.canvas;
                Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
                if (RectTransformUtility.RectangleContainsScreenPoint(rt, eventData.position, cam)) hits.Add(g);
            }
            hits.Sort((a, b) => CompareDrawOrder(b, a));
            for (int i = 0; i < hits.Count; i++)
                raycastResults.Add(new RaycastResult { gameObject = hits[i].gameObject });
        }

        // Later in the canvas order, then later in the hierarchy, is drawn on top.
        static int CompareDrawOrder(Graphic a, Graphic b)
        {
            int byCanvas = (a.canvas != null ? a.canvas.sortingOrder : 0).CompareTo(b.canvas != null ? b.canvas.sortingOrder : 0);
            if (byCanvas != 0) return byCanvas;
            List<int> pa = SiblingPath(a.transform), pb = SiblingPath(b.transform);
            for (int i = 0; i < pa.Count && i < pb.Count; i++)
                if (pa[i] != pb[i]) return pa[i].CompareTo(pb[i]);
            return pa.Count.CompareTo(pb.Count);
        }

        static List<int> SiblingPath(Transform t)
        {
            List<int> path = new List<int>();
            for (; t != null; t = t.parent) path.Insert(0, t.GetSiblingIndex());
            return path;
        }

        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);
        // The pointer is the mouse (id -1) or the touch with that finger id.
        public bool IsPointerOverGameObject(int pointerId)
        {
            Vector2 pos = Input.mousePosition;
            for (int i = 0; i < Input.touchCount; i++)
                if (Input.GetTouch(i).fingerId == pointerId) pos = Input.GetTouch(i).position;
            List<RaycastResult> results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = pos }, results);
            return results.Count > 0;
        }
    }

    public enum EventTriggerType
    {
        PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected,
        Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel, InputField
    }

    /// <summary>
    /// Only pointer clicks reach the entries here, while Unity's EventTrigger handles every event
    /// type in its list.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerClickHandler
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        List<Entry> entries;
        public List<Entry> triggers { get => entries ??= new List<Entry>(); set => entries = value; }

        void Execute(EventTriggerType id, BaseEventData data)
        {
            foreach (Entry e in triggers.ToArray())
                if (e.eventID == id && e.callback != null) e.callback.Invoke(data);
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
    }
}
