/*
 * Tests for the old planet generator and its planet editor. Two tests build generator settings in
 * code, queue a planet with AddPlanetToQueue or AddSavedPlanetToQueue, call StartDataQueue and
 * then pump EngineLoop until HasGenerated reports true. The first of these also saves the planet
 * as an MEPlanet through DataModelSerializer, loads it back and checks that the rebuilt planet
 * matches. The remaining test drives the running game with scripted input lines against a local
 * test server: it makes a planet, places items, flies between planets on the starmap and edits a
 * character.
 */
using System.Linq;
using CyneRa.Legacy.OldPlanet;
using DataModel;
using UnityEngine;
using Xunit;

namespace Tests.LegacyOther
{
    // (Inside the namespace, so that it wins over the Tests.Planet namespace.)
    using Planet = CyneRa.Legacy.OldPlanet.Planet;

    /// <summary>J54: a new old planet is made from the challenge browser's button, a mission control placed on it and the rocket flown from its starmap (to it and home), a new design built there, a character and a chosen design placed (the character's animation set and cleared, the character deleted); an old planet is generated from its data, saved as an MEPlanet and generated again from the saved bytes.</summary>
    public class OldPlanetTests
    {
        /// <summary>
        /// Builds generator settings with exactly one layer set, one ocean and one population.
        /// Index 0 and the name lookups in the tests therefore always resolve to these assets.
        /// </summary>
        static GlobalPlanetSettings Settings()
        {
            var layer = ScriptableObject.CreateInstance<LayerData>();
            layer.name = "Rocky";
            // The i / 7f ramp makes layer 0 pure blue and layer 7 pure white. Color.Lerp clamps
            // its factor, so any layer past 7 also stays white.
            for (int i = 0; i < layer.layers.Length; i++) layer.layers[i] = new LayerData.Layer { layer = i, colour = Color.Lerp(Color.blue, Color.white, i / 7f) };
            var ocean = ScriptableObject.CreateInstance<OceanData>();
            ocean.name = "Sea";
            ocean.material = new Material(Shader.Find("Ocean"));
            // The ocean offers two possible colours for "_Color". The save round trip must
            // therefore restore whichever one the first planet selected, which the test checks
            // through oceanDataSelectedShaderColours.
            ocean.shaderColours = new[] { new OceanData.ShaderColours { key = "_Color", possibleColours = new[] { Color.blue, Color.cyan } } };
            var population = ScriptableObject.CreateInstance<PopulateData>();
            population.name = "Trees";
            population.prefabs = new[] { new GameObject("Tree"), new GameObject("Rock") };
            // The first test expects exactly this many placed population items.
            population.count = 6;
            var settings = ScriptableObject.CreateInstance<GlobalPlanetSettings>();
            settings.layerDatas = new[] { layer };
            settings.oceanDatas = new[] { ocean };
            settings.populationOptions = new[] { population };
            return settings;
        }

        /// <summary>
        /// Each planet gets its own GameObject. Passing the same settings object to both planets
        /// lets the saved names "Rocky" and "Sea" resolve back to the same asset instances.
        /// </summary>
        static Planet NewPlanet(GlobalPlanetSettings settings)
        {
            var planet = new GameObject("Planet").AddComponent<Planet>();
            planet.settings = settings;
            return planet;
        }

        /// <summary>
        /// Fixed noise parameters shared by the generation tests. invert is left at its default,
        /// and the save test still copies it through.
        /// </summary>
        static Planet.GenerationVars Vars() => new Planet.GenerationVars { octaves = 4, persistance = 0.5f, lacunarity = 2f, scale = 1.5f, heightMulti = 1.2f, minHeight = 0.1f };

        /// <summary>
        /// Writes an MEPlanet into memory with DataModelSerializer and returns the bytes. Load is
        /// its inverse, and Load(Save(x)) forms the round trip under test.
        /// </summary>
        static byte[] Save(MEPlanet planet)
        {
            var stream = new System.IO.MemoryStream();
            new DataModelSerializer().Serialize(stream, planet);
            return stream.ToArray();
        }

        static MEPlanet Load(byte[] data)
        {
            var planet = new MEPlanet();
            // The target type is passed explicitly, and the fields are filled into the freshly
            // constructed MEPlanet.
            new DataModelSerializer().Deserialize(new System.IO.MemoryStream(data), planet, typeof(MEPlanet));
            return planet;
        }

