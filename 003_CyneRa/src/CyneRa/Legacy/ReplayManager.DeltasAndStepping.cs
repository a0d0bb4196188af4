/*
 * Compares replayed shape states against the user's own shapes on the main canvas, formats
 * per-axis values for the replay UI, and steps through the replayer canvas's undo/redo history.
 * Replay shapes map to user shapes through shapeLinks, which GetUsersShapeLink resolves; the delta
 * methods use that lookup to return four vectors for a single shape or for a whole group.
 * SetAxisFromDelta and SetDirectionFromDelta store their results in the shared _axis and
 * _direction fields. NextStep and PrevStep call Redo and Undo on ReplayerShapeCanvas, reset the
 * per-step flags and refresh the UI. EndReplay tears the session down.
 */
using UnityEngine;
using DataModel;
using SmartLocalization;
using TMPro;
using ArabicSupport;
using System;
using System.Linq;

namespace CyneRa.Legacy
{
	public partial class ReplayManager:MonoBehaviour 
	{
		/// <summary>
		/// Returns move, resize, final translate and final scale for a group by building two boxes
		/// around all members in the group king's local space: one from the user's shapes and one
		/// from the replayed poses. The out parameters stay null until a king is found and its user
		/// shape exists, and every early return gives four zero vectors.
		/// </summary>
		private (Vector3, Vector3, Vector3, Vector3) GetUpdatedDeltaAndFinalValuesByGroup(in DesignEditorState targetReplayerEditorState, out DataModelShape replayerKingDataShape, out DataModelShape mainCanvasKingDataShape, out ViewShape mainCanvasKingViewShape)
		{
			// All four results start at zero, so any early return below reports that nothing
			// changed.
			Vector3 groupMove = Vector3.zero, groupResize = Vector3.zero, groupFinalTranslate = Vector3.zero, groupFinalScale = Vector3.zero;
			replayerKingDataShape = null;
			mainCanvasKingDataShape = null;
			mainCanvasKingViewShape = null;
			
			// get data of group king first
			var replayerKingEditorState = targetReplayerEditorState.shapeStatesList.Where(x =>
			{
				var dataShape = x.ExtractBufferToDataModelShape();
				return dataShape.modelBase.isGroupKing;
			}).FirstOrDefault();

			// If no shape carries the king flag, an AddShapesToGroup step falls back to the first
			// shape that was not created by other shapes but has modifiers.
			if (replayerKingEditorState == null)
			{
				//sometimes we might need to fetch group in the form where createdByShapes is null

				// if type is addgroup then we need a shape which is not created by anything, but has group uid
				if (targetReplayerEditorState.actionType == UndoRedoType.AddShapesToGroup)
				{
					replayerKingEditorState = targetReplayerEditorState.shapeStatesList.Where(x =>
					{
						var dataShape = x.ExtractBufferToDataModelShape();
						return (dataShape.modelBase.createdByShapes == null || dataShape.modelBase.createdByShapes.Count == 0)
						       && dataShape.modelBase.modifiers.Count > 0;
					}).FirstOrDefault();
				}
			}
			
			//if still none, then we know that there are multiple fake kings, which hopefully all have the same groupUids
			if (replayerKingEditorState == null)
			{
				// This reads the first entry of the list, so the list must hold at least one state
				// when this fallback is reached.
				var firstStateGroupUID = targetReplayerEditorState.shapeStatesList[0].ExtractBufferToDataModelShape().modelBase.groupUID;
				if (string.IsNullOrEmpty(firstStateGroupUID))
				{
					Debug.LogError("No groupUID found...");
					return (groupMove, groupResize, groupFinalTranslate, groupFinalScale);
				}
				//ensuring that all shapes in the groups have the same groupUID, otherwise throw error and return
				foreach (var data in targetReplayerEditorState.shapeStatesList)
				{
					var extractedData = data.ExtractBufferToDataModelShape();
					if (firstStateGroupUID != extractedData.modelBase.groupUID)
					{
						Debug.LogError("GroupUID not matching...");
						return (groupMove, groupResize, groupFinalTranslate, groupFinalScale);
					}
				}

				// if all groupUIDs are matching then select the one with smallest ShapeId and assign it to be the king of the group
				var tempMinShapeId = targetReplayerEditorState.shapeStatesList.Min(x => x.shapeID);
				replayerKingEditorState = targetReplayerEditorState.shapeStatesList.Where(x => x.shapeID == tempMinShapeId).FirstOrDefault();
			}

			// Covers the case where the AddShapesToGroup fallback found nothing and the groupUID
			// check was not reached.
			if (replayerKingEditorState == null)
			{
				return (groupMove, groupResize, groupFinalTranslate, groupFinalScale);
			}
			
			var replayerKingShapeData = replayerKingEditorState.ExtractBufferToDataModelShape();
			if(replayerKingShapeData == null)
			{
				return (groupMove, groupResize, groupFinalTranslate, groupFinalScale);
			}
			replayerKingDataShape = replayerKingShapeData;

			// The king needs both a shape on the replayer canvas and a linked user shape. Without
			// either one there is no frame to measure in, so zeros are returned.
			var kingId = replayerKingShapeData.modelBase.shapeID;
			var mainCanvasKingGo = ReplayerShapeCanvas.GetExistingShapeFromCanvasById(kingId);
			var userKingViewShape = GetUsersShapeLink(kingId);

			if (mainCanvasKingGo == null || userKingViewShape == null)
			{
				return (groupMove, groupResize, groupFinalTranslate, groupFinalScale);
			}
			
			// Get the scale of the main canvas shape
			//userKingViewShape.lastScale is used to get the initial scale of the shape as ShapeCloneSize is later updated in ViewShape.cs
			
			mainCanvasKingViewShape = userKingViewShape.GetComponent<ViewShape>();
			mainCanvasKingDataShape = mainCanvasKingViewShape.dataModelShape;
			var mainCanvasScaleSizeArray = mainCanvasKingViewShape.lastScale;
			
			// The time argument 0f reads the shape's final values. Dividing them by lastScale
			// gives the scale change since loading. For example, a final scale of (2,2,2) over a
			// lastScale of (1,1,1) gives a multiplier of (2,2,2).
			var mainCanvasShapeFinalScales = mainCanvasKingDataShape.GetScale(0f); // only care about final scales
			//Getting the change in size that loading has to be compensated for
			var sizeMultiplier = new Vector3(mainCanvasShapeFinalScales.x / mainCanvasScaleSizeArray.x,mainCanvasShapeFinalScales.y / mainCanvasScaleSizeArray.y, mainCanvasShapeFinalScales.z / mainCanvasScaleSizeArray.z);

			//calculating the worldToLocalMatix of group king shape.
			var mainCanvasTRS = Matrix4x4.TRS(mainCanvasKingDataShape.GetPosition(0f),
				mainCanvasKingDataShape.GetCombinedRotation(0f), sizeMultiplier);
			// The inverse of the king's position, rotation and scale change maps every member into
			// the king's local frame, so both boxes are built in the same frame.
			var worldToLocalMatrix = mainCanvasTRS.inverse;
			
			//Calculating the bounds(with parent transformation) of the group of main canvas and the group of replay shape
			//we are accessing the group kings bounds separately also, but only using it for positional accesss, the final bounds and center are calculated from confluence of the group bounds
			
			Bounds mainCanvasBoundsConfluence = new Bounds(),
				replayBoundsConfluence = new Bounds();
			// Members that lack a replayer shape or a linked user shape are skipped and add
			// nothing to either box.
			foreach (var data in targetReplayerEditorState.shapeStatesList)
			{
				var replayerDataShape = data.ExtractBufferToDataModelShape();
				var id = replayerDataShape.modelBase.shapeID;
			
				//get the current mainCanvasShape GameObject and ViewShape
				var replayerMainCanvasGo = ReplayerShapeCanvas.GetExistingShapeFromCanvasById(id);
				var userViewShape = GetUsersShapeLink(id);
				if (replayerMainCanvasGo == null || userViewShape == null)
					continue;
			
				//calculating the parent transformation of group member to the group king
				var replayerDataShapeViewShape = replayerMainCanvasGo.GetComponent<ViewShape>();
				var mainCanvasViewShape = userViewShape.GetComponent<ViewShape>();
				// The mesh bounds of the user's shape are the box that gets transformed. The
				// replay box below reuses the same mesh bounds and the same lastScale, and changes
				// only the pose matrix.
				var mainCanvasBounds = mainCanvasViewShape.meshForDisplay.bounds;

				var mainCanvasScaleArray = mainCanvasViewShape.lastScale;
				var mainCanvasScale = mainCanvasViewShape.dataModelShape.GetScale(0f);
			
				// This member's own scale change since loading, worked out the same way as the
				// king's sizeMultiplier.
				var scaleDifference = new Vector3(mainCanvasScale.x / mainCanvasScaleArray.x,
					mainCanvasScale.y / mainCanvasScaleArray.y, mainCanvasScale.z / mainCanvasScaleArray.z);

				var memberTRSMatrix = Matrix4x4.TRS(mainCanvasViewShape.dataModelShape.GetPosition(0f),
					mainCanvasViewShape.dataModelShape.GetCombinedRotation(0f), scaleDifference);
				// Maps the member's local box into king-local space: the member TRS is applied
				// first, then the king's inverse.
				var memberKingTransformationMatrix = worldToLocalMatrix * memberTRSMatrix;
			
				//replay bounds
				var finalScale = replayerDataShape.GetScale(0f);
				// The replayed final scale divided by the user's lastScale, so the replay box is
				// sized from the replayed step rather than from the user's current scale.
				var replayScaleDiff = new Vector3(finalScale.x / mainCanvasScaleArray.x,
					finalScale.y / mainCanvasScaleArray.y, finalScale.z / mainCanvasScaleArray.z);
				var replaceTRSMatrix = Matrix4x4.TRS(replayerDataShape.GetPosition(0f),
					replayerDataShape.GetCombinedRotation(0f), replayScaleDiff);
				var replayKingTransformationMatrix = worldToLocalMatrix * replaceTRSMatrix;

				// A new Bounds has zero size at the origin. The first corner therefore moves the
				// center onto itself instead of being encapsulated, which keeps the origin out of
				// the box. Once the box has size, every later corner, including those of other
				// members, is encapsulated.
				if (mainCanvasBoundsConfluence.size == Vector3.zero)
					mainCanvasBoundsConfluence.center =
						memberKingTransformationMatrix.MultiplyPoint(mainCanvasBounds.center +
						                                             mainCanvasBounds.extents);
				else
					mainCanvasBoundsConfluence.Encapsulate(
						memberKingTransformationMatrix.MultiplyPoint(mainCanvasBounds.center +
						                                             mainCanvasBounds.extents));
				// The remaining seven corners of the mesh box are each transformed and added, so a
				// rotated member still lies fully inside the axis-aligned box.
				mainCanvasBoundsConfluence.Encapsulate(
					memberKingTransformationMatrix.MultiplyPoint(mainCanvasBounds.center -
					                                             mainCanvasBounds.extents));
				mainCanvasBoundsConfluence.Encapsulate(memberKingTransformationMatrix.MultiplyPoint(
					mainCanvasBounds.center + new Vector3(-mainCanvasBounds.extents.x, mainCanvasBounds.extents.y,
						mainCanvasBounds.extents.z)));

				mainCanvasBoundsConfluence.Encapsulate(memberKingTransformationMatrix.MultiplyPoint(
					mainCanvasBounds.center + new Vector3(-mainCanvasBounds.extents.x, mainCanvasBounds.extents.y,
						-mainCanvasBounds.extents.z)));
				mainCanvasBoundsConfluence.Encapsulate(memberKingTransformationMatrix.MultiplyPoint(
					mainCanvasBounds.center + new Vector3(-mainCanvasBounds.extents.x, -mainCanvasBounds.extents.y,
						mainCanvasBounds.extents.z)));
				mainCanvasBoundsConfluence.Encapsulate(memberKingTransformationMatrix.MultiplyPoint(
					mainCanvasBounds.center + new Vector3(mainCanvasBounds.extents.x, -mainCanvasBounds.extents.y,
						mainCanvasBounds.extents.z)));
				mainCanvasBoundsConfluence.Encapsulate(memberKingTransformationMatrix.MultiplyPoint(
					mainCanvasBounds.center + new Vector3(mainCanvasBounds.extents.x, -mainCanvasBounds.extents.y,
						-mainCanvasBounds.extents.z)));
				mainCanvasBoundsConfluence.Encapsulate(
					memberKingTransformationMatrix.MultiplyPoint(mainCanvasBounds.center +
					                                             new Vector3(mainCanvasBounds.extents.x,
						                                             mainCanvasBounds.extents.y,
						                                             -mainCanvasBounds.extents.z)));

				// The replay box is built corner by corner in the same way, but with the replay
				// pose matrix.
				if (replayBoundsConfluence.size == Vector3.zero)
					replayBoundsConfluence.center =
						replayKingTransformationMatrix.MultiplyPoint(mainCanvasBounds.center +
						                                             mainCanvasBounds.extents);
				else
					replayBoundsConfluence.Encapsulate(
						replayKingTransformationMatrix.MultiplyPoint(mainCanvasBounds.center +
						                                             mainCanvasBounds.extents));
				replayBoundsConfluence.Encapsulate(
					replayKingTransformationMatrix.MultiplyPoint(mainCanvasBounds.center -
					                                             mainCanvasBounds.extents));
				replayBoundsConfluence.Encapsulate(replayKingTransformationMatrix.MultiplyPoint(
					mainCanvasBounds.center + new Vector3(-mainCanvasBounds.extents.x, mainCanvasBounds.extents.y,
						mainCanvasBounds.extents.z)));
				replayBoundsConfluence.Encapsulate(replayKingTransformationMatrix.MultiplyPoint(
					mainCanvasBounds.center + new Vector3(-mainCanvasBounds.extents.x, mainCanvasBounds.extents.y,
						-mainCanvasBounds.extents.z)));
				replayBoundsConfluence.Encapsulate(replayKingTransformationMatrix.MultiplyPoint(
					mainCanvasBounds.center + new Vector3(-mainCanvasBounds.extents.x, -mainCanvasBounds.extents.y,
						mainCanvasBounds.extents.z)));
				replayBoundsConfluence.Encapsulate(replayKingTransformationMatrix.MultiplyPoint(
					mainCanvasBounds.center + new Vector3(mainCanvasBounds.extents.x, -mainCanvasBounds.extents.y,
						mainCanvasBounds.extents.z)));
				replayBoundsConfluence.Encapsulate(replayKingTransformationMatrix.MultiplyPoint(
					mainCanvasBounds.center + new Vector3(mainCanvasBounds.extents.x, -mainCanvasBounds.extents.y,
						-mainCanvasBounds.extents.z)));
				replayBoundsConfluence.Encapsulate(
					replayKingTransformationMatrix.MultiplyPoint(mainCanvasBounds.center +
					                                             new Vector3(mainCanvasBounds.extents.x,
						                                             mainCanvasBounds.extents.y,
						                                             -mainCanvasBounds.extents.z)));
			
			}

			// Both centers are in king-local space, so the move and the resize are differences
			// measured along the king's axes.
			groupMove = replayBoundsConfluence.center - mainCanvasBoundsConfluence.center;
			groupResize = replayBoundsConfluence.size - mainCanvasBoundsConfluence.size;
			
			// Takes the center of the replay box's +z face, maps it to world space through the
			// king's canvas TRS, then turns it into the king game object's local space.
			// MultiplyVector applies rotation and scale but no translation.
			var finalWorldTranslate = mainCanvasTRS.MultiplyPoint(replayBoundsConfluence.center + new Vector3(0f, 0f, replayBoundsConfluence.extents.z));

			groupFinalTranslate = mainCanvasKingGo.transform.worldToLocalMatrix.MultiplyVector(finalWorldTranslate);
			// The replay box size is in king-local units, so it is scaled back by the king's
			// load-time size change.
			groupFinalScale = Vector3.Scale(replayBoundsConfluence.size, sizeMultiplier);
			
			return (groupMove, groupResize, groupFinalTranslate, groupFinalScale);

		}
		
		
		/// <summary>
		/// Single-shape version of the group method. It returns the translate between the two final
		/// positions, a signed scale ratio, the replayed position in the view's local axes, and the
		/// replayed scale times the mesh size.
		/// </summary>
		private (Vector3, Vector3, Vector3, Vector3) GetUpdatedDeltaAndFinalValues(in DataModelShape replayShapeDataShape, in DataModelShape mainCanvasDataShape, in ViewShape mainCanvasDataViewShape)
		{
			// Need positions and scales in final world space to transform them into local space
			var replayShapePosRotScal = replayShapeDataShape.GetPosition(0f);
			var mainCanvasShapePosRotScal = mainCanvasDataShape.GetPosition(0f);
			
			
			// The world offset between the replayed and user final positions, rotated and scaled
			// into the user view's local axes. Translation is ignored because MultiplyVector is
			// used.
			var finalTranslate = mainCanvasDataViewShape.transform.worldToLocalMatrix.MultiplyVector(replayShapePosRotScal - mainCanvasShapePosRotScal );

			var mainCanvasShapeScale = mainCanvasDataShape.GetScale(0f);
			var mainCanvasShapeMesh = MeshManager.Instance.GetMeshData(mainCanvasDataShape.modelBase.meshUID);
			Vector3 mainCanvasMeshBoundSize = Vector3.one;
			// The cast to object makes this a plain reference test. With no mesh data the bound
			// size stays (1,1,1), so finalResize equals finalScale.
			if ((object)mainCanvasShapeMesh != null)
			{
				mainCanvasMeshBoundSize = mainCanvasShapeMesh.GetBounds().size;
			}
			
			var finalScale = replayShapeDataShape.GetScale(0f);
			
			// Multiplies per component, turning a scale factor into a size in mesh units.
			var finalResize = Vector3.Scale(finalScale,mainCanvasMeshBoundSize);
			
			// A user scale component of zero makes its ratio infinite or NaN.
			var scaleDifference = new Vector3(finalScale.x / mainCanvasShapeScale.x, finalScale.y / mainCanvasShapeScale.y, finalScale.z / mainCanvasShapeScale.z);
			
			// Growth keeps its ratio and shrinking becomes a negative reciprocal. A ratio of 2
			// stays 2, a ratio of 0.5 becomes -2, and a ratio of exactly 1 stays 1.
			var finalScaleDirection = new Vector3(scaleDifference.x >= 1? scaleDifference.x : -1 / scaleDifference.x, 
				scaleDifference.y >= 1? scaleDifference.y : -1 / scaleDifference.y, 
				scaleDifference.z >= 1? scaleDifference.z : -1 / scaleDifference.z);
			
			// The replayed position on its own, not the difference from the user's position,
			// expressed in the view's local axes.
			var finalWorldTranslate = mainCanvasDataViewShape.transform.worldToLocalMatrix.MultiplyVector(replayShapePosRotScal);
			
			
			return (finalTranslate, finalScaleDirection, finalWorldTranslate,finalResize);

		}

