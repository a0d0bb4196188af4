/*
 * Signs a user in with Google through the OAuth 2.0 authorization-code flow with PKCE, exchanges
 * the code for an access token on the client and passes that token to
 * SocialManager.Instance.LoginWithOAuth2. GetAuthorizationEndpoint fills the static settings. Each
 * sign-in then creates a random state and code verifier, puts the SHA-256 challenge of the
 * verifier into the authorization URL and opens that URL. The loopback path waits for the redirect
 * on a local HttpListener, while the custom-scheme path keeps the state, verifier and login flag
 * in static fields until LinkActivated receives the app link. Both paths end in
 * PerformCodeExchange, which posts the code, the verifier, the client credentials and the same
 * redirect URI to the token endpoint.
 */
using CyneRa.Legacy;
using CyneRa.Utilities;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace CyneRa.OAuth2
{
    public static class GoogleOAuth2
    {
        /// <summary>
        /// Loopback sign-ins use clientID and clientSecret, and custom-scheme sign-ins use the
        /// CustomScheme pair; all ten settings start empty until GetAuthorizationEndpoint fills
        /// them.
        /// </summary>
        private static string clientID = string.Empty;
        private static string clientSecret = string.Empty;
        private static string clientIDCustomScheme = string.Empty;
        private static string clientSecretCustomScheme = string.Empty;
        private static string registeredCustomSchemeURI = string.Empty;
        private static string authorizationEndpoint = string.Empty;
        private static string authorizationParams = string.Empty;
        private static string authorizationScope = string.Empty;
        private static string tokenEndpoint = string.Empty;
        private static string tokenParams = string.Empty;
        /// <summary>
        /// LoginCustomScheme sets currentState, currentCodeVerifier and isLogInProcess, and
        /// LinkActivated reads them; PerformCodeExchange clears the first two, and LinkActivated
        /// clears all three.
        /// </summary>
        private static string currentState = null;
        private static string currentCodeVerifier = null;
        private static bool isLogInProcess = false;
        /// <summary>
        /// Holds the loopback listener that is still waiting for a redirect, so the next sign-in
        /// can close it.
        /// </summary>
        private static HttpListener pendingListener = null;

        /// <summary>
        /// S256 tells the server that the challenge is the base64url-encoded SHA-256 hash of the
        /// verifier, as PKCE defines it, which is how both sign-in paths compute it.
        /// </summary>
        private const string codeChallengeMethod = "S256";
        /// <summary>
        /// Only UserInfoCall uses this endpoint.
        /// </summary>
        private const string userInfoEndpoint = "https://www.googleapis.com/oauth2/v3/userinfo";

        public const string serviceName = "google";
        public const int serviceEnum = 2;
        public const string oAuthMethod = "LoginWithGoogleOAuth";

        /// <summary>
        /// This returns before the sign-in finishes because LoginLoopbackAddress is async void, and
        /// that method's exceptions never reach this caller.
        /// </summary>
        public static void LoginWithGoogleOAuth2(bool isLoggingIn = false)
        {
            LoginLoopbackAddress(isLoggingIn);
        }

        private static async Task GetAuthorizationEndpoint()
        {
            // The fetch is skipped only when all ten settings are non-empty; the fallback branch
            // sets every one of them to a non-empty string, so once it has run the server is not
            // asked again.
            if (string.IsNullOrEmpty(clientID)
                || string.IsNullOrEmpty(clientSecret)
                || string.IsNullOrEmpty(clientIDCustomScheme)
                || string.IsNullOrEmpty(clientSecretCustomScheme)
                || string.IsNullOrEmpty(registeredCustomSchemeURI)
                || string.IsNullOrEmpty(authorizationEndpoint)
                || string.IsNullOrEmpty(authorizationParams)
                || string.IsNullOrEmpty(authorizationScope)
                || string.IsNullOrEmpty(tokenEndpoint)
                || string.IsNullOrEmpty(tokenParams))
            {
                if (SelectedGalleryItem.Instance != null)
                {
                    SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
                }

                Dictionary<string, object> json = await OAuth2Utils.GetAuthorizationEndpoint(serviceName);
                if (json != null)
                {
                    // Each key must be present and hold a string, or the indexer or the cast
                    // throws, and that exception escapes through the async void sign-in.
                    clientID = (string)json["clientID"];
                    clientSecret = (string)json["clientSecret"];
                    clientIDCustomScheme = (string)json["clientIDCustomScheme"];
                    clientSecretCustomScheme = (string)json["clientSecretCustomScheme"];
                    registeredCustomSchemeURI = (string)json["registeredCustomSchemeURI"];
                    authorizationEndpoint = (string)json["authorizationEndpoint"];
                    authorizationParams = (string)json["authorizationParams"];
                    authorizationScope = (string)json["authorizationScope"];
                    tokenEndpoint = (string)json["tokenEndpoint"];
                    tokenParams = (string)json["tokenParams"];
                }
                else
                {
                    // When the server gives no reply, built-in settings are assigned, and the
                    // custom-scheme redirect becomes a page under
                    // SocialManager.Instance.m_sApplicationServerAddress.
                    DebugLogUtils.LogErrorRelease("OAuth authorization error: Cannot get Authorization Endpoint for " + serviceName.ToUpper());
                    clientID = "YOUR_GOOGLE_CLIENT_ID";
                    clientSecret = "YOUR_GOOGLE_CLIENT_SECRET";
                    clientIDCustomScheme = "YOUR_GOOGLE_CUSTOM_SCHEME_CLIENT_ID";
                    clientSecretCustomScheme = "YOUR_GOOGLE_CUSTOM_SCHEME_CLIENT_SECRET";
                    registeredCustomSchemeURI = SocialManager.Instance.m_sApplicationServerAddress + "oauth_custom_url_google.php";
                    authorizationEndpoint = "https://accounts.google.com/o/oauth2/v2/auth";
                    // The placeholders are {0} endpoint, {1} scope, {2} escaped redirect URI, {3}
                    // client ID, {4} state, {5} challenge and {6} challenge method, which is the
                    // order of CreateAuthorizationRequest's arguments.
                    authorizationParams = "{0}?response_type=code&scope={1}&redirect_uri={2}&client_id={3}&state={4}&code_challenge={5}&code_challenge_method={6}&prompt=select_account";
                    // The scope is stored with %20 separators, and CreateAuthorizationRequest
                    // inserts it without escaping.
                    authorizationScope = "openid%20profile%20email";
                    tokenEndpoint = "https://www.googleapis.com/oauth2/v4/token";
                    // The placeholders are {0} code, {1} escaped redirect URI, {2} client ID, {3}
                    // code verifier and {4} client secret, filled by PerformCodeExchange.
                    tokenParams = "code={0}&redirect_uri={1}&client_id={2}&code_verifier={3}&client_secret={4}&scope=&grant_type=authorization_code";
                }
            }
        }

        private static async void LoginLoopbackAddress(bool isLoggingIn)
        {
            await GetAuthorizationEndpoint();

            string state = OAuth2Utils.randomDataBase64url(32);
            // The verifier stays on the client until the token exchange, and only its hash goes
            // into the authorization URL, so under PKCE the exchange succeeds only with this same
            // verifier.
            string code_verifier = OAuth2Utils.randomDataBase64url(32);
            string code_challenge = OAuth2Utils.base64urlencodeNoPadding(OAuth2Utils.sha256(code_verifier));

            // The handle is captured before the browser opens and is later handed to
            // StopHttpListener.
            IntPtr currentWindow = StandaloneForeGrounder.StandaloneGetActiveWindow();

            // A listener left by an earlier sign-in that never got a reply is closed here.
            if (pendingListener != null)
            {
                pendingListener.Close();
            }

            HttpListener http = new HttpListener();
            pendingListener = http;
            // Port 0 is passed in, and the redirect URI that StartHttpListener returns is used
            // both in the authorization request and in the token exchange, as OAuth requires the
            // two to match.
            int localPort = 0;
            string redirectURI = OAuth2Utils.StartHttpListener(http, localPort, 0);

            string authorizationRequest = CreateAuthorizationRequest(state, code_challenge, clientID, redirectURI);

            WebViewUtilities.OpenURL(authorizationRequest);

            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
            }

            // Waits for a single request, and the listener is stopped after it whatever it holds.
            // If no reply ever comes, this completes only when a later sign-in closes the listener.
            HttpListenerContext context = await OAuth2Utils.GetContextUnlessClosed(http);
            // A null context means a later sign-in closed this listener and owns the flow, so this
            // call ends here.
            if (context == null)
            {
                return;
            }
            // The field is cleared only if it still points to this listener, so a newer sign-in's
            // listener stays reachable for closing.
            if (pendingListener == http)
            {
                pendingListener = null;
            }
            OAuth2Utils.StopHttpListener(currentWindow, http, context);

            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
            }

            // The expected state is the local variable, not currentState, so a custom-scheme
            // sign-in running at the same time does not affect this check.
            string code = OAuth2Utils.GetCodeFromResponse(serviceName
                                                          , context.Request.QueryString.Get("error")
                                                          , context.Request.QueryString.Get("code")
                                                          , context.Request.QueryString.Get("state")
                                                          , state
                                                          , context.Request.QueryString.ToString());

            if (code != null)
            {
                // The loopback credentials and the listener's redirect URI are used, matching what
                // the authorization request named.
                PerformCodeExchange(code, clientID, code_verifier, clientSecret, redirectURI, isLoggingIn);
            }
        }

        /// <summary>
        /// No listener is opened here: the reply arrives through LinkActivated, so the state,
        /// verifier and login flag wait in static fields, and a second call before the link arrives
        /// overwrites them.
        /// </summary>
        private static async void LoginCustomScheme(bool isLoggingIn)
        {
            await GetAuthorizationEndpoint();

            string state = OAuth2Utils.randomDataBase64url(32);
            currentState = state;
            string code_verifier = OAuth2Utils.randomDataBase64url(32);
            currentCodeVerifier = code_verifier; //associating request with response, they need to be the same
            string code_challenge = OAuth2Utils.base64urlencodeNoPadding(OAuth2Utils.sha256(code_verifier));
            string authorizationRequest = CreateAuthorizationRequest(state, code_challenge, clientIDCustomScheme, registeredCustomSchemeURI);

            isLogInProcess = isLoggingIn;

            WebViewUtilities.OpenURL(authorizationRequest);

            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
            }
        }

        /// <summary>
        /// A null parse result or a missing key leaves the matching error, code or state value
        /// null.
        /// </summary>
        public static void LinkActivated(string linkActivationUri)
        {
            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
            }

            WebViewUtilities.Dismiss();

            Dictionary<string, string> data = OAuth2Utils.ParseOAuthLinkActivationParams(linkActivationUri);

            string error = data != null && data.ContainsKey("error") ? data["error"] : null;
            string code = data != null && data.ContainsKey("code") ? data["code"] : null;
            string state = data != null && data.ContainsKey("state") ? data["state"] : null;

            string signInCode = OAuth2Utils.GetCodeFromResponse(serviceName, error, code, state, currentState, linkActivationUri);

            if (signInCode != null)
            {
                // currentCodeVerifier is read here, before PerformCodeExchange clears it, and the
                // custom-scheme credentials and registered URI match those in the authorization
                // request.
                PerformCodeExchange(signInCode, clientIDCustomScheme, currentCodeVerifier, clientSecretCustomScheme, registeredCustomSchemeURI, isLogInProcess);
            }

            // All three fields are reset whether or not a code came back.
            currentState = null;
            currentCodeVerifier = null;
            isLogInProcess = false;
        }

        /// <summary>
        /// Builds a form-encoded body from tokenParams and posts it to tokenEndpoint; only the
        /// redirect URI is escaped in that body, and the code and verifier go in as they are.
        /// </summary>
        private static async void PerformCodeExchange(string code, string client_id, string code_verifier, string client_secret, string redirectURI, bool isLoggingIn)
        {
            StringContent queryString = new StringContent(string.Format(tokenParams
                                                                    , code
                                                                    , Uri.EscapeDataString(redirectURI)
                                                                    , client_id
                                                                    , code_verifier
                                                                    , client_secret), Encoding.UTF8, "application/x-www-form-urlencoded");

            // These fields are cleared before the request is sent; the verifier has already been
            // written into the body string above, so the exchange still carries it.
            currentState = null;
            currentCodeVerifier = null;

            HttpRequestMessage requestMessage = new HttpRequestMessage()
            {
                RequestUri = new Uri(tokenEndpoint),
                Method = HttpMethod.Post,
            };

            requestMessage.Headers.Add("Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");
            requestMessage.Content = queryString;

            HttpResponseMessage response = await UnifiedHttpClient.SendHttpRequest(requestMessage, 100, 3);
            string token = await OAuth2Utils.GetAccessTokenFromResponse(response, serviceName);

            // A null token ends the sign-in here; otherwise the token is passed with a null code
            // and an empty path label.
            if (token != null)
            {
                SocialManager.Instance.LoginWithOAuth2(oAuthMethod, null, token, serviceName, isLoggingIn, string.Empty);
            }
        }

        /// <summary>
        /// With the fallback template, the redirect URI is escaped (':' becomes %3A and '/' becomes
        /// %2F) and placed at {2}, while scope, client ID, state and challenge are inserted
        /// unchanged; a placeholder beyond {6} would make string.Format throw FormatException.
        /// </summary>
        private static string CreateAuthorizationRequest(string state, string code_challenge, string client_id, string registeredURI)
        {
            return string.Format(authorizationParams
                                                , authorizationEndpoint
                                                , authorizationScope
                                                , Uri.EscapeDataString(registeredURI)
                                                , client_id
                                                , state
                                                , code_challenge
                                                , codeChallengeMethod);
        }

        /// <summary>
        /// Requests the profile from userInfoEndpoint with the access token in a Bearer
        /// Authorization header, and reads the body as a string when a response comes back.
        /// </summary>
        private static async void UserInfoCall(string access_token)
        {
            HttpRequestMessage requestMessage = new HttpRequestMessage
            {
                RequestUri = new Uri(userInfoEndpoint),
                Method = HttpMethod.Get,
            };

            requestMessage.Headers.Add("Authorization", "Bearer " + access_token);
            requestMessage.Headers.Add("Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");

            HttpResponseMessage response = await UnifiedHttpClient.SendHttpRequest(requestMessage, 100, 3);

            if (response != null)
            {
                string responseString = await response.Content.ReadAsStringAsync();
            }
        }
    }
}
