/*
 * Builds, saves and restores procedural planets in the scene. Generate and LoadPlanet instantiate
 * the planet prefab, queue its settings, start generation and record each planet in
 * generatedPlanets, which ClearPlanet, ClearAllPlanets and Regenerate empty again. SavePlanet
 * turns the first generated planet and the current star backdrop into an MEPlanet, serializes it
 * with DataModelSerializer and writes it to a GUID-named .planet file. LoadPlanet reads those
 * bytes back. Other code reaches the generator through the static Instance, and the generator
 * relies on PlanetManager.Instance for orbiting, the name field and placed items.
 */
using System.Collections.Generic;
using System.Linq;
using DataModel;
using CyneRa.Extensions;
using SpaceGraphicsToolkit;
using UnityEngine;
using Random = UnityEngine.Random;

namespace CyneRa.Legacy.OldPlanet
{
    public class PlanetGenerator : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the most recently awakened generator replaces any earlier one.
        /// </summary>
        public static PlanetGenerator Instance;

        public Transform planetParent;

        public GameObject planetPrefab;

        public PlanetData defaultPlanetData;
        public GenerationData defaultGenerationData;

        public GlobalPlanetSettings settings;

        public Material hologramMaterial;

        public Camera backdropCamera;
        public SgtBackdrop starBackdrop;

        /// <summary>
        /// CurrentToMEPlanet saves only element 0, so saving needs at least one entry here.
        /// </summary>
        public List<Planet> generatedPlanets = new List<Planet>();
        
        public GameObject viewer;
        public float viewDistance;
        public static float G_viewDistance;

        /// <summary>
        /// Holds the GUID of the file written by the latest SavePlanet call.
        /// </summary>
        private string _lastSavedUid = null;

        private void Awake()
        {
            Instance = this;
        }

        private void Update()
        {
        }

        /// <summary>
        /// Returns the whole generatedPlanets list, which includes planets from earlier calls. A
        /// passed-in planet is reused only for the first entry. A non-null position overrides the
        /// position of every entry, and a layer of -1 means this object's layer. With an empty list
        /// only the backdrop changes.
        /// </summary>
        public List<Planet> Generate(List<PlanetData> planetDatas, Planet.GenerationVars generationVars,
            Planet planet = null, int layer = -1, Vector3? position = null)
        {
            //Randomise background
            RandomiseStarBackdrop();

            foreach (var planetData in planetDatas)
            {
                // PlanetData carries no layer, ocean or population choice, so each planet draws
                // its own from the settings pools.
                var randLayerData = settings.GetRandomLayerData();
                var randOceanLayer = settings.GetRandomOceanData();
                var randPopulation = settings.GetRandomPopulateData();

                // planet is reset to null at the end of each pass, so from the second entry on a
                // fresh prefab instance is created.
                if (planet == null)
                {
                    planet = Instantiate(planetPrefab, planetParent).GetComponent<Planet>();
                }

                planet.AddPlanetToQueue(planetData.newName, position != null ? position.Value : planetData.position,
                    planetData.seed,
                    planetData.generateRandomSeed,
                    planetData.terrainStyle, planetData.seaLevel, randLayerData, randOceanLayer,
                    randPopulation, planetData.material, planetData.radius, generationVars, planetData.subdivisions,
                    planetData.chunckSubdivisions, layer == -1 ? this.gameObject.layer : layer, "BackGround");
                
                // Generation begins only after the call above has queued the data.
                planet.StartDataQueue();

                generatedPlanets.Add(planet);
                PlanetManager.Instance.EnterPlanetOrbit(PlanetManager.Instance.avatarMovement, planet);
                planet = null;
            }

            return generatedPlanets;
        }

        public void Regenerate()
        {
            // Counts down because ClearPlanet removes the entry from generatedPlanets, and walking
            // forward would skip items.
            for (int i = generatedPlanets.Count - 1; i >= 0; i--)
            {
                ClearPlanet(generatedPlanets[i]);
            }
            
            // Rebuilds a single planet from the default data and generation values. Generate also
            // re-rolls the star backdrop.
            Generate(new List<PlanetData>() { defaultPlanetData }, defaultGenerationData.ToGenerationVars());
        }

        public void ClearAllPlanets()
        {
            for (int i = generatedPlanets.Count - 1; i >= 0; i--)
            {
                ClearPlanet(generatedPlanets[i]);
            }

            // Besides the planets, this resets the placed items and PlanetManager's current
            // planet, which Regenerate does not do.
            PlanetManager.Instance.planetMaker.placedItems.Clear();
            PlanetManager.Instance.generatedPlanet = null;
        }

