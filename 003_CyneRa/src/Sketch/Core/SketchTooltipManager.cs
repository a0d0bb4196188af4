/*
 * Overrides Start to point the tooltip manager's UI camera and parent rect at the advance module
 * UI manager's master canvas.
 */
using Custom.Tool;
using Sketch.UI;
using UnityEngine;

namespace Sketch.Core
{
    public class SketchTooltipManager : TooltipManager
    {
        protected override void Start()
        {
            _uiCamera = AdvanceModuleUIManager.Instance.MasterCanvasCam;
            _parentRootRectTransform = AdvanceModuleUIManager.Instance.GetComponent<RectTransform>();
        }
    }
}
