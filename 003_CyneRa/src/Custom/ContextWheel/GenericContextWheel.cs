/*
 * Runs one pop-up context menu, a radial wheel or drop-down list, that a spawner creates and
 * controls. One PreInitialize overload must run before Start. Start checks the distance rule,
 * spawns and fans out a button per action, fades in and, after a delay, sets HasInitialized so
 * input counts. Update hides the wheel through the spawner when the distance rule fails or a left
 * click ends over no button. LateUpdate keeps the wheel on its target, turning it to the camera in
 * scene space or mapping it onto the canvas in screen space. Hiding collapses the buttons, fades
 * out and may destroy the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Custom.Tool;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Custom.ContextWheel
{
    public class GenericContextWheel : MonoBehaviour
    {
        [Header("Core Components")]
        public RectTransform m_RectTransform;
        public CanvasGroup rootCanvasGroup;
        public FadeMoveTweener
             rootFadeTweener;
        public Button backOrHideButton;
        public TextMeshProUGUI centerTextLabel;

        [Header("Prefabs")]
        public GameObject contextWheelButtonPrefab;

        [Header("Settings - DefaultWheel")]
        public ContextWheelDisplayType displayType;
        /// <summary>
        /// Every Hide call overwrites this, and OnHideComplete reads it to decide whether to
        /// destroy the object.
        /// </summary>
        public bool autoDestroyAfterHide = true;
        /// <summary>
        /// Radius of the wheel layout, and in drop-down mode the vertical spacing between rows.
        /// </summary>
        public float expandRadius = 100;
        public float expandDuration = 0.5f;
        /// <summary>
        /// Button i starts its move i times this later; at 0.1 the third button (index 2) waits 0.2
        /// seconds.
        /// </summary>
        public float expandDelayGap = 0.1f;
        public float hideDuration = 0.5f;
        public float sceneSpaceItemFacingLerpDuration = 1.0f;
        /// <summary>
        /// Until this delay ends HasInitialized stays false, so Update's click-outside test and the
        /// back button are ignored.
        /// </summary>
        [Range(0.1f, 5f)]
        public float delayInitializeTime = 0.1f;


        [Header("Settings - DropDownMenu")]
        public float dropDownTopPadding = 10f;
        public float dropDownHorizontalOffset = 65f;

        [Header("Settings - Fade")]
        public float wheelFadeInDuration = 0.5f;
        public float wheelFadeOutDuration = 0.5f;

        [Header("Settings - Visible")]
        public bool isVisiableWithinDistance;
        public float visibleDistance = 5;

        public Action<GenericContextWheel> OnContextWheelDisplay;
        public Action<GenericContextWheel> OnContextWheelHide;
        public Action<GenericContextWheel> OnContextWheelHideComplete;

        protected Coroutine _delayInitializeCoroutine;
        protected Coroutine _sceneSapceLerpingCoroutine;
        public List<GenericContextWheelButton> SpawnedContextButtons { get; protected set; } = new List<GenericContextWheelButton>();
        public object CustomData { get; protected set; }
        public bool HasInitialized { get; protected set; } = false;
        public bool BasedOnSceneSapece { get; protected set; } = false;
        public bool IsSceneSpaceItemFaceLerping { get; protected set; } = false;
        public Canvas LocalObjectCanvas { get; protected set; }
        public Transform FollowTarget { get; protected set; }
        /// <summary>
        /// Positive infinity means no fixed point; the checks test only the x component for
        /// infinity.
        /// </summary>
        public Vector3 FollowScenePosition { get; protected set; } = Vector3.positiveInfinity;
        public Transform VisibleDistanceCenterTarget { get; protected set; }
        public GenericContextWheelSpawner ParentSpawner { get; protected set; }
        /// <summary>
        /// This is set from outside; at mouse release, Update treats null as a click outside every
        /// button.
        /// </summary>
        public GenericContextWheelButton CurrentHoveredOnButton { get; set; }
        public GenericContextWeelData LocalContextWheelData { get; protected set; }

        /// <summary>
        /// Both branches use ParentSpawner, so PreInitialize has to have run before the first
        /// frame.
        /// </summary>
        protected virtual void Start()
        {
            if (CheckDisplayConditions())
            {
                OnDisplay();
                InitBackOrHideButton();
                DelayInitialize(delayInitializeTime);
            }
            else
            {
                //Destroy Self
                ParentSpawner.HideContextWheel(this);
            }
        }

        protected virtual void Update()
        {
            if (!CheckDisplayConditions())
            {
                //Just hide, avoiding over-hiding re-trigger
                ParentSpawner.HideContextWheel(this);
            }
            else
            {
                //Auto testing for wheel hiding when clicked on the none-button area
                if (HasInitialized && Input.GetMouseButtonUp(0))
                {
                    //This is hover testing
                    if (CurrentHoveredOnButton == null)
                    {
                        ParentSpawner.HideContextWheel(this);
                    }
                }
            }
        }

        protected virtual void LateUpdate()
        {
            if (FollowTarget)
            {
                //Scene Space
                if (BasedOnSceneSapece)
                {

                    //Lerp root's rotation to face center camera
                    Quaternion endValue = Quaternion.LookRotation(rootCanvasGroup.transform.position - ParentSpawner.TrackingSceneCamera.transform.position, transform.up);

                    // A new turn starts only when none is running. The flag is set here and
                    // cleared when the turn ends.
                    if (!IsSceneSpaceItemFaceLerping)
                    {
                        IsSceneSpaceItemFaceLerping = true;
                        // endValue is fixed when a turn starts. Once the turn finishes, the next
                        // LateUpdate starts another, so a moving camera is followed in steps of
                        // sceneSpaceItemFacingLerpDuration.
                        _sceneSapceLerpingCoroutine = StartCoroutine(LerpRootRotationSceneSpace(endValue, sceneSpaceItemFacingLerpDuration));
                    }

                }
                //Screen Space
                else
                {
                    // A negative z from WorldToScreenPoint means the target is behind the camera,
                    // so the wheel is hidden and not placed this frame.
                    if (ParentSpawner.TrackingSceneCamera.WorldToScreenPoint(FollowTarget.position).z < 0)//target is behind camera
                    {
                        ParentSpawner.HideContextWheel(this);
                        return;
                    }



                    float width = ParentSpawner.TrackingCanvasRect.sizeDelta.x;
                    float height = ParentSpawner.TrackingCanvasRect.sizeDelta.y;
                    // Screen coordinates become fractions of the screen, then canvas units
                    // measured from the centre. Example: canvas 1920x1080, screen 1280x720, target
                    // at screen (960, 360) gives x 0.75 and y 0.5, so the position is (1920*0.75 -
                    // 960, 540 - 540) = (480, 0).
                    float x = ParentSpawner.TrackingSceneCamera.WorldToScreenPoint(FollowTarget.position).x / Screen.width;
                    float y = ParentSpawner.TrackingSceneCamera.WorldToScreenPoint(FollowTarget.position).y / Screen.height;

                    Vector3 newPos = new Vector3(width * x - width / 2, y * height - height / 2);

                    // The result lines up with the target when the wheel's anchor is the canvas
                    // centre.
                    m_RectTransform.anchoredPosition = newPos;
                }
            }
            else if(!float.IsInfinity(FollowScenePosition.x))
            {
                float width = ParentSpawner.TrackingCanvasRect.sizeDelta.x;
                float height = ParentSpawner.TrackingCanvasRect.sizeDelta.y;
                float x = ParentSpawner.TrackingSceneCamera.WorldToScreenPoint(FollowScenePosition).x / Screen.width;
                float y = ParentSpawner.TrackingSceneCamera.WorldToScreenPoint(FollowScenePosition).y / Screen.height;

                Vector3 newPos = new Vector3(width * x - width / 2, y * height - height / 2);

                m_RectTransform.anchoredPosition = newPos;
            }
        }

        /// <summary>
        /// Without a center target, CheckDisplayConditions always passes.
        /// </summary>
        public virtual void SetVisibleCenterTarget(Transform dynamicVisibleCenterTarget)
        {
            VisibleDistanceCenterTarget = dynamicVisibleCenterTarget;
        }

        /// <summary>
        /// Screen-space wheels move to the UI layer. Scene-space ones get a Canvas on the root,
        /// added only once even if this runs again.
        /// </summary>
        public virtual void PreInitialize(GenericContextWeelData data, GenericContextWheelSpawner spawner, bool basedOnSceneSapece, Transform followTarget, object customData)
        {
            ParentSpawner = spawner;
            LocalContextWheelData = data;
            BasedOnSceneSapece = basedOnSceneSapece;
            FollowTarget = followTarget;
            CustomData = customData;

            if (!BasedOnSceneSapece)
            {
                gameObject.layer = LayerMask.NameToLayer("UI");
            }
            else
            {
                if (LocalObjectCanvas == null)
                {
                    LocalObjectCanvas = rootCanvasGroup.gameObject.AddComponent<Canvas>();
                }
            }

        }

        /// <summary>
        /// Tracks a fixed world point instead of a Transform; FollowTarget keeps whatever value it
        /// had.
        /// </summary>
        public virtual void PreInitialize(GenericContextWeelData data, GenericContextWheelSpawner spawner, Vector3 followTargetPos, object customData)
        {
            ParentSpawner = spawner;
            LocalContextWheelData = data;
            BasedOnSceneSapece = false;//Only available for screen space
            FollowScenePosition = followTargetPos;
            CustomData = customData;

            if (!BasedOnSceneSapece)
            {
                gameObject.layer = LayerMask.NameToLayer("UI");
            }
        }

        /// <summary>
        /// The flag set here decides in OnHideComplete whether the object is destroyed after the
        /// fade.
        /// </summary>
        public virtual void Hide(bool autoDestroy = true)
        {
            autoDestroyAfterHide = autoDestroy;
            OnHide();
        }

        /// <summary>
        /// Shows a wheel hidden with Hide(false) again. It also restarts the input delay, since
        /// OnHide cleared HasInitialized.
        /// </summary>
        public virtual void ReDisplay()
        {
            rootFadeTweener.ShowUI();
            // The buttons OnHide drew into the centre fan out again.
            for (int btnIndex = 0; btnIndex < SpawnedContextButtons.Count; btnIndex++)
                SpawnedContextButtons[btnIndex].LerpToLocalPos(GetBtnLerpPos(displayType, btnIndex), expandDuration, expandDelayGap * btnIndex);
            if (!HasInitialized)
            {
                DelayInitialize(delayInitializeTime);
            }
        }

        /// <summary>
        /// Each frame blends from the rotation at start toward endValue by time/duration. It then
        /// snaps to endValue and clears the flag so LateUpdate may start the next turn; with a
        /// duration of zero it snaps at once.
        /// </summary>
        protected virtual IEnumerator LerpRootRotationSceneSpace(Quaternion endValue, float duration)
        {
            float time = 0;
            Quaternion startValue = rootCanvasGroup.transform.rotation;

            while (time < duration)
            {

                rootCanvasGroup.transform.rotation = Quaternion.Lerp(startValue, endValue, time / duration);
                time += Time.deltaTime;
                yield return null;
            }

            rootCanvasGroup.transform.rotation = endValue;

            IsSceneSpaceItemFaceLerping = false;

        }

        /// <summary>
        /// Fails only when the distance rule is on, a center target is set, and the followed
        /// Transform or fixed point is farther than visibleDistance. With visibleDistance 5, a
        /// distance of 5.0 shows and 5.01 hides. With neither a Transform nor a fixed point it
        /// passes.
        /// </summary>
        protected virtual bool CheckDisplayConditions()
        {
            if (isVisiableWithinDistance)
            {
                //No center target, auto pass check
                if (VisibleDistanceCenterTarget == null)
                {
                    return true;
                }

                //Tied to scene object
                if (FollowTarget != null)
                {
                    if (Vector3.Distance(VisibleDistanceCenterTarget.position, FollowTarget.position) <= visibleDistance)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                //Free scene space
                else if(!float.IsInfinity(FollowScenePosition.x))
                {
                    if (Vector3.Distance(VisibleDistanceCenterTarget.position, FollowScenePosition) <= visibleDistance)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Buttons are spawned under the root and added to SpawnedContextButtons in action order. A
        /// button's list index therefore matches the index GetBtnLerpPos used, which ReDisplay
        /// depends on.
        /// </summary>
        protected virtual void OnDisplay()
        {
            if (LocalContextWheelData != null && LocalContextWheelData.contextWheelActions != null)
            {

                for (int actionIndex = 0; actionIndex < LocalContextWheelData.contextWheelActions.Count; actionIndex++)
                {
                    GameObject generatedButtonObject = Instantiate(contextWheelButtonPrefab, rootCanvasGroup.transform);
                    GenericContextWheelButton generatedButtonComponent = generatedButtonObject.GetComponent<GenericContextWheelButton>();
                    generatedButtonComponent.InitUI(LocalContextWheelData.contextWheelActions[actionIndex], this, BasedOnSceneSapece);

                    Vector3 buttonLerpPos = GetBtnLerpPos(displayType, actionIndex);
                    generatedButtonComponent.LerpToLocalPos( buttonLerpPos, expandDuration, expandDelayGap * actionIndex);
                    SpawnedContextButtons.Add(generatedButtonComponent);
                }

            }
            //Align center button
            if (backOrHideButton && rootCanvasGroup)
            {
                backOrHideButton.transform.localPosition = rootCanvasGroup.transform.localPosition;
            }
            //Fade
            rootFadeTweener.Duration = wheelFadeInDuration;
            // Showing and hiding share the tweener's Duration, so it is set again before each.
            rootFadeTweener.ShowUI();

            OnContextWheelDisplay?.Invoke(this);
        }

        /// <summary>
        /// Drop-down: rows go down by expandRadius; index 2 with radius 100, padding 10 and offset
        /// 65 gives (65, -210, 0). Two actions: the angle step is 2π/4 at odd multiples, so index 0
        /// at π/2 lands on (100, 0) and index 1 at 3π/2 on (-100, 0), side by side. Three or more:
        /// evenly spaced from the top going clockwise, since x uses sin; four actions give top,
        /// right, bottom, left. A single action stays at the centre.
        /// </summary>
        protected virtual Vector3 GetBtnLerpPos(ContextWheelDisplayType type, int btnIndex)
        {
            Vector3 retPos = Vector3.zero;

            if (type == ContextWheelDisplayType.DropDownMenu)
            {
                retPos = new Vector3(dropDownHorizontalOffset, -btnIndex * expandRadius - dropDownTopPadding, 0);
            }
            else
            {
                //Two options, arranging them horizontally
                if (LocalContextWheelData.contextWheelActions.Count == 2)
                {

                    float rad = (Mathf.PI * 2 / (LocalContextWheelData.contextWheelActions.Count + 2)) * (btnIndex * 2 + 1);
                    float x = Mathf.Sin(rad);
                    float y = Mathf.Cos(rad);


                    retPos = new Vector3(x, y, 0) * expandRadius;
                }
                //Multiple options
                else if (LocalContextWheelData.contextWheelActions.Count > 2)
                {
                    float rad = (Mathf.PI * 2 / LocalContextWheelData.contextWheelActions.Count) * btnIndex;
                    float x = Mathf.Sin(rad);
                    float y = Mathf.Cos(rad);

                    retPos = new Vector3(x, y, 0) * expandRadius;
                }
            }
            return retPos;
        }

        protected virtual void OnHide()
        {
            //Stop accepting user input
            HasInitialized = false;

            // All buttons draw back to the centre together, with no stagger.
            for (int btnIndex = 0; btnIndex < SpawnedContextButtons.Count; btnIndex++)
            {
                SpawnedContextButtons[btnIndex].LerpToLocalPos(
                    Vector3.zero,
                    hideDuration,
                    0
                    );
            }
            //Fade

            rootFadeTweener.Duration = wheelFadeOutDuration;
            // Removing before adding keeps a single OnHideComplete subscription however often the
            // wheel is hidden.
            rootFadeTweener.OnHideCompleted -= OnHideComplete;
            rootFadeTweener.OnHideCompleted += OnHideComplete;
            rootFadeTweener.HideUI();

            OnContextWheelHide?.Invoke(this);
        }

        /// <summary>
        /// Listeners get the event before Destroy is requested, while the object is still valid.
        /// </summary>
        protected virtual void OnHideComplete()
        {
            OnContextWheelHideComplete?.Invoke(this);
            if (autoDestroyAfterHide)
            {
                Destroy(gameObject);
            }

        }


        /// <summary>
        /// Any pending timer is stopped first, so calling again restarts the full delay rather than
        /// running two.
        /// </summary>
        protected void DelayInitialize(float delayTime)
        {
            if (_delayInitializeCoroutine != null)
            {
                StopCoroutine(_delayInitializeCoroutine);
                _delayInitializeCoroutine = null;
            }

            _delayInitializeCoroutine = StartCoroutine(DelayInitializeEum(delayTime));
        }

        /// <summary>
        /// WaitForSeconds runs on scaled time, so with Time.timeScale at 0 input never becomes
        /// enabled.
        /// </summary>
        protected IEnumerator DelayInitializeEum(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            HasInitialized = true;
        }

        /// <summary>
        /// RemoveAllListeners clears runtime listeners, so repeated calls leave just one.
        /// Persistent listeners set in the Inspector are not removed by it.
        /// </summary>
        protected virtual void InitBackOrHideButton()
        {
            if (backOrHideButton)
            {
                backOrHideButton.onClick.RemoveAllListeners();
                backOrHideButton.onClick.AddListener(OnBackOrHideButtonClicked);
            }
        }

        /// <summary>
        /// Ignored until the input delay has passed. The spawner receives this wheel and the same
        /// CustomData, and decides how the parent-level wheel replaces it.
        /// </summary>
        protected virtual void OnBackOrHideButtonClicked()
        {
            if (HasInitialized)
            {
                //Back, display previous level
                if (LocalContextWheelData.ParentData)
                {
                    ParentSpawner.SpawnNestedContextWheel(LocalContextWheelData.ParentData, this, CustomData);
                }
                else//Hide
                {
                    ParentSpawner.HideContextWheel(this);
                }
            }
        }

    }
}
