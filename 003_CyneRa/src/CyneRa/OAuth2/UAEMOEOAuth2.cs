/*
 * Signs a user in with an authorization-code flow. It opens the authorization page, takes back a
 * code that is checked against the state, and passes the code to SocialManager.LoginWithOAuth2.
 * Settings are loaded once into static fields, with fixed fallbacks whose endpoint depends on the
 * active region. The public entry point waits on a local HttpListener whose port is encoded in the
 * state, while the custom-scheme route keeps its state in static fields until LinkActivated gets
 * the returning URI. When fromUAEESELogin is set, LinkActivated hands the URI to UAEESEOAuth2
 * instead of handling it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Net;

using System.Runtime.InteropServices;
using System.Threading.Tasks;
using CyneRa.Legacy;
using CyneRa.Utilities;

namespace CyneRa.OAuth2
{
    public class UAEMOEOAuth2
    {
        public const string serviceName = "uaemoe";
        public const int serviceEnum = 5;
        /// <summary>
        /// The same method name that UAEESEOAuth2 sends; serviceName and serviceEnum distinguish
        /// the two.
        /// </summary>
        public const string oAuthMethod = "LoginWithUAEMOEOAuth";

        /// <summary>
        /// Filled together by GetAuthorizationEndpoint; if any checked field is empty, the next
        /// sign-in refetches all of them.
        /// </summary>
        private static string clientID = string.Empty;
        private static string registeredRedirectURI = string.Empty;
        private static string registeredCustomSchemeURI = string.Empty;
        private static string authorizationEndpoint = string.Empty;
        private static string authorizationParams = string.Empty;
        private static string authorizationScope = string.Empty;
        /// <summary>
        /// currentState and isLogInProcess carry the custom-scheme sign-in from LoginCustomScheme
        /// over to LinkActivated.
        /// </summary>
        public static string currentState = null;
        /// <summary>
        /// While true, activation URIs arriving here are forwarded untouched to UAEESEOAuth2 and
        /// matched against that class's state.
        /// </summary>
        public static bool fromUAEESELogin = false;
        private static bool isLogInProcess = false;
        /// <summary>
        /// The listener of a loopback sign-in that is still waiting, if there is one.
        /// </summary>
        private static HttpListener activeListener = null;

        public static void LoginWithUAEMOEOAuth2(bool isLoggingIn = false)
        {
            LoginLoopbackAddress(isLoggingIn);
        }

        /// <summary>
        /// Fetches only when a checked setting is empty; the loading indicator shown on that path
        /// is hidden by the caller after the browser opens.
        /// </summary>
        private static async Task GetAuthorizationEndpoint()
        {
            if (String.IsNullOrEmpty(clientID) || String.IsNullOrEmpty(registeredRedirectURI) ||
                String.IsNullOrEmpty(authorizationEndpoint) || String.IsNullOrEmpty(authorizationParams) ||
                String.IsNullOrEmpty(authorizationScope))
            {
                if (SelectedGalleryItem.Instance != null)
                {
                    SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
                }

                var authorizationParameters = await OAuth2Utils.GetAuthorizationEndpoint(serviceName);

                if (authorizationParameters != null)
                {
                    clientID = (string)authorizationParameters["clientID"];
                    registeredRedirectURI = (string)authorizationParameters["registeredRedirectURI"];
                    registeredCustomSchemeURI = (string)authorizationParameters["registeredCustomSchemeURI"];
                    authorizationEndpoint = (string)authorizationParameters["authorizationEndpoint"];
                    authorizationParams = (string)authorizationParameters["authorizationParams"];
                    authorizationScope = (string)authorizationParameters["authorizationScope"];
                }
                else
                {
                    DebugLogUtils.LogErrorRelease($"OAuth authorization error: {"Cannot get Authorization Endpoint"} for {serviceName.ToUpper()}");
                    // DEFAULT INT

                    if (SocialManager.Instance.activeRegion == EnuRegion.UAEStaging)
                    {
                        authorizationEndpoint = "https://sso-uat.moe.gov.ae/connect/authorize";
                    }
                    else
                    {
                        authorizationEndpoint = "https://sso.moe.gov.ae/connect/authorize";
                    }

                    clientID = "YOUR_UAE_CLIENT_ID";
                    registeredRedirectURI = SocialManager.Instance.m_sApplicationServerAddress + "oauth_redirect_uaemoe.php";
                    registeredCustomSchemeURI = SocialManager.Instance.m_sApplicationServerAddress + "oauth_custom_url_uaemoe.php";
                    // The five placeholders are endpoint, scope, escaped redirect URI, client ID
                    // and state, in the order CreateAuthorizationRequest passes them.
                    authorizationParams = "{0}?response_type=code&scope={1}&redirect_uri={2}&client_id={3}&state={4}&response_mode=form_post&prompt=login";
                    authorizationScope = "openid%20sis-masterapi-anon%20anon_details";
                }
            }
        }

        /// <summary>
        /// The steps run in this order: settings, state, a listener on a free port, the browser,
        /// then one callback whose code is checked and passed on.
        /// </summary>
        private static async void LoginLoopbackAddress(bool isLoggingIn)
        {
            await GetAuthorizationEndpoint();

            string state = OAuth2Utils.randomDataBase64url(32);

            var currentWindow = StandaloneForeGrounder.StandaloneGetActiveWindow();
            
            // The earlier listener is closed and forgotten before the new one is recorded, so only
            // the newest loopback sign-in keeps a recorded listener.
            if (activeListener != null)
            {
                activeListener.Close();
                activeListener = null;
            }

            var http = new HttpListener();
            activeListener = http;

            int localHttpPort = OAuth2Utils.GetRandomUnusedPort();
            string portString = localHttpPort.ToString();

            // The port's digit count comes first so the port can be cut from the front of the
            // state; for example, port 8080 gives "4" + "8080" + the random part.
            state = portString.Length.ToString() + portString + state;
            
            OAuth2Utils.StartHttpListener(http, localHttpPort);
            
            // The redirect address sent is registeredRedirectURI, not the listener address, so the
            // port travels only inside the state.
            WebViewUtilities.OpenURL(CreateAuthorizationRequest(state, registeredRedirectURI));
            
            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
            }

            // A null context ends this call quietly, with no popup, login or change to
            // activeListener.
            HttpListenerContext context = await OAuth2Utils.GetContextUnlessClosed(http);
            if (context == null)
            {
                return;
            }

            // Cleared only if this call's listener is still the recorded one, so a newer sign-in's
            // listener is not forgotten.
            if (activeListener == http)
            {
                activeListener = null;
            }
            OAuth2Utils.StopHttpListener(currentWindow, http, context);
            
            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
            }

            // The expected state is the port-prefixed value built above; a null result starts no
            // login.
            var accessCode = OAuth2Utils.GetCodeFromResponse(serviceName, context.Request.QueryString.Get("error"), context.Request.QueryString.Get("code"), context.Request.QueryString.Get("state"), state, context.Request.QueryString.ToString());

            if (accessCode != null)
            {
                // The code goes in the code slot with no token, and "loopback" is the last
                // argument where the custom route passes "custom".
                SocialManager.Instance.LoginWithOAuth2(oAuthMethod, accessCode, null, serviceName, isLoggingIn, "loopback");
            }
        }

        /// <summary>
        /// Stores a fresh state, which has no port prefix, and the login flag, opens the browser
        /// with the custom-scheme address, and returns without waiting.
        /// </summary>
        private static async void LoginCustomScheme(bool isLoggingIn)
        {
            Debug.Log($"SIGN IN Login Custom In MOE");
            await GetAuthorizationEndpoint();
            currentState = OAuth2Utils.randomDataBase64url(32);
            string urlString = CreateAuthorizationRequest(currentState, registeredCustomSchemeURI);

            isLogInProcess = isLoggingIn;
            
            WebViewUtilities.OpenURL(urlString);
            
            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
            }
        }

        /// <summary>
        /// When fromUAEESELogin is set, none of the code below runs: there is no loading indicator,
        /// no dismissal and no reset here, because UAEESEOAuth2.LinkActivated does those things
        /// against its own state.
        /// </summary>
        public static void LinkActivated(string linkActivationUri)
        {
            if (fromUAEESELogin)
            {
                Debug.Log($"SIGN IN In MOE, returning to ESE");
                UAEESEOAuth2.LinkActivated(linkActivationUri);
                return;
            }
            
            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
            }
            WebViewUtilities.Dismiss();

            Dictionary<string, string> urlParams = OAuth2Utils.ParseOAuthLinkActivationParams(linkActivationUri);

            // A null from the parser leaves error, code and state null, and GetCodeFromResponse
            // decides what happens.
            var error = urlParams != null && urlParams.ContainsKey("error") ? urlParams["error"] : null;
            var code = urlParams != null && urlParams.ContainsKey("code") ? urlParams["code"] : null;
            var state = urlParams != null && urlParams.ContainsKey("state") ? urlParams["state"] : null;
            
            var accessCode = OAuth2Utils.GetCodeFromResponse(serviceName, error, code, state, currentState, linkActivationUri);

            if (accessCode != null)
            {
                SocialManager.Instance.LoginWithOAuth2(oAuthMethod, accessCode, null, serviceName, isLogInProcess, "custom");
            }
            
            // Cleared whatever the outcome, so a later activation is compared against null rather
            // than this sign-in's state.
            currentState = null;
            isLogInProcess = false;
        }


        private static string CreateAuthorizationRequest(string state, string registeredURI)
        {
            // Only the redirect URI is escaped; the scope is inserted as is and must already be
            // encoded, as the %20 in the fallback is.
            return string.Format(authorizationParams, authorizationEndpoint, authorizationScope, Uri.EscapeDataString(registeredURI),
                clientID, state);
        }
    }
}
