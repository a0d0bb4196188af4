/*
 * Runs a scripted onboarding sequence. A Phase value walks through numbered steps, and for the
 * current phase StartPhase picks a LocationIntro set up in the inspector and plays its stages one
 * at a time through coroutines. Each stage moves the hero, brings in the guide character, tweens
 * the camera or zooms into dialogue. It then advances after a fixed delay or when a movement or
 * tween callback calls NextIntroStage. When the stages run out, PhaseComplete increments phase and
 * stores the new step locally and, when online, on the server, while building gating and guide
 * positions are derived from the same phase and intro array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using System.Linq;

namespace CyneRa.Legacy
{
    public class Onboarding : MonoBehaviour {
        /// <summary>
        /// Declaration order is the step sequence: PhaseComplete advances with phase + 1, and
        /// several checks compare ranges with &gt;= and &lt;=, so NewUserIntro through Unlocked
        /// hold 0 to 9 and reordering them changes every gate.
        /// </summary>
        public enum Phase {
            NewUserIntro,
            WaitingForLevel3,
            ReadyForCurriculumIntro,
            CurriculumIntro,
            WaitingForCurriculum,
            ReadyForUnlockWorldIntro,
            UnlockWorldIntro,
            ReadyForAdvancedTutorialIntro,
            AdvancedTutorialIntro,
            Unlocked,
            // Phases the social replies and the login check but missing here; none is "no phase running".
            UnlockShape,
            ThreeDisplayShapeInInventory,
            none = -1,
            // Names the callers use that were missing, each given the step above that its gate means (the numbers above are
            // the ones the server keeps): the new user's intro, on the whole hub with the hero out of sight and clicks held
            // until its dialogue ends it (Intro, Loading, OpenWorldIntro, NewUserWorldIntro); the training lab while waiting
            // for level 3 (Game, TrainingLabIntro); the curriculum door alone while waiting for the practice challenge
            // (Workshop, Medal); the guide met at the intros' places until the world intro (Miranda).
            Game = WaitingForLevel3,
            Intro = NewUserIntro,
            Loading = NewUserIntro,
            Medal = WaitingForCurriculum,
            Miranda = UnlockWorldIntro,
            NewUserWorldIntro = NewUserIntro,
            OpenWorldIntro = NewUserIntro,
            TrainingLabIntro = WaitingForLevel3,
            Workshop = WaitingForCurriculum
        }
        
        /// <summary>
        /// One intro per phase, filled in the inspector; StartPhase matches it by phase, and
        /// noClassCode marks the variant preferred for users who are not school users.
        /// </summary>
        [Serializable]
        public class LocationIntro {
            public enum StageEnum {
                EnterPlayer,
                EnterCharacter,
                TweenCamera,
                StartDialogue,
            }

            [Serializable]
            public class Stage {
                /// <summary>
                /// None never advances on its own, so something else must call NextIntroStage;
                /// OnComplete hooks the stage's movement or tween callback; Delay waits nextDelay
                /// seconds after the stage's action starts.
                /// </summary>
                public enum NextEnum {
                    None,
                    OnComplete,
                    Delay,
                }
                
                public StageEnum stageEnum;
                public NextEnum nextEnum;
                /// <summary>
                /// Seconds waited before the stage's action starts, counted from when its coroutine
                /// begins.
                /// </summary>
                public float startDelay;
                public float nextDelay;
            }

            public Phase                 phase;
            public bool                  noClassCode;
            public Transform             cameraZoomTrans;
            public float                 cameraZoomSize;
            public MECharacter           character;
            public Transform             playerStartTransform;
            public Transform             playerEndTransform;
            public Transform             characterStartTrans;
            public Transform             characterEndTrans;
            public List<Stage>           stages = new List<Stage>();
            public EventDelegate         OnComplete;
            /// <summary>
            /// When true, StartPhase moves the top bar to local y 464; PhaseComplete brings it back
            /// only after the four intro phases.
            /// </summary>
            public bool                  hidesTopBar = true;
            
            public float                 cameraZoomTime = 1.5f;
            public Ease                  cameraZoomEaseType = Ease.InOutCubic;
        }

        /// <summary>
        /// Set in Awake, so the most recently awakened instance is the one every caller reaches.
        /// </summary>
        public static Onboarding Instance;
        
        public int practiceChallengeId = -1;
        public bool onboardingActive;
        public int onboardingUserId;
        public LocationIntro[] locationIntroductions;
        public Phase phase;
        public bool userHasBeenToWorld;
        /// <summary>
        /// Index into the running intro's stages: reset to 0 by StartPhase and raised by
        /// NextIntroStage.
        /// </summary>
        public int currentIntroIdx { get; private set; }
        
        private LocationIntro _currentLocationIntro;
        private IEnumerator _introCoroutine;
        public Challenge dummyCurriculumChallenge;
        public string dummyChallengeDesignUid;
        public Transform[] buildingMeshesToScaleOnUnlock;
        public ParticleSystem[] buildingUnlockParticles;

        void Awake () {
            Instance = this;
            // Stays null until SetDefaultPracticeChallenge runs, so GetDummyCurriculumChallenge
            // returns null before that.
            dummyCurriculumChallenge = null;
        }

        public void SetCharacterId (int id) {
            MECharacterManager.Instance.trainingLabCharacter.userId = id;
        }
        public void SetPracticeChallengeId (int id) {
            practiceChallengeId = id;
        }
        public void SetDefaultPracticeChallenge () {
            dummyCurriculumChallenge = MakerAssets.Instance.GetDefaultPracticeChallenge();
        }

        public void SetUserAndCharacterPlaces () {
            // Phases 2 to 6 (ReadyForCurriculumIntro to UnlockWorldIntro) are resumed with the
            // hero and training character at the curriculum intro's end points; First() throws if
            // no intro has phase CurriculumIntro.
            if (phase >= Phase.ReadyForCurriculumIntro && phase <= Phase.UnlockWorldIntro) {
                IsoWorld.Instance.heroLocation = DoorType.curriculum;

                var locationIntro = locationIntroductions.Where(x => x.phase == Phase.CurriculumIntro).First();
                MECharacterManager.Instance.SetCharacterParent(MECharacterManager.Instance.trainingLabCharacter, locationIntro.characterEndTrans, true);
                IsoWorld.Instance.ManualHeroPlacement(locationIntro.playerEndTransform);
            }
        }

        /// <summary>
        /// While onboarding is active, the five listed doors open only from ReadyForCurriculumIntro
        /// on and every other door is open; for example, phase WaitingForLevel3 closes daily. Once
        /// onboarding is inactive, every door depends only on userLevel reaching 3.
        /// </summary>
        public bool IsBuildingEnabled (DoorType doorType) {
            if (onboardingActive) {
                if ((doorType == DoorType.daily || doorType == DoorType.curriculum || doorType == DoorType.stadium || doorType == DoorType.userChallenges || doorType == DoorType.game)) {
                    return phase >= Phase.ReadyForCurriculumIntro;
                }
            } else {
                return UserSettings.Instance.userLevel >= 3;
            }

            return true;
        }

        public Transform GetCurriculumTrainingCharTransform () {
            var locationIntro = locationIntroductions.Where(x => x.phase == Phase.CurriculumIntro).First();
            return locationIntro.characterEndTrans;
        }

        /// <summary>
        /// Non-school users first get an intro flagged noClassCode for the phase; everyone else, or
        /// anyone without such a match, gets the first matching intro in array order, flagged or
        /// not.
        /// </summary>
        public void StartPhase () {
            LocationIntro intro = null;
            if (!UserSettings.Instance.IsSchoolUser) {
                intro = locationIntroductions.Where(x => x.phase == phase && x.noClassCode).FirstOrDefault();
            }
            if (intro == null) {
                intro = locationIntroductions.Where(x => x.phase == phase).FirstOrDefault();
            }
            
            
            if (intro == null) {
                Debug.LogError("tried to start phase " + phase + " but don't have related phase LocationIntroduction");
                return;
            }
            if (intro.hidesTopBar) {
                HomeMenu.Instance.topBar.transform.localPosition = new Vector2(HomeMenu.Instance.topBar.transform.localPosition.x, 464);
            }
            
            // The character is hidden only when it has a start point, so its EnterCharacter stage
            // can bring it on from there.
            if (intro.character != null && intro.characterStartTrans != null) {
                intro.character.gameObject.SetActive(false);
            }
            
            // The hero is moved to the start point and hidden until an EnterPlayer stage turns it
            // back on.
            if (intro.playerStartTransform != null) {
                ReferenceManagerSplash.Instance.editorHero.ForceToPosition(intro.playerStartTransform.position);
                ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(false);
            }

            // The first stage is read as soon as the coroutine starts, so the chosen intro needs
            // at least one stage.
            currentIntroIdx              = 0;

            _currentLocationIntro = intro;
            _introCoroutine       = _RunIntroStage();
            StartCoroutine(_introCoroutine);
        }
        
        /// <summary>
        /// Each run handles one stage, the one at currentIntroIdx; the next stage gets a fresh
        /// coroutine from NextIntroStage, started here only for Delay stages.
        /// </summary>
        private IEnumerator _RunIntroStage () {
            var stage = _currentLocationIntro.stages[currentIntroIdx];
            yield return new WaitForSeconds(stage.startDelay);
            
            switch (stage.stageEnum) {
                case LocationIntro.StageEnum.EnterPlayer:
                    StartPlayerMovement(stage);
                    break;
                case LocationIntro.StageEnum.EnterCharacter: 
                    // Movement waits until InitCharacter reports the character spawned, since
                    // StartCharacterMovement drives its movement components right away.
                    yield return StartCoroutine(InitCharacter());
                    StartCharacterMovement(stage);
                    break;
                case LocationIntro.StageEnum.TweenCamera:
                    StartCameraTween(stage);
                    break;
                case LocationIntro.StageEnum.StartDialogue:
                    StartDialogue(stage);
                    break;
            }

            if (stage.nextEnum == LocationIntro.Stage.NextEnum.Delay) {
                yield return new WaitForSeconds(stage.nextDelay);
                NextIntroStage();
            }
        }

        /// <summary>
        /// An unspawned character is activated and polled every 0.1 seconds until HasSpawned turns
        /// true, then given one more 0.1-second wait; an already spawned one returns at once.
        /// </summary>
        private IEnumerator InitCharacter () {
            if (!_currentLocationIntro.character.HasSpawned) {
                _currentLocationIntro.character.gameObject.SetActive(true);
                var wait = new WaitForSeconds(0.1f);
                while (!_currentLocationIntro.character.HasSpawned) {
                    yield return wait;
                }
                yield return wait;
            }
        }

        /// <summary>
        /// With three stages, finishing the third raises the index to 3, which equals Count, so
        /// PhaseComplete runs instead of another stage.
        /// </summary>
        public void NextIntroStage () {
            currentIntroIdx++;
            if (currentIntroIdx < _currentLocationIntro.stages.Count) {
                _introCoroutine = _RunIntroStage();
                StartCoroutine(_introCoroutine);
            }
            else {
                PhaseComplete();
            }
        }

        private void StartPlayerMovement (LocationIntro.Stage stage) {
            ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(true);
            if (_currentLocationIntro.playerStartTransform != null) {
                ReferenceManagerSplash.Instance.editorHero.ForceToPosition(_currentLocationIntro.playerStartTransform.position);
            }
            IsoWorld.Instance.MoveHeroToLocation(_currentLocationIntro.playerEndTransform.position);
            // For OnComplete, initMove is cleared and NextIntroStage is attached to the hero's
            // movement callback, so arriving at the end point starts the next stage.
            if (stage.nextEnum == LocationIntro.Stage.NextEnum.OnComplete) {
                ReferenceManagerSplash.Instance.editorHero.GetComponent<AvatarMovement>().initMove = false;
                ReferenceManagerSplash.Instance.editorHero.GetComponent<AvatarMovement>().OnComplete += NextIntroStage;
            }
        }

        /// <summary>
        /// The character is switched on with its movement components off, placed at the start point
        /// if one is set, then sent to the end point while locked onto the hero.
        /// </summary>
        private void StartCharacterMovement(LocationIntro.Stage stage) {
            _currentLocationIntro.character.avatarMovement.enabled = false;
            _currentLocationIntro.character.navMeshAgent.enabled = false;
            _currentLocationIntro.character.gameObject.SetActive(true);
            
            if (_currentLocationIntro.characterStartTrans != null) {
                _currentLocationIntro.character.transform.position = _currentLocationIntro.characterStartTrans.position;
                _currentLocationIntro.character.transform.rotation = _currentLocationIntro.characterStartTrans.rotation;
            }
            _currentLocationIntro.character.MoveTo(_currentLocationIntro.characterEndTrans.position);
            _currentLocationIntro.character.SetLockedTarget(ReferenceManagerSplash.Instance.editorHero.gameObject);
            
            // Same hand-off as for the hero, but on the character's own movement callback.
            if (stage.nextEnum == LocationIntro.Stage.NextEnum.OnComplete) {
                _currentLocationIntro.character.avatarMovement.initMove = false;
                _currentLocationIntro.character.avatarMovement.OnComplete += NextIntroStage;
            }
        }

        private void StartCameraTween (LocationIntro.Stage stage) {
            // Only the camera move carries the NextIntroStage callback; the orthographic size
            // tween uses the same time and ease, so both finish together.
            if (stage.nextEnum == LocationIntro.Stage.NextEnum.OnComplete) {
                IsoWorld.Instance.cameraTarget.transform.DOMove(_currentLocationIntro.cameraZoomTrans.position, _currentLocationIntro.cameraZoomTime).SetEase(_currentLocationIntro.cameraZoomEaseType).OnComplete(NextIntroStage);
            }
            else {
                IsoWorld.Instance.cameraTarget.transform.DOMove(_currentLocationIntro.cameraZoomTrans.position, _currentLocationIntro.cameraZoomTime).SetEase(_currentLocationIntro.cameraZoomEaseType);
            }
            IsoWorld.Instance.isoWorldCamera.DOOrthoSize(_currentLocationIntro.cameraZoomSize, _currentLocationIntro.cameraZoomTime).SetEase(_currentLocationIntro.cameraZoomEaseType);
        }

        /// <summary>
        /// Nothing here calls NextIntroStage, so a dialogue stage moves on only through a Delay
        /// setting or a call from elsewhere.
        /// </summary>
        private void StartDialogue (LocationIntro.Stage stage) {
            _currentLocationIntro.character.SetLockedTarget (ReferenceManagerSplash.Instance.editorHero.gameObject);
            _currentLocationIntro.character.ZoomedIn();
        }

        public void PhaseComplete () {
            // After any of the four intro phases, the top bar returns one second later and the
            // first onboarding task is shown.
            if ((phase == Phase.NewUserIntro) || phase == Phase.CurriculumIntro || phase == Phase.UnlockWorldIntro || phase == Phase.AdvancedTutorialIntro) {
                HomeMenu.Instance.Invoke("ShowTopBar", 1f);
                TODOList.Instance.ui.ShowNewTask(TODOList.Instance.onboardingTasks[0]);
            }
            // The intro's own completion callback runs while phase still holds the finished
            // intro's value (a "Ready" step completed in a session that ran no intro has none).
            if (_currentLocationIntro != null && _currentLocationIntro.OnComplete != null) {
                _currentLocationIntro.OnComplete.Execute();
            }
            // Relies on the enum order: CurriculumIntro (3) becomes WaitingForCurriculum (4),
            // which sets the hero at the curriculum door. UnlockWorldIntro (6) becomes
            // ReadyForAdvancedTutorialIntro (7), which sends the training character to its default
            // spot.
            phase = phase + 1;
            if (phase == Phase.WaitingForCurriculum) {
                IsoWorld.Instance.heroLocation = DoorType.curriculum;
            }
            else if (phase == Phase.ReadyForAdvancedTutorialIntro) {
                MECharacterManager.Instance.trainingLabCharacter.MoveTo(IsoWorld.Instance.trainingCharacterDefaultTrans.position);
                StartCoroutine("SetOnComplete");
            }
            
            // The local copy is always updated; the server call happens only while connected.
            SocialManager.Instance.localUserInfo.onboardingStep = (int)phase;
            if (SocialManager.Instance.m_bIsConnectedToInternet) {
                SocialManager.Instance.SetOnboardingStep((int) phase, HandleSocialEvents.Instance.gameObject);
            }
        }

        /// <summary>
        /// Jumps to Unlocked from any phase and saves that step. Clearing onboardingActive last
        /// makes IsBuildingEnabled switch to the level-3 rule.
        /// </summary>
        public void CompleteOnboarding () {
            phase = Phase.Unlocked;
            
            SocialManager.Instance.localUserInfo.onboardingStep = (int)phase;
            if (SocialManager.Instance.m_bIsConnectedToInternet) {
                SocialManager.Instance.SetOnboardingStep((int) phase, HandleSocialEvents.Instance.gameObject);
            }
            onboardingActive = false;
        }

        /// <summary>
        /// Waits two frames, then attaches ReachedTrainingLab to the movement callback of the last
        /// intro's character.
        /// </summary>
        private IEnumerator SetOnComplete () {
            yield return null;
            yield return null;
            _currentLocationIntro.character.avatarMovement.OnComplete += _currentLocationIntro.character.ReachedTrainingLab;
        }

        /// <summary>
        /// The integer is used both as the DoorType and as the index into both arrays, so those
        /// arrays must follow DoorType order. Game needs zone access and a connection, daily is
        /// always enabled, and the rest need a connection. A z scale of 2 gives a punch of 0.145.
        /// </summary>
        public void UnlockBuilding (int doorTypeInt) {
            DoorType doorType = (DoorType)doorTypeInt;
            bool enableBuilding = doorType == DoorType.game ? (SocialManager.Instance.gameZoneAvailableForUser && SocialManager.Instance.m_bIsConnectedToInternet) : doorType == DoorType.daily || SocialManager.Instance.m_bIsConnectedToInternet;
            ChallengeManager.Instance.SetBuildingEnabled (doorType, enableBuilding);
            var scalingTransform = buildingMeshesToScaleOnUnlock[doorTypeInt];
            scalingTransform.DOPunchScale(Vector3.forward * (scalingTransform.localScale.z * 0.0725f), 1, 5, 5);
            buildingUnlockParticles[doorTypeInt].Play();
        }

        /// <summary>
        /// Phases up to WaitingForLevel3 use the new-user intro, up to WaitingForCurriculum the
        /// curriculum intro, and later ones the world intro; for example, ReadyForUnlockWorldIntro
        /// (5) gives UnlockWorldIntro. The chosen phase needs a matching intro.
        /// </summary>
        public Vector3 GetGuideEngagePosition () {
            var locationPhase = phase <= Phase.WaitingForLevel3 ? Phase.NewUserIntro : (phase <= Phase.WaitingForCurriculum ? Phase.CurriculumIntro : Phase.UnlockWorldIntro);
            var playerEndTransform = locationIntroductions.Where(x => x.phase == locationPhase).FirstOrDefault().playerEndTransform;
            return playerEndTransform.position;
        }

        /// <summary>
        /// Uses the same phase-to-intro mapping as GetGuideEngagePosition, but returns that intro's
        /// camera zoom point.
        /// </summary>
        public Vector3 GetGuideFocusPosition () {
            var locationPhase = phase <= Phase.WaitingForLevel3 ? Phase.NewUserIntro : (phase <= Phase.WaitingForCurriculum ? Phase.CurriculumIntro : Phase.UnlockWorldIntro);
            return locationIntroductions.Where(x => x.phase == locationPhase).FirstOrDefault().cameraZoomTrans.position;
        }

        public Challenge GetDummyCurriculumChallenge () {
            return dummyCurriculumChallenge;
        }

        /// <summary>
        /// The null check keeps an unset dummy challenge from matching when no challenge is active.
        /// </summary>
        public bool ShouldShowFinishPrompt() {
            return ChallengeManager.Instance.activeChallenge != null && ChallengeManager.Instance.activeChallenge == dummyCurriculumChallenge && 
                   DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.normal;
        }
    }
}
