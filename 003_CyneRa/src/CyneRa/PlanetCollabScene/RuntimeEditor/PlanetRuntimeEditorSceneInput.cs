/*
 * Runtime editor scene input that writes to a shared data blackboard which input system has
 * priority, as an int under PlanetCollab_CurrentInputSystem. The two public methods switch that
 * value between runtime editor and camera, and destruction sets it back to camera so the editor
 * does not keep priority once gone.
 */
using Battlehub.RTCommon;
using Battlehub.Utils;
using Battlehub.RTHandles;

using UnityEngine;
using UnityEngine.Events;
using Custom.PriorityEventService;

namespace CyneRa.PlanetCollabScene.RuntimeEditor
{
    public class PlanetRuntimeEditorSceneInput : RuntimeSceneInput
    {
        [SerializeField]
        private DataBlackboard _externalDataBlackboard;
        
        public void UpdateBlackboardPriorityToRuntimeEditor()
        {
            _externalDataBlackboard.TryAddData("PlanetCollab_CurrentInputSystem", (int)PlanetInputSystemEnum.RuntimeEditor);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _externalDataBlackboard.TryAddData("PlanetCollab_CurrentInputSystem", (int)PlanetInputSystemEnum.AntiDesignCamera);
        }

        public void UpdateBlackboardPriorityToCamera()
        {
            _externalDataBlackboard.TryAddData("PlanetCollab_CurrentInputSystem", (int)PlanetInputSystemEnum.AntiDesignCamera);
        }

    }

}
