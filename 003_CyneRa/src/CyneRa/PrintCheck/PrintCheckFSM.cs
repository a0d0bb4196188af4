/*
 * Runs the print-check workflow for one shape canvas through a state machine. Its states are
 * prepare data, union, floating-shape check, thickness check, clean-up and idle, and they map onto
 * a coarser PrintCheckStateType that the UI and the in-progress test read. RunPrintCheck pushes
 * the inspector tuning into PrintCheckHelper's static settings, then enters PrepareData, or
 * cancels through CleanUp when a check is already running. Results live in LastResult and
 * CurrentPrintCheckUnionResult. Setting LastResult subscribes or unsubscribes the canvas edit
 * listener, so any edit after a result discards it. While results are shown, union meshes replace
 * the original shape renderers, and CleanUpPrintCheckData destroys those meshes and restores the
 * originals.
 */
using System.Collections.Generic;
using CyneRa.Legacy;
using UnityEngine;
using Custom.Tool;
using MCut_Dotnet;
using DataModel;
using CyneRa.PrintCheck.FSM;
using CyneRa.Actions;
using System.Linq;
using SmartLocalization;
using CyneRa.Common.ExternalLink;

namespace CyneRa.PrintCheck
{
    public class PrintCheckFSM : CustomStateMachineGeneric
    {
        /// <summary>
        /// Set by the first Awake and never cleared here. Static members such as
        /// IsPrintCheckInProgress read it, so they need that Awake to have run.
        /// </summary>
        public static PrintCheckFSM Instance;

        [Header("Component References")]
        [Tooltip("Print shop UI panel control")]
        public PrintShopPanel printPanel;

        [Tooltip("Vertex thickness check component")]
        public MEVertexThickness vertexThickness;

        [Tooltip("used to send print information with SaveDesign call")]
        public PrintSlotSubmission currentSubmission;

        [Tooltip("maximum print slot number")] public int maxPrintSlots;

        [Tooltip(" Material used for union shapes")]
        public Material matForUnionedShapes;

        /// <summary>
        /// Points subtracted per floating shape in GetCurrentPrintScore. For example, a raw score
        /// of 100 with 2 floating shapes and the default 16 gives 100 - 2*16 = 68.
        /// </summary>
        [Header("Settings")] [Tooltip("floating shape score reduction factor")]
        public int floatingShapeScoreReduction = 16;

        /// <summary>
        /// Euclidean tolerance used by the floating-component check, in world units.
        /// Shapes within this distance of each other are treated as connected (one union);
        /// anything farther apart is flagged as floating. Raise for designs with small
        /// unintentional gaps so they fuse into one union; lower for stricter floating detection.
        /// </summary>
        [Header("Complex-design tuning")]
        [Tooltip("Gap tolerance in world units. Shapes within this Euclidean distance are treated as connected (one union); farther apart they're floating. Bigger = more forgiving (small gaps fuse), smaller = stricter.")]
        public float connectivityOffset = 0.1f;

        /// <summary>
        /// Master switch for the SAFETY VALVE. When the design's total triangle count
        /// is above <see cref="decimationTotalTriangleThreshold"/>, the shapes used for
        /// the print check are simplified (fewer triangles) so the check can't run out
        /// of memory. Simplification ONLY ever happens on those over-threshold designs -
        /// normal/small designs are ALWAYS checked on their full-resolution geometry,
        /// because simplifying smooths away the thin walls the check is supposed to find.
        /// </summary>
        [Tooltip("Master switch for the simplification SAFETY VALVE. Simplification only happens on designs above the total triangle threshold below - normal designs are always checked on full-resolution geometry, because simplifying smooths away the thin walls the check is meant to find.")]
        public bool enableDecimation = true;

