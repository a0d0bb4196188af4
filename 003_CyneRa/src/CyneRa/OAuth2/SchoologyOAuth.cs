/*
 * Signs a user in by first asking the application server for a request token, then opening a
 * browser page whose URL carries that token, and finally taking back an oauth_token that is handed
 * to SocialManager.LoginWithOAuth2. GetAuthorizationEndpoint loads the endpoint settings once into
 * static fields, with fixed fallbacks when the server gives none, and CreateAuthorizationRequest
 * formats them into the URL. The public entry point uses a local HttpListener as the return
 * address and waits for one request on it. A second route opens the page with a registered
 * custom-scheme address instead. It stores the request token and the login flag in static fields,
 * and LinkActivated finishes the sign-in when it is later called with the returning URI.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using CyneRa.Legacy;
using CyneRa.Utilities;
using UnityEngine;

namespace CyneRa.OAuth2
{
    public class SchoologyOAuth
    {
        /// <summary>
        /// Used both as the key for fetching the endpoint settings and as the service label passed
        /// to error popups and to LoginWithOAuth2.
        /// </summary>
        public const string serviceName = "schoology";
        public const int serviceEnum = 4;
        public const string oAuthMethod = "LoginWithSchoologyOAuth";

        /// <summary>
        /// These five settings start empty and are filled together by GetAuthorizationEndpoint; if
        /// any one of them is empty, the next sign-in fetches them all again.
        /// </summary>
        private static string clientID = string.Empty;
        private static string registeredCustomSchemeURI = string.Empty;
        private static string authorizationEndpoint = string.Empty;
        private static string authorizationParams = string.Empty;
        private static string authorizationScope = string.Empty;
        /// <summary>
        /// Sent as code_challenge_method; it matches how the challenge is built, as the
        /// base64url-encoded SHA-256 of the nonce.
        /// </summary>
        private const string codeChallengeMethod = "S256";
        /// <summary>
        /// isLogInProcess and pendingRequestToken carry the custom-scheme sign-in from
        /// LoginCustomScheme over to LinkActivated, which runs later in a separate call.
        /// </summary>
        private static bool isLogInProcess = false;
        private static string pendingRequestToken = null;
        /// <summary>
        /// The listener of a loopback sign-in that is still waiting; a new sign-in closes it before
        /// opening its own.
        /// </summary>
        private static HttpListener pendingListener = null;

        /// <summary>
        /// Returns at once, because LoginLoopbackAddress is async void; the outcome arrives later
        /// through LoginWithOAuth2 or an error popup.
        /// </summary>
        public static void LoginWithSchoologyOAuth(bool isLoggingIn)
        {
            LoginLoopbackAddress(isLoggingIn);
        }

        /// <summary>
        /// Fetches only when a setting is empty, so after one success later calls do no request.
        /// The loading indicator is shown only on the fetch path, and the callers hide it after
        /// opening the browser.
        /// </summary>
        private static async Task GetAuthorizationEndpoint()
        {
            if (String.IsNullOrEmpty(clientID) || String.IsNullOrEmpty(registeredCustomSchemeURI) ||
                String.IsNullOrEmpty(authorizationEndpoint) || String.IsNullOrEmpty(authorizationParams) ||
                String.IsNullOrEmpty(authorizationScope))
            {
                if (SelectedGalleryItem.Instance != null)
                {
                    SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
                }

                // A null result means the server gave no settings, and the else branch then fills
                // in fixed fallback values so the sign-in can still go ahead.
                var authorizationParameters = await OAuth2Utils.GetAuthorizationEndpoint(serviceName);

                if (authorizationParameters != null)
                {
                    clientID = (string)authorizationParameters["clientID"];
                    registeredCustomSchemeURI = (string)authorizationParameters["registeredCustomSchemeURI"];
                    authorizationEndpoint = (string)authorizationParameters["authorizationEndpoint"];
                    authorizationParams = (string)authorizationParameters["authorizationParams"];
                    authorizationScope = (string)authorizationParameters["authorizationScope"];
                }
                else
                {
                    DebugLogUtils.LogErrorRelease(
                        $"OAuth authorization error: {"Cannot get Authorization Endpoint"} for {serviceName.ToUpper()}");
                    // DEFAULT INT
                    clientID = "YOUR_SCHOOLOGY_CLIENT_ID";
                    // The fallback address is built from the application server address, so it
                    // follows whichever server SocialManager points at.
                    registeredCustomSchemeURI = SocialManager.Instance.m_sApplicationServerAddress + "oauth_custom_url_schoology.php";
                    authorizationEndpoint = "https://app.schoology.com/login/ldap";
                    // Ten placeholders, filled in order by CreateAuthorizationRequest; the %26
                    // keeps the oauth_token pair inside the destination value instead of ending
                    // it.
                    authorizationParams =  "{0}?nonce={1}&destination=oauth/authorize?oauth_callback={2}%26oauth_token={3}&response_type=code&scope={4}&redirect_uri={5}&client_id={6}&state={7}&code_challenge={8}&code_challenge_method={9}";
                    authorizationScope = "openid%20profile%20email";
                }
            }
        }

        /// <summary>
        /// The order matters: both the request token and the listener's prefix are parts of the
        /// URL, so both must exist before the browser opens.
        /// </summary>
        private static async void LoginLoopbackAddress(bool isLoggingIn)
        {
            await GetAuthorizationEndpoint();

            // The same random nonce goes into the URL as nonce and, after SHA-256 hashing and
            // unpadded base64url encoding, as code_challenge.
            string nonce = OAuth2Utils.randomDataBase64url(32);
            string code_challenge = OAuth2Utils.base64urlencodeNoPadding(OAuth2Utils.sha256(nonce));
            string authorizationToken = await GetRequestToken(SocialManager.Instance.m_sServiceUrl);

            // Without a request token there is nothing to put in the URL, so the sign-in stops
            // with a popup before any listener is opened.
            if (String.IsNullOrEmpty(authorizationToken))
            {
                OAuth2Utils.ShowErrorPopup("PopupMessageOAuth2MalformedRes", serviceName, "Invalid authorization_token");
                return;
            }

            // The window that is active now is handed to StopHttpListener once the reply arrives.
            var currentWindow = StandaloneForeGrounder.StandaloneGetActiveWindow();

            int loopbackPort = 0;

            // A listener left by an earlier sign-in that never got a reply is closed here.
            if (pendingListener != null)
            {
                pendingListener.Close();
            }

            // The listener is recorded before it starts, so a sign-in begun while this one waits
            // can find it and close it.
            var http = new HttpListener();
            pendingListener = http;

            string state = OAuth2Utils.GenarateStateWithLocalPort(loopbackPort);

            var prefixUrl = OAuth2Utils.StartHttpListener(http, loopbackPort);

            // prefixUrl is passed as registeredURI, so it fills both the callback slot and the
            // redirect_uri slot.
            WebViewUtilities.OpenURL(CreateAuthorizationRequest(state, nonce, authorizationToken, code_challenge, prefixUrl));

            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
            }

            // A null context ends this call without any popup, login or change to pendingListener.
            HttpListenerContext context = await OAuth2Utils.GetContextUnlessClosed(http);
            if (context == null)
            {
                return;
            }
            // Cleared only if this call's listener is still the recorded one; a newer sign-in may
            // have replaced it, and that listener must stay recorded.
            if (pendingListener == http)
            {
                pendingListener = null;
            }
            OAuth2Utils.StopHttpListener(currentWindow, http, context);

            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
            }

            // An error parameter takes precedence, even when an oauth_token is also present.
            if (context.Request.QueryString.Get("error") != null)
            {
                OAuth2Utils.ShowErrorPopup("PopupMessageOAuth2AuthError", serviceName,
                    context.Request.QueryString.Get("error"));
                return;
            }

            // A reply with neither error nor oauth_token is reported together with its whole query
            // string.
            if (context.Request.QueryString.Get("oauth_token") == null)
            {
                OAuth2Utils.ShowErrorPopup("PopupMessageOAuth2MalformedRes", serviceName,
                    context.Request.QueryString.ToString());
                return;
            }

            string sAuthToken = context.Request.QueryString.Get("oauth_token");

            SocialManager.Instance.LoginWithOAuth2(oAuthMethod, null, sAuthToken, serviceName, isLoggingIn,
                string.Empty);
        }

        /// <summary>
        /// Opens the browser with the custom-scheme address and returns without waiting; the reply
        /// comes back through LinkActivated.
        /// </summary>
        private static async void LoginCustomScheme(bool isLoggingIn)
        {
            await GetAuthorizationEndpoint();

            string nonce = OAuth2Utils.randomDataBase64url(32);
            string code_challenge = OAuth2Utils.base64urlencodeNoPadding(OAuth2Utils.sha256(nonce));
            string authorizationToken = await GetRequestToken(SocialManager.Instance.m_sServiceUrl);

            if (String.IsNullOrEmpty(authorizationToken))
            {
                OAuth2Utils.ShowErrorPopup("PopupMessageOAuth2TokenError", serviceName, "Invalid authorization_token");
                return;
            }

            int localHttpPort = 0;

            string state = OAuth2Utils.GenarateStateWithLocalPort(localHttpPort);

            string urlString = CreateAuthorizationRequest(state, nonce, authorizationToken, code_challenge,
                registeredCustomSchemeURI);

            // Both values are stored just before the browser opens, so that LinkActivated can
            // match the token and reuse the login flag.
            isLogInProcess = isLoggingIn;
            pendingRequestToken = authorizationToken;

            WebViewUtilities.OpenURL(urlString);

            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
            }
        }

        /// <summary>
        /// A token that is missing or differs from pendingRequestToken counts as a malformed reply,
        /// and so does any token arriving when none is pending.
        /// </summary>
        public static void LinkActivated(string linkActivationUri)
        {
            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
            }
            WebViewUtilities.Dismiss();

            Dictionary<string, string> urlParams = OAuth2Utils.ParseOAuthLinkActivationParams(linkActivationUri);

            // A null from the parser counts as no parameters, so such a URI ends in the
            // malformed-reply popup.
            string error = urlParams != null && urlParams.ContainsKey("error") ? urlParams["error"] : null;
            if (error != null)
            {
                OAuth2Utils.ShowErrorPopup("PopupMessageOAuth2AuthError", serviceName, error);
                // Only the login flag is reset here; pendingRequestToken keeps its value.
                isLogInProcess = false;
                return;
            }

            string token = urlParams != null && urlParams.ContainsKey("oauth_token") ? urlParams["oauth_token"] : null;
            if (token == null || token != pendingRequestToken)
            {
                OAuth2Utils.ShowErrorPopup("PopupMessageOAuth2MalformedRes", serviceName, linkActivationUri);
                isLogInProcess = false;
                return;
            }

            SocialManager.Instance.LoginWithOAuth2(oAuthMethod, null, token, serviceName, isLogInProcess,
                string.Empty);

            // Both stored values are cleared after the hand-off, so a second activation with the
            // same URI finds no pending token and is rejected as malformed.
            isLogInProcess = false;
            pendingRequestToken = null;
        }

        /// <summary>
        /// Returns null when no response comes back or when the parsed body lacks request_token;
        /// the caller treats null and empty alike.
        /// </summary>
        private static async Task<string> GetRequestToken(string url)
        {
            var getResetRequest = new HttpRequestMessage()
            {
                RequestUri = new Uri(url + "?method=SchoologyAuthPreLogin"),
                Method = HttpMethod.Get
            };
            getResetRequest.Headers.Add("Accept",
                "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");
            var responseMessage = await UnifiedHttpClient.SendHttpRequest(getResetRequest, 100);

            if (responseMessage != null)
            {
                var responseDictionary = await UnifiedHttpClient.ParseHttpResponseBodyToDictionary(responseMessage);
                if (responseDictionary.ContainsKey("request_token"))
                {
                    return (string)responseDictionary["request_token"];
                }
            }

            return null;
        }

        private static string CreateAuthorizationRequest(string state, String nonce, string authorizationToken,
            string codeChallenge, string registeredURI)
        {
            // Mapping: {0} endpoint, {1} nonce, {2} and {5} the escaped registeredURI, {3} request
            // token, {4} scope, {6} client ID, {7} state, {8} challenge, {9} S256. The scope is
            // not escaped, so it must already be encoded, as the %20 in the fallback is.
            return string.Format(authorizationParams, authorizationEndpoint, nonce, Uri.EscapeDataString(registeredURI),
                authorizationToken, authorizationScope, Uri.EscapeDataString(registeredURI),
                clientID, state, codeChallenge, codeChallengeMethod);
        }
    }
}
