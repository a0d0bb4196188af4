/*
 * Runs Sign in with Apple through three flows that share cached endpoint settings. The loopback
 * flow, which the public entry point uses, opens the authorization URL in a browser and waits on a
 * local HttpListener for the redirect. The custom-scheme flow gets its redirect back through
 * LinkActivated, and the native flow uses the AppleAuth plugin. Endpoint settings are fetched from
 * the server through OAuth2Utils while any checked field is empty, with built-in defaults used if
 * the fetch returns null. Each flow ends by passing the authorization code, plus the identity
 * token in the native case, to SocialManager.LoginWithOAuth2. All state is static, so each flow
 * tracks one login at a time.
 */
using CyneRa.Legacy;
using CyneRa.Utilities;
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using AppleAuth;
using AppleAuth.Enums;
using AppleAuth.Interfaces;
using AppleAuth.Native;

namespace CyneRa.OAuth2
{
    public class AppleOAuth2 {
        #region VARS
        /// <summary>
        /// Used as the service key for the endpoint lookup, response checking, error popups and the
        /// SocialManager call.
        /// </summary>
        public const string serviceName = "apple";
        public const int serviceEnum = 0;
        /// <summary>
        /// Method name passed to SocialManager.LoginWithOAuth2 by every flow.
        /// </summary>
        public const string oAuthMethod = "LoginWithAppleOAuth";

        /// <summary>
        /// Created lazily by LoginNative and reset to null in both of its callbacks, so each
        /// completed native login starts with a fresh manager.
        /// </summary>
        public static IAppleAuthManager appleAuthManager;

        /// <summary>
        /// These settings are static and cached across logins; GetAuthorizationEndpoint fills them
        /// once and skips the fetch while the checked ones are non-empty.
        /// </summary>
        static string clientID = string.Empty;
        static string registeredRedirectURI = string.Empty;
        static string registeredCustomSchemeURI = string.Empty;
        static string authorizationEndpoint = string.Empty;
        static string authorizationParams = string.Empty;
        static string authorizationScope = string.Empty;

        /// <summary>
        /// Custom-scheme state: LoginCustomScheme sets these and LinkActivated reads and then
        /// clears them, so they link the outgoing request to the returning link.
        /// </summary>
        static string currentState = null;
        static bool isLogInProcess = false;
        /// <summary>
        /// Listener of the most recent loopback login; it lets a new login close the previous one
        /// and lets the earlier, still-waiting call see that it was replaced.
        /// </summary>
        static HttpListener activeListener = null;
        #endregion

        /// <summary>
        /// The public entry point always takes the loopback flow; the custom-scheme and native
        /// flows are private here.
        /// </summary>
        public static void LoginWithAppleOAuth2(bool isLoggingIn = false)
        {
            LoginLoopbackAddress(isLoggingIn);
        }

        /// <summary>
        /// registeredRedirectURI is not among the checked fields, so an empty value for it alone
        /// does not trigger a refetch.
        /// </summary>
        private static async Task
            GetAuthorizationEndpoint() // recall endpoints from server first OR use hardcoded value (error)
        {
            if (!string.IsNullOrEmpty(clientID) &&
                !string.IsNullOrEmpty(registeredCustomSchemeURI) &&
                !string.IsNullOrEmpty(authorizationEndpoint) &&
                !string.IsNullOrEmpty(authorizationParams) &&
                !string.IsNullOrEmpty(authorizationScope))
            {
                return;
            }

            if (SelectedGalleryItem.Instance != null)
            {
                // The loading indicator shown here is hidden by the calling flow once the browser
                // request has been opened.
                SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
            }

            var endpoints = await OAuth2Utils.GetAuthorizationEndpoint(serviceName);

            if (endpoints != null)
            {
                clientID = (string)endpoints["clientID"];
                registeredRedirectURI = (string)endpoints["registeredRedirectURI"];
                registeredCustomSchemeURI = (string)endpoints["registeredCustomSchemeURI"];
                authorizationEndpoint = (string)endpoints["authorizationEndpoint"];
                authorizationParams = (string)endpoints["authorizationParams"];
                authorizationScope = (string)endpoints["authorizationScope"];
            }
            else
            {
                // Fallback defaults: a placeholder client ID, redirect pages built from
                // SocialManager's server address, and a format template whose six placeholders
                // CreateAuthorizationRequest fills.
                DebugLogUtils.LogErrorRelease(
                    $"OAuth authorization error: {"Cannot get Authorization Endpoint"} for {serviceName.ToUpper()}");
                clientID = "YOUR_APPLE_SERVICES_ID";
                registeredRedirectURI =
                    SocialManager.Instance.m_sApplicationServerAddress + "oauth_redirect_apple.php";
                registeredCustomSchemeURI =
                    SocialManager.Instance.m_sApplicationServerAddress + "oauth_custom_url_apple.php";
                authorizationEndpoint = "https://appleid.apple.com/auth/authorize";
                authorizationParams =
                    "{0}?response_type=code&scope={1}&redirect_uri={2}&client_id={3}&state={4}&response_mode=form_post&nonce={5}";
                authorizationScope = "name%20email";
            }
        }

