/*
 * Reports detection changes as events on a shared EventNotifier. The detector component calls
 * OnDetectableObjectEnter and OnDetectableObjectExit on this component; each logs the change and
 * notifies the event named by the matching constant, with a DetectableObjectPair as data.
 * Listeners can then tell which detectable saw which collider. Subclasses can override either
 * method or, like the design variant, set the notifier in code instead of through the Inspector.
 */
using Custom.PriorityEventService;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    /// <summary>
    /// Event payload holding the detectable that raised the event and the collider that entered or
    /// left its range.
    /// </summary>
    public class DetectableObjectPair
    {
        public PlanetDetectableObjectAction sourceDetectable;
        public Collider detectedCollider;
        public DetectableObjectPair(PlanetDetectableObjectAction source, Collider target)
        {
            sourceDetectable = source;
            detectedCollider = target;
        }
    }

    public class PlanetDetectableObjectAction : MonoBehaviour, IDetectable
    {
        public const string Event_OnDetectableObjectEnter = "Event_OnDetectableObjectEnter";
        public const string Event_OnDetectableObjectExit = "Event_OnDetectableObjectExit";
        
        [Header("Base Components")]
        [SerializeField]
        protected EventNotifier _externalEventNotifier;
        
        public virtual void OnDetectableObjectEnter(Collider enterObject)
        {
            Debug.Log("[<color=blue>PlanetDetectableObjectAction</color>]: <color=green>" + gameObject.name + " detected " + enterObject.name + ".</color>");
            _externalEventNotifier.NotifyEvent(Event_OnDetectableObjectEnter, new DetectableObjectPair(this,enterObject));
        }
        
        public virtual void OnDetectableObjectExit(Collider exitObject)
        {
            
            Debug.Log("[<color=blue>PlanetDetectableObjectAction</color>]: <color=green>" + exitObject.name + " exits " + gameObject.name + " detection range.</color>");
            _externalEventNotifier.NotifyEvent(Event_OnDetectableObjectExit, new DetectableObjectPair(this,exitObject));
        }
    }
}
