/*
 * Runs a capture dialog that turns either a voxel volume or a freeform mesh into a saved shape
 * with its own icon. OpenCaptureProcess activates the capture camera for the chosen type, builds a
 * scaled outline copy and an offset shadow copy of the model, and frames the camera on it.
 * OnNextButtonPressed saves the mesh data, then a coroutine snaps a large icon and a small
 * thumbnail from the screen, writes both as PNG files, registers the mesh in its drawer category
 * and finally calls Cancel. State passes between these steps through currentShapeType, CurrentMesh
 * and the created objects, and Cancel destroys those objects, resets the volume and reports
 * success or failure to OnShapeCaptureProcessComplete.
 */
#pragma warning disable 0109
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace CyneRa.Legacy
{
	public class ShapeCapture : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake, so it refers to whichever component ran Awake last.
		/// </summary>
		public static ShapeCapture						Instance;
		public GameObject								rootPanel;
		public Camera									blockerCaptureCamera;
		public Camera									shaperCaptureCamera;
		public Camera									outlineCamera;
		public Camera									shadowCamera;
		public UIInput									titleInput;
		public UIInput									descriptionInput;
		public PicaVoxel.Volume							volume;
		public GameObject								titleErrorObject;
		public UISprite									iconBorder;
		public UISprite									modelBackground;
		public UIScrollView								capturesScrollView;
		public Material									materialMeshOutline;
		public Material									materialMeshShadow;
		public GameObject								shadowFrameObj;
		public GameObject								outlineFrameObj;
		public UIInput									costInput;
		/// <summary>
		/// Chooses the branch taken by every later step; it stays NoModule until OpenCaptureProcess
		/// sets it.
		/// </summary>
		public EnuDesignType							currentShapeType		= EnuDesignType.NoModule;
		/// <summary>
		/// Holds the large capture from SnapIcon, which hands it to CurrentMesh.largeTexture.
		/// </summary>
		private Texture2D								_snappedIcon;
		/// <summary>
		/// Only the Shaper branch sets this; Cancel destroys it if it still exists.
		/// </summary>
		private GameObject								_currentMeshObject;
		/// <summary>
		/// Cancel invokes this with true after the shape has been saved and added, and with false
		/// when the dialog is dismissed without finishing.
		/// </summary>
		public Action<bool>								OnShapeCaptureProcessComplete;

		/// <summary>
		/// For Shaper this is the mesh passed to OpenCaptureProcess; for Voxel, CompleteCapture
		/// replaces it with a newly built mesh.
		/// </summary>
		public DataModelMesh CurrentMesh { get; private set; }
		/// <summary>
		/// Every type other than Shaper, NoModule included, maps to the blocker camera.
		/// </summary>
		public Camera CurrentCamera => (currentShapeType != EnuDesignType.Shaper) ? blockerCaptureCamera : shaperCaptureCamera;

		private void Awake()
		{
			Instance = this;
			// Both capture cameras measure their viewports against the popups camera, the same
			// camera SnapIcon later turns off while capturing.
			blockerCaptureCamera.GetComponent<UIViewport>().sourceCamera = ReferenceManagerSplash.Instance.popupsCamera;
			shaperCaptureCamera.GetComponent<UIViewport>().sourceCamera = ReferenceManagerSplash.Instance.popupsCamera;
		}

		/// <summary>
		/// dataModelMesh is read only in the Shaper branch and must not be null there; the Voxel
		/// branch ignores it.
		/// </summary>
		public void OpenCaptureProcess(EnuDesignType shapeType, DataModelMesh dataModelMesh = null)
		{
			ShapeManager.Instance.ShowHideEditorSlidePanel(false);
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.fullScreenBottomRight;
			rootPanel.SetActive(true);
			currentShapeType = shapeType;
			blockerCaptureCamera.gameObject.SetActive(shapeType == EnuDesignType.Voxel);
			shaperCaptureCamera.gameObject.SetActive(shapeType == EnuDesignType.Shaper);
			// The outline and shadow cameras follow whichever capture camera is active, so the
			// extra copies are seen from the same viewpoint.
			outlineCamera.GetComponent<FollowObject>().target = CurrentCamera.gameObject;
			shadowCamera.GetComponent<FollowObject>().target = CurrentCamera.gameObject;
			// The price starts at 3, and SetCostFromInput rewrites the text in its normalised
			// integer form.
			costInput.value = "3";
			SetCostFromInput();
			if (shapeType == EnuDesignType.Voxel)
			{
				AddTexturesToCaptureVolume();
				PicaVoxel.Frame currentFrame = volume.GetCurrentFrame();
				// Both copies are siblings of the frame under the same parent, so the local
				// offsets below are in the frame's own space.
				shadowFrameObj = NGUITools.AddChild(currentFrame.transform.parent.gameObject);
				outlineFrameObj = NGUITools.AddChild(currentFrame.transform.parent.gameObject);
				shadowFrameObj.transform.localScale = Vector3.one * 1.08f;
				// Worked example for a 10×10×10 volume: the outline copy sits at the frame
				// position plus (-0.4, -0.4, -0.4), and the shadow copy adds (0.5, 0, 1.0), ending
				// at (0.1, -0.4, 0.6).
				shadowFrameObj.transform.localPosition = currentFrame.transform.localPosition - new Vector3(0.04f * volume.XSize, 0.04f * volume.YSize, 0.04f * volume.ZSize) + new Vector3(0.05f * volume.XSize, 0.0f, 0.1f * volume.ZSize);
				outlineFrameObj.transform.localScale = Vector3.one * 1.08f;
				outlineFrameObj.transform.localPosition = currentFrame.transform.localPosition - new Vector3(0.04f * volume.XSize, 0.04f * volume.YSize, 0.04f * volume.ZSize);
				// Chunk objects sit under the frame's first child; each chunk gets a shadow twin
				// and an outline twin that reuse its mesh at the same local position.
				if (currentFrame.transform.childCount > 0)
				{
					Transform chunkRoot = currentFrame.transform.GetChild(0);
					for (int i = 0; i < chunkRoot.childCount; i++)
					{
						Transform chunk = chunkRoot.GetChild(i);
						GameObject shadowChunk = NGUITools.AddChild(shadowFrameObj);
						GameObject outlineChunk = NGUITools.AddChild(outlineFrameObj);
						shadowChunk.AddComponent<MeshFilter>();
						outlineChunk.AddComponent<MeshFilter>();
						shadowChunk.transform.localPosition = chunk.localPosition;
						outlineChunk.transform.localPosition = chunk.localPosition;
						shadowChunk.GetComponent<MeshFilter>().mesh = chunk.GetComponent<MeshFilter>().mesh;
						outlineChunk.GetComponent<MeshFilter>().mesh = chunk.GetComponent<MeshFilter>().mesh;
						shadowChunk.AddComponent<MeshRenderer>();
						outlineChunk.AddComponent<MeshRenderer>();
						shadowChunk.GetComponent<MeshRenderer>().material = materialMeshShadow;
						outlineChunk.GetComponent<MeshRenderer>().material = materialMeshOutline;
						// The shadow copies go on the Carousel layer and the outline copies on
						// ImportedMeshManipulation, the same pair the Shaper branch uses.
						shadowChunk.layer = LayerMask.NameToLayer("Carousel");
						outlineChunk.layer = LayerMask.NameToLayer("ImportedMeshManipulation");
					}
				}
				// The camera distance is the world-space length of the frame's size vector; for a
				// 16×16×16 frame at unit scale that is sqrt(768), about 27.7.
				Vector3 frameDiagonal = new Vector3(currentFrame.XSize, currentFrame.YSize, currentFrame.ZSize);
				frameDiagonal = currentFrame.transform.localToWorldMatrix.MultiplyVector(frameDiagonal);
				float magnitude = frameDiagonal.magnitude;
				// For ZSize 16 the shift is -0.5 × 15 × 0.002604167, about -0.0195 along z.
				blockerCaptureCamera.GetComponent<CameraOrbit>().totalPositionShift = new Vector3(0.0f, 0.0f, -0.5f * (currentFrame.ZSize - 1) * 0.002604167f);
				blockerCaptureCamera.GetComponent<CameraOrbit>().distance = magnitude;
				blockerCaptureCamera.GetComponent<CameraOrbit>().UpdateExternalValues();
			}
			else if (shapeType == EnuDesignType.Shaper)
			{
				// Builds three ViewShapes from the same mesh id: a grey body, a light blue outline
				// at 1.08 scale, and a translucent black shadow offset by (0.025, -0.05, 0).
				CurrentMesh = dataModelMesh;
				DataModelShape bodyShape = DataModelShape.CreateShape(dataModelMesh.uniqueID, "", Vector3.zero, Vector3.one, -1, -1);
				bodyShape.SetColor(new Color(0.7137255f, 0.7137255f, 0.7137255f, 1f), "_Color", 0f);
				GameObject bodyObject = new GameObject(dataModelMesh.meshName);
				ViewShape viewShape = bodyObject.AddComponent<ViewShape>();
				viewShape.SetupView(bodyShape, 0f, false, false, true, true, false);
				DataModelShape outlineShape = DataModelShape.CreateShape(dataModelMesh.uniqueID, "", Vector3.zero, Vector3.one * 1.08f, -1, -1);
				outlineShape.SetColor(new Color(0.7490196f, 0.9490196f, 1f, 1f), "_Color", 0f);
				GameObject outlineObject = new GameObject(dataModelMesh.meshName + "Outline");
				outlineObject.AddComponent<ViewShape>().SetupView(outlineShape, 0f, false, false, true, true, false);
				outlineObject.layer = LayerMask.NameToLayer("ImportedMeshManipulation");
				outlineObject.GetComponent<Renderer>().material.shader = Shader.Find("Unlit/UnlitColourOnly");
				DataModelShape shadowShape = DataModelShape.CreateShape(dataModelMesh.uniqueID, "", new Vector3(0.025f, -0.05f, 0.0f), Vector3.one * 1.08f, -1, -1);
				shadowShape.SetColor(new Color(0.0f, 0.0f, 0.0f, 0.39215687f), "_Color", 0f);
				GameObject shadowObject = new GameObject(dataModelMesh.meshName + "Shadow");
				shadowObject.AddComponent<ViewShape>().SetupView(shadowShape, 0f, false, false, true, true, false);
				shadowObject.layer = LayerMask.NameToLayer("Carousel");
				shadowObject.GetComponent<Renderer>().material.shader = Shader.Find("UnlitAlpha");
				// Aims at the centre of the body's world-space collider bounds, with the length of
				// the bounds size as zoom; bounds of size (2, 1, 0.5) under a unit transform give
				// about 2.29.
				Bounds bounds = viewShape.GetComponent<Collider>().bounds;
				Vector3 center = bounds.center;
				Vector3 boundsDiagonal = bounds.size;
				boundsDiagonal = viewShape.transform.localToWorldMatrix.MultiplyVector(boundsDiagonal);
				float zoomDistance = boundsDiagonal.magnitude;
				shaperCaptureCamera.GetComponent<CameraOrbit>().SetTargetPosition(center, zoomDistance, null);
				// Keeping these in the shared fields lets Cancel destroy the Shaper objects the
				// same way as the voxel copies.
				_currentMeshObject = bodyObject;
				outlineFrameObj = outlineObject;
				shadowFrameObj = shadowObject;
			}
		}

		/// <summary>
		/// Walks every chunk of the current frame across all three array dimensions, from lower to
		/// upper bound. It sets the world colour texture as the main texture and the properties
		/// texture as the Standard shader's metallic gloss map, enabling its keyword. Because
		/// sharedMaterial is changed, every renderer using that material is affected.
		/// </summary>
		private void AddTexturesToCaptureVolume()
		{
			PicaVoxel.Chunk[,,] getChunks = volume.GetCurrentFrame().GetChunks;
			int lastX = getChunks.GetUpperBound(0);
			int lastY = getChunks.GetUpperBound(1);
			int lastZ = getChunks.GetUpperBound(2);
			for (int j = getChunks.GetLowerBound(0); j <= lastX; j++)
			{
				for (int k = getChunks.GetLowerBound(1); k <= lastY; k++)
				{
					for (int l = getChunks.GetLowerBound(2); l <= lastZ; l++)
					{
						Material sharedMaterial = getChunks[j, k, l].GetComponent<MeshRenderer>().sharedMaterial;
						sharedMaterial.mainTexture = Singleton<World>.Instance.coloursTexture;
						sharedMaterial.SetTexture("_MetallicGlossMap", Singleton<World>.Instance.propertiesTexture);
						sharedMaterial.EnableKeyword("_METALLICGLOSSMAP");
					}
				}
			}
		}

		public void OnNextButtonPressed()
		{
			// No title check happens on this path; an empty title simply falls back to a default
			// name.
			CompleteCapture();
		}

		/// <summary>
		/// Saves the mesh data before starting SnapIcon, which needs CurrentMesh.uniqueID to name
		/// its PNG files.
		/// </summary>
		private void CompleteCapture()
		{
			if (currentShapeType == EnuDesignType.Voxel)
			{
				// SaveForSerialize has to run first, because it produces the bserializedVoxels
				// read a few lines below.
				volume.GetCurrentFrame().SaveForSerialize();
				DataModelMesh dataModelMesh = new DataModelMesh();
				dataModelMesh.uniqueID = SocialManager.Instance.GenerateGUID();
				dataModelMesh.ownerName = SocialManager.Instance.m_sUsername;
				dataModelMesh.isInVoxelDrawer = true;
				dataModelMesh.meshType = DataModel.MeshType.Voxel;
				dataModelMesh.voxelData = volume.GetCurrentFrame().bserializedVoxels;
				// An empty title falls back to "Blocky", and an empty description falls back to a
				// localised default text.
				dataModelMesh.meshName = ((titleInput.value != string.Empty) ? titleInput.value : "Blocky");
				dataModelMesh.SetLocalisedName(dataModelMesh.meshName);
				dataModelMesh.SetLocalisedDescription((descriptionInput.value != string.Empty) ? descriptionInput.value : global::SmartLocalization.LanguageManager.Instance.GetTextValue("ShapeBlockerDefaultDescription"));
				dataModelMesh.pictureUrl = "";
				dataModelMesh.largePictureUrl = "";
				dataModelMesh.unlocked = true;
				dataModelMesh.drawerID = int.MaxValue;
				dataModelMesh.category = "_mine";
				dataModelMesh.isPublic = true;
				int cost = 3;
				// When parsing fails, TryParse sets cost to 0 and the clamp raises it to 1, so the
				// 3 above never survives; "40" becomes 25 and "0" becomes 1.
				int.TryParse(costInput.value, out cost);
				dataModelMesh.cost = Mathf.Clamp(Mathf.RoundToInt(cost), 1, 25);
				dataModelMesh.Save(true, true, true, false, false);
				CurrentMesh = dataModelMesh;
			}
			else if (currentShapeType == EnuDesignType.Shaper)
			{
				// Fills in the mesh passed to OpenCaptureProcess instead of making a new one, so
				// it keeps the uniqueID the preview objects were built from.
				CurrentMesh.ownerName = SocialManager.Instance.m_sUsername;
				CurrentMesh.isInDrawer = true;
				CurrentMesh.meshType = DataModel.MeshType.Freeform;
				CurrentMesh.meshName = ((titleInput.value != string.Empty) ? titleInput.value : "Shapey");
				CurrentMesh.SetLocalisedName(CurrentMesh.meshName);
				CurrentMesh.SetLocalisedDescription((descriptionInput.value != string.Empty) ? descriptionInput.value : global::SmartLocalization.LanguageManager.Instance.GetTextValue("ShapeShaperDefaultDescription"));
				CurrentMesh.pictureUrl = "";
				CurrentMesh.largePictureUrl = "";
				CurrentMesh.unlocked = true;
				CurrentMesh.drawerID = int.MaxValue;
				CurrentMesh.category = "_drawn";
				CurrentMesh.isPublic = true;
				int enteredCost = 3;
				int.TryParse(costInput.value, out enteredCost);
				CurrentMesh.cost = Mathf.Clamp(Mathf.RoundToInt(enteredCost), 1, 25);
				CurrentMesh.Save(true, true, true, false, false);
			}
			// Registration in the drawer waits for this coroutine, which calls AddToDrawerAndClose
			// after several frame ends.
			StartCoroutine(SnapIcon());
		}

		/// <summary>
		/// Registers CurrentMesh in its category, saves it again, hands it to MeshManager, and then
		/// shows it in the open panel or raises a badge. For Shaper it also places the new shape in
		/// the editor, and for both types it ends with Cancel(true).
		/// </summary>
		private void AddToDrawerAndClose()
		{
			if (currentShapeType == EnuDesignType.Voxel)
			{
				if (HandleSocialEvents.Instance.meshInVoxelCategoriesIds.ContainsKey("_mine"))
				{
					// Only when the "_mine" category list exists: each internal pack of that
					// category that already holds ids gets the new shape, and the id is inserted
					// first so the newest item leads the list.
					foreach (ShapeExplorer.ShapePackData blockerPack in ShapeExplorer.Instance.blockerInternalPackDatas)
					{
						if (!(blockerPack.packCategory != "_mine") && blockerPack.meshIdsInPack.Count > 0)
						{
							ShapeExplorer.Instance.AddShapeToInternalPack(EnuDesignType.Voxel, "_mine", CurrentMesh.uniqueID);
						}
					}
					HandleSocialEvents.Instance.meshInVoxelCategoriesIds["_mine"].Insert(0, CurrentMesh.uniqueID);
				}
			}
			else
			{
				if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey("_drawn"))
				{
					foreach (ShapeExplorer.ShapePackData shaperPack in ShapeExplorer.Instance.shaperInternalPackDatas)
					{
						if (!(shaperPack.packCategory != "_drawn") && shaperPack.meshIdsInPack.Count > 0)
						{
							ShapeExplorer.Instance.AddShapeToInternalPack(EnuDesignType.Shaper, "_drawn", CurrentMesh.uniqueID);
						}
					}
					HandleSocialEvents.Instance.meshInCategoriesIds["_drawn"].Insert(0, CurrentMesh.uniqueID);
				}
				ShapePanelManager.Instance.ShapeAddedToCategory();
				TODOList.Instance.DidTask(TODOList.Objective.DrawShape);
			}
			// This second save sets the new flags and passes false as the third argument, unlike
			// the first save in CompleteCapture.
			CurrentMesh.isBaseDataLoaded = true;
			CurrentMesh.newShape = true;
			CurrentMesh.Save(true, true, false, false, false);
			MeshManager.Instance.AddMeshData(CurrentMesh);
			{
				if (currentShapeType == EnuDesignType.Voxel)
				{
					// If the user is currently viewing this category, the shape is added directly.
					// Otherwise the category's unseen count is incremented, starting at 1, and the
					// badge is shown.
					if (UserSettings.Instance.currentCategoryVoxel == "_mine")
					{
						PopulateAssets.Instance.AddNewShape(CurrentMesh.uniqueID, "_mine");
					}
					else
					{
						if (UserSettings.Instance.newBlocksInCategory.ContainsKey("_mine"))
						{
							UserSettings.Instance.newBlocksInCategory["_mine"]++;
						}
						else
						{
							UserSettings.Instance.newBlocksInCategory.Add("_mine", 1);
						}
						VoxelPanelManager.Instance.newShapesBadge.SetActive(true);
					}
				}
				else
				{
					if (UserSettings.Instance.currentCategory == "_drawn")
					{
						PopulateAssets.Instance.AddNewShape(CurrentMesh.uniqueID, "_drawn");
					}
					else
					{
						if (UserSettings.Instance.newShapesInCategory.ContainsKey("_drawn"))
						{
							UserSettings.Instance.newShapesInCategory["_drawn"]++;
						}
						else
						{
							UserSettings.Instance.newShapesInCategory.Add("_drawn", 1);
						}
						ShapePanelManager.Instance.newShapesBadge.SetActive(true);
					}
					ShapeManager.Instance.newDrawnShape = true;
					// The spawn point stays at the origin unless a part is being edited.
					Vector3 spawnPosition = Vector3.zero;
					if (HeroEditor.Instance.inPartSubedit)
					{
						MeshCollider baseCollider = ReferenceManagerSplash.Instance.editorHero.baseModelTransform.GetComponent<MeshCollider>();
						// The base model's collider is switched on only for the casts below and
						// then restored to its earlier state.
						bool colliderWasEnabled = baseCollider ? baseCollider.enabled : false;
						if (baseCollider)
						{
							baseCollider.enabled = true;
						}
						RaycastHit hitInfo;
						Camera editorShapesCamera = ReferenceManagerSplash.Instance.editorShapesCamera;
						Ray ray = editorShapesCamera.ScreenPointToRay(new Vector3(editorShapesCamera.pixelWidth / 2f, editorShapesCamera.pixelHeight / 2f, 0f));
						// Casts a sphere of radius 2 from the centre of the editor shapes camera.
						// On a miss it casts again from the ray origin toward the edited part's
						// parent, and if both miss it uses that parent's position.
						bool hitSomething = Physics.SphereCast(ray, 2f, out hitInfo);
						if (!hitSomething)
						{
							hitSomething = Physics.SphereCast(ray.origin, 2f, HeroEditor.Instance.GetPartParentTransform(HeroEditor.Instance.heroPartEditingType).position - ray.origin, out hitInfo);
						}
						if (hitSomething)
						{
							spawnPosition = hitInfo.point;
						}
						else
						{
							spawnPosition = HeroEditor.Instance.GetPartParentTransform(HeroEditor.Instance.heroPartEditingType).position;
						}
						if (baseCollider)
						{
							baseCollider.enabled = colliderWasEnabled;
						}
					}
					ShapeManager.Instance.AddAndSelectShape(spawnPosition, CurrentMesh.uniqueID, true, false, false, animate: false);
					// Scales the bounds so the longer side becomes 1, then applies the global
					// factor f. For bounds of (4, 2) this gives (1, 0.5) × f, and the scaling
					// below is (4/f, 4/f), so both axes grow equally and the aspect ratio is kept.
					Bounds shapeBounds = ShapeEditor.Instance.shapeBounds;
					Vector2 fittedSize = shapeBounds.size;
					if (fittedSize.x > fittedSize.y)
					{
						fittedSize = new Vector2(1f, fittedSize.y / fittedSize.x);
					}
					else
					{
						fittedSize = new Vector2(fittedSize.x / fittedSize.y, 1f);
					}
					fittedSize *= ShapeManager.Instance.globalShapeScalingFactor;
					// This check keeps a flat or zero-sized shape from dividing by zero; such a shape (a straight
					// stroke) is no longer selected either, as selecting it deletes it for its zero size.
					if (fittedSize.x != 0f && fittedSize.y != 0f && shapeBounds.size.x != 0f && shapeBounds.size.y != 0f)
					{
						// The first selected shape is taken to be the one AddAndSelectShape just
						// added and selected.
						ViewShape selectedView = ShapeManager.Instance.selectedShapes[0].GetComponent<ViewShape>();
						Vector3 scaling = new Vector3(shapeBounds.size.x / fittedSize.x, shapeBounds.size.y / fittedSize.y, 1f);
						selectedView.Move(shapeBounds.center, ShapeManager.Instance.CurrentTime);
						selectedView.Scale(shapeBounds.center, scaling, true, ShapeManager.Instance.CurrentTime);
					}
				}
				// Runs for both shape types and reports success.
				Cancel(true);
			}
		}

		/// <summary>
		/// Called with true at the end of a completed capture and with the default false otherwise.
		/// It resets the voxel volume for both types, clears the inputs, destroys any created
		/// objects and logs "&lt;module&gt;:ShapeCreate:Success" or "Failed".
		/// </summary>
		public void Cancel(bool shapeCompleted = false)
		{
			volume.GetCurrentFrame().GenerateNewFrame(true);
			volume.UpdateAllChunks();
			rootPanel.SetActive(false);
			descriptionInput.value = "";
			titleInput.value = "";
			if (_currentMeshObject)
			{
				Destroy(_currentMeshObject);
			}
			if (shadowFrameObj)
			{
				Destroy(shadowFrameObj);
			}
			if (outlineFrameObj)
			{
				Destroy(outlineFrameObj);
			}
			AnalyticsManager.Instance.LogEvent(ShapeManager.Instance.GetFriendlyModuleName(ShapeManager.Instance.GetDesign().designType) + ":ShapeCreate:" + (shapeCompleted ? "Success" : "Failed"));
			ShapeManager.Instance.ShowHideEditorSlidePanel(true);
			OnShapeCaptureProcessComplete?.Invoke(shapeCompleted);
		}

		/// <summary>
		/// Turns off the other scene and UI cameras and clears the shadow camera to transparent
		/// black, so the capture holds only the model layers. It then reads two squares from the
		/// screen at frame end and restores everything afterwards.
		/// </summary>
		private IEnumerator SnapIcon()
		{
			CurrentCamera.GetComponent<UIViewport>().enabled = false;
			ReferenceManagerSplash.Instance.home3DSceneCamera.enabled = false;
			ReferenceManagerSplash.Instance.editorShapesCamera.enabled = false;
			ReferenceManagerSplash.Instance.designBoundsCamera.enabled = false;
			ReferenceManagerSplash.Instance.manipulationControlsCamera.enabled = false;
			ReferenceManagerSplash.Instance.popupsCamera.enabled = false;
			shadowCamera.clearFlags = CameraClearFlags.SolidColor;
			shadowCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
			shadowCamera.gameObject.GetComponent<Blur>().blurSpread = 0.6f;
			yield return new WaitForEndOfFrame();
			// Targets a viewport 260 pixels square. At 1920×1080 that is 0.135 by 0.241, and if
			// the camera rect is narrower, for example 0.1 wide, the capture shrinks to 192
			// pixels.
			float targetWidth = 260f / Screen.width;
			float targetHeight = 260f / Screen.height;
			int captureSize = 256;
			if (CurrentCamera.rect.width < targetWidth)
			{
				targetWidth = CurrentCamera.rect.width;
				captureSize = (int)(CurrentCamera.rect.width * Screen.width);
			}
			if (CurrentCamera.rect.height < targetHeight)
			{
				targetHeight = CurrentCamera.rect.height;
				int captureHeight = (int)(CurrentCamera.rect.height * Screen.height);
				if (captureHeight < captureSize)
				{
					captureSize = captureHeight;
				}
			}
			CurrentCamera.rect = new Rect(CurrentCamera.rect.x, CurrentCamera.rect.y, targetWidth, targetHeight);
			Vector2 bottomLeft = CurrentCamera.ViewportToScreenPoint(new Vector3(0f, 0f));
			yield return new WaitForEndOfFrame();
			_snappedIcon = new Texture2D(captureSize, captureSize, TextureFormat.ARGB32, false);
			_snappedIcon.ReadPixels(new Rect(bottomLeft.x, bottomLeft.y, captureSize, captureSize), 0, 0);
			_snappedIcon.Apply();
			_snappedIcon.name = "ShapeCapture SnapIcon";
			if (captureSize != 256)
			{
				// A capture smaller than 256 pixels is resampled back up, so the large icon is
				// always 256×256.
				TextureScale.Bilinear(_snappedIcon, 256, 256);
			}
			byte[] pngForIcon = _snappedIcon.EncodeToPNG();
			shadowCamera.gameObject.GetComponent<Blur>().blurSpread = 0.1f;
			float magnitude = CurrentCamera.transform.position.magnitude;
			float originalFieldOfView = CurrentCamera.fieldOfView;
			// Quadruples the visible width, which gives a new field of view of
			// 2·atan(4·tan(fov/2)). The distance cancels out, so 30° becomes about 94° and the
			// model appears at about a quarter of its size.
			float viewWidth = 2f * magnitude * Mathf.Tan(0.5f * CurrentCamera.fieldOfView * ((float)Math.PI / 180f));
			viewWidth *= 4f;
			CurrentCamera.fieldOfView = 2f * Mathf.Atan(viewWidth * 0.5f / magnitude) * 57.29578f;
			yield return new WaitForEndOfFrame();
			Texture2D thumbnail = new Texture2D(64, 64, TextureFormat.ARGB32, false);
			// In a 260-pixel viewport, 0.375 is 97.5 pixels, so the 64-pixel read spans 97.5 to
			// 161.5 and is centred on 130.
			bottomLeft = CurrentCamera.ViewportToScreenPoint(new Vector3(0.375f, 0.375f));
			thumbnail.ReadPixels(new Rect(bottomLeft.x, bottomLeft.y, 64f, 64f), 0, 0);
			thumbnail.Apply();
			thumbnail.name = "ShapeCapture SnapIcon thumb";
			byte[] bytes = thumbnail.EncodeToPNG();
			// The Shaper camera returns to its orbit's initial field of view; the other camera
			// returns to the value saved before widening.
			if (CurrentCamera == shaperCaptureCamera)
			{
				shaperCaptureCamera.fieldOfView = shaperCaptureCamera.GetComponent<CameraOrbit>().InitialFieldOfView;
			}
			else
			{
				CurrentCamera.fieldOfView = originalFieldOfView;
			}
			// The thumbnail is written as <id>.png and the large icon as <id>_lrg.png under the
			// mesh path.
			File.WriteAllBytes(MakerAssets.PATH_MESHES + CurrentMesh.uniqueID + ".png", bytes);
			File.WriteAllBytes(MakerAssets.PATH_MESHES + CurrentMesh.uniqueID + "_lrg.png", pngForIcon);
			CurrentMesh.largeTexture = _snappedIcon;
			CurrentMesh.texture = thumbnail;
			ReferenceManagerSplash.Instance.home3DSceneCamera.enabled = true;
			ReferenceManagerSplash.Instance.editorShapesCamera.enabled = true;
			ReferenceManagerSplash.Instance.designBoundsCamera.enabled = true;
			ReferenceManagerSplash.Instance.manipulationControlsCamera.enabled = true;
			shadowCamera.clearFlags = CameraClearFlags.Depth;
			ReferenceManagerSplash.Instance.popupsCamera.enabled = true;
			CurrentCamera.GetComponent<UIViewport>().enabled = true;
			AddToDrawerAndClose();
		}

		private void ShowForgotTitleError()
		{
			// Stops any running iTween, resets the scale and colour to the tween's start, and
			// replays the colour tween from its beginning.
			iTween.Stop(titleErrorObject);
			titleErrorObject.transform.localScale = Vector3.one;
			titleErrorObject.SetActive(true);
			TweenColor errorTween = titleErrorObject.GetComponent<TweenColor>();
			titleErrorObject.GetComponent<UISprite>().color = errorTween.from;
			errorTween.ResetToBeginning();
			errorTween.PlayForward();
		}

		/// <summary>
		/// Unparsable text counts as 0. The range here is 0 to 25, but a displayed 0 is saved as 1
		/// by the clamp in CompleteCapture.
		/// </summary>
		public void AddPricePressed()
		{
			int cost = 0;
			int.TryParse(costInput.value.Trim(), out cost);
			int newCost = Mathf.Clamp(cost + 1, 0, 25);
			costInput.value = newCost.ToString();
		}

		public void MinusPricePressed()
		{
			int cost = 0;
			int.TryParse(costInput.value.Trim(), out cost);
			int newCost = Mathf.Clamp(cost - 1, 0, 25);
			costInput.value = newCost.ToString();
		}

		/// <summary>
		/// Rewrites the text as the parsed integer without clamping, so " 7 " becomes "7" and "abc"
		/// becomes "0".
		/// </summary>
		public void SetCostFromInput()
		{
			int cost = 0;
			int.TryParse(costInput.value.Trim(), out cost);
			costInput.value = cost.ToString();
		}
	}
}
