using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CyneRa.FishNetModule.Client;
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
            // The two copies stand at the scene root under one name: the Player's paths tell them apart.
            Assert.Equal(new[] { moved.gameObject, seen.gameObject }.OrderBy(g => g.GetInstanceID()),
                new[] { Player.Commands.FindPath("NetworkObject(Clone)"), Player.Commands.FindPath("NetworkObject(Clone)#2") }.OrderBy(g => g.GetInstanceID()));
            Assert.Null(Player.Commands.FindPath("NetworkObject(Clone)#3"));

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

        // J16 from the demo's console, as the Player's lines drive it: back in the lobby, an emptied room name is refused by the
        // lobby; a room typed in is given, but its server is gone before the client gets there (its Player quit), and the
        // join times out.
        [Fact]
        public void TheConsoleTypesTheRoomNameAndShowsTheLobbysRefusalAndTheRoomTimeout()
        {
            var world = FishNetWorld.Start();
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.FishNetScenes.DemoName, LoadSceneMode.Additive);
            EngineLoop.Frames(2);
            var demo = Player.FishNetScenes.Last;
            var logs = (System.Collections.Generic.List<string>)FishNetWorld.Get(demo.Console, "_debugConsoleLogs");
            bool Logged(string text) => logs.Any(l => l.EndsWith(text));
            Assert.True(EngineLoop.RunUntil(() => Logged("joined room " + Player.FishNetScenes.DemoRoom), 1500));
            void BackToTheLobby()
            {
                Assert.True(EngineLoop.RunUntil(() => demo.Client.Fsm.ConnectionStatus == ConnectionStatusType.None, 300));
                EngineLoop.RunFor(2f);
                Player.Commands.Run("gui Connect Server");
                Assert.True(EngineLoop.RunUntil(() => demo.Client.Fsm.ConnectionStatus == ConnectionStatusType.Lobby, 300));
                EngineLoop.RunFor(1f);
            }

            Player.Commands.Run("gui Disconnect");
            BackToTheLobby();
            Player.Commands.Run("gui {Test}");
            Player.Commands.Run("gui Request Room");
            Assert.True(EngineLoop.RunUntil(() => Logged("failed to join room, error code = " + FN_ErrorCodes.ErrorCode_InvalidName), 300));

            BackToTheLobby();
            Player.Commands.Run("gui {} Room 2");
            Player.Commands.Run("gui Request Room");
            Assert.True(EngineLoop.RunUntil(() => Logged("received reply to join Room 2 with address localhost"), 300));
            world.Lobby.GetGameServer("Room 2").ServerManager.StopConnection(true);
            Assert.True(EngineLoop.RunUntil(() => Logged("failed to join room, error code = " + FN_ErrorCodes.ErrorCode_TimeOut), 900));
        }

        // J19 between processes: the lobby serves other processes too (as the Player's does, here on free ports), and a
        // second user's Player (the demo scene, joined with CYNERA_SERVER_ADDRESS) joins its room over a socket: its
        // object moves on this side, its debug console's custom call reaches this client, and when it quits its object goes.
        [Fact]
        public void ADemoPlayerOfAnotherProcessJoinsTheRoomAndLeavesWhenItQuits()
        {
            ushort saved = Player.FishNetScenes.LobbyPort;
            Process other = null;
            var log = new System.Collections.Concurrent.ConcurrentQueue<string>();
            string Log() => string.Join("\n", log.TakeLast(60));
            try
            {
                global::FishNet.Transporting.LoopbackNetwork.ServeOtherProcesses = true;
                Player.FishNetScenes.LobbyPort = FreePort();
                EngineLoop.Reset();
                var world = new FishNetWorld { Lobby = Player.FishNetScenes.StartLobby() };
                FishNetWorld.Set(world.Lobby, "_firstGameServerPort", FreePort());
                EngineLoop.Frames(2);
                var watcher = world.AddClient("W");
                watcher.Fsm.SetLobbyAddress("localhost", Player.FishNetScenes.LobbyPort, global::FishNet.Transporting.IPAddressType.IPv4);
                FishNetWorld.JoinRoom(watcher, Player.FishNetScenes.DemoRoom);

                var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Player.dll")}\" --scene {Player.FishNetScenes.DemoName}")
                    { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
                start.Environment["CYNERA_SERVER_ADDRESS"] = CyneRa.Legacy.LocalServer.DefaultAddress;
                start.Environment["CYNERA_LOBBY_PORT"] = Player.FishNetScenes.LobbyPort.ToString();
                start.Environment["UNITY_PERSISTENT_DATA_PATH"] = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "dev", "persistent");
                other = Process.Start(start);
                other.OutputDataReceived += (_, e) => log.Enqueue(e.Data);
                other.ErrorDataReceived += (_, e) => log.Enqueue(e.Data);
                other.BeginOutputReadLine();
                other.BeginErrorReadLine();

                FN_ClientNetworkObject seen = null;
                Assert.True(RealTime(() => (seen = watcher.Copies<FN_ClientNetworkObject>().FirstOrDefault(c => c.OwnerId != watcher.Id)) != null, 90), Log());
                int otherId = seen.OwnerId;
                Vector3 first = seen.transform.position;
                Assert.True(RealTime(() => seen.transform.position != first, 20), Log());

                // Both send their info (each room player's list holds what was sent once it was there), then its call goes to the
                // first player listed.
                watcher.Fsm.AddOrUpdatePlayerInfo("W");
                RealTime(() => false, 1);
                other.StandardInput.WriteLine("gui UpdatePlayerInfo");
                other.StandardInput.WriteLine("wait 1");
                other.StandardInput.WriteLine("gui CustomCall");
                other.StandardInput.Flush();
                Assert.True(RealTime(() => watcher.Calls().Contains(("Test", RPCTargetType.TargetOnly_RunRemotely, otherId)), 20), Log());

                other.StandardInput.WriteLine("quit");
                other.StandardInput.Flush();
                Assert.True(RealTime(() => seen == null, 30), Log());
                Assert.True(other.WaitForExit(10000));
            }
            finally
            {
                if (other != null && !other.HasExited) other.Kill(true);
                global::FishNet.Transporting.LoopbackNetwork.ServeOtherProcesses = false;
                Player.FishNetScenes.LobbyPort = saved;
                EngineLoop.Reset();
            }
        }

        /// <summary>Frames, each after a short sleep, until the condition holds or that many seconds of real time have passed.</summary>
        static bool RealTime(Func<bool> condition, int seconds)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds) return false;
                System.Threading.Thread.Sleep(5);
                EngineLoop.Frame();
            }
            return true;
        }

        static ushort FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
