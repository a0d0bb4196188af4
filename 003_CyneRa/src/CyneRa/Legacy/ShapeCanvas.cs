using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CyneRa.Actions;
using CyneRa.Utilities;
using DarkTonic.MasterAudio;
using DataModel;
using DG.Tweening;
using MCut_Dotnet;
using UnityEngine;

namespace CyneRa.Legacy
{
	/// <summary>
	/// Holds the shapes of one design: the data shapes (the design's shape list), a game object
	/// with a ViewShape for each (ShapesDict, by shape id), and the undo and redo lists of
	/// DesignEditorState that ShapeManager pushes and that Undo and Redo run through the
	/// IDesignAction classes. It fills itself from a DesignInfo (shapes and saved history) and
	/// writes both back before a save.
	/// </summary>
	public class ShapeCanvas : MonoBehaviour
	{
		/// <summary>
		/// Raised when a design loaded for STL export has filled the canvas.
		/// </summary>
		public static event Action<DesignInfo> OnExportDesignLoaded;

		public Transform canvas;
		public CanvasType CanvasType = CanvasType.ShaperCanvas;

		// The design being edited is set when one is opened, not by the scene.
		[NonSerialized]
		public DesignInfo editCanvasSaveInfo;
		public DesignDisplay designDisplay;
		public GameObject Text3d;

		public List<DataModelShape> dataShapes = new List<DataModelShape>();
		public Dictionary<int, GameObject> ShapesDict = new Dictionary<int, GameObject>();
		// The shapes of the canvas are those it keeps by id: a derived canvas (the sketch canvas) registers its shapes there only.
		public List<GameObject> ShapesInCanvas => ShapesDict.Values.ToList();
		public List<int> ShapeIDsCreatedByBoolean = new List<int>();

		public ObservedDesignEditorStateList undoStates = new ObservedDesignEditorStateList();
		public ObservedDesignEditorStateList redoStates = new ObservedDesignEditorStateList();

		public List<string> missingMeshes = new List<string>();
		public List<string> failedMeshDownloads = new List<string>();
		public bool isWaitingForMissingMeshes;
		public bool enableLoadBySteps;

		/// <summary>
		/// Raised after shapes are added to or removed from the canvas.
		/// </summary>
		public event Action OnDesignModified;

		protected int MaxShapeID;
		protected int _failedMeshRetries;
		protected const int MaxFailedMeshRetries = 3;
		protected List<DataModelShape> _shapesToGenerateByRuntime = new List<DataModelShape>();
		protected Sequence _stepSequenceCandidate;
		protected Sequence _playingStepSequence;

		public EnuDesignType designType
		{
			get { return editCanvasSaveInfo != null ? editCanvasSaveInfo.designType : EnuDesignType.NoModule; }
		}

		protected virtual void Awake()
		{
			if (canvas == null)
			{
				canvas = transform;
			}
		}

		protected virtual void Start()
		{
			if (canvas == null)
			{
				canvas = transform;
			}
		}

		protected void RaiseDesignModified()
		{
			OnDesignModified?.Invoke();
		}

		#region Design

		public void SetDesign(DesignInfo design)
		{
			editCanvasSaveInfo = design;
			if (design != null)
			{
				dataShapes = design.shapeList;
			}
		}

		public DesignInfo GetDesign()
		{
			return editCanvasSaveInfo;
		}

		public void CopyDesignIntoEditCanvasSaveInfo()
		{
			if (editCanvasSaveInfo == null)
			{
				return;
			}
			editCanvasSaveInfo = editCanvasSaveInfo.Clone();
			dataShapes = editCanvasSaveInfo.shapeList;
		}

		/// <summary>
		/// Makes the canvas's data shapes its own copies, so edits no longer change the design
		/// they were loaded from.
		/// </summary>
		public void CloneDataModelShapes()
		{
			List<DataModelShape> clones = new List<DataModelShape>();
			foreach (DataModelShape shape in dataShapes)
			{
				clones.Add(DataModelShape.CloneDataShape(shape));
			}
			dataShapes = clones;
		}

		public virtual bool PrepareToLoadDesign(DesignInfo canvasInfo)
		{
			isWaitingForMissingMeshes = false;
			missingMeshes.Clear();
			failedMeshDownloads.Clear();
			_failedMeshRetries = 0;
			editCanvasSaveInfo = canvasInfo;
			return true;
		}

		#endregion

		#region Shapes

		public GameObject GetExistingShapeFromCanvasById(int shapeId)
		{
			GameObject shape;
			if (ShapesDict.TryGetValue(shapeId, out shape) && shape != null)
			{
				return shape;
			}
			return null;
		}

		/// <summary>
		/// The shape with this id: from the canvas, or rebuilt from the undo history when forUndo
		/// is set (the rebuilt shapes are added to addedShapes).
		/// </summary>
		public GameObject RetrieveShapeById(int shapeId, bool forUndo, GameObject parentObject, List<GameObject> addedShapes)
		{
			GameObject existing = GetExistingShapeFromCanvasById(shapeId);
			if (existing != null || !forUndo)
			{
				return existing;
			}

			DataModelShape fromHistory = FindShapeInHistory(shapeId);
			if (fromHistory == null)
			{
				return null;
			}
			GameObject created = AddShapeWithDataShape(fromHistory, parentObject);
			ConfigureNoteShape(fromHistory, created);
			if (created != null && addedShapes != null)
			{
				addedShapes.Add(created);
			}
			return created;
		}

