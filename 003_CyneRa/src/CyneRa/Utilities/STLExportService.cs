/*
 * Writes the design currently in the scene to a binary STL file, choosing which meshes to gather
 * by design type: voxel chunks, a posed hero with its props, temporary copies of sketch shapes, or
 * the shapes on the shape canvas. A user export first requests Android write permission, then gets
 * the design's data, fetching it through the social manager if it is not loaded yet. It then loads
 * the design into the scene, asks for a save path, writes the file and restores scene state
 * through CleanUp. Static fields carry the design, fallback and target type across these
 * asynchronous callbacks, and IsExportingSTL marks an export in progress. Handlers are removed
 * before being added and again when they fire, so repeated exports do not stack subscriptions.
 */
using Custom.PriorityEventService;
using Crosstales.FB;
using CyneRa.Common;
using CyneRa.Legacy;
using CyneRa.PlatformPermissions;
using Sketch.Core;
using Sketch.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Custom.Tool;

namespace CyneRa.Utilities
{
    public class STLExportService : MonoBehaviour
    {
        private const string UnsupportedTypePopupMessage = "This type of design is not supported for local download at this time. Please use Send By Email to generate and download your design.";
        /// <summary>
        /// These two are localization keys, not display text; they are resolved through the
        /// language manager when the native export callback reports its result.
        /// </summary>
        private const string LocalSaveFinishedNoPathPopupMessage = "STLLocalSaveFinished";
        private const string LocalSaveFailNoPathPopupMessage = "STLLocalSaveFailed";
        /// <summary>
        /// Singleton set by the first Awake; a later copy removes its own component instead of
        /// replacing this reference.
        /// </summary>
        public static STLExportService Instance;

        /// <summary>
        /// Kept static because the permission coroutine's callback receives only the permission
        /// result, so the design and fallback must be stored before the coroutine starts.
        /// </summary>
        private static DesignInfo _designInfoToLoad;
        private static Action _fallbackAction;
        /// <summary>
        /// Set when an export of a supported type starts, and cleared on failure or after a save.
        /// LoadDesignDataSuccess opens the save dialog only while it is true, so clearing it before
        /// loading finishes stops the dialog from opening.
        /// </summary>
        public static bool IsExportingSTL { get; set; }
        /// <summary>
        /// Remembered so LoadDesignDataFailed can run the CleanUp that matches the type being
        /// exported.
        /// </summary>
        public static EnuDesignType TargetExportingDesignType { get; private set; }

        private void Awake()
        {
            if (Instance != null)
            {
                // Destroy(this) removes only the duplicate component, not its GameObject.
                Destroy(this);
                return;
            }
            Instance = this;
        }
        /// <summary>
        /// Entry point for a user export; the flow continues in OnAndroidPermissionDone once the
        /// permission coroutine reports back.
        /// </summary>
        public void StartUserSTLExportProcess(DesignInfo designInfo, Action fallbackAction = null)
        {
            fallbackAction = null;

            _designInfoToLoad = designInfo;
            _fallbackAction = fallbackAction;
            StartCoroutine(WritePermissionRequestAndroid.RequestPermission(OnAndroidPermissionDone));
        }

        /// <summary>
        /// A denied permission ends the flow with no popup and no fallback; the loading indicator
        /// has not been shown yet at this point.
        /// </summary>
        private void OnAndroidPermissionDone(bool writeAllowed)
        {
            if (!writeAllowed)
            {
                return;
            }

            TryGetDesign(_designInfoToLoad);
        }

        /// <summary>
        /// Writes whatever design is already in the scene straight to selectedDir, skipping
        /// permission, loading and the save dialog, and returns whether the write succeeded.
        /// </summary>
        public bool StartImageMakerLoadedDesignSTLExportingProcess(EnuDesignType type, string selectedDir)
        {
            return SaveToDiskOnlyForLocalExport(type, selectedDir);
        }

