/*
 * Turns the polygon side-count dropdown into a side count and broadcasts it through the drawing
 * state's static callback. InitComponents binds the dropdown and immediately broadcasts its
 * current value, so drawing starts with the count the dropdown shows.
 */
using Sketch.Core.FSM;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sketch.UI
{
    public class SketchView_PolygonToolPanelUI : SketchView_2DPanelsUIBase
    {
        /// <summary>
        /// Smallest side count ever broadcast when an option's text parses as a number.
        /// </summary>
        private const int MinNumberOfSides = 3;
        
        [Header("UI Components")] 
        [SerializeField] private TMP_Dropdown _numberOfPolygonSides;

        private int _numberOfSides = MinNumberOfSides;

        protected override void InitComponents()
        {
            if (_numberOfPolygonSides == null)
            {
                Debug.LogWarning("SketchView_PolygonToolPanelUI is missing its polygon sides dropdown reference.", this);
                return;
            }

            // The listener is removed before it is added so repeated initialisation never
            // registers it twice.
            _numberOfPolygonSides.onValueChanged.RemoveListener(OnPolygonSideCountChanged);
            _numberOfPolygonSides.onValueChanged.AddListener(OnPolygonSideCountChanged);

            // Broadcasts the dropdown's current selection at once instead of waiting for the first
            // user change.
            OnPolygonSideCountChanged(_numberOfPolygonSides.value);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ShowProperties(true);
        }

        protected override void OnDisable()
        {
            // The listener is removed on disable before base disable logic runs.
            if (_numberOfPolygonSides != null)
            {
                _numberOfPolygonSides.onValueChanged.RemoveListener(OnPolygonSideCountChanged);
            }

            base.OnDisable();
        }

        private void OnPolygonSideCountChanged(int sideOption)
        {
            _numberOfSides = GetPolygonSideCount(sideOption);
            SketchDrawingState_2DBaseState.OnSetPolygonSideCount?.Invoke(_numberOfSides);
        }

        public override void ShowButton(bool isOn)
        {
            //Button is not in use for this panel
        }

        /// <summary>
        /// Prefers the number written in the option's text, raised to at least 3 (text "2" gives 3,
        /// "6" gives 6); if the index is out of range or the text is not a number, it falls back to
        /// 3 plus the index, so index 2 gives 5.
        /// </summary>
        private int GetPolygonSideCount(int sideOption)
        {
            if (_numberOfPolygonSides != null
                && sideOption >= 0
                && sideOption < _numberOfPolygonSides.options.Count
                && int.TryParse(_numberOfPolygonSides.options[sideOption].text, out int parsedSideCount))
            {
                return Mathf.Max(MinNumberOfSides, parsedSideCount);
            }

            return MinNumberOfSides + sideOption;
        }
    }
}
