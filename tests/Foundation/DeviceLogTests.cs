/*
 * Points persistentDataPath at a fresh temp folder and seeds the log file with old text. It then
 * runs the persistent scene for about 2.5 s around a logged warning and resets the engine before
 * reading the file. The file must have been rewritten rather than appended to, with the processor
 * count line and the warning in it.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Foundation
{
    public class DeviceLogTests
    {
        [Fact]
        public void ThePersistentSceneWritesTheDeviceInfoAndTheLogToAFile()
        {
            EngineLoop.Reset();
            Application.persistentDataPath = Directory.CreateTempSubdirectory("devicelog").FullName;
            // The path is built the same way the scene names its log file: a fixed prefix plus the
            // platform name.
            var path = Path.Combine(Application.persistentDataPath, "CyneRaLog_" + Application.platform + ".txt");
            File.WriteAllText(path, "last session");
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
            EngineLoop.Frames(2);
            Debug.LogWarning("something to keep");
            EngineLoop.RunFor(2.5f);
            EngineLoop.Reset();

            var text = File.ReadAllText(path);
            Assert.DoesNotContain("last session", text);
            Assert.Contains("[Basic Info]: processorCount = | " + System.Environment.ProcessorCount + " |", text);
            Assert.Contains("[Warning]: something to keep", text);
        }
    }
}
