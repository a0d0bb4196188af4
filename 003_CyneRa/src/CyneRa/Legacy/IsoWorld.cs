/*
 * Drives the isometric home world. It shows or hides the world root, walks the hero by NavMesh,
 * and runs the daily-challenge notice board with its countdown to midnight. ToggleVisibility is
 * the hub: showing places the hero at the exit for heroLocation, starts the playlist and may
 * advance onboarding, and hiding stops audio, prompts and tweens and turns the editor cameras back
 * on. While the world is active, Update sets two ambient loop volumes from the hero's distances
 * and schedules the mission maker's waves. Awake must run before UpdateNoticeBoard, because it
 * captures the label layout that the non-Arabic branch restores.
 */
using DarkTonic.MasterAudio;
using System;
using UnityEngine;
namespace CyneRa.Legacy
{
    public class IsoWorld : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and used by BackFromDailyChallenge to reach this object's fields, so the
        /// last IsoWorld to wake is the one every caller sees.
        /// </summary>
        public static IsoWorld Instance;

        public bool visible;
        public GameObject isoWorldRoot;
        public GameObject cameraTarget;
        public AnimationCurve environmentalAudioCurve;
        public Animator trainingLabPromptHand;

        public Transform worldUnlockedCameraTarget;
        public Transform trainingLabCameraTarget;
        public Transform challengeCentralCameraTarget;
        public Transform trainingCharacterDefaultTrans;
        /// <summary>
        /// Picks the target by onboarding enum order. Phases up to ReadyForCurriculumIntro give the
        /// training lab, later phases up to UnlockWorldIntro give challenge central, and anything
        /// after that gives the unlocked-world target. This getter does not look at
        /// onboardingActive.
        /// </summary>
        public Transform IsoCameraTarget
        {
            get
            {
                {
                    if (Onboarding.Instance.phase <= Onboarding.Phase.UnlockWorldIntro)
                    {
                        return Onboarding.Instance.phase <= Onboarding.Phase.ReadyForCurriculumIntro ? trainingLabCameraTarget : challengeCentralCameraTarget;

                    }
                    else
                    {
                        return worldUnlockedCameraTarget;
                    }
                }
            }
        }

        public float worldUnlockedIsoCameraSize;
        public float worldLockedIsoCameraSize;
        /// <summary>
        /// The locked size applies only while onboarding is active and the phase is at or before
        /// UnlockWorldIntro. Inactive onboarding or any later phase gives the unlocked size.
        /// </summary>
        public float IsoCameraSize
        {
            get
            {
                {
                    if (Onboarding.Instance.phase <= Onboarding.Phase.UnlockWorldIntro && Onboarding.Instance.onboardingActive)
                    {
                        return worldLockedIsoCameraSize;
                    }
                    else
                    {
                        return worldUnlockedIsoCameraSize;
                    }
                }
            }
        }
        public Camera isoWorldCamera;
        public Transform speechBubbleParent;
        public GameObject mainSquare;
        public GameObject arcadeInterior;
        public GameObject trainingLab;
        public Animator noticeBoardAnim;
        public TweenColor dailyScreenTween;
        public UILabel dailyScreenTitle;
        public UILabel dailyScreenDescription;
        public bool lookingAtDailyChallenge;
        public UILabel dailyCounterHours;
        public UILabel dailyCounterMinutes;
        public UILabel dailyCounterSeconds;
        public GameObject noticeBoardUi;
        public	UISprite dailyButtonBackgroundSprite;
        public UISprite dailyButtonIconSprite;
        public UILabel	dailyButtonLabel;
        public GameObject dailyIconButton;
        public GameObject dailyOfflineImage;
        public ParticleSystem launchParticle;
        public GameObject clickMarker;
        public GameObject competitionHallM;
        public GameObject hero;
        public Transform currentMapDefaultCameraTarget;
        public Transform doorToEnter;
        public GameObject[] buildings;
        public GameObject[] buildingComponentsToDisable;
        public DoorType heroLocation = DoorType.academy;
        public DoorType approachingLocation = DoorType.academy;
        public Transform newAccountCameraTarget;
        public Transform[] heroExitRoomTransforms;
        public MECharacter missionMakerCharacter;

