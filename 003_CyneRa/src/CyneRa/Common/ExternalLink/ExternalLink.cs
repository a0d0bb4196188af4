/*
 * Opens web and store pages through Application.OpenURL. Most targets are fixed constants. The
 * dashboard and generic download links are built from SocialManager's active web server address,
 * and the dashboard link also carries the client session token in its query. The
 * adult-verification link embeds the current user ID and the session token. OpenDeviceStoreLink
 * picks a store target from platform and region. UriBuilderExt adds two extension methods that
 * each replace a UriBuilder's query or path as a whole.
 */
using System;
using System.Collections.Generic;
using CyneRa.Legacy;
using UnityEngine;
using CyneRa.Utilities;

namespace CyneRa.Common.ExternalLink
{
    public static class ExternalLink
    {
        private const string ITunesStoreUrl = "https://itunes.apple.com/app/example-app/idAPP_STORE_ID";
        private const string ModelLicensingUrl = "https://www.vendor.example/model-licensing";
        private const string AdvancedModuleInformationUrl = "https://www.vendor.example/advanced";
        private const string PrivacyPolicyUrl = "https://www.vendor.example/legal-privacy";
        private const string NeedNewVersionForChallengeCourseUrl = "https://help.vendor.example/en/articles/4876722-how-do-i-update-the-app-on-my-device-s";
        private const string MemberEmailHelpUrl = "https://help.vendor.example/en/articles/5240497-why-can-t-i-find-my-member-email";
        private const string ChildConsentHelpUrl = "https://help.vendor.example/en/articles/5073189-vpc-email";
        private const string LegalPrivacyUrl = "https://www.vendor.example/legal-privacy/#ACP";
        private const string SchoolSubscriptionUrl = "https://www.vendor.example/school-subscription/";
        private const string SchoolSubscriptionOsxOnlyUrl = "https://help.vendor.example/en/articles/2166219-what-are-class-codes-used-for";
        private const string FreeTrialUrl = "https://dash.vendor.example/get_trial";
        private const string PrintCheckTipsUrl = "https://help.vendor.example/en/articles/6264855-print-check-tips-and-help";
        private const string PrintCheckHelpUrl = "https://help.vendor.example/en/articles/5965659-how-does-the-print-check-work";
        
        private const string WebStoreDownloadPath = "download";
        private const string DashboardPath = "dashboard";

        /// <summary>
        /// Each access builds a new UriBuilder, so setting Path or Query in one method never
        /// carries into another call.
        /// </summary>
        private static UriBuilder WebServerUri => new UriBuilder(SocialManager.Instance.activeWebServerAddress);
        /// <summary>
        /// The token is appended as is, and assigning this string to Query replaces any query the
        /// server address already had.
        /// </summary>
        private static string SessionTokenQueryString => "token=" + SocialManager.Instance.m_sClientSessionToken;

        public static void OpenDashboardLink()
        {
            UriBuilder uriBuilder = WebServerUri;
            uriBuilder.Path = DashboardPath;
            uriBuilder.Query = SessionTokenQueryString;
            Application.OpenURL(uriBuilder.ToString());
        }

        public static void OpenPopupUri(Uri uri)
        {
            OpenUriLink(uri);
        }
        
        /// <summary>
        /// Logs the full URL at release level before handing it to the platform.
        /// </summary>
        public static void OpenUriLink(Uri uri)
        {
            DebugLogUtils.LogRelease("User opening browser url: " + uri);
            Application.OpenURL(uri.ToString());
        }

        [System.Obsolete("Unused, probably...")]
        public static void OpenAppleWebStoreLink()
        {
            Application.OpenURL(ITunesStoreUrl);
        }
        
        [System.Obsolete("Unused, probably...")]
        public static void OpenModelLicensingLink()
        {
            Application.OpenURL(ModelLicensingUrl);
        }

        [System.Obsolete("Unused, probably...")]
        public static void OpenWebStoreLink()
        {
            Application.OpenURL(WebServerUri.ToString());
        }