        /// <summary>
        /// Lets the export be started from the component's context menu in the Unity editor, using
        /// the currently selected design.
        /// </summary>
        [ContextMenu("StartProcessSTLExport")]
        public void StartProcessSTLExport_Inspector()
        {
            StartUserSTLExportProcess(DesignManager.Instance.selectedDesign, null);
        }

        private void ToggleFullScreenLoadingIndicator(bool to)
        {
            if (to)
            {
                SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
            }
            else
            {
                SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
            }
        }

        /// <summary>
        /// Finds the chunk container through a fixed hierarchy path and collects each MeshFilter on
        /// the container or its descendants. The default GetComponentsInChildren returns only
        /// active objects, so inactive chunks are left out.
        /// </summary>
        private static List<MeshFilter> GetBlockerMeshFiltersForExport()
        {
            List<MeshFilter> meshFilters = new List<MeshFilter>();
            GameObject voxelEditor = ReferenceManagerEditor.Instance.voxelObject;
            // The voxel editor is switched on before the lookups and is left active afterwards.
            if (!voxelEditor.activeSelf) voxelEditor.SetActive(true);
            GameObject chunksParent = GameObject.Find("PicaVoxel Volume").transform.Find("Frame 1").Find("Chunks").gameObject;
            if (chunksParent == null) return meshFilters;
            Transform[] chunks = chunksParent.GetComponentsInChildren<Transform>();

            foreach (Transform chunk in chunks)
            {
                if (chunk.TryGetComponent(out MeshFilter chunkMeshFilter))
                {
                    meshFilters.Add(chunkMeshFilter);
                }
            }
            return meshFilters;
        }

