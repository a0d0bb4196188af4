using System;
using System.Collections.Generic;
using System.Linq;
using Custom.PriorityEventService;
using CyneRa.Common;
using CyneRa.Legacy;
using CyneRa.PlanetCollabScene;
using CyneRa.PlanetCollabScene.PlanetPlayerControlSystem;
using CyneRa.Utilities;
using DataModel;
using UnityEngine;
using Xunit;

namespace Tests.Planet
{
    public class PlanetOutfitTests
    {
        static DataModelMesh PartMesh(string uid, MeshType type, string designUid = null)
        {
            return new DataModelMesh { uniqueID = uid, meshName = uid, meshType = type, designUid = designUid, isBaseDataLoaded = true, vertices = new Vector3[0], triangles = new int[0] };
        }

        // J71/J73: the signed-in user's outfit (their hero design) loads onto their planet avatar as the planet starts:
        // the player's outfit loader takes the outfit id from the room's player list, previews the hero design, puts a
        // design display machine on each part bone, builds the hat (a user design) through it into the outfit LOD on the
        // head bone, puts the hair (a stock part, from its asset bundle) on the hair bone, skips the base part as the planet
        // asks and a part whose mesh the server no longer has, and reports the outfit created.
        [Fact]
        public void TheLocalPlayersOutfitLoadsItsHatDesignOntoTheAvatarsHeadAsThePlanetStarts()
        {
            var hero = new DesignInfo { globalUID = "H-1", title = "Me", designType = EnuDesignType.Hero };
            hero.heroData = new DataModelHero { parts = new List<DataHeroPartSetup> { new DataHeroPartSetup { meshUID = "m-hat" }, new DataHeroPartSetup { meshUID = "m-base" }, new DataHeroPartSetup { meshUID = "m-base2" }, new DataHeroPartSetup { meshUID = "m-hair" }, new DataHeroPartSetup { meshUID = "m-gone" } } };
            using var server = PlanetSceneFixture.PlanetServer();
            PlanetSceneFixture.BootToHome(() => Tests.FishNet.FishNetWorld.Start());
            PlanetSceneFixture.Environment();
            PlanetSceneFixture.SignIn();
            // ada's hero design is kept on the server (as saving it puts it there); the hat is her "Red rocket" (D-2, a cube).
            lock (server.Store)
                server.Store.designs.Add(new AppServer.Design { uid = "H-1", title = "Me", owner = 501, type = (int)EnuDesignType.Hero, created = "2024-03-01 10:00:00",
                                                                modified = "2024-03-01 10:00:00", data = Convert.ToBase64String(hero.HeroDataToByteArray()) });
            Tests.LegacyEditor.EditorScenes.Cube();
            // The user's own hero design (with its parts, as the login's hero load leaves it) and the part meshes, as the account and the shape packs give them.
            DesignManager.Instance.ownedDesigns.Add("H-1", hero);
            MeshManager.Instance.AddMeshData(PartMesh("m-hat", MeshType.HeroHead, "D-2"));
            MeshManager.Instance.AddMeshData(PartMesh("m-base", MeshType.Base));
            MeshManager.Instance.AddMeshData(PartMesh("m-base2", MeshType.Base));
            MeshManager.Instance.AddMeshData(PartMesh("m-hair", MeshType.HeroHair));

            ME_EventService.TriggerEvent("ME_OnInitializingSubModule", new CustomEventData(new SubModuleConfigs("PlanetCollabModuleLoader", null)));
            Assert.True(EngineLoop.RunUntil(() => PlanetSceneFixture.Loaded(Player.PlanetCollabScene.Name), 300, 0.1f), PlanetSceneFixture.Errors());
            // The asset bundle loader answers a stock part's load with the part's prefab (here a plain object).
            var bundles = (EventNotifier)Player.SceneBuilder.Get(Player.PlanetCollabScene.Last.Prefabs.Find("OutfitStateTemplates/OutfitLoaderState_Load")
                                                                  .GetComponent<CyneRa.Common.OutfitLoader.OutfitLoaderState_Load>(), "_assetBundleLoaderEventNotifier");
            bundles.OnEventNotified += (name, data) =>
            {
                if (name == "InstantiateGameObjectAsync" && data is ValueTuple<string, string, string, string, MeshType, int, GameObject> r)
                    bundles.NotifyEvent("InstantiateGameObjectAsyncFinish", (r.Item1, r.Item4, r.Item5, r.Item6, "", new GameObject(r.Item3)));
            };
            var board = Player.PlanetCollabScene.Last.Board;
            PlanetPlayerController player = null;
            Assert.True(EngineLoop.RunUntil(() => board.TryGetData("PlanetCollab_LocalPlayerController", out var c) && (player = c as PlanetPlayerController) != null, 600, 0.1f), PlanetSceneFixture.Errors());
            var loader = player.GetComponentInChildren<PlanetCollabOutfitLoaderFSM>(true);
            Assert.True(EngineLoop.RunUntil(() => loader.LastLoadedOutfitID != "", 600, 0.1f), PlanetSceneFixture.Errors());

            Assert.Equal("H-1", loader.LastLoadedOutfitID);
            Assert.False(loader.gameObject.activeSelf);
            Assert.Contains(server.Calls("PreviewDesign"), r => r["DesignUID"] == "H-1");
            Assert.Contains(server.Calls("PreviewDesign"), r => r["DesignUID"] == "D-2");
            // The hat's LOD object took the display machine's place on the head bone; the unused bones were cleared.
            var head = player.transform.Find("Model/Head");
            Assert.Equal(new[] { "LOD_D-2" }, head.Cast<Transform>().Select(t => t.name));
            Assert.NotNull(head.GetComponentInChildren<DesignDisplayLOD_Runtime>());
            Assert.Empty(player.transform.Find("Model/Back").Cast<Transform>());
            Assert.NotNull(player.transform.Find("Model/Hair/m-hair"));
            Assert.Empty(player.GetComponentsInChildren<DesignDisplayFSM>(true));
        }

