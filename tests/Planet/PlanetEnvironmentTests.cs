/*
 * Drives the planet environment builder through a loaded scene fixture and checks its results.
 * Each test supplies an environment config: written to the fixture, placed in the on-disk cache,
 * or not supplied at all. It then raises the init event with the planet key and an app version,
 * and runs the engine loop until a completion or failure event is seen. Finally it inspects the
 * scene. Key and Theme tie together the written config, the cache file name and the prefab
 * resource path.
 */
using System.IO;
using System.Linq;
using Custom.PriorityEventService;
using CyneRa.Common;
using CyneRa.PlanetCollabScene.DataCaching;
using CyneRa.PlanetCollabScene.PlanetEnvironmentSystem;
using UnityEngine;
using Xunit;

namespace Tests.Planet
{
    public class PlanetEnvironmentTests
    {
        internal const string Key = "TestPlanet";
        const string Theme = Player.PlanetCollabScene.PlaceholderTheme;

        /// <summary>
        /// Only the bundle version varies between tests. The fixed values are what the first test
        /// checks: totalTerrainSize 32 gives the 32 x 32 area summed below, heightModifier 5 bounds
        /// the vertex heights, and the single fogTransforms entry at y 8 is the one fog child
        /// expected.
        /// </summary>
        internal static string Config(string bundleVersion) =>
            "{ \"addressableKey\": \"" + Theme + "\", \"bundleVersionNumbers\": [\"" + bundleVersion + "\"], \"customTerrainData\": false," +
            " \"totalTerrainSize\": 32, \"seed\": 7, \"noiseScale\": 10, \"octaves\": 3, \"persistence\": 0.5, \"lacunarity\": 2," +
            " \"heightModifier\": 5, \"designZoneSize\": 4, \"customHeightMap\": false, \"minPointDistance\": 2, \"maxPointDistance\": 3," +
            " \"fogColor\": { \"r\": 0.5, \"g\": 0.6, \"b\": 0.7, \"a\": 1 }," +
            " \"fogTransforms\": [ { \"position\": { \"x\": 0, \"y\": 8, \"z\": 0 }, \"rotation\": { \"x\": 0, \"y\": 45, \"z\": 0 }, \"scale\": { \"x\": 2, \"y\": 2, \"z\": 2 } } ]," +
            " \"bloom\": true, \"bloomIntensityEnabled\": true, \"bloomIntensity\": 3 }";

