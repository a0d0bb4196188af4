/*
 * Passes URLs to Unity's Application.OpenURL, which hands them to the platform to open.
 */
using UnityEngine;
using Application = UnityEngine.Application;

namespace CyneRa.Utilities
{
    public static class WebViewUtilities
    {
        public static void OpenURL(string url)
        {
            Application.OpenURL(url);
        }

        public static void Dismiss()
        {
        }
    }
}
