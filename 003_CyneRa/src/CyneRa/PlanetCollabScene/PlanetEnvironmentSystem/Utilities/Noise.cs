using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem.Utilities
{
    /// <summary>
    /// Height noise for the terrain: octaves of Perlin noise normalised to 0..1, a radial falloff
    /// that flattens the design zone in the middle, and a box-blur smoothing pass.
    /// </summary>
    public static class Noise
    {
        /// <summary>
        /// Fractal Perlin noise of the given size; the seed picks the octave offsets, so the same
        /// arguments give the same map. Values are normalised to 0..1.
        /// </summary>
        public static float[,] GenerateNoiseMap(int mapWidth, int mapHeight, int seed, float scale, int octaves, float persistence, float lacunarity, Vector2 offset)
        {
            float[,] noiseMap = new float[mapWidth, mapHeight];
            System.Random prng = new System.Random(seed);
            Vector2[] octaveOffsets = new Vector2[Mathf.Max(1, octaves)];
            for (int i = 0; i < octaveOffsets.Length; i++)
            {
                float offsetX = prng.Next(-100000, 100000) + offset.x;
                float offsetY = prng.Next(-100000, 100000) + offset.y;
                octaveOffsets[i] = new Vector2(offsetX, offsetY);
            }

            if (scale <= 0f) scale = 0.0001f;

            float maxNoiseHeight = float.MinValue;
            float minNoiseHeight = float.MaxValue;
            float halfWidth = mapWidth / 2f;
            float halfHeight = mapHeight / 2f;

            for (int y = 0; y < mapHeight; y++)
            {
                for (int x = 0; x < mapWidth; x++)
                {
                    float amplitude = 1f;
                    float frequency = 1f;
                    float noiseHeight = 0f;
                    for (int i = 0; i < octaveOffsets.Length; i++)
                    {
                        float sampleX = (x - halfWidth) / scale * frequency + octaveOffsets[i].x;
                        float sampleY = (y - halfHeight) / scale * frequency + octaveOffsets[i].y;
                        float perlinValue = Mathf.PerlinNoise(sampleX, sampleY) * 2f - 1f;
                        noiseHeight += perlinValue * amplitude;
                        amplitude *= persistence;
                        frequency *= lacunarity;
                    }

                    if (noiseHeight > maxNoiseHeight) maxNoiseHeight = noiseHeight;
                    if (noiseHeight < minNoiseHeight) minNoiseHeight = noiseHeight;
                    noiseMap[x, y] = noiseHeight;
                }
            }

            for (int y = 0; y < mapHeight; y++)
                for (int x = 0; x < mapWidth; x++)
                    noiseMap[x, y] = Mathf.InverseLerp(minNoiseHeight, maxNoiseHeight, noiseMap[x, y]);

            return noiseMap;
        }

        /// <summary>
        /// Flattens the design zone: inside the radius around the map's centre the height is 0,
        /// and it rises smoothly back to the noise over the next radius. A custom height map is
        /// left as it is.
        /// </summary>
        public static void ApplyRadialFalloffToMap(ref float[,] noiseMap, float designZoneSize, bool customHeightMap)
        {
            if (customHeightMap || designZoneSize <= 0f) return;

            int width = noiseMap.GetLength(0);
            int height = noiseMap.GetLength(1);
            Vector2 centre = new Vector2(width / 2f, height / 2f);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    float distance = Vector2.Distance(new Vector2(x, y), centre);
                    float t = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(designZoneSize, designZoneSize * 2f, distance));
                    noiseMap[x, y] *= t;
                }
            }
        }

        /// <summary>
        /// Averages each value with its 3x3 neighbourhood, the given number of times.
        /// </summary>
        public static float[,] SmoothNoise(float[,] noiseMap, int passes)
        {
            int width = noiseMap.GetLength(0);
            int height = noiseMap.GetLength(1);
            float[,] current = noiseMap;
            for (int pass = 0; pass < passes; pass++)
            {
                float[,] next = new float[width, height];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        float sum = 0f;
                        int count = 0;
                        for (int dy = -1; dy <= 1; dy++)
                        {
                            int ny = y + dy;
                            if (ny < 0 || ny >= height) continue;
                            for (int dx = -1; dx <= 1; dx++)
                            {
                                int nx = x + dx;
                                if (nx < 0 || nx >= width) continue;
                                sum += current[nx, ny];
                                count++;
                            }
                        }
                        next[x, y] = sum / count;
                    }
                }
                current = next;
            }
            return current;
        }
    }
}
