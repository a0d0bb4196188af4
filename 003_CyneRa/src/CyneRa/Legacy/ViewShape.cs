using System;
using System.Collections;
using System.Collections.Generic;
using DataModel;
using MCut_Dotnet;
using UnityEngine;

namespace CyneRa.Legacy
{
	/// <summary>
	/// The view of one shape of a design: it evaluates its DataModelShape's keyframes into its
	/// transform (position, snap and in-plane rotation, flipped scale), its display mesh (the
	/// mesh's vertices through the shear and extra matrices) and its material (colours, matcap,
	/// metallic, smoothness, normal strength, outline). Move, Scale, Rotate3D and Shear change the
	/// data model at a time and evaluate it again at once.
	/// </summary>
	public class ViewShape : MonoBehaviour
	{
		public static List<ViewShape> allViewShapes = new List<ViewShape>();

		/// <summary>
		/// The progress bar shown while a long evaluation (a boolean) runs; one for all shapes.
		/// </summary>
		public static UploadProgressBar progressBar;

		public DataModelShape dataModelShape;
		public DataModelMesh dataModelMesh;

		public Mesh meshForDisplay;
		public Mesh meshForCollision;

		public NoteShape noteShape;
		public GameObject wireframeObject;
		public GameObject collisionObject;
		public GameObject highlight;

		public bool appliedCSG;
		public ModifierType mergedByCSG = ModifierType.None;
		public bool evaluationPending;
		public string timestampID = string.Empty;

		public Vector3 currentScale = Vector3.one;
		public Vector3 lastScale = Vector3.one;
		public Matrix4x4 currentShearMatrix = Matrix4x4.identity;
		public Matrix4x4 currentExtraMatrix = Matrix4x4.identity;
		public Matrix4x4 lastFinalMatrix = Matrix4x4.identity;
		public Color currentColorPrimary = Color.white;
		public Color currentColorOutline = Color.black;
		public float currentTexScaleX = 0.5f;
		public float currentTexScaleY = 0.5f;
		public float currentTexOffsetX;
		public float currentTexOffsetY;
		public float currentGradRamp;
		public float currentGradTexRamp;
		public float currentOutlineWidth;

		public Material[] currentMaterials = new Material[0];

		/// <summary>Whether the shape is selected; a note's bubble opens as its shape is selected and closes as it is deselected.</summary>
		public bool Selected
		{
			get { return _selected; }
			set
			{
				if (value != _selected && noteShape != null && noteShape.uIWorldNote != null)
				{
					if (value) noteShape.ShowNote();
					else noteShape.HideNote();
				}
				_selected = value;
			}
		}
		bool _selected;

		protected Transform _transform;
		protected bool shouldCreateCollision = true;

		// The mesh's own vertices, before the shear and extra matrices are applied.
		Vector3[] _sourceVertices;
		Matrix4x4 _appliedVertexMatrix = Matrix4x4.identity;
		bool _revealCancelled;

		public ShapeCanvas ParentCanvas
		{
			get { return GetComponentInParent<ShapeCanvas>(); }
		}

		protected virtual void Awake()
		{
			if (allViewShapes == null)
			{
				allViewShapes = new List<ViewShape>();
			}
			allViewShapes.Add(this);
			_transform = transform;
		}

		protected virtual void OnDestroy()
		{
			if (allViewShapes != null)
			{
				allViewShapes.Remove(this);
			}
			if (dataModelMesh != null)
			{
				dataModelMesh.onMeshChangedE -= OnMeshChanged;
			}
			// A note's bubble stands beside its shape on the canvas (AnnotationsManager.ConfigureViewShape): it goes with the shape.
			if (noteShape != null && noteShape.uIWorldNote != null)
			{
				Destroy(noteShape.uIWorldNote.gameObject);
			}
		}

		#region Setup

