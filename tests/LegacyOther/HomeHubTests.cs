using System;
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using Xunit;
using Tests.LegacySocial;

namespace Tests.LegacyOther
{
    /// <summary>J55: on the home world a click on the ground walks the hero there; a click on a door walks it to the entrance and in (the training lab: its rooms and back, J53).</summary>
    public class HomeHubTests
    {
        /// <summary>A click (press and release) where the iso camera sees the given point of the ground, as the Player's lines make it.</summary>
        static void ClickAt(IsoWorld world, Vector3 ground)
        {
            var screen = world.isoWorldCamera.WorldToScreenPoint(ground);
            foreach (var line in new[] { $"mouse {screen.x:0} {screen.y:0}", "down", "up" })
            {
                Player.Commands.Run(line);
                EngineLoop.Frame();
            }
        }

        [Fact]
        public void TheHeroWalksTheHomeWorldAndInThroughADoor()
        {
            // A user logged in opens the home world from the challenge tab.
            var server = LegacyScenes.Serve();
            try
            {
                LegacyScenes.LoginOnline();
                LegacyScenes.Line("click " + LegacyScenes.TopBar + "ChallengeTab");
                var world = IsoWorld.Instance;
                Assert.True(EngineLoop.RunUntil(() => world.isoWorldRoot.activeInHierarchy, 300));
                var hero = world.hero.transform;

                // A click on the ground: the marker shows where, and the hero walks there.
                var target = new Vector3(40f, 0.5f, -30f);
                ClickAt(world, target);
                Assert.True(world.clickMarker.activeSelf);
                Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(hero.position, target) < 1f, 600), hero.position.ToString());

                // A click on the training lab's door: the hero walks to its entrance and in.
                var door = GameObject.Find("Door_academy").GetComponent<DoorEnterTrigger>();
                ClickAt(world, door.transform.position + Vector3.up * 5f);
                Assert.Same(door.entranceTransform, world.doorToEnter);
                Assert.Equal(door.entranceTransform.position, world.hero.GetComponent<UnityEngine.AI.NavMeshAgent>().destination);
                EngineLoop.RunFor(2.5f);
                Assert.Equal(DoorType.academy, world.approachingLocation);
                Assert.Null(world.doorToEnter);
                // The screen fades to black, the training lab's challenges open behind it, and the screen fades back in.
                Assert.True(EngineLoop.RunUntil(() => ChallengeManager.Instance.currentLocation != ChallengeManager.ChallengeLocation.navigationMap, 120));
                Assert.Equal(DoorType.academy, world.heroLocation);
                Assert.True(EngineLoop.RunUntil(() => !CameraFader.Instance.fadeSprite.gameObject.activeSelf, 120));