        [Fact]
        public void TheEnvironmentBuilderDownloadsTheConfigAndGeneratesTheTerrainChunksDecorationsFogAndWeather()
        {
            var scene = PlanetSceneFixture.Load();
            // The config must be written before the init event, which makes the builder look it
            // up.
            scene.WriteEnvironmentConfig(Key, Config("1.0.0"));

            // CustomStringData carries the planet key and GenericData carries the app version that
            // is matched against the config's bundle versions.
            scene.External.NotifyEvent("PlanetEnvironmentFSM_INIT", new CustomEventData { CustomStringData = Key, GenericData = "v1.2.0" });
            // RunUntil caps the wait at 600 frames. The following check rules out a build that
            // reported failure as well as completion.
            Assert.True(EngineLoop.RunUntil(() => scene.Saw("PlanetEnvironmentFSM_OnComplete"), 600));
            Assert.False(scene.Saw("PlanetEnvironmentFSM_BuildingFailed"));

            // 4x4 chunks with meshes and colliders, centred on the origin, heights within the height modifier.
            var chunks = Object.FindObjectsOfType<MeshCollider>().Where(c => c.name.StartsWith("Chunk: ")).ToList();
            Assert.Equal(16, chunks.Count);
            foreach (var chunk in chunks)
            {
                Mesh mesh = chunk.GetComponent<MeshFilter>().mesh;
                Assert.True(mesh.triangles.Length >= 3 && mesh.triangles.Length % 3 == 0);
                // Heights run from 0 to heightModifier 5, and x runs from -16 to 16, half of the
                // 32-unit terrain on each side of the origin. The small margins absorb float
                // error.
                Assert.All(mesh.vertices, v => Assert.InRange(v.y, -0.001f, 5.001f));
                Assert.All(mesh.vertices, v => Assert.InRange(v.x, -16.01f, 16.01f));
            }
            // Distinct names rule out the same chunk being generated twice.
            Assert.Equal(16, chunks.Select(c => c.name).Distinct().Count());

            // Together the chunks tile the whole 32 x 32 terrain, with no gaps or overlaps.
            float area = 0f;
            foreach (var chunk in chunks)
            {
                Mesh mesh = chunk.GetComponent<MeshFilter>().mesh;
                var v = mesh.vertices;
                var t = mesh.triangles;
                for (int i = 0; i < t.Length; i += 3)
                    area += Mathf.Abs((v[t[i + 1]].x - v[t[i]].x) * (v[t[i + 2]].z - v[t[i]].z) - (v[t[i + 2]].x - v[t[i]].x) * (v[t[i + 1]].z - v[t[i]].z)) / 2f;
            }
            // 32 x 32 = 1024, with a 0.1% tolerance of about ±1.02.
            Assert.InRange(area, 1024f * 0.999f, 1024f * 1.001f);

            // The config was cached for the next visit; fog and weather came from it.
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "PlanetEnvironmentConfigs", Key + "_Config.enviro")));
            // One child at (0, 8, 0) matches the config's single fog transform.
            var fog = GameObject.Find("FOG_CONTAINER");
            Assert.Equal(1, fog.transform.childCount);
            Assert.Equal(new Vector3(0f, 8f, 0f), fog.transform.GetChild(0).position);
            Assert.Equal(UnityEngine.Rendering.AmbientMode.Flat, RenderSettings.ambientMode);
            Assert.True(scene.Saw("PlanetCollab_PostProcessing_ProfileChange"));

            // The theme's rock decoration was scattered over the terrain by ray casts: objects standing on the ground.
            var drawer = Object.FindObjectsOfType<PlanetEnvironment_DecorationDrawer>().Single(d => d.name.StartsWith("Rock"));
            // Get reads a non-public field by name, so renaming _spawnedDecorations in the drawer
            // breaks this test.
            var rocks = PlanetSceneFixture.Get<System.Collections.Generic.List<GameObject>>(drawer, "_spawnedDecorations");
            Assert.NotEmpty(rocks);
            // Each ray starts 1 unit above a rock and reaches 1.01 units down. It therefore hits
            // only if a chunk surface lies at most 0.01 below the rock's position. The position
            // string is the failure message.
            Assert.All(rocks, r => Assert.True(Physics.Raycast(r.transform.position + Vector3.up, Vector3.down, out var hit, 1.01f) && hit.collider.name.StartsWith("Chunk: "), r.transform.position.ToString()));
        }

        // Quality culling: decorations spawned as objects of their own (with colliders, or, as the theme's rock, not instanced)
        // show from the medium graphics level up and hide below it.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SpawnedDecorationsHideAtTheLowGraphicsLevelsAndShowAtTheHigherOnes(bool collision)
        {
            var scene = PlanetSceneFixture.Load();
            scene.WriteEnvironmentConfig(Key, Config("1.0.0"));
            // The loaded Rock prefab under the config's theme and 1.0.0 bundle is changed before
            // the init event, so every rock spawned from it carries the chosen collision setting.
            Resources.Load<GameObject>("PlanetThemes/" + Theme + "/1.0.0/Prefabs/Rock").GetComponent<PlanetEnvironment_Decorator>().hasCollision = collision;
            scene.External.NotifyEvent("PlanetEnvironmentFSM_INIT", new CustomEventData { CustomStringData = Key, GenericData = "1.2.0" });
            Assert.True(EngineLoop.RunUntil(() => scene.Saw("PlanetEnvironmentFSM_OnComplete"), 600));
            var drawer = Object.FindObjectsOfType<PlanetEnvironment_DecorationDrawer>().Single(d => d.name.StartsWith("Rock"));
            var rocks = PlanetSceneFixture.Get<System.Collections.Generic.List<GameObject>>(drawer, "_spawnedDecorations");
            Assert.NotEmpty(rocks);
            // A MeshCollider is present exactly when hasCollision was set.
            Assert.All(rocks, r => Assert.Equal(collision, r.GetComponent<MeshCollider>() != null));

            // No frames run between the event and the checks, so the show and hide must take
            // effect while the event is handled. Level 0 hides the rocks and level 4 shows them
            // again.
            scene.External.NotifyEvent("PlanetCollab_GraphicSettingChange", 0);
            Assert.All(rocks, r => Assert.False(r.activeSelf));
            scene.External.NotifyEvent("PlanetCollab_GraphicSettingChange", 4);
            Assert.All(rocks, r => Assert.True(r.activeSelf));
        }

        [Fact]
        public void AThemeWithNoBundleForThisAppVersionReportsTheBuildAsFailed()
        {
            var scene = PlanetSceneFixture.Load();
            // A bundle version of 9.0.0 has no match for app version 1.2.0, so the build is
            // expected to fail rather than complete.
            scene.WriteEnvironmentConfig(Key, Config("9.0.0"));

            scene.External.NotifyEvent("PlanetEnvironmentFSM_INIT", new CustomEventData { CustomStringData = Key, GenericData = "1.2.0" });
            Assert.True(EngineLoop.RunUntil(() => scene.Saw("PlanetEnvironmentFSM_BuildingFailed"), 300));
            Assert.False(scene.Saw("PlanetEnvironmentFSM_OnComplete"));
            // The failure must come before any terrain chunk is created.
            Assert.DoesNotContain(Object.FindObjectsOfType<MeshCollider>(), c => c.name.StartsWith("Chunk: "));
        }

        [Fact]
        public void AThemeWhoseBundleHoldsNoContentReportsTheBuildAsFailedAndBuildsNothing()
        {
            var scene = PlanetSceneFixture.Load();
            // The same config, pointing at a theme whose bundle holds no content.
            scene.WriteEnvironmentConfig(Key, Config("1.0.0").Replace(Theme, "EmptyTheme"));

            scene.External.NotifyEvent("PlanetEnvironmentFSM_INIT", new CustomEventData { CustomStringData = Key, GenericData = "1.2.0" });
            Assert.True(EngineLoop.RunUntil(() => scene.Saw("PlanetEnvironmentFSM_BuildingFailed"), 300));
            // Extra frames after the failure give a late completion or late chunks the chance to
            // appear before their absence is asserted.
            EngineLoop.Frames(120);
            Assert.False(scene.Saw("PlanetEnvironmentFSM_OnComplete"));
            Assert.DoesNotContain(Object.FindObjectsOfType<MeshCollider>(), c => c.name.StartsWith("Chunk: "));
        }

        [Fact]
        public void OnALaterVisitWithTheConfigCachedAndNoEnvironmentListAnsweringTheBuilderUsesTheCachedConfig()
        {
            var scene = PlanetSceneFixture.Load();
            // The file is written straight into the cache folder, under the name pattern the first
            // test checks. WriteEnvironmentConfig is not called, so only the cache can supply the
            // config.
            string cache = Path.Combine(Application.persistentDataPath, "PlanetEnvironmentConfigs");
            Directory.CreateDirectory(cache);
            File.WriteAllText(Path.Combine(cache, Key + "_Config.enviro"), Config("1.0.0"));

            scene.External.NotifyEvent("PlanetEnvironmentFSM_INIT", new CustomEventData { CustomStringData = Key, GenericData = "1.2.0" });
            Assert.True(EngineLoop.RunUntil(() => scene.Saw("PlanetEnvironmentFSM_OnComplete"), 600));
            Assert.Equal(16, Object.FindObjectsOfType<MeshCollider>().Count(c => c.name.StartsWith("Chunk: ")));
        }

        [Fact]
        public void WithNoEnvironmentStorageAnsweringTheBuilderStopsBeforeShapingTheTerrain()
        {
            var scene = PlanetSceneFixture.Load();

            // No config was written or cached for "Missing". After 120 frames there must be
            // neither a completion event nor any chunk; no failure event is awaited.
            scene.External.NotifyEvent("PlanetEnvironmentFSM_INIT", new CustomEventData { CustomStringData = "Missing", GenericData = "1.2.0" });
            EngineLoop.Frames(120);
            Assert.False(scene.Saw("PlanetEnvironmentFSM_OnComplete"));
            Assert.DoesNotContain(Object.FindObjectsOfType<MeshCollider>(), c => c.name.StartsWith("Chunk: "));
        }
    }
}