		public virtual void SetupView(DataModelShape dataShape, float fTime, bool importingMesh = false, bool unlockingShape = false,
			bool drawnShape = false, bool createCollision = true, bool hidden = false)
		{
			_transform = transform;
			dataModelShape = dataShape;
			shouldCreateCollision = createCollision;

			DataModelMesh meshData;
			if (importingMesh)
			{
				meshData = MeshImporter.Instance.CurrentMesh;
			}
			else if (drawnShape)
			{
				meshData = ShapeCapture.Instance.CurrentMesh;
			}
			else
			{
				meshData = MeshManager.Instance.GetMeshData(dataShape.modelBase.meshUID);
			}

			if (GetComponent<MeshFilter>() == null)
			{
				gameObject.AddComponent<MeshFilter>();
			}
			MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
			if (meshRenderer == null)
			{
				meshRenderer = gameObject.AddComponent<MeshRenderer>();
			}
			if (meshRenderer.sharedMaterial == null)
			{
				meshRenderer.sharedMaterial = new Material(Shader.Find("Hidden/Toony Colors Pro 2/Variants/Mobile Specular"));
			}
			currentMaterials = meshRenderer.sharedMaterials;

			timestampID = DateTime.Now.Ticks.ToString();

			SetMeshInfo(meshData);
			EvaluateShape(fTime);

			if (hidden)
			{
				Hide();
			}
		}

		public DataModelMesh GetMeshInfo()
		{
			return dataModelMesh;
		}

		/// <summary>
		/// Takes the mesh data, follows its changes and builds the display mesh from it.
		/// </summary>
		public void SetMeshInfo(DataModelMesh meshData)
		{
			if (dataModelMesh != null)
			{
				dataModelMesh.onMeshChangedE -= OnMeshChanged;
			}

			dataModelMesh = meshData;

			if (dataModelMesh != null)
			{
				dataModelMesh.onMeshChangedE += OnMeshChanged;
				OnMeshChanged();
			}
			else
			{
				Debug.LogWarning("ViewShape.SetMeshInfo: no mesh data for shape " + (dataModelShape != null ? dataModelShape.modelBase.meshUID : "?"));
			}
		}

		public virtual void OnMeshChanged()
		{
			if (dataModelMesh == null)
			{
				return;
			}

			name = (dataModelShape != null ? dataModelShape.modelBase.shapeID.ToString() : "") + "-" + dataModelMesh.meshName;

			if (dataModelMesh.vertices != null || !dataModelMesh.isBaseDataLoaded)
			{
				meshForDisplay = MeshManager.Instance.GenerateMesh(gameObject, dataModelMesh, true);
				_sourceVertices = meshForDisplay.vertices;
				_appliedVertexMatrix = Matrix4x4.identity;
			}

			appliedCSG = false;

			if (shouldCreateCollision)
			{
				CreateCollisionMesh();
			}

			if (dataModelShape != null)
			{
				EvaluateNow();
			}
		}

		public virtual void CreateCollisionMesh()
		{
			meshForCollision = meshForDisplay;
			// The collision object: a hidden child holding the same mesh, where the legacy CSG works and shows its result.
			if (collisionObject == null)
			{
				collisionObject = new GameObject("Collision");
				collisionObject.transform.SetParent(transform, false);
				collisionObject.AddComponent<MeshFilter>();
				collisionObject.AddComponent<MeshRenderer>().enabled = false;
			}
			collisionObject.GetComponent<MeshFilter>().sharedMesh = meshForCollision;
			if (meshForCollision == null)
			{
				return;
			}

			MeshCollider meshCollider = GetComponent<MeshCollider>();
			if (meshCollider == null)
			{
				meshCollider = gameObject.AddComponent<MeshCollider>();
			}
			meshCollider.sharedMesh = meshForCollision;
		}

		#endregion

		#region Evaluation

		public virtual void EvaluateNow()
		{
			EvaluateShape(ShapeManager.Instance != null ? ShapeManager.Instance.CurrentTime : 0f);
		}

		/// <summary>
		/// Runs the evaluation to its end in this frame.
		/// </summary>
		public virtual void EvaluateShape(float fTime = 0f, bool alreadyUpdated = false, bool suppressCSG = false, bool suppressProgressBar = false)
		{
			IEnumerator enumerator = EvaluateShapeCo(fTime, alreadyUpdated, suppressCSG, suppressProgressBar);
			while (enumerator != null && enumerator.MoveNext())
			{
			}
		}

