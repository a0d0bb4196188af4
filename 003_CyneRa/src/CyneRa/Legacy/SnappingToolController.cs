/*
 * Runs a snap tool that places the selected shape group against a surface that the user picks.
 * InitSnappingToolController wires the UI handlers once. ShowSnappingIndicator and
 * HideSnappingIndicator bracket a snapping session, guarded by IsRunning. A SnapIndicator marker
 * is built from the GetGroupKing shape, moved by SetSnappingIndicatorTransform, and then used by
 * SnapShapeToPosition, which offsets the target by the typed distance, asks ShapeManager to move
 * the shape and ends the session. _snapDist is shared between the distance input field and that
 * offset.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using DarkTonic.MasterAudio;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class SnappingToolController : MonoBehaviour
	{
		public bool IsRunning { get; private set; }

		public SnappingMode CurrentMode { get; set; }

		public bool IsAttaching { get; private set; }

		/// <summary>
		/// Each re-enable puts the mode back to MoveAndRotate.
		/// </summary>
		private void OnEnable()
		{
			UpdateSnappingMode();
		}

		public void InitSnappingToolController()
		{
			// Handlers are wired only on the first call, but the mode and the distance label are
			// refreshed on every call.
			if (!_hasInit)
			{
				IsRunning = false;
				_hasInit = true;
				EventDelegate.Set(snapPointToggle.onChange, new EventDelegate.Callback(UpdateSnapPoint));
				EventDelegate.Set(_snappingDistInput.onSubmit, new EventDelegate.Callback(ReadSnapDistInput));
				EventDelegate.Set(_snappingDistInput.onSelect, new EventDelegate.Callback(SelectedSnapDistInput));
				EventDelegate.Set(_snappingDistInput.onDeselect, new EventDelegate.Callback(ReadSnapDistInput));
				EventDelegate.Set(_cancelSnapBtn.onClick, new EventDelegate.Callback(LoginManager.Instance.OnBackButtonClicked));
				// Removing the listener before adding it keeps one subscription even if this block
				// runs again.
				DimensionsManager.Instance.OnImperialSystemStateChanged -= OnImperialSystemStateChangeListener;
				DimensionsManager.Instance.OnImperialSystemStateChanged += OnImperialSystemStateChangeListener;
				snapPointToggle.Set(false, true);
			}
			UpdateSnappingMode();
			UpdateSnapDistInputLabel();
		}

		private void UpdateSnappingMode()
		{
			CurrentMode = SnappingMode.MoveAndRotate;
		}

		public void UpdateSnapPoint()
		{
			if (snapPointToggle.value)
			{
				if (_snappingIndicator != null)
				{
					_snappingIndicator.EnableTweeners();
				}
				infoLabelSnapPointBottom.SetActive(false);
				infoLabelSnapPointChoose.SetActive(true);
				return;
			}
			// Turning the toggle off destroys and rebuilds the marker at the shape's default pose,
			// then stops its tweeners on the new instance.
			if (_snappingIndicator != null)
			{
				EnsureIndicatorCreated();
				_snappingIndicator.DisableTweeners();
			}
			infoLabelSnapPointBottom.SetActive(true);
			infoLabelSnapPointChoose.SetActive(false);
		}

		public void TriggerSnappingAction()
		{
			ShowSnappingIndicator();
			// ShowSnappingIndicator has just set IsRunning, so this always switches the UI into
			// snapping mode.
			if (IsRunning)
			{
				SetSnappingUIMode(IsRunning);
			}
		}

		public void ForceDisableSnapping()
		{
			HideSnappingIndicator();
			SetSnappingUIMode(false);
		}

		public Transform EnsureIndicatorCreated()
		{
			// Always destroys and rebuilds the marker. Returns null when nothing is selected or
			// the king shape has no ViewShape.
			ResetIndicator();
			CreateSnappingIndicatorDisplay();
			return (!(_snappingIndicator != null)) ? null : _snappingIndicator.transform;
		}

		private void SetSnappingUIMode(bool to)
		{
			ShapeManager.Instance.ShowOrHidePanelShields(to, false);
			ShapeManager.Instance.SetSelectedShapeMode(to);
			// For annotation snapping, leaving the mode only closes the editor popup. Otherwise
			// the magnet loop sound starts or stops.
			if (ShapeManager.Instance.isSnappingForAnnotation)
			{
				if (!to)
				{
					Custom.Tool.PopupGenerator.HidePopup("EditorMessagePopup", false);
				}
			}
			else if (to)
			{
				MasterAudio.PlaySoundAndForget("MagnetLoop", 1f, null, 0f, null, null);
			}
			else
			{
				MasterAudio.StopAllOfSound("MagnetLoop");
			}
			if (ShapeManager.Instance.tempHiddenPanel != ShapeManager.UGUIPanel.None)
			{
				ShapeManager.Instance.ShowTemporarilyHiddenUGUIPanel();
			}
		}

		private void ShowSnappingIndicator()
		{
			// The guard makes repeated calls harmless, so the marker and side UI are set up once
			// per session.
			if (!IsRunning)
			{
				IsRunning = true;
				SetSideUI(true);
				CreateSnappingIndicatorDisplay();
				SetBaseToTransparent(true);
				DesignInfo design = ShapeManager.Instance.GetDesign();
				// Designs whose type value is 100 or more get the base model's MeshCollider
				// enabled during the session, and HideSnappingIndicator disables it again.
				if (design != null && (int)design.designType >= 100)
				{
					MeshCollider componentInChildren = ReferenceManagerSplash.Instance.editorHero.baseModelTransform.GetComponent<MeshCollider>();
					if (componentInChildren != null)
					{
						componentInChildren.enabled = true;
					}
				}
			}
		}

		private void HideSnappingIndicator()
		{
			if (IsRunning)
			{
				SetBaseToTransparent(false);
				ResetIndicator();
				SetSideUI(false);
				// Clears the cached shape so the next session reads the current selection.
				_cachedSelectedShape = null;
				IsRunning = false;
				DesignInfo design = ShapeManager.Instance.GetDesign();
				if (design != null && (int)design.designType >= 100)
				{
					MeshCollider componentInChildren = ReferenceManagerSplash.Instance.editorHero.baseModelTransform.GetComponent<MeshCollider>();
					if (componentInChildren != null)
					{
						componentInChildren.enabled = false;
					}
				}
			}
		}

		private void ReadSnapDistInput()
		{
			float snapDistance;
			// The first number in the text is parsed, so "2.5 mm" gives 2.5. Text with no number,
			// or a value outside _minMaxRange (0 to 10 inclusive), shows an error popup and keeps
			// the old _snapDist. For example, "12" is rejected.
			if (!float.TryParse(Regex.Match(_snappingDistInput.value, "(-?(\\d+(\\.\\d+)?)|(\\.\\d+))|(-?(\\.\\d+))").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out snapDistance) || snapDistance < _minMaxRange.x || snapDistance > _minMaxRange.y)
			{
				string errorTitle = LanguageManager.Instance.GetTextValue("CheckpointPasswordHeaderMismatch", true, null);
				string errorMessage = LanguageManager.Instance.GetTextValue("SnapInputRangeError", true, null);
				PopupManager.Instance.ShowInfoPopup(errorTitle, errorMessage, "OK", null, "", PopupType.message, "", "", false);
				return;
			}
			_snapDist = snapDistance;
			_snappingDistInput.isSelected = false;
			_snappingDistInput.label.supportEncoding = true;
		}

		private void UpdateSnapDistInputLabel()
		{
			bool usingImperialSystem = DimensionsManager.Instance.UsingImperialSystem;
			// The same stored number is shown in both unit systems. Only the format string and the
			// suffix change: inches get a quote mark, metric gets "mm". supportEncoding lets the
			// label render the bracketed tag.
			_snappingDistInput.value = _snapDist.ToString(usingImperialSystem ? DimensionsManager.Instance.ISDecimalType : DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture) + (usingImperialSystem ? " \"" : " [sup]mm");
			_snappingDistInput.label.supportEncoding = true;
		}

		private void SelectedSnapDistInput()
		{
			// On focus the unit suffix is stripped so only the digits remain editable, e.g. "2.50
			// \"" becomes "2.50". This pattern has no minus sign.
			string value = Regex.Match(_snappingDistInput.value, "(\\d+(\\.\\d+)?)|(\\.\\d+)").Value;
			_snappingDistInput.value = value;
		}

		private void OnImperialSystemStateChangeListener(bool to)
		{
			UpdateSnapDistInputLabel();
		}

		private void SetSideUI(bool to)
		{
			// While snapping, the tab buttons are hidden, but only when a ReferenceManagerStart
			// instance exists.
			if (ReferenceManagerStart.Instance)
			{
				ReferenceManagerStart.Instance.tabButtonParent.SetActive(!to);
				DesignManager.Instance.customColour.CloseCustomColourPanelOnly();
			}
			if (to)
			{
				_panelRoot.SetActive(true);
				return;
			}
			_panelRoot.SetActive(false);
		}

		private void ResetIndicator()
		{
			if (_snappingIndicator != null)
			{
				Destroy(_snappingIndicator.gameObject);
				_snappingIndicator = null;
			}
		}

		private void CreateSnappingIndicatorDisplay()
		{
			// Does nothing with an empty selection. An existing marker is reused and only moved
			// back to the default pose.
			if (ShapeManager.Instance.selectedShapes.Count > 0)
			{
				_cachedSelectedShape = ShapeManager.Instance.GetGroupKing("");
				ViewShape kingView = _cachedSelectedShape.GetComponent<ViewShape>();
				if (kingView)
				{
					if (_snappingIndicator == null)
					{
						GameObject indicatorObject = ShapeManager.Instance.CreateShapeUIPrefab(Resources.Load("SnappingIndicator") as GameObject, "SnappingIndicator", null);
						indicatorObject.layer = LayerMask.NameToLayer("Shapes");
						_snappingIndicator = indicatorObject.GetComponent<SnapIndicator>();
						Vector3 scale = kingView.dataModelShape.GetScale(ShapeManager.Instance.CurrentTime);
						// The marker scales with the shape. A scale of (2,2,2) gives
						// (0.1,0.1,0.1).
						_snappingIndicator.transform.localScale = 0.05f * scale;
					}
					SetDefaultIndicator(kingView);
				}
			}
		}

		private void SetDefaultIndicator(ViewShape viewShape)
		{
			// Starts at the shape's world origin, turned 180 degrees about its Y axis.
			_snappingIndicator.transform.rotation = viewShape.transform.rotation * Quaternion.Euler(0f, 180f, 0f);
			_snappingIndicator.transform.position = viewShape.transform.localToWorldMatrix.MultiplyPoint3x4(Vector3.zero);
		}

		private void SetIndicatorTransform(Vector3 globalPosition, Quaternion globalRotation)
		{
			_snappingIndicator.transform.position = globalPosition;
			_snappingIndicator.transform.rotation = globalRotation;
		}

		public void SetSnappingIndicatorTransform(Vector3 hitPosition, Vector3 hitNormal)
		{
			// The marker's forward axis points into the surface, opposite the hit normal.
			SetIndicatorTransform(hitPosition, Quaternion.LookRotation(-hitNormal));
		}

		public void SnapShapeToPosition(Vector3 toPosition, Vector3 toNormal)
		{
			// The multiplier is -1, so the target moves against the normal. A normal of (0,1,0)
			// with a distance of 2 subtracts 2 from Y.
			toPosition += toNormal * (float)_snappingDirectionMultiplier * _snapDist;
			Transform aimedIndicatorTransform = null;
			if (_snappingIndicator != null)
			{
				aimedIndicatorTransform = _snappingIndicator.transform;
			}
			SnappingMode currentMode = CurrentMode;
			if (currentMode != SnappingMode.MoveOnly)
			{
				if (currentMode == SnappingMode.MoveAndRotate)
				{
					ShapeManager.Instance.SnapShapeToPosition(toPosition, Quaternion.LookRotation(toNormal), aimedIndicatorTransform);
				}
			}
			else
			{
				// MoveOnly passes the marker's position instead of a rotation.
				ShapeManager.Instance.SnapShapeToPosition(toPosition, _snappingIndicator.transform.position);
			}
			MasterAudio.PlaySoundAndForget("MagnetSnap", 1f, null, 0f, null, null);
			// Every snap ends the session and flags the design as changed.
			ForceDisableSnapping();
			ShapeManager.Instance.anyActionMade = true;
		}

		private void SetBaseToTransparent(bool to)
		{
		}

		[SerializeField]
		private GameObject _panelRoot;

		[SerializeField]
		private UIToggle _modeToggle;

		[SerializeField]
		public UIToggle snapPointToggle;

		[SerializeField]
		private UIInput _snappingDistInput;

		[SerializeField]
		private Material _transparentMat;

		public GameObject infoLabelSnapPointBottom;

		public GameObject infoLabelSnapPointChoose;

		[SerializeField]
		private UIButton _cancelSnapBtn;

		private bool _hasInit;

		/// <summary>
		/// Distance accepted from the input field, kept within _minMaxRange.
		/// </summary>
		private float _snapDist;

		private SnapIndicator _snappingIndicator;

		private GameObject _cachedSelectedShape;

		private int _snappingDirectionMultiplier = -1;

		private bool _cachedPaletteButtonState;

		private MeshRenderer _shapeBaseMeshRenderer;

		/// <summary>
		/// x is the minimum and y the maximum allowed snap distance.
		/// </summary>
		private Vector2 _minMaxRange = new Vector2(0f, 10f);

		private List<Material> _cachedMatList = new List<Material>();
	}
}
