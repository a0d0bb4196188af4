/*
 * Drives the workspace settings panel: background and lighting swatch buttons, the show/hide
 * design-area toggles, the floor style toggles and the three platform size fields. Swatch colours
 * are matched against the current design and can be stored in PlayerPrefs as hex strings. Sizes
 * flow from the text fields through SetPlatformSizeFromInputs into SetPlatformSize, which clamps
 * them, updates the platform scale and voxel bounds, and may hold the change behind a yes/no popup
 * whose answer comes back in ConfirmPlatformResize. Sizes are kept in millimetres: imperial
 * display multiplies by 1/25.4 and imperial input by 25.4.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.Legacy
{
	public class WorkspacePanel : MonoBehaviour
	{
		public WorkspacePanel.FloorState platformState;

		public Button[] backgroundColourButtons;

		public Button[] lightingColourButtons;

		public TMPro.TMP_InputField xAxisInput;

		public TMPro.TMP_InputField yAxisInput;

		public TMPro.TMP_InputField zAxisInput;

		public GameObject zAxisInputParent;

		public ToggleGroup baseToggleGroup;

		public Toggle baseShowToggle;

		public Toggle baseHideToggle;

		public ToggleGroup floorToggleGroup;

		public Toggle floorGridToggle;

		public Toggle floorSolidToggle;

		public Toggle floorNoneToggle;

		public Button selectedBackgroundColourButton;

		public Button selectedLightingColourButton;

		public GameObject[] platformButtons;

		/// <summary>
		/// Clamped width, height and depth held while the data-loss popup is open;
		/// ConfirmPlatformResize reads them back.
		/// </summary>
		private Vector3 _resizeInput;

		/// <summary>
		/// Last depth passed through SetPlatformSize. The value -1 means none yet, so
		/// GetPlatformDepth falls back to the platform scale.
		/// </summary>
		private float _platformDepth = -1f;

		public float fancySaturationMultiplier = 1.2f;

		public float fancyBrightnessMultiplier = 0.8f;

		public bool printAreaVisible = true;

		/// <summary>
		/// Size bounds in millimetres per axis: x is width, y is height and z is depth.
		/// </summary>
		public Vector3 minBaseSize = new Vector3(20f, 20f, 20f);

		public Vector3 maxBaseSize = new Vector3(150f, 150f, 150f);

		private void Start()
		{
			for (int i = 0; i < backgroundColourButtons.Length; i++)
			{
				// Copied into a per-iteration local so that each listener is bound to its own
				// button.
				Button button = backgroundColourButtons[i];
				backgroundColourButtons[i].onClick.AddListener(delegate
				{
					BackgroundColourButtonPressed(button);
				});
			}
			for (int i = 0; i < lightingColourButtons.Length; i++)
			{
				Button button = lightingColourButtons[i];
				lightingColourButtons[i].onClick.AddListener(delegate
				{
					DesignManager.Instance.lighting.SetLightingButtonPressed(button);
				});
			}
		}

		/// <summary>
		/// A second press on the already selected swatch, whose colour still matches the design
		/// background within a squared RGB distance of 0.05, opens the custom colour picker for it
		/// instead of reselecting. Any other press selects the swatch, applies its colour as the
		/// background and moves the selection marker to it.
		/// </summary>
		public void BackgroundColourButtonPressed(Button button)
		{
			DesignInfo design = ShapeManager.Instance.GetDesign();
			Color color = Color.white;
			ColorUtility.TryParseHtmlString(design.bgColor, out color);
			Color swatchColor = button.transform.Find("Image (Top)").GetComponent<Image>().color;
			Vector3 colorDifference = new Vector3(color.r - swatchColor.r, color.g - swatchColor.g, color.b - swatchColor.b);
			if (colorDifference.sqrMagnitude < 0.05f && button == selectedBackgroundColourButton)
			{
				if (ShapeManager.Instance.GetDesign() != null)
				{
					AnalyticsManager.Instance.LogEvent(ShapeManager.Instance.GetFriendlyModuleName(ShapeManager.Instance.GetDesign().designType) + ":OpenBackgroundColourPicker", -1f);
				}
				DesignManager.Instance.customColour.OpenCustomColourPicker(swatchColor, CustomColourType.Background);
				return;
			}
			if (ShapeManager.Instance.GetDesign() != null)
			{
				AnalyticsManager.Instance.LogEvent(ShapeManager.Instance.GetFriendlyModuleName(ShapeManager.Instance.GetDesign().designType) + ":Button:BackgroundColour", -1f);
			}
			selectedBackgroundColourButton = button;
			DesignManager.Instance.SetBackgroundColor(swatchColor, true);
			foreach (Button swatchButton in this.backgroundColourButtons)
			{
				swatchButton.transform.Find("SelectedObject").gameObject.SetActive(swatchButton == button);
			}
		}

		public void SetSelectedBackgroundButtonColour(Color colour)
		{
			selectedBackgroundColourButton.transform.Find("Image (Top)").GetComponent<Image>().color = colour;
		}

		/// <summary>
		/// Marks the first button whose image under findName lies within a squared RGB distance of
		/// 0.01 of hexColor, which may come with or without a leading '#'. Every other marker is
		/// turned off, and selectedButton becomes null when no button matches. A null hexColor
		/// leaves everything unchanged.
		/// </summary>
		public void UpdateSelectedColorButton(ref Button[] buttons, ref Button selectedButton, string hexColor, string findName)
		{
			if (hexColor == null)
			{
				return;
			}
			Color color;
			ColorUtility.TryParseHtmlString(hexColor.StartsWith("#") ? hexColor : "#" + hexColor, out color);
			int matchIndex = -1;
			for (int i = 0; i < buttons.Length; i++)
			{
				Color swatchColor = buttons[i].transform.Find(findName).GetComponent<Image>().color;
				Vector3 colorDifference = new Vector3(color.r - swatchColor.r, color.g - swatchColor.g, color.b - swatchColor.b);
				if (colorDifference.sqrMagnitude < 0.01f)
				{
					matchIndex = i;
					break;
				}
			}
			for (int j = 0; j < buttons.Length; j++)
			{
				buttons[j].transform.Find("SelectedObject").gameObject.SetActive(j == matchIndex);
			}
			if (matchIndex == -1)
			{
				selectedButton = null;
				return;
			}
			selectedButton = buttons[matchIndex];
		}

		public void SetSelectedLightingButtonColour(Color colour)
		{
			selectedLightingColourButton.transform.Find("Image (Icon)").GetComponent<Image>().color = colour;
			selectedLightingColourButton.transform.Find("Image (Colour)").GetComponent<Image>().color = colour;
		}

		/// <summary>
		/// Only buttons with a stored key change colour. The key is keyPrefix plus the button's
		/// GameObject name, so those names must stay unique and stable. Background swatches colour
		/// their top image; other types colour both the icon and colour images.
		/// </summary>
		public void LoadLocalWorkspaceColorPalette(Button[] buttons, CustomColourType customColourType, string keyPrefix)
		{
			for (int i = 0; i < buttons.Length; i++)
			{
				string name = buttons[i].name;
				if (PlayerPrefs.HasKey(keyPrefix + name))
				{
					string savedHex = PlayerPrefs.GetString(keyPrefix + name);
					if (!savedHex.StartsWith("#"))
					{
						savedHex = "#" + savedHex;
					}
					Color color;
					ColorUtility.TryParseHtmlString(savedHex, out color);
					if (customColourType == CustomColourType.Background)
					{
						buttons[i].transform.Find("Image (Top)").GetComponent<Image>().color = color;
					}
					else
					{
						buttons[i].transform.Find("Image (Icon)").GetComponent<Image>().color = color;
						buttons[i].transform.Find("Image (Colour)").GetComponent<Image>().color = color;
					}
				}
			}
		}

		public void SaveLocalColorPalette(string buttonName, Color32 color, string keyPrefix)
		{
			// Writes six hex digits with no '#' and no alpha, e.g. (255, 128, 0) becomes FF8000;
			// LoadLocalWorkspaceColorPalette adds the '#' back when reading.
			string value = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
			PlayerPrefs.SetString(keyPrefix + buttonName, value);
		}

		public void SetPlatformButtonsActive(bool active)
		{
			foreach (GameObject gameObject in this.platformButtons)
			{
				gameObject.SetActive(active);
			}
		}

		/// <summary>
		/// Registers the toggles with their groups, then switches them with SetIsOnWithoutNotify
		/// and NotifyToggleOn with callbacks off, so no change events fire; the effect is applied
		/// afterwards by the direct call. Each part acts only when its default toggle is off.
		/// </summary>
		public void SetDefaultPlatform()
		{
			if (!baseShowToggle.isOn)
			{
				baseToggleGroup.RegisterToggle(baseShowToggle);
				baseToggleGroup.RegisterToggle(baseHideToggle);
				baseShowToggle.SetIsOnWithoutNotify(true);
				baseToggleGroup.NotifyToggleOn(baseShowToggle, false);
				this.DesignAreaToggled();
			}
			if (!floorGridToggle.isOn)
			{
				floorToggleGroup.RegisterToggle(floorGridToggle);
				floorToggleGroup.RegisterToggle(floorSolidToggle);
				floorToggleGroup.RegisterToggle(floorNoneToggle);
				floorGridToggle.SetIsOnWithoutNotify(true);
				floorToggleGroup.NotifyToggleOn(floorGridToggle, false);
				this.SetFloorState(WorkspacePanel.FloorState.Grid);
			}
		}

		/// <summary>
		/// Moves the toggle only when show differs from printAreaVisible, then records the flag.
		/// Unlike SetDesignAreaVisibility, it neither writes PlayerPrefs nor updates the camera.
		/// </summary>
		public void SetDesignAreaTo(bool show)
		{
			baseToggleGroup.RegisterToggle(baseShowToggle);
			baseToggleGroup.RegisterToggle(baseHideToggle);
			if (show && !printAreaVisible)
			{
				baseShowToggle.SetIsOnWithoutNotify(true);
				baseToggleGroup.NotifyToggleOn(baseShowToggle, false);
			}
			else if (!show && printAreaVisible)
			{
				baseHideToggle.SetIsOnWithoutNotify(true);
				baseToggleGroup.NotifyToggleOn(baseHideToggle, false);
			}
			printAreaVisible = show;
		}

		public void DesignAreaToggled()
		{
			bool isOn = baseToggleGroup.GetFirstActiveToggle() == baseShowToggle;
			SetDesignAreaVisibility(isOn);
		}

		/// <summary>
		/// Saves the choice under PlateVisibility as 1 or 0, then asks the camera to refresh the
		/// bounds display.
		/// </summary>
		public void SetDesignAreaVisibility(bool isOn)
		{
			printAreaVisible = isOn;
			PlayerPrefs.SetInt("PlateVisibility", isOn ? 1 : 0);
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().HandleDesignBoundsVisibilty();
		}

		public void FloorStateToggled()
		{
			Toggle firstActiveToggle = floorToggleGroup.GetFirstActiveToggle();
			// Anything other than grid or solid, including no active toggle at all, counts as
			// None.
			if (firstActiveToggle == floorGridToggle)
			{
				this.SetFloorState(WorkspacePanel.FloorState.Grid);
				return;
			}
			if (firstActiveToggle == floorSolidToggle)
			{
				this.SetFloorState(WorkspacePanel.FloorState.Solid);
				return;
			}
			this.SetFloorState(WorkspacePanel.FloorState.None);
		}

		public void SetFloorState(WorkspacePanel.FloorState newState)
		{
			// None hides the platform. The grid projector runs only for Grid, so Solid shows a
			// plain platform.
			ReferenceManagerEditor.Instance.platformObject.SetActive(newState != WorkspacePanel.FloorState.None);
			ReferenceManagerEditor.Instance.baseGridProjector.enabled = (newState == WorkspacePanel.FloorState.Grid);
			platformState = newState;
		}

		public void SelectedAxisInput(TMPro.TMP_InputField input)
		{
			// Keeps only the first unsigned number so the field can be edited without its unit,
			// e.g. "120.5mm" becomes "120.5"; text with no digits becomes empty.
			string value = Regex.Match(input.text, "(\\d+(\\.\\d+)?)|(\\.\\d+)").Value;
			input.text = value;
		}

		public void DeselectedAxisInput(TMPro.TMP_InputField input)
		{
			this.SetPlatformSizeFromInputs();
		}

		public void SetPlatformSizeFromInputs()
		{
			// Commas become dots and parsing uses en-US, so "12,5" reads as 12.5 whatever the
			// device culture. The pattern here also accepts a leading minus.
			string yText = this.yAxisInput.text.Replace(",", ".");
			string xText = this.xAxisInput.text.Replace(",", ".");
			string zText = this.zAxisInput.text.Replace(",", ".");
			string xValue = Regex.Match(xText, "(-?(\\d+(\\.\\d+)?)|(\\.\\d+))|(-?(\\.\\d+))").Value;
			string yValue = Regex.Match(yText, "(-?(\\d+(\\.\\d+)?)|(\\.\\d+))|(-?(\\.\\d+))").Value;
			string zValue = Regex.Match(zText, "(-?(\\d+(\\.\\d+)?)|(\\.\\d+))|(-?(\\.\\d+))").Value;
			bool xParsed = float.TryParse(xValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.GetCultureInfo("en-US"), out float width);
			bool yParsed = float.TryParse(yValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.GetCultureInfo("en-US"), out float height);
			bool zParsed = float.TryParse(zValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.GetCultureInfo("en-US"), out float depth);
			// An empty or unparsable field keeps the current platform dimension.
			if (string.IsNullOrEmpty(this.xAxisInput.text) || !xParsed)
			{
				width = this.GetPlatformWidth();
			}
			if (string.IsNullOrEmpty(this.yAxisInput.text) || !yParsed)
			{
				height = this.GetPlatformHeight();
			}
			if (string.IsNullOrEmpty(this.zAxisInput.text) || !zParsed)
			{
				depth = this.GetPlatformDepth();
			}
			// Imperial input is in inches; multiplying by 25.4 converts it to millimetres.
			if (DimensionsManager.Instance.UsingImperialSystem)
			{
				width *= 25.4f;
				height *= 25.4f;
				depth *= 25.4f;
			}
			// Arguments go height first. SetPlatformSize clamps its own copies, so the local
			// values are clamped separately below before saving. The range warning is shown
			// whether or not the resize went ahead.
			bool resized = this.SetPlatformSize(height, width, depth, ShapeManager.Instance.GetDesign().designType, false, false);
			if (width < minBaseSize.x || width > maxBaseSize.x || height < minBaseSize.y || height > maxBaseSize.y || depth < minBaseSize.z || depth > maxBaseSize.z)
			{
				if (width < minBaseSize.x)
				{
					width = minBaseSize.x;
				}
				if (width > maxBaseSize.x)
				{
					width = maxBaseSize.x;
				}
				if (height < minBaseSize.y)
				{
					height = minBaseSize.y;
				}
				if (height > maxBaseSize.y)
				{
					height = maxBaseSize.y;
				}
				if (depth < minBaseSize.z)
				{
					depth = minBaseSize.z;
				}
				if (depth > maxBaseSize.z)
				{
					depth = maxBaseSize.z;
				}
				ShapeManager.Instance.ShowMessageAtTop(LanguageManager.Instance.GetTextValue(DimensionsManager.Instance.UsingImperialSystem ? "InvalidPlatformSizeImperial" : "InvalidPlatformSize", true, null), "", false);
			}
			else
			{
				ShapeManager.Instance.HideMessageAtTop();
			}
			// A false result means the data-loss popup is pending, so nothing is saved and the
			// game is not notified until ConfirmPlatformResize runs.
			if (resized)
			{
				this.SavePlatformSize(width, height, depth);
			}
			if (resized && GameMaker.Instance.ActiveGame != null)
			{
				GameMaker.Instance.ActiveGame.PlatformResized();
			}
		}

		/// <summary>
		/// The bounds are truncated to whole numbers before clamping. With force or isLoading set,
		/// the data-loss check is skipped. Otherwise, for a voxel design that would lose data, the
		/// clamped size is kept in _resizeInput, a popup is raised naming ConfirmPlatformResize and
		/// this object for the answer, and false is returned with nothing changed.
		/// </summary>
		public bool SetPlatformSize(float height, float width, float depth, EnuDesignType designType, bool isLoading = false, bool force = false)
		{
			width = Mathf.Clamp(width, (int)minBaseSize.x, (int)maxBaseSize.x);
			height = Mathf.Clamp(height, (int)minBaseSize.y, (int)maxBaseSize.y);
			depth = Mathf.Clamp(depth, (int)minBaseSize.z, (int)maxBaseSize.z);
			if (!force && !isLoading && ShapeManager.Instance.GetDesign() != null && designType == EnuDesignType.Voxel && Singleton<World>.Instance.modifyTerrain.voxelObject.WillWeLoseDataAtNewSize((int)width, (int)height, (int)depth))
			{
				this._resizeInput = new Vector3(width, height, depth);
				LanguageManager instance = LanguageManager.Instance;
				PopupManager.Instance.ShowYesNoPopup(instance.GetTextValue("PopupTitleWarning", true, null), instance.GetTextValue("PopupContentBlockerDataLoss", true, null), instance.GetTextValue("ButtonYes", true, null), instance.GetTextValue("ButtonNo", true, null), base.gameObject, "ConfirmPlatformResize", PopupType.message, 10, false, false);
				return false;
			}
			// 0.03937008 is 1/25.4, which turns millimetres into inches for display.
			float shownWidth = DimensionsManager.Instance.UsingImperialSystem ? (width * 0.03937008f) : width;
			float shownHeight = DimensionsManager.Instance.UsingImperialSystem ? (height * 0.03937008f) : height;
			float shownDepth = DimensionsManager.Instance.UsingImperialSystem ? (depth * 0.03937008f) : depth;
			this.xAxisInput.text = (DimensionsManager.Instance.UsingImperialSystem ? (shownWidth.ToString(DimensionsManager.Instance.ISDecimalType, CultureInfo.InvariantCulture) + " \"") : (shownWidth.ToString(DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture) + "mm"));
			this.yAxisInput.text = (DimensionsManager.Instance.UsingImperialSystem ? (shownHeight.ToString(DimensionsManager.Instance.ISDecimalType, CultureInfo.InvariantCulture) + " \"") : (shownHeight.ToString(DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture) + "mm"));
			this.zAxisInput.text = (DimensionsManager.Instance.UsingImperialSystem ? (shownDepth.ToString(DimensionsManager.Instance.ISDecimalType, CultureInfo.InvariantCulture) + " \"") : (shownDepth.ToString(DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture) + "mm"));
			// 0.034375 is 2.75/80, the inverse of the factor used in the getters: a 100 mm width
			// gives a scale of 3.4375. Height maps to z and the y scale is fixed at 0.5, so depth
			// is kept only in _platformDepth.
			Vector3 localScale = new Vector3(0.034375f * width, 2.75f, 0.034375f * height);
			localScale.y = 0.5f;
			ReferenceManagerEditor.Instance.simplePlatformObject.transform.localScale = localScale;
			this._platformDepth = depth;
			// Tiles the texture once per 5 mm: 16 / (80 / 100) = 20 repeats for 100 mm.
			ReferenceManagerEditor.Instance.CachedSimplePlatformObjectMeshRenderer.material.mainTextureScale = new Vector2(16f / (80f / height), 16f / (80f / width));
			// While loading, only the visuals and fields change; the voxel object is not resized.
			if (!isLoading)
			{
				if (designType == EnuDesignType.Voxel)
				{
					Singleton<World>.Instance.modifyTerrain.voxelObject.ChangeCurrentFrameSize((int)width, (int)height, (int)depth, isLoading);
				}
				else if (designType == EnuDesignType.Shaper)
				{
					Singleton<World>.Instance.modifyTerrain.voxelObject.SetBounds((int)width, (int)height, (int)depth, true);
				}
			}
			return true;
		}

		/// <summary>
		/// Voxel designs and other design types use separate key sets, each storing whole
		/// millimetres per axis.
		/// </summary>
		private void SavePlatformSize(float x, float y, float z)
		{
			string keyPrefix = (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel) ? "BlockerEditingSize" : "PlatformSize";
			PlayerPrefs.SetInt(keyPrefix + "X", (int)x);
			PlayerPrefs.SetInt(keyPrefix + "Y", (int)y);
			PlayerPrefs.SetInt(keyPrefix + "Z", (int)z);
		}

		/// <summary>
		/// A yes answer reapplies the held size with force so the popup is not raised again, then
		/// saves it and notifies the active game. A no answer rewrites the fields from the current
		/// platform so they stop showing the rejected size.
		/// </summary>
		public void ConfirmPlatformResize(bool confirm)
		{
			if (confirm)
			{
				this.SetPlatformSize(this._resizeInput.y, this._resizeInput.x, this._resizeInput.z, ShapeManager.Instance.GetDesign().designType, false, true);
				this.SavePlatformSize(this._resizeInput.x, this._resizeInput.y, this._resizeInput.z);
				if (GameMaker.Instance.ActiveGame != null)
				{
					GameMaker.Instance.ActiveGame.PlatformResized();
					return;
				}
			}
			else
			{
				float platformWidth = this.GetPlatformWidth();
				float platformHeight = this.GetPlatformHeight();
				float platformDepth = this.GetPlatformDepth();
				float shownWidth = DimensionsManager.Instance.UsingImperialSystem ? (platformWidth * 0.03937008f) : platformWidth;
				float shownHeight = DimensionsManager.Instance.UsingImperialSystem ? (platformHeight * 0.03937008f) : platformHeight;
				float shownDepth = DimensionsManager.Instance.UsingImperialSystem ? (platformDepth * 0.03937008f) : platformDepth;
				this.xAxisInput.text = (DimensionsManager.Instance.UsingImperialSystem ? (shownWidth.ToString(DimensionsManager.Instance.ISDecimalType, CultureInfo.InvariantCulture) + "\"") : (shownWidth.ToString(DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture) + "mm"));
				this.yAxisInput.text = (DimensionsManager.Instance.UsingImperialSystem ? (shownHeight.ToString(DimensionsManager.Instance.ISDecimalType, CultureInfo.InvariantCulture) + "\"") : (shownHeight.ToString(DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture) + "mm"));
				this.zAxisInput.text = (DimensionsManager.Instance.UsingImperialSystem ? (shownDepth.ToString(DimensionsManager.Instance.ISDecimalType, CultureInfo.InvariantCulture) + "\"") : (shownDepth.ToString(DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture) + "mm"));
			}
		}

		public float GetPlatformHeight()
		{
			// Inverse of the 2.75/80 scale mapping; height is stored on the z axis.
			return ReferenceManagerEditor.Instance.platformObject.transform.localScale.z * 80f / 2.75f;
		}

		public float GetPlatformWidth()
		{
			return ReferenceManagerEditor.Instance.platformObject.transform.localScale.x * 80f / 2.75f;
		}

		public float GetPlatformDepth()
		{
			// Prefers the cached depth, since SetPlatformSize does not put depth into the scale.
			if (this._platformDepth >= 0f)
			{
				return this._platformDepth;
			}
			return ReferenceManagerEditor.Instance.platformObject.transform.localScale.y * 80f / 2.75f;
		}

		public enum FloorState
		{
			Grid,
			Solid,
			None
		}
	}
}
