/*
 * Holds storage permission flags; the Windows request sets both to true without checking anything.
 */
using UnityEngine;

namespace CyneRa.PlatformPermissions
{
    public class StoragePermission
    {
        public static bool hasCheckedStoragePermission = false;
        public static bool isStoragePermission = false;

        public static void RequestWindowsStoragePermission()
        {
            isStoragePermission = true;
            hasCheckedStoragePermission = true;
        }
    }
}
