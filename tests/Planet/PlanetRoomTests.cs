using System.Collections.Generic;
using System.Linq;
using Custom.PriorityEventService;
using CyneRa.FishNetModule.Common;
using CyneRa.PlanetCollabScene;
using CyneRa.PlanetCollabScene.PlanetPlayerCommunication;
using CyneRa.PlanetCollabScene.PlanetPlayerControlSystem;
using Tests.FishNet;
using UnityEngine;
using Xunit;

namespace Tests.Planet
{
    /// <summary>The planet in play with another client of the FishNet module in the planet's room (as another planet player).</summary>
    public class PlanetRoomTests
    {
        static PlanetSceneFixture EnterPlayWithAnother(out Client other)
        {
            FishNetWorld world = null;
            var scene = PlanetSceneFixture.Load(() => world = FishNetWorld.Start());
            scene.WriteEnvironmentConfig(PlanetEnvironmentTests.Key, PlanetEnvironmentTests.Config("1.0.0"));
            PlanetCollabEventService.TriggerEvent("PlanetCollab_OnInit", new CustomEventData("CustomData"));
            scene.ContinueTutorial();
            Assert.Equal("PlanetGameState_Play", scene.GameState);
            other = world.AddClient("Other");
            FishNetWorld.JoinRoom(other, PlanetSceneFixture.PlanetCode, 30);
            return scene;
        }

        // J71: another player's avatar appears where its network object spawns, as a puppet (no controls of its own),
        // is listed among the room's player objects, and leaves when its object is despawned.
        [Fact]
        public void AnotherPlayersAvatarAppearsOnItsNetworkObjectAndLeavesWithIt()
        {
            using var server = PlanetSceneFixture.PlanetServer();
            var scene = EnterPlayWithAnother(out var other);

            other.Fsm.SpawnObject(new FN_ClientNetworkObjectData { uniqueId = "u-other", objectId = PlanetPlayerSpawnManager.LocalPlayerObjectId, position = new Vector3(4f, 1f, 5f),
                                                                 rotation = Quaternion.identity, scale = Vector3.one, syncTransform = true, syncAnimator = true });
            Assert.True(EngineLoop.RunUntil(() => scene.Saw("PlanetCollab_OnOtherPlayerSpawned"), 300));
            EngineLoop.Frames(2);

            var networkObject = (GameObject)scene.Events.Single(e => e.Name == "PlanetCollab_OnOtherPlayerSpawned").Data;
            var avatar = networkObject.GetComponentInChildren<PlanetRemotePlayer>();
            Assert.NotNull(avatar);
            Assert.Null(avatar.GetComponent<PlanetPlayerController>());
            Assert.Null(avatar.GetComponent<Rigidbody>());
            Assert.True(Vector3.Distance(new Vector3(4f, 1f, 5f), avatar.transform.position) < 0.01f);
            Assert.True(scene.Board.TryGetData("PlanetCollab_GameRoom_ActivePlayerObjects", out var players));
            Assert.Same(networkObject, ((Dictionary<int, FN_ClientNetworkObject>)players)[other.Id].gameObject);

            other.Fsm.DespawnObject("u-other");
            Assert.True(EngineLoop.RunUntil(() => avatar == null, 300));
        }

        // J72: a ping of the local player goes to the other players as a planet call; another player's ping shows the
        // ping effect where it points and plays its sound.
        [Fact]
        public void APingGoesToTheOthersAndAnothersPingShowsWhereItPoints()
        {
            using var server = PlanetSceneFixture.PlanetServer();
            var scene = EnterPlayWithAnother(out var other);

            // As the context wheel's ping action sends it.
            scene.External.NotifyEvent("PlanetCollab_SendPlayerPing", (new Vector3(1f, 2f, 3f), Quaternion.identity));
            Assert.True(EngineLoop.RunUntil(() => other.Calls().Any(), 300));
            var (content, target, _) = other.Calls().Single();
            Assert.Equal(RPCTargetType.All_ExcludeSender, target);
            var payload = PlanetRPC_ContentPayload.ParseValue(content);
            Assert.Equal("PlanetCollab_RPC_OnOtherPlayerPinging", payload.targetMethod);

            // The other player pings back at another spot, as its planet would.
            payload.serializedParameters = payload.serializedParameters.Replace("\"x\":1.0", "\"x\":7.0");
            other.Fsm.SendCustomCalls(payload.ToSerializedValue(), RPCTargetType.All_ExcludeSender, null);
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<PingEffect>().Length > 0, 300));
            var ping = Object.FindObjectsOfType<PingEffect>().Single();
            Assert.Equal(new Vector3(7f, 2f, 3f), ping.transform.position);
            Assert.Same(ping.transform, scene.Events.Last(e => e.Name == "PlanetCollab_AudioEvent_Ping").Data);
            // The burst plays, and the effect then clears itself.
            Assert.True(EngineLoop.RunUntil(() => ping == null, 900));
        }
    }
}
