/*
 * Records and replays a hero part selection: both directions call SelectPart with the mesh type
 * and removedPartUid from the action's state, then store a record in the undo or redo list.
 */
using Cysharp.Threading.Tasks;
using System;

namespace CyneRa.Actions
{
    public class ShaperAction_ChangeHeroPart : ShaperHeroAction
    {
        public ShaperAction_ChangeHeroPart(Legacy.DesignEditorState targetDesignState, Legacy.ShapeCanvas targetCanvas) :
            base(targetDesignState, targetCanvas, Legacy.ReferenceManagerSplash.Instance.editorHero, Legacy.HeroEditor.Instance)
        {
        }

        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            // The part is selected before cloning; CloneRecord reads only the template state and
            // the canvas, so this order does not change what is recorded.
            LocalHeroEditor.SelectPart(LocalDesignEditorState.meshType, LocalDesignEditorState.removedPartUid, null, true, LocalHero, true, false, true);
            Legacy.DesignEditorState tempDesignEditorState = CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(tempDesignEditorState);

            onExecuteComplete?.Invoke(true, null);
        }

        public override async UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            LocalHeroEditor.SelectPart(LocalDesignEditorState.meshType, LocalDesignEditorState.removedPartUid, null, true, LocalHero, true, false, true);
            Legacy.DesignEditorState tempDesignEditorState = CloneRecord(LocalDesignEditorState);
            RedoRecords.Add(tempDesignEditorState);
            onUnExecuteComplete?.Invoke(true, null);
        }

        protected override Legacy.DesignEditorState CloneRecord(Legacy.DesignEditorState templateState)
        {
            // Copies mesh type and both part IDs from the template, with the canvas's current
            // lastChange.
            return new Legacy.DesignEditorState(templateState.meshType, templateState.removedPartUid, templateState.addedPartUid, LocalShapeCanvas.editCanvasSaveInfo.lastChange, templateState.username);
        }
    }
}
