/*
 * Manages one sketch design in the scene. It loads the design, either at once or after a server
 * preview reply, and tears down surfaces, solid objects and canvas history between loads. It
 * writes surfaces and shapes back into the design, and can roll back to, or re-upload, a copy
 * cached at load time. It keeps three serialized copies that have to be refreshed in step: the
 * last-synced bytes used for the dirty check, the initial design and shape bytes captured once
 * data is in memory, and a temporary snapshot used when rebuilding solids. Undo and redo lists
 * live on the shape canvas. This class appends to them, rewinds and replays them to rebuild
 * extruded solids after sketch edits, and records a single step for a successful boolean cut. A
 * failed cut is rolled back instead. Several query helpers report whether a sketch node is still
 * used by a solid shape, either directly, through intersection neighbours or through split maps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Cysharp.Threading.Tasks;
using DataModel;
using CyneRa.Actions;
using CyneRa.Common;
using CyneRa.Legacy;
using CyneRa.Utilities;
using MCut_Dotnet;
using MEC;
using Obvious.Soap;
using Sketch.Helper;
using Sketch.UI.Hierarchy;
using UnityEngine;
using Custom.PriorityEventService;
using Legacy = CyneRa.Legacy;

namespace Sketch.Core {
    /// <summary>
    /// Almost every member reads or changes the canvas assigned in the inspector: its ShapesDict,
    /// dataShapes, undoStates and redoStates. The component cannot work while that reference is
    /// unset.
    /// </summary>
    public class SketchDesignDataHandler : MonoBehaviour {
        [Header("Components")]
        [SerializeField] private Sketch.Components.SketchShapeCanvas _sketchShapeCanvas;

        /// <summary>
        /// Bytes of LoadedDesign as of the last SyncSerializedDesigndataWithLatest call.
        /// HasDesignDataModified compares a fresh serialization against this. It is null until a
        /// sync runs while a design is loaded.
        /// </summary>
        private byte[] _savedSerializedDesignData;
        /// <summary>
        /// Full design bytes taken by CacheInitialDesignData once the design data is in memory.
        /// ResetDesignDataWithCachedCopy restores from it, and SaveOriginalDataToLocalAndServer
        /// writes it to disk.
        /// </summary>
        private byte[] _initialSerializedDesignData;
        /// <summary>
        /// Shape-only bytes captured together with the initial design. It stays null when the
        /// design was not data-loaded at capture time, and that suppresses the server upload in
        /// SaveOriginalDataToLocalAndServer.
        /// </summary>
        private byte[] _initialShapeData;
        /// <summary>
        /// Written by CaptureRebuildDesignSnapshot and read only by
        /// RestoreRebuildDesignSnapshotAsync. A restore fails and logs while it is null.
        /// </summary>
        private byte[] _tempSketchRewindDesignDataSnapshot;
        /// <summary>
        /// Wraps the caller's load callback so that it can still be invoked when completion happens
        /// later, inside the preview reply listener. CleanUpAllDataAndSpawns nulls it.
        /// </summary>
        private Action<bool> _cachedOnLoadingCompleteAction;
        /// <summary>
        /// Kept so that PerformBoolean can stop a cut that is still running before it starts
        /// another one.
        /// </summary>
        private Coroutine _prepareAndPerformBooleanCoroutine;

        /// <summary>
        /// DesignNotLoad after every cleanup; UpdateLoadedDesignIntersectionIdStatus sets it to
        /// Legacy or Normal by scanning shape node ids.
        /// </summary>
        public IntersectionIdType IntersectionIdStatus { get; private set; }
        public Legacy.DesignInfo LoadedDesign { get; private set; }
        public Sketch.Components.SketchShapeCanvas SketchShapeCanvas { get => _sketchShapeCanvas; }
        /// <summary>
        /// Stays null until InitAndResetStereoShapeRotationParent creates it.
        /// </summary>
        public GameObject StereoShapeRotationRoot { get; private set; }

        /// <summary>
        /// Serializes the whole design on every read, so each check costs a full serialization. It
        /// is false when nothing is loaded. It is true when no sync has happened yet but the design
        /// serializes to something; otherwise it compares the bytes.
        /// </summary>
        public bool HasDesignDataModified {
            get {
                if (LoadedDesign == null)
                    return false;

                byte[] serializedDataUpToDate = LoadedDesign.Serialize();
                if (_savedSerializedDesignData == null && serializedDataUpToDate != null)
                    return true;

                bool dataNotEqual = !SerializableHelper.ByteArraysEqual(serializedDataUpToDate, _savedSerializedDesignData, true);
                return dataNotEqual;
            }
        }

        /// <summary>
        /// Returns false only for a null design requested in preview mode. Every other path returns
        /// true at once, even when the data must still come from the server, so the real outcome
        /// arrives through onLoadingComplete. A null design outside preview becomes a new blank
        /// sketch.
        /// </summary>
        public bool LoadDesign(Legacy.DesignInfo targetDesignToLoad, bool isPreview, bool fastLoad = false, Action<bool> onLoadingComplete = null) {
            if (targetDesignToLoad == null && isPreview) {
                Debug.LogError("Sketch modular: loading empty sketch design in preview mode...");
                return false;
            }

            // The cleanup nulls LoadedDesign and the cached callback, so it has to run before both
            // are assigned below.
            CleanUpAllDataAndSpawns();

            _sketchShapeCanvas.PrepareToLoadDesign(null);
            _sketchShapeCanvas.IsFastLoading = fastLoad;
            // Besides clearing canvas shapes and their game objects, this also empties the undo
            // and redo lists, so a newly loaded design starts with no history.
            ClearShapeCanvas(ref targetDesignToLoad, false, true);

            LoadedDesign = targetDesignToLoad;
            // The caller's callback runs first. Saved shape visibility is applied only after a
            // successful load, once the canvas has spawned its shapes.
            _cachedOnLoadingCompleteAction = success => {
                onLoadingComplete?.Invoke(success);
                if (success) {
                    ApplyPersistedShapeVisibility();
                }
            };

            // Blank-design branch: the author fields come from the social manager's current user,
            // neverSaved is true, and isDataLoaded is true, so no server request is made.
            if (LoadedDesign == null) {
                LoadedDesign = new Legacy.DesignInfo();
                LoadedDesign.title = "Untitled Sketch";
                LoadedDesign.designType = Legacy.EnuDesignType.Sketch;
                LoadedDesign.appVersion = Legacy.SocialManager.Instance.appVersion;
                LoadedDesign.creationDate = DateTime.Now;
                LoadedDesign.hotScore = DateTime.Now;
                LoadedDesign.authorID = Legacy.SocialManager.Instance.m_nUserID;
                LoadedDesign.authorName = Legacy.SocialManager.Instance.m_sUsername;
                LoadedDesign.authorPictureUrl = Legacy.SocialManager.Instance.m_sUserPictureUrl;
                LoadedDesign.lastChange = DateTime.Now.Ticks;
                LoadedDesign.globalUID = Legacy.SocialManager.Instance.GenerateGUID();
                LoadedDesign.neverSaved = true;
                LoadedDesign.isShared = false;
                LoadedDesign.isDataLoaded = true;

                // Syncing and then caching right after creation makes HasDesignDataModified false
                // and makes the initial copy equal the blank design, until the user edits.
                SyncSerializedDesigndataWithLatest();
                CacheInitialDesignData();
                _sketchShapeCanvas.ValidateAndFillCanvas(LoadedDesign, _cachedOnLoadingCompleteAction);
            } else {
                // A sketch that claims its data is loaded but has no surface meshes is treated as
                // not loaded, so it is fetched again from the server below.
                if (LoadedDesign.isDataLoaded && LoadedDesign.designType == Legacy.EnuDesignType.Sketch) {
                    if (LoadedDesign.SketchSurfaceMeshes == null || LoadedDesign.SketchSurfaceMeshes.Count == 0) {
                        LoadedDesign.isDataLoaded = false;
                    }
                }

                if (LoadedDesign.isDataLoaded) {
                    // The timestamp is bumped before the sync, so both the saved and the initial
                    // copies already include it and the dirty check does not fire on it.
                    LoadedDesign.lastChange = DateTime.Now.Ticks;
                    SyncSerializedDesigndataWithLatest();
                    CacheInitialDesignData();

                    _sketchShapeCanvas.ValidateAndFillCanvas(LoadedDesign, _cachedOnLoadingCompleteAction);
                } else {
                    // Marks the design as awaiting a server reply. The listener clears this flag
                    // only on failure.
                    LoadedDesign.waitingForResponse = true;

                    // Connect to server to receive the representation and then the data
                    Legacy.HandleSocialEvents.OnPreviewDesignReplied -= OnPreviewDesignListener;
                    // Together with the removal just above, this keeps exactly one subscription
                    // even if LoadDesign is called again before a reply arrives.
                    Legacy.HandleSocialEvents.OnPreviewDesignReplied += OnPreviewDesignListener;
                    // The reply comes back through OnPreviewDesignListener, which completes or
                    // fails the load started here.
                    StartCoroutine(Legacy.SocialManager.Instance.PreviewDesign(LoadedDesign.globalUID, DateTime.MaxValue, Legacy.HandleSocialEvents.Instance.gameObject));
                }
            }

            return true;
        }

        /// <summary>
        /// Replies for other design ids are ignored, and the handler stays subscribed for them. A
        /// matching reply unsubscribes. On success it snapshots LoadedDesign as it stands at that
        /// moment and fills the canvas, which in turn invokes the cached callback.
        /// </summary>
        private void OnPreviewDesignListener(string designId, bool success) {
            if (LoadedDesign != null) {
                if (LoadedDesign.globalUID == designId) {
                    Legacy.HandleSocialEvents.OnPreviewDesignReplied -= OnPreviewDesignListener;
                    if (success) {
                        SyncSerializedDesigndataWithLatest();
                        CacheInitialDesignData();
                        _sketchShapeCanvas.ValidateAndFillCanvas(LoadedDesign, _cachedOnLoadingCompleteAction);
                    } else {
                        // Failure path: clears the waiting flag and reports false to the caller,
                        // so visibility is not applied. It then asks for the sub-module to be
                        // disposed with saving disabled, and the post-process step hides the
                        // loading popup.
                        LoadedDesign.waitingForResponse = false;
                        _cachedOnLoadingCompleteAction?.Invoke(false);

                        //Show a generic error and do not save
                        var advanceConfig = new AdvanceModuleConfig {
                            allowSave = false,
                            postProcessAction = tempData => {
                                Custom.Tool.PopupGenerator.HidePopup("LoadingIconPopup");
                            }
                        };
                        var subModuleConfig = new SubModuleConfigs("AdvanceModuleLoader", advanceConfig);
                        ME_EventService.TriggerEvent("ME_OnDisposingSubmodule", new CustomEventData(subModuleConfig));
                    }


                }
            } else {
                // No design is loaded any more, for example because a cleanup ran while the
                // request was pending, so the stale handler is dropped.
                Legacy.HandleSocialEvents.OnPreviewDesignReplied -= OnPreviewDesignListener;
            }
        }

        /// <summary>
        /// Resets the scene and the data to an unloaded state. Every surface is cleared, and
        /// surfaces other than default planes are also removed and destroyed. Solid and polygon
        /// objects are destroyed and the graph, record and hash singletons are reset. Finally the
        /// status, the cached callback and LoadedDesign are cleared.
        /// </summary>
        public void CleanUpAllDataAndSpawns() {
            if (DrawingManager.LoadedSurfaces != null && DrawingManager.LoadedSurfaces.Count > 0) {
                // Iterates a copy of the keys, because removing entries from the dictionary while
                // enumerating it directly would throw.
                foreach (var surfaceUID in new List<string>(DrawingManager.LoadedSurfaces.Keys)) {
                    var planeSurface = DrawingManager.LoadedSurfaces[surfaceUID];
                    if (planeSurface != null) {
                        planeSurface.ClearAndReset();
                    }

                    // Default planes are reset but kept, so they remain registered in
                    // LoadedSurfaces for the next design.
                    if (planeSurface != null && !planeSurface.IsDefaultPlane) {
                        DrawingManager.LoadedSurfaces.Remove(surfaceUID);
                        Destroy(planeSurface.gameObject);
                    }
                }
            }

            CleanUpSolidObjects();
            CleanUpPolygonShapes();

            GraphDimensionManager.Instance.ClearAndReset();
            GraphNodeConstraintManager.Instance.ClearAndReset();
            SketchRecordsManager.Instance.ClearAndReset();
            GraphHashHelper.ResetHelper();

            IntersectionIdStatus = IntersectionIdType.DesignNotLoad;
            // With LoadedDesign null, a preview reply that arrives after this point only
            // unsubscribes its handler.
            _cachedOnLoadingCompleteAction = null;
            LoadedDesign = null;
        }

        /// <summary>
        /// Destroys solid objects and clears canvas shapes together with the undo and redo lists.
        /// Surfaces and LoadedDesign are left untouched.
        /// </summary>
        public void CleanUpSolidShapes() {
            Legacy.DesignInfo tempDesignData = null;
            CleanUpSolidObjects();
            ClearShapeCanvas(ref tempDesignData, false, true);
        }

        /// <summary>
        /// Returns true both when there is nothing to rebuild (no ids, or no matching extrude
        /// record, each logged) and when replay ends, even if a redo step failed. It returns false
        /// only when rewinding fails; in that case the snapshot from CaptureRebuildDesignSnapshot
        /// is restored, so that capture must have happened first.
        /// </summary>
        public async UniTask<bool> RebuildSolidShapesAfterSketchDataChangedAsync(HashSet<int> referencedShapeIds) {
            if (referencedShapeIds == null || referencedShapeIds.Count == 0) {
                DebugLogUtils.LogErrorRelease("RebuildSolidShapesAfterSketchDataChanged: no referenced shape ids provided.");
                return true;
            }

            // The earliest NewExtrudedShape record that touches any of the ids. Everything from
            // that record onward is undone and then replayed against the changed sketch data.
            var targetUndoIndex = FindAffectedExtrudeCreationUndoIndex(referencedShapeIds);
            if (targetUndoIndex < 0) {
                DebugLogUtils.LogErrorRelease($"RebuildSolidShapesAfterSketchDataChanged: unable to find affected extrude creation record for shape ids {string.Join(",", referencedShapeIds)}.");
                return true;
            }

            // A rewind that stops partway leaves the canvas in a mixed state, so the whole design
            // is reloaded from the snapshot.
            if (!RewindUndoRecordsToIndex(targetUndoIndex)) {
                await RestoreRebuildDesignSnapshotAsync();
                return false;
            }

            // The replay result is not used. A replay that stops early keeps the steps that did
            // succeed.
            await RedoRebuildRecordsUntilFailureAsync();
            return true;
        }

        /// <summary>
        /// Walks the history from newest to oldest and overwrites the index at each matching
        /// extrude, so the value left is the lowest index. Example with ids {5}: records 0 extrude
        /// shape 3, 1 extrude shape 5, 2 boolean using 5, 3 move 5. Indices 3 and 2 are related,
        /// index 1 sets the result to 1, and index 0 is unrelated, so it returns 1. It returns -1
        /// when no extrude matches.
        /// </summary>
        private int FindAffectedExtrudeCreationUndoIndex(HashSet<int> referencedShapeIds) {
            var latestAffectedExtrudeCreationIndex = -1;
            var hasRelatedHistory = false;

            for (var i = _sketchShapeCanvas.undoStates.Count - 1; i >= 0; i--) {
                var state = _sketchShapeCanvas.undoStates[i];
                if (!DesignEditorStateReferencesAnyShape(state, referencedShapeIds)) {
                    continue;
                }

                hasRelatedHistory = true;
                if (state.actionType == UndoRedoType.NewExtrudedShape) {
                    latestAffectedExtrudeCreationIndex = i;
                }
            }

            if (latestAffectedExtrudeCreationIndex >= 0) {
                return latestAffectedExtrudeCreationIndex;
            }

            // Related edits exist but none of them created an extrusion, so a rewind point cannot
            // be chosen and the rebuild is refused.
            if (hasRelatedHistory) {
                DebugLogUtils.LogErrorRelease(
                    $"RebuildSolidShapesAfterSketchDataChanged: affected shape ids {string.Join(",", referencedShapeIds)} had related history, but no NewExtrudedShape record; strict rebuild aborted to avoid replaying against stale extrusion geometry."
                );
            }

            return -1;
        }

        /// <summary>
        /// A record matches when any of its shape states has one of the ids, or when its related-id
        /// list contains one. A null record or an empty id set never matches.
        /// </summary>
        private static bool DesignEditorStateReferencesAnyShape(DesignEditorState targetState, HashSet<int> referencedShapeIds) {
            if (targetState == null || referencedShapeIds == null || referencedShapeIds.Count == 0) {
                return false;
            }

            if (targetState.shapeStatesList != null) {
                foreach (var shapeState in targetState.shapeStatesList) {
                    if (shapeState != null && referencedShapeIds.Contains(shapeState.shapeID)) {
                        return true;
                    }
                }
            }

            if (targetState.relatedShapeIDList != null) {
                foreach (var relatedShapeId in targetState.relatedShapeIDList) {
                    if (referencedShapeIds.Contains(relatedShapeId)) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Undoes the newest record until the list length equals the target, so the record at the
        /// target index is undone too. Example: 4 records and target 1 give three undos, which
        /// leave only record 0. A step counts as done only if the undo list shrank and the redo
        /// list grew; otherwise the loop stops, partly rewound.
        /// </summary>
        private bool RewindUndoRecordsToIndex(int targetUndoIndex) {
            while (_sketchShapeCanvas.undoStates.Count > targetUndoIndex) {
                var stateToUndo = _sketchShapeCanvas.undoStates[_sketchShapeCanvas.undoStates.Count - 1];
                var undoCountBefore = _sketchShapeCanvas.undoStates.Count;
                var redoCountBefore = _sketchShapeCanvas.redoStates.Count;
                _sketchShapeCanvas.Undo(stateToUndo, false, true);

                if (_sketchShapeCanvas.undoStates.Count >= undoCountBefore || _sketchShapeCanvas.redoStates.Count <= redoCountBefore) {
                    DebugLogUtils.LogErrorRelease($"RebuildSolidShapesAfterSketchDataChanged: failed to rewind step {stateToUndo?.actionType}.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Replays the top redo record until none remain. The loop removes nothing itself on
        /// success, so it ends only when the canvas drops replayed entries from redoStates, or when
        /// a step fails.
        /// </summary>
        private async UniTask<bool> RedoRebuildRecordsUntilFailureAsync() {
            while (_sketchShapeCanvas.redoStates.Count > 0) {
                var tempRedoStep = _sketchShapeCanvas.redoStates[_sketchShapeCanvas.redoStates.Count - 1];
                // Ids present before this step, so that shapes spawned by a step that then fails
                // can be told apart from shapes that were already there.
                var tempShapeIdsBeforeRedo = new HashSet<int>(_sketchShapeCanvas.ShapesDict.Keys);
                var tempNewGameObject = await _sketchShapeCanvas.RedoRebuildingGeneratedShapesAsync(tempRedoStep, false, true);
                if (tempNewGameObject == null) {
                    DebugLogUtils.LogErrorRelease($"RebuildSolidShapesAfterSketchDataChanged: failed to redo step {tempRedoStep?.actionType}; clearing remaining invalid redo steps.");
                    RemoveShapesAddedAfterFailedRedo(tempShapeIdsBeforeRedo);
                    // The remaining redo records were made against geometry that no longer exists,
                    // so they are discarded rather than left for the user to redo.
                    _sketchShapeCanvas.redoStates.Clear();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes every canvas shape whose id was not in the given set, then prunes matching
        /// entries from dataShapes. A null set leaves the canvas as it is.
        /// </summary>
        private void RemoveShapesAddedAfterFailedRedo(HashSet<int> shapeIdsBeforeRedo) {
            if (shapeIdsBeforeRedo == null) {
                return;
            }

            var tempAddedShapeIds = _sketchShapeCanvas.ShapesDict.Keys.Where(tempShapeId => !shapeIdsBeforeRedo.Contains(tempShapeId)).ToList();
            foreach (var tempShapeId in tempAddedShapeIds) {
                if (_sketchShapeCanvas.ShapesDict.TryGetValue(tempShapeId, out var tempShapeGameObject)) {
                    _sketchShapeCanvas.RemoveShape(tempShapeGameObject, false);
                }
            }

            // An entry is pruned only if its id is new and is also gone from ShapesDict, so data
            // entries stay consistent with whatever RemoveShape actually removed.
            _sketchShapeCanvas.dataShapes.RemoveAll(tempShape => {
                return tempShape?.modelBase != null && !shapeIdsBeforeRedo.Contains(tempShape.modelBase.shapeID) && !_sketchShapeCanvas.ShapesDict.ContainsKey(tempShape.modelBase.shapeID);
            });
        }

        /// <summary>
        /// Runs a full save first so that surface meshes, shapes and the serialized history are
        /// written into LoadedDesign before it is serialized. Surface meshes are therefore also
        /// saved to disk as a side effect.
        /// </summary>
        public void CaptureRebuildDesignSnapshot() {
            if (LoadedDesign == null) {
                Debug.LogError($"[{nameof(SketchDesignDataHandler)}]: unable to capture empty design snapshot...");
                return;
            }

            SaveSketchDesign();
            _tempSketchRewindDesignDataSnapshot = LoadedDesign.Serialize();
        }

        /// <summary>
        /// Deserializes the snapshot into the existing LoadedDesign object, marks it loaded, and
        /// destroys the solids, which also clears the undo and redo lists. It then respawns only
        /// the data shapes and leaves surfaces untouched. It returns false for a missing snapshot,
        /// a failed deserialize or any exception.
        /// </summary>
        private async UniTask<bool> RestoreRebuildDesignSnapshotAsync() {
            if (LoadedDesign == null || _tempSketchRewindDesignDataSnapshot == null) {
                DebugLogUtils.LogErrorRelease($"[{nameof(SketchDesignDataHandler)}]: unable to restore rebuild snapshot.");
                return false;
            }

            try {
                if (!LoadedDesign.Deserialize(_tempSketchRewindDesignDataSnapshot)) {
                    DebugLogUtils.LogErrorRelease($"[{nameof(SketchDesignDataHandler)}]: failed to restore serialized design snapshot.");
                    return false;
                }

                LoadedDesign.isDataLoaded = true;
                CleanUpSolidShapes();
                return await ReloadDataShapesOnlyAsync(LoadedDesign);
            }
            catch (Exception tempException) {
                DebugLogUtils.LogErrorRelease($"[{nameof(SketchDesignDataHandler)}]: exception while restoring rebuild snapshot = {tempException.Message}");
                return false;
            }
        }

        /// <summary>
        /// Writes the live scene into LoadedDesign and returns it, or returns null when nothing is
        /// loaded. It does not refresh the saved copy, so HasDesignDataModified stays true until
        /// SyncSerializedDesigndataWithLatest is called.
        /// </summary>
        public Legacy.DesignInfo SaveSketchDesign(bool sendToServer = false) {
            if (LoadedDesign == null)
                return null;

            var surfaceMeshesDict = new Dictionary<string, Legacy.DataModelMesh>();
            foreach (var loadedSurface in DrawingManager.LoadedSurfaces) {
                var surfaceMesh = SaveSurfaceDataToModelMesh(loadedSurface.Value.SurfaceData);
                // Dictionary.Add throws if two surfaces produce the same mesh uniqueID.
                surfaceMeshesDict.Add(surfaceMesh.uniqueID, surfaceMesh);
            }
            LoadedDesign.SketchSurfaceMeshes = surfaceMeshesDict;

            //Update and Serialize all data shapes
            _sketchShapeCanvas.SyncDataShapesWithLocalShapeDictionary();
            // Assigns the canvas list by reference, so later changes to the canvas shapes show up
            // in LoadedDesign.shapeList without another save.
            LoadedDesign.shapeList = _sketchShapeCanvas.dataShapes;

            //Apply data modification info
            LoadedDesign.modificationDate = DateTime.Now;
            _sketchShapeCanvas.ConvertUndoStepsToSerializedHistory();
            LoadedDesign.isDataLoaded = true;

            // Only when requested is the design also sent to the server, using the shape manager's
            // current time.
            if (sendToServer) {
                Legacy.HandleSocialEvents.Instance.SaveChanges(LoadedDesign, true, Legacy.ShapeManager.Instance.currentTime, true);
            }

            return LoadedDesign;
        }

        /// <summary>
        /// Sets the baseline for HasDesignDataModified. The result is null when no design is
        /// loaded.
        /// </summary>
        public void SyncSerializedDesigndataWithLatest() {
            _savedSerializedDesignData = LoadedDesign?.Serialize();
        }

        /// <summary>
        /// Takes the initial copies used for reset and re-upload. With no design both copies are
        /// cleared. Shape bytes are taken only when the data is loaded.
        /// </summary>
        public void CacheInitialDesignData() {
            if (LoadedDesign == null) {
                _initialSerializedDesignData = null;
                _initialShapeData = null;
                return;
            }

            _initialSerializedDesignData = LoadedDesign.Serialize();
            _initialShapeData = LoadedDesign.isDataLoaded ? LoadedDesign.ShapesToByteArray() : null;
        }

        /// <summary>
        /// Restores the cached initial bytes into the LoadedDesign object. It returns true whenever
        /// a cache exists, whatever Deserialize reports. The canvas is not touched, so shapes have
        /// to be reloaded, for example with ReloadDataShapesOnly, before the scene shows the
        /// restored data.
        /// </summary>
        public bool ResetDesignDataWithCachedCopy() {
            if (LoadedDesign == null) {
                return false;
            }

            if (_initialSerializedDesignData == null) {
                return false;
            }

            LoadedDesign.Deserialize(_initialSerializedDesignData);
            return true;
        }

        /// <summary>
        /// Writes the initial copy to the local design file and uploads the initial shapes. It does
        /// nothing without a loaded design or a cached copy. A disk error is logged and the server
        /// upload is still attempted.
        /// </summary>
        public void SaveOriginalDataToLocalAndServer() {
            if (LoadedDesign == null) {
                return;
            }

            if (_initialSerializedDesignData == null) {
                return;
            }

            try {
                // Prefers an existing file under the characters Designs folder and otherwise falls
                // back to the general designs folder. The extension and file name come from the
                // global id.
                var fileNameShaper = new FileInfo(MakerAssets.PATH_ME_CHARACTERS + "Designs/" + LoadedDesign.globalUID + ".psv");
                if (!fileNameShaper.Exists) {
                    fileNameShaper = new FileInfo(MakerAssets.PATH_DESIGNS + LoadedDesign.globalUID + ".psv");
                }
                using var fileStream = fileNameShaper.OpenWrite();
                // OpenWrite does not truncate an existing file, so without this, shorter data
                // would leave old trailing bytes behind.
                fileStream.SetLength(0);
                fileStream.Write(_initialSerializedDesignData, 0, _initialSerializedDesignData.Length);
                fileStream.Flush();
            } catch (Exception e) {
                Debug.LogError($"SaveOriginalDataToLocalAndServer: failed to write to disk - {e.Message}");
            }

            // The upload needs the shape bytes captured at load plus an online, logged-in session;
            // otherwise only the local write happens.
            if (_initialShapeData != null && Legacy.SocialManager.IsConnectedToInternet && Legacy.SocialManager.IsLoggedIn) {
                // Whole seconds since the last modification, truncated by the cast. For example,
                // 90.8 seconds gives 90.
                int idleSeconds = (int)(DateTime.Now - LoadedDesign.modificationDate).TotalSeconds;
                var tagsList = new List<string>();
                foreach (var designTag in LoadedDesign.tagDatas) {
                    tagsList.Add(designTag.text);
                }

                // The linked id goes into one of two argument slots depending on challengeType.
                // With challengeType 2 and linkedId 40 the three values are 40, 2, 0. With
                // challengeType -1 they are 0, -1, 40. Import data is sent as Json.NET text or an
                // empty string, and the replay flag is set when replay data or undo entries exist.
                Legacy.SocialManager.Instance.SaveDesign(
                    LoadedDesign.globalUID,
                    LoadedDesign.parentUID,
                    LoadedDesign.baseParentUID,
                    LoadedDesign.title,
                    LoadedDesign.description,
                    LoadedDesign.bgColor,
                    LoadedDesign.cost,
                    LoadedDesign.originalCost,
                    (int)LoadedDesign.designType,
                    LoadedDesign.otherData,
                    _initialShapeData,
                    LoadedDesign.GetCameraData(),
                    idleSeconds,
                    LoadedDesign.editCount,
                    Mathf.RoundToInt(LoadedDesign.editingTime),
                    LoadedDesign.hasImportedData,
                    (LoadedDesign.designImportData != null && LoadedDesign.designImportData.Count > 0) ? JsonConvert.SerializeObject(LoadedDesign.designImportData) : "",
                    "",
                    string.Join(",", tagsList.ToArray()),
                    LoadedDesign.isShared,
                    LoadedDesign.isCustomisable,
                    true,
                    LoadedDesign.hasReplayData || LoadedDesign.undoList.Count > 0,
                    "",
                    LoadedDesign.meshUid,
                    LoadedDesign.readOnly,
                    LoadedDesign.challengeType != -1 ? LoadedDesign.linkedId : 0,
                    LoadedDesign.challengeType,
                    LoadedDesign.challengeType == -1 ? LoadedDesign.linkedId : 0,
                    null,
                    Legacy.HandleSocialEvents.Instance.gameObject
                );
            }
        }

        /// <summary>
        /// True only for a sketch-type design that has at least one surface mesh and also has
        /// either a saved shape or a surface with at least one action record. Surfaces without
        /// records, and designs that are null or of another type, count as empty.
        /// </summary>
        public static bool IsNotEmptySketchDesign(Legacy.DesignInfo sketchDesign) {
            if (sketchDesign == null)
                return false;

            if (sketchDesign.designType != Legacy.EnuDesignType.Sketch) {
                return false;
            }

            //no Surface data
            if (sketchDesign.SketchSurfaceMeshes == null || (sketchDesign.SketchSurfaceMeshes != null && sketchDesign.SketchSurfaceMeshes.Count == 0)) {
                return false;
            }

            //We have surface Data
            if (sketchDesign.SketchSurfaceMeshes != null && sketchDesign.SketchSurfaceMeshes.Count > 0) {
                //We have some shapes saved
                if (sketchDesign.shapeList != null && sketchDesign.shapeList.Count > 0) {
                    return true;
                }

                // Any single surface with recorded sketch actions is enough, even when no 3D
                // shapes were saved.
                foreach (var surfaceMesh in sketchDesign.SketchSurfaceMeshes) {
                    //check if we have some sketch drawn on each surface
                    if (surfaceMesh.Value.SerializableSurfaceData != null && surfaceMesh.Value.SerializableSurfaceData.SurfaceActionRecords != null && surfaceMesh.Value.SerializableSurfaceData.SurfaceActionRecords.Count > 0) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks only shapeList and ignores designType and surfaces.
        /// </summary>
        public static bool Has3dShapes(Legacy.DesignInfo sketchDesign) {
            //We have some shapes saved
            if (sketchDesign.shapeList != null && sketchDesign.shapeList.Count > 0) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Skips surfaces with no action records. The mesh returned by the helper is discarded;
        /// what matters is the mesh registry update and the disk save it performs.
        /// </summary>
        public void SaveSurfaceDataToDataModel(Data.SurfaceData surfaceDataToSave) {
            if (surfaceDataToSave.SurfaceActionRecords == null)
                return;

            if (surfaceDataToSave.SurfaceActionRecords.Count == 0) //no data to save
                return;

            SaveSurfaceDataToModelMesh(surfaceDataToSave);
        }

        /// <summary>
        /// A later LoadDesign with this same object takes the server branch, because isDataLoaded
        /// is false.
        /// </summary>
        public void InvalidateLocalDesignState() {
            if (LoadedDesign == null) {
                return;
            }

            LoadedDesign.isDataLoaded = false;
        }

        /// <summary>
        /// Returns null when the canvas cannot build the shape from the nodes. By default the new
        /// shape is recorded as a NewExtrudedShape step, and that kind of record is what
        /// FindAffectedExtrudeCreationUndoIndex looks for when rebuilding.
        /// </summary>
        public GameObject AddExtrudedShape(string meshID, List<string> createdByNodeIds, Vector3 vInitialPosition, bool addToUndo = true, float scaleOverride = -1) {
            var dictShape = _sketchShapeCanvas.AddExtrudShapeFromSketchNodes(meshID, createdByNodeIds, vInitialPosition, scaleOverride);
            if (dictShape == null) {
                return null;
            }

            if (addToUndo) {
                AddToUndo(dictShape, UndoRedoType.NewExtrudedShape);
            }

            return dictShape;
        }

        /// <summary>
        /// Adds the direct children of the passed shapes to the caller's own list, then records one
        /// undo step. The scan bound is fixed before appending, so grandchildren are not added.
        /// Example: recording [A], where B and C have A as parent and D has B as parent, gives [A,
        /// B, C].
        /// </summary>
        public void RecordUndoAction(List<GameObject> shapesToRecord, UndoRedoType type, PrecisionType precisionType = PrecisionType.Level1) {
            var shapeReferenceSet = new HashSet<GameObject>(shapesToRecord);
            // Parent id mapped to every canvas shape that names it as its parent, built once so
            // each recorded shape can look up its children directly.
            var childrenByParentId = new Dictionary<int, List<GameObject>>();

            foreach (var kvp in _sketchShapeCanvas.ShapesDict) {
                var viewShape = kvp.Value.GetComponent<ViewShape>();
                if (viewShape == null)
                    continue;

                var parentId = viewShape.dataModelShape.modelBase.parentShapeID;
                if (!childrenByParentId.TryGetValue(parentId, out var children)) {
                    children = new List<GameObject>();
                    childrenByParentId[parentId] = children;
                }

                children.Add(kvp.Value);
            }

            var shapesToScanCount = shapesToRecord.Count;
            for (var i = 0; i < shapesToScanCount; i++) {
                var viewShape = shapesToRecord[i].GetComponent<ViewShape>();
                if (viewShape == null)
                    continue;

                var parentId = viewShape.dataModelShape.modelBase.shapeID;
                if (!childrenByParentId.TryGetValue(parentId, out var childObjs))
                    continue;

                foreach (var childObj in childObjs) {
                    // The set stops a child that was already passed in, or already reached through
                    // another parent, from being recorded twice.
                    if (!shapeReferenceSet.Add(childObj))
                        continue;

                    shapesToRecord.Add(childObj);
                }
            }

            AddToUndo(shapesToRecord, type, "", null, precisionType);
        }

        /// <summary>
        /// Points the canvas at the design's shape list by reference and respawns only the
        /// data-model shapes. Surfaces are not reloaded. It falls back to LoadedDesign, and does
        /// nothing when both are null.
        /// </summary>
        public void ReloadDataShapesOnly(Legacy.DesignInfo targetDesign = null) {
            var designToReload = targetDesign == null ? LoadedDesign : targetDesign;
            if (designToReload == null)
                return;

            _sketchShapeCanvas.dataShapes = designToReload.shapeList;
            _sketchShapeCanvas.ReloadDataModelShapesOnly(designToReload);
        }

        /// <summary>
        /// Same as ReloadDataShapesOnly, but the canvas callback is turned into an awaitable
        /// result. TrySetResult ignores a second callback. The await completes only when the canvas
        /// invokes the callback.
        /// </summary>
        public async UniTask<bool> ReloadDataShapesOnlyAsync(Legacy.DesignInfo targetDesign = null) {
            var designToReload = targetDesign == null ? LoadedDesign : targetDesign;
            if (designToReload == null)
                return false;

            var tempCompletionSource = new UniTaskCompletionSource<bool>();
            _sketchShapeCanvas.dataShapes = designToReload.shapeList;
            _sketchShapeCanvas.ReloadDataModelShapesOnly(designToReload, tempSuccess => tempCompletionSource.TrySetResult(tempSuccess));
            return await tempCompletionSource.Task;
        }

        /// <summary>
        /// Skipped in image-maker mode. The record stores the camera pose, the previous lastChange
        /// and the user name. Records with no shape states are dropped. A new record empties the
        /// redo list, and lastChange is updated afterwards, so the record keeps the timestamp from
        /// before this edit.
        /// </summary>
        public void AddToUndo(GameObject undoObject, UndoRedoType type) {
            if (Legacy.SocialManager.Instance.isImageMaker)
                return;

            var camPos = SketchCameraManager.Instance.StereoCamera.transform.position;
            var camRot = SketchCameraManager.Instance.StereoCamera.transform.eulerAngles;
            var state = new Legacy.DesignEditorState(_sketchShapeCanvas, undoObject, type, camPos, camRot, _sketchShapeCanvas.editCanvasSaveInfo.lastChange, Legacy.SocialManager.Instance.m_sUsername);

            if (state.shapeStatesList.Count == 0)
                return;

            _sketchShapeCanvas.undoStates.Add(state);
            _sketchShapeCanvas.redoStates.Clear();

            _sketchShapeCanvas.editCanvasSaveInfo.lastChange = DateTime.Now.Ticks;
        }

        /// <summary>
        /// List form of the single-object overload, with the same skip, drop and redo-clearing
        /// rules. The related ids passed here are what DesignEditorStateReferencesAnyShape later
        /// matches against.
        /// </summary>
        public void AddToUndo(List<GameObject> undoObjects, UndoRedoType type, string parent_id = "", List<int> relatedShapeIDs = null, PrecisionType precisionType = PrecisionType.Level1) {
            if (Legacy.SocialManager.Instance.isImageMaker)
                return;

            var camPos = SketchCameraManager.Instance.StereoCamera.transform.position;
            var camRot = SketchCameraManager.Instance.StereoCamera.transform.eulerAngles;
            var state = new Legacy.DesignEditorState(_sketchShapeCanvas, undoObjects, relatedShapeIDs, type, camPos, camRot, false, precisionType, _sketchShapeCanvas.editCanvasSaveInfo.lastChange, Legacy.SocialManager.Instance.m_sUsername, parent_id);

            if (state.shapeStatesList.Count == 0)
                return;

            _sketchShapeCanvas.undoStates.Add(state);
            _sketchShapeCanvas.redoStates.Clear();

            _sketchShapeCanvas.editCanvasSaveInfo.lastChange = DateTime.Now.Ticks;
        }

        #region VR stereo mode operations
        /// <summary>
        /// Ignored while a step sequence is playing. Otherwise the canvas chooses the record to
        /// undo (none is passed) and the resulting step sequence is played.
        /// </summary>
        public void StereoModeUndo(bool withAnimation = true) {
            //Invoked by Stereo mode buttons only
            if (_sketchShapeCanvas.IsSequencePlaying()) {
                return;
            }

            _sketchShapeCanvas.Undo(null, withAnimation, true);
            _sketchShapeCanvas.PlayStepSequence();
        }

        /// <summary>
        /// Mirror of StereoModeUndo for redo: blocked while a sequence plays, then the canvas
        /// chooses the record and the sequence is played.
        /// </summary>
        public void StereoModeRedo(bool withAnimation = true) {
            //Invoked by Stereo mode buttons only
            if (_sketchShapeCanvas.IsSequencePlaying()) {
                return;
            }

            _sketchShapeCanvas.Redo(null, withAnimation, true);
            _sketchShapeCanvas.PlayStepSequence();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Finds the registered mesh for the surface or creates one. A new mesh reuses the
        /// surface's MeshUID, or generates an id and writes it back into the surface. Example: on
        /// the first save an empty MeshUID gets id G; on the next save G is found, so only the
        /// serialized data is refreshed.
        /// </summary>
        private Legacy.DataModelMesh SaveSurfaceDataToModelMesh(Data.SurfaceData surfaceDataToSave) {
            var meshData = Legacy.MeshManager.Instance.GetMeshData(surfaceDataToSave.MeshUID);
            if (meshData == null) {
                meshData = new Legacy.DataModelMesh();
                meshData.initialScale = 1;
                meshData.meshType = MeshType.DefaultSketchSurface;
                meshData.meshName = surfaceDataToSave.UniqueId;
                meshData.SetLocalisedName("Surface_" + surfaceDataToSave.UniqueId);

                if (String.IsNullOrEmpty(surfaceDataToSave.MeshUID)) {
                    meshData.uniqueID = Legacy.SocialManager.Instance.GenerateGUID();
                    surfaceDataToSave.MeshUID = meshData.uniqueID;
                } else {
                    meshData.uniqueID = surfaceDataToSave.MeshUID;
                }

                meshData.isGenerated = true;
                Legacy.MeshManager.Instance.AddMeshData(meshData);
            }

            // Refreshed on every call, for both new and existing meshes, so the saved mesh always
            // carries the latest surface actions.
            meshData.SerializableSurfaceData = surfaceDataToSave.DoSerialize();
            meshData.Save(true, true); //will complete save to disk

            return meshData;
        }

        /// <summary>
        /// Collects the SolidShape components first and destroys them afterwards, so the CleanUp
        /// calls do not change the hierarchy while it is being enumerated.
        /// </summary>
        private void CleanUpSolidObjects() {
            var tempSolidShapes = new List<Components.SolidShape>();

            foreach (Transform solidObjectTransform in DrawingManager.SolidObjectsParentRoot) {
                var transform = solidObjectTransform;
                if (transform == null)
                    continue;

                var solidShapeComponent = transform.GetComponent<Components.SolidShape>();

                if (solidShapeComponent == null)
                    continue;

                tempSolidShapes.Add(solidShapeComponent);
            }

            //do cleanup in reverse to remove main shape last
            for (var i = tempSolidShapes.Count - 1; i >= 0; i--) {
                var shape = tempSolidShapes[i];
                if (shape == null)
                    continue;

                shape.CleanUp();
                // Unity's equality check treats a destroyed object as null, so a shape whose
                // CleanUp already destroyed it is not destroyed twice.
                if (shape.gameObject == null)
                    continue;

                Destroy(shape.gameObject);
            }
        }

        /// <summary>
        /// Walks the children from last to first and destroys each one under the polygon root. It
        /// does nothing if the root is missing.
        /// </summary>
        private void CleanUpPolygonShapes() {
            if (DrawingManager.PolygonShapesParentRoot == null)
                return;

            for (var i = DrawingManager.PolygonShapesParentRoot.childCount - 1; i >= 0; i--) {
                var child = DrawingManager.PolygonShapesParentRoot.GetChild(i);
                if (child == null)
                    continue;

                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Clears canvas shapes and always empties both history lists. On low-memory devices it
        /// also unloads unused assets, and clears the mesh registry only when redundant asset data
        /// is to be removed.
        /// </summary>
        private void ClearShapeCanvas(ref Legacy.DesignInfo target, bool removeRedundantAssetsData, bool removeGameObjects) {
            _sketchShapeCanvas.ClearCanvasShapes(target, removeRedundantAssetsData, removeGameObjects);

            _sketchShapeCanvas.undoStates.Clear();
            _sketchShapeCanvas.redoStates.Clear();

            if (removeRedundantAssetsData && Legacy.PerfManager.Instance.IsLowMemoryDevice()) {
                Legacy.MeshManager.Instance.ClearMeshData();
            }

            if (Legacy.PerfManager.Instance.IsLowMemoryDevice()) {
                Resources.UnloadUnusedAssets();
            }
        }

        /// <summary>
        /// Stops any cut still running before starting a new one. A stopped run never reaches its
        /// onComplete call, and only the latest caller's callback fires.
        /// </summary>
        [Obsolete("TODO: should be moved into sketch boolean handler/helper class")]
        public void PerformBoolean(
            List<Components.SolidShape> cutShapes,
            List<Components.SolidShape> sourceShape,
            McutVersionType mcutVersionType,
            McutOperationType operationType = McutOperationType.ANotB,
            Action<List<GameObject>, string> onComplete = null) {
            if (_prepareAndPerformBooleanCoroutine != null) {
                StopCoroutine(_prepareAndPerformBooleanCoroutine);
                _prepareAndPerformBooleanCoroutine = null;
            }

            _prepareAndPerformBooleanCoroutine = StartCoroutine(PrepareAndPerformBooleanIEnum(cutShapes, sourceShape, mcutVersionType, operationType, onComplete));
        }

        /// <summary>
        /// Runs in three phases. First it pairs each cutter with the sources whose bounds overlap
        /// it and marks the cutters with modifiers. Then it runs MCut for every pair, waiting
        /// frames until each finishes, and spawns result shapes. Finally it either records one undo
        /// step and hides the originals, or removes everything it created and restores the inputs.
        /// </summary>
        private IEnumerator PrepareAndPerformBooleanIEnum(
            List<Components.SolidShape> cutShapes,
            List<Components.SolidShape> sourceShapes,
            McutVersionType mcutVersionType,
            McutOperationType operationType,
            Action<List<GameObject>, string> onComplete) {
            var affectedShapes = new List<GameObject>();
            var createdShapes = new List<GameObject>();
            var createdShapesFromSources = new Dictionary<GameObject, List<GameObject>>();
            var booleanQueueDictionary = new Dictionary<GameObject, List<GameObject>>();

            // Only Intersection maps to the intersect modifier; every other operation, including
            // the default ANotB, is treated as a subtraction.
            var modifierType = operationType == McutOperationType.Intersection ? ModifierType.BooleanIntersect : ModifierType.BooleanSubtract;

            foreach (var cutShape in cutShapes) {
                var cutViewShape = cutShape.GetComponent<Components.SketchViewShape>();
                // Every cutter is marked, including cutters that overlap nothing. The error path
                // strips these marks again.
                cutViewShape.AddModifier(modifierType);
                cutViewShape.AddModifier(ModifierType.BooleanResult);

                var cutShapeBounds = cutViewShape.ParentSolidShape.AttachedMeshRenderer.bounds;

                foreach (var sourceShape in sourceShapes) {
                    var sourceViewShape = sourceShape.GetComponent<ViewShape>();
                    // A shape listed both as a cutter and as a source is not cut by itself.
                    // Sources already consumed by an earlier boolean are skipped as well.
                    if (cutShapes.Contains(sourceShape))
                        continue;
                    if (sourceViewShape.dataModelShape.modelBase.wasMergedByBoolean)
                        continue;

                    if (!ViewShape.AABBIntersects(cutShape.AttachedSketchInteractable.gameObject, sourceShape.AttachedSketchInteractable.gameObject))
                        continue;

                    if (!booleanQueueDictionary.ContainsKey(cutShape.gameObject))
                        booleanQueueDictionary.Add(cutShape.gameObject, new List<GameObject>());

                    booleanQueueDictionary[cutShape.gameObject].Add(sourceShape.gameObject);
                }
            }

            // No overlapping pair means failure, and onComplete later receives the generic "Cut
            // failed" text.
            var error = booleanQueueDictionary.Count == 0;
            var errorCachedDataModelMeshes = new List<DataModelMesh>();
            var errorCachedViewShapes = new List<ViewShape>();

            if (!error) {
                foreach (var cutShapeKeyValuePair in booleanQueueDictionary) {
                    var cutShape = cutShapeKeyValuePair.Key;
                    if (cutShape == null)
                        continue;

                    var cutViewShape = cutShape.GetComponent<Components.SketchViewShape>();
                    if (cutViewShape == null) {
                        continue;
                    }

                    var cutInputData = cutViewShape.GetMCutObjs();
                    if (cutInputData == null) {
                        continue;
                    }

                    if (!affectedShapes.Contains(cutShape))
                        affectedShapes.Add(cutShape);

                    foreach (var sourceShape in cutShapeKeyValuePair.Value) {
                        if (sourceShape == null)
                            continue;

                        // For subtraction, a later cutter cuts each piece left by earlier cutters
                        // of the same source. Example: C1 splits S into [S1, S2], so for C2 the
                        // count is 2 and the loop cuts S1, then S2. C2's pieces then replace the
                        // map entry. For the first cutter the count is 0 and the loop runs once on
                        // S.
                        var sourceCount = 0;
                        var currentSource = sourceShape;
                        var numCreatedShapes = createdShapesFromSources.ContainsKey(sourceShape)
                            ? createdShapesFromSources[sourceShape].Count
                            : 0;

                        var currentSourceResults = new List<GameObject>();
                        do {
                            Debug.Log("Cut " + cutShape.name + " from " + sourceShape.name + " sourceCount " + sourceCount);
                            if (numCreatedShapes > 0 && modifierType == ModifierType.BooleanSubtract) {
                                //Use result from previous cut for next cut, as only one cutter allowed per function
                                currentSource = createdShapesFromSources[sourceShape][sourceCount];
                                Debug.Log("Now cut " + cutShape.name + " from " + currentSource.name);
                            }

                            var sourceViewShape = currentSource.GetComponent<Components.SketchViewShape>();
                            var sourceMCutInputData = sourceViewShape.GetMCutObjs();
                            // The counter is advanced before the null check because continue in a
                            // do-while jumps to the condition; without this the loop would repeat
                            // the same piece forever.
                            sourceCount++;
                            if (sourceMCutInputData == null) {
                                continue;
                            }

                            // The bounds test reads the renderers on the original source and
                            // cutter objects, not on the current piece.
                            var sourceMeshRenderer = sourceShape.GetComponent<MeshRenderer>();
                            var cutMeshRenderer = cutShape.GetComponent<MeshRenderer>();
                            if (sourceMeshRenderer && cutMeshRenderer) {
                                if (!sourceMeshRenderer.bounds.Intersects(cutMeshRenderer.bounds)) {
                                    continue;
                                }
                            }


                            // The handle is polled once per frame. Results are read afterwards
                            // from MCutController's static ProcessedMeshResults and
                            // coroutineError, not from the handle.
                            var tempBooleanHandle = MCutController.Instance.MultiCCBoolean(sourceMCutInputData, cutInputData, operationType, mcutVersionType, Mathf.Abs(0.01f), null, false);
                            while (tempBooleanHandle.IsRunning) {
                                yield return null;
                            }

                            if (!affectedShapes.Contains(currentSource))
                                affectedShapes.Add(currentSource);

                            // Each result records the cutter id, the source id and its own result
                            // index. Example: cutter 12, source 4, result index 1 gives [12, 4,
                            // 1]. The mesh name counter starts at 1 and advances only for usable
                            // results, so if result 0 is null, result 1 is named "4-12_1".
                            List<int> tempUpdatedList = new List<int>();
                            tempUpdatedList.Add(cutViewShape.dataModelShape.modelBase.shapeID);
                            tempUpdatedList.Add(sourceViewShape.dataModelShape.modelBase.shapeID);

                            if (string.IsNullOrEmpty(MCutController.coroutineError)) {
                                var meshIndex = 1;
                                for (var j = 0; j < MCutController.ProcessedMeshResults.Count; j++) {
                                    var triangleMeshResult = MCutController.ProcessedMeshResults[j];

                                    if (triangleMeshResult.TriangulatedMesh == null) {
                                        Debug.Log("Mesh null from mcut");
                                        continue;
                                    }

                                    if (triangleMeshResult.TriangulatedMesh.vertices == null) {
                                        Debug.Log("Mesh vertices null from mcut");
                                        continue;
                                    }

                                    //Creating new mesh data model for the resulting mesh
                                    var sourceTransformLocal = sourceShape.transform;

                                    // The result is moved into the source's local space so that
                                    // the new shape, placed at the source transform, lines up with
                                    // it.
                                    SketchCanvasBooleanHelper.ConvertMeshDataToLocalSpaceToMatchDataModelShape(in sourceTransformLocal, triangleMeshResult);
                                    var meshDataModel = SketchCanvasBooleanHelper.CreateMeshFromMCutBoolean(sourceViewShape.dataModelShape.modelBase.shapeID + "-" + cutViewShape.dataModelShape.modelBase.shapeID + "_" + meshIndex++, triangleMeshResult.TriangulatedMesh, triangleMeshResult.MeshDoubleVerts, triangleMeshResult.MeshIndices);
                                    meshDataModel.objStr = MCutController.ProcessedMeshResults[j].ObjString;
                                    var newShapeDataModel = AddMCutBooleanShape(sourceShape.transform, meshDataModel.uniqueID);

                                    newShapeDataModel.dataModelShape.modelBase.createdByShapes = new List<int>(tempUpdatedList);
                                    newShapeDataModel.dataModelShape.modelBase.createdByShapes.Add(j);
                                    // The cutter becomes the boolean master and the source the
                                    // style master of the new shape.
                                    newShapeDataModel.dataModelShape.modelBase.booleanMaster = cutViewShape.dataModelShape.modelBase.shapeID;
                                    newShapeDataModel.dataModelShape.modelBase.booleanStyleMaster = sourceViewShape.dataModelShape.modelBase.shapeID;

                                    //Set group to match source group
                                    newShapeDataModel.dataModelShape.modelBase.groupUID = sourceViewShape.dataModelShape.modelBase.groupUID;
                                    newShapeDataModel.AddModifier(ModifierType.BooleanResult);
                                    if (Legacy.SocialManager.Instance.isImageMaker) {
                                        Debug.Log("Created shape " + newShapeDataModel.dataModelShape.modelBase.shapeID + " from " + sourceViewShape.dataModelShape.modelBase.shapeID + " and " + cutViewShape.dataModelShape.modelBase.shapeID + " count " + meshIndex + " createdByShapes " + string.Join('-', tempUpdatedList));
                                    }

                                    createdShapes.Add(newShapeDataModel.gameObject);
                                    currentSourceResults.Add(newShapeDataModel.gameObject);

                                    // Kept so that, if a later pair fails, every mesh and shape
                                    // made by this run can be removed.
                                    errorCachedDataModelMeshes.Add(meshDataModel);
                                    errorCachedViewShapes.Add(newShapeDataModel);
                                }
                            } else {
                                // Any MCut error aborts the whole run. The break leaves the
                                // do-while, and the checks below leave both outer loops.
                                error = true;
                                break;
                            }
                        } while (sourceCount < numCreatedShapes);

                        if (error == true) {
                            break;
                        }

                        // Stores this cutter's pieces for the source, so the next cutter of the
                        // same source works on them.
                        if (!createdShapesFromSources.ContainsKey(sourceShape)) {
                            createdShapesFromSources.Add(sourceShape, currentSourceResults);
                        } else {
                            createdShapesFromSources[sourceShape] = currentSourceResults;
                        }
                    }

                    //if we hit an error for one, no need to continue
                    if (error == true) {
                        break;
                    }
                }
            }


            // Rollback: after a frame, it unregisters every created mesh and deletes every created
            // shape. After another frame it removes the boolean modifiers from all cutters. Queued
            // cutters and their sources also get the merged flag cleared and are reactivated.
            if (error) {
                Debug.LogError("SketchDesignDataHandler: Cut failed");
                yield return null;
                //removed all created assets before failure
                for (var i = 0; i < errorCachedDataModelMeshes.Count; i++) {
                    MeshManager.Instance.RemoveMesh(errorCachedDataModelMeshes[i].uniqueID);
                }
                DeleteGivenShapesInternal(errorCachedViewShapes);
                yield return null;

                foreach (var errorCutShape in cutShapes) {
                    // Cutters that were queued are skipped here because the loop below reverts
                    // them together with their sources.
                    if (errorCutShape == null || booleanQueueDictionary.ContainsKey(errorCutShape.gameObject))
                        continue;

                    var errorCutViewShape = errorCutShape.GetComponent<ViewShape>();
                    if (errorCutViewShape == null)
                        continue;

                    errorCutViewShape.dataModelShape.RemoveModifier(ModifierType.BooleanSubtract);
                    errorCutViewShape.dataModelShape.RemoveModifier(ModifierType.BooleanIntersect);
                    errorCutViewShape.dataModelShape.RemoveModifier(ModifierType.BooleanResult);
                }

                //revert temp state of all affected source and cut objects
                foreach (var cutOrSourceShapeKeyValuePair in booleanQueueDictionary) {
                    var cutShape = cutOrSourceShapeKeyValuePair.Key;
                    if (cutShape == null)
                        continue;

                    var cutViewShape = cutShape.GetComponent<ViewShape>();
                    cutViewShape.dataModelShape.RemoveModifier(ModifierType.BooleanSubtract);
                    cutViewShape.dataModelShape.RemoveModifier(ModifierType.BooleanIntersect);
                    cutViewShape.dataModelShape.RemoveModifier(ModifierType.BooleanResult);
                    cutViewShape.dataModelShape.modelBase.wasMergedByBoolean = false;
                    cutViewShape.gameObject.SetActive(true);

                    foreach (var sourceShape in cutOrSourceShapeKeyValuePair.Value) {
                        var sourceViewShape = sourceShape != null ? sourceShape.GetComponent<ViewShape>() : null;
                        if (sourceViewShape == null)
                            continue;
                        sourceViewShape.dataModelShape.modelBase.wasMergedByBoolean = false;
                        sourceShape.SetActive(true);
                    }
                }
            } else {
                //clean up object references
                errorCachedViewShapes.Clear();
                errorCachedDataModelMeshes.Clear();

                //hide source objects
                var sourceObjectCache = new List<GameObject>(affectedShapes);
                if (createdShapes.Count > 0) {
                    // New shapes go first and duplicates are removed, so a single BooleanShape
                    // record covers both the results and the originals. It is recorded before the
                    // originals are hidden.
                    affectedShapes.InsertRange(0, createdShapes);
                    affectedShapes = affectedShapes.Distinct().ToList();
                    AddToUndo(affectedShapes, UndoRedoType.BooleanShape);

                    // The caller's cutShapes list is replaced with the first result, which the
                    // caller sees after the run.
                    cutShapes.Clear();
                    cutShapes.Add(createdShapes[0].GetComponent<Components.SolidShape>());
                    for (var i = 0; i < sourceObjectCache.Count; i++) {
                        var viewShape = sourceObjectCache[i].GetComponent<Components.SketchViewShape>();
                        // Marked merged, ungrouped and hidden. The wasMergedByBoolean check in the
                        // pairing loop keeps them out of later cuts.
                        viewShape.dataModelShape.modelBase.wasMergedByBoolean = true;
                        viewShape.mergedByCSG = modifierType;
                        viewShape.dataModelShape.modelBase.groupUID = "";
                        viewShape.gameObject.SetActive(false);
                    }
                } else {
                    // No result pieces at all: every affected shape, cutters included, is deleted
                    // through a delete action that is executed and added to history.
                    Debug.Log("Completely cut - deleting source shapes");
                    var deleteOnCutAction = new ShaperAction_DeleteType(affectedShapes, _sketchShapeCanvas, false);
                    deleteOnCutAction.InstantExecute();
                    deleteOnCutAction.ApplyToHistory();
                    yield return null;
                }
            }

            // A failed cut reports an error even when MCut left none (no overlapping shapes, or MCut stopped without one).
            onComplete?.Invoke(createdShapes, error && string.IsNullOrEmpty(MCutController.coroutineError) ? "Cut failed" : MCutController.coroutineError);
        }

        /// <summary>
        /// Empties the list it is given, which is the caller's own list, while removing each shape
        /// from the canvas lists and the dictionary and destroying its object.
        /// </summary>
        private void DeleteGivenShapesInternal(List<ViewShape> shapesToDelete) {
            if (shapesToDelete != null && shapesToDelete.Count > 0) {
                while (shapesToDelete.Count != 0) {
                    var vs = shapesToDelete[0];
                    shapesToDelete.Remove(vs);
                    if (vs != null) {
                        _sketchShapeCanvas.ShapesInCanvas.Remove(vs.gameObject);
                        _sketchShapeCanvas.dataShapes.Remove(vs.dataModelShape);
                        _sketchShapeCanvas.ShapesDict.Remove(vs.dataModelShape.modelBase.shapeID);
                        Destroy(vs.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Ensures the result mesh's base data is loaded. It then spawns the shape at the source's
        /// "mcut" child if one exists, otherwise at the source itself, using world position and
        /// rotation with local scale.
        /// </summary>
        private ViewShape AddMCutBooleanShape(Transform sourceTransform, string uniqueMeshID) {
            var modelMeshData = Legacy.MeshManager.Instance.GetMeshData(uniqueMeshID);
            if (modelMeshData != null && !modelMeshData.isBaseDataLoaded) {
                modelMeshData.GetBaseData(true);
            }

            var sourceTransformList = sourceTransform.Find("mcut");
            if (sourceTransformList == null) {
                sourceTransformList = sourceTransform;
            }

            var newGameObject = _sketchShapeCanvas.AddSolidShapeFromMesh(string.Empty, uniqueMeshID, sourceTransformList.position, sourceTransformList.rotation, sourceTransformList.localScale);

            var newShapeDataModel = newGameObject.GetComponent<ViewShape>();
            return newShapeDataModel;
        }

        /// <summary>
        /// Applies the mode to every non-null canvas shape through its SolidShape component.
        /// </summary>
        public void SetSolidShapesInteractableMode(bool to) {
            foreach (var kvp in _sketchShapeCanvas.ShapesDict) {
                if (kvp.Value != null)
                    kvp.Value.GetComponent<Components.SolidShape>().SetInteractableMode(to);
            }
        }

        /// <summary>
        /// Returns the first shape, in dictionary order, whose creating node ids contain the id.
        /// The out value is int.MinValue when none does.
        /// </summary>
        public bool IsDirectlyReferencedBySolidShapes(string uniqueId, out int referencedShapeId) {
            referencedShapeId = int.MinValue;
            foreach (var kvp in _sketchShapeCanvas.ShapesDict) {
                if (kvp.Value != null) {
                    var sketchShape = kvp.Value.GetComponent<Components.SketchViewShape>();
                    var createdByNodeIds = sketchShape.dataModelShape.modelBase.createdByNodeIds;
                    if (createdByNodeIds is { Count: > 0 }) {
                        if (createdByNodeIds.Contains(uniqueId)) {
                            referencedShapeId = sketchShape.dataModelShape.modelBase.shapeID;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Search amongst the referenced extrusion lists present in the solid shapes and return true if there is a perfect match with the polygon control points of the shape passed.
        /// This function does not take into consideration if the passed shape has been used in a boolean operation (cut or union)
        /// </summary>
        /// <param name="targetPolygonShape"></param>
        /// <param name="referencedShapeId"></param>
        /// <returns></returns>
        public bool HasBeenExtrudedBySolidShape(Components.PolygonShape targetPolygonShape, out int referencedShapeId) {
            referencedShapeId = int.MinValue;
            if (targetPolygonShape == null) {
                return false;
            }

            if (targetPolygonShape.controlPoints == null) {
                return false;
            }

            if (targetPolygonShape.controlPoints.Count == 0) {
                return false;
            }

            var cachedControlPoints = targetPolygonShape.controlPoints;
            foreach (var kvp in _sketchShapeCanvas.ShapesDict) {
                if (kvp.Value != null) {
                    var sketchShape = kvp.Value.GetComponent<Components.SketchViewShape>();
                    var createdByNodeIds = sketchShape.dataModelShape.modelBase.createdByNodeIds;
                    if (createdByNodeIds is { Count: > 0 }) {
                        // Matches only lists of equal length whose node ids are all found among
                        // the control points, so order does not matter. For example, nodes [c, a,
                        // b] match points [a, b, c].
                        if (createdByNodeIds.All(cachedControlPoints.Contains) && createdByNodeIds.Count == cachedControlPoints.Count) {
                            referencedShapeId = sketchShape.dataModelShape.modelBase.shapeID;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A node counts as influencing a shape when the shape was created directly from it.
        /// Otherwise, if the node is in the surface's intersection graph, it counts when one of its
        /// intersection-named neighbours was used, following one hop only. The out value is
        /// int.MinValue when nothing matches.
        /// </summary>
        public bool IsInfluencedBySolidShapes(SketchOnSurface targetSurface, string uniqueNodeId, out int referencedShapeId) {
            referencedShapeId = int.MinValue;
            if (targetSurface == null) {
                return false;
            }

            foreach (var kvp in _sketchShapeCanvas.ShapesDict) {
                if (kvp.Value != null) {
                    var sketchShape = kvp.Value.GetComponent<Components.SketchViewShape>();
                    var createdByNodeIds = sketchShape.dataModelShape.modelBase.createdByNodeIds;
                    if (createdByNodeIds is { Count: > 0 }) {
                        if (createdByNodeIds.Contains(uniqueNodeId)) {
                            referencedShapeId = sketchShape.dataModelShape.modelBase.shapeID;
                            return true;
                        }

                        //we are not the direct convention of referencing, so we check if we have intersection lines nearby (since they affect boolean shapes too) and check if we are referenced as them
                        if (targetSurface.SurfaceData != null && targetSurface.SurfaceData.SurfaceConstraintGraph != null && targetSurface.SurfaceData.SurfaceConstraintGraph.IntersectionGraph != null && targetSurface.SurfaceData.SurfaceConstraintGraph.IntersectionGraph.ContainsKey(uniqueNodeId)) {
                            //we follow the existing intersection structure of: "AssociatedGnid + "Intersection-" + timestamp(new DateTime(2023, 01, 01).Ticks;"
                            if (targetSurface.SurfaceData.SurfaceConstraintGraph.IntersectionGraph.ContainsKey(uniqueNodeId)) {
                                var tempIntersectionSketchPointNode = targetSurface.SurfaceData.SurfaceConstraintGraph.IntersectionGraph[uniqueNodeId];
                                if (tempIntersectionSketchPointNode.ConnectedNeighbors != null && tempIntersectionSketchPointNode.ConnectedNeighbors.Count > 0) {
                                    foreach (var neighbourNodeID in tempIntersectionSketchPointNode.ConnectedNeighbors) {
                                        // Both the long and the short intersection name forms are
                                        // accepted as neighbours worth checking.
                                        if (neighbourNodeID.Contains("Intersection-") || neighbourNodeID.Contains("Int-")) {
                                            if (createdByNodeIds.Contains(neighbourNodeID)) {
                                                referencedShapeId = sketchShape.dataModelShape.modelBase.shapeID;
                                                return true;
                                            }
                                        }

                                        //NOTE: no need to follow any intersections which are 1+ steps away from the Gid we were provided since any changes affecting those intersections should effect us too in the next run
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the first split map holding the node, then checks the UniqueID of every point in
        /// that map, including the node's own, against every shape's creating nodes. Example: a map
        /// with n1 and n2 queried with n1 checks both points. The out value is int.MinValue without
        /// a match.
        /// </summary>
        public bool IsReferencedBySplitMap(SketchOnSurface targetSurface, string uniqueNodeId, out int referencedShapeId) {
            referencedShapeId = int.MinValue;
            if (targetSurface == null) {
                return false;
            }

            if (targetSurface.SurfaceData != null && targetSurface.SurfaceData.SurfaceConstraintGraph != null && targetSurface.SurfaceData.SurfaceConstraintGraph.IntersectionSplitMaps != null) {
                var parentIntersectionId = string.Empty;
                var splitMaps = targetSurface.SurfaceData.SurfaceConstraintGraph.IntersectionSplitMaps;
                foreach (var splitMapKVP in splitMaps) {
                    if (splitMapKVP.Value.ContainsKey(uniqueNodeId)) {
                        parentIntersectionId = splitMapKVP.Key;
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(parentIntersectionId)) {
                    if (splitMaps.ContainsKey(parentIntersectionId)) {
                        foreach (var item in targetSurface.SurfaceData.SurfaceConstraintGraph.IntersectionSplitMaps[parentIntersectionId]) {
                            var tempSplitSketchPlanePoint = item.Value;
                            foreach (var kvp in _sketchShapeCanvas.ShapesDict) {
                                if (kvp.Value != null) {
                                    var sketchShape = kvp.Value.GetComponent<Components.SketchViewShape>();
                                    var createdByNodeIds = sketchShape.dataModelShape.modelBase.createdByNodeIds;
                                    if (createdByNodeIds is { Count: > 0 }) {
                                        if (createdByNodeIds.Contains(tempSplitSketchPlanePoint.UniqueID)) {
                                            referencedShapeId = sketchShape.dataModelShape.modelBase.shapeID;
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Creates the root once under the canvas. Every call resets its local position, rotation
        /// and scale to identity values.
        /// </summary>
        public void InitAndResetStereoShapeRotationParent() {
            if (StereoShapeRotationRoot == null) {
                StereoShapeRotationRoot = new GameObject("StereoShapeRotationRoot");
                StereoShapeRotationRoot.transform.parent = SketchShapeCanvas.transform;
            }

            StereoShapeRotationRoot.transform.localPosition = Vector3.zero;
            StereoShapeRotationRoot.transform.localRotation = Quaternion.identity;
            StereoShapeRotationRoot.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Legacy as soon as any node id uses the older intersection name, Normal otherwise (also
        /// for an empty list), and DesignNotLoad when no design is loaded.
        /// </summary>
        public void UpdateLoadedDesignIntersectionIdStatus(List<DataModelShape> loadedShapes) {
            if (LoadedDesign != null) {
                foreach (var shape in loadedShapes) {
                    if (shape != null) {
                        //NOTE: the intersection naming convention was different in older days. Current convention is "AssociatedGnid + "Intersection-" + timestamp(new DateTime(2023, 01, 01).Ticks;"
                        var createdByNodeIds = shape.modelBase.createdByNodeIds;
                        if (createdByNodeIds is { Count: > 0 }) {
                            foreach (var nodeId in createdByNodeIds) {
                                if (nodeId.Contains("Intersection-")) {
                                    IntersectionIdStatus = IntersectionIdType.Legacy;
                                    return;
                                }
                            }
                        }
                    }
                }

                IntersectionIdStatus = IntersectionIdType.Normal;
            } else {
                IntersectionIdStatus = IntersectionIdType.DesignNotLoad;
            }
        }

        /// <summary>
        /// Runs after a successful load, once the caller's callback has run. Shapes flagged hidden
        /// in the design's other data are hidden. It never makes a shape visible, and shapes
        /// without a sketch view or a parent solid are skipped.
        /// </summary>
        private void ApplyPersistedShapeVisibility() {
            if (LoadedDesign == null || _sketchShapeCanvas == null) {
                return;
            }

            var otherData = LoadedDesign.otherData;
            if (string.IsNullOrEmpty(otherData)) {
                return;
            }

            foreach (var kvp in _sketchShapeCanvas.ShapesDict) {
                var sketchShape = kvp.Value.GetComponent<Components.SketchViewShape>();
                if (sketchShape == null) {
                    continue;
                }

                var solidShape = sketchShape.ParentSolidShape;
                if (solidShape == null) {
                    continue;
                }

                var shapeId = sketchShape.dataModelShape.modelBase.shapeID;
                if (SketchOtherDataHelper.IsShapeHidden(otherData, shapeId)) {
                    solidShape.SetUserVisibility(false);
                }
            }
        }
        #endregion Private Methods
    }
}