                // ada (level 3) is in the lab's choice room: each door opens its room, whose world button leads back to the lab,
                // and the lab's own leads back to the hub, where the mission maker still stands. The rooms hold the server's
                // challenges: the basic cards with ada's progress (the first done, the second hers to do, the third locked), the
                // videos (the first plays in the video popup) and the lessons (a tag shows its own alone).
                var lab = ChallengeManager.Instance;
                Assert.Equal(ChallengeManager.ChallengeLocation.choice, lab.currentLocation);
                const string rooms = "StartRoot/challenge_manager/";
                Func<Component, string[]> titles = list => list.GetComponentsInChildren<UILabel>().Where(l => l.name == "titleLabel").Select(l => l.text).ToArray();
                foreach (var (doorName, room, panel, inside) in new (string, ChallengeManager.ChallengeLocation, string, Action)[] {
                    ("VideoRoomDoor", ChallengeManager.ChallengeLocation.videoRoom, "videoPanel", () =>
                    {
                        Assert.True(EngineLoop.RunUntil(() => titles(lab.videoScroller).SequenceEqual(new[] { "Extrude a shape", "Draw a shape" }), 300));
                        LegacyScenes.Line("click " + rooms + "videoPanel/Challenges/WrapContent/Challenge0");
                        var video = Doozy.Engine.UI.UIPopup.VisiblePopups.Single(p => p.PopupName == "UnityVideoPlayPopup").GetComponent<CyneRa.UI.UnityVideoPlayPopup>();
                        Assert.Equal(server.Address + "assets/videos/advanced/530_ExtrudeToolTutorial.mp4", video.StreamVideoURL);
                        Assert.True(EngineLoop.RunUntil(() => video.IsPlaying, 300));
                        LegacyScenes.Line("click PopupCanvas/UnityVideoPlayPopup/backButton");
                    }),
                    ("BasicChallengesDoor", ChallengeManager.ChallengeLocation.firstChallenges, "challengeMap", () =>
                    {
                        Assert.True(EngineLoop.RunUntil(() => titles(lab.path).SequenceEqual(new[] { "First shape", "Stack it", "Colour it" }), 300));
                        var cards = lab.path.GetComponentsInChildren<PathChallengeCard>();
                        Assert.Equal("MAK_Finish Buttons_Finish Flag", cards[0].statusIcon.spriteName);
                        Assert.Equal(new[] { false, false, true }, cards.Select(c => c.lockedPanel.activeSelf));
                    }),
                    ("AdvancedChallengesDoor", ChallengeManager.ChallengeLocation.advancedChallenges, "advancedPanel", () =>
                    {
                        Assert.True(EngineLoop.RunUntil(() => titles(lab.advancedScroller).SequenceEqual(new[] { "Tower", "Red rocket" }), 300));
                        Assert.True(EngineLoop.RunUntil(() => lab.advancedTagsFlow.tagList.Count == 3, 300));
                        LegacyScenes.Line("click " + rooms + "advancedTagsFlow/FlowRow#2/TagButton(Clone)");
                        Assert.True(EngineLoop.RunUntil(() => titles(lab.advancedScroller).SequenceEqual(new[] { "Red rocket" }), 300));
                    }) })
                {
                    LegacyScenes.Line("click " + rooms + "choicePanel/" + doorName);
                    Assert.True(EngineLoop.RunUntil(() => lab.currentLocation == room, 120), doorName);
                    inside();
                    LegacyScenes.Line("click " + rooms + panel + "/WorldButton");
                    Assert.Equal(ChallengeManager.ChallengeLocation.choice, lab.currentLocation);
                }
                LegacyScenes.Line("click StartRoot/challenge_manager/choicePanel/WorldButton");
                Assert.Equal(ChallengeManager.ChallengeLocation.navigationMap, lab.currentLocation);
                Assert.True(world.isoWorldRoot.activeInHierarchy);
                Assert.True(world.missionMakerCharacter.transform.IsChildOf(world.isoWorldRoot.transform));
            }
            finally
            {
                LegacyScenes.Stop(server);
                LegacyScenes.Cleanup();
            }
        }

        /// <summary>The daily challenge's door: the hero walks in, the notice board names the day's challenge and counts down to midnight, and its button starts the challenge.</summary>
        [Fact]
        public void TheDailyDoorShowsTheNoticeBoardWhoseButtonStartsTheChallenge()
        {
            var server = LegacyScenes.Serve();
            try
            {
                LegacyScenes.LoginOnline();
                LegacyScenes.Line("click " + LegacyScenes.TopBar + "ChallengeTab");
                var world = IsoWorld.Instance;
                Assert.True(EngineLoop.RunUntil(() => world.isoWorldRoot.activeInHierarchy, 300));
                GameObject.Find("Door_daily").GetComponent<DoorEnterTrigger>().MoveHeroToDoorAndEnter();
                Assert.True(EngineLoop.RunUntil(() => world.dailyScreenTitle.text == MakerAssets.Instance.GetDailyChallenge().title, 900), world.dailyScreenTitle.text);
                Assert.True(EngineLoop.RunUntil(() => world.dailyCounterHours.text != "", 300));
                LegacyScenes.Line("click StartRoot/IsoWorld/dailyIconButton");
                Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled, 600));
                Assert.False(world.isoWorldRoot.activeInHierarchy);
            }
            finally
            {
                LegacyScenes.Stop(server);
                LegacyScenes.Cleanup();
            }
        }
    }
}
