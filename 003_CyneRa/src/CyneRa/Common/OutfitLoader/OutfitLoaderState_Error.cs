/*
 * Marks the outfit loader's error state; entering it only logs, and it neither handles events nor
 * changes state.
 */
using UnityEngine;

namespace CyneRa.Common.OutfitLoader
{
    public class OutfitLoaderState_Error : OutfitLoaderState_Base
    {
        public new const string StateName = nameof(OutfitLoaderState_Error);
        public override string GetStateName => StateName;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            Debug.Log("[<color=blue>OutfitLoaderFSM</color>]: <color=green>entering state - error</color>");
        }
    }
}
