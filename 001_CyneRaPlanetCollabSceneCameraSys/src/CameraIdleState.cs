/*
 * Idle camera state that keeps the base behaviour and only logs, with rich-text colour tags, when
 * the state machine enters and leaves it.
 */
namespace CyneRa.PlanetCollabScene.CameraSystem
{
    using UnityEngine;

    public class CameraIdleState : CameraBaseState
    {
        public const string StateName = "CameraIdleState";
        /// <summary>
        /// Returns this class's own StateName, which hides the base constant, so this state is told
        /// apart from CameraBaseState.
        /// </summary>
        public override string GetStateName => StateName;
        
        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            Debug.Log(string.Format("[<color={0}>CameraFSM</color>]: <color={1}>{2}</color>", "blue", "green", "entering state - Idle"));
        }
        
        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            Debug.Log(string.Format("[<color={0}>CameraFSM</color>]: <color={1}>{2}</color>", "blue", "green", "exit state - Idle"));
        }
    }
}