		/// <summary>
		/// The latest snapshot of a shape in the undo then redo history.
		/// </summary>
		protected DataModelShape FindShapeInHistory(int shapeId)
		{
			foreach (ObservedDesignEditorStateList history in new[] { undoStates, redoStates })
			{
				for (int i = history.Count - 1; i >= 0; i--)
				{
					foreach (UndoRedoState state in history[i].shapeStatesList)
					{
						if (state.shapeID == shapeId && state.bufferDataModelShape != null)
						{
							return state.ExtractBufferToDataModelShape();
						}
					}
				}
			}
			return null;
		}

		protected int NextShapeId()
		{
			int max = Mathf.Max(MaxShapeID, DataModelShape.lastShapeID);
			foreach (int id in ShapesDict.Keys)
			{
				max = Mathf.Max(max, id);
			}
			foreach (DataModelShape shape in dataShapes)
			{
				max = Mathf.Max(max, shape.modelBase.shapeID);
			}
			MaxShapeID = max + 1;
			DataModelShape.lastShapeID = MaxShapeID;
			return MaxShapeID;
		}

		/// <summary>
		/// Adds a new shape of a mesh at a position: a data shape with one keyframe (scaled by the
		/// mesh's initial scale unless scaleOverride is given) and its view.
		/// </summary>
		public virtual GameObject AddShape(string textureID, string meshID, Vector3 vInitialPosition, bool isText = false, string fontName = "", string text = "", bool addToUndo = true, float scaleOverride = -1f, bool isAnnotation = false)
		{
			DataModelMesh meshData = MeshManager.Instance.GetMeshData(meshID);
			if (meshData == null)
			{
				Debug.LogError("ShapeCanvas.AddShape: no mesh " + meshID);
				return null;
			}

			float scale = scaleOverride == -1f ? meshData.initialScale : scaleOverride;
			if (scale == 0f)
			{
				scale = 1f;
			}
			DataModelShape dataShape = DataModelShape.CreateShape(meshID, textureID, vInitialPosition, Vector3.one * scale, -1, NextShapeId());
			dataShape.modelBase.isText = isText;
			dataShape.modelBase.isAnnotation = isAnnotation;
			dataShape.modelBase.text = text;
			dataShape.modelBase.fontName = fontName;
			dataShapes.Add(dataShape);

			return AddShapeWithDataShape(dataShape, canvas != null ? canvas.gameObject : gameObject, false, true, ShapeManager.Instance != null ? ShapeManager.Instance.CurrentTime : 0f);
		}

		/// <summary>
		/// Builds the view of a data shape under parentObject (the canvas when null).
		/// </summary>
		public virtual GameObject AddShapeWithDataShape(DataModelShape dataShape, GameObject parentObject, bool fillingCanvas = false, bool createCollision = true, float currentTime = 0, bool hidden = false)
		{
			DataModelMesh meshData = MeshManager.Instance.GetMeshData(dataShape.modelBase.meshUID);
			GameObject shapeObject = new GameObject(meshData != null ? meshData.meshName : dataShape.modelBase.meshUID);
			PostAddShapeActions(shapeObject, meshData, dataShape, parentObject, createCollision, currentTime, hidden);
			return shapeObject;
		}

		protected virtual void PostAddShapeActions(GameObject tempAddedShapeGameobject, DataModelMesh meshData, DataModelShape dataShape, GameObject parentObject, bool createCollision = true, float currentTime = 0, bool hidden = false)
		{
			if (canvas == null)
			{
				canvas = transform;
			}
			tempAddedShapeGameobject.transform.SetParent(parentObject != null ? parentObject.transform : canvas, false);
			tempAddedShapeGameobject.layer = (parentObject != null ? parentObject : canvas.gameObject).layer;

			ViewShape viewShape = tempAddedShapeGameobject.GetComponent<ViewShape>();
			if (viewShape == null)
			{
				viewShape = tempAddedShapeGameobject.AddComponent<ViewShape>();
			}
			viewShape.SetupView(dataShape, currentTime, false, false, false, createCollision, hidden);

			if (!ShapesDict.ContainsKey(dataShape.modelBase.shapeID))
			{
				ShapesDict.Add(dataShape.modelBase.shapeID, tempAddedShapeGameobject);
			}
			if (!dataShapes.Contains(dataShape))
			{
				dataShapes.Add(dataShape);
			}
			if (dataShape.modelBase.shapeID > MaxShapeID)
			{
				MaxShapeID = dataShape.modelBase.shapeID;
			}
			RaiseDesignModified();
		}

		/// <summary>
		/// Adds a view for a data shape as the legacy editor does: an id already in use is
		/// replaced by a new one, and while filling the canvas the shape keeps its id and is not
		/// recorded.
		/// </summary>
		public virtual GameObject AddShapeWithDataShape_Legacy(DataModelShape targetDataModelShape, GameObject parentObject, bool addUndoAction, bool duplicated = false, bool fillingCanvas = false, bool createCollision = true, float currentTime = 0, bool hidden = false)
		{
			if (ShapesDict.ContainsKey(targetDataModelShape.modelBase.shapeID) || duplicated)
			{
				targetDataModelShape.modelBase.shapeID = NextShapeId();
			}

			if (targetDataModelShape.modelBase.isText && MeshManager.Instance.GetMeshData(targetDataModelShape.modelBase.meshUID) == null)
			{
				CyneRa.Common.CanvasRuntimeShapeHelper.Recreate3DTextMesh(targetDataModelShape, CyneRa.Common.CanvasRuntimeShapeHelper.GetValidTextObject(this));
			}

			if (MeshManager.Instance.GetMeshData(targetDataModelShape.modelBase.meshUID) == null)
			{
				Debug.LogWarning("ShapeCanvas: mesh " + targetDataModelShape.modelBase.meshUID + " of shape " + targetDataModelShape.modelBase.shapeID + " is not loaded");
				if (!missingMeshes.Contains(targetDataModelShape.modelBase.meshUID))
				{
					missingMeshes.Add(targetDataModelShape.modelBase.meshUID);
				}
				return null;
			}

			GameObject shape = AddShapeWithDataShape(targetDataModelShape, parentObject, fillingCanvas, createCollision, currentTime, hidden);
			ConfigureNoteShape(targetDataModelShape, shape);
			if (!fillingCanvas && editCanvasSaveInfo != null)
			{
				editCanvasSaveInfo.lastChange = DateTime.Now.Ticks;
			}
			return shape;
		}

