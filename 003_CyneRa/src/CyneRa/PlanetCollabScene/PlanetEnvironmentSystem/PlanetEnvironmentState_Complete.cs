/*
 * Final state of planet construction: on entry it posts a loading-bar message, clears the local
 * blackboard and raises PlanetEnvironmentFSM_OnComplete, which the FSM forwards outward.
 */
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem
{
    public class PlanetEnvironmentState_Complete : PlanetEnvironmentState
    {
        public new const string StateName = "PlanetEnvironmentState_Complete";
        public override string GetStateName => StateName;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            Debug.Log("[PLANET_ENVIRONMENT_FSM] - Enter " + GetStateName);
            _localEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~Planet has been fully constructed!~");
            // Clean up unused data
            _localDataBlackBoard.TryRemoveData("PlanetEnvironmentFSM_Config");
            _localDataBlackBoard.TryRemoveData("PlanetEnvironmentFSM_Chunks");
            _localDataBlackBoard.TryRemoveData("PlanetEnvironmentFSM_Root");
            // RemoveAll clears every remaining entry, so no data produced during generation stays
            // on the blackboard after completion.
            _localDataBlackBoard.RemoveAll();
            // Raised last, after cleanup, so listeners react only once the blackboard is already
            // cleared.
            _localEventNotifier.NotifyEvent("PlanetEnvironmentFSM_OnComplete", null);
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            Debug.Log("[PLANET_ENVIRONMENT_FSM] - Exit " + GetStateName);
        }
    }
}
