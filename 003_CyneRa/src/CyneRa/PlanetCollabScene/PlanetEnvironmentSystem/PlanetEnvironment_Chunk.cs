/*
 * Holds one cell of the terrain grid: its grid coordinates and its mesh data, which the shape
 * state fills with three unshared vertices per triangle and indices in order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem
{
    public class PlanetEnvironment_Chunk
    {
        [SerializeField] public int              chunkX;
        [SerializeField] public int              chunkY;
        [SerializeField] public List<Vector3>    chunkVertices;
        [SerializeField] public List<int>        chunkTris;

        public PlanetEnvironment_Chunk(int x, int y)
        {
            this.chunkX    = x;
            this.chunkY    = y;
            chunkVertices = new();
            chunkTris     = new();
        }
    }
}