        // J71: on a planet without custom outfits (nor random ones), a part that is a user's design (the hat) is swapped for a
        // stock part of its slot; with none to draw, the slot stays empty and the outfit is still reported created.
        [Fact]
        public void OnAPlanetWithoutCustomOutfitsADesignPartWithNoStockPartToDrawIsLeftOffAndTheOutfitLoads()
        {
            var hero = new DesignInfo { globalUID = "H-1", title = "Me", designType = EnuDesignType.Hero };
            hero.heroData = new DataModelHero { parts = new List<DataHeroPartSetup> { new DataHeroPartSetup { meshUID = "m-hat" } } };
            using var server = PlanetSceneFixture.PlanetServer();
            PlanetSceneFixture.Planet(server).settings["PlayerOutfit_EnableCustomOutfit"] = "0";
            PlanetSceneFixture.Planet(server).settings["PlayerOutfit_AllowRandomizeOutfit"] = "0";
            PlanetSceneFixture.BootToHome(() => Tests.FishNet.FishNetWorld.Start());
            PlanetSceneFixture.Environment();
            PlanetSceneFixture.SignIn();
            lock (server.Store)
                server.Store.designs.Add(new AppServer.Design { uid = "H-1", title = "Me", owner = 501, type = (int)EnuDesignType.Hero, created = "2024-03-01 10:00:00",
                                                                modified = "2024-03-01 10:00:00", data = Convert.ToBase64String(hero.HeroDataToByteArray()) });
            DesignManager.Instance.ownedDesigns.Add("H-1", hero);
            MeshManager.Instance.AddMeshData(PartMesh("m-hat", MeshType.HeroHead, "D-2"));

            ME_EventService.TriggerEvent("ME_OnInitializingSubModule", new CustomEventData(new SubModuleConfigs("PlanetCollabModuleLoader", null)));
            Assert.True(EngineLoop.RunUntil(() => PlanetSceneFixture.Loaded(Player.PlanetCollabScene.Name), 300, 0.1f), PlanetSceneFixture.Errors());
            var board = Player.PlanetCollabScene.Last.Board;
            PlanetPlayerController player = null;
            Assert.True(EngineLoop.RunUntil(() => board.TryGetData("PlanetCollab_LocalPlayerController", out var c) && (player = c as PlanetPlayerController) != null, 600, 0.1f), PlanetSceneFixture.Errors());
            var loader = player.GetComponentInChildren<PlanetCollabOutfitLoaderFSM>(true);
            Assert.True(EngineLoop.RunUntil(() => loader.LastLoadedOutfitID != "", 600, 0.1f), PlanetSceneFixture.Errors());

            Assert.Equal("H-1", loader.LastLoadedOutfitID);
            Assert.DoesNotContain(server.Calls("PreviewDesign"), r => r["DesignUID"] == "D-2");
            Assert.Empty(player.transform.Find("Model/Head").Cast<Transform>());
        }