		/// <summary>
		/// Adds a shape made from one character of a split text.
		/// </summary>
		public ViewShape AddSplitTextShapeFromMesh(GameObject parentObject, string meshID)
		{
			DataModelMesh meshData = MeshManager.Instance.GetMeshData(meshID);
			if (meshData == null)
			{
				return null;
			}
			DataModelShape dataShape = DataModelShape.CreateShape(meshID, string.Empty, Vector3.zero, Vector3.one * (meshData.initialScale == 0f ? 1f : meshData.initialScale), -1, NextShapeId());
			GameObject shape = AddShapeWithDataShape(dataShape, parentObject);
			return shape != null ? shape.GetComponent<ViewShape>() : null;
		}

		/// <summary>
		/// Takes a shape off the canvas and destroys it. With isUpdateSave the design is marked
		/// changed.
		/// </summary>
		public void RemoveShape(GameObject instanceRef, bool isUpdateSave = true)
		{
			if (instanceRef == null)
			{
				return;
			}
			ViewShape viewShape = instanceRef.GetComponent<ViewShape>();
			if (viewShape != null && viewShape.dataModelShape != null)
			{
				int id = viewShape.dataModelShape.modelBase.shapeID;
				GameObject registered;
				if (ShapesDict.TryGetValue(id, out registered) && registered == instanceRef)
				{
					ShapesDict.Remove(id);
				}
				dataShapes.Remove(viewShape.dataModelShape);
				viewShape.RemoveWireframeObject();
			}
			else
			{
				int key = ShapesDict.FirstOrDefault(pair => pair.Value == instanceRef).Key;
				if (ShapesDict.ContainsKey(key) && ShapesDict[key] == instanceRef)
				{
					ShapesDict.Remove(key);
				}
			}
			Destroy(instanceRef);

			if (isUpdateSave && editCanvasSaveInfo != null)
			{
				editCanvasSaveInfo.lastChange = DateTime.Now.Ticks;
			}
			RaiseDesignModified();
		}

		/// <summary>
		/// Puts a deleted shape back from its snapshot: shows it if it is still on the canvas,
		/// else builds it again.
		/// </summary>
		public virtual ViewShape UnDoDeletedObject(DataModelShape targetDataModelShape)
		{
			GameObject sceneObject = GetExistingShapeFromCanvasById(targetDataModelShape.modelBase.shapeID);
			if (sceneObject != null)
			{
				if (!sceneObject.activeSelf)
				{
					sceneObject.SetActive(true);
				}
				ViewShape existing = sceneObject.GetComponent<ViewShape>();
				existing.Show();
				return existing;
			}

			DataModelMesh meshData = MeshManager.Instance.GetMeshData(targetDataModelShape.modelBase.meshUID);
			if (meshData == null)
			{
				Debug.LogError("UnDoDeletedObject: mesh " + targetDataModelShape.modelBase.meshUID + " is not loaded");
				return null;
			}

			GameObject created = AddShapeWithDataShape(targetDataModelShape, null);
			ConfigureNoteShape(targetDataModelShape, created);
			return created != null ? created.GetComponent<ViewShape>() : null;
		}

		/// <summary>
		/// A note's shape, filled into the editor's canvas or the replay's (rebuilt from the history, a replay's steps), gets its world
		/// note (hidden while the notes are) and its recording, as a new note gets them; a design display's canvas (a costume part, a
		/// design on show) gets none, as its note knows the design of those two canvases alone (UIWorldNote.InitValues).
		/// </summary>
		void ConfigureNoteShape(DataModelShape dataShape, GameObject shape)
		{
			if (shape != null && dataShape.modelBase.isAnnotation && AnnotationsManager.Instance != null
				&& (this == ShapeManager.Instance.shapeCanvas || this == ReplayManager.Instance.ReplayerShapeCanvas))
			{
				AnnotationsManager.Instance.ConfigureViewShape(shape, !AnnotationsManager.Instance.notesVisible, shape.GetComponent<ViewShape>().GetColour());
			}
		}

		public ViewShape UnDoDeletedObject(UndoRedoState shapeState)
		{
			DataModelShape dataShape = shapeState.ExtractBufferToDataModelShape();
			return dataShape != null ? UnDoDeletedObject(dataShape) : null;
		}

		/// <summary>
		/// Destroys the shapes' game objects and empties the canvas. With removeRedundantAssetsData
		/// the meshes only this design used are dropped from the mesh manager.
		/// </summary>
		public void ClearCanvasShapes(DesignInfo target = null, bool removeRedundantAssetsData = false, bool removeGameObjects = true)
		{
			StopPlayingStepSequence();

			if (removeGameObjects)
			{
				foreach (GameObject shape in ShapesDict.Values.ToList())
				{
					if (shape != null)
					{
						ViewShape viewShape = shape.GetComponent<ViewShape>();
						if (viewShape != null)
						{
							viewShape.RemoveWireframeObject();
						}
						Destroy(shape);
					}
				}
			}

			if (removeRedundantAssetsData && target != null && MeshManager.Instance != null)
			{
				foreach (DataModelShape shape in target.shapeList)
				{
					DataModelMesh mesh = MeshManager.Instance.GetMeshData(shape.modelBase.meshUID);
					if (mesh != null && mesh.isGenerated)
					{
						MeshManager.Instance.RemoveMesh(mesh.uniqueID);
					}
				}
			}

			ShapesDict.Clear();
			ShapeIDsCreatedByBoolean.Clear();
			_shapesToGenerateByRuntime.Clear();
			dataShapes = new List<DataModelShape>();
			MaxShapeID = 0;
			RaiseDesignModified();
		}

