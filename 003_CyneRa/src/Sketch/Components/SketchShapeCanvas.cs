using CyneRa.Legacy;
using UnityEngine;
using DataModel;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using SmartLocalization;
using UnityEngine.SceneManagement;
using AssetBundles;
using CyneRa.Common;
using CyneRa.Actions;
using MEC;
#if USE_SCALEARITHMETICS
#endif
using DG.Tweening;
using MCut_Dotnet;
using CyneRa.Utilities;
using Sketch.Core;
using Sketch.Data;
using Sketch.Components.UI;

namespace Sketch.Components
{
    public class SketchShapeCanvas : ShapeCanvas
    {
        protected Coroutine _fillCanvasAndGoToEditorCoroutine;

        public bool IsFastLoading { get; set; }

        public void ValidateAndFillCanvas(DesignInfo designToLoad, System.Action<bool> onCompleted)
        {
            if(_fillCanvasAndGoToEditorCoroutine != null)
            {
                StopCoroutine(_fillCanvasAndGoToEditorCoroutine);
                _fillCanvasAndGoToEditorCoroutine = null;
            }

            _fillCanvasAndGoToEditorCoroutine = StartCoroutine(ValidateContentAndFillCanvas(designToLoad, true, onCompleted));
        }

        public void ReloadDataModelShapesOnly(DesignInfo designToLoad, System.Action<bool> onCompleted = null)
        {
            if (_fillCanvasAndGoToEditorCoroutine != null)
            {
                StopCoroutine(_fillCanvasAndGoToEditorCoroutine);
                _fillCanvasAndGoToEditorCoroutine = null;
            }

            _fillCanvasAndGoToEditorCoroutine = StartCoroutine(ReloadDataModelShapesOnlyCo(designToLoad, onCompleted));
        }

        private IEnumerator ReloadDataModelShapesOnlyCo(DesignInfo designToLoad, System.Action<bool> onCompleted)
        {
            if (designToLoad == null)
            {
                onCompleted?.Invoke(false);
                _fillCanvasAndGoToEditorCoroutine = null;
                yield break;
            }

            yield return ReloadDataShapes(gameObject, designToLoad, designToLoad.lastChange, true, true);
            _fillCanvasAndGoToEditorCoroutine = null;

            onCompleted?.Invoke(true);
        }

        protected virtual void StopAndResetSketchDesignLoading()
        {
            if (_fillCanvasAndGoToEditorCoroutine != null)
            {
                StopCoroutine(_fillCanvasAndGoToEditorCoroutine);
                _fillCanvasAndGoToEditorCoroutine = null;
            }
        }

        protected virtual IEnumerator FillCanvas_Internal(GameObject parentObject, DesignInfo designToLoad, bool createCollision = true)
        {
            // init design info
            if (editCanvasSaveInfo != designToLoad)
            {
                editCanvasSaveInfo = designToLoad;
            }
            long lastChangeTime = designToLoad.lastChange;

            DrawingManager.InitShapeRotParent();

            // init SketchOnSurface
            DrawingManager.SketchDesignDataHandler.UpdateLoadedDesignIntersectionIdStatus(dataShapes);

            if (designToLoad.designType == EnuDesignType.Sketch && designToLoad.SketchSurfaceMeshes != null && designToLoad.SketchSurfaceMeshes.Count > 0)
            {
                foreach (var kvp in designToLoad.SketchSurfaceMeshes)
                {
                    var tempSurfaceMesh = MeshManager.Instance.GetMeshData(kvp.Key);
                    if (tempSurfaceMesh != null && tempSurfaceMesh.SerializableSurfaceData != null)
                    {
                        var tempSurfaceData = new SurfaceData();
                        tempSurfaceData.DoDeserialize(kvp.Key, tempSurfaceMesh.SerializableSurfaceData);

                        if (tempSurfaceData.IsDefaultPlane)
                        {
                            foreach (var tempSurface in DrawingManager.DefaultPlaneSurfaces)
                            {
                                if (tempSurface != null && tempSurface.DefaultPlaneUniqueId == tempSurfaceData.UniqueId)
                                {
                                    tempSurface.LoadSurfaceData(tempSurfaceData, false);
                                    GraphNodeConstraintManager.Instance.InitGraph(tempSurface.SurfaceData);
                                    SketchRecordsManager.Instance.RebuildRecords(tempSurfaceData);

                                    break;
                                }
                            }
                        }
                        else
                        {
                            DrawingManager.Instance.CreateAndLoadSketchSurface(tempSurfaceData, false);
                            SketchRecordsManager.Instance.RebuildRecords(tempSurfaceData);
                        }
                    }
                }
            }

            if (SocialManager.Instance.isImageMaker)
            {
                // Need to reset all potential boolean results as their mesh chache will have previously been deleted.
                ResetGeneratedShapeMeshData();
            }



            yield return ReloadDataShapes(parentObject, designToLoad, lastChangeTime, createCollision, IsFastLoading);
        }

        private void ResetGeneratedShapeMeshData()
        {
            foreach (DataModelShape tempDataModel in dataShapes)
            {
                var tempMesh = MeshManager.Instance.GetMeshData(tempDataModel.modelBase.meshUID);

                if (tempMesh != null && tempDataModel.modelBase.createdByShapes != null && tempDataModel.modelBase.createdByShapes.Count > 0)
                {
                    tempMesh.DeleteCache();
                    MeshManager.Instance.RemoveMesh(tempMesh.uniqueID);
                }
            }
        }

