/*
 * Sets a shared group ID on solid shapes and undoes it, in two modes chosen by whether a state
 * record exists. The user mode snapshots each shape's groupUID and isGroupKing by shape ID,
 * records an InkGroupShape undo entry, stamps the group and snapshots again. Undoing in the user
 * mode writes the first snapshot back through canvas lookups. The replay mode clones its record
 * into the undo or redo list and writes the stored shape states back into the canvas. Snapshots
 * live only in this instance, so a user undo depends on an earlier user Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DataModel;
using CyneRa.Legacy;
using Sketch.Components;
using Sketch.Core;
using UnityEngine;

namespace CyneRa.Actions
{
    public class StereoAction_Group : StereoAction
    {
        /// <summary>
        /// Group fields per shape ID before and after ApplyGroup. They are filled only by
        /// DoActionBasedOnUser and read only by the user undo path.
        /// </summary>
        private Dictionary<int, (string groupUID, bool isGroupKing)> _beforeGroupState;
        private Dictionary<int, (string groupUID, bool isGroupKing)> _afterGroupState;

        /// <summary>
        /// 组操作的目标形状集合
        /// </summary>
        public List<SolidShape> TargetShapes { get; private set; }

        /// <summary>
        /// 本次组操作绑定的 GroupUID
        /// </summary>
        public string TargetGroupUID { get; private set; }

        /// <summary>
        /// Leaves TargetShapes and TargetGroupUID null, so the user paths would return false on
        /// this instance.
        /// </summary>
        public StereoAction_Group(DesignEditorState stateInfo, SketchShapeCanvas targetShapeCanvas,
            bool withTransition) : base(stateInfo, targetShapeCanvas, withTransition)
        {
        }

        /// <summary>
        /// 构造组操作动作
        /// </summary>
        /// <param name="targetShapes">目标形状集合</param>
        /// <param name="targetGroupUID">目标 GroupUID</param>
        /// <param name="targetShapeCanvas">目标形状画布</param>
        public StereoAction_Group(List<SolidShape> targetShapes, string targetGroupUID,
            SketchShapeCanvas targetShapeCanvas) : base(null, targetShapeCanvas, true)
        {
            TargetShapes = targetShapes;
            TargetGroupUID = targetGroupUID;
        }

        /// <summary>
        /// Picks the mode by whether a state record is present and passes its result as the
        /// callback's first value; the second value is always null.
        /// </summary>
        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            bool IsSuccess = false;

            if (LocalDesignEditorState == null)
            {
                IsSuccess = DoActionBasedOnUser();
            }
            else
            {
                IsSuccess = DoActionBasedOnDataState();
            }

            onExecuteComplete?.Invoke(IsSuccess, null);
        }

        /// <summary>
        /// Mirrors Execute with the undo helpers. A user undo on an instance whose user Execute
        /// never ran finds no snapshot and reports false.
        /// </summary>
        public override async UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            bool IsSuccess = false;

            if (LocalDesignEditorState == null)
            {
                IsSuccess = UnDoActionBasedOnUser();
            }
            else
            {
                IsSuccess = UnDoActionBasedOnDataState();
            }

            onUnExecuteComplete?.Invoke(IsSuccess, null);
        }

        /// <summary>
        /// 按模板记录中的 shapeID 克隆一条新记录
        /// </summary>
        /// <param name="templateState"></param>
        /// <returns></returns>
        protected override DesignEditorState CloneRecord(DesignEditorState templateState)
        {
            // Builds the new record from the template's shape IDs only. It reuses the action type,
            // camera pose, resize mode, precision and user name, and adds the canvas's current
            // lastChange, no related IDs and an empty parent id.
            List<int> shapeIDs =
                templateState.shapeStatesList.Select(x => x.shapeID).ToList();

            return new DesignEditorState(LocalShapeCanvas, shapeIDs, null, templateState.actionType,
                templateState.cameraPos, templateState.cameraDir,
                templateState.resizeMode, templateState.precisionType, LocalShapeCanvas.editCanvasSaveInfo.lastChange,
                templateState.username, string.Empty);
        }

        /// <summary>
        /// 数据驱动执行：把历史记录的 state 原样拷贝到 Undo 栈
        /// </summary>
        private bool DoActionBasedOnDataState()
        {
            if (LocalDesignEditorState == null)
            {
                return false;
            }

            // The clone is made before the write-back, so anything the new record reads from the
            // canvas by these shape IDs is the state before this replay.
            DesignEditorState newUndoRedcord = CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(newUndoRedcord);

            foreach (UndoRedoState ch in LocalDesignEditorState.shapeStatesList)
            {
                ch.ExtractBufferInfoToShapesInCanvas(false);
            }

            return true;
        }

        /// <summary>
        /// 数据驱动撤销：把历史记录的 state 原样拷贝到 Redo 栈
        /// </summary>
        private bool UnDoActionBasedOnDataState()
        {
            if (LocalDesignEditorState == null)
            {
                return false;
            }

            // Same steps as the replayed Execute, with the clone going to RedoRecords instead.
            DesignEditorState newUndoRedcord = CloneRecord(LocalDesignEditorState);
            RedoRecords.Add(newUndoRedcord);

            foreach (UndoRedoState ch in LocalDesignEditorState.shapeStatesList)
            {
                ch.ExtractBufferInfoToShapesInCanvas(false);
            }

            return true;
        }

        /// <summary>
        /// 基于用户调用的执行
        /// </summary>
        private bool DoActionBasedOnUser()
        {
            // Fails on a null or empty target list or a null canvas before any snapshot is taken.
            if (TargetShapes == null || TargetShapes.Count == 0 || LocalShapeCanvas == null)
            {
                return false;
            }

            // 操作前快照：必须在任何修改之前捕获
            _beforeGroupState = CaptureGroupState(TargetShapes);

            // Uses the same filter as CaptureGroupState, so if nothing remains here, the snapshot
            // just taken is empty too and a later user undo returns false.
            List<GameObject> undoObjects = TargetShapes
                .Where(s => s != null && s.LocalSketchViewShape != null)
                .Select(s => s.LocalSketchViewShape.gameObject)
                .ToList();

            if (undoObjects.Count == 0)
            {
                return false;
            }

            Vector3 cameraPos = SketchCameraManager.Instance.StereoCamera.transform.position;
            Vector3 cameraDir = SketchCameraManager.Instance.StereoCamera.transform.eulerAngles;
            // The undo record is added before ApplyGroup changes any group field.
            DesignEditorState undoDesignEditorState = new DesignEditorState(LocalShapeCanvas, undoObjects, null,
                UndoRedoType.InkGroupShape, cameraPos, cameraDir, false, PrecisionType.Not,
                LocalShapeCanvas.editCanvasSaveInfo.lastChange,
                SocialManager.Instance.m_sUsername, string.Empty);
            UndoRecords.Add(undoDesignEditorState);

            ApplyGroup();

            // 操作后快照
            _afterGroupState = CaptureGroupState(TargetShapes);

            return true;
        }

        /// <summary>
        /// 基于用户调用的撤销
        /// </summary>
        private bool UnDoActionBasedOnUser()
        {
            // Needs a non-empty before snapshot and a canvas; otherwise nothing is recorded or
            // restored.
            if (_beforeGroupState == null || _beforeGroupState.Count == 0 || LocalShapeCanvas == null)
            {
                return false;
            }

            // Redo 记录一份可用于再次应用的对象列表
            List<SolidShape> shapesForRedo = GetShapesFromState(_afterGroupState ?? _beforeGroupState);
            // The redo record covers the shapes still found on the canvas from the after snapshot,
            // or from the before snapshot when no after snapshot exists.
            if (shapesForRedo.Count > 0)
            {
                List<GameObject> redoObjects = shapesForRedo
                    .Where(s => s != null && s.LocalSketchViewShape != null)
                    .Select(s => s.LocalSketchViewShape.gameObject)
                    .ToList();

                if (redoObjects.Count > 0)
                {
                    Vector3 cameraPos = SketchCameraManager.Instance.StereoCamera.transform.position;
                    Vector3 cameraDir = SketchCameraManager.Instance.StereoCamera.transform.eulerAngles;
                    DesignEditorState redoState = new DesignEditorState(LocalShapeCanvas, redoObjects, null,
                        UndoRedoType.InkGroupShape, cameraPos, cameraDir, false, PrecisionType.Not,
                        LocalShapeCanvas.editCanvasSaveInfo.lastChange,
                        SocialManager.Instance.m_sUsername, string.Empty);
                    RedoRecords.Add(redoState);
                }
            }

            // Restoring runs after the redo record is built, so that record is made while the
            // grouped values are still in place.
            RestoreGroupState(_beforeGroupState);

            return true;
        }

        /// <summary>
        /// 组操作：将目标 UID 设置为给定 GroupUID
        /// </summary>
        private void ApplyGroup()
        {
            // isFirstShape starts false and turns true after the first usable shape, so only that
            // shape becomes king. For [A, null, B, C], A, B and C all get TargetGroupUID; A gets
            // isGroupKing true and B and C get false, and the null entry is skipped without using
            // up the king slot.
            bool isFirstShape = false;
            foreach (SolidShape targetShape in TargetShapes)
            {
                if (targetShape == null || targetShape.LocalSketchViewShape == null)
                {
                    continue;
                }

                //1. 设置当前 Shape 的 GroupUID
                targetShape.LocalSketchViewShape.dataModelShape.modelBase.groupUID = TargetGroupUID;

                //2. 设置当前 Shape 是否为组王
                targetShape.LocalSketchViewShape.dataModelShape.modelBase.isGroupKing = !isFirstShape;
                if (!isFirstShape)
                {
                    isFirstShape = true;
                }
            }
        }

        /// <summary>
        /// 捕获 group 相关字段，key 使用 shapeID
        /// </summary>
        private Dictionary<int, (string groupUID, bool isGroupKing)> CaptureGroupState(List<SolidShape> shapes)
        {
            //1. 探测当前组的状态
            Dictionary<int, (string groupUID, bool isGroupKing)> state = new Dictionary<int, (string, bool)>();

            //2. do for each target shape
            foreach (SolidShape s in shapes)
            {
                // Null shapes and shapes with no view shape are skipped. A shape listed twice
                // keeps one entry, since the key is its shape ID.
                if (s == null || s.LocalSketchViewShape == null)
                    continue;
                DataModelShapeBase mb = s.LocalSketchViewShape.dataModelShape.modelBase;
                state[mb.shapeID] = (mb.groupUID, mb.isGroupKing);
            }

            return state;
        }

        /// <summary>
        /// 按 shapeID 在当前画布查找 ViewShape 并写回 group 字段
        /// </summary>
        private void RestoreGroupState(Dictionary<int, (string groupUID, bool isGroupKing)> savedState)
        {
            if (savedState == null || LocalShapeCanvas == null)
            {
                return;
            }

            //1. do for each 
            foreach (KeyValuePair<int, (string groupUID, bool isGroupKing)> pair in savedState)
            {
                //2. 获取待处理shape 
                GameObject shapeGO = LocalShapeCanvas.GetExistingShapeFromCanvasById(pair.Key);
                // Shapes no longer on the canvas are skipped, so only those still present get
                // their old values back.
                if (shapeGO == null)
                    continue;
                // Only the two data model fields are written back; no visual update is called
                // here.
                ViewShape vs = shapeGO.GetComponent<ViewShape>();
                if (vs == null)
                    continue;

                //3. 写回上下文
                vs.dataModelShape.modelBase.groupUID = pair.Value.groupUID;
                vs.dataModelShape.modelBase.isGroupKing = pair.Value.isGroupKing;
            }
        }

        /// <summary>
        /// 根据快照中的 shapeID 从画布中查找对应的 SolidShape
        /// </summary>
        private List<SolidShape> GetShapesFromState(Dictionary<int, (string groupUID, bool isGroupKing)> state)
        {
            // Always returns a list, which is empty when the snapshot or canvas is null. Each view
            // shape found adds its parent solid shape, in the dictionary's enumeration order.
            List<SolidShape> solidShapes = new List<SolidShape>();

            if (state == null || LocalShapeCanvas == null)
            {
                return solidShapes;
            }

            foreach (KeyValuePair<int, (string groupUID, bool isGroupKing)> pair in state)
            {
                GameObject shapeGO = LocalShapeCanvas.GetExistingShapeFromCanvasById(pair.Key);
                if (shapeGO == null)
                {
                    continue;
                }

                SketchViewShape svs = shapeGO.GetComponent<SketchViewShape>();
                if (svs != null && svs.ParentSolidShape != null)
                {
                    solidShapes.Add(svs.ParentSolidShape);
                }
            }

            return solidShapes;
        }
    }
}
