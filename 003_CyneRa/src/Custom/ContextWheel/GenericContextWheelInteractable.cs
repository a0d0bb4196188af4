/*
 * Base for scene objects that open a context wheel. On pointer release, and only while the static
 * AllowInteractable flag is set, it posts the spawn-at-Transform event with a (wheel data, own
 * Transform) tuple through its event notifier.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Custom.PriorityEventService;

namespace Custom.ContextWheel
{
    public abstract class GenericContextWheelInteractable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [Header("Base - Components")]
        public GenericContextWeelData          contextWheelData;
        [SerializeField] protected EventNotifier    _localEventNotifier;

        #region implemenet IPointerDownHandler
        /// <summary>
        /// Empty, but implementing IPointerDownHandler is what lets Unity's event system deliver
        /// OnPointerUp to this object.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {

        }
        #endregion

        #region implemenet IPointerUpHandler
        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (!AllowInteractable)
            {
                return;
            }

            Debug.Log("[<color=blue>GenericContextWheelInteractable</color>]: <color=green>clicked on interactable object | " + this.gameObject.name + " |</color>");

            _localEventNotifier.NotifyEvent("ContextWheelEvent_OnSpawnContextWheel_Trasform", (contextWheelData, transform));
        }
        #endregion

        /// <summary>
        /// Static, so one flag gates every interactable at once.
        /// </summary>
        public static bool AllowInteractable = true;
    }
}
