/*
 * Renames the game window by finding it through the caption it is believed to have now, and then
 * remembering the new caption for the next lookup.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class NativeWindowControl
    {
        /// <summary>
        /// Must track the window's current caption, since FindWindow is searched by caption alone
        /// with no class name; it starts as the product name.
        /// </summary>
        static string title = Application.productName;
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool SetWindowText(IntPtr hwnd, String lpString);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string className, string windowName);
        public static void SetTitle(string newTitle)
        {
            // user32 exists only on Windows: elsewhere the lookup finds no window to rename.
            if (OperatingSystem.IsWindows())
                SetWindowText(NativeWindowControl.FindWindow(null, title), newTitle);
            // Updated after the rename so that the next call searches for the caption just set.
            title = newTitle;
        }
    }
}
