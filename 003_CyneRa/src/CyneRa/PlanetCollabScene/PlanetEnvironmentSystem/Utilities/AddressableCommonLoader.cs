using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem.Utilities
{
    /// <summary>
    /// Loads a planet theme's content (decoration prefabs, terrain material, skybox) for a key and
    /// bundle version, and keeps it until UnloadAssets. The theme bundles come from the content
    /// server, which is not rebuilt here: the loader takes the content the build holds under
    /// "PlanetThemes/{key}/{version}" in Resources (the Player or a test registers it), and the
    /// load faults when there is none, as a failed bundle download does.
    /// </summary>
    public static class AddressableCommonLoader
    {
        public const string ThemeRoot = "PlanetThemes";

        private static readonly List<GameObject> s_themePrefabs = new List<GameObject>();
        private static Material s_terrainMaterial;
        private static Material s_skyboxMaterial;

        public static string ThemePath(string key, string version) => ThemeRoot + "/" + key + "/" + version;

        /// <summary>
        /// Completes when the theme is loaded; faults when no content is found for it. lowLoad
        /// asks for the light variant ("{path}/Low"), when the theme has one.
        /// </summary>
        public static Task LoadAllThemeContent(string key, string version, bool lowLoad)
        {
            UnloadAssets();
            string path = ThemePath(key, version);
            if (lowLoad && Resources.LoadAll<Object>(path + "/Low").Length > 0)
            {
                path += "/Low";
            }

            s_terrainMaterial = Resources.Load<Material>(path + "/TerrainMaterial");
            s_skyboxMaterial = Resources.Load<Material>(path + "/Skybox");
            s_themePrefabs.AddRange(Resources.LoadAll<GameObject>(path + "/Prefabs"));

            if (s_themePrefabs.Count == 0 && s_terrainMaterial == null)
            {
                return Task.FromException(new System.IO.FileNotFoundException("No theme content for " + key + " " + version));
            }
            return Task.CompletedTask;
        }

        public static IEnumerable<GameObject> GetThemePrefabs() => s_themePrefabs.Where(p => p != null).ToList();

        public static Material GetTerrainMaterial() => s_terrainMaterial;

        public static Material GetSkyboxMaterial() => s_skyboxMaterial;

        public static void UnloadAssets()
        {
            s_themePrefabs.Clear();
            s_terrainMaterial = null;
            s_skyboxMaterial = null;
        }
    }
}
