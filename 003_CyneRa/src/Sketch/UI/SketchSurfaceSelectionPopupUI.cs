/*
 * Lets the user pick one of three default sketch planes from DrawingManager.DefaultPlaneSurfaces:
 * index 0 for the xz button, 1 for xy and 2 for yz. Hovering previews a plane by showing and
 * highlighting it until the first click. Clicking sets that plane as the current sketch surface
 * and moves the sketch state to SlerpToPlane, while cancel restores plane 0 and cancels the
 * sketch.
 */
using CyneRa.Legacy;
using Sketch.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    public class SketchSurfaceSelectionPopupUI : UIPopupExtension
    {
        [Header("Additional Components")]
        [SerializeField] private TextMeshProUGUI _textMeshPro = default;
        [SerializeField] private Button _xzPlaneBtn = default;
        [SerializeField] private Button _xyPlaneBtn = default;
        [SerializeField] private Button _yzPlaneBtn = default;
        [SerializeField] private Button _cancelBtn = default;

        /// <summary>
        /// -1 means no plane has been chosen; OnPlaneBtnExit then falls back to showing plane 0.
        /// </summary>
        private int _selectedIndex = -1;

        /// <summary>
        /// Once true, OnPlaneBtnEnter and OnPlaneBtnExit do nothing, so hover previews cannot undo
        /// the chosen plane.
        /// </summary>
        private bool _hasClicked = false;

        public override void Awake()
        {
            base.Awake();
        }

        public override void Start()
        {
            base.Start();
            _xzPlaneBtn.onClick.AddListener(() =>
            {
                OnPlaneClicked(0);
            });

            _xyPlaneBtn.onClick.AddListener(() =>
            {
                OnPlaneClicked(1);
            });

            _yzPlaneBtn.onClick.AddListener(() =>
            {
                OnPlaneClicked(2);
            });

            _cancelBtn.onClick.AddListener(OnCancelBtnClicked);
        }
        
        public override void SetData(object dataObj)
        {
            string headerKey = dataObj as string;
            SetLocalisedTextDisplay(_textMeshPro, headerKey);
        }

        private void OnCancelBtnClicked()
        {
            // Cancel always restores plane 0 and hides the other two before the sketch is
            // cancelled; _hasClicked stays false.
            _selectedIndex = 0;
            ResetAllPlanes(_selectedIndex);
            DrawingManager.DefaultPlaneSurfaces[_selectedIndex].VisualDrawingSurface.SetActive(true);
            DrawingManager.Instance.CancelSketch();
            Hide();
        }
        
        private void OnPlaneClicked(int index)
        {
            _hasClicked = true;
            // Remove Listeners
            _xzPlaneBtn.onClick.RemoveAllListeners();
            // Dropping the plane listeners makes later clicks on them do nothing, while the cancel
            // button keeps its listener.
            _xyPlaneBtn.onClick.RemoveAllListeners();
            _yzPlaneBtn.onClick.RemoveAllListeners();
            
            _selectedIndex = index;
            ResetAllPlanes(_selectedIndex);
            DrawingManager.DefaultPlaneSurfaces[_selectedIndex].ToggleSurfaceHighlight(false);
            DrawingManager.DefaultPlaneSurfaces[_selectedIndex].VisualDrawingSurface.SetActive(true);
            DrawingManager.SetCurrentSketchSurface(DrawingManager.DefaultPlaneSurfaces[index]);
            DrawingManager.ChangeSketchState(SketchStateType.SlerpToPlane);
            Hide();
        }
        
        public void OnPlaneBtnEnter(int index)
        {
            if (!_hasClicked)
            {
                    // Example: hovering the yz button (index 2) hides and unhighlights all three
                    // planes, then shows and highlights plane 2.
                    ResetAllPlanes(-1);
                    DrawingManager.DefaultPlaneSurfaces[index].VisualDrawingSurface.SetActive(true);
                    DrawingManager.DefaultPlaneSurfaces[index].ToggleSurfaceHighlight(true);
            }
        }
        
        public void OnPlaneBtnExit(int index)
        {
            if (!_hasClicked)
            {
                // After a cancel, _selectedIndex is 0, so leaving a button hides every plane
                // except 0. With nothing chosen, all planes are hidden and unhighlighted, and then
                // plane 0 is shown again.
                if (_selectedIndex != -1)
                {
                    ResetAllPlanes(_selectedIndex);
                }
                else
                {
                    ResetAllPlanes(-1);
                    DrawingManager.DefaultPlaneSurfaces[0].VisualDrawingSurface.SetActive(true);
                    DrawingManager.DefaultPlaneSurfaces[index].ToggleSurfaceHighlight(false);
                }
            }
        }
        
        private void ResetAllPlanes(int exceptIndex)
        {
            // Only the first three surfaces are touched; -1 matches no index, so all of them are
            // hidden and unhighlighted.
            for (int i = 0; i < 3; i++)
            {
                if (exceptIndex != i)
                {
                    DrawingManager.DefaultPlaneSurfaces[i].ToggleSurfaceHighlight(false);
                    DrawingManager.DefaultPlaneSurfaces[i].VisualDrawingSurface.SetActive(false);
                }
            }
        }
    }
}