        /// <summary>
        /// In the China region the generic web download page opens whatever the platform. Elsewhere
        /// only iPhone, Windows and Android open anything; on other platforms nothing happens.
        /// </summary>
        public static void OpenDeviceStoreLink(RuntimePlatform runtimePlatform, bool isChinaRegion)
        {
            if (isChinaRegion)
            {
                OpenDeviceStoreGeneric();
            }
            else
            {
                switch (runtimePlatform)
                {
                    case RuntimePlatform.IPhonePlayer:
                        OpenDeviceStoreIosUniversal();
                        break;
                    case RuntimePlatform.WindowsPlayer:
                        OpenDeviceStoreGeneric();
                        break;
                    case RuntimePlatform.Android:
                        OpenDeviceStoreAndroidUniversal();
                        break;
                }
            }
        }
        
        [JetBrains.Annotations.UsedImplicitly]
        private static void OpenDeviceStoreAndroidUniversal()
        {
            Application.OpenURL("market://details?id=com.example.app");
        }

        [JetBrains.Annotations.UsedImplicitly]
        private static void OpenDeviceStoreIosUniversal()
        {
            Application.OpenURL("itms-apps://itunes.apple.com/us/app/itunes-u/idAPP_STORE_ID?action=write-review");
        }
        
        [JetBrains.Annotations.UsedImplicitly]
        private static void OpenDeviceStoreGeneric()
        {
            // Assigning Path replaces any path in the server address with the download path.
            UriBuilder uriBuilder = WebServerUri;
            uriBuilder.Path = WebStoreDownloadPath;
            Debug.Log("Path:" + uriBuilder);
            Application.OpenURL(uriBuilder.ToString());
        }

        public static void OpenAdvancedModuleInformationLink()
        {
            Application.OpenURL(AdvancedModuleInformationUrl);
        }

        public static void OpenPrivacyPolicyLink()
        {
            Application.OpenURL(PrivacyPolicyUrl);
        }

        public static void OpenNeedNewVersionForCourseLink()
        {
            Application.OpenURL(NeedNewVersionForChallengeCourseUrl);
        }

        public static void OpenMemberEmailHelpLink()
        {
            Application.OpenURL(MemberEmailHelpUrl);
        }

        public static void OpenChildConsentHelpLink()
        {
            Application.OpenURL(ChildConsentHelpUrl);
        }

        public static void OpenLegalPrivacyLink()
        {
            Application.OpenURL(LegalPrivacyUrl);
        }

        public static void OpenFreeTrialLink()
        {
            Application.OpenURL(FreeTrialUrl);
        }

        public static void OpenPrintCheckTipsLink()
        {
            Application.OpenURL(PrintCheckTipsUrl);
        }
        
        public static void OpenPrintCheckHelpLink()
        {
            Application.OpenURL(PrintCheckHelpUrl);
        }
        
        /// <summary>
        /// Always passes false, so the standard school subscription page opens rather than the
        /// OSX-only one.
        /// </summary>
        public static void OpenSchoolSubscriptionLink()
        {
            OpenSchoolSubscriptionLinkInternal(false);
        }

        public static void OpenVerifyAdultLink()
        {
            // User ID and token are read from SocialManager at call time; a null token becomes an
            // empty value.
            OpenVerifyAdultLinkInternal(SocialManager.Instance.m_nUserID, SocialManager.Instance.m_sClientSessionToken);
        }
        
        private static void OpenVerifyAdultLinkInternal(int userId, string clientSessionToken)
        {
            // Values are escaped before they are inserted into the query.
            Application.OpenURL($"https://dash.vendor.example/parents?user_id={userId}&client_token={Uri.EscapeDataString(clientSessionToken ?? string.Empty)}");
        }

        private static void OpenSchoolSubscriptionLinkInternal(bool platformIsOsx)
        {
            Application.OpenURL(platformIsOsx ? SchoolSubscriptionOsxOnlyUrl : SchoolSubscriptionUrl);
        }
    }

    public static class UriBuilderExt
    {
        [System.Obsolete("This does not guarantee an order in the URL, and maybe that matters?")]
        public static void SetQueryParams(this UriBuilder uriBuilder, Dictionary<string, string> queryParams)
        {
            // Whatever UriUtil.MakeUriQueryString returns replaces the whole existing query.
            var query = UriUtil.MakeUriQueryString(queryParams);
            uriBuilder.Query = query;
        }
        
        [System.Obsolete("Unused")]
        public static void SetPathSubdirectories(this UriBuilder uriBuilder, List<string> pathParts)
        {
            // Parts are joined with a backslash, and the result replaces the whole existing path.
            var path = string.Join("\\", pathParts);
            uriBuilder.Path = path;
        }
    }
}
