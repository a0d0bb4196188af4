// Stand-in for MHLab.PATCH.Utilities.Hashing (MHLab PATCH): file checksums, as lower-case hex.
using System.IO;
using System.Text;

namespace MHLab.PATCH.Utilities
{
    public static class Hashing
    {
        /// <summary>The SHA-1 of the file's bytes, e.g. "da39a3ee5e6b4b0d3255bfef95601890afd80709" for an empty file.</summary>
        public static string SHA1(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            {
                var hash = sha1.ComputeHash(stream);
                var text = new StringBuilder(hash.Length * 2);
                foreach (var b in hash) text.Append(b.ToString("x2"));
                return text.ToString();
            }
        }
    }
}
