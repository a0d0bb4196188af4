/*
 * Tests the patch updater against a local folder, then the player's update check against a local
 * app server. PatchUpdaterTests builds fresh server and working folders for each test. It points
 * the updater's static index and builds roots at them as file URIs and makes the working folder
 * current, and Dispose undoes all three. UpdateCheckTests boots the persistent scene and follows
 * the check's progress through log messages. It collects those messages from any thread, since the
 * check runs on its own thread.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using UnityEngine;
using WindowsUpdate;
using Xunit;

namespace Tests.CustomLibraries
{
    /// <summary>J36: the patch updater's version streams and checksum repair, served from a local folder.</summary>
    public class PatchUpdaterTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance keeps each test's folders apart, since xUnit creates a new
        /// instance for every test.
        /// </summary>
        readonly string _server = Path.Combine(Path.GetTempPath(), "update-server-" + Guid.NewGuid().ToString("N"));
        readonly string _work = Path.Combine(Path.GetTempPath(), "update-work-" + Guid.NewGuid().ToString("N"));
        readonly string _savedDirectory = Environment.CurrentDirectory;

        public PatchUpdaterTests()
        {
            Directory.CreateDirectory(Path.Combine(_server, "version_info"));
            Directory.CreateDirectory(Path.Combine(_server, "builds", "1.2.0.5"));
            Directory.CreateDirectory(_work);
            // AbsoluteUri turns the folder into a file URI; the trailing slash lets file names be
            // appended to it.
            UpdateServerSettings.IndexRoot = new Uri(_server).AbsoluteUri + "/";
            UpdateServerSettings.BuildsRoot = new Uri(Path.Combine(_server, "builds")).AbsoluteUri + "/";
            // The updater's relative PATCH folder then lands inside _work, as the repair test's
            // local path shows.
            Environment.CurrentDirectory = _work;
        }

        public void Dispose()
        {
            // The current directory and the static roots are process-wide, so they are put back
            // before the folders are deleted.
            Environment.CurrentDirectory = _savedDirectory;
            UpdateServerSettings.IndexRoot = null;
            UpdateServerSettings.BuildsRoot = null;
            Directory.Delete(_server, true);
            Directory.Delete(_work, true);
        }

        static string Sha1(string text)
        {
            // Produces lower-case hex of the UTF-8 bytes: 40 characters for SHA-1's 20 bytes. This
            // matches the form the .bix index and Hashing.SHA1 use.
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
                return string.Concat(sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        [Fact]
        public void TheServerIndexGivesTheStreamsTheirVersionsNewestFirstAndTheirPatches()
        {
            // Each index line names a stream and its version file, separated by '>'.
            File.WriteAllText(Path.Combine(_server, "index"), "Release>release.txt\nBeta>beta.txt\n");
            File.WriteAllText(Path.Combine(_server, "version_info", "release.txt"), "version>1.2.0.4\nversion>1.2.0.5\nupdate>1.2.0.4>1.2.0.5>abc>ZIP\nlauncher>ffee\n");
            File.WriteAllText(Path.Combine(_server, "version_info", "beta.txt"), "version>1.2.0.5\nversion>1.3.0.0\nversion>bad\n");

            var lib = new VersionLib();
            Assert.True(lib.GetServerVersions());
            // Streams keep their index order, and the first one is selected.
            Assert.Equal(new[] { "Release", "Beta" }, lib.streams.Select(s => s.name));
            Assert.Same(lib.streams[0], lib.selectedStream);
            // Versions from both streams are merged without duplicates, "bad" is dropped and the
            // newest comes first.
            Assert.Equal(new[] { "1.3.0.0", "1.2.0.5", "1.2.0.4" }, lib.versions.Select(v => v.name.Trim()));
            var shared = lib.versions.Single(v => v.name.Trim() == "1.2.0.5");
            Assert.Equal(2, shared.streamsIn.Count);
            var patch = lib.patches.Single();
            Assert.Equal("abc", patch.hash);
            Assert.Equal("ffee", lib.streams[0].currentCLauncherHash);
            // Compare returns 1 when the first version is newer.
            Assert.Equal(1, WindowsUpdate.Version.Compare(lib.versions[0], lib.versions[1]));
            // A number with three parts instead of four is rejected.
            Assert.Null(WindowsUpdate.Version.ParseVersionNumber("1.2.3"));
        }

        [Fact]
        public void ARepairDownloadsMissingAndChangedFilesUntilTheirChecksumsMatch()
        {
            const string content = "build file";
            File.WriteAllText(Path.Combine(_server, "builds", "1.2.0.5", "data.txt"), content);
            // The build index pairs each relative file path with the SHA-1 of its content.
            File.WriteAllText(Path.Combine(_server, "builds", "index_1.2.0.5.bix"), "version>1.2.0.5\ndata.txt>" + Sha1(content) + "\n");
            var version = new WindowsUpdate.Version("1.2.0.5", new VersionLib());

            // The first repair finds data.txt missing and downloads it.
            Assert.True(version.DownloadRepair());
            string local = Path.Combine(_work, "PATCH", "builds", "1.2.0.5", "data.txt");
            Assert.Equal(content, File.ReadAllText(local));
            Assert.Equal(Sha1(content), MHLab.PATCH.Utilities.Hashing.SHA1(local));

            // A damaged local copy fails its checksum and is downloaded again.
            File.WriteAllText(local, "damaged");
            Assert.True(version.DownloadRepair());
            Assert.Equal(content, File.ReadAllText(local));

            // Once the server's copy no longer matches the index, no download can satisfy the
            // checksum, so the repair reports failure.
            File.WriteAllText(Path.Combine(_server, "builds", "1.2.0.5", "data.txt"), "tampered on the server");
            File.WriteAllText(local, "damaged");
            Assert.False(version.DownloadRepair());
        }

        [Fact]
        public void ARepairRefusesAPathOutsideTheBuildFolder()
        {
            // An entry climbing out of the build folder makes the repair fail without writing
            // outside it.
            File.WriteAllText(Path.Combine(_server, "builds", "index_1.2.0.5.bix"), "../../escape.txt>" + Sha1("x") + "\n");
            var version = new WindowsUpdate.Version("1.2.0.5", new VersionLib());
            Assert.False(version.DownloadRepair());
            Assert.False(File.Exists(Path.Combine(_work, "escape.txt")));
        }
    }

    /// <summary>J36 from the start: the persistent scene's launcher runs the update check on its own thread.</summary>
    public class UpdateCheckTests : IDisposable
    {
        /// <summary>
        /// A concurrent queue, because messages arrive from the check's thread as well as the test
        /// thread.
        /// </summary>
        readonly ConcurrentQueue<string> _log = new ConcurrentQueue<string>();

        public UpdateCheckTests() { Application.logMessageReceivedThreaded += OnLog; }

        /// <summary>
        /// Unsubscribing stops later tests' messages from reaching this instance's queue, and the
        /// address set by a test is cleared.
        /// </summary>
        public void Dispose() { Application.logMessageReceivedThreaded -= OnLog; CyneRa.Legacy.LocalServer.Address = null; }

        void OnLog(string message, string trace, LogType type) { _log.Enqueue(message); }

        /// <summary>Starts the player (on the given device: a later start of the same install).</summary>
        void Boot(string device = null)
        {
            _log.Clear();
            EngineLoop.Reset();
            // Reusing the earlier persistentDataPath makes the second boot see the same install.
            if (device != null) Application.persistentDataPath = device;
            Player.Scenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene(Player.Scenes.Persistent);
            EngineLoop.Frames(2);
        }

        /// <summary>
        /// Polls the collected log for up to 30 000 ms.
        /// </summary>
        bool Logged(string text) { return System.Threading.SpinWait.SpinUntil(() => _log.Any(m => m.Contains(text)), 30000); }

        [Fact]
        public void AStartTakesTheNewLauncherAndInstallsTheNewerVersionFromItsPatchWhichTheNextStartChecksAndRepairs()
        {
            using (var server = AppServer.Server.Start())
            {
                CyneRa.Legacy.LocalServer.Address = server.Address;
                Boot();
                // root is two folders above Application.dataPath, where the launcher and the
                // version folders are checked.
                string device = Application.persistentDataPath, root = Path.GetDirectoryName(Path.GetDirectoryName(Application.dataPath));
                // The check ends with the oldest version, after the launcher, the checksums and the newer version's install.
                Assert.True(Logged("Delete version 1.0.0.0?"));
                // The launcher executable at the root is replaced by the server's copy.
                Assert.Equal(server.Store.files["versions/win/clauncher.exe"], File.ReadAllBytes(Path.Combine(root, "CyneRa3D.exe")));
                Assert.True(File.Exists(Path.Combine(root, "1.0.0.0", "good")));
                Assert.Contains(_log, m => m.Contains("We got an update: 1.0.0.0 -> 1.1.0.0"));
                // The install's copy, patched with the archive of the changed files: its checksums hold.
                Assert.Contains(server.Requests, r => r.Path == "/versions/win/patches/1.0.0.0_1.1.0.0.zip");
                // The newer version came from the patch archive alone, with no per-file build
                // downloads.
                Assert.DoesNotContain(server.Requests, r => r.Path.StartsWith("/versions/win/builds/1.1.0.0/"));
                foreach (var file in new[] { "CyneRa3D.exe", "data/version.txt" })
                    Assert.Equal(server.Store.files["versions/win/builds/1.1.0.0/" + file], File.ReadAllBytes(Path.Combine(root, "1.1.0.0", file)));
                Assert.True(File.Exists(Path.Combine(root, "1.1.0.0", "good")));

                // Damaging one file makes the next start report it as bad and fetch only that file
                // from the builds folder.
                File.WriteAllText(Path.Combine(root, "1.1.0.0", "data", "version.txt"), "damaged");
                Boot(device);
                Assert.True(Logged("Delete version 1.0.0.0?"));
                Assert.Contains(_log, m => m.Contains("Bad: data/version.txt"));
                Assert.Contains(server.Requests, r => r.Path == "/versions/win/builds/1.1.0.0/data/version.txt");
                Assert.Equal(server.Store.files["versions/win/builds/1.1.0.0/data/version.txt"], File.ReadAllBytes(Path.Combine(root, "1.1.0.0", "data", "version.txt")));
                // Its checksums held again: the version is marked good and is the one the updater stays at.
                Assert.True(File.Exists(Path.Combine(root, "1.1.0.0", "good")));
                Assert.Contains(_log, m => m.Contains("We are at latest version"));
            }

            CyneRa.Legacy.LocalServer.Address = null; // nothing answers there
            Boot();
            // With no address the request fails, and the exception reaches the log.
            Assert.True(Logged("System.Net.WebException"));
            System.Threading.Thread.Sleep(500); // an exception escaping the check's thread would end the test run here
            // The absence of the launcher message shows the check stopped before its launcher
            // step.
            Assert.DoesNotContain(_log, m => m.Contains("Server launcher is"));
        }
    }
}
