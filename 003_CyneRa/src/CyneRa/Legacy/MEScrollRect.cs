/*
 * ScrollRect whose scrollbar handle sizes stay as they were before the base class runs. In
 * LateUpdate and in Rebuild both sizes are saved, the base ScrollRect recalculates them from
 * content and viewport, and the saved values are then written back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.Legacy
{
    public class MEScrollRect : ScrollRect
    {
        /// <summary>
        /// Hold sizes only between the save and the restore within one call; missing scrollbars are
        /// skipped.
        /// </summary>
        private float _verticalScrollbarHandlerSize;
        private float _horizontalScrollbarHandlerSize;

        protected override void LateUpdate()
        {
            if (horizontalScrollbar) {
                _horizontalScrollbarHandlerSize = horizontalScrollbar.size;
            }
            if (verticalScrollbar) {
                _verticalScrollbarHandlerSize = verticalScrollbar.size;
            }
            // The base runs between save and restore, so any size it sets here is overwritten.
            base.LateUpdate();
            if (horizontalScrollbar) {
                horizontalScrollbar.size = _horizontalScrollbarHandlerSize;
            }
            if (verticalScrollbar) {
                verticalScrollbar.size = _verticalScrollbarHandlerSize;
            }
        }

        public override void Rebuild(CanvasUpdate executing)
        {
            if (horizontalScrollbar) {
                _horizontalScrollbarHandlerSize = horizontalScrollbar.size;
            }
            if (verticalScrollbar) {
                _verticalScrollbarHandlerSize = verticalScrollbar.size;
            }
            base.Rebuild(executing);
            if (horizontalScrollbar) {
                horizontalScrollbar.size = _horizontalScrollbarHandlerSize;
            }
            if (verticalScrollbar) {
                verticalScrollbar.size = _verticalScrollbarHandlerSize;
            }
        }
    }
}
