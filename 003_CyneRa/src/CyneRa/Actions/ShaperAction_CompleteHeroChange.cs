/*
 * Undo and redo step for a whole-hero change. Execute and UnExecute each push a snapshot onto the
 * opposite history list, then reload the hero in the editor from the state's hero data. The
 * overridden CloneRecord builds that snapshot from the canvas's saved hero data, not from the
 * state passed in.
 */
using Cysharp.Threading.Tasks;
using CyneRa;
using CyneRa.Legacy;
using System;
using UnityEngine;

namespace CyneRa.Actions {
    public class ShaperAction_CompleteHeroChange : ShaperHeroAction
    {
        public ShaperAction_CompleteHeroChange(DesignEditorState targetDesignState, ShapeCanvas targetCanvas)
            : base(targetDesignState, targetCanvas, ReferenceManagerSplash.Instance.editorHero, HeroEditor.Instance)
        {
        }
        
        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            DesignEditorState record = CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(record);

            // The fixed boolean flags passed here are the same ones UnExecute passes, so both
            // directions load the hero the same way.
            LocalHeroEditor.LoadHeroFromData(LocalDesignEditorState.dataModelHero, false, true, false, true, null);

            onExecuteComplete?.Invoke(true, null);
        }

        public override async UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            var record = CloneRecord(LocalDesignEditorState);
            RedoRecords.Add(record);
            LocalHeroEditor.LoadHeroFromData(LocalDesignEditorState.dataModelHero, false, true, false, true, null);
            onUnExecuteComplete?.Invoke(true, null);
        }

        /// <summary>
        /// Uses only the username from templateState; everything else is taken from the canvas save
        /// info as it is now. The parts list is copied into a new List, so later adds or removes on
        /// the canvas list don't change the snapshot, though the part entries themselves are
        /// shared.
        /// </summary>
        protected override DesignEditorState CloneRecord(DesignEditorState templateState)
        {
            var heroDataModel = new DataModel.DataModelHero
            {
                animationFrame = LocalShapeCanvas.editCanvasSaveInfo.heroData.animationFrame,
                animationName = LocalShapeCanvas.editCanvasSaveInfo.heroData.animationName,
                hairColor = LocalShapeCanvas.editCanvasSaveInfo.heroData.hairColor,
                parts = new System.Collections.Generic.List<DataModel.DataHeroPartSetup>(LocalShapeCanvas.editCanvasSaveInfo.heroData.parts),
                skinColor = LocalShapeCanvas.editCanvasSaveInfo.heroData.skinColor,
            };

            var editorState = new DesignEditorState
                (heroDataModel,LocalShapeCanvas.editCanvasSaveInfo.lastChange, templateState.username);

            return editorState;
        }
    }
}