        protected virtual IEnumerator ReloadDataShapes(GameObject parentObject, DesignInfo designToLoad, long lastChangeTime, bool createCollision = true, bool skipLoadingAnimation = false)
        {
            // init shape list


            _shapesToGenerateByRuntime.Clear();

            ShapeIDsCreatedByBoolean.Clear();

            foreach (DataModelShape tempDataModel in dataShapes)
            {
                AddShapeWithDataShape_Legacy(tempDataModel, parentObject, false, false, true, createCollision, 0, false);
            }

            // to store loaded designs' undo states
            var bevelParents = new List<DataModelShape>();

            for (int i = 0; i < designToLoad.undoList.Count; i++)
            {
                var tempHistory = designToLoad.undoList[i];

                Vector3 cameraPosition = (tempHistory.cameraPos != null ?
                                          new Vector3(tempHistory.cameraPos.x, tempHistory.cameraPos.y, tempHistory.cameraPos.z) :
                                          DesignInfo.defaultCameraPosition);
                Vector3 cameraDirection = (tempHistory.cameraDir != null ?
                                          new Vector3(tempHistory.cameraDir.x, tempHistory.cameraDir.y, tempHistory.cameraDir.z) :
                                          DesignInfo.defaultCameraRotation);
                var tempState = new DesignEditorState(tempHistory.actionType, tempHistory.modificationDate.Ticks, cameraPosition, cameraDirection, designToLoad.authorName);

                if (tempState.actionType == UndoRedoType.Instruction)
                { // this prevents language switching
                    tempState.text = tempHistory.parentUID;
                    if (ChallengeManager.Instance.activeChallenge != null && ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.advanced && !LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("en") && ChallengeManager.Instance.activeChallenge.contentLocalisations.Count() > 0)
                    {
                        var tempHash = SocialManager.Instance.GetMd5Hash(tempState.text);
                        if (ChallengeManager.Instance.activeChallenge.contentLocalisations.ContainsKey(tempHash))
                        {
                            tempState.text = ChallengeManager.Instance.activeChallenge.contentLocalisations[tempHash];
                        }
                    }

                }


                for (int j = 0; j < tempHistory.relatedShapeIDs.Count; j++)
                {
                    tempState.relatedShapeIDList.Add(tempHistory.relatedShapeIDs[j]);
                }
                tempState.resizeMode = tempHistory.resizeMode;
                tempState.precisionType = tempHistory.precisionType;

                for (int j = 0; j < tempHistory.serializedShapes.Count; j++)
                {
                    var tempUndoRedoState = tempHistory.serializedShapes[j];
                    UndoRedoState undoState = new UndoRedoState(this, tempUndoRedoState.shapeID, tempUndoRedoState.bufferDataModelShape);

                    tempState.shapeStatesList.Add(undoState);

                    if (tempUndoRedoState.shapeID > MaxShapeID)
                    {
                        // bug fix: wrong id has been saved to recently added shape
                        MaxShapeID = tempUndoRedoState.shapeID;
                    }

                    if (tempHistory.actionType == UndoRedoType.BooleanChange || tempHistory.actionType == UndoRedoType.BevelsChange)
                    {
                        DataModelShape tempDataModelShape = new DataModelShape();
                        tempDataModelShape.DoDeserialize(tempUndoRedoState.bufferDataModelShape);
                        if (tempDataModelShape.modelBase.createdByShapes != null && tempDataModelShape.modelBase.createdByShapes.Count > 0
                            && MeshManager.Instance.GetMeshData(tempDataModelShape.modelBase.meshUID) == null)
                        {
                            // is generated shape bug eg Boolean union/intersect or Bevel
                            // We do not have a baked mesh data, all meshes are regenerated at runtime
                            bool _duplicate = false;
                            foreach (DataModelShape d in _shapesToGenerateByRuntime)
                            {
                                if (d.modelBase.shapeID == tempDataModelShape.modelBase.shapeID)
                                {
                                    _duplicate = true;
                                }
                            }

                            if (!_duplicate)
                            {
                                _shapesToGenerateByRuntime.Add(tempDataModelShape);
                            }
                        }
                    }
                }


                if (tempState.actionType == UndoRedoType.BevelsChange)
                {
                    if(SketchCanvasBevelHelper.ExtractParentAndChildBevelShapes(tempState, out var parentShape, out var childShape))
                    {
                        bevelParents.Add(parentShape);
                    }
                }

                undoStates.Add(tempState);
            }

            // 2. generate gameobject for new added boolean shapes
            if (_shapesToGenerateByRuntime.Count > 0)
            {
                yield return StartCoroutine(GenerateRuntimeShapes(parentObject, true));
            }
            // 2.5 reconcile the saved final state with the authoritative current shape graph
            yield return StartCoroutine(ReconcileFinalStateShapes(parentObject, designToLoad, createCollision));

            // 3. fix scene max ID
            MaxShapeID = GetMaxShapeIDFromLoadedDesign(designToLoad, dataShapes);



            if (!SocialManager.Instance.isImageMaker)
            {
                if (parentObject == null)
                {

                    designToLoad.lastChange = lastChangeTime;
                }
            }

            // Don't show any shape that was merged into the final boolean result.
            foreach (KeyValuePair<int, GameObject> kvp in ShapesDict)
            {
                var tempGO = kvp.Value;
                var tempViewShape = tempGO.GetComponent<ViewShape>();
                if (tempViewShape.dataModelShape.modelBase.wasMergedByBoolean)
                {
                    tempGO.SetActive(false);
                }
            }

            // hide bevel parent shapes
            foreach(var tempBevelParent in bevelParents)
            {
                if(tempBevelParent != null)
                {
                    if (ShapesDict.ContainsKey(tempBevelParent.modelBase.shapeID))
                    {
                        ShapesDict[tempBevelParent.modelBase.shapeID].SetActive(false);
                    }
                }
            }

            yield return null;
            DataModelShape.lastShapeID = MaxShapeID;
        }

