/*
 * Writes log lines through DebugLogUtils.LogRelease at three moments. At app start it logs the app
 * version, build time and current UTC time. At user login it logs name, email and numeric ID, and
 * at the start of a design load it logs the design's global UID. Handlers are attached in OnEnable
 * and removed in OnDisable, so nothing is logged while the component is disabled. _socialManager
 * must be assigned, because both methods subscribe to its OnAppStarted event.
 */
using System;
using CyneRa.Legacy;
using CyneRa.Settings;
using UnityEngine;

namespace CyneRa.Utilities
{
    public class RuntimeLogging : MonoBehaviour
    {
        [SerializeField] private SocialManager _socialManager = null;

        private void Awake()
        {
        }

        private void OnEnable()
        {
            HandleSocialEvents.OnUserLoggedIn += OnUserLoggedIn;
            ShapeManager.OnDesignLoadStarted += OnDesignLoadStarted;
            _socialManager.OnAppStarted += OnAppStarted;
        }

        private void OnDisable()
        {
            HandleSocialEvents.OnUserLoggedIn -= OnUserLoggedIn;
            ShapeManager.OnDesignLoadStarted -= OnDesignLoadStarted;
            _socialManager.OnAppStarted -= OnAppStarted;
        }

        private void OnAppStarted()
        {
            DebugLogUtils.LogRelease("AppVersion: " + _socialManager.appVersion);
            DebugLogUtils.LogRelease("BuildTime: " + StaticSettings.buildInfo.buildTime);
            DebugLogUtils.LogRelease("Current Time UTC: " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff"));
        }

        private void OnUserLoggedIn()
        {
            DebugLogUtils.LogRelease($"User Logged In: {_socialManager.m_sUsername} {_socialManager.m_sEmail} {_socialManager.m_nUserID}");
        }

        private void OnDesignLoadStarted(DesignInfo designInfo)
        {
            // A load with no design info logs nothing.
            if (designInfo == null)
            {
                return;
            }

            DebugLogUtils.LogRelease("Design Loading: " + designInfo.globalUID);
        }
    }
}