		/// <summary>
		/// Copies the views' data shapes into the data shape list, in the canvas's order.
		/// </summary>
		public void SyncDataShapesWithLocalShapeDictionary()
		{
			List<DataModelShape> synced = new List<DataModelShape>();
			foreach (KeyValuePair<int, GameObject> pair in ShapesDict.OrderBy(pair => pair.Key))
			{
				if (pair.Value == null)
				{
					continue;
				}
				ViewShape viewShape = pair.Value.GetComponent<ViewShape>();
				if (viewShape != null && viewShape.dataModelShape != null && !synced.Contains(viewShape.dataModelShape))
				{
					synced.Add(viewShape.dataModelShape);
				}
			}
			// Shapes that have no view (not generated, or merged away) keep their place.
			foreach (DataModelShape shape in dataShapes)
			{
				if (!synced.Contains(shape) && !ShapesDict.ContainsKey(shape.modelBase.shapeID))
				{
					synced.Add(shape);
				}
			}
			dataShapes.Clear();
			dataShapes.AddRange(synced);
		}

		public void ToggleShapeColliders(bool enabled)
		{
			foreach (GameObject shape in ShapesDict.Values)
			{
				if (shape == null)
				{
					continue;
				}
				foreach (Collider collider in shape.GetComponents<Collider>())
				{
					collider.enabled = enabled;
				}
			}
		}

		/// <summary>
		/// Whether a shape was made by an MCut boolean, and with which MCut version.
		/// </summary>
		public bool GetMCutShapeCreationInfo(DataModelShape dataShape, out McutVersionType mcutVersionType)
		{
			mcutVersionType = dataShape.GetMCutVersionType();
			return dataShape.IsUsingMCut();
		}

		/// <summary>
		/// Whether shape snaps (directly or further up) to parent.
		/// </summary>
		public bool ShapeHasParent(GameObject shape, GameObject parent)
		{
			if (shape == null || parent == null)
			{
				return false;
			}
			ViewShape shapeView = shape.GetComponent<ViewShape>();
			ViewShape parentView = parent.GetComponent<ViewShape>();
			if (shapeView == null || parentView == null)
			{
				return false;
			}
			int parentId = shapeView.dataModelShape.modelBase.parentShapeID;
			HashSet<int> visited = new HashSet<int>();
			while (parentId >= 0 && visited.Add(parentId))
			{
				if (parentId == parentView.dataModelShape.modelBase.shapeID)
				{
					return true;
				}
				GameObject next = GetExistingShapeFromCanvasById(parentId);
				if (next == null)
				{
					break;
				}
				parentId = next.GetComponent<ViewShape>().dataModelShape.modelBase.parentShapeID;
			}
			return false;
		}

		public bool ShapeInGroup(GameObject shape, GameObject other)
		{
			if (shape == null || other == null)
			{
				return false;
			}
			ViewShape a = shape.GetComponent<ViewShape>();
			ViewShape b = other.GetComponent<ViewShape>();
			return a != null && b != null && !string.IsNullOrEmpty(a.dataModelShape.modelBase.groupUID) && a.dataModelShape.modelBase.groupUID == b.dataModelShape.modelBase.groupUID;
		}

		public Bounds GetDesignWorldBounds()
		{
			bool first = true;
			Bounds bounds = new Bounds(transform.position, Vector3.zero);
			foreach (GameObject shape in ShapesDict.Values)
			{
				if (shape == null || !shape.activeInHierarchy)
				{
					continue;
				}
				ViewShape viewShape = shape.GetComponent<ViewShape>();
				if (viewShape == null || viewShape.meshForDisplay == null)
				{
					continue;
				}
				Bounds shapeBounds = viewShape.GetWorldBounds();
				if (first)
				{
					bounds = shapeBounds;
					first = false;
				}
				else
				{
					bounds.Encapsulate(shapeBounds);
				}
			}
			return bounds;
		}

		public Vector3 GetWorldCenterOfGroupedShapes(string groupUID)
		{
			bool first = true;
			Bounds bounds = new Bounds();
			foreach (GameObject shape in ShapesDict.Values)
			{
				ViewShape viewShape = shape != null ? shape.GetComponent<ViewShape>() : null;
				if (viewShape == null || viewShape.dataModelShape.modelBase.groupUID != groupUID)
				{
					continue;
				}
				Bounds shapeBounds = viewShape.GetWorldBounds();
				if (first)
				{
					bounds = shapeBounds;
					first = false;
				}
				else
				{
					bounds.Encapsulate(shapeBounds);
				}
			}
			return bounds.center;
		}

		#endregion

		#region Loading

