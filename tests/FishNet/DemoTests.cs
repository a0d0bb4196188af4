using System.Linq;
using CyneRa.FishNetModule.Client;
using CyneRa.FishNetModule.Client.Demo;
using CyneRa.FishNetModule.Common;
using UnityEngine;
using Xunit;

namespace Tests.FishNet
{
    // J19: the demo auto-client joins the lobby and its room, spawns its object and moves it about; another client in
    // the room sees the moves, and the debug console logs the steps.
    public class DemoTests
    {
        [Fact]
        public void AutoClientJoinsSpawnsAndMovesItsObject()
        {
            var world = FishNetWorld.Start();
            var watcher = world.AddClient("W");
            FishNetWorld.JoinRoom(watcher, "demo-room");
            var demo = world.AddClient("D");

            var host = new GameObject("AutoClient");
            host.SetActive(false);
            var spawner = host.AddComponent<FN_AutoClientSpawner>();
            FishNetWorld.Set(spawner, "_localClient", demo.Fsm);
            FishNetWorld.Set(spawner, "_externalEventNotifier", demo.External);
            FishNetWorld.Set(spawner, "_targeLobbyInfo", new ServerInfo { serverName = "Lobby", serverAddress = "localhost", serverPort = FishNetWorld.LobbyPort });
            FishNetWorld.Set(spawner, "_defaultRoomName", "demo-room");
            var mover = host.AddComponent<FN_AutoClient>();
            FishNetWorld.Set(mover, "_externalEventNotifier", demo.External);
            var console = host.AddComponent<FN_ClientDebug>();
            FishNetWorld.Set(console, "_externalEventNotifier", demo.External);
            FishNetWorld.Set(console, "_customContentEventNotifier", demo.Custom);
            var animatorPrefab = new GameObject("AnimatorDemo", typeof(Animator));
            animatorPrefab.SetActive(false);
            FishNetWorld.Set(console, "_animatorDemoPrefab", animatorPrefab);
            host.SetActive(true);

            Assert.True(EngineLoop.RunUntil(() => FishNetWorld.Get(mover, "_targetNetworkObject") as FN_ClientNetworkObject != null, 1500));
            var moved = (FN_ClientNetworkObject)FishNetWorld.Get(mover, "_targetNetworkObject");
            Vector3 start = moved.transform.position;
            EngineLoop.RunFor(2.5f);
            Assert.NotEqual(start, moved.transform.position);
            Assert.Equal(0f, moved.transform.position.y, 3);

            Assert.Equal("AutoClientSpawned", FishNetWorld.Get(spawner, "_localState").ToString());

            // Once the mover stops, the watcher's copy stands where the owner's does.
            mover.enabled = false;
            EngineLoop.Frames(4);
            var seen = watcher.Copies<FN_ClientNetworkObject>().Single();
            Assert.Equal(demo.Id, seen.OwnerId);
            Assert.Equal(moved.transform.position, seen.transform.position);

            var logs = (System.Collections.Generic.List<string>)FishNetWorld.Get(console, "_debugConsoleLogs");
            Assert.Contains(logs, l => l.EndsWith("connected to LobbyServer"));
            Assert.Contains(logs, l => l.EndsWith("joined room demo-room"));
            Assert.Contains(logs, l => l.Contains("object " + moved.ObjectId + " from owner " + demo.Id + " spawned"));
            Assert.NotNull(moved.GetComponent<FN_ClientNetworkAnimator>().TargetAnimator);
        }
    }
}