		public virtual IEnumerator EvaluateShapeCo(float fTime, bool alreadyUpdated = false, bool suppressCSG = false, bool suppressProgressBar = false)
		{
			evaluationPending = false;
			if (dataModelShape == null)
			{
				yield break;
			}
			if (_transform == null)
			{
				_transform = transform;
			}

			dataModelShape.GetComponents(fTime, out Vector3 position, out float rotation, out currentScale, out currentShearMatrix, out currentExtraMatrix,
				out currentColorPrimary, out _, out currentColorOutline, out _,
				out _, out currentTexScaleX, out currentTexScaleY, out currentTexOffsetX, out currentTexOffsetY,
				out currentGradRamp, out currentGradTexRamp,
				out currentOutlineWidth, out Vector3 snapRotation,
				out _, out _, out _, out _);

			if (!float.IsNaN(position.x) && !float.IsNaN(position.y) && !float.IsNaN(position.z) && !float.IsNaN(rotation))
			{
				_transform.localPosition = position;
				// The snap (3D) rotation first, then the in-plane rotation about -Z, as
				// DataModelShape.GetMatrix composes them.
				_transform.localRotation = Quaternion.Euler(snapRotation) * Quaternion.AngleAxis(rotation, -Vector3.forward);
			}

			// The transform carries only the flips (a sign per axis); the keyframe scale, shear and
			// extra matrix go into the display mesh's vertices, so the mesh bounds in the shape's
			// own space are its real size (the selection box and the size fields read them).
			ApplyFlips();
			Vector3 size = new Vector3(Mathf.Abs(currentScale.x), Mathf.Abs(currentScale.y), Mathf.Abs(currentScale.z));
			Matrix4x4 vertexMatrix = Matrix4x4.Scale(size) * currentShearMatrix * currentExtraMatrix;
			ApplyVertexMatrix(vertexMatrix);

			lastFinalMatrix = vertexMatrix;
			lastScale = currentScale;

			Renderer shapeRenderer = GetComponent<Renderer>();
			if (shapeRenderer != null && shapeRenderer.sharedMaterial != null)
			{
				dataModelShape.SetComponentsToMaterial(shapeRenderer.sharedMaterial, fTime);
			}

			// A shape tagged for a boolean, where MCut is not used, is cut with the shapes it overlaps by the CSG library.
			if (!suppressCSG && LegacyCSGType() != ModifierType.None && !dataModelShape.modelBase.wasMergedByBoolean
				&& ShapeManager.Instance != null && !ShapeManager.Instance.ShouldUseMCut(ShapeManager.Instance.GetDesign()))
			{
				IEnumerator csg = PerformLegacyCSG();
				while (csg.MoveNext())
				{
					yield return csg.Current;
				}
			}
		}

