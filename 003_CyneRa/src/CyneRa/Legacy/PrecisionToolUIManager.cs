/*
 * Singleton that coordinates the precision side panels and the floating rotation readout. It
 * initialises and resets every panel in precisionSideUIDict, shows or hides one panel by
 * PrecisionUIType, and switches between move, scale and rotate modes, whose on/off flags live in
 * ShapeManager. Each Show method first turns off the other active modes through
 * DeselectOtherPrecisionPanels and then toggles its own. Each Toggle method flips ShapeManager's
 * state and repositions the matching in-scene UI on the group king. The rotation readout is
 * instantiated from a prefab on first access and reused afterward.
 */
using DataModel;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class PrecisionToolUIManager : MonoBehaviour
    {
        public static PrecisionToolUIManager Instance;
        public PrecisionTabButtonDictionary tabButtonDict;
        public PrecisionSideUIDictionary precisionSideUIDict;
        public GameObject anchorRoot;
        [SerializeField] private Material _RotationIndicatorMat;
        [SerializeField] private Material _ScaleIndicatorMat;
        public Material RotationIndicatorMat => _RotationIndicatorMat;
        /// <summary>
        /// This getter returns the scale material field as it stands.
        /// </summary>
        public Material ScaleIndicatorMat => _ScaleIndicatorMat;

        [SerializeField] private RotationFloatingUI _rotationFloatingUIPrefab;
        /// <summary>
        /// Created lazily by the RotationFloatingUI property and null until first access.
        /// </summary>
        private RotationFloatingUI _rotationFloatingUI;

        private bool _cachedPaletteButtonState;
        /// <summary>
        /// True only while DeselectOtherPrecisionPanels runs. During that time
        /// TogglePrecisionSidePanelUI leaves the temporarily hidden UGUI panel alone, so switching
        /// from one mode to another does not hide or restore it.
        /// </summary>
        private bool _switchingPrecisionMode;

        /// <summary>
        /// True while any of the three precision modes is on in ShapeManager.
        /// </summary>
        public bool IsPrecisionOpen => (ShapeManager.Instance.IsPreciseMoveUIOn || ShapeManager.Instance.IsPreciseScaleUIOn || ShapeManager.Instance.IsRotationHandlesOn);

        public RotationFloatingUI RotationFloatingUI
        {
            get
            {
                // Instantiated under this object's parent on first access. A destroyed instance
                // also tests false, so it is recreated; later calls return the same object.
                if (!_rotationFloatingUI)
                {

                    var floatingUIObject = Instantiate(_rotationFloatingUIPrefab.gameObject, transform.parent);
                    _rotationFloatingUI = floatingUIObject.GetComponent<RotationFloatingUI>();
                }
                return _rotationFloatingUI;
            }
        }

        public bool IsRotationFloatingUIDisplaying
        {

            get
            {
                // Reads the backing field instead of the property, so querying never instantiates
                // the prefab.
                if (_rotationFloatingUI && _rotationFloatingUI.gameObject.activeSelf && _rotationFloatingUI.IsDisplaying)
                    return true;
                return false;
            }

        }

        private void Awake()
        {
            // Keeps the first instance; a later duplicate destroys only this component, not its
            // GameObject.
            if (Instance != null)
            {
                Destroy(this);
                return;
            }
            Instance = this;
        }

        private void Start()
        {
            InitUI();
        }

        /// <summary>
        /// Calls InitPrecisionUI on every registered panel; PreciseSizeUI relies on this to wire
        /// its inputs.
        /// </summary>
        public void InitUI()
        {
            foreach (var ui in precisionSideUIDict)
            {
                ui.Value.InitPrecisionUI();
            }
        }

        /// <summary>
        /// Restores each panel's default settings, such as PreciseSizeUI's step range and step
        /// length.
        /// </summary>
        public void ResetPrecisionUISettings()
        {
            foreach (var ui in precisionSideUIDict)
            {
                ui.Value.ResetUISettings();
            }
        }

        /// <summary>
        /// When the start-screen references exist, opening a panel hides the challenge start button
        /// and presses it if the challenge panel is open. The same branch hides the tab buttons,
        /// which reappear on close only if the 3D slide panel is active. It also closes the custom
        /// colour panel, and hides or restores the UGUI panel unless a mode switch is in progress.
        /// The keyed panel is then toggled, and the anchor root is matched to the requested state.
        /// </summary>
        public void TogglePrecisionSidePanelUI(PrecisionUIType key, bool to)
        {
            if (ReferenceManagerStart.Instance)
            {
                if (to)
                {
                    ChallengeManager.Instance.challengeGetStartedButton.SetActive(false);
                    if (ReferenceManagerStart.Instance.challengePanel.activeSelf)
                    {
                        ChallengeManager.Instance.GetStartedButtonPressed();
                    }
                }

                ReferenceManagerStart.Instance.tabButtonParent.SetActive(!to && ReferenceManagerStart.Instance.slidePanel3D.gameObject.activeSelf);
                DesignManager.Instance.customColour.CloseCustomColourPanelOnly();

                if (!_switchingPrecisionMode)
                {
                    if (to)
                    {
                        ShapeManager.Instance.TemporarilyHideUGUIPanel();
                    }
                    else if (!to)
                    {
                        ShapeManager.Instance.ShowTemporarilyHiddenUGUIPanel();
                    }
                }
            }


            if (precisionSideUIDict.ContainsKey(key) && precisionSideUIDict[key] != null)
            {
                precisionSideUIDict[key].TogglePrecisionToolUI(to);
            }

            if (anchorRoot.activeSelf != to)
            {
                anchorRoot.SetActive(to);
            }
        }

        /// <summary>
        /// Clears all three mode flags directly on ShapeManager without going through the Toggle
        /// methods, then hides every panel and the anchor root.
        /// </summary>
        public void ExitAllPrecisionModes()
        {
            ShapeManager.Instance.IsPreciseMoveUIOn = false;
            ShapeManager.Instance.IsPreciseScaleUIOn = false;
            ShapeManager.Instance.IsRotationHandlesOn = false;

            HideAllPrecisionSidePanelUI();
            anchorRoot.SetActive(false);
        }

        public void HideAllPrecisionSidePanelUI()
        {
            foreach (var keyValuePair in precisionSideUIDict)
            {
                if (keyValuePair.Value != null)
                {
                    keyValuePair.Value.TogglePrecisionToolUI(false);
                }
            }
        }

        /// <summary>
        /// Turns off each active mode other than the one being selected by toggling it once, with
        /// _switchingPrecisionMode set for the duration.
        /// </summary>
        private void DeselectOtherPrecisionPanels(PrecisionUIType selecting)
        {
            _switchingPrecisionMode = true;

            if (selecting != PrecisionUIType.Dimension && ShapeManager.Instance.IsPreciseScaleUIOn)
            {
                TogglePrecisionToolResizeUI();
            }

            if (selecting != PrecisionUIType.Position && ShapeManager.Instance.IsPreciseMoveUIOn)
            {
                TogglePrecisionToolMoveUI();
            }

            if (selecting != PrecisionUIType.Rotation && ShapeManager.Instance.IsRotationHandlesOn)
            {
                TogglePrecisionToolRotateUI();
            }

            _switchingPrecisionMode = false;
        }

        /// <summary>
        /// Refreshes a panel only when it is registered, non-null and active in the hierarchy.
        /// </summary>
        public void UpdateUI(PrecisionUIType key)
        {
            if (precisionSideUIDict.ContainsKey(key) && precisionSideUIDict[key] != null && precisionSideUIDict[key].gameObject.activeInHierarchy)
            {
                precisionSideUIDict[key].UpdateUIDisplay();
            }
        }

        /// <summary>
        /// Does nothing when move mode is already on, so repeated calls never toggle it off.
        /// </summary>
        public void ShowPrecisionMove()
        {
            if (!ShapeManager.Instance.IsPreciseMoveUIOn)
            {
                DeselectOtherPrecisionPanels(PrecisionUIType.Position);
                TogglePrecisionToolMoveUI();
            }
        }

        /// <summary>
        /// Initialises the move UI, toggles move mode, then positions the in-scene move UI on the
        /// group king if there is one.
        /// </summary>
        public void TogglePrecisionToolMoveUI()
        {
            DimensionsManager.Instance.InitMoveUI();
            ShapeManager.Instance.TogglePreciseMoveUI();
            var king = ShapeManager.Instance.GetGroupKing();

            if (king)
            {
                DimensionsManager.Instance.UpdateDimensionPosition(king, InSceneUIType.Move);
            }
        }

        public void ShowPrecisionRotate()
        {
            if (!ShapeManager.Instance.IsRotationHandlesOn)
            {
                DeselectOtherPrecisionPanels(PrecisionUIType.Rotation);
                TogglePrecisionToolRotateUI();
            }
        }

        public void TogglePrecisionToolRotateUI()
        {
            ShapeManager.Instance.ToggleRotationHandles();
        }

        public void ShowPrecisionSize()
        {
            if (!ShapeManager.Instance.IsPreciseScaleUIOn)
            {
                DeselectOtherPrecisionPanels(PrecisionUIType.Dimension);
                TogglePrecisionToolResizeUI();
            }
        }

        /// <summary>
        /// Toggles scale mode, hides the height and width in-scene UIs, and positions the scale
        /// arrow on the group king if there is one. PreciseSizeUI calls this to close scale mode
        /// when nothing is selected.
        /// </summary>
        public void TogglePrecisionToolResizeUI()
        {
            ShapeManager.Instance.TogglePreciseScale();
            DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.Height].gameObject.SetActive(false);
            DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.Width].gameObject.SetActive(false);
            var king = ShapeManager.Instance.GetGroupKing();

            if (king)
            {
                DimensionsManager.Instance.UpdateDimensionPosition(king, InSceneUIType.ScaleArrow);
            }
        }


        /// <summary>
        /// Moves the readout near the pointer, shows delta, tints it and makes it visible, creating
        /// it on first use.
        /// </summary>
        public void InitFloatingUI(Vector2 mousePos, float delta, Color color)
        {
            RotationFloatingUI.SetFloatingUITFollow(mousePos);
            RotationFloatingUI.UpdateFloatingUIValue(delta);
            RotationFloatingUI.SetBackgroundColor(color);
            RotationFloatingUI.SetFloatingUI(true);
        }
        /// <summary>
        /// Goes through the property, so hiding the readout also creates it if it does not exist
        /// yet.
        /// </summary>
        public void SetFloatingUI(bool to)
        {

            RotationFloatingUI.SetFloatingUI(to);
        }

    }
}