        /// <summary>
        /// Because this is async void, LoginWithAppleOAuth2 returns right away and the caller
        /// cannot await the login or catch its exceptions.
        /// </summary>
        private async static void LoginLoopbackAddress(bool isLoggingIn)
        {
            await GetAuthorizationEndpoint();

            // A hash of 32 random bytes, base64url-encoded without padding; it is sent as the
            // request's nonce.
            var codeVerifier = OAuth2Utils.base64urlencodeNoPadding(OAuth2Utils.sha256(OAuth2Utils.randomDataBase64url(32)));

            var currentWindow = StandaloneForeGrounder.StandaloneGetActiveWindow();
            // Closing the previous listener makes its pending GetContextAsync throw, which the
            // catch below treats as that login being replaced.
            if (activeListener != null)
            {
                activeListener.Close();
            }
            var http = new HttpListener();
            activeListener = http;
            var port = OAuth2Utils.GetRandomUnusedPort(0, 0);
            // The state is built from the chosen port and later compared with the state returned
            // in the redirect.
            var state = OAuth2Utils.GenarateStateWithLocalPort(port);

            OAuth2Utils.StartHttpListener(http, port, 0);

            WebViewUtilities.OpenURL(CreateAuthorizationRequest(state, codeVerifier, registeredRedirectURI));

            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
            }

            // Waits for the one redirect request, with no timeout. If the user leaves the browser,
            // this await ends only when a later login closes the listener.
            HttpListenerContext context;
            try
            {
                // The catch exits quietly only when another login has replaced this listener; a
                // failure on the current listener is rethrown.
                context = await http.GetContextAsync();
            }
            catch (Exception)
            {
                if (activeListener != http)
                {
                    return;
                }
                throw;
            }

            // Cleared only if no newer login has installed its own listener in the meantime.
            if (activeListener == http)
            {
                activeListener = null;
            }

            OAuth2Utils.StopHttpListener(currentWindow, http, context);
            
            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
            }

            // GetCodeFromResponse receives the error, code and returned state, plus the expected
            // state and raw query; a null result means there is no usable code, and no login call
            // is made.
            var codeFromResponse = OAuth2Utils.GetCodeFromResponse(serviceName, context.Request.QueryString.Get("error"),
                context.Request.QueryString.Get("code"), context.Request.QueryString.Get("state"), state, context.Request.QueryString.ToString());