		/// <summary>
		/// The legacy boolean: the CSG library works on the collision objects, this shape's with those of the shapes it overlaps; its
		/// result is the collision mesh, which the boolean's apply turns into a shape. A failure is shown to the user.
		/// </summary>
		IEnumerator PerformLegacyCSG()
		{
			// The library cuts the collision mesh itself: a new cut starts from the shape's own mesh again.
			if (appliedCSG)
			{
				OnMeshChanged();
				yield break;
			}
			List<GameObject> others = new List<GameObject>();
			foreach (GameObject shape in ShapeManager.Instance.shapeCanvas.ShapesInCanvas)
			{
				ViewShape other = shape != null ? shape.GetComponent<ViewShape>() : null;
				if (other == null || other == this || other.dataModelShape.modelBase.wasMergedByBoolean || other.dataModelShape.modelBase.isAnnotation || !AABBIntersects(gameObject, shape))
				{
					continue;
				}
				if (other.collisionObject == null)
				{
					other.CreateCollisionMesh();
				}
				others.Add(other.collisionObject);
			}
			// A shape that overlaps none is not cut: the user is told, as of a failed cut.
			if (others.Count == 0)
			{
				ShapeManager.Instance.ShowMessageAtTop(SmartLocalization.LanguageManager.Instance.GetTextValue("EditorScreenBooleanFail"), "");
				yield break;
			}
			if (collisionObject == null)
			{
				CreateCollisionMesh();
			}
			CsgUnityMaster.CSGObject csgObject = collisionObject.GetComponent<CsgUnityMaster.CSGObject>();
			if (csgObject == null)
			{
				csgObject = collisionObject.AddComponent<CsgUnityMaster.CSGObject>();
			}
			bool failed = false;
			ModifierType type = LegacyCSGType();
			CsgUnityMaster.CsgOperation.ECsgOperation operation = type == ModifierType.DIFFERENCE ? CsgUnityMaster.CsgOperation.ECsgOperation.CsgOper_Subtraction : CsgUnityMaster.CsgOperation.ECsgOperation.CsgOper_Intersection;
			IEnumerator perform = csgObject.PerformCSG(operation, others.ToArray(), (progress, error) => { failed |= error; return true; }, false);
			while (perform.MoveNext())
			{
				yield return perform.Current;
			}
			if (failed)
			{
				ShapeManager.Instance.ShowMessageAtTop(SmartLocalization.LanguageManager.Instance.GetTextValue("EditorScreenBooleanFail"), "");
				yield break;
			}
			meshForCollision = collisionObject.GetComponent<MeshFilter>().sharedMesh;
			appliedCSG = true;
			// The shapes it was cut with go into the boolean's result when it is applied.
			foreach (GameObject other in others)
			{
				other.GetComponentInParent<ViewShape>().mergedByCSG = type;
			}
		}

		/// <summary>
		/// The boolean the shape is tagged for: the last of its subtract and intersect modifiers (the boolean mode's switch adds
		/// one each time).
		/// </summary>
		ModifierType LegacyCSGType()
		{
			List<ModifierType> modifiers = dataModelShape.modelBase.modifiers;
			for (int i = modifiers.Count - 1; i >= 0; i--)
			{
				if (modifiers[i] == ModifierType.Subtract || modifiers[i] == ModifierType.Intersect)
				{
					return modifiers[i];
				}
			}
			return ModifierType.None;
		}

		void ApplyFlips()
		{
			_transform.localScale = new Vector3(dataModelShape.modelBase.isFlipped ? -1 : 1,
				dataModelShape.modelBase.isFlippedY ? -1 : 1,
				dataModelShape.modelBase.isFlippedZ ? -1 : 1);
		}

		/// <summary>
		/// Puts the keyframe position and rotation on the transform, leaving the flips and the
		/// mesh as they are (a flip sets the transform's sign before its flags are stored).
		/// </summary>
		void EvaluatePlacement(float fTime)
		{
			if (_transform == null)
			{
				_transform = transform;
			}
			dataModelShape.GetTransformComponents(fTime, out Vector3 position, out float rotation, out Quaternion snapRotation, out _, out _, out _, out _);
			if (!float.IsNaN(position.x) && !float.IsNaN(position.y) && !float.IsNaN(position.z) && !float.IsNaN(rotation))
			{
				_transform.localPosition = position;
				_transform.localRotation = snapRotation * Quaternion.AngleAxis(rotation, -Vector3.forward);
			}
		}

		void ApplyVertexMatrix(Matrix4x4 vertexMatrix)
		{
			if (meshForDisplay == null || _sourceVertices == null || vertexMatrix == _appliedVertexMatrix)
			{
				return;
			}

			Vector3[] vertices = new Vector3[_sourceVertices.Length];
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i] = vertexMatrix.MultiplyPoint3x4(_sourceVertices[i]);
			}
			meshForDisplay.vertices = vertices;
			meshForDisplay.RecalculateNormals();
			meshForDisplay.RecalculateBounds();
			_appliedVertexMatrix = vertexMatrix;