        protected virtual IEnumerator ValidateContentAndFillCanvas(DesignInfo designToLoad, bool enableCollision = true, System.Action<bool> onFillCanvasComplete = null)
        {
            bool loadFailed = false;

            if (editCanvasSaveInfo != designToLoad)
            {
                editCanvasSaveInfo = designToLoad;
            }

            while (!editCanvasSaveInfo.isDataLoaded)
            {
                var tempDesign = DesignManager.Instance.GetDesign(designToLoad.globalUID);

                // a design can be deleted between number search and trying to load it for edit
                if (tempDesign != null)
                {
                    editCanvasSaveInfo = tempDesign;
                }
                else
                {
                    onFillCanvasComplete?.Invoke(false);
                    Debug.LogError("SketchCanvas - Loading failed: design is no longer available...");
                    yield break;
                }

                yield return null;
            }

            CheckSketchContent(editCanvasSaveInfo);


            #region Font Preloading
            if (TTFTextFontStore.Instance == null)
            {
                bool containsText = false;
                bool containsDownloadableFont = false;
                for (int i = editCanvasSaveInfo.shapeList.Count - 1; i >= 0; i--)
                {
                    DataModelShape shape = editCanvasSaveInfo.shapeList[i];

                    if (shape.modelBase.isText)
                    {
                        if (shape.modelBase.text == null || shape.modelBase.text.Trim() == "")
                        {
                            // strangely some shades are saved with null text which throws exception during rendering
                            editCanvasSaveInfo.shapeList.RemoveAt(i);
                        }
                        else
                        {
                            containsText = true;
                            if (shape.modelBase.fontName.StartsWith("FangSong") || shape.modelBase.fontName.StartsWith("Microsoft YaHei") || shape.modelBase.fontName.StartsWith("KaiTi"))
                            {
                                containsDownloadableFont = true;
                            }
                        }
                    }
                }

                //this covers undo states where text can be hidden and will return an incomplete shape and break the BTW UI as a result
                if (editCanvasSaveInfo.undoList != null && editCanvasSaveInfo.undoList.Count > 0)
                {
                    for (int i = 0; i < editCanvasSaveInfo.undoList.Count; i++)
                    {
                        DataModelUndoHistory tempState = editCanvasSaveInfo.undoList[i];
                        if(tempState.actionType == UndoRedoType.Create)
                        {
                            for (int j = 0; j < tempState.serializedShapes.Count; j++)
                            {
                                DataModelUndoRedoState redoState = tempState.serializedShapes[j];
                                if (redoState.bufferDataModelShape != null)
                                {
                                    DataModelShape tempShape = new DataModelShape();
                                    tempShape.DoDeserialize(redoState.bufferDataModelShape);

                                    if (tempShape.modelBase.isText )
                                    {
                                        containsText = true;
                                        if (tempShape.modelBase.fontName.StartsWith("FangSong") || tempShape.modelBase.fontName.StartsWith("Microsoft YaHei") || tempShape.modelBase.fontName.StartsWith("KaiTi"))
                                        {
                                            containsDownloadableFont = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                var currentCulture = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
                if (containsDownloadableFont || (containsText && currentCulture.StartsWith("zh")))
                {
                    yield return AssetBundleManager.LoadLevelAsync("scene_font_store_chinese", "TTFTextFontStoreChinese", true);
                }
                else if (containsText)
                {
                    AssetBundleManager.SetSourceAssetBundleDirectoryBase();
                    yield return AssetBundleManager.LoadLevelAsync("scene_font_store", "TTFTextFontStore", true);
                }

                if (containsText)
                {
                    while (TTFTextFontStore.Instance == null)
                    {
                        yield return null;
                    }
                }
            }
            #endregion

            CheckForContentToDownload(editCanvasSaveInfo);
            if (RequestContentIfRequired(gameObject, out loadFailed))
            {
                while (missingMeshes.Count > 0)
                {
                    yield return null;
                }
            }

            dataShapes = editCanvasSaveInfo.shapeList;

            if (!MCutController.HasInitialized)
            {
                foreach (var tempShape in dataShapes)
                {
                    if (tempShape.modelBase.createdByShapes != null && tempShape.modelBase.createdByShapes.Count > 0)
                    {
                        if (tempShape.IsUsingMCut())
                        {
                            // Boolean design created with  Mcut backend, will not be usable until we init MCut
                            loadFailed = true;
                            break;
                        }
                    }
                }
            }

            if (!loadFailed)
            {
                yield return StartCoroutine(FillCanvas_Internal(gameObject, editCanvasSaveInfo, enableCollision));

                onFillCanvasComplete?.Invoke(true);
            }
            else
            {
                onFillCanvasComplete?.Invoke(false);
                Debug.LogError("SketchCanvas - Loading failed: fail to get required design content...");
            }
        }

        protected override void CheckShapeContent(DataModelShape dataShape)
        {
            if (string.IsNullOrEmpty(dataShape.modelBase.meshUID))
            {
                return;
            }

            if (missingMeshes.Contains(dataShape.modelBase.meshUID))
            {
                return;
            }

            var curData = MeshManager.Instance.GetMeshData(dataShape.modelBase.meshUID);

            if (curData != null && !curData.isBaseDataLoaded)
            {
                curData.GetBaseData();
            }


            if (!dataShape.modelBase.isText)
            {
                if (dataShape.modelBase.createdByNodeIds == null || dataShape.modelBase.createdByNodeIds.Count == 0)
                {
                    if (dataShape.modelBase.createdByShapes == null || dataShape.modelBase.createdByShapes.Count == 0)
                    {
                        // Added condition to false if both mesh and base data aren't loaded. Fixes drawingTool bug when loading a published design in Creativity level 3 while logged out.
                        if (curData == null || !curData.isBaseDataLoaded)
                        {
                            missingMeshes.Add(dataShape.modelBase.meshUID);
                        }
                        else if (curData == null)
                        {
                            DebugLogUtils.LogErrorRelease("null mesh " + dataShape.modelBase.meshUID);
                        }
                    }
                }
            }


            if (!editCanvasSaveInfo.meshUIDList.Contains(dataShape.modelBase.meshUID))
            {
                editCanvasSaveInfo.meshUIDList.Add(dataShape.modelBase.meshUID);
            }
        }

        protected virtual void CheckSketchContent(DesignInfo editCanvasSaveInfo)
        {
            if (editCanvasSaveInfo.SketchSurfaceMeshes == null)
            {
                return;
            }

            foreach (var surfaceMesh in editCanvasSaveInfo.SketchSurfaceMeshes)
            {
                if(!string.IsNullOrEmpty(surfaceMesh.Key))
                {
                    var tempDataMesh = MeshManager.Instance.GetMeshData(surfaceMesh.Key);
                    if (tempDataMesh == null)
                    {
                        MeshManager.Instance.AddMeshData(surfaceMesh.Value);
                    }
                }
            }
        }

        protected override void Start()
        {
            base.Start();
            canvas = transform;
        }

        public override bool PrepareToLoadDesign(DesignInfo canvasInfo)
        {
            isWaitingForMissingMeshes = false;
            missingMeshes.Clear();
            failedMeshDownloads.Clear();
            _failedMeshRetries = 0;
            editCanvasSaveInfo = canvasInfo;
            StopAndResetSketchDesignLoading();
            return true;
        }


        #region Create Shapes


        public override GameObject AddShapeWithDataShape_Legacy(DataModelShape targetDataModelShape, GameObject parentObject, bool addUndoAction, bool duplicated = false, bool fillingCanvas = false, bool createCollision = true,float currentTime=0, bool hidden = false)
        {
            #region check & assign valid shape id
            // map to new shape ID
            if (ShapesDict.ContainsKey(targetDataModelShape.modelBase.shapeID))
            {
                Debug.LogError("Error - shape ID " + targetDataModelShape.modelBase.shapeID + " already exists in dictionary - changing to " + (MaxShapeID + 1));
                targetDataModelShape.modelBase.shapeID = ++MaxShapeID;
            }
            #endregion

            if (fillingCanvas)
            {
                // filter outta boolean modifiers if loading at editmode
                for (int j = targetDataModelShape.modelBase.modifiers.Count - 1; j >= 0; j--)
                {
                    if (targetDataModelShape.modelBase.modifiers[j] == ModifierType.Union || 
                        targetDataModelShape.modelBase.modifiers[j] == ModifierType.Subtract || 
                        targetDataModelShape.modelBase.modifiers[j] == ModifierType.Visual  )
                    {
                        if(!targetDataModelShape.modelBase.wasMergedByBoolean)
                        {
                            targetDataModelShape.RemoveModifier(targetDataModelShape.modelBase.modifiers[j]);
                        }
                        
                    }
                }

                foreach (KeyValuePair<int, GameObject> entry in ShapesDict)
                {
                    if (entry.Value == null)
                    {
                        string path = "";
                        for (Transform ancestor = this.transform; ancestor != null; ancestor = ancestor.parent)
                        {
                            path = ancestor.name + "/" + path;

                        }

                        Debug.LogError("There was a null shape in shapes list while adding a shape to " + path);
                    }
                }
            }

            bool _makeReactive = false;
            // 1. check if any shape needs to be reactive


            DataModelMesh _meshData = MeshManager.Instance.GetMeshData(targetDataModelShape.modelBase.meshUID);

            

            if (_meshData == null)
            {
                if( targetDataModelShape.modelBase.createdByShapes != null && targetDataModelShape.modelBase.createdByShapes.Count > 0)
                {
                    _makeReactive = true;
                }
                else
                {
                    foreach (KeyValuePair<string, DataModelMesh> meshInfo in MeshManager.Instance.Meshes)
                    {
                        DataModelMesh tempMesh = meshInfo.Value;
                        if (tempMesh != null && tempMesh.meshType == MeshType.Text)
                        {
                            _meshData = tempMesh;
                            break;
                        }
                    }

                    targetDataModelShape.modelBase.meshUID = _meshData.uniqueID;
                }
            }
            else
            {
                if (!_meshData.isBaseDataLoaded)
                {
                    _meshData.GetBaseData();

                }
            }

            

            if (_makeReactive)
            {
                // New design with shape bug -> delayed shape generation with valid id
                _shapesToGenerateByRuntime.Add(targetDataModelShape);
                return null;
            }



            GameObject tempExtrudedShapeGO = Instantiate(SketchDrawingResourceManager.SolidPrefab, DrawingManager.SolidObjectsParentRoot);

            SketchViewShape tempExtrudedSketchViewShape = ReconstructExtrudedShape(parentObject ? parentObject.transform : transform, tempExtrudedShapeGO, targetDataModelShape, _meshData);
            if (tempExtrudedSketchViewShape == null)
            {
                Destroy(tempExtrudedShapeGO);
                return null;
            }

            if (!ShapesDict.ContainsKey(targetDataModelShape.modelBase.shapeID))
            {
                ShapesDict.Add(targetDataModelShape.modelBase.shapeID, tempExtrudedShapeGO);
            }

            return tempExtrudedShapeGO;
        }

        public override GameObject AddShape(string textureID, string meshID, Vector3 vInitialPosition, bool isText = false, string fontName = "", string text = "", bool addToUndo = true, float scaleOverride = -1f, bool isAnnotation = false)
        {
            Vector3 _scale = scaleOverride == -1f ? new Vector3(1, 1, 1) : new Vector3(scaleOverride, scaleOverride, scaleOverride);

            DataModelShape tempDataModelShape;
            tempDataModelShape = DataModelShape.CreateShape(meshID, textureID, vInitialPosition, _scale);
            tempDataModelShape.modelBase.isText = isText;
            tempDataModelShape.modelBase.isAnnotation = isAnnotation;
            tempDataModelShape.modelBase.text = text;
            tempDataModelShape.modelBase.fontName = fontName;
            dataShapes.Add(tempDataModelShape);


            GameObject newAddedShape = AddShapeWithDataShape(tempDataModelShape, canvas.gameObject, false);

            return newAddedShape;
        }

        // News Shape In Sketch QUADS MODE
        public GameObject AddSolidShapeFromMesh(string textureID, string meshID, Vector3 vInitialPosition, Quaternion overrideRot, Vector3 scaleOverride)
        {
            var tempDataMesh = MeshManager.Instance.GetMeshData(meshID);

            Vector3 _scale = scaleOverride == Vector3.one ? Vector3.one * tempDataMesh.initialScale : scaleOverride;

            DataModelShape tempDataModelShape = DataModelShape.CreateShape(meshID, textureID, vInitialPosition, _scale);
            tempDataModelShape.modelBase.isText = false;
            tempDataModelShape.modelBase.isAnnotation = false;
            tempDataModelShape.modelBase.text = string.Empty;
            tempDataModelShape.modelBase.fontName = string.Empty;

            tempDataModelShape.SetSnapRotation(overrideRot, 0);

            dataShapes.Add(tempDataModelShape);

            GameObject newAddedShape = AddShapeWithDataShape(tempDataModelShape, canvas.gameObject, false);
            return newAddedShape;
        }

        // News Shape In EXTRUDE SKETCH MODE
        public GameObject AddExtrudShapeFromSketchNodes(string meshID, List<string> sketchNodesId, Vector3 vInitialPosition, float scaleOverride = -1)
        {
            var tempDataMesh = MeshManager.Instance.GetMeshData(meshID);
            if(tempDataMesh.initialScale != 1)
            {
                tempDataMesh.initialScale = 1;
            }

            Vector3 _scale = scaleOverride == -1 ? Vector3.one * tempDataMesh.initialScale : Vector3.one * scaleOverride;

            DataModelShape tempDataModelShape = DataModelShape.CreateShape(meshID, string.Empty, vInitialPosition, _scale);
            tempDataModelShape.modelBase.createdByNodeIds = sketchNodesId;

            GameObject newExtrudedShape = Instantiate(SketchDrawingResourceManager.SolidPrefab, DrawingManager.SolidObjectsParentRoot);
            newExtrudedShape.name = tempDataMesh.meshName;
            newExtrudedShape.transform.localScale = Vector3.one;

            SketchViewShape sketchView = NGUITools.AddMissingComponent<SketchViewShape>(newExtrudedShape);
            SolidShape newShape = newExtrudedShape.GetComponent<SolidShape>();
            sketchView.InitComponents(this, newShape);
            sketchView.SetupView(tempDataModelShape, ShapeManager.Instance.currentTime, false, false);

            dataShapes.Add(tempDataModelShape);

            ShapesDict.Add(tempDataModelShape.modelBase.shapeID, newExtrudedShape);

            return newExtrudedShape;
        }

        public override GameObject AddShapeWithDataShape(DataModelShape dataShape, GameObject parentObject, bool fillingCanvas = false,  bool createCollision = true, float currentTime = 0, bool hidden = false)
        {
            //-------------------------------------------------------------
            // 1. get mesh data of the shape
            var tempDataMesh = MeshManager.Instance.GetMeshData(dataShape.modelBase.meshUID);


            //-------------------------------------------------------------
            // 2. add shape to scene

            var tempGameObject = Instantiate(SketchDrawingResourceManager.SolidPrefab, DrawingManager.SolidObjectsParentRoot);

            tempGameObject.name = tempDataMesh.meshName;

            PostAddShapeActions(tempGameObject, tempDataMesh, dataShape, parentObject, createCollision, currentTime, hidden);

            return tempGameObject;
        }

        protected override void PostAddShapeActions(GameObject tempAddedShapeGameobject, DataModelMesh meshData, DataModelShape dataShape, GameObject parentObject, bool createCollision = true, float currentTime = 0, bool hidden = false)
        {
            // init temp shape
            if (canvas == null)
            {
                canvas = transform;
            }
            tempAddedShapeGameobject.transform.parent = parentObject != null ? parentObject.transform : canvas;

            // init output shape
            tempAddedShapeGameobject.transform.localScale = Vector3.one;

            // init shape components
            SolidShape newShape = tempAddedShapeGameobject.GetComponent<SolidShape>();

            SketchViewShape sketchView = NGUITools.AddMissingComponent<SketchViewShape>(tempAddedShapeGameobject);
            sketchView.InitComponents(this, newShape);

            sketchView.SetupView(dataShape, 0, false, false);

            // add shape to shape dictionary
            if (!ShapesDict.ContainsKey(dataShape.modelBase.shapeID))
            {
                ShapesDict.Add(dataShape.modelBase.shapeID, tempAddedShapeGameobject);
            }
        }
        #endregion

        public override DesignEditorState Undo(DesignEditorState tempUndoStep, bool animate = false, bool enableCollision = true)
        {
            if (tempUndoStep == null)
            {
                if (undoStates.Count == 0)
                {
                    return null;
                }
                tempUndoStep = undoStates[undoStates.Count - 1];
            }

            IDesignAction executedAction = null;

            switch (tempUndoStep.actionType)
            {

                case UndoRedoType.Modify_Move:
                    executedAction = new ShaperAction_Move(tempUndoStep, this, animate);
                    break;
                case UndoRedoType.Modify_Scale:
                    executedAction = new ShaperAction_Scale(tempUndoStep, this, animate);
                    break;
                case UndoRedoType.Modify_Rotate:
                    executedAction = new ShaperAction_Rotate(tempUndoStep, this, animate);
                    break;
                case UndoRedoType.ExtrudeHeightChange:
                    executedAction = new StereoAction_ExtrudeHeightChange(tempUndoStep, this, animate);
                    break;
                case UndoRedoType.ColorChange:
                    executedAction = new ShaperAction_ColorChange(tempUndoStep, this, animate);
                    break;
                case UndoRedoType.Create:
                    executedAction = new ShaperAction_NewType(tempUndoStep, this, animate);
                    break;
                case UndoRedoType.ExtrudeShapeCreate:
                    executedAction = new StereoAction_NewExtrudeShape(tempUndoStep, this, animate);
                    break;

                case UndoRedoType.Copy:
                    executedAction = new ShaperAction_Copy(tempUndoStep, this, animate);
                    break;
                case UndoRedoType.Delete:
                    executedAction = new ShaperAction_DeleteType(tempUndoStep, this, animate);
                    break;

                case UndoRedoType.BooleanChange:
                    executedAction = new ShaperAction_BooleanChange(tempUndoStep, this, animate, false);
                    break;
                case UndoRedoType.GroupModifier:
                    executedAction = new StereoAction_Group(tempUndoStep, this, animate);
                    break;
                case UndoRedoType.UngroupModifier:
                    executedAction = new StereoAction_Ungroup(tempUndoStep, this, animate);
                    break;
                case UndoRedoType.TextChange:
                    executedAction = new ShaperAction_TextChange(tempUndoStep, this, animate);
                    break;
                case UndoRedoType.ModifySnap:
                    executedAction = new ShaperAction_Snap(tempUndoStep, this, animate);
                    break;
                case UndoRedoType.BevelsChange:
                    executedAction = new AdvanceModuleAction_Bevel(tempUndoStep, this, animate, ReplayManager.Instance.StepTime, false);
                    break;
                default:
                    Debug.LogError(string.Format("Error: unsupported redo/undo type -> {0}", tempUndoStep.actionType));
                    break;
            }

            if (executedAction == null)
            {
                return null;
            }

            // undo action

            bool isUndoSuccess = executedAction.InstantUnExecute().status;

            if (!isUndoSuccess)
            {
                return null;
            }

            var _action = executedAction as ShaperReplayAction;
            if (animate && _action != null)
            {
                if (_stepSequenceCandidate == null)
                {
                    _stepSequenceCandidate = DOTween.Sequence();
                }

                _stepSequenceCandidate.Append(_action.TransitionSequences);
                _stepSequenceCandidate.Pause();
            }

            executedAction.ApplyToHistory();



            editCanvasSaveInfo.lastChange = tempUndoStep.modificationTime;

            undoStates.Remove(tempUndoStep);

            if (undoStates.Count > 0)
            {
                var tempNextUndoStep = undoStates[undoStates.Count - 1];
                return tempNextUndoStep;
            }

            return null;
        }

        /// <summary>
        /// Redo the last entry on this shape's redo stack and pass the entry to the undo stack
        /// if there are no redo entries to redo, then return null
        /// </summary>
        /// <returns>The last state if there are entries in the redo stack, null if there are no entries left to redo</returns>
        public override DesignEditorState Redo(DesignEditorState tempRedoStep, bool animate = false, bool enableCollision = true)
        {
            return RedoInternal(tempRedoStep, animate, enableCollision, false);
        }

        public async UniTask<DesignEditorState> RedoRebuildingGeneratedShapesAsync(DesignEditorState tempRedoStep, bool animate = false, bool enableCollision = true)
        {
            return await RedoInternalAsync(tempRedoStep, animate, enableCollision, true);
        }

        private DesignEditorState RedoInternal(DesignEditorState tempRedoStep, bool animate, bool enableCollision, bool forceRegenerateGeneratedShapes)
        {
            if (tempRedoStep == null)
            {
                if (redoStates.Count == 0)
                {
                    return null;
                }

                tempRedoStep = redoStates[redoStates.Count - 1];
            }

            IDesignAction executedAction = CreateRedoAction(tempRedoStep, animate, forceRegenerateGeneratedShapes);

            if (executedAction == null)
            {
                return null;
            }

            bool isRedoSuccess = executedAction.InstantExecute().status;
            if (!isRedoSuccess)
            {
                return null;
            }

            return CompleteSuccessfulRedo(tempRedoStep, executedAction, animate);
        }

        private async UniTask<DesignEditorState> RedoInternalAsync(DesignEditorState tempRedoStep, bool animate, bool enableCollision, bool forceRegenerateGeneratedShapes)
        {
            if (tempRedoStep == null)
            {
                if (redoStates.Count == 0)
                {
                    return null;
                }

                tempRedoStep = redoStates[redoStates.Count - 1];
            }

            IDesignAction tempAction = CreateRedoAction(tempRedoStep, animate, forceRegenerateGeneratedShapes);

            if (tempAction == null)
            {
                return null;
            }

            (bool status, object retData) tempActionProcessStatus = (false, null);

            try
            {
                await tempAction.Execute((status, retData) =>
                {
                    tempActionProcessStatus = (status, retData);
                });
            }
            catch (System.Exception tempException)
            {
                DebugLogUtils.LogErrorRelease(string.Format("SketchShapeCanvas - RedoInternalAsync: exception while redoing {0}: {1}", tempRedoStep.actionType, tempException.Message));
                return null;
            }

            if (!tempActionProcessStatus.status)
            {
                return null;
            }

            return CompleteSuccessfulRedo(tempRedoStep, tempAction, animate);
        }

        private IDesignAction CreateRedoAction(DesignEditorState tempRedoStep, bool animate, bool forceRegenerateGeneratedShapes)
        {
            IDesignAction executedAction = null;

            switch (tempRedoStep.actionType)
            {
                case UndoRedoType.Modify_Move:
                    executedAction = new ShaperAction_Move(tempRedoStep, this, animate);
                    break;
                case UndoRedoType.Modify_Scale:
                    executedAction = new ShaperAction_Scale(tempRedoStep, this, animate);
                    break;
                case UndoRedoType.Modify_Rotate:
                    executedAction = new ShaperAction_Rotate(tempRedoStep, this, animate);
                    break;
                case UndoRedoType.ExtrudeHeightChange:
                    executedAction = new StereoAction_ExtrudeHeightChange(tempRedoStep, this, animate);
                    break;
                case UndoRedoType.ColorChange:
                    executedAction = new ShaperAction_ColorChange(tempRedoStep, this, animate);
                    break;
                case UndoRedoType.Create:
                    executedAction = new ShaperAction_NewType(tempRedoStep, this, animate);
                    break;
                case UndoRedoType.ExtrudeShapeCreate:
                    executedAction = new StereoAction_NewExtrudeShape(tempRedoStep, this, animate);
                    break;
                case UndoRedoType.Copy:
                    executedAction = new ShaperAction_Copy(tempRedoStep, this, animate);
                    break;
                case UndoRedoType.Delete:
                    executedAction = new ShaperAction_DeleteType(tempRedoStep, this, animate);
                    break;

                case UndoRedoType.BooleanChange:
                    executedAction = new ShaperAction_BooleanChange(tempRedoStep, this, animate, forceRegenerateGeneratedShapes);
                    break;
                case UndoRedoType.GroupModifier:
                    executedAction = new StereoAction_Group(tempRedoStep, this, animate);
                    break;
                case UndoRedoType.UngroupModifier:
                    executedAction = new StereoAction_Ungroup(tempRedoStep, this, animate);
                    break;
                case UndoRedoType.ModifySnap:
                    executedAction = new ShaperAction_Snap(tempRedoStep, this, animate);
                    break;
                case UndoRedoType.TextChange:
                    executedAction = new ShaperAction_TextChange(tempRedoStep, this, animate);
                    break;
                case UndoRedoType.BevelsChange:
                    executedAction = new AdvanceModuleAction_Bevel(tempRedoStep, this, animate, ReplayManager.Instance.StepTime, forceRegenerateGeneratedShapes);
                    break;
                default:
                    Debug.LogError(string.Format("Error: unsupported redo/undo type -> {0}", tempRedoStep.actionType));
                    break;
            }

            return executedAction;
        }

        private DesignEditorState CompleteSuccessfulRedo(DesignEditorState tempRedoStep, IDesignAction executedAction, bool animate)
        {
            var _action = executedAction as ShaperReplayAction;

            if (animate && _action != null)
            {
                if (_stepSequenceCandidate == null)
                {
                    _stepSequenceCandidate = DOTween.Sequence();
                }
                _stepSequenceCandidate.Append(_action.TransitionSequences);
                _stepSequenceCandidate.Pause();
            }

            executedAction.ApplyToHistory();


            editCanvasSaveInfo.lastChange = tempRedoStep.modificationTime;

            redoStates.Remove(tempRedoStep);

            return tempRedoStep;
        }

        /// <summary>
        /// Undo Deleted/Hidden shape into the scene
        /// </summary>
        public override ViewShape UnDoDeletedObject(DataModelShape targetDataModelShape)
        {
            var sceneObject = GetExistingShapeFromCanvasById(targetDataModelShape.modelBase.shapeID);

            if (sceneObject != null)
            {
                var viewShape = sceneObject.GetComponent<ViewShape>();
                var renderer = sceneObject.GetComponent<Renderer>();
                var collider = sceneObject.GetComponent<Collider>();

                if (renderer != null)
                {
                    renderer.enabled = true;
                }
                if (collider != null)
                {
                    collider.enabled = true;
                }
                if (!sceneObject.activeSelf)
                {
                    sceneObject.SetActive(true);
                }
                return viewShape;
            }


            DataModelMesh meshData;
            meshData = MeshManager.Instance.GetMeshData(targetDataModelShape.modelBase.meshUID);
            if (meshData == null)
            {
                return null;
            }

            if (!meshData.isBaseDataLoaded)
            {
                meshData.GetBaseData();
            }

            if(targetDataModelShape.modelBase.createdByNodeIds != null && targetDataModelShape.modelBase.createdByNodeIds.Count > 0)
            {
                GameObject tempExtrudedShapeGO = Instantiate(SketchDrawingResourceManager.SolidPrefab, DrawingManager.SolidObjectsParentRoot);

                var viewShape = ReconstructExtrudedShape(canvas, tempExtrudedShapeGO, targetDataModelShape, meshData);
                if (viewShape == null)
                {
                    Destroy(tempExtrudedShapeGO);
                    return null;
                }

                if (!dataShapes.Contains(targetDataModelShape))
                {
                    dataShapes.Add(targetDataModelShape);
                }

                if (!ShapesDict.ContainsKey(targetDataModelShape.modelBase.shapeID))
                {
                    ShapesDict.Add(targetDataModelShape.modelBase.shapeID, tempExtrudedShapeGO);
                }
                return viewShape;
            }



            if (meshData.vertices == null || meshData.vertices.Length == 0)
            {
                return null;
            }

            GameObject createdShape = AddShapeWithDataShape(targetDataModelShape, null, false);
            if (createdShape == null)
            {
                return null;
            }


            ViewShape viewShapePlugin = createdShape.GetComponent<ViewShape>();

            if (!dataShapes.Contains(targetDataModelShape))
            {
                dataShapes.Add(targetDataModelShape);
            }

            return viewShapePlugin;
        }

        private SketchViewShape ReconstructExtrudedShape(Transform parentObject, GameObject tempExtrudedShapeGO, DataModelShape targetDataModelShape, DataModelMesh targetDataModelMesh)
        {
            if (tempExtrudedShapeGO == null || targetDataModelShape == null || targetDataModelMesh == null)
            {
                return null;
            }

            tempExtrudedShapeGO.name = targetDataModelMesh.meshName;

            if (canvas == null)
            {
                canvas = transform;
            }
            tempExtrudedShapeGO.transform.parent = parentObject != null ? parentObject : canvas;
            tempExtrudedShapeGO.transform.localScale = Vector3.one;

            SolidShape solidShape = tempExtrudedShapeGO.GetComponent<SolidShape>();
            SketchViewShape sketchView = NGUITools.AddMissingComponent<SketchViewShape>(tempExtrudedShapeGO);

            if (solidShape != null && targetDataModelMesh.SerializableSurfaceData != null)
            {
                var surfaceId = targetDataModelMesh.SerializableSurfaceData.UniqueId;
                if (!DrawingManager.LoadedSurfaces.TryGetValue(surfaceId, out SketchOnSurface tempSurface))
                {
                    return null;
                }

                // use the existing polygon, otherwise force it to be generated from the sketch nodes
                PolygonShape tempPolygon = tempSurface.TryGetPolygonShape(targetDataModelShape.modelBase.createdByNodeIds);
                if (tempPolygon == null)
                {
                    tempPolygon = tempSurface.TryForceGeneratePolygonShape(targetDataModelShape.modelBase.createdByNodeIds);
                }

                if (tempPolygon == null)
                {
                    return null;
                }

                solidShape.InitComponents();
                solidShape.LoadExtrudeShapeInfo(0, tempPolygon.AttachedMeshFilter.mesh, targetDataModelShape.modelBase.extrudedHeight, surfaceId);
                solidShape.UpdateExtrudeStatus();
            }

            sketchView.InitComponents(this, solidShape);
            sketchView.SetupView(targetDataModelShape, 0, false, false);

            return sketchView;
        }

        public override IEnumerator GenerateRuntimeShapes(GameObject parentObject, bool forUndo = false)
        {
            var pending = new List<DataModelShape>();

            if (_shapesToGenerateByRuntime != null && _shapesToGenerateByRuntime.Count > 0)
            {
                foreach (var tempShape in _shapesToGenerateByRuntime)
                {
                    AddRuntimeGenerationCandidate(pending, tempShape, true);
                }
                _shapesToGenerateByRuntime.Clear();
            }

            if (undoStates != null && undoStates.Count > 0)
            {
                foreach (var tempState in undoStates)
                {
                    if (tempState != null &&
                        (tempState.actionType == UndoRedoType.BevelsChange || tempState.actionType == UndoRedoType.BooleanChange) &&
                        tempState.shapeStatesList != null &&
                        tempState.shapeStatesList.Count > 0)
                    {
                        foreach (var tempUndoStateData in tempState.shapeStatesList)
                        {
                            if (tempUndoStateData == null)
                            {
                                continue;
                            }

                            var tempUndoStateShape = tempUndoStateData.ExtractBufferToDataModelShape();
                            if (tempUndoStateShape != null &&
                                IsRuntimeGeneratedShape(tempUndoStateShape) &&
                                MeshManager.Instance.GetMeshData(tempUndoStateShape.modelBase.meshUID) == null)
                            {
                                AddRuntimeGenerationCandidate(pending, tempUndoStateShape, false);
                            }
                        }
                    }
                }
            }

            // Ensure boolean chains (A+B=C, C+D=E) regenerate dependencies in order.
            ExpandPendingWithNestedAncestors(pending);

            if (pending.Count == 0)
            {
                yield break;
            }

            int maxAttempts = Mathf.Max(pending.Count + 2, 8);
            int attempts = 0;
            var attemptedShapeIds = new HashSet<int>();

            while (pending.Count > 0 && attempts < maxAttempts)
            {
                attempts++;

                var bevelReadyShapes = new List<DataModelShape>();
                var booleanReadyShapes = new List<DataModelShape>();
                var invalidShapes = new List<DataModelShape>();

                foreach (var tempShape in pending)
                {
                    if (!IsRuntimeGeneratedShape(tempShape))
                    {
                        DebugLogUtils.LogErrorRelease(string.Format("SketchShapeCanvas - GenerateRuntimeShapes: shape {0} has no createdByShapes, dropping", tempShape?.modelBase?.shapeID));
                        invalidShapes.Add(tempShape);
                    }
                    else if (IsBevelGeneratedShape(tempShape))
                    {
                        bevelReadyShapes.Add(tempShape);
                    }
                    else if (IsBooleanGeneratedShape(tempShape))
                    {
                        booleanReadyShapes.Add(tempShape);
                    }
                    else
                    {
                        DebugLogUtils.LogErrorRelease(string.Format("SketchShapeCanvas - GenerateRuntimeShapes: unsupported generated shape {0}, dropping", tempShape.modelBase.shapeID));
                        invalidShapes.Add(tempShape);
                    }
                }

                foreach (var tempInvalidShape in invalidShapes)
                {
                    pending.Remove(tempInvalidShape);
                }

                var readyBevelCandidates = bevelReadyShapes.Where(tempShape => !attemptedShapeIds.Contains(tempShape.modelBase.shapeID) && GetActualParentIds(tempShape).All(tempParentId => ShapesDict.ContainsKey(tempParentId) || (forUndo && IsResolvableLeafInHistory(tempParentId)))).ToList();

                var readyBooleanCandidates = booleanReadyShapes.Where(tempShape => !attemptedShapeIds.Contains(tempShape.modelBase.shapeID) && GetActualParentIds(tempShape).All(tempParentId => ShapesDict.ContainsKey(tempParentId) || (forUndo && IsResolvableLeafInHistory(tempParentId)))).ToList();

                if (readyBevelCandidates.Count == 0 && readyBooleanCandidates.Count == 0)
                {
                    DebugLogUtils.LogErrorRelease(string.Format("SketchShapeCanvas - GenerateRuntimeShapes: unable to generate {0} shapes after one attempt or due to unresolved dependencies: {1}", pending.Count, string.Join(",", pending.Select(tempShape => tempShape.modelBase.shapeID))));
                    break;
                }

                foreach (var tempShape in readyBevelCandidates)
                {
                    attemptedShapeIds.Add(tempShape.modelBase.shapeID);
                    pending.Remove(tempShape);
                }

                foreach (var tempShape in readyBooleanCandidates)
                {
                    attemptedShapeIds.Add(tempShape.modelBase.shapeID);
                    pending.Remove(tempShape);
                }

                if (readyBevelCandidates.Count > 0)
                {
                    var tempBevelHandle = Timing.RunCoroutine(SketchCanvasBevelHelper.RegenerateAndMatchingBevelResults(this,
                                                                                                                        readyBevelCandidates,
                                                                                                                        parentObject,
                                                                                                                        forUndo,
                                                                                                                        (tempBevelFailedShapes) =>
                                                                                                                        {
                                                                                                                            AddRuntimeGenerationCandidates(pending, tempBevelFailedShapes, false);
                                                                                                                        }));

                    while (tempBevelHandle.IsRunning)
                    {
                        yield return null;
                    }
                }

                if (readyBooleanCandidates.Count > 0)
                {
                    var tempSplitCandidatesResult = CanvasBooleanHelper.GenerateBooleanShapes_SplitBooleanCandidates(readyBooleanCandidates, editCanvasSaveInfo, ShapesDict);
                    var tempMCutBooleanCandidates = tempSplitCandidatesResult.booleanShapesToErase;
                    var tempInvalidBooleanCandidates = tempSplitCandidatesResult.booleanShapesRemaining;
                    int tempMismatchedBooleanCountStep = tempInvalidBooleanCandidates == null ? 0 : tempInvalidBooleanCandidates.Count;

                    var tempBooleanHandle = Timing.RunCoroutine(SketchCanvasBooleanHelper.RegenerateAndMatchingBooleanResults_MCut(this,
                                                                                                                                 tempMCutBooleanCandidates, 
                                                                                                                                 parentObject, 
                                                                                                                                 0.01f, 
                                                                                                                                 forUndo, 
                                                                                                                                 ModifierType.Flat, 
                                                                                                                                 (tempBooleanFailedShapes) =>
                                                                       {
                                                                           AddRuntimeGenerationCandidates(pending, tempBooleanFailedShapes, false);
                                                                       }));

                    while (tempBooleanHandle.IsRunning)
                    {
                        yield return null;
                    }
                }

                // Add nested ancestors that are still missing from ShapesDict after this pass.
                ExpandPendingWithNestedAncestors(pending);
            }

            if (pending.Count > 0)
            {
                DebugLogUtils.LogErrorRelease("SketchShapeCanvas - GenerateRuntimeShapes: unresolved generated shapes: " + string.Join(",", pending.Select(tempShape => tempShape.modelBase.shapeID)));
                AddRuntimeGenerationCandidates(_shapesToGenerateByRuntime, pending, false);
            }
        }

        private IEnumerator GenerateRuntimeShapes_HistoryOnly(GameObject parentObject, bool forUndo = false)
        {
            if (undoStates == null || undoStates.Count == 0)
            {
                yield break;
            }

            var pending = new List<DataModelShape>();

            for (int tempStateIndex = 0; tempStateIndex < undoStates.Count; tempStateIndex++)
            {
                var tempState = undoStates[tempStateIndex];

                if (tempState == null ||
                    (tempState.actionType != UndoRedoType.BevelsChange && tempState.actionType != UndoRedoType.BooleanChange) ||
                    tempState.shapeStatesList == null ||
                    tempState.shapeStatesList.Count == 0)
                {
                    continue;
                }

                foreach (var tempUndoStateData in tempState.shapeStatesList)
                {
                    if (tempUndoStateData == null)
                    {
                        continue;
                    }

                    var tempUndoStateShape = tempUndoStateData.ExtractBufferToDataModelShape();
                    if (tempUndoStateShape != null &&
                        tempUndoStateShape.modelBase.createdByShapes != null &&
                        tempUndoStateShape.modelBase.createdByShapes.Count != 0 &&
                        MeshManager.Instance.GetMeshData(tempUndoStateShape.modelBase.meshUID) == null)
                    {
                        pending.Add(tempUndoStateShape);
                    }
                }

                int maxAttempts = pending.Count + 2;
                int attempts = 0;

                while (pending.Count > 0 && attempts < maxAttempts)
                {
                    attempts++;

                    var bevelReadyShapes = new List<DataModelShape>();
                    var booleanReadyShapes = new List<DataModelShape>();
                    var invalidShapes = new List<DataModelShape>();

                    foreach (var tempShape in pending)
                    {
                        var tempParentIds = tempShape.modelBase.createdByShapes;

                        if (tempParentIds == null || tempParentIds.Count == 0)
                        {
                            DebugLogUtils.LogErrorRelease(string.Format("SketchShapeCanvas - GenerateRuntimeShapes: shape {0} has no createdByShapes, dropping", tempShape.modelBase.shapeID));
                            invalidShapes.Add(tempShape);
                        }
                        else if (tempParentIds.Count == 1)
                        {
                            bevelReadyShapes.Add(tempShape);
                        }
                        else
                        {
                            booleanReadyShapes.Add(tempShape);
                        }
                    }

                    foreach (var tempInvalidShape in invalidShapes)
                    {
                        pending.Remove(tempInvalidShape);
                    }

                    var readyBevelCandidates = bevelReadyShapes.Where(tempShape => GetActualParentIds(tempShape).All(tempParentId => ShapesDict.ContainsKey(tempParentId) || (forUndo && IsResolvableLeafInHistory(tempParentId)))).ToList();

                    var readyBooleanCandidates = booleanReadyShapes.Where(tempShape => GetActualParentIds(tempShape).All(tempParentId => ShapesDict.ContainsKey(tempParentId) || (forUndo && IsResolvableLeafInHistory(tempParentId)))).ToList();

                    if (readyBevelCandidates.Count == 0 && readyBooleanCandidates.Count == 0)
                    {
                        DebugLogUtils.LogErrorRelease(string.Format("SketchShapeCanvas - GenerateRuntimeShapes: stuck with {0} unresolvable shapes: {1}", pending.Count, string.Join(",", pending.Select(tempShape => tempShape.modelBase.shapeID))));
                        break;
                    }

                    foreach (var tempShape in readyBevelCandidates)
                    {
                        pending.Remove(tempShape);
                    }

                    foreach (var tempShape in readyBooleanCandidates)
                    {
                        pending.Remove(tempShape);
                    }

                    if (readyBevelCandidates.Count > 0)
                    {
                        var tempBevelHandle = Timing.RunCoroutine(SketchCanvasBevelHelper.RegenerateAndMatchingBevelResults(this,
                                                                                                                            readyBevelCandidates,
                                                                                                                            parentObject,
                                                                                                                            forUndo,
                                                                                                                            (tempBevelFailedShapes) =>
                                                                                                                            {
                                                                                                                                pending.AddRange(tempBevelFailedShapes);
                                                                                                                            }));

                        while (tempBevelHandle.IsRunning)
                        {
                            yield return null;
                        }
                    }

                    if (readyBooleanCandidates.Count > 0)
                    {
                        var tempSplitCandidatesResult = CanvasBooleanHelper.GenerateBooleanShapes_SplitBooleanCandidates(readyBooleanCandidates, editCanvasSaveInfo, ShapesDict);

                        var tempBooleanHandle = Timing.RunCoroutine(SketchCanvasBooleanHelper.RegenerateAndMatchingBooleanResults_MCut(this,
                                                                                                                                     tempSplitCandidatesResult.booleanShapesToErase,
                                                                                                                                     parentObject,
                                                                                                                                     0.01f,
                                                                                                                                     forUndo,
                                                                                                                                     ModifierType.Flat,
                                                                                                                                     (tempBooleanFailedShapes) =>
                                                                                                                                     {
                                                                                                                                         pending.AddRange(tempBooleanFailedShapes);
                                                                                                                                     }));

                        while (tempBooleanHandle.IsRunning)
                        {
                            yield return null;
                        }
                    }
                }
            }
        }

        private IEnumerator ReconcileFinalStateShapes(GameObject parentObject, DesignInfo designToLoad, bool createCollision)
        {
            if (designToLoad == null || designToLoad.shapeList == null)
            {
                yield break;
            }

            // Boolean and bevel children can reveal missing ancestors only after an earlier pass reconstructs those ancestors.
            for (int tempPass = 0; tempPass < 4; tempPass++)
            {
                bool tempHasRuntimeCandidates = false;
                var tempAvailableMeshShapes = new List<DataModelShape>();

                foreach (DataModelShape tempShape in designToLoad.shapeList)
                {
                    if (tempShape == null || tempShape.modelBase == null || ShapesDict.ContainsKey(tempShape.modelBase.shapeID))
                    {
                        continue;
                    }

                    if (MeshManager.Instance.GetMeshData(tempShape.modelBase.meshUID) != null)
                    {
                        tempAvailableMeshShapes.Add(tempShape);
                        continue;
                    }

                    if (IsRuntimeGeneratedShape(tempShape))
                    {
                        AddRuntimeGenerationCandidate(_shapesToGenerateByRuntime, tempShape, true);
                        tempHasRuntimeCandidates = true;
                        continue;
                    }

                    DebugLogUtils.LogErrorRelease(string.Format("SketchShapeCanvas - ReconcileFinalStateShapes: final shape {0} has missing mesh {1}", tempShape.modelBase.shapeID, tempShape.modelBase.meshUID));
                }

                if (tempHasRuntimeCandidates)
                {
                    var tempShapeIdsBeforeGeneration = new HashSet<int>(ShapesDict.Keys);
                    yield return StartCoroutine(GenerateRuntimeShapes(parentObject, true));

                    if (ShapesDict.Keys.Any(tempShapeId => !tempShapeIdsBeforeGeneration.Contains(tempShapeId)))
                    {
                        continue;
                    }

                    DebugLogUtils.LogErrorRelease("SketchShapeCanvas - ReconcileFinalStateShapes: runtime generation made no progress, stopping retries");
                }
                else
                {
                    AddFinalStateShapesWithAvailableMeshes(parentObject, tempAvailableMeshShapes, createCollision);
                }

                break;
            }

            AddFinalStateShapesWithAvailableMeshes(parentObject, designToLoad.shapeList, createCollision);
            ApplyFinalStateToSceneShapes(designToLoad, createCollision);
            RemoveNonFinalStateSceneShapes(designToLoad);

            yield return null;
        }

        private void AddFinalStateShapesWithAvailableMeshes(GameObject parentObject, IEnumerable<DataModelShape> finalDataShapes, bool createCollision)
        {
            if (finalDataShapes == null)
            {
                return;
            }

            foreach (DataModelShape tempShape in finalDataShapes)
            {
                if (tempShape == null || tempShape.modelBase == null || ShapesDict.ContainsKey(tempShape.modelBase.shapeID))
                {
                    continue;
                }

                if (MeshManager.Instance.GetMeshData(tempShape.modelBase.meshUID) == null)
                {
                    continue;
                }

                AddShapeWithDataShape(tempShape, parentObject, true, createCollision);
            }
        }

        private void ApplyFinalStateToSceneShapes(DesignInfo designToLoad, bool createCollision)
        {
            foreach (DataModelShape tempShape in designToLoad.shapeList)
            {
                if (tempShape == null || tempShape.modelBase == null)
                {
                    continue;
                }

                if (!ShapesDict.TryGetValue(tempShape.modelBase.shapeID, out GameObject tempShapeGameObject) ||
                    tempShapeGameObject == null)
                {
                    DebugLogUtils.LogErrorRelease(string.Format("SketchShapeCanvas - ApplyFinalStateToSceneShapes: final shape {0} is missing from scene", tempShape.modelBase.shapeID));
                    continue;
                }

                ViewShape tempViewShape = tempShapeGameObject.GetComponent<ViewShape>();
                if (tempViewShape == null)
                {
                    DebugLogUtils.LogErrorRelease(string.Format("SketchShapeCanvas - ApplyFinalStateToSceneShapes: shape {0} has no ViewShape", tempShape.modelBase.shapeID));
                    continue;
                }

                if (MeshManager.Instance.GetMeshData(tempShape.modelBase.meshUID) != null)
                {
                    tempViewShape.SetupView(tempShape, 0, false, false, false, createCollision);
                }
                else
                {
                    tempViewShape.dataModelShape = tempShape;
                }

                tempViewShape.EvaluateShape();
            }
        }

        private void RemoveNonFinalStateSceneShapes(DesignInfo designToLoad)
        {
            var tempFinalStateShapeIds = new HashSet<int>(
                designToLoad.shapeList
                    .Where(tempShape => tempShape != null && tempShape.modelBase != null)
                    .Select(tempShape => tempShape.modelBase.shapeID));

            foreach (int tempShapeId in ShapesDict.Keys.ToList())
            {
                if (tempFinalStateShapeIds.Contains(tempShapeId))
                {
                    continue;
                }

                if (ShapesDict.TryGetValue(tempShapeId, out GameObject tempShapeGameObject))
                {
                    RemoveShape(tempShapeGameObject, false);
                }
            }
        }

        private static int GetMaxShapeIDFromLoadedDesign(DesignInfo designToLoad, IEnumerable<DataModelShape> loadedDataShapes)
        {
            int tempMaxShapeID = 0;

            void IncludeShapeID(int shapeID)
            {
                if (shapeID > tempMaxShapeID)
                {
                    tempMaxShapeID = shapeID;
                }
            }

            if (loadedDataShapes != null)
            {
                foreach (DataModelShape tempShape in loadedDataShapes)
                {
                    if (tempShape?.modelBase != null)
                    {
                        IncludeShapeID(tempShape.modelBase.shapeID);
                    }
                }
            }

            if (designToLoad?.shapeList != null)
            {
                foreach (DataModelShape tempShape in designToLoad.shapeList)
                {
                    if (tempShape?.modelBase != null)
                    {
                        IncludeShapeID(tempShape.modelBase.shapeID);
                    }
                }
            }

            if (designToLoad?.undoList != null)
            {
                foreach (DataModelUndoHistory tempUndoHistory in designToLoad.undoList)
                {
                    if (tempUndoHistory == null)
                    {
                        continue;
                    }

                    if (tempUndoHistory.relatedShapeIDs != null)
                    {
                        foreach (int tempShapeId in tempUndoHistory.relatedShapeIDs)
                        {
                            IncludeShapeID(tempShapeId);
                        }
                    }

                    if (tempUndoHistory.serializedShapes != null)
                    {
                        foreach (DataModelUndoRedoState tempUndoState in tempUndoHistory.serializedShapes)
                        {
                            IncludeShapeID(tempUndoState.shapeID);
                        }
                    }
                }
            }

            return tempMaxShapeID;
        }
        private void AddRuntimeGenerationCandidates(List<DataModelShape> targetCandidates, IEnumerable<DataModelShape> candidates, bool replaceExisting)
        {
            if (candidates == null)
            {
                return;
            }

            foreach (var tempCandidate in candidates)
            {
                AddRuntimeGenerationCandidate(targetCandidates, tempCandidate, replaceExisting);
            }
        }

        private void AddRuntimeGenerationCandidate(List<DataModelShape> targetCandidates, DataModelShape candidate, bool replaceExisting)
        {
            if (targetCandidates == null)
            {
                return;
            }

            if (!IsRuntimeGeneratedShape(candidate))
            {
                return;
            }

            if (ShapesDict.ContainsKey(candidate.modelBase.shapeID))
            {
                return;
            }

            int tempCandidateIndex = targetCandidates.FindIndex(tempShape => tempShape != null && tempShape.modelBase != null && tempShape.modelBase.shapeID == candidate.modelBase.shapeID);

            if (tempCandidateIndex >= 0)
            {
                if (replaceExisting)
                {
                    targetCandidates[tempCandidateIndex] = candidate;
                }

                return;
            }

            targetCandidates.Add(candidate);
        }

        private static bool IsRuntimeGeneratedShape(DataModelShape tempShape)
        {
            return tempShape != null && tempShape.modelBase != null && tempShape.modelBase.createdByShapes != null && tempShape.modelBase.createdByShapes.Count > 0;
        }

        private static bool IsBevelGeneratedShape(DataModelShape tempShape)
        {
            if (!IsRuntimeGeneratedShape(tempShape))
            {
                return false;
            }

            if (tempShape.modelBase.createdByShapes.Count != 1)
            {
                return false;
            }

            return (tempShape.modelBase.modifiers != null && tempShape.modelBase.modifiers.Contains(ModifierType.Bevel)) || (tempShape.modelBase.bevelEdgeHandles != null && tempShape.modelBase.bevelEdgeHandles.Count > 0);
        }

        private static bool IsBooleanGeneratedShape(DataModelShape tempShape)
        {
            return IsRuntimeGeneratedShape(tempShape) && tempShape.modelBase.createdByShapes.Count > 1;
        }

        private static List<int> GetActualParentIds(DataModelShape tempShape)
        {
            var tempParentIds = tempShape.modelBase.createdByShapes;
            if (tempParentIds == null || tempParentIds.Count == 0)
            {
                return tempParentIds;
            }

            // Single-parent shapes (bevels) don't need filtering
            if (tempParentIds.Count == 1)
                return tempParentIds;

            // Only use topology-based filtering for boolean operations
            return tempShape.GetCreatedByShapesOnly(true);
        }

        private void ExpandPendingWithNestedAncestors(List<DataModelShape> pending)
        {
            if (pending == null || pending.Count == 0)
            {
                return;
            }

            if (editCanvasSaveInfo == null || editCanvasSaveInfo.undoList == null)
            {
                return;
            }

            var tempPendingIds = new HashSet<int>(pending.Select(tempShape => tempShape.modelBase.shapeID));

            for (int tempIndex = 0; tempIndex < pending.Count; tempIndex++)
            {
                var tempParentIds = GetActualParentIds(pending[tempIndex]);
                if (tempParentIds == null || tempParentIds.Count == 0)
                {
                    continue;
                }

                foreach (int tempParentId in tempParentIds)
                {
                    if (tempPendingIds.Contains(tempParentId))
                    {
                        continue;
                    }

                    if (ShapesDict.ContainsKey(tempParentId))
                    {
                        continue;
                    }

                    var tempParentShape = CyneRa.Common.CanvasRuntimeShapeHelper.FindDataModelShapeInHistory(tempParentId, editCanvasSaveInfo.undoList);
                    if (tempParentShape == null || MeshManager.Instance.GetMeshData(tempParentShape.modelBase.meshUID) != null)
                    {
                        continue;
                    }

                    var tempParentParents = tempParentShape.modelBase.createdByShapes;
                    if (tempParentParents == null || tempParentParents.Count == 0)
                    {
                        continue;
                    }

                    // Nested runtime-generated ancestors need their own generation attempt before descendants are processed.
                    pending.Add(tempParentShape);
                    tempPendingIds.Add(tempParentId);
                }
            }
        }

        private bool IsResolvableLeafInHistory(int shapeId)
        {
            if (editCanvasSaveInfo == null || editCanvasSaveInfo.undoList == null)
            {
                return false;
            }

            var tempHistoryShape = CyneRa.Common.CanvasRuntimeShapeHelper.FindDataModelShapeInHistory(shapeId, editCanvasSaveInfo.undoList);
            if (tempHistoryShape == null)
            {
                return false;
            }

            // Leaf/primitive shapes still referenced by history can exist at runtime even if not in ShapesDict anymore.
            return MeshManager.Instance.GetMeshData(tempHistoryShape.modelBase.meshUID) != null;
        }
    }

}