		/// <summary>
		/// Lists the meshes of the design's shapes that are not loaded yet.
		/// </summary>
		protected virtual void CheckShapeContent(DataModelShape dataShape)
		{
			if (string.IsNullOrEmpty(dataShape.modelBase.meshUID) || missingMeshes.Contains(dataShape.modelBase.meshUID))
			{
				return;
			}

			DataModelMesh meshData = MeshManager.Instance.GetMeshData(dataShape.modelBase.meshUID);
			// A text shape's mesh is not stored: it is built again from its text when the shape is added.
			bool generated = dataShape.modelBase.isText || dataShape.modelBase.createdByShapes != null && dataShape.modelBase.createdByShapes.Count > 0;
			if (meshData == null && !generated)
			{
				missingMeshes.Add(dataShape.modelBase.meshUID);
			}
			else if (meshData != null && !meshData.isBaseDataLoaded)
			{
				meshData.GetBaseData();
			}

			if (editCanvasSaveInfo != null && !editCanvasSaveInfo.meshUIDList.Contains(dataShape.modelBase.meshUID))
			{
				editCanvasSaveInfo.meshUIDList.Add(dataShape.modelBase.meshUID);
			}
		}

		protected void CheckForContentToDownload(DesignInfo design)
		{
			if (design == null)
			{
				return;
			}
			foreach (DataModelShape shape in design.shapeList)
			{
				CheckShapeContent(shape);
			}
		}

		/// <summary>
		/// Asks the server for the missing meshes; true when the canvas must wait for them.
		/// </summary>
		protected bool RequestContentIfRequired(GameObject receiver, out bool loadFailed)
		{
			loadFailed = false;
			if (missingMeshes.Count == 0)
			{
				return false;
			}

			isWaitingForMissingMeshes = true;
			if (SocialManager.Instance == null || editCanvasSaveInfo == null)
			{
				loadFailed = true;
				isWaitingForMissingMeshes = false;
				return false;
			}
			SocialManager.Instance.GetMissingMeshes(false, editCanvasSaveInfo.globalUID, string.Join(",", missingMeshes), receiver);
			return true;
		}

		/// <summary>
		/// Asks again for meshes whose download failed, a few times; then stops waiting.
		/// </summary>
		public void RetryFailedMissingMeshes()
		{
			if (failedMeshDownloads.Count == 0)
			{
				isWaitingForMissingMeshes = false;
				return;
			}

			if (_failedMeshRetries >= MaxFailedMeshRetries)
			{
				Debug.LogWarning("ShapeCanvas: giving up on meshes " + string.Join(",", failedMeshDownloads));
				failedMeshDownloads.Clear();
				isWaitingForMissingMeshes = false;
				return;
			}

			_failedMeshRetries++;
			missingMeshes.AddRange(failedMeshDownloads);
			failedMeshDownloads.Clear();
			RequestContentIfRequired(gameObject, out _);
		}

		protected IEnumerator WaitForMissingMeshes()
		{
			while (isWaitingForMissingMeshes && missingMeshes.Count > 0)
			{
				yield return null;
			}
			isWaitingForMissingMeshes = false;
		}

		/// <summary>
		/// Builds the canvas from a design: every data shape gets its view, and the design's saved
		/// history becomes the undo list.
		/// </summary>
		public IEnumerator FillCanvas(GameObject parentObject, bool createCollision = true, DesignInfo designToLoad = null, float currentTime = 0f, bool skipHistory = false)
		{
			if (designToLoad == null)
			{
				designToLoad = editCanvasSaveInfo;
			}
			if (designToLoad == null)
			{
				yield break;
			}
			if (editCanvasSaveInfo != designToLoad)
			{
				editCanvasSaveInfo = designToLoad;
			}
			if (canvas == null)
			{
				canvas = transform;
			}

			long lastChangeTime = designToLoad.lastChange;
			dataShapes = designToLoad.shapeList;
			_shapesToGenerateByRuntime.Clear();
			ShapeIDsCreatedByBoolean.Clear();

			foreach (DataModelShape shape in dataShapes.ToList())
			{
				if (ShapesDict.ContainsKey(shape.modelBase.shapeID) && ShapesDict[shape.modelBase.shapeID] != null)
				{
					continue;
				}
				if (shape.modelBase.createdByShapes != null && shape.modelBase.createdByShapes.Count > 0 && MeshManager.Instance.GetMeshData(shape.modelBase.meshUID) == null)
				{
					_shapesToGenerateByRuntime.Add(shape);
					continue;
				}
				AddShapeWithDataShape_Legacy(shape, parentObject, false, false, true, createCollision, currentTime, false);
			}

			if (!skipHistory)
			{
				LoadHistory(designToLoad);
			}

			if (_shapesToGenerateByRuntime.Count > 0)
			{
				yield return StartCoroutine(GenerateRuntimeShapes(parentObject, false));
			}

			// Shapes merged into a boolean result are not shown.
			foreach (GameObject shape in ShapesDict.Values)
			{
				ViewShape viewShape = shape != null ? shape.GetComponent<ViewShape>() : null;
				if (viewShape != null && viewShape.dataModelShape.modelBase.wasMergedByBoolean)
				{
					shape.SetActive(false);
				}
			}

			MaxShapeID = Mathf.Max(MaxShapeID, dataShapes.Count == 0 ? 0 : dataShapes.Max(shape => shape.modelBase.shapeID));
			DataModelShape.lastShapeID = MaxShapeID;
			designToLoad.lastChange = lastChangeTime;
			yield return null;
		}

