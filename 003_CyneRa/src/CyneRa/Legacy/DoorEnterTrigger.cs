/*
 * Moves the hero into a location of the isometric world. IsoWorld.doorToEnter holds the entrance
 * the hero is heading for. MoveHeroToDoorAndEnter and EnterWhenHeroArrives set it, and the trigger
 * or a delayed Invoke then calls EnterDoorIfNotChanged. That method enters only if doorToEnter
 * still matches, so choosing another door cancels pending entries here. EnterDoor clears
 * doorToEnter and then, by doorType, calls FadedOut directly, zooms onto the daily challenge
 * board, or fades to black and zooms. FadedOut, also called by name after the fade, opens the
 * screen for IsoWorld.heroLocation and fades back in.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using CyneRa;

namespace CyneRa.Legacy
{
    public class DoorEnterTrigger : MonoBehaviour
    {
        public DoorType doorType;
        public Transform entranceTransform;
        public Transform targetZoomTransform;
        public MakerGame game;

        public GameObject mapFrom,mapTo;
		public MECharacter meCharacter;

		/// <summary>
		/// Seconds to wait before trying to enter when the hero is not yet inside the collider; it
		/// is static, so all doors share it.
		/// </summary>
		public static float earlyFadeoutTime = 1.8f;

        void OnTriggerEnter(Collider other)
        {
            if (other.tag == "Hero" && IsoWorld.Instance.doorToEnter == entranceTransform)
            {
                // The 0.35 s delay gives the hero time to change target; EnterDoorIfNotChanged
                // rechecks doorToEnter before doing anything.
                Invoke("EnterDoorIfNotChanged", 0.35f);
            }
        }

        public void EnterDoorIfNotChanged()
        {
			if (IsoWorld.Instance.doorToEnter == entranceTransform) {
				// Game doors also need gameZoneAvailableForUser; every other type only needs the
				// doorToEnter match.
				if (doorType != DoorType.game || SocialManager.Instance.gameZoneAvailableForUser) {
					EnterDoor ();
				}
			}
        }

        public void EnterDoor()
        {
            // Does nothing while a fade-out is already running or the world is hidden, so a second
            // trigger cannot start a second transition.
            if (!CameraFader.Instance.FadingOut && IsoWorld.Instance.visible)
            {
                ChallengeManager.Instance.ClosePopupTutorials();
                // Cleared first, so later trigger hits or pending Invokes for this door no longer
                // match and do nothing.
                IsoWorld.Instance.doorToEnter = null;
                IsoWorld.Instance.approachingLocation = doorType;
                if (doorType == DoorType.MECharacter)
                {
                    IsoWorld.Instance.heroLocation = doorType;
                    // Stores the character's engage point in the exit slot indexed by the enum
                    // value of MECharacter.
                    IsoWorld.Instance.heroExitRoomTransforms[(int)doorType] = meCharacter.playerEngageTransform;
                    FadedOut();
                }
                else if(gameObject.name =="talk_to_me_trigger")
                {
                    IsoWorld.Instance.heroLocation = doorType;
                    FadedOut();
                }
                else if (doorType == DoorType.daily)
                {
                    IsoWorld.Instance.UpdateNoticeBoard();
                    IsoWorld.Instance.dailyScreenTween.PlayForward();
                    IsoWorld.Instance.dailyScreenTween.ResetToBeginning();
                    // Playing, resetting and playing again makes the tween run forward from its
                    // start, whatever state it was left in.
                    IsoWorld.Instance.dailyScreenTween.PlayForward();

                    IsoWorld.Instance.lookingAtDailyChallenge = true;
                    IsoWorld.Instance.heroLocation = doorType;
                    MasterAudio.PlaySoundAndForget("Woosh", 1f, null, 0f, "Woosh4");

                    // No fade-out here: the zoom targets ShowDailyChallenge on the IsoWorld object
                    // instead of FadedOut.
                    CameraFader.Instance.ZoomCamera(IsoWorld.Instance.isoWorldCamera, targetZoomTransform, 1.5f, IsoWorld.Instance.isoWorldCamera.orthographicSize, 104f, "ShowDailyChallenge", IsoWorld.Instance.gameObject, null, false);
                }
                else if (doorType == DoorType.game)
                {
                    CameraFader.Instance.FadeToBlack(0.5f, gameObject, "FadedOut");
                    Vector3 pos = transform.position;
                    // Drops the door's height, so the camera zooms toward the point on the y = 0
                    // plane below it.
                    pos.y = 0f;
                    MasterAudio.PlaySoundAndForget("Woosh", 1f, null, 0f, "Woosh4");
                    // The zoom names OpenGameBrowser on GameMaker's object and passes game with
                    // it.
                    CameraFader.Instance.ZoomCamera(IsoWorld.Instance.isoWorldCamera, pos, 0.5f, IsoWorld.Instance.isoWorldCamera.orthographicSize, 110, "OpenGameBrowser", GameMaker.Instance.gameObject, game);
                }
                else
                {
                    CameraFader.Instance.FadeToBlack(0.5f, gameObject, "FadedOut");
                    Vector3 pos = transform.position;
                    pos.y = 0f;
                    MasterAudio.PlaySoundAndForget("Woosh", 1f, null, 0f, "Woosh4");
                    CameraFader.Instance.ZoomCamera(IsoWorld.Instance.isoWorldCamera, pos, 0.5f, IsoWorld.Instance.isoWorldCamera.orthographicSize, 110);
                }
            }
        }

        public void EnterWhenHeroArrives()
        {
            IsoWorld.Instance.doorToEnter = entranceTransform;
            BoxCollider col = gameObject.GetComponent<BoxCollider>();
            // ClosestPoint returns the position itself when it lies inside the box, so equality
            // means the hero already stands in the collider and entry is tried at once. A missing
            // collider falls to the delayed path.
            if (col && col.ClosestPoint(ReferenceManagerSplash.Instance.editorHero.transform.position) == ReferenceManagerSplash.Instance.editorHero.transform.position)
            {
                EnterDoorIfNotChanged();
            }
            else
            {
                Invoke("EnterDoorIfNotChanged", earlyFadeoutTime);
            }
        }

        public void FadedOut()
        {
            // Types not listed here, such as game, get only the fade back in.
            switch (IsoWorld.Instance.heroLocation)
            {
                case DoorType.shop:
                    ShapeExplorer.Instance.Open(false);
                    break;
                case DoorType.curriculum:
                    ChallengeManager.Instance.EnterCurriculumChallenges();
                    break;
                case DoorType.daily:
                    ChallengeManager.Instance.EnterDailyChallenges();
                    break;
                case DoorType.stadium:
                    Competition.Instance.DisplayCompetitionZone(true, false, true, false);
                    IsoWorld.Instance.ToggleVisibility(false);
                    break;
                case DoorType.userChallenges:
                    IsoWorld.Instance.missionMakerCharacter.Engage(ReferenceManagerSplash.Instance.editorHero.gameObject);
                    break;
				case DoorType.MECharacter:
					meCharacter.Engage (ReferenceManagerSplash.Instance.editorHero.gameObject);
					break;
                case DoorType.academy:
                    ChallengeManager.Instance.EnterTutorialChallenges();
                    break;
            }
            CameraFader.Instance.FadeBackIn(0.5f);
        }

        public void MoveHeroToDoorAndEnter()
        {
            // The walk is started before doorToEnter is registered in EnterWhenHeroArrives.
            IsoWorld.Instance.MoveHeroToLocation(entranceTransform.position);
            EnterWhenHeroArrives();
        }
    }
}
