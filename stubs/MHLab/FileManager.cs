// Stand-in for MHLab.PATCH.FileManager (MHLab PATCH): file and folder operations on local disk; downloads fetch the URL they are given (http(s) or file://) with WebClient.
using System.IO;
using System.Net;
using System.Text;

namespace MHLab.PATCH
{
    public static class FileManager
    {
        public static bool FileExists(string path) { return File.Exists(path); }

        public static void DeleteFile(string path) { if (File.Exists(path)) File.Delete(path); }

        /// <summary>Renames the file in its own folder.</summary>
        public static void FileRename(string path, string newName)
        {
            File.Move(path, Path.Combine(Path.GetDirectoryName(path) ?? "", newName));
        }

        public static void DeleteDirectory(string path) { if (Directory.Exists(path)) Directory.Delete(path, true); }

        /// <summary>Copies the folder's files and subfolders; paths containing exclude are left out.</summary>
        public static void CopyDirectory(string source, string destination, string exclude = null)
        {
            if (!Directory.Exists(source)) return;
            Directory.CreateDirectory(destination);
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                if (!string.IsNullOrEmpty(exclude) && file.Replace('/', '\\').Contains(exclude)) continue;
                var target = Path.Combine(destination, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        public static void DownloadFile(string url, string localPath)
        {
            var folder = Path.GetDirectoryName(localPath);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
#pragma warning disable SYSLIB0014
            using (var client = new WebClient()) client.DownloadFile(url, localPath);
#pragma warning restore SYSLIB0014
        }

        public static string DownloadFileToString(string url, bool useCache)
        {
#pragma warning disable SYSLIB0014
            using (var client = new WebClient()) return Encoding.UTF8.GetString(client.DownloadData(url));
#pragma warning restore SYSLIB0014
        }
    }
}
