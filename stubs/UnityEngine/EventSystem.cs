// Stand-in for the Unity engine: UnityEngine.EventSystems (pointer event data, handler interfaces, raycasters and the
// routing of pointer down/up/click and begin/drag/end drag that Unity's EventSystem and StandaloneInputModule do).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The argument is dropped; Unity's BaseEventData keeps the event system it is given.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public bool eligibleForClick { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        // UI (overlay canvases) sorts before the 3D scene, as in Unity.
        public virtual int sortOrderPriority => int.MinValue;
    }

    public class PhysicsRaycaster : BaseRaycaster
    {
        [SerializeField] LayerMask m_EventMask = -1;
        public LayerMask eventMask { get => m_EventMask; set => m_EventMask = value; }
        public override Camera eventCamera => GetComponent<Camera>();
        public int finalEventMask => eventCamera != null ? eventCamera.cullingMask & m_EventMask : -1;

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Camera cam = eventCamera;
            if (cam == null) return;
            Ray ray = cam.ScreenPointToRay(eventData.position);
            RaycastHit[] hits = Physics.RaycastAll(ray, cam.farClipPlane - cam.nearClipPlane, finalEventMask);
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (var hit in hits)
                resultAppendList.Add(new RaycastResult {
                    gameObject = hit.collider.gameObject, module = this, distance = hit.distance,
                    worldPosition = hit.point, worldNormal = hit.normal, screenPosition = eventData.position,
                    index = resultAppendList.Count });
        }
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;
        public static EventSystem current
        {
            get
            {
                // Unity gives null while no EventSystem exists; this stub creates one on first
                // read when none is set.
                if (s_Current == null) s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                return s_Current;
            }
            set => s_Current = value;
        }

        public int pixelDragThreshold { get; set; } = 10;

        // All active raycasters of the scene; results sorted as Unity's RaycastComparer does for these modules:
        // UI before 3D, UI topmost (last drawn) first, 3D nearest first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var root in Frame.Roots())
                foreach (var r in root.GetComponentsInChildren<BaseRaycaster>())
                    if (r.IsActive()) r.Raycast(eventData, raycastResults);
            raycastResults.Sort((a, b) =>
            {
                if (a.module != b.module && a.module.sortOrderPriority != b.module.sortOrderPriority)
                    return b.module.sortOrderPriority.CompareTo(a.module.sortOrderPriority);
                if (a.depth != b.depth) return b.depth.CompareTo(a.depth);
                if (a.distance != b.distance) return a.distance.CompareTo(b.distance);
                return a.index.CompareTo(b.index);
            });
        }

        // ---- the mouse pointer, as StandaloneInputModule processes it (fed by the player) ----
        static PointerEventData s_Pointer;

        static RaycastResult Cast(PointerEventData ev, GameObject target)
        {
            var results = new List<RaycastResult>();
            current.RaycastAll(ev, results);
            if (target == null) return results.Count > 0 ? results[0] : default;
            // A named target: its own hit when the ray finds it, else a result on it at the pointer.
            foreach (var r in results) if (r.gameObject == target) return r;
            return new RaycastResult { gameObject = target, screenPosition = ev.position, worldPosition = target.transform.position,
                module = target.GetComponentInParent<BaseRaycaster>() };
        }

        static void MoveTo(Vector2 pos, GameObject target)
        {
            s_Pointer.delta = pos - s_Pointer.position;
            s_Pointer.position = pos;
            s_Pointer.pointerCurrentRaycast = Cast(s_Pointer, target);
        }

        /// <summary>
        /// Unity also counts clicks and records click times on each press; this stub keeps neither.
        /// </summary>
        internal static void Press(Vector2 pos, GameObject target)
        {
            var ev = s_Pointer = new PointerEventData(current) { position = pos };
            MoveTo(pos, target);
            GameObject over = ev.pointerCurrentRaycast.gameObject;
            ev.eligibleForClick = true;
            ev.delta = Vector2.zero;
            ev.dragging = false;
            ev.pressPosition = pos;
            ev.pointerPressRaycast = ev.pointerCurrentRaycast;
            ev.pointerPress = ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(over, h => h.OnPointerDown(ev))
                ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            ev.rawPointerPress = over;
            // Unity also sends an initialize-potential-drag event to this object here; this stub
            // has no such handler.
            ev.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
        }

        /// <summary>
        /// Unlike StandaloneInputModule, moving the pointer sends no pointer enter or exit events;
        /// only the drag target of the current press is driven.
        /// </summary>
        internal static void Move(Vector2 pos)
        {
            var ev = s_Pointer;
            if (ev == null) return;
            MoveTo(pos, null);
            if (ev.pointerDrag == null || ev.delta.sqrMagnitude == 0) return;
            float t = current.pixelDragThreshold;
            if (!ev.dragging && (ev.pressPosition - pos).sqrMagnitude >= t * t)
            {
                ExecuteEvents.Execute<IBeginDragHandler>(ev.pointerDrag, h => h.OnBeginDrag(ev));
                ev.dragging = true;
            }
            if (!ev.dragging) return;
            if (ev.pointerPress != ev.pointerDrag)
            {
                ExecuteEvents.Execute<IPointerUpHandler>(ev.pointerPress, h => h.OnPointerUp(ev));
                ev.eligibleForClick = false;
                ev.pointerPress = null;
                ev.rawPointerPress = null;
            }
            ExecuteEvents.Execute<IDragHandler>(ev.pointerDrag, h => h.OnDrag(ev));
        }

        /// <summary>
        /// Unity's input module also sends a drop event up the hierarchy under the pointer when a
        /// drag ends; this stub sends none.
        /// </summary>
        internal static void Release(Vector2 pos, GameObject target)
        {
            var ev = s_Pointer;
            if (ev == null) return;
            MoveTo(pos, target);
            ExecuteEvents.Execute<IPointerUpHandler>(ev.pointerPress, h => h.OnPointerUp(ev));
            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(ev.pointerCurrentRaycast.gameObject);
            if (ev.pointerPress != null && ev.pointerPress == clickHandler && ev.eligibleForClick)
                ExecuteEvents.Execute<IPointerClickHandler>(ev.pointerPress, h => h.OnPointerClick(ev));
            ev.eligibleForClick = false;
            ev.pointerPress = null;
            ev.rawPointerPress = null;
            if (ev.pointerDrag != null && ev.dragging)
                ExecuteEvents.Execute<IEndDragHandler>(ev.pointerDrag, h => h.OnEndDrag(ev));
            ev.pointerDrag = null;
            ev.dragging = false;
        }
    }

    // Unity's ExecuteEvents: a handler is every enabled component of an active object that implements the interface;
    // an event bubbles to the nearest parent that has one. Exceptions are logged, as Unity does.
    static class ExecuteEvents
    {
        static List<T> Handlers<T>(GameObject go)
        {
            var list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (var c in go.GetComponents<Component>())
                if (c is T h && c != null && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(h);
            return list;
        }

        public static bool Execute<T>(GameObject go, Action<T> f)
        {
            var list = Handlers<T>(go);
            foreach (var h in list)
            {
                try { f(h); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return list.Count > 0;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, Action<T> f)
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, f)) return t.gameObject;
            return null;
        }

        public static GameObject GetEventHandler<T>(GameObject root)
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }
    }
}
