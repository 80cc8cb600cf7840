// Stand-in for the Unity engine: input modules turning the mouse state of Input into pointer events.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();

        public abstract void Process();

        public virtual void ActivateModule()
        {
        }

        public virtual bool IsPointerOverGameObject(int pointerId) => false;
    }

    public class StandaloneInputModule : BaseInputModule
    {
        private readonly Dictionary<int, PointerEventData> pointers = new Dictionary<int, PointerEventData>();
        private readonly List<RaycastResult> hits = new List<RaycastResult>();

        protected PointerEventData GetLastPointerEventData(int id)
        {
            pointers.TryGetValue(id, out var data);
            return data;
        }

        public override bool IsPointerOverGameObject(int pointerId)
        {
            var data = GetLastPointerEventData(pointerId);
            return data != null && data.pointerEnter != null;
        }

        /// <summary>
        /// Only the left mouse button, enter/exit, down, up and click are handled; Unity's
        /// StandaloneInputModule also handles other buttons, touch, scrolling, dragging, dropping,
        /// navigation and selection changes.
        /// </summary>
        public override void Process()
        {
            var es = eventSystem;
            if (es == null)
                return;
            Vector2 pos = Input.mousePosition;
            if (!pointers.TryGetValue(-1, out var data))
                pointers[-1] = data = new PointerEventData(es) { position = pos };
            data.delta = pos - data.position;
            data.position = pos;
            data.button = PointerEventData.InputButton.Left;
            es.RaycastAll(data, hits);
            data.pointerCurrentRaycast = hits.Count > 0 ? hits[0] : default;
            var over = data.pointerCurrentRaycast.gameObject;
            if (data.pointerEnter != over)
            {
                var old = data.pointerEnter;
                SendAlongBranch(old, over, data, ExecuteEvents.pointerExitHandler);
                data.pointerEnter = over;
                SendAlongBranch(over, old, data, ExecuteEvents.pointerEnterHandler);
            }
            if (Input.GetMouseButtonDown(0))
            {
                data.pressPosition = pos;
                data.pointerPressRaycast = data.pointerCurrentRaycast;
                data.eligibleForClick = true;
                var pressed = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler);
                data.pointerPress = pressed != null ? pressed : HandlerOf<IPointerClickHandler>(over);
            }
            if (Input.GetMouseButtonUp(0) && data.pointerPress != null)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                if (data.eligibleForClick && data.pointerPress == HandlerOf<IPointerClickHandler>(over))
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
                data.pointerPress = null;
                data.eligibleForClick = false;
            }
        }

        private static GameObject HandlerOf<T>(GameObject go) where T : IEventSystemHandler
        {
            for (var t = go == null ? null : go.transform; t != null; t = t.parent)
            {
                foreach (var h in t.GetComponents<T>())
                {
                    if (!(h is Behaviour b) || b.isActiveAndEnabled)
                        return t.gameObject;
                }
            }
            return null;
        }

        private static void SendAlongBranch<T>(GameObject from, GameObject stopBranch, PointerEventData data, ExecuteEvents.EventFunction<T> fn) where T : IEventSystemHandler
        {
            for (var t = from == null ? null : from.transform; t != null; t = t.parent)
            {
                if (stopBranch != null && stopBranch.transform.IsChildOf(t))
                    break;
                ExecuteEvents.Execute(t.gameObject, data, fn);
            }
        }
    }
}
