using System;
using CyneRa.PlanetCollabScene.PlanetCameraSystem;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Doozy.Engine;
using Doozy.Engine.UI;
using Shapes;
using CyneRa.Common.InputSystem;
using UnityEngine;
using JetBrains.Annotations;
using UnityEngine.UI;
using DataModel;
#if !UNITY_WEBGL
#endif
using Unity.Mathematics;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;
using MCut_Dotnet;
using TMPro;
using CyneRa.Common;
using CyneRa.FishNetModule.Common;
using CyneRa.Legacy.OldPlanet;
using CyneRa.PlanetCollabScene;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;
using UI = Doozy.Engine.UI;
#if UNITY_WEBGL
using File = System.IO.File;
#endif
namespace CyneRa.Legacy
{
	public partial class ShapeManager : MonoBehaviour
	{
		private void CancelCSGResults()
		{
			foreach (KeyValuePair<int, GameObject> pair in Instance.shapeCanvas.ShapesDict)
			{
				GameObject shape = pair.Value;
				ViewShape thisViewShape = shape.GetComponent<ViewShape>();
				if (!thisViewShape.dataModelShape.modelBase.wasMergedByBoolean &&!thisViewShape.dataModelShape.modelBase.isAnnotation)
				{
					// A subtracted or added shape must not still appear after cancelling Boolean
					if (thisViewShape.dataModelShape.modelBase.modifiers.Contains(ModifierType.Subtraction))
					{
						thisViewShape.RemoveModifier(ModifierType.Subtraction);
						thisViewShape.dataModelShape.RemoveModifier(ModifierType.BooleanHider);
					}
					else if (thisViewShape.dataModelShape.modelBase.modifiers.Contains(ModifierType.Addition))
					{
						thisViewShape.RemoveModifier(ModifierType.Addition);
						thisViewShape.dataModelShape.RemoveModifier(ModifierType.BooleanHider);
					}

					if (thisViewShape.appliedCSG)
					{
						thisViewShape.OnMeshChanged();
						thisViewShape.EvaluateShape(currentTime, alreadyUpdated: false);
					}
					else if (thisViewShape.mergedByCSG != ModifierType.None)
					{
						if (thisViewShape.collisionObject.TryGetComponent(out CsgUnityMaster.CSGObject csgComponent))
						{
							Destroy(csgComponent);
						}
					}

					thisViewShape.collisionObject.GetComponent<Renderer>().enabled = false;
					shape.GetComponent<Renderer>().enabled = true;
				}
			}
		}

