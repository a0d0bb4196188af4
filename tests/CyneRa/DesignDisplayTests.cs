using System;
using System.Linq;
using CyneRa.Common;
using CyneRa.Legacy;
using UnityEngine;
using Xunit;

namespace Tests.CyneRaScenes
{
    /// <summary>
    /// J73: the design display machine as the outfit loader's parts hold it (Player.DesignDisplayMachine), in the app
    /// booted as the Player boots it, signed in, with the app server stand-in answering the design preview.
    /// </summary>
    public class DesignDisplayTests : IDisposable
    {
        readonly AppServer.Server _server = Tests.LegacySocial.LegacyScenes.Serve();

        public void Dispose() { Tests.LegacySocial.LegacyScenes.Stop(_server); }

        /// <summary>The app booted and signed in (user 42, online) and a copy of the machine at a place in the world.</summary>
        static DesignDisplayFSM Boot()
        {
            Tests.Planet.PlanetSceneFixture.BootToHome();
            var social = SocialManager.Instance;
            social.m_bIsLoggedIn = true;
            social.m_bIsConnectedToInternet = true;
            social.offlineFromLogin = false;
            social.m_nUserID = 42;
            social.m_sUsername = "maker42";
            MakerAssets.Instance.SetPaths(false);
            // The design's shape kind is in the shape store, as a shape pack gives it.
            Tests.LegacyEditor.EditorScenes.Cube();

            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var machine = UnityEngine.Object.Instantiate(Player.DesignDisplayMachine.Template(prefabs.transform));
            machine.transform.position = new Vector3(5f, 0f, 2f);
            EngineLoop.Frame();
            return machine.GetComponent<DesignDisplayFSM>();
        }

        [Fact]
        public void ADesignIsFetchedBuiltFromItsShapesCombinedIntoOneLODObjectAndDisposed()
        {
            // The stand-in's design D-1, "Tower": one cube.
            var fsm = Boot();
            GameObject lod = null;
            bool sequenceDone = false, disposed = false, failed = false;
            fsm.OnStandaloneLODCreated += (caller, created) => lod = created;
            fsm.OnDisposed += caller => disposed = true;
            fsm.OnThrowError += caller => failed = true;

            fsm.LoadDesign("request-1", "D-1", new DesignDisplayFSMSettings { standaloneLOD = true, enableCollision = true, onSequenceCompleteAction = () => sequenceDone = true });
            Assert.True(EngineLoop.RunUntil(() => sequenceDone || failed, 600), Tests.Planet.PlanetSceneFixture.Errors());
            Assert.False(failed);
            Assert.Equal("D-1", _server.Calls("PreviewDesign").Single().Form["DesignUID"]);

            // The shapes were built under the design root from the fetched data, then replaced by one combined mesh,
            // which the LOD state gave an object of its own where the machine stands, with a collider.
            var design = (DesignInfo)fsm.GetDataFromBlackboard(DesignDisplayFSMConstants.DesignDisplayFSM_DesignInfo);
            Assert.Equal("Tower", design.title);
            var designRoot = (Transform)fsm.GetDataFromBlackboard(DesignDisplayFSMConstants.DesignDisplayFSM_DesignRoot);
            Assert.False(designRoot.gameObject.activeSelf);
            Assert.Single(designRoot.GetComponentsInChildren<ViewShape>(true));
            Assert.NotNull(lod);
            var filter = lod.GetComponentInChildren<MeshFilter>();
            Assert.Equal(12, filter.sharedMesh.triangles.Length / 3);
            Assert.Equal(new Vector3(2f, 2f, 2f), filter.sharedMesh.bounds.size);
            Assert.NotNull(lod.GetComponentInChildren<MeshCollider>());
            Assert.True(Vector3.Distance(new Vector3(5f, 0f, 2f), lod.transform.position) < 0.01f);
            Assert.Equal(DesignDisplayState_Idle.StateName, fsm.CurrentState.GetStateName);

            // Unloading disposes the built shapes and the combined mesh and returns to idle.
            var combined = (Transform)fsm.GetDataFromBlackboard(DesignDisplayFSMConstants.DesignDisplayFSM_CombinerRoot);
            fsm.UnloadDesign();
            EngineLoop.Frames(2);
            Assert.True(disposed);
            Assert.Empty(designRoot.GetComponentsInChildren<ViewShape>(true));
            Assert.True(combined == null);
            Assert.Equal("Tower", design.title);
            Assert.Single(design.shapeList);
            Assert.Equal(DesignDisplayState_Idle.StateName, fsm.CurrentState.GetStateName);
        }

