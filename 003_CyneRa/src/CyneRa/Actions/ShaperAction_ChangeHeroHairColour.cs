/*
 * Records and applies a hero hair colour change as an undoable action: each direction clones the
 * state with the hero's current hair colour, stores it in the undo or redo list, then applies the
 * colour held in the action's own state.
 */
using Cysharp.Threading.Tasks;
using System;

namespace CyneRa.Actions
{
    public class ShaperAction_ChangeHeroHairColour : ShaperHeroAction
    {
        public ShaperAction_ChangeHeroHairColour(Legacy.DesignEditorState targetDesignState, Legacy.ShapeCanvas targetCanvas) :
            base(targetDesignState, targetCanvas, Legacy.ReferenceManagerSplash.Instance.editorHero, Legacy.HeroEditor.Instance)
        {
        }

        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            // Cloned before SetHairColour so the record holds the colour being replaced.
            Legacy.DesignEditorState tempDesignEditorState = CloneRecord(LocalDesignEditorState);

            UndoRecords.Add(tempDesignEditorState);

            LocalHeroEditor.SetHairColour(LocalDesignEditorState.singleColour);

            onExecuteComplete?.Invoke(true, null);
        }

        public override async UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            Legacy.DesignEditorState tempDesignEditorState = CloneRecord(LocalDesignEditorState);

            RedoRecords.Add(tempDesignEditorState);

            LocalHeroEditor.SetHairColour(LocalDesignEditorState.singleColour);

            onUnExecuteComplete?.Invoke(true, null);
        }

        protected override Legacy.DesignEditorState CloneRecord(Legacy.DesignEditorState templateState)
        {
            // Takes the colour from the hero editor rather than the template, keeping mesh type,
            // camera and username from the template and the canvas's current lastChange.
            return new Legacy.DesignEditorState(templateState.meshType, LocalHeroEditor.selectedHairColour, templateState.cameraPos, templateState.cameraDir, LocalShapeCanvas.editCanvasSaveInfo.lastChange, templateState.username);
        }
    }
}
