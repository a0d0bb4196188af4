// Stand-in for UnityEngine.EventSystems.StandaloneInputModule (Unity UI): each frame, as Unity's module, it raycasts under each touch (or under the
// mouse when no finger is down) with the scene's raycasters and sends the pointer events to what they find: enter/exit as the pointer moves, down on
// press, up and click on release (click when released over the handler that took the press), begin-drag/drag/end-drag once the pointer moves past the
// drag threshold, and the wheel as scroll; each goes to the nearest handler up the hit object's parents. Selection changes and navigation are not done.
namespace UnityEngine.EventSystems
{
    public class StandaloneInputModule : PointerInputModule
    {
        const float DragThreshold = 10f;

        public override void Process()
        {
            var touches = Input.touches;
            foreach (var touch in touches)
            {
                var entered = GetLastPointerEventData(touch.fingerId)?.pointerEnter;
                var data = UpdatePointerData(touch.fingerId, touch.position);
                bool pressed = touch.phase == TouchPhase.Began, released = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
                data.button = PointerEventData.InputButton.Left;
                ProcessPress(data, pressed, released);
                if (released)
                {
                    ExitAndEnter(data, entered, null);
                    RemovePointerData(data);
                    continue;
                }
                ExitAndEnter(data, entered, data.pointerCurrentRaycast.gameObject);
                ProcessDrag(data);
            }
            if (touches.Length == 0 && Input.mousePresent) ProcessMouse();
        }

        void ProcessMouse()
        {
            var entered = GetLastPointerEventData(kMouseLeftId)?.pointerEnter;
            var left = UpdatePointerData(kMouseLeftId, Input.mousePosition);
            left.scrollDelta = Input.mouseScrollDelta;
            left.button = PointerEventData.InputButton.Left;
            ProcessPress(left, Input.GetMouseButtonDown(0), Input.GetMouseButtonUp(0));
            ExitAndEnter(left, entered, left.pointerCurrentRaycast.gameObject);
            ProcessDrag(left);
            foreach (var (id, button) in new[] { (kMouseRightId, PointerEventData.InputButton.Right), (kMouseMiddleId, PointerEventData.InputButton.Middle) })
            {
                GetPointerData(id, out var data, true);
                data.position = left.position;
                data.delta = left.delta;
                data.scrollDelta = left.scrollDelta;
                data.pointerCurrentRaycast = left.pointerCurrentRaycast;
                data.pointerEnter = left.pointerEnter;
                data.button = button;
                ProcessPress(data, Input.GetMouseButtonDown((int)button), Input.GetMouseButtonUp((int)button));
                ProcessDrag(data);
            }
            if (left.scrollDelta != Vector2.zero)
                ExecuteEvents.ExecuteHierarchy(left.pointerCurrentRaycast.gameObject, left, ExecuteEvents.scrollHandler);
        }

        void ProcessPress(PointerEventData data, bool pressed, bool released)
        {
            var over = data.pointerCurrentRaycast.gameObject;
            if (pressed)
            {
                data.eligibleForClick = true;
                data.delta = Vector2.zero;
                data.dragging = false;
                data.useDragThreshold = true;
                data.pressPosition = data.position;
                data.pointerPressRaycast = data.pointerCurrentRaycast;
                var press = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                data.clickCount = Time.unscaledTime - data.clickTime < 0.3f ? data.clickCount + 1 : 1;
                data.clickTime = Time.unscaledTime;
                data.pointerPress = press;
                data.rawPointerPress = over;
                data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
                if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
            }
            if (!released) return;
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            if (data.pointerPress != null && data.eligibleForClick && data.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(over))
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;
            if (data.pointerDrag != null && data.dragging) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            data.dragging = false;
            data.pointerDrag = null;
        }

        void ProcessDrag(PointerEventData data)
        {
            if (data.pointerDrag == null || data.delta.sqrMagnitude == 0f) return;
            if (!data.dragging && (!data.useDragThreshold || (data.pressPosition - data.position).sqrMagnitude >= DragThreshold * DragThreshold))
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
            }
            if (!data.dragging) return;
            // A drag takes the press over: the pressed object is released without a click.
            if (data.pointerPress != data.pointerDrag)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;
            }
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
        }

        /// <summary>Exit to the objects the pointer left and enter to those it now is over, up the parents to the common one.</summary>
        void ExitAndEnter(PointerEventData data, GameObject previous, GameObject current)
        {
            data.pointerEnter = current;
            if (previous == current) return;
            var common = current == null ? null : CommonParent(previous, current);
            for (var t = previous == null ? null : previous.transform; t != null && t != common; t = t.parent)
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
            for (var t = current == null ? null : current.transform; t != null && t != common; t = t.parent)
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
        }

        static Transform CommonParent(GameObject a, GameObject b)
        {
            for (var t = a == null ? null : a.transform; t != null; t = t.parent)
                if (b.transform == t || b.transform.IsChildOf(t)) return t;
            return null;
        }
    }
}