        [Fact]
        public void AMakersShapeTheDeviceLacksIsFetchedFromTheServerWhenItsDesignOpens()
        {
            // "Tower" made of alan's uploaded shape (a cube, on the server only) in place of the shipped cube.
            var fsm = Boot();
            const string uid = "a7c1e2d3-4b5a-4c6d-8e7f-90a1b2c3d4e5";
            var cube = Tests.LegacyEditor.EditorScenes.Cube(uid);
            cube.meshType = DataModel.MeshType.User;
            cube.attachmentPoints = cube.attachmentRotations = new Vector3[0];
            _server.Store.meshes.Add(new AppServer.StoredMesh { uid = uid, name = "Block", owner = 502, type = (int)cube.meshType, isPublic = true, data = Convert.ToBase64String(cube.DoSerializeBase()), modified = "2024-03-01 10:00:00" });
            MeshManager.Instance.RemoveMesh(uid);
            var tower = _server.Store.Design("D-1");
            tower.shared = true;
            tower.data = Convert.ToBase64String(System.Text.Encoding.Latin1.GetBytes(System.Text.Encoding.Latin1.GetString(Convert.FromBase64String(tower.data)).Replace(Tests.LegacyEditor.EditorScenes.ShippedCube, uid)));

            // Previewed by the machine (a planet's design, an outfit's part): the shape the device lacks is fetched, then built.
            bool done = false;
            HandleSocialEvents.Instance.isLoggedIn = true;
            fsm.LoadDesign("request-1", "D-1", new DesignDisplayFSMSettings { standaloneLOD = true, onSequenceCompleteAction = () => done = true });
            Assert.True(EngineLoop.RunUntil(() => done, 600), Tests.Planet.PlanetSceneFixture.Errors());
            Assert.Equal(uid, _server.Calls("GetMissingMeshes").Single().Form["MeshIDs"]);
            Assert.Equal(12, MeshManager.Instance.GetMeshData(uid).triangles.Length / 3);
            MeshManager.Instance.RemoveMesh(uid);

            // Opened in the editor from the gallery: the shape the device lacks comes with the design, its data from the server.
            var featured = new DesignInfo { globalUID = "D-1", designType = EnuDesignType.Shaper, authorID = 502, isDataLoaded = false };
            DesignManager.Instance.featuredDesigns.Add(featured);
            DesignManager.Instance.selectedDesign = featured;
            DesignManager.Instance.StartGoToEditor("Edit", new GameObject("Button (Edit)"));
            Assert.True(EngineLoop.RunUntil(() => MeshManager.Instance.GetMeshData(uid)?.isBaseDataLoaded == true, 600), Tests.Planet.PlanetSceneFixture.Errors());
            Assert.Equal(uid, _server.Calls("GetMissingMeshes").Last().Form["MeshIDs"]);
            var fetched = MeshManager.Instance.GetMeshData(uid);
            Assert.Equal("Block", fetched.meshName);
            Assert.Equal(502, fetched.ownerID);
            Assert.Equal(12, fetched.triangles.Length / 3);
            Assert.True(string.IsNullOrEmpty(Tests.Planet.PlanetSceneFixture.Errors()), Tests.Planet.PlanetSceneFixture.Errors());
        }

        [Fact]
        public void ARefusedPreviewAMissingDesignIdOrNoServerEndsTheRunInError()
        {
            var fsm = Boot();
            int errors = 0;
            GameObject lod = null;
            fsm.OnThrowError += caller => errors++;
            fsm.OnStandaloneLODCreated += (caller, created) => lod = created;

            fsm.LoadDesign("request-1", "", new DesignDisplayFSMSettings());
            Assert.Equal(1, errors);
            Assert.Empty(_server.Calls("PreviewDesign"));

            // A design the server does not hold: it refuses the preview.
            fsm.LoadDesign("request-2", "D-404", new DesignDisplayFSMSettings { standaloneLOD = true });
            Assert.True(EngineLoop.RunUntil(() => errors == 2, 600));
            Assert.Single(_server.Calls("PreviewDesign"));
            Assert.Null(lod);
            Assert.Equal(DesignDisplayState_Idle.StateName, fsm.CurrentState.GetStateName);

            // Nothing answers any more: the refused connection ends the run in error too.
            _server.Dispose();
            fsm.LoadDesign("request-3", "D-2", new DesignDisplayFSMSettings { standaloneLOD = true });
            Assert.True(EngineLoop.RunUntil(() => errors == 3, 600));
            Assert.Null(lod);
            Assert.Equal(DesignDisplayState_Idle.StateName, fsm.CurrentState.GetStateName);
        }
    }
}
