/*
 * Base for planet view controllers, pairing the external and local `EventNotifier` with a
 * `DataBlackboard` for shared runtime data. It only holds these references for subclasses and has
 * no behavior of its own.
 */
using Custom.PriorityEventService;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_BaseViewUIController : MonoBehaviour // I need just one base class for all view inside planet...
    {
        [Tooltip("Scriptable event notifier for data communication between ui view and external system, " +
            "will assume all external will be use PlanetCollabe_EventNotifier scriptableobject.")]
        [SerializeField]
        protected EventNotifier _externalEventNotifier;

        [Tooltip("Scriptable event notifier for data communication between ui view and controller.")]
        [SerializeField]
        protected EventNotifier _localEventNotifier;

        [Tooltip("Scriptable data blackboard for caching shared runtime datas and data communication between ui view and controller.")]
        [SerializeField]
        protected DataBlackboard _localDataBlackboard;
    }
}
