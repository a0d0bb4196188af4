/*
 * Applies a hero part's recorded preset colours and keeps the replaced ones for undo and redo.
 * Both directions look up the part in the state's mesh-type slot, cache its current colour targets
 * and hue settings while applying the state's, then clone a record built from those cached values.
 */
using Cysharp.Threading.Tasks;
using VacuumShaders.TextureAdjustments;
using System;
using UnityEngine;

namespace CyneRa.Actions
{
    public class ShaperAction_ChangeHeroPresetColour : ShaperHeroAction
    {
        /// <summary>
        /// Colour targets the part had before the last apply; filled by CacheAndReApplyColorsToPart
        /// and read by CloneRecord.
        /// </summary>
        public Color[] CachedCrepTargets { get; set; }

        public Adjust_HueSaturateLightness[] CachedHueTargets { get; set; }


        public ShaperAction_ChangeHeroPresetColour(Legacy.DesignEditorState targetDesignState, Legacy.ShapeCanvas targetCanvas) :
            base(targetDesignState, targetCanvas, Legacy.ReferenceManagerSplash.Instance.editorHero, Legacy.HeroEditor.Instance)
        {
        }

        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            Legacy.HeroPart tempPartInSlot = LocalHeroEditor.GetPartInSlot(LocalDesignEditorState.meshType);
            CacheAndReApplyColorsToPart(tempPartInSlot);
            // Must follow the apply step, since CloneRecord reads the cached arrays it fills.
            Legacy.DesignEditorState tempDesignEditorState = CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(tempDesignEditorState);

            onExecuteComplete?.Invoke(true, null);
        }

        public override async UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            Legacy.HeroPart tempPartInSlot = LocalHeroEditor.GetPartInSlot(LocalDesignEditorState.meshType);
            CacheAndReApplyColorsToPart(tempPartInSlot);
            Legacy.DesignEditorState tempDesignEditorState = CloneRecord(LocalDesignEditorState);
            RedoRecords.Add(tempDesignEditorState);

            onUnExecuteComplete?.Invoke(true, null);
        }

        protected override Legacy.DesignEditorState CloneRecord(Legacy.DesignEditorState templateState)
        {
            return new Legacy.DesignEditorState(templateState.meshType, CachedCrepTargets, CachedHueTargets, LocalShapeCanvas.editCanvasSaveInfo.lastChange, templateState.username);
        }

        /// <summary>
        /// The state's crepTargets and hueTargets need at least as many entries as the part's crep
        /// and hue arrays, or the indexing throws. UpdateColours runs once, after both arrays are
        /// replaced.
        /// </summary>
        private void CacheAndReApplyColorsToPart(Legacy.HeroPart targetPart)
        {
            CachedCrepTargets = new Color[targetPart.crep.Length];

            for (int i = 0; i < targetPart.crep.Length; i++)
            {
                CachedCrepTargets[i] = targetPart.crep[i].targetColor;
            }

            for (int i = 0; i < targetPart.crep.Length; i++)
            {
                targetPart.crep[i].targetColor = LocalDesignEditorState.crepTargets[i];
            }

            CachedHueTargets = new Adjust_HueSaturateLightness[targetPart.hue.Length];

            for (int i = 0; i < targetPart.hue.Length; i++)
            {
                // Each cached hue entry is constructed from the part's current one rather than
                // holding that entry itself.
                CachedHueTargets[i] = new Adjust_HueSaturateLightness(targetPart.hue[i]);
            }

            for (int i = 0; i < targetPart.hue.Length; i++)
            {
                targetPart.hue[i] = LocalDesignEditorState.hueTargets[i];
            }

            targetPart.UpdateColours(true);
        }
    }
}
