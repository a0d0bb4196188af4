/*
 * Tests the tar.gz extractor, the per-path write queue, the JSON array wrapper and PNG file
 * encoding. Each test uses its own temporary folder or texture. The tar tests write V7 archives
 * with TarWriter through a GZipStream and compare every extracted file. The queue tests run
 * awaited delegates and count how many run at once.
 */
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CyneRa.Common;
using CyneRa.Utilities;
using UnityEngine;
using Xunit;

namespace Tests.CyneRaScenes
{
    /// <summary>J81: tar.gz unpacking, the per-path file write queue, the JSON array helper and PNG compression.</summary>
    public class FileHelperTests
    {
        static string TempDir()
        {
            // A GUID name keeps each call's folder apart.
            var dir = Path.Combine(Path.GetTempPath(), "cynera-files-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ATarGzArchiveUnpacksEveryFileWithItsContent()
        {
            var dir = TempDir();
            var archive = Path.Combine(dir, "designs.tar.gz");
            // The 1300 bytes fill three 512-byte tar blocks, the last holding 276 bytes plus
            // padding. The extractor must therefore read across block boundaries and skip that
            // padding.
            var big = new string('x', 1300);
            using (var file = File.Create(archive))
            using (var gzip = new GZipStream(file, CompressionLevel.Optimal))
            using (var tar = new TarWriter(gzip, TarEntryFormat.V7))
            {
                foreach (var (name, text) in new[] { ("a.txt", "first"), ("b.json", big) })
                {
                    var entry = new V7TarEntry(TarEntryType.V7RegularFile, name) { DataStream = new MemoryStream(Encoding.UTF8.GetBytes(text)) };
                    tar.WriteEntry(entry);
                }
                // A folder comes as an entry of its own before its files.
                tar.WriteEntry(new V7TarEntry(TarEntryType.Directory, "meshes/"));
                tar.WriteEntry(new V7TarEntry(TarEntryType.V7RegularFile, "meshes/c.obj") { DataStream = new MemoryStream(Encoding.UTF8.GetBytes("v 0 0 0")) });
            }

            var output = Path.Combine(dir, "out");
            Directory.CreateDirectory(output);
            // A file left from an earlier unpacking, longer than the archive's, is replaced whole.
            File.WriteAllText(Path.Combine(output, "a.txt"), "an older and longer text");
            TarGzManager.ExtractTarGz(archive, output);

            Assert.Equal("first", File.ReadAllText(Path.Combine(output, "a.txt")));
            Assert.Equal(big, File.ReadAllText(Path.Combine(output, "b.json")));
            Assert.Equal("v 0 0 0", File.ReadAllText(Path.Combine(output, "meshes", "c.obj")));
        }

        [Fact]
        public void AnEntryLargerThanTheDecompressorsBufferUnpacksWholeAndTheNextEntryStillReads()
        {
            var dir = TempDir();
            var archive = Path.Combine(dir, "large.tar.gz");
            // 300000 seeded random bytes barely compress. They take 586 tar blocks, or 300032
            // bytes with 32 bytes of padding, so after.txt reads correctly only if exactly that
            // much is consumed.
            var data = new byte[300000];
            new System.Random(1).NextBytes(data);
            using (var file = File.Create(archive))
            using (var gzip = new GZipStream(file, CompressionLevel.Optimal))
            using (var tar = new TarWriter(gzip, TarEntryFormat.V7))
            {
                tar.WriteEntry(new V7TarEntry(TarEntryType.V7RegularFile, "big.bin") { DataStream = new MemoryStream(data) });
                tar.WriteEntry(new V7TarEntry(TarEntryType.V7RegularFile, "after.txt") { DataStream = new MemoryStream(Encoding.UTF8.GetBytes("after")) });
            }

            var output = Path.Combine(dir, "out");
            Directory.CreateDirectory(output);
            TarGzManager.ExtractTarGz(archive, output);

            Assert.Equal(data, File.ReadAllBytes(Path.Combine(output, "big.bin")));
            Assert.Equal("after", File.ReadAllText(Path.Combine(output, "after.txt")));
        }

        [Fact]
        public async Task WritesQueuedOnOnePathRunOneAtATimeInOrder()
        {
            var path = Path.Combine(TempDir(), "queue.txt");
            var order = new List<int>();
            int running = 0, maxRunning = 0;
            // Five writes share one path, each appending its index and then pausing 5 ms, so any
            // overlap would raise maxRunning above 1.
            var tasks = Enumerable.Range(0, 5).Select(i => FileWriteQueue.EnqueueAsync(path, async () =>
            {
                // The lock guards the counters and the list, since the delegates may resume on
                // different threads.
                lock (order) { running++; maxRunning = System.Math.Max(maxRunning, running); }
                await File.AppendAllTextAsync(path, i + ";");
                await Task.Delay(5);
                lock (order) { order.Add(i); running--; }
            })).ToArray();
            await Task.WhenAll(tasks);

            Assert.Equal(1, maxRunning);
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, order);
            Assert.Equal("0;1;2;3;4;", File.ReadAllText(path));
        }

        [Fact]
        public async Task AFailedWriteDoesNotBlockTheNextOnTheSamePath()
        {
            var path = Path.Combine(TempDir(), "fail.txt");
            // The delegate throws at once, and the queue's task must carry the IOException to the
            // caller.
            await Assert.ThrowsAsync<IOException>(() => FileWriteQueue.EnqueueAsync(path, () => throw new IOException("disk full")));
            // The next write on the same path still runs after the failure.
            await FileWriteQueue.EnqueueAsync(path, () => File.WriteAllTextAsync(path, "ok"));
            Assert.Equal("ok", File.ReadAllText(path));
        }

        /// <summary>
        /// Serializable with public fields, the form Unity's JsonUtility serialises.
        /// </summary>
        [System.Serializable]
        public class Item
        {
            public string name;
            public int count;
        }

        [Fact]
        public void TheJsonHelperWrapsAnArrayAndReadsItBack()
        {
            var json = JsonHelper.ToJson(new[] { new Item { name = "cube", count = 2 }, new Item { name = "cone", count = 5 } });
            // The array is wrapped as the "meshes" field of an object.
            Assert.StartsWith("{\"meshes\":[", json);

            var back = JsonHelper.FromJson<Item>(json);
            Assert.Equal(new[] { "cube", "cone" }, back.Select(x => x.name));
            Assert.Equal(new[] { 2, 5 }, back.Select(x => x.count));
            // addWrapper and removeWrapper undo each other on a raw array string.
            Assert.Equal("[1,2]", JsonHelper.removeWrapper(JsonHelper.addWrapper("[1,2]")));
        }

        [Fact]
        public void ATextureIsCompressedToAPngFileThatReadsBackTheSame()
        {
            EngineLoop.Reset();
            var texture = new Texture2D(4, 2);
            for (int x = 0; x < 4; x++)
                for (int y = 0; y < 2; y++)
                    texture.SetPixel(x, y, new Color(x / 3f, y, 0.5f, 1f));
            texture.Apply();

            var path = Path.Combine(TempDir(), "snapshot");
            // The encoder adds ".png" to the given path.
            ImageCompression.EncodePNGToFile(texture, path, true);

            var bytes = File.ReadAllBytes(path + ".png");
            // These are the first four bytes of the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, bytes.Take(4));
            var read = new Texture2D(1, 1);
            Assert.True(read.LoadImage(bytes));
            Assert.Equal(4, read.width);
            Assert.Equal(2, read.height);
            // Compared as Color32 because PNG stores 8-bit channels, so float values match only
            // after the same rounding.
            Assert.Equal((Color32)texture.GetPixel(3, 1), (Color32)read.GetPixel(3, 1));
        }
    }
}
