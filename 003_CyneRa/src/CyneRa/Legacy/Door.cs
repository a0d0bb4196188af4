/*
 * Lets the player click a door to travel to another area. A click opens the door only when no
 * popup is showing and the game is not paused. Any doorType other than 1 also needs an internet
 * connection; without one, the door shakes and shows a localized offline popup. On success, Open
 * plays a sound and the "open" animation, zooms the camera toward zoomTransform and fades to
 * black. FadedOut is passed by name to the fader; it chooses the destination from doorType and
 * then fades back in.
 */
using UnityEngine;
using SmartLocalization;
using DG.Tweening;
using DarkTonic.MasterAudio;

namespace CyneRa.Legacy
{
    public class Door : MonoBehaviour
    {
        public Animator anim;
        /// <summary>
        /// Read by Open and FadedOut: 0 goes to the video room, 1 to the basic challenges and 2 to
        /// the advanced ones. Type 1 is the only one that opens offline; any other value goes
        /// nowhere but still fades back in.
        /// </summary>
        public int doorType;
        public Camera cam;
        public Transform zoomTransform;
        public float zoomTime;

        void OnMouseDown()
        {
            if (PopupManager.Instance.CurrentPopup == null && !PauseManager.Instance.IsPaused)
            {
                Open();
            }
        }
        public void Open()
        {
            if (doorType != 1 && !SocialManager.Instance.m_bIsConnectedToInternet)
            {
                transform.DOShakePosition(0.5f, 0.075f, 50, 90, false, true);

                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("CheckpointPasswordHeaderMismatch"), lm.GetTextValue("PopupMessageDoorOffline"), lm.GetTextValue("ButtonOk"), null, "", PopupType.message, "", "", false);
      
                // Stops here, so a refused door gets no sound, no animation and no transition.
                return;
            }
           
            MasterAudio.PlaySoundAndForget("DoorOpen");
            anim.Play("open");
            // The zoom and the fade are both given zoomTime as their duration.
            CameraFader.Instance.ZoomCamera(cam, zoomTransform, zoomTime, cam.fieldOfView, 20);
            // FadedOut is handed over as a method name together with this gameObject, so renaming
            // it would break the callback without a compile error.
            CameraFader.Instance.FadeToBlack(zoomTime, gameObject, "FadedOut");
        }

        void FadedOut()
        {
            if (doorType == 0)
            {
                ChallengeManager.Instance.GoToVideoRoom();
            }
            else if (doorType == 1)
            {
                ChallengeManager.Instance.GoToBasicChallenges();
            }
            else if (doorType == 2)
            {
                ChallengeManager.Instance.GoToAdvancedChallenges();
            }
            // This runs after any branch, including an unmatched doorType, so the screen never
            // stays black.
            CameraFader.Instance.FadeBackIn(zoomTime);
        }
    }
}
