/*
 * Checks that a local-player spawn request on the planet scene gives a player object, online
 * through a FishNet lobby and room, or offline with no network object. Each test drives the scene
 * by notifying events on its external notifier. It then steps the engine loop until the fixture's
 * recorded events or blackboard show the expected state, and inspects the spawned GameObject.
 * SpawnedPlayer reads that object back from the recorded spawn events.
 */
using System.Linq;
using CyneRa.FishNetModule.Client;
using CyneRa.FishNetModule.Common;
using CyneRa.PlanetCollabScene;
using CyneRa.PlanetCollabScene.PlanetPlayerControlSystem;
using Tests.FishNet;
using UnityEngine;
using Xunit;

namespace Tests.Planet
{
    public class PlanetPlayerTests
    {
        /// <summary>
        /// Takes the newest spawn event, so a later spawn would replace an earlier one; null while
        /// none is recorded or if its data is not a GameObject.
        /// </summary>
        static GameObject SpawnedPlayer(PlanetSceneFixture scene) =>
            scene.Events.Where(e => e.Name == "PlanetCollab_OnLocalPlayerSpawned").Select(e => e.Data as GameObject).LastOrDefault();

        [Fact]
        public void TheLocalPlayerSpawnsOnItsNetworkObjectThroughTheFishNetLobbyAndRoom()
        {
            FishNetWorld world = null;
            // The fixture runs this setup after resetting the engine and keeps its root objects
            // across scene loads, so the FishNet servers outlive the planet scene's load.
            var scene = PlanetSceneFixture.Load(() => world = FishNetWorld.Start());

            scene.External.NotifyEvent("PlanetCollab_TryConnectToFishNetLobby", new ServerInfo { serverName = "LobbyServer", serverAddress = "127.0.0.1", serverPort = FishNetWorld.LobbyPort, addressType = global::FishNet.Transporting.IPAddressType.IPv4 });
            Assert.True(EngineLoop.RunUntil(() => scene.Saw("FN_ClientEvent_OnConnectionStateChanged") && scene.Events.Any(e => e.Data is ConnectionStatusType s && s == ConnectionStatusType.ConnectedLobby), 300));
            EngineLoop.RunFor(1f);
            scene.External.NotifyEvent("PlanetCollab_TryCreateOrJoinGameRoom", new CreateOrJoinRoomRequest { roomName = "PLANET1", playerLimit = 30, visibility = true });
            Assert.True(EngineLoop.RunUntil(() => scene.Events.Any(e => e.Data is ConnectionStatusType s && s == ConnectionStatusType.ConnectedRoom), 600));
            // The room join must have stored the local client id before the online spawn is asked
            // for.
            Assert.True(scene.Board.TryGetData("PlanetCollab_LocalFishNetClientId", out _));

            // This position is checked against the player's transform below.
            scene.External.NotifyEvent("PlanetCollab_TrySpawnLocalPlayer", new PlanetCollabPlayerSpawnRequest { isOffline = false, position = new Vector3(2f, 1f, 3f) });
            Assert.True(EngineLoop.RunUntil(() => SpawnedPlayer(scene) != null, 600));

            var player = SpawnedPlayer(scene);
            Assert.True(scene.Board.TryGetData("PlanetCollab_LocalPlayerController", out var controller));
            // The board entry must be the very controller on the spawned object, not just any
            // controller.
            Assert.Same(player.GetComponent<PlanetPlayerController>(), controller);
            var networkObject = ((PlanetPlayerController)controller).LocalClientNetworkObject;
            Assert.NotNull(networkObject);
            Assert.Equal(new Vector3(2f, 1f, 3f), player.transform.position);
            // The local player carries no remote-player component; that component belongs to other
            // players' avatars.
            Assert.Null(player.GetComponent<PlanetRemotePlayer>());
        }

        [Fact]
        public void AnOfflineSpawnRequestGivesALocalPlayerWithNoNetworkObject()
        {
            var scene = PlanetSceneFixture.Load();
            scene.External.NotifyEvent("PlanetCollab_TrySpawnLocalPlayer", new PlanetCollabPlayerSpawnRequest { isOffline = true });
            // An offline spawn finishes within two frames, with no network round trip to wait for.
            EngineLoop.Frames(2);

            var player = SpawnedPlayer(scene);
            Assert.NotNull(player);
            Assert.Null(player.GetComponent<PlanetPlayerController>().LocalClientNetworkObject);
            // No FishNet object spawn was asked for.
            Assert.False(scene.Saw("PlanetCollab_TrySpawnFishNetObject"));

            // The in-scene UI handler puts the player's name plate over its head.
            EngineLoop.Frames(2);
            var plate = player.GetComponentInChildren<CyneRa.PlanetCollabScene.UI.PlanetCollab_InScenePlayerNameUI>();
            Assert.NotNull(plate);
            // The plate sits 2.2 above the player's origin in the player's local space.
            Assert.Equal(new Vector3(0f, 2.2f, 0f), plate.transform.localPosition);
        }
    }
}
