/*
 * Holds the state of the most recently built planet and exposes it through getters: seed, sea
 * level, population asset and the list of placed items. Callers must enqueue first and then call
 * StartDataQueue. Every build destroys the parts of the build before it, so after a run only the
 * last dequeued planet remains on this object. Terrain vertices and scattered items share
 * TerrainHeight and one seed-derived noise offset, so items sit on the mesh surface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DataModel;
using CyneRa.Extensions;
using UnityEngine;

namespace CyneRa.Legacy.OldPlanet
{
    /// <summary>
    /// One generated planet. Planets to build are queued (AddPlanetToQueue for a new look drawn from
    /// PlanetData and the global settings, AddSavedPlanetToQueue for a saved MEPlanet), then
    /// StartDataQueue builds them one a frame: a sphere displaced by fractal noise, coloured by the
    /// layer data, an ocean at sea level and the population scattered or restored. OnGenerated is
    /// raised when the last queued planet is built.
    /// </summary>
    public class Planet : MonoBehaviour
    {
        /// <summary>
        /// A per-planet copy of the noise settings whose defaults match GenerationData.
        /// </summary>
        [Serializable]
        public class GenerationVars
        {
            public int octaves = 4;
            public float persistance = 0.5f;
            public float lacunarity = 2f;
            public float minHeight;
            public float heightMulti = 1f;
            public float scale = 1f;
            public bool invert;
        }

        /// <summary>
        /// Reduced forces a resolution of 1 (2×2 quads per cube face) whatever the subdivision
        /// count.
        /// </summary>
        public enum RenderDetail
        {
            Reduced,
            Full
        }

        public delegate void GeneratedEvent();

        /// <summary>
        /// Raised once per StartDataQueue run, after the queue has drained.
        /// </summary>
        public event GeneratedEvent OnGenerated;

        /// <summary>
        /// Set by AddSavedPlanetToQueue when the planet is enqueued, not when it is built.
        /// </summary>
        public string designUid;
        public GenerationVars generationVars = new GenerationVars();
        public float planetScale = 1f;
        public LayerData layerData;
        public OceanData oceanData;
        /// <summary>
        /// Index per ocean shader colour slot into that slot's possibleColours, matched by
        /// position.
        /// </summary>
        public int[] oceanDataSelectedShaderColours = new int[0];
        /// <summary>
        /// Base radius in local space; planetScale is applied through the transform.
        /// </summary>
        public float radius;
        public GravityAttractor gravityAttractor;

        /// <summary>Where saved planets find their ocean and population assets by name (set on the planet prefab).</summary>
        public GlobalPlanetSettings settings;

        /// <summary>Height above the radius, as a share of it, of the highest terrain.</summary>
        private const float ReliefShare = 0.2f;

        /// <summary>
        /// A snapshot of the enqueue arguments; Build copies it into the fields before generating.
        /// </summary>
        private class QueuedPlanet
        {
            public RenderDetail detail;
            public string name;
            public Vector3 position;
            public int seed;
            public Style style;
            public float seaLevel;
            public GenerationVars vars;
            public LayerData layerData;
            public OceanData oceanData;
            public int[] oceanColours;
            public PopulateData population;
            public InPlacePopulation[] placedPopulations;
            public Material material;
            public float radius;
            public int subdivisions;
            public int chunkSubdivisions;
            public int layer;
            public string tag;
        }

        /// <summary>
        /// _parts holds every object Build created so the next build can destroy them;
        /// _placedPopulations records each placed item for saving.
        /// </summary>
        private readonly Queue<QueuedPlanet> _queue = new Queue<QueuedPlanet>();
        private Coroutine _queueRoutine;
        private bool _generated;
        private int _seed;
        private float _seaLevel;
        private PopulateData _population;
        private readonly List<InPlacePopulation> _placedPopulations = new List<InPlacePopulation>();
        private readonly List<GameObject> _parts = new List<GameObject>();

        /// <summary>
        /// Ocean colours and, if asked, the seed are drawn at enqueue time. placedPopulations is
        /// left null, so Populate scatters new items.
        /// </summary>
        public void AddPlanetToQueue(string planetName, Vector3 position, int seed, bool generateRandomSeed, Style terrainStyle,
            float seaLevel, LayerData layer, OceanData ocean, PopulateData population, Material material, float planetRadius,
            GenerationVars vars, int subdivisions, int chunkSubdivisions, int unityLayer, string unityTag)
        {
            // Picks one colour index per shader slot: a slot with 3 options gets 0 to 2, and a
            // slot with none gets 0.
            var oceanColours = ocean == null || ocean.shaderColours == null
                ? new int[0]
                : ocean.shaderColours.Select(c => c.possibleColours == null || c.possibleColours.Length == 0 ? 0 : UnityEngine.Random.Range(0, c.possibleColours.Length)).ToArray();

            _queue.Enqueue(new QueuedPlanet
            {
                detail = RenderDetail.Full, name = planetName, position = position,
                seed = generateRandomSeed ? UnityEngine.Random.Range(0, int.MaxValue) : seed,
                style = terrainStyle, seaLevel = seaLevel, vars = vars, layerData = layer, oceanData = ocean,
                oceanColours = oceanColours, population = population, material = material, radius = planetRadius,
                subdivisions = subdivisions, chunkSubdivisions = chunkSubdivisions, layer = unityLayer, tag = unityTag
            });
        }

        /// <summary>
        /// Ocean and population assets are found by name in settings, taking the first match; no
        /// settings or no match leaves them null, so no ocean or no items are built.
        /// </summary>
        public void AddSavedPlanetToQueue(RenderDetail detail, string planetName, Vector3 position, int seed, Style terrainStyle,
            float seaLevel, GenerationVars vars, LayerData layer, MEPlanetOcean ocean, MEPlanetPopulation population,
            Material material, float planetRadius, int subdivisions, int chunkSubdivisions, int unityLayer, string uid)
        {
            OceanData oceanAsset = null;
            PopulateData populationAsset = null;
            if (settings != null && ocean != null && settings.oceanDatas != null)
                oceanAsset = settings.oceanDatas.FirstOrDefault(o => o != null && o.name == ocean.oceanDataName);
            if (settings != null && population != null && settings.populationOptions != null)
                populationAsset = settings.populationOptions.FirstOrDefault(p => p != null && p.name == population.populationDataName);

            // Saved colour choices are put into the asset's slot order by key. Saved keys the
            // asset lacks are dropped, and asset slots with no saved choice stay 0.
            int[] oceanColours = new int[0];
            if (oceanAsset != null && oceanAsset.shaderColours != null)
            {
                oceanColours = new int[oceanAsset.shaderColours.Length];
                if (ocean.oceanShaderColours != null)
                {
                    foreach (var option in ocean.oceanShaderColours)
                    {
                        int i = Array.FindIndex(oceanAsset.shaderColours, c => c.key == option.key);
                        if (i >= 0) oceanColours[i] = option.index;
                    }
                }
            }

            designUid = uid;
            _queue.Enqueue(new QueuedPlanet
            {
                detail = detail, name = planetName, position = position, seed = seed, style = terrainStyle,
                seaLevel = seaLevel, vars = vars, layerData = layer, oceanData = oceanAsset, oceanColours = oceanColours,
                population = populationAsset,
                placedPopulations = population != null ? population.placedPopulations ?? new InPlacePopulation[0] : new InPlacePopulation[0],
                material = material, radius = planetRadius, subdivisions = subdivisions, chunkSubdivisions = chunkSubdivisions,
                layer = unityLayer, tag = gameObject.tag
            });
        }

        /// <summary>
        /// Does nothing while a run is active or the queue is empty; planets enqueued during a run
        /// are picked up by its loop.
        /// </summary>
        public void StartDataQueue()
        {
            if (_queueRoutine == null && _queue.Count > 0)
            {
                _generated = false;
                _queueRoutine = StartCoroutine(ProcessQueue());
            }
        }

        public bool HasGenerated()
        {
            return _generated;
        }

        public int GetSeed()
        {
            return _seed;
        }

        public float GetSeaLevel()
        {
            return _seaLevel;
        }

        public PopulateData GetPopulation()
        {
            return _population;
        }

        public InPlacePopulation[] GetDataModelInPlacePopulations()
        {
            return _placedPopulations.ToArray();
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }

        private IEnumerator ProcessQueue()
        {
            while (_queue.Count > 0)
            {
                // One planet a frame, as the data arrives.
                yield return null;
                // The yield comes before each build, so the first planet is built on the next
                // frame, not during StartDataQueue.
                Build(_queue.Dequeue());
            }

            // The routine handle is cleared before the event, so a handler can enqueue more and
            // call StartDataQueue again.
            _queueRoutine = null;
            _generated = true;
            if (OnGenerated != null)
            {
                OnGenerated();
            }
        }

        private void Build(QueuedPlanet data)
        {
            // Destroying the previous parts first means each build replaces the one before.
            foreach (var part in _parts)
            {
                if (part != null) Destroy(part);
            }
            _parts.Clear();
            _placedPopulations.Clear();

            // Fields are set before any geometry because TerrainHeight, LayerCount and LayerColour
            // read generationVars and layerData, not the queued data.
            name = data.name;
            _seed = data.seed;
            _seaLevel = data.seaLevel;
            _population = data.population;
            generationVars = data.vars ?? new GenerationVars();
            layerData = data.layerData;
            oceanData = data.oceanData;
            oceanDataSelectedShaderColours = data.oceanColours ?? new int[0];
            radius = data.radius;
            // A null tag or "Untagged" keeps the current tag.
            if (data.tag != null && data.tag != "Untagged") gameObject.tag = data.tag;
            transform.position = data.position;
            if (planetScale > 0f) transform.localScale = Vector3.one * planetScale;

            var offset = NoiseOffset(_seed);
            // Divisions are 2 to the power of the resolution: subdivisions 4 give 16, while
            // Reduced or subdivisions 0 give 2.
            var resolution = Mathf.Max(1, data.detail == RenderDetail.Reduced ? 1 : data.subdivisions);
            var terrain = new GameObject("Terrain");
            terrain.transform.SetParent(transform, false);
            terrain.AddComponent<MeshFilter>().sharedMesh = BuildTerrain(data, offset, 1 << resolution);
            terrain.AddComponent<MeshRenderer>().sharedMaterial = data.material;
            // The collider uses the same mesh as the renderer, so collisions follow the displaced
            // surface.
            terrain.AddComponent<MeshCollider>().sharedMesh = terrain.GetComponent<MeshFilter>().sharedMesh;
            _parts.Add(terrain);

            if (oceanData != null)
            {
                var ocean = new GameObject("Ocean");
                ocean.transform.SetParent(transform, false);
                // Scaled to twice the sea-surface radius; for example, radius 10 and sea level 0.3
                // give 2 × 10 × 1.06 = 21.2.
                ocean.transform.localScale = Vector3.one * 2f * radius * (1f + ReliefShare * ReliefAt(_seaLevel));
                var oceanRenderer = ocean.AddComponent<MeshRenderer>();
                if (oceanData.material != null)
                {
                    oceanRenderer.material = new Material(oceanData.material);
                    // Stops at the shorter of the two arrays and clamps each stored index into the
                    // slot's colour range.
                    for (int i = 0; i < oceanDataSelectedShaderColours.Length && i < oceanData.shaderColours.Length; i++)
                    {
                        var colours = oceanData.shaderColours[i].possibleColours;
                        if (colours != null && colours.Length > 0)
                            oceanRenderer.material.SetColor(oceanData.shaderColours[i].key, colours[Mathf.Clamp(oceanDataSelectedShaderColours[i], 0, colours.Length - 1)]);
                    }
                }
                _parts.Add(ocean);
            }

            // Populate runs with the same offset, so the heights it computes match the terrain
            // mesh.
            Populate(data, offset);

            // A negative layer leaves the existing layers in place.
            if (data.layer >= 0)
            {
                gameObject.SetLayerRecursively(data.layer);
            }

            gravityAttractor = GetComponent<GravityAttractor>();
            if (gravityAttractor == null)
            {
                gravityAttractor = gameObject.AddComponent<GravityAttractor>();
            }
        }

        /// <summary>
        /// A cube sphere with divisions x divisions quads a face; each vertex is pushed out by the
        /// terrain height and coloured by its layer.
        /// </summary>
        private Mesh BuildTerrain(QueuedPlanet data, Vector3 offset, int divisions)
        {
            // Each face is a grid spanned by two axes perpendicular to its normal; for up (0,1,0),
            // axisA is (1,0,0) and axisB is (0,0,−1).
            var faces = new[] { Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.forward, Vector3.back };
            var vertices = new List<Vector3>();
            var colours = new List<Color>();
            var triangles = new List<int>();
            foreach (var up in faces)
            {
                var axisA = new Vector3(up.y, up.z, up.x);
                var axisB = Vector3.Cross(up, axisA);
                int start = vertices.Count;
                for (int y = 0; y <= divisions; y++)
                {
                    for (int x = 0; x <= divisions; x++)
                    {
                        // percent runs 0..1 across the face and onCube runs −1..1; normalising
                        // projects the cube point onto the unit sphere.
                        var percent = new Vector2(x, y) / divisions;
                        var onCube = up + (percent.x - 0.5f) * 2f * axisA + (percent.y - 0.5f) * 2f * axisB;
                        var direction = onCube.normalized;
                        var height = TerrainHeight(direction, offset, data.style, data.seaLevel);
                        // Height 0.5 on radius 10 gives a distance of 10 × (1 + 0.2 × 0.5) = 11.
                        vertices.Add(direction * data.radius * (1f + ReliefShare * height));
                        colours.Add(LayerColour(height));
                        if (x < divisions && y < divisions)
                        {
                            // Two triangles per quad, using rows of divisions + 1 vertices. With
                            // divisions 2, the quad at 0,0 gives (0,4,3) and (0,1,4).
                            int i = start + x + y * (divisions + 1);
                            triangles.Add(i); triangles.Add(i + divisions + 2); triangles.Add(i + divisions + 1);
                            triangles.Add(i); triangles.Add(i + 1); triangles.Add(i + divisions + 2);
                        }
                    }
                }
            }

            // Each face has its own (divisions + 1)² vertices, so 16 divisions give 6 × 289 =
            // 1734.
            var mesh = new Mesh { name = "Planet " + data.name };
            mesh.SetVertices(vertices);
            mesh.SetColors(colours);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// 0..1 terrain height at a direction: fractal noise from the generation vars, raised above
        /// minHeight and multiplied; Terrace steps it to the layers. Sea floor sits at the sea level.
        /// </summary>
        private float TerrainHeight(Vector3 direction, Vector3 offset, Style style, float seaLevel)
        {
            var vars = generationVars;
            // Frequency is kept above zero and at least one octave runs, so scale 0 or octaves 0
            // still give a value.
            float amplitude = 1f, frequency = Mathf.Max(0.0001f, vars.scale), sum = 0f, norm = 0f;
            for (int o = 0; o < Mathf.Max(1, vars.octaves); o++)
            {
                sum += amplitude * ValueNoise(direction * frequency + offset);
                norm += amplitude;
                amplitude *= vars.persistance;
                frequency *= vars.lacunarity;
            }
            // Dividing by the summed amplitudes keeps n in 0..1. With 4 octaves and persistance
            // 0.5, the sum is divided by 1.875.
            float n = norm > 0f ? sum / norm : 0f;
            if (vars.invert) n = 1f - n;
            // For example, n 0.6 with minHeight 0.2 and heightMulti 1.5 gives (0.6 − 0.2) × 1.5 =
            // 0.6.
            n = Mathf.Clamp01(Mathf.Max(0f, n - vars.minHeight) * vars.heightMulti);
            if (style == Style.Terrace)
            {
                int steps = LayerCount();
                // With 8 layers, 0.6 becomes floor(4.8) / 8 = 0.5.
                n = Mathf.Floor(n * steps) / steps;
            }
            // Land below sea level is raised to it, forming a flat sea floor at the sea level.
            return Mathf.Max(n, seaLevel);
        }

        private float ReliefAt(float height)
        {
            return Mathf.Clamp01(height);
        }

        private int LayerCount()
        {
            // Terracing uses 8 steps when no layers are set.
            return layerData != null && layerData.layers != null && layerData.layers.Length > 0 ? layerData.layers.Length : 8;
        }

        private Color LayerColour(float height)
        {
            if (layerData == null || layerData.layers == null || layerData.layers.Length == 0)
                return Color.Lerp(Color.green, Color.white, height);
            // Height 0.5 with 8 layers picks layer 4; height 1 would give 8 and is clamped to 7.
            int i = Mathf.Clamp((int)(height * layerData.layers.Length), 0, layerData.layers.Length - 1);
            return layerData.layers[i].colour;
        }

        /// <summary>
        /// Restores the saved items where they were, or scatters population.count new ones on dry
        /// land, each facing out from the centre.
        /// </summary>
        private void Populate(QueuedPlanet data, Vector3 offset)
        {
            // Without prefabs nothing is placed, not even saved placements.
            if (data.population == null || data.population.prefabs == null || data.population.prefabs.Length == 0)
                return;

            if (data.placedPopulations != null)
            {
                foreach (var placed in data.placedPopulations)
                {
                    // Entries with a prefab index out of range are skipped.
                    if (placed == null || placed.prefabIndex < 0 || placed.prefabIndex >= data.population.prefabs.Length) continue;
                    PlaceItem(data.population, placed.prefabIndex, placed.itemPosition.ToVector(), Quaternion.Euler(placed.itemRotation.ToVector()));
                }
                return;
            }

            // Seeded by the planet seed, so the same seed, settings and sea level give the same
            // layout.
            var random = new System.Random(data.seed);
            // i counts placed items and tries counts samples, so a count of 50 allows at most 500
            // samples before giving up.
            for (int i = 0, tries = 0; i < data.population.count && tries < data.population.count * 10; tries++)
            {
                var direction = new Vector3((float)random.NextDouble() * 2f - 1f, (float)random.NextDouble() * 2f - 1f, (float)random.NextDouble() * 2f - 1f);
                // Directions too close to zero are skipped because normalising them is unstable.
                if (direction.sqrMagnitude < 1e-4f) continue;
                direction.Normalize();
                var height = TerrainHeight(direction, offset, data.style, data.seaLevel);
                // TerrainHeight never returns less than the sea level, so this rejects points
                // under water.
                if (height <= data.seaLevel) continue;
                var localPosition = direction * data.radius * (1f + ReliefShare * height);
                // The item's up axis points out from the planet centre.
                var localRotation = Quaternion.FromToRotation(Vector3.up, direction);
                // The prefab pick uses the same generator as the position, so the order of the
                // draws fixes the layout.
                PlaceItem(data.population, random.Next(data.population.prefabs.Length), localPosition, localRotation);
                i++;
            }
        }

        /// <summary>
        /// A null prefab is not instantiated or recorded, although the scatter loop still counts
        /// it.
        /// </summary>
        private void PlaceItem(PopulateData population, int prefabIndex, Vector3 localPosition, Quaternion localRotation)
        {
            var prefab = population.prefabs[prefabIndex];
            if (prefab == null) return;
            var item = Instantiate(prefab, transform);
            item.transform.localPosition = localPosition;
            item.transform.localRotation = localRotation;
            _parts.Add(item);
            // Local position and Euler rotation are recorded, which is the form Populate restores
            // from.
            _placedPopulations.Add(new InPlacePopulation
            {
                prefabIndex = prefabIndex,
                itemPosition = localPosition.ToSerializableVector(),
                itemRotation = localRotation.eulerAngles.ToSerializableVector()
            });
        }

        /// <summary>
        /// Each coordinate is an integer from −10000 to 9999, so different seeds sample different
        /// regions of the same noise field.
        /// </summary>
        private static Vector3 NoiseOffset(int seed)
        {
            var random = new System.Random(seed);
            return new Vector3(random.Next(-10000, 10000), random.Next(-10000, 10000), random.Next(-10000, 10000));
        }

        /// <summary>Smooth 0..1 value noise on the integer lattice.</summary>
        private static float ValueNoise(Vector3 p)
        {
            // Interpolates the hashed values at the eight lattice corners around p, with smoothed
            // weights.
            int x0 = Mathf.FloorToInt(p.x), y0 = Mathf.FloorToInt(p.y), z0 = Mathf.FloorToInt(p.z);
            float tx = Smooth(p.x - x0), ty = Smooth(p.y - y0), tz = Smooth(p.z - z0);
            float c00 = Mathf.Lerp(Hash(x0, y0, z0), Hash(x0 + 1, y0, z0), tx);
            float c10 = Mathf.Lerp(Hash(x0, y0 + 1, z0), Hash(x0 + 1, y0 + 1, z0), tx);
            float c01 = Mathf.Lerp(Hash(x0, y0, z0 + 1), Hash(x0 + 1, y0, z0 + 1), tx);
            float c11 = Mathf.Lerp(Hash(x0, y0 + 1, z0 + 1), Hash(x0 + 1, y0 + 1, z0 + 1), tx);
            return Mathf.Lerp(Mathf.Lerp(c00, c10, ty), Mathf.Lerp(c01, c11, ty), tz);
        }

        /// <summary>
        /// Smoothstep 3t² − 2t³: 0 at 0, 1 at 1 and 0.5 at 0.5, with zero slope at both ends.
        /// </summary>
        private static float Smooth(float t)
        {
            return t * t * (3f - 2f * t);
        }

        /// <summary>
        /// Integer hash of a lattice point to 0..1 using its low 24 bits; unchecked lets the
        /// multiplications wrap, and the same point always gives the same value.
        /// </summary>
        private static float Hash(int x, int y, int z)
        {
            unchecked
            {
                uint h = (uint)(x * 374761393 + y * 668265263 + z * 1274126177);
                h = (h ^ (h >> 13)) * 1274126177;
                return ((h ^ (h >> 16)) & 0xFFFFFF) / (float)0xFFFFFF;
            }
        }
    }
}
