/*
 * Base for the planet's view UIs. It holds an external and a local `EventNotifier`, plus button
 * disable/enable hooks that do nothing unless a subclass overrides them.
 */
using Custom.PriorityEventService;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_BaseViewUI : MonoBehaviour // I need just one base class for all view inside planet...
    {
        [Tooltip("Scriptable event notifier for data communication between ui view and external system, " +
            "will assume all external will be use PlanetCollabe_EventNotifier scriptableobject.")]
        [SerializeField]
        protected EventNotifier _externalEventNotifier;

        [Tooltip("Scriptable event notifier for data communication between ui view and controller.")]
        [SerializeField]
        protected EventNotifier _localEventNotifier;

        /// <summary>
        /// `PlanetCollab_ViewSpawner` calls these when its view starts hiding and when it finishes
        /// hiding.
        /// </summary>
        public virtual void DisableAllbutton() { }
        public virtual void EnableAllbutton() { }

    }
}