        [Fact]
        public void APlanetIsGeneratedFromItsDataAndAgainFromTheSavedData()
        {
            // Starts from a reset engine loop, because generation only advances while EngineLoop
            // frames are pumped below.
            EngineLoop.Reset();
            var settings = Settings();
            var first = NewPlanet(settings);
            int generated = 0;
            // Counting calls proves that OnGenerated fires exactly once for one queued planet.
            first.OnGenerated += () => generated++;
            // The seed 1234 is what GetSeed reports for the save, and 10f is the radius. The
            // vertex bound below runs from 10 to 12, and 12 is 10 × the 1.2 heightMulti from Vars.
            first.AddPlanetToQueue("Ixme", Vector3.zero, 1234, false, Style.Terrace, 0.3f, settings.layerDatas[0], settings.oceanDatas[0],
                settings.populationOptions[0], new Material(Shader.Find("Planet")), 10f, Vars(), 3, 1, 0, "Untagged");
            // Queuing alone generates nothing; StartDataQueue begins the work.
            first.StartDataQueue();
            // Generation has not finished in the same frame as StartDataQueue, so it needs pumped
            // frames.
            Assert.False(first.HasGenerated());
            // The RunUntil result is not asserted. If generation never finishes, the mesh and
            // population checks below fail instead.
            EngineLoop.RunUntil(() => first.HasGenerated(), 10);

            Assert.Equal(1, generated);
            Assert.Equal("Ixme", first.name);
            var terrain = first.GetComponentInChildren<MeshFilter>().sharedMesh;
            // The vertex count is written as 6 × 9 × 9 = 486. The reduced planet in the last test
            // expects 6 × 3 × 3 = 54, so only the middle factors differ between the two detail
            // levels.
            Assert.Equal(6 * 9 * 9, terrain.vertexCount);
            // Every vertex lies between the radius and 12, with 1e-3 of slack for float rounding.
            Assert.All(terrain.vertices, v => Assert.InRange(v.magnitude, 10f - 1e-3f, 12f + 1e-3f));
            Assert.NotNull(first.gravityAttractor);
            var placed = first.GetDataModelInPlacePopulations();
            // Six placements, matching population.count = 6.
            Assert.Equal(6, placed.Length);

            // Saved as the planet screen saves it, then read back.
            var saved = Load(Save(new MEPlanet
            {
                name = first.name, radius = (int)first.radius, seed = first.GetSeed(), seaLevel = first.GetSeaLevel(),
                layerDataName = first.layerData.name,
                ocean = new MEPlanetOcean { oceanDataName = first.oceanData.name, oceanShaderColours = first.oceanData.ShaderColoursToDataModelShaderColourOptions(first.oceanDataSelectedShaderColours) },
                population = new MEPlanetPopulation { populationDataName = first.GetPopulation().name, placedPopulations = placed },
                octaves = first.generationVars.octaves, persistance = first.generationVars.persistance, lacunarity = first.generationVars.lacunarity,
                scale = first.generationVars.scale, minHeight = first.generationVars.minHeight, heightMulti = first.generationVars.heightMulti, invert = first.generationVars.invert
            }));

            // The second planet uses the same settings, because the saved record refers to layer
            // and ocean data only by name.
            var second = NewPlanet(settings);
            // GenerationVars is rebuilt field by field from the loaded record. A field left out
            // here would fall back to its default and break the exact vertex comparison below.
            var vars = new Planet.GenerationVars { octaves = saved.octaves, persistance = saved.persistance, lacunarity = saved.lacunarity, minHeight = saved.minHeight, heightMulti = saved.heightMulti, scale = saved.scale, invert = saved.invert };
            // The ocean and population are passed as saved records rather than assets, and the
            // layer data is found by name. First throws if the saved name is missing from the
            // settings. The radius went through (int), which is lossless for 10f but would
            // truncate a fractional radius.
            second.AddSavedPlanetToQueue(Planet.RenderDetail.Full, saved.name, Vector3.zero, saved.seed, Style.Terrace, saved.seaLevel, vars,
                settings.layerDatas.First(l => l.name == saved.layerDataName), saved.ocean, saved.population, new Material(Shader.Find("Planet")),
                saved.radius, 3, 1, 0, "uid-1");
            second.StartDataQueue();
            EngineLoop.RunUntil(() => second.HasGenerated(), 10);

            // The last argument becomes designUid.
            Assert.Equal("uid-1", second.designUid);
            // The saved ocean name "Sea" resolves back to the very same OceanData instance.
            Assert.Same(settings.oceanDatas[0], second.oceanData);
            Assert.Equal(first.oceanDataSelectedShaderColours, second.oceanDataSelectedShaderColours);
            // Exact equality: the same seed, vars and layer data reproduce an identical terrain
            // mesh.
            Assert.Equal(terrain.vertices, second.GetComponentInChildren<MeshFilter>().sharedMesh.vertices);
            var restored = second.GetDataModelInPlacePopulations();
            // Restored placements are compared only by prefab index and x position.
            Assert.Equal(placed.Select(p => p.prefabIndex), restored.Select(p => p.prefabIndex));
            Assert.Equal(placed.Select(p => p.itemPosition.x), restored.Select(p => p.itemPosition.x));
        }