        public void ClearPlanet(Planet planet)
        {
            // A null planet is ignored. Otherwise the planet leaves the list before its own
            // Destroy runs.
            if (planet == null) return;

            generatedPlanets.Remove(planet);

            planet.Destroy();
        }

        private void RandomiseStarBackdrop()
        {
            backdropCamera.backgroundColor =
                settings.starOptions.backgroundColours[Random.Range(0, settings.starOptions.backgroundColours.Length)];
            starBackdrop.StarColors =
                settings.starOptions.starGradients[Random.Range(0, settings.starOptions.starGradients.Length)];
            // The int overload excludes its upper bound, so a min of 100 and a max of 200 yields
            // 100 to 199. The float Squash range below includes its maximum.
            starBackdrop.StarCount = Random.Range(settings.starOptions.minStarCount, settings.starOptions.maxStarCount);
            starBackdrop.Squash = Random.Range(settings.starOptions.minSquash, settings.starOptions.maxSquash);
        }

        /// <summary>
        /// Applies saved settings to an existing planet as a reduced-detail hologram, keeping its
        /// position and layer. Unlike the other builders, it does not add the planet to
        /// generatedPlanets.
        /// </summary>
        public void ApplyDataToPlanet(MEPlanet planetData, Planet planet, string designUid)
        {
            // FirstOrDefault gives the type's default (null for a class) when no layer name
            // matches, and that value is passed on unchanged.
            var layerData = settings.layerDatas
                .Where(x => x.name == planetData.layerDataName)
                .FirstOrDefault();

            var generationVars = new Planet.GenerationVars()
            {
                octaves = planetData.octaves,
                persistance = planetData.persistance,
                lacunarity = planetData.lacunarity,
                minHeight = planetData.minHeight,
                heightMulti = planetData.heightMulti,
                scale = planetData.scale,
                invert = planetData.invert
            };

            planet.designUid = designUid;
           
            planet.name = planetData.name;
            // The terrain style is fixed to Terrace, subdivisions to 1 and the material to
            // hologramMaterial, whatever the saved data holds.
            planet.AddSavedPlanetToQueue(Planet.RenderDetail.Reduced, planetData.name, planet.transform.position, planetData.seed,
                Style.Terrace, planetData.seaLevel, generationVars, layerData, planetData.ocean, planetData.population,
                hologramMaterial, planetData.radius, 1, defaultPlanetData.chunckSubdivisions, planet.gameObject.layer, designUid);
            
            planet.StartDataQueue();
        }

        public void SavePlanet()
        {
            // Reads generatedPlanets[0], so this throws when no planet exists.
            var meplanet = CurrentToMEPlanet();
            var byteData = PlanetToData(meplanet);

            // Each call gets a new GUID, so each save writes a new file instead of replacing an
            // earlier one.
            var uid = SocialManager.Instance.GenerateGUID();
            var saveFile = new System.IO.FileInfo(MakerAssets.PATH_PLANETS + uid + ".planet").OpenWrite();
            // OpenWrite does not truncate an existing file, so the length is cut to zero first to
            // leave no old bytes past the new data.
            saveFile.SetLength(0);
            saveFile.Flush();
            saveFile.Write(byteData, 0, byteData.Length);
            saveFile.Close();

            _lastSavedUid = uid;
        }