		/// <summary>
		/// Scans shapeLinks in order and returns the first link for the replay id whose user shape
		/// still exists on the main canvas. A matching link whose user shape is gone is passed
		/// over, and null is returned when no link resolves.
		/// </summary>
		public ViewShape GetUsersShapeLink(int id)
		{
			foreach(var link in shapeLinks)
			{
				if(link.replayShapeId == id)
				{
					GameObject userShape = ShapeManager.Instance.shapeCanvas.GetExistingShapeFromCanvasById(link.userShapeId);
					if(userShape)
					{
						return userShape.GetComponent<ViewShape>();
					}
				}
			}

			return null;
		}
		
		/// <summary>
		/// Sets the shared _axis field from a movement or scale delta. A uniform scale picks one
		/// axis, while any other delta picks the largest component or components, keeping their
		/// signs.
		/// </summary>
		private void SetAxisFromDelta(Vector3 delta, Vector3? final = null, bool uniformScale = false, bool isForInput=false)
		{
			Vector3 deltaAbs = new Vector3(Mathf.Abs(delta.x), Mathf.Abs(delta.y), Mathf.Abs(delta.z));
			float maxDelta = Mathf.Max(deltaAbs.x, deltaAbs.y, deltaAbs.z);

			if (uniformScale)
			{
				if (isForInput)
				{
					// When uniformScale and isForInput are both true, final must have a value. The
					// first component of final that is a whole number decides the axis, checked in
					// order x, y, z.
					if (final.Value.x == (int)final.Value.x)
					{
						
						_axis = Vector3.right * Mathf.Sign(delta.x);
					}
					else if (final.Value.y == (int)final.Value.y)
					{
						_axis = Vector3.up * Mathf.Sign(delta.y);
					}
					else
					{
						_axis =  Vector3.forward * Mathf.Sign(delta.z);
					}
				}
				else
				{
					// Without input, the axis follows the on-screen selection controls: X when
					// either control's normalised vector has a nonzero x, otherwise Y.
					if (ShapeManager.Instance.selectionControlsRightNormalised.x != 0 || ShapeManager.Instance.selectionControlsUpNormalised.x != 0)
					{
						_axis = Vector3.right * Mathf.Sign(delta.x);
					}
					else
					{
						_axis =  Vector3.up * Mathf.Sign(delta.y);
					}
				}
			}
			else
			{
				// Uses exact equality, so ties keep more than one axis. A delta of (0.2,-0.5,0.5)
				// gives an _axis of (0,-1,1).
				_axis = new Vector3(
					Mathf.Abs(delta.x) == maxDelta ? 1f * Mathf.Sign(delta.x) : 0f,
					Mathf.Abs(delta.y) == maxDelta ? 1f * Mathf.Sign(delta.y) : 0f,
					Mathf.Abs(delta.z) == maxDelta ? 1f * Mathf.Sign(delta.z) : 0f);			
			}
		}
		