        /// <summary>
        /// Writes the meshes of the design in the scene to filepath. It returns false when any
        /// exception is thrown (after logging it), or for voxels when no chunk meshes are found;
        /// every other path returns true.
        /// </summary>
        private static bool SaveToDiskOnlyForLocalExport(EnuDesignType targetDesignType, string filepath)
        {
            try
            {
                List<MeshFilter> meshFilters = new List<MeshFilter>();
                if (targetDesignType == EnuDesignType.Voxel)
                {
                    var blockerMeshFilters = GetBlockerMeshFiltersForExport();
                    if (blockerMeshFilters.Count == 0)
                    {
                        return false;
                    }
                    STL.ExportBinary(blockerMeshFilters.ToArray(), filepath);
                }
                else if (targetDesignType == EnuDesignType.HeroLook || targetDesignType == EnuDesignType.Hero || targetDesignType == EnuDesignType.HeroCostume)
                {
                    // Keyed by mesh so a mesh shared by several renderers is written once.
                    // Category 1 marks the posed skin and 0 marks props; the exporter receives
                    // each category together with the object's transform.
                    Dictionary<Mesh, TransDataContainer> meshesAndTransData = new Dictionary<Mesh, TransDataContainer>();
                    Hero editorHero = ReferenceManagerSplash.Instance.editorHero;
                    if (!editorHero) return true;

                    // Only the first SkinnedMeshRenderer under the base model is considered, and
                    // it is exported only when it is enabled and has a Collider on the same
                    // object.
                    SkinnedMeshRenderer skin = editorHero.baseModelTransform.GetComponentInChildren<SkinnedMeshRenderer>();
                    // Passing true also gathers renderers on inactive objects; the loop below
                    // checks only each renderer's own enabled flag.
                    MeshRenderer[] propMeshRendererArr = editorHero.GetComponentsInChildren<MeshRenderer>(true);
                    if (skin)
                    {
                        Collider col = skin.GetComponent<Collider>();
                        if (skin.enabled && col != null)
                        {
                            // Produces a new mesh in the skin's current pose, so the exported hero
                            // matches the scene rather than the bind pose.
                            Mesh posedMesh = GetPosedMesh(skin);
                            meshesAndTransData.Add(posedMesh, new TransDataContainer { objTransform = skin.transform, category = 1 });
                        }
                    }
                    foreach (MeshRenderer meshRenderer in propMeshRendererArr)
                    {
                        if (meshRenderer == null || !meshRenderer.enabled) continue;
                        MeshFilter meshFilter = meshRenderer.GetComponent<MeshFilter>();
                        if (meshFilter == null) continue;
                        // Dictionary.Add would throw on a duplicate key, so a mesh that is already
                        // collected is skipped.
                        if (meshFilter.sharedMesh == null || meshesAndTransData.ContainsKey(meshFilter.sharedMesh)) continue;
                        TransDataContainer transDataContainer = new TransDataContainer { objTransform = meshFilter.transform, category = 0 };
                        meshesAndTransData.Add(meshFilter.sharedMesh, transDataContainer);
                    }
                    STL.ExportBinary(meshesAndTransData, filepath);
                    // Restores the user's hero after writing, unless running in the image maker.
                    CleanUp(targetDesignType);
                }
                else if (targetDesignType == EnuDesignType.Sketch)
                {
                    // Builds temporary copies of the visible advanced shapes under a pivot rotated
                    // by (90, 0, 180), exports their meshes, then hands the pivot to
                    // CleanUpDummyShapes.
                    var result = AdvanceModuleHelper.CreateDummyAdvancedModularShapes(DrawingManager.ExtractAdvancedModularVisibleShapes(), new Vector3(90,0,180));
                    var parentPivot = result.Item1;

                    STL.ExportBinary(result.Item2.ToArray(), filepath);
                    AdvanceModuleHelper.CleanUpDummyShapes(parentPivot);
                }
                else
                {
                    // Shaper and every other remaining type use the canvas shapes, written only if
                    // present, active and with an enabled MeshRenderer. A shape with no
                    // MeshRenderer throws here, and the catch turns that into false.
                    foreach (var go in ShapeManager.Instance.shapeCanvas.ShapesInCanvas)
                    {
                        if (!go) continue;
                        if (!go.activeSelf) continue;
                        if (!go.GetComponent<MeshRenderer>().enabled) continue;
                        MeshFilter meshFilter = go.GetComponent<MeshFilter>();
                        meshFilters.Add(meshFilter);
                    }
                    STL.ExportBinary(meshFilters.ToArray(), filepath);
                }
            }
            catch (Exception e)
            {
                DebugLogUtils.LogErrorRelease(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// BakeMesh with useScale true snapshots the renderer's current deformation, scale
        /// included, into a new Mesh.
        /// </summary>
        private static Mesh GetBakedPose(SkinnedMeshRenderer skin)
        {
            Mesh bakedMesh = new Mesh();
            skin.BakeMesh(bakedMesh, true);
            return bakedMesh;
        }

        [Obsolete("Use GetBakedPose unless there is some issue with that")]
        private static Mesh GetPosedMesh(SkinnedMeshRenderer skin)
        {
            Mesh posedMesh = new Mesh();

            Mesh originalMesh = skin.sharedMesh;
            GameObject skinBase = skin.gameObject;
            Vector3[] verts = originalMesh.vertices;
            Matrix4x4[] poses = originalMesh.bindposes;
            BoneWeight[] weights = originalMesh.boneWeights;
            Transform[] bones = skin.bones;

            Vector3[] posedVerts = new Vector3[verts.Length];
            for (int i = 0; i < verts.Length; i++)
            {
                BoneWeight weight = weights[i];

                // Example: weights 0.75 and 0.25 give 0.75 times the point as moved by bone 0 plus
                // 0.25 times the point as moved by bone 1. A vertex whose weights all fall below
                // the threshold keeps its default of the origin.
                if (Mathf.Abs(weight.weight0) > 0.00001f)
                {
                    Vector3 ver = poses[weight.boneIndex0].MultiplyPoint3x4(verts[i]);
                    posedVerts[i] += skinBase.transform.InverseTransformPoint(bones[weight.boneIndex0].transform.localToWorldMatrix.MultiplyPoint3x4(ver)) * weight.weight0;
                }
                if (Mathf.Abs(weight.weight1) > 0.00001f)
                {
                    Vector3 ver = poses[weight.boneIndex1].MultiplyPoint3x4(verts[i]);
                    posedVerts[i] += skinBase.transform.InverseTransformPoint(bones[weight.boneIndex1].transform.localToWorldMatrix.MultiplyPoint3x4(ver)) * weight.weight1;
                }
                if (Mathf.Abs(weight.weight2) > 0.00001f)
                {
                    Vector3 ver = poses[weight.boneIndex2].MultiplyPoint3x4(verts[i]);
                    posedVerts[i] += skinBase.transform.InverseTransformPoint(bones[weight.boneIndex2].transform.localToWorldMatrix.MultiplyPoint3x4(ver)) * weight.weight2;
                }
                if (Mathf.Abs(weight.weight3) > 0.00001f)
                {
                    Vector3 ver = poses[weight.boneIndex3].MultiplyPoint3x4(verts[i]);
                    posedVerts[i] += skinBase.transform.InverseTransformPoint(bones[weight.boneIndex3].transform.localToWorldMatrix.MultiplyPoint3x4(ver)) * weight.weight3;
                }
            }

            posedMesh.vertices = posedVerts;
            posedMesh.triangles = skin.sharedMesh.triangles;
            posedMesh.RecalculateBounds();
            return posedMesh;
        }

        /// <summary>
        /// Only voxel, shaper and sketch designs continue; any other type logs a warning, shows a
        /// popup and runs the stored fallback. For supported types the loading indicator is shown,
        /// and the data either goes straight to OnDesignDataReceived or is fetched first.
        /// </summary>
        private void TryGetDesign(DesignInfo designInfo)
        {
            if (designInfo.designType == EnuDesignType.Voxel || designInfo.designType == EnuDesignType.Shaper || designInfo.designType == EnuDesignType.Sketch)
            {
                IsExportingSTL = true;
                TargetExportingDesignType = designInfo.designType;
                ToggleFullScreenLoadingIndicator(true);

                if (designInfo.isDataLoaded)
                {
                    OnDesignDataReceived(true, designInfo);
                }
                else
                {
                    // Removing before adding keeps a single subscription even if an earlier
                    // request never completed.
                    HandleSocialEvents.OnDesignDataReceived -= OnDesignDataReceived;
                    HandleSocialEvents.OnDesignDataReceived += OnDesignDataReceived;

                    SocialManager.Instance.GetDesignData(designInfo.globalUID, HandleSocialEvents.Instance.gameObject);
                }
            }
            else
            {
                DebugLogUtils.LogWarningRelease("This module does not support local export of STL files...");
                PopupManager.Instance.ShowInfoPopup("Notification", UnsupportedTypePopupMessage, "OK", null, "", PopupType.message, "", "", false);
                _fallbackAction?.Invoke();
            }
        }

        /// <summary>
        /// Also serves as the event handler, so it unsubscribes itself first. A failed fetch shows
        /// a localized failure popup and does not run the fallback.
        /// </summary>
        public void OnDesignDataReceived(bool success, DesignInfo receivedDesignInfo)
        {
            HandleSocialEvents.OnDesignDataReceived -= OnDesignDataReceived;

            if (success)
            {
                LoadDesignData(receivedDesignInfo);
            }
            else
            {
                LoadDesignDataFailed(SmartLocalization.LanguageManager.Instance.GetTextValue("STLFileFailure"), false);
            }
        }

        /// <summary>
        /// Sketches are loaded by asking the advanced module loader, through an event, to load the
        /// design in the background; its post-process callback routes to success or failure. Other
        /// types are loaded through the shape manager, with LoadDesignDataSuccess subscribed to
        /// ShapeCanvas.OnExportDesignLoaded to receive the result.
        /// </summary>
        private void LoadDesignData(DesignInfo designInfo)
        {
            if (designInfo.designType == EnuDesignType.Sketch)
            {
                var config = new AdvanceModuleConfig()
                {
                    isEnable = true,
                    postProcessAction = (loadingResultObject) =>
                    {
                        // The cast throws unless the loader passes a boxed bool.
                        if ((bool)loadingResultObject)
                        {
                            LoadDesignDataSuccess(designInfo);
                        }
                        else
                        {
                            LoadDesignDataFailed(SmartLocalization.LanguageManager.Instance.GetTextValue("STLFileFailure"), false);
                        }
                    },
                    targetDesign = designInfo,
                    moduleMode = AdvanceModuleMode.LoadInBackground,
                };
                var initCommand = new SubModuleConfigs("AdvanceModuleLoader", config);

                ME_EventService.TriggerEvent("ME_OnInitializingSubModule", new CustomEventData(initCommand));
            }
            else
            {
                ShapeCanvas.OnExportDesignLoaded -= LoadDesignDataSuccess;
                ShapeCanvas.OnExportDesignLoaded += LoadDesignDataSuccess;
                GameObject thisTransform = Instance.gameObject;
                ShapeManager.Instance.LoadDesign(designInfo, thisTransform, thisTransform, designInfo.designType);
            }
        }
        /// <summary>
        /// Sketch loads report through the loader callback rather than the canvas event, so only
        /// other types unsubscribe here. The loading indicator is hidden in both cases.
        /// </summary>
        private void LoadDesignDataSuccess(DesignInfo loadedDesignToExport)
        {
            if(loadedDesignToExport.designType != EnuDesignType.Sketch)
            {
                ShapeCanvas.OnExportDesignLoaded -= LoadDesignDataSuccess;
            }
            if (IsExportingSTL)
                SelectFilePathToSave(loadedDesignToExport);

            ToggleFullScreenLoadingIndicator(false);
        }

        /// <summary>
        /// Ends the export: clears the flag and hides the indicator, then either runs the fallback
        /// or shows errorMessage, and finally cleans up for the recorded target type. Every call in
        /// this class passes false for allowFallback.
        /// </summary>
        private void LoadDesignDataFailed(string errorMessage, bool allowFallback)
        {
            IsExportingSTL = false;
            ToggleFullScreenLoadingIndicator(false);

            if (allowFallback)
            {
                DebugLogUtils.LogErrorRelease("Local STL Export Service: Failed to load design data, try fallback to server generator...");
                _fallbackAction?.Invoke();
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("Notification"), errorMessage, "OK", null, "", PopupType.message, "", "", false);
            }

            CleanUp(TargetExportingDesignType);
        }

        /// <summary>
        /// Joins author and title with an underscore and uses a local timestamp when the title is
        /// empty; an empty author gives just the title. Example: author "maker" and title "box/lid"
        /// become "maker_box_lid" after MakeValidFileName.
        /// </summary>
        private static string GenerateFilename(string userName, string designName)
        {
            if (string.IsNullOrEmpty(designName))
            {
                designName = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
            }

            string bar = string.IsNullOrEmpty(userName) ? "" : "_";
            return MakeValidFileName(userName + bar + designName);
        }

        /// <summary>
        /// The file browser returns the chosen path synchronously, starting in the desktop folder;
        /// an empty string is treated as a cancelled dialog.
        /// </summary>
        private void SelectFilePathToSave(DesignInfo designInfo)
        {
            string fileName = GenerateFilename(designInfo.authorName, designInfo.title);
            string extension = "stl";

            var defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            var newFilePath = FileBrowser.Instance.SaveFile("Choose save path", defaultPath, fileName, extension);

            OpenSaveFilePanelComplete(newFilePath == "", newFilePath, designInfo); // This happens if the user cancels the saving prompt
        }

        /// <summary>
        /// Writes the STL to the temporary cache and hands it to the native file picker; the flag
        /// reset, cleanup and result popup happen in the picker's callback. If export is
        /// unavailable or the temporary write fails, it calls OpenSaveFilePanelComplete as
        /// cancelled, which reports failure.
        /// </summary>
        private void DoExportAndroidIOS(DesignInfo designInfo, string filename)
        {
            NativeFilePicker.ConvertExtensionToFileType("stl");
            if (!NativeFilePicker.CanExportFiles())
            {
                OpenSaveFilePanelComplete(true, "", designInfo);
                return;
            }
            string exportPath = Path.Combine(Application.temporaryCachePath, filename + ".stl");
            if (!SaveToDiskOnlyForLocalExport(designInfo.designType, exportPath))
            {
                DebugLogUtils.LogErrorRelease("Could not save to temporary cache for local STL export.");
                OpenSaveFilePanelComplete(true, "", designInfo);
                return;
            }
            NativeFilePicker.ExportFile(
                exportPath,
                success =>
                {
                    string msgResult = success ? LocalSaveFinishedNoPathPopupMessage : LocalSaveFailNoPathPopupMessage;

                    IsExportingSTL = false;
                    CleanUp(designInfo.designType);
                    PopupManager.Instance.ShowInfoPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("Notification"), SmartLocalization.LanguageManager.Instance.GetTextValue(msgResult), "OK", null, "", PopupType.message, "", "", false);
                }
            );
        }

        /// <summary>
        /// Because &amp;&amp; short-circuits, the file is written only when the panel was not
        /// cancelled and a path exists. On success it cleans up, clears the flag and shows the
        /// download popup with the path. A cancel, an empty path or a failed write all reach
        /// LoadDesignDataFailed, so a cancel shows the same failure popup.
        /// </summary>
        private void OpenSaveFilePanelComplete(bool canceledPanel, string selectedPath, DesignInfo designInfo)
        {
            if (!canceledPanel && !string.IsNullOrEmpty(selectedPath) && SaveToDiskOnlyForLocalExport(designInfo.designType, selectedPath))
            {
                CleanUp(designInfo.designType);
                IsExportingSTL = false;
                PopupGenerator.ShowViewPopup("Download3dFilePopup", selectedPath);
            }
            else
            {
                LoadDesignDataFailed(SmartLocalization.LanguageManager.Instance.GetTextValue("STLFileFailure"), false);
            }
        }

        /// <summary>
        /// For heroes it does nothing in the image maker. Otherwise it makes hero parts
        /// unclickable, reloads the user's own hero from its data if there is one, and hides the
        /// editor hero. For sketches it tells the advanced module loader to dispose its background
        /// module; other types need nothing here.
        /// </summary>
        private static void CleanUp(EnuDesignType targetDesignType)
        {
            if(targetDesignType == EnuDesignType.Hero || targetDesignType == EnuDesignType.HeroCostume || targetDesignType == EnuDesignType.HeroLook)
            {
                if (SocialManager.Instance.isImageMaker) return;
                HeroEditor.Instance.MakeHeroPartsUnclickable();
                DesignInfo currentHero = DesignManager.Instance.GetUserHero();
                if (currentHero != null && currentHero.heroData != null)
                {
                    HeroEditor.Instance.LoadHeroFromData(currentHero.heroData, true, false, false, true);
                }
                ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(false);
            }
            else if(targetDesignType == EnuDesignType.Sketch)
            {
                var config = new AdvanceModuleConfig()
                {
                    moduleMode = AdvanceModuleMode.LoadInBackground,
                };

                var initCommand = new SubModuleConfigs("AdvanceModuleLoader", config);
                ME_EventService.TriggerEvent("ME_OnDisposingSubmodule", new CustomEventData(initCommand));
            }
        }

        /// <summary>
        /// Builds a regex from the platform's invalid filename characters. The first alternative
        /// replaces trailing dots, with any invalid characters before them, by one underscore; the
        /// second replaces each run of invalid characters by one underscore. Example: "a//b.."
        /// becomes "a_b_".
        /// </summary>
        private static string MakeValidFileName(string rawName)
        {
            string invalidChars = System.Text.RegularExpressions.Regex.Escape(new string(System.IO.Path.GetInvalidFileNameChars()));
            string invalidReStr = string.Format(@"([{0}]*\.+$)|([{0}]+)", invalidChars);
            return System.Text.RegularExpressions.Regex.Replace(rawName, invalidReStr, "_");
        }
    }
}
