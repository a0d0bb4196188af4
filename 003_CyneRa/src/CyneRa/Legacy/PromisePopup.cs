/*
 * Steps the user through a promise popup. Start greets the user by name, and ToPromiseScreen
 * switches the layout to the promise list. PromiseOne, PromiseTwo and PromiseThree each tick one
 * item and reveal the next item, or the promise button at the end. iPromise records the promise
 * and destroys the popup, so the methods are meant to be reached in that order.
 */
using UnityEngine;
using SmartLocalization;
using System;
using ArabicSupport;

namespace CyneRa.Legacy
{
    public class PromisePopup : MonoBehaviour
    {
        public GameObject promisePopup;
        public GameObject iconRoot;
        public GameObject popupRoot;
        public UILabel titleLabel;
        public UILabel messageLabel;
        public GameObject nextButton;
        public GameObject promiseButton;
        public AudioReader mainAudioButton;
        public GameObject rootPromises;
        /// <summary>
        /// PromiseOne to PromiseThree use indexes 0 to 2 of ticks and tickEnabled and indexes 1 and
        /// 2 of promises, so each array needs at least three entries.
        /// </summary>
        public GameObject[] promises;
        public GameObject[] ticks;
        public GameObject[] tickEnabled;

        // Use this for initialization
        void Start()
        {
            // The username replaces <arg> before Arabic shaping, so the name is shaped together
            // with the rest of the sentence.
            string welcomeMessage = LanguageManager.Instance.GetTextValue("PromisePopupMessageWelcome", false).Replace("<arg>", SocialManager.Instance.m_sUsername);

            if (ArabicFixer.IsCurrentLanguageArabic)
            {
                messageLabel.arabicUnfixedText = welcomeMessage;
                welcomeMessage = ArabicFixer.Fix(welcomeMessage, true);
                welcomeMessage = ArabicFixer.GetCorrectMultiLineText(welcomeMessage, messageLabel.width, messageLabel.bitmapFont, messageLabel.ArabicFontSize);
            }
            messageLabel.text = welcomeMessage;
        }

        public void ToPromiseScreen()
        {
            // Sets the background sprite's bottom and top anchor offsets to -320 and 192 for the
            // promise layout.
            UIRect panelPosition = popupRoot.GetComponent<UISprite>();
            panelPosition.bottomAnchor.absolute = -320;
            panelPosition.topAnchor.absolute = 192;

            mainAudioButton.gameObject.SetActive(false);

            LanguageManager languageManager = LanguageManager.Instance;

            string promiseTitle = languageManager.GetTextValue ("PromisePopupTitle");
            if (ArabicFixer.IsCurrentLanguageArabic)
            {
                // Here only GetCorrectMultiLineText is applied, without ArabicFixer.Fix or storing
                // the unshaped text on the label.
                promiseTitle = ArabicFixer.GetCorrectMultiLineText(promiseTitle, titleLabel.width, titleLabel.bitmapFont, titleLabel.ArabicFontSize);
            }
            titleLabel.text = promiseTitle;

            string promiseMessage = languageManager.GetTextValue ("PromisePopupMessage");
            if (ArabicFixer.IsCurrentLanguageArabic)
            {
                promiseMessage = ArabicFixer.GetCorrectMultiLineText(promiseMessage, messageLabel.width, messageLabel.bitmapFont, messageLabel.ArabicFontSize);
            }
            messageLabel.text = promiseMessage;

            messageLabel.gameObject.transform.localPosition = new Vector2 (0, 124);

            if (nextButton.activeSelf)
                nextButton.SetActive(false);

            if (!rootPromises.activeSelf)
                rootPromises.SetActive (true);
        }

        /// <summary>
        /// Shows the first tick, stops its tween components and sets its scale to 1, then reveals
        /// the second promise. The activeSelf check after SetActive(true) fails only if a parent
        /// object is inactive.
        /// </summary>
        public void PromiseOne()
        {
            if(!tickEnabled[0].activeSelf)
                tickEnabled[0].SetActive(true);

            if(tickEnabled[0].activeSelf)
            {
                ticks[0].GetComponent<TweenScale>().enabled = false;
                ticks[0].GetComponent<UIPlayTween>().enabled = false;
                ticks[0].transform.localScale = new Vector3(1,1,1);
            }

            if(!promises[1].activeSelf)
                promises[1].SetActive(true);
        }   

        public void PromiseTwo()
        {
            if (!tickEnabled[1].activeSelf)
                tickEnabled[1].SetActive(true);

            if(tickEnabled[1].activeSelf)
            {
                ticks[1].GetComponent<TweenScale>().enabled = false;
                ticks[1].GetComponent<UIPlayTween>().enabled = false;
                ticks[1].transform.localScale = new Vector3(1, 1, 1);
            }

            if (!promises[2].activeSelf)
                promises[2].SetActive(true);
        } 

        /// <summary>
        /// The last step ticks the third item and shows the promise button instead of another
        /// promise.
        /// </summary>
        public void PromiseThree()
        {
            if (!tickEnabled[2].activeSelf)
                tickEnabled[2].SetActive(true);

            if (tickEnabled[2].activeSelf)
            {
                ticks[2].GetComponent<TweenScale>().enabled = false;
                ticks[2].GetComponent<UIPlayTween>().enabled = false;
                ticks[2].transform.localScale = new Vector3(1, 1, 1);
            }

            if (!promiseButton.activeSelf)
                promiseButton.SetActive(true);
        } 

        /// <summary>
        /// Marks hasPromised locally after calling UserPromised. PopupMembersOnly reads that flag
        /// to choose between ToPromise and Complete.
        /// </summary>
        public void iPromise()
        {
            SocialManager.Instance.UserPromised();
            SocialManager.Instance.hasPromised = true;
            Destroy(promisePopup);
        }
    }
}