		/// <summary>
		/// Same rule as the non-uniform branch of SetAxisFromDelta, but writes _direction. The
		/// isForInput argument is not read.
		/// </summary>
		private void SetDirectionFromDelta(Vector3 delta, bool isForInput=false)
		{
			Vector3 deltaAbs = new Vector3(Mathf.Abs(delta.x), Mathf.Abs(delta.y), Mathf.Abs(delta.z));
			float maxDelta = Mathf.Max(deltaAbs.x, deltaAbs.y, deltaAbs.z);
			
			
			// Approximately lets near-equal components count as ties too, so (1, 0.9999999, 0) can
			// mark both x and y.
			_direction = new Vector3(
				Mathf.Approximately(Mathf.Abs(delta.x), maxDelta) ? 1f * Mathf.Sign(delta.x) : 0f,
				Mathf.Approximately(Mathf.Abs(delta.y), maxDelta) ? 1f * Mathf.Sign(delta.y) : 0f,
				Mathf.Approximately(Mathf.Abs(delta.z), maxDelta) ? 1f * Mathf.Sign(delta.z) : 0f);
		}
		
		/// <summary>
		/// X or Y are matched by exact unit vectors in either sign, and any other axis, including
		/// mixed ones, is labelled Z.
		/// </summary>
		private string GetAxisStringWithColour(Vector3 axis)
		{
			string axisString = "";
			if (axis == Vector3.right || axis == -Vector3.right)
			{
				axisString = "[c][EF3742]X";
			}
			else if (axis == Vector3.up || axis == -Vector3.up)
			{
				axisString = "[c][81BB41]Y";
			}
			else
			{
				axisString = "[c][2BABE3]Z";
			}
			// The closing tags are appended only when the current language is Arabic.
			if (ArabicFixer.IsCurrentLanguageArabic )
			{
				axisString += "[-][/c]";
			}
			return axisString;
		}
		