			MeshCollider meshCollider = GetComponent<MeshCollider>();
			if (meshCollider != null && meshForCollision == meshForDisplay)
			{
				meshCollider.sharedMesh = meshForDisplay;
			}
		}

		#endregion

		#region Transform changes

		Vector3 ToCanvasPoint(Vector3 worldPoint)
		{
			return transform.parent != null ? transform.parent.InverseTransformPoint(worldPoint) : worldPoint;
		}

		Quaternion CanvasRotation()
		{
			return transform.parent != null ? transform.parent.rotation : Quaternion.identity;
		}

		Quaternion ToCanvasRotation(Quaternion worldRotation)
		{
			Quaternion canvasRotation = CanvasRotation();
			return Quaternion.Inverse(canvasRotation) * worldRotation * canvasRotation;
		}

		/// <summary>
		/// Moves the shape by a delta given in the canvas's units; children that snap to it move
		/// with it.
		/// </summary>
		public virtual void Move(Vector3 worldDelta, float fTime, bool allowMoveBelowZeroZ = true, bool moveChildren = true)
		{
			dataModelShape.Move(worldDelta, fTime, moveChildren);
			EvaluatePlacement(fTime);
		}

		/// <summary>
		/// With absolute set the keyframe scale is multiplied axis by axis; otherwise the scale
		/// acts about worldCenter in the canvas frame (and may become shear).
		/// </summary>
		public virtual void Scale(Vector3 worldCenter, Vector3 scaleFactor, bool absolute, float fTime)
		{
			dataModelShape.Scale(ToCanvasPoint(worldCenter), Quaternion.identity, scaleFactor, absolute, fTime);
			EvaluateShape(fTime);
		}

		public virtual void Rotate3D(Vector3 worldCenter, Quaternion rotation, float fTime)
		{
			dataModelShape.Rotate(ToCanvasPoint(worldCenter), Quaternion.identity, ToCanvasRotation(rotation), fTime);
			EvaluateShape(fTime);
		}

		public void Rotate3DEuler(Vector3 worldCenter, Vector3 eulerAngles, float fTime)
		{
			Rotate3D(worldCenter, Quaternion.Euler(eulerAngles), fTime);
		}

		/// <summary>
		/// An in-plane rotation by angle degrees (clockwise seen down +Z, as the keyframe
		/// rotation) about worldCenter.
		/// </summary>
		public void Rotate(Vector3 worldCenter, float angle, float fTime)
		{
			Rotate3D(worldCenter, Quaternion.AngleAxis(angle, -Vector3.forward), fTime);
		}

		public void Shear(Vector3 worldCenter, Vector2 shear, float fTime)
		{
			dataModelShape.Shear(ToCanvasPoint(worldCenter), Quaternion.identity, shear, fTime);
			EvaluateShape(fTime);
		}

		/// <summary>
		/// Rotates the shapes that snap to this one about worldCenter by the same rotation.
		/// </summary>
		public void RotateAllChildShapes(Vector3 worldCenter, Quaternion rotation, float fTime)
		{
			ShapeCanvas canvas = ParentCanvas;
			if (canvas == null)
			{
				return;
			}
			foreach (KeyValuePair<int, GameObject> pair in new Dictionary<int, GameObject>(canvas.ShapesDict))
			{
				if (pair.Value == null || pair.Value == gameObject)
				{
					continue;
				}
				ViewShape child = pair.Value.GetComponent<ViewShape>();
				if (child != null && child.dataModelShape.modelBase.parentShapeID == dataModelShape.modelBase.shapeID)
				{
					child.Rotate3D(worldCenter, rotation, fTime);
					child.RotateAllChildShapes(worldCenter, rotation, fTime);
				}
			}
		}

		/// <summary>
		/// Keeps each axis of the keyframe scale at least the manager's minimum shape scale,
		/// scaling about worldCenter.
		/// </summary>
		public void AssureMinimalSize(Vector3 worldCenter, float fTime)
		{
			float minimum = ShapeManager.Instance != null ? ShapeManager.Instance.minimumShapeScale : 0.01f;
			Vector3 scale = dataModelShape.GetScale(fTime);
			Vector3 factor = new Vector3(
				Mathf.Abs(scale.x) < minimum && scale.x != 0 ? minimum / Mathf.Abs(scale.x) : 1f,
				Mathf.Abs(scale.y) < minimum && scale.y != 0 ? minimum / Mathf.Abs(scale.y) : 1f,
				Mathf.Abs(scale.z) < minimum && scale.z != 0 ? minimum / Mathf.Abs(scale.z) : 1f);
			if (factor != Vector3.one)
			{
				dataModelShape.Scale(ToCanvasPoint(worldCenter), Quaternion.identity, factor, true, fTime);
				EvaluateShape(fTime);
			}
		}

		// The rotation is shown at once; the shape stays where it stands, which its caller may have moved ahead of its data (the
		// magnet moves the transform, then the data by the difference).
		public void SetSnapRotation(Quaternion rotation, float fTime = 0f)
		{
			Vector3 position = transform.position;
			dataModelShape.SetSnapRotation(rotation, fTime);
			EvaluateShape(fTime);
			transform.position = position;
		}

		#endregion

		#region Material

		Material ShapeMaterial()
		{
			Renderer shapeRenderer = GetComponent<Renderer>();
			return shapeRenderer != null ? shapeRenderer.sharedMaterial : null;
		}

		public void SetColor(string colorName, Color color, float fTime = 0f, bool evaluate = false)
		{
			dataModelShape.SetColor(color, colorName, fTime);
			Material material = ShapeMaterial();
			if (material != null)
			{
				material.SetColor(colorName, color);
			}
			if (colorName == "_Color")
			{
				currentColorPrimary = color;
			}
		}

		public Color GetColour()
		{
			Material material = ShapeMaterial();
			if (material != null && material.HasProperty("_Color"))
			{
				return material.GetColor("_Color");
			}
			return currentColorPrimary;
		}

		public void SetMaterial(Material material, Color colour)
		{
			Renderer shapeRenderer = GetComponent<Renderer>();
			if (shapeRenderer == null)
			{
				return;
			}
			shapeRenderer.sharedMaterial = new Material(material);
			currentMaterials = shapeRenderer.sharedMaterials;
			SetColor("_Color", colour, ShapeManager.Instance != null ? ShapeManager.Instance.CurrentTime : 0f);
		}

		public void SetMatcap(int matcap, float fTime = 0f, bool evaluate = false)
		{
			dataModelShape.SetMatcap(matcap, fTime);
			RefreshMaterial(fTime);
		}

		public void SetMetallic(float value, float fTime = 0f, bool evaluate = false)
		{
			dataModelShape.SetMetallic(value, fTime);
			RefreshMaterial(fTime);
		}

		public void SetSmoothness(float value, float fTime = 0f, bool evaluate = false)
		{
			dataModelShape.SetSmoothness(value, fTime);
			RefreshMaterial(fTime);
		}

		public void SetNormalStrength(float value, float fTime = 0f, bool evaluate = false)
		{
			dataModelShape.SetNormalStrength(value, fTime);
			RefreshMaterial(fTime);
		}

		public void SetOutlineWidth(float value, float fTime)
		{
			dataModelShape.SetOutlineWidth(value, fTime);
			currentOutlineWidth = value;
			RefreshMaterial(fTime);
		}

		void RefreshMaterial(float fTime)
		{
			Material material = ShapeMaterial();
			if (material != null)
			{
				dataModelShape.SetComponentsToMaterial(material, fTime);
			}
		}

		#endregion

		#region Modifiers

		public int AddModifier(ModifierType type)
		{
			return dataModelShape.AddModifier(type);
		}

		public void RemoveModifier(ModifierType type)
		{
			dataModelShape.RemoveModifier(type);
			if (appliedCSG)
			{
				appliedCSG = false;
			}
		}

		#endregion

		#region Highlight and wireframe

		/// <summary>
		/// Shows an outline copy of the shape drawn with mat; with time above zero it is removed
		/// again after that many seconds. Returns the highlight's own material.
		/// </summary>
		public virtual Material HighlightShape(Material mat, bool renderShape, float time = 0, bool hideTotal = false, bool learn = false, bool offsetScale = false)
		{
			_revealCancelled = false;
			if (highlight == null)
			{
				highlight = new GameObject("highlight");
				highlight.transform.SetParent(transform, false);
				highlight.AddComponent<MeshFilter>();
				highlight.AddComponent<MeshRenderer>();
			}
			highlight.GetComponent<MeshFilter>().sharedMesh = meshForDisplay;
			MeshRenderer highlightRenderer = highlight.GetComponent<MeshRenderer>();
			Material highlightMaterial = mat != null ? new Material(mat) : new Material(Shader.Find("Unlit/UnlitColourOnly"));
			highlightRenderer.sharedMaterial = highlightMaterial;
			highlight.transform.localScale = offsetScale ? Vector3.one * 1.02f : Vector3.one;
			highlight.SetActive(true);

			Renderer shapeRenderer = GetComponent<Renderer>();
			if (shapeRenderer != null)
			{
				shapeRenderer.enabled = renderShape;
			}

			if (time > 0)
			{
				Invoke(hideTotal ? nameof(RemoveHighlightOnly) : nameof(RemoveHighlight), time);
			}
			return highlightMaterial;
		}

		public virtual void RemoveHighlight()
		{
			CancelInvoke(nameof(RemoveHighlight));
			RemoveHighlightOnly();
			Reveal();
		}

		public virtual void RemoveHighlightOnly()
		{
			if (highlight != null)
			{
				Destroy(highlight);
				highlight = null;
			}
		}

		public void SetHighlightActive(bool active)
		{
			if (highlight != null)
			{
				highlight.SetActive(active);
			}
		}

		/// <summary>
		/// Shows the shape again after a highlight that hid it, unless CancelReveal was called.
		/// </summary>
		protected virtual void Reveal()
		{
			if (_revealCancelled)
			{
				return;
			}
			Renderer shapeRenderer = GetComponent<Renderer>();
			if (shapeRenderer != null && !dataModelShape.modelBase.wasMergedByBoolean)
			{
				shapeRenderer.enabled = true;
			}
		}

		public void CancelReveal()
		{
			_revealCancelled = true;
		}

		public GameObject AddWireframeObject(Transform parent, Mesh mesh, Material material, float offset = 0f)
		{
			RemoveWireframeObject();
			GameObject wireframe = new GameObject("wireframe");
			wireframe.transform.SetParent(parent, false);
			wireframe.transform.localPosition = new Vector3(0f, 0f, -offset);
			wireframe.AddComponent<MeshFilter>().sharedMesh = mesh;
			wireframe.AddComponent<MeshRenderer>().sharedMaterial = material;
			wireframe.layer = parent != null ? parent.gameObject.layer : gameObject.layer;
			wireframeObject = wireframe;
			return wireframe;
		}

		public void RemoveWireframeObject()
		{
			if (wireframeObject != null)
			{
				Destroy(wireframeObject);
				wireframeObject = null;
			}
		}

		public void ShowWireframe(Material material)
		{
			if (wireframeObject == null)
			{
				AddWireframeObject(transform, meshForDisplay, material);
			}
			else
			{
				wireframeObject.GetComponent<MeshRenderer>().sharedMaterial = material;
			}
			wireframeObject.SetActive(true);
		}

		public void HideWireframe()
		{
			if (wireframeObject != null)
			{
				wireframeObject.SetActive(false);
			}
		}

		#endregion

		#region Visibility

		public void Show()
		{
			Renderer shapeRenderer = GetComponent<Renderer>();
			if (shapeRenderer != null)
			{
				shapeRenderer.enabled = true;
			}
			Collider shapeCollider = GetComponent<Collider>();
			if (shapeCollider != null)
			{
				shapeCollider.enabled = true;
			}
		}

		public void Hide(bool removeHighlight = false)
		{
			if (removeHighlight)
			{
				RemoveHighlightOnly();
			}
			Renderer shapeRenderer = GetComponent<Renderer>();
			if (shapeRenderer != null)
			{
				shapeRenderer.enabled = false;
			}
			Collider shapeCollider = GetComponent<Collider>();
			if (shapeCollider != null)
			{
				shapeCollider.enabled = false;
			}
		}

		public virtual void Delete()
		{
			RemoveWireframeObject();
			Destroy(gameObject);
		}

		#endregion

		#region Bounds

		/// <summary>
		/// The display mesh's box; in world space when world is set, else in the shape's local
		/// space.
		/// </summary>
		public Bounds GetBound(bool world = false)
		{
			if (meshForDisplay == null)
			{
				return new Bounds(world ? transform.position : Vector3.zero, Vector3.zero);
			}
			Bounds local = meshForDisplay.bounds;
			return world ? TransformBounds(transform.localToWorldMatrix, local) : local;
		}

		public Bounds GetWorldBounds()
		{
			return GetBound(true);
		}

		static Bounds TransformBounds(Matrix4x4 matrix, Bounds local)
		{
			Vector3 min = local.min, max = local.max;
			Bounds result = new Bounds(matrix.MultiplyPoint3x4(min), Vector3.zero);
			for (int i = 1; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
				result.Encapsulate(matrix.MultiplyPoint3x4(corner));
			}
			return result;
		}

		/// <summary>
		/// Whether this shape's box, taken into obj's local space, meets bounds (a box in obj's
		/// local space).
		/// </summary>
		public virtual bool BBIntersects(GameObject obj, Bounds bounds)
		{
			Matrix4x4 toObj = obj.transform.worldToLocalMatrix * transform.localToWorldMatrix;
			return TransformBounds(toObj, GetBound(false)).Intersects(bounds);
		}

		/// <summary>
		/// Whether the world boxes of two objects' renderers meet.
		/// </summary>
		public static bool AABBIntersects(GameObject a, GameObject b)
		{
			if (a == null || b == null)
			{
				return false;
			}
			Renderer rendererA = a.GetComponent<Renderer>();
			Renderer rendererB = b.GetComponent<Renderer>();
			if (rendererA == null || rendererB == null)
			{
				return false;
			}
			return rendererA.bounds.Intersects(rendererB.bounds);
		}

		#endregion

		#region MCut

		/// <summary>
		/// The shape's display mesh as one MCut input, with triangles in MCut's winding.
		/// </summary>
		public virtual MCutInput[] GetMCutObjs()
		{
			if (meshForDisplay == null)
			{
				return null;
			}
			MCutInput input = new MCutInput();
			input.TargetName = transform.name;
			input.ShapeTransform = CreateOrUpdateMCutTransform();
			input.Verts = new List<Vector3>(meshForDisplay.vertices);
			input.ObjString = dataModelMesh != null ? dataModelMesh.objStr : null;
			int[] triangles = meshForDisplay.triangles;
			List<List<int>> indices = new List<List<int>>();
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				indices.Add(new List<int> { triangles[i + 2], triangles[i + 1], triangles[i] });
			}
			input.PolygonIndices = indices;
			return new[] { input };
		}

		/// <summary>
		/// A child "mcut" transform placed as this shape in the canvas's local space.
		/// </summary>
		protected virtual Transform CreateOrUpdateMCutTransform()
		{
			Transform mcutTransform = transform.Find("mcut");
			if (mcutTransform == null)
			{
				GameObject mcutObject = new GameObject("mcut");
				mcutObject.transform.parent = transform;
				mcutTransform = mcutObject.transform;
			}
			ShapeCanvas canvas = ParentCanvas;
			if (canvas != null)
			{
				mcutTransform.position = canvas.transform.worldToLocalMatrix.MultiplyPoint(transform.position);
				Vector3 canvasScale = canvas.transform.lossyScale;
				mcutTransform.localScale = new Vector3(1f / canvasScale.x, 1f / canvasScale.y, 1f / canvasScale.z);
				mcutTransform.rotation = Quaternion.Inverse(canvas.transform.rotation) * transform.rotation;
			}
			else
			{
				mcutTransform.localPosition = Vector3.zero;
				mcutTransform.localRotation = Quaternion.identity;
				mcutTransform.localScale = Vector3.one;
			}
			return mcutTransform;
		}

		#endregion

		public void OnSelected()
		{
			Selected = true;
		}

		public bool isSelected
		{
			get { return Selected; }
		}

		/// <summary>
		/// Marks the start of a manipulation: the scale now becomes the one the action starts from.
		/// </summary>
		public void ActionBegun()
		{
			lastScale = currentScale;
		}

		/// <summary>
		/// The given world box grown to hold this shape.
		/// </summary>
		public Bounds Encapsulate(Bounds bounds)
		{
			bounds.Encapsulate(GetWorldBounds());
			return bounds;
		}
	}
}