		/// <summary>
		/// The design's saved history becomes the undo list, each step with its shape snapshots.
		/// </summary>
		protected void LoadHistory(DesignInfo designToLoad)
		{
			undoStates.Clear();
			redoStates.Clear();
			foreach (DataModelUndoHistory history in designToLoad.undoList)
			{
				Vector3 cameraPosition = history.cameraPos != null ? new Vector3(history.cameraPos.x, history.cameraPos.y, history.cameraPos.z) : DesignInfo.defaultCameraPosition;
				Vector3 cameraDirection = history.cameraDir != null ? new Vector3(history.cameraDir.x, history.cameraDir.y, history.cameraDir.z) : DesignInfo.defaultCameraRotation;
				DesignEditorState state = new DesignEditorState(history.actionType, history.modificationDate.Ticks, cameraPosition, cameraDirection, string.IsNullOrEmpty(history.username) ? designToLoad.authorName : history.username, history.parentUID);
				if (history.relatedShapeIDs != null)
				{
					state.relatedShapeIDList.AddRange(history.relatedShapeIDs);
				}
				state.resizeMode = history.resizeMode;
				state.precisionType = history.precisionType;
				if (history.serializedShapes != null)
				{
					foreach (DataModelUndoRedoState serialized in history.serializedShapes)
					{
						state.shapeStatesList.Add(new UndoRedoState(this, serialized.shapeID, serialized.bufferDataModelShape));
						if (serialized.shapeID > MaxShapeID)
						{
							MaxShapeID = serialized.shapeID;
						}
					}
				}
				undoStates.Add(state);
			}
		}

		/// <summary>
		/// Fills the canvas one shape per frame.
		/// </summary>
		public IEnumerator FillCanvasBySteps(DesignInfo designToLoad, GameObject parentObject, bool createCollision = true)
		{
			if (designToLoad == null)
			{
				designToLoad = editCanvasSaveInfo;
			}
			editCanvasSaveInfo = designToLoad;
			dataShapes = designToLoad.shapeList;
			foreach (DataModelShape shape in dataShapes.ToList())
			{
				if (!ShapesDict.ContainsKey(shape.modelBase.shapeID))
				{
					AddShapeWithDataShape_Legacy(shape, parentObject, false, false, true, createCollision, 0f, false);
				}
				yield return null;
			}
			LoadHistory(designToLoad);
		}

		/// <summary>
		/// Gets the design's missing meshes, fills the canvas, and (with goToEditor) opens the
		/// editor on it.
		/// </summary>
		public IEnumerator FillCanvasAndGoToEditor(GameObject parentObject, GameObject caller, bool goToEditor = true, DesignInfo designToLoad = null, bool createCollision = true, bool isNew = false)
		{
			if (designToLoad != null)
			{
				editCanvasSaveInfo = designToLoad;
			}
			if (editCanvasSaveInfo == null)
			{
				yield break;
			}

			while (!editCanvasSaveInfo.isDataLoaded)
			{
				yield return null;
			}

			CheckForContentToDownload(editCanvasSaveInfo);
			bool loadFailed;
			if (RequestContentIfRequired(caller != null ? caller : gameObject, out loadFailed))
			{
				yield return WaitForMissingMeshes();
			}
			else if (goToEditor && SocialManager.Instance != null && SocialManager.Instance.isImageMaker && ProductCreator.Instance != null)
			{
				// The image maker's product creator fills the canvas itself once the design's meshes are in (as the
				// missing-meshes replies do when meshes had to be fetched).
				ProductCreator.Instance.FinishLoadingDesign();
				yield break;
			}

			// Into the editor, the shape manager fills it (and starts the design's autosaves), as it does once missing meshes are in.
			yield return StartCoroutine(goToEditor && ShapeManager.Instance != null ? ShapeManager.Instance.FillCanvas(parentObject, createCollision, editCanvasSaveInfo) : FillCanvas(parentObject, createCollision, editCanvasSaveInfo, 0f, false));

			if (goToEditor && DesignManager.Instance != null)
			{
				DesignManager.Instance.FinishGoingToEditor(true, isNew);
			}
		}

		public IEnumerator FillCanvasAndLoadDesignDataForExportSTL(GameObject parentObject, DesignInfo designToLoad = null)
		{
			yield return StartCoroutine(FillCanvasAndGoToEditor(parentObject, parentObject, false, designToLoad, false, false));
			OnExportDesignLoaded?.Invoke(editCanvasSaveInfo);
		}

		/// <summary>
		/// Builds the shapes that a boolean made and whose meshes are not stored, from their
		/// source shapes.
		/// </summary>
		public virtual IEnumerator GenerateRuntimeShapes(GameObject parentObject, bool forUndo = false)
		{
			List<DataModelShape> pending = new List<DataModelShape>(_shapesToGenerateByRuntime);
			_shapesToGenerateByRuntime.Clear();
			if (pending.Count == 0)
			{
				yield break;
			}

			foreach (DataModelShape shape in pending)
			{
				ShapeIDsCreatedByBoolean.Add(shape.modelBase.shapeID);
			}

			List<DataModelShape> mcutShapes = pending.Where(shape => shape.IsUsingMCut()).ToList();
			List<DataModelShape> legacyShapes = pending.Where(shape => !shape.IsUsingMCut()).ToList();

			if (mcutShapes.Count > 0)
			{
				MEC.CoroutineHandle handle = MEC.Timing.RunCoroutine(CanvasBooleanHelper.RegenerateAndMatchingBooleanResults_MCut(this, mcutShapes, parentObject, 1f, forUndo));
				while (handle.IsRunning)
				{
					yield return null;
				}
			}

			if (legacyShapes.Count > 0)
			{
				yield return StartCoroutine(LegacyCSGBooleanHelper.GenerateBooleanShapes_Legacy(editCanvasSaveInfo, this, legacyShapes, parentObject, 0f, forUndo));
			}
		}

		#endregion

		#region Saving

		/// <summary>
		/// The undo list as the design's serialisable history.
		/// </summary>
		public void ConvertUndoStepsToSerializedHistory()
		{
			if (editCanvasSaveInfo == null)
			{
				return;
			}
			editCanvasSaveInfo.undoList.Clear();
			foreach (DesignEditorState state in undoStates)
			{
				editCanvasSaveInfo.undoList.Add(state.ToDataModelUndoHistory());
			}
		}

