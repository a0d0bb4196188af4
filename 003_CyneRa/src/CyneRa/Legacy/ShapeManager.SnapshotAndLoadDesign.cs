/*
 * Captures design snapshots and loads designs into the shape editor. GetSnapshotAndSave saves the
 * editor camera pose, moves the camera for hero shots and hides selection aids. It then captures a
 * centred screen section twice, a large image and then a thumbnail, by widening the field of view
 * for each size. The images go to the design, a mesh or a custom design, followed by writing mesh
 * PNGs, finishing a part, or saving and optionally leaving the editor. LoadDesign either adopts an
 * existing DesignInfo or builds a new one, fresh or derived from a parent, then sets the camera,
 * prepares voxel or hero state and starts a canvas-fill coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using DarkTonic.MasterAudio;
using CyneRa.Helper;
using CyneRa.Settings;
using CyneRa.Utilities;
using MEC;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace CyneRa.Legacy
{
	public partial class ShapeManager : MonoBehaviour
	{
		/// <summary>
		/// Coroutine; callers must run it with StartCoroutine. The camera pose read first is the
		/// one restored after mesh captures and used to reset the field of view afterwards.
		/// </summary>
		public IEnumerator GetSnapshotAndSave(DesignInfo editCanvasSaveInfo, bool leaveEditor, bool fromNotification = false, bool flash = false, bool fullScreen = false, bool openProfile = false, UIButtonSelectable fromTab = null, bool goToSettings = false, DataModelMesh _mesh = null, DesignInfo _customDesign = null)
		{
			editCanvasSaveInfo.cameraPosition = ReferenceManagerSplash.Instance.editorShapesCamera.transform.localPosition;
			editCanvasSaveInfo.cameraRotation = ReferenceManagerSplash.Instance.editorShapesCamera.transform.localEulerAngles;
			editCanvasSaveInfo.cameraFOV = ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView;
			// Hero designs, part sub-editing and look saving get a staged camera shot and a solid
			// background instead of the editor's stored view.
			if (shapeCanvas.designType == EnuDesignType.Hero || HeroEditor.Instance.inPartSubedit || HeroEditor.Instance.savingLook)
			{
				if (ReferenceManagerSplash.Instance.editorHero != null)
				{
					// Painting frames the spine; every other hero case derives its focus from the
					// head.
					Transform focusTransform = (HeroEditor.Instance._painting ? ReferenceManagerSplash.Instance.editorHero.spineTransform : ReferenceManagerSplash.Instance.editorHero.headTransform);
					if (HeroEditor.Instance._painting)
					{
						// Places the camera along the focus's up axis, heroCostumeForwardDistance
						// away scaled by heroCostumePictureAngleTweak, then aims it back at the
						// focus with world back as the up hint.
						ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = focusTransform.position + DesignInfo.heroCostumePictureAngleTweak * focusTransform.up * DesignInfo.heroCostumeForwardDistance;
						Vector3 forward = focusTransform.position - ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
						ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation = Quaternion.LookRotation(Vector3.Normalize(forward), Vector3.back);
						ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = DesignInfo.heroPictureCameraFOV;
					}
					else if (HeroEditor.Instance.inPartSubedit)
					{
						DataModel.MeshType heroPartEditingType = HeroEditor.Instance.heroPartEditingType;
						CameraOrbit cameraOrbit = ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.GetComponent<CameraOrbit>();
						// Part mesh types are offset by 100, so subtracting it indexes
						// partCameraPositions and partCameraOffset; x, y and z of each entry feed
						// orbit yaw, pitch and distance.
						int partIndex = (int)heroPartEditingType - 100;
						cameraOrbit.x = HeroEditor.Instance.partCameraPositions[partIndex].x + 180f;
						cameraOrbit.y = HeroEditor.Instance.partCameraPositions[partIndex].y;
						cameraOrbit.distance = HeroEditor.Instance.partCameraPositions[partIndex].z + MinRadialScaleStartDistPx;
						cameraOrbit.totalPositionShift = HeroEditor.Instance.GetPartParentTransform(heroPartEditingType).position + HeroEditor.Instance.partCameraOffset[partIndex];
						// Pushes the orbit values just set onto the camera transform before the
						// capture.
						cameraOrbit.UpdateExternalValues();
						ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = DesignInfo.heroPartCameraFOV;
					}
					else if (editCanvasSaveInfo.designType == EnuDesignType.Hero || _mesh != null)
					{
						ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = focusTransform.position + DesignInfo.heroPictureAngleTweak * focusTransform.forward * 120f;
						Vector3 lookDirection = focusTransform.position - ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
						ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation = Quaternion.LookRotation(Vector3.Normalize(lookDirection), Vector3.back);
					}
					else
					{
						// Without a hero or mesh target, the camera sits 180 units along the
						// head's forward axis and looks at the back transform.
						ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = ReferenceManagerSplash.Instance.editorHero.headTransform.position + DesignInfo.heroPictureAngleTweak * ReferenceManagerSplash.Instance.editorHero.headTransform.forward * 180f;
						Vector3 backDirection = ReferenceManagerSplash.Instance.editorHero.backTransform.position - ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
						ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation = Quaternion.LookRotation(Vector3.Normalize(backDirection), Vector3.back);
					}
				}
				// Plain hero captures switch off the home scene camera so only the editor camera
				// shows, on turquoise; custom designs get the design manager's background colour
				// instead.
				if (_customDesign == null)
				{
					ReferenceManagerSplash.Instance.home3DSceneCamera.enabled = false;
					ReferenceManagerSplash.Instance.editorShapesCamera.clearFlags = CameraClearFlags.SolidColor;
					if (HeroEditor.Instance.inPartSubedit)
					{
						ReferenceManagerSplash.Instance.editorShapesCamera.backgroundColor = MEColors.GetColor(MEColors.EnuMEColors.Turquoise);
					}
					else
					{
						ReferenceManagerSplash.Instance.editorShapesCamera.backgroundColor = MEColors.GetColor(MEColors.EnuMEColors.Turquoise50);
					}
				}
				else
				{
					DesignManager.Instance.SetBackgroundColor("F8D282", true);
				}
			}
			// Stretches the editor camera viewport to the full-screen corner so the centred
			// capture section falls inside it.
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.fullScreenBottomRight;
			DeselectAllShapes();
			GameObject[] baseBoundsBars = ReferenceManagerEditor.Instance.baseBoundsBars;
			foreach (GameObject boundsBar in baseBoundsBars)
			{
				if (!(boundsBar == null))
				{
					boundsBar.SetActive(false);
				}
			}
			// Selection, bounds bars and manipulation controls are hidden before the frames below,
			// so they stay out of the captured image.
			HideManipulationControls(false);
			// Two frame ends pass so the hidden controls and camera changes are actually rendered
			// before the screen is read.
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			// The home camera's field of view is kept here and restored once both captures are
			// done.
			float homeCameraFOV = 0f;
			homeCameraFOV = ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView;
			int textureHeight;
			// Hero and mesh captures use 256 pixels and everything else 512, unless a custom
			// design is present, which always uses 512.
			textureHeight = (((shapeCanvas.designType == EnuDesignType.Hero || _mesh != null) && _customDesign == null) ? 256 : 512);
			int textureWidth;
			textureWidth = textureHeight;
			float fov = shapeCanvas.designType == EnuDesignType.Hero ? DesignInfo.heroPictureCameraFOV : editCanvasSaveInfo.cameraFOV;
			// Enum values of 100 or more, and part sub-editing, frame with the part camera field
			// of view.
			if ((int)shapeCanvas.designType >= 100 || HeroEditor.Instance.inPartSubedit)
			{
				fov = DesignInfo.heroPartCameraFOV;
			}
			// 114.59156 is 360/π, so this is 2·atan(...) in degrees. It widens the view so the
			// centred section shows tan(half-angle) divided by 0.75. Example: fov 60,
			// Screen.height 1080, textureHeight 512 gives 2·atan(1080·0.577/384) ≈ 116.8°, and the
			// section then spans about 75°.
			float editorFOV = 114.59156f * Mathf.Atan((float)Screen.height * Mathf.Tan((float)Math.PI / 180f * fov * 0.5f) / (0.75f * (float)textureHeight));
			float homeFOV = 114.59156f * Mathf.Atan((float)Screen.height * Mathf.Tan((float)Math.PI / 180f * ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView * 0.5f) / (0.75f * (float)textureHeight));
			// Full-screen captures keep the current fields of view and grab the whole screen
			// instead of a square.
			if (!fullScreen)
			{
				ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = editorFOV;
				ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView = homeFOV;
			}
			else
			{
				textureWidth = Screen.width;
				textureHeight = Screen.height;
			}
			// Centres the section: a 1920-wide screen with a 512 texture starts at x = 704.
			int sectionX = (int)(0.5f * (float)(Screen.width - textureWidth));
			int sectionY = (int)(0.5f * (float)(Screen.height - textureHeight));
			// The flash overlay starts transparent and fades in over 0.1 s. iTween then calls
			// FadedIn on this object by name, which fades it out and finally runs FadeComplete.
			if (flash)
			{
				Color flashColor = Color.white;
				flashColor.a = 0f;
				ReferenceManagerStart.Instance.flashObject.GetComponent<Renderer>().material.color = flashColor;
				ReferenceManagerStart.Instance.flashObject.SetActive(true);
				MasterAudio.PlaySoundAndForget("Snapshot");
				iTween.FadeTo(ReferenceManagerStart.Instance.flashObject, iTween.Hash("alpha", 1, "time", 0.1f, "easetype", "linear", "oncomplete", "FadedIn", "oncompletetarget", base.gameObject));
			}
			// Each capture's result is read from the shared snapShotTexture field, so the
			// assignments that follow must stay between the two captures.
			yield return StartCoroutine(GetSnapShot.Instance.TakeScreenshotSection(sectionX, sectionY, textureWidth, textureHeight, (shapeCanvas.designType == EnuDesignType.Hero || HeroEditor.Instance.inPartSubedit) && _customDesign == null));
			if (!fullScreen)
			{
				if (_customDesign != null)
				{
					_customDesign.snapshotTexture = GetSnapShot.Instance.snapShotTexture;
				}
				else if (HeroEditor.Instance._painting || HeroEditor.Instance.inPartSubedit || HeroEditor.Instance.savingLook)
				{
					// In painting, part sub-edit or look-saving mode, the large capture goes onto
					// the mesh as well as the design.
					_mesh.largeTexture = GetSnapShot.Instance.snapShotTexture;
					editCanvasSaveInfo.snapshotTexture = GetSnapShot.Instance.snapShotTexture;
				}
				else
				{
					editCanvasSaveInfo.snapshotTexture = GetSnapShot.Instance.snapShotTexture;
				}
				// Thumbnail pass: 64 pixels for hero or mesh captures and 256 otherwise. The
				// section and both fields of view are recomputed for the smaller size.
				textureHeight = (((shapeCanvas.designType == EnuDesignType.Hero || _mesh != null) && _customDesign == null) ? 64 : 256);
				textureWidth = textureHeight;
				sectionX = (int)(0.5f * (float)(Screen.width - textureWidth));
				sectionY = (int)(0.5f * (float)(Screen.height - textureHeight));
				editorFOV = 114.59156f * Mathf.Atan((float)Screen.height * Mathf.Tan((float)Math.PI / 180f * fov * 0.5f) / (0.75f * (float)textureHeight));
				homeFOV = 114.59156f * Mathf.Atan((float)Screen.height * Mathf.Tan((float)Math.PI / 180f * ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView * 0.5f) / (0.75f * (float)textureHeight));
				ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = editorFOV;
				ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView = homeFOV;
				yield return StartCoroutine(GetSnapShot.Instance.TakeScreenshotSection(sectionX, sectionY, textureWidth, textureHeight, (shapeCanvas.designType == EnuDesignType.Hero || HeroEditor.Instance.inPartSubedit) && _customDesign == null));
				if (_customDesign != null)
				{
					_customDesign.snapshotThumbnail = GetSnapShot.Instance.snapShotTexture;
				}
				else if (HeroEditor.Instance._painting || HeroEditor.Instance.inPartSubedit || HeroEditor.Instance.savingLook || (_mesh != null && _mesh.meshType == DataModel.MeshType.HeroLook))
				{
					// Hero-related thumbnails, including HeroLook meshes, become the mesh's
					// texture that is written out as the small PNG below.
					_mesh.texture = GetSnapShot.Instance.snapShotTexture;
				}
				else
				{
					editCanvasSaveInfo.snapshotThumbnail = GetSnapShot.Instance.snapShotTexture;
				}
				// Restores the fields of view saved before the captures.
				ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = editCanvasSaveInfo.cameraFOV;
				ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView = homeCameraFOV;
				if (shapeCanvas.designType == EnuDesignType.Hero || HeroEditor.Instance.inPartSubedit)
				{
					if (_customDesign == null)
					{
						ReferenceManagerSplash.Instance.home3DSceneCamera.enabled = true;
						ReferenceManagerSplash.Instance.editorShapesCamera.clearFlags = CameraClearFlags.SolidColor;
						// Re-enables the home camera. Unless painting outside a part sub-edit, the
						// saved thumbnail becomes the hero material's texture.
						if (!HeroEditor.Instance._painting || HeroEditor.Instance.inPartSubedit)
						{
							UserSettings.Instance.heroTexture.mainTexture = editCanvasSaveInfo.GetThumbnailSnapshot();
						}
					}
				}
			}
			// Mesh path: writes the thumbnail as <uniqueID>.png and the large capture as
			// <uniqueID>_lrg.png into the meshes folder. It then puts the camera back to the pose
			// read at the start and resyncs the orbit from it.
			if (_mesh != null)
			{
				FileStream fileStream = new FileInfo(MakerAssets.PATH_MESHES + _mesh.uniqueID + ".png").OpenWrite();
				byte[] pngBytes = _mesh.texture.EncodeToPNG();
				// OpenWrite does not truncate an existing file, so the length is reset to stop a
				// shorter PNG leaving old bytes at the end.
				fileStream.SetLength(0L);
				fileStream.Flush();
				fileStream.Write(pngBytes, 0, pngBytes.Length);
				fileStream.Close();
				FileStream largeFileStream = new FileInfo(MakerAssets.PATH_MESHES + _mesh.uniqueID + "_lrg.png").OpenWrite();
				pngBytes = _mesh.largeTexture.EncodeToPNG();
				largeFileStream.SetLength(0L);
				largeFileStream.Flush();
				largeFileStream.Write(pngBytes, 0, pngBytes.Length);
				largeFileStream.Close();
				ReferenceManagerSplash.Instance.editorShapesCamera.transform.localPosition = editCanvasSaveInfo.cameraPosition;
				ReferenceManagerSplash.Instance.editorShapesCamera.transform.localEulerAngles = editCanvasSaveInfo.cameraRotation;
				ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = editCanvasSaveInfo.cameraFOV;
				ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateInternalValues();
			}
			else if (_customDesign != null)
			{
				// A custom design that is not a HeroLook completes the new part being built.
				if (_customDesign.designType != EnuDesignType.HeroLook)
				{
					HeroEditor.Instance.FinishCompleteNewPart();
				}
			}
			else if (!fullScreen)
			{
				// Normal save: clears the pending-snapshot and rotated-view flags and saves
				// through the social events handler.
				needsASnapshot = false;
				HeroEditor.Instance.needsSnapshot = false;
				viewRotatedSinceSave = false;
				HandleSocialEvents.Instance.SaveChanges(editCanvasSaveInfo, false, currentTime);
				editCanvasSaveInfo.OnDesignChanged();
				if (!LoginManager.Instance.EditingTempHero)
				{
					// The large snapshot is destroyed unless the gallery item root is active and
					// shows no different design; that keeps it only while it may still be
					// displayed.
					if (!DesignManager.Instance.selectedGalleryItemRoot.activeSelf || (DesignManager.Instance.selectedDesign != null && DesignManager.Instance.selectedDesign.globalUID != editCanvasSaveInfo.globalUID))
					{
						UnityEngine.Object.Destroy(editCanvasSaveInfo.snapshotTexture);
						editCanvasSaveInfo.snapshotTexture = null;
					}
				}
				if (leaveEditor)
				{
					// When leaving, the design is remembered as last edited. Temporary heroes
					// leave without the fade-back phase; other designs fade back in.
					lastEditedDesignId = editCanvasSaveInfo.globalUID;
					if (!SocialManager.Instance.isImageMaker && scrollViewShapes3DPanel)
					{
						scrollViewShapes3DPanel.SetActive(false);
					}
					if (LoginManager.Instance.EditingTempHero)
					{
						DesignManager.Instance.fadingPhase = DesignManager.FadingPhase.None;
					}
					else
					{
						DesignManager.Instance.fadingPhase = DesignManager.FadingPhase.FadeBackIn;
					}
					DesignManager.Instance.LeaveEditor(fromNotification, false, false, false, fromTab, goToSettings, false);
				}
			}
		}

		/// <summary>
		/// Reached through iTween's oncomplete callback by method name, so renaming it breaks the
		/// flash chain.
		/// </summary>
		public void FadedIn()
		{
			iTween.FadeTo(ReferenceManagerStart.Instance.flashObject, iTween.Hash("alpha", 0, "time", 1f, "easetype", "easeOutCubic", "oncomplete", "FadeComplete", "oncompletetarget", base.gameObject));
		}

		/// <summary>
		/// Last step of the flash chain; it deactivates the overlay so it stops covering the view.
		/// </summary>
		private void FadeComplete()
		{
			ReferenceManagerStart.Instance.flashObject.SetActive(false);
		}

		/// <summary>
		/// Raises OnDesignLoadStarted, then loads into the canvas's editCanvasSaveInfo by
		/// reference, so that field is replaced by the loaded or new design.
		/// </summary>
		public bool LoadDesign(DesignInfo canvasInfo, GameObject caller, GameObject parentObject, EnuDesignType typeIfNew = EnuDesignType.Shaper, bool isNew = false, bool goToEditor = true, bool preserveCamera = false, string designUID = "")
		{
			OnDesignLoadStarted?.Invoke(canvasInfo);
			return LoadDesign(canvasInfo, ref shapeCanvas.editCanvasSaveInfo, caller, parentObject, typeIfNew, isNew, goToEditor, preserveCamera, designUID);
		}

		/// <summary>
		/// Returns false on every path. Loaded content is written into target, which is replaced
		/// outright for new designs.
		/// </summary>
		public bool LoadDesign(DesignInfo canvasInfo, ref DesignInfo target, GameObject caller, GameObject parentObject, EnuDesignType typeIfNew = EnuDesignType.Shaper, bool isNew = false, bool goToEditor = true, bool preserveCamera = false, string designUID = "")
		{
			if (!SocialManager.Instance.isImageMaker & goToEditor)
			{
				DesignManager.Instance.ShowLoadingIndicator(false);
			}
			// The design types listed here are refused with a popup naming the module. Every
			// loading indicator is hidden, back navigation is triggered and nothing is loaded.
			if (canvasInfo != null && new int[4] { 2, 3, 8, 9 }.Contains((int)canvasInfo.designType))
			{
				PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("CheckpointPasswordHeaderMismatch"), "CyneRa no longer supports [c][F27B7D]" + DesignManager.Instance.GetDeprecatedModuleName((int)canvasInfo.designType) + "[-][/c]", "Ok", doneCallback: null);
				DesignManager.Instance.HideLoadingIndicator();
				HideLoadingIndicator();
				LoginManager.Instance.HideLoadingIndicator();
				SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
				LoginManager.Instance.OnBackButtonClicked();
				return false;
			}
			// The canvas and target are cleared before target is reassigned. bWaitingToGoToEditor
			// records the request for the fill step.
			shapeCanvas.PrepareToLoadDesign(canvasInfo);
			ClearCanvas(ref target, false, true);
			bWaitingToGoToEditor = goToEditor;
			// A new DesignInfo is built for a blank design (canvasInfo null) or for a copy of
			// canvasInfo when isNew has no parent object.
			if (canvasInfo == null || (parentObject == null && isNew))
			{
				target = new DesignInfo();
				if (canvasInfo != null)
				{
					if ((canvasInfo.designType == EnuDesignType.Hero || canvasInfo.designType == EnuDesignType.HeroLook) && canvasInfo.heroData != null)
					{
						// Copies pass through byte arrays, so the new design gets its own hero
						// data or shape list, not shared objects. Voxel content travels in
						// otherData instead.
						target.HeroDataFromByteArray(canvasInfo.HeroDataToByteArray());
					}
					else if (canvasInfo.designType != EnuDesignType.Voxel)
					{
						target.ReadShapesFromByteArray(canvasInfo.ShapesToByteArray());
					}
					if (canvasInfo.gameData != null)
					{
						target.ItemsFromGameData(canvasInfo.ItemsToGameData());
					}
					target.parentUID = canvasInfo.globalUID;
					target.parentTitle = canvasInfo.title;
					target.parentAuthorID = canvasInfo.authorID;
					target.parentAuthorName = canvasInfo.authorName;
					target.parentLanguageCode = canvasInfo.languageCode;
					// The base parent is the first ancestor. Copying A (no base) records A;
					// copying that copy keeps A rather than the intermediate design.
					target.baseParentUID = ((canvasInfo.baseParentUID != "") ? canvasInfo.baseParentUID : canvasInfo.globalUID);
					target.baseParentAuthorID = ((canvasInfo.baseParentAuthorID != 0) ? canvasInfo.baseParentAuthorID : canvasInfo.authorID);
					target.baseParentAuthorName = ((canvasInfo.baseParentAuthorName != "") ? canvasInfo.baseParentAuthorName : canvasInfo.authorName);
					target.otherData = canvasInfo.otherData;
					target.designType = canvasInfo.designType;
					target.bgColor = canvasInfo.bgColor;
					target.lightColor = canvasInfo.lightColor;
					target.lightAngle = canvasInfo.lightAngle;
					target.appVersion = canvasInfo.appVersion;
					target.cost = canvasInfo.cost;
					target.originalCost = canvasInfo.cost;
					target.designImportData = canvasInfo.designImportData;
					// Only the author, or the default user, carries over tags (skipping
					// duplicates), sharing and customisation flags, colours, description and
					// thumbnail.
					if (canvasInfo.authorID == SocialManager.Instance.m_nUserID || canvasInfo.authorID == SocialManager.Instance.m_nDefaultUserID)
					{
						for (int i = 0; i < canvasInfo.tagDatas.Count; i++)
						{
							DataModel.DataModelTag dataModelTag = canvasInfo.tagDatas[i];
							if (!DesignActionHelper.TagExists(target.tagDatas, dataModelTag))
							{
								target.tagDatas.Add(dataModelTag);
							}
						}
						target.isShared = canvasInfo.isShared;
						target.isCustomisable = canvasInfo.isCustomisable;
						target.colorBase = canvasInfo.colorBase;
						target.colorBearings = canvasInfo.colorBearings;
						target.colorBushings = canvasInfo.colorBushings;
						target.colorTrucks = canvasInfo.colorTrucks;
						target.colorWheels = canvasInfo.colorWheels;
						target.description = canvasInfo.description;
						target.snapshotThumbnail = canvasInfo.GetThumbnailSnapshot();
					}
					target.cameraPosition = canvasInfo.cameraPosition;
					target.cameraRotation = canvasInfo.cameraRotation;
					target.cameraFOV = canvasInfo.cameraFOV;
				}
				else
				{
					// Blank designs take their camera defaults in priority order: active game,
					// then voxel, then hero. Planets keep the DesignInfo defaults.
					target.designType = typeIfNew;
					target.appVersion = SocialManager.Instance.appVersion;
					if (typeIfNew != EnuDesignType.Planet)
					{
						if (GameMaker.Instance.ActiveGame != null)
						{
							target.cameraPosition = DesignInfo.defaultGameCameraPosition;
							target.cameraRotation = DesignInfo.defaultGameCameraRotation;
							target.cameraFOV = DesignInfo.defaultGameCameraFOV;
						}
						else if (typeIfNew == EnuDesignType.Voxel)
						{
							target.cameraPosition = DesignInfo.defaultBlockerCameraPosition;
							target.cameraRotation = DesignInfo.defaultBlockerCameraRotation;
							target.cameraFOV = DesignInfo.defaultBlockerCameraFOV;
						}
						else if (typeIfNew == EnuDesignType.Hero || typeIfNew == EnuDesignType.HeroLook)
						{
							// A new hero starts from a cleared editor hero and an empty parts
							// list.
							ReferenceManagerSplash.Instance.editorHero.Clear(true);
							target.cameraPosition = DesignInfo.defaultHeroCameraPosition;
							target.cameraRotation = DesignInfo.defaultHeroCameraRotation;
							target.cameraFOV = DesignInfo.defaultHeroCameraFOV;
							target.heroData = new DataModel.DataModelHero();
							target.heroData.parts = new List<DataModel.DataHeroPartSetup>();
						}
					}
					if (GameMaker.Instance.ActiveGame != null)
					{
						target.gameData = new DataModel.DataModelGameData();
						target.challengeType = (int)GameMaker.Instance.ActiveGame.challengeType;
					}
				}
				// Copies and blank designs alike start with current timestamps and the current
				// user as author. They use designUID when it is non-empty, else a generated GUID.
				// They are flagged unsaved and unshared, overriding any isShared copied above.
				target.modificationDate = DateTime.Now;
				target.creationDate = DateTime.Now;
				target.hotScore = DateTime.Now;
				target.lastChange = DateTime.Now.Ticks;
				target.authorID = SocialManager.Instance.m_nUserID;
				target.authorName = SocialManager.Instance.m_sUsername;
				target.authorPictureUrl = SocialManager.Instance.m_sUserPictureUrl;
				target.globalUID = ((designUID != "") ? designUID : SocialManager.Instance.GenerateGUID());
				target.neverSaved = true;
				target.isShared = false;
				if (Competition.Instance.creatingNewEntry)
				{
					Competition.Instance.SetDesignAsMyEntry(target);
				}
			}
			else
			{
				// Existing designs are used as-is, so edits made in the editor land on the
				// caller's object.
				target = canvasInfo;
				if (parentObject == null)
				{
					lastEditedDesignId = target.globalUID;
				}
			}
			// Hero designs reset the zoom; others restore their stored pose. The orbit is then
			// resynced from the transform.
			if (!HeroEditor.Instance.inPartSubedit && !preserveCamera)
			{
				if (canvasInfo != null && (canvasInfo.designType == EnuDesignType.Hero || canvasInfo.designType == EnuDesignType.HeroLook))
				{
					ZoomCanvasToNormal();
				}
				else
				{
					float positionScale = 1f;
					ReferenceManagerSplash.Instance.editorShapesCamera.transform.localPosition = positionScale * target.cameraPosition;
					ReferenceManagerSplash.Instance.editorShapesCamera.transform.localRotation = Quaternion.Euler(target.cameraRotation);
					ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = target.cameraFOV;
				}
				CameraOrbit cameraOrbit = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>();
				cameraOrbit.UpdateInternalValues();
				if (ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView != 60f)
				{
					// Converts to a 60° view while keeping the apparent size: distance scales by
					// tan(fov/2)/tan(30°). Example: fov 30 at distance 100 gives 100·0.268/0.577 ≈
					// 46.4.
					float adjustedDistance = Mathf.Tan((float)Math.PI / 180f * ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView * 0.5f) * cameraOrbit.distance / Mathf.Tan((float)Math.PI / 6f);
					cameraOrbit.distance = adjustedDistance;
					ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = 60f;
					cameraOrbit.UpdateExternalValues();
				}
				cameraOrbit.ResetDefaultPosition();
			}
			// Voxel content is loaded into the World from otherData. The image maker stops here,
			// skipping the current design if loading failed.
			if (target.designType == EnuDesignType.Voxel)
			{
				bool voxelDataLoaded = false;
				if (target.otherData != null)
				{
					voxelDataLoaded = Singleton<World>.Instance.LoadData(target.otherData);
				}
				if (SocialManager.Instance.isImageMaker)
				{
					if (!voxelDataLoaded)
					{
						ProductCreator.Instance.SkipCurrentDesign("LoadDesign", "Loading voxel data failed");
					}
					return false;
				}
			}
			else if ((target.designType == EnuDesignType.Hero && SocialManager.Instance.isImageMaker) || target.designType == EnuDesignType.HeroLook)
			{
				// The image maker's user hero is the design being loaded (GetUserHero), and it writes no hero data: the reset
				// leaves the parts about to be loaded.
				HeroEditor.Instance.ResetHero(true, !SocialManager.Instance.isImageMaker);
				// Parts are loaded only when hero data exists; otherwise the hero stays in its
				// reset state.
				if (target.heroData != null)
				{
					HeroEditor.Instance.LoadHeroFromData(target.heroData);
				}
			}
			else if (target.designType == EnuDesignType.HeroCostume && SocialManager.Instance.isImageMaker && !string.IsNullOrEmpty(canvasInfo.meshUid))
			{
				// The image maker shows a costume by selecting its part on the editor hero from
				// meshUid.
				HeroEditor.Instance.SelectPart(DataModel.MeshType.HeroCostume, canvasInfo.meshUid, null, true, ReferenceManagerSplash.Instance.editorHero, false, false, true, "", false);
			}
			// The canvas works directly on the target's shape list, and lastChangeSaveTime starts
			// from the design's last change.
			shapeCanvas.dataShapes = target.shapeList;
			lastChangeSaveTime = target.lastChange;
			// STL export fills the canvas for export; otherwise the editor transition runs only
			// when goToEditor is set.
			if (STLExportService.IsExportingSTL)
			{
				StartCoroutine(FillCanvasAndLoadDesignDataForExportSTL(parentObject, target));
			}
			else if (goToEditor)
			{
				StartCoroutine(FillCanvasAndGoToEditor(parentObject, caller, true, target, isNew));
			}
			return false;
		}

		public void CopyDesignIntoEditCanvasSaveInfo()
		{
			shapeCanvas.CopyDesignIntoEditCanvasSaveInfo();
		}

		/// <summary>
		/// Waits for the canvas coroutine to finish before updating platform visibility, so the
		/// check sees the filled canvas. A camera without a CameraOrbit skips that step.
		/// </summary>
		public IEnumerator FillCanvasAndGoToEditor(GameObject parentObject, GameObject caller, bool goToEditor = true, DesignInfo editCanvasSaveInfo = null, bool isNew = false)
		{
			yield return shapeCanvas.FillCanvasAndGoToEditor(parentObject, caller, goToEditor, editCanvasSaveInfo, true, isNew);
			CameraOrbit cameraOrbit = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>();
			if (cameraOrbit)
			{
				cameraOrbit.UpdatePlatformVisibility();
			}
		}

		public void StartFillCanvas(UnityAction onComplete)
		{
			StartCoroutine(cStartFillCanvas(onComplete));
		}

		/// <summary>
		/// Fills the canvas with no parent object, then calls onComplete if one was given.
		/// </summary>
		public IEnumerator cStartFillCanvas(UnityAction onComplete)
		{
			yield return StartCoroutine(FillCanvas(null, true, null));
			if (onComplete != null)
			{
				onComplete();
			}
		}

		/// <summary>
		/// Builds world-space axis-aligned bounds by transforming the centre and all eight corners
		/// of the freshly recalculated mesh box. A rotated or scaled shape therefore gets a box
		/// that encloses it fully.
		/// </summary>
		public Bounds RendererBoundsFromMeshBounds(ViewShape viewShape)
		{
			viewShape.meshForDisplay.RecalculateBounds();
			Bounds bounds = viewShape.meshForDisplay.bounds;
			Vector3 worldCenter = viewShape.transform.localToWorldMatrix.MultiplyPoint(bounds.center);
			// Starts as a zero-size box at the world centre, which each corner then enlarges.
			Bounds result = new Bounds(worldCenter, Vector3.zero);
			result.Encapsulate(viewShape.transform.localToWorldMatrix.MultiplyPoint(bounds.center + bounds.extents));
			result.Encapsulate(viewShape.transform.localToWorldMatrix.MultiplyPoint(bounds.center - bounds.extents));
			result.Encapsulate(viewShape.transform.localToWorldMatrix.MultiplyPoint(bounds.center + Vector3.Scale(new Vector3(1f, 1f, -1f), bounds.extents)));
			result.Encapsulate(viewShape.transform.localToWorldMatrix.MultiplyPoint(bounds.center + Vector3.Scale(new Vector3(1f, -1f, 1f), bounds.extents)));
			result.Encapsulate(viewShape.transform.localToWorldMatrix.MultiplyPoint(bounds.center + Vector3.Scale(new Vector3(-1f, 1f, 1f), bounds.extents)));
			result.Encapsulate(viewShape.transform.localToWorldMatrix.MultiplyPoint(bounds.center + Vector3.Scale(new Vector3(1f, -1f, -1f), bounds.extents)));
			result.Encapsulate(viewShape.transform.localToWorldMatrix.MultiplyPoint(bounds.center + Vector3.Scale(new Vector3(-1f, 1f, -1f), bounds.extents)));
			result.Encapsulate(viewShape.transform.localToWorldMatrix.MultiplyPoint(bounds.center + Vector3.Scale(new Vector3(-1f, -1f, 1f), bounds.extents)));
			return result;
		}

		/// <summary>
		/// Feeds every shape into the exporter and voxelises them at voxelSizes. It gives the
		/// volume the style master's shared material when one is set and rebuilds all chunks. The
		/// volume is then parented under the receiver, keeping its world pose, before the exporter
		/// is cleaned up.
		/// </summary>
		public PicaVoxel.Volume GenerateVoxelObjectFromShapes(GameObject receiverObject, GameObject styleMasterShape, GameObject[] shapes)
		{
			VoxelExporter voxelExporter = new VoxelExporter();
			foreach (GameObject shape in shapes)
			{
				voxelExporter.AddShape(shape);
			}
			voxelExporter.PrintTree();
			PicaVoxel.Volume volume = voxelExporter.ProcessVoxels(voxelSizes);
			Material sharedMaterial = styleMasterShape.GetComponent<Renderer>().sharedMaterial;
			if (sharedMaterial != null)
			{
				volume.Material = sharedMaterial;
			}
			volume.GetCurrentFrame().UpdateAllChunks();
			volume.gameObject.transform.SetParent(receiverObject.transform, true);
			voxelExporter.CleanUp();
			return volume;
		}
	}
}
