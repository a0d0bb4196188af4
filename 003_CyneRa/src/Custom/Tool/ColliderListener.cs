/*
 * Relays Unity's pointer, drag, collision and trigger callbacks for the GameObject it sits on to
 * public Action fields. Other components can then react to input or physics on that object without
 * implementing the interfaces themselves. Each callback checks its own Inspector enable flag where
 * one exists, logs its name when debug mode is on, and then invokes the matching action if
 * anything is subscribed. Pointer and drag events arrive through the EventSystem interfaces, while
 * collision and trigger handlers are Unity messages sent by the physics engine; the class keeps no
 * state beyond its flags.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Custom.Tool
{
    public class ColliderListener : MonoBehaviour,
    IPointerDownHandler,
    IPointerUpHandler,
    IPointerClickHandler,
    IPointerEnterHandler,
    IPointerExitHandler,
    IDragHandler,
    IBeginDragHandler,
    IEndDragHandler
    {
        /// <summary>
        /// When true, each forwarded callback writes its name to the console before invoking its
        /// action; a disabled callback returns before logging.
        /// </summary>
        [Header("Settings")]
        [SerializeField] private bool _isDebugMode = false;
        /// <summary>
        /// Only click, down and up have enable flags among the pointer callbacks; enter, exit and
        /// the three drag callbacks always forward.
        /// </summary>
        [SerializeField] private bool _enableOnPointClick = true;
        [SerializeField] private bool _enableOnPointDown = true;
        [SerializeField] private bool _enableOnPointUp = true;

        /// <summary>
        /// Collision flags gate the Unity collision messages, which only arrive when at least one
        /// of the colliding objects has a Rigidbody.
        /// </summary>
        [SerializeField] private bool _enableOnCollisionEnter = true;
        [SerializeField] private bool _enableOnCollisionExit = true;
        [SerializeField] private bool _enableOnCollisionStay = true;


        /// <summary>
        /// Trigger flags gate the Unity trigger messages, which need one of the two colliders to be
        /// marked as a trigger.
        /// </summary>
        [SerializeField] private bool _enableOnTriggerEnter = true;
        [SerializeField] private bool _enableOnTriggerExit = true;
        [SerializeField] private bool _enableOnTriggerStay = true;

        #region Public actions
        /// <summary>
        /// These are public fields rather than events, so subscribers should use += and -=;
        /// assigning with = replaces every other listener on that action.
        /// </summary>
        public Action<Collision> OnColliderEntered;
        public Action<Collision> OnColliderExited;
        public Action<Collision> OnColliderStaying;

        public Action<Collider> OnTriggerEntered;
        public Action<Collider> OnTriggerExited;
        public Action<Collider> OnTriggerStaying;

        /// <summary>
        /// Pointer and drag actions only fire when an EventSystem exists and a raycaster can hit
        /// this object, such as a PhysicsRaycaster on the camera for 3D colliders.
        /// </summary>
        public Action<PointerEventData> OnPointerUpAction;
        public Action<PointerEventData> OnPointerDownAction;
        public Action<PointerEventData> OnPointerClickAction;
        public Action<PointerEventData> OnPointerEnterAction;
        public Action<PointerEventData> OnPointerExitAction;

        public Action<PointerEventData> OnDragAction;
        public Action<PointerEventData> OnBeginDragAction;
        public Action<PointerEventData> OnEndDragAction;

        #endregion

        #region Public Methods
        public void OnPointerClick(PointerEventData eventData)
        {
            // A cleared flag drops the event entirely: nothing is logged and subscribers never see
            // it.
            if (!this._enableOnPointClick)
            {
                return;
            }

            if (this._isDebugMode)
            {
                Debug.Log("ColliderListener: OnPointerClick");
            }

            // With no subscribers the action is null and this call does nothing.
            OnPointerClickAction?.Invoke(eventData);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!this._enableOnPointDown)
            {
                return;
            }

            if (this._isDebugMode)
            {
                Debug.Log("ColliderListener: OnPointerDown");
            }

            OnPointerDownAction?.Invoke(eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!this._enableOnPointUp)
            {
                return;
            }

            if (this._isDebugMode)
            {
                Debug.Log("ColliderListener: OnPointerUp");
            }

            OnPointerUpAction?.Invoke(eventData);
        }

        /// <summary>
        /// Drag handlers forward straight away with no enable check; OnDrag runs for each pointer
        /// move between OnBeginDrag and OnEndDrag.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (this._isDebugMode)
            {
                Debug.Log("ColliderListener: OnBeginDrag");
            }

            OnBeginDragAction?.Invoke(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (this._isDebugMode)
            {
                Debug.Log("ColliderListener: OnDrag");
            }

            OnDragAction?.Invoke(eventData);
        }

        void OnDrag(Vector2 delta)
        {
                 
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (this._isDebugMode)
            {
                Debug.Log("ColliderListener: OnEndDrag");
            }

            OnEndDragAction?.Invoke(eventData);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (this._isDebugMode)
            {
                Debug.Log("ColliderListener: OnPointerEnter");
            }

            OnPointerEnterAction?.Invoke(eventData);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (this._isDebugMode)
            {
                Debug.Log("ColliderListener: OnPointerExit");
            }

            OnPointerExitAction?.Invoke(eventData);
        }

        /// <summary>
        /// Subscribers receive the full Collision, with contacts and relative velocity, unchanged.
        /// </summary>
        void OnCollisionEnter(Collision collision)
        {
            if (!this._enableOnCollisionEnter)
            {
                return;
            }

            if (this._isDebugMode)
            {
                Debug.Log("ColliderListener: OnCollisionEnter");
            }

            OnColliderEntered?.Invoke(collision);
        }

        void OnCollisionExit(Collision collision)
        {
            if (!this._enableOnCollisionExit)
            {
                return;
            }

            if (this._isDebugMode)
            {
                Debug.Log("ColliderListener: OnCollisionExit");
            }

            OnColliderExited?.Invoke(collision);
        }

        /// <summary>
        /// Runs once per physics step while contact lasts, so OnColliderStaying subscribers run at
        /// the fixed-update rate.
        /// </summary>
        void OnCollisionStay(Collision collision)
        {
            if (!this._enableOnCollisionStay)
            {
                return;
            }

            if (this._isDebugMode)
            {
                Debug.Log("ColliderListener: OnCollisionStay");
            }

            OnColliderStaying?.Invoke(collision);
        }

        /// <summary>
        /// Trigger handlers receive only the other Collider, not contact data.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            if (!this._enableOnTriggerEnter)
            {
                return;
            }

            if (this._isDebugMode)
            {
                Debug.Log("ColliderListener: OnTriggerEnter");
            }

            OnTriggerEntered?.Invoke(other);
        }

        void OnTriggerExit(Collider other)
        {
            if (!this._enableOnTriggerExit)
            {
                return;
            }

            if (this._isDebugMode)
            {
                Debug.Log("ColliderListener: OnTriggerExit");
            }
            OnTriggerExited?.Invoke(other);
        }

        /// <summary>
        /// Like OnCollisionStay, this repeats every physics step while the other collider stays
        /// inside the trigger.
        /// </summary>
        void OnTriggerStay(Collider other)
        {
            if (!this._enableOnTriggerStay)
            {
                return;
            }

            if (this._isDebugMode)
            {
                Debug.Log("ColliderListener: OnTriggerStay");
            }

            OnTriggerStaying?.Invoke(other);
        }
        #endregion
    }
}
