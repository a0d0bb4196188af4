/*
 * Adds shapes to the editor canvas, records undo history, and runs the per-frame editor work for
 * this partial ShapeManager. Shapes arrive through the AddShape overloads, which delegate creation
 * to shapeCanvas and then add snapping, undo entries, attachment-point children and a pop-in
 * animation. ImportDesign starts an asynchronous load into a temporary DesignDisplay and sets two
 * flags; Update polls that display and, once it finishes, renumbers and regroups the imported
 * shapes before moving them onto the canvas. Each AddToUndo overload pushes a DesignEditorState,
 * clears the redo list and stamps shapeCanvas.editCanvasSaveInfo.lastChange. Update also resets
 * snap-face colouring, rebuilds manipulation controls while orbiting, places the logo once, and
 * accumulates editing-time metrics.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using SpaceGraphicsToolkit;
using Doozy.Engine.UI;
using DataModel;

namespace CyneRa.Legacy
{
	public partial class ShapeManager : MonoBehaviour
	{
		/// <summary>
		/// Creates a shape from texture and mesh IDs. It returns null when the canvas refuses the
		/// shape. Shapes with no scale override that are not annotations are dropped onto whatever
		/// lies below them. The newDrawnShape flag is consumed by the first undo entry after it is
		/// set, so only that entry is typed DrawnShape.
		/// </summary>
		public GameObject AddShape(string textureID, string meshID, Vector3 vInitialPosition, bool isText = false, string fontName = "", string text = "", bool addToUndo = true, float scaleOverride = -1f, bool isAnnotation = false, bool animate = true)
		{
			GameObject shape = shapeCanvas.AddShape(textureID, meshID, vInitialPosition, isText, fontName, text, addToUndo, scaleOverride, isAnnotation);

			if (shape == null)
			{
				return null;
			}

			ViewShape viewShape = shape.GetComponent<ViewShape>();

			// The -1 sentinel means no override. A caller that passes an explicit scale keeps the
			// position it gave.
			if (scaleOverride == -1 && isAnnotation == false)
			{
				Vector3 pos;
				RaycastHit hitInfo;
				Quaternion snapRot;
				// Only the snapped position is used here; the rotation and hit information from
				// SnapShapeToBelow are discarded.
				SnapShapeToBelow(shape, out pos, out snapRot, out hitInfo, false, false);

				viewShape.Move(pos, currentTime, true, true);
			}

			if (addToUndo)
			{
				if (newDrawnShape)
				{
					AddToUndo(shape, UndoRedoType.DrawnShape);
					newDrawnShape = false;
				}
				else
				{
					AddToUndo(shape, UndoRedoType.Action);
				}
			}

			// Each attachment point becomes an empty child placed at the local pose the mesh data
			// defines. attachmentRotations must have at least as many entries as attachmentPoints,
			// because the same index is used for both arrays.
			if (viewShape.dataModelMesh.attachmentPoints != null)
			{
				for (int i = 0; i < viewShape.dataModelMesh.attachmentPoints.Length; i++)
				{
					GameObject attachmentPoint = new GameObject();
					attachmentPoint.transform.parent = shape.transform;
					attachmentPoint.transform.localPosition = viewShape.dataModelMesh.attachmentPoints[i];
					attachmentPoint.transform.localRotation = Quaternion.Euler(viewShape.dataModelMesh.attachmentRotations[i]);
					attachmentPoint.name = "AttachmentPoint";
				}
			}

			// The shape grows along local Z from 0 to its real depth over 0.33 seconds. OutBack
			// overshoots slightly before it settles, and each tween step recalculates selection
			// bounds so they follow the changing size.
			if (animate)
			{
				Vector3 textScale = shape.transform.localScale;
				shape.transform.localScale = new Vector3(textScale.x, textScale.y, 0.0f);

				shape.transform.DOScaleZ(textScale.z, 0.33f)
					.SetEase(Ease.OutBack)
					.OnUpdate(ShapeScaling);
			}

			if (isAnnotation)
			{
				shape.GetComponent<Renderer>().material = Instance.materialNote;
			}

			// Run after the shape exists, so the tab button shields reflect the new canvas
			// contents.
			DesignManager.Instance.UpdateDynamicTabButtonShields();

			return shape;
		}

		/// <summary>
		/// Tween update callback. It recomputes bounds on every frame of the pop-in animation.
		/// </summary>
		private void ShapeScaling()
        {
			CalculateBounds();
        }

		/// <summary>
		/// Rebuilds a shape from an existing DataModelShape, using currentTime for its animated
		/// state. Unlike the other overload, it does not snap or animate.
		/// </summary>
		public GameObject AddShape(DataModelShape dataShape, GameObject parentObject, bool addUndoAction, bool duplicated = false, bool fillingCanvas = false, bool createCollision = true)
		{
			GameObject shape = shapeCanvas.AddShapeWithDataShape_Legacy(dataShape, parentObject, addUndoAction, duplicated, fillingCanvas, createCollision, currentTime, false);

			ViewShape viewShape = shape.GetComponent<ViewShape>();

			// An undo entry is recorded only for top-level shapes, meaning those created without a
			// parentObject.
			if (parentObject == null)
			{
				if (addUndoAction)
				{
					AddToUndo(shape, UndoRedoType.Action);
				}
			}

			if (viewShape.dataModelMesh.attachmentPoints != null)
			{
				for (int i = 0; i < viewShape.dataModelMesh.attachmentPoints.Length; i++)
				{
					GameObject attachmentPoint = new GameObject();
					attachmentPoint.transform.parent = shape.transform;
					attachmentPoint.transform.localPosition = viewShape.dataModelMesh.attachmentPoints[i];
					attachmentPoint.transform.localRotation = Quaternion.Euler(viewShape.dataModelMesh.attachmentRotations[i]);
					attachmentPoint.name = "AttachmentPoint";
				}
			}

			return shape;
		}

		/// <summary>
		/// Starts importing another design into the current one. The work is split across frames:
		/// this call starts DisplayDesign and sets designDisplaySelected and _designDisplayLoading,
		/// and Update finishes the import once the display reports Ready or Failed.
		/// </summary>
		public void ImportDesign(DesignInfo designInfo)
		{
			DeselectAllShapes();

			// The DesignDisplay is created lazily. Update destroys it after each import, so every
			// later import creates a fresh one.
			if (_importDesignDisplay == null)
            {
				GameObject designDisplayGO = new GameObject("ImportDesignDisplay");
				_importDesignDisplay = designDisplayGO.AddComponent<DesignDisplay>();
			}

			// The display is reset to the identity transform so that child world positions equal
			// design coordinates when Update moves them onto the canvas.
			_importDesignDisplay.transform.position = Vector3.zero;
			_importDesignDisplay.transform.localScale = Vector3.one;
			_importDesignDisplay.transform.localRotation = Quaternion.identity;
			_importDesignDisplay.DisplayDesign(designInfo.globalUID, designInfo.modificationDate, -1, false, TODOList.Instance.ImportedDesign, true, true);

			ShowLoadingIndicator(false);

			designDisplaySelected = true;
			_designDisplayLoading = true;
		}

		/// <summary>
		/// Adds a shape from a mesh ID, optionally selects it, and either raises it or snaps it to
		/// a replay position. While a boolean is being applied, undo, raising and replay reporting
		/// are all skipped. Returns null when AddShape fails.
		/// </summary>
		public ViewShape AddAndSelectShape(Vector3 pos, string uniqueID, bool clearSelection = true, bool stackOnOtherShapes = false, bool applyingBoolean = false, bool doNotSelect = false, float scaleOverride = -1, bool animate = true, GameObject rotationSourceShape = null)
		{
			DataModelMesh meshData = MeshManager.Instance.GetMeshData(uniqueID);
			if (meshData != null)
			{
				// Base mesh data is loaded before AddShape so that the mesh is available when the
				// canvas builds the shape.
				if (!meshData.isBaseDataLoaded)
				{
					meshData.GetBaseData(true);
				}
			}

			IsRotationHandlesOn = false;

			// Undo is skipped while applying a boolean. Nothing is selected when AddShape returns
			// null.
			GameObject newShape = AddShape("", uniqueID, pos, false, "", "", !applyingBoolean, scaleOverride, false, animate);
			if (newShape == null)
			{
				return null;
			}

			ViewShape viewShape = newShape.GetComponent<ViewShape>();
			// The new shape copies the source shape's world rotation about the given position, for
			// example when a shape is created to match an existing one.
			if (rotationSourceShape != null)
            {
				viewShape.Rotate3D(pos, rotationSourceShape.transform.rotation, CurrentTime);
            }

			HideLoadingIndicator();

			// Replaces the current selection with only the new shape. If text was selected, the
			// text panel is told that no layer is selected.
			if (!doNotSelect)
			{
				selectedShapes.Clear();
				selectedShapes.Add(newShape);
				if (isTextSelected) TextPanelState.Instance.OnLayerSelect(null, false);
				OnSelectionChanged();
			}

			// Attachment mode, boolean application and hero part sub-editing all keep the shape
			// where AddShape placed it.
			if (mode != EnuManipulationMode.Attachment && !applyingBoolean && !HeroEditor.Instance.inPartSubedit)
			{
				// During a match replay of an Action step, the shape takes its recorded position
				// instead of being raised.
				if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay && ReplayManager.Instance.CurrentReplayerState.actionType == UndoRedoType.Action)
				{
					ReplayManager.Instance.SnapShapeToMatchPosition(newShape);
				}
				else
				{
					ResetRaise(stackOnOtherShapes);
				}
			}
			if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay && !applyingBoolean)
			{
				ReplayManager.Instance.ActionMade(true, UndoRedoType.Action, false);
			}
			RefreshUndoRedoClearButtons();
			return viewShape;
		}

		/// <summary>
		/// Creates the tool shape for an MCut boolean. Its position comes from an "mcut" child of
		/// the source when one exists, otherwise from the source itself. It is added without undo
		/// or animation.
		/// </summary>
		public ViewShape AddMCutBooleanShape(Transform sourceTransform, string uniqueID)
        {
			DataModelMesh meshData = MeshManager.Instance.GetMeshData(uniqueID);
			if (meshData != null)
			{
				if (!meshData.isBaseDataLoaded)
				{
					meshData.GetBaseData(true);
				}
			}

			IsRotationHandlesOn = false;

			// If there's an mcut child in the source, use it to position the shape
			Transform defaultTransform = sourceTransform.Find("mcut");
			if (defaultTransform == null) defaultTransform = sourceTransform;

			GameObject newShape = AddShape("", uniqueID, defaultTransform.position, false, "", "", false, -1, false, false);

			ViewShape viewShape = newShape.GetComponent<ViewShape>();

			// Always set the rotation of the source shape
			viewShape.SetSnapRotation(sourceTransform.rotation, 0);

			return viewShape;
		}

		/// <summary>
		/// Shows or hides the editor's slide panel along with the tab buttons and the camera cube.
		/// Voxel designs use their own panel and block-size panel.
		/// </summary>
		public void ShowHideEditorSlidePanel(bool showPanel)
		{
			if (shapeCanvas == null)
				return;

			PanelSlider panelToShow = ReferenceManagerStart.Instance.slidePanel3D;
			if(shapeCanvas.designType == EnuDesignType.Voxel)
			{
				panelToShow = ReferenceManagerStart.Instance.slidePanelVoxel;
			}

			// Panel-related updates run only when the requested visibility differs from where the
			// panel is heading, so repeated calls with the same value do nothing here.
			if (showPanel != panelToShow.WillBeVisible)
			{
				if(panelToShow == ReferenceManagerStart.Instance.slidePanelVoxel)
				{
					ReferenceManagerStart.Instance.blockSizePanel.SetActive(showPanel);
				}

				panelToShow.SetVisible(showPanel);

				// The grid asset list is refreshed only for non-voxel designs.
				if(shapeCanvas.designType != EnuDesignType.Voxel)
                {
					PopulateAssets.Instance.UpdateGridShapes(shapeCanvas.designType);
				}

				if (ShapePanelManager.Instance)
					ShapePanelManager.Instance.EnableDisableShaperExclusiveButtons(DesignInfo.IsShaperEditor(shapeCanvas.designType));
			}

			// Tab buttons appear only when the panel is shown, the design is editable (outside
			// Competition, or allowed by Competition), and the design is not a Hero or HeroLook
			// type.
			if(showPanel &&
				(DesignManager.Instance.currentModule != EnuDesignType.Competition || Competition.Instance.CanEditSelectedDesign()) && 
				(shapeCanvas.designType != EnuDesignType.Hero && shapeCanvas.designType != EnuDesignType.HeroLook))
            {
				ReferenceManagerStart.Instance.tabButtonParent.SetActive(true);
            }
			else
            {
				ReferenceManagerStart.Instance.tabButtonParent.SetActive(false);
			}

			// The camera cube additionally requires that the user owns the design and that it was
			// loaded normally or as a template being edited.
			if (showPanel && 
				DesignManager.Instance.ownerOfCurrentDesign && 
				(DesignManager.Instance.currentModule != EnuDesignType.Competition || Competition.Instance.CanEditSelectedDesign()) && 
				(DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.none || 
				DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.editTemplate))
            {
				ReferenceManagerSplash.Instance.cameraCubeController.SetActive(true);
            }
			else
            {
				ReferenceManagerSplash.Instance.cameraCubeController.SetActive(false);
			}
		}

		/// <summary>
		/// Editor-only debug markers for each selected shape. The green sphere at the front Z face
		/// of the mesh bounds marks forward, the red sphere marks the bounds centre, and the second
		/// green sphere marks the data model's position at currentTime, so a mismatch between the
		/// view and the data shows as separated spheres.
		/// </summary>
		private void OnDrawGizmos()
		{
			if (selectedShapes.Count > 0)
			{
				Gizmos.color = Color.green;
				foreach (GameObject selectedShape in selectedShapes)
				{
					if (selectedShape == null)
						continue;

					ViewShape viewShape = selectedShape.GetComponent<ViewShape>();
					if (viewShape == null)
						continue;

					Bounds shapeBounds = viewShape.meshForDisplay.bounds;

					// Z-forward arrow
					Gizmos.DrawSphere(selectedShape.transform.localToWorldMatrix.MultiplyPoint(shapeBounds.center + new Vector3(0, 0, shapeBounds.extents.z)), 1f);

					// Show pivot (centre)
					Gizmos.color = Color.red;
					Gizmos.DrawSphere(selectedShape.transform.localToWorldMatrix.MultiplyPoint(shapeBounds.center), 1f);

					Gizmos.color = Color.green;
					Gizmos.DrawSphere(viewShape.dataModelShape.GetPosition(currentTime), 1f);
				}
			}
		}

		/// <summary>
		/// Linear scan of the selection. Every selected object must carry a ViewShape.
		/// </summary>
		public bool ShapeIDIsSelected(int shapeID)
		{
			foreach (GameObject selectedShape in selectedShapes)
			{
				if (selectedShape.GetComponent<ViewShape>().dataModelShape.modelBase.shapeID == shapeID)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Linear search of the canvas by data-model shape ID. Returns null when no shape matches.
		/// </summary>
		public ViewShape GetViewShapeByID(int shapeID)
        {
			foreach(GameObject go in shapeCanvas.ShapesInCanvas)
            {
				ViewShape vs = go.GetComponent<ViewShape>();
				if(vs.dataModelShape.modelBase.shapeID == shapeID)
                {
					return vs;
                }
            }

			return null;
		}

		/// <summary>
		/// Does nothing while the editor is disabled. Each child tweener restarts from its
		/// beginning, so the icon animation replays on every save.
		/// </summary>
		public void ShowSaveIcon()
		{
			if (isEditorEnabled)
			{
				saveIcon.SetActive(true);
				foreach (Transform child in saveIcon.transform)
				{
					UITweener i = child.GetComponent<UITweener>();
					i.ResetToBeginning();
					i.PlayForward();
				}

				// Hides itself after 3 seconds. A second call within that time restarts the
				// countdown.
				CancelInvoke("HideSaveIcon");
				Invoke("HideSaveIcon", 3f);
			}
		}

		public void HideSaveIcon()
		{
			saveIcon.SetActive(false);
		}

		/// <summary>
		/// Any pending auto-hide is cancelled first, so a new message gets its own full 3 seconds.
		/// With leaveUp set, the message stays until HideMessageAtTop is called.
		/// </summary>
		public void ShowMessageAtTop(string sText, string spriteName = "", bool leaveUp = false)
		{
			CancelInvoke("HideMessageAtTop");

			messagePanel.SetActive(true);
			messageLabel.text = sText;

			// An empty spriteName hides the sprite. Otherwise, toggling enabled off and then on
			// runs the sprite's disable and enable handlers after the name change.
			if (spriteName != "")
			{
				messageSprite.spriteName = spriteName;
				messageSprite.enabled = false;
				messageSprite.enabled = true;
			}
			else
			{
				messageSprite.enabled = false;
			}

			if (!leaveUp)
			{
				Invoke("HideMessageAtTop", 3);
			}
		}

		/// <summary>
		/// Cancelling the pending invoke stops a timer started earlier from hiding a message shown
		/// later.
		/// </summary>
		public void HideMessageAtTop()
		{
			CancelInvoke("HideMessageAtTop");
			messagePanel.SetActive(false);
		}

		/// <summary>
		/// Clears snap-face vertex colouring on every unselected shape except objToKeepDisplaying,
		/// and restores the shader of materialMaker3DObject. Passing null clears all unselected
		/// shapes.
		/// </summary>
		void ResetSnapFaceDisplays(GameObject objToKeepDisplaying)
		{
			foreach (KeyValuePair<int, GameObject> shape in shapeCanvas.ShapesDict)
			{
				GameObject shapeObject = shape.Value;

				try
				{
					ViewShape viewShape = shapeObject.GetComponent<ViewShape>();
					if (viewShape)
					{
						// Unless we're keeping the shape displaying, remove the colour on every shape in the scene
						if (!viewShape.isSelected)
						{
							if (shapeObject != objToKeepDisplaying)
							{
								if (viewShape.meshForDisplay)
								{
									// Clearing only when colours are present avoids reassigning
									// the mesh and material every frame, since Update calls this
									// on most frames.
									if (viewShape.meshForDisplay.colors.Length > 0)
									{
										viewShape.meshForDisplay.colors = new Color[0];
										viewShape.GetComponent<Renderer>().material.shader = materialMaker3DObject.shader;
									}
								}
							}
						}
					}
				}
				catch (MissingReferenceException)
				{
					Debug.LogWarning("ResetSnapFaceDisplays on null shape!");
					continue;
				}
			}
		}

		/// <summary>
		/// Accumulates per-frame seconds into a named metric on the current design, creating the
		/// key at zero the first time it is seen. For example, at 60 fps "total" grows by about 1
		/// per second of active editing.
		/// </summary>
		private void AddToEditTimeMetric(string metric)
		{
			if (!GetDesign().editTimeMetrics.ContainsKey(metric))
			{
				GetDesign().editTimeMetrics.Add(metric, 0f);
			}

			GetDesign().editTimeMetrics[metric] += Time.deltaTime;
		}

		private void Update()
		{
			// Reset the snapped face display (colour this face) when the camera or the selected object moves
			if (currentShapeAction != ShapeActionType.Move)
			{
				// Runs every frame unless a move is in progress, so colouring from face snapping
				// is cleared as soon as the camera or selection stops moving.
				ResetSnapFaceDisplays(null);

				// While orbiting, manipulation controls are rebuilt from the cached selection
				// orientation so they keep facing the camera. Zero cached vectors mean no
				// selection controls exist.
				if (currentShapeAction == ShapeActionType.CameraOrbit && selectionControlsForwardNormalised != Vector3.zero && selectionControlsUpNormalised != Vector3.zero)
				{
					if (!SnappingActive)
                    {
						if (GetDesignType() != EnuDesignType.Voxel) 
						{
							CreateManipulationControls(currentSelectionBounds, currentSelectionWorldRotation, IsGlobalPosition);
						}
						else if (VoxelPersistance.Brush != null)
                        {
							CreateVoxelManipulationControls(VoxelPersistance.BrushSourceBounds, VoxelPersistance.BrushRotationQuantised, true);
                        }
					}	
				}
			}

			// Handle resize/scale mode button images
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				if (scaleSprite != null && scaleSprite.spriteName != "MAK_Shape Controls_Scale")
				{
					scaleSprite.spriteName = "MAK_Shape Controls_Scale";
				}
			}
			else if (!GetOptionScaleProportional() &&
					 scaleSprite != null && scaleSprite.spriteName == "MAK_Shape Controls_Scale")
			{
				scaleSprite.spriteName =  "MAK_Shape Control Buttons_Free Resize";
			}

			// Logo
			ReferenceManagerSplash.Instance.logoPlane.SetActive(showLogo);
			// Placed once. The logo sits at the bottom-right corner of the screen at depth 10, and
			// its scale is proportional to the world distance spanned by the bottom edge from 80%
			// to 98% of screen width, so the logo's size follows the screen width and camera
			// projection.
			if (showLogo && !logoPositionSet)
			{
				ReferenceManagerSplash.Instance.logoPlane.transform.position = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenToWorldPoint(new Vector3(0.98f * Screen.width, 0.02f * Screen.height, 10));
				Vector3 firstPoint = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenToWorldPoint(new Vector3(0.8f * Screen.width, 0.02f * Screen.height, 10));
				float distance = (ReferenceManagerSplash.Instance.logoPlane.transform.position - firstPoint).magnitude;
				// 0.361f is the new resize factor :(
				ReferenceManagerSplash.Instance.logoPlane.transform.localScale = Vector3.one * 300 * 0.361f * distance;
				logoPositionSet = true;
			}

			if (isEditorEnabled && GetDesign() != null)
			{
				// Editing time is counted only while the user acted within the last 10 seconds, so
				// idle time is excluded. The AR, webcam, precision, panel and presenting metrics
				// add on top of "total" and can overlap.
				if(DesktopInputManager.Instance.TimeSinceLastAction < 10.0f)
				{
					GetDesign().editingTime += Time.deltaTime;
					sessionTimeInEditor += Time.deltaTime;

					AddToEditTimeMetric("total");

					if (ARManager.Instance.isAREnabled)
					{
						if (ARManager.Instance.arMode == ARManager.ARMode.NoEditing)
						{
							AddToEditTimeMetric("ar_view");
						}

						if (ARManager.Instance.arMode == ARManager.ARMode.EditingAndAR)
						{
							AddToEditTimeMetric("ar_edit");
						}

						if (ARManager.Instance.arMode == ARManager.ARMode.NoEditingAutoEnableWithTab)
						{
							AddToEditTimeMetric("ar_autotab");
						}
					}

					if(ARManager.Instance.isWebcamOn)
                    {
						AddToEditTimeMetric("ar_webcam");
					}

					if (PrecisionToolUIManager.Instance.IsPrecisionOpen)
					{
						AddToEditTimeMetric("precise");
					}

					if (UIView.IsViewVisible("Editor", "WorkspacePanel"))
					{
						AddToEditTimeMetric("workspace");
					}

					if (UIView.IsViewVisible("Editor", "PresentationPanel"))
					{
						AddToEditTimeMetric("present_panel");
					}

					if (AnnotationsManager.Instance != null && AnnotationsManager.Instance.isPresenting)
					{
						AddToEditTimeMetric("presenting");
					}
				}
			}

			if (designDisplaySelected)
            {
				if (_designDisplayLoading)
                {
					// A Failed load still runs the cleanup below, with whatever children the
					// display holds. The lineage step further down runs only for Ready.
					if (_importDesignDisplay.state == DesignDisplay.State.Ready ||
						_importDesignDisplay.state == DesignDisplay.State.Failed)
                    {
						_designDisplayLoading = false;
						HideLoadingIndicator();

						List<GameObject> importedObjects = new List<GameObject>();
						// The import offset is captured once before renumbering. Every imported ID
						// and ID reference is shifted by this same value so that links between
						// imported shapes stay consistent.
						int lastShapeID = DataModelShape.lastShapeID;

						foreach (Transform child in _importDesignDisplay.transform)
						{
							importedObjects.Add(child.gameObject);
						}

						string replacementGroupID = SocialManager.Instance.GenerateGUID();
						Dictionary<string, ViewShape> groupKings = new Dictionary<string, ViewShape>();
						Dictionary<string, Bounds> groupBounds = new Dictionary<string, Bounds>();

						foreach (GameObject go in importedObjects)
                        {
							ViewShape viewShape = go.GetComponent<ViewShape>();
							if (viewShape != null)
							{
								// Example: if lastShapeID is 40, imported shape 3 becomes 43, and
								// lastShapeID rises to the highest shifted ID seen.
								int newShapeID = viewShape.dataModelShape.modelBase.shapeID + lastShapeID;
								if (newShapeID > DataModelShape.lastShapeID)
								{
									DataModelShape.lastShapeID = newShapeID;
								}

								viewShape.name = viewShape.name.Replace(viewShape.dataModelShape.modelBase.shapeID.ToString(), newShapeID.ToString());
								DataModelShape newDataShape = new DataModelShape();
								// The data model is rebuilt through a serialize/deserialize round
								// trip, so the imported shape gets its own DataModelShape instance
								// before any field is renumbered.
								newDataShape.DoDeserialize(viewShape.dataModelShape.DoSerialize());
								newDataShape.modelBase.shapeID = newShapeID;
								viewShape.dataModelShape = newDataShape;

								if (viewShape.dataModelShape.modelBase.createdByShapes != null && viewShape.dataModelShape.modelBase.createdByShapes.Count > 0)
								{
									// With MCut, the last createdByShapes entry is left unshifted.
									// For example, [1, 2, 5] with an offset of 40 becomes [41, 42,
									// 5].
									int ignoreLastN = viewShape.dataModelShape.IsUsingMCut() ? 1 : 0;
									for (int i = 0; i < viewShape.dataModelShape.modelBase.createdByShapes.Count - ignoreLastN; ++i)
									{
										viewShape.dataModelShape.modelBase.createdByShapes[i] += lastShapeID;
									}
								}

								viewShape.dataModelShape.modelBase.booleanMaster += lastShapeID;
								viewShape.dataModelShape.modelBase.booleanStyleMaster += lastShapeID;
								viewShape.dataModelShape.modelBase.parentShapeID += lastShapeID;

								// Shapes merged by a boolean are left out of grouping and keep
								// their group UID.
								if (newDataShape.modelBase.wasMergedByBoolean == false)
								{
									// Populate list of group bounds
									if (groupBounds.ContainsKey(viewShape.dataModelShape.modelBase.groupUID))
									{
										// Bounds are keyed by the original group UID, which is
										// read before the UID is replaced below, so each source
										// group keeps separate bounds.
										groupBounds[viewShape.dataModelShape.modelBase.groupUID] = viewShape.Encapsulate(groupBounds[viewShape.dataModelShape.modelBase.groupUID]);
									}
									else
									{
										groupBounds.Add(viewShape.dataModelShape.modelBase.groupUID, viewShape.GetWorldBounds());
									}

									// Store group sources for parenting later...
									if (viewShape.dataModelShape.modelBase.isGroupKing && !groupKings.ContainsKey(viewShape.dataModelShape.modelBase.groupUID))
									{
										groupKings.Add(viewShape.dataModelShape.modelBase.groupUID, viewShape);
									}
									else if (string.IsNullOrEmpty(viewShape.dataModelShape.modelBase.groupUID))
									{
										if (!groupKings.ContainsKey(""))
										{
											groupKings.Add("", viewShape);
										}
										else if (groupKings[""].dataModelShape.GetCombinedRotation(CurrentTime) != Quaternion.identity &&
												viewShape.dataModelShape.GetCombinedRotation(CurrentTime) == Quaternion.identity)
										{
											groupKings[""] = viewShape;
										}
									}


									// Replace group UIDs with new temp id (so can regroup recently ungrouped shapes)
									viewShape.dataModelShape.modelBase.groupUID = replacementGroupID;
								}

								// All king flags are cleared here. Exactly one is set again below,
								// for the largest group.
								viewShape.dataModelShape.modelBase.isGroupKing = false;

								shapeCanvas.dataShapes.Add(viewShape.dataModelShape);
								shapeCanvas.ShapesDict.Add(viewShape.dataModelShape.modelBase.shapeID, viewShape.gameObject);
								// Reparenting to the canvas moves the shape out of the import
								// display before that display is destroyed.
								viewShape.transform.parent = shapeCanvas.canvas;
							}
							else
							{
								UIWorldNote worldNote = go.GetComponent<UIWorldNote>();
								if (worldNote != null)
								{
									// World notes also move to the canvas. Children that are
									// neither shapes nor notes stay under the display and are
									// destroyed with it.
									worldNote.transform.parent = shapeCanvas.canvas;
								}
							}
						}

						// Go through the groupBounds dictionary and use the one with the largest size
						string largestGroupUID = "";
						float largestBoundsSize = 0.0f;
						foreach (var pair in groupBounds)
						{
							// Groups are compared by squared bounds size. For example, size
							// (2,2,2) scores 12 and beats (3,1,1), which scores 11. Zero-size
							// groups never win, which leaves the empty key as the result.
							if (pair.Value.size.sqrMagnitude > largestBoundsSize)
							{
								largestBoundsSize = pair.Value.size.sqrMagnitude;
								largestGroupUID = pair.Key;
							}
						}

						if (groupKings.ContainsKey(largestGroupUID))
						{
							groupKings[largestGroupUID].dataModelShape.modelBase.isGroupKing = true;
						}
						else
                        {
							Debug.LogError("Largest group uid not found " + largestGroupUID);
                        }

						if(_importDesignDisplay.state == DesignDisplay.State.Ready)
                        {
							// Lineage is recorded only when the imported design has a base parent
							// author who is not the current user. Parent fields are copied only if
							// the current design has no base parent yet, so the first such import
							// sets lineage.
							if (_importDesignDisplay.displayedDesign.baseParentAuthorID != 0 && _importDesignDisplay.displayedDesign.baseParentAuthorID != SocialManager.Instance.m_nUserID)
							{
								GetDesign().AddDesignImportData(_importDesignDisplay.displayedDesign.baseParentUID, _importDesignDisplay.displayedDesign.baseParentAuthorName, _importDesignDisplay.displayedDesign.baseParentAuthorID);

								if(string.IsNullOrEmpty(GetDesign().baseParentUID))
								{
									GetDesign().baseParentUID = _importDesignDisplay.displayedDesign.baseParentUID;
									GetDesign().baseParentAuthorID = _importDesignDisplay.displayedDesign.baseParentAuthorID;
									GetDesign().baseParentAuthorName = _importDesignDisplay.displayedDesign.baseParentAuthorName;
									GetDesign().parentUID = _importDesignDisplay.displayedDesign.baseParentUID;
									GetDesign().parentAuthorID = _importDesignDisplay.displayedDesign.baseParentAuthorID;
									GetDesign().parentAuthorName = _importDesignDisplay.displayedDesign.baseParentAuthorName;

									if(DesignManager.Instance.selectedDesign == GetDesign() && DesignManager.Instance.selectedGalleryItemRoot.activeSelf)
                                    {
										SelectedGalleryItem.Instance.UpdateInfo(false);
									}
								}
							}

							// Import records carried by the canvas save info are also added to the
							// current design.
							if (shapeCanvas.editCanvasSaveInfo.designImportData != null)
							{
								foreach (DesignImportData did in shapeCanvas.editCanvasSaveInfo.designImportData)
								{
									GetDesign().AddDesignImportData(did.designUid, did.username, did.userId);
								}
							}
						}

						// All imported objects share one undo entry, so a single undo reverses the
						// whole import.
						AddToUndo(importedObjects, UndoRedoType.Action);
						designDisplaySelected = false;
						Destroy(_importDesignDisplay.gameObject);
						if (importedObjects.Count > 0)
						{
							SelectOrDeselectShape(importedObjects[0], false, false, false);
						}
						EvaluateMode();

						CalculateBounds();

						ReferenceManagerStart.Instance.presentationPanel.UpdateBadge(true);
					}
				}
			}
		}

		/// <summary>
		/// Returns this manager's own local-to-world matrix.
		/// </summary>
		Matrix4x4 GetContainerTransform()
		{
			return transform.localToWorldMatrix;
		}

		/// <summary>
		/// Records the selected shapes, or the unselected shapes being moved when nothing is
		/// selected, plus all their descendants. The list grows while it is being iterated, so
		/// children found later are searched too. For example, if A is selected, B's parent is A
		/// and C's parent is B, then i=0 adds B and i=1 adds C.
		/// </summary>
		public void AddSelectedAndChildrenToUndo(UndoRedoType type, PrecisionType precisionType = PrecisionType.Absolute)
		{
			List<GameObject> gos = null;
            if (selectedShapes.Count > 0)
            {
				gos = new List<GameObject>(selectedShapes);
			}
            else
            {
				gos = new List<GameObject>(unselectedObjectsMoving);
			}

			for (int i = 0; i < gos.Count; i++)
			{
				ViewShape viewShape = gos[i].GetComponent<ViewShape>();
				foreach (KeyValuePair<int, GameObject> shape in Instance.shapeCanvas.ShapesDict)
				{
					GameObject go = shape.Value;
					ViewShape vs = go.GetComponent<ViewShape>();
					if (gos.Contains(go) == false && vs.dataModelShape.modelBase.parentShapeID == viewShape.dataModelShape.modelBase.shapeID)
					{
						gos.Add(go);
					}
				}
			}

			AddToUndo(gos, type, "", null, false, precisionType);
		}

		/// <summary>
		/// The image-maker mode records no history. Each new entry clears the redo list, lowers the
		/// undo button shield and raises the redo button shield.
		/// </summary>
		public void AddToUndo(GameObject undoObject, UndoRedoType type)
		{
			if (SocialManager.Instance.isImageMaker)
				return;

			Vector3 cameraPos = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
			Vector3 cameraRot = ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles;
			// The state captures the previous lastChange value. The new timestamp is written only
			// after the state is pushed.
			DesignEditorState undoState = new DesignEditorState(shapeCanvas, undoObject, type, cameraPos, cameraRot, shapeCanvas.editCanvasSaveInfo.lastChange, SocialManager.Instance.m_sUsername);
			shapeCanvas.undoStates.Add(undoState);
			shapeCanvas.redoStates.Clear();

			if (ShapePanelManager.Instance != null)
            {
				ShapePanelManager.Instance.undoButtonShield.SetActive(false);
				ShapePanelManager.Instance.redoButtonShield.SetActive(true);
			}

			shapeCanvas.editCanvasSaveInfo.lastChange = System.DateTime.Now.Ticks;
		}

		/// <summary>
		/// Same flow as the single-object overload, but it also stores related shape IDs, the
		/// proportional-scale option and the precision type. The redo list is cleared even when the
		/// new state is dropped.
		/// </summary>
		public void AddToUndo(List<GameObject> undoObjects, UndoRedoType type, string parent_id = "", List<int> relatedShapeIDs = null, bool ignoreColourChange = false, PrecisionType precisionType = PrecisionType.Absolute)
        {
			if (SocialManager.Instance.isImageMaker)
				return;

			Vector3 cameraPos = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
			Vector3 cameraRot = ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles;
			DesignEditorState undoState = new DesignEditorState(shapeCanvas, undoObjects, relatedShapeIDs, type, cameraPos, cameraRot, GetOptionScaleProportional(), precisionType, shapeCanvas.editCanvasSaveInfo.lastChange, SocialManager.Instance.m_sUsername, parent_id);

			// With ignoreColourChange set, a new state is skipped when the last undo state is a
			// colour change on the same set of shape IDs, so repeated colour edits collapse into
			// one undo step. An empty history (a design opened with none) takes the new state.
			if(!ignoreColourChange || shapeCanvas.undoStates.Count == 0 || shapeCanvas.undoStates[shapeCanvas.undoStates.Count - 1].actionType != UndoRedoType.ColourChanged ||
				!IdListsMatch(relatedShapeIDs, shapeCanvas.undoStates[shapeCanvas.undoStates.Count - 1].relatedShapeIDList))
            {
				shapeCanvas.undoStates.Add(undoState);
			}

			shapeCanvas.redoStates.Clear();
			ReferenceManagerStart.Instance.shapePanelManager.undoButtonShield.SetActive(false);
			ReferenceManagerStart.Instance.shapePanelManager.redoButtonShield.SetActive(true);

			shapeCanvas.editCanvasSaveInfo.lastChange = System.DateTime.Now.Ticks;
		}

		/// <summary>
		/// Compares two lists as sets. Null and empty are treated as equal, and both order and
		/// duplicates are ignored, so [1, 2, 2] matches [2, 1]. A null list against a non-empty one
		/// does not match.
		/// </summary>
		private bool IdListsMatch(List<int> list1, List<int> list2)
        {
			if((list1 == null || list1.Count == 0) &&
				(list2 == null || list2.Count == 0))
            {
				return true;
            }

			if (list1 == null || list2 == null)
			{
				return false;
			}

			return new HashSet<int>(list1).SetEquals(list2);
		}

		/// <summary>
		/// Records a hero part swap by mesh type, with the added and removed part names. The hero
		/// editor's own undo and redo shields are updated instead of the shape panel's.
		/// </summary>
		public void AddToUndo(MeshType meshType, string addedPartName, string removedPartName)
		{
			if (SocialManager.Instance.isImageMaker)
				return;

			DesignEditorState undoState = new DesignEditorState(meshType, addedPartName, removedPartName, shapeCanvas.editCanvasSaveInfo.lastChange, SocialManager.Instance.m_sUsername);
			shapeCanvas.undoStates.Add(undoState);
			shapeCanvas.redoStates.Clear();

			foreach(GameObject go in HeroEditor.Instance.undoButtonShields)
            {
				go.SetActive(false);
			}

			foreach (GameObject go in HeroEditor.Instance.redoButtonShields)
			{
				go.SetActive(true);
			}

			shapeCanvas.editCanvasSaveInfo.lastChange = System.DateTime.Now.Ticks;
		}

		/// <summary>
		/// Records hero colour and hue adjustment targets for a mesh type. It follows the same
		/// push, clear-redo, shield and timestamp order as the part-swap overload.
		/// </summary>
		public void AddToUndo(MeshType meshType, Color[] crepTargets, VacuumShaders.TextureAdjustments.Adjust_HueSaturateLightness[] hueTargets)
        {
			if (SocialManager.Instance.isImageMaker)
				return;

			DesignEditorState undoState = new DesignEditorState(meshType, crepTargets, hueTargets, shapeCanvas.editCanvasSaveInfo.lastChange, SocialManager.Instance.m_sUsername);
			shapeCanvas.undoStates.Add(undoState);
			shapeCanvas.redoStates.Clear();

			foreach (GameObject go in HeroEditor.Instance.undoButtonShields)
			{
				go.SetActive(false);
			}

			foreach (GameObject go in HeroEditor.Instance.redoButtonShields)
			{
				go.SetActive(true);
			}

			shapeCanvas.editCanvasSaveInfo.lastChange = System.DateTime.Now.Ticks;
		}
	}
}
