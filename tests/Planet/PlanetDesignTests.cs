using System;
using System.Collections.Generic;
using System.Linq;
using Custom.PriorityEventService;
using CyneRa.Common;
using CyneRa.Legacy;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using CyneRa.Utilities;
using UnityEngine;
using Xunit;

namespace Tests.Planet
{
    public class PlanetDesignTests
    {
        /// <summary>The gateway's PreviewDesign answer for a design: its shapes (base64) and details, as the server lists them.</summary>
        static string PreviewReply(DesignInfo design)
        {
            var data = Convert.ToBase64String(design.ShapesToByteArray());
            return "{\"result\":1,\"Data\":\"" + data + "\",\"DesignUID\":\"" + design.globalUID + "\",\"Type\":\"1\",\"OtherData\":\"\",\"ParentUID\":\"\"," +
                   "\"DisplayName\":\"" + design.title + "\",\"language_code\":\"en\",\"PictureUrl\":\"\",\"ThumbnailUrl\":\"\",\"bg_color\":\"70C1BE\"," +
                   "\"OwnerUID\":\"42\",\"OwnerName\":\"maker42\",\"OwnerPictureUrl\":\"\",\"Likes\":\"0\",\"ViewCount\":\"0\",\"Comments\":\"0\",\"Description\":\"\"," +
                   "\"CreationDate\":\"2024-03-01 10:00:00\",\"ModificationDate\":\"2024-03-02 10:00:00\",\"IsCustomisable\":\"t\",\"IsShared\":\"t\"}";
        }

        // J70: the planet's list gives a design; its object loads it through the design display machine (preload by the
        // gateway's PreviewDesign, the shapes built on the canvas, mesh combine, standalone LOD) and displays it.
        [Fact]
        public void APlanetDesignLoadsThroughItsDisplayMachineAndStandsDisplayedWhereThePlanetPutsIt()
        {
            DesignInfo design = null;
            using var server = PlanetSceneFixture.PlanetServer("[{\"planet_design_uid\":\"pd-1\",\"id\":\"1\",\"design_uid\":\"D-1\",\"user_id\":\"42\"," +
                                                               "\"created_at\":\"2024-03-01 10:00:00\",\"updated_at\":\"2024-03-02 10:00:00\",\"transform\":\"3,10,4_0,0,0,1_1,1,1\"}]");
            server.Gateway = form => form["method"] == "PreviewDesign" ? PreviewReply(design) : "{\"result\":1}";
            PlanetSceneFixture.BootToHome(() => Tests.FishNet.FishNetWorld.Start());
            PlanetSceneFixture.Environment();
            PlanetSceneFixture.SignIn();
            // A design its owner placed on the planet: one cube.
            design = new DesignInfo { globalUID = "D-1", title = "Tower", designType = EnuDesignType.Shaper };
            design.shapeList.Add(DataModelShape.CreateShape("cube", "", Vector3.zero, Vector3.one));
            // Its mesh is in the shape store, as a shape pack gives it.
            Tests.LegacyEditor.EditorScenes.Cube();

            ME_EventService.TriggerEvent("ME_OnInitializingSubModule", new CustomEventData(new SubModuleConfigs("PlanetCollabModuleLoader", null)));
            // (Frames of a tenth of a second: the planet's start waits on its views' fades and its servers, not on frame counts.)
            Assert.True(EngineLoop.RunUntil(() => PlanetSceneFixture.Loaded(Player.PlanetCollabScene.Name), 300, 0.1f), PlanetSceneFixture.Errors());
            // The design object the planet's list spawns reports on the planet's notifier once it is displayed.
            string displayed = null;
            Player.PlanetCollabScene.Last.External.OnEventNotified += (name, data) => { if (name == "Event_OnPlanetObjectDisplayed") displayed = data as string; };
            Assert.True(EngineLoop.RunUntil(() => displayed != null, 300, 0.1f), PlanetSceneFixture.Errors());
            Assert.Equal("pd-1", displayed);
            var placed = UnityEngine.Object.FindObjectsOfType<PlanetDesignObject>().Single();
            Assert.IsType<PlanetDesignObject_Display>(placed.CurrentState);

            // The design stands where the planet's list puts it, built from its shapes, with a collider a tap can hit.
            Assert.Equal("D-1", placed.DesignInfo.globalUID);
            var runtime = placed.GetComponentInChildren<DesignDisplayLOD_Runtime>();
            Assert.NotNull(runtime);
            var filter = runtime.GetComponentInChildren<MeshFilter>();
            Assert.True(filter.sharedMesh != null && filter.sharedMesh.vertexCount >= 8);
            Assert.NotNull(runtime.GetComponentInChildren<Collider>());
            Assert.True(Vector3.Distance(new Vector3(3f, 10f, 4f), runtime.transform.position) < 1f, runtime.transform.position.ToString());
            Assert.Contains("method=PreviewDesign", server.Requests);
        }
    }
}
