/*
 * Runs the client state machine against a FishNetWorld lobby through one successful join and two
 * failures. Each test starts its own world, drives clients through FishNetWorld.JoinRoom or direct
 * calls on the client's Fsm, and then reads the events recorded for that client with Data,
 * checking state names and connection statuses. The failure tests expect the error state first and
 * then, for a refused room, a return to Idle with no connection.
 */
using System.Linq;
using CyneRa.FishNetModule.Client;
using CyneRa.FishNetModule.Common;
using FishNet.Transporting;
using UnityEngine;
using Xunit;

namespace Tests.FishNet
{
    // J16: the client FSM connects to the lobby, asks for a room, moves to the game room, and ends refusals in the
    // error state with their code.
    public class ClientConnectionTests
    {
        [Fact]
        public void ConnectsToLobbyAsksForARoomAndReachesTheGameRoom()
        {
            var world = FishNetWorld.Start();
            var client = world.AddClient("A");
            // A name no resolver knows: the stand-in reaches the lobby on this machine whatever the address.
            client.Fsm.SetLobbyAddress("lobby.invalid", FishNetWorld.LobbyPort, IPAddressType.IPv4);

            FishNetWorld.JoinRoom(client, "room-1");

            // The client closes its lobby connection (Stopping, then None) before it connects
            // again to the game room.
            Assert.Equal(new object[] { ConnectionStatusType.Connecting, ConnectionStatusType.Lobby, ConnectionStatusType.Stopping,
                    ConnectionStatusType.None, ConnectionStatusType.Connecting, ConnectionStatusType.GameRoom },
                client.Data(FN_ClientConstants.FN_ClientEvent_OnConnectionStateChanged).ToArray());
            Assert.Single(client.Data(FN_ClientConstants.FN_ClientEvent_OnLobbyServerConnected));
            var reply = (GameServerRequest)client.Data(FN_ClientConstants.FN_ClientEvent_OnRecevieRoomRequestReply).Single();
            // The reply gives the address the client used for the lobby, and a port 7 above the
            // lobby port.
            Assert.Equal(("room-1", "lobby.invalid", (ushort)(FishNetWorld.LobbyPort + 7)), (reply.gameServerInfo.serverName, reply.gameServerInfo.serverAddress, reply.gameServerInfo.serverPort));
            var joined = (ServerInfo)client.Data(FN_ClientConstants.FN_ClientEvent_OnGameRoomJoined).Single();
            Assert.Equal("room-1", joined.serverName);
            // Once the room is joined the state machine rests in Idle while its status stays
            // GameRoom.
            Assert.Equal(FN_ClientState_Idle.StateName, client.Fsm.CurrentState.GetStateName);

            var room = world.Lobby.GetGameServer("room-1");
            // The room server holds only this client's connection.
            Assert.Equal(new[] { client.Id }, room.ServerManager.Clients.Keys.ToArray());
            // Exactly one handler copy exists on this client, and the client owns it.
            var handler = client.Copies<FN_ClientRequestRPC_CustomCallHandler>().Single();
            Assert.True(handler.IsOwner);
            var started = (global::FishNet.Connection.NetworkConnection)client.Data(FN_CommonConstantUtils.FN_ClientEvent_OnStartClient).Single();
            Assert.Equal(client.Id, started.ClientId);
        }

        [Fact]
        public void RoomRefusedByTheLobbyEndsInErrorStateWithItsCode()
        {
            var world = FishNetWorld.Start();
            var first = world.AddClient("A");
            var second = world.AddClient("B");
            // With a limit of one player, the room is full as soon as the first client joins.
            FishNetWorld.JoinRoom(first, "small", playerLimit: 1);

            second.Fsm.ConnectToLobbyServer();
            EngineLoop.RunUntil(() => second.Fsm.ConnectionStatus == ConnectionStatusType.Lobby, 120);
            EngineLoop.RunFor(1f);
            second.Fsm.CreateOrJoinGameRoom("small", 1, true, null);
            Assert.True(EngineLoop.RunUntil(() => second.Fsm.CurrentState.GetStateName == FN_ClientState_Error.StateName, 120));

            // The same code arrives through the join-failure event and the general error event.
            Assert.Equal(FN_ErrorCodes.ErrorCode_MaxNumPlayerInRoomReached, second.Data(FN_ClientConstants.FN_ClientEvent_OnJoinGameRoomFailed).Single());
            Assert.Equal(FN_ErrorCodes.ErrorCode_MaxNumPlayerInRoomReached, second.Data(FN_ClientConstants.FN_ClientEvent_OnThrownError).Single());

            // The error state disconnects and the client rests in Idle; the first client stays in its room.
            Assert.True(EngineLoop.RunUntil(() => second.Fsm.CurrentState.GetStateName == FN_ClientState_Idle.StateName, 300));
            Assert.Equal(ConnectionStatusType.None, second.Fsm.ConnectionStatus);
            // Refusing the second client leaves the first client's room connection untouched.
            Assert.Equal(ConnectionStatusType.GameRoom, first.Fsm.ConnectionStatus);
        }

        [Fact]
        public void LobbyConnectionRefusedEndsInErrorStateWithTimeoutCode()
        {
            var world = FishNetWorld.Start();
            var client = world.AddClient("A");

            // Aims at a server info other than the world's lobby, so the lobby connection is never
            // made.
            client.Fsm.ConnectToLobbyServer(new ServerInfo { serverName = "Nowhere", serverAddress = "localhost", serverPort = 7001 });
            Assert.True(EngineLoop.RunUntil(() => client.Fsm.CurrentState.GetStateName == FN_ClientState_Error.StateName, 60));

            Assert.Single(client.Data(FN_ClientConstants.FN_ClientEvent_OnConnectLobbyServerFailed));
            // The failed lobby connection is reported with the timeout code.
            Assert.Equal(FN_ErrorCodes.ErrorCode_TimeOut, client.Data(FN_ClientConstants.FN_ClientEvent_OnThrownError).Single());
            Assert.Equal(ConnectionStatusType.None, client.Fsm.ConnectionStatus);
        }
    }
}