		/// <summary>
		/// Same axis matching as GetAxisStringWithColour, but shows the localised colour name,
		/// always wrapped in opening and closing tags.
		/// </summary>
		private string GetAxisColourNameString(Vector3 axis, bool fixArabic = true)
		{
			if (axis == Vector3.right || axis == -Vector3.right)
			{
				return $"[c][EF3742]{LanguageManager.Instance.GetTextValue("AxisColourRed", fixArabic)}[-][/c]";
			}
			else if (axis == Vector3.up || axis == -Vector3.up)
			{
				return $"[c][81BB41]{LanguageManager.Instance.GetTextValue("AxisColourGreen", fixArabic)}[-][/c]";
			}
			else
			{
				return $"[c][2BABE3]{LanguageManager.Instance.GetTextValue("AxisColourBlue", fixArabic)}[-][/c]";
			}
		}
		
		/// <summary>
		/// Pure axes in either sign choose the matching component. A mixed axis uses its first
		/// nonzero component in x, y, z order, and a zero axis falls back to x.
		/// </summary>
		private string GetScaleInAxis(Vector3 axis, Vector3 scale)
		{
			float scaleInAxis;
			if (axis == Vector3.right  || axis == -Vector3.right)
			{
				scaleInAxis = scale.x;
			}
			else if (axis == Vector3.up || axis == -Vector3.up)
			{
				scaleInAxis = scale.y;
			}
			else if (axis == Vector3.forward || axis == -Vector3.forward)
			{
				scaleInAxis = scale.z;
			}
			else
			{
				if (Mathf.Abs(axis.x) > 0f)
				{
					scaleInAxis = scale.x;
				}
				else if(Mathf.Abs(axis.y) > 0f)
				{
					scaleInAxis = scale.y;
				}
				else if(Mathf.Abs(axis.z) > 0f)
				{
					scaleInAxis = scale.z;
				}
				else
				{
					scaleInAxis = scale.x;
				}
			}

			// In imperial mode the value is multiplied by the constant and formatted with up to
			// two decimals. In metric mode it keeps at most one decimal.
			if (DimensionsManager.Instance.UsingImperialSystem)
			{
				return DoFormat(scaleInAxis * 0.03937008f);
			}
			
			return $"{scaleInAxis:0.#}";
		}
		
