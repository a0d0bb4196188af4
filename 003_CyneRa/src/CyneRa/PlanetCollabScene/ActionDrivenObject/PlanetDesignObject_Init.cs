/*
 * Defines the initial stage of a design object's state machine, which only logs its entry and runs
 * the base Enter; it has no settings, handlers or teardown of its own.
 */
using UnityEngine;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    public class PlanetDesignObject_Init : PlanetDesignObject_Base
    {
        #region Unity Defined

        public const string StateName = "PlanetDesignObject_Init";
        
        #endregion
        
        #region Implementation

        public override string GetStateName => StateName;

        public override void Enter(object dataObj)
        {
            Debug.Log($"[<color=blue>PlanetDesignObject</color>]: <color=green>entering PlanetDesignObject_Init</color>");
            base.Enter(dataObj);
        }

        #endregion
    }
}
