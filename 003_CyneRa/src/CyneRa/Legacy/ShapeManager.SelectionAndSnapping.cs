/*
 * Selects, deselects and groups shapes, then snaps the selection onto a surface behind or below
 * it. SelectOrDeselectShape toggles one shape in selectedShapes. In group mode it edits groupUID
 * membership and records each touched shape's earlier state in the newest undo entry; in plain
 * mode it pulls in or drops the shape's whole group. OnSelectionChanged then refreshes the UI and
 * Selected flags and removes unselected empty text shapes. SnapSelectedShapes asks
 * SnapShapeToBelow for a candidate move per shape, applies the best one to all of them and tints
 * the hit face. The Move/Scale helpers pass a change on to shapes whose parentShapeID matches.
 */
using System;
using CyneRa.PlanetCollabScene.PlanetCameraSystem;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using DataModel;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CyneRa.Legacy
{
	public partial class ShapeManager : MonoBehaviour
	{
		/// <summary>
		/// Toggles the shape. With groupingActive or shouldAffectGroup the call edits group
		/// membership instead of plain selection, so the default arguments take the group path.
		/// ignoreGroupedShapes stops the rest of the shape's group from being pulled in or dropped.
		/// </summary>
		public void SelectOrDeselectShape(GameObject shape, bool shouldAffectGroup = true, bool ignoreGroupedShapes = false, bool fromClick = false)
		{
			ViewShape viewShape = shape.GetComponent<ViewShape>();
			if (viewShape == null)
			{
				Debug.LogError("null viewshape in SelectOrDeselectShape");
				return;
			}
			// Shapes already merged by a boolean operation cannot be selected or deselected at
			// all.
			if (viewShape.dataModelShape.modelBase.wasMergedByBoolean) return; // dont select them!
			
			// Annotations are never added to or removed from a group.
			if(shouldAffectGroup && viewShape.dataModelShape.modelBase.isAnnotation)
				return;

			if (selectedShapes.Contains(shape))
			{
				//already selected, deselect it
				if (PopupTutorials.Instance.PopupTutorialActive && PopupTutorials.Instance.ActiveTutorialName == "Bug catcher" && PopupTutorials.Instance.ActiveTutorialStep < 6) return;

				bool deselectedText = false;

				selectedShapes.Remove(shape);

				if(groupingActive | shouldAffectGroup)
				{
					// Requires at least one undo entry, and expects the caller to have pushed a
					// Group entry. A mismatch is only logged, and the snapshot still goes into
					// whatever entry is last.
					DesignEditorState undo = shapeCanvas.undoStates[shapeCanvas.undoStates.Count - 1];
					if(undo.actionType != UndoRedoType.Group)
					{
						Debug.LogError("Expected group undo type but found " + undo.actionType);
					}

					// Keeps one snapshot per shapeID per entry, so toggling a shape twice keeps
					// its state from before the first change.
					if(!undo.shapeStatesList.Where(x => x.shapeID == viewShape.dataModelShape.modelBase.shapeID).Any())
					{
						UndoRedoState shapeState = new UndoRedoState(shapeCanvas, viewShape.dataModelShape.modelBase.shapeID);
						// Snapshots without buffered model data are not stored, so undo will not
						// restore that shape.
						if(shapeState.bufferDataModelShape != null)
							undo.shapeStatesList.Add(shapeState);
					}
					
					//handle king shape situation
					if (viewShape.dataModelShape.modelBase.isGroupKing)
					{
						// A leaving king hands the role to another member first, so the remaining
						// group keeps a king.
						SetNewKingOfGroup(viewShape.dataModelShape.modelBase.groupUID, viewShape);
						viewShape.dataModelShape.modelBase.isGroupKing = false;
					}

					// An empty groupUID is what every check in this file treats as "not grouped".
					viewShape.dataModelShape.modelBase.groupUID = "";
						
					//show wireframe if in grouping mode
					if(groupingActive)
					{
						// In grouping mode a shape outside the group is drawn as a wireframe with
						// the not-in-group material and its normal renderer is hidden. The
						// wireframe is created on first use and reused afterwards.
						if (viewShape.wireframeObject == null)
						{
							viewShape.wireframeObject = viewShape.AddWireframeObject(viewShape.gameObject.transform, viewShape.meshForDisplay, wireframeMaterialNotInGroup);
						}
						else
						{
							viewShape.wireframeObject.SetActive(true);
						}
						shape.GetComponent<Renderer>().enabled = false;
					}

					//play sound effect
					if(fromClick)
						MasterAudio.PlaySoundAndForget("RemoveShapeFromGroup");
				}
				else
				{
					//remove everything in the same group
					if(viewShape.dataModelShape.modelBase.groupUID != string.Empty && !ignoreGroupedShapes)
					{
						// Plain deselection drops every selected member of the same group, not
						// just the clicked shape.
						foreach(var s in Instance.shapeCanvas.ShapesDict)
						{
							GameObject go = s.Value;
							ViewShape otherViewShape = go.GetComponent<ViewShape>();
							if(otherViewShape.dataModelShape.modelBase.groupUID == viewShape.dataModelShape.modelBase.groupUID &&
								selectedShapes.Contains(go)
							)
							{
								selectedShapes.Remove(go);
							}
						}
					}

					//play sound effect
					if(fromClick)
						MasterAudio.PlaySoundAndForget("DeselectShape");
				}

				//close text panel if needed
				if(isTextSelected && selectedText == shape)
				{
					// If the text being edited was deselected, the text panel closes and
					// FindAndSelectTextLayer picks another text layer.
					TextPanelState.Instance.OnLayerSelect(null, false);
					deselectedText = true;
				}

				if(deselectedText)
				{
					FindAndSelectTextLayer();
				}
			}
			else
			{
				//select shape
				if(!groupingActive && !shouldAffectGroup)
					selectedShapes.Clear();
				
				// In plain mode the list was just cleared, so this shape becomes
				// selectedShapes[0]; in group mode it is appended.
				selectedShapes.Add(shape);

				if(groupingActive | shouldAffectGroup)
				{
					// The group takes its id from the first selected shape. If that shape has
					// none, it gets a new GUID and becomes king. Example: in grouping mode, select
					// A (ungrouped), so A gets id G and is king; then select B, and B is given G.
					string groupUID = selectedShapes[0].GetComponent<ViewShape>().dataModelShape.modelBase.groupUID;

					if(groupUID == string.Empty)
					{
						groupUID = SocialManager.Instance.GenerateGUID();
						selectedShapes[0].GetComponent<ViewShape>().dataModelShape.modelBase.groupUID = groupUID;
						selectedShapes[0].GetComponent<ViewShape>().dataModelShape.modelBase.isGroupKing = true;
					}

					List<GameObject> shapesInGroup = new List<GameObject>();
					shapesInGroup.Add(shape);

					// If the clicked shape already belongs to a group, every member of that group
					// joins the first shape's group. Those members, other than the clicked shape
					// itself, lose their king flag so only one king remains.
					if(viewShape.dataModelShape.modelBase.groupUID != string.Empty && !ignoreGroupedShapes)
					{
						string selectedGroupID = viewShape.dataModelShape.modelBase.groupUID;
						//select everything in the same group
						foreach (var s in Instance.shapeCanvas.ShapesDict)
						{
							GameObject go = s.Value;
							ViewShape otherViewShape = go.GetComponent<ViewShape>();

							if (otherViewShape.dataModelShape.modelBase.groupUID == selectedGroupID &&
								!shapesInGroup.Contains(go)
							)
							{
								if(otherViewShape.dataModelShape.modelBase.isGroupKing)
									otherViewShape.dataModelShape.modelBase.isGroupKing = false;
									
								shapesInGroup.Add(go);

								if (!selectedShapes.Contains(go))
								{
									selectedShapes.Add(go);
								}
							}
						}
					}

					//set groupID of all these to be the same as that of first one in list
					foreach (var select in shapesInGroup)
					{
						ViewShape sView = select.GetComponent<ViewShape>();

						// Same snapshot rule as on deselection, taken before groupUID is
						// overwritten so undo can restore the old id.
						DesignEditorState undo = shapeCanvas.undoStates[shapeCanvas.undoStates.Count - 1];
						if(undo.actionType != UndoRedoType.Group)
						{
							Debug.LogError("Expected group undo type but found " + undo.actionType);
						}

						if(!undo.shapeStatesList.Where(x => x.shapeID == sView.dataModelShape.modelBase.shapeID).Any())
						{
							UndoRedoState shapeState = new UndoRedoState(shapeCanvas, sView.dataModelShape.modelBase.shapeID);
							if(shapeState.bufferDataModelShape != null)
								undo.shapeStatesList.Add(shapeState);
						}

						sView.dataModelShape.modelBase.groupUID = groupUID;

						//hide wireframe if in grouping mode
						if(groupingActive)
						{
							// Members of the group are drawn normally again, the reverse of the
							// wireframe state used for shapes outside it.
							if(sView.wireframeObject != null)
							{
								sView.HideWireframe();
							}
							select.GetComponent<Renderer>().enabled = true;
						}
					}

					//play sound effect
					if(fromClick)
						MasterAudio.PlaySoundAndForget("AddShapeToGroup");
				}
				else
				{
					//select everything in the same group
					if(viewShape.dataModelShape.modelBase.groupUID != string.Empty && !ignoreGroupedShapes)
					{
						// Plain selection adds every other member of the clicked shape's group.
						foreach (var s in Instance.shapeCanvas.ShapesDict)
						{
							GameObject go = s.Value;
							ViewShape otherViewShape = go.GetComponent<ViewShape>();
							if (otherViewShape.dataModelShape.modelBase.groupUID == viewShape.dataModelShape.modelBase.groupUID &&
								!selectedShapes.Contains(go)
							)
							{
								selectedShapes.Add(go);
							}
						}
					}

					//play sound effect
					if(fromClick)
						MasterAudio.PlaySoundAndForget("SelectShape");
				}

				// The text panel opens only when a single text shape is selected outside grouping
				// mode. Otherwise an open text panel is closed, unless multi-select is on.
				if (viewShape.dataModelShape.modelBase.isText && !groupingActive && selectedShapes.Count == 1)
				{
					TextPanelState.Instance.OnLayerSelect(shape, true);
				}
				else if (!isMultiSelect && isTextSelected)
				{
					TextPanelState.Instance.OnLayerSelect(null, false);
				}

				// _lastSelectedShape follows the group king rather than the clicked shape.
				GameObject king = GetGroupKing();
				if (king != null)
				{
					ViewShape viewShapeKing = king.GetComponent<ViewShape>();
					_lastSelectedShape = viewShapeKing;
				}
			}

			// Runs after both branches. The king's current positions become the baseline that
			// later moves are measured from.
			ReferenceManagerStart.Instance.ShowHideColorEditIcon(false);
			_lastShapeActionForDisplay = ShapeActionType.None;
			GameObject shapeKing = GetGroupKing();
			if (shapeKing != null)
			{
				previousLocalPosition = shapeKing.transform.localPosition;
				previousWorldPosition = shapeKing.transform.position;
			}

			EvaluateMode();
		}

		/// <summary>
		/// Refreshes everything that depends on the selection. Bounds are recalculated before the
		/// select/deselect event fires, so listeners see the new bounds.
		/// </summary>
		public void OnSelectionChanged()
		{
			colorWasSetSinceSelection = false;
			DesignManager.Instance.customColour.CloseCustomColourPanelOnly();

			CalculateBounds();

			EventDelegatemanager.ShapeSelectAndDeselect();

			EvaluateMode();

			bool showSelectedShape = false;
			// Group and ungroup buttons are disabled with fewer than two selected; nothing here
			// enables them again.
			if (selectedShapes.Count < 2)
			{
				if (groupButton != null)
					groupButton.isEnabled = false;
				if (ungroupButton != null)
					ungroupButton.isEnabled = false;
				if(selectedShapes.Count == 1)
				{
					ViewShape viewShape = selectedShapes[0].GetComponent<ViewShape>();
					string dataModelShapeName = viewShape.dataModelMesh.GetLocalisedName();
					if (!string.IsNullOrEmpty(dataModelShapeName))
					{
						dataModelShapeName = dataModelShapeName.Trim();
					}

					// The name label is shown only for a single selected shape whose mesh is not
					// generated and is neither of the two named meshes.
					if (viewShape.dataModelMesh.meshName != "Shapey" && viewShape.dataModelMesh.meshName != "notey" && !viewShape.dataModelMesh.isGenerated)
					{
						ReferenceManagerStart.Instance.selectedShapeNameLabel.text = dataModelShapeName;
						showSelectedShape = true;
					}
				}
			}
			ReferenceManagerStart.Instance.selectedShapeNameLabel.gameObject.SetActive(showSelectedShape);
			
			
			// The selection is copied because selectedShapes is briefly replaced by the empty-text
			// list so DeleteShape removes only those shapes. It is then restored. DeleteShape is
			// called even when that list is empty.
			List<GameObject> selectedShapesWithoutEmptyText = new List<GameObject>(selectedShapes);
			List<GameObject> emptyText = new List<GameObject>();
			foreach(var s in Instance.shapeCanvas.ShapesDict)
			{
				GameObject go = s.Value;
				ViewShape viewShape = go.GetComponent<ViewShape>();
				bool shapeIsSelected = selectedShapes.Contains(go);
				
				// Unselected text shapes with an empty string are removed. The canvas is first
				// undone back to the latest AddShape entry.
				if(!shapeIsSelected && viewShape.dataModelShape.modelBase.isText && viewShape.dataModelShape.modelBase.text == "")
				{	//get rid of text with no string
					emptyText.Add(go);
					DesignEditorState undoStateToRevertTo = null;
					// Walks from the newest entry down and stops at the first AddShape entry, or
					// at index 1, since index 0 is never read. Example: Count 5 with entry 4 Move
					// and entry 3 AddShape undoes to entry 3. With Count of 1 or less, null is
					// passed to Undo.
					for(int i = shapeCanvas.undoStates.Count-1; i > 0 && (undoStateToRevertTo == null || undoStateToRevertTo.actionType != UndoRedoType.AddShape); --i)
						undoStateToRevertTo = shapeCanvas.undoStates[i];

					shapeCanvas.Undo(undoStateToRevertTo, false, true);
				}
				// Every shape's Selected flag is synced, including the empty text shapes about to
				// be deleted.
				viewShape.Selected = shapeIsSelected;
			}
			selectedShapes = emptyText;
			DeleteShape(true, false, true);
			selectedShapes = selectedShapesWithoutEmptyText;

			// The shape menu closes as soon as the selection becomes empty.
			if(selectedShapes != null && menuControl != null && selectedShapes.Count == 0 && menuControl.open)
			{
				menuControl.CloseInstant();
			}

			// In AR, when not presenting, the AR platform object is visible only while something
			// is selected.
			if (ARManager.Instance && ARManager.Instance.isAREnabled && AnnotationsManager.Instance != null && !AnnotationsManager.Instance.isPresenting)
			{
				ReferenceManagerEditor.Instance.simpleARPlatformObject.SetActive(selectedShapes.Count > 0);
			}

			OnSelectedShapesChanged?.Invoke(selectedShapes);
		}

		/// <summary>
		/// True only when at least one selected object has model data and every non-null one is an
		/// annotation. Null entries are skipped. An entry without a ViewShape or model data makes
		/// the result false, and voxel designs always return false.
		/// </summary>
		private bool IsAnnotationSelected()
		{
			if (shapeCanvas.designType == EnuDesignType.Voxel) return false;
			
			if (selectedShapes == null || selectedShapes.Count == 0) return false;

			bool selectedShapeHasData = false;
			bool noNonAnnotationsSelected = true;
			
			foreach (var selectedShape in selectedShapes)
			{
				if (selectedShape == null) continue;

				ViewShape viewShape = selectedShape.GetComponent<ViewShape>();

				if (viewShape == null || viewShape.dataModelShape == null)
				{
					noNonAnnotationsSelected = false;
					break;
				}
				selectedShapeHasData = true;

				if (!viewShape.dataModelShape.modelBase.isAnnotation)
				{
					noNonAnnotationsSelected = false;
					break;
				}
			}

			return selectedShapeHasData && noNonAnnotationsSelected;
		}
		
		
		/// <summary>
		/// Moves direct children of parentID by delta. Grouped children are skipped. A shape whose
		/// parentShapeID equals its own shapeID is logged and not moved.
		/// </summary>
		public void MoveAllShapesWithParent(int parentID, Vector3 delta, float time)
		{
			foreach (var s in Instance.shapeCanvas.ShapesDict)
			{
				GameObject go = s.Value;
				ViewShape viewShape = go.GetComponent<ViewShape>();

				if (viewShape.dataModelShape.modelBase.parentShapeID == parentID && viewShape.dataModelShape.modelBase.groupUID == string.Empty)
				{
					if (viewShape.dataModelShape.modelBase.shapeID == viewShape.dataModelShape.modelBase.parentShapeID)
					{
						Debug.LogError("Shape parented to itself! " + parentID);
					}
					else
						viewShape.Move(delta, time, true, true);
				}
			}
		}

		/// <summary>
		/// Unlike the move helper, this also scales grouped children and has no self-parent check.
		/// </summary>
		public void ScaleAllShapesWithParent(int parentID, Vector3 center, Vector3 scale, float time)
		{
			foreach (var s in Instance.shapeCanvas.ShapesDict)
			{
				GameObject go = s.Value;
				ViewShape viewShape = go.GetComponent<ViewShape>();

				if (viewShape.dataModelShape.modelBase.parentShapeID == parentID)
				{
					viewShape.Scale(center, scale, false, time);
				}
			}
		}

		/// <summary>
		/// Allocates a new array on every call. It returns the eight corners of the mesh's local
		/// bounds in world space: indices 0–3 are the minimum-z face and 4–7 the maximum-z face.
		/// Within each face the order is +y then −y, and −x before +x.
		/// </summary>
		public Vector3[] GetBoundsPointsNoAlloc(GameObject go)
		{
			Vector3[] points = new Vector3[8];

			MeshFilter meshFilter = go.GetComponent<MeshFilter>();
			// With no MeshFilter the array is filled with the object's position but null is
			// returned, so callers must check for null.
			if (meshFilter == null)
			{
				Debug.LogWarning("No MeshFilter on object");
				for (int i = 0; i < 8; ++i)
				{
					points[i] = go.transform.position;
				}

				return null;
			}

			Transform shapeTransform = go.transform;

			Vector3 center = meshFilter.mesh.bounds.center;
			Vector3 extents = meshFilter.mesh.bounds.extents;

			points[0] = shapeTransform.TransformPoint(new Vector3(center.x - extents.x, center.y + extents.y, center.z - extents.z));
			points[1] = shapeTransform.TransformPoint(new Vector3(center.x + extents.x, center.y + extents.y, center.z - extents.z));
			points[2] = shapeTransform.TransformPoint(new Vector3(center.x - extents.x, center.y - extents.y, center.z - extents.z));
			points[3] = shapeTransform.TransformPoint(new Vector3(center.x + extents.x, center.y - extents.y, center.z - extents.z));
			points[4] = shapeTransform.TransformPoint(new Vector3(center.x - extents.x, center.y + extents.y, center.z + extents.z));
			points[5] = shapeTransform.TransformPoint(new Vector3(center.x + extents.x, center.y + extents.y, center.z + extents.z));
			points[6] = shapeTransform.TransformPoint(new Vector3(center.x - extents.x, center.y - extents.y, center.z + extents.z));
			points[7] = shapeTransform.TransformPoint(new Vector3(center.x + extents.x, center.y - extents.y, center.z + extents.z));

			return points;
		}

		/// <summary>
		/// Candidates come from selectedShapes, or from unselectedObjectsMoving when nothing is
		/// selected. The winner has the smallest dot product of its delta with the camera's
		/// forward, meaning the move reaching furthest toward the camera. Example: dots −0.5 and 2
		/// pick −0.5. SnapShapeToBelow also rewrites parentShapeID and tints faces for every
		/// candidate, not only the winner.
		/// </summary>
		public bool SnapSelectedShapes(bool addUndo = false)
		{
			float closestDotToCamera = float.MaxValue;
			Vector3 moveDelta = Vector3.zero;
			Quaternion snapRotation = Quaternion.identity;
			RaycastHit hit = new RaycastHit();
			ViewShape snappingShape = null;

			bool shapeSnapped = false;

			foreach(var go in selectedShapes.Count > 0 ? selectedShapes : unselectedObjectsMoving)
			{
				if(go == null)
				{
					continue;
				}

				Vector3 delta;
				Quaternion snapRot;
				RaycastHit currentHit;
				if(SnapShapeToBelow(go, out delta, out snapRot, out currentHit, false, addUndo))
				{
					float dot = Vector3.Dot(delta, ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward);
					if(dot < closestDotToCamera)
					{
						closestDotToCamera = dot;
						moveDelta = delta;
						snapRotation = snapRot;
						snappingShape = go.GetComponent<ViewShape>();
						hit = currentHit;
						shapeSnapped = true;
					}
				}
			}
			
			if(shapeSnapped)
			{
				// Undo is recorded here only when asked and the snap-upright option is off.
				if(addUndo && !GetOptionSnapRotateUpright())
				{
					AddToUndo(selectedShapes.Count > 0 ? selectedShapes : unselectedObjectsMoving, UndoRedoType.RotateShape);
				}

				// The shape's current tilt about −forward is applied on top of the snap rotation,
				// so snapping keeps the tilt. The resulting rotation change, new times inverse
				// old, is passed to child shapes.
				float currentTilt = snappingShape.dataModelShape.GetRotation(currentTime);
				Quaternion originalShapeRotation = snappingShape.transform.rotation;
				snappingShape.transform.localRotation = snapRotation * Quaternion.AngleAxis(currentTilt, -Vector3.forward);

				Quaternion rotationDelta = snappingShape.gameObject.transform.rotation * Quaternion.Inverse(originalShapeRotation);
				
				snappingShape.RotateAllChildShapes(snappingShape.gameObject.transform.position, rotationDelta, currentTime);
				
				// For voxel meshes the delta is recomputed. The mesh centre is placed half its
				// local depth back from the hit point, along the shape's world z, so its +z face
				// rests on the hit.
				if(MeshManager.Instance.GetMeshData(snappingShape.dataModelShape.modelBase.meshUID).meshType == MeshType.Voxel)
				{
					Bounds shapeBounds = snappingShape.meshForDisplay.bounds;
					Vector3 shapeCenter = snappingShape.transform.localToWorldMatrix.MultiplyPoint(shapeBounds.center);
					
					Vector3 hitCenter = hit.point;
					
					Vector3 localOffset = new Vector3(0,0,shapeBounds.extents.z);
					Vector3 worldOffset = snappingShape.transform.localToWorldMatrix.MultiplyVector(localOffset);
					moveDelta = (hitCenter - worldOffset) - shapeCenter;
				}

				// The view transform and the data model get the same delta, and the snap rotation
				// is stored at currentTime.
				snappingShape.transform.localPosition += moveDelta;
				snappingShape.dataModelShape.Move(moveDelta, currentTime, true);
				snappingShape.dataModelShape.SetSnapRotation(snapRotation, currentTime);

				// Other shapes follow by the same delta only; they are not rotated.
				foreach(var go in selectedShapes.Count > 0 ? selectedShapes : unselectedObjectsMoving)
				{
					if(go == null || go == snappingShape.gameObject)
					{
						continue;
					}

					ViewShape viewShape = go.GetComponent<ViewShape>();
					if(viewShape != null)
					{
						viewShape.Move(moveDelta, currentTime, true, true);
					}
				}

				Mesh mesh = null;
				Material material = null;
				// Highlights the face that was hit on the other shape. Vertices whose normal has a
				// dot product above 0.8 with the hit normal, within about 36.9°, get snapColor and
				// the rest white. This is done only for meshes under 1000 vertices, and it
				// overwrites mesh.colors and the material's shader.
				ViewShape viewShapeOtherObject = hit.collider != null ? hit.collider.GetComponent<ViewShape>(): null;
				if(viewShapeOtherObject != null && viewShapeOtherObject.GetComponent<Renderer>() != null)
				{
					mesh = viewShapeOtherObject.meshForDisplay;
					if(viewShapeOtherObject.GetComponent<Renderer>() != null)
					{
						material = viewShapeOtherObject.GetComponent<Renderer>().material;
					}
				}

				if (mesh != null && material != null && mesh.vertexCount < 1000)
				{
					Color[] vColours = new Color[mesh.vertexCount];
					for (int i = 0; i < mesh.vertexCount; ++i)
					{
						if(Vector3.Dot(mesh.normals[i], hit.normal) > 0.8f)
						{
							vColours[i] = snapColor;
						}
						else
						{
							vColours[i] = Color.white;
						}
					}

					mesh.colors = vColours;
					material.shader = Shader.Find("Custom/VertexColored");
					ResetSnapFaceDisplays(hit.collider.gameObject);
				}
				else if(hit.collider != null && hit.collider.tag == "BackGround")
				{
					// Hitting the background resets highlights against the base's inner renderer.
					ResetSnapFaceDisplays(ReferenceManagerEditor.Instance.baseInnerRenderer.gameObject);
				}
				else
				{
					ResetSnapFaceDisplays(null);
				}
			}

			return shapeSnapped;
		}

		/// <summary>
		/// Returns whether a target surface was found. moveDelta runs from a reference point on the
		/// shape to the hit point. snapRotation is set only in the ray-from-object path, and both
		/// paths may leave parentShapeID or face highlights changed.
		/// </summary>
		public bool SnapShapeToBelow(GameObject shape, out Vector3 moveDelta, out Quaternion snapRotation, out RaycastHit hit, bool attachmentMode = false, bool addUndoState = false)
		{
			ViewShape viewShape = shape.GetComponent<ViewShape>();
			Camera editorCamera = ReferenceManagerSplash.Instance.editorShapesCamera;
			int layer = 1 << LayerMask.NameToLayer("Shapes");

			Ray ray = new Ray();
			bool hasHit = true;
			moveDelta = Vector3.zero;
			snapRotation = Quaternion.identity;


			// With fewer than two selected, a shape that is not snapping, and no attachment mode
			// or attaching tool, nothing is cast.
			if (selectedShapes.Count < 2 && !viewShape.dataModelShape.modelBase.isSnapping && mode != EnuManipulationMode.Attachment)
			{
				// && binds tighter than ||, so this reads: no tool, or a tool that is not
				// attaching.
				if(SnappingTool == null || SnappingTool && !SnappingTool.IsAttaching)
				{
					hit = new RaycastHit();
					return false;
				}
			}

			GameObject kingGO = GetGroupKing();
			if(kingGO == null)
			{
				Debug.LogWarning("Attempted SnapShapeToBelow with nothing selected. Should never get here!");
				moveDelta = Vector3.zero;
				hit = new RaycastHit();
				return false;
			}
			// With two or more selected, the king's isSnapping flag and transform are used in
			// place of this shape's.
			ViewShape kingViewShape = (selectedShapes.Count < 2) ? viewShape : kingGO.GetComponent<ViewShape>();
			if(selectedShapes.Count >= 2 && !kingViewShape.dataModelShape.modelBase.isSnapping)
			{
				hit = new RaycastHit();
				return false;
			}

			Bounds boundsForUse = viewShape.meshForDisplay.bounds;
			Vector3 shapeOrigin = shape.transform.localToWorldMatrix.MultiplyPoint(boundsForUse.center);

			// Free mode: a ray starts beyond the shape on the far side from the camera and is cast
			// back toward the camera. The offset is 2 × (|dir|·|selection size|) along the
			// camera-to-shape direction. Example: dir (0,0,1) and size (1,1,3) give an offset of
			// 6.
			if (!GetOptionSnapRotateUpright() && SnappingTool && !SnappingTool.IsAttaching) 
			{
				Vector3 dirToCamera = shapeOrigin - editorCamera.transform.position;
				Vector3 dirToCameraNorm = dirToCamera.normalized;
				Vector3 currentSelectBoundsWorldSize = kingViewShape.transform.localToWorldMatrix.MultiplyVector(currentSelectionBounds.size);
				Vector3 initialPoint = shapeOrigin + (2.0f * Vector3.Dot(new Vector3(Mathf.Abs(dirToCameraNorm.x), Mathf.Abs(dirToCameraNorm.y), Mathf.Abs(dirToCameraNorm.z)),
					new Vector3(Mathf.Abs(currentSelectBoundsWorldSize.x), Mathf.Abs(currentSelectBoundsWorldSize.y), Mathf.Abs(currentSelectBoundsWorldSize.z))) * dirToCameraNorm);
				ray = new Ray(initialPoint, -dirToCameraNorm);

				if (Physics.Raycast(ray, out hit, float.PositiveInfinity, layer))
				{
					// Steps surfaceThicknessThreshold past control handles and shapes outside this
					// shape's group. Reaching the background ends the search, and origHitPoint
					// falls back to the bounds centre.
					while(hasHit && (hit.collider.tag == "ManipulationControls" || !shapeCanvas.ShapeInGroup(hit.collider.gameObject, shape)))
					{
						ray.origin = hit.point - surfaceThicknessThreshold * dirToCameraNorm;
						hasHit = Physics.Raycast(ray, out hit, float.PositiveInfinity, layer);
						if(hasHit && hit.collider != null && hit.collider.tag == "BackGround")
						{
							hasHit = false;
						}
					}
				}
				else
				{
					hasHit = false;
				}

				Vector3 origHitPoint = shapeOrigin;
				if (hasHit)
				{
					origHitPoint = hit.point;
				}

				// Second ray: from the camera through the shape, skipping the shape, its group and
				// its children, to the first other surface. The delta carries the shape's far
				// surface onto that surface.
				hasHit = true;
				ray = new Ray(editorCamera.transform.position, dirToCameraNorm);
				if (Physics.Raycast(ray, out hit, float.PositiveInfinity, layer))
				{
					while(hasHit && (hit.collider.tag == "ManipulationControls" || hit.collider.gameObject == shape || shapeCanvas.ShapeInGroup(hit.collider.gameObject, shape) || shapeCanvas.ShapeHasParent(hit.collider.gameObject, shape)))
					{
						ray.origin = hit.point + surfaceThicknessThreshold * dirToCameraNorm;
						hasHit = Physics.Raycast(ray, out hit, float.PositiveInfinity, layer);
					}
				}
				else
				{
					hasHit = false;
				}


				if (hasHit)
				{
					moveDelta = hit.point - origHitPoint;
				}
			}
			else
			{
				//raycast from object
				Vector3 worldPos = shape.transform.localToWorldMatrix.MultiplyPoint(boundsForUse.center + new Vector3(0,0,boundsForUse.extents.z));
				Quaternion rotationToMake = Quaternion.identity;
				Vector3 previousPosition = viewShape.dataModelShape.GetPosition(currentTime);
				// Ray-from-object mode: the ray starts 100 units behind the centre of the bounds'
				// +z face and runs along the camera's forward. In attachment mode it runs along
				// the shape's own forward instead.
				ray = new Ray(worldPos - 100f * editorCamera.transform.forward, editorCamera.transform.forward);

				if(attachmentMode)
				{
					ray = new Ray(worldPos - 100f * shape.transform.forward, shape.transform.forward);
				}

				if (Physics.Raycast(ray, out hit, float.PositiveInfinity, layer))
				{
					ViewShape selectedViewShape = shape.GetComponent<ViewShape>();
					ViewShape rayHitViewShape = hit.collider.gameObject.GetComponent<ViewShape>();
					// Skips controls, the shape, its children and, when the shape is grouped, its
					// group members. In attachment mode it also skips the background and, if
					// another shape is first in the selection, anything but that first shape.
					while(hasHit && (hit.collider.tag == "ManipulationControls" || 
						hit.collider.gameObject == shape ||
						shapeCanvas.ShapeHasParent(hit.collider.gameObject, shape) ||
						selectedViewShape.dataModelShape.modelBase.groupUID != "" &&
						rayHitViewShape != null && rayHitViewShape.dataModelShape.modelBase.groupUID == selectedViewShape.dataModelShape.modelBase.groupUID ||
						(attachmentMode && (hit.collider.tag == "BackGround" || (selectedShapes.Count > 0 && selectedShapes[0] != shape && selectedShapes[0] != hit.collider.gameObject)))))
					{
						ray.origin = hit.point + surfaceThicknessThreshold * editorCamera.transform.forward;
						if(attachmentMode)
						{
							ray.origin = hit.point + surfaceThicknessThreshold * shape.transform.forward;
						}
						hasHit = Physics.Raycast(ray, out hit, float.PositiveInfinity, layer);
						rayHitViewShape = hasHit ? hit.collider.gameObject.GetComponent<ViewShape>() : null;
					}

					if(hasHit)
					{
						// Undo here records only the first selected shape.
						if(addUndoState && selectedShapes.Count > 0)
						{
							AddToUndo(selectedShapes[0], UndoRedoType.RotateShape);
						}
						// The rotation points the shape's forward into the surface (against the
						// hit normal), with Vector3.back as the up hint.
						rotationToMake = Quaternion.LookRotation(-hit.normal, Vector3.back); //set rotation to line up with normal
						Vector3 hitPoint2 = hit.point;
						moveDelta = hitPoint2 - worldPos;
						snapRotation = rotationToMake;

						Mesh hitMesh = null;
						Material hitShapeMaterial = null;
						ViewShape hitViewShape = hit.collider.GetComponent<ViewShape>();
						if(hitViewShape)
						{
							hitMesh = hitViewShape.meshForDisplay;
							hitShapeMaterial = hitViewShape.GetComponent<Renderer>().material;
							// Snapping makes the hit shape the parent. Anything without a
							// ViewShape, such as the background, gives −1.
							viewShape.dataModelShape.modelBase.parentShapeID = hitViewShape.dataModelShape.modelBase.shapeID;
						}
						else
						{ 
							viewShape.dataModelShape.modelBase.parentShapeID = -1;
						}

						
						if (hitMesh != null && hitShapeMaterial != null && hitMesh.vertexCount < 1000)
						{
							Color[] vColours = new Color[hitMesh.vertexCount];
							for (int i = 0; i < hitMesh.vertexCount; ++i)
							{
								if(Vector3.Dot(hitMesh.normals[i], hit.normal) > 0.8f)
								{
									// A fixed highlight colour, unlike the snapColor used by
									// SnapSelectedShapes; the 0.8 and 1000-vertex limits match.
									vColours[i] = new Color(0.9529412f, 0.47058824f, 0.1254902f);
								}
								else
								{
									vColours[i] = Color.white;
								}
							}

							hitMesh.colors = vColours;
							hitShapeMaterial.shader = Shader.Find("Custom/VertexColored");
							ResetSnapFaceDisplays(hit.collider.gameObject);
						}
						else
						{
							ResetSnapFaceDisplays(null);
						}
					}
				}
				
				// Clears highlights when nothing was found; free mode never touches highlights.
				if(!hasHit)
				{
					ResetSnapFaceDisplays(null);
				}
			}

			return hasHit;
		}
	}
}
