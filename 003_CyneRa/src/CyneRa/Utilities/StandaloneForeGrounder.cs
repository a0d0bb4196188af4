/*
 * Captures the handle of the app's active window on Windows and later switches back to it. The
 * first call forces Application.runInBackground on, so the app keeps running while another window
 * has focus. Bringing the window back turns it off again.
 */
using System.Diagnostics;
using UnityEngine;
using System.Runtime.InteropServices;
using System;

namespace CyneRa.Utilities
{
    public static class StandaloneForeGrounder
    {
        /// <summary>
        /// Lock codes for LockSetForegroundWindow: 1 blocks and 2 re-allows foreground changes
        /// requested by other processes.
        /// </summary>
        private const uint LOCK = 1;
        private const uint UNLOCK = 2;

        private const int SW_HIDE = 0;
        private const int SW_NORMAL = 1;

        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll")]
        static extern bool LockSetForegroundWindow(uint uLockCode);

        [DllImport("user32.dll")]
        static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        [DllImport("user32.dll")]
        static extern void ShowWindow(IntPtr hWnd, int nCmdShow);


        public static IntPtr StandaloneGetActiveWindow()
        {
            if (Application.runInBackground == false)
            {
                Application.runInBackground = true;
            }
            IntPtr activeWindow = IntPtr.Zero;
            // Foreground changes by other processes are blocked while the handle is read, then
            // allowed again.
            // user32 exists only on Windows: elsewhere there is no window handle to read.
            if (OperatingSystem.IsWindows())
            {
                LockSetForegroundWindow(LOCK);
                activeWindow = GetActiveWindow();
                LockSetForegroundWindow(UNLOCK);
            }
            if (activeWindow == IntPtr.Zero)
            {
                UnityEngine.Debug.LogError("Could not get current window");
            }

            return activeWindow;
        }

        public static void StandaloneBringAppToForeground(IntPtr window)
        {
            if (window != IntPtr.Zero)
            {
                SwitchToThisWindow(window, true);
            }
            // runInBackground ends false even if it was already true before
            // StandaloneGetActiveWindow, and even when the handle was zero.
            if (Application.runInBackground == true)
            {
                Application.runInBackground = false;
            }
        }
    }
}
