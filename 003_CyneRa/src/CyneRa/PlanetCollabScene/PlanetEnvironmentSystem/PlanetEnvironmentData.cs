using System;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem
{
    /// <summary>
    /// Precomputed terrain (the "_Data" JSON of an environment with customTerrainData): the 4x4
    /// chunk meshes, row-major (u * 4 + v).
    /// </summary>
    [Serializable]
    public class PlanetEnvironmentData
    {
        public ChunkData[] chunkData;

        [Serializable]
        public class ChunkData
        {
            public Vector3[] customVertices;
            public int[] customTris;
            public Vector2[] customUVs;
        }
    }
}
