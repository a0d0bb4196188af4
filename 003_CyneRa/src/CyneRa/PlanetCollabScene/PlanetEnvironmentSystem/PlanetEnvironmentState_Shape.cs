/*
 * Builds the terrain chunk meshes in a single call to Enter. It reads the config from the shared
 * blackboard and builds a noise height map with radial falloff and smoothing. It scatters Poisson
 * disk points whose spacing is set by MinDistance, sorts them into a 4×4 grid of chunks, and
 * triangulates each chunk with Triangle.NET inside a fixed square boundary ring. It then turns the
 * triangles into height-displaced, world-centred 3D vertices. The chunk array goes on the
 * blackboard before "OnStateComplete" is raised, so listeners can read it; Execute does nothing
 * and Exit frees the point list.
 */
using System.Collections.Generic;
using CyneRa.PlanetCollabScene.PlanetEnvironmentSystem.Utilities;
using TriangleNet.Geometry;
using TriangleNet.Meshing;
using TriangleNet.Topology;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem
{
    public class PlanetEnvironmentState_Shape : PlanetEnvironmentState
    {
        public const string StateName = "PlanetEnvironmentState_Shape";
        /// <summary>
        /// Poisson points kept from Enter until Exit clears them.
        /// </summary>
        private List<Vector2> _poissonVerticePoints = new();
        private float _baseRadius;
        private float _maxRadius;
        /// <summary>
        /// Step used to build the dictionary keys when points are deduplicated.
        /// </summary>
        private float epsilon = 0.001f;

        public override string GetStateName
        {
            get { return StateName; }
        }

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            Debug.Log($"[PLANET_ENVIRONMENT_FSM] - Enter {GetStateName}");

            List<float>      chunkHeightMaps      = new();
            List<Vertex> chunkPoissonVertices = new();

            // With no config on the blackboard, the state returns without storing chunks or
            // raising OnStateComplete.
            if (!_localDataBlackBoard.TryGetData("PlanetEnvironmentFSM_Config", out var configData)) return;

            PlanetEnvironmentConfig data = configData as PlanetEnvironmentConfig;

            _baseRadius = data.minPointDistance;
            _maxRadius  = data.maxPointDistance;

            int worldSize  = data.totalTerrainSize;
            int designSize = data.totalTerrainSize;
            // Integer division: a worldSize of 400 gives 100-unit chunks, so the 4×4 grid spans
            // 0..400 on each axis.
            int chunkSize = (int)(worldSize / 4);

            // This combined noise allows for effective generation
            var noiseMap = Noise.GenerateNoiseMap(designSize, designSize, data.seed, data.noiseScale, data.octaves,
                data.persistence, data.lacunarity, Vector2.zero);

            Noise.ApplyRadialFalloffToMap(ref noiseMap, data.designZoneSize, data.customHeightMap);
            noiseMap = Noise.SmoothNoise(noiseMap, 5);

            // POISSON POINTS
            _poissonVerticePoints =
                PoissonDiskSampling.GeneratePoints(MinDistance, noiseMap, new Vector2(worldSize, worldSize), data.seed, 30);
            Debug.Log("Poisson Count: " + _poissonVerticePoints.Count);
            // Create ChunkData
            PlanetEnvironment_Chunk[,] chunks = new PlanetEnvironment_Chunk[4, 4];
            for (int x = 0; x < 4; x++)
            {
                for (int y = 0; y < 4; y++)
                {
                    chunks[x, y] = new PlanetEnvironment_Chunk(x, y);
                }
            }

            //Assign vertices
            Dictionary<Vector2, Vector2> filteredPoints = new(); // Store unique points with quantized keys

            // For each quantized key, the first point seen is stored, and later points with the
            // same key reuse that stored point.
            foreach (Vector2 point in _poissonVerticePoints)
            {
                // Quantize keys to a specific precision
                float qx = (point.x / epsilon) * epsilon;
                float qy = (point.y / epsilon) * epsilon;
                Vector2 quantizedPoint = new Vector2(qx, qy);

                if (!filteredPoints.TryGetValue(quantizedPoint, out Vector2 existingPoint))
                {
                    filteredPoints[quantizedPoint] = point;
                    existingPoint                  = point; // If it's a new point
                }

                // A point is added to every chunk whose square lies within _baseRadius of it. With
                // chunkSize 100 and _baseRadius 10, a point at x=105 gives floor(0.95)=0 to
                // floor(1.15)=1, so it goes to chunk columns 0 and 1; x=250 gives only column 2.
                int chunkXStart = Mathf.FloorToInt((point.x - _baseRadius) / chunkSize);
                int chunkXEnd   = Mathf.FloorToInt((point.x + _baseRadius) / chunkSize);
                int chunkYStart = Mathf.FloorToInt((point.y - _baseRadius) / chunkSize);
                int chunkYEnd   = Mathf.FloorToInt((point.y + _baseRadius) / chunkSize);

                for (int x = chunkXStart; x <= chunkXEnd; x++)
                {
                    for (int y = chunkYStart; y <= chunkYEnd; y++)
                    {
                        // Near the outer edge of the world the range can reach -1 or 4, and those
                        // indices are dropped.
                        if (x >= 0 && x < 4 && y >= 0 && y < 4)
                        {
                            chunks[x, y].chunkVertices.Add(existingPoint);
                        }
                    }
                }
            }

            // Triangulation
            ConstraintOptions options = new();
            // In conforming mode Triangle.NET may insert extra vertices, including along the
            // boundary segments, so that the result stays Delaunay.
            options.ConformingDelaunay = true;

            for (int x = 0; x < 4; x++)
            {
                for (int y = 0; y < 4; y++)
                {
                    Polygon polygon = new Polygon();
                    foreach (Vector3 chunkVertex in chunks[x, y].chunkVertices)
                    {
                        var vec2 = (Vector2)chunkVertex;
                        polygon.Add(new Vertex(vec2.x, vec2.y));
                    }

                    // Chunk origin in sample space, for example chunk (2,1) with chunkSize 100
                    // starts at (200,100).
                    Vector2 chunkStartPos =
                        new Vector2(chunks[x, y].chunkX * chunkSize, chunks[x, y].chunkY * chunkSize);

                    //add in corner vertices
                    Vertex cornerVertexBL     = new Vertex(chunkStartPos.x, chunkStartPos.y);
                    Vertex cornerVertexBottom = new Vertex(chunkStartPos.x + chunkSize, chunkStartPos.y);
                    Vertex cornerVertexTop    = new Vertex(chunkStartPos.x + chunkSize, chunkStartPos.y + chunkSize);
                    Vertex cornerVertexTL     = new Vertex(chunkStartPos.x, chunkStartPos.y + chunkSize);

                    //add in around vertices 
                    Vertex bottomMid   = new Vertex(chunkStartPos.x + 0.25f * chunkSize, chunkStartPos.y);
                    Vertex bottomAlt   = new Vertex(chunkStartPos.x + 0.75f * chunkSize, chunkStartPos.y);
                    Vertex rightMid    = new Vertex(chunkStartPos.x + chunkSize, chunkStartPos.y + 0.25f * chunkSize);
                    Vertex rightAlt    = new Vertex(chunkStartPos.x + chunkSize, chunkStartPos.y + 0.75f * chunkSize);
                    Vertex topAlt      = new Vertex(chunkStartPos.x + 0.75f * chunkSize, chunkStartPos.y + chunkSize);
                    Vertex topMid      = new Vertex(chunkStartPos.x + 0.25f * chunkSize, chunkStartPos.y + chunkSize);
                    Vertex leftBottom  = new Vertex(chunkStartPos.x, chunkStartPos.y + 0.75f * chunkSize);
                    Vertex leftTopMid  = new Vertex(chunkStartPos.x, chunkStartPos.y + 0.25f * chunkSize);
                    
                    // Add corners
                    polygon.Add(cornerVertexBL);
                    polygon.Add(cornerVertexBottom);
                    polygon.Add(cornerVertexTop);
                    polygon.Add(cornerVertexTL);
                    
                    // Add edges
                    polygon.Add(bottomMid);
                    polygon.Add(bottomAlt);
                    polygon.Add(rightMid);
                    polygon.Add(rightAlt);
                    polygon.Add(topAlt);
                    polygon.Add(topMid);
                    polygon.Add(leftBottom);
                    polygon.Add(leftTopMid);
                    
                    // These twelve segments close a loop around the square (bottom, right, top,
                    // left) and constrain the triangulation to keep those edges.
                    polygon.Add(new Segment(cornerVertexBL, bottomMid));
                    polygon.Add(new Segment(bottomMid, bottomAlt));
                    polygon.Add(new Segment(bottomAlt, cornerVertexBottom));
                    polygon.Add(new Segment(cornerVertexBottom, rightMid));
                    polygon.Add(new Segment(rightMid, rightAlt));
                    polygon.Add(new Segment(rightAlt, cornerVertexTop));
                    polygon.Add(new Segment(cornerVertexTop, topAlt));
                    polygon.Add(new Segment(topAlt, topMid));
                    polygon.Add(new Segment(topMid, cornerVertexTL));
                    polygon.Add(new Segment(cornerVertexTL, leftBottom));
                    polygon.Add(new Segment(leftBottom, leftTopMid));
                    polygon.Add(new Segment(leftTopMid, cornerVertexBL));

                    var mesh = polygon.Triangulate(options) as TriangleNet.Mesh;

                    //Adjust to World Scale
                    chunks[x, y].chunkVertices.Clear();
                    chunks[x, y].chunkTris.Clear();
                    Vector3 offset = new Vector3(worldSize / 2, 0, -worldSize / 2);
                    foreach (Triangle triangle in mesh.Triangles)
                    {
                        // Every triangle gets three new vertices and none are shared, so indices
                        // run in order: after two triangles Count is 6 and the third triangle adds
                        // 6, 7, 8.
                        chunks[x, y].chunkTris.Add(chunks[x, y].chunkVertices.Count);
                        chunks[x, y].chunkTris.Add(chunks[x, y].chunkVertices.Count + 1);
                        chunks[x, y].chunkTris.Add(chunks[x, y].chunkVertices.Count + 2);

                        // Triangle vertex coordinates are truncated to ints to index the noise
                        // map, so X=37.8 samples column 37.
                        float heightA = GetHeight((int)triangle.GetVertex(0).X, (int)triangle.GetVertex(0).Y,
                            noiseMap, worldSize, data.heightModifier, chunkSize, new Vector2(x * chunkSize, y * chunkSize));
                        float heightB = GetHeight((int)triangle.GetVertex(1).X, (int)triangle.GetVertex(1).Y,
                            noiseMap, worldSize, data.heightModifier, chunkSize, new Vector2(x * chunkSize, y * chunkSize));
                        float heightC = GetHeight((int)triangle.GetVertex(2).X, (int)triangle.GetVertex(2).Y,
                            noiseMap, worldSize, data.heightModifier, chunkSize, new Vector2(x * chunkSize, y * chunkSize));

                        // Sample y becomes negative z, and subtracting the offset centres the
                        // world. With worldSize 400, sample (0,0) maps to (-200, h, 200) and
                        // (400,400) maps to (200, h, -200).
                        chunks[x, y].chunkVertices.Add(new Vector3((float)triangle.GetVertex(0).X, heightA,
                            -(float)triangle.GetVertex(0).Y) - offset);
                        chunks[x, y].chunkVertices.Add(new Vector3((float)triangle.GetVertex(1).X, heightB,
                            -(float)triangle.GetVertex(1).Y) - offset);
                        chunks[x, y].chunkVertices.Add(new Vector3((float)triangle.GetVertex(2).X, heightC,
                            -(float)triangle.GetVertex(2).Y) - offset);
                    }
                }
            }

            // The chunks are stored before the completion event so that handlers of
            // OnStateComplete can read them.
            _localDataBlackBoard.TryAddData("PlanetEnvironmentFSM_Chunks", chunks); //send vertices here
            chunks = null;

            _localEventNotifier.NotifyEvent("OnStateComplete", true);
        }

        /// <summary>
        /// Clamping keeps edge vertices inside the map: with worldSize 400, a corner at x=400 reads
        /// column 399.
        /// </summary>
        private float GetHeight(int xPos, int yPos, float[,] noiseMap, int worldSize, float heightScalar,
            float chunkSize, Vector2 chunkPos)
        {
            return noiseMap[Mathf.Clamp(xPos, 0, worldSize - 1), Mathf.Clamp(yPos, 0, worldSize - 1)] * heightScalar;
        }

        /// <summary>
        /// Used as the spacing callback for Poisson sampling. Lerp clamps nValue to 0..1, so with
        /// minPointDistance 2 and maxPointDistance 6, an input of 0.5 gives 4.
        /// </summary>
        private float MinDistance(float nValue)
        {
            return Mathf.Lerp(_baseRadius, _maxRadius, nValue);
        }

        public override void Execute(object dataObj) { }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            _poissonVerticePoints.Clear();
            // Setting Capacity to 0 releases the backing array as well as the items.
            _poissonVerticePoints.Capacity = 0;
            Debug.Log($"[PLANET_ENVIRONMENT_FSM] - Exit {GetStateName}");
        }
    }
}