        /// <summary>
        /// End-to-end test driven through scripted clicks, mouse moves and typing, with a local
        /// test server behind the login.
        /// </summary>
        [Fact]
        public void ANewPlanetIsMadeFromTheChallengeBrowsersButtonAndTheRocketFliesToItFromTheStarmap()
        {
            // The server is stopped and the scene cleaned up in the finally block, even when an
            // assertion fails.
            var server = Tests.LegacySocial.LegacyScenes.Serve();
            try
            {
                Tests.LegacySocial.LegacyScenes.LoginOnline();
                // (On the mission browser's list, which the rocket's launch opens.)
                CyneRa.Legacy.IsoWorld.Instance.GoToUserChallenges();
                // Waits, within a budget of 300, for the mission browser that holds the
                // create-planet button.
                Assert.True(EngineLoop.RunUntil(() => CyneRa.Legacy.ChallengeBrowser.Instance.browserPanel.activeInHierarchy, 300));
                Tests.LegacySocial.LegacyScenes.Line("click StartRoot/ChallengeScreen/browserPanel/CreatePlanetButton");
                var manager = PlanetManager.Instance;
                // The new planet counts as ready only once it exists, has generated and carries
                // its default name.
                Assert.True(EngineLoop.RunUntil(() => manager.generatedPlanet != null && manager.generatedPlanet.HasGenerated()
                                                      && manager.generatedPlanet.name == "ada's Planet", 600));

                // The planet game makes a planet design: the planet is shown, generated from the default data, and kept in the design.
                Assert.IsType<CyneRa.Legacy.PlanetMaker>(CyneRa.Legacy.GameMaker.Instance.ActiveGame);
                // No itemButtonParent child may exist under the planet maker.
                Assert.Null(manager.planetMaker.transform.Find("itemButtonParent"));
                var design = CyneRa.Legacy.ShapeManager.Instance.GetDesign();
                Assert.Equal(CyneRa.Legacy.EnuDesignType.Planet, design.designType);
                Assert.True(manager.planetRoot.activeInHierarchy);
                Assert.Equal(design.globalUID, manager.generatedPlanet.designUid);
                // The planet is kept in the design's otherData. Only its leading marker is checked
                // here.
                Assert.StartsWith("MEv1", design.otherData);

                // The play kit, once the planet game has placed the hero on the planet and faded the screen back in: a right click
                // on the ground under the hero opens the add-item popup there, which places a mission control with the player's
                // rocket on its pad.
                const string root = "EditorRoot/PlanetManager/PlanetRoot/";
                // The clicks below are sent only after the fade sprite is hidden.
                Assert.True(EngineLoop.RunUntil(() => !CyneRa.Legacy.CameraFader.Instance.fadeSprite.gameObject.activeSelf, 600));
                // The edit button switches to editing. The mouse then moves to the screen centre,
                // and "down 1"/"up 1" press and release button 1, which opens the add-item popup.
                foreach (var line in new[] { "click " + root + "EditButtonRoot/PlanetEditButton", $"mouse {Screen.width / 2} {Screen.height / 2}", "down 1", "up 1" })
                    Tests.LegacySocial.LegacyScenes.Line(line);
                EngineLoop.Frames(30);
                Assert.True(manager.uiAddItem.gameObject.activeSelf);
                Tests.LegacySocial.LegacyScenes.Line("click " + root + "UIAddItem/MissionControlButton");
                var missionControl = manager.currentMissionControl;
                // The placed mission control's landing point becomes the parent of the player's
                // rocket.
                Assert.Same(missionControl.rocketLandingPoint, manager.playerRocket.transform.parent);

                // Back to playing, the planet renamed; near the hero the mission control shows its starmap button: the starmap
                // shows the home planet and the user's, which flies the rocket there.
                Tests.LegacySocial.LegacyScenes.Line("click " + root + "EditButtonRoot/PlanetEditButton");
                // The rename is typed into the name input. The starmap path below still says
                // "ada's Planet", because the scene object keeps its old name until the planet is
                // loaded again.
                Tests.LegacySocial.LegacyScenes.Line("type " + root + "PlanetNameInput Nova");
                const string starmap = root + "Planets/ada's Planet/MissionControl(Clone)/Starmap/";
                foreach (var line in new[] { "click " + root + "Planets/ada's Planet/MissionControl(Clone)/WorldCanvas/StarmapButtonParent/StarmapButton",
                                             "click " + starmap + "Nova", "click " + starmap + "SelectedPlanetCanvas/SelectedPlanet/GoButton" })
                {
                    // Sixty frames pass before each click, so the starmap and its buttons can
                    // appear.
                    EngineLoop.Frames(60);
                    Tests.LegacySocial.LegacyScenes.Line(line);
                }
                // Pressing Go switches to Travelling straight away. Playing follows once the
                // flight and the load finish.
                Assert.Equal(PlanetManager.PlanetState.Travelling, manager.planetState);
                Assert.True(EngineLoop.RunUntil(() => manager.planetState == PlanetManager.PlanetState.Playing, 900));

                // Landed on the planet loaded again: its saved mission control holds the rocket and the hero walks beside it.
                Assert.Equal("Nova", manager.generatedPlanet.name);
                // A different mission control instance now holds the rocket: the one rebuilt from
                // the saved planet.
                Assert.NotSame(missionControl, manager.currentMissionControl);
                Assert.Same(manager.currentMissionControl.rocketLandingPoint, manager.playerRocket.transform.parent);
                Assert.True(manager.avatar.gameObject.activeSelf);

                // The starmap's home planet has its design: the rocket lands on its mission control.
                const string nova = root + "Planets/Nova/MissionControl(Clone)/";
                // The same three-step starmap sequence, now under the renamed planet's path and
                // aimed at Home.
                foreach (var line in new[] { "click " + nova + "WorldCanvas/StarmapButtonParent/StarmapButton", "click " + nova + "Starmap/Home",
                                             "click " + nova + "Starmap/SelectedPlanetCanvas/SelectedPlanet/GoButton" })
                {
                    EngineLoop.Frames(60);
                    Tests.LegacySocial.LegacyScenes.Line(line);
                }
                Assert.True(EngineLoop.RunUntil(() => manager.planetState == PlanetManager.PlanetState.Playing, 900));
                Assert.Equal("Home", manager.generatedPlanet.name);
                Assert.Same(manager.currentMissionControl.rocketLandingPoint, manager.playerRocket.transform.parent);
                EngineLoop.Frames(60);

                // The popup's new design: a design display on the ground, whose new design the shape editor opens; back saves it
                // and returns to the planet, the display kept.
                foreach (var line in new[] { "click " + root + "EditButtonRoot/PlanetEditButton", $"mouse {Screen.width / 2} {Screen.height / 2}", "down 1", "up 1" })
                    Tests.LegacySocial.LegacyScenes.Line(line);
                EngineLoop.Frames(30);
                // Build opens a submenu, and NewDesignButton in that submenu switches to the shape
                // editor with a Shaper design.
                Tests.LegacySocial.LegacyScenes.Line("click " + root + "UIAddItem/BuildButton");
                Tests.LegacySocial.LegacyScenes.Line("click " + root + "UIAddItem/SubMenu/NewDesignButton");
                Assert.True(EngineLoop.RunUntil(() => CyneRa.Legacy.ShapeManager.Instance.GetDesign().designType == CyneRa.Legacy.EnuDesignType.Shaper, 120));
                Assert.Equal(PlanetManager.PlanetState.Designing, manager.planetState);
                // The back button's object name is read from LoginManager rather than written out.
                Tests.LegacySocial.LegacyScenes.Line("click Cameras/PopupsCamera/" + CyneRa.Legacy.LoginManager.Instance.backButton.name);
                // Back saves the shape design and returns to planet editing, where the planet
                // design is current again.
                Assert.True(EngineLoop.RunUntil(() => manager.planetState == PlanetManager.PlanetState.Editing, 120));
                Assert.Equal(CyneRa.Legacy.EnuDesignType.Planet, CyneRa.Legacy.ShapeManager.Instance.GetDesign().designType);
                // Placed items are kept in order: the mission control first, then the new design
                // display.
                Assert.Equal(new[] { ItemType.MissionControl, ItemType.DesignDisplay }, manager.planetMaker.placedItems.Select(item => item.itemData.itemType));
                Assert.True(manager.cam.gameObject.activeInHierarchy);

                // A character and a design chosen in the design browser: the planet's design is saved with them.
                foreach (var line in new[] { "down 1", "up 1", "click " + root + "UIAddItem/CharacterButton", "down 1", "up 1", "click " + root + "UIAddItem/BuildButton",
                                             "click " + root + "UIAddItem/SubMenu/ChooseDesignButton", "click ReferenceManagerSplash/popupHighRoot/DesignBrowser(Clone)/scrollPanel/List/Design0" })
                {
                    // Each right click ("down 1"/"up 1") reopens the add-item popup before the
                    // next button. The last two lines choose the first design in the design
                    // browser.
                    Tests.LegacySocial.LegacyScenes.Line(line);
                    EngineLoop.Frames(30);
                }
                var saved = new CyneRa.Legacy.DesignInfo();
                // Serialising the current design and deserialising it into a fresh DesignInfo
                // shows what a save would hold. Both DesignDisplay items are present, in placement
                // order.
                Assert.True(saved.Deserialize(CyneRa.Legacy.ShapeManager.Instance.GetDesign().Serialize()));
                Assert.Equal(new[] { ItemType.MissionControl, ItemType.DesignDisplay, ItemType.Character, ItemType.DesignDisplay }, saved.gameData.items.Select(item => item.itemType));


                // A click on the character selects it: its panel lists its state, whose start actions' add button lists the
                // character's actions; the one pressed is added to the state. Its set-animation button lists the animations.
                var character = manager.planetMaker.placedItems.Single(item => item.itemData.itemType == ItemType.Character);
                // The click aims one unit along the character's local up axis from its position,
                // converted to screen space by the planet camera.
                var at = manager.cam.WorldToScreenPoint(character.itemObject.transform.position + character.itemObject.transform.up);
                foreach (var line in new[] { $"mouse {at.x:0} {at.y:0}", "down", "up" }) Tests.LegacySocial.LegacyScenes.Line(line);
                EngineLoop.Frames(30);
                Assert.Equal(PlanetManager.PlanetState.SelectedItem, manager.planetState);
                Tests.LegacySocial.LegacyScenes.Line("click " + root + "PlayPanel/States/StateButton(Clone)");
                Tests.LegacySocial.LegacyScenes.Line("click " + root + "PlayPanel/SelectedStatePanel/onStateStartActionGroup/AddButton");
                var actions = manager.playPanel.addActionParent.GetComponentsInChildren<PlayActionDisplay>();
                // The action list offered by the add button must include the play-animation
                // command.
                Assert.Contains(actions, a => a.commandType == CyneRa.Legacy.MiniGameKit.Script.CommandPlayAnimation);
                Tests.LegacySocial.LegacyScenes.Line("click " + root + "PlayPanel/addActionParent/" + actions.First(a => a.commandType == CyneRa.Legacy.MiniGameKit.Script.CommandPlayAnimation).name);
                EngineLoop.Frames(5);
                Assert.Equal("Play Animation", manager.playPanel.onStateStartActionGroup.actionParent.GetComponentInChildren<PlayActionDisplay>().titleText.text);
                // The chosen action is stored as an atom in the character's first state, matched
                // by the command's name.
                Assert.Contains(character.itemData.itemStates[0].itemAtoms, atom => atom.str == CyneRa.Legacy.MiniGameKit.Script.CommandPlayAnimation.name);
                // A second action is added after it: the state keeps both.
                Tests.LegacySocial.LegacyScenes.Line("click " + root + "PlayPanel/SelectedStatePanel/onStateStartActionGroup/AddButton");
                actions = manager.playPanel.addActionParent.GetComponentsInChildren<PlayActionDisplay>();
                var hide = actions.First(a => a.commandType == CyneRa.Legacy.MiniGameKit.Script.CommandHide);
                // The #n suffix is built from the 1-based sibling index, the same form as
                // Choice(Clone)#2 below.
                Tests.LegacySocial.LegacyScenes.Line("click " + root + "PlayPanel/addActionParent/" + hide.name + "#" + (hide.transform.GetSiblingIndex() + 1));
                // Both command atoms are kept in the order they were added. Atoms of other types
                // are filtered out.
                Assert.Equal(new[] { CyneRa.Legacy.MiniGameKit.Script.CommandPlayAnimation.name, CyneRa.Legacy.MiniGameKit.Script.CommandHide.name },
                    character.itemData.itemStates[0].itemAtoms.Where(atom => atom.type == DataModelGameKitDataType.CommandType).Select(atom => atom.str));
                Tests.LegacySocial.LegacyScenes.Line("click " + root + "PlayPanel/CharacterItemRoot/SetAnimationButton");
                // The choice labels list PlanetMaker.characterAnimations in the same order.
                Assert.Equal(CyneRa.Legacy.PlanetMaker.characterAnimations, manager.playPanel.choiceLayoutParent.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text));
                // The second sets Spinning, shown with its name; clear takes it off. Deleted, the character is gone from the planet.
                Tests.LegacySocial.LegacyScenes.Line("click " + root + "PlayPanel/choiceLayoutParent/Choice(Clone)#2");
                // The second choice is Spinning. It is stored for the item and shown on the
                // panel's label.
                Assert.Equal(("Spinning", "Spinning"), (manager.planetMaker.GetAnimationForItem(character.itemData), manager.playPanel.setAnimationText.text));
                Tests.LegacySocial.LegacyScenes.Line("click " + root + "PlayPanel/CharacterItemRoot/SetAnimation/ClearButton");
                // Clearing leaves an empty animation name and hides the set-animation display.
                Assert.Equal(("", false), (manager.planetMaker.GetAnimationForItem(character.itemData), manager.playPanel.setAnimationObject.activeSelf));
                Tests.LegacySocial.LegacyScenes.Line("click " + root + "SelectedItemButtons/DeleteButton");
                EngineLoop.Frames(5);
                Assert.DoesNotContain(manager.planetMaker.placedItems, item => item.itemData.itemType == ItemType.Character);
                // Unity's overloaded == reports a destroyed object as null, so this proves the
                // character's object was destroyed.
                Assert.True(character.itemObject == null);
                // The planet's design is saved without it.
                Assert.True(saved.Deserialize(CyneRa.Legacy.ShapeManager.Instance.GetDesign().Serialize()));
                // The same DesignInfo is reused for a fresh save, which no longer holds a
                // Character item.
                Assert.DoesNotContain(saved.gameData.items, item => item.itemType == ItemType.Character);
            }
            finally
            {
                // Stops the server started above and cleans up the scenes.
                Tests.LegacySocial.LegacyScenes.Stop(server);
                Tests.LegacySocial.LegacyScenes.Cleanup();
            }
        }