		/// <summary>
		/// Formats to two decimals. For example, 3.14159 becomes "3.14" and 2.5 becomes "2.50".
		/// </summary>
		public static string DoFormat (double myNumber)
		{
			var s = string.Format ("{0:0.00}", myNumber);

			// Whole values lose their decimals. Example: 2.00 becomes 2. The value is rounded to
			// the nearest whole number, so 1.999 rounds to "2.00" and then prints as 2.
			if (s.EndsWith ("00")) {
				return ((int)Math.Round (myNumber)).ToString ();
			} else {
				return s;
			}
		}
		
		/// <summary>
		/// Any axis that is not a pure X or Y reads z, and z is negated before display. Units
		/// follow the same rules as GetScaleInAxis.
		/// </summary>
		private string GetPositionInAxis(Vector3 pos, Vector3 axis)
		{
			float posInAxis;
			if (axis == Vector3.right || axis == -Vector3.right)
			{
				posInAxis = pos.x;
			}
			else if (axis == Vector3.up || axis == -Vector3.up)
			{
				posInAxis = pos.y;
			}
			else
			{
				posInAxis = -pos.z;
			}
			if (DimensionsManager.Instance.UsingImperialSystem)
			{
				return DoFormat(posInAxis * 0.03937008f);
			}
			return $"{posInAxis:0.#}";
		}
		
