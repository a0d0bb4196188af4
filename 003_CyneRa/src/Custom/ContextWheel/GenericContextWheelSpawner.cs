/*
 * Opens and closes context wheels in response to named events from a local EventNotifier. It
 * instantiates the prefab registered for the wheel data's type and places it over a tracked
 * Transform, a world point, a screen point or the anchor of a parent wheel. Listeners are attached
 * in Awake and removed in OnDestroy, and both cameras are taken from Camera.main in Start. Each
 * spawn records its target in TrackingSceneObj or TrackingPosition, adds the wheel to
 * ContextWheelDisplayed and raises OnContextWheelSpawned. The three top-level spawns first hide
 * and drop the last listed wheel once the list holds maxAllowContextWheelDisplay wheels, and a
 * second request for the already tracked target clears the record and returns null, so a repeated
 * tap closes rather than reopens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Custom.SerializableDictionary;
using Custom.PriorityEventService;

namespace Custom.ContextWheel
{
    public class GenericContextWheelSpawner : MonoBehaviour
    {
        [Header("Base - Components")]
        public Canvas                                   trackingCanvas;

        public RectTransform                            m_RectTransform;

        // how many Mark Context Wheel can be displayed at a time
        [Header("Base - Settings")]
        public int                                      maxAllowContextWheelDisplay  = 1;
        /// <summary>
        /// When true and a Transform is tracked, the new wheel is moved under that Transform and
        /// placed by sceneLocalPosOffset and overrideSceneScale. Otherwise it stays under this
        /// spawner and is placed in canvas coordinates with the UI-space offset and scale. The flag
        /// is also passed to the Transform-taking PreInitialize calls.
        /// </summary>
        public bool                                     basedOnSceneSapece           = false;

        /// <summary>
        /// Vector3.positiveInfinity marks that no point is tracked; the nested spawn tests x with
        /// float.IsInfinity to tell a real point from this marker. Every spawn path that goes ahead
        /// sets one of TrackingPosition and TrackingSceneObj and resets the other.
        /// </summary>
        public Vector3                                  TrackingPosition             {get; protected set;} = Vector3.positiveInfinity;
        /// <summary>
        /// Wheels this spawner currently shows, in the order they were added. The cap eviction
        /// takes the last element, the newest, not the oldest.
        /// </summary>
        public List<GenericContextWheel>                ContextWheelDisplayed        {get; protected set;} = new List<GenericContextWheel>();

        /// <summary>
        /// Cache for TrackingCanvasRect, filled on first access.
        /// </summary>
        protected RectTransform                         _trackingCanvasRect                                      = null;

        /// <summary>
        /// Keyed by the wheel data's type. A type with no entry makes every spawn method return
        /// null.
        /// </summary>
        [SerializeField] protected StringToGameobjectSerializableDictionary _contextWheelPrefabDictionary = new StringToGameobjectSerializableDictionary();

        [SerializeField] protected EventNotifier        _localEventNotifier;
        [SerializeField] protected DataBlackboard       _localBlackBoard;

        /// <summary>
        /// Raised after the new wheel is placed, pre-initialized and listed, just before the spawn
        /// method returns it.
        /// </summary>
        public Action<GenericContextWheel>              OnContextWheelSpawned;

        // the tracking ui Camera
        public Camera                                   TrackingUICamera            { get; protected set; }
        // the tracking Scene Camera
        public Camera                                   TrackingSceneCamera         { get; protected set; }
        // the tracking scene object
        public Transform                                TrackingSceneObj            { get; protected set; }

        /// <summary>
        /// Fetched from trackingCanvas on first read and cached. It stays null while trackingCanvas
        /// is unassigned, and the canvas-space placement reads its sizeDelta or converts into its
        /// local space.
        /// </summary>
        public RectTransform                            TrackingCanvasRect          
        { 
            get  
            {
                if (_trackingCanvasRect == null && trackingCanvas != null)
                {
                    _trackingCanvasRect  =   trackingCanvas.GetComponent<RectTransform>();
                }
                return _trackingCanvasRect;
            }
        }

        protected virtual void Awake()
        {
            // Subscribing here means events can be handled before Start runs, while both tracking
            // cameras are still unset.
            InitListeners(true);
        }

        protected virtual void Start()
        {
            // Both conversions use the camera tagged MainCamera: world points go to screen space
            // through TrackingSceneCamera, and screen points go into the canvas through
            // TrackingUICamera.
            TrackingUICamera        = Camera.main;
            TrackingSceneCamera     = Camera.main;
        }

        protected virtual void OnDestroy()
        {
            InitListeners(false);
        }

        protected virtual void InitListeners(bool isAdd)
        {
            // Always unsubscribes first. Removing a handler that isn't attached does nothing, so
            // repeated calls with true leave a single subscription and false just detaches.
            _localEventNotifier.OnEventNotified                -= OnLocalEventNotified;

            if (isAdd)
            {
                _localEventNotifier.OnEventNotified            += OnLocalEventNotified;
            }
        }

        /// <summary>
        /// Routes by exact event name to one handler; empty names and names not listed here are
        /// ignored. The dispose event destroys all listed wheels through CleanUpWhenExit.
        /// </summary>
        protected virtual void OnLocalEventNotified(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }

            if (eventName == "ContextWheelEvent_OnSpawnContextWheel_Trasform")
            {
                HandleOnSpawnContextWheel_Trasform(eventData);
                return;
            }
            else if (eventName == "ContextWheelEvent_OnSpawnContextWheel_Position")
            {
                HandleOnSpawnContextWheel_Position(eventData);
                return;
            }
            else if (eventName == "ContextWheelEvent_OnSpawnContextWheelAtMousePosition")
            {
                HandleOnSpawnContextWheelAtMousePosition(eventData);
                return;
            }
            else if (eventName == "ContextWheelEvent_OnSpawnNestedContextWheel")
            {
                HandleOnSpawnNestedContextWheel(eventData);
                return;
            }
            else if (eventName == "ContextWheelEvent_OnHideContextWheel")
            {
                HandleOnHideContextWheel(eventData);
                return;
            }
            else if (eventName == "ContextWheelEvent_OnDisposeAll")
            {
                CleanUpWhenExit();
                return;
            }
        }

        /// <summary>
        /// The payload must be a value tuple of (data, Transform) or (data, Transform, customData).
        /// Each element must be non-null to match its type pattern. A null data or target, or a
        /// null customData in the three-element form, therefore matches neither form, and the event
        /// is dropped silently.
        /// </summary>
        protected virtual void HandleOnSpawnContextWheel_Trasform(object eventData)
        {
            if (eventData is (GenericContextWeelData data1, Transform target1))
            {
                GenericContextWheel resultData = SpawnContextWheel(data1, target1);
                // Sent even when the spawn returned null, as on a toggle-off or a missing prefab,
                // so listeners must check the wheel for null.
                _localEventNotifier.NotifyEvent("ContextWheelEvent_OnContextWheelSpawned", resultData);
            }
            else if (eventData is (GenericContextWeelData data2, Transform target2, object customData2))
            {
                GenericContextWheel resultData = SpawnContextWheel(data2, target2, customData2);
                _localEventNotifier.NotifyEvent("ContextWheelEvent_OnContextWheelSpawned", resultData);
            }
        }

        /// <summary>
        /// Same tuple rules as the Transform handler, with a world-space Vector3 in place of the
        /// Transform.
        /// </summary>
        protected virtual void HandleOnSpawnContextWheel_Position(object eventData)
        {
            if (eventData is (GenericContextWeelData data1, Vector3 position1))
            {
                GenericContextWheel resultData = SpawnContextWheel(data1, position1);
                _localEventNotifier.NotifyEvent("ContextWheelEvent_OnContextWheelSpawned", resultData);
            }
            else if (eventData is (GenericContextWeelData data2, Vector3 position2, object customData2))
            {
                GenericContextWheel resultData = SpawnContextWheel(data2, position2, customData2);
                _localEventNotifier.NotifyEvent("ContextWheelEvent_OnContextWheelSpawned", resultData);
            }
        }

        /// <summary>
        /// Same tuple rules, but the Vector3 is a screen point such as the mouse position.
        /// </summary>
        protected virtual void HandleOnSpawnContextWheelAtMousePosition(object eventData)
        {
            if (eventData is (GenericContextWeelData data1, Vector3 mousePos1))
            {
                GenericContextWheel resultData = SpawnContextWheelAtMousePosition(data1, mousePos1);
                _localEventNotifier.NotifyEvent("ContextWheelEvent_OnContextWheelSpawned", resultData);
            }
            else if (eventData is (GenericContextWeelData data2, Vector3 mousePos2, object customData2))
            {
                GenericContextWheel resultData = SpawnContextWheelAtMousePosition(data2, mousePos2, customData2);
                _localEventNotifier.NotifyEvent("ContextWheelEvent_OnContextWheelSpawned", resultData);
            }
        }

        /// <summary>
        /// Same tuple rules, with the wheel being replaced as the second element.
        /// </summary>
        protected virtual void HandleOnSpawnNestedContextWheel(object eventData)
        {
            if (eventData is (GenericContextWeelData data1, GenericContextWheel parent1))
            {
                GenericContextWheel resultData = SpawnNestedContextWheel(data1, parent1);
                _localEventNotifier.NotifyEvent("ContextWheelEvent_OnContextWheelSpawned", resultData);
            }
            else if (eventData is (GenericContextWeelData data2, GenericContextWheel parent2, object customData2))
            {
                GenericContextWheel resultData = SpawnNestedContextWheel(data2, parent2, customData2);
                _localEventNotifier.NotifyEvent("ContextWheelEvent_OnContextWheelSpawned", resultData);
            }
        }

        protected virtual void HandleOnHideContextWheel(object eventData)
        {
            // Any payload that isn't a GenericContextWheel becomes null here, and the event is
            // ignored without a reply.
            GenericContextWheel genericContextWheel = eventData as GenericContextWheel;

            if (genericContextWheel == null)
            {
                return;
            }

            bool resultData = HideContextWheel(genericContextWheel);
            // Reports true only if the wheel was listed and has been hidden.
            _localEventNotifier.NotifyEvent("ContextWheelEvent_OnContextWheelHided", resultData);
        }

        /// <summary>
        /// Opens a wheel that follows followTarget. The repeat check runs after the cap eviction,
        /// so with a cap of one, tapping the tracked target again hides its wheel and returns null.
        /// </summary>
        public virtual GenericContextWheel SpawnContextWheel(GenericContextWeelData contextWheelData, Transform followTarget, object customData = null)
        {
            if (contextWheelData == null)
            {
                return null;
            }

            // Only one wheel is evicted per spawn, and it is removed from the list before
            // Hide(true) is called on it.
            if (ContextWheelDisplayed.Count >= maxAllowContextWheelDisplay)
            {
                GenericContextWheel wheel = ContextWheelDisplayed[ContextWheelDisplayed.Count - 1];

                ContextWheelDisplayed.Remove(wheel);

                wheel.Hide(true);
            }

            // Clearing TrackingSceneObj makes the next request for this target open a wheel again.
            // A null followTarget while no Transform is tracked also matches here, so it spawns
            // nothing.
            if (TrackingSceneObj == followTarget)
            {
                TrackingSceneObj = null;
                return null;
            }

            TrackingSceneObj = followTarget;
            TrackingPosition = Vector3.positiveInfinity;

            if (_contextWheelPrefabDictionary.ContainsKey(contextWheelData.type))
            {
                GameObject newContextWheelObj = Instantiate(_contextWheelPrefabDictionary[contextWheelData.type]);

                // Parented to the spawner first with worldPositionStays false, so the prefab's
                // local values apply under this spawner; the canvas-space branch keeps it here.
                newContextWheelObj.transform.SetParent(transform, false);
                GenericContextWheel newContextWheel = newContextWheelObj.GetComponent<GenericContextWheel>();

                // update the anchored position
                if (basedOnSceneSapece && TrackingSceneObj)
                {
                    // In scene space the wheel becomes a child of the target, so it moves with the
                    // target without any per-frame tracking in this class.
                    newContextWheelObj.transform.SetParent(TrackingSceneObj, false);

                    // Only x and y of sceneLocalPosOffset are used, as the anchored position
                    // relative to the target.
                    newContextWheel.m_RectTransform.anchoredPosition = (Vector2)contextWheelData.sceneLocalPosOffset;

                    // A zero override vector means the prefab's own scale is kept;
                    // overrideUISpaceScale follows the same rule.
                    if (contextWheelData.overrideSceneScale != Vector3.zero)
                    {
                        newContextWheel.m_RectTransform.localScale           = contextWheelData.overrideSceneScale;
                    }
                }
                else
                {
                    RectTransform newContextWheeldRectTransform  = newContextWheelObj.GetComponent<RectTransform>();

                    float rectCanvasWidth                   = TrackingCanvasRect.sizeDelta.x;
                    float rectCanvasHeight                  = TrackingCanvasRect.sizeDelta.y;
                    // Example: a 1920x1080 canvas, a 1920x1080 screen and a target at screen point
                    // (480, 540) give fractions 0.25 and 0.5. The anchored position below is then
                    // (1920*0.25 - 960, 1080*0.5 - 540) = (-480, 0), an offset from the canvas
                    // centre. The screen is mapped to the canvas by proportion, so their sizes may
                    // differ.
                    float screenPosXPercentage              = TrackingSceneCamera.WorldToScreenPoint(TrackingSceneObj.position).x / Screen.width;
                    float screenPosYPercentage              = TrackingSceneCamera.WorldToScreenPoint(TrackingSceneObj.position).y / Screen.height;

                    Vector3 newAnchoredPos                  = new Vector3(rectCanvasWidth * screenPosXPercentage - (rectCanvasWidth / 2), rectCanvasHeight * screenPosYPercentage - (rectCanvasHeight / 2));
                    newContextWheeldRectTransform.anchoredPosition = newAnchoredPos;

                    // The offset goes on the inner canvas group, leaving the outer anchored
                    // position on the target. UpdateStartLocalPos runs after the offset is
                    // written, so keep that order.
                    newContextWheel.rootCanvasGroup.transform.localPosition = contextWheelData.localUISpacePosOffset;
                    newContextWheel.rootFadeTweener.UpdateStartLocalPos();

                    if (contextWheelData.overrideUISpaceScale != Vector3.zero)
                    {
                        newContextWheeldRectTransform.localScale           = contextWheelData.overrideUISpaceScale;
                    }
                }

                // pre-initialize it
                newContextWheel.PreInitialize(contextWheelData, this, basedOnSceneSapece, TrackingSceneObj, customData: customData);

                // Listed after placement and pre-initialization, so the cap eviction,
                // HideContextWheel and CleanUpWhenExit can find it later.
                ContextWheelDisplayed.Add(newContextWheel);

                OnContextWheelSpawned?.Invoke(newContextWheel);

                return newContextWheel;
            }

            // No prefab for this type: nothing spawns, yet TrackingSceneObj already holds
            // followTarget, so an identical request next time is taken as a close.
            return null;
        }

        /// <summary>
        /// Opens a wheel at a fixed world point. The point is projected to the screen with
        /// TrackingSceneCamera and then scaled into the canvas as in the Transform overload. The
        /// wheel is pre-initialized with the point rather than a Transform.
        /// </summary>
        public virtual GenericContextWheel SpawnContextWheel(GenericContextWeelData contextWheelData, Vector3 position, object customData = null)
        {
            if (contextWheelData == null)
            {
                return null;
            }

            if (ContextWheelDisplayed.Count >= maxAllowContextWheelDisplay)
            {
                GenericContextWheel wheel = ContextWheelDisplayed[ContextWheelDisplayed.Count - 1];

                ContextWheelDisplayed.Remove(wheel);

                wheel.Hide(true);
            }

            // Unity's Vector3 equality is approximate, so a point within a very small distance of
            // the tracked one also counts as a repeat and closes the wheel.
            if (TrackingPosition == position)
            {
                TrackingPosition = Vector3.positiveInfinity;
                return null;
            }

            TrackingPosition = position;
            TrackingSceneObj = null;

            if (_contextWheelPrefabDictionary.ContainsKey(contextWheelData.type))
            {
                GameObject newContextWheelObj = Instantiate(_contextWheelPrefabDictionary[contextWheelData.type]);

                newContextWheelObj.transform.SetParent(transform, false);
                GenericContextWheel newContextWheel = newContextWheelObj.GetComponent<GenericContextWheel>();

                // update the anchored position
                if (basedOnSceneSapece && TrackingSceneObj)
                {
                    newContextWheelObj.transform.SetParent(TrackingSceneObj, false);

                    newContextWheel.m_RectTransform.anchoredPosition = (Vector2)contextWheelData.sceneLocalPosOffset;

                    if (contextWheelData.overrideSceneScale != Vector3.zero)
                    {
                        newContextWheel.m_RectTransform.localScale           = contextWheelData.overrideSceneScale;
                    }
                }
                else
                {
                    RectTransform newContextWheeldRectTransform  = newContextWheelObj.GetComponent<RectTransform>();

                    float rectCanvasWidth                   = TrackingCanvasRect.sizeDelta.x;
                    float rectCanvasHeight                  = TrackingCanvasRect.sizeDelta.y;
                    // Same proportional mapping as the Transform overload, using the tracked
                    // point. For example, a point that projects to the screen centre lands at
                    // anchored position (0, 0).
                    float screenPosXPercentage              = TrackingSceneCamera.WorldToScreenPoint(TrackingPosition).x / Screen.width;
                    float screenPosYPercentage              = TrackingSceneCamera.WorldToScreenPoint(TrackingPosition).y / Screen.height;

                    Vector3 newAnchoredPos                  = new Vector3(rectCanvasWidth * screenPosXPercentage - (rectCanvasWidth / 2), rectCanvasHeight * screenPosYPercentage - (rectCanvasHeight / 2));
                    newContextWheeldRectTransform.anchoredPosition = newAnchoredPos;

                    newContextWheel.rootCanvasGroup.transform.localPosition = contextWheelData.localUISpacePosOffset;
                    newContextWheel.rootFadeTweener.UpdateStartLocalPos();

                    if (contextWheelData.overrideUISpaceScale != Vector3.zero)
                    {
                        newContextWheeldRectTransform.localScale           = contextWheelData.overrideUISpaceScale;
                    }
                }

                // pre-initialize it
                newContextWheel.PreInitialize(contextWheelData, this, TrackingPosition, customData: customData);

                ContextWheelDisplayed.Add(newContextWheel);

                OnContextWheelSpawned?.Invoke(newContextWheel);

                return newContextWheel;
            }

            return null;
        }

        /// <summary>
        /// Opens a wheel at a screen point, such as the mouse position, with the same eviction and
        /// repeat-closes rules as the point overload. The screen point goes straight into the
        /// canvas without any world-to-screen step.
        /// </summary>
        public virtual GenericContextWheel SpawnContextWheelAtMousePosition(GenericContextWeelData contextWheelData, Vector3 mousePos, object customData = null)
        {
            if (contextWheelData == null)
            {
                return null;
            }

            if (ContextWheelDisplayed.Count >= maxAllowContextWheelDisplay)
            {
                GenericContextWheel wheel = ContextWheelDisplayed[ContextWheelDisplayed.Count - 1];

                ContextWheelDisplayed.Remove(wheel);

                wheel.Hide(true);
            }

            if (TrackingPosition == mousePos)
            {
                TrackingPosition = Vector3.positiveInfinity;
                return null;
            }

            TrackingPosition = mousePos;
            TrackingSceneObj = null;

            if (_contextWheelPrefabDictionary.ContainsKey(contextWheelData.type))
            {
                GameObject newContextWheelObj = Instantiate(_contextWheelPrefabDictionary[contextWheelData.type]);

                newContextWheelObj.transform.SetParent(transform, false);
                GenericContextWheel newContextWheel = newContextWheelObj.GetComponent<GenericContextWheel>();

                // update the anchored position
                if (basedOnSceneSapece && TrackingSceneObj)
                {
                    newContextWheelObj.transform.SetParent(TrackingSceneObj, false);

                    newContextWheel.m_RectTransform.anchoredPosition = (Vector2)contextWheelData.sceneLocalPosOffset;

                    if (contextWheelData.overrideSceneScale != Vector3.zero)
                    {
                        newContextWheel.m_RectTransform.localScale           = contextWheelData.overrideSceneScale;
                    }
                }
                else
                {
                    RectTransform newContextWheeldRectTransform  = newContextWheelObj.GetComponent<RectTransform>();

                    Vector2 localPoint;

                    // The result is in TrackingCanvasRect's local space, relative to its pivot,
                    // and is used as the anchored position directly.
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(TrackingCanvasRect, TrackingPosition, TrackingUICamera, out localPoint);

                    newContextWheeldRectTransform.anchoredPosition = localPoint;

                    newContextWheel.rootCanvasGroup.transform.localPosition = contextWheelData.localUISpacePosOffset;
                    newContextWheel.rootFadeTweener.UpdateStartLocalPos();

                    if (contextWheelData.overrideUISpaceScale != Vector3.zero)
                    {
                        newContextWheeldRectTransform.localScale           = contextWheelData.overrideUISpaceScale;
                    }
                }


                // pre-initialize it
                newContextWheel.PreInitialize(contextWheelData, this, basedOnSceneSapece, TrackingSceneObj, customData: customData);

                ContextWheelDisplayed.Add(newContextWheel);

                OnContextWheelSpawned?.Invoke(newContextWheel);

                return newContextWheel;
            }

            return null;
        }

        /// <summary>
        /// Replaces a parent wheel with a child wheel at the parent's anchor, with no cap eviction
        /// and no repeat check. The parent is hidden only if this spawner still lists it. The
        /// tracking state is then taken from the parent, falling back to this spawner's own point.
        /// When none of the three sources gives an anchor, it returns null without spawning.
        /// </summary>
        public virtual GenericContextWheel SpawnNestedContextWheel(GenericContextWeelData contextWheelData, GenericContextWheel parentContextWheelCore, object customData = null)
        {
            if (contextWheelData == null)
            {
                return null;
            }

            // A parent that was already hidden, for example by the action's click handler, is
            // skipped here, so Hide(true) is not called on it again.
            if (ContextWheelDisplayed.Contains(parentContextWheelCore))
            {
                ContextWheelDisplayed.Remove(parentContextWheelCore);
                parentContextWheelCore.Hide(true);
            }

            // Set only in the third branch, where the anchor is a screen point and must be
            // converted with the UI camera rather than projected from the world.
            bool needToSetAnchoringPos = false;

            // The parent's follow target takes priority, so the child tracks the same Transform.
            if (parentContextWheelCore.FollowTarget != null)
            {
                TrackingSceneObj    = parentContextWheelCore.FollowTarget;
                TrackingPosition    = Vector3.positiveInfinity;
            }
            else if (!float.IsInfinity(parentContextWheelCore.FollowScenePosition.x))
            {
                TrackingPosition    = parentContextWheelCore.FollowScenePosition;
                TrackingSceneObj    = null;
            }
            else if (!float.IsInfinity(this.TrackingPosition.x))
            {
                // In this branch the parent's scene position is infinite, so the spawner's own
                // finite TrackingPosition is kept and used for the new wheel.
                needToSetAnchoringPos = true;
                TrackingSceneObj    = null;
            }
            else
            {
                return null;
            }

            if (_contextWheelPrefabDictionary.ContainsKey(contextWheelData.type))
            {
                GameObject newContextWheelObj = Instantiate(_contextWheelPrefabDictionary[contextWheelData.type]);

                newContextWheelObj.transform.SetParent(transform, false);
                GenericContextWheel newContextWheel = newContextWheelObj.GetComponent<GenericContextWheel>();

                // update the anchored position
                if (basedOnSceneSapece && TrackingSceneObj)
                {
                    newContextWheelObj.transform.SetParent(TrackingSceneObj, false);

                    newContextWheel.m_RectTransform.anchoredPosition = (Vector2)contextWheelData.sceneLocalPosOffset;

                    if (contextWheelData.overrideSceneScale != Vector3.zero)
                    {
                        newContextWheel.m_RectTransform.localScale           = contextWheelData.overrideSceneScale;
                    }
                }
                else
                {
                    RectTransform newContextWheeldRectTransform  = newContextWheelObj.GetComponent<RectTransform>();

                    Vector2         anchoredPos;

                    // Screen-point anchor: converted into the canvas as in the mouse spawn.
                    // Otherwise the world anchor, which is the tracked Transform's position if set
                    // or else TrackingPosition, is projected and scaled by proportion as in the
                    // Transform overload.
                    if (needToSetAnchoringPos)
                    {
                        RectTransformUtility.ScreenPointToLocalPointInRectangle
                        (
                            TrackingCanvasRect, 
                            TrackingPosition,
                            TrackingUICamera, 
                            out anchoredPos
                        );

                        newContextWheeldRectTransform.anchoredPosition      = anchoredPos;

                        newContextWheel.rootCanvasGroup.transform.localPosition = contextWheelData.localUISpacePosOffset;
                        newContextWheel.rootFadeTweener.UpdateStartLocalPos();
                    }
                    else
                    {
                        float rectCanvasWidth       = TrackingCanvasRect.sizeDelta.x;
                        float rectCanvasHeight      = TrackingCanvasRect.sizeDelta.y;
                        float screenPosXPercentage  = TrackingSceneCamera.WorldToScreenPoint(TrackingSceneObj ? TrackingSceneObj.position : TrackingPosition).x / Screen.width;
                        float screenPosYPercentage  = TrackingSceneCamera.WorldToScreenPoint(TrackingSceneObj ? TrackingSceneObj.position : TrackingPosition).y / Screen.height;

                        anchoredPos     = new Vector3(rectCanvasWidth * screenPosXPercentage - (rectCanvasWidth / 2), rectCanvasHeight * screenPosYPercentage - (rectCanvasHeight / 2));
                        newContextWheeldRectTransform.anchoredPosition = anchoredPos;

                        newContextWheel.rootCanvasGroup.transform.localPosition = contextWheelData.localUISpacePosOffset;
                        newContextWheel.rootFadeTweener.UpdateStartLocalPos();
                    }

                    if (contextWheelData.overrideUISpaceScale != Vector3.zero)
                    {
                        newContextWheeldRectTransform.localScale           = contextWheelData.overrideUISpaceScale;
                    }
                }

                // pre-initialize it
                if (TrackingSceneObj != null)
                {
                    // Transform anchor: the wheel is given the same target as the parent.
                    newContextWheel.PreInitialize(contextWheelData, this, basedOnSceneSapece, TrackingSceneObj, customData: customData);
                }
                else if (!float.IsInfinity(TrackingPosition.x))
                {
                    // Point anchor, either the parent's scene position or this spawner's screen
                    // point, passed as the followed position.
                    newContextWheel.PreInitialize(contextWheelData, this, TrackingPosition, customData: customData);
                }
                else
                {
                    return null;
                }

                ContextWheelDisplayed.Add(newContextWheel);

                OnContextWheelSpawned?.Invoke(newContextWheel);

                return newContextWheel;
            }

            return null;
        }

        /// <summary>
        /// Only listed wheels are hidden. An unlisted one returns false and leaves the tracking
        /// state untouched.
        /// </summary>
        public virtual bool HideContextWheel(GenericContextWheel contextWheel)
        {
            if (ContextWheelDisplayed.Contains(contextWheel))
            {
                ContextWheelDisplayed.Remove(contextWheel);

                contextWheel.Hide(true);

                // Clears the tracked object and position so the next tap on the same target opens
                // a wheel instead of toggling it off.
                TrackingSceneObj = null;
                TrackingPosition = Vector3.positiveInfinity;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Destroys every listed wheel outright instead of hiding it, and resets tracking. Destroy
        /// takes effect at the end of the frame, so each wheel's coroutines are stopped first and
        /// none of them runs again before the wheel goes.
        /// </summary>
        public virtual void CleanUpWhenExit()
        {
            if (ContextWheelDisplayed == null)
            {
                return;
            }

            TrackingSceneObj = null;
            TrackingPosition = Vector3.positiveInfinity;

            // Tracking is reset before this early return, so an empty list still ends with nothing
            // tracked.
            if (ContextWheelDisplayed.Count == 0)
            {
                return;
            }

            // Walks from the end so that removing entries doesn't shift the ones still to visit.
            for (int i = ContextWheelDisplayed.Count - 1; i >= 0; i--)
            {
                GenericContextWheel _contextWheel = ContextWheelDisplayed[i];
                // Removed before the null check. Entries whose objects were already destroyed
                // compare equal to null in Unity, so they are dropped from the list without a
                // Destroy call.
                ContextWheelDisplayed.Remove(_contextWheel);

                if (_contextWheel == null)
                {
                    continue;
                }

                _contextWheel.StopAllCoroutines();

                Destroy(_contextWheel.gameObject);
            }
        }
    }
}
