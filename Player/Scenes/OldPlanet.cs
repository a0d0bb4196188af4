using System;
using UnityEngine;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The old planet of the legacy editor scene (PlanetManager, PlanetGenerator): the planet root (shown while a planet
    /// design is open) with the planets' parent, its camera and the hero walking on it, the planet game (PlanetMaker), the
    /// generator with its planet prefab, default planet and generation data and the planet settings (one kind of ground, of
    /// sea and of population, and the star backdrop's options); and the challenge browser's button that makes a planet.
    /// </summary>
    public static class OldPlanet
    {
        public static void Build(Transform root, Transform held)
        {
            var managerType = Find("CyneRa.Legacy.OldPlanet.PlanetManager");
            if (managerType == null || UnityEngine.Object.FindObjectOfType(managerType) != null) return;

            var manager = Make("PlanetManager", root).AddComponent(managerType);
            var planetRoot = Make("PlanetRoot", manager.transform, false);
            TrySet(manager, "planetRoot", planetRoot);
            var planets = Make("Planets", planetRoot.transform).transform;
            TrySet(manager, "planetParent", planets);
            TrySet(manager, "cam", Make("PlanetCamera", planetRoot.transform).AddComponent<Camera>());
            TrySet(manager, "camFocus", Make("CamFocus", planetRoot.transform).transform);

            // The hero on the planet: its body, the animator and the rigid body its movement drives, kept on the planet by gravity.
            var hero = Make("PlanetHero", planetRoot.transform);
            hero.AddComponent<Animator>();
            var body = hero.AddComponent<Rigidbody>();
            HomeHub.HeroBody(hero.transform);
            var heroPart = Add(hero, "CyneRa.Legacy.Hero");
            TrySet(manager, "avatar", heroPart);
            var gravity = Add(hero, "CyneRa.Legacy.OldPlanet.GravityBody");
            TrySet(gravity, "body", body);
            var movement = Add(hero, "CyneRa.Legacy.OldPlanet.PlanetMovement");
            TrySet(movement, "gravityBody", gravity);
            TrySet(movement, "anim", hero.GetComponent<Animator>());
            TrySet(movement, "body", body);
            TrySet(manager, "avatarMovement", movement);

            // The planet game the game maker plays while a planet is made.
            var maker = Add(Make("PlanetMaker", manager.transform), "CyneRa.Legacy.PlanetMaker");
            TrySet(maker, "name", "PlanetMaker");
            // Its avatar is the planet's hero.
            TrySet(maker, "avatar", hero);
            TrySet(manager, "planetMaker", maker);

            var generator = Add(Make("PlanetGenerator", manager.transform), "CyneRa.Legacy.OldPlanet.PlanetGenerator");
            TrySet(generator, "planetParent", planets);
            var prefab = Make("Planet", Make("PlanetPrefab", held, false).transform);
            Add(prefab, "CyneRa.Legacy.OldPlanet.Planet");
            TrySet(generator, "planetPrefab", prefab);
            TrySet(generator, "defaultPlanetData", ScriptableObject.CreateInstance(Find("CyneRa.Legacy.OldPlanet.PlanetData")));
            TrySet(generator, "defaultGenerationData", ScriptableObject.CreateInstance(Find("CyneRa.Legacy.OldPlanet.GenerationData")));
            TrySet(generator, "settings", Settings());
            TrySet(generator, "backdropCamera", Make("BackdropCamera", planetRoot.transform).AddComponent<Camera>());
            TrySet(generator, "starBackdrop", Make("StarBackdrop", planetRoot.transform).AddComponent<SpaceGraphicsToolkit.SgtBackdrop>());
            TrySet(generator, "viewer", hero);

            // Every other reference gets a plain object of its own (the planet game's avatar has no maze avatar; the mission
            // control is the one placed on the planet).
            SceneReferences.Fill(manager, 1, "currentMissionControl");
            SceneReferences.Fill(maker, 1, "mazeAvatar");
            foreach (var component in new[] { generator, movement, gravity })
                SceneReferences.Fill(component, 1);
            SceneReferences.Fill(heroPart, 1, "avatarMovement");

            // The characters' talk buttons face the planet's camera (each character takes it on waking while the planet is there).
            var characterType = Find("CyneRa.Legacy.MECharacter");
            var faceType = Find("CyneRa.Legacy.OldPlanet.FaceCamera");
            if (characterType != null && faceType != null)
                foreach (Component character in UnityEngine.Object.FindObjectsOfType(characterType, true))
                    if (Get(character, "talkButtonParent") is Transform talk && talk.GetComponent(faceType) == null) talk.gameObject.AddComponent(faceType);

            // The challenge browser's button that makes a new planet.
            var browserType = Find("CyneRa.Legacy.ChallengeBrowser");
            var browser = browserType != null ? (Component)UnityEngine.Object.FindObjectOfType(browserType) : null;
            if (browser != null)
            {
                var button = MakeUI("CreatePlanetButton", browser.transform);
                button.AddComponent<BoxCollider>();
                var create = new EventDelegate((MonoBehaviour)browser, "CreateChallengeButtonPressed");
                create.parameters[0].value = true;
                button.AddComponent<UIButton>().onClick.Add(create);
            }
        }

        /// <summary>The planet settings: one kind of ground (seven layers from sea blue to snow), of sea, of population (trees), and the stars.</summary>
        static ScriptableObject Settings()
        {
            var layer = ScriptableObject.CreateInstance(Find("LayerData"));
            layer.name = "Rocky";
            var layers = (Array)Get(layer, "layers");
            var layerType = layers.GetType().GetElementType();
            for (int i = 0; i < layers.Length; i++)
            {
                var entry = Activator.CreateInstance(layerType);
                Set(entry, "layer", i);
                Set(entry, "colour", Color.Lerp(new Color(0.2f, 0.4f, 0.8f), Color.white, i / 7f));
                layers.SetValue(entry, i);
            }
            var ocean = ScriptableObject.CreateInstance(Find("OceanData"));
            ocean.name = "Sea";
            Set(ocean, "material", new Material(Shader.Find("Ocean")));
            var population = ScriptableObject.CreateInstance(Find("CyneRa.Legacy.OldPlanet.PopulateData"));
            population.name = "Trees";
            Set(population, "prefabs", new[] { new GameObject("Tree") });
            Set(population, "count", 6);
            var settings = ScriptableObject.CreateInstance(Find("CyneRa.Legacy.OldPlanet.GlobalPlanetSettings"));
            foreach (var (field, value) in new (string, ScriptableObject)[] { ("layerDatas", layer), ("oceanDatas", ocean), ("populationOptions", population) })
            {
                var array = Array.CreateInstance(value.GetType(), 1);
                array.SetValue(value, 0);
                Set(settings, field, array);
            }
            var stars = Get(settings, "starOptions");
            Set(stars, "backgroundColours", new[] { Color.black });
            Set(stars, "starGradients", new[] { new Gradient() });
            Set(stars, "minStarCount", 500);
            Set(stars, "maxStarCount", 1000);
            Set(settings, "starOptions", stars);
            return settings;
        }
    }
}
