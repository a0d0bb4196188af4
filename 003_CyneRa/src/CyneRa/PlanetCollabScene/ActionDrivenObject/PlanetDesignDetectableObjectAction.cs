/*
 * Lets a design object receive its event notifier at run time through InitObject, so its detection
 * enter and exit events go to a notifier chosen by the caller.
 */
using Custom.PriorityEventService;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    public class PlanetDesignDetectableObjectAction : PlanetDetectableObjectAction
    {
        public void InitObject(EventNotifier eventNotifier)
        {
            _externalEventNotifier = eventNotifier;
        }
    }
}
