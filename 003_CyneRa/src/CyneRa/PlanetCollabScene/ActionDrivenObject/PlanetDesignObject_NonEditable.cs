/*
 * State for a design that is shown but not edited. Enter parses external components and subscribes
 * a handler to the external event notifier, and Exit unsubscribes it. Dispose unsubscribes again
 * before dropping the notifier, blackboard and design info references.
 */
using UnityEngine;
using Obvious.Soap;
using Custom.Editor;
using CyneRa.Legacy;

using SDebug = UnityEngine.Debug;
using CyneRa.FishNetModule.Common;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    // Non-editable (aka default loaded) design handling.
    public class PlanetDesignObject_NonEditable : PlanetDesignObject_Base
    {
        // ----------------------------------------------------------------
        // Public Constants and Fields
        // ----------------------------------------------------------------
        public const string StateName = nameof(PlanetDesignObject_NonEditable);

        // ----------------------------------------------------------------
        // Unity's Built-Ins and Custom Logics
        // ----------------------------------------------------------------
        public override string GetStateName => StateName; 

        public override void Enter(object dataObj)
        {
            SDebug.Log("[<color=blue>PlanetDesignObject</color>]: <color=green>entering PlanetDesignObject_NonEditable</color>");
            base.Enter(dataObj);

            ParseExternalComponents();
            InitExternalComponents(true);
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            InitExternalComponents(false);
        }

        public override void Dispose()
        {
            base.Dispose();

            // Unsubscribing must come before _externalEventNotifier is set to null, because
            // InitExternalComponents dereferences it.
            InitExternalComponents(false);

            _externalEventNotifier = null;
            _externalDataBlackboard = null;

            _planetDesignInfo = null;
        }

        // ----------------------------------------------------------------
        // Main Methods 
        // ----------------------------------------------------------------
        private void InitExternalComponents(bool isAdd)
        {
            // Removing first means repeated calls with true leave one subscription, and a call
            // with false only detaches.
            _externalEventNotifier.OnEventNotified -= OnExternalEventNotified;

            if (isAdd)
            {
                // Register datachange.
                _externalEventNotifier.OnEventNotified += OnExternalEventNotified;
            }
        }

        private void OnExternalEventNotified(string eventName, object eventData)
        {
        }
    }
}