        /// <summary>
        /// Total triangle count of the design (sum over all shapes) above which the
        /// check switches to simplified geometry to avoid a crash. Below this threshold
        /// nothing is simplified. Lower = protect weaker devices sooner; raise to check
        /// bigger designs at full resolution.
        /// </summary>
        [Tooltip("Total triangles (whole design) above which shapes get simplified so the check can't run out of memory. Below this nothing is touched. Raise to check bigger designs at full resolution, lower to protect weaker devices sooner.")]
        public int decimationTotalTriangleThreshold = 250000;

        /// <summary>
        /// Lowest triangles-per-shape the safety valve may use.
        /// Shapes already at or under this floor are left untouched.
        /// </summary>
        [Tooltip("Lowest triangles-per-shape the safety valve may use. Shapes at/under this are left untouched.")]
        public int perShapeTriangleBudget = 400;

        /// <summary>
        /// Current state of print check workflow.
        /// </summary>
        public PrintCheckStateType CurrentPrintCheckState
        {
            get
            {
                // A machine that has not entered any state yet reports Unchecked.
                if (CurrentState == null)
                    return PrintCheckStateType.Unchecked;

                // Idle is reported as Complete, so Idle counts as the resting state after a
                // finished check.
                if (CurrentState is PrintCheckState_Idle)
                    return PrintCheckStateType.Complete;

                // PrepareData and ProcessUnion both report Union, so IsPrintCheckInProgress
                // already counts data preparation as running.
                if (CurrentState is PrintCheckState_PrepareData)
                    return PrintCheckStateType.Union;

                if (CurrentState is PrintCheckState_ProcessUnion)
                    return PrintCheckStateType.Union;

                if (CurrentState is PrintCheckState_ValidateFloatingShape)
                    return PrintCheckStateType.FloatingShapesTest;

                if (CurrentState is PrintCheckState_ValidateThickness)
                    return PrintCheckStateType.ThicknessTest;

                // CleanUp, and any state not listed above, reports Unchecked, which
                // IsPrintCheckInProgress treats as not running.
                var _ = CurrentState as PrintCheckState_CleanUp;
                return PrintCheckStateType.Unchecked;
            }
        }

        /// <summary>
        /// Assigned only in RunPrintCheck. FocusShape, the count methods and the listener setup all
        /// read its ShapesDict or events, so they expect a check to have been started.
        /// </summary>
        private ShapeCanvas _targetCanvas;
        private PrintCheckResult _printCheckResult;
        public PrintCheckResult LastResult
        {
            get => _printCheckResult;
            // The canvas must already be set for the subscription to take effect, because
            // SetupCanvasListeners returns early when _targetCanvas is null.
            set
            {
                _printCheckResult = value;
                // A non-null result subscribes OnDesignModified, and null unsubscribes it, so
                // edits only trigger clean-up while a result exists.
                SetupCanvasListeners(_printCheckResult != null);
            }
        }

        /// <summary>
        /// Cleared in CleanUpPrintCheckData together with the union result.
        /// </summary>
        public Dictionary<string, (MCutInput, ViewShape)> ViewShapeToMCutInputMap { get; set; } = new Dictionary<string, (MCutInput, ViewShape)>();
        /// <summary>
        /// Split actions applied to the canvas during a check. CleanUpIntermRecords undoes them
        /// last-first and then empties the list.
        /// </summary>
        public List<DesignEditorState> IntermediateSplitShapeActionRecords { get; set; } = new List<DesignEditorState>();

        public ViewShape CurrentFocusedViewShape { get; private set; } = null;

        /// <summary>
        /// True only for Union, FloatingShapesTest and ThicknessTest; Complete and Unchecked both
        /// count as idle.
        /// </summary>
        public static bool IsPrintCheckInProgress => Instance.CurrentPrintCheckState == PrintCheckStateType.ThicknessTest
            || Instance.CurrentPrintCheckState == PrintCheckStateType.FloatingShapesTest || Instance.CurrentPrintCheckState == PrintCheckStateType.Union;

        public ShapeCanvas TargetCanvas => _targetCanvas;

