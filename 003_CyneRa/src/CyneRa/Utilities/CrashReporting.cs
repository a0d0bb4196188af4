/*
 * Attaches identifying data to Unity crash reports. While the component is enabled, it listens for
 * the login event and the design-load event. It writes the logged-in user's name, email and
 * numeric ID, and the loading design's global UID, as user metadata under fixed keys. Each event
 * overwrites the earlier value for its key, so a report carries the latest user and design. On
 * Awake it also sets how many log entries a report keeps.
 */
using CyneRa.Legacy;
using UnityEngine;
using UnityEngine.CrashReportHandler;

namespace CyneRa.Utilities
{
    public class CrashReporting : MonoBehaviour
    {
        [SerializeField] private SocialManager _socialManager = null;

        private const string UsernameMetadataKey = "Username";
        private const string UserEmailMetadataKey = "UserEmail";
        private const string UserUidMetadataKey = "UserUid";
        private const string DesignUidMetadataKey = "DesignUid";
        /// <summary>
        /// Number of most recent log entries attached to each crash report.
        /// </summary>
        private const int logBufferSizeMax = 50;
        
        private void Awake()
        {
            SetLogBufferSize();
        }

        private void OnEnable()
        {
            HandleSocialEvents.OnUserLoggedIn += OnUserLoggedIn;
            ShapeManager.OnDesignLoadStarted += OnDesignLoadStarted;
        }
        
        private void OnDisable()
        {
            HandleSocialEvents.OnUserLoggedIn -= OnUserLoggedIn;
            ShapeManager.OnDesignLoadStarted -= OnDesignLoadStarted;
        }

        private static void SetLogBufferSize()
        {
            CrashReportHandler.logBufferSize = logBufferSizeMax;
        }

        private void OnUserLoggedIn()
        {
            // Reads the serialized SocialManager when the event fires, so _socialManager must be
            // assigned. The numeric ID is stored as its decimal string.
            SetUserIdentifyingMetadata(_socialManager.m_sUsername, _socialManager.m_sEmail, _socialManager.m_nUserID.ToString());
        }

        private void OnDesignLoadStarted(DesignInfo designInfo)
        {
            // A null design writes an empty value, so a report never keeps a UID from an earlier
            // design.
            var designUid = "";
            if (designInfo != null)
            {
                designUid = designInfo.globalUID;
            }

            SetCurrentLoadedDesignUid(designUid);
        }

        private void SetCurrentLoadedDesignUid(string designUid)
        {
            CrashReportHandler.SetUserMetadata(DesignUidMetadataKey, designUid);
        }
        
        private void SetUserIdentifyingMetadata(string username, string userEmail, string userUid)
        {
            CrashReportHandler.SetUserMetadata(UsernameMetadataKey, username);
            CrashReportHandler.SetUserMetadata(UserEmailMetadataKey, userEmail);
            CrashReportHandler.SetUserMetadata(UserUidMetadataKey, userUid);
        }
    }
}