        /// <summary>
        /// Saved-planet edge cases: Reduced detail, an ocean name missing from the settings and a
        /// null population.
        /// </summary>
        [Fact]
        public void AReducedPlanetUsesTheLeastDetailAndAnUnknownSavedOceanLeavesNone()
        {
            EngineLoop.Reset();
            var settings = Settings();
            var planet = NewPlanet(settings);
            // "Lava" matches no OceanData in the settings, and null is passed for the population.
            planet.AddSavedPlanetToQueue(Planet.RenderDetail.Reduced, "Far", Vector3.zero, 7, Style.LowPoly, 0.2f, Vars(), settings.layerDatas[0],
                new MEPlanetOcean { oceanDataName = "Lava" }, null, new Material(Shader.Find("Hologram")), 5f, 4, 1, 0, "uid-2");
            planet.StartDataQueue();
            EngineLoop.RunUntil(() => planet.HasGenerated(), 10);

            // 6 × 3 × 3 = 54 vertices, against 486 for the planet generated in the first test.
            Assert.Equal(6 * 3 * 3, planet.GetComponentInChildren<MeshFilter>().sharedMesh.vertexCount);
            // An unknown saved ocean name leaves oceanData null instead of falling back to the
            // only ocean.
            Assert.Null(planet.oceanData);
            // With no population, the placement list is empty rather than null.
            Assert.Empty(planet.GetDataModelInPlacePopulations());
        }
    }
}