        // J71: a hero design with no parts, on a planet that does not randomise outfits, loads as the plain body in the
        // design's skin colour, and the outfit is reported created.
        [Fact]
        public void AHeroWithNoPartsLoadsThePlainBodyInItsSkinColourWhenThePlanetDoesNotRandomise()
        {
            var skin = new Color32(200, 150, 100, 255);
            var hero = new DesignInfo { globalUID = "H-1", title = "Me", designType = EnuDesignType.Hero };
            hero.heroData = new DataModelHero { parts = new List<DataHeroPartSetup>(), skinColor = DataModelShape.Color32ToSerializableColor(skin) };
            using var server = PlanetSceneFixture.PlanetServer();
            PlanetSceneFixture.Planet(server).settings["PlayerOutfit_AllowRandomizeOutfit"] = "0";
            PlanetSceneFixture.BootToHome(() => Tests.FishNet.FishNetWorld.Start());
            PlanetSceneFixture.Environment();
            PlanetSceneFixture.SignIn();
            lock (server.Store)
                server.Store.designs.Add(new AppServer.Design { uid = "H-1", title = "Me", owner = 501, type = (int)EnuDesignType.Hero, created = "2024-03-01 10:00:00",
                                                                modified = "2024-03-01 10:00:00", data = Convert.ToBase64String(hero.HeroDataToByteArray()) });
            DesignManager.Instance.ownedDesigns.Add("H-1", hero);

            ME_EventService.TriggerEvent("ME_OnInitializingSubModule", new CustomEventData(new SubModuleConfigs("PlanetCollabModuleLoader", null)));
            Assert.True(EngineLoop.RunUntil(() => PlanetSceneFixture.Loaded(Player.PlanetCollabScene.Name), 300, 0.1f), PlanetSceneFixture.Errors());
            var board = Player.PlanetCollabScene.Last.Board;
            PlanetPlayerController player = null;
            Assert.True(EngineLoop.RunUntil(() => board.TryGetData("PlanetCollab_LocalPlayerController", out var c) && (player = c as PlanetPlayerController) != null, 600, 0.1f), PlanetSceneFixture.Errors());
            var loader = player.GetComponentInChildren<PlanetCollabOutfitLoaderFSM>(true);
            Assert.True(EngineLoop.RunUntil(() => loader.LastLoadedOutfitID != "", 600, 0.1f), PlanetSceneFixture.Errors());

            Assert.Equal("H-1", loader.LastLoadedOutfitID);
            var body = player.transform.Find("Model/Base").GetComponent<SkinnedMeshRenderer>();
            Assert.Equal(((Color)skin).ToString(), body.sharedMaterial.color.ToString());
        }
    }
}
