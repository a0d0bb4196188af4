/*
 * Drives the editor's custom colour panel. It opens with a starting colour and a target kind,
 * pushes each picked colour to that target (lighting, background, shapes or blocks, or avatar
 * skin, hair, paint and presets), and either keeps the colour on Accept or restores the saved
 * original on Cancel. RevertColour restores from the colour and matcap captured when the panel
 * opens, so OpenCustomColourPicker must run before ColourPicked, RevertColour or Cancel. Matcap
 * index 0 means the plain specular shader, and any other index selects a texture from
 * matcapTextures. An eyedrop mode, switched by ToggleEyedrop, refreshes a zoomed screen preview
 * each frame and takes a colour through GetColorSample, either from a clicked shape's material or
 * from a screen pixel.
 */
using System;
using HSVPicker;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DataModel;
using Doozy.Engine;
using Doozy.Engine.UI;
using SmartLocalization;
using TMPro;
using CyneRa.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace CyneRa.Legacy
{
	public class MEColourPicker : MonoBehaviour
	{
		/// <summary>
		/// Selects which target ColourPicked, RevertColour and CloseColourPanel act on;
		/// OpenCustomColourPicker sets it.
		/// </summary>
		public CustomColourType activeColourType;
		public HSVPicker.ColorPicker customPicker;
		public BoxSlider boxSlider;
		public SVBoxSlider svBoxSlider;
		public TextMeshProUGUI headerText;
		public GameObject matcapPanel;
		public Texture[] matcapTextures;
		public ToggleGroup matcapToggleGroup;
		public Toggle[] matcapToggles;
		public MeshRenderer selectedSphere;
		public MEButtonUGUI eyedropButton;
		public RawImage eyedropRawImage;
		/// <summary>
		/// Cleared each time eyedrop mode is turned on.
		/// </summary>
		public bool hasEyedropMousedUp = false;
		/// <summary>
		/// Colour and matcap captured on open; RevertColour restores them.
		/// </summary>
		Color _originalColour;
		int _originalMatcap;
		/// <summary>
		/// Created on first eyedrop use and reused afterwards.
		/// </summary>
		Texture2D _eyedropTexture;
		bool _eyedropActive = false;
		/// <summary>
		/// Shader property name used for shape and highlight colours.
		/// </summary>
		string _ColorMain = "_Color";

		/// <summary>
		/// One instance is shared by every eyedrop refresh coroutine instead of allocating a new
		/// wait each frame.
		/// </summary>
		WaitForEndOfFrame _frameEnd = new WaitForEndOfFrame();
		
		/// <summary>
		/// True while the Doozy view CustomColourPanel in category Editor is visible; static, so it
		/// needs no instance.
		/// </summary>
		public static bool IsColourPickerActive => UIView.IsViewVisible("Editor", "CustomColourPanel");

		public bool IsEyedropActive => _eyedropActive;
		
		/// <summary>
		/// While eyedrop mode is on, starts one refresh coroutine per frame and passes it the mouse
		/// position as it is at this point in the frame.
		/// </summary>
		void Update() {
			if (_eyedropActive) {
				StartCoroutine(UpdateEyedropTexture(Input.mousePosition));
			}
		}
		
		/// <summary>
		/// Copies the screen pixels around the mouse into the eyedrop texture. ReadPixels reads the
		/// current render target, so waiting for end of frame gives it the finished image.
		/// </summary>
		IEnumerator UpdateEyedropTexture(Vector2 mousePosition) {
			yield return _frameEnd;
			// For the 11x8 texture the half sizes are 5.5 and 4, so a mouse at (100, 50) reads the
			// rect that starts at (94.5, 46) and is 11 wide and 8 high.
			var texHalfWidth = _eyedropTexture.width / 2f;
			var texHalfHeight = _eyedropTexture.height / 2f;
			// The read happens only when the whole rect fits on screen; otherwise the texture
			// keeps its previous pixels.
			if (Input.mousePosition.x - texHalfWidth >= 0f && mousePosition.x + texHalfWidth < Screen.width &&
				mousePosition.y - texHalfHeight >= 0f && mousePosition.y + texHalfHeight < Screen.height) {
				_eyedropTexture.ReadPixels(
					new Rect(mousePosition.x - texHalfWidth, mousePosition.y - texHalfHeight,
						_eyedropTexture.width, _eyedropTexture.height), 0, 0);
				// Reversing the row-major pixel array flips the image both horizontally and
				// vertically: index 0 (bottom-left) moves to the last index (top-right).
				List<Color> pixelList = new List<Color>(_eyedropTexture.GetPixels());
				pixelList.Reverse();
				_eyedropTexture.SetPixels(pixelList.ToArray());
			}

			// Apply uploads the CPU-side pixels to the GPU so the RawImage shows them; it runs
			// even when no read happened.
			_eyedropTexture.Apply();
		}
		
		string CustomColourTypeToString(CustomColourType colourType) {
			// Looks up a localised header under the key "Colour" plus the enum name, e.g. Shape
			// gives the key ColourShape.
			return LanguageManager.Instance.GetTextValue("Colour" + colourType.ToString());
		}

		/// <summary>
		/// Opens the panel for one target. It pauses any running tutorial and its overlays
		/// (CloseColourPanel resumes them), stores the original colour for RevertColour, and shows
		/// the matcap panel only for Shape targets.
		/// </summary>
		public void OpenCustomColourPicker(Color originalColour, CustomColourType customColourType) {
			if (PopupTutorials.Instance.ActiveTutorial != null) {
				PopupTutorials.Instance.SetOverlaysActive(false);
				PopupTutorials.Instance.PauseTutorial();
			}
			_originalColour = originalColour;
			activeColourType = customColourType;
			headerText.text = CustomColourTypeToString(customColourType);
			matcapPanel.SetActive(customColourType == CustomColourType.Shape);
			if (customColourType == CustomColourType.Shape) {
				// For shapes the matcap comes from the current palette colour and is kept for
				// revert; other targets preview with the plain shader (matcap 0).
				_originalMatcap = ReferenceManagerStart.Instance.currentColor.GetComponent<PaletteColor>().matcap;
				SetSelectedMatcap(_originalMatcap);
				SetMaterialMatcap(selectedSphere.material, _originalMatcap);
			}
			else {
				SetMaterialMatcap(selectedSphere.material, 0);
			}
			// Shows the panel through a Doozy game event and turns on the presentation shield,
			// which CloseColourPanel turns off again.
			GameEventMessage.SendEvent("ShowCustomColour");
			ReferenceManagerStart.Instance.presentationPanelNGUIShield.SetActive(true);
			// The picker gets the original colour before its box slider visuals and SV texture are
			// refreshed, so both match it.
			customPicker.AssignColor(originalColour);

			boxSlider.UpdateVisuals();
			svBoxSlider.RegenerateSVTexture();

			DesignManager.Instance.ToggleShieldOnTabButtons(true);
		}

		/// <summary>
		/// Switches eyedrop mode on or off and shows the zoom preview and active theme while it is
		/// on. In AvatarPaint mode the painting brushes are disabled while eyedropping and enabled
		/// again when it ends.
		/// </summary>
		public void ToggleEyedrop() {
			_eyedropActive = !_eyedropActive;
			if (_eyedropActive) {
				if (_eyedropTexture == null) {
					// Point filtering keeps each sampled screen pixel a sharp square when the
					// small texture is scaled up in the RawImage.
					_eyedropTexture = new Texture2D(11, 8, TextureFormat.RGB24, false) {
						name = "ColorPicker zoomedTexture",
						filterMode = FilterMode.Point
					};
				}
				eyedropRawImage.texture = _eyedropTexture;
				eyedropRawImage.enabled = true;
				eyedropButton.SetTheme("active");
				hasEyedropMousedUp = false;
				if (activeColourType == CustomColourType.AvatarPaint) {
					HeroEditor.Instance.DisableBrushes();
				}
			}
			else {
				eyedropRawImage.texture = null;
				eyedropRawImage.enabled = false;
				eyedropButton.SetTheme("inactive");
				if (activeColourType == CustomColourType.AvatarPaint) {
					HeroEditor.Instance.EnableBrushes();
				}
			}
		}

		/// <summary>
		/// Turns eyedrop off only if it is on, so repeated calls leave it off instead of flipping
		/// it back.
		/// </summary>
		public void DisableEyedrop() {
			if (_eyedropActive) {
				ToggleEyedrop();
			}
		}
		
		/// <summary>
		/// Pushes customPicker.CurrentColor to the target chosen by activeColourType, updating the
		/// preview sphere, the live object and any stored copy; types with no branch do nothing.
		/// </summary>
		public void ColourPicked()
		{
			if (activeColourType == CustomColourType.Lighting) {
				selectedSphere.material.color = customPicker.CurrentColor;
				DesignManager.Instance.lighting.SetDesignLightColour(customPicker.CurrentColor);
				DesignManager.Instance.workspace.SetSelectedLightingButtonColour(customPicker.CurrentColor);
				// Lighting and background colours are saved per button name with the prefixes DL_
				// and BG_, which keeps the two palettes apart.
				DesignManager.Instance.workspace.SaveLocalColorPalette(DesignManager.Instance.workspace.selectedLightingColourButton.name, customPicker.CurrentColor, "DL_");
			}
			else if (activeColourType == CustomColourType.Background) {
				selectedSphere.material.color = customPicker.CurrentColor;
				DesignManager.Instance.SetBackgroundColor(customPicker.CurrentColor);
				DesignManager.Instance.workspace.SetSelectedBackgroundButtonColour(customPicker.CurrentColor);
				DesignManager.Instance.workspace.SaveLocalColorPalette(DesignManager.Instance.workspace.selectedBackgroundColourButton.name, customPicker.CurrentColor, "BG_");
			}
			else if (activeColourType == CustomColourType.Shape || activeColourType == CustomColourType.Blocks) {
				// Shapes and blocks reuse the palette colour's matcap, so the colour changes while
				// the matcap stays.
				PaletteColor paletteColor = ReferenceManagerStart.Instance.currentColor.GetComponent<PaletteColor>();
				SetMaterialMatcap(selectedSphere.material, paletteColor.matcap);
				selectedSphere.material.color = customPicker.CurrentColor;
				ApplyColourToShapes(customPicker.CurrentColor, paletteColor.matcap);
				ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.color = customPicker.CurrentColor;
				// Runs after the palette material gets the new colour, so SetFromSource reads the
				// updated value.
				ReferenceManagerStart.Instance.currentColor.GetComponent<SetColourByThreshold>().SetFromSource();
				ShapeManager.Instance.SaveLocalColour();
			}
			else if (activeColourType == CustomColourType.AvatarSkin) {
				selectedSphere.material.color = customPicker.CurrentColor;
				HeroEditor.Instance.SetSkinColour(customPicker.CurrentColor, true, true, true);
				UIButtonSelectable skinButton = HeroEditor.Instance.GetSelectedSkinButton();
				if (skinButton) {
					skinButton.transform.GetChild(0).GetComponent<UISprite>().color = customPicker.CurrentColor;
				}

				// The colour is saved under the selected skin button's name, when one is selected.
				if (skinButton) {
					string skinButtonName = skinButton.name;
					// E.g. a button named Skin2 stores the packed colour under
					// HeroSkinColour_Skin2.
					PlayerPrefs.SetInt("HeroSkinColour_" + skinButtonName, customPicker.CurrentColor.ColorToInt());
				}
			}
			else if (activeColourType == CustomColourType.AvatarHair) {
				selectedSphere.material.color = customPicker.CurrentColor;
				HeroEditor.Instance.SetHairColour(customPicker.CurrentColor);
				// The selected preset index picks both the hairColours slot and the button to
				// recolour; the PlayerPrefs key uses the same index, e.g. HeroHairColour_2.
				HeroEditor.Instance.hairColours[HeroEditor.Instance.GetIdxOfSelectedPresetButton()] = customPicker.CurrentColor;
				ColourPreset colourPreset = HeroEditor.Instance.presetColourButtons[HeroEditor.Instance.GetIdxOfSelectedPresetButton()];
				if (colourPreset) {
					colourPreset.sprites[0].color = customPicker.CurrentColor;
					colourPreset.sprites[1].color = customPicker.CurrentColor;
				}

				PlayerPrefs.SetInt(
					"HeroHairColour_" + HeroEditor.Instance.GetIdxOfSelectedPresetButton().ToString(),
					customPicker.CurrentColor.ColorToInt());
			}
			else if (activeColourType == CustomColourType.AvatarPaint) {
				selectedSphere.material.color = customPicker.CurrentColor;
				HeroEditor.Instance.selectedColour.GetChild(0).GetComponent<UISprite>().color = customPicker.CurrentColor;
				// The paint swatch sprite is recoloured first and then passed to
				// BrushColourChanged.
				HeroEditor.Instance.BrushColourChanged(HeroEditor.Instance.selectedColour.GetChild(0).GetComponent<UISprite>());
			}
			else if (activeColourType == CustomColourType.AvatarPreset) {
				selectedSphere.material.color = customPicker.CurrentColor;
				// Both preset colours get the same value, and the part in the selected slot stores
				// it, packed as an int, at the selected preset index.
				HeroEditor.Instance.selectedPreset.SetColours(customPicker.CurrentColor, customPicker.CurrentColor);
				HeroEditor.Instance.GetPartInSlot(HeroEditor.Instance.selectedSlot).SetColourPreset(
					HeroEditor.Instance.GetIdxOfSelectedPresetButton(),
					customPicker.CurrentColor.ColorToInt());
			}
		}

		/// <summary>
		/// Recolours every selected shape at the current time. With no selection it does nothing;
		/// otherwise it records one undo entry for all of them before any change.
		/// </summary>
		void ApplyColourToShapes(Color colour, int matcap) {
			if (ShapeManager.Instance.selectedShapes.Count > 0) {
				ShapeManager.Instance.AddToUndo(ShapeManager.Instance.selectedShapes, UndoRedoType.Colour, "");
				foreach (var shape in ShapeManager.Instance.selectedShapes) {
					
					ViewShape viewShape = shape.GetComponent<ViewShape>();
					viewShape.SetColor(_ColorMain, colour, ShapeManager.Instance.CurrentTime);
					viewShape.SetMatcap(matcap, ShapeManager.Instance.CurrentTime);

					// Visible highlight outlines get the same colour and a shader that matches the
					// matcap, so they stay in step with the shape.
					if (viewShape.highlight != null && viewShape.highlight.activeSelf) {
						MeshRenderer highlightMaterial = viewShape.highlight.GetComponent<MeshRenderer>();
						highlightMaterial.material.SetColor(_ColorMain, colour);
						highlightMaterial.material.SetColor("_OutlineInnerColor", colour);
						if (matcap == 0) {
							highlightMaterial.material.shader = Shader.Find("Hidden/Toony Colors Pro 2/Variants/Mobile Specular");
							// The render queue is 3000 (Unity's Transparent queue) plus the shape
							// ID modulo 1000, e.g. shape ID 2345 gives 3345, so non-negative IDs
							// stay within 3000 to 3999.
							highlightMaterial.material.renderQueue = 3000 + (viewShape.dataModelShape.modelBase.shapeID % 1000);
						}
						else {
							highlightMaterial.material.shader = Shader.Find("Hidden/Toony Colors Pro 2/Variants/Mobile Specular Matcap");
							highlightMaterial.material.SetTexture("_MatCap", DesignManager.Instance.customColour.matcapTextures[matcap]);
							highlightMaterial.material.renderQueue = 3000 + (viewShape.dataModelShape.modelBase.shapeID % 1000);
						}
					}
				}
			}
		}

		/// <summary>
		/// Index 0 selects the plain specular shader; any other index selects the matcap variant
		/// with matcapTextures[matcap], so the index must be below the array length.
		/// </summary>
		public void SetMaterialMatcap(Material mat, int matcap) {
			if (matcap == 0) {
				mat.shader = Shader.Find("Hidden/Toony Colors Pro 2/Variants/Mobile Specular");
			}
			else {
				mat.shader = Shader.Find("Hidden/Toony Colors Pro 2/Variants/Mobile Specular Matcap");
				mat.SetTexture("_MatCap", matcapTextures[matcap]);
			}
		}

		/// <summary>
		/// Restores the original before closing, so the target shows its starting colour when the
		/// panel goes away.
		/// </summary>
		public void Cancel() {
			RevertColour();
			CloseColourPanel(false);
		}

		/// <summary>
		/// Keeps the current colour. Only Hero designs report it to HeroEditor, and during a match
		/// replay the choice is recorded as an action after the panel closes.
		/// </summary>
		public void Accept() {
			if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Hero) {
				HeroEditor.Instance.AcceptedColourPicker(customPicker.CurrentColor);
			}

			CloseColourPanel(false);

			if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay) {
				ReplayManager.Instance.colourChosen = true;
				ReplayManager.Instance.ActionMade(true, default(UndoRedoType));
			}
		}

		/// <summary>
		/// Undoes the live changes ColourPicked makes for the active type using _originalColour,
		/// rewriting PlayerPrefs for avatar skin and hair, and then resets the picker itself.
		/// </summary>
		public void RevertColour() {
			if (activeColourType == CustomColourType.Lighting) {
				DesignManager.Instance.lighting.SetDesignLightColour(_originalColour);
				DesignManager.Instance.workspace.selectedLightingColourButton.transform.Find("Image (Icon)").GetComponent<Image>().color = _originalColour;
				DesignManager.Instance.workspace.selectedLightingColourButton.transform.Find("Image (Colour)").GetComponent<Image>().color = _originalColour;
			}
			else if (activeColourType == CustomColourType.Background) {
				DesignManager.Instance.SetBackgroundColor(_originalColour);
				DesignManager.Instance.workspace.selectedBackgroundColourButton.transform.Find("Image (Top)").GetComponent<Image>().color = _originalColour;
			}
			else if (activeColourType == CustomColourType.Shape) {
				// Shape revert restores the palette matcap, its material and its toggle, then
				// recolours the selected shapes, which records an undo entry if any are selected.
				ReferenceManagerStart.Instance.currentColor.GetComponent<PaletteColor>().matcap = _originalMatcap;
				SetMaterialMatcap(ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material, _originalMatcap);
				SetSelectedMatcap(_originalMatcap);
				ApplyColourToShapes(_originalColour, _originalMatcap);
			}
			else if (activeColourType == CustomColourType.Blocks) {
				
			}
			else if (activeColourType == CustomColourType.AvatarSkin) {
				HeroEditor.Instance.GetSelectedSkinButton().transform.GetChild(0).GetComponent<UISprite>().color = _originalColour;
				HeroEditor.Instance.SetSkinColour(_originalColour, true, true, true);
				string skinButtonName = HeroEditor.Instance.GetSelectedSkinButton().name;
				PlayerPrefs.SetInt("HeroSkinColour_" + skinButtonName, ColorPicker.ColorToInt(_originalColour));
			}
			else if (activeColourType == CustomColourType.AvatarHair) {
				HeroEditor.Instance.SetHairColour(_originalColour);
				HeroEditor.Instance.hairColours[HeroEditor.Instance.GetIdxOfSelectedPresetButton()] = _originalColour;
				ColourPreset colourPreset = HeroEditor.Instance.presetColourButtons[HeroEditor.Instance.GetIdxOfSelectedPresetButton()];
				colourPreset.sprites[0].color = _originalColour;
				colourPreset.sprites[1].color = _originalColour;
				PlayerPrefs.SetInt(
					"HeroHairColour_" + HeroEditor.Instance.GetIdxOfSelectedPresetButton().ToString(),
					ColorPicker.ColorToInt(_originalColour));
			}
			else if (activeColourType == CustomColourType.AvatarPaint) {
				HeroEditor.Instance.selectedColour.GetChild(0).GetComponent<UISprite>().color = _originalColour;
				HeroEditor.Instance.BrushColourChanged(HeroEditor.Instance.selectedColour.GetChild(0).GetComponent<UISprite>());
			}
			else if (activeColourType == CustomColourType.AvatarPreset) {
				HeroEditor.Instance.selectedPreset.SetColours(_originalColour, _originalColour);
				HeroPart partInSlot = HeroEditor.Instance.GetPartInSlot(HeroEditor.Instance.selectedSlot);
				if (partInSlot != null && HeroEditor.Instance != null) {
					partInSlot.SetColourPreset(HeroEditor.Instance.GetIdxOfSelectedPresetButton(), ColorPicker.ColorToInt(_originalColour));
				}
			}

			// For Blocks this reset is the only step.
			customPicker.AssignColor(_originalColour);
		}

		/// <summary>
		/// Hides the panel and restores shields and tutorials. For Background and Lighting, unless
		/// leaveHidden is true, the workspace is shown instead and the presentation shield stays
		/// on; every other case turns the shield off and sends HideCustomColour.
		/// </summary>
		public void CloseColourPanel(bool leaveHidden) {
			if (((activeColourType != CustomColourType.Background && activeColourType != CustomColourType.Lighting)) || leaveHidden) {
				ReferenceManagerStart.Instance.presentationPanelNGUIShield.SetActive(false);
			}

			if ((activeColourType == CustomColourType.Background || activeColourType == CustomColourType.Lighting) && !leaveHidden) {
				GameEventMessage.SendEvent("ShowWorkspace");
			}
			else {
				GameEventMessage.SendEvent("HideCustomColour");
			}
			
			// Tab button shields stay on only while a tutorial is active, and that tutorial is
			// then resumed.
			bool activeTutorialNotOnScreen = PopupTutorials.Instance.ActiveTutorial == null;
			DesignManager.Instance.ToggleShieldOnTabButtons(!activeTutorialNotOnScreen);
			if (PopupTutorials.Instance.ActiveTutorial != null) {
				PopupTutorials.Instance.ResumeTutorial();
			}
			
			// Tutorial overlays come back only when a popup tutorial is active.
			if (PopupTutorials.Instance != null && PopupTutorials.Instance.PopupTutorialActive) {
				PopupTutorials.Instance.SetOverlaysActive(true);
			}

			// RevealSlotTabs(false) runs for avatar skin, hair and preset panels, and whenever a
			// tutorial is active.
			if (activeColourType == CustomColourType.AvatarSkin ||
			    activeColourType == CustomColourType.AvatarHair ||
			    activeColourType == CustomColourType.AvatarPreset || PopupTutorials.Instance.ActiveTutorial != null) {
				HeroEditor.Instance.RevealSlotTabs(false);
			}
		}

		/// <summary>
		/// Hides the panel without reverting, resuming tutorials or showing the workspace. It acts
		/// only when the panel is visible, so calling it while hidden changes nothing.
		/// </summary>
		public void CloseCustomColourPanelOnly() {
			if (UIView.IsViewVisible("Editor", "CustomColourPanel")) {
				GameEventMessage.SendEvent("HideCustomColour");

				ReferenceManagerStart.Instance.presentationPanelNGUIShield.SetActive(false);
				DesignManager.Instance.ToggleShieldOnTabButtons(false);
			}
		}

		/// <summary>
		/// Registers all toggles with the group first so it can switch the others off, then turns
		/// on the matching toggle without firing callbacks.
		/// </summary>
		public void SetSelectedMatcap(int matcap) {
			for (int i = 0; i < matcapToggles.Length; i++) {
				matcapToggleGroup.RegisterToggle(matcapToggles[i]);
			}

			for (int i = 0; i < matcapToggles.Length; i++) {
				RawImage rawImage = matcapToggles[i].GetComponentInChildren<RawImage>();
				// && binds tighter than ||, so a toggle matches when matcap is 0 and its texture
				// is named UnityWhite, or when its texture is matcapTextures[matcap].
				if (matcap == 0 && rawImage.mainTexture.name == "UnityWhite" || matcapTextures[matcap] == rawImage.mainTexture) {
					matcapToggles[i].SetIsOnWithoutNotify(true);
					matcapToggleGroup.NotifyToggleOn(matcapToggles[i], false);
				}
			}
		}

		/// <summary>
		/// Switches to the matcap whose texture the clicked RawImage shows and applies it to the
		/// palette colour, the preview sphere and the selected shapes; the undo entry is recorded
		/// before any change.
		/// </summary>
		public void ChangeMatcap(RawImage tex) {
			if (ShapeManager.Instance.selectedShapes.Count > 0) {
				ShapeManager.Instance.AddToUndo(ShapeManager.Instance.selectedShapes, UndoRedoType.Colour, "");
			}
			
			// A texture not in matcapTextures gives -1, which falls back to 0, the plain shader.
			int matcap = Array.IndexOf(matcapTextures, tex.mainTexture);
			if (matcap == -1) {
				matcap = 0;
			}
			
			DesignManager.Instance.customColour.SetMaterialMatcap(ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material, matcap);
			ReferenceManagerStart.Instance.currentColor.GetComponent<PaletteColor>().matcap = matcap;

			SetMaterialMatcap(selectedSphere.material, matcap);
			foreach (var shape in ShapeManager.Instance.selectedShapes) {
				ViewShape viewShape = shape.GetComponent<ViewShape>();
				viewShape.SetMatcap(matcap, ShapeManager.Instance.CurrentTime);
				if (viewShape.highlight != null && viewShape.highlight.activeSelf) {
					MeshRenderer highlightMaterial = viewShape.highlight.GetComponent<MeshRenderer>();
					if (matcap == 0) {
						highlightMaterial.material.shader = Shader.Find("Hidden/Toony Colors Pro 2/Variants/Mobile Specular");
						highlightMaterial.material.renderQueue = 3000 + (viewShape.dataModelShape.modelBase.shapeID % 1000);
					}
					else {
						highlightMaterial.material.shader = Shader.Find("Hidden/Toony Colors Pro 2/Variants/Mobile Specular Matcap");
						highlightMaterial.material.SetTexture("_MatCap", matcapTextures[matcap]);
						highlightMaterial.material.renderQueue = 3000 + (viewShape.dataModelShape.modelBase.shapeID % 1000);
					}
				}
			}
			
			ShapeManager.Instance.SaveLocalColour();
			// During a match replay, a matcap choice counts only when the current replay step is a
			// colour action that uses matcaps.
			if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay
			    && ReplayManager.Instance.CurrentReplayerState != null
			    && ReplayManager.Instance.CurrentReplayerState.actionType == UndoRedoType.Colour
			    && ReplayManager.Instance.stateUsesMatcap) {
				ReplayManager.Instance.matcapChosen = true;
			}

			MasterAudio.PlaySoundAndForget("ButtonEffectUp");
			// The SpecialEffect task is credited only in the normal editor and only when shapes
			// were affected.
			if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.Editor &&
			    ShapeManager.Instance.selectedShapes.Count > 0) {
				TODOList.Instance.DidTask(TODOList.Objective.SpecialEffect);
			}
		}

		/// <summary>
		/// Coroutine that takes a colour at a screen position while eyedropping. For Shape targets
		/// it first raycasts for a shape and takes its material colour and matcap. If nothing
		/// usable is hit, or for other targets, it reads the screen pixel after the frame finishes.
		/// Both paths end eyedrop mode.
		/// </summary>
		public IEnumerator GetColorSample(Vector2 vMousePos) {
			// Nothing is sampled while the eyedrop button itself is the selected UI object, or
			// when the position is off screen.
			if (EventSystem.current.currentSelectedGameObject != eyedropButton.gameObject && vMousePos.x >= 0f
				&& vMousePos.y >= 0f && vMousePos.x < Screen.width && vMousePos.y < Screen.height) {
				bool hitShape = false;
				if (activeColourType == CustomColourType.Shape) {
					// LayerMask.NameToLayer gives a layer index and the shift turns it into a
					// one-bit mask, e.g. layer 8 gives 256.
					int shapeMask = 1 << LayerMask.NameToLayer("Shapes");
					Ray ray = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(vMousePos);
					if (Physics.Raycast(ray, out RaycastHit raycastHit, Mathf.Infinity, shapeMask)) {
						Renderer raycastMesh = raycastHit.transform.gameObject.GetComponent<Renderer>();
						// Only renderers with exactly one material count, so sharedMaterial is the
						// colour shown; background objects are excluded by tag.
						if (raycastMesh != null && raycastMesh.materials.Length == 1) {
							Material mat = raycastMesh.sharedMaterial;
							if (mat != null && raycastHit.transform.gameObject.tag != "BackGround") {
								customPicker.CurrentColor = mat.color;
								PaletteColor paletteColor = ReferenceManagerStart.Instance.currentColor.GetComponent<PaletteColor>();
								selectedSphere.material.color = mat.color;
								ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.color = mat.color;
								
								ViewShape viewShape = raycastHit.transform.GetComponent<ViewShape>();
								if (viewShape != null) {
									// The matcap is read from the shape's data at the current time
									// and applied to both the preview sphere and the palette
									// colour.
									paletteColor.matcap = viewShape.dataModelShape.GetMatcap(ShapeManager.Instance.CurrentTime);
									SetMaterialMatcap(selectedSphere.material, paletteColor.matcap);
									SetMaterialMatcap(ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material, paletteColor.matcap);
								}

								ShapeManager.Instance.SaveLocalColour();
								
								if (activeColourType == CustomColourType.Shape) {
									ApplyColourToShapes(customPicker.CurrentColor, paletteColor.matcap);
								}
								else if (activeColourType == CustomColourType.AvatarSkin) {
									HeroEditor.Instance.SetSkinColour(customPicker.CurrentColor, true, true, true);
									UIButtonSelectable skinButton = HeroEditor.Instance.GetSelectedSkinButton();
									if (skinButton) {
										skinButton.transform.GetChild(0).GetComponent<UISprite>().color = customPicker.CurrentColor;
									}
									string skinButtonName = HeroEditor.Instance.GetSelectedSkinButton().name;
									PlayerPrefs.SetInt("HeroSkinColour_" + skinButtonName, customPicker.CurrentColor.ColorToInt());
								}
								else if (activeColourType == CustomColourType.AvatarHair) {
									HeroEditor.Instance.SetHairColour(customPicker.CurrentColor);
									HeroEditor.Instance.hairColours[HeroEditor.Instance.GetIdxOfSelectedPresetButton()] = customPicker.CurrentColor;
									ColourPreset colourPreset = HeroEditor.Instance.presetColourButtons[HeroEditor.Instance.GetIdxOfSelectedPresetButton()];
									if (colourPreset) {
										colourPreset.sprites[0].color = customPicker.CurrentColor;
										colourPreset.sprites[1].color = customPicker.CurrentColor;
									}

									PlayerPrefs.SetInt("HeroHairColour_" + HeroEditor.Instance.GetIdxOfSelectedPresetButton().ToString(), customPicker.CurrentColor.ColorToInt());
								}
								else if (activeColourType == CustomColourType.AvatarPaint) {
									HeroEditor.Instance.selectedColour.GetChild(0).GetComponent<UISprite>().color = customPicker.CurrentColor;
									HeroEditor.Instance.BrushColourChanged(HeroEditor.Instance.selectedColour.GetChild(0).GetComponent<UISprite>());
								}
								else if (activeColourType == CustomColourType.AvatarPreset) {
									HeroEditor.Instance.selectedPreset.SetColours(customPicker.CurrentColor, customPicker.CurrentColor);
									HeroEditor.Instance.GetPartInSlot(HeroEditor.Instance.selectedSlot).SetColourPreset(HeroEditor.Instance.GetIdxOfSelectedPresetButton(), customPicker.CurrentColor.ColorToInt());
								}

								DisableEyedrop();
								hitShape = true;
							}
						}
					}
				}

				if (!hitShape) {
					// The frame must finish rendering before ReadPixels can read the pixel under
					// the cursor. The 1x1 texture is destroyed right after, so each sample frees
					// its own texture.
					yield return new WaitForEndOfFrame();
					Texture2D pixelTexture = new Texture2D(1, 1);
					pixelTexture.ReadPixels(new Rect(vMousePos.x, vMousePos.y, 1f, 1f), 0, 0);
					Color color = pixelTexture.GetPixel(0, 0);
					Destroy(pixelTexture);
					
					customPicker.CurrentColor = color;
					DisableEyedrop();
					// Falls back to matcap 0 when there is no current palette colour.
					if (activeColourType == CustomColourType.Shape || activeColourType == CustomColourType.Blocks) {
						ApplyColourToShapes(customPicker.CurrentColor, ReferenceManagerStart.Instance.currentColor != null ? ReferenceManagerStart.Instance.currentColor.GetComponent<PaletteColor>().matcap : 0);
					}
					// For Voxel designs the sampled colour also becomes the palette colour and is
					// saved.
					if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel && ReferenceManagerStart.Instance.currentColor != null) {
						ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.color = color;
						ShapeManager.Instance.SaveLocalColour();
					}
				}
			}
		}
	}
}
