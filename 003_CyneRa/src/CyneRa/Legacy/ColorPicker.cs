/*
 * A colour picker on an NGUI texture with a collider. A press or drag maps the pointer to a texel
 * of the texture, reads that colour, moves a cursor sprite over it and sends the colour on. Where
 * it goes depends on the flags: selected shapes, the hero editor, the design light or the
 * background. The shape picker tagged "ColorPicker" becomes the static Instance, which the static
 * eye-dropper code uses. While the dropper is on, that picker shows a shared zoomed copy of the
 * screen around the pointer, and GetColorSample takes a colour from a shape under the pointer or
 * from the screen pixel. Static helpers pack colours into ints for PlayerPrefs and convert between
 * RGB and HSV.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace CyneRa.Legacy
{
	/// <summary>
	/// NGUI sends OnPress and OnDrag to this component. Several instances can exist side by side,
	/// told apart by isShapeColorPicker, isLightingColorPicker and the "ColorPicker" tag.
	/// </summary>
	public class ColorPicker : MonoBehaviour
	{
		public Texture2D ColorSelector;
		/// <summary>
		/// Only a shape picker tagged "ColorPicker" assigns this, in Init. EnableOrDisableDropper,
		/// GetColorSample and ApplyActiveColorToShapes all read it, so that picker must have run
		/// Init before any of them is used.
		/// </summary>
		public static ColorPicker Instance = null;

		public gradientType gradType;

		/// <summary>
		/// When true, ColorChange swaps the normalised axes, so movement along the collider's x
		/// selects the texture's y and the reverse.
		/// </summary>
		public bool isPickerHorizontal = false;
		/// <summary>
		/// Read only when isShapeColorPicker is false. True sends the colour to the design light,
		/// false to the background.
		/// </summary>
		public bool isLightingColorPicker = false;

		public MaterialColorPicker materialColorPicker;

		/// <summary>
		/// ColorChange samples this texture and RefreshCursor searches it. It starts as uiTex's
		/// texture and TextureColorChange replaces it. While the eye dropper is on, it holds the
		/// texture uiTex showed before zoomedTexture was swapped in.
		/// </summary>
		Texture2D textureMap;
		/// <summary>
		/// Holds the last gradient made by TextureColorChange, so the next call can Destroy it
		/// before keeping the new one.
		/// </summary>
		Texture2D generatedTexture;

		/// <summary>
		/// ColorChange and RefreshCursor send this picker's activeColor to the sphere, the light,
		/// the background and the palette swatch. It may be this picker or another one.
		/// </summary>
		public ColorPicker mainPicker = null;
		public UITexture uiTex;
		public Transform bottomLeft;
		public UIInput hexInput;

		/// <summary>
		/// Set by the last ColorChange sample, or on Instance by the eye dropper and SetColorCode.
		/// </summary>
		[HideInInspector] public Color activeColor;

		public UIButtonSelectable eyeDropperButton;

		public static string ColorTemp = "_Color2";
		/// <summary>
		/// Property name that ApplyActiveColorToShapes passes to ViewShape.SetColor.
		/// </summary>
		public static string ColorMain = "_Color";
		/// <summary>
		/// Shared by every picker. While it is true, OnPress, OnDrag and TextureColorChange return
		/// at once, and the main picker rebuilds the zoomed texture every frame.
		/// </summary>
		public static bool isEyeDropperEnabled = false;

		Ray ray;
		RaycastHit hit;
		/// <summary>
		/// Texel coordinates of the last ColorChange sample. This class only writes it.
		/// </summary>
		public static Vector2 colorCoordinates;
		/// <summary>
		/// An 11x11 point-filtered texture shared by all pickers and made once by the first shape
		/// picker's Init. Point filtering keeps each screen pixel a sharp block when it is scaled
		/// up.
		/// </summary>
		static Texture2D zoomedTexture = null;
		public static Texture2D colorpickerTexture;
		/// <summary>
		/// Only the shape-picker path of Init sets this. A non-shape picker therefore reloads
		/// uiTex's texture on every Init call.
		/// </summary>
		bool _init = false;
		/// <summary>
		/// Static, so a press on any picker lets OnDrag on every picker resample. It is set on
		/// press.
		/// </summary>
		static bool isPressed = false;

		// cursor
		public Transform Cursor;
		/// <summary>
		/// True when the GameObject's tag is "ColorPicker". Only such a picker becomes Instance and
		/// refreshes the zoomed texture in Update.
		/// </summary>
		bool isMainColorPicker = false;
		public bool isShapeColorPicker = true;

		public UIScrollView dragPanel;

		/// <summary>
		/// Local y the cursor moves to while the eye dropper shows the zoomed view.
		/// </summary>
		public const float CURSOR_OFFSET = 3;

		public enum gradientType
		{
			linear,
			radial,
			none
		};

		/// <summary>
		/// Packs the colour into one int: R in the top byte, then G, B, and A in the lowest byte.
		/// Each channel is truncated, so 0.5 gives 127. An R of 128 or more sets the sign bit, so
		/// opaque white (255,255,255,255) packs to -1. The PlayerPrefs keys in this class store
		/// this form.
		/// </summary>
		public static int ColorToInt(Color cColor)
		{
			int iR = (int)(cColor.r * 255);
			int iG = (int)(cColor.g * 255);
			int iB = (int)(cColor.b * 255);
			int iA = (int)(cColor.a * 255);
			int iColor32 = (iR << 24) + (iG << 16) + (iB << 8) + iA;
			return iColor32;
		}

		/// <summary>
		/// Reverses ColorToInt. The &amp; 255 after each shift drops sign-extended bits, so
		/// negative packed values such as -1 still decode to white. A round trip rounds each
		/// channel down to a 1/255 step.
		/// </summary>
		public static Color IntToColor(int nColor)
		{
			byte iR = (byte)((nColor >> 24) & 255);
			byte iG = (byte)((nColor >> 16) & 255);
			byte iB = (byte)((nColor >> 8) & 255);
			byte iA = (byte)((nColor >> 0) & 255);
			return new Color32(iR, iG, iB, iA);
		}

		/// <summary>
		/// Returns {hue in degrees 0–360, saturation 0–1, value 0–1} and ignores alpha. Hue is a
		/// sector from 0 to 6 worked out from whichever channel is largest, then times 60. Example:
		/// (1, 0.5, 0) gives M=1, C=1, hue 0.5*60=30, s=1, v=1. For grey or black C is 0, so hue
		/// and saturation are 0 and there is no division by M.
		/// </summary>
		public static float[] RGBColorToHSVColor(Color cColor)
		{
			float R = cColor.r;
			float G = cColor.g;
			float B = cColor.b;
			float m = Mathf.Min(Mathf.Min(R, G), B);
			float M = Mathf.Max(Mathf.Max(R, G), B);
			float C = M - m;
			float[] hsv = new float[3];
			if (C != 0)
			{
				if (R == M)
				{
					hsv[0] = (G - B) / C;
					// With red largest and blue above green the sector is negative. Adding 6 wraps
					// it: (1,0,0.5) gives -0.5+6=5.5, which is 330 degrees.
					if (hsv[0] < 0)
						hsv[0] += 6;
				}
				else if (G == M)
				{
					hsv[0] = (B - R) / C + 2;
				}
				else
				{
					hsv[0] = (R - G) / C + 4;
				}
				hsv[0] *= 60;
				hsv[1] = C / M;
			}
			else
			{
				hsv[0] = 0;
				hsv[1] = 0;
			}
			hsv[2] = M;
			return hsv;
		}

		/// <summary>
		/// Inverse of the above: chroma C=s*v, sector H=h/60, second component X, and m=v-C added
		/// to every channel. Example h=30, s=1, v=1: C=1, H=0.5, X=1-|0.5-1|=0.5, giving (1, 0.5,
		/// 0) with alpha 1. A hue of 360 or more matches no branch, so all three channels end up at
		/// m.
		/// </summary>
		public static Color HSVColorToRGBColor(float h, float s, float v)
		{
			float r = 0, g = 0, b = 0;

			float C = s * v;

			float H = h / 60.0f;

			float X = C * (1 - Mathf.Abs((H % 2.0f) - 1));

			if (H < 1)
			{
				r = C;
				g = X;
			}
			else if (H < 2)
			{
				r = X;
				g = C;
			}
			else if (H < 3)
			{
				g = C;
				b = X;
			}
			else if (H < 4)
			{
				g = X;
				b = C;
			}
			else if (H < 5)
			{
				r = X;
				b = C;
			}
			else if (H < 6)
			{
				r = C;
				b = X;
			}

			float m = v - C;
			r += m;
			g += m;
			b += m;

			return new Color(r, g, b);
		}

		/// <summary>
		/// Runs Init in Awake so textureMap and Instance exist before the first NGUI event arrives.
		/// </summary>
		void Awake()
		{
			Init();
		}

		/// <summary>
		/// Can be called again, e.g. by an owner before Awake. A non-shape picker only takes
		/// uiTex's texture and returns, so it never becomes Instance and never creates
		/// zoomedTexture.
		/// </summary>
		public void Init()
		{
			if (_init)
				return;

			isMainColorPicker = (transform.tag == "ColorPicker");

			if (isShapeColorPicker == false)
			{
				this.textureMap = (Texture2D)uiTex.mainTexture;
				return;
			}

			if (isMainColorPicker)
			{
				Instance = this;
			}

			// Being 11 texels wide gives the pointer's pixel a centre with five pixels on each
			// side.
			if (zoomedTexture == null)
			{
				zoomedTexture = new Texture2D(11, 11, TextureFormat.RGB24, false);
				zoomedTexture.name = "ColorPicker zoomedTexture";
				zoomedTexture.filterMode = FilterMode.Point;
			}

			this.textureMap = (Texture2D)uiTex.mainTexture;

			_init = true;
		}

		/// <summary>
		/// While the dropper is on, this starts a new coroutine every frame. Each one waits for the
		/// end of its frame before grabbing pixels.
		/// </summary>
		void Update()
		{
			if (isMainColorPicker && isEyeDropperEnabled && isShapeColorPicker)
			{
				StartCoroutine(UpdateZoomedTexture(Input.mousePosition));
			}
		}

		/// <summary>
		/// Takes the pointer's world position, clamps it to the collider bounds and normalises it
		/// to 0–1. It then turns that into texel indices, samples textureMap and moves the cursor.
		/// Last, it sends the colour by picker type and by the current design type.
		/// </summary>
		void ColorChange()
		{
			Camera cam = NGUITools.FindCameraForLayer(this.gameObject.layer);
			Bounds bounds = GetComponent<Collider>().bounds;
			Vector3 mousePos = cam.ScreenToWorldPoint(Input.mousePosition);
			mousePos.z = bounds.center.z;

			// Clamping means a drag that leaves the collider keeps picking the nearest edge colour
			// instead of reading outside the texture.
			if (bounds.Contains(mousePos) == false)
			{
				float minx = Mathf.Max(mousePos.x, bounds.min.x);
				mousePos.x = Mathf.Min(minx, bounds.max.x);
				float miny = Mathf.Max(mousePos.y, bounds.min.y);
				mousePos.y = Mathf.Min(miny, bounds.max.y);
			}

			Vector2 cursorPos = mousePos - bounds.min;
			// Example: bounds 200x100 and the pointer 50,75 from the minimum corner give (0.25,
			// 0.75). With isPickerHorizontal they give (0.75, 0.25).
			Vector2 mainPos = isPickerHorizontal ? new Vector2((cursorPos.y / bounds.size.y), (cursorPos.x / bounds.size.x)) : new Vector2((cursorPos.x / bounds.size.x), (cursorPos.y / bounds.size.y));

			//Get active color
			int xPos = (int)(mainPos.x * (textureMap.width - 1));
			// Scaling by width-1 and height-1 keeps indices in range. On a 64-wide texture,
			// mainPos 1 gives 63 and truncation rounds down.
			int yPos = (int)(mainPos.y * (textureMap.height - 1));

			activeColor = textureMap.GetPixel(xPos, yPos);
			colorCoordinates = new Vector2(xPos, yPos);

			//Compute cursor position
			Vector3 size = GetComponent<BoxCollider>().size;
			// Places the cursor relative to the collider's centre using the BoxCollider's local
			// size: mainPos 0 gives -size/2 and 1 gives +size/2.
			Cursor.localPosition = new Vector3(-(0.5f * size.x) + mainPos.x * size.x, -(0.5f * size.y) + mainPos.y * size.y, 0f);

			if (hexInput)
				hexInput.value = "#" + ColorUtility.ToHtmlStringRGB(activeColor);

			if (isShapeColorPicker)
			{
				DesignManager.Instance.sphereRenderer.material.color = mainPicker.activeColor;

				// A null design takes the hero branch here, so with no design loaded
				// ApplyActiveColorToShapes is not called.
				if (ShapeManager.Instance.GetDesign() == null || ShapeManager.Instance.GetDesign().designType == EnuDesignType.Hero)
				{
					if (HeroEditor.Instance.GetSelectedTab() == HeroPartsConstants.SKIN)
					{
						HeroEditor.Instance.SetSkinColour(activeColor, true, true, true);

						UIButtonSelectable button = HeroEditor.Instance.GetSelectedSkinButton();
						if (button)
						{
							button.transform.GetChild(0).GetComponent<UISprite>().color = activeColor;

							string name = button.name;
							// One key per skin button name, holding the ColorToInt value.
							PlayerPrefs.SetInt("HeroSkinColour_" + name, ColorToInt(activeColor));
						}
					}
					else if (HeroEditor.Instance.GetSelectedTab() == HeroPartsConstants.HAIR || HeroEditor.Instance.GetSelectedTab() == HeroPartsConstants.FACIALHAIR)
					{
						HeroEditor.Instance.SetHairColour(activeColor);
						// The selected preset index picks both the stored hair colour and the
						// button to recolour.
						HeroEditor.Instance.hairColours[HeroEditor.Instance.GetIdxOfSelectedPresetButton()] = this.activeColor;

						ColourPreset button = HeroEditor.Instance.presetColourButtons[HeroEditor.Instance.GetIdxOfSelectedPresetButton()];

						if (button)
						{
							button.sprites[0].color = activeColor;
							button.sprites[1].color = activeColor;
						}

						PlayerPrefs.SetInt("HeroHairColour_" + HeroEditor.Instance.GetIdxOfSelectedPresetButton().ToString(), ColorToInt(activeColor));
					}
					else
					{
						// While painting, only the brush colour changes, and the return skips the
						// preset and part writes.
						if (HeroEditor.Instance._painting)
						{
							HeroEditor.Instance.selectedColour.GetChild(0).GetComponent<UISprite>().color = activeColor;
							HeroEditor.Instance.BrushColourChanged(HeroEditor.Instance.selectedColour.GetChild(0).GetComponent<UISprite>());
							return;
						}

						HeroEditor.Instance.selectedPreset.SetColours(activeColor, activeColor);
						HeroEditor.Instance.GetPartInSlot(HeroEditor.Instance.selectedSlot).SetColourPreset(HeroEditor.Instance.GetIdxOfSelectedPresetButton(), ColorToInt(activeColor));
					}
					return;
				}

				// For designs other than hero, the selected shapes are recoloured with undo, then
				// the palette swatch is updated and saved.
				ApplyActiveColorToShapes();

				if (ReferenceManagerStart.Instance.currentColor != null)
				{
					ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.color = mainPicker.activeColor;
					ReferenceManagerStart.Instance.currentColor.GetComponent<SetColourByThreshold>().SetFromSource();
					ShapeManager.Instance.SaveLocalColour();
				}
			}
			else
			{
				if (isLightingColorPicker)
				{
					DesignManager.Instance.lighting.SetDesignLightColour(mainPicker.activeColor);
					DesignManager.Instance.workspace.SetSelectedLightingButtonColour(mainPicker.activeColor);
					// Light palette entries are saved with the "DL_" prefix and background entries
					// with "BG_".
					DesignManager.Instance.workspace.SaveLocalColorPalette(DesignManager.Instance.workspace.selectedLightingColourButton.name, mainPicker.activeColor, "DL_");
				}
				else
				{
					DesignManager.Instance.SetBackgroundColor(mainPicker.activeColor);
					DesignManager.Instance.workspace.SetSelectedBackgroundButtonColour(mainPicker.activeColor);
					DesignManager.Instance.workspace.SaveLocalColorPalette(DesignManager.Instance.workspace.selectedBackgroundColourButton.name, mainPicker.activeColor, "BG_");
				}
			}
		}

		/// <summary>
		/// The inverse of ColorChange: it places the cursor on the pixel closest to mainPicker's
		/// colour. It checks every pixel by squared RGB distance, and on a tie the first match in
		/// GetPixels order is kept. On the 64x64 gradient that is 4096 checks per call.
		/// </summary>
		public void RefreshCursor()
		{
			// logic from ColorChange method, but here you will get the closest color from the palette
			var values = this.textureMap.GetPixels();
			var dist = float.MaxValue;
			int index = -1;
			for (int i = 0; i < values.Length; ++i)
			{
				var v = values[i];
				var g = new Vector3(v.r - this.mainPicker.activeColor.r, v.g - this.mainPicker.activeColor.g, v.b - this.mainPicker.activeColor.b);
				float sqrMagnitude = g.sqrMagnitude;
				if (dist > sqrMagnitude)
				{
					index = i;
					dist = sqrMagnitude;
				}
			}

			// GetPixels is row-major from the bottom row. On a 64-wide texture, index 130 gives
			// x=2, y=2.
			int x = index % this.textureMap.width;
			int y = index / this.textureMap.width;

			// This divides by width rather than width-1, so the last column maps to 63/64, about
			// 0.98, not 1.
			Vector2 mainPos = new Vector2( (float)x / (float)this.textureMap.width, (float)y / (float)this.textureMap.height);

			//Compute cursor position
			Vector3 size = GetComponent<BoxCollider>().size;
			Cursor.localPosition = new Vector3(-(0.5f * size.x) + mainPos.x * size.x, -(0.5f * size.y) + mainPos.y * size.y, 0f);
			if (ReferenceManagerStart.Instance.currentColor != null)
			{
				ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.color =  mainPicker.activeColor;
				DesignManager.Instance.sphereRenderer.material.color =  mainPicker.activeColor;
			}
			if (this.hexInput)
				this.hexInput.value = "#" + ColorUtility.ToHtmlStringRGB(this.activeColor);
		}
		/// <summary>
		/// Always reads Instance.activeColor, whichever picker calls it. It does nothing unless
		/// shapes are selected and a palette swatch exists. One undo entry covers the whole
		/// selection, then each shape gets the colour and the swatch's matcap at the current time.
		/// </summary>
		static void ApplyActiveColorToShapes()
		{
			Color activeColor = Instance.activeColor;
			if (ShapeManager.Instance.selectedShapes.Count > 0 && ReferenceManagerStart.Instance.currentColor != null)
			{
				ShapeManager.Instance.AddToUndo(ShapeManager.Instance.selectedShapes, DataModel.UndoRedoType.Color, "", null, true);

				foreach (GameObject gO in ShapeManager.Instance.selectedShapes)
				{
					ViewShape vs = gO.GetComponent<ViewShape>();
					vs.SetColor(ColorPicker.ColorMain, activeColor, ShapeManager.Instance.CurrentTime);
					PaletteColor referencePC = ReferenceManagerStart.Instance.currentColor.GetComponent<PaletteColor>();
					vs.SetMatcap(referencePC.matcap, ShapeManager.Instance.CurrentTime);

					// A visible highlight outline copies the new colour. Matcap 0 uses the shader
					// without matcap; any other value loads the matcap texture at that index.
					if (vs.highlight != null && vs.highlight.activeSelf == true)
					{
						MeshRenderer outlineRend = vs.highlight.GetComponent<MeshRenderer>();
						outlineRend.material.SetColor("_Color", activeColor);
						outlineRend.material.SetColor("_OutlineInnerColor", activeColor);

						if (referencePC.matcap == 0) // None
						{
							outlineRend.material.shader = Shader.Find("Hidden/Toony Colors Pro 2/Variants/Mobile Specular");
							// 3000 plus shapeID mod 1000 puts each outline in queue 3000–3999 and
							// orders it by ID, e.g. ID 2045 gives 3045.
							outlineRend.material.renderQueue = 3000 + (vs.dataModelShape.modelBase.shapeID % 1000);
						}
						else
						{
							outlineRend.material.shader = Shader.Find("Hidden/Toony Colors Pro 2/Variants/Mobile Specular Matcap");
							outlineRend.material.SetTexture("_MatCap", DesignManager.Instance.customColour.matcapTextures[referencePC.matcap]);
							outlineRend.material.renderQueue = 3000 + (vs.dataModelShape.modelBase.shapeID % 1000);
						}
					}
				}
			}
		}

		/// <summary>
		/// Same as RefreshCursor: puts the cursor back on mainPicker's colour.
		/// </summary>
		public void PointAtActiveColor()
		{
			RefreshCursor();
		}

		/// <summary>
		/// Builds a 64x64 gradient. Along x the colour blends from mainColor to white, and along y
		/// that result blends to black. So the bottom-left is mainColor, the bottom-right is white
		/// and the whole top row is black. It returns while the dropper is on, because textureMap
		/// then holds the saved texture.
		/// </summary>
		public void TextureColorChange(Color mainColor)
		{
			if (isEyeDropperEnabled == true)
				return;

			Texture2D texture = new Texture2D(64, 64, TextureFormat.RGB24, false);
			float width = texture.width - 1;
			float height = texture.height - 1;

			for (int y = 0; y < texture.height; ++y)
			{
				float i = (float)y / (float)height;
				for (int x = 0; x < texture.width; ++x)
				{
					float j = (float)x / (float)width;
					texture.SetPixel(x, y, Color.Lerp(Color.Lerp(mainColor, Color.white, j), Color.black, i));
				}
			}
			texture.Apply();

			// Frees the last generated gradient so repeated calls don't pile up textures.
			if (generatedTexture != null)
				Destroy(generatedTexture);
			generatedTexture = texture;
			textureMap = texture;

			if (isEyeDropperEnabled == false)
			{
				uiTex.mainTexture = textureMap;
			}
		}

		/// <summary>
		/// NGUI calls this with true on press and false on release. Only the press samples and
		/// turns on drag sampling.
		/// </summary>
		void OnPress(bool pressed)
		{
			if (isEyeDropperEnabled == true)
				return;

			if (pressed)
			{
				ColorChange();
				isPressed = pressed;
			}
		}

		/// <summary>
		/// NGUI calls this while dragging. It resamples on every move once a press has been seen.
		/// </summary>
		void OnDrag()
		{
			if (isEyeDropperEnabled)
				return;

			if (isPressed)
			{
				ColorChange();
			}
		}

		/// <summary>
		/// Changes only the first selected shape. The shader's "_Outline" gets outlineWidth passed
		/// through RuntimeEditor.ConvertRange with the ranges 0–1 and 0–0.24, and the ViewShape
		/// stores the width as given.
		/// </summary>
		public void OnOutWidthChange(float outlineWidth)
		{
			if (ShapeManager.Instance.selectedShapes.Count > 0)
			{
				ShapeManager.Instance.selectedShapes[0].GetComponent<Renderer>().material.SetFloat("_Outline", RuntimeEditor.ConvertRange(0f, 1f, 0f, 0.24f, outlineWidth));
				ShapeManager.Instance.selectedShapes[0].GetComponent<ViewShape>().SetOutlineWidth(outlineWidth, ShapeManager.Instance.CurrentTime);
			}
		}

		/// <summary>
		/// Does nothing if the state is already bEnabled. Enabling syncs the button, disables the
		/// scroll panel so pointer drags don't scroll it, saves the shown texture into textureMap,
		/// shows zoomedTexture and moves the cursor. Disabling puts the saved texture back and
		/// moves the cursor to the closest colour.
		/// </summary>
		public static void EnableOrDisableDropper(bool bEnabled)
		{
			if (bEnabled != isEyeDropperEnabled)
			{
				if (Instance.eyeDropperButton != null)
					if (Instance.eyeDropperButton.isSelected != bEnabled)
						Instance.eyeDropperButton.ChangeSelection(bEnabled);

				isEyeDropperEnabled = bEnabled;

				if (Instance.dragPanel != null)
				{
					Instance.dragPanel.enabled = !bEnabled;
				}

				if (bEnabled)
				{
					Instance.textureMap = (Texture2D)Instance.uiTex.mainTexture;

					Instance.uiTex.mainTexture = ColorPicker.zoomedTexture;
					Instance.Cursor.localPosition = new Vector3(0, CURSOR_OFFSET, 0);
				}
				else
				{
					Instance.uiTex.mainTexture = Instance.textureMap;
					Instance.RefreshCursor();
				}
			}
		}

		/// <summary>
		/// A coroutine. It samples nothing when the last UI hit is the dropper button or its
		/// parent, when the button has no parent, or when the pointer is off screen. It first
		/// raycasts the "Shapes" layer and takes a hit shape's material colour. If that fails it
		/// reads the screen pixel. Both paths turn the dropper off.
		/// </summary>
		public static IEnumerator GetColorSample(Vector2 vMousePos)
		{
			Transform eyeDropperButtonParent = Instance.eyeDropperButton.transform.parent;

			if (UICamera.lastHit.transform.gameObject != Instance.eyeDropperButton.gameObject && eyeDropperButtonParent)
				if (UICamera.lastHit.transform.gameObject != eyeDropperButtonParent.gameObject)
					if ((vMousePos.x >= 0) && (vMousePos.y >= 0) && (vMousePos.x < Screen.width) && (vMousePos.y < Screen.height))
					{
						bool bPickedFromShape = false;

						//first pick a shape from the editor camera. get a valid color from the shape material
						if (ShapeManager.Instance.GetDesign() == null || ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel)
						{
							if (ReferenceManagerStart.Instance.currentColor != null)
							{
								int mask = (1 << LayerMask.NameToLayer("Shapes"));

								Ray NewRay = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(vMousePos);
								RaycastHit hit = new RaycastHit();

								Renderer hitRenderer = null;

								if (Physics.Raycast(NewRay, out hit, Mathf.Infinity, mask))
								{
									hitRenderer = hit.transform.gameObject.GetComponent<Renderer>();
								}

								if (hitRenderer != null)
								{
									Material mat = hitRenderer.sharedMaterial;

									// A hit on a shape tagged "BackGround" is ignored, so the
									// screen-pixel fallback runs instead.
									if (mat != null && hit.transform.gameObject.tag != "BackGround")
									{
										Instance.activeColor = mat.color;

										PaletteColor currentColor = ReferenceManagerStart.Instance.currentColor.GetComponent<PaletteColor>();

										DesignManager.Instance.sphereRenderer.material.color = mat.color;
										ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.color = mat.color;

										ViewShape viewShape = hitRenderer.GetComponent<ViewShape>();
										if (viewShape != null)
										{
											// Copies the shape's matcap at the current time to the
											// swatch, then shows it on the sphere and the swatch
											// materials.
											currentColor.matcap = viewShape.dataModelShape.GetMatcap(ShapeManager.Instance.CurrentTime);
											DesignManager.Instance.customColour.SetMaterialMatcap(DesignManager.Instance.sphereRenderer.material, currentColor.matcap);
											DesignManager.Instance.customColour.SetMaterialMatcap(ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material, currentColor.matcap);
										}

										ShapeManager.Instance.SaveLocalColour();

										// Unlike ColorChange, a null design here goes to
										// ApplyActiveColorToShapes rather than the hero branch.
										if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Hero)
										{
											if (HeroEditor.Instance.GetSelectedTab() == HeroPartsConstants.SKIN)
											{
												HeroEditor.Instance.SetSkinColour(Instance.activeColor, true, true, true);

												UIButtonSelectable button = HeroEditor.Instance.GetSelectedSkinButton();
												if (button)
												{
													button.transform.GetChild(0).GetComponent<UISprite>().color = Instance.activeColor;

													string name = button.name;
													PlayerPrefs.SetInt("HeroSkinColour_" + name, ColorToInt(Instance.activeColor));
												}
											}
											else if (HeroEditor.Instance.GetSelectedTab() == HeroPartsConstants.HAIR || HeroEditor.Instance.GetSelectedTab() == HeroPartsConstants.FACIALHAIR)
											{
												HeroEditor.Instance.SetHairColour(Instance.activeColor);
												HeroEditor.Instance.hairColours[HeroEditor.Instance.GetIdxOfSelectedPresetButton()] = Instance.activeColor;

												ColourPreset button = HeroEditor.Instance.presetColourButtons[HeroEditor.Instance.GetIdxOfSelectedPresetButton()];

												if (button)
												{
													button.sprites[0].color = Instance.activeColor;
													button.sprites[1].color = Instance.activeColor;
												}

												PlayerPrefs.SetInt("HeroHairColour_" + HeroEditor.Instance.GetIdxOfSelectedPresetButton().ToString(), ColorToInt(Instance.activeColor));
											}
											else
											{
												if (HeroEditor.Instance._painting)
												{
													HeroEditor.Instance.selectedColour.GetChild(0).GetComponent<UISprite>().color = Instance.activeColor;
													HeroEditor.Instance.BrushColourChanged(HeroEditor.Instance.selectedColour.GetChild(0).GetComponent<UISprite>());
												}
												else
												{
													HeroEditor.Instance.selectedPreset.SetColours(Instance.activeColor, Instance.activeColor);
													HeroEditor.Instance.GetPartInSlot(HeroEditor.Instance.selectedSlot).SetColourPreset(HeroEditor.Instance.GetIdxOfSelectedPresetButton(), ColorToInt(Instance.activeColor));
												}
											}

										}
										else
										{
											ApplyActiveColorToShapes();
										}

										bPickedFromShape = true;
										EnableOrDisableDropper(false);
									}
								}
							}
						}

						//pick a color from the ui
						if (bPickedFromShape == false)
						{
							// pick a color from screen
							yield return new WaitForEndOfFrame ();

							Texture2D screenTexture = new Texture2D(1, 1);
							screenTexture.ReadPixels(new Rect(vMousePos.x, vMousePos.y, 1, 1), 0, 0);
							Color screenColor = screenTexture.GetPixel(0, 0);

							Instance.activeColor = screenColor;
							Destroy(screenTexture);
							EnableOrDisableDropper(false);

							// A screen pick recolours the selected shapes for every design type.
							// Voxel designs also update and save the swatch, since the shape
							// raycast is skipped for them.
							ApplyActiveColorToShapes();

							if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
							{
								if (ReferenceManagerStart.Instance.currentColor != null)
								{
									ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.color = screenColor;
									ShapeManager.Instance.SaveLocalColour();
								}
							}
						}
					}
		}

		// screen must have finished rendering 

		public IEnumerator UpdateZoomedTexture(Vector2 vMousePos)
		{
			yield return new WaitForEndOfFrame();

			float width = zoomedTexture.width * 0.5f;
			if (vMousePos.x - width >= 0 && vMousePos.x + width < Screen.width && vMousePos.y - width >= 0 && vMousePos.y + width < Screen.height)
			{
				zoomedTexture.ReadPixels(new Rect(vMousePos.x - width, vMousePos.y - width, zoomedTexture.width, zoomedTexture.height), 0, 0);
				List<Color> colLst = new List<Color>(zoomedTexture.GetPixels());
				colLst.Reverse();
				zoomedTexture.SetPixels(colLst.ToArray());
			}

			// Apply all SetPixel(s)
			zoomedTexture.Apply();
		}

		/// <summary>
		/// The NGUI slider value (UIProgressBar.current) becomes the metallic value. One undo entry
		/// covers the selection and each shape gets the value at the current time. The swatch, its
		/// "_Metallic" material property and the sphere are then updated and saved.
		/// </summary>
		public void OnMetallicChange()
		{
			float vMetal = UIProgressBar.current.value;
			if (ShapeManager.Instance.selectedShapes.Count > 0)
			{
				ShapeManager.Instance.AddToUndo(ShapeManager.Instance.selectedShapes, DataModel.UndoRedoType.Color, "", null, true);

				foreach (GameObject gO in ShapeManager.Instance.selectedShapes)
				{
					ViewShape vs = gO.GetComponent<ViewShape>();
					vs.SetMetallic(vMetal, ShapeManager.Instance.CurrentTime);
				}
			}

			ReferenceManagerStart.Instance.currentColor.GetComponent<PaletteColor>().metallic = vMetal;
			ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.SetFloat("_Metallic", vMetal);
			DesignManager.Instance.sphereRenderer.material.SetFloat("_Metallic", vMetal);

			ShapeManager.Instance.SaveLocalColour();
		}

		/// <summary>
		/// Same pattern as OnMetallicChange, for smoothness stored in "_Glossiness".
		/// </summary>
		public void OnSmoothnessChange()
		{
			float vSmoothness = UIProgressBar.current.value;
			if (ShapeManager.Instance.selectedShapes.Count > 0)
			{
				ShapeManager.Instance.AddToUndo(ShapeManager.Instance.selectedShapes, DataModel.UndoRedoType.Color, "", null, true);

				foreach (GameObject gO in ShapeManager.Instance.selectedShapes)
				{
					ViewShape vs = gO.GetComponent<ViewShape>();
					vs.SetSmoothness(vSmoothness, ShapeManager.Instance.CurrentTime);
				}
			}

			ReferenceManagerStart.Instance.currentColor.GetComponent<PaletteColor>().smoothness = vSmoothness;
			ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.SetFloat("_Glossiness", vSmoothness);
			DesignManager.Instance.sphereRenderer.material.SetFloat("_Glossiness", vSmoothness);

			ShapeManager.Instance.SaveLocalColour();
		}

		/// <summary>
		/// Same pattern as OnMetallicChange, for normal strength stored in "_BumpScale".
		/// </summary>
		public void OnNormalStrengthChange()
		{
			float vNormalStrength = UIProgressBar.current.value;
			if (ShapeManager.Instance.selectedShapes.Count > 0)
			{
				ShapeManager.Instance.AddToUndo(ShapeManager.Instance.selectedShapes, DataModel.UndoRedoType.Color, "", null, true);

				foreach (GameObject gO in ShapeManager.Instance.selectedShapes)
				{
					ViewShape vs = gO.GetComponent<ViewShape>();
					vs.SetNormalStrength(vNormalStrength, ShapeManager.Instance.CurrentTime);
				}
			}

			ReferenceManagerStart.Instance.currentColor.GetComponent<PaletteColor>().normalStrength = vNormalStrength;
			ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.SetFloat("_BumpScale", vNormalStrength);
			DesignManager.Instance.sphereRenderer.material.SetFloat("_BumpScale", vNormalStrength);

			ShapeManager.Instance.SaveLocalColour();
		}

		/// <summary>
		/// Adds a leading '#' only when the text has none, so "FF8000" becomes "#FF8000". A string
		/// that doesn't parse changes nothing. A parsed colour goes to the selected shapes, then to
		/// hero skin or hair, then to the swatch and sphere. After saving, the cursor moves to the
		/// closest texel.
		/// </summary>
		public void SetColorCode(string code)
		{
			if (!code.Contains("#"))
			{
				code = "#" + code;
			}

			Color col;
			if (ColorUtility.TryParseHtmlString(code, out col))
			{
				Instance.activeColor = col;
				ApplyActiveColorToShapes();

				if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Hero)
				{
					// Unlike ColorChange, the hero branch is chosen by selectedSlot cast to
					// MeshType, not by the selected tab.
					if (HeroEditor.Instance.selectedSlot == (DataModel.MeshType)HeroPartsConstants.SKIN)
					{
						HeroEditor.Instance.SetSkinColour(Instance.activeColor, false, true, true);

						UIButtonSelectable button = HeroEditor.Instance.GetSelectedSkinButton();
						if (button)
						{
							button.transform.GetChild(0).GetComponent<UISprite>().color = this.activeColor;

							string name = HeroEditor.Instance.GetSelectedSkinButton().name;
							PlayerPrefs.SetInt("HeroSkinColour_" + name, ColorToInt(activeColor));
						}
					}
					else if (HeroEditor.Instance.selectedSlot == (DataModel.MeshType)HeroPartsConstants.HAIR || HeroEditor.Instance.selectedSlot == (DataModel.MeshType)HeroPartsConstants.FACIALHAIR)
					{
						HeroEditor.Instance.SetHairColour(Instance.activeColor);
						HeroEditor.Instance.hairColours[HeroEditor.Instance.GetIdxOfSelectedPresetButton()] = this.activeColor;

						ColourPreset button = HeroEditor.Instance.presetColourButtons[HeroEditor.Instance.GetIdxOfSelectedPresetButton()];

						if (button)
						{
							button.sprites[0].color = activeColor;
							button.sprites[1].color = activeColor;
						}

						PlayerPrefs.SetInt("HeroHairColour_" + HeroEditor.Instance.GetIdxOfSelectedPresetButton().ToString(), ColorToInt(activeColor));
					}
				}

				if (ReferenceManagerStart.Instance.currentColor != null)
				{
					ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.color = col;
				}

				DesignManager.Instance.sphereRenderer.material.color = col;
				ShapeManager.Instance.SaveLocalColour();

				Instance.RefreshCursor ();
			}
		}
	}
}