		public void ToggleGrouping()
		{
			groupingActive = !groupingActive;

			if (groupingActive)
			{
				Vector3 initialCamPosition = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
				Vector3 initialCamRotation = ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles;
				DesignEditorState designEditorState = new DesignEditorState(shapeCanvas, selectedShapes, null, UndoRedoType.ActionTypeGrouping_13, initialCamPosition,
					initialCamRotation, GetOptionScaleProportional(), PrecisionType.None, shapeCanvas.editCanvasSaveInfo.lastChange, SocialManager.Instance.m_sUsername, "");
				shapeCanvas.undoStates.Add(designEditorState);

				// Save initial state to show "no change" on Cancel
				foreach (KeyValuePair<int, GameObject> pair in Instance.shapeCanvas.ShapesDict)
				{
					GameObject shape = pair.Value;
					_initialGroups.Add(shape.GetComponent<ViewShape>().dataModelShape.modelBase.shapeID, shape.GetComponent<ViewShape>().dataModelShape.modelBase.groupUID);
				}

				foreach (GameObject shape in selectedShapes)
				{
					_initialShapes.Add(shape);
				}

				// Appease heroic tutorial gods
				if (ReferenceManagerStart.Instance.challengePanel.activeSelf) {
					ChallengeManager.Instance.GetStartedButtonPressed();
				}

				ShowOrHidePanelShields(true);

				// Talk about hard coding! //
				if (selectedShapes[0].GetComponent<ViewShape>().dataModelShape.modelBase.groupUID == string.Empty)
				{
					selectedShapes[0].GetComponent<ViewShape>().dataModelShape.modelBase.groupUID = SocialManager.Instance.GenerateGUID();
					selectedShapes[0].GetComponent<ViewShape>().dataModelShape.modelBase.isGroupKing = true;
				}

				foreach (KeyValuePair<int, GameObject> pair in Instance.shapeCanvas.ShapesDict)
				{
					GameObject shape = pair.Value;
					if (!selectedShapes.Contains(shape))
					{
						ViewShape thisViewShape = shape.GetComponent<ViewShape>();
						if (!thisViewShape.dataModelShape.modelBase.wasMergedByBoolean)
						{
							// Display wireframe
							thisViewShape.ShowWireframe(thisViewShape.dataModelShape.modelBase.groupUID == string.Empty ? wireframeMaterialNotInGroup : wireframeMaterialInGroup);
						}
					}
				}

				InitSpecialModeUI(SpecialModeUIType.Grouping);
			}
			else
			{
				if (selectedShapes.Count == _initialShapes.Count && !selectedShapes.Except(_initialShapes).Any())
				{
					shapeCanvas.undoStates.RemoveAt(shapeCanvas.undoStates.Count - 1);
				}

				RemoveAllWireframes();

				if (selectedShapes.Count == 1)
				{
					selectedShapes[0].GetComponent<ViewShape>().dataModelShape.modelBase.groupUID = "";
					selectedShapes[0].GetComponent<ViewShape>().dataModelShape.modelBase.isGroupKing = false;
				}

				ShowOrHidePanelShields(false);

				_initialShapes.Clear();
				_initialGroups.Clear();

				EvaluateMode();

				if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay) {
					ReplayManager.Instance.ActionMade(true, UndoRedoType.ActionTypeGrouping_13, false);
				}
			}
		}

		public void ShowOrHidePanelShields(bool showShields = false, bool fromProTrainingFeedback = false)
		{
			if (showShields)
			{
				HideManipulationControls(true);
				if (DimensionsManager.Instance.IsDimensionsEnabled)
				{
					DimensionsManager.Instance.SetAllActive(false);
				}
				ReferenceManagerStart.Instance.panelShield.SetActive(true);
				DesignManager.Instance.ToggleShieldOnTabButtons(true);
			}
			else
			{
				if (DimensionsManager.Instance.IsDimensionsEnabled)
				{
					DimensionsManager.Instance.UpdateNow();
				}
				ReferenceManagerStart.Instance.panelShield.SetActive(false);
				DesignManager.Instance.ToggleShieldOnTabButtons(false);
				DesignManager.Instance.groupingControlPanel.SetActive(false);

				if (SpecialModeUIController.Instance)
				{
					SpecialModeUIController.Instance.ResetAllPages();
					SpecialModeUIController.Instance.CloseUI();
				}
				SetActiveManipulationControls(true);

				// when shields are gone, show any widgets that were active before
				if (PrecisionToolUIManager.Instance.IsPrecisionOpen)
				{
					if (IsPreciseScaleUIOn)
					{
						SetPreciseScale(true);
					}
					else if (IsRotationHandlesOn)
					{
						SetPreciseRotate(true);
					}
					else if (IsPreciseMoveUIOn)
					{
						SetPreciseMove(true);
					}
				}
			}
		}

		public void ApplyChangesFromSpecialMode()
		{
			ReferenceManagerStart.Instance.tabButtonParent.SetActive(true);
			if (groupingActive)
			{
				ToggleGrouping();
			}
			else if (booleanMode != ModifierType.None)
			{
				SetBoolean(ModifierType.None);
			}
			else if (SnappingActive)
			{
				_snappingToolController.ForceDisableSnapping();
			}

			if (Instance.tempHiddenPanel != UGUIPanel.None)
			{
				ShowTemporarilyHiddenUGUIPanel();
			}
			
			CachedBooleanSelectedShapeIDs.Clear();
		}

