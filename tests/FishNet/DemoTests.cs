using System.Linq;
using CyneRa.FishNetModule.Common;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.FishNet
{
    // J19: the demo scene, as the Player builds it: its auto-client joins the lobby and its room, spawns its object and
    // moves it about; another client in the room sees the moves, and the debug console draws the steps.
    public class DemoTests
    {
        [Fact]
        public void AutoClientJoinsSpawnsAndMovesItsObject()
        {
            var world = FishNetWorld.Start();
            var watcher = world.AddClient("W");
            FishNetWorld.JoinRoom(watcher, Player.FishNetScenes.DemoRoom);
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.FishNetScenes.DemoName, LoadSceneMode.Additive);
            EngineLoop.Frames(2);
            var demo = Player.FishNetScenes.Last;
            int demoId() => demo.Client.Fsm.LocalClientManager.Connection.ClientId;

            Assert.True(EngineLoop.RunUntil(() => FishNetWorld.Get(demo.Mover, "_targetNetworkObject") as FN_ClientNetworkObject != null, 1500));
            var moved = (FN_ClientNetworkObject)FishNetWorld.Get(demo.Mover, "_targetNetworkObject");
            Vector3 start = moved.transform.position;
            EngineLoop.RunFor(2.5f);
            Assert.NotEqual(start, moved.transform.position);
            Assert.Equal(0f, moved.transform.position.y, 3);

            Assert.Equal("AutoClientSpawned", FishNetWorld.Get(demo.Spawner, "_localState").ToString());

            // Once the mover stops, the watcher's copy stands where the owner's does.
            demo.Mover.enabled = false;
            EngineLoop.Frames(4);
            var seen = watcher.Copies<FN_ClientNetworkObject>().Single();
            Assert.Equal(demoId(), seen.OwnerId);
            Assert.Equal(moved.transform.position, seen.transform.position);

            var logs = (System.Collections.Generic.List<string>)FishNetWorld.Get(demo.Console, "_debugConsoleLogs");
            Assert.Contains(logs, l => l.EndsWith("connected to LobbyServer"));
            Assert.Contains(logs, l => l.EndsWith("joined room " + Player.FishNetScenes.DemoRoom));
            Assert.Contains(logs, l => l.Contains("object " + moved.ObjectId + " from owner " + demoId() + " spawned"));
            var animator = moved.GetComponent<FN_ClientNetworkAnimator>().TargetAnimator;
            Assert.NotNull(animator);
            Assert.True(animator.gameObject.activeInHierarchy);

            // What the console draws on screen: its last lines.
            string drawn = string.Join("\n", EngineLoop.DrawGUI());
            Assert.Contains("from owner " + demoId() + " spawned", drawn);
        }
    }
}