		/// <summary>
		/// Reads the replayed shape's rotation at the current timeline time. The
		/// mainCanvasShapeData argument is not used.
		/// </summary>
		private string GetRotationInAxis(DataModelShape mainCanvasShapeData,  DataModelShape replayerShapeData, Vector3 axis)
		{
			// eulerAngles gives values from 0 to 360, so a turn of -30 degrees shows as 330.
			var rotation = replayerShapeData.GetCombinedRotation(ShapeManager.Instance.CurrentTime);
			var rotInAxis = 0f;
			// The axis component with the largest magnitude picks the angle. Ties resolve to x,
			// then y.
			var maxAxis = Mathf.Max(Mathf.Abs(axis.x), Mathf.Abs(axis.y), Mathf.Abs(axis.z));
			if (Mathf.Abs(axis.x) == maxAxis )
			{
				rotInAxis = rotation.eulerAngles.x;
			} else if (Mathf.Abs(axis.y) == maxAxis )
			{
				rotInAxis = rotation.eulerAngles.y;
			} else if (Mathf.Abs(axis.z) == maxAxis )
			{
				rotInAxis = rotation.eulerAngles.z;
			}
			 		
			return $"{rotInAxis:0.#}";
		}
		
		/// <summary>
		/// Undoes the main canvas back to the replay's start index, then links every remaining user
		/// shape to the replay shape with the same id and locks those links. The undo and redo
		/// history is then cleared, so those steps cannot be redone.
		/// </summary>
		public void RewindClonedDesign()
		{
			// The count comes from the replayer canvas's history, while the undos run on
			// ShapeManager's canvas. With 5 redo states, 7 undo states and a _startIdx of 4, eight
			// undos are run.
			var numSteps = ReplayerShapeCanvas.redoStates.Count + ReplayerShapeCanvas.undoStates.Count - _startIdx;
			for (var i = 0; i < numSteps; i++)
			{
				ShapeManager.Instance.Undo();
			}
			
			// Each link maps a shape id to itself, so this relies on the two canvases using the
			// same ids for shapes created before the start index.
			foreach (var shapeData in ShapeManager.Instance.shapeCanvas.dataShapes)
			{
				var shapeLink = new ShapeLink(shapeData.modelBase.shapeID, shapeData.modelBase.shapeID);
				shapeLink.locked = true;
				shapeLinks.Add(shapeLink);
			}
			
			// Cleared only after the loop so the undos above still have history to work through.
			ShapeManager.Instance.shapeCanvas.redoStates.Clear();
			ShapeManager.Instance.shapeCanvas.undoStates.Clear();
			ShapeManager.Instance.RefreshUndoRedoClearButtons();
		}
		
		/// <summary>
		/// Clears the lock on every link, including those added by RewindClonedDesign.
		/// </summary>
		public void UnlockShapeLinks()
		{
			foreach (var link in shapeLinks)
			{
				link.locked = false;
			}
		}
		
