// Stand-in for NativeFilePicker (Native File Picker for Android & iOS): a mobile share/pick sheet, which this desktop host does not have — exporting is unavailable and permission is granted.
using System;

public static class NativeFilePicker
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }

    public delegate void FilesExportedCallback(bool success);

    public static string ConvertExtensionToFileType(string extension) { return extension; }
    public static bool CanExportFiles() { return false; }
    public static Permission CheckPermission(bool readPermissionOnly = false) { return Permission.Granted; }
    public static Permission RequestPermission(bool readPermissionOnly = false) { return Permission.Granted; }
    public static void OpenSettings() { }

    public static Permission ExportFile(string filePath, FilesExportedCallback callback = null)
    {
        callback?.Invoke(false);
        return Permission.Granted;
    }
}