        public void LoadPlanet(byte[] data, string designUid)
        {
            // Destroys the planets directly and clears the list afterwards, because removing them
            // through ClearPlanet would change the list during the foreach. Placed items are left
            // untouched.
            foreach (var planet in generatedPlanets)
            {
                planet.Destroy();
            }

            generatedPlanets.Clear();

            var mePlanet = PlanetFromData(data);
            
            backdropCamera.backgroundColor = mePlanet.stars.backgroundColour.SerializableColorToColor32();
            // The saved index points into settings.starOptions.starGradients, so it restores the
            // right gradient only while that array keeps its order. A saved -1 throws here.
            starBackdrop.StarColors = settings.starOptions.starGradients[mePlanet.stars.starGradientIndex];
            starBackdrop.StarCount = mePlanet.stars.starCount;
            starBackdrop.Squash = mePlanet.stars.starSquash;
         
            var layerData = settings.layerDatas
                .Where(x => x.name == mePlanet.layerDataName)
                .FirstOrDefault();

            var generationVars = new Planet.GenerationVars
            {
                octaves = mePlanet.octaves,
                persistance = mePlanet.persistance,
                lacunarity = mePlanet.lacunarity,
                minHeight = mePlanet.minHeight,
                heightMulti = mePlanet.heightMulti,
                scale = mePlanet.scale,
                invert = mePlanet.invert
            };

            var newPlanet = Instantiate(planetPrefab, planetParent);
            var planetComponent = newPlanet.GetComponent<Planet>();
            planetComponent.designUid = designUid;
            
            // Two handlers run on completion in the order they were added: the avatar enters orbit
            // first, then PlanetManager is told the load finished.
            planetComponent.OnGenerated += () =>
            {
                PlanetManager.Instance.EnterPlanetOrbit(PlanetManager.Instance.avatarMovement, planetComponent);
            };

            planetComponent.OnGenerated += () =>
            {
                PlanetManager.Instance.PlanetLoadComplete(planetComponent);
            };

            // Uses full detail at the origin with the default material and subdivisions. Only the
            // name, seed, sea level, noise values, layer, ocean, population and radius come from
            // the file.
            planetComponent.AddSavedPlanetToQueue(Planet.RenderDetail.Full,mePlanet.name, Vector3.zero, mePlanet.seed, Style.Terrace, mePlanet.seaLevel,
                generationVars, layerData,
                mePlanet.ocean, mePlanet.population, defaultPlanetData.material, mePlanet.radius,
                defaultPlanetData.subdivisions, defaultPlanetData.chunckSubdivisions, this.gameObject.layer, designUid);

            planetComponent.StartDataQueue();

            generatedPlanets.Add(planetComponent);

            PlanetManager.Instance.planetNameInput.text = mePlanet.name;
        }

        /// <summary>
        /// Snapshots the first generated planet and the live backdrop. The name is trimmed and the
        /// radius is truncated, so 12.7 becomes 12. The colour passes through Color32, so each
        /// channel is rounded to a byte. The gradient is stored as its index found by reference,
        /// which is -1 if the backdrop holds a gradient not in settings.
        /// </summary>
        public MEPlanet CurrentToMEPlanet()
        {
            return new MEPlanet()
            {
                name = PlanetManager.Instance.planetNameInput.text.Trim(),
                layerDataName = generatedPlanets[0].layerData.name,
                ocean = new MEPlanetOcean()
                {
                    oceanDataName = generatedPlanets[0].oceanData.name,
                    oceanShaderColours =
                        generatedPlanets[0].oceanData.ShaderColoursToDataModelShaderColourOptions(generatedPlanets[0]
                            .oceanDataSelectedShaderColours)
                },
                population = new MEPlanetPopulation()
                {
                    populationDataName = generatedPlanets[0].GetPopulation().name,
                    placedPopulations = generatedPlanets[0].GetDataModelInPlacePopulations()
                },

                radius = (int)generatedPlanets[0].radius,
                seed = generatedPlanets[0].GetSeed(),
                octaves = generatedPlanets[0].generationVars.octaves,
                lacunarity = generatedPlanets[0].generationVars.lacunarity,
                persistance = generatedPlanets[0].generationVars.persistance,
                minHeight = generatedPlanets[0].generationVars.minHeight,
                heightMulti = generatedPlanets[0].generationVars.heightMulti,
                scale = generatedPlanets[0].generationVars.scale,
                invert = generatedPlanets[0].generationVars.invert,
                stars = new MEPlanetStars()
                {
                    backgroundColour = ((Color32)backdropCamera.backgroundColor).Color32ToSerializableColor(),
                    starGradientIndex = System.Array.IndexOf(settings.starOptions.starGradients, starBackdrop.StarColors),
                    starCount = starBackdrop.StarCount,
                    starSquash = starBackdrop.Squash
                },

                seaLevel = generatedPlanets[0].GetSeaLevel()
            };
        }

        public byte[] PlanetToData(MEPlanet mePlanet)
        {
            DataModelSerializer serializer = new DataModelSerializer();
            var memoryStream = new System.IO.MemoryStream();
            serializer.Serialize(memoryStream, mePlanet);
            // ToArray copies the full stream contents regardless of the current position.
            byte[] data = memoryStream.ToArray();
            memoryStream.Close();
            return data;
        }

        public MEPlanet PlanetFromData(byte[] data)
        {
            DataModelSerializer serializer = new DataModelSerializer();
            var memoryStream = new System.IO.MemoryStream(data, 0, data.Length);
            var mePlanet = new MEPlanet();
            // Deserializes into the instance created above, which is then returned.
            serializer.Deserialize(memoryStream, mePlanet, typeof(MEPlanet));
            memoryStream.Close();

            return mePlanet;
        }
    }
}