        public PrintCheckUnionResult CurrentPrintCheckUnionResult { get; set; }
        public List<GameObject> SpawnedDummyUnionShapes
        {
            get
            {
                if (CurrentPrintCheckUnionResult == null)
                    return null;

                if (CurrentPrintCheckUnionResult.UnionedGroupInfos == null)
                    return null;

                // One GameObject per union group, read from each group's MeshFilter. A new list is
                // built on every access.
                return CurrentPrintCheckUnionResult.UnionedGroupInfos.Values.Select(x => x.UnionedShapeFilter.gameObject).ToList();
            }
        }
        public List<ViewShape> VisibleViewShapesInCanvas
        {
            get
            {
                if (CurrentPrintCheckUnionResult == null)
                    return null;

                if (CurrentPrintCheckUnionResult.UnionedGroupInfos == null)
                    return null;

                // Flattens every group's child infos into their target view shapes. A shape listed
                // in several groups appears once per group, and the list is rebuilt on every
                // access.
                return CurrentPrintCheckUnionResult.UnionedGroupInfos.Values.SelectMany(x => x.ChildIntersectedShapeInfos).ToList().Select(x => x.TargetViewShape).ToList();
            }
        }

        public Mesh IntermediateUnionMesh { get; set; } = null;

        /// <summary>
        /// Only the duplicate component is destroyed, not its GameObject, and it returns before
        /// touching Instance.
        /// </summary>
        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(this);
                return;
            }

