/*
 * Runs two clients of one in-process world through a shared game room and checks what each one's
 * notifiers recorded. FishNetWorld.Start resets the engine and starts the lobby. AddClient appends
 * every External and Custom notification to the client's Events list. JoinRoom connects and waits
 * until the room is joined. Each check then reads the newest payload of a named event, or the
 * client's own network copies. Within a test the order matters: Alice sets her data before Bob
 * joins, so Bob has to get it from the room's current state rather than from a later change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneRa.FishNetModule.Client;
using CyneRa.FishNetModule.Common;
using FishNet.Object.Synchronizing;
using UnityEngine;
using Xunit;

namespace Tests.FishNet
{
    // J17: in one game room, player infos and shared data reach the other clients, custom calls reach their targets,
    // spawn requests make objects every client sees, and the network animator replays the owner's changes.
    public class RoomServicesTests
    {
        [Fact]
        public void SecondClientSeesPlayerInfoSharedDataAndCustomCalls()
        {
            var world = FishNetWorld.Start();
            var alice = world.AddClient("A");
            var bob = world.AddClient("B");
            FishNetWorld.JoinRoom(alice, "room-1");
            // Both updates are sent before Bob is in the room; the five frames let the server
            // apply them first.
            alice.Fsm.AddOrUpdatePlayerInfo("Alice");
            alice.Fsm.AddOrUpdateCustomData(new Dictionary<string, CustomDataContainer> { { "score", new CustomDataContainer { intData = 7, jsonData = "{}" } } });
            EngineLoop.Frames(5);

            FishNetWorld.JoinRoom(bob, "room-1");
            // Last() takes the newest notification, and its payload is the room's whole player
            // dictionary keyed by client id, so Alice's entry is found by her id.
            var players = (SyncDictionary<int, GameRoomPlayerInfo>)bob.Data(FN_RPCConstantUtils.FN_ClientEvent_OnNetworkPlayerListChanged).Last();
            Assert.Equal("Alice", players[alice.Id].playerInfo);
            var shared = (SyncDictionary<int, FN_SharedDataBucket>)bob.Data(FN_RPCConstantUtils.FN_ClientEvent_OnNetworkBlackboardDataChanged).Last();
            Assert.Equal(7, shared[alice.Id].ToDictionary()["score"].intData);
            // The same list is also stored on Bob's blackboard under the player-list key, not only
            // sent as an event.
            Assert.True(bob.Board.TryGetData(FN_CommonConstantUtils.FN_DataKey_PlayerList, out _));

            // The removal goes out in the same frames as the calls below; the bucket re-read
            // afterwards must hold no keys at all.
            alice.Fsm.RemoveCustomDataEntry("score");
            alice.Fsm.SendCustomCalls("hello-all", RPCTargetType.All_IncludeSender, null);
            alice.Fsm.SendCustomCalls("hello-others", RPCTargetType.All_ExcludeSender, null);
            // The target connection is looked up in Alice's own client list by Bob's id.
            alice.Fsm.SendCustomCalls("psst", RPCTargetType.TargetOnly_RunRemotely, alice.Fsm.LocalClientManager.Clients[bob.Id]);
            EngineLoop.Frames(5);

            // Bob gets all three calls in send order, each tagged with Alice's id; Calls turns a
            // missing sender connection into -1, so a call without a sender would fail this check.
            Assert.Equal(new[] { ("hello-all", RPCTargetType.All_IncludeSender, alice.Id), ("hello-others", RPCTargetType.All_ExcludeSender, alice.Id),
                ("psst", RPCTargetType.TargetOnly_RunRemotely, alice.Id) }, bob.Calls().ToArray());
            // Alice hears only the include-sender call: the exclude-sender call skips her, and the
            // targeted call goes to Bob alone.
            Assert.Equal(new[] { ("hello-all", RPCTargetType.All_IncludeSender, alice.Id) }, alice.Calls().ToArray());
            shared = (SyncDictionary<int, FN_SharedDataBucket>)bob.Data(FN_RPCConstantUtils.FN_ClientEvent_OnNetworkBlackboardDataChanged).Last();
            Assert.Empty(shared[alice.Id].keys);

            // Bob's info joins Alice's in the room's one list, which both see; when Bob leaves, the server drops him from it.
            bob.Fsm.AddOrUpdatePlayerInfo("Bob");
            EngineLoop.Frames(5);
            foreach (var client in new[] { alice, bob })
            {
                var list = (SyncDictionary<int, GameRoomPlayerInfo>)client.Data(FN_RPCConstantUtils.FN_ClientEvent_OnNetworkPlayerListChanged).Last();
                // Sorting the names makes the check independent of the dictionary's key order.
                Assert.Equal(new[] { "Alice", "Bob" }, list.Keys.Select(id => list[id].playerInfo).OrderBy(n => n));
            }
            bob.Fsm.DisconnectFromServer();
            EngineLoop.Frames(10);
            // Single also proves that Alice's manager holds exactly one initialized room data
            // handler; its PlayerInfos are read directly, with no event involved.
            var handler = alice.Copies<FN_ClientRequestRPC_GameRoomDataHandler>().Single();
            Assert.Equal(new[] { alice.Id }, handler.PlayerInfos.Keys.ToArray());
        }

        [Fact]
        public void SpawnRequestCreatesAnObjectBothSeeAndDespawnRemovesIt()
        {
            var world = FishNetWorld.Start();
            var alice = world.AddClient("A");
            var bob = world.AddClient("B");
            FishNetWorld.JoinRoom(alice, "room-1");
            FishNetWorld.JoinRoom(bob, "room-1");

            // syncAnimator is set so that the spawned object carries a network animator for the
            // checks below.
            alice.Fsm.SpawnObject(new FN_ClientNetworkObjectData { uniqueId = "u-1", objectId = "crate", position = new Vector3(1, 2, 3), rotation = Quaternion.identity, scale = Vector3.one, syncAnimator = true });
            Assert.True(EngineLoop.RunUntil(() => bob.Data(FN_CommonConstantUtils.FN_Event_OnNetworkObjectSpawned).Any(), 60));

            // Single fails if a client got the spawn event more than once, so each client must
            // have exactly one copy.
            var mine = (FN_ClientNetworkObject)alice.Data(FN_CommonConstantUtils.FN_Event_OnNetworkObjectSpawned).Single();
            var theirs = (FN_ClientNetworkObject)bob.Data(FN_CommonConstantUtils.FN_Event_OnNetworkObjectSpawned).Single();
            Assert.True(mine.IsOwner);
            Assert.False(theirs.IsOwner);
            Assert.Equal(alice.Id, theirs.OwnerId);
            Assert.Equal(("crate", true), (theirs.LocalData.objectId, theirs.LocalData.hasInitialized));
            Assert.Equal(new Vector3(1, 2, 3), theirs.transform.position);

            // The owner's changes in one batch reach the other copy's animator, the latest value winning.
            int hash = Animator.StringToHash("FN_TestBool");
            var animator = mine.GetComponent<FN_ClientNetworkAnimator>();
            // Three changes in one frame: the bool at one hash goes true and then false, and the
            // int uses a different hash. The remote copy must end at (false, 4), so the later bool
            // replaces the earlier one and the int is kept.
            animator.SetBool(hash, true);
            animator.SetInt(hash + 1, 4);
            animator.SetBool(hash, false);
            EngineLoop.RunFor(1f);
            var remote = theirs.GetComponent<FN_ClientNetworkAnimator>().TargetAnimator;
            Assert.Equal((false, 4), (remote.GetBool(hash), remote.GetInteger(hash + 1)));

            alice.Fsm.DespawnObject("u-1");
            Assert.True(EngineLoop.RunUntil(() => bob.Data(FN_CommonConstantUtils.FN_Event_OnNetworkObjectDeSpawned).Any(), 60));
            EngineLoop.Frames(2);
            // Unity's overloaded == treats destroyed objects as null, so both copies must have
            // been destroyed after the despawn.
            Assert.True(mine == null && theirs == null);
        }
    }
}