		public void CancelSpecialMode()
		{
			ReferenceManagerStart.Instance.tabButtonParent.SetActive(true);
			MCutController.CancelOperation();
			if (groupingActive)
			{
				CancelGrouping();
			}
			else if (booleanMode != ModifierType.None)
			{
				CancelBoolean();
			}
			else if (SnappingActive)
			{
				Undo();
			}
			else if (designDisplaySelected)
			{
				designDisplaySelected = false;
				Destroy(_importDesignDisplay.gameObject);
				ShowOrHidePanelShields(false);
				RemoveAllWireframes();
				DeselectAllShapes();
			}
			
			if (tempHiddenPanel != UGUIPanel.None)
			{
				ShowTemporarilyHiddenUGUIPanel();
			}
			CachedBooleanSelectedShapeIDs.Clear();
		}

		public bool TemporarilyHideUGUIPanel()
		{
			if (UIView.IsViewVisible("Editor", "ARPanel"))
			{
				Instance.tempHiddenPanel = UGUIPanel.AR;
				GameEventMessage.SendEvent("HideAR");
			}
			else if (UIView.IsViewVisible("Editor", "PresentationPanel"))
			{
				Instance.tempHiddenPanel = UGUIPanel.Presentation;
				GameEventMessage.SendEvent("HidePresentation");
			}
			else if (UIView.IsViewVisible("Editor", "WorkspacePanel"))
			{
				Instance.tempHiddenPanel = UGUIPanel.Workspace;
				GameEventMessage.SendEvent("HideWorkspace");
			}
			else if (UIView.IsViewVisible("Editor", "PrintCheckPanel"))
			{
				Instance.tempHiddenPanel = UGUIPanel.Print;
				GameEventMessage.SendEvent("HidePrintShop");
			}
			
			if (Instance.tempHiddenPanel != UGUIPanel.None)
			{
				ReferenceManagerStart.Instance.presentationPanelNGUIShield.SetActive(false);
			}
			return Instance.tempHiddenPanel != UGUIPanel.None;
		}

		public void ShowTemporarilyHiddenUGUIPanel()
		{
			if (Instance.tempHiddenPanel == UGUIPanel.None)
			{
				return;
			}
			if (Instance.tempHiddenPanel == UGUIPanel.AR)
			{
				GameEventMessage.SendEvent("ShowAR");
			}
			else if (Instance.tempHiddenPanel == UGUIPanel.Presentation)
			{
				GameEventMessage.SendEvent("ShowPresentation");
			}
			else if (Instance.tempHiddenPanel == UGUIPanel.Workspace)
			{
				GameEventMessage.SendEvent("ShowWorkspace");
			} else if (Instance.tempHiddenPanel == UGUIPanel.Print)
			{
				GameEventMessage.SendEvent("ShowPrintShop");
			}
			ReferenceManagerStart.Instance.presentationPanelNGUIShield.SetActive(true);
			Instance.tempHiddenPanel = UGUIPanel.None;
		}

		public void RemoveAllWireframes()
		{
			foreach (KeyValuePair<int, GameObject> pair in Instance.shapeCanvas.ShapesDict)
			{
				GameObject shape = pair.Value;
				ViewShape thisViewShape = shape.GetComponent<ViewShape>();
				if (!thisViewShape.dataModelShape.modelBase.wasMergedByBoolean)
				{
					if (thisViewShape.wireframeObject != null)
					{
						thisViewShape.RemoveWireframeObject();
					}
					shape.GetComponent<Renderer>().enabled = true;
				}
			}
		}

		public void CancelGrouping()
		{
			// Revert - hardcore ////
			foreach (KeyValuePair<int, GameObject> pair in Instance.shapeCanvas.ShapesDict)
			{
				GameObject shape = pair.Value;
				shape.GetComponent<ViewShape>().dataModelShape.modelBase.groupUID = _initialGroups[shape.GetComponent<ViewShape>().dataModelShape.modelBase.shapeID];
			}
			selectedShapes.Clear();
			selectedShapes.AddRange(_initialShapes);
			OnSelectionChanged();
			ToggleGrouping();
		}

