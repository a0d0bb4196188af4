using UnityEngine;

namespace CyneRa.Legacy.OldPlanet
{
    /// <summary>
    /// The look of a planet to generate: name, place, seed, terrain style, sea level, material,
    /// radius and mesh detail. PlanetGenerator.Generate reads one per planet.
    /// </summary>
    [CreateAssetMenu(fileName = "PlanetData", menuName = "IxmeLix/PlanetData")]
    public class PlanetData : ScriptableObject
    {
        public string newName = "Planet";
        public Vector3 position;
        public int seed;
        public bool generateRandomSeed = true;
        public Style terrainStyle = Style.Terrace;
        public float seaLevel = 0.3f;
        public Material material;
        public float radius = 10f;
        public int subdivisions = 4;
        public int chunckSubdivisions = 1;
    }
}
