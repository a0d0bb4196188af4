/*
 * Generates 2D points spread across a rectangle so that each new point keeps a minimum distance,
 * set by the noise map, from the points near it. GeneratePoints grows the set outward from the
 * region center by trying random candidates around active spawn points. isValid accepts a
 * candidate only if it lies inside the region and is farther than the radius from existing points,
 * which it finds through a grid of one-unit cells. The same seed, noise map, size and distance
 * function give the same points.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem.Utilities
{
    public static class PoissonDiskSampling
    {
        // Variation Poisson Disk Sampling via Dart Throwing which accept noise map and variable min distance calculation delegate
        public static List<Vector2> GeneratePoints(Func<float, float> minDistance, float[,] noiseMap, 
            Vector2 sampleRegionSize, int seed, int numSamplesBeforeRejection = 30)
        {
            // Grid cells are one unit wide and store a point's index plus one, so 0 means an empty
            // cell. Fractional region sizes are truncated.
            int[,] grid = new int[(int)sampleRegionSize.x, (int)sampleRegionSize.y];
            List<Vector2> points = new List<Vector2>();
            List<Vector2> spawnPoints = new List<Vector2>();

            // Seed the random state for reproducible generation
            UnityEngine.Random.InitState(seed);

            // The center starts as the only spawn point but is never added to the output.
            // InitState above resets the shared UnityEngine.Random state, so any later draws from
            // it continue this seeded sequence.
            spawnPoints.Add(sampleRegionSize / 2);
            while (spawnPoints.Count > 0)
            {
                int spawnIndex = UnityEngine.Random.Range(0, spawnPoints.Count);
                Vector2 spawnCenter = spawnPoints[spawnIndex];
                // The radius comes from the noise value at the spawn point's cell, so noiseMap
                // must cover the whole grid. That one radius applies to every candidate tried
                // around this spawn point.
                float radius = minDistance(noiseMap[(int) spawnCenter.x, (int) spawnCenter.y]);

                bool candidateAccepted = false;

                for (int i = 0; i < numSamplesBeforeRejection; i++)
                {
                    float angle = UnityEngine.Random.value * Mathf.PI * 2;
                    Vector2 dir = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
                    // Candidates fall in the ring between the radius and twice the radius; for
                    // example, radius 2 gives distances from 2 to 4.
                    Vector2 candidate = spawnCenter + dir * UnityEngine.Random.Range(radius, 2 * radius);
                    if (isValid(candidate, sampleRegionSize, 1, radius, points, grid))
                    {
                        points.Add(candidate);
                        spawnPoints.Add(candidate);
                        grid[(int) candidate.x, (int) candidate.y] = points.Count;
                        candidateAccepted = true;
                        break;
                    }
                }

                // A spawn point with no accepted candidate after numSamplesBeforeRejection tries
                // is removed, and the loop ends when no spawn points remain.
                if (!candidateAccepted)
                {
                    spawnPoints.RemoveAt(spawnIndex);
                }

            }

            return points;
        }
        
        /// <summary>
        /// A candidate outside the region is rejected at once. Otherwise it is rejected only if a
        /// recorded point in the nearby cells lies closer than the radius.
        /// </summary>
        private static bool isValid(Vector2 candidate, Vector2 sampleRegionSize, float cellSize, float radius, List<Vector2> points, int[,] grid)
        {
            if (candidate.x >= 0 && candidate.x < sampleRegionSize.x && candidate.y >= 0 && candidate.y < sampleRegionSize.y)
            {
                int cellX = (int) (candidate.x / cellSize);
                int cellY = (int) (candidate.y / cellSize);
                // The search window reaches two cells beyond the radius and is clamped to the
                // grid. For example, radius 3.4 at (10.5, 7.2) gives cell (10, 7) and searchRadius
                // 5, so it scans x from 5 to 15 and y from 2 to 12.
                int searchRadius = (int) (radius / cellSize) + 2;
                int searchStartX = Mathf.Max(0, cellX - searchRadius);
                int searchEndX = Mathf.Min(cellX + searchRadius, grid.GetLength(0) - 1);
                int searchStartY = Mathf.Max(0, cellY - searchRadius);
                int searchEndY = Mathf.Min(cellY + searchRadius, grid.GetLength(1) - 1);
                for (int x = searchStartX; x <= searchEndX; x++)
                {
                    for (int y = searchStartY; y <= searchEndY; y++)
                    {
                        int pointIndex = grid[x, y] - 1;
                        if (pointIndex != -1)
                        {
                            float sqrDst = (candidate - points[pointIndex]).sqrMagnitude;
                            // Comparing squared distances gives the same result as comparing
                            // distances, without taking a square root.
                            if (sqrDst < radius * radius)
                            {
                                return false;
                            }
                        }
                    }
                }

                return true;
            }
            return false;
        }

    }
}