		/// <summary>
		/// Writes the canvas into its design before a save: the shapes as they are now, their
		/// meshes and the history.
		/// </summary>
		public void PrepareCanvasToSave()
		{
			if (editCanvasSaveInfo == null)
			{
				return;
			}

			SyncDataShapesWithLocalShapeDictionary();
			if (editCanvasSaveInfo.shapeList != dataShapes)
			{
				editCanvasSaveInfo.shapeList.Clear();
				editCanvasSaveInfo.shapeList.AddRange(dataShapes);
				dataShapes = editCanvasSaveInfo.shapeList;
			}

			editCanvasSaveInfo.meshUIDList.Clear();
			foreach (DataModelShape shape in dataShapes)
			{
				if (!string.IsNullOrEmpty(shape.modelBase.meshUID) && !editCanvasSaveInfo.meshUIDList.Contains(shape.modelBase.meshUID))
				{
					editCanvasSaveInfo.meshUIDList.Add(shape.modelBase.meshUID);
				}
			}

			ConvertUndoStepsToSerializedHistory();
		}

		/// <summary>
		/// Saves the design as an autosave: always to the device, and to the server unless
		/// localOnly.
		/// </summary>
		public void AutoSaveDesign(bool localOnly)
		{
			if (editCanvasSaveInfo == null)
			{
				return;
			}
			PrepareCanvasToSave();
			if (HandleSocialEvents.Instance != null)
			{
				HandleSocialEvents.Instance.SaveChanges(editCanvasSaveInfo, true, 0f, false, localOnly);
			}
			else
			{
				editCanvasSaveInfo.Save();
			}
		}

		#endregion

		#region Undo and redo

		/// <summary>
		/// The action that does and undoes a recorded step of the legacy editor, by its kind.
		/// </summary>
		protected virtual IDesignAction CreateAction(DesignEditorState state, bool animate, bool forceRegenerate)
		{
			switch (state.actionType)
			{
				case UndoRedoType.NewType:
					return new ShaperAction_NewType(state, this, animate);
				case UndoRedoType.NewDrawnShape:
					return new ShaperAction_NewDrawnShape(state, this, animate);
				case UndoRedoType.Move:
				case UndoRedoType.DeselectShapes:
					// Moves (arrow keys, drags, attaching, adjustments) and selections record the shapes as they were before
					// them, none when nothing was selected: undoing puts those snapshots back.
					return new ShaperAction_Move(state, this, animate);
				case UndoRedoType.Copy:
					return new ShaperAction_Copy(state, this, animate);
				case UndoRedoType.DeleteType:
					return new ShaperAction_DeleteType(state, this, animate);
				case UndoRedoType.Scale:
					return new ShaperAction_Scale(state, this, animate);
				case UndoRedoType.Rotate:
					return new ShaperAction_Rotate(state, this, animate);
				case UndoRedoType.ColorChange:
					return new ShaperAction_ColorChange(state, this, animate);
				case UndoRedoType.Flip:
					return new ShaperAction_Flip(state, this, animate);
				case UndoRedoType.Group:
				case UndoRedoType.Ungroup:
					return new ShaperAction_Group(state, this, animate);
				case UndoRedoType.ShapeChange:
					return new ShaperAction_ShapeChange(state, this, animate);
				case UndoRedoType.TextChange:
					return new ShaperAction_TextChange(state, this, animate);
				case UndoRedoType.TextureChange:
					return new ShaperAction_TextureChange(state, this, animate);
				case UndoRedoType.OutlineThickness:
					return new ShaperAction_OutlineThickness(state, this, animate);
				case UndoRedoType.Snap:
					return new ShaperAction_Snap(state, this, animate);
				case UndoRedoType.BooleanChange:
					return new ShaperAction_BooleanChange(state, this, animate, forceRegenerate);
				case UndoRedoType.Bevel:
					return new AdvanceModuleAction_Bevel(state, this, animate, ReplayManager.Instance != null ? ReplayManager.Instance.StepTime : 0f, forceRegenerate);
				case UndoRedoType.ChangeHeroPart:
					return new ShaperAction_ChangeHeroPart(state, this);
				case UndoRedoType.ChangeHeroPresetColour:
					return new ShaperAction_ChangeHeroPresetColour(state, this);
				case UndoRedoType.ChangeHeroSkinColour:
					return new ShaperAction_ChangeHeroSkinColour(state, this);
				case UndoRedoType.ChangeHeroHairColour:
					return new ShaperAction_ChangeHeroHairColour(state, this);
				case UndoRedoType.CompleteHeroChange:
					return new ShaperAction_CompleteHeroChange(state, this);
				case UndoRedoType.NewItem:
					return new GameMakerAction_AddItem(state, this, GameMaker.Instance);
				case UndoRedoType.DeleteItem:
					return new GameMakerAction_DeleteItem(state, this, GameMaker.Instance);
				case UndoRedoType.ReplayComment:
					return new ReplayerAction_ReplayComment(state, this, animate);
				case UndoRedoType.ReplaySplit:
					return new ReplayerAction_ReplaySplit(state, this, animate);
				default:
					// Any other step that records the shapes as they were before it is undone
					// by putting the snapshots back.
					if (state.shapeStatesList != null && state.shapeStatesList.Count > 0)
					{
						return new ShaperAction_Move(state, this, animate);
					}
					Debug.LogError(string.Format("Error: unsupported redo/undo type -> {0}", state.actionType));
					return null;
			}
		}