            Instance = this;
        }

        /// <summary>
        /// Reset UI text to default
        /// </summary>
        private void ResetPrintCheckUI()
        {
            // The panel shows whatever the state mapping yields at this moment, for example
            // Unchecked right after CleanUp.
            printPanel.SetDisplayState(CurrentPrintCheckState);
        }

        /// <summary>
        /// Record will only be reverted in the view canvas, can only be called while design is in middle of print check process.
        /// </summary>
        private void RevertSplitActionsWithoutNotify(List<DesignEditorState> actionRecordsToUndo)
        {
            // A null list, an empty list or a missing canvas leaves the canvas untouched.
            if (actionRecordsToUndo == null)
                return;

            if (actionRecordsToUndo.Count == 0)
                return;

            if (TargetCanvas == null)
                return;

            //Revert actions in reverse order
            for (int i = actionRecordsToUndo.Count - 1; i >= 0; i--)
            {
                RevertSplitActionWithoutNotify(actionRecordsToUndo[i]);
            }
        }

        /// <summary>
        /// Reverts a single split action record in the target canvas.
        /// </summary>
        /// <param name="actionRecordToUndo"></param>
        private void RevertSplitActionWithoutNotify(DesignEditorState actionRecordToUndo)
        {
            IDesignAction actionToTake = null;

            // Only NewType and DeleteType records can be undone here. Any other type is logged,
            // actionToTake stays null, and the conditional call below skips it.
            switch (actionRecordToUndo.actionType)
            {
                case UndoRedoType.NewType:
                    actionToTake = new ShaperAction_NewType(actionRecordToUndo, TargetCanvas, false);
                    break;

                case UndoRedoType.DeleteType:
                    actionToTake = new ShaperAction_DeleteType(actionRecordToUndo, TargetCanvas, false);
                    break;

                default:
                    Debug.LogError(string.Format("Error: unsupported redo/undo type -> {0}", actionRecordToUndo.actionType));
                    break;
            }

            actionToTake?.InstantUnExecute();
        }

        /// <summary>
        /// Needs shapeId to be a key of the canvas ShapesDict, since the indexer throws otherwise,
        /// and needs CurrentPrintCheckUnionResult to be set. It centres the camera, enables and
        /// outlines the original shape, then swaps in original shapes for the affected groups.
        /// </summary>
        public void FocusShape(int shapeId)
        {
            ShapeManager.Instance.CentreCameraOnShape(_targetCanvas.ShapesDict[shapeId]);

            ViewShape viewShape = _targetCanvas.ShapesDict[shapeId].GetComponent<ViewShape>();
            CurrentFocusedViewShape = viewShape;

            CurrentFocusedViewShape.GetComponent<MeshRenderer>().enabled = true;
            viewShape.HighlightShape(ReplayManager.Instance.outlineOnlyMat, true, 2);

            // Collects every child entry, across all groups, whose view shape carries this shape
            // ID.
            var intersectedGroups = CurrentPrintCheckUnionResult.UnionedGroupInfos.Values.SelectMany(x => x.ChildIntersectedShapeInfos).ToList().Where(x => x.TargetViewShape.dataModelShape.modelBase.shapeID == shapeId).ToList();

            // ToList never returns null, so in practice this only exits when the shape belongs to
            // no group.
            if (intersectedGroups == null || intersectedGroups.Count == 0)
            {
                return;
            }

            foreach (var intersectedGroup in intersectedGroups)
            {
                // The group is looked up by the child's GroupId, so every child's GroupId must be
                // a key of UnionedGroupInfos.
                UnionedGroupInfo info = CurrentPrintCheckUnionResult.UnionedGroupInfos[intersectedGroup.GroupId];

                // The base group's union mesh stays visible. Every other group containing the
                // shape hides its union mesh and shows its original shapes instead, so the focused
                // shape can be seen in context.
                if (info.GroupId != CurrentPrintCheckUnionResult.BaseUnionShapeGroupId)
                {
                    info.UnionedShapeRenderer.enabled = false;
                    SwitchGroupOriginalShapeRenderers(info, true);
                }
            }
        }

        /// <summary>
        /// Turns the renderers of all original shapes in a group on or off. Null groups, null
        /// entries and shapes without a MeshRenderer are skipped.
        /// </summary>
        private void SwitchGroupOriginalShapeRenderers(UnionedGroupInfo groupInfo, bool to)
        {
            if (groupInfo == null || groupInfo.ChildIntersectedShapeInfos == null)
            {
                return;
            }

            foreach (var groupInfoItem in groupInfo.ChildIntersectedShapeInfos)
            {
                if (groupInfoItem == null || groupInfoItem.TargetViewShape == null)
                {
                    continue;
                }

                MeshRenderer meshRenderer = groupInfoItem.TargetViewShape.GetComponent<MeshRenderer>();

                if (meshRenderer)
                {
                    meshRenderer.enabled = to;
                }
            }
        }

        public void RequestPrint()
        {
            List<MeshFilter> meshFilters = new List<MeshFilter>();
            List<MeshRenderer> meshRenderers = new List<MeshRenderer>();

            // Volume and bounds come from the union meshes when a union result with groups exists.
            // Otherwise they come from the currently enabled shape renderers of ShapeManager's
            // canvas.
            if (CurrentPrintCheckUnionResult != null && CurrentPrintCheckUnionResult.UnionedGroupInfos != null && CurrentPrintCheckUnionResult.UnionedGroupInfos.Count > 0)
            {
                meshFilters = CurrentPrintCheckUnionResult.UnionedGroupInfos.Values.Select(x => x.UnionedShapeFilter).ToList();
                meshRenderers = CurrentPrintCheckUnionResult.UnionedGroupInfos.Values.Select(x => x.UnionedShapeRenderer).ToList();
            }
            else
            {
                // Disabled renderers are filtered out, so hidden shapes are excluded. Every shape
                // object is expected to carry a MeshRenderer.
                meshRenderers = new List<GameObject>(ShapeManager.Instance.shapeCanvas.ShapesDict.Values).Select(x => x.GetComponent<MeshRenderer>()).ToList().Where(x => x.enabled).ToList();
                meshFilters = meshRenderers.Select(x => x.GetComponent<MeshFilter>()).ToList();
            }

            float tempTotalVolume = PrintCheckHelper.CalculateTotalVolumeOfDesign(meshFilters);
            Bounds tempTotalBounds = PrintCheckHelper.GetTotalBounds(meshRenderers);

            Debug.Log($"tempTotalVolume: {tempTotalVolume}, tempTotalBounds: {tempTotalBounds.size}");

            // Users who are not school users are sent to the web print shop and the method
            // returns. The URL carries the session token, design UID, world bounds from the target
            // canvas, the computed volume and the floating-adjusted score.
            if (!UserSettings.Instance.IsSchoolUser)
            {
                string clientSessionToken = SocialManager.Instance.m_sClientSessionToken;
                string shapeUID = ShapeManager.Instance.GetDesign().globalUID;
                var bounds = _targetCanvas.GetDesignWorldBounds();
                var printScore = GetCurrentPrintScore();
                // FormattableString.Invariant formats the floats with '.' as the decimal separator
                // whatever the device culture is.
                ExternalLink.OpenUriLink(new System.Uri(System.FormattableString.Invariant($"{SocialManager.Instance.activeWebServerAddress}/print_shop/user?token={clientSessionToken}&design_uid={shapeUID}&x={bounds.size.x}&y={bounds.size.y}&z={bounds.size.z}&volume={tempTotalVolume}&print_score={printScore}")));
                return;
            }

            // flags this design as printable and sets server side on next design save
            ShapeManager.Instance.GetDesign().isInPrintQueue = true;
            // School users instead queue the design: the print flag is set on the design, then its
            // metadata is saved.
            ShapeManager.Instance.GetDesign().SaveMetadata(true);

            // refreshes this designs info in the browser grid. This is essential otherwise design metadata will be overriden on save with out of date info.
            BrowserItemClick item = DesignManager.Instance.GetBrowserItemByDesignUid(ShapeManager.Instance.GetDesign().globalUID);
            if (item != null)
            {
                item.RefreshDesignInfo(true);
            }

            // An empty or null title falls back to a localized default for the popup text.
            string title = !string.IsNullOrEmpty(ShapeManager.Instance.GetDesign().title) ? ShapeManager.Instance.GetDesign().title : LanguageManager.Instance.GetTextValue("DetailsPanel31");

            // printScore here is the raw result score without the floating-shape deduction, and it
            // is -1 when no result exists; floatingShapes is also -1 in that case. isCutOff is
            // true only when the platform overlap was removed.
            currentSubmission = new PrintSlotSubmission()
            {
                designUID = ShapeManager.Instance.GetDesign().globalUID,
                printScore = (LastResult != null ? LastResult.printScore : -1),
                floatingShapes = GetCurrentFloatingShapeCount(),
                isCutOff = (LastResult != null && LastResult.platformCutStatus == PlatformCutState.OverlapRemoved ? 1 : 0) != 0,
                bounds = tempTotalBounds.size,
                volume = tempTotalVolume
            };

            // The change timestamp is local time in ticks, set before leaving the editor.
            ShapeManager.Instance.GetDesign().lastChange = System.DateTime.Now.Ticks;
            DesignManager.Instance.LeaveEditor();

            // The "<design_name>" placeholder in the localized body is replaced with the resolved
            // title.
            PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ShareLabelSent"), LanguageManager.Instance.GetTextValue("PopupPrintshopSentBody").Replace("<design_name>", title), "OK", null, "", PopupType.printslot);
        }

        /// <summary>
        /// Runs Mcut shape union(thickness and floating check at same time).
        /// </summary>
        /// <param name="targetCanvas"></param>
        public void RunPrintCheck(ShapeCanvas targetCanvas)
        {
            // Changing canvas here does not move listeners already attached to the previous
            // canvas; those follow LastResult's setter.
            if (_targetCanvas != targetCanvas)
            {
                _targetCanvas = targetCanvas;
            }

            // Push the current tuning into the shared helper so the check below uses
            // the latest values.
            PrintCheckHelper.ConnectivityOffset = connectivityOffset;
            PrintCheckHelper.EnableDecimation = enableDecimation;
            // Clamped to at least 1 so that a zero or negative inspector value never becomes a
            // threshold of 0.
            PrintCheckHelper.DecimationTotalTriangleThreshold = Mathf.Max(1, decimationTotalTriangleThreshold);
            PrintCheckHelper.PerShapeTriangleBudget = Mathf.Max(1, perShapeTriangleBudget);

            // Calling this while a check runs acts as a cancel toggle and does not start a new
            // check.
            if (IsPrintCheckInProgress)
            {
                // The cancel is skipped only when a cancel is already under way and a
                // multi-component union is active. Either way the method returns.
                if (!MCutController.IsCancelling || !MCutController.IsMultiCCUnionActive)
                {
                    CancelPrintCheck();
                    SocialManager.Instance.HitFunnelEvent("PrintCheck:Cancel");
                }
                return;
            }

            // No data is passed, so the override below hands this machine to the new state.
            ChangeState(new PrintCheckState_PrepareData());
        }

        /// <summary>
        /// The states take their machine from the enter data (PrintCheckState.Enter), so a change
        /// made without data hands over this machine.
        /// </summary>
        public override void ChangeState(ICustomStateGeneric newState, object exitData, object enterData)
        {
            // A null exit or enter data is replaced by this machine, because the states read their
            // machine from that data.
            base.ChangeState(newState, exitData ?? this, enterData ?? this);
        }

        public void ChangeState(ICustomStateGeneric newState, object dataObj)
        {
            ChangeState(newState, dataObj, dataObj);
        }

        /// <summary>
        /// Cancels the ongoing print check and return it to the latest stable state.
        /// </summary>
        public void CancelPrintCheck()
        {
            // CleanUp reports Unchecked, so IsPrintCheckInProgress turns false once it is entered.
            ChangeState(new PrintCheckState_CleanUp());
        }

        /// <summary>
        /// Show or hide Print check result, where the new union result shapes are shown on viewshape.
        /// </summary>
        /// <param name="to"></param>
        public void TogglePrintCheckResult(bool to)
        {
            // Null when no union result or group table exists, so there is nothing to toggle.
            if (SpawnedDummyUnionShapes == null)
            {
                return;
            }

            for (int i = 0; i < SpawnedDummyUnionShapes.Count; i++)
            {
                // Union objects already destroyed compare false through Unity's object bool and
                // are skipped.
                if (SpawnedDummyUnionShapes[i])
                {
                    SpawnedDummyUnionShapes[i].SetActive(to);
                }
            }

            // Original shapes are shown exactly when the union results are hidden, and hidden when
            // the results are shown.
            SwitchViewShapesAndUnionDummyShapesVisiability(!to);

            // Cut platform details only appear when at least one union object exists, whether the
            // results are being shown or hidden.
            if (SpawnedDummyUnionShapes.Count > 0)
            {
                //display cut platform information when user toggles on the result visuals
                printPanel.ShowCutPlatform();
            }
        }

        /// <summary>
        /// Falls back to LastResult, and returns -1 when neither exists. The result is not clamped,
        /// so a raw score of 10 with 1 floating shape gives 10 - 16 = -6.
        /// </summary>
        public int GetCurrentPrintScore(PrintCheckResult result = null)
        {
            if (result == null)
                result = LastResult;

            if (result == null)
            {
                return -1;
            }

            return result.printScore - GetCurrentFloatingShapeCount(result) * floatingShapeScoreReduction;
        }

        public int GetCurrentUnsupportedShapeCount(PrintCheckResult result = null)
        {
            if (result == null)
                result = LastResult;

            if (result == null)
            {
                return -1;
            }

            int unsupported = 0;

            // Only IDs still present in the canvas are counted, so shapes deleted since the check
            // drop out of the count.
            foreach (int id in result.unsupportedShapeIds)
            {
                if (_targetCanvas.ShapesDict.ContainsKey(id))
                    unsupported++;
            }

            return unsupported;
        }

        public int GetCurrentFloatingShapeCount(PrintCheckResult result = null)
        {
            if (result == null)
                result = LastResult;

            if (result == null)
            {
                return -1;
            }

            int floatingShapes = 0;

            // As above, floating IDs for shapes no longer in the canvas are ignored; for example,
            // 3 stored IDs with one deleted shape count as 2.
            foreach (int id in result.floatingShapeIds)
            {
                if (_targetCanvas.ShapesDict.ContainsKey(id))
                    floatingShapes++;
            }

            return floatingShapes;
        }

        /// <summary>
        /// Called in editor,
        /// Reset PrintCheck state and clear all editor data.
        /// </summary>
        public void PrintCheckReset()
        {
            // The UI is reset from the current state before any result data is cleared.
            ResetPrintCheckUI();
            CleanUpPrintCheckData();
            printPanel.HideCutPlatform();
        }

        /// <summary>
        /// Clean up print check data, union results and
        /// set original view shape visible.
        /// </summary>
        public void CleanUpPrintCheckData()
        {
            //restore shapecanvas visibility
            SwitchViewShapesAndUnionDummyShapesVisiability(true);

            if (CurrentPrintCheckUnionResult != null && CurrentPrintCheckUnionResult.UnionedGroupInfos != null)
            {
                // The values are copied so the group table can be cleared after the loop.
                List<UnionedGroupInfo> unionedGroupInfos = new List<UnionedGroupInfo>(CurrentPrintCheckUnionResult.UnionedGroupInfos.Values);
                // reverse iterate to clean
                for (int i = unionedGroupInfos.Count - 1; i >= 0; --i)
                {
                    var unionedGroupInfo = unionedGroupInfos[i];
                    if (unionedGroupInfo != null)
                    {
                        Mesh mesh = unionedGroupInfo.UnionedShapeFilter.mesh;
                        GameObject unionedShapeObject = unionedGroupInfo.UnionedShapeFilter.gameObject;
                        // Object.Destroy defers the actual destruction until the end of the
                        // current frame, for both the mesh and its object.
                        Object.Destroy(mesh);
                        Object.Destroy(unionedShapeObject);
                    }
                }

                CurrentPrintCheckUnionResult.UnionedGroupInfos.Clear();
                CurrentPrintCheckUnionResult = null;
            }

            // Cleared whether or not a union result existed.
            ViewShapeToMCutInputMap.Clear();

            if (IntermediateUnionMesh != null)
                Object.Destroy(IntermediateUnionMesh);

            // Going through the setter also unsubscribes the canvas edit listener.
            LastResult = null;
        }

        /// <summary>
        /// Undoes the check's split actions on the canvas, then clears the list so a second call
        /// cannot undo them again.
        /// </summary>
        public void CleanUpIntermRecords()
        {
            if (IntermediateSplitShapeActionRecords == null)
            {
                return;
            }

            if (IntermediateSplitShapeActionRecords.Count == 0)
            {
                return;
            }

            RevertSplitActionsWithoutNotify(IntermediateSplitShapeActionRecords);

            IntermediateSplitShapeActionRecords.Clear();
        }

        /// <summary>
        /// Called after lib detects unsupported sharp islands of shapes
        /// </summary>
        /// <param name="shapeIds"></param>
        public void MarkUnsupportedShapes(List<int> shapeIds)
        {
            // Calls with no current result or a null list are ignored. IDs already present are not
            // added twice.
            if (LastResult is null)
            {
                return;
            }

            if (shapeIds == null)
            {
                return;
            }

            foreach (int id in shapeIds)
            {
                if (!LastResult.unsupportedShapeIds.Contains(id))
                    LastResult.unsupportedShapeIds.Add(id);
            }
        }

        /// <summary>
        /// Replaces both lists wholesale with the latest check output. LastResult must already be
        /// set, because it is dereferenced without a check.
        /// </summary>
        public void MarkFloatingShapes(List<int> isolatedShapeIds, List<int> mainUnionedShapes)
        {
            LastResult.floatingShapeIds.Clear();
            LastResult.floatingShapeIds.AddRange(isolatedShapeIds);

            LastResult.unionedShapeIds.Clear();
            LastResult.unionedShapeIds.AddRange(mainUnionedShapes);
        }

        /// <summary>
        /// Set rendered meshes visibility in shape canvas to enabled or disabled.
        /// </summary>
        /// <param name="to"></param>
        public void SwitchViewShapesAndUnionDummyShapesVisiability(bool to)
        {
            if (VisibleViewShapesInCanvas == null)
            {
                return;
            }

            if (VisibleViewShapesInCanvas.Count == 0)
            {
                return;
            }

            for (int i = 0; i < VisibleViewShapesInCanvas.Count; i++)
            {
                ViewShape viewShape = VisibleViewShapesInCanvas[i];

                if (viewShape == null)
                {
                    continue;
                }

                // A destroyed Unity object compares equal to null here, so shapes removed from the
                // scene are skipped.
                if (viewShape.gameObject == null)
                {
                    continue;
                }

                MeshRenderer meshRenderer = viewShape.GetComponent<MeshRenderer>();

                if (meshRenderer)
                {
                    meshRenderer.enabled = to;
                }
            }
        }

        private void SetupCanvasListeners(bool to)
        {
            if (_targetCanvas == null)
            {
                return;
            }

            // Removing first keeps the handler from being attached twice. Removing a delegate that
            // is not attached does nothing.
            _targetCanvas.OnDesignModified -= OnDesignModified;

            if (to)
            {
                _targetCanvas.OnDesignModified += OnDesignModified;
            }
        }

        private void OnDesignModified()
        {
            // Any design edit made while a result exists discards that result through CleanUp. The
            // unchecked warning is hidden in both cases.
            if (LastResult != null)
            {
                ChangeState(new PrintCheckState_CleanUp());
            }

            printPanel.HideUncheckedError();
        }

        public void OnShapeDeleteCompleteListener()
        {
            // After a delete, original group shapes are hidden again so the union view stays in
            // place.
            SwitchViewShapesAndUnionDummyShapesVisiability(false);
        }

        /// <summary>
        /// Reverses FocusShape once the selection moves off the focused shape. Keeping the focused
        /// shape in the selection keeps the focus.
        /// </summary>
        public void OnSelectionChangedListener(List<GameObject> selectedShapes)
        {
            if (CurrentFocusedViewShape == null)
            {
                return;
            }

            if (CurrentPrintCheckUnionResult == null)
            {
                return;
            }

            if (selectedShapes != null && selectedShapes.Count > 0 && selectedShapes.Contains(CurrentFocusedViewShape.gameObject))
            {
                return;
            }

            // Finds every group containing the focused shape's ID, including the base group, whose
            // union mesh FocusShape never hid.
            var intersectedGroups = CurrentPrintCheckUnionResult.UnionedGroupInfos.Values.Where(x => x.ChildIntersectedShapeInfos.Any(y => y.TargetViewShape != null && y.TargetViewShape.dataModelShape.modelBase.shapeID == CurrentFocusedViewShape.dataModelShape.modelBase.shapeID)).ToList();

            CurrentFocusedViewShape.gameObject.GetComponent<MeshRenderer>().enabled = false;

            foreach (UnionedGroupInfo groups in intersectedGroups)
            {
                // Re-enables each group's union mesh and hides its original shapes, restoring the
                // state FocusShape changed.
                groups.UnionedShapeRenderer.enabled = true;
                SwitchGroupOriginalShapeRenderers(groups, false);
            }

            CurrentFocusedViewShape = null;
        }
    }
}
