/*
 * Lets a UI item be dragged only a short way before it snaps back, and passes scroll input on to
 * an enclosing ScrollRect. On drag start the item moves under its grandparent and follows the
 * pointer. When the pointer passes the distance limit, or the drag ends, the item returns to its
 * old parent and sibling index. The limit is a fraction of the shorter screen side, worked out in
 * Start and InitData.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sketch.UI
{
    public class FakeDraggableItemUI : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IScrollHandler
    {
        /// <summary>
        /// Fraction of the shorter screen side; at 1920 by 1080 the default 0.05 gives 54 pixels.
        /// </summary>
        [SerializeField]
        protected float _maximumDragDistPercentage = 0.05f;
        [SerializeField]
        protected Canvas _targetCanvas;
        protected RectTransform _targetCanvasRect;
        protected Vector3 _startPosition;

        protected float _maxDragDistance;
        protected Transform _cachedParent;
        protected int _cachedIndex;

        protected enum DraggableStatusType
        {
            None,
            DragBegin,
            Dragging,
            DragEnd
        }

        /// <summary>
        /// DragEnd stops OnDrag from moving the item again until the next OnBeginDrag sets a new
        /// state.
        /// </summary>
        protected DraggableStatusType _currentDragStatus;

        public RectTransform CanvasRect
        {
            get
            {
                if (_targetCanvasRect == null)
                {
                    _targetCanvasRect = _targetCanvas.GetComponent<RectTransform>();
                }
                return _targetCanvasRect;
            }
        }
        protected void Start()
        {
            UpdateSettings();
        }

        public virtual void InitData(Canvas targetCanvas)
        {
            _targetCanvas = targetCanvas;

            UpdateSettings();
        }

        [ContextMenu("UpdateSettings")]
        protected void UpdateSettings()
        {
            // The limit is computed only when this runs, so a later screen-size change keeps the
            // old limit until it runs again.
            var minRes = Mathf.Min(Screen.width, Screen.height);
            _maxDragDistance = _maximumDragDistPercentage * minRes;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            CachedAndReParent();
            _startPosition = Input.mousePosition;
            _currentDragStatus = DraggableStatusType.DragBegin;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (_currentDragStatus == DraggableStatusType.DragEnd)
                return;
            _currentDragStatus = DraggableStatusType.Dragging;

            // Past the limit the item returns home and the state becomes DragEnd; OnEndDrag later
            // restores the same parent and index again.
            if (Vector3.Distance(Input.mousePosition, _startPosition) > _maxDragDistance)
            {
                _currentDragStatus = DraggableStatusType.DragEnd;
                ResetParent();
                return;
            }
            Vector2 movePos;
            // Converts the pointer into the canvas's local space and back to world space, so the
            // item sits under the pointer on overlay and camera canvases alike.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(CanvasRect, Input.mousePosition, _targetCanvas.worldCamera, out movePos);
            transform.position = _targetCanvas.transform.TransformPoint(movePos);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            _currentDragStatus = DraggableStatusType.DragEnd;
            ResetParent();
        }

        public virtual void OnScroll(PointerEventData eventData)
        {
            var scrollRect = GetComponentInParent<ScrollRect>();
            if (scrollRect == null)
            {
                return;
            }

            // Because this item handles scroll events itself, forwarding them lets the list keep
            // scrolling while the pointer is over the item.
            ExecuteEvents.Execute<IScrollHandler>(scrollRect.gameObject, eventData, ExecuteEvents.scrollHandler);
        }

        protected virtual void CachedAndReParent()
        {
            _cachedParent = transform.parent;
            _cachedIndex = transform.GetSiblingIndex();
            // If the parent has no parent of its own, the item moves to the scene root.
            transform.parent = _cachedParent.parent;
        }

        protected virtual void ResetParent()
        {
            transform.parent = _cachedParent;
            transform.SetSiblingIndex(_cachedIndex);
        }
    }
}