		public void CancelBoolean(bool undoLastStep = true)
		{
			// Don't do the stuff below if we're using MCut
			if (!ShouldUseMCut(shapeCanvas.editCanvasSaveInfo))
			{
				CancelCSGResults();
			}

			booleanMode = ModifierType.None;
			if (undoLastStep && ShouldUseMCut(shapeCanvas.editCanvasSaveInfo))
			{
				Undo();
			}

			ShowOrHidePanelShields(false);
			SetActiveManipulationControls(true);

			if (ReferenceManagerStart.Instance)
			{
				ReferenceManagerStart.Instance.tabButtonParent.SetActive(true);
				DesignManager.Instance.customColour.CloseCustomColourPanelOnly();
			}
		}

		public void ToggleSnapping(bool isAnnotation = false)
		{
			isSnappingForAnnotation = isAnnotation;
			if (SocialManager.Instance.m_bIsConnectedToInternet && !_usedSnap)
			{
				_usedSnap = true;
				SocialManager.Instance.AwardPoints("used_control_snap");
			}
			InitSnappingTool();
			uiActionMade = true;
		}

		public bool GetOptionSnapRotateUpright()
		{
			return mode == EnuManipulationMode.Attachment;
		}

		public bool GetOptionScaleProportional()
		{
			if (MeshImporter.Instance.panel.activeSelf && MeshImporter.Instance.CurrentObject != null)
			{
				return true;
			}
			
			EnuDesignType designType = shapeCanvas != null ? shapeCanvas.designType : EnuDesignType.Shaper;
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				return true;
			}

			int defaultval = 0;
			
			if (DesignInfo.IsShaperEditor(designType) || designType == EnuDesignType.Unknown)
			{
				designType = EnuDesignType.Shaper;
			}

