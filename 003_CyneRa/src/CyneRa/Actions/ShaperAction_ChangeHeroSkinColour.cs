/*
 * Records and applies a hero skin colour change as an undoable action: each direction clones the
 * state with the hero's current skin colour into the undo or redo list, then applies the state's
 * colour.
 */
using Cysharp.Threading.Tasks;
using System;

namespace CyneRa.Actions
{
    public class ShaperAction_ChangeHeroSkinColour : ShaperHeroAction
    {
        public ShaperAction_ChangeHeroSkinColour(Legacy.DesignEditorState targetDesignState, Legacy.ShapeCanvas targetCanvas) :
            base(targetDesignState, targetCanvas, Legacy.ReferenceManagerSplash.Instance.editorHero, Legacy.HeroEditor.Instance)
        {
        }

        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            // Cloned before the colour is set so the record keeps the skin colour being replaced.
            Legacy.DesignEditorState tempDesignEditorState = CloneRecord(LocalDesignEditorState);

            UndoRecords.Add(tempDesignEditorState);

            UpdateHeroSkinColor(LocalDesignEditorState);


            onExecuteComplete?.Invoke(true, null);
        }

        public override async UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            Legacy.DesignEditorState tempDesignEditorState = CloneRecord(LocalDesignEditorState);

            RedoRecords.Add(tempDesignEditorState);

            UpdateHeroSkinColor(LocalDesignEditorState);

            onUnExecuteComplete?.Invoke(true, null);
        }

        protected override Legacy.DesignEditorState CloneRecord(Legacy.DesignEditorState templateState)
        {
            // Reads the colour from the hero editor, not from the template state.
            return new Legacy.DesignEditorState(templateState.meshType, LocalHeroEditor.selectedSkinColour, templateState.cameraPos, templateState.cameraDir, LocalShapeCanvas.editCanvasSaveInfo.lastChange, templateState.username);
        }

        /// <summary>
        /// Sets the skin colour and moves the selected skin button to match, so the editor's
        /// selection follows a replay.
        /// </summary>
        private void UpdateHeroSkinColor(Legacy.DesignEditorState targetState)
        {
            LocalHeroEditor.SetSkinColour(targetState.singleColour);
            LocalHeroEditor.UpdateSelectedSkinButton(targetState.singleColour);
        }
    }
}