		/// <summary>
		/// Plays one replay step forward and returns its action type. It returns null when a
		/// sequence is still playing, when the redo fails and is skipped, or when a match step
		/// cannot be parsed.
		/// </summary>
		public UndoRedoType? NextStep(bool animate = true)
		{
			// A step sequence that is still playing would be cut off by a new Redo, so the call is
			// ignored.
			if (ReplayerShapeCanvas.IsSequencePlaying())
			{
				return null;
			}

			// _reportedStep holds the undo count already reported, so stepping again without
			// progress does not log twice. The action counter is reset each time a new step is
			// reached.
			if (animate && _reportedStep < ReplayerShapeCanvas.undoStates.Count)
			{
				if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
				{
					// Events take the form Match-<linkedId>:Step-<undo count>:<actions>-<seconds>.
					// The elapsed time is measured from the previous report.
					_reportedStep = ReplayerShapeCanvas.undoStates.Count;
					var elapsed = Time.time - _stepStartTime;
					_stepStartTime = Time.time;
					var matchFunnel = "Match-" + display.displayedDesign.linkedId;
					var stepStep = "Step-" + ReplayerShapeCanvas.undoStates.Count;
					AnalyticsManager.Instance.LogEvent(
						matchFunnel + ":" + stepStep + ":" + _numStepActions + "-" + elapsed.ToString("F1"));
					SocialManager.Instance.HitFunnelEvent(matchFunnel + ":" + stepStep,
						_numStepActions + "-" + elapsed.ToString("F1"));
				}

				_numStepActions = 0;
			}

			if (_replayerUIManager)
			{
				if (LearnCommentVisible)
				{
					_replayerUIManager.HideComment();
				}

				_replayerUIManager.GetLearnUI().HideSplitLabel();
			}

			// Per-step state is reset before Redo so the new step starts with no action taken, no
			// boolean applied and outlines only.
			HasActedThisStep = false;
			appliedBoolean = false;
			AnimationTime = 0f;
			showOutlineOnly = true;
			if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
			{
				HideAllShapes(true);
			}

			// Remove annotations from the design in advance if the next action is inserting a font. 
			ValidateAndRemoveNextFontStep(ReplayerShapeCanvas);
			// Annotations for an upcoming font step must be removed before that step is redone.
			CurrentReplayerState = ReplayerShapeCanvas.Redo(null, animate, false);
            
			// A failed redo is dropped from the history so the next call can move on. The state
			// passed out by the skip is only used for the log message.
			if (CurrentReplayerState == null)
			{
				ReplayerShapeCanvas.SkipHistoryUndoRedoStep(true, out DesignEditorState editorState);
				Debug.LogError($"ReplayManager: unable to process redo step {editorState.actionType}, skipping...");
				return null;
			}

			ShowCurrentAnnotations();

			_playedSequence = false;

			//mapping shape workflow in match mode
			if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
			{
				matcapChosen = false;
				colourChosen = false;
				ShapeManager.Instance.anyActionMade = false;
				// In match mode the step is described to the user instead of being played, and the
				// user is expected to perform it.
				var replayActionInfo = ParseEditorState(CurrentReplayerState);
				if (replayActionInfo == null)
				{
					return null;
				}
				
				this.ReplayerUIManager.UpdateDescriptionLabel(replayActionInfo);
				
				// For colour steps the palette shows the target colour. A nonzero matcap marks the
				// palette button as selected, and zero marks it as unselected.
				if (replayActionInfo.undoRedoType == UndoRedoType.Color)
				{
					_replayerUIManager.GetLearnUI().SetPaletteColor(replayActionInfo.colour, replayActionInfo.matcap);
					if (replayActionInfo.matcap != 0)
					{
						UpdateSelectedPaletteButton(replayActionInfo);
					}
					else
					{
						UpdateUnselectedPaletteButton(replayActionInfo);
					}
				}
			}
			else
			{
				// Outside match mode the step's animation sequence plays. IsSequencePlaying blocks
				// further calls until it finishes.
				ReplayerShapeCanvas.PlayStepSequence();
			}

			if (adminMode)
			{
				this.ReplayerUIManager.UpdateUsername(CurrentReplayerState.actionType.ToString());
			}
			else
			{
				this.ReplayerUIManager.UpdateUsername(CurrentReplayerState.username);
			}
			
			_interimDisplay = string.Empty;
			if (animate)
			{
				_replayerUIManager.GetLearnUI().UpdateTotalStepLabel();
			}

			
			// Reached end of replay. 
			if (!HasNextStep())
			{
				// The end is reached when no redo states remain. Only a showReplay that was
				// watched from the beginning and animated completes the replay task.
				IsPlaying = false;
				if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.showReplay)
				{
					_replayerUIManager.SetPlayPauseButton(false);
				}

				if (animate && watchedFromBeginning && DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.showReplay)
				{
					TODOList.Instance.DidTask(TODOList.Objective.DesignReplay);
				}
			}
			// Replayer shape colliders are turned off after every step so they are not hit.
			ReplayerShapeCanvas.ToggleShapeColliders(false);

			return CurrentReplayerState.actionType;
		}

		/// <summary>
		/// Undoes one step with no animation, no UI updates and no HasPrevStep check. A failed undo
		/// is dropped from the history.
		/// </summary>
		public void ForcePrevStep()
		{
			var undoStepPlayed = ReplayerShapeCanvas.Undo(null, false, false);
			if (undoStepPlayed == null)
			{
				ReplayerShapeCanvas.SkipHistoryUndoRedoStep(false, out DesignEditorState tempEditorState);
			}
			ReplayerShapeCanvas.ToggleShapeColliders(false);
		}

		/// <summary>
		/// Steps back one replay step. Comments and the split label are hidden even when there is
		/// no previous step.
		/// </summary>
		public UndoRedoType? PrevStep(bool animate = true, bool hideComments = false, bool force = false)
		{
			if (_replayerUIManager)
			{
				_replayerUIManager.HideComment();
				_replayerUIManager.GetLearnUI().HideSplitLabel();
			}

			HasActedThisStep = false;
			AnimationTime = 0f;
			// Without force, HasPrevStep may stop stepping back before the replay's start index.
			if (!HasPrevStep(force))
			{
				return null;
			}
			
			// do step
			var undoStepPlayed = ReplayerShapeCanvas.Undo(null, animate, false);
			// As in NextStep, a failed undo is removed from the history and null is returned.
			if (undoStepPlayed == null)
			{
				ReplayerShapeCanvas.SkipHistoryUndoRedoStep(false, out DesignEditorState tempEditorState);
				Debug.LogError($"ReplayManager: unable to process undo step {tempEditorState.actionType}, skipping...");
				return null;
			}
			ReplayerShapeCanvas.ToggleShapeColliders(false);

			if (adminMode)
			{
				this.ReplayerUIManager.UpdateUsername(undoStepPlayed.actionType.ToString());
			}
			else
			{
				this.ReplayerUIManager.UpdateUsername(undoStepPlayed.username);
			}
			

			// See if text steps happened before this one.
			if (undoStepPlayed.actionType == UndoRedoType.AddText && !hideComments)
			{
				// Undoing back onto a text step shows that step's text as a comment again, unless
				// hideComments is set.
				ShowComment(undoStepPlayed.text);
			}
			else if (undoStepPlayed.actionType == UndoRedoType.BooleanSplit)
			{
				ShowSplitLabel(false);
			}
			return undoStepPlayed.actionType;
		}
		