			return PlayerPrefs.GetInt("OptionScaleProportional-" + designType.ToString(), defaultval) == 1;
		}

		/// <summary>
		/// Toggle scale mode, unless we're in shift mode, in which case nothing changes
		/// </summary>
		/// <param name="newOption"></param>
		/// <param name="fromClick">
		/// true = toggle, false = forced user set
		/// </param>
		public bool SetScaleMode(bool newOption, bool fromClick = false)
		{
			bool result = GetOptionScaleProportional();

			if (result != newOption)
			{
				result = newOption;
				EnuDesignType designType = shapeCanvas != null ? shapeCanvas.designType : EnuDesignType.Shaper;
				if (DesignInfo.IsShaperEditor(designType) || designType == EnuDesignType.Unknown)
				{
					designType = EnuDesignType.Shaper;
				}

				PlayerPrefs.SetInt("OptionScaleProportional-" + designType.ToString(), result ? 1 : 0);

				if (!fromClick && resizeSwap != null)
				{
					resizeSwap.Set();
				}
			}

			return result;
		}

		/// <summary>
		/// Any large vector will have a large magnitude on one of its 3 axes.
		/// This function works out which one and returns a vector.
		/// </summary>
		private Vector3 GetMainAxis(Vector3 source)
		{
			Vector3 result = Vector3.zero;

			if (Mathf.Abs(source.x) > Mathf.Abs(source.y))
			{
				if (Mathf.Abs(source.x) > Mathf.Abs(source.z))
				{
					result.x = 1;
				}
				else
				{
					result.z = 1;
				}
			}
			else
			{
				if (Mathf.Abs(source.y) > Mathf.Abs(source.z))
				{
					result.y = 1;
				}
				else
				{
					result.z = 1;
				}
			}
			return result;
		}

		private Vector3 GetMainAxisWithSign(Vector3 source)
		{
			Vector3 result = Vector3.zero;

			if (Mathf.Abs(source.x) > Mathf.Abs(source.y))
			{
				if (Mathf.Abs(source.x) > Mathf.Abs(source.z))
				{
					result.x = 1 * Mathf.Sign(source.x);
				}
				else
				{
					result.z = 1 * Mathf.Sign(source.z);
				}
			}
			else
			{
				if (Mathf.Abs(source.y) > Mathf.Abs(source.z))
				{
					result.y = 1 * Mathf.Sign(source.y);
				}
				else
				{
					result.z = 1 * Mathf.Sign(source.z);
				}
			}
			return result;
		}

		public void FlipShape()
		{
			if (SocialManager.Instance.m_bIsConnectedToInternet && !_usedFlip)
			{
				_usedFlip = true;
				SocialManager.Instance.AwardPoints("used_control_flip");
			}
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("FlipShape");
            AddSelectedAndChildrenToUndo(UndoRedoType.ActionTypeFlip_25);

			if (GetGroupKing("") == null)
			{
				Debug.LogWarning("Attempted flip with nothing selected. Should never get here.");
				return;
			}

			ViewShape handler = GetGroupKing("").GetComponent<ViewShape>();

			Vector3 handlerCentreInWorld = handler.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center);
			Vector3 flipsDirectionInWorld = handler.transform.localToWorldMatrix.MultiplyVector(selectionControlsRightNormalised);

			Debug.DrawLine(handlerCentreInWorld, handlerCentreInWorld + flipsDirectionInWorld * 5, Color.white, 5);

			foreach (GameObject shape in selectedShapes)
			{
				ViewShape shapeHandler = shape.GetComponent<ViewShape>();
				Bounds shapeBounds = shapeHandler.meshForCollision.bounds;
				Vector3 shapeCentreInWorld = shapeHandler.transform.localToWorldMatrix.MultiplyPoint(shapeBounds.center);

				// flipping reverses that axis
				Vector3 flipsDirectionRelative = shapeHandler.transform.worldToLocalMatrix.MultiplyVector(flipsDirectionInWorld);

				// Any large vector will have a large magnitude on one of its 3 axes.
				// If we want it flipped about an axis, we need to work out which of the 3 axes it is.
				Vector3 biggestAxisRelativeMagnitude = GetMainAxis(flipsDirectionRelative);
				Vector3 flipProportions = Vector3.one - 2 * biggestAxisRelativeMagnitude;

				Vector3 shapeMainAxisLocalMagnitudeWithSign = GetMainAxisWithSign(flipsDirectionRelative);
				Vector3 shapeMainAxisWorldMagnitudeWithSign = shapeHandler.transform.localToWorldMatrix.MultiplyVector(shapeMainAxisLocalMagnitudeWithSign);
				
				// square pyramid at 45,0,0 flipped on the X axis, means the square face needs to go from pointing in 45,0,0 to pointing in -45,0,0.  
				// so we take the 45,0,0 its pointing at and bring it into the local space of the group king.  And that gives us 45,0,0 again because this is the group king.
				Vector3 flippedShapeMainAxisInGroupKingLocalMagnitude = Vector3.Reflect(-handler.transform.worldToLocalMatrix.MultiplyVector(shapeMainAxisWorldMagnitudeWithSign), selectionControlsRightNormalised);
				// And bring back into world space, giving us -45,0,0
				Vector3 flippedShapeMainAxisInWorldMagnitude = handler.transform.localToWorldMatrix.MultiplyVector(flippedShapeMainAxisInGroupKingLocalMagnitude);

				// while the shape is judt at x 45, it is actually at 45,0,0 in its own local space!  which is ambiguous, because not every shape has the same axis's
				Quaternion flipRotation = Quaternion.FromToRotation(shapeMainAxisWorldMagnitudeWithSign, flippedShapeMainAxisInWorldMagnitude);
				shapeHandler.Rotate3D(shapeCentreInWorld, flipRotation, currentTime);

				// do the scale change after rotating so the bounds are the same
				shapeHandler.transform.localScale = Vector3.Scale(flipProportions, shapeHandler.transform.localScale);

				Vector3 centreOfBoundsAfterRotationsInWorld = shapeHandler.transform.localToWorldMatrix.MultiplyPoint(shapeBounds.center);

				// now move the selection towards the reflected plane (move towards, not onto, to mimick XYZ behaviour)
				float distance = Vector3.Dot(shapeCentreInWorld - handlerCentreInWorld, flipsDirectionInWorld);
				Vector3 newPosition = shapeCentreInWorld - 2f * distance * flipsDirectionInWorld; // we want newCentre NOT oldCentre, in world space
				shapeHandler.Move(newPosition - centreOfBoundsAfterRotationsInWorld, currentTime, true, true);

				shapeHandler.dataModelShape.modelBase.isFlipped = shapeHandler.transform.localScale.x < 0;
				shapeHandler.dataModelShape.modelBase.isFlippedY = shapeHandler.transform.localScale.y < 0;
				shapeHandler.dataModelShape.modelBase.isFlippedZ = shapeHandler.transform.localScale.z < 0;
			}

			cachedShapeUIs[ShapeUIType.FlipIcon].GetComponent<UIButtonSelectable>().ChangeSelection(
				selectionControlsRightNormalised.x != 0 ? handler.dataModelShape.modelBase.isFlipped : (selectionControlsRightNormalised.y != 0 ? handler.dataModelShape.modelBase.isFlippedY : handler.dataModelShape.modelBase.isFlippedZ)
			);

			anyActionMade = true;
			ActionComplete(false);

			uiActionMade = true;
		}

		public Bounds GetBoundsOfShapes(GameObject[] shapes)
		{
			GameObject parent = shapes[0];
			Bounds encap = parent.GetComponent<ViewShape>().meshForDisplay.bounds;

			foreach (GameObject shape in shapes)
			{
				if (shape != parent)
				{
					Bounds shapeBounds = shape.GetComponent<ViewShape>().meshForDisplay.bounds;
					Matrix4x4 shapeWorldToParentLocal = parent.transform.worldToLocalMatrix * shape.transform.localToWorldMatrix;
					encap.Encapsulate(shapeWorldToParentLocal.MultiplyPoint(shapeBounds.center + shapeBounds.extents));
					encap.Encapsulate(shapeWorldToParentLocal.MultiplyPoint(shapeBounds.center - shapeBounds.extents));
					encap.Encapsulate(shapeWorldToParentLocal.MultiplyPoint(shapeBounds.center + new Vector3(-shapeBounds.extents.x, shapeBounds.extents.y, shapeBounds.extents.z)));
					encap.Encapsulate(shapeWorldToParentLocal.MultiplyPoint(shapeBounds.center + new Vector3(-shapeBounds.extents.x, shapeBounds.extents.y, -shapeBounds.extents.z)));
					encap.Encapsulate(shapeWorldToParentLocal.MultiplyPoint(shapeBounds.center + new Vector3(-shapeBounds.extents.x, -shapeBounds.extents.y, shapeBounds.extents.z)));
					encap.Encapsulate(shapeWorldToParentLocal.MultiplyPoint(shapeBounds.center + new Vector3(shapeBounds.extents.x, -shapeBounds.extents.y, shapeBounds.extents.z)));
					encap.Encapsulate(shapeWorldToParentLocal.MultiplyPoint(shapeBounds.center + new Vector3(shapeBounds.extents.x, -shapeBounds.extents.y, -shapeBounds.extents.z)));
					encap.Encapsulate(shapeWorldToParentLocal.MultiplyPoint(shapeBounds.center + new Vector3(shapeBounds.extents.x, shapeBounds.extents.y, -shapeBounds.extents.z)));
				}
			}
			return encap;
		}

		/// <summary>
		/// If currently zoomed in --> Zoom out
		/// Else --> Zoom in
		/// </summary>
		/// <param name="zoomAtTouchPosition"></param>
		public void ZoomEvent(bool zoomAtTouchPosition = false)
		{
			if (ReferenceManagerSplash.Instance.editorShapesCamera.orthographicSize == 4f)
			{
				ZoomIn(zoomAtTouchPosition);
			}
			else if (PanelSlider.bottomPanelVisible)
			{
				ReCenterDesignToCamera();
			}
			else if (!ShapeEditor.IsShapeEditorEnabled)
			{
				ZoomCanvasToNormal();
			}
		}

		public void ZoomIn(bool zoomAtTouchPosition = false)
		{
			OnPinchOccurred(-zoomInStep, 1, zoomAtTouchPosition);
		}

		public void OnPinchOccurred(float val, float zoomMultiplier, bool zoomAtTouchPosition = false)
		{
			Camera actualCamera = ReferenceManagerSplash.Instance.editorShapesCamera;
			float zoomIntensity = val * 0.15f;
			bool usingMeshImporter = MeshImporter.Instance.CurrentObject != null;
			bool usingCapture = ShapeCapture.Instance.rootPanel.activeSelf;
			if (Instance.GetDesign() != null || usingMeshImporter || usingCapture)
			{
				Camera cameraToUse = usingMeshImporter ? MeshImporter.Instance.modelCamera : (usingCapture ? ShapeCapture.Instance.CurrentCamera : actualCamera);
				CameraOrbit orbitScript = cameraToUse.gameObject.GetComponent<CameraOrbit>();
				orbitScript.DoZoom(zoomIntensity);
			}

			OnZoom();
		}

		/// <summary>
		/// Turns the editor camera to look straight down on the canvas, as for drawing a shape.
		/// </summary>
		public void SetBirdsEyeView()
		{
			Camera editorCamera = ReferenceManagerSplash.Instance != null ? ReferenceManagerSplash.Instance.editorShapesCamera : null;
			CameraOrbit orbit = editorCamera != null ? editorCamera.GetComponent<CameraOrbit>() : null;
			if (orbit != null)
				orbit.BirdsEyeView();
		}

		public void ZoomCanvasToNormal()
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Woosh", 1, null, 0, "Woosh3");
			// This is controlled a different way if we're in the battle scene with a planet!
			if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame is PlanetMaker)
			{
				global::CyneRa.Legacy.OldPlanet.PlanetManager.Instance.SetCameraPositionToSelectedItem();
			}
			// Make sure we animate back if we're in the game - No good idea how to handle this better, the camera orbit script assumes orbit mode!
			// This is clunky but shouldn't be refactored too much, as the game will be less clunky in large part with the camera input rework
			else if (GameMaker.Instance.ActiveGame != null)
			{
				ReferenceManagerSplash.Instance.editorShapesCamera.transform.localPosition = DesignInfo.defaultGameCameraPosition;
				ReferenceManagerSplash.Instance.editorShapesCamera.transform.localEulerAngles = DesignInfo.defaultGameCameraRotation;
				ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = DesignInfo.defaultGameCameraFOV;
				ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateInternalValues(false);
				ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateDefaultPosition();
			}
			else if (ARManager.Instance != null && ARManager.Instance.isAREnabled)
			{
				if (ARManager.Instance.isPaused)
				{
					ARManager.Instance.ResetCameraView();
				}
				else
				{
					ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = ARManager.Instance.originalCameraPosition;
					ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation = ARManager.Instance.originalCameraRotation;
					ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = ARManager.Instance.originalCameraFOV;
					ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateInternalValues(false);
				}
			}
			else if (GetDesign() != null && GetDesign().designType == EnuDesignType.Voxel)
			{
				ReferenceManagerSplash.Instance.editorShapesCamera.transform.localPosition = DesignInfo.defaultBlockerCameraPosition;
				ReferenceManagerSplash.Instance.editorShapesCamera.transform.localEulerAngles = DesignInfo.defaultBlockerCameraRotation;
				ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = DesignInfo.defaultBlockerCameraFOV;
				ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateInternalValues(false);
				ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateDefaultPosition();
			}
			else
			{
				if (GetDesign() != null && (GetDesign().designType == EnuDesignType.Hero || GetDesign().designType == EnuDesignType.HeroLook))
				{
					ReferenceManagerSplash.Instance.editorShapesCamera.transform.localPosition = DesignInfo.defaultHeroCameraPosition;
					ReferenceManagerSplash.Instance.editorShapesCamera.transform.localEulerAngles = DesignInfo.defaultHeroCameraRotation;
					ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = DesignInfo.defaultHeroCameraFOV;
					ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateInternalValues(false);
				}
				else
				{
					UITweener comp = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<TweenTransform>();
					comp.ResetToBeginning();
					comp.PlayForward();
					ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().ResetView(ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<TweenTransform>());
				}
			}
			OnZoom();
		}

		public void ReCenterDesignToCamera()
		{
		}

		public void OnZoom()
		{
			foreach (KeyValuePair<int, GameObject> pair in Instance.shapeCanvas.ShapesDict)
			{
				GameObject shape = pair.Value;
				if (shape)
				{
					MeshFilter mf = shape.GetComponent<MeshFilter>();
					if (mf)
					{
						Mesh sharedMesh = mf.sharedMesh;
						if (sharedMesh)
						{
							sharedMesh.RecalculateBounds();
						}
					}
				}
			}

			// Check if we need to refresh the OBB and manip widget widget
			if (selectedShapes.Count > 0)
			{
				CalculateBounds();
			}
			// Special handling for voxel mode widget pos. If we do this outside, the selectedShapes doesn't contain all the shapes yet
			else if (shapeCanvas != null && shapeCanvas.designType == EnuDesignType.Voxel)
			{
				CreateVoxelManipulationControls(VoxelPersistance.BrushSourceBounds, VoxelPersistance.BrushRotationQuantised, true);
			}

			if (buttonZoomNormal)
				buttonZoomNormal.isEnabled = ReferenceManagerSplash.Instance.editorShapesCamera.orthographicSize != 4f;
			if (buttonZoomIn)
				buttonZoomIn.isEnabled = ReferenceManagerSplash.Instance.editorShapesCamera.orthographicSize >= 1/zoomMax;
		}

		public void OnCameraMove(Vector3 newPos, bool doWireframeWhenInsideShapes)
		{
			if (booleanMode != ModifierType.None)
			{
				return;
			}
			foreach (KeyValuePair<int, GameObject> pair in Instance.shapeCanvas.ShapesDict)
			{
				GameObject shape = pair.Value;
				bool panelWillHide = false;
				ViewShape thisViewShape = shape.GetComponent<ViewShape>();
				if (!designDisplaySelected)
				{
					if (!groupingActive && !SnappingActive || (!SnappingActive && selectedShapes.Contains(shape)))
					{
						Bounds bounds = thisViewShape.GetBound(false); // reverted to world space bounds, as the local wasn't accurately handling each casere
						Collider col = thisViewShape.GetComponent<Collider>();
						if (col == null)
						{
							continue;
						}

						float distanceToCheck = bounds.size.magnitude;
						RaycastHit hitInfo;
						bool raycastHitOccurred = col.Raycast(new Ray(newPos, Vector3.forward), out hitInfo, distanceToCheck);

						float depthOfShape = (hitInfo.point - newPos).magnitude;

						if (raycastHitOccurred)
						{
							// Fire another raycast in reverse to see if we exit the shape before we would reach the original raycast hit location
							RaycastHit reverseHitInfo;
							col.Raycast(new Ray(newPos + Vector3.forward * depthOfShape, -Vector3.forward), out reverseHitInfo, depthOfShape);

							float distToExit = (reverseHitInfo.point - newPos).magnitude;
							panelWillHide = distToExit < depthOfShape;
						}
						else
						{
							panelWillHide = col.Raycast(new Ray(newPos + Vector3.forward * distanceToCheck, -Vector3.forward), out _, distanceToCheck);
						}

						// Destroy existing wireframe when entering a shape, redraw when leaving the shape
						if (panelWillHide)
						{
							Material wireframeMat = new Material(wireframeInsideObject);
							Color colour = thisViewShape.currentMaterials[0].color;
							Color semiTransparentColour = colour;
							semiTransparentColour.a = 0.5f;
							wireframeMat.SetColor("_Color", semiTransparentColour);
							wireframeMat.SetColor("_V_WIRE_Color", colour);

							if (thisViewShape.wireframeObject == null)
							{
								thisViewShape.wireframeObject = thisViewShape.AddWireframeObject(thisViewShape.transform, thisViewShape.meshForDisplay, wireframeMat, 0f);
							}
							else
							{
								MeshRenderer wireRenderer = thisViewShape.wireframeObject.GetComponent<MeshRenderer>();
								Material oldMat = wireRenderer.sharedMaterial;
								wireRenderer.sharedMaterial = wireframeMat;
								if (oldMat != null && oldMat != wireframeInsideObject && oldMat.name == wireframeInsideObject.name)
								{
									Destroy(oldMat);
								}
								thisViewShape.wireframeObject.SetActive(true);
								shape.GetComponent<Renderer>().enabled = false;
							}
						}
						else if (thisViewShape.wireframeObject != null)
						{
							if (thisViewShape.wireframeObject.activeSelf)
							{
								shape.GetComponent<Renderer>().enabled = true;
							}
							thisViewShape.HideWireframe();
						}
					}
				}
			}
		}
	}
}