        public Rocketship RocketPad;
        public Rocketship RocketFlight;
        public PlaySoundResult _loopChallengeCentral;
        public PlaySoundResult _loopRocketPad;

        /// <summary>
        /// Raised at the end of each ToggleVisibility call that changes state, with the new
        /// visibility.
        /// </summary>
        public static Action<bool> OnHomeWorldVisibilityChanged;

        /// <summary>
        /// Time.time of the next mission-maker wave. A value of 0 means nothing is scheduled yet,
        /// which Update treats as a first pass that only schedules.
        /// </summary>
        private float _nextWave;
        private Animator _clickAnim;
        private bool _updatingNoticeBoard = false;
        /// <summary>
        /// The midnight the countdown aims at. It stays default(DateTime) until Update or
        /// UpdateNoticeBoard sets it.
        /// </summary>
        private DateTime _nextChallengeDay;
        private NGUIText.Alignment originalTitleLabelAlignment;
        private NGUIText.Alignment originalSubtitleLabelAlignment;
        private float originalCountdownXPosition;
        /// <summary>
        /// Set once Arabic layout has been applied, so later non-Arabic refreshes know the labels
        /// need their captured layout back.
        /// </summary>
        private bool hasBeenArabic;

        void Awake()
        {
            Instance = this;
            hero = ReferenceManagerSplash.Instance.editorHero.gameObject;

            // iTween's RotateBy counts in whole turns, so this spins the hall once around z every
            // 12 seconds and loops forever.
            iTween.RotateBy(competitionHallM, iTween.Hash(
                "z", 1,
                "time", 12f,
                "easetype", "linear",
                "looptype", "loop"
            ));

            _clickAnim = clickMarker.GetComponent<Animator>();

            // Captured before UpdateNoticeBoard can switch the labels to right-aligned Arabic
            // layout. The non-Arabic branch restores exactly these values.
            originalTitleLabelAlignment = dailyScreenTitle.alignment;
            originalSubtitleLabelAlignment = dailyScreenDescription.alignment;
            originalCountdownXPosition = dailyCounterHours.transform.parent.transform.localPosition.x;
        }
        
