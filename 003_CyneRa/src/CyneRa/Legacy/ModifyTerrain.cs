/*
 * Turns pointer input and the selected editor tool into edits of a voxel volume, and keeps undo
 * and redo history for those edits. MouseActivity marches a ray from the editor camera into the
 * volume. Depending on the tool, it adds, removes or paints single blocks or boxes, extrudes
 * faces, flood-fills colour, selects shapes or drags a lifted brush. A stroke starts by copying
 * Voxels into EditingVoxels and grows _changedVoxelExtents. On mouse-up the committed voxels in
 * that region are pushed as an undo step, and only then does ApplyEditedChanges copy the edited
 * region back. The nested EditedBox holds one step and serialises lists of steps.
 */
using DataModel;
using PicaVoxel;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace CyneRa.Legacy
{
	/// <summary>
	/// Brush, anchor, selection bounds and palette state live in static VoxelPersistance and Volume
	/// fields, so any other code reading them sees the state of the stroke in progress here.
	/// </summary>
	public class ModifyTerrain : MonoBehaviour
	{
		/// <summary>
		/// Caches the World on the same GameObject. SelectColour, Undo, Redo and
		/// RefreshUndoRedoClearButtons call into it, so they depend on Start having run.
		/// </summary>
		private void Start()
		{
			this.world = base.gameObject.GetComponent<World>();
		}

		/// <summary>
		/// Reads the swatch's material colour and its PaletteColor metallic and smoothness. Those
		/// two are scaled from 0–1 to bytes by truncation, so 0.5 becomes 127, not 128. The byte
		/// must equal the stored palette byte exactly for an existing slot to be reused.
		/// </summary>
		public int SelectColour(Transform colorOption, bool apply = true)
		{
			Color color = colorOption.GetComponent<Renderer>().material.color;
			PaletteColor paletteColor = colorOption.GetComponent<PaletteColor>();
			return this.SelectColour(color, (byte)(255f * paletteColor.metallic), (byte)(255f * paletteColor.smoothness), apply);
		}

		/// <summary>
		/// Returns the palette slot for this colour and material, either reusing a matching slot or
		/// recycling one. Only slots 1 to 254 are searched, so 0 and 255 are never chosen. The
		/// first slot matching all four colour channels plus metallic and smoothness wins. With no
		/// match, the slot with the lowest PaletteRefCount is overwritten, and the lowest index
		/// wins ties: if slots 3 and 9 both have count 0, slot 3 is taken. The chosen slot also
		/// becomes VoxelPersistance.SelectedColor.
		/// </summary>
		public int SelectColour(Color32 color, byte metallic, byte smoothness, bool apply = true)
		{
			int selectedIndex = -1;
			int leastUsedIndex = 1;
			for (int i = 1; i < 255; i++)
			{
				if (color.r == Volume.PaletteColors[i].r && color.g == Volume.PaletteColors[i].g && color.b == Volume.PaletteColors[i].b && color.a == Volume.PaletteColors[i].a && metallic == Volume.PaletteMetallic[i] && smoothness == Volume.PaletteSmoothness[i])
				{
					selectedIndex = i;
					break;
				}
				// Tracking runs only for slots before a match. When a match breaks the loop,
				// leastUsedIndex is no longer consulted, so this only matters when the whole range
				// is scanned.
				if (Volume.PaletteRefCount[i] < Volume.PaletteRefCount[leastUsedIndex])
				{
					leastUsedIndex = i;
				}
			}
			if (selectedIndex == -1)
			{
				// Overwriting a slot that voxels still reference recolours those voxels. The whole
				// palette is therefore snapshotted once per undo step, only while
				// _paletteBeforeChange is empty, and _paletteChanged tells AddChangeState to store
				// that snapshot. Recycling a slot with zero references needs no snapshot.
				if (Volume.PaletteRefCount[leastUsedIndex] != 0)
				{
					if (this._paletteBeforeChange == null)
					{
						this._paletteBeforeChange = new ModifyTerrain.EditedBox();
						this._paletteBeforeChange.FillPaletteArrays();
					}
					this._paletteChanged = true;
				}
				selectedIndex = leastUsedIndex;
				Volume.PaletteColors[selectedIndex] = color;
				Volume.PaletteMetallic[selectedIndex] = metallic;
				Volume.PaletteSmoothness[selectedIndex] = smoothness;
				// With apply false, the new palette entry is stored but the world textures are not
				// rebuilt here.
				if (apply)
				{
					this.world.ApplyTexturesFromData();
				}
			}
			VoxelPersistance.SelectedColor = selectedIndex;
			return selectedIndex;
		}

		/// <summary>
		/// Writes a palette slot directly. It skips the reference-count search, the texture rebuild
		/// and the palette snapshot that SelectColour performs, and it does not set
		/// _paletteChanged, so no palette copy goes into the next undo step.
		/// </summary>
		public void SetColourAtIdx(int idx, Color colour, byte metallic, byte smoothness)
		{
			Volume.PaletteColors[idx] = colour;
			Volume.PaletteMetallic[idx] = metallic;
			Volume.PaletteSmoothness[idx] = smoothness;
		}

		/// <summary>
		/// Creates the static magnifier texture once, with zoomedPreviewResolution squared pixels
		/// (48 by 48 by default). Later calls leave an existing texture alone. Point filtering
		/// keeps each magnified pixel hard-edged.
		/// </summary>
		public void InitialiseMagnifyTexture()
		{
			this.usePRO = false;
			if (this.usePRO)
			{
				if (ModifyTerrain.renderTexture == null)
				{
					ModifyTerrain.renderTexture = new RenderTexture(this.zoomedPreviewResolution, this.zoomedPreviewResolution, 24, RenderTextureFormat.ARGB32);
					GameObject cameraObject = new GameObject("RenderTexCamera");
					cameraObject.layer = ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.layer;
					this.renderTextureCamera = cameraObject.AddComponent<Camera>();
					this.renderTextureCamera.aspect = 1f;
					this.renderTextureCamera.cullingMask = ReferenceManagerSplash.Instance.editorShapesCamera.cullingMask;
					this.renderTextureCamera.targetTexture = ModifyTerrain.renderTexture;
					return;
				}
			}
			else if (ModifyTerrain.zoomedTexture == null)
			{
				ModifyTerrain.zoomedTexture = new Texture2D(this.zoomedPreviewResolution, this.zoomedPreviewResolution, TextureFormat.RGB24, false);
				ModifyTerrain.zoomedTexture.filterMode = FilterMode.Point;
				ModifyTerrain.zoomedTexture.name = "Blocker zoomedTexture";
			}
		}

		/// <summary>
		/// Destroys the camera object built for the render-texture magnifier, if one exists. The
		/// static textures are not released here.
		/// </summary>
		private void OnDestroy()
		{
			if (this.renderTextureCamera)
			{
				UnityEngine.Object.Destroy(this.renderTextureCamera.gameObject);
			}
		}

		/// <summary>
		/// Sets the voxel under a world point directly, without the ray march. With the subtract
		/// toggle selected it writes data 0 (empty); otherwise it writes the selected colour index.
		/// No undo step is recorded here.
		/// </summary>
		public void AddBlockAtMousePosition(Vector3 hitPoint)
		{
			this.voxelObject.SetVoxelAtWorldPosition(hitPoint, new Voxel
			{
				data = ((!ReferenceManagerStart.Instance.selectableSubtract.isSelected) ? ((byte)VoxelPersistance.GetSelectedColor()) : (byte)0)
			});
			this.voxelObject.UpdateChunks(true);
			GameMaker.Instance.ModifyDesign();
		}

		/// <summary>
		/// Drops the current shape selection as soon as the camera tool is no longer selected, so
		/// the wireframe and manipulation controls do not stay up under another tool.
		/// </summary>
		private void Update()
		{
			bool isActive = Singleton<World>.Instance.isActive;
			if (!ReferenceManagerStart.Instance.selectableCamera.isSelected && this._selectedPoints.Count > 0)
			{
				this.ClearSelection();
			}
		}

		/// <summary>
		/// Abandons a stroke without committing it. The brush is dropped, EditingVoxels is
		/// discarded and editing is switched off, then every chunk is rebuilt. _changedVoxelExtents
		/// and the selection are left as they are.
		/// </summary>
		public void RevertEditingVoxels()
		{
			VoxelPersistance.Brush = null;
			this.voxelObject.GetCurrentFrame().EditingVoxels = null;
			this.voxelObject.GetCurrentFrame().isEditingVoxels = false;
			this.voxelObject.GetCurrentFrame().UpdateAllChunks();
		}

		/// <summary>
		/// Starts an edit by copying the whole committed Voxels array into EditingVoxels and
		/// flagging the frame as editing. The buffer is reallocated only when it is missing or its
		/// length no longer equals XSize*YSize*ZSize. For example, a resize from 16×16×16 (4096
		/// cells) to 32×16×16 (8192) forces a new array.
		/// </summary>
		private void SetAllEditingVoxels()
		{
			if (this.voxelObject.GetCurrentFrame().EditingVoxels == null || this.voxelObject.GetCurrentFrame().EditingVoxels.Length != this.voxelObject.XSize * this.voxelObject.YSize * this.voxelObject.ZSize)
			{
				this.voxelObject.GetCurrentFrame().EditingVoxels = new Voxel[this.voxelObject.XSize * this.voxelObject.YSize * this.voxelObject.ZSize];
			}
			PicaVoxel.Helper.CopyVoxelsInBox(ref this.voxelObject.GetCurrentFrame().Voxels, ref this.voxelObject.GetCurrentFrame().EditingVoxels, new PicaVoxelPoint(this.voxelObject.XSize, this.voxelObject.YSize, this.voxelObject.ZSize), new PicaVoxelPoint(this.voxelObject.XSize, this.voxelObject.YSize, this.voxelObject.ZSize), false);
			this.voxelObject.GetCurrentFrame().isEditingVoxels = true;
		}

		/// <summary>
		/// Empties the selection and passes it to SetSelection. Because the set is empty,
		/// SetSelection takes its path that hides the controls and discards the bounds. While the
		/// locked "Alien attack!" tutorial is active, clearing is refused and the selection is
		/// kept.
		/// </summary>
		public void ClearSelection()
		{
			if (PopupTutorials.Instance != null && PopupTutorials.Instance.ActiveTutorial != null && PopupTutorials.Instance.ActiveTutorial.challenge.englishTitle == "Alien attack!" && !PopupTutorials.Instance.ActiveTutorial.unlocked)
			{
				return;
			}
			this._selectedPoints.Clear();
			this.SetSelection(this._selectedPoints, true, false);
		}

		/// <summary>
		/// Rebuilds the wireframe volume as an empty frame of the same size as the edited volume,
		/// so selection outlines can be drawn at the same array coordinates.
		/// </summary>
		private void ClearWireframeData()
		{
			this.wireframeVoxelObject.GetCurrentFrame().DestroyChunks();
			this.wireframeVoxelObject.GetCurrentFrame().XSize = this.voxelObject.XSize;
			this.wireframeVoxelObject.GetCurrentFrame().YSize = this.voxelObject.YSize;
			this.wireframeVoxelObject.GetCurrentFrame().ZSize = this.voxelObject.ZSize;
			this.wireframeVoxelObject.GetCurrentFrame().GenerateNewFrame(true);
			this.wireframeVoxelObject.UpdateAllChunks();
		}

		/// <summary>
		/// Shifts the selection by delta cells. Each point is redrawn in the wireframe at its new
		/// position, the brush source bounds move by the same delta, and the brush transform and
		/// controls are re-centred. Example: a point at (2,3,4) with delta (1,0,-1) ends at
		/// (3,3,3). Points are not checked against the volume's range.
		/// </summary>
		private void MoveSelection(PicaVoxelPoint delta)
		{
			HashSet<PicaVoxelPoint> movedPoints = new HashSet<PicaVoxelPoint>();
			this.ClearWireframeData();
			foreach (PicaVoxelPoint point in this._selectedPoints)
			{
				PicaVoxelPoint movedPoint = new PicaVoxelPoint(point.X + delta.X, point.Y + delta.Y, point.Z + delta.Z);
				this.wireframeVoxelObject.SetVoxelAtArrayPosition(movedPoint, new Voxel
				{
					data = 255
				}, true);
				movedPoints.Add(movedPoint);
			}
			this._selectedPoints = movedPoints;
			VoxelPersistance.BrushSourceBounds.BottomLeftFront += delta;
			VoxelPersistance.BrushSourceBounds.TopRightBack += delta;
			Vector3 boundsMin = this.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(VoxelPersistance.BrushSourceBounds.BottomLeftFront);
			Vector3 boundsMax = this.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(VoxelPersistance.BrushSourceBounds.TopRightBack);
			// World-space centre of the bounds, halfway between the world positions of the two
			// corner voxels.
			Vector3 position = new Vector3(boundsMin.x + (boundsMax.x - boundsMin.x) / 2f, boundsMin.y + (boundsMax.y - boundsMin.y) / 2f, boundsMin.z + (boundsMax.z - boundsMin.z) / 2f);
			VoxelPersistance.BrushTransformObject.transform.position = position;
			ShapeManager.Instance.CreateVoxelManipulationControls(VoxelPersistance.BrushSourceBounds, VoxelPersistance.BrushRotationQuantised, true);
			GameMaker.Instance.ModifyDesign();
		}

		/// <summary>
		/// Replaces the selection and redraws it in the wireframe. With force set, or with the
		/// camera tool selected and a non-empty set, it resets the brush drag, rotation and scale,
		/// optionally recomputes the bounds, creates the shared transform object if needed, centres
		/// it and shows the controls. Otherwise it hides the controls and discards the bounds and
		/// transform object. With calculateBounds false, the BrushSourceBounds the caller already
		/// set is kept.
		/// </summary>
		public void SetSelection(HashSet<PicaVoxelPoint> newSelection, bool calculateBounds = true, bool force = false)
		{
			// While a locked tutorial step waits for one of the listed Blocker select actions, the
			// call is ignored and the previous selection stays.
			if (PopupTutorials.Instance.ActiveTutorial != null && !PopupTutorials.Instance.ActiveTutorial.unlocked)
			{
				AdvanceTutorialOnAction tutorialAction = PopupTutorials.Instance.ActiveTutorial.steps[PopupTutorials.Instance.ActiveTutorialStep].panel.GetComponent<AdvanceTutorialOnAction>();
				if (tutorialAction != null && (tutorialAction.action == AdvanceTutorialOnAction.ActionType.BlockerSelectAddBlock || tutorialAction.action == AdvanceTutorialOnAction.ActionType.BlockerSelectAddBox || tutorialAction.action == AdvanceTutorialOnAction.ActionType.BlockerSelectChangeColour || tutorialAction.action == AdvanceTutorialOnAction.ActionType.BlockerSelectDeleteBlock || tutorialAction.action == AdvanceTutorialOnAction.ActionType.BlockerSelectDeleteBox || tutorialAction.action == AdvanceTutorialOnAction.ActionType.BlockerSelectPaintBlock || tutorialAction.action == AdvanceTutorialOnAction.ActionType.BlockerSelectPaintBox))
				{
					return;
				}
			}
			// The set is stored by reference, so later changes the caller makes to it change the
			// selection too.
			this._selectedPoints = newSelection;
			this.ClearWireframeData();
			if (force || (ReferenceManagerStart.Instance.selectableCamera.isSelected && this._selectedPoints.Count > 0))
			{
				VoxelPersistance.BrushDragOffset = Vector3.zero;
				VoxelPersistance.BrushRotation = Vector3.zero;
				VoxelPersistance.BrushRotationQuantised = Vector3.zero;
				VoxelPersistance.BrushScale = Vector3.one;
				// Sentinel start values, so coordinates are expected to lie from 0 to below 999.
				// For points (1,5,2) and (4,2,2) the box becomes (1,2,2) to (4,5,2).
				PicaVoxelPoint min = new PicaVoxelPoint(999, 999, 999);
				PicaVoxelPoint max = new PicaVoxelPoint(0, 0, 0);
				foreach (PicaVoxelPoint point in this._selectedPoints)
				{
					this.wireframeVoxelObject.SetVoxelAtArrayPosition(point, new Voxel
					{
						data = 255
					}, true);
					if (calculateBounds)
					{
						if (point.X < min.X)
						{
							min.X = point.X;
						}
						if (point.X > max.X)
						{
							max.X = point.X;
						}
						if (point.Y < min.Y)
						{
							min.Y = point.Y;
						}
						if (point.Y > max.Y)
						{
							max.Y = point.Y;
						}
						if (point.Z < min.Z)
						{
							min.Z = point.Z;
						}
						if (point.Z > max.Z)
						{
							max.Z = point.Z;
						}
					}
				}
				if (calculateBounds)
				{
					VoxelPersistance.BrushSourceBounds = new PicaVoxelBox(min, max);
				}
				if (VoxelPersistance.BrushTransformObject == null)
				{
					VoxelPersistance.BrushTransformObject = new GameObject();
					VoxelPersistance.BrushTransformObject.name = "VoxelShapeTransform";
				}
				Vector3 boundsMin = this.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(VoxelPersistance.BrushSourceBounds.BottomLeftFront);
				Vector3 boundsMax = this.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(VoxelPersistance.BrushSourceBounds.TopRightBack);
				Vector3 position = new Vector3(boundsMin.x + (boundsMax.x - boundsMin.x) / 2f, boundsMin.y + (boundsMax.y - boundsMin.y) / 2f, boundsMin.z + (boundsMax.z - boundsMin.z) / 2f);
				VoxelPersistance.BrushTransformObject.transform.position = position;
				ShapeManager.Instance.EvaluateMode();
				ShapeManager.Instance.CreateVoxelManipulationControls(VoxelPersistance.BrushSourceBounds, VoxelPersistance.BrushRotationQuantised, true);
				return;
			}
			// Empty or disallowed selection: the controls are hidden and the shared transform
			// object is destroyed. Code that reads BrushSourceBounds afterwards sees null.
			ShapeManager.Instance.HideManipulationControls(false);
			VoxelPersistance.BrushSourceBounds = null;
			UnityEngine.Object.Destroy(VoxelPersistance.BrushTransformObject);
			VoxelPersistance.BrushTransformObject = null;
		}

		/// <summary>
		/// Returns the signed unit axis of the largest component of direction. Ties fall towards
		/// the later axis: equal |x| and |y| are compared as y against z, and equal |y| and |z|
		/// give z. Example: (0.3,-0.4,0.1) gives (0,-1,0). A zero vector gives (0,0,-1), because z
		/// is not greater than 0.
		/// </summary>
		private Vector3 GetMainAxis(Vector3 direction)
		{
			Vector3 axis = Vector3.zero;
			if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
			{
				if (Mathf.Abs(direction.x) > Mathf.Abs(direction.z))
				{
					axis.x = ((direction.x > 0f) ? 1f : -1f);
				}
				else
				{
					axis.z = ((direction.z > 0f) ? 1f : -1f);
				}
			}
			else if (Mathf.Abs(direction.y) > Mathf.Abs(direction.z))
			{
				axis.y = ((direction.y > 0f) ? 1f : -1f);
			}
			else
			{
				axis.z = ((direction.z > 0f) ? 1f : -1f);
			}
			return axis;
		}

		/// <summary>
		/// True when the editor camera's ray through the pointer hits the hitbox collider. It is
		/// also true when the ray hits the base's inner collider while the camera itself is inside
		/// the hitbox bounds.
		/// </summary>
		public bool IsMouseClickOnBox(Vector2 mousePos)
		{
			Ray ray = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(mousePos);
			RaycastHit raycastHit;
			return ReferenceManagerEditor.Instance.hitboxCollider.Raycast(ray, out raycastHit, float.MaxValue) || (ReferenceManagerEditor.Instance.baseInnerRenderer.GetComponent<Collider>().Raycast(ray, out raycastHit, float.MaxValue) && ReferenceManagerEditor.Instance.hitboxCollider.bounds.Contains(ReferenceManagerSplash.Instance.editorShapesCamera.transform.position));
		}

		/// <summary>
		/// Handles one pointer event: mouse1Down on press, mouse1Up on release, and mouseDrag on
		/// movement, with previousPosition as the last pixel position. The march loop finds the
		/// target cell and each tool acts on it, usually ending with break or return. The section
		/// after the loop commits the stroke on release.
		/// </summary>
		public void MouseActivity(Vector2 currentMousePixels, bool mouse1Down, bool mouse1Up = true, bool mouseDrag = false, Vector2 previousPosition = default)
		{
			// No editing while playing or while the active game has locked its controls.
			if (GameMaker.Instance.gameState == GameState.Playing || (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.controlsLocked))
			{
				return;
			}
			// While a shape manipulation other than orbit is in progress, only a release gets
			// through.
			if (!mouse1Up && ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.None && ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.CameraOrbit)
			{
				return;
			}
			// A move with no press, no release and no earlier press on the hitbox is ignored,
			// unless a brush is being dragged.
			if (!mouse1Up && !mouse1Down && !this._mouseIsDownOnHitbox && !(mouseDrag && VoxelPersistance.Brush != null))
			{
				return;
			}
			if (ARManager.Instance != null && ARManager.Instance.isAREnabled)
			{
				return;
			}
			if (mouse1Down)
			{
				this._mouseIsDownOnHitbox = true;
				this._isDragging = false;
			}
			// On release the category panel is closed in two cases: it was open during a non-orbit
			// action, or an orbit ended without a drag starting.
			if (mouse1Up)
			{
				if (VoxelPanelManager.Instance != null && ((ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.CameraOrbit && VoxelPanelManager.Instance.categoryRootPanel.activeSelf) || (!DesktopInputManager.Instance.isDragStarted && ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraOrbit)))
				{
					VoxelPanelManager.Instance.CloseCategoryPanel();
				}
				this._mouseIsDownOnHitbox = false;
			}
			if (mouseDrag)
			{
				this._isDragging = true;
			}
			// The ray origin is moved to one unit before the point where the ray enters the hitbox
			// collider, so the march starts near the volume instead of at the camera.
			// ScreenPointToRay returns a unit-length direction.
			Ray ray = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(currentMousePixels);
			RaycastHit raycastHit;
			if (ReferenceManagerEditor.Instance.hitboxCollider.Raycast(ray, out raycastHit, float.MaxValue))
			{
				ray.origin = raycastHit.point - ray.direction;
			}
			bool placingItem = false;
			bool itemPlaced = false;
			bool materialSelected = false;
			int placingItemType = -1;
			// Item placement applies only when the active game has an item chosen, that item is
			// not a material, and neither subtract tool is selected. placingItemType -1 means no
			// item.
			if (GameMaker.Instance.ActiveGame != null)
			{
				materialSelected = GameMaker.Instance.ActiveGame.MaterialSelected();
				placingItemType = GameMaker.Instance.ActiveGame.GetPlacingItemType();
				placingItem = (placingItemType != -1 && !materialSelected && !ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected && !ReferenceManagerStart.Instance.selectableSubtract.isSelected);
			}
			bool hitVolume = false;
			bool selectionHandled = false;
			this._currentHitVoxel = null;
			Vector3 rayPoint = Vector3.zero;
			Vector3 mainAxis = Vector3.zero;
			// The march covers 200 voxels' length, scaled by the parent's x scale, in 2000 steps,
			// so each step is a tenth of a scaled voxel. VoxelSize 0.1 at scale 1 gives a 20-unit
			// ray and 0.01 steps.
			float rayLength = this.voxelObject.VoxelSize * 200f * this.world.transform.parent.localScale.x;
			int stepCount = 2000;
			float stepSize = rayLength / (float)stepCount;
			// Each iteration samples the cell under the current ray point. Samples before a
			// qualifying cell use continue; the first cell acted on ends the loop with break or
			// ends the event with return.
			for (float distance = 0f; distance < rayLength; distance += stepSize)
			{
				rayPoint = ray.GetPoint(distance);
				PicaVoxelPoint voxelArrayPosition = this.voxelObject.GetVoxelArrayPosition(rayPoint);
				Voxel? voxelAtArrayPosition = this.voxelObject.GetVoxelAtArrayPosition(voxelArrayPosition, false);
				bool outsideBounds = false;
				bool onTopBoundary = false;
				// Surface tools, item placement, a held brush, a face-tool press, and dragging a
				// selection all run the face-finding logic below. The camera-only and fill-paint
				// paths skip it and take the first active cell.
				if ((ReferenceManagerStart.Instance.selectableAdd.isSelected || ReferenceManagerStart.Instance.selectableSubtract.isSelected || ReferenceManagerStart.Instance.selectablePaint.isSelected || ReferenceManagerStart.Instance.selectableBoxAdd.isSelected || ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected || ReferenceManagerStart.Instance.selectableBoxPaint.isSelected || (mouse1Down && ReferenceManagerStart.Instance.selectableFace.isSelected) || VoxelPersistance.Brush != null) | placingItem || (this._selectedPoints.Count > 0 && mouseDrag))
				{
					// hitVolume latches once a sample has landed inside the array; empty samples
					// before that are skipped.
					if (voxelAtArrayPosition != null)
					{
						hitVolume = true;
					}
					if (!hitVolume)
					{
						continue;
					}
					// A press with the add tool or an item chosen that lands on an existing item
					// does not edit voxels. It selects the item in GameKit while editing, or
					// rotates a tree in MazeMaker, and ends the event.
					if (mouse1Down && !ReferenceManagerStart.Instance.selectableSubtract.isSelected && !ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected && (placingItemType != -1 || ReferenceManagerStart.Instance.selectableAdd.isSelected) && GameMaker.Instance.ActiveGame != null)
					{
						ItemObject itemObjectAtPoint = GameMaker.Instance.ActiveGame.GetItemObjectAtPoint(voxelArrayPosition);
						if (itemObjectAtPoint != null)
						{
							if (GameMaker.Instance.ActiveGame is GameKit)
							{
								if (GameMaker.Instance.gameState == GameState.Editing)
								{
									(GameMaker.Instance.ActiveGame as GameKit).SelectItemObject(itemObjectAtPoint, voxelArrayPosition);
								}
								return;
							}
							if (GameMaker.Instance.ActiveGame is MazeMaker && itemObjectAtPoint.itemType == ItemType.SW_TREE)
							{
								GameMaker.Instance.ActiveGame.RotateItemAtPoint(itemObjectAtPoint.points[0]);
								return;
							}
						}
					}
					// Inactive cells are passed through, so the ray stops at the first solid cell.
					if (voxelAtArrayPosition != null && !voxelAtArrayPosition.Value.Active)
					{
						continue;
					}
					// The offset from the hit cell's centre to the ray point picks the face the
					// ray came through. Add-style tools then aim at the empty neighbour across
					// that face.
					if ((ReferenceManagerStart.Instance.selectableAdd.isSelected || ReferenceManagerStart.Instance.selectableBoxAdd.isSelected || ReferenceManagerStart.Instance.selectableFace.isSelected || (voxelAtArrayPosition == null && !ReferenceManagerStart.Instance.selectablePaint.isSelected) || ReferenceManagerStart.Instance.selectableCamera.isSelected) | placingItem)
					{
						Vector3 offset = rayPoint - this.voxelObject.GetVoxelWorldPosition(voxelArrayPosition.X, voxelArrayPosition.Y, voxelArrayPosition.Z);
						mainAxis = this.GetMainAxis(offset);
						PicaVoxelPoint axisStep = new PicaVoxelPoint((int)mainAxis.x, (int)mainAxis.y, (int)mainAxis.z);
						// A null cell lies outside the array. Past the X or Y edges it counts as
						// outside the bounds; Z equal to ZSize is the layer just beyond the last Z
						// index.
						if (voxelAtArrayPosition == null)
						{
							if (voxelArrayPosition.X >= this.voxelObject.XSize || voxelArrayPosition.X < 0 || voxelArrayPosition.Y >= this.voxelObject.YSize || voxelArrayPosition.Y < 0)
							{
								outsideBounds = true;
							}
							else if (voxelArrayPosition.Z == this.voxelObject.ZSize)
							{
								onTopBoundary = true;
							}
						}
						if (placingItem && !outsideBounds)
						{
							// Only these item type numbers are placed here, on a press or drag,
							// when the cell has nothing in the backward direction. PET_HOUSE is
							// placed only on a press, never while dragging. For the second list of
							// types the cell also gets a voxel: it keeps its colour, or takes the
							// selected colour when empty.
							if (placingItemType == 0 || placingItemType == 1 || placingItemType == 24 || placingItemType == 4 || placingItemType == 5 || placingItemType == 6 || placingItemType == 15 || placingItemType == 16 || placingItemType == 17 || placingItemType == 18)
							{
								Frame currentFrame = this.voxelObject.GetCurrentFrame();
								bool nothingBehind = !currentFrame.IsVoxelInDirectionOfWorldPosition(currentFrame.GetVoxelWorldPosition(voxelArrayPosition.X, voxelArrayPosition.Y, voxelArrayPosition.Z), "backward", Vector3.zero);
								if ((mouse1Down || mouseDrag) && voxelAtArrayPosition != null && nothingBehind)
								{
									if (GameMaker.Instance.ActiveGame != null)
									{
										ItemType itemType = (ItemType)GameMaker.Instance.ActiveGame.GetPlacingItemType();
										if (itemType == ItemType.PET_HOUSE)
										{
											if (!this._isDragging)
											{
												GameMaker.Instance.ActiveGame.PlaceItem(voxelAtArrayPosition.Value, this.voxelObject.GetVoxelWorldPosition(voxelArrayPosition.X, voxelArrayPosition.Y, voxelArrayPosition.Z), voxelArrayPosition, itemType, this._isDragging);
											}
										}
										else
										{
											GameMaker.Instance.ActiveGame.PlaceItem(voxelAtArrayPosition.Value, this.voxelObject.GetVoxelWorldPosition(voxelArrayPosition.X, voxelArrayPosition.Y, voxelArrayPosition.Z), voxelArrayPosition, itemType, this._isDragging);
										}
									}
									if (placingItemType == 4 || placingItemType == 5 || placingItemType == 6 || placingItemType == 24 || placingItemType == 15 || placingItemType == 16 || placingItemType == 17 || placingItemType == 18)
									{
										this.voxelObject.SetVoxelAtArrayPosition(voxelArrayPosition, new Voxel
										{
											data = ((voxelAtArrayPosition.Value.data <= 0) ? ((byte)VoxelPersistance.GetSelectedColor()) : voxelAtArrayPosition.Value.data)
										}, true);
									}
									itemPlaced = true;
								}
							}
						}
						// When the neighbour across the chosen face is occupied, up to two more
						// axes are tried. Each time, the used axis component is removed from the
						// offset and the next largest one is chosen; offset (0.04,0.03,0.01) tries
						// x, then y, then z. With the face tool, a null neighbour outside the
						// array also counts as free. If none is free, the march ends with no
						// action.
						Voxel? neighbourVoxel = this.voxelObject.GetVoxelAtArrayPosition(voxelArrayPosition + axisStep, false);
						bool foundEmptyNeighbour;
						if (neighbourVoxel != null && !neighbourVoxel.Value.Active)
						{
							foundEmptyNeighbour = true;
						}
						else if (ReferenceManagerStart.Instance.selectableFace.isSelected)
						{
							foundEmptyNeighbour = (neighbourVoxel == null);
						}
						else
						{
							foundEmptyNeighbour = false;
						}
						for (int i = 1; !foundEmptyNeighbour && i < 3; i++)
						{
							Vector3 axisPart = new Vector3(offset.x * Mathf.Abs(mainAxis.x), offset.y * Mathf.Abs(mainAxis.y), offset.z * Mathf.Abs(mainAxis.z));
							offset -= axisPart;
							mainAxis = this.GetMainAxis(offset);
							axisStep = new PicaVoxelPoint((int)mainAxis.x, (int)mainAxis.y, (int)mainAxis.z);
							neighbourVoxel = this.voxelObject.GetVoxelAtArrayPosition(voxelArrayPosition + axisStep, false);
							foundEmptyNeighbour = (neighbourVoxel != null && !neighbourVoxel.Value.Active);
						}
						if (!foundEmptyNeighbour)
						{
							break;
						}
						// The face tool keeps the hit face's normal for extrusion and keeps the
						// solid cell as the target, except on a boundary. Other tools step onto
						// the empty neighbour and move rayPoint one voxel along that axis.
						if (ReferenceManagerStart.Instance.selectableFace.isSelected)
						{
							this._normalFaceDirection = mainAxis;
						}
						if (!ReferenceManagerStart.Instance.selectableFace.isSelected || onTopBoundary || outsideBounds)
						{
							rayPoint += mainAxis * this.voxelObject.VoxelSize;
							voxelArrayPosition += axisStep;
							voxelAtArrayPosition = neighbourVoxel;
						}
					}
					if (voxelAtArrayPosition == null)
					{
						break;
					}
				}
				// Cells outside the array never become targets; the march moves on.
				if (voxelAtArrayPosition == null)
				{
					continue;
				}
				// Outside the X/Y edges, a press with an add or subtract tool keeps marching
				// instead of acting.
				if (outsideBounds && mouse1Down && (ReferenceManagerStart.Instance.selectableAdd.isSelected || ReferenceManagerStart.Instance.selectableBoxAdd.isSelected || ReferenceManagerStart.Instance.selectableSubtract.isSelected || ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected))
				{
					continue;
				}
				// Inactive target cells are skipped unless a tool that works on empty cells is
				// selected.
				if (!(voxelAtArrayPosition.Value.Active || ReferenceManagerStart.Instance.selectableAdd.isSelected || ReferenceManagerStart.Instance.selectableBoxAdd.isSelected || ReferenceManagerStart.Instance.selectableFace.isSelected || VoxelPersistance.Brush != null || ReferenceManagerStart.Instance.selectableSubtract.isSelected || ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected || ReferenceManagerStart.Instance.selectablePaint.isSelected || ReferenceManagerStart.Instance.selectableBoxPaint.isSelected || (!outsideBounds && placingItem) || (this._selectedPoints.Count > 0 && mouseDrag)))
				{
					continue;
				}
				PicaVoxelPoint blockPosition = voxelArrayPosition;
				// Single-block add, subtract and paint snap the target to the block-size grid;
				// item placement keeps the exact cell.
				if (!placingItem && (ReferenceManagerStart.Instance.selectableAdd.isSelected || ReferenceManagerStart.Instance.selectableSubtract.isSelected || ReferenceManagerStart.Instance.selectablePaint.isSelected))
				{
					blockPosition = this.RoundByBlockSize(voxelArrayPosition, ray.direction);
				}
				this._currentHitVoxel = voxelAtArrayPosition;
				// With the camera or face tool, hovering an item ends the event. In GameKit, a
				// release with the camera tool also selects that item.
				if (ReferenceManagerStart.Instance.selectableCamera.isSelected || ReferenceManagerStart.Instance.selectableFace.isSelected)
				{
					if (GameMaker.Instance.ActiveGame != null)
					{
						ItemObject hoveredItemObject = GameMaker.Instance.ActiveGame.GetItemObjectAtPoint(voxelArrayPosition);
						if (hoveredItemObject != null)
						{
							if (GameMaker.Instance.ActiveGame is GameKit && mouse1Up && ReferenceManagerStart.Instance.selectableCamera.isSelected)
							{
								(GameMaker.Instance.ActiveGame as GameKit).SelectItemObject(hoveredItemObject, voxelArrayPosition);
							}
							return;
						}
					}
				}
				// Any tool other than the camera marks the press as an action, which the
				// camera-drag logic and the orbit deselect test read.
				if (!ReferenceManagerStart.Instance.selectableCamera.isSelected)
				{
					this.mouseDownWithAction = true;
				}
				if (GameMaker.Instance.ActiveGame && GameMaker.Instance.ActiveGame is GameKit && GameMaker.Instance.gameState == GameState.Playing && (ChallengeManager.Instance.activeChallenge == null || (ChallengeManager.Instance.activeChallenge.challengeType != Challenge.ChallengeType.quiz && ChallengeManager.Instance.activeChallenge.challengeType != Challenge.ChallengeType.talkShow)))
				{
					MazeAvatar avatar = GameMaker.Instance.ActiveGame.avatar.GetComponent<MazeAvatar>();
					Vector3 avatarTarget = this.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(voxelArrayPosition.X, voxelArrayPosition.Y, voxelArrayPosition.Z);
					avatar.MoveToPos(avatarTarget);
					return;
				}
				// A press without a brush: non-camera tools snapshot the volume into
				// EditingVoxels. Box and face tools set the start cell, the current box and the
				// extents to the hit cell. They also copy the design's items into editingItems so
				// later drag frames can roll the items back.
				if (mouse1Down && VoxelPersistance.Brush == null)
				{
					if (!ReferenceManagerStart.Instance.selectableCamera.isSelected)
					{
						this.SetAllEditingVoxels();
					}
					if (ReferenceManagerStart.Instance.selectableBoxAdd.isSelected || ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected || ReferenceManagerStart.Instance.selectableFace.isSelected || ReferenceManagerStart.Instance.selectableBoxPaint.isSelected)
					{
						this._boxStart = voxelArrayPosition;
						this._currentBox = new PicaVoxelBox(this._boxStart, this._boxStart);
						this._changedVoxelExtents = new PicaVoxelBox(this._boxStart, this._boxStart);
						DesignInfo design = ShapeManager.Instance.GetDesign();
						if (design.editingItems != null && design.gameData != null && design.gameData.items != null)
						{
							design.editingItems.Clear();
							foreach (DataModel.Item item in design.gameData.items)
							{
								design.editingItems.Add(item);
							}
						}
					}
					// Single-block tools and item placement restart the changed extents at the hit
					// cell.
					if (ReferenceManagerStart.Instance.selectableAdd.isSelected || ReferenceManagerStart.Instance.selectableSubtract.isSelected || ReferenceManagerStart.Instance.selectablePaint.isSelected || placingItem)
					{
						this._changedVoxelExtents = new PicaVoxelBox(voxelArrayPosition, voxelArrayPosition);
					}
				}
				// Editing on press or drag. The protected box comes from the tutorial step's min
				// and max while a locked tutorial, or the "Open a present!" tutorial, is active.
				// Otherwise it is a fixed box in tutorial games.
				if (VoxelPersistance.Brush == null && (mouse1Down || mouseDrag))
				{
					PicaVoxelBox invincibleBoxRestriction = null;
					if (PopupTutorials.Instance.ActiveTutorial != null && (!PopupTutorials.Instance.ActiveTutorial.unlocked || PopupTutorials.Instance.ActiveTutorial.challenge.englishTitle == "Open a present!"))
					{
						AdvanceTutorialOnAction tutorialAction = PopupTutorials.Instance.ActiveTutorial.steps[PopupTutorials.Instance.ActiveTutorialStep].panel.GetComponent<AdvanceTutorialOnAction>();
						if (tutorialAction != null && (tutorialAction.invincibleBoxMin != Vector3.zero || tutorialAction.invincibleBoxMax != Vector3.zero))
						{
							invincibleBoxRestriction = new PicaVoxelBox(this.voxelObject.GetVoxelArrayPosition(tutorialAction.invincibleBoxMin), this.voxelObject.GetVoxelArrayPosition(tutorialAction.invincibleBoxMax));
						}
					}
					else if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.tutorial)
					{
						invincibleBoxRestriction = new PicaVoxelBox(new PicaVoxelPoint(0, 0, 40), new PicaVoxelPoint(20, 16, 0));
					}
					// A face-tool press collects the connected face and extrudes it one step.
					// outsideBounds or onTopBoundary switches NewBlockFace to its boundary mode.
					if (mouse1Down && ReferenceManagerStart.Instance.selectableFace.isSelected)
					{
						Vector3 faceWorldPosition = this.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(voxelArrayPosition.X, voxelArrayPosition.Y, voxelArrayPosition.Z);
						this.NewBlockFace(true, false, 1, faceWorldPosition, rayPoint, outsideBounds || onTopBoundary);
					}
					// Box drag: the previous frame's box is first reset in EditingVoxels from the
					// committed Voxels, and the item list is rolled back to the editingItems
					// snapshot. Only then is the new box from _boxStart to the current cell
					// applied. Each frame therefore shows the current box rather than the union of
					// every box seen during the drag.
					if (mouseDrag && (ReferenceManagerStart.Instance.selectableBoxAdd.isSelected || ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected || ReferenceManagerStart.Instance.selectableBoxPaint.isSelected) && this._boxStart != null)
					{
						PicaVoxel.Helper.CopyVoxelsInBox(ref this.voxelObject.GetCurrentFrame().Voxels, ref this.voxelObject.GetCurrentFrame().EditingVoxels, this._currentBox, this._currentBox, new PicaVoxelPoint(this.voxelObject.XSize, this.voxelObject.YSize, this.voxelObject.ZSize), new PicaVoxelPoint(this.voxelObject.XSize, this.voxelObject.YSize, this.voxelObject.ZSize), false);
						DesignInfo boxDesign = ShapeManager.Instance.GetDesign();
						if (boxDesign.editingItems != null && boxDesign.gameData != null && boxDesign.gameData.items != null)
						{
							boxDesign.gameData.items.Clear();
							foreach (DataModel.Item editingItem in boxDesign.editingItems)
							{
								boxDesign.gameData.items.Add(editingItem);
							}
						}
						bool boxChanged = false;
						this._currentBox = new PicaVoxelBox(this._boxStart, voxelArrayPosition);
						// The extents only grow, so cells covered by an earlier, larger box are
						// still copied back and rebuilt at commit.
						if (this._currentBox.BottomLeftFront.X < this._changedVoxelExtents.BottomLeftFront.X)
						{
							this._changedVoxelExtents.BottomLeftFront.X = this._currentBox.BottomLeftFront.X;
						}
						if (this._currentBox.BottomLeftFront.Y < this._changedVoxelExtents.BottomLeftFront.Y)
						{
							this._changedVoxelExtents.BottomLeftFront.Y = this._currentBox.BottomLeftFront.Y;
						}
						if (this._currentBox.BottomLeftFront.Z < this._changedVoxelExtents.BottomLeftFront.Z)
						{
							this._changedVoxelExtents.BottomLeftFront.Z = this._currentBox.BottomLeftFront.Z;
						}
						if (this._currentBox.TopRightBack.X > this._changedVoxelExtents.TopRightBack.X)
						{
							this._changedVoxelExtents.TopRightBack.X = this._currentBox.TopRightBack.X;
						}
						if (this._currentBox.TopRightBack.Y > this._changedVoxelExtents.TopRightBack.Y)
						{
							this._changedVoxelExtents.TopRightBack.Y = this._currentBox.TopRightBack.Y;
						}
						if (this._currentBox.TopRightBack.Z > this._changedVoxelExtents.TopRightBack.Z)
						{
							this._changedVoxelExtents.TopRightBack.Z = this._currentBox.TopRightBack.Z;
						}
						// The flat index of cell (x,y,z) is x + XSize*(y + YSize*z). With XSize 20
						// and YSize 16, cell (2,3,4) is 2 + 20*(3 + 16*4) = 1342.
						for (int j = this._currentBox.BottomLeftFront.Z; j <= this._currentBox.TopRightBack.Z; j++)
						{
							for (int k = this._currentBox.BottomLeftFront.Y; k <= this._currentBox.TopRightBack.Y; k++)
							{
								for (int l = this._currentBox.BottomLeftFront.X; l <= this._currentBox.TopRightBack.X; l++)
								{
									// A cell is edited unless it lies inside the protected box
									// while a subtract tool is selected or a tutorial game runs.
									// Outside tutorial games, non-subtract tools may edit inside
									// the box.
									if (invincibleBoxRestriction == null || (!ReferenceManagerStart.Instance.selectableSubtract.isSelected && !ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected && !(GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.tutorial)) || l < invincibleBoxRestriction.BottomLeftFront.X || l > invincibleBoxRestriction.TopRightBack.X || k < invincibleBoxRestriction.BottomLeftFront.Y || k > invincibleBoxRestriction.TopRightBack.Y || j < invincibleBoxRestriction.BottomLeftFront.Z || j > invincibleBoxRestriction.TopRightBack.Z)
									{
										// Box add tests the committed Voxels, so only cells that
										// were empty before the stroke are filled. Without an item
										// chosen it writes the selected colour; with a material it
										// writes 255 minus the item type. With any other item it
										// adds an item at the cell to the design instead of a
										// voxel.
										if (ReferenceManagerStart.Instance.selectableBoxAdd.isSelected && this.voxelObject.GetCurrentFrame().Voxels[l + this.voxelObject.XSize * (k + this.voxelObject.YSize * j)].data == 0)
										{
											boxChanged = true;
											if (GameMaker.Instance.ActiveGame == null || GameMaker.Instance.ActiveGame.GetPlacingItemType() == -1)
											{
												this.voxelObject.GetCurrentFrame().EditingVoxels[l + this.voxelObject.XSize * (k + this.voxelObject.YSize * j)] = new Voxel
												{
													data = (byte)VoxelPersistance.GetSelectedColor()
												};
											}
											else if (materialSelected)
											{
												this.voxelObject.GetCurrentFrame().EditingVoxels[l + this.voxelObject.XSize * (k + this.voxelObject.YSize * j)] = new Voxel
												{
													data = (byte)(255 - placingItemType)
												};
											}
											else
											{
												DataModel.Item newItem = new DataModel.Item();
												newItem.itemType = (ItemType)GameMaker.Instance.ActiveGame.GetPlacingItemType();
												newItem.itemPosition = new SerializableVector3((float)l, (float)k, (float)j);
												boxDesign.gameData.items.Add(newItem);
											}
										}
										// Box subtract in MazeMaker removes every item whose
										// position truncates to this cell. Removing a PET_HOUSE
										// also removes, scanning from the end, the first other
										// PET_HOUSE with the same itemValue.
										if (ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected)
										{
											if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame is MazeMaker)
											{
												for (int m = boxDesign.gameData.items.Count - 1; m >= 0; m--)
												{
													if ((int)boxDesign.gameData.items[m].itemPosition.x == l && (int)boxDesign.gameData.items[m].itemPosition.y == k && (int)boxDesign.gameData.items[m].itemPosition.z == j)
													{
														int petHouseValue = (boxDesign.gameData.items[m].itemType == ItemType.PET_HOUSE) ? boxDesign.gameData.items[m].itemValue : -1;
														boxDesign.gameData.items.RemoveAt(m);
														if (petHouseValue != -1)
														{
															for (int n = boxDesign.gameData.items.Count - 1; n >= 0; n--)
															{
																DataModel.Item pairedItem = boxDesign.gameData.items[n];
																if (pairedItem.itemType == ItemType.PET_HOUSE && pairedItem.itemValue == petHouseValue)
																{
																	boxDesign.gameData.items.RemoveAt(n);
																	break;
																}
															}
														}
														// Setting m to the new Count restarts the backward
														// scan, because the loop's decrement makes it
														// Count-1. Further items at the same cell are then
														// found in the shortened list.
														m = boxDesign.gameData.items.Count;
													}
												}
											}
											// Once any cell in this box has changed, later cells
											// are cleared without a check; before that, only cells
											// active in EditingVoxels are cleared.
											if (boxChanged || this.voxelObject.GetCurrentFrame().EditingVoxels[l + this.voxelObject.XSize * (k + this.voxelObject.YSize * j)].Active)
											{
												boxChanged = true;
												this.voxelObject.GetCurrentFrame().EditingVoxels[l + this.voxelObject.XSize * (k + this.voxelObject.YSize * j)] = new Voxel
												{
													data = 0
												};
											}
										}
										// Box paint recolours only cells that are solid in the
										// committed Voxels and hold a different colour. For a
										// locked tutorial painting step, aggregate grows for every
										// solid cell in the box on every drag frame, not only for
										// recoloured ones.
										if (ReferenceManagerStart.Instance.selectableBoxPaint.isSelected && this.voxelObject.GetCurrentFrame().Voxels[l + this.voxelObject.XSize * (k + this.voxelObject.YSize * j)].Active)
										{
											if (this._paintMode == ModifyTerrain.VoxelPaintMode.Color && this.voxelObject.GetCurrentFrame().Voxels[l + this.voxelObject.XSize * (k + this.voxelObject.YSize * j)].Active && this.voxelObject.GetCurrentFrame().Voxels[l + this.voxelObject.XSize * (k + this.voxelObject.YSize * j)].data != (byte)VoxelPersistance.GetSelectedColor())
											{
												boxChanged = true;
												this.voxelObject.GetCurrentFrame().EditingVoxels[l + this.voxelObject.XSize * (k + this.voxelObject.YSize * j)] = new Voxel
												{
													data = (byte)VoxelPersistance.GetSelectedColor()
												};
											}
											if (PopupTutorials.Instance.ActiveTutorial != null && !PopupTutorials.Instance.ActiveTutorial.unlocked)
											{
												AdvanceTutorialOnAction paintAction = PopupTutorials.Instance.ActiveTutorial.steps[PopupTutorials.Instance.ActiveTutorialStep].panel.GetComponent<AdvanceTutorialOnAction>();
												if (paintAction != null && paintAction.action == AdvanceTutorialOnAction.ActionType.BlockerPaintBlocks)
												{
													paintAction.aggregate++;
												}
											}
										}
									}
								}
							}
						}
						// Subtract and paint boxes are outlined by the manipulation controls while
						// the drag proceeds.
						if (ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected || ReferenceManagerStart.Instance.selectableBoxPaint.isSelected)
						{
							ShapeManager.Instance.CreateVoxelManipulationControls(this._currentBox, Vector3.zero, false);
						}
						// The rebuild and sound run only when something changed and the end cell
						// moved since the last frame, so holding still over one cell does not
						// repeat them.
						if (boxChanged && this._boxEnd != voxelArrayPosition)
						{
							if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame is MazeMaker)
							{
								GameMaker.Instance.ActiveGame.UpdateItems();
							}
							// Chunks are marked dirty one cell beyond the extents on every side,
							// so chunks bordering the edited cells are rebuilt too. With
							// _propogateAllFrames set, every frame of the volume is marked.
							for (int z = this._changedVoxelExtents.BottomLeftFront.Z - 1; z <= this._changedVoxelExtents.TopRightBack.Z + 1; z++)
							{
								for (int y = this._changedVoxelExtents.BottomLeftFront.Y - 1; y <= this._changedVoxelExtents.TopRightBack.Y + 1; y++)
								{
									for (int x = this._changedVoxelExtents.BottomLeftFront.X - 1; x <= this._changedVoxelExtents.TopRightBack.X + 1; x++)
									{
										if (this._propogateAllFrames)
										{
											foreach (Frame frame in this.voxelObject.Frames)
											{
												frame.SetChunkAtVoxelPositionDirty(x, y, z, false);
											}
										}
										else
										{
											this.voxelObject.GetCurrentFrame().SetChunkAtVoxelPositionDirty(x, y, z, false);
										}
									}
								}
							}
							this.voxelObject.UpdateChunks(true);
							if (ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected)
							{
								ParticleSystem destroyParticles = UnityEngine.Object.Instantiate<GameObject>(this.destroyParticlePrefab, rayPoint, Quaternion.identity).GetComponent<ParticleSystem>();
								// The particle colour is the palette entry of the voxel the ray
								// hit.
								destroyParticles.startColor = Volume.PaletteColors[(int)voxelAtArrayPosition.Value.data];
							}
							// Pitch rises with the Z distance between the current cell and the box
							// start. With ZSize 40 and a 10-cell difference it is 0.8 + 0.8*10/40
							// = 1.0.
							float boxPitch = 0.8f + 0.8f * ((float)Mathf.Abs(voxelArrayPosition.Z - this._boxStart.Z) / (float)this.voxelObject.ZSize);
							PicaVoxelPoint boxSize = this._currentBox.GetSize();
							float boxVolume = boxSize.X * boxSize.Y * boxSize.Z;
							// Ratio of this box's volume to the previous one; a change of more
							// than boxAddBigThreshold (0.5) picks the Big sound. Example: 8 cells
							// growing to 27 gives 3.375, so Big plays. _boxVolume starts at 0,
							// which makes the first ratio infinite.
							float volumeRatio = boxVolume / this._boxVolume;
							this._boxVolume = boxVolume;
							string playerSoundName = "BlockerBoxAdd";
							if (ReferenceManagerStart.Instance.selectableBoxPaint.isSelected)
							{
								playerSoundName = "BlockerPaint";
							}
							if (Mathf.Abs(volumeRatio - 1f) > this.boxAddBigThreshold)
							{
								playerSoundName += "Big";
							}
							// Subtract always uses the plain subtract sound, replacing any Big
							// suffix.
							if (ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected)
							{
								playerSoundName = "BlockerSubtract";
							}
							DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(playerSoundName, 1f, new float?(boxPitch), 0f, null, null);
						}
						this._boxEnd = voxelArrayPosition;
					}
					// Face drag: both pointer rays are cut by a plane through _planePosition that
					// faces along the camera's forward axis. The movement between the two hit
					// points, projected on the face normal, accumulates in _currentRaiseLevel.
					if (mouseDrag && ReferenceManagerStart.Instance.selectableFace.isSelected)
					{
						Vector3 previousPlanePoint = Vector3.zero;
						Ray currentRay = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(currentMousePixels);
						Ray previousRay = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(previousPosition);
						Plane plane = new Plane(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, this._planePosition);
						float currentEnter = 0f;
						float previousEnter = 0f;
						if (plane.Raycast(currentRay, out currentEnter) && plane.Raycast(previousRay, out previousEnter))
						{
							Vector3 currentPlanePoint = currentRay.GetPoint(currentEnter);
							previousPlanePoint = previousRay.GetPoint(previousEnter);
							Vector3 planeDelta = currentPlanePoint - previousPlanePoint;
							this._currentRaiseLevel += Vector3.Dot(planeDelta, this._normalFaceDirection);
							// Whole voxel steps between the raised distance and the layers already
							// moved. VoxelSize 0.1, _currentFaceSteps 2 and a raise of 0.33 give
							// round((0.33-0.2)/0.1) = 1. Raising past the current layer adds
							// layers; falling more than one voxel below it removes them.
							int faceSteps = Mathf.RoundToInt((this._currentRaiseLevel - this.voxelObject.VoxelSize * (float)this._currentFaceSteps) / this.voxelObject.VoxelSize);
							if ((this._normalFaceDirection.sqrMagnitude > 0f && this._currentRaiseLevel > this.voxelObject.VoxelSize * (float)this._currentFaceSteps) || (this._normalFaceDirection.sqrMagnitude < 0f && this._currentRaiseLevel < this.voxelObject.VoxelSize * (float)this._currentFaceSteps))
							{
								this.NewBlockFace(true, true, faceSteps, Vector3.zero, Vector3.zero, false);
							}
							else if ((this._normalFaceDirection.sqrMagnitude > 0f && this._currentRaiseLevel < this.voxelObject.VoxelSize * (float)this._currentFaceSteps - this.voxelObject.VoxelSize) || (this._normalFaceDirection.sqrMagnitude < 0f && this._currentRaiseLevel > this.voxelObject.VoxelSize * (float)this._currentFaceSteps + this.voxelObject.VoxelSize))
							{
								this.NewBlockFace(false, true, faceSteps, Vector3.zero, Vector3.zero, false);
							}
						}
					}
					// Single-block tools, item placement inside the array, and the first press of
					// box add or subtract reach this section, which always ends the event with a
					// return.
					if (ReferenceManagerStart.Instance.selectableAdd.isSelected || ReferenceManagerStart.Instance.selectableSubtract.isSelected || ReferenceManagerStart.Instance.selectablePaint.isSelected || (!outsideBounds && placingItem) || (mouse1Down && (ReferenceManagerStart.Instance.selectableBoxAdd.isSelected || ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected)))
					{
						// missedBlock marks a hit on an empty cell; the subtract feedback below
						// uses it to choose miss particles and sound.
						bool missedBlock = voxelAtArrayPosition != null && !voxelAtArrayPosition.Value.Active;
						// Subtract tools, and any tool in a tutorial game, do nothing on cells
						// inside the protected box.
						if (invincibleBoxRestriction != null && (ReferenceManagerStart.Instance.selectableSubtract.isSelected || ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected || (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.tutorial)) && voxelArrayPosition.X >= invincibleBoxRestriction.BottomLeftFront.X && voxelArrayPosition.X <= invincibleBoxRestriction.TopRightBack.X && voxelArrayPosition.Y >= invincibleBoxRestriction.BottomLeftFront.Y && voxelArrayPosition.Y <= invincibleBoxRestriction.TopRightBack.Y && voxelArrayPosition.Z >= invincibleBoxRestriction.BottomLeftFront.Z && voxelArrayPosition.Z <= invincibleBoxRestriction.TopRightBack.Z)
						{
							return;
						}
						// For a locked painting tutorial, each paint that changes a voxel's colour
						// adds one to the step's aggregate.
						if (ReferenceManagerStart.Instance.selectablePaint.isSelected && PopupTutorials.Instance.ActiveTutorial != null && !PopupTutorials.Instance.ActiveTutorial.unlocked)
						{
							AdvanceTutorialOnAction paintAction = PopupTutorials.Instance.ActiveTutorial.steps[PopupTutorials.Instance.ActiveTutorialStep].panel.GetComponent<AdvanceTutorialOnAction>();
							if (paintAction != null && paintAction.action == AdvanceTutorialOnAction.ActionType.BlockerPaintBlocks)
							{
								PicaVoxelPoint paintPosition = this.voxelObject.GetVoxelArrayPosition(rayPoint);
								Voxel? paintVoxel = this.voxelObject.GetVoxelAtArrayPosition(paintPosition, true);
								if (paintVoxel != null && paintVoxel.Value.data != (byte)VoxelPersistance.GetSelectedColor())
								{
									paintAction.aggregate++;
								}
							}
						}
						// Nothing is written while the camera orbits or before any stroke extents
						// exist.
						if (this._changedVoxelExtents != null && ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.CameraOrbit)
						{
							// Block size 1, and the box tools on their first press, edit the
							// single target cell. Larger block sizes go through SetMultipleBlocks.
							if (this.selectedBlockSize == 1 || ReferenceManagerStart.Instance.selectableBoxAdd.isSelected || ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected)
							{
								if (voxelArrayPosition.X < this._changedVoxelExtents.BottomLeftFront.X)
								{
									this._changedVoxelExtents.BottomLeftFront.X = voxelArrayPosition.X;
								}
								if (voxelArrayPosition.Y < this._changedVoxelExtents.BottomLeftFront.Y)
								{
									this._changedVoxelExtents.BottomLeftFront.Y = voxelArrayPosition.Y;
								}
								if (voxelArrayPosition.Z < this._changedVoxelExtents.BottomLeftFront.Z)
								{
									this._changedVoxelExtents.BottomLeftFront.Z = voxelArrayPosition.Z;
								}
								if (voxelArrayPosition.X > this._changedVoxelExtents.TopRightBack.X)
								{
									this._changedVoxelExtents.TopRightBack.X = voxelArrayPosition.X;
								}
								if (voxelArrayPosition.Y > this._changedVoxelExtents.TopRightBack.Y)
								{
									this._changedVoxelExtents.TopRightBack.Y = voxelArrayPosition.Y;
								}
								if (voxelArrayPosition.Z > this._changedVoxelExtents.TopRightBack.Z)
								{
									this._changedVoxelExtents.TopRightBack.Z = voxelArrayPosition.Z;
								}
								// Placement here skips an item already placed earlier in this
								// march (itemPlaced). It puts a voxel under the item except for
								// item types 20, 21 and 24. With a material chosen, no item object
								// is placed.
								if (placingItem)
								{
									bool nothingBehind = !this.voxelObject.GetCurrentFrame().IsVoxelInDirectionOfWorldPosition(rayPoint, "backward", Vector3.zero);
									if (voxelAtArrayPosition != null && nothingBehind && !itemPlaced)
									{
										if (placingItemType != 20 && placingItemType != 21 && placingItemType != 24)
										{
											this.voxelObject.SetVoxelAtWorldPosition(rayPoint, new Voxel
											{
												data = ((voxelAtArrayPosition.Value.data <= 0) ? ((byte)VoxelPersistance.GetSelectedColor()) : voxelAtArrayPosition.Value.data)
											});
										}
										if (!materialSelected)
										{
											GameMaker.Instance.ActiveGame.PlaceItem(voxelAtArrayPosition.Value, rayPoint, voxelArrayPosition, (ItemType)placingItemType, this._isDragging);
										}
										itemPlaced = true;
									}
								}
								// Subtracting in MazeMaker first removes any item at the cell. If
								// that item was a tower, wall, tree or pet house, the voxel itself
								// is left in place.
								bool removedBlockingItem = false;
								if ((ReferenceManagerStart.Instance.selectableSubtract.isSelected || ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected) && GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame is MazeMaker)
								{
									DataModel.Item itemAtPoint = GameMaker.Instance.ActiveGame.GetItemAtPoint(voxelArrayPosition);
									if (itemAtPoint != null)
									{
										removedBlockingItem = (itemAtPoint.itemType == ItemType.SW_TOWER || itemAtPoint.itemType == ItemType.SW_WALL || itemAtPoint.itemType == ItemType.SW_TREE || itemAtPoint.itemType == ItemType.PET_HOUSE);
										GameMaker.Instance.ActiveGame.RemoveItemAtPoint(voxelArrayPosition, true);
									}
								}
								if (!removedBlockingItem && !itemPlaced)
								{
									// The sound plays only when SetVoxelAtWorldPosition returns
									// true.
									if (this.voxelObject.SetVoxelAtWorldPosition(rayPoint, new Voxel
									{
										data = ((ReferenceManagerStart.Instance.selectableSubtract.isSelected || ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected) ? (byte)0 : ((byte)VoxelPersistance.GetSelectedColor()))
									}))
									{
										// Pitch falls with the hit point's world z relative to
										// ZSize: z 10 with ZSize 40 gives 0.8 - 0.2 = 0.6.
										float blockPitch = 0.8f - 0.8f * rayPoint.z / (float)this.voxelObject.ZSize;
										string blockSoundName = "BlockerAdd";
										if (ReferenceManagerStart.Instance.selectableBoxAdd.isSelected)
										{
											blockSoundName = "BlockerBoxAdd";
										}
										else if (ReferenceManagerStart.Instance.selectableSubtract.isSelected)
										{
											blockSoundName = "BlockerSubtract";
										}
										else if (ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected)
										{
											blockSoundName = "BlockerSubtract";
										}
										else if (ReferenceManagerStart.Instance.selectablePaint.isSelected)
										{
											blockSoundName = "BlockerPaint";
										}
										else if (ReferenceManagerStart.Instance.selectableBoxPaint.isSelected)
										{
											blockSoundName = "BlockerPaint";
										}
										DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(blockSoundName, 1f, new float?(blockPitch), 0f, null, null);
									}
									// In MazeMaker, painting also recolours any item at the cell.
									if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame is MazeMaker && (ReferenceManagerStart.Instance.selectablePaint.isSelected || ReferenceManagerStart.Instance.selectableBoxPaint.isSelected))
									{
										GameMaker.Instance.ActiveGame.PaintItemAtPoint(voxelArrayPosition, VoxelPersistance.GetSelectedColor());
									}
								}
							}
							else
							{
								this.SetMultipleBlocks(blockPosition);
								float multiPitch = 0.8f - 0.8f * rayPoint.z / (float)this.voxelObject.ZSize;
								string multiSoundName = "BlockerAdd";
								if (ReferenceManagerStart.Instance.selectableBoxAdd.isSelected)
								{
									multiSoundName = "BlockerBoxAdd";
								}
								else if (ReferenceManagerStart.Instance.selectableSubtract.isSelected)
								{
									multiSoundName = "BlockerSubtract";
								}
								else if (ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected)
								{
									multiSoundName = "BlockerSubtract";
								}
								else if (ReferenceManagerStart.Instance.selectablePaint.isSelected)
								{
									multiSoundName = "BlockerPaint";
								}
								else if (ReferenceManagerStart.Instance.selectableBoxPaint.isSelected)
								{
									multiSoundName = "BlockerPaint";
								}
								DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(multiSoundName, 1f, new float?(multiPitch), 0f, null, null);
							}
						}
						// Subtract feedback: a physics ray against the Shapes layer orients the
						// miss particles by the normal it hits. The default rotation is a quarter
						// turn (about π/2 radians) about x. A normal along y turns the particles
						// about y; a normal along x turns them about both x and y.
						if (ReferenceManagerStart.Instance.selectableSubtract.isSelected)
						{
							RaycastHit shapeHit;
							int layerMask = 1 << LayerMask.NameToLayer("Shapes");
							Ray shapeRay = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(currentMousePixels);
							float quarterTurn = 1.570797f;
							Vector3 missRotation = new Vector3(quarterTurn, 0f, 0f);
							if (Physics.Raycast(shapeRay, out shapeHit, float.PositiveInfinity, layerMask))
							{
								Debug.DrawRay(shapeHit.point, shapeHit.normal * 5f, Color.green, 5f);
								if (shapeHit.normal.x == 0f && shapeHit.normal.z == 0f)
								{
									missRotation = new Vector3(0f, quarterTurn, 0f);
								}
								else if (shapeHit.normal.y == 0f && shapeHit.normal.z == 0f)
								{
									missRotation = new Vector3(quarterTurn, quarterTurn, 0f);
								}
							}
							// Particles spawn once per cell per stroke; _pointsClearedThisAction
							// is emptied on release.
							if (!this._pointsClearedThisAction.Contains(voxelArrayPosition))
							{
								GameObject particlesObject = UnityEngine.Object.Instantiate<GameObject>(missedBlock ? this.subtractMissParticlePrefab : this.destroyParticlePrefab, rayPoint, Quaternion.identity);
								if (!missedBlock)
								{
									ParticleSystem destroyParticles = particlesObject.GetComponent<ParticleSystem>();
									destroyParticles.startColor = Volume.PaletteColors[(int)voxelAtArrayPosition.Value.data];
								}
								else
								{
									// Only a rotation other than the default is written to the
									// ShatteredGround child system.
									if (missRotation.x != quarterTurn || missRotation.y != 0f || missRotation.z != 0f)
									{
										particlesObject.transform.Find("ShatteredGround").GetComponent<ParticleSystem>().startRotation3D = missRotation;
									}
									DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("BlockerSubtractMiss", 1f, null, 0f, null, null);
								}
								this._pointsClearedThisAction.Add(voxelArrayPosition);
							}
							if (GameMaker.Instance.ActiveGame != null)
							{
								GameMaker.Instance.ActiveGame.RemoveItemAtPoint(voxelArrayPosition, true);
							}
							// The controls outline the block-size cube under the pointer. It
							// extends +X, +Y and −Z from blockPosition, matching the cube
							// SetMultipleBlocks fills.
							ShapeManager.Instance.CreateVoxelManipulationControls(new PicaVoxelBox(blockPosition, blockPosition + new PicaVoxelPoint(this.selectedBlockSize - 1, this.selectedBlockSize - 1, 1 - this.selectedBlockSize)), Vector3.zero, false);
						}
						if (ReferenceManagerStart.Instance.selectablePaint.isSelected)
						{
							ShapeManager.Instance.CreateVoxelManipulationControls(new PicaVoxelBox(blockPosition, blockPosition + new PicaVoxelPoint(this.selectedBlockSize - 1, this.selectedBlockSize - 1, 1 - this.selectedBlockSize)), Vector3.zero, false);
						}
						if (ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.CameraOrbit && (ReferenceManagerStart.Instance.selectableAdd.isSelected || ReferenceManagerStart.Instance.selectableSubtract.isSelected || ReferenceManagerStart.Instance.selectablePaint.isSelected))
						{
							// Drag gap filling: when the pointer moved more than one block since
							// the last edited point, points at block-size spacing on the line
							// between them are edited too. VoxelSize 0.1, block size 1 and a 0.35
							// jump give three fill points, at 0.1, 0.2 and 0.3 from the last
							// point.
							if (mouseDrag && placingItemType == -1)
							{
								// A zero last position means no block has been edited yet in this
								// stroke; add and subtract reset it to zero on release.
								if (this._lastAffectedBlockWorldPosition != Vector3.zero)
								{
									float dragDistance = Vector3.Distance(rayPoint, this._lastAffectedBlockWorldPosition);
									if (dragDistance > this.voxelObject.VoxelSize * (float)this.selectedBlockSize)
									{
										int fillSteps = Mathf.FloorToInt(dragDistance / (this.voxelObject.VoxelSize * (float)this.selectedBlockSize));
										bool anyBlockSet = false;
										for (int step = 1; step <= fillSteps; step++)
										{
											Vector3 fillPosition = Vector3.MoveTowards(this._lastAffectedBlockWorldPosition, rayPoint, (float)step * (this.voxelObject.VoxelSize * (float)this.selectedBlockSize));
											// Paint fills only points that already hold a solid
											// voxel.
											if (ReferenceManagerStart.Instance.selectablePaint.isSelected)
											{
												Voxel? paintTarget = this.voxelObject.GetCurrentFrame().GetVoxelAtWorldPosition(fillPosition);
												if (paintTarget == null || !paintTarget.Value.Active)
												{
													continue;
												}
											}
											if (ReferenceManagerStart.Instance.selectableAdd.isSelected || ReferenceManagerStart.Instance.selectableSubtract.isSelected)
											{
												bool unobstructed = true;
												// Walks back from this fill point toward the ray
												// origin in tenth-voxel
												// steps. If another solid voxel lies between the
												// camera and this fill point, the fill step is skipped so
												// the drag does not edit through geometry. The walk
												// stops when it leaves the volume.
												Ray fillRay = new Ray(ray.origin, fillPosition - ray.origin);
												PicaVoxelPoint fillCell = this.voxelObject.GetVoxelArrayPosition(fillPosition);
												float backtrackDistance = Vector3.Distance(ray.origin, fillPosition) - this.voxelObject.VoxelSize * 0.1f;
												while (backtrackDistance > 0f)
												{
													Vector3 backtrackPoint = fillRay.GetPoint(backtrackDistance);
													PicaVoxelPoint backtrackPosition = this.voxelObject.GetVoxelArrayPosition(backtrackPoint);
													if (backtrackPosition != fillCell && this.voxelObject.GetCurrentFrame().IsVoxelAtArrayPosition(backtrackPosition))
													{
														unobstructed = false;
														break;
													}
													Voxel? backtrackVoxel = this.voxelObject.GetVoxelAtArrayPosition(backtrackPosition, false);
													if (backtrackVoxel == null)
													{
														break;
													}
													backtrackDistance -= this.voxelObject.VoxelSize * 0.1f;
												}
												if (!unobstructed)
												{
													continue;
												}
											}
											// Single-cell fill: subtract spawns particles once per
											// rounded cell and removes items. The voxel is then
											// written with 0, the selected colour, or 255 minus
											// the item type for a material.
											if (this._changedVoxelExtents != null && (this.selectedBlockSize == 1 || ReferenceManagerStart.Instance.selectableBoxAdd.isSelected || ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected))
											{
												if (ReferenceManagerStart.Instance.selectableSubtract.isSelected)
												{
													PicaVoxelPoint clearedPosition = this.voxelObject.GetVoxelArrayPosition(fillPosition);
													if (!placingItem)
													{
														clearedPosition = this.RoundByBlockSize(clearedPosition, ray.direction);
													}
													if (!this._pointsClearedThisAction.Contains(clearedPosition))
													{
														Voxel? clearedVoxel = this.voxelObject.GetVoxelAtWorldPosition(fillPosition);
														if (clearedVoxel != null && clearedVoxel.Value.data != 0)
														{
															ParticleSystem destroyParticles = UnityEngine.Object.Instantiate<GameObject>(this.destroyParticlePrefab, fillPosition, Quaternion.identity).GetComponent<ParticleSystem>();
															destroyParticles.startColor = Volume.PaletteColors[(int)clearedVoxel.Value.data];
															this._pointsClearedThisAction.Add(clearedPosition);
														}
													}
													if (GameMaker.Instance.ActiveGame != null)
													{
														GameMaker.Instance.ActiveGame.RemoveItemAtPoint(this.voxelObject.GetVoxelArrayPosition(fillPosition), true);
													}
												}
												byte fillData = ReferenceManagerStart.Instance.selectableSubtract.isSelected ? (byte)0 : ((byte)VoxelPersistance.GetSelectedColor());
												if (placingItem && materialSelected)
												{
													fillData = (byte)(255 - placingItemType);
												}
												// anyBlockSet collects whether any fill write
												// returned true, so the fill sound plays at most
												// once per event.
												anyBlockSet |= this.voxelObject.SetVoxelAtWorldPosition(fillPosition, new Voxel
												{
													data = fillData
												});
												PicaVoxelPoint fillArrayPosition = this.voxelObject.GetVoxelArrayPosition(fillPosition);
												if (fillArrayPosition.X < this._changedVoxelExtents.BottomLeftFront.X)
												{
													this._changedVoxelExtents.BottomLeftFront.X = fillArrayPosition.X;
												}
												if (fillArrayPosition.Y < this._changedVoxelExtents.BottomLeftFront.Y)
												{
													this._changedVoxelExtents.BottomLeftFront.Y = fillArrayPosition.Y;
												}
												if (fillArrayPosition.Z < this._changedVoxelExtents.BottomLeftFront.Z)
												{
													this._changedVoxelExtents.BottomLeftFront.Z = fillArrayPosition.Z;
												}
												if (fillArrayPosition.X > this._changedVoxelExtents.TopRightBack.X)
												{
													this._changedVoxelExtents.TopRightBack.X = fillArrayPosition.X;
												}
												if (fillArrayPosition.Y > this._changedVoxelExtents.TopRightBack.Y)
												{
													this._changedVoxelExtents.TopRightBack.Y = fillArrayPosition.Y;
												}
												if (fillArrayPosition.Z > this._changedVoxelExtents.TopRightBack.Z)
												{
													this._changedVoxelExtents.TopRightBack.Z = fillArrayPosition.Z;
												}
												continue;
											}
											// Larger block sizes fill a grid-snapped cube at each
											// fill point.
											if (this._changedVoxelExtents != null && !placingItem)
											{
												PicaVoxelPoint fillPointInArray = this.voxelObject.GetVoxelArrayPosition(fillPosition);
												PicaVoxelPoint roundedPosition = this.RoundByBlockSize(fillPointInArray, ray.direction);
												this.SetMultipleBlocks(roundedPosition);
											}
										}
										if (anyBlockSet)
										{
											// Pitch uses the larger of the two negated z values. A
											// last z of -10 and a current z of -6 with ZSize 40
											// give 0.8 + 0.8*10/40 = 1.0.
											float fillPitch = 0.8f + 0.8f * Mathf.Max(-this._lastAffectedBlockWorldPosition.z, -rayPoint.z) / (float)this.voxelObject.ZSize;
											string fillSoundName = "BlockerAdd";
											if (ReferenceManagerStart.Instance.selectableSubtract.isSelected)
											{
												fillSoundName = "BlockerSubtract";
											}
											DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(fillSoundName, 1f, new float?(fillPitch), 0f, null, null);
										}
									}
								}
								this.voxelObject.UpdateChunks(true);
							}
							// Every press or drag with these tools becomes the starting point for
							// the next gap fill.
							if (mouse1Down || mouseDrag)
							{
								this._lastAffectedBlockWorldPosition = rayPoint;
							}
						}
						return;
					}
					// Camera tool: a press on a selected cell marks it as an action, so the
					// following drag moves the shape instead of orbiting. Such a drag lifts the
					// selection into the brush and cancels an orbit already begun.
					if (ReferenceManagerStart.Instance.selectableCamera.isSelected && mouse1Down)
					{
						if (this._selectedPoints.Contains(voxelArrayPosition))
						{
							this.mouseDownWithAction = true;
						}
					}
					else if (ReferenceManagerStart.Instance.selectableCamera.isSelected && mouseDrag && this._selectedPoints.Count > 0 && (this.mouseDownWithAction || ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.CameraOrbit))
					{
						if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraOrbit)
						{
							ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
						}
						this.TakeSelectedVoxelsIntoBrush();
					}
				}
				// While a brush is held, a drag erases the brush's last footprint from
				// EditingVoxels, stamps it at the cell under the ray, redraws the controls and
				// plays a tick. The march always stops here.
				if (VoxelPersistance.Brush != null)
				{
					if (mouseDrag)
					{
						this.ClearBrushFromEditingVoxels();
						PicaVoxelPoint brushPos = new PicaVoxelPoint(this.voxelObject.GetVoxelPosition(rayPoint));
						this.SetEditingVoxelsFromBrush(brushPos);
						// The controls cover the brush at its new minimum corner, sized to the
						// source bounds.
						PicaVoxelBox brushExtents = new PicaVoxelBox(this._previousBrushPos, this._previousBrushPos + VoxelPersistance.BrushSourceBounds.GetSizeMinusOne());
						ShapeManager.Instance.CreateVoxelManipulationControls(brushExtents, VoxelPersistance.BrushRotationQuantised, true);
						float playerVolume = 1f;
						float playerPitch = 1f;
						DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("EditorTickMove", playerVolume, new float?(playerPitch), 0f, null, null);
					}
					break;
				}
				// Camera-tool click (release without a drag): clicking inside the current
				// selection deselects it. Any other click clears the old selection and selects
				// every active cell face-connected to the hit cell, with bounds taken from the
				// flood fill.
				if (mouse1Up && !this._isDragging && ReferenceManagerStart.Instance.selectableCamera.isSelected)
				{
					bool selectNewShape = true;
					if (this._selectedPoints.Count > 0)
					{
						if (this._selectedPoints.Contains(voxelArrayPosition))
						{
							selectNewShape = false;
						}
						this.ClearSelection();
					}
					if (!selectNewShape)
					{
						break;
					}
					selectionHandled = true;
					// During the locked "Alien attack!" tutorial no new shape is selected.
					if (PopupTutorials.Instance != null && PopupTutorials.Instance.ActiveTutorial != null && PopupTutorials.Instance.ActiveTutorial.challenge.englishTitle == "Alien attack!" && !PopupTutorials.Instance.ActiveTutorial.unlocked)
					{
						break;
					}
					// The flood fill writes the new bounds straight into BrushSourceBounds, which
					// is why SetSelection is called with calculateBounds false.
					HashSet<PicaVoxelPoint> connectedPoints = this.GetConnectedPoints(voxelArrayPosition, true, out VoxelPersistance.BrushSourceBounds, false);
					VoxelPersistance.BrushRotation = Vector3.zero;
					VoxelPersistance.BrushRotationQuantised = Vector3.zero;
					this.SetSelection(connectedPoints, false, false);
					DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("SelectShape", 1f, null, 0f, null, null);
					break;
				}
				// Fill paint acts only on a click with the fill tool. It recolours every active
				// cell connected to the hit cell with the same colour, grows the extents over them
				// and rebuilds the chunks around them.
				if (!mouse1Up || this._isDragging || !ReferenceManagerStart.Instance.selectableFillPaint.isSelected)
				{
					break;
				}
				PicaVoxelBox fillBounds;
				HashSet<PicaVoxelPoint> fillPoints = this.GetConnectedPoints(voxelArrayPosition, false, out fillBounds, true);
				if (fillPoints.Count <= 0)
				{
					break;
				}
				// These writes go through SetVoxelAtArrayPosition rather than a prepared
				// EditingVoxels snapshot, and no undo step is built here unless editing is already
				// active at release.
				this._changedVoxelExtents = new PicaVoxelBox(voxelArrayPosition, voxelArrayPosition);
				foreach (PicaVoxelPoint fillPoint in fillPoints)
				{
					this.voxelObject.SetVoxelAtArrayPosition(fillPoint, new Voxel
					{
						data = (byte)VoxelPersistance.GetSelectedColor()
					}, true);
					if (fillPoint.X < this._changedVoxelExtents.BottomLeftFront.X)
					{
						this._changedVoxelExtents.BottomLeftFront.X = fillPoint.X;
					}
					if (fillPoint.Y < this._changedVoxelExtents.BottomLeftFront.Y)
					{
						this._changedVoxelExtents.BottomLeftFront.Y = fillPoint.Y;
					}
					if (fillPoint.Z < this._changedVoxelExtents.BottomLeftFront.Z)
					{
						this._changedVoxelExtents.BottomLeftFront.Z = fillPoint.Z;
					}
					if (fillPoint.X > this._changedVoxelExtents.TopRightBack.X)
					{
						this._changedVoxelExtents.TopRightBack.X = fillPoint.X;
					}
					if (fillPoint.Y > this._changedVoxelExtents.TopRightBack.Y)
					{
						this._changedVoxelExtents.TopRightBack.Y = fillPoint.Y;
					}
					if (fillPoint.Z > this._changedVoxelExtents.TopRightBack.Z)
					{
						this._changedVoxelExtents.TopRightBack.Z = fillPoint.Z;
					}
				}
				for (int z = this._changedVoxelExtents.BottomLeftFront.Z - 1; z <= this._changedVoxelExtents.TopRightBack.Z + 1; z++)
				{
					for (int y = this._changedVoxelExtents.BottomLeftFront.Y - 1; y <= this._changedVoxelExtents.TopRightBack.Y + 1; y++)
					{
						for (int x = this._changedVoxelExtents.BottomLeftFront.X - 1; x <= this._changedVoxelExtents.TopRightBack.X + 1; x++)
						{
							if (this._propogateAllFrames)
							{
								foreach (Frame frame in this.voxelObject.Frames)
								{
									frame.SetChunkAtVoxelPositionDirty(x, y, z, false);
								}
							}
							else
							{
								this.voxelObject.GetCurrentFrame().SetChunkAtVoxelPositionDirty(x, y, z, false);
							}
						}
					}
				}
				if (this._propogateAllFrames)
				{
					foreach (Frame frame in this.voxelObject.Frames)
					{
						frame.UpdateChunks(true);
					}
				}
				else
				{
					this.voxelObject.UpdateChunks(true);
				}
				// A locked painting tutorial step advances after a fill.
				if (PopupTutorials.Instance.ActiveTutorial != null && !PopupTutorials.Instance.ActiveTutorial.unlocked)
				{
					AdvanceTutorialOnAction fillAction = PopupTutorials.Instance.ActiveTutorial.steps[PopupTutorials.Instance.ActiveTutorialStep].panel.GetComponent<AdvanceTutorialOnAction>();
					if (fillAction != null && fillAction.action == AdvanceTutorialOnAction.ActionType.BlockerPaintBlocks)
					{
						PopupTutorials.Instance.NextPressed(false);
					}
				}
				DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("SetColour", 1f, null, 0f, null, null);
				break;
			}
			if (mouseDrag && (mouse1Down || mouseDrag))
			{
				this._lastAffectedBlockWorldPosition = rayPoint;
			}
			// Release finishes the stroke: face positions and the per-stroke particle memory are
			// cleared, a held brush is written back, the undo step is recorded, the selection is
			// updated, and the edit is applied.
			if (mouse1Up)
			{
				if (ReferenceManagerStart.Instance.selectableFace.isSelected)
				{
					this._activeFaceWorldPositions.Clear();
				}
				this._pointsClearedThisAction.Clear();
				if (VoxelPersistance.Brush != null)
				{
					// Writes the lifted brush back into the committed Voxels at its source bounds,
					// so the undo snapshot below holds the shape where it started. The extents
					// then widen to cover the area the brush may have touched.
					this.RestoreBrushVoxels();
					this._changedVoxelExtents = VoxelPersistance.BrushSourceBounds;
					if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate)
					{
						// Rotation can spread the shape up to its XY diagonal. A 3×4 brush has
						// diagonal 5, so the extents grow by (2,1,0) on both sides.
						float rotatedExtent = Mathf.Sqrt((float)(VoxelPersistance.BrushSize.X * VoxelPersistance.BrushSize.X + VoxelPersistance.BrushSize.Y * VoxelPersistance.BrushSize.Y));
						PicaVoxelPoint growth = new PicaVoxelPoint((int)rotatedExtent, (int)rotatedExtent, VoxelPersistance.BrushSize.Z) - VoxelPersistance.BrushSize;
						this._changedVoxelExtents.BottomLeftFront -= growth;
						this._changedVoxelExtents.TopRightBack += growth;
						VoxelPersistance.BrushTransformObject.transform.rotation = Quaternion.identity;
					}
					else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Scale || ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Extrude)
					{
						// Scale and extrude grow the extents only on the side that moved. That is
						// towards +X or +Y when the controls' direction is positive on that axis,
						// towards minus otherwise, and always towards −Z. A shrink is clamped to
						// zero growth.
						Vector3 scaleDirection = ShapeManager.Instance.selectionControlsRightNormalised + ShapeManager.Instance.selectionControlsUpNormalised;
						int growX = (int)((float)VoxelPersistance.BrushSize.X * VoxelPersistance.BrushScale.x) - VoxelPersistance.BrushSize.X;
						int growY = (int)((float)VoxelPersistance.BrushSize.Y * VoxelPersistance.BrushScale.y) - VoxelPersistance.BrushSize.Y;
						int growZ = (int)((float)VoxelPersistance.BrushSize.Z * VoxelPersistance.BrushScale.z) - VoxelPersistance.BrushSize.Z;
						if (growX < 0)
						{
							growX = 0;
						}
						if (growY < 0)
						{
							growY = 0;
						}
						if (growZ < 0)
						{
							growZ = 0;
						}
						this._changedVoxelExtents.BottomLeftFront -= new PicaVoxelPoint((scaleDirection.x > 0f) ? 0 : growX, (scaleDirection.y > 0f) ? 0 : growY, growZ);
						this._changedVoxelExtents.TopRightBack += new PicaVoxelPoint((scaleDirection.x > 0f) ? growX : 0, (scaleDirection.y > 0f) ? growY : 0, 0);
					}
					else if (ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.Flip && ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.Delete)
					{
						// A plain move adds the brush's new corners to the extents, so both the
						// old and new positions are captured.
						this._changedVoxelExtents += this._previousBrushPos;
						this._changedVoxelExtents += this._previousBrushPos + VoxelPersistance.BrushSourceBounds.GetSizeMinusOne();
					}
				}
				bool placingPortalExit = false;
				if (GameMaker.Instance.ActiveGame is MazeMaker)
				{
					placingPortalExit = ((MazeMaker)GameMaker.Instance.ActiveGame).placingPortalExit;
				}
				// No undo step is recorded while a MazeMaker portal exit is being placed.
				if (this.voxelObject.GetCurrentFrame().EditingVoxels != null && this.voxelObject.GetCurrentFrame().isEditingVoxels && !placingPortalExit)
				{
					// A new edit discards the redo history. Item differences from the snapshot are
					// collected first so they go into the same step as the voxels. The step's
					// voxels are read from Voxels, which still holds the pre-stroke state until
					// ApplyEditedChanges runs further down.
					this._redoBoxes.Clear();
					ReferenceManagerStart.Instance.blockerRedoButton.enabled = false;
					this.ApplyItemChanges();
					// A selection box is stored only for a plain brush move, so undo can move the
					// selection back; undoing any other step clears the selection.
					this.AddChangeState(true, this.voxelObject.GetCurrentFrame().Voxels, this._changedVoxelExtents, new PicaVoxelPoint(this.voxelObject.XSize, this.voxelObject.YSize, this.voxelObject.ZSize), (VoxelPersistance.Brush != null && (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.None || ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraOrbit)) ? VoxelPersistance.BrushSourceBounds : null, this._selectedPoints, this._itemChangesEditing.itemsAdded, this._itemChangesEditing.itemsRemoved);
					this._itemChangesEditing.itemsAdded = null;
					this._itemChangesEditing.itemsRemoved = null;
					DesignInfo undoDesign = ShapeManager.Instance.GetDesign();
					if (undoDesign.editingItems != null && undoDesign.gameData != null && undoDesign.gameData.items != null)
					{
						undoDesign.editingItems.Clear();
						foreach (DataModel.Item item in undoDesign.gameData.items)
						{
							undoDesign.editingItems.Add(item);
						}
					}
					this.RefreshUndoRedoClearButtons();
				}
				if (VoxelPersistance.Brush != null)
				{
					// Actions that repositioned voxels reselect the points they wrote; Delete
					// clears the selection; a plain move shifts the selection by the brush's
					// displacement.
					if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate || ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Flip || ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Scale || ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Extrude)
					{
						this.SetSelection(this._selectedPointsEditing, true, false);
					}
					else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Delete)
					{
						this.ClearSelection();
					}
					else
					{
						this.MoveSelection(this._previousBrushPos - VoxelPersistance.BrushSourceBounds.BottomLeftFront);
					}
					selectionHandled = true;
					// Dropping the brush here ends the lifted state; the next drag of the
					// selection lifts it again.
					VoxelPersistance.Brush = null;
				}
				this.mouseDownWithAction = false;
				if (ReferenceManagerStart.Instance.selectableAdd.isSelected || ReferenceManagerStart.Instance.selectableSubtract.isSelected)
				{
					this._lastAffectedBlockWorldPosition = Vector3.zero;
				}
				// A click that only orbited the camera, with no drag, no UI action and nothing
				// handled above, deselects the shape.
				if (this._selectedPoints.Count > 0 && !selectionHandled && ReferenceManagerStart.Instance.selectableCamera.isSelected && ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraOrbit && !DesktopInputManager.Instance.isDragStarted && !ShapeManager.Instance.uiActionMade)
				{
					this.ClearSelection();
					DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("DeselectShape", 1f, null, 0f, null, null);
				}
				// Subtract and paint strokes showed the controls as a cursor outline, so they are
				// hidden once the stroke ends.
				if (ReferenceManagerStart.Instance.selectableSubtract.isSelected || ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected || ReferenceManagerStart.Instance.selectablePaint.isSelected || ReferenceManagerStart.Instance.selectableBoxPaint.isSelected)
				{
					ShapeManager.Instance.HideManipulationControls(false);
				}
				// Copies the stroke into Voxels. It has to come after AddChangeState, which read
				// the old Voxels.
				this.ApplyEditedChanges();
				if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.tutorial)
				{
					// Step 3 advances when any non-empty voxel exists for x 6–14 and y 17–23 at z
					// 38, or at z 39 for x outside 9–12.
					if (GameMaker.Instance.ActiveGame.tutorialStep == 3)
					{
						bool blockerFound = false;
						for (int x = 6; x < 15; x++)
						{
							for (int y = 17; y < 24; y++)
							{
								PicaVoxelPoint checkPosition = new PicaVoxelPoint(x, y, 38);
								Voxel? checkVoxel = this.voxelObject.GetVoxelAtArrayPosition(checkPosition, false);
								if (checkVoxel != null && checkVoxel.Value.data != 0)
								{
									blockerFound = true;
									break;
								}
								if (x < 9 || x > 12)
								{
									checkPosition = new PicaVoxelPoint(x, y, 39);
									checkVoxel = this.voxelObject.GetVoxelAtArrayPosition(checkPosition, false);
									if (checkVoxel != null && checkVoxel.Value.data != 0)
									{
										blockerFound = true;
										break;
									}
								}
							}
							if (blockerFound)
							{
								break;
							}
						}
						if (blockerFound)
						{
							GameMaker.Instance.ActiveGame.ProgressTutorial();
						}
					}
					// columnFilled becomes true when, for some x from 9 to 11, every y from 17 to
					// 23 at z 39 holds a non-empty voxel. Each x row stops at its first gap.
					bool columnFilled = false;
					for (int x = 9; x < 12; x++)
					{
						for (int y = 17; y < 24; y++)
						{
							PicaVoxelPoint columnPosition = new PicaVoxelPoint(x, y, 39);
							Voxel? columnVoxel = this.voxelObject.GetVoxelAtArrayPosition(columnPosition, false);
							if (columnVoxel == null)
							{
								break;
							}
							if (columnVoxel.Value.data == 0)
							{
								break;
							}
							if (y == 23)
							{
								columnFilled = true;
							}
						}
					}
					if (columnFilled)
					{
						// Progresses repeatedly until step 5 is reached, skipping intermediate
						// steps.
						while (GameMaker.Instance.ActiveGame.tutorialStep < 5)
						{
							GameMaker.Instance.ActiveGame.ProgressTutorial();
						}
					}
				}
			}
			if (mouse1Up && this.magnifyPreview != null)
			{
				UnityEngine.Object.Destroy(this.magnifyPreview);
			}
		}

		/// <summary>
		/// Makes OnCameraMove turn the wireframe on regardless of where the camera is.
		/// </summary>
		public void OverrideWireframe(bool forcedState)
		{
			this.wireframeForce = forcedState;
		}

		/// <summary>
		/// Switches every chunk of frame 0 to wireframe when the camera sits inside a solid voxel
		/// or the override is set, and back to normal otherwise. Nothing happens when the volume is
		/// inactive or the caller turns the check off.
		/// </summary>
		public void OnCameraMove(Vector3 newPos, bool doWireframeWhenInsideShapes)
		{
			if (!this.voxelObject.isActiveAndEnabled || !doWireframeWhenInsideShapes)
			{
				return;
			}
			bool enable = false;
			Voxel? voxelAtWorldPosition = this.voxelObject.GetVoxelAtWorldPosition(newPos);
			if (voxelAtWorldPosition == null)
			{
				enable = false;
			}
			else
			{
				enable = voxelAtWorldPosition.Value.Active;
			}
			if (this.wireframeForce)
			{
				enable = true;
			}
			if (this.voxelObject.Frames[0].GetChunks != null)
			{
				Chunk[,,] chunks = this.voxelObject.Frames[0].GetChunks;
				int lastX = chunks.GetUpperBound(0);
				int lastY = chunks.GetUpperBound(1);
				int lastZ = chunks.GetUpperBound(2);
				for (int i = chunks.GetLowerBound(0); i <= lastX; i++)
				{
					for (int j = chunks.GetLowerBound(1); j <= lastY; j++)
					{
						for (int k = chunks.GetLowerBound(2); k <= lastZ; k++)
						{
							chunks[i, j, k].SetWireframe(enable);
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills a selectedBlockSize cube that starts at pv and extends +X, +Y and −Z; block size 2
		/// at (4,4,10) covers x 4–5, y 4–5 and z 9–10. With paint selected, only existing solid
		/// cells are written. Each write grows _changedVoxelExtents, which must be non-null here.
		/// </summary>
		private void SetMultipleBlocks(PicaVoxelPoint pv)
		{
			if (pv == null || this.voxelObject == null)
			{
				Debug.LogWarning("SetMultipleBlocks with null pv " + pv?.ToString() + " or voxelObject " + this.voxelObject?.ToString());
				return;
			}
			for (int i = 0; i < this.selectedBlockSize; i++)
			{
				for (int j = 0; j < this.selectedBlockSize; j++)
				{
					for (int k = 0; k < this.selectedBlockSize; k++)
					{
						PicaVoxelPoint point = new PicaVoxelPoint(pv.X + k, pv.Y + j, pv.Z - i);
						if (!ReferenceManagerStart.Instance.selectablePaint.isSelected || this.voxelObject.GetCurrentFrame().IsVoxelAtArrayPosition(point))
						{
							this.voxelObject.SetVoxelAtArrayPosition(point, new Voxel
							{
								data = (ReferenceManagerStart.Instance.selectableSubtract.isSelected ? (byte)0 : ((byte)VoxelPersistance.GetSelectedColor()))
							}, true);
							if (point.X < this._changedVoxelExtents.BottomLeftFront.X)
							{
								this._changedVoxelExtents.BottomLeftFront.X = point.X;
							}
							if (point.Y < this._changedVoxelExtents.BottomLeftFront.Y)
							{
								this._changedVoxelExtents.BottomLeftFront.Y = point.Y;
							}
							if (point.Z < this._changedVoxelExtents.BottomLeftFront.Z)
							{
								this._changedVoxelExtents.BottomLeftFront.Z = point.Z;
							}
							if (point.X > this._changedVoxelExtents.TopRightBack.X)
							{
								this._changedVoxelExtents.TopRightBack.X = point.X;
							}
							if (point.Y > this._changedVoxelExtents.TopRightBack.Y)
							{
								this._changedVoxelExtents.TopRightBack.Y = point.Y;
							}
							if (point.Z > this._changedVoxelExtents.TopRightBack.Z)
							{
								this._changedVoxelExtents.TopRightBack.Z = point.Z;
							}
						}
					}
				}
			}
			GameMaker.Instance.ModifyDesign();
		}

		/// <summary>
		/// Lifts the selection into the brush. The capture volume is recreated at the size of
		/// BrushSourceBounds, and each selected voxel is copied to its offset from the bounds'
		/// minimum corner, then cleared in the edited volume. BrushSourceBounds must enclose every
		/// selected point.
		/// </summary>
		private void TakeSelectedVoxelsIntoBrush()
		{
			VoxelPersistance.BrushSize = VoxelPersistance.BrushSourceBounds.GetSize();
			ShapeCapture.Instance.volume.CreateNew(VoxelPersistance.BrushSize.X, VoxelPersistance.BrushSize.Y, VoxelPersistance.BrushSize.Z, false);
			foreach (PicaVoxelPoint point in this._selectedPoints)
			{
				Voxel? voxel = this.voxelObject.GetCurrentFrame().GetVoxelAtArrayPosition(point, false);
				ShapeCapture.Instance.volume.GetCurrentFrame().SetVoxelAtArrayPosition(new PicaVoxelPoint(point.X - VoxelPersistance.BrushSourceBounds.BottomLeftFront.X, point.Y - VoxelPersistance.BrushSourceBounds.BottomLeftFront.Y, point.Z - VoxelPersistance.BrushSourceBounds.BottomLeftFront.Z), new Voxel
				{
					data = ((!voxel.HasValue) ? (byte)0 : voxel.Value.data)
				}, true);
				this.voxelObject.SetVoxelAtArrayPosition(point, new Voxel
				{
					data = 0
				}, true);
			}
			this._previousBrushPos = VoxelPersistance.BrushSourceBounds.BottomLeftFront;
			// Brush is the array returned by the capture frame's Voxels. It is indexed x + X*(y +
			// Y*z) using BrushSize.
			VoxelPersistance.Brush = ShapeCapture.Instance.volume.GetCurrentFrame().Voxels;
		}

		/// <summary>
		/// Copies the whole brush back into the committed Voxels at BrushSourceBounds; skipped when
		/// there is no frame or no bounds.
		/// </summary>
		private void RestoreBrushVoxels()
		{
			if (this.voxelObject.GetCurrentFrame() == null || VoxelPersistance.BrushSourceBounds == null)
			{
				return;
			}
			PicaVoxel.Helper.CopyVoxelsInBox(ref VoxelPersistance.Brush, ref this.voxelObject.GetCurrentFrame().Voxels, new PicaVoxelBox(PicaVoxelPoint.zero, VoxelPersistance.BrushSourceBounds.TopRightBack - VoxelPersistance.BrushSourceBounds.BottomLeftFront), VoxelPersistance.BrushSourceBounds, VoxelPersistance.BrushSize, new PicaVoxelPoint(this.voxelObject.XSize, this.voxelObject.YSize, this.voxelObject.ZSize), true);
		}

		/// <summary>
		/// Erases the brush's last stamp by copying the committed Voxels over EditingVoxels in a
		/// box around _previousBrushPos. The box is padded by one chunk on each side and sized in X
		/// and Y by the scaled brush. Those chunks are then marked dirty. Editing is started first
		/// if it is not active.
		/// </summary>
		private void ClearBrushFromEditingVoxels()
		{
			if (this.voxelObject.GetCurrentFrame().EditingVoxels == null || !this.voxelObject.GetCurrentFrame().isEditingVoxels)
			{
				this.SetAllEditingVoxels();
			}
			PicaVoxelPoint scaledSize = new PicaVoxelPoint((int)((float)VoxelPersistance.BrushSize.X * VoxelPersistance.BrushScale.x), (int)((float)VoxelPersistance.BrushSize.Y * VoxelPersistance.BrushScale.y), VoxelPersistance.BrushSize.Z);
			PicaVoxel.Helper.CopyVoxelsInBox(ref this.voxelObject.GetCurrentFrame().Voxels, ref this.voxelObject.GetCurrentFrame().EditingVoxels, new PicaVoxelBox(this._previousBrushPos.X - this.voxelObject.XChunkSize, this._previousBrushPos.Y - this.voxelObject.YChunkSize, this._previousBrushPos.Z - this.voxelObject.ZChunkSize, this._previousBrushPos.X + scaledSize.X + this.voxelObject.XChunkSize, this._previousBrushPos.Y + scaledSize.Y + this.voxelObject.YChunkSize, this._previousBrushPos.Z + scaledSize.Z + this.voxelObject.ZChunkSize), new PicaVoxelBox(this._previousBrushPos.X - this.voxelObject.XChunkSize, this._previousBrushPos.Y - this.voxelObject.YChunkSize, this._previousBrushPos.Z - this.voxelObject.ZChunkSize, this._previousBrushPos.X + scaledSize.X + this.voxelObject.XChunkSize, this._previousBrushPos.Y + scaledSize.Y + this.voxelObject.YChunkSize, this._previousBrushPos.Z + scaledSize.Z + this.voxelObject.ZChunkSize), new PicaVoxelPoint(this.voxelObject.XSize, this.voxelObject.YSize, this.voxelObject.ZSize), new PicaVoxelPoint(this.voxelObject.XSize, this.voxelObject.YSize, this.voxelObject.ZSize), false);
			this.SetChunksInBoxDirty(new PicaVoxelBox(this._previousBrushPos.X - this.voxelObject.XChunkSize, this._previousBrushPos.Y - this.voxelObject.YChunkSize, this._previousBrushPos.Z - this.voxelObject.ZChunkSize, this._previousBrushPos.X + scaledSize.X + this.voxelObject.XChunkSize, this._previousBrushPos.Y + scaledSize.Y + this.voxelObject.YChunkSize, this._previousBrushPos.Z + scaledSize.Z + this.voxelObject.ZChunkSize));
		}

		/// <summary>
		/// Stamps the brush with its anchor at brushPos. The anchor offset is half the size when
		/// centred, size−1 for Right, Top or Back, and 0 otherwise, so a 5-wide brush centred at x
		/// 10 starts at x 8. Cells outside the volume are skipped. Only active brush voxels are
		/// written, so empty brush cells leave whatever is underneath.
		/// </summary>
		private void SetEditingVoxelsFromBrush(PicaVoxelPoint brushPos)
		{
			int x = brushPos.X - ((VoxelPersistance.BrushAnchorX == VoxelPersistance.AnchorX.Center) ? (VoxelPersistance.BrushSize.X / 2) : ((VoxelPersistance.BrushAnchorX == VoxelPersistance.AnchorX.Right) ? (VoxelPersistance.BrushSize.X - 1) : 0));
			int y = brushPos.Y - ((VoxelPersistance.BrushAnchorY == VoxelPersistance.AnchorY.Center) ? (VoxelPersistance.BrushSize.Y / 2) : ((VoxelPersistance.BrushAnchorY == VoxelPersistance.AnchorY.Top) ? (VoxelPersistance.BrushSize.Y - 1) : 0));
			int z = brushPos.Z - ((VoxelPersistance.BrushAnchorZ == VoxelPersistance.AnchorZ.Center) ? (VoxelPersistance.BrushSize.Z / 2) : ((VoxelPersistance.BrushAnchorZ == VoxelPersistance.AnchorZ.Back) ? (VoxelPersistance.BrushSize.Z - 1) : 0));
			this._previousBrushPos = new PicaVoxelPoint(x, y, z);
			for (int i = 0; i < VoxelPersistance.BrushSize.Z; i++)
			{
				for (int j = 0; j < VoxelPersistance.BrushSize.Y; j++)
				{
					for (int k = 0; k < VoxelPersistance.BrushSize.X; k++)
					{
						// Out-of-range cells still advance x, so the brush index stays aligned
						// with the target column.
						if (x < 0 || y < 0 || z < 0 || x >= this.voxelObject.XSize || y >= this.voxelObject.YSize || z >= this.voxelObject.ZSize)
						{
							x++;
						}
						else
						{
							if (VoxelPersistance.Brush[k + VoxelPersistance.BrushSize.X * (j + VoxelPersistance.BrushSize.Y * i)].Active)
							{
								Voxel voxel = VoxelPersistance.Brush[k + VoxelPersistance.BrushSize.X * (j + VoxelPersistance.BrushSize.Y * i)];
								this.voxelObject.SetVoxelAtArrayPosition(x, y, z, new Voxel
								{
									data = voxel.data
								});
							}
							x++;
						}
					}
					// The row and layer starts are recomputed from the anchor, the same way as
					// before the loop.
					x = brushPos.X - ((VoxelPersistance.BrushAnchorX == VoxelPersistance.AnchorX.Center) ? (VoxelPersistance.BrushSize.X / 2) : ((VoxelPersistance.BrushAnchorX == VoxelPersistance.AnchorX.Right) ? (VoxelPersistance.BrushSize.X - 1) : 0));
					y++;
				}
				y = brushPos.Y - ((VoxelPersistance.BrushAnchorY == VoxelPersistance.AnchorY.Center) ? (VoxelPersistance.BrushSize.Y / 2) : ((VoxelPersistance.BrushAnchorY == VoxelPersistance.AnchorY.Top) ? (VoxelPersistance.BrushSize.Y - 1) : 0));
				z++;
			}
			this.voxelObject.UpdateChunks(true);
		}

		/// <summary>
		/// Panning cancels an uncommitted stroke in the same way as pinching.
		/// </summary>
		public void OnPanAround()
		{
			this.OnPinchOccurred();
		}

		/// <summary>
		/// Cancels an uncommitted stroke when the view is pinched. Editing is switched off, chunks
		/// around the extents are rebuilt, and items added during the stroke are removed again in
		/// reverse order. No undo step is recorded.
		/// </summary>
		public void OnPinchOccurred()
		{
			if (this.voxelObject.GetCurrentFrame().EditingVoxels != null && this.voxelObject.GetCurrentFrame().isEditingVoxels)
			{
				this.voxelObject.GetCurrentFrame().isEditingVoxels = false;
				for (int i = this._changedVoxelExtents.BottomLeftFront.X - 1; i <= this._changedVoxelExtents.TopRightBack.X + 1; i++)
				{
					for (int j = this._changedVoxelExtents.BottomLeftFront.Y - 1; j <= this._changedVoxelExtents.TopRightBack.Y + 1; j++)
					{
						for (int k = this._changedVoxelExtents.BottomLeftFront.Z - 1; k <= this._changedVoxelExtents.TopRightBack.Z + 1; k++)
						{
							this.voxelObject.GetCurrentFrame().SetChunkAtVoxelPositionDirty(i, j, k, false);
						}
					}
				}
				if (this._itemChangesEditing.itemsAdded != null && this._itemChangesEditing.itemsAdded.Count > 0)
				{
					List<DataModel.Item> addedItems = Custom.Tool.IEnumerableExtension.ToList<DataModel.Item>(this._itemChangesEditing.itemsAdded);
					for (int l = addedItems.Count - 1; l >= 0; l--)
					{
						DataModel.Item item = addedItems[l];
						GameMaker.Instance.ActiveGame.RemoveItemAtPoint(MazeMaker.ToPicaVoxelPoint(item.itemPosition), true);
					}
					this._itemChangesEditing.itemsAdded = null;
				}
				this.voxelObject.UpdateChunks(false);
			}
		}

		/// <summary>
		/// Removes every solid voxel of one palette index as one brush delete. It selects them all
		/// with force, so the selection applies whatever tool is chosen, then lifts them into the
		/// brush, which clears them.
		/// </summary>
		public void DestroyBlocksOfColour(byte color)
		{
			this.SetAllEditingVoxels();
			this.SetSelection(this.SelectBlocksOfColour(color), true, true);
			this.TakeSelectedVoxelsIntoBrush();
			// The held brush keeps its source bounds so the stroke can be committed.
			PicaVoxelBox brushBounds = VoxelPersistance.BrushSourceBounds;
			this.ClearSelection();
			VoxelPersistance.BrushSourceBounds = brushBounds;
			this.voxelObject.GetCurrentFrame().UpdateAllChunks();
		}

		/// <summary>
		/// Scans the whole frame for active voxels whose data equals color.
		/// </summary>
		private HashSet<PicaVoxelPoint> SelectBlocksOfColour(byte color)
		{
			HashSet<PicaVoxelPoint> points = new HashSet<PicaVoxelPoint>();
			for (int i = 0; i < this.voxelObject.GetCurrentFrame().ZSize; i++)
			{
				for (int j = 0; j < this.voxelObject.GetCurrentFrame().YSize; j++)
				{
					for (int k = 0; k < this.voxelObject.GetCurrentFrame().XSize; k++)
					{
						PicaVoxelPoint point = new PicaVoxelPoint(k, j, i);
						Voxel? voxel = this.voxelObject.GetVoxelAtArrayPosition(point, false);
						if (voxel != null && voxel.Value.Active && voxel.Value.data == color)
						{
							points.Add(point);
						}
					}
				}
			}
			return points;
		}

		/// <summary>
		/// Rotates the lifted brush about one axis during a drag, first flipping the axis to
		/// non-negative. On the first call the selection is lifted and the rotation centre set to
		/// the middle of the bounds. The signed angle between the pointer offsets from that centre
		/// accumulates in BrushRotation. It is truncated towards zero in 5-degree steps: 12.7
		/// becomes 10 and -7 becomes -5.
		/// </summary>
		public void RotateShape(Vector3 currentMousePos, Vector3 previousMousePos, Vector3 axis)
		{
			if (axis.x < 0f || axis.y < 0f || axis.z < 0f)
			{
				axis = Vector3.Scale(axis, -Vector3.one);
			}
			Vector3 boundsMin = this.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(VoxelPersistance.BrushSourceBounds.BottomLeftFront);
			Vector3 boundsMax = this.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(VoxelPersistance.BrushSourceBounds.TopRightBack);
			if (VoxelPersistance.Brush == null)
			{
				this.TakeSelectedVoxelsIntoBrush();
				VoxelPersistance.BrushRotationCentre = new Vector3(0.5f * (boundsMax.x + boundsMin.x), 0.5f * (boundsMax.y + boundsMin.y), 0.5f * (boundsMax.z + boundsMin.z));
			}
			this.ClearBrushFromEditingVoxels();
			Vector3 currentOffset = currentMousePos - VoxelPersistance.BrushRotationCentre;
			Vector3 previousOffset = previousMousePos - VoxelPersistance.BrushRotationCentre;
			// Vector3.Angle is unsigned. The sign comes from which side, relative to the cross
			// product of the previous offset and the axis, the current offset lies on.
			float angle = Vector3.Angle(previousOffset, currentOffset);
			Vector3 cross = Vector3.Cross(previousOffset, axis);
			if (Vector3.Dot(currentOffset, cross) < 0f)
			{
				angle = -angle;
			}
			VoxelPersistance.BrushRotation += angle * axis;
			VoxelPersistance.BrushRotationQuantised = new Vector3((float)((int)(VoxelPersistance.BrushRotation.x / 5f) * 5), (float)((int)(VoxelPersistance.BrushRotation.y / 5f) * 5), (float)((int)(VoxelPersistance.BrushRotation.z / 5f) * 5));
			// Only the quantised angle on the first non-zero axis component is applied.
			float angleOnAxis = (axis.x != 0f) ? VoxelPersistance.BrushRotationQuantised.x : ((axis.y != 0f) ? VoxelPersistance.BrushRotationQuantised.y : VoxelPersistance.BrushRotationQuantised.z);
			Quaternion rotation = Quaternion.AngleAxis(angleOnAxis, axis);
			VoxelPersistance.BrushTransformObject.transform.rotation = Quaternion.AngleAxis(-angleOnAxis, axis);
			// Two corners of the brush rectangle, once rotated, give the reach of the rotated
			// shape. For the y axis the second corner is taken on the opposite x side.
			Vector3 cornerA = new Vector3(0.5f * (float)VoxelPersistance.BrushSize.X, -0.5f * (float)VoxelPersistance.BrushSize.Y, 0f);
			Vector3 cornerB = new Vector3(0.5f * (float)VoxelPersistance.BrushSize.X, 0.5f * (float)VoxelPersistance.BrushSize.Y, 0f);
			if (axis == new Vector3(0f, 1f, 0f) || axis == new Vector3(0f, -1f, 0f))
			{
				cornerB = new Vector3(-0.5f * (float)VoxelPersistance.BrushSize.X, -0.5f * (float)VoxelPersistance.BrushSize.Y, 0f);
			}
			Vector3 rotatedA = rotation * cornerA;
			Vector3 rotatedB = rotation * cornerB;
			// Half extents are rounded up to whole cells and offset by half a cell, so samples
			// land on cell centres. A 4-wide brush whose corner rotates to x 2.83 uses offsets
			// from −2.5 to 2.5, six samples.
			float halfX = Mathf.Ceil(Mathf.Max(0.5f * (float)VoxelPersistance.BrushSize.X, Mathf.Max(Mathf.Abs(rotatedA.x), Mathf.Abs(rotatedB.x)))) - 0.5f;
			float halfY = Mathf.Ceil(Mathf.Max(0.5f * (float)VoxelPersistance.BrushSize.Y, Mathf.Max(Mathf.Abs(rotatedA.y), Mathf.Abs(rotatedB.y)))) - 0.5f;
			float halfZ = Mathf.Ceil(Mathf.Max(0.5f * (float)VoxelPersistance.BrushSize.Z, Mathf.Max(Mathf.Abs(rotatedA.z), Mathf.Abs(rotatedB.z)))) - 0.5f;
			bool changed = false;
			this._selectedPointsEditing.Clear();
			// Inverse mapping: each target sample is rotated back into the brush to find its
			// source cell, so each target gets at most one value. Only active source voxels are
			// written, and those cells become _selectedPointsEditing for reselection at mouse-up.
			for (float offsetZ = -halfZ; offsetZ <= halfZ; offsetZ += 1f)
			{
				for (float offsetY = -halfY; offsetY <= halfY; offsetY += 1f)
				{
					for (float offsetX = -halfX; offsetX <= halfX; offsetX += 1f)
					{
						Vector3 worldLocation = new Vector3(VoxelPersistance.BrushRotationCentre.x + offsetX, VoxelPersistance.BrushRotationCentre.y + offsetY, VoxelPersistance.BrushRotationCentre.z + offsetZ);
						Vector3 localOffset = new Vector3(offsetX, offsetY, offsetZ);
						Vector3 sourceWorld = VoxelPersistance.BrushRotationCentre + rotation * localOffset;
						PicaVoxelPoint targetPosition = this.voxelObject.GetVoxelArrayPosition(worldLocation);
						PicaVoxelPoint sourcePosition = this.voxelObject.GetVoxelArrayPosition(sourceWorld);
						PicaVoxelPoint brushOffset = sourcePosition - VoxelPersistance.BrushSourceBounds.BottomLeftFront;
						if (brushOffset.X >= 0 && brushOffset.X < VoxelPersistance.BrushSize.X && brushOffset.Y >= 0 && brushOffset.Y < VoxelPersistance.BrushSize.Y && brushOffset.Z >= 0 && brushOffset.Z < VoxelPersistance.BrushSize.Z && VoxelPersistance.Brush[brushOffset.X + VoxelPersistance.BrushSize.X * (brushOffset.Y + VoxelPersistance.BrushSize.Y * brushOffset.Z)].Active)
						{
							Voxel? targetVoxel = this.voxelObject.GetVoxelAtArrayPosition(targetPosition, true);
							if (targetVoxel == null || targetVoxel.Value.data != VoxelPersistance.Brush[brushOffset.X + VoxelPersistance.BrushSize.X * (brushOffset.Y + VoxelPersistance.BrushSize.Y * brushOffset.Z)].data)
							{
								changed = true;
								this.voxelObject.SetVoxelAtArrayPosition(targetPosition, new Voxel
								{
									data = VoxelPersistance.Brush[brushOffset.X + VoxelPersistance.BrushSize.X * (brushOffset.Y + VoxelPersistance.BrushSize.Y * brushOffset.Z)].data
								}, true);
							}
							this._selectedPointsEditing.Add(targetPosition);
						}
					}
				}
			}
			ShapeManager.Instance.CreateVoxelManipulationControls(boundsMin, boundsMax, VoxelPersistance.BrushRotationQuantised, true);
			GameMaker.Instance.ModifyDesign();
			if (changed)
			{
				float playerVolume = 1f;
				float playerPitch = 1f;
				DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("EditorTickRotate", playerVolume, new float?(playerPitch), 0f, null, null);
			}
		}

		/// <summary>
		/// Scaling limited to z: only the z of both pointer positions is passed on.
		/// </summary>
		public void ExtrudeShape(Vector3 currentMousePos, Vector3 previousMousePos)
		{
			this.ScaleShape(new Vector3(0f, 0f, currentMousePos.z), new Vector3(0f, 0f, previousMousePos.z));
		}

		/// <summary>
		/// Resamples the lifted brush into a scaled box by nearest-cell lookup. Pointer movement
		/// divided by the bounds' world size accumulates in BrushScale, clamped so each axis keeps
		/// at least one cell. The box stays anchored at the minimum X or Y side when the controls'
		/// direction there is positive, otherwise at the maximum side, and always at the maximum Z.
		/// </summary>
		public void ScaleShape(Vector3 currentMousePos, Vector3 previousMousePos)
		{
			Vector3 boundsMin = this.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(VoxelPersistance.BrushSourceBounds.BottomLeftFront);
			Vector3 boundsMax = this.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(VoxelPersistance.BrushSourceBounds.TopRightBack);
			Vector3 boundsMaxOuter = this.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(VoxelPersistance.BrushSourceBounds.TopRightBack + PicaVoxelPoint.one);
			if (VoxelPersistance.Brush == null)
			{
				this.TakeSelectedVoxelsIntoBrush();
			}
			this.ClearBrushFromEditingVoxels();
			Vector3 boundsSize = boundsMaxOuter - boundsMin;
			Vector3 delta = currentMousePos - previousMousePos;
			Vector3 direction = ShapeManager.Instance.selectionControlsRightNormalised + ShapeManager.Instance.selectionControlsUpNormalised;
			// Proportional scaling turns the larger of the x and y movements into the same change
			// on all axes.
			if (ShapeManager.Instance.GetOptionScaleProportional())
			{
				direction += ShapeManager.Instance.selectionControlsForwardNormalised;
				if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
				{
					delta = Vector3.one * delta.x * direction.x;
				}
				else
				{
					delta = Vector3.one * delta.y * direction.y;
				}
			}
			else
			{
				delta.Scale(direction);
			}
			VoxelPersistance.BrushScale += new Vector3(delta.x / boundsSize.x, delta.y / boundsSize.y, delta.z / boundsSize.z);
			// The lower clamp is one cell per axis: a 4-cell axis cannot scale below 0.25.
			VoxelPersistance.BrushScale = Vector3.Max(VoxelPersistance.BrushScale, new Vector3(1f / (float)VoxelPersistance.BrushSize.X, 1f / (float)VoxelPersistance.BrushSize.Y, 1f / (float)VoxelPersistance.BrushSize.Z));
			// Scaled cell counts truncate: 4 cells at scale 1.6 give 6.4, so 6.
			PicaVoxelPoint scaledSize = new PicaVoxelPoint((int)((float)VoxelPersistance.BrushSize.X * VoxelPersistance.BrushScale.x), (int)((float)VoxelPersistance.BrushSize.Y * VoxelPersistance.BrushScale.y), (int)((float)VoxelPersistance.BrushSize.Z * VoxelPersistance.BrushScale.z));
			Vector3 inverseScale = new Vector3((float)VoxelPersistance.BrushSize.X / (float)scaledSize.X, (float)VoxelPersistance.BrushSize.Y / (float)scaledSize.Y, (float)VoxelPersistance.BrushSize.Z / (float)scaledSize.Z);
			Vector3 origin = new Vector3((direction.x > 0f) ? boundsMin.x : boundsMax.x, (direction.y > 0f) ? boundsMin.y : boundsMax.y, boundsMax.z);
			this._selectedPointsEditing.Clear();
			for (int i = 0; i < scaledSize.Z; i++)
			{
				int z = VoxelPersistance.BrushSourceBounds.TopRightBack.Z - i;
				for (int j = 0; j < scaledSize.Y; j++)
				{
					int y = (direction.y > 0f) ? (VoxelPersistance.BrushSourceBounds.BottomLeftFront.Y + j) : (VoxelPersistance.BrushSourceBounds.TopRightBack.Y - j);
					for (int k = 0; k < scaledSize.X; k++)
					{
						int x = (direction.x > 0f) ? (VoxelPersistance.BrushSourceBounds.BottomLeftFront.X + k) : (VoxelPersistance.BrushSourceBounds.TopRightBack.X - k);
						Vector3 localPosition = this.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(x, y, z);
						localPosition -= origin;
						localPosition.Scale(inverseScale);
						// Each target cell maps back to a source brush cell by its distance from
						// the anchor divided by the scale. An out-of-range or inactive source
						// leaves the target untouched.
						int sourceX = ((direction.x > 0f) ? 0 : (VoxelPersistance.BrushSize.X - 1)) + (int)((float)VoxelPersistance.BrushSize.X * localPosition.x / boundsSize.x);
						int sourceY = ((direction.y > 0f) ? 0 : (VoxelPersistance.BrushSize.Y - 1)) + (int)((float)VoxelPersistance.BrushSize.Y * localPosition.y / boundsSize.y);
						int sourceZ = VoxelPersistance.BrushSize.Z - 1 + (int)((float)VoxelPersistance.BrushSize.Z * localPosition.z / boundsSize.z);
						if (sourceX >= 0 && sourceX < VoxelPersistance.BrushSize.X && sourceY >= 0 && sourceY < VoxelPersistance.BrushSize.Y && sourceZ >= 0 && sourceZ < VoxelPersistance.BrushSize.Z && VoxelPersistance.Brush[sourceX + VoxelPersistance.BrushSize.X * (sourceY + VoxelPersistance.BrushSize.Y * sourceZ)].Active)
						{
							this.voxelObject.SetVoxelAtArrayPosition(x, y, z, new Voxel
							{
								data = VoxelPersistance.Brush[sourceX + VoxelPersistance.BrushSize.X * (sourceY + VoxelPersistance.BrushSize.Y * sourceZ)].data
							});
							this._selectedPointsEditing.Add(new PicaVoxelPoint(x, y, z));
						}
					}
				}
			}
			int growX = (int)((float)VoxelPersistance.BrushSize.X * VoxelPersistance.BrushScale.x) - VoxelPersistance.BrushSize.X;
			int growY = (int)((float)VoxelPersistance.BrushSize.Y * VoxelPersistance.BrushScale.y) - VoxelPersistance.BrushSize.Y;
			int growZ = (int)((float)VoxelPersistance.BrushSize.Z * VoxelPersistance.BrushScale.z) - VoxelPersistance.BrushSize.Z;
			// The brush position moves back by the growth on sides anchored at the maximum, so the
			// controls and the later extents cover the enlarged box.
			this._previousBrushPos = VoxelPersistance.BrushSourceBounds.BottomLeftFront - new PicaVoxelPoint((direction.x > 0f) ? 0 : growX, (direction.y > 0f) ? 0 : growY, growZ);
			boundsMin = this.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(this._previousBrushPos);
			boundsMax = this.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(VoxelPersistance.BrushSourceBounds.TopRightBack + new PicaVoxelPoint((direction.x > 0f) ? growX : 0, (direction.y > 0f) ? growY : 0, 0));
			ShapeManager.Instance.CreateVoxelManipulationControls(boundsMin, boundsMax, VoxelPersistance.BrushRotationQuantised, true);
			GameMaker.Instance.ModifyDesign();
			float playerVolume = 1f;
			float playerPitch = 1f;
			DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("EditorTickScale", playerVolume, new float?(playerPitch), 0f, null, null);
		}

		/// <summary>
		/// Moves the lifted brush along z by whole cells. Pointer movement accumulates in
		/// BrushDragOffset; the integer part of its z is used up as steps and the fraction is kept,
		/// so 1.7 moves one cell and keeps 0.7.
		/// </summary>
		public void RaiseShape(Vector3 currentMousePos, Vector3 previousMousePos)
		{
			if (VoxelPersistance.Brush == null)
			{
				this.TakeSelectedVoxelsIntoBrush();
			}
			this.ClearBrushFromEditingVoxels();
			VoxelPersistance.BrushDragOffset += currentMousePos - previousMousePos;
			int raiseSteps = (int)VoxelPersistance.BrushDragOffset.z;
			VoxelPersistance.BrushDragOffset.z -= (float)raiseSteps;
			PicaVoxelPoint brushPos = this._previousBrushPos + new PicaVoxelPoint((int)(0.5f * (float)VoxelPersistance.BrushSize.X), (int)(0.5f * (float)VoxelPersistance.BrushSize.Y), VoxelPersistance.BrushSize.Z - 1 + raiseSteps);
			this.SetEditingVoxelsFromBrush(brushPos);
			PicaVoxelBox brushExtents = new PicaVoxelBox(this._previousBrushPos, this._previousBrushPos + VoxelPersistance.BrushSourceBounds.GetSizeMinusOne());
			ShapeManager.Instance.CreateVoxelManipulationControls(brushExtents, VoxelPersistance.BrushRotationQuantised, true);
			GameMaker.Instance.ModifyDesign();
		}

		/// <summary>
		/// Restamps the brush using ZSize − 1 minus the source bounds' maximum z as the step count,
		/// with the same position formula as RaiseShape.
		/// </summary>
		public void ResetRaise()
		{
			if (VoxelPersistance.Brush == null)
			{
				this.TakeSelectedVoxelsIntoBrush();
			}
			this.ClearBrushFromEditingVoxels();
			int raiseSteps = this.voxelObject.ZSize - 1 - VoxelPersistance.BrushSourceBounds.TopRightBack.Z;
			PicaVoxelPoint brushPos = this._previousBrushPos + new PicaVoxelPoint((int)(0.5f * (float)VoxelPersistance.BrushSize.X), (int)(0.5f * (float)VoxelPersistance.BrushSize.Y), VoxelPersistance.BrushSize.Z - 1 + raiseSteps);
			this.SetEditingVoxelsFromBrush(brushPos);
			GameMaker.Instance.ModifyDesign();
		}

		/// <summary>
		/// Mirrors the selection in place. The camera's forward is flattened onto XY. If it lies
		/// within about 45 degrees of the Y axis (|dot with right| ≤ 0.707), the shape is mirrored
		/// in X; otherwise in Y. A camera looking along +Y gives dot 0 and an X mirror.
		/// </summary>
		public void FlipShape()
		{
			this.SetAllEditingVoxels();
			Vector3 viewDirection = new Vector3(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward.x, ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward.y, 0f);
			viewDirection.Normalize();
			float dot = Vector3.Dot(viewDirection, Vector3.right);
			bool flipHorizontal = dot <= 0.707f && dot >= -0.707f;
			this.TakeSelectedVoxelsIntoBrush();
			this._selectedPointsEditing.Clear();
			for (int i = 0; i < VoxelPersistance.BrushSize.Z; i++)
			{
				int z = VoxelPersistance.BrushSourceBounds.BottomLeftFront.Z + i;
				for (int j = 0; j < VoxelPersistance.BrushSize.Y; j++)
				{
					int y = VoxelPersistance.BrushSourceBounds.BottomLeftFront.Y + j;
					for (int k = 0; k < VoxelPersistance.BrushSize.X; k++)
					{
						int x = VoxelPersistance.BrushSourceBounds.BottomLeftFront.X + k;
						// Every cell where the brush or its mirror is active receives the mirrored
						// value, so cells whose mirror is empty are cleared.
						if (VoxelPersistance.Brush[k + VoxelPersistance.BrushSize.X * (j + VoxelPersistance.BrushSize.Y * i)].Active || (flipHorizontal && VoxelPersistance.Brush[VoxelPersistance.BrushSize.X - k - 1 + VoxelPersistance.BrushSize.X * (j + VoxelPersistance.BrushSize.Y * i)].Active) || (!flipHorizontal && VoxelPersistance.Brush[k + VoxelPersistance.BrushSize.X * (VoxelPersistance.BrushSize.Y - j - 1 + VoxelPersistance.BrushSize.Y * i)].Active))
						{
							if (flipHorizontal)
							{
								this.voxelObject.SetVoxelAtArrayPosition(x, y, z, new Voxel
								{
									data = VoxelPersistance.Brush[VoxelPersistance.BrushSize.X - k - 1 + VoxelPersistance.BrushSize.X * (j + VoxelPersistance.BrushSize.Y * i)].data
								});
							}
							else
							{
								this.voxelObject.SetVoxelAtArrayPosition(x, y, z, new Voxel
								{
									data = VoxelPersistance.Brush[k + VoxelPersistance.BrushSize.X * (VoxelPersistance.BrushSize.Y - j - 1 + VoxelPersistance.BrushSize.Y * i)].data
								});
							}
							PicaVoxelPoint point = new PicaVoxelPoint(x, y, z);
							// Only cells that end up solid are kept for reselection at mouse-up.
							Voxel voxel = this.voxelObject.GetVoxelAtArrayPosition(point, true).Value;
							if (voxel.Active)
							{
								this._selectedPointsEditing.Add(point);
							}
						}
					}
				}
			}
			GameMaker.Instance.ModifyDesign();
			DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("FlipShape", 1f, null, 0f, null, null);
		}

		/// <summary>
		/// Snaps a cell to the block-size grid; block size 1 returns a copy unchanged. Z is snapped
		/// from the far end of the volume.
		/// </summary>
		private PicaVoxelPoint RoundByBlockSize(PicaVoxelPoint point, Vector3 viewDirection)
		{
			PicaVoxelPoint rounded = new PicaVoxelPoint(point);
			if (this.selectedBlockSize > 1)
			{
				rounded.X = this.RoundToNearestMultiple((float)rounded.X, this.selectedBlockSize, this.voxelObject.XSize, false);
				rounded.Y = this.RoundToNearestMultiple((float)rounded.Y, this.selectedBlockSize, this.voxelObject.YSize, false);
				rounded.Z = this.RoundToNearestMultiple((float)rounded.Z, this.selectedBlockSize, this.voxelObject.ZSize, true);
			}
			return rounded;
		}

		/// <summary>
		/// Truncates to a multiple at or below the value: 7 with multiple 3 gives 6. With zLevel
		/// the grid counts down from max − 1. For max 40, value 35 and multiple 3: (39−35)/3 =
		/// 1.33, truncated to 1, times 3 is 3, and 39 − 3 = 36.
		/// </summary>
		public int RoundToNearestMultiple(float numberToRound, int multipleOf, int max, bool zLevel = false)
		{
			int result = (zLevel ? ((int)(((float)max - 1f - numberToRound) / (float)multipleOf)) : ((int)(numberToRound / (float)multipleOf))) * multipleOf;
			if (zLevel)
			{
				result = max - 1 - result;
			}
			return result;
		}

		/// <summary>
		/// Copies the selection into a new frame sized to the selection bounds, with every voxel
		/// first set empty, and passes it to World.AddShape as a coroutine. The edited volume is
		/// not changed.
		/// </summary>
		public void DuplicateShape()
		{
			PicaVoxelPoint size = VoxelPersistance.BrushSourceBounds.GetSize();
			Frame frame = UnityEngine.Object.Instantiate<GameObject>(this.voxelObject.FramePrefab, Vector3.zero, Quaternion.identity).GetComponent<Frame>();
			frame.XSize = size.X;
			frame.YSize = size.Y;
			frame.ZSize = size.Z;
			frame.Voxels = new Voxel[frame.XSize * frame.YSize * frame.ZSize];
			for (int i = 0; i < frame.Voxels.Length; i++)
			{
				frame.Voxels[i].data = 0;
			}
			foreach (PicaVoxelPoint point in this._selectedPoints)
			{
				Voxel? voxel = this.voxelObject.GetCurrentFrame().GetVoxelAtArrayPosition(point, false);
				frame.SetVoxelAtArrayPosition(new PicaVoxelPoint(point.X - VoxelPersistance.BrushSourceBounds.BottomLeftFront.X, point.Y - VoxelPersistance.BrushSourceBounds.BottomLeftFront.Y, point.Z - VoxelPersistance.BrushSourceBounds.BottomLeftFront.Z), new Voxel
				{
					data = ((!voxel.HasValue) ? (byte)0 : voxel.Value.data)
				}, true);
			}
			base.StartCoroutine(this.world.AddShape(frame));
			GameMaker.Instance.ModifyDesign();
			DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("CopyShape", 1f, null, 0f, null, null);
		}

		/// <summary>
		/// Copies the selection into the shared capture volume at offsets from the bounds' minimum
		/// corner, then opens the capture flow for a voxel design.
		/// </summary>
		public void CaptureShape()
		{
			PicaVoxelPoint size = VoxelPersistance.BrushSourceBounds.GetSize();
			ShapeCapture.Instance.volume.CreateNew(size.X, size.Y, size.Z, false);
			foreach (PicaVoxelPoint point in this._selectedPoints)
			{
				Voxel? voxel = this.voxelObject.GetCurrentFrame().GetVoxelAtArrayPosition(point, false);
				ShapeCapture.Instance.volume.GetCurrentFrame().SetVoxelAtArrayPosition(new PicaVoxelPoint(point.X - VoxelPersistance.BrushSourceBounds.BottomLeftFront.X, point.Y - VoxelPersistance.BrushSourceBounds.BottomLeftFront.Y, point.Z - VoxelPersistance.BrushSourceBounds.BottomLeftFront.Z), new Voxel
				{
					data = ((!voxel.HasValue) ? (byte)0 : voxel.Value.data)
				}, true);
			}
			ShapeCapture.Instance.OpenCaptureProcess(EnuDesignType.Voxel, null);
		}

		/// <summary>
		/// Lifts the selection into the brush, which clears it from the volume. The delete is
		/// committed on the next release, where the Delete action clears the selection.
		/// </summary>
		public void DeleteShape()
		{
			this.SetAllEditingVoxels();
			this.TakeSelectedVoxelsIntoBrush();
			GameMaker.Instance.ModifyDesign();
			DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("DeleteShape", 1f, null, 0f, null, null);
		}

		/// <summary>
		/// Breadth-first flood fill over the six face neighbours of origArrayPos, collecting active
		/// cells. With sameColour set, a cell must also have the same data as the origin. The
		/// origin is always included. bounds receives the min/max box of the result when getBounds
		/// is set, and null otherwise.
		/// </summary>
		private HashSet<PicaVoxelPoint> GetConnectedPoints(PicaVoxelPoint origArrayPos, bool getBounds, out PicaVoxelBox bounds, bool sameColour)
		{
			Voxel? originVoxel = this.voxelObject.GetCurrentFrame().GetVoxelAtArrayPosition(origArrayPos, false);
			bounds = null;
			PicaVoxelPoint min = new PicaVoxelPoint(999, 999, 999);
			PicaVoxelPoint max = new PicaVoxelPoint(0, 0, 0);
			HashSet<PicaVoxelPoint> connected = new HashSet<PicaVoxelPoint>();
			HashSet<PicaVoxelPoint> frontier = new HashSet<PicaVoxelPoint>();
			frontier.Add(origArrayPos);
			connected.Add(origArrayPos);
			// Cells that hold an item stop the fill only when a game is active and the camera tool
			// is selected.
			bool ignoreItems = GameMaker.Instance.ActiveGame == null || !ReferenceManagerStart.Instance.selectableCamera.isSelected;
			for (;;)
			{
				HashSet<PicaVoxelPoint> next = new HashSet<PicaVoxelPoint>();
				foreach (PicaVoxelPoint point in frontier)
				{
					PicaVoxelPoint rightPoint = new PicaVoxelPoint(point.X + 1, point.Y, point.Z);
					Voxel? rightVoxel = this.voxelObject.GetCurrentFrame().GetVoxelAtArrayPosition(rightPoint, false);
					if (!connected.Contains(rightPoint) && !next.Contains(rightPoint) && rightVoxel != null && rightVoxel.Value.Active && (!sameColour || rightVoxel.Value.data == originVoxel.Value.data) && (ignoreItems || !GameMaker.Instance.ActiveGame.ItemExistsAtPoint(rightPoint)))
					{
						next.Add(rightPoint);
					}
					PicaVoxelPoint leftPoint = new PicaVoxelPoint(point.X - 1, point.Y, point.Z);
					Voxel? leftVoxel = this.voxelObject.GetCurrentFrame().GetVoxelAtArrayPosition(leftPoint, false);
					if (!connected.Contains(leftPoint) && !next.Contains(leftPoint) && leftVoxel != null && leftVoxel.Value.Active && (!sameColour || leftVoxel.Value.data == originVoxel.Value.data) && (ignoreItems || !GameMaker.Instance.ActiveGame.ItemExistsAtPoint(leftPoint)))
					{
						next.Add(leftPoint);
					}
					PicaVoxelPoint upPoint = new PicaVoxelPoint(point.X, point.Y + 1, point.Z);
					Voxel? upVoxel = this.voxelObject.GetCurrentFrame().GetVoxelAtArrayPosition(upPoint, false);
					if (!connected.Contains(upPoint) && !next.Contains(upPoint) && upVoxel != null && upVoxel.Value.Active && (!sameColour || upVoxel.Value.data == originVoxel.Value.data) && (ignoreItems || !GameMaker.Instance.ActiveGame.ItemExistsAtPoint(upPoint)))
					{
						next.Add(upPoint);
					}
					PicaVoxelPoint downPoint = new PicaVoxelPoint(point.X, point.Y - 1, point.Z);
					Voxel? downVoxel = this.voxelObject.GetCurrentFrame().GetVoxelAtArrayPosition(downPoint, false);
					if (!connected.Contains(downPoint) && !next.Contains(downPoint) && downVoxel != null && downVoxel.Value.Active && (!sameColour || downVoxel.Value.data == originVoxel.Value.data) && (ignoreItems || !GameMaker.Instance.ActiveGame.ItemExistsAtPoint(downPoint)))
					{
						next.Add(downPoint);
					}
					PicaVoxelPoint backPoint = new PicaVoxelPoint(point.X, point.Y, point.Z + 1);
					Voxel? backVoxel = this.voxelObject.GetCurrentFrame().GetVoxelAtArrayPosition(backPoint, false);
					if (!connected.Contains(backPoint) && !next.Contains(backPoint) && backVoxel != null && backVoxel.Value.Active && (!sameColour || backVoxel.Value.data == originVoxel.Value.data) && (ignoreItems || !GameMaker.Instance.ActiveGame.ItemExistsAtPoint(backPoint)))
					{
						next.Add(backPoint);
					}
					PicaVoxelPoint frontPoint = new PicaVoxelPoint(point.X, point.Y, point.Z - 1);
					Voxel? frontVoxel = this.voxelObject.GetCurrentFrame().GetVoxelAtArrayPosition(frontPoint, false);
					if (!connected.Contains(frontPoint) && !next.Contains(frontPoint) && frontVoxel != null && frontVoxel.Value.Active && (!sameColour || frontVoxel.Value.data == originVoxel.Value.data) && (ignoreItems || !GameMaker.Instance.ActiveGame.ItemExistsAtPoint(frontPoint)))
					{
						next.Add(frontPoint);
					}
				}
				// The fill ends when a round finds no new cell. Each round expands only from the
				// cells found in the round before.
				if (next.Count == 0)
				{
					break;
				}
				connected.UnionWith(next);
				frontier.Clear();
				frontier.UnionWith(next);
			}
			if (getBounds)
			{
				foreach (PicaVoxelPoint point in connected)
				{
					if (point.X < min.X)
					{
						min.X = point.X;
					}
					if (point.X > max.X)
					{
						max.X = point.X;
					}
					if (point.Y < min.Y)
					{
						min.Y = point.Y;
					}
					if (point.Y > max.Y)
					{
						max.Y = point.Y;
					}
					if (point.Z < min.Z)
					{
						min.Z = point.Z;
					}
					if (point.Z > max.Z)
					{
						max.Z = point.Z;
					}
				}
				bounds = new PicaVoxelBox(min, max);
			}
			return connected;
		}

		/// <summary>
		/// Empties both histories and shields the undo and redo buttons.
		/// </summary>
		public void ResetUndoStates()
		{
			this._undoBoxes.Clear();
			this._redoBoxes.Clear();
			if (VoxelPanelManager.Instance != null)
			{
				VoxelPanelManager.Instance.undoButtonShield.SetActive(true);
				VoxelPanelManager.Instance.redoButtonShield.SetActive(true);
			}
		}

		public void ClearRedo()
		{
			this._redoBoxes.Clear();
		}

		/// <summary>
		/// Records one history step. With a source box, the voxels inside it are copied out of
		/// sourceVoxels into a compact array of the box's size, together with the selection box and
		/// points and, if a palette slot was recycled since the last step, the palette. Non-empty
		/// item lists are kept. A step with nothing in it is dropped; otherwise it goes on the undo
		/// or redo list and both palette flags are reset.
		/// </summary>
		public void AddChangeState(bool undo, Voxel[] sourceVoxels, PicaVoxelBox sourceBox, PicaVoxelPoint sourceSize, PicaVoxelBox selectionBox = null, HashSet<PicaVoxelPoint> selectionPoints = null, List<DataModel.Item> add = null, List<DataModel.Item> remove = null)
		{
			bool hasChanges = false;
			ModifyTerrain.EditedBox editedBox = new ModifyTerrain.EditedBox();
			if (sourceBox != null && this.voxelObject.GetCurrentFrame() != null)
			{
				PicaVoxelPoint size = sourceBox.GetSize();
				// The target box starts at the origin, so the copy fills editedBox.voxels from its
				// first element.
				PicaVoxelBox targetBox = new PicaVoxelBox(new PicaVoxelPoint(Vector3.zero), size);
				editedBox.sourceBox = new PicaVoxelBox(sourceBox);
				editedBox.voxels = new Voxel[size.X * size.Y * size.Z];
				if (selectionBox != null)
				{
					editedBox.selectionBox = new PicaVoxelBox(selectionBox);
					if (selectionPoints == null)
					{
						// Without explicit points, the current selection is copied, so later
						// selection changes do not alter the step.
						editedBox.selectionPoints = new HashSet<PicaVoxelPoint>(this._selectedPoints);
					}
					else
					{
						editedBox.selectionPoints = selectionPoints;
					}
				}
				// A palette slot was reused since the last step, so the whole palette from before
				// the reuse is stored. Undo can then bring back the old colours.
				if (this._paletteChanged)
				{
					if (this._paletteBeforeChange != null)
					{
						editedBox.paletteColours = this._paletteBeforeChange.paletteColours;
						editedBox.paletteMetallic = this._paletteBeforeChange.paletteMetallic;
						editedBox.paletteSmoothness = this._paletteBeforeChange.paletteSmoothness;
					}
					else
					{
						editedBox.FillPaletteArrays();
					}
				}
				PicaVoxel.Helper.CopyVoxelsInBox(ref sourceVoxels, ref editedBox.voxels, sourceBox, targetBox, sourceSize, new PicaVoxelPoint(size.X, size.Y, size.Z), false);
				hasChanges = true;
			}
			if (add != null && add.Count > 0)
			{
				editedBox.itemsAdded = add;
				hasChanges = true;
			}
			if (remove != null && remove.Count > 0)
			{
				editedBox.itemsRemoved = remove;
				hasChanges = true;
			}
			if (hasChanges)
			{
				if (undo)
				{
					this._undoBoxes.Add(editedBox);
				}
				else
				{
					this._redoBoxes.Add(editedBox);
				}
				this._paletteChanged = false;
				this._paletteBeforeChange = null;
			}
		}

		public void ReportUndoState()
		{
			Debug.Log("undoBoxes : " + this._undoBoxes.Count.ToString() + " / redoBoxes : " + this._redoBoxes.Count.ToString());
			if (this._undoBoxes.Count == 0)
			{
				Debug.Log("No undo states");
				return;
			}
			for (int i = this._undoBoxes.Count - 1; i >= 0; i--)
			{
				Debug.Log(" Undo [" + i.ToString() + "]: " + this._undoBoxes[i].ToString());
			}
		}

		/// <summary>
		/// Pops the newest undo step. With addToRedo set, the current state of the same region,
		/// selection box and items is pushed to redo first; this has to happen before the copy
		/// below overwrites that region. Then palette and voxels are restored, items the step added
		/// are removed and removed ones re-added, chunks rebuilt, MazeMaker winnability reset, and
		/// the selection cleared or moved back.
		/// </summary>
		public void Undo(bool addToRedo = true)
		{
			if (this._undoBoxes.Count == 0)
			{
				return;
			}
			ModifyTerrain.EditedBox editedBox = this._undoBoxes[this._undoBoxes.Count - 1];
			if (addToRedo)
			{
				// Setting _paletteChanged makes AddChangeState store a copy of the current palette
				// with the redo step; with no earlier snapshot it calls FillPaletteArrays.
				this._paletteBeforeChange = null;
				if (editedBox.paletteColours != null)
				{
					this._paletteChanged = true;
				}
				this.AddChangeState(false, this.voxelObject.GetCurrentFrame().Voxels, editedBox.sourceBox, new PicaVoxelPoint(this.voxelObject.XSize, this.voxelObject.YSize, this.voxelObject.ZSize), editedBox.selectionBox, null, editedBox.itemsAdded, editedBox.itemsRemoved);
			}
			if (editedBox.paletteColours != null)
			{
				Volume.PaletteColors = editedBox.paletteColours;
				Volume.PaletteMetallic = editedBox.paletteMetallic;
				Volume.PaletteSmoothness = editedBox.paletteSmoothness;
				this.world.ApplyTexturesFromData();
			}
			DesignInfo design = ShapeManager.Instance.GetDesign();
			if (editedBox.sourceBox != null)
			{
				PicaVoxelPoint size = editedBox.sourceBox.GetSize();
				PicaVoxelBox sourceBox = new PicaVoxelBox(new PicaVoxelPoint(Vector3.zero), size);
				PicaVoxel.Helper.CopyVoxelsInBox(ref editedBox.voxels, ref this.voxelObject.GetCurrentFrame().Voxels, sourceBox, editedBox.sourceBox, new PicaVoxelPoint(size.X, size.Y, size.Z), new PicaVoxelPoint(this.voxelObject.XSize, this.voxelObject.YSize, this.voxelObject.ZSize), false);
			}
			if (editedBox.itemsAdded != null && editedBox.itemsAdded.Count > 0)
			{
				if (GameMaker.Instance.ActiveGame != null)
				{
					foreach (DataModel.Item item in editedBox.itemsAdded)
					{
						GameMaker.Instance.ActiveGame.RemoveItem(design, item);
					}
				}
				if (GameMaker.Instance.ActiveGame != null)
				{
					GameMaker.Instance.ActiveGame.UpdateItems();
				}
			}
			if (editedBox.itemsRemoved != null && editedBox.itemsRemoved.Count > 0)
			{
				foreach (DataModel.Item removedItem in editedBox.itemsRemoved)
				{
					design.gameData.items.Add(removedItem);
				}
				if (GameMaker.Instance.ActiveGame != null)
				{
					GameMaker.Instance.ActiveGame.UpdateItems();
				}
			}
			if (editedBox.sourceBox != null)
			{
				for (int i = editedBox.sourceBox.BottomLeftFront.X - 1; i <= editedBox.sourceBox.TopRightBack.X + 1; i++)
				{
					for (int j = editedBox.sourceBox.BottomLeftFront.Y - 1; j <= editedBox.sourceBox.TopRightBack.Y + 1; j++)
					{
						for (int k = editedBox.sourceBox.BottomLeftFront.Z - 1; k <= editedBox.sourceBox.TopRightBack.Z + 1; k++)
						{
							this.voxelObject.GetCurrentFrame().SetChunkAtVoxelPositionDirty(i, j, k, false);
						}
					}
				}
				this.voxelObject.UpdateChunks(true);
				this.OnDataChanged();
				if (GameMaker.Instance.ActiveGame is MazeMaker)
				{
					(GameMaker.Instance.ActiveGame as MazeMaker).SetWinnable(false);
				}
			}
			if (editedBox.selectionBox == null)
			{
				this.ClearSelection();
			}
			else if (this._selectedPoints != null && this._selectedPoints.Count > 0)
			{
				// Moves the current selection to where the step's selection box starts.
				this.MoveSelection(editedBox.selectionBox.BottomLeftFront - VoxelPersistance.BrushSourceBounds.BottomLeftFront);
			}
			this._undoBoxes.RemoveAt(this._undoBoxes.Count - 1);
			if (this._undoBoxes.Count == 0)
			{
				VoxelPanelManager.Instance.undoButtonShield.SetActive(true);
			}
			this.RefreshUndoRedoClearButtons();
			// The item snapshot is refreshed so the next stroke compares against the restored item
			// list.
			if (design.editingItems != null && design.gameData != null && design.gameData.items != null)
			{
				design.editingItems.Clear();
				foreach (DataModel.Item currentItem in design.gameData.items)
				{
					design.editingItems.Add(currentItem);
				}
			}
		}

		/// <summary>
		/// Mirror of Undo: the current state goes onto the undo list, then the redo step's palette
		/// and voxels are written back. Undo recorded this step with the same item lists, so
		/// redoing removes the removed items and re-adds the added ones.
		/// </summary>
		public void Redo()
		{
			if (this._redoBoxes.Count == 0)
			{
				return;
			}
			ModifyTerrain.EditedBox editedBox = this._redoBoxes[this._redoBoxes.Count - 1];
			this._paletteBeforeChange = null;
			if (editedBox.paletteColours != null)
			{
				this._paletteChanged = true;
			}
			this.AddChangeState(true, this.voxelObject.GetCurrentFrame().Voxels, editedBox.sourceBox, new PicaVoxelPoint(this.voxelObject.XSize, this.voxelObject.YSize, this.voxelObject.ZSize), editedBox.selectionBox, null, editedBox.itemsAdded, editedBox.itemsRemoved);
			if (editedBox.paletteColours != null)
			{
				Volume.PaletteColors = editedBox.paletteColours;
				Volume.PaletteMetallic = editedBox.paletteMetallic;
				Volume.PaletteSmoothness = editedBox.paletteSmoothness;
				this.world.ApplyTexturesFromData();
			}
			if (editedBox.sourceBox != null)
			{
				PicaVoxelPoint size = editedBox.sourceBox.GetSize();
				PicaVoxelBox sourceBox = new PicaVoxelBox(new PicaVoxelPoint(Vector3.zero), size);
				PicaVoxel.Helper.CopyVoxelsInBox(ref editedBox.voxels, ref this.voxelObject.GetCurrentFrame().Voxels, sourceBox, editedBox.sourceBox, new PicaVoxelPoint(size.X, size.Y, size.Z), new PicaVoxelPoint(this.voxelObject.XSize, this.voxelObject.YSize, this.voxelObject.ZSize), false);
				for (int i = editedBox.sourceBox.BottomLeftFront.X - 1; i <= editedBox.sourceBox.TopRightBack.X + 1; i++)
				{
					for (int j = editedBox.sourceBox.BottomLeftFront.Y - 1; j <= editedBox.sourceBox.TopRightBack.Y + 1; j++)
					{
						for (int k = editedBox.sourceBox.BottomLeftFront.Z - 1; k <= editedBox.sourceBox.TopRightBack.Z + 1; k++)
						{
							this.voxelObject.GetCurrentFrame().SetChunkAtVoxelPositionDirty(i, j, k, false);
						}
					}
				}
				this.voxelObject.UpdateChunks(true);
				this.OnDataChanged();
				if (GameMaker.Instance.ActiveGame is MazeMaker)
				{
					(GameMaker.Instance.ActiveGame as MazeMaker).SetWinnable(false);
				}
			}
			DesignInfo design = ShapeManager.Instance.GetDesign();
			if (editedBox.itemsRemoved != null && editedBox.itemsRemoved.Count > 0)
			{
				if (GameMaker.Instance.ActiveGame != null)
				{
					foreach (DataModel.Item item in editedBox.itemsRemoved)
					{
						GameMaker.Instance.ActiveGame.RemoveItem(design, item);
					}
				}
				if (GameMaker.Instance.ActiveGame != null)
				{
					GameMaker.Instance.ActiveGame.UpdateItems();
				}
			}
			if (editedBox.itemsAdded != null && editedBox.itemsAdded.Count > 0)
			{
				foreach (DataModel.Item addedItem in editedBox.itemsAdded)
				{
					design.gameData.items.Add(addedItem);
				}
				if (GameMaker.Instance.ActiveGame != null)
				{
					GameMaker.Instance.ActiveGame.UpdateItems();
				}
			}
			this._redoBoxes.RemoveAt(this._redoBoxes.Count - 1);
			if (this._redoBoxes.Count == 0)
			{
				ReferenceManagerStart.Instance.blockerRedoButton.enabled = false;
			}
			this.RefreshUndoRedoClearButtons();
			if (design.editingItems != null && design.gameData != null && design.gameData.items != null)
			{
				design.editingItems.Clear();
				foreach (DataModel.Item currentItem in design.gameData.items)
				{
					design.editingItems.Add(currentItem);
				}
			}
		}

		/// <summary>
		/// Records an item change in the current stroke and grows the changed extents to the item's
		/// position. Removing an item added in the same stroke cancels the add instead of recording
		/// a removal. An item already recorded is not added twice.
		/// </summary>
		public void OnItemChange(DataModel.Item item, bool added)
		{
			if (this._changedVoxelExtents == null)
			{
				this._changedVoxelExtents = new PicaVoxelBox(MazeMaker.ToPicaVoxelPoint(item.itemPosition), MazeMaker.ToPicaVoxelPoint(item.itemPosition));
			}
			else
			{
				this._changedVoxelExtents += MazeMaker.ToPicaVoxelPoint(item.itemPosition);
			}
			if (added)
			{
				if (this._itemChangesEditing.itemsAdded == null)
				{
					this._itemChangesEditing.itemsAdded = new List<DataModel.Item>();
				}
				if (!this._itemChangesEditing.itemsAdded.Contains(item))
				{
					this._itemChangesEditing.itemsAdded.Add(item);
					return;
				}
			}
			else
			{
				if (this._itemChangesEditing.itemsAdded != null && this._itemChangesEditing.itemsAdded.Contains(item))
				{
					this._itemChangesEditing.itemsAdded.Remove(item);
					return;
				}
				if (this._itemChangesEditing.itemsRemoved == null)
				{
					this._itemChangesEditing.itemsRemoved = new List<DataModel.Item>();
				}
				if (!this._itemChangesEditing.itemsRemoved.Contains(item))
				{
					this._itemChangesEditing.itemsRemoved.Add(item);
				}
			}
		}

		/// <summary>
		/// Each shield covers its button when there is nothing to do: undo or redo when that list
		/// is empty, clear and finish when the design is empty.
		/// </summary>
		public void RefreshUndoRedoClearButtons()
		{
			if (VoxelPanelManager.Instance != null)
			{
				VoxelPanelManager.Instance.undoButtonShield.SetActive(this._undoBoxes.Count == 0);
				VoxelPanelManager.Instance.redoButtonShield.SetActive(this._redoBoxes.Count == 0);
				bool active = this.world.IsDesignEmpty();
				VoxelPanelManager.Instance.clearButtonShield.SetActive(active);
				VoxelPanelManager.Instance.finishButtonShield.SetActive(active);
			}
		}

		/// <summary>
		/// Adds to editingItems any design item not already there; nothing is removed.
		/// </summary>
		public void SyncUndoItemsToWorld()
		{
			DesignInfo design = ShapeManager.Instance.GetDesign();
			if (design.gameData != null)
			{
				foreach (DataModel.Item item in design.gameData.items)
				{
					if (!design.editingItems.Contains(item))
					{
						design.editingItems.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// Compares the design's items with the editingItems snapshot from the start of the stroke.
		/// Items present only now count as added; items present only in the snapshot count as
		/// removed.
		/// </summary>
		public void ApplyItemChanges()
		{
			DesignInfo design = ShapeManager.Instance.GetDesign();
			if (design.gameData == null || design.gameData.items == null || design.editingItems == null)
			{
				return;
			}
			foreach (DataModel.Item item in design.gameData.items)
			{
				if (!design.editingItems.Contains(item))
				{
					this.OnItemChange(item, true);
				}
			}
			foreach (DataModel.Item snapshotItem in design.editingItems)
			{
				if (!design.gameData.items.Contains(snapshotItem))
				{
					this.OnItemChange(snapshotItem, false);
				}
			}
		}

		/// <summary>
		/// Commits a stroke: copies EditingVoxels over Voxels inside _changedVoxelExtents, ends
		/// editing, clears the box state, and rebuilds chunks one cell beyond the extents. It then
		/// records the change time and refreshes buttons. Nothing happens unless editing is active.
		/// </summary>
		public void ApplyEditedChanges()
		{
			if (this.voxelObject.GetCurrentFrame().EditingVoxels != null && this.voxelObject.GetCurrentFrame().isEditingVoxels)
			{
				if (this._changedVoxelExtents != null)
				{
					PicaVoxel.Helper.CopyVoxelsInBox(ref this.voxelObject.GetCurrentFrame().EditingVoxels, ref this.voxelObject.GetCurrentFrame().Voxels, this._changedVoxelExtents, this._changedVoxelExtents, new PicaVoxelPoint(this.voxelObject.XSize, this.voxelObject.YSize, this.voxelObject.ZSize), new PicaVoxelPoint(this.voxelObject.XSize, this.voxelObject.YSize, this.voxelObject.ZSize), false);
				}
				this.voxelObject.GetCurrentFrame().isEditingVoxels = false;
				this._currentBox = null;
				this._boxStart = null;
				if (this._changedVoxelExtents != null)
				{
					for (int i = this._changedVoxelExtents.BottomLeftFront.X - 1; i <= this._changedVoxelExtents.TopRightBack.X + 1; i++)
					{
						for (int j = this._changedVoxelExtents.BottomLeftFront.Y - 1; j <= this._changedVoxelExtents.TopRightBack.Y + 1; j++)
						{
							for (int k = this._changedVoxelExtents.BottomLeftFront.Z - 1; k <= this._changedVoxelExtents.TopRightBack.Z + 1; k++)
							{
								this.voxelObject.GetCurrentFrame().SetChunkAtVoxelPositionDirty(i, j, k, false);
							}
						}
					}
					this.voxelObject.UpdateChunks(true);
				}
				this.OnDataChanged();
				this.RefreshUndoRedoClearButtons();
				GameMaker.Instance.ModifyDesign();
			}
		}

		/// <summary>
		/// Extrudes or retracts a face by the given number of layers. A fresh call (dragging false)
		/// flood-fills the face from vWorldPos in one-voxel world steps along the axes
		/// perpendicular to _normalFaceDirection. It uses the frame's directional checks, or its
		/// empty-cell checks on a boundary, and stops after 1000 rounds. Dragging reuses the face
		/// stored by the last fresh call.
		/// </summary>
		private void NewBlockFace(bool add, bool dragging, int steps, Vector3 vWorldPos, Vector3 rayPoint, bool onBoundary = false)
		{
			HashSet<Vector3> facePositions = new HashSet<Vector3>();
			if (dragging)
			{
				facePositions.UnionWith(this._activeFaceWorldPositions);
			}
			else
			{
				this._currentRaiseLevel = 0f;
				this._currentFaceSteps = 0;
				HashSet<Vector3> frontier = new HashSet<Vector3>();
				frontier.Add(vWorldPos);
				facePositions.Add(vWorldPos);
				int iterations = 0;
				for (;;)
				{
					iterations++;
					HashSet<Vector3> next = new HashSet<Vector3>();
					foreach (Vector3 position in frontier)
					{
						if (this._normalFaceDirection.x == 0f)
						{
							Vector3 right = position + Vector3.right * this.voxelObject.VoxelSize;
							if (!facePositions.Contains(right) && !next.Contains(right))
							{
								if ((!onBoundary && this.voxelObject.GetCurrentFrame().IsVoxelInDirectionOfWorldPosition(position, "right", this._normalFaceDirection)) || (onBoundary && this.voxelObject.GetCurrentFrame().IsEmptyVoxelInDirectionOfWorldPosition(position, "right")))
								{
									next.Add(right);
								}
							}
							Vector3 left = position + Vector3.left * this.voxelObject.VoxelSize;
							if (!facePositions.Contains(left) && !next.Contains(left))
							{
								if ((!onBoundary && this.voxelObject.GetCurrentFrame().IsVoxelInDirectionOfWorldPosition(position, "left", this._normalFaceDirection)) || (onBoundary && this.voxelObject.GetCurrentFrame().IsEmptyVoxelInDirectionOfWorldPosition(position, "left")))
								{
									next.Add(left);
								}
							}
						}
						if (this._normalFaceDirection.y == 0f)
						{
							Vector3 up = position + Vector3.up * this.voxelObject.VoxelSize;
							if (!facePositions.Contains(up) && !next.Contains(up))
							{
								if ((!onBoundary && this.voxelObject.GetCurrentFrame().IsVoxelInDirectionOfWorldPosition(position, "up", this._normalFaceDirection)) || (onBoundary && this.voxelObject.GetCurrentFrame().IsEmptyVoxelInDirectionOfWorldPosition(position, "up")))
								{
									next.Add(up);
								}
							}
							Vector3 down = position + Vector3.down * this.voxelObject.VoxelSize;
							if (!facePositions.Contains(down) && !next.Contains(down))
							{
								if ((!onBoundary && this.voxelObject.GetCurrentFrame().IsVoxelInDirectionOfWorldPosition(position, "down", this._normalFaceDirection)) || (onBoundary && this.voxelObject.GetCurrentFrame().IsEmptyVoxelInDirectionOfWorldPosition(position, "down")))
								{
									next.Add(down);
								}
							}
						}
						if (this._normalFaceDirection.z == 0f)
						{
							Vector3 forward = position + Vector3.forward * this.voxelObject.VoxelSize;
							if (!facePositions.Contains(forward) && !next.Contains(forward))
							{
								if ((!onBoundary && this.voxelObject.GetCurrentFrame().IsVoxelInDirectionOfWorldPosition(position, "forward", this._normalFaceDirection)) || (onBoundary && this.voxelObject.GetCurrentFrame().IsEmptyVoxelInDirectionOfWorldPosition(position, "forward")))
								{
									next.Add(forward);
								}
							}
							Vector3 back = position + Vector3.back * this.voxelObject.VoxelSize;
							if (!facePositions.Contains(back) && !next.Contains(back))
							{
								if ((!onBoundary && this.voxelObject.GetCurrentFrame().IsVoxelInDirectionOfWorldPosition(position, "backward", this._normalFaceDirection)) || (onBoundary && this.voxelObject.GetCurrentFrame().IsEmptyVoxelInDirectionOfWorldPosition(position, "backward")))
								{
									next.Add(back);
								}
							}
						}
					}
					if (next.Count == 0 || iterations > 1000)
					{
						break;
					}
					facePositions.UnionWith(next);
					frontier.Clear();
					frontier.UnionWith(next);
				}
			}
			if (facePositions.Count > 0 && steps != 0)
			{
				// On a fresh face the layer colour comes from the hit voxel, or from the selected
				// colour on a boundary. The extents restart at the hit cell.
				if (!dragging)
				{
					this._faceColour = (onBoundary ? ((byte)VoxelPersistance.GetSelectedColor()) : this.voxelObject.GetVoxelAtWorldPosition(rayPoint).Value.data);
					PicaVoxelPoint voxelArrayPosition = this.voxelObject.GetVoxelArrayPosition(rayPoint);
					this._changedVoxelExtents = new PicaVoxelBox(voxelArrayPosition, voxelArrayPosition);
					// _addingPivot 99 means no layer with an empty face cell has been found yet.
					this._addingPivot = 99;
					if (onBoundary)
					{
						// On a boundary the count starts at −1, so the first add lands at step 0,
						// on the face cells themselves.
						this._currentFaceSteps = -1;
					}
				}
				if (steps < 0)
				{
					steps = -steps;
				}
				for (int l = 0; l < steps; l++)
				{
					if (add)
					{
						this._currentFaceSteps++;
					}
					if (this._currentFaceSteps == 0)
					{
						this._addingPivot = 99;
					}
					// Until a pivot is known, each layer is checked for an empty face cell, and
					// the first such layer becomes the pivot.
					if (this._addingPivot == 99)
					{
						foreach (Vector3 facePosition in facePositions)
						{
							Voxel? stepVoxel = this.voxelObject.GetCurrentFrame().GetVoxelAtWorldPosition(facePosition + this._normalFaceDirection * (this.voxelObject.VoxelSize * (float)this._currentFaceSteps));
							if (stepVoxel != null && !stepVoxel.Value.Active)
							{
								this._addingPivot = this._currentFaceSteps;
								break;
							}
						}
					}
					// When adding, layers from the pivot outward get the face colour. When
					// removing, layers below the pivot are rewritten solid and those at or beyond
					// it are emptied. With no pivot yet, adding keeps layers up to step 0 solid.
					bool active = this._addingPivot != 99 && ((add && this._currentFaceSteps >= this._addingPivot) || (!add && this._currentFaceSteps < this._addingPivot));
					if (this._addingPivot == 99 && add && this._currentFaceSteps < 1)
					{
						active = true;
					}
					foreach (Vector3 facePosition in facePositions)
					{
						Vector3 targetPosition = facePosition + this._normalFaceDirection * (this.voxelObject.VoxelSize * (float)this._currentFaceSteps);
						this.voxelObject.SetVoxelAtWorldPosition(targetPosition, new Voxel
						{
							data = (active ? this._faceColour : (byte)0)
						});
						PicaVoxelPoint arrayPosition = this.voxelObject.GetVoxelArrayPosition(targetPosition);
						if (arrayPosition.X < this._changedVoxelExtents.BottomLeftFront.X)
						{
							this._changedVoxelExtents.BottomLeftFront.X = arrayPosition.X;
						}
						if (arrayPosition.Y < this._changedVoxelExtents.BottomLeftFront.Y)
						{
							this._changedVoxelExtents.BottomLeftFront.Y = arrayPosition.Y;
						}
						if (arrayPosition.Z < this._changedVoxelExtents.BottomLeftFront.Z)
						{
							this._changedVoxelExtents.BottomLeftFront.Z = arrayPosition.Z;
						}
						if (arrayPosition.X > this._changedVoxelExtents.TopRightBack.X)
						{
							this._changedVoxelExtents.TopRightBack.X = arrayPosition.X;
						}
						if (arrayPosition.Y > this._changedVoxelExtents.TopRightBack.Y)
						{
							this._changedVoxelExtents.TopRightBack.Y = arrayPosition.Y;
						}
						if (arrayPosition.Z > this._changedVoxelExtents.TopRightBack.Z)
						{
							this._changedVoxelExtents.TopRightBack.Z = arrayPosition.Z;
						}
					}
					// Removal steps back after writing, so the count tracks the outermost layer
					// still moved.
					if (!add)
					{
						this._currentFaceSteps--;
					}
				}
				for (int i = this._changedVoxelExtents.BottomLeftFront.X - 1; i <= this._changedVoxelExtents.TopRightBack.X + 1; i++)
				{
					for (int j = this._changedVoxelExtents.BottomLeftFront.Y - 1; j <= this._changedVoxelExtents.TopRightBack.Y + 1; j++)
					{
						for (int k = this._changedVoxelExtents.BottomLeftFront.Z - 1; k <= this._changedVoxelExtents.TopRightBack.Z + 1; k++)
						{
							if (this._propogateAllFrames)
							{
								foreach (Frame frame in this.voxelObject.Frames)
								{
									frame.SetChunkAtVoxelPositionDirty(i, j, k, false);
								}
							}
							else
							{
								this.voxelObject.GetCurrentFrame().SetChunkAtVoxelPositionDirty(i, j, k, false);
							}
						}
					}
				}
				if (this._propogateAllFrames)
				{
					foreach (Frame frame in this.voxelObject.Frames)
					{
						frame.UpdateChunks(true);
					}
				}
				else
				{
					this.voxelObject.UpdateChunks(true);
				}
				// Only a fresh call replaces the stored face, so drags keep extruding the face
				// picked at the press.
				if (!dragging)
				{
					this._activeFaceWorldPositions.Clear();
					this._activeFaceWorldPositions.UnionWith(facePositions);
				}
				// Pitch falls as the face moves further: 10 layers give 1.6 − 0.8*0.5 = 1.2, and
				// from 20 layers on it stays at 0.8.
				float playerPitch = 1.6f - 0.8f * Mathf.Clamp((float)Mathf.Abs(this._currentFaceSteps) / 20f, 0f, 1f);
				DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("BlockerFace", 1f, new float?(playerPitch), 0f, null, null);
			}
			// The given rayPoint becomes the anchor of the drag plane used in MouseActivity.
			this._planePosition = rayPoint;
		}

		/// <summary>
		/// Stores the volume together with the undo history in design.otherData, only once the
		/// design's data is loaded; a pending MazeMaker portal placement is cancelled first. The
		/// saved volume bytes are decompressed (3 is passed along with them), the serialised undo
		/// steps are appended, and the whole is gzip-compressed again.
		/// </summary>
		public void PrepareForSave()
		{
			DesignInfo design = ShapeManager.Instance.GetDesign();
			if (design == null)
			{
				return;
			}
			if (GameMaker.Instance.ActiveGame is MazeMaker)
			{
				(GameMaker.Instance.ActiveGame as MazeMaker).CancelPlacingPortal();
			}
			if (design.isDataLoaded)
			{
				byte[] saved = this.voxelObject.SaveForSerialize();
				byte[] voxelData = GzipUtil.Decompress(saved, 3L);
				byte[] undoData = ModifyTerrain.EditedBox.Serialise(this._undoBoxes);
				byte[] combined = new byte[voxelData.Length + undoData.Length];
				Array.Copy(voxelData, 0L, combined, 0L, (long)voxelData.Length);
				Array.Copy(undoData, 0L, combined, (long)voxelData.Length, (long)undoData.Length);
				byte[] compressed = GzipUtil.Compress(combined);
				// The first three bytes returned by SaveForSerialize are put back in front of the
				// new compressed payload, and the result is Base64-encoded behind the "MEv1"
				// prefix.
				byte[] result = new byte[3 + compressed.Length];
				Array.Copy(saved, 0, result, 0, 3);
				Array.Copy(compressed, 0L, result, 3L, (long)compressed.Length);
				design.otherData = "MEv1" + Convert.ToBase64String(result);
			}
		}

		/// <summary>
		/// Stamps the design's lastChange with the current ticks, updates dimensions from the data
		/// when that feature is on, and refreshes the button shields.
		/// </summary>
		public void OnDataChanged()
		{
			ShapeManager.Instance.GetDesign().lastChange = DateTime.Now.Ticks;
			if (DimensionsManager.Instance.IsDimensionsEnabled)
			{
				this.world.SetDimensionsFromData();
			}
			this.RefreshUndoRedoClearButtons();
			DesignManager.Instance.UpdateDynamicTabButtonShields();
		}

		/// <summary>
		/// Marks chunks dirty by stepping from the box's minimum corner in chunk-size strides on
		/// each axis.
		/// </summary>
		public void SetChunksInBoxDirty(PicaVoxelBox picaVoxelBox)
		{
			for (int i = picaVoxelBox.BottomLeftFront.Z; i <= picaVoxelBox.TopRightBack.Z; i += this.voxelObject.ZChunkSize)
			{
				for (int j = picaVoxelBox.BottomLeftFront.Y; j <= picaVoxelBox.TopRightBack.Y; j += this.voxelObject.YChunkSize)
				{
					for (int k = picaVoxelBox.BottomLeftFront.X; k <= picaVoxelBox.TopRightBack.X; k += this.voxelObject.XChunkSize)
					{
						if (this._propogateAllFrames)
						{
							foreach (Frame frame in this.voxelObject.Frames)
							{
								frame.SetChunkAtVoxelPositionDirty(k, j, i, false);
							}
						}
						else
						{
							this.voxelObject.GetCurrentFrame().SetChunkAtVoxelPositionDirty(k, j, i, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces the undo history with the steps decoded from buffer; the redo list is not
		/// touched.
		/// </summary>
		public void DeserialiseUndoBoxed(byte[] buffer)
		{
			this._undoBoxes.Clear();
			this._undoBoxes.AddRange(ModifyTerrain.EditedBox.Deserialise(buffer));
		}

		/// <summary>
		/// Volume being edited; every array coordinate in this class refers to its cells.
		/// </summary>
		public Volume voxelObject;

		/// <summary>
		/// Volume of the same size whose voxels, written with data 255, draw the selection outline.
		/// </summary>
		public Volume wireframeVoxelObject;

		public GameObject destroyParticlePrefab;

		public GameObject subtractMissParticlePrefab;

		private World world;

		/// <summary>
		/// Minimum corner where the brush was last stamped. ClearBrushFromEditingVoxels erases from
		/// here, and the release commit uses it for the move extents.
		/// </summary>
		private PicaVoxelPoint _previousBrushPos = new PicaVoxelPoint(0, 0, 0);

		public bool destroyMode;

		/// <summary>
		/// Edge length, in cells, of the cube that single-block tools edit; 1 edits one cell.
		/// </summary>
		public int selectedBlockSize = 1;

		public Texture circleTex;

		public float circleSize = 175f;

		public bool zooming;

		public bool counting;

		public GameObject magnifyPreviewObj;

		public int zoomedPreviewResolution = 48;

		private bool usePRO = true;

		private static Texture2D zoomedTexture;

		private static RenderTexture renderTexture;

		private Camera renderTextureCamera;

		public GameObject magnifyPreview;

		public float magnifyXOffset;

		public float magnifyYOffset;

		public bool cameraOrbiting;

		private bool _mouseDownInBlockerModule;

		public int framesSinceMouseDown;

		public Vector2[] blockSizeIconSizes;

		/// <summary>
		/// Inclusive box of cells touched by the current stroke. It only grows until the next press
		/// replaces it, and it drives the commit copy, the undo snapshot and chunk rebuilds.
		/// </summary>
		private PicaVoxelBox _changedVoxelExtents;

		/// <summary>
		/// When set, dirtying and rebuilding apply to every frame of the volume instead of only the
		/// current one.
		/// </summary>
		private bool _propogateAllFrames;

		/// <summary>
		/// Cell where the box drag began; null outside a box drag.
		/// </summary>
		private PicaVoxelPoint _boxStart;

		/// <summary>
		/// End cell of the previous drag frame, used to skip repeated rebuilds and sounds.
		/// </summary>
		private PicaVoxelPoint _boxEnd;

		/// <summary>
		/// Box drawn on the previous drag frame; it is reset from Voxels before the next box is
		/// drawn.
		/// </summary>
		private PicaVoxelBox _currentBox;

		/// <summary>
		/// Volume of the last box that played a sound, used to choose the Big variant.
		/// </summary>
		private float _boxVolume;

		private ModifyTerrain.VoxelPaintMode _paintMode;

		private bool _brushReplace;

		/// <summary>
		/// True from a press until the release, so drag events keep reaching MouseActivity.
		/// </summary>
		private bool _mouseIsDownOnHitbox;

		/// <summary>
		/// Signed count of layers the face has moved along its normal in the current face drag.
		/// </summary>
		public int _currentFaceSteps;

		/// <summary>
		/// Accumulated pointer movement along the face normal, in world units.
		/// </summary>
		public float _currentRaiseLevel;

		/// <summary>
		/// Signed unit axis of the face picked by the face tool.
		/// </summary>
		private Vector3 _normalFaceDirection = Vector3.zero;

		private Vector3 _planePosition;

		private byte _faceColour;

		/// <summary>
		/// World point of the last edited block in this stroke; zero means none yet.
		/// </summary>
		private Vector3 _lastAffectedBlockWorldPosition;

		/// <summary>
		/// World positions of the face collected at the press and reused while dragging.
		/// </summary>
		private HashSet<Vector3> _activeFaceWorldPositions = new HashSet<Vector3>();

		/// <summary>
		/// First layer at which a face cell was empty; 99 when none has been found.
		/// </summary>
		private int _addingPivot;

		private bool _isDragging;

		public Voxel? _currentHitVoxel;

		/// <summary>
		/// Set when SelectColour recycled a slot still in use; the next AddChangeState stores a
		/// palette copy and clears it.
		/// </summary>
		public bool _paletteChanged;

		/// <summary>
		/// Palette copy taken before the first recycling since the last recorded step.
		/// </summary>
		private ModifyTerrain.EditedBox _paletteBeforeChange;

		/// <summary>
		/// True when the press acted on the volume or a selected cell, which separates shape drags
		/// from camera orbits.
		/// </summary>
		public bool mouseDownWithAction;

		public HashSet<PicaVoxelPoint> _selectedPoints = new HashSet<PicaVoxelPoint>();

		private bool wireframeForce;

		/// <summary>
		/// Cells written by rotate, scale or flip; they become the selection at release.
		/// </summary>
		public HashSet<PicaVoxelPoint> _selectedPointsEditing = new HashSet<PicaVoxelPoint>();

		/// <summary>
		/// Only its item lists are used: the items added and removed during the current stroke.
		/// </summary>
		public ModifyTerrain.EditedBox _itemChangesEditing = new ModifyTerrain.EditedBox();

		/// <summary>
		/// Undo steps, newest last; the redo list below uses the same order.
		/// </summary>
		private List<ModifyTerrain.EditedBox> _undoBoxes = new List<ModifyTerrain.EditedBox>();

		private List<ModifyTerrain.EditedBox> _redoBoxes = new List<ModifyTerrain.EditedBox>();

		/// <summary>
		/// Cells that already spawned subtract particles in this stroke.
		/// </summary>
		private HashSet<PicaVoxelPoint> _pointsClearedThisAction = new HashSet<PicaVoxelPoint>();

		/// <summary>
		/// Relative change in box volume above which the Big box sound plays.
		/// </summary>
		public float boxAddBigThreshold = 0.5f;

		public enum VoxelPaintMode
		{
			Color,
			Value
		}

		/// <summary>
		/// One history step: the voxels of sourceBox as they were, plus an optional selection,
		/// palette copy and item lists.
		/// </summary>
		public class EditedBox
		{
			/// <summary>
			/// Copies the three static palette arrays, so later SelectColour changes do not alter
			/// the stored copy.
			/// </summary>
			public void FillPaletteArrays()
			{
				this.paletteColours = new Color32[Volume.PaletteColors.Length];
				this.paletteMetallic = new byte[Volume.PaletteMetallic.Length];
				this.paletteSmoothness = new byte[Volume.PaletteSmoothness.Length];
				Array.Copy(Volume.PaletteColors, this.paletteColours, Volume.PaletteColors.Length);
				Array.Copy(Volume.PaletteMetallic, this.paletteMetallic, Volume.PaletteMetallic.Length);
				Array.Copy(Volume.PaletteSmoothness, this.paletteSmoothness, Volume.PaletteSmoothness.Length);
			}

			public override string ToString()
			{
				return "Blocker diff. SourceBox: " + ((this.sourceBox == null) ? "NULL" : (this.sourceBox.ToString() + " and " + this.voxels.Length.ToString() + " bytes of data.")) + "  SelectBox: " + ((this.selectionBox == null) ? "NULL" : this.selectionBox.ToString()) + " Adds " + this.itemsAdded.Count.ToString() + " items, removes " + this.itemsRemoved.Count.ToString() + " items.";
			}

			/// <summary>
			/// Converts steps into DataModel undo records and serialises them with
			/// DataModelSerializer. Only each voxel's data byte is written, and boxes, voxel
			/// arrays, points and palettes are omitted when null.
			/// </summary>
			public static byte[] Serialise(List<ModifyTerrain.EditedBox> boxes)
			{
				DataModel.DataModelBlockerUndoData undoData = new DataModel.DataModelBlockerUndoData();
				foreach (ModifyTerrain.EditedBox editedBox in boxes)
				{
					int index = 0;
					DataModel.DataModelBlockerEditedBox step = new DataModel.DataModelBlockerEditedBox();
					if (editedBox.sourceBox != null && editedBox.sourceBox.BottomLeftFront != null && editedBox.sourceBox.TopRightBack != null)
					{
						step.source = new DataModel.DataModelIntAABB(editedBox.sourceBox.BottomLeftFront.X, editedBox.sourceBox.BottomLeftFront.Y, editedBox.sourceBox.BottomLeftFront.Z, editedBox.sourceBox.TopRightBack.X, editedBox.sourceBox.TopRightBack.Y, editedBox.sourceBox.TopRightBack.Z);
					}
					if (editedBox.selectionBox != null && editedBox.selectionBox.BottomLeftFront != null && editedBox.selectionBox.TopRightBack != null)
					{
						step.selection = new DataModel.DataModelIntAABB(editedBox.selectionBox.BottomLeftFront.X, editedBox.selectionBox.BottomLeftFront.Y, editedBox.selectionBox.BottomLeftFront.Z, editedBox.selectionBox.TopRightBack.X, editedBox.selectionBox.TopRightBack.Y, editedBox.selectionBox.TopRightBack.Z);
					}
					if (editedBox.voxels != null)
					{
						step.voxelData = new DataModel.DataModelVoxel[editedBox.voxels.Length];
						for (index = 0; index < editedBox.voxels.Length; index++)
						{
							step.voxelData[index] = new DataModel.DataModelVoxel(editedBox.voxels[index].data);
						}
					}
					if (editedBox.selectionPoints != null)
					{
						step.selectedPoints = new DataModel.DataModelIntVector3[editedBox.selectionPoints.Count];
						index = 0;
						foreach (PicaVoxelPoint point in editedBox.selectionPoints)
						{
							step.selectedPoints[index++] = new DataModel.DataModelIntVector3(point.X, point.Y, point.Z);
						}
					}
					if (editedBox.paletteColours != null)
					{
						step.paletteColours = new DataModel.SerializableColor[editedBox.paletteColours.Length];
						for (index = 0; index < editedBox.paletteColours.Length; index++)
						{
							step.paletteColours[index] = new DataModel.SerializableColor(editedBox.paletteColours[index].r, editedBox.paletteColours[index].g, editedBox.paletteColours[index].b, editedBox.paletteColours[index].a);
						}
					}
					step.paletteMetallic = editedBox.paletteMetallic;
					step.paletteSmoothness = editedBox.paletteSmoothness;
					undoData.steps.Add(step);
				}
				DataModelSerializer serializer = new DataModelSerializer();
				MemoryStream memoryStream = new MemoryStream();
				serializer.Serialize(memoryStream, undoData);
				byte[] result = memoryStream.ToArray();
				memoryStream.Close();
				return result;
			}

			/// <summary>
			/// Rebuilds steps from bytes written by Serialise. Fields missing from a record stay
			/// null.
			/// </summary>
			public static List<ModifyTerrain.EditedBox> Deserialise(byte[] buffer)
			{
				DataModel.DataModelBlockerUndoData undoData = new DataModel.DataModelBlockerUndoData();
				DataModelSerializer serializer = new DataModelSerializer();
				MemoryStream memoryStream = new MemoryStream(buffer, 0, buffer.Length);
				serializer.Deserialize(memoryStream, undoData, typeof(DataModel.DataModelBlockerUndoData));
				memoryStream.Close();
				List<ModifyTerrain.EditedBox> editedBoxes = new List<ModifyTerrain.EditedBox>();
				foreach (DataModel.DataModelBlockerEditedBox step in undoData.steps)
				{
					ModifyTerrain.EditedBox editedBox = new ModifyTerrain.EditedBox();
					if (step.source != null)
					{
						editedBox.sourceBox = new PicaVoxelBox(step.source.a.x, step.source.a.y, step.source.a.z, step.source.b.x, step.source.b.y, step.source.b.z);
					}
					if (step.selection != null)
					{
						editedBox.selectionBox = new PicaVoxelBox(step.selection.a.x, step.selection.a.y, step.selection.a.z, step.selection.b.x, step.selection.b.y, step.selection.b.z);
					}
					if (step.voxelData != null)
					{
						editedBox.voxels = new Voxel[step.voxelData.Length];
						for (int i = 0; i < step.voxelData.Length; i++)
						{
							editedBox.voxels[i] = new Voxel(step.voxelData[i].data);
						}
					}
					if (step.selectedPoints != null)
					{
						editedBox.selectionPoints = new HashSet<PicaVoxelPoint>();
						for (int j = 0; j < step.selectedPoints.Length; j++)
						{
							editedBox.selectionPoints.Add(new PicaVoxelPoint(step.selectedPoints[j].x, step.selectedPoints[j].y, step.selectedPoints[j].z));
						}
					}
					if (step.paletteColours != null)
					{
						editedBox.paletteColours = new Color32[step.paletteColours.Length];
						for (int k = 0; k < step.paletteColours.Length; k++)
						{
							editedBox.paletteColours[k] = new Color32(step.paletteColours[k].r, step.paletteColours[k].g, step.paletteColours[k].b, step.paletteColours[k].a);
						}
					}
					editedBox.paletteMetallic = step.paletteMetallic;
					editedBox.paletteSmoothness = step.paletteSmoothness;
					editedBoxes.Add(editedBox);
				}
				return editedBoxes;
			}

			/// <summary>
			/// Region of the volume this step restores, in volume cells.
			/// </summary>
			public PicaVoxelBox sourceBox;

			/// <summary>
			/// Voxels of sourceBox before the change, sized to the box and starting at its minimum
			/// corner.
			/// </summary>
			public Voxel[] voxels;

			/// <summary>
			/// Selection bounds to move the selection back to; null means the selection is cleared
			/// on undo.
			/// </summary>
			public PicaVoxelBox selectionBox;

			public HashSet<PicaVoxelPoint> selectionPoints;

			public Color32[] paletteColours;

			public byte[] paletteMetallic;

			public byte[] paletteSmoothness;

			public List<DataModel.Item> itemsAdded = new List<DataModel.Item>();

			public List<DataModel.Item> itemsRemoved = new List<DataModel.Item>();
		}
	}
}
