/*
 * Sends analytics events, screen views and a user-type property through FirebaseManager, but sends
 * nothing in image-maker mode, with no internet connection, or in either China region. Each
 * instance sets the static Instance in Awake, and other code reaches the component through it.
 * Other code sets the public session flags while the user works. OnUserLoggedIn resets them, and
 * OnUserLoggedOut reads them to log a quit event for each thing the user never did.
 */
using System;
using CyneRa.Utilities;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class AnalyticsManager : MonoBehaviour
    {
        /// <summary>
        /// Holds whichever instance ran Awake last. It is null until one has run.
        /// </summary>
        public static AnalyticsManager Instance;

        [HideInInspector] public bool loggedFirstAction = false;

        [HideInInspector] public int designsSaved = 0;

        //NOTE: counts if user ever engaged with gallery items.
        [HideInInspector] public bool shownGalleryEngagement = false;

        [HideInInspector] public bool startedChallenge = false;

        //NOTE: not used !!
        [HideInInspector] [Obsolete("Not used.")] public bool startedGame = false;

        /// <summary>
        /// Each flag makes LogEvent swallow the first matching settings-toggle event; later ones
        /// are logged. The flags are never cleared, so this happens once per component lifetime.
        /// </summary>
        bool _toggleBlockerLines;
        bool _toggleMeasurements;
        bool _toggleGraphics;

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// The default of -1 is passed on unchanged when the caller gives no value.
        /// </summary>
        public void LogEvent(string eventName, float eventValue = -1)
        {
            if (SocialManager.Instance.isImageMaker || !SocialManager.Instance.m_bIsConnectedToInternet)
            {
                return;
            }

            if (SocialManager.Instance.activeRegion == EnuRegion.China ||
                SocialManager.Instance.activeRegion == EnuRegion.ChinaStaging)
            {
                return;
            }

            // The first call with this exact name only sets the flag and returns, so two
            // ToggleBlockerLines calls log one event.
            if (eventName == "Profile:Settings:ToggleBlockerLines" && !_toggleBlockerLines)
            {
                _toggleBlockerLines = true;
                return;
            }

            if (eventName == "Profile:Settings:ToggleMeasurements" && !_toggleMeasurements)
            {
                _toggleMeasurements = true;
                return;
            }

            if (eventName == "Profile:Settings:QualityToggled" && !_toggleGraphics)
            {
                _toggleGraphics = true;
                return;
            }

            // This check comes after the toggle cases. A null name fails their equality tests and
            // reaches this check.
            if (string.IsNullOrEmpty(eventName))
            {
                DebugLogUtils.LogErrorRelease($"[AnalyticsManager]: skipped empty eventName");
                return;
            }

            var eventNameParts = eventName.Split(':');
            // A name without a colon gives a single part and is rejected here.
            if (eventNameParts.Length < 2)
            {
                DebugLogUtils.LogErrorRelease($"[AnalyticsManager]: skipped invalid eventName= {eventName}");
                return;
            }

            // Only the first three parts are used: "User:Quit:DesignsSaved" becomes "User_Quit" +
            // "DesignsSaved" = "User_QuitDesignsSaved". Any fourth part is dropped.
            var name = eventNameParts[0] + "_" + eventNameParts[1] + (eventNameParts.Length > 2 ? eventNameParts[2] : "");
            // Logging errors are caught and written to the release log, so they never reach the
            // caller.
            try
            {
                FirebaseManager.LogAnalyticsEvent(name, eventValue);
            }
            catch (Exception e)
            {
                DebugLogUtils.LogErrorRelease(String.Format("[{0}]: exception for event={1}, error={2}",
                    nameof(AnalyticsManager), eventName, e));
            }
        }

        public void LogScreen(string screenName)
        {
            if (SocialManager.Instance.isImageMaker || !SocialManager.Instance.m_bIsConnectedToInternet)
            {
                return;
            }
            if (SocialManager.Instance.activeRegion == EnuRegion.China ||
                SocialManager.Instance.activeRegion == EnuRegion.ChinaStaging)
            {
                return;
            }

            FirebaseManager.LogAnalyticsScreen(screenName);
        }
        public void OnUserLoggedIn()
        {
            SetUserTypeProperty();
        }

        public void OnUserLoggedOut()
        {
            //NOTE: Do not remove these lines!
            if (designsSaved == 0)
            {
                // Each quit event fires only if its flag still holds the value set at login. The
                // value sent here is therefore 0, and LogEvent's guards still apply.
                LogEvent("User:Quit:DesignsSaved", designsSaved);
            }

            if (!shownGalleryEngagement)
            {
                LogEvent("User:Quit:NoGalleryEngagement");
            }

            if (!startedChallenge)
            {
                LogEvent("User:Quit:DidntStartChallenge");
            }
        }

        void SetUserTypeProperty()
        {
            // The method returns before the reset in China regions, so the session flags keep
            // their previous values there.
            if (SocialManager.Instance.activeRegion == EnuRegion.China ||
                SocialManager.Instance.activeRegion == EnuRegion.ChinaStaging)
            {
                return;
            }
            //reset parameters in each login
            loggedFirstAction = false;
            designsSaved = 0;
            shownGalleryEngagement = false;
            startedChallenge = false;

            try
            {
                // Exactly one property is set, checked in this order: trial users, then teachers,
                // then everyone else, with school_user set to "True" or "False".
                if (SocialManager.Instance.trialUser)
                {
                    FirebaseManager.SetUserProperty("trial_user", "True");
                }
                else if (SocialManager.Instance.isTeacher)
                {
                    FirebaseManager.SetUserProperty("teacher", "True");
                }
                else
                {
                    FirebaseManager.SetUserProperty("school_user", UserSettings.Instance.IsSchoolUser.ToString());
                }
            }
            catch (Exception e)
            {
                DebugLogUtils.LogErrorRelease(string.Format("Analytics {0} exception : {1}", nameof(OnUserLoggedIn),
                    e));
            }
        }
    }
}
