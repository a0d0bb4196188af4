
/*
 * Enters an error stage that does no recovery of its own. After the base entry, it uses
 * DelayInitProcess to request a switch to the PlanetDesignObject_Dispose state through the local
 * notifier's OnTryChangeState event, so a failed design object is routed to disposal.
 */
namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    public class PlanetDesignObject_Error : PlanetDesignObject_Base
    {
        #region Unity Defined

        public const string StateName = "PlanetDesignObject_Error";

        #endregion
        
        #region Implementation

        public override string GetStateName => StateName;

        public override void Enter(object dataObj)
        {
            UnityEngine.Debug.Log($"[<color=blue>PlanetDesignObject</color>]: <color=green>entering PlanetDesignObject_Error</color>");
            base.Enter(dataObj);
            
            DelayInitProcess(DirectToDisposeState);
        }

        void DirectToDisposeState()
        {
            _localEventNotifier.NotifyEvent("OnTryChangeState", "PlanetDesignObject_Dispose");
        }

        #endregion
    }
}
