using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace CyneRa.Utilities
{
    public class TarGzManager
    {
        public static void ExtractTarGz(string filename, string outputDir)
        {
            using (FileStream stream = File.OpenRead(filename))
            ExtractTarGz(stream, outputDir);
        }

        public static void ExtractTarGz(Stream stream, string outputDir)
        {
            using (var gzip = new GZipStream(stream, CompressionMode.Decompress))
            {
                ExtractTar(gzip, outputDir);
            }
        }

        public static void ExtractTar(string filename, string outputDir)
        {
            using (var stream = File.OpenRead(filename))
            ExtractTar(stream, outputDir);
        }

        /// <summary>
        /// Reads a plain tar stream header by header until a header with an empty name, which marks
        /// the end of the archive.
        /// </summary>
        public static void ExtractTar(Stream stream, string outputDir)
        {
            var buffer = new byte[100];
            long currentStreamPosition = 0;

            while (true)
            {
                // Filename
                currentStreamPosition += ReadFully(stream, buffer, 100);
                // The name field is 100 bytes padded with NUL characters, so stripping them leaves
                // the entry path.
                var name = Encoding.ASCII.GetString(buffer).Trim('\0');
                if (string.IsNullOrWhiteSpace(name)) break;

                // Ignore mode, uid, gid
                FakeSeekForward(stream, 24);
                currentStreamPosition += 24;

                // Octal filesize
                currentStreamPosition += ReadFully(stream, buffer, 12);
                // The size field is 12 bytes of octal text, for example "00000001750" gives 1000
                // bytes.
                var size = Convert.ToInt64(Encoding.UTF8.GetString(buffer, 0, 12).Trim('\0').Trim(), 8);

                // Ignore modified time, checksum, type and link stuff
                FakeSeekForward(stream, 376);
                currentStreamPosition += 376;

                // Write contents to file
                var outputFile = Path.Combine(outputDir, name);
                // Entries whose resolved path falls outside outputDir, such as names with "../",
                // are read past but never written.
                bool insideOutputDir = IsInsideDirectory(outputDir, outputFile);
                if (insideOutputDir && !Directory.Exists(Path.GetDirectoryName(outputFile))) Directory.CreateDirectory(Path.GetDirectoryName(outputFile));

                // A directory entry ("./", the archive root, or "meshes/") carries no file data; its
                // folder is made above.
                if (!name.EndsWith("/", StringComparison.InvariantCulture))
                {
                    if (insideOutputDir)
                    {
                        using (var outputStream = File.Open(outputFile, FileMode.Create, FileAccess.Write))
                        {
                            var contents = new byte[size];
                            currentStreamPosition += ReadFully(stream, contents, contents.Length);
                            outputStream.Write(contents, 0, contents.Length);
                        }
                    }
                    else
                    {
                        // Entry points outside the output directory: consume its contents without writing them
                        var contents = new byte[size];
                        currentStreamPosition += ReadFully(stream, contents, contents.Length);
                    }
                }

                // Data is padded to 512-byte blocks; after a 1000-byte file the position is 1512,
                // so 512 - 1512 % 512 = 24 bytes are skipped.
                var seekCheck = (int)(512 - currentStreamPosition % 512);
                // If the current entry is a multiple of 512, then no need to seek any further, otherwise move on.
                if (seekCheck == 512)
                    seekCheck = 0;

                // All the content is aligned in 512 bytes blocks
                FakeSeekForward(stream, seekCheck);
                currentStreamPosition += seekCheck;
            }
        }

        private static bool IsInsideDirectory(string baseDir, string path)
        {
            // A trailing separator is added so a sibling such as "out2" does not match the base
            // "out".
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            string separator = Path.DirectorySeparatorChar.ToString();
            if (!fullBase.EndsWith(separator, StringComparison.Ordinal)) fullBase += separator;

            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.Ordinal)
                || string.Equals(fullPath + separator, fullBase, StringComparison.Ordinal);
        }

        /// <summary>
        /// Reads count bytes, or up to the end of the stream. A single Read on a GZipStream can
        /// return fewer bytes than asked (an entry larger than its buffer came out short and the
        /// next header was misread), so it reads until the count is reached.
        /// </summary>
        private static int ReadFully(Stream stream, byte[] buffer, int count)
        {
            int total = 0;
            while (total < count)
            {
                int read = stream.Read(buffer, total, count - total);
                if (read == 0) break;
                total += read;
            }
            return total;
        }

        /// <summary>
        ///     A hack to make it work on network stream where seeking is unsupported.
        /// </summary>
        private static void FakeSeekForward(Stream stream, int offset)
        {
            // Non-seekable streams such as GZipStream are advanced by reading and discarding
            // bytes; running out of data throws.
            if (stream.CanSeek)
            {
                stream.Seek(offset, SeekOrigin.Current);
            }
            else
            {
                var pos = 0;
                var buffer = new byte[offset];
                while (pos < offset)
                {
                    var read = stream.Read(buffer, pos, offset - pos);
                    if (read == 0)
                    {
                        throw new EndOfStreamException();
                    }

                    pos += read;
                }
            }
        }
    }
}