		/// <summary>
		/// True while the replayer canvas has any redo states left.
		/// </summary>
		public bool HasNextStep()
		{
			return ReplayerShapeCanvas.redoStates.Count > 0;
		}
		
		/// <summary>
		/// Without force, a replay with a start index set limits how far back the user can go, and
		/// that limit applies to non-admins and to every match replay. With _startIdx at 3,
		/// stepping back stops once the undo count reaches 4.
		/// </summary>
		public bool HasPrevStep(bool force = false)
		{
			if (!force && (_startIdx != -1 && (!SocialManager.Instance.isAdmin || DesignManager.Instance.designLoadReason ==  DesignManager.DesignLoadReason.matchReplay)))
			{
				return ReplayerShapeCanvas.undoStates.Count > _startIdx + 1;
			}
			return ReplayerShapeCanvas.undoStates.Count > 0;
		}

		/// <summary>
		/// Flips between showing every replayer shape and hiding them, then returns the new value.
		/// True means the replayer shapes are hidden.
		/// </summary>
		public bool ToggleShowOutlineOnly()
		{
			if (showOutlineOnly)
			{
				ShowAllShapes();
			}
			else
			{
				HideAllShapes(false);
			}

			showOutlineOnly = !showOutlineOnly;
			return showOutlineOnly;
		}
		
		//Called even if playing replay sequence to hide shapes to create new ones
		public void HideAllShapes(bool removeHighlight = true, bool force = false)
		{
			// Shapes listed in _lockedReplayShapes stay visible unless force is set.
			if (ReplayerShapeCanvas != null)
			{
				foreach (var targetShape in ReplayerShapeCanvas.ShapesInCanvas)
				{
					var viewShape = targetShape.GetComponent<ViewShape>();
					if(!_lockedReplayShapes.Contains(viewShape.dataModelShape.modelBase.shapeID) | force)
						viewShape.Hide(removeHighlight);
				}
			}
			// Highlights on the user's own canvas are removed whatever the arguments.
			foreach (var shape in ShapeManager.Instance.shapeCanvas.ShapesInCanvas)
			{
				var viewShape = shape.GetComponent<ViewShape>();
				if (viewShape.highlight != null && viewShape.highlight.activeSelf)
				{
					viewShape.RemoveHighlight();
				}
			}
			
		}

		private void ShowAllShapes()
		{
			if (ReplayerShapeCanvas == null)
			{
				return;
			}
			
			foreach (var shape in ReplayerShapeCanvas.ShapesInCanvas)
			{
				var viewShape = shape.GetComponent<ViewShape>();
				// Shapes merged away by a boolean stay hidden.
				if(!viewShape.dataModelShape.modelBase.wasMergedByBoolean)
					viewShape.Show();
			}
		}
		
		/// <summary>
		/// Ends the replay session and restores the editor's normal UI and tabs. It does nothing
		/// unless the display exists, the replayer canvas exists and the display is Ready.
		/// </summary>
		public void EndReplay(bool forceCloseUI = true)
		{
			// Because of this guard, calling it twice in a row is harmless once CleanUpAndReset
			// has left the display not Ready.
			if (display == null || ReplayerShapeCanvas == null || display.state != DesignDisplay.State.Ready)
			{
				return;
			}

			if (_replayerUIManager)
			{
				_replayerUIManager.HideComment();
				_replayerUIManager.GetLearnUI().HideSplitLabel();
				_replayerUIManager.GetLearnUI().CloseTryAgainInfoPanel();
			}

			IsPlaying = false;
			AnimationLock = false;
			_interimDisplay = string.Empty;
			HighlightManager.Instance.HideHighlight();

			if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
			{
				_replayerUIManager.DestroyCommenter();
				ReferenceManagerStart.Instance.panelShield.SetActive(false);
			}

			// Runs before the author camera is destroyed and before the display is reset.
			SaveModifiedReplay();

			if (_authorCameraObject)
			{
				Destroy(_authorCameraObject);
			}

			if (_showingFeedback)
			{
				ShapeManager.Instance.ShowOrHidePanelShields(false, false);
				_replayerUIManager.GetLearnUI().invisibleOverlay.gameObject.SetActive(false);
				_showingFeedback = false;
			}

			// Unlike the earlier calls, this one is not guarded and needs _replayerUIManager to be
			// set.
			_replayerUIManager.GetLearnUI().editorOverlay.gameObject.SetActive(false);
			if (forceCloseUI)
			{
				this.ReplayerUIManager.CloseAllPage();
				this.ReplayerUIManager.SetGlobalReplayerUI(false);
			}

			if (display != null)
			{
				display.CleanUpAndReset();
			}

			// The editor icons and tab buttons are restored for normal editing.
			ShapeManager.Instance.SetShapeUITypeEnabled(ShapeUIType.MenuBooleanIcon, true);
			ShapeManager.Instance.SetShapeUITypeEnabled(ShapeUIType.GroupIcon, true);
			ShapeManager.Instance.SetShapeUITypeEnabled(ShapeUIType.SnappingIcon, true);

			DesignManager.Instance.ToggleShieldOnTabButtons(false);
			ReferenceManagerStart.Instance.presentationTabButton.gameObject.SetActive(true);
			ReferenceManagerStart.Instance.arTabButton.gameObject.SetActive(true);
			DesignManager.Instance.ResetEditorTabPosition();
			// Clearing the current state and the pre-placed shapes makes the next replay start
			// from a clean state.
			CurrentReplayerState = null;
			autoSkipThisStep = false;
			_prePlacedShapes.Clear();
		}
	}
}
