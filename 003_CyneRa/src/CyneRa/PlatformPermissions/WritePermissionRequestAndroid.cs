/*
 * Provides a coroutine that makes sure file write permission is available before a download and
 * reports the outcome through a callback. For ShouldAsk, it explains the need in a popup and then
 * requests the permission. For Denied, it explains how to grant the permission, opens the app
 * settings, waits for the user to leave and return, and checks again. Any other state skips
 * straight to success. Each popup holds the coroutine until its button is pressed.
 */
using CyneRa.Common.Util.Coroutine;
using CyneRa.Legacy;
using System.Collections;
using System;
using UnityEngine.Android;
using UnityEngine;
using CyneRa.Utilities;

namespace CyneRa.PlatformPermissions
{
    public static class WritePermissionRequestAndroid
    {
        private const string RequestWriteAccessPopupMessage = "To download your design please give permission for CyneRa 3D to change files on your device.";
        private const string WriteAccessHowToPopupMessage = "To download your designs please give permission for CyneRa 3D to change files on your device. Go to Application Settings on your device and give Photo and videos permission.";
        private const string UnsupportedTypePopupMessage = "This type of design is not supported for local download at this time. Please use Send By Email to generate and download your design.";
        private const string UserDeniedWriteAccessPopupMessage = "To download your design to your device CyneRa 3D needs permission. Please try again.";

        /// <summary>
        /// Must run as a Unity coroutine because it yields popups and WaitUntil; a null callback is
        /// allowed, and exactly one result is invoked on every path.
        /// </summary>
        public static IEnumerator RequestPermission(Action<bool> resultCallback)
        {
            NativeFilePicker.Permission permission = NativeFilePicker
                .CheckPermission();

            DebugLogUtils.LogRelease($"NativeFilePicker check permission: {permission}");

            if (permission == NativeFilePicker.Permission.ShouldAsk)
            {
                yield return ShowPopup("Notification", RequestWriteAccessPopupMessage, "OK");

                // The request happens only after the explanatory popup has been dismissed.
                permission = NativeFilePicker.RequestPermission();

                if (permission != NativeFilePicker.Permission.Granted)
                {
                    DebugLogUtils.LogRelease($"User denied STL file write permission when requested: {permission}");

                    // The refusal popup is awaited before the callback, so the caller hears false
                    // only after the user closes it.
                    yield return ShowPopup("Notification", UserDeniedWriteAccessPopupMessage, "OK");
                    resultCallback?.Invoke(false);
                    yield break;
                }
            }
            else if (permission == NativeFilePicker.Permission.Denied)
            {
                yield return ShowPopup("Notification", WriteAccessHowToPopupMessage, "OK");
                // The settings screen is opened after the how-to popup closes, so the user has
                // read the instructions first.
                NativeFilePicker.OpenSettings();
                // Waits until the user has left for the settings screen and returned to the
                // application before checking the permission again.
                yield return new WaitUntil(() => !Application.isFocused);
                // The first WaitUntil catches the app losing focus and this one catches it
                // regaining focus; checking before both would see the unchanged Denied state.
                yield return new WaitUntil(() => Application.isFocused);

                permission = NativeFilePicker.CheckPermission();
                if (permission != NativeFilePicker.Permission.Granted)
                {
                    DebugLogUtils.LogRelease($"User did not give write permission manually after applications settings opened: {permission}");

                    yield return ShowPopup("Notification", UserDeniedWriteAccessPopupMessage, "OK");
                    resultCallback?.Invoke(false);
                    yield break;
                }
            }

            // Reached when the permission was already in any state other than ShouldAsk or Denied,
            // or after a request or settings visit ended in Granted.
            resultCallback?.Invoke(true);
        }

        /// <summary>
        /// The popup is given waitForOK's target object and method name for its button, and
        /// yielding waitForOK holds this nested coroutine, and so the caller yielding it, until
        /// that wait completes.
        /// </summary>
        private static IEnumerator ShowPopup(string title, string message, string buttonText)
        {
            WaitForSendMessage waitForOK = new WaitForSendMessage();
            PopupManager.Instance.ShowInfoPopup(
                title,
                message,
                buttonText,
                waitForOK.TargetGameObject,
                WaitForSendMessage.TargetMethodName,
                pType: PopupType.message);

            yield return waitForOK;
        }
    }
}
