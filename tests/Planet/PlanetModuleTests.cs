using System.Collections.Generic;
using System.Linq;
using Custom.PriorityEventService;
using CyneRa.Common;
using CyneRa.Legacy;
using CyneRa.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Planet
{
    public class PlanetModuleTests
    {
        [Fact]
        public void TheModuleLoaderOpensThePlanetAndThePlanetsExitDisposesTheModuleAndGivesTheHomeWorldBack()
        {
            PlanetSceneFixture.BootToHome();
            string initialized = null, disposed = null;
            UnityAction<CustomEventData> onInitialized = data => initialized = data?.CustomStringData;
            UnityAction<CustomEventData> onDisposed = data => disposed = data?.CustomStringData;
            ME_EventService.AddListener("ME_OnSubModuleInitialized", onInitialized);
            ME_EventService.AddListener("ME_OnSubModuleDisposed", onDisposed);
            try
            {
                bool shapesShown = ShapeManager.Instance.gameObject.activeSelf;
                // As the home world's planet entry opens it.
                ME_EventService.TriggerEvent("ME_OnInitializingSubModule", new CustomEventData(new SubModuleConfigs("PlanetCollabModuleLoader", null)));
                Assert.True(EngineLoop.RunUntil(() => initialized != null, 900), PlanetSceneFixture.Errors());
                Assert.Equal("PlanetCollabModuleLoader", initialized);
                Assert.True(PlanetSceneFixture.Loaded(Player.PlanetCollabScene.Name));
                Assert.False(ShapeManager.Instance.gameObject.activeSelf);
                Assert.Equal("PlanetGameState_Init", ((Custom.Tool.CustomStateQueueGeneric)Player.PlanetCollabScene.Last.GameFsm).CurrentState?.GetStateName);

                // No planet server answers here: the planet's start fails, and its exit state disposes the module.
                Assert.True(EngineLoop.RunUntil(() => disposed != null, 1800), PlanetSceneFixture.Errors());
                Assert.Equal("PlanetCollabModuleLoader", disposed);
                Assert.False(PlanetSceneFixture.Loaded(Player.PlanetCollabScene.Name));
                Assert.Equal(shapesShown, ShapeManager.Instance.gameObject.activeSelf);
            }
            finally
            {
                ME_EventService.RemoveListener("ME_OnSubModuleInitialized", onInitialized);
                ME_EventService.RemoveListener("ME_OnSubModuleDisposed", onDisposed);
            }
        }

        // Offline (nothing answers) a new local user signs in and the home world shows, but no portal to the planet: the
        // planet's loader shows it to admins and teachers only, which only the server's login makes a user.
        [Fact]
        public void OfflineTheHomeWorldShowsNoPortalToThePlanet()
        {
            LocalServer.Address = null;
            Tests.LegacyEditor.EditorScenes.SignIn();
            Assert.False(SocialManager.Instance.m_bIsConnectedToInternet);
            Assert.True(IsoWorld.Instance.isoWorldRoot.activeInHierarchy);
            Assert.Empty(Object.FindObjectsOfType<CyneRa.Maker3DStartScene.HomeWorldToPlanetPortalTrigger>());
        }
    }
}