            if (codeFromResponse != null)
            {
                SocialManager.Instance.LoginWithOAuth2(oAuthMethod, codeFromResponse, null, serviceName, isLoggingIn, "loopback");
            }
        }

        /// <summary>
        /// Unlike the loopback flow, this method only sends the request; the result comes back
        /// later through LinkActivated, which must be called with the redirect link.
        /// </summary>
        private async static void LoginCustomScheme(bool isLoggingIn)
        {
            await GetAuthorizationEndpoint();

            var codeVerifier =
                OAuth2Utils.base64urlencodeNoPadding(OAuth2Utils.sha256(OAuth2Utils.randomDataBase64url(32)));

            // Port 0 is passed because this flow opens no local listener.
            currentState = OAuth2Utils.GenarateStateWithLocalPort(0);
            var authorizationRequest =
                CreateAuthorizationRequest(currentState, codeVerifier, registeredCustomSchemeURI);

            isLogInProcess = isLoggingIn;

            // Opens request in the browser, redirect to Application by custom scheme located in LinkActivated(string linkActivationUri) method with init state check
            WebViewUtilities.OpenURL(authorizationRequest);

            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
            }
            // exit application and wating until browser return custom redirect URL locating in the end of documentation page.
        }

        /// <summary>
        /// Handles the custom-scheme redirect link: any parameter missing from the link becomes
        /// null before the shared response check.
        /// </summary>
        public static void LinkActivated(string linkActivationUri)
        {
            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
            }

            WebViewUtilities.Dismiss();

            var sParameters = OAuth2Utils.ParseOAuthLinkActivationParams(linkActivationUri);

            var error = sParameters != null && sParameters.ContainsKey("error") ? sParameters["error"] : null;
            var code = sParameters != null && sParameters.ContainsKey("code") ? sParameters["code"] : null;
            var state = sParameters != null && sParameters.ContainsKey("state") ? sParameters["state"] : null;

            var codeFromResponse =
                OAuth2Utils.GetCodeFromResponse(serviceName, error, code, state, currentState, linkActivationUri);
            if (codeFromResponse != null)
            {
                SocialManager.Instance.LoginWithOAuth2(oAuthMethod, codeFromResponse, null, serviceName, isLogInProcess, "custom");
            }

            // Cleared whatever the outcome, so a later link is checked against no stored state
            // until a new custom-scheme login starts.
            currentState = null;
            isLogInProcess = false;
        }  
        
        /// <summary>
        /// A manager left from an earlier call that has not finished is reused; without one, an
        /// unsupported platform shows an error popup and stops.
        /// </summary>
        private static void LoginNative(bool isLoggingIn)
        {
            if (AppleAuthManager.IsCurrentPlatformSupported && appleAuthManager == null)
            {
                // Creates a default JSON deserializer, to transform JSON Native responses to C# instances.
                var deserializer = new PayloadDeserializer();

                // Creates an Apple Authentication manager with the deserializer.
                appleAuthManager = new AppleAuthManager(deserializer);
            }
            else if (appleAuthManager == null)
            {
                OAuth2Utils.ShowErrorPopup("PopupMessageAppleAuthUnsupported", serviceName, "Unsupported apple_authentication");

                return;
            }

            // Use default parameters for authorization code access
            var loginArgs = new AppleAuthLoginArgs(LoginOptions.IncludeEmail);

            // Quick login
            appleAuthManager.LoginWithAppleId(
                loginArgs,
                credential =>
                {
                    // The credential is cast with as, and the byte arrays for the code and token
                    // are decoded as UTF-8 strings.
                    var appleIdCredential = credential as IAppleIDCredential;
                    SocialManager.Instance.LoginWithOAuth2(oAuthMethod, Encoding.UTF8.GetString(appleIdCredential.AuthorizationCode),
                       Encoding.UTF8.GetString(appleIdCredential.IdentityToken), serviceName, isLoggingIn, string.Empty);

                    appleAuthManager = null;
                },
                error =>
                {
                    var authorizationErrorCode = error.Code;
                    OAuth2Utils.ShowErrorPopup("PopupMessageAppleAuthError", serviceName, authorizationErrorCode.ToString() + " - " + error.LocalizedDescription);

                    appleAuthManager = null;
                });
        }
        
        /// <summary>
        /// Fills the template: {0} endpoint, {1} scope, {2} escaped redirect URI, {3} client ID,
        /// {4} state, {5} nonce; only the redirect URI is escaped here.
        /// </summary>
        private static string CreateAuthorizationRequest(string state, string nonce, string registeredURI)
        {
            return string.Format(authorizationParams,
                authorizationEndpoint,
                authorizationScope,
                Uri.EscapeDataString(registeredURI),
                clientID,
                state,
                nonce);
        }
    }
}
