/*
 * Serializable undo/redo record of one editor action: its type, tick timestamp, author, camera
 * position and direction, plus whatever payload that action needs, such as shape snapshots,
 * related shape IDs, swapped mesh parts, colour targets, hero data or an item. Each constructor
 * fills only the fields its kind of action uses, and every other field keeps its default (empty
 * string, empty list, zero vector or null). Shape snapshots are UndoRedoState objects built from a
 * canvas and a shape ID, and the list-based constructors keep only those whose
 * bufferDataModelShape is non-null. ToDataModelUndoHistory turns the record into the persisted
 * DataModelUndoHistory form, and GetViewShapeById maps a stored snapshot back to its live
 * ViewShape.
 */
using DataModel;
using VacuumShaders.TextureAdjustments;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{
	[Serializable]
	public class DesignEditorState
	{
		/// <summary>
		/// Snapshots in capture order; ToDataModelUndoHistory serializes them in this same order.
		/// </summary>
		public List<UndoRedoState> shapeStatesList = new List<UndoRedoState>();

		public UndoRedoType actionType;

		/// <summary>
		/// Stored as DateTime ticks, because ToDataModelUndoHistory passes it to new
		/// DateTime(ticks); constructors that take no time leave it 0, which becomes
		/// DateTime.MinValue.
		/// </summary>
		public long modificationTime;

		/// <summary>
		/// Defaults to an empty string rather than null, so string concatenation and the history
		/// copy still work when no parent is given.
		/// </summary>
		public string parentUID = "";

		public string text = "";

		public string username = "";

		public Vector3 cameraPos;

		public Vector3 cameraDir;

		public bool resizeMode;

		public PrecisionType precisionType;

		/// <summary>
		/// IDs of shapes involved in the action but not snapshotted; copied one by one into the
		/// history record.
		/// </summary>
		public List<int> relatedShapeIDList = new List<int>();

		public MeshType meshType;

		public DataModelHero dataModelHero;

		public string addedPartUid = string.Empty;

		public string removedPartUid = string.Empty;

		public Color[] crepTargets;

		public Adjust_HueSaturateLightness[] hueTargets;

		public Color singleColour;

		public Item itemData;

		public DesignEditorState(UndoRedoType type, long time, Vector3 cameraPos, Vector3 cameraDir, string authorName, string parent_id = "")
		{
			actionType = type;
			modificationTime = time;
			username = authorName;
			parentUID = parent_id;
			this.cameraPos = cameraPos;
			this.cameraDir = cameraDir;
		}

		/// <summary>
		/// username and parentUID keep their empty-string defaults in this overload.
		/// </summary>
		public DesignEditorState(UndoRedoType type, long time, Vector3 cameraPos, Vector3 cameraDir)
		{
			actionType = type;
			modificationTime = time;
			this.cameraPos = cameraPos;
			this.cameraDir = cameraDir;
		}

		/// <summary>
		/// No time is passed here, so modificationTime stays 0.
		/// </summary>
		public DesignEditorState(UndoRedoType undoRedoType, string comment, string authorName, Vector3 cameraPos, Vector3 cameraDir)
		{
			actionType = undoRedoType;
			text = comment;
			username = authorName;
			this.cameraPos = cameraPos;
			this.cameraDir = cameraDir;
		}

		/// <summary>
		/// Only type and author are set; both camera vectors stay Vector3.zero.
		/// </summary>
		public DesignEditorState(UndoRedoType undoRedoType, string authorName)
		{
			actionType = undoRedoType;
			username = authorName;
		}

		/// <summary>
		/// The incoming states are used only to locate live shape objects; fresh snapshots are
		/// taken from ReplayManager.Instance.ReplayerShapeCanvas, and the action type is always
		/// MovedShapeTowardsPoint.
		/// </summary>
		public DesignEditorState(List<UndoRedoState> shapeStates, Vector3 cameraPos, Vector3 cameraDir, string authorName)
		{
			actionType = UndoRedoType.MovedShapeTowardsPoint;
			username = authorName;
			this.cameraPos = cameraPos;
			this.cameraDir = cameraDir;
			foreach (UndoRedoState shapeState in shapeStates)
			{
				// States whose shape is no longer on the canvas, or has no ViewShape, are skipped
				// without any log.
				GameObject relatedShapeGameObjectFromCanvas = shapeState.GetRelatedShapeGameObjectFromCanvas();
				if (relatedShapeGameObjectFromCanvas != null)
				{
					ViewShape viewShape = relatedShapeGameObjectFromCanvas.GetComponent<ViewShape>();
					if (viewShape != null)
					{
						UndoRedoState undoRedoState = new UndoRedoState(ReplayManager.Instance.ReplayerShapeCanvas, viewShape.dataModelShape.modelBase.shapeID);
						if (undoRedoState.bufferDataModelShape != null)
						{
							shapeStatesList.Add(undoRedoState);
						}
					}
				}
			}
		}

		/// <summary>
		/// Unlike the list-based overloads, this snapshot is added even if its bufferDataModelShape
		/// is null.
		/// </summary>
		public DesignEditorState(ShapeCanvas canvas, int shapeID, UndoRedoType type, Vector3 cameraPos, Vector3 cameraDir, long time, string authorName)
		{
			actionType = type;
			modificationTime = time;
			shapeStatesList.Add(new UndoRedoState(canvas, shapeID));
			this.cameraPos = cameraPos;
			this.cameraDir = cameraDir;
			username = authorName;
		}

		/// <summary>
		/// If the object has no ViewShape, an error is logged and the record still keeps type, time
		/// and camera, but with no shape snapshot.
		/// </summary>
		public DesignEditorState(ShapeCanvas canvas, GameObject shape, UndoRedoType type, Vector3 cameraPos, Vector3 cameraDir, long time, string authorName)
		{
			actionType = type;
			modificationTime = time;
			ViewShape viewShape = shape.GetComponent<ViewShape>();
			if (viewShape != null)
			{
				shapeStatesList.Add(new UndoRedoState(canvas, viewShape.dataModelShape.modelBase.shapeID));
			}
			else
			{
				Debug.LogError("No viewshape on game object when adding DesignEditorState for undo");
			}
			this.cameraPos = cameraPos;
			this.cameraDir = cameraDir;
			username = authorName;
		}

		public DesignEditorState(ShapeCanvas canvas, List<GameObject> shapes, List<int> relatedShapeIDs, UndoRedoType type, Vector3 cameraPos, Vector3 cameraDir, bool resizeMode, PrecisionType precisionType, long time, string authorName, string parent_id = "")
		{
			actionType = type;
			modificationTime = time;
			username = authorName;
			parentUID = parent_id;
			this.cameraPos = cameraPos;
			this.cameraDir = cameraDir;
			this.resizeMode = resizeMode;
			this.precisionType = precisionType;
			foreach (GameObject shape in shapes)
			{
				// Unity's overloaded comparison makes this skip destroyed objects as well as null
				// entries.
				if (!(shape != null))
				{
					continue;
				}
				ViewShape viewShape = shape.GetComponent<ViewShape>();
				if (viewShape != null)
				{
					UndoRedoState undoRedoState = new UndoRedoState(canvas, viewShape.dataModelShape.modelBase.shapeID);
					if (undoRedoState.bufferDataModelShape != null)
					{
						shapeStatesList.Add(undoRedoState);
					}
				}
			}
			// A null relatedShapeIDs leaves the list empty; the IDs are copied, so later changes
			// to the caller's list do not reach this record.
			if (relatedShapeIDs != null)
			{
				foreach (int relatedShapeID in relatedShapeIDs)
				{
					relatedShapeIDList.Add(relatedShapeID);
				}
			}
		}

		/// <summary>
		/// Camera vectors stay zero; parentShapeIDs is a single ID that is added even when
		/// targetShapeGO is null.
		/// </summary>
		public DesignEditorState(ShapeCanvas canvas, GameObject targetShapeGO, int parentShapeIDs, UndoRedoType type, long time, string authorName)
		{
			actionType = type;
			modificationTime = time;
			username = authorName;
			if (targetShapeGO != null)
			{
				ViewShape viewShape = targetShapeGO.GetComponent<ViewShape>();
				if (viewShape != null)
				{
					UndoRedoState undoRedoState = new UndoRedoState(canvas, viewShape.dataModelShape.modelBase.shapeID);
					if (undoRedoState.bufferDataModelShape != null)
					{
						shapeStatesList.Add(undoRedoState);
					}
				}
			}
			relatedShapeIDList.Add(parentShapeIDs);
		}

		/// <summary>
		/// ID-based twin of the GameObject-list overload; shapeIDs must not be null, and IDs whose
		/// snapshot has no buffer are dropped.
		/// </summary>
		public DesignEditorState(ShapeCanvas canvas, List<int> shapeIDs, List<int> relatedShapeIDs, UndoRedoType type, Vector3 cameraPos, Vector3 cameraDir, bool resizeMode, PrecisionType precisionType, long time, string authorName, string parent_id = "")
		{
			actionType = type;
			modificationTime = time;
			username = authorName;
			parentUID = parent_id;
			this.cameraPos = cameraPos;
			this.cameraDir = cameraDir;
			this.resizeMode = resizeMode;
			this.precisionType = precisionType;
			foreach (int shapeID in shapeIDs)
			{
				UndoRedoState undoRedoState = new UndoRedoState(canvas, shapeID);
				if (undoRedoState.bufferDataModelShape != null)
				{
					shapeStatesList.Add(undoRedoState);
				}
			}
			if (relatedShapeIDs != null)
			{
				foreach (int relatedShapeID in relatedShapeIDs)
				{
					relatedShapeIDList.Add(relatedShapeID);
				}
			}
		}

		/// <summary>
		/// The part names passed in are stored in the *Uid fields.
		/// </summary>
		public DesignEditorState(MeshType meshType, string addedPartName, string removedPartName, long time, string authorName)
		{
			actionType = UndoRedoType.ChangedMesh;
			modificationTime = time;
			this.meshType = meshType;
			addedPartUid = addedPartName;
			removedPartUid = removedPartName;
			username = authorName;
		}

		/// <summary>
		/// Only the array references are stored, so later edits to the caller's arrays also change
		/// this record.
		/// </summary>
		public DesignEditorState(MeshType meshType, Color[] crepTargets, Adjust_HueSaturateLightness[] hueTargets, long time, string authorName)
		{
			actionType = UndoRedoType.ChangedMeshColours;
			modificationTime = time;
			this.meshType = meshType;
			this.hueTargets = hueTargets;
			this.crepTargets = crepTargets;
			username = authorName;
		}

		public DesignEditorState(MeshType meshType, Color colour, Vector3 cameraPos, Vector3 cameraDir, long time, string authorName)
		{
			// Hole meshes record SingleColourHole; every other MeshType records SingleColourShape.
			actionType = ((meshType != MeshType.Hole) ? UndoRedoType.SingleColourShape : UndoRedoType.SingleColourHole);
			modificationTime = time;
			this.meshType = meshType;
			singleColour = colour;
			this.cameraPos = cameraPos;
			this.cameraDir = cameraDir;
			username = authorName;
		}

		public DesignEditorState(DataModelHero dataModelHero, long time, string authorName)
		{
			actionType = UndoRedoType.ChangedHeroColors;
			modificationTime = time;
			this.dataModelHero = dataModelHero;
			username = authorName;
		}

		public DesignEditorState(global::DataModel.Item item, UndoRedoType type, long timeCode, string authorName)
		{
			itemData = item;
			actionType = type;
			modificationTime = timeCode;
			username = authorName;
		}

		/// <summary>
		/// Multi-line debug text with one indented line per snapshot; a null dataModelHero adds
		/// nothing, because the ?. result is null and concatenation treats null as empty.
		/// </summary>
		public override string ToString()
		{
			string result = "DesignEditorState. Action: " + actionType.ToString() + " by " + username + " at time " + modificationTime.ToString() + " with parentID: " + parentUID + ". Affects " + shapeStatesList.Count.ToString() + " shapes:\n";
			for (int i = 0; i < shapeStatesList.Count; i++)
			{
				result = result + "  [" + i.ToString() + "]: " + shapeStatesList[i].ToString() + "\n";
			}
			return result + "  hero editor vars:  meshtype: " + meshType.ToString() + ", datamodelhero: " + dataModelHero?.ToString() + " Added: " + addedPartUid + " Removed: " + removedPartUid + " colour " + singleColour.ToString();
		}

		/// <summary>
		/// Copies type, time, parent, camera, resize and precision settings, snapshots and related
		/// IDs; text, mesh type, colours, hero, item and part UIDs are not carried over.
		/// </summary>
		public DataModelUndoHistory ToDataModelUndoHistory()
		{
			DataModelUndoHistory dataModelUndoHistory = new DataModelUndoHistory();
			dataModelUndoHistory.actionType = actionType;
			// Ticks back to a DateTime, for example 0 gives DateTime.MinValue.
			dataModelUndoHistory.modificationDate = new DateTime(modificationTime);
			dataModelUndoHistory.parentUID = parentUID;
			dataModelUndoHistory.serializedShapes = new List<DataModelUndoRedoState>();
			dataModelUndoHistory.cameraPos = ToSerializableVector(cameraPos);
			dataModelUndoHistory.cameraDir = ToSerializableVector(cameraDir);
			dataModelUndoHistory.resizeMode = resizeMode;
			dataModelUndoHistory.precisionType = precisionType;
			foreach (UndoRedoState shapeState in shapeStatesList)
			{
				dataModelUndoHistory.serializedShapes.Add(shapeState.ToDataModelUndoRedoState());
			}
			foreach (int relatedShapeID in relatedShapeIDList)
			{
				dataModelUndoHistory.relatedShapeIDs.Add(relatedShapeID);
			}
			// The author comes from the signed-in SocialManager user, not from this record's
			// username field.
			dataModelUndoHistory.username = SocialManager.Instance.m_sUsername;
			return dataModelUndoHistory;
		}

		/// <summary>
		/// Linear search that returns the first snapshot with a matching ID resolved against its
		/// canvas, or null if no snapshot matches.
		/// </summary>
		public ViewShape GetViewShapeById(int id)
		{
			foreach (UndoRedoState shapeState in shapeStatesList)
			{
				if (shapeState.shapeID == id)
				{
					return shapeState.GetRelatedViewShapeFromCanvas();
				}
			}
			return null;
		}

		public static SerializableVector3 ToSerializableVector(Vector3 point)
		{
			return new SerializableVector3(point.x, point.y, point.z);
		}
	}
}
