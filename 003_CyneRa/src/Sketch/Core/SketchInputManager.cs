/*
 * Tracks whether a drag gesture is under way, based on the IT_Gesture single- and multi-finger
 * drag events, and exposes that through static properties. Start subscribes one pair of handlers
 * to both kinds of event, and OnDestroy removes them. Update records the frame of any multi-touch,
 * and the end handler records the frame a drag ended. HasActiveOrRecentDragGesture uses those
 * frames to also report gestures that finished up to one frame ago.
 */
using UnityEngine;

namespace Sketch.Core
{
    public class SketchInputManager : MonoBehaviour
    {
        public static SketchInputManager Instance;

        public static bool IsDragging { get; private set; }
        public static DragInfo DraggingInfo { get; private set; }

        /// <summary>
        /// Starting at -1000 keeps the first frames from counting as recent, because frameCount
        /// minus -1000 is far above the window.
        /// </summary>
        private static int _lastDraggingEndFrame = -1000;
        private static int _lastMultiTouchFrame = -1000;

        // number of frames after a gesture ends that we still consider it "recent"
        private const int RecentGestureFrameWindow = 1;

        /// <summary>
        /// True if the mouse/touch dragging is happening now,
        /// or if the previous frame ended a drag recently,
        /// or if a multi-touch (two fingers) was detected recently.
        /// </summary>
        public static bool HasActiveOrRecentDragGesture
        {
            get
            {
                // With a window of 1, a drag that ends on frame 50 makes this true on frames 50
                // and 51 and false from frame 52 on.
                int frame = Time.frameCount;
                return IsDragging
                       || (frame - _lastDraggingEndFrame) <= RecentGestureFrameWindow
                       || (frame - _lastMultiTouchFrame) <= RecentGestureFrameWindow;
            }
        }

        private void Awake()
        {
            if (Instance != null)
            {
                // Destroy(this) removes only this duplicate component; its GameObject and the
                // existing Instance stay in place.
                Destroy(this);
                return;
            }

            Instance = this;
        }

        private void Start()
        {
            IT_Gesture.onDraggingStartE += OnDraggingStart;
            IT_Gesture.onMFDraggingStartE += OnDraggingStart;

            IT_Gesture.onDraggingEndE += OnDraggingEnd;
            IT_Gesture.onMFDraggingEndE += OnDraggingEnd;
        }
        private void Update()
        {
            // Track multi-touch events (desktop or touch)
            if (Input.touchCount > 1)
            {
                _lastMultiTouchFrame = Time.frameCount;
            }
        }
        private void OnDestroy()
        {
            IT_Gesture.onDraggingStartE -= OnDraggingStart;
            IT_Gesture.onMFDraggingStartE -= OnDraggingStart;

            IT_Gesture.onDraggingEndE -= OnDraggingEnd;
            IT_Gesture.onMFDraggingEndE -= OnDraggingEnd;
        }

        private void OnDraggingStart(DragInfo dragInfo)
        {
            if (!IsDragging)
            {
                IsDragging = true;
            }
            if (DraggingInfo != dragInfo)
            {
                DraggingInfo = dragInfo;
            }
        }

        /// <summary>
        /// A single-finger or a multi-finger end event clears the drag state, whichever kind of
        /// gesture started it.
        /// </summary>
        private void OnDraggingEnd(DragInfo dragInfo)
        {
            if (IsDragging)
            {
                IsDragging = false;
            }
            if (DraggingInfo != null)
            {
                DraggingInfo = null;
            }

            _lastDraggingEndFrame = Time.frameCount;
        }
    }
}