        void Update()
        {
            if(lookingAtDailyChallenge && noticeBoardAnim.gameObject.activeInHierarchy)
            {
				// Only reached while the board is being viewed and its animator is in the active
				// hierarchy.
				DateTime now = System.DateTime.Now;
				DateTime offset = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                // If nothing has set a target yet, it becomes the coming midnight. At 21:30, for
                // example, the offset is today 00:00 and the target is tomorrow 00:00, two and a
                // half hours away.
                if (_nextChallengeDay == default(DateTime))
                    _nextChallengeDay = offset.AddHours(24.0);
                DateTime nextChallengeDay = _nextChallengeDay;
				TimeSpan ts = nextChallengeDay - System.DateTime.Now;

                // Uses the Hours component rather than TotalHours, which is enough because a valid
                // target is always less than 24 hours away.
                dailyCounterHours.text = ts.Hours.ToString("00");
                dailyCounterMinutes.text = ts.Minutes.ToString("00");
                dailyCounterSeconds.text = ts.Seconds.ToString("00");

                // The target is kept until the board refreshes, so ts turns negative once midnight
                // passes and UpdateNoticeBoard runs; the flag only guards against re-entry.
                if (ts < System.TimeSpan.Zero && !_updatingNoticeBoard)
                {
                    UpdateNoticeBoard();
                }
            }

            // Ambient loops and mission-maker waves only run while the world is on screen.
            if (isoWorldRoot.activeInHierarchy)
            {
                // Each frame, the hero's distance to building index 5 goes through
                // environmentalAudioCurve to give the TeleporterLoop volume.
                float distance = (buildings[5].transform.position - hero.transform.position).magnitude;
                float targetVolume = environmentalAudioCurve.Evaluate(distance);

                // The loop is restarted whenever its group has stopped, and the stored handle is
                // then re-adjusted every frame.
                if (!MasterAudio.IsSoundGroupPlaying("TeleporterLoop"))
                    _loopChallengeCentral = MasterAudio.PlaySound("TeleporterLoop");
                if (_loopChallengeCentral != null)
                    _loopChallengeCentral.ActingVariation.AdjustVolume(targetVolume);

                // Same scheme for RocketLoop, measured from building index 7.
                float rocketPadDistance = (buildings[7].transform.position - hero.transform.position).magnitude;
                float rocketVolume = environmentalAudioCurve.Evaluate(rocketPadDistance);

                if (!MasterAudio.IsSoundGroupPlaying("RocketLoop"))
                    _loopRocketPad = MasterAudio.PlaySound("RocketLoop");
                if (_loopRocketPad != null)
                    _loopRocketPad.ActingVariation.AdjustVolume(rocketVolume);
                
                // Waves happen only while missions are waiting and the character is not engaged.
                if (SocialManager.Instance.waitingMissions.Count > 0)
                {
                    if (Time.time > _nextWave && !missionMakerCharacter.IsEngaged)
                    {
                        // When _nextWave is still 0, this pass only schedules the first wave 4
                        // seconds out.
                        if (_nextWave != 0)
                        {
                            // Integer Random.Range excludes its upper bound, so this picks 1 or 2,
                            // giving urgent1 or urgent2.
                            int index = UnityEngine.Random.Range(1, 3);
                            missionMakerCharacter.PlayAnimation("urgent" + index, 0.0f);
                            MasterAudio.PlaySoundAndForget("PicklesChirp", 0.3f);

                            // The hey starts 0.3 to 0.6 seconds after the first chirp, and the
                            // second chirp follows 1.0 to 1.3 seconds after the hey. For example,
                            // 0.45 then 0.45 + 1.0 + 0.2 = 1.65.
                            float soundDelay = 0.3f + UnityEngine.Random.Range(0.0f, 0.3f);
                            MasterAudio.PlaySoundAndForget("PicklesHey", 0.5f, null, soundDelay);

                            soundDelay = soundDelay + 1.0f + UnityEngine.Random.Range(0.0f, 0.3f);
                            MasterAudio.PlaySoundAndForget("PicklesChirp", 0.3f, null, soundDelay);

                            // Integer range, so the next wave comes 5 to 9 whole seconds later.
                            _nextWave = Time.time + UnityEngine.Random.Range(5, 10);
                        }
                        else
						{
							_nextWave = Time.time + 4;
						}
                    }
				}
            }
        }