		void QueueTransition(IDesignAction action, bool animate)
		{
			ShaperAction shaperAction = action as ShaperAction;
			if (animate && shaperAction != null && shaperAction.TransitionSequences != null)
			{
				if (_stepSequenceCandidate == null)
				{
					_stepSequenceCandidate = DOTween.Sequence();
				}
				_stepSequenceCandidate.Append(shaperAction.TransitionSequences);
				_stepSequenceCandidate.Pause();
			}
		}

		/// <summary>
		/// Undoes a step (the last one when null): its action runs backwards, and the redo record
		/// it makes goes onto the redo list. Returns the step undone, or null when it failed.
		/// </summary>
		public virtual DesignEditorState Undo(DesignEditorState tempUndoStep, bool animate = false, bool enableCollision = true)
		{
			if (tempUndoStep == null)
			{
				if (undoStates.Count == 0)
				{
					return null;
				}
				tempUndoStep = undoStates[undoStates.Count - 1];
			}

			IDesignAction action = CreateAction(tempUndoStep, animate, false);
			if (action == null)
			{
				return null;
			}

			if (!action.InstantUnExecute().status)
			{
				return null;
			}

			QueueTransition(action, animate);
			action.ApplyToHistory();

			if (editCanvasSaveInfo != null)
			{
				editCanvasSaveInfo.lastChange = tempUndoStep.modificationTime;
			}
			undoStates.Remove(tempUndoStep);
			RaiseDesignModified();
			// In a lesson, a learner's undo of a matched step takes the replay back with it (and drops the links it leaves stale).
			if (ReplayManager.Instance != null && ReplayManager.Instance.LearnModeInProgress()) (action as ShaperReplayAction)?.PostValidateUndoActionForReplayer();

			return tempUndoStep;
		}

		/// <summary>
		/// Redoes a step (the last undone one when null); the undo record it makes goes back onto
		/// the undo list. Returns the step redone, or null.
		/// </summary>
		public virtual DesignEditorState Redo(DesignEditorState tempRedoStep, bool animate = false, bool enableCollision = true)
		{
			if (tempRedoStep == null)
			{
				if (redoStates.Count == 0)
				{
					return null;
				}
				tempRedoStep = redoStates[redoStates.Count - 1];
			}

			IDesignAction action = CreateAction(tempRedoStep, animate, false);
			if (action == null)
			{
				return null;
			}

			if (!action.InstantExecute().status)
			{
				return null;
			}

			QueueTransition(action, animate);
			action.ApplyToHistory();

			if (editCanvasSaveInfo != null)
			{
				editCanvasSaveInfo.lastChange = DateTime.Now.Ticks;
			}
			redoStates.Remove(tempRedoStep);
			RaiseDesignModified();
			// In a lesson, a learner's redo counts as the step made again (the replayer's own redos do not).
			if (ReplayManager.Instance != null && ReplayManager.Instance.LearnModeInProgress() && this != ReplayManager.Instance.ReplayerShapeCanvas) (action as ShaperReplayAction)?.PostValidateRedoActionForReplayer();

			return tempRedoStep;
		}

		/// <summary>
		/// Moves the last step from one list to the other without running it (a replay passing
		/// over a step with nothing to show): true passes over the next redo step, false over the last undo step.
		/// </summary>
		public bool SkipHistoryUndoRedoStep(bool isUndo, out DesignEditorState editorState)
		{
			ObservedDesignEditorStateList from = isUndo ? redoStates : undoStates;
			ObservedDesignEditorStateList to = isUndo ? undoStates : redoStates;
			if (from.Count == 0)
			{
				editorState = null;
				return false;
			}
			editorState = from[from.Count - 1];
			from.RemoveAt(from.Count - 1);
			to.Add(editorState);
			return true;
		}

		/// <summary>
		/// Plays the transitions queued by animated undo and redo steps, one sequence at a time.
		/// </summary>
		public void PlayStepSequence()
		{
			if (_stepSequenceCandidate == null)
			{
				return;
			}
			if (_playingStepSequence != null && _playingStepSequence.IsActive())
			{
				_playingStepSequence.Complete();
			}
			_playingStepSequence = _stepSequenceCandidate;
			_stepSequenceCandidate = null;
			_playingStepSequence.Play();
		}

		public bool IsSequenceInQueue()
		{
			return _stepSequenceCandidate != null;
		}

		public bool IsSequencePlaying()
		{
			return _playingStepSequence != null && _playingStepSequence.IsPlaying();
		}

		public void InstantCompleteAllSequences()
		{
			if (_playingStepSequence != null && _playingStepSequence.IsActive())
			{
				_playingStepSequence.Complete();
			}
			if (_stepSequenceCandidate != null)
			{
				_stepSequenceCandidate.Complete();
				_stepSequenceCandidate = null;
			}
		}

		public void StopPlayingStepSequence()
		{
			if (_playingStepSequence != null && _playingStepSequence.IsActive())
			{
				_playingStepSequence.Kill();
			}
			_playingStepSequence = null;
			if (_stepSequenceCandidate != null)
			{
				_stepSequenceCandidate.Kill();
				_stepSequenceCandidate = null;
			}
		}

		/// <summary>
		/// The sound of a step being replayed, by its kind.
		/// </summary>
		public void PlayContextualSound(UndoRedoType actionType)
		{
			string sound;
			switch (actionType)
			{
				case UndoRedoType.DeleteType:
					sound = "Delete";
					break;
				case UndoRedoType.ColorChange:
					sound = "Paint";
					break;
				case UndoRedoType.Scale:
					sound = "Scale";
					break;
				case UndoRedoType.Rotate:
					sound = "Rotate";
					break;
				default:
					sound = "Pop";
					break;
			}
			MasterAudio.PlaySoundAndForget(sound);
		}

		#endregion
	}
}
