/*
 * Keeps a planet's terrain noise settings as a ScriptableObject asset made from the Create menu.
 * ToGenerationVars copies all seven fields into a new Planet.GenerationVars, so a planet can
 * change its copy without changing the asset.
 */
using UnityEngine;

namespace CyneRa.Legacy.OldPlanet
{
    /// <summary>
    /// Noise settings of the planet terrain, kept as an asset; ToGenerationVars hands them to a
    /// Planet.
    /// </summary>
    [CreateAssetMenu(fileName = "GenerationData", menuName = "IxmeLix/GenerationData")]
    public class GenerationData : ScriptableObject
    {
        public int octaves = 4;
        public float persistance = 0.5f;
        public float lacunarity = 2f;
        public float minHeight = 0f;
        public float heightMulti = 1f;
        public float scale = 1f;
        public bool invert;

        public Planet.GenerationVars ToGenerationVars()
        {
            return new Planet.GenerationVars
            {
                octaves = octaves,
                persistance = persistance,
                lacunarity = lacunarity,
                minHeight = minHeight,
                heightMulti = heightMulti,
                scale = scale,
                invert = invert
            };
        }
    }
}