        /// <summary>
        /// Refreshes the board from the current daily challenge: text, layout direction, offline
        /// state, button icon, colour, size and label. It also moves the countdown target to the
        /// next midnight, so Update's countdown is positive again after a single call.
        /// </summary>
        public void UpdateNoticeBoard()
        {
            _updatingNoticeBoard = true;
            // DateTime.Today.AddDays(1) is tomorrow at 00:00, so after a refresh just past
            // midnight the countdown restarts near 24:00:00.
            _nextChallengeDay = DateTime.Today.AddDays(1);
            Challenge dailyChallenge = MakerAssets.Instance.GetDailyChallenge();

            string title = dailyChallenge.title;
            string subTitle = dailyChallenge.subtitle;

            Transform labelTransform = dailyCounterHours.parent.transform;
            // For Arabic, the text is shaped, the labels are right-aligned and the countdown moves
            // to x 167. The other branch undoes this only if Arabic was applied earlier, and
            // otherwise leaves the layout untouched.
            if (global::ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
            {
                hasBeenArabic = true;
                title = global::ArabicSupport.ArabicFixer.Fix(title, true);
                subTitle = global::ArabicSupport.ArabicFixer.Fix(subTitle, true);
                dailyScreenTitle.alignment = NGUIText.Alignment.Right;
                dailyScreenDescription.alignment = NGUIText.Alignment.Right;
                dailyCounterHours.parent.transform.localPosition = new Vector3(167f, 
                    labelTransform.localPosition.y, labelTransform.localPosition.z);
            }
            else
            {
				if (hasBeenArabic)
				{
					dailyScreenTitle.alignment = originalTitleLabelAlignment;
					dailyScreenDescription.alignment = originalSubtitleLabelAlignment;
					labelTransform.localPosition = new Vector3(originalCountdownXPosition,
						labelTransform.localPosition.y, labelTransform.localPosition.z);
				}
            }

            dailyScreenTitle.text = title;
            dailyScreenDescription.text = subTitle;
            // A design is looked up only when the challenge names one.
            DesignInfo design = dailyChallenge.UserDesignUID != "" ? DesignManager.Instance.GetDesign(dailyChallenge.UserDesignUID) : null;

            // The offline image replaces the button when the challenge needs a user design, the
            // device is offline, and that design is missing or not loaded yet. In every other case
            // the button shows.
            bool showOfflineImage = dailyChallenge.UserDesignUID != "" && !SocialManager.Instance.m_bIsConnectedToInternet &&
				(design == null || !design.isDataLoaded);
            dailyOfflineImage.SetActive(showOfflineImage);
            dailyIconButton.gameObject.SetActive(!showOfflineImage);

            // Three states set the icon, background colour and size. Complete is checked first,
            // then no user design, then a user design.
            dailyButtonIconSprite.spriteName = (dailyChallenge.Status == "complete" ? "MAK_Finish Buttons_Finish Flag" : (string.IsNullOrEmpty(dailyChallenge.UserDesignUID) ? "MAK_Challenge - Green Flag 80px" : "MAK_Challenge - Yellow Flag 80px"));
            dailyButtonBackgroundSprite.color = (dailyChallenge.Status == "complete" ? new Color(242 / 255f, 123 / 255f, 125 / 255f) : (string.IsNullOrEmpty(dailyChallenge.UserDesignUID) ? new Color(253 / 255f, 190 / 255f, 56 / 255f) : new Color(130 / 255f, 188 / 255f, 0f)));
            dailyButtonIconSprite.width = dailyChallenge.Status == "complete" ? 63 : 74;
            dailyButtonIconSprite.height = dailyChallenge.Status == "complete" ? 63 : 70;
                        
            SmartLocalization.LanguageManager lm = SmartLocalization.LanguageManager.Instance;
            string editLabel = lm.GetTextValue("ButtonLabelEdit");
            string startLabel = lm.GetTextValue("ButtonStart");

            // Complete or started challenges get the Edit label, and any other status gets Start.
            dailyButtonLabel.text = ((dailyChallenge.Status == "complete") || (dailyChallenge.Status == "started") ? editLabel : startLabel);

            _updatingNoticeBoard = false;
        }

        /// <summary>
        /// Calls that match the current state return immediately, so the setup and teardown below
        /// run only on a real change.
        /// </summary>
        public void ToggleVisibility(bool show)
        {
            if (show == isoWorldRoot.activeInHierarchy)
            {
                return;
            }
    
            // The teacher dashboard button is visible only while the world is shown.
            UserSettings.Instance.dashboardButton.SetActive(SocialManager.Instance.isTeacher & show);

            if (show)
            {
                HeroExitRoom();
                MasterAudio.StartPlaylist("IsoWorld");  
            }
            else
            {
                // Hide teardown: release engaged characters, close challenge popups and prompts,
                // stop the camera-target tween, hide the click marker, and stop the playlist and
                // both loops.
                MECharacterManager.Instance.DisengageAll(true);
                ChallengeManager.Instance.popupTutorialUnlockedAt.SetActive(false);
                ChallengeManager.Instance.popupTutorialGameZoneLocked.SetActive(false);
                ChallengeManager.Instance.HideNewRoomPrompt();
                iTween.Stop(cameraTarget);
				clickMarker.SetActive(false);

                trainingLabPromptHand.gameObject.SetActive(false);
                // Cancels the delayed prompt hand that the show branch schedules with Invoke, so
                // it cannot appear after leaving the world.
                ChallengeManager.Instance.CancelInvoke("ShowTrainingLabPromptHand");
                MasterAudio.StopPlaylist();
                MasterAudio.StopAllOfSound("TeleporterLoop");
                MasterAudio.StopAllOfSound("RocketLoop");
            }
            
            isoWorldRoot.SetActive(show);
            visible = show;
            // Even when the world is shown, the hero stays hidden during the onboarding Intro
            // phase.
            hero.SetActive(show && (!Onboarding.Instance.onboardingActive || Onboarding.Instance.phase != Onboarding.Phase.Intro));
            // The notice board UI reappears only if it was being viewed when the world was hidden.
            noticeBoardUi.SetActive(show && lookingAtDailyChallenge);

            // These editor and UI cameras always take the opposite state to the world: on when it
            // is hidden, off when it is shown.
            ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.SetActive(!show);
            ReferenceManagerSplash.Instance.designBoundsCamera.gameObject.SetActive(!show);
            ReferenceManagerStart.Instance.otherUICamera.gameObject.SetActive(!show);
            ReferenceManagerStart.Instance.uiBarsEditorScreenCamera.gameObject.SetActive(!show);
            
            //Hero character coming and going from editor screen
            if (ReferenceManagerSplash.Instance.editorHero.anim != null) 
			{
                ReferenceManagerSplash.Instance.editorHero.SetIn3D(show);
				if (show) {
					ReferenceManagerSplash.Instance.editorHero.anim.Play("Idle");
				}
				else {
					ReferenceManagerSplash.Instance.editorHero.UpdateAnimation();
				}
			}

            // Movement, look-at and the NavMeshAgent run only in the world view, while
            // baseTransform is active only outside it.
            if (ReferenceManagerSplash.Instance.editorHero.avatarMovement != null) {
                ReferenceManagerSplash.Instance.editorHero.avatarMovement.enabled = show;
                ReferenceManagerSplash.Instance.editorHero.lookAt.enabled = show;
                ReferenceManagerSplash.Instance.editorHero.navMeshAgent.enabled = show;
            }
            ReferenceManagerSplash.Instance.editorHero.baseTransform.gameObject.SetActive(!show);

            if (!show)
            {
                // On hide the hero is parked at a fixed point, and the next show places it again
                // through HeroExitRoom.
                hero.transform.position = new Vector3(0.0f, 0.0f, 26.5f);
            }
                        
            // The rocket pad's launch state is reset on both show and hide.
            RocketPad.Launch(false);
                        
            if (show)
            {
                // Entering the world in either Ready phase completes that onboarding phase and
                // starts the next one.
                if (Onboarding.Instance.phase == Onboarding.Phase.ReadyForCurriculumIntro || Onboarding.Instance.phase == Onboarding.Phase.ReadyForUnlockWorldIntro)
                {
                    Onboarding.Instance.PhaseComplete();
                    Onboarding.Instance.StartPhase();
                }
            }
            // The mission maker appears once onboarding is off or has passed TrainingLabIntro.
            missionMakerCharacter.gameObject.SetActive(!Onboarding.Instance.onboardingActive || Onboarding.Instance.phase>Onboarding.Phase.TrainingLabIntro);

            if (show)
            {
				// Show "Click here" training lab prompt hand (not during intro training Q1)
				if ((!Onboarding.Instance.onboardingActive && !SocialManager.Instance.worldAvailableForUser) || (Onboarding.Instance.onboardingActive && Onboarding.Instance.phase > Onboarding.Phase.Intro && Onboarding.Instance.phase <= Onboarding.Phase.TrainingLabIntro && !NewsManager.Instance.newsModal.activeSelf))
				{
					// ChallengeManager runs the prompt after 4 seconds, and the hide branch
					// cancels it by the same method name.
					ChallengeManager.Instance.Invoke("ShowTrainingLabPromptHand", 4f);
				}
			}

            OnHomeWorldVisibilityChanged?.Invoke(show);
        }

        /// <summary>
        /// Returns true, with the collider's transform and the world hit point, when the cursor is
        /// over walkable ground, a door or the hero. An active ShapeExplorer root, or any hit on
        /// the listed UI layers through otherUICamera, blocks it. Every false result outputs null
        /// and Vector3.zero.
        /// </summary>
        public bool IsMouseOverWalkableTerrain(Vector2 currentMousePixels, out Transform hitTransform, out Vector3 mousePositionOnCanvas)
        {
            if (!ShapeExplorer.Instance.rootObject.activeInHierarchy)
            {
                int uiLayer = 1 << LayerMask.NameToLayer("UILayer") | 1 << LayerMask.NameToLayer("UIBars") |
                          1 << LayerMask.NameToLayer("PopupLoadDrawerItems") | 1 << LayerMask.NameToLayer("MoviePlayer") | 1 << LayerMask.NameToLayer("Popups");
                RaycastHit uiHit;
                if (Physics.Raycast(ReferenceManagerStart.Instance.otherUICamera.ScreenPointToRay(currentMousePixels), out uiHit, Mathf.Infinity, uiLayer))
                {
                    hitTransform = null;
                    mousePositionOnCanvas = Vector3.zero;
                    return false;
                }

                // Only colliders tagged Walkable, Door or Hero count; any other tagged hit falls
                // through to false.
                int layerMask = 1 << LayerMask.NameToLayer("Hero") | 1 << LayerMask.NameToLayer("UILayer") | 1 << LayerMask.NameToLayer("CarouselMenu");
                RaycastHit hit;
                if (Physics.Raycast(isoWorldCamera.ScreenPointToRay(currentMousePixels), out hit, Mathf.Infinity, layerMask))
                {
                    if (hit.collider.tag == "Walkable" || hit.collider.tag == "Door" || hit.collider.tag == "Hero")
                    {
                        hitTransform = hit.collider.transform;
                        mousePositionOnCanvas = hit.point;
                        return true;
                    }
                }
            }

            hitTransform = null;
            mousePositionOnCanvas = Vector3.zero;
            return false;
        }

        /// <summary>
        /// Walks the hero to a point and replays the click marker there. If the hero object is
        /// inactive nothing moves, but doorToEnter is still cleared.
        /// </summary>
        public void MoveHeroToLocation(Vector3 location)
        {
            doorToEnter = null;
            if (hero.activeSelf)
            {
                hero.GetComponent<UnityEngine.AI.NavMeshAgent>().SetDestination(location);
                clickMarker.transform.position = location;
                clickMarker.SetActive(true);
                // Restarting at normalized time 0 replays the marker animation even if it is
                // mid-play.
                _clickAnim.Play("click", -1, 0.0f);
            }
        }

        [Obsolete("Empty content")]
        public void ChangeMap(GameObject from, GameObject to)
        {
           
        }

        System.Collections.IEnumerator ZoomOutCamera()
        {
            yield return null;
            yield return null; // Takes two frames for navmesh/other effects to update.
            // Snaps the camera target to the map default, then zooms toward it, passing 440, the
            // same orthographic size SetCameraToDefaultView sets directly.
            cameraTarget.transform.position = currentMapDefaultCameraTarget.transform.position;
            CameraFader.Instance.ZoomCamera(isoWorldCamera, currentMapDefaultCameraTarget.position, 0.85f, 110.0f, 440.0f, "", null, null);
        }

        public void HeroExitRoom()
        {
            // Indexed by the DoorType value, so the array needs an entry for every door type up to
            // heroLocation.
            Transform heroExitTransform = heroExitRoomTransforms[(int) heroLocation];
            ManualHeroPlacement(heroExitTransform);
        }

        /// <summary>
        /// Teleports the hero. The NavMeshAgent is disabled while nextPosition and the transform
        /// are set, then re-enabled at the target. Rotation is copied from the target's local Euler
        /// angles.
        /// </summary>
        public void ManualHeroPlacement(Transform targetTransform)
        {
            hero.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled = false;
            hero.GetComponent<UnityEngine.AI.NavMeshAgent>().nextPosition = targetTransform.position;
            hero.transform.position = targetTransform.position;
            hero.transform.eulerAngles = targetTransform.localEulerAngles;
            hero.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled = true;
        }

        public void ShowDailyChallenge()
        {
            // When the world root is inactive, the viewing state is cleared instead of opened.
            if (!isoWorldRoot.activeSelf)
            {
                ResetLookingAtDailyChallenge();
                return;
            }
            lookingAtDailyChallenge = true;
            // The board animation slows to a tenth while viewed, and ResetLookingAtDailyChallenge
            // sets it back to 1.
            noticeBoardAnim.speed = 0.1f;
            noticeBoardUi.SetActive(true);
        }

        /// <summary>
        /// Cuts straight to the default view. Tweens on the camera target and camera are stopped
        /// first so neither overrides the snapped values.
        /// </summary>
        public void SetCameraToDefaultView()
        {
            ChallengeManager.Instance.currentLocation = ChallengeManager.ChallengeLocation.navigationMap;
            iTween.Stop(cameraTarget);
            iTween.Stop(isoWorldCamera.gameObject);
            isoWorldCamera.orthographicSize = 440.0f;
            cameraTarget.transform.position = currentMapDefaultCameraTarget.position;
            cameraTarget.transform.rotation = currentMapDefaultCameraTarget.rotation;
        }

        public void BackFromDailyChallenge()
        {
            ChallengeManager.Instance.currentLocation = ChallengeManager.ChallengeLocation.navigationMap;
            // Zooms back toward the map default target, with 440 as the same size value used
            // elsewhere for the default view.
            CameraFader.Instance.ZoomCamera(Instance.isoWorldCamera, Instance.currentMapDefaultCameraTarget, 1.85f, 104.0f, 440.0f, "", null, null, false);
            MasterAudio.PlaySoundAndForget("Woosh", 1f, null, 0f, "Woosh5");

            ResetLookingAtDailyChallenge();
        }

        /// <summary>
        /// Undoes ShowDailyChallenge: normal board speed, reversed screen colour tween, hidden UI,
        /// and the flag Update checks cleared.
        /// </summary>
        public void ResetLookingAtDailyChallenge()
        {
            noticeBoardAnim.speed = 1.0f;
            dailyScreenTween.PlayReverse();
            noticeBoardUi.SetActive(false);
            lookingAtDailyChallenge = false;
        }

        public void StartDailyChallengePressed()
        {
            Challenge dailyChallenge = MakerAssets.Instance.GetDailyChallenge();
            DesignInfo design = DesignManager.Instance.GetDesign(dailyChallenge.UserDesignUID);

            // Only non-easy challenges can raise the offline popup; easy ones always start.
            bool startingDailyChallenge = dailyChallenge.challengeType != Challenge.ChallengeType.easy;
            bool showOfflinePopup = startingDailyChallenge && dailyChallenge.UserDesignUID != ""
                                                           && !SocialManager.Instance.m_bIsConnectedToInternet &&
                                                           (design == null || !design.isDataLoaded);

            if (showOfflinePopup)
            {
                string offlineMessage = SmartLocalization.LanguageManager.Instance.GetTextValue("PopupContentOfflineLocation");
                PopupManager.Instance.ShowInfoPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("TitleOhNo"), offlineMessage,SmartLocalization.LanguageManager.Instance.GetTextValue("ButtonOk"),null);
            }
            else
            {
                // Starts the challenge, then hides the world.
                ChallengeBrowser.Instance.StartCustomChallenge(dailyChallenge, false);
                ToggleVisibility(false);
            }
        }

        public void EditRocket()
        {
            // Opens the rocketship challenge, passing whether a rocket design exists. It then
            // hides the world and clears both rocket displays.
            ChallengeBrowser.Instance.StartCustomChallenge(ChallengeManager.Instance.GetRocketShipChallenge(), Rocketship.hasRocketDesign);
            ToggleVisibility(false);
            RocketPad.Clear();
            RocketFlight.Clear();
        }

        public void CancelRocket()
        {
            // Walks the hero to the exit transform at index 7.
            MoveHeroToLocation(heroExitRoomTransforms[7].position);
        }

        public void LaunchRocket()
        {
            // Invoked by name, so GoToUserChallenges runs one second later while the hidden hero's
            // rocket launch plays.
            Invoke("GoToUserChallenges", 1.0f);
            hero.SetActive(false);
            RocketPad.Launch(true);
        }

        public void GoToUserChallenges()
        {
            ChallengeManager.Instance.OpenChallengeBrowser();
            ToggleVisibility(false);
        }
    }
}
