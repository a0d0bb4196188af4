using System.Collections.Generic;
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using Xunit;
using Tests.LegacyEditor;
using Tests.LegacySocial;

namespace Tests.LegacyOther
{
    /// <summary>J53: a challenge path is built from the challenges' data: cards snaking three a row, links drawn complete up to the pupil's place.</summary>
    public class ChallengePathTests
    {
        /// <summary>A challenge as the gateway lists it.</summary>
        static Dictionary<string, object> Data(int id, string title, Challenge.ChallengeType type)
        {
            return new Dictionary<string, object>
            {
                { "id", id.ToString() }, { "challenge_type", ((int)type).ToString() }, { "title", title },
                { "description", "Make a " + title }, { "sub_title", "Step\\nby step" }, { "module", ((int)EnuDesignType.Shaper).ToString() },
            };
        }

        static List<Challenge> PathData()
        {
            var titles = new[] { "Cup", "Chair", "Table", "Lamp", "House", "Bridge" };
            var data = titles.Select((t, i) => Data(500 + i, t, Challenge.ChallengeType.curriculum)).ToList();
            data.Add(Data(506, "Well done", Challenge.ChallengeType.reward));
            return data.Select(d => ChallengeManager.Instance.ParseChallenge(d)).ToList();
        }

        [Fact]
        public void ThePathIsLaidOutFromTheChallengesData()
        {
            EditorScenes.Open();
            var manager = ChallengeManager.Instance;
            manager.challenges = PathData();
            manager.numCompleted = 2;

            manager.FillChallenges();
            EngineLoop.Frames(2);

            var cards = manager.path.pathCards;
            Assert.True(cards.Count == 7, EditorScenes.Report());
            Assert.Equal("Step\nby step", cards[0].challenge.subtitle);
            Assert.IsType<PathRewardCard>(cards[6]);
            Assert.Equal("Bridge", ((PathChallengeCard)cards[5]).titleLabel.text);
            // Right along the first row, down, back left along the second, down again.
            var expected = new[] { (0f, 0f), (320f, 0f), (640f, 0f), (640f, -260f), (320f, -260f), (0f, -260f), (0f, -520f) };
            Assert.Equal(expected, cards.Select(c => (c.transform.localPosition.x, c.transform.localPosition.y)));
            // The links before the pupil's place (two challenges done) are drawn complete.
            Assert.True(cards[0].IsNextUnlocked);
            Assert.True(cards[1].IsNextUnlocked);
            Assert.False(cards[2].IsNextUnlocked);
            Assert.Equal(ChallengePath.Direction.Down, cards[2].nextPath.Value.direction);
            Assert.Equal(ChallengePath.Direction.Left, cards[3].nextPath.Value.direction);
        }

        [Fact]
        public void AnArabicHeaderStartsThePathFromTheRight()
        {
            EditorScenes.Open();
            var manager = ChallengeManager.Instance;
            manager.headerLabel.text = "تحديات";
            manager.challenges = PathData().Take(3).ToList();

            manager.FillChallenges();

            Assert.Equal(new[] { 640f, 320f, 0f }, manager.path.pathCards.Select(c => c.transform.localPosition.x));
        }
            /// <summary>
        /// A stored user at the home world goes through the curriculum door, picks the first path the server lists, and the
        /// path is laid out from the server's challenges: each card draws its own link, complete up to the user's progress.
        /// </summary>
        [Fact]
        public void ThePathFromTheCurriculumDoorShowsTheUsersProgress()
        {
            var server = LegacyScenes.Serve();
            try
            {
                LegacyScenes.LoginOnline();
                EngineLoop.RunFor(5f);
                // The curriculum door, left of the hub's middle.
                foreach (var line in new[] { "mouse 489 540", "down", "up" }) LegacyScenes.Line(line);
                var scroller = ChallengeManager.Instance.challengePathScroller;
                Assert.True(EngineLoop.RunUntil(() => scroller.wrapContent.transform.GetChild(0).GetComponent<ChallengePathCard>().titleLabel.text == "Space makers", 900));
                LegacyScenes.Line("click StartRoot/ChallengeManager/challengePathScroller/wrapContent/PathCard0");
                var cards = ChallengeManager.Instance.path.pathCards;
                Assert.True(EngineLoop.RunUntil(() => cards.Count == 5, 600));
                Assert.Equal("1", LegacyScenes.WaitForCall(server, "GetPathChallenges").Form["selectedCourseId"]);

                // Ada has done the first two: the links out of them are complete, the third card is hers to do, the rest locked.
                Assert.Equal(2, ChallengeManager.Instance.numCompleted);
                Assert.Equal(new[] { true, true, false, false, false }, cards.Select(c => c.IsNextUnlocked));
                Assert.Equal(new[] { false, false, false, true, true }, cards.Select(c => c.transform.Find("LockedPanel").gameObject.activeSelf));
                // Each card's own link is the one shown (right, right, down, left).
                Assert.Equal(new[] { "PathRight", "PathRight", "PathDown", "PathLeft" }, cards.Take(4).Select(c => c.nextPath.Value.root.name));
                Assert.All(cards.Take(4), c => Assert.True(c.nextPath.Value.root.activeSelf && c.nextPath.Value.root.transform.parent == c.transform));

                // The third, done on the device and not yet sent, goes to the server with the next sync, and the copy counts as sent.
                var third = cards[2].challenge.id;
                new UserChallenge { userId = 501, challengeId = third, designUID = "D-2", status = "complete", createdAt = System.DateTime.Now, updatedAt = System.DateTime.Now }.Save();
                HandleSocialEvents.Instance.SyncLocalToServerUserChallenges();
                Assert.True(EngineLoop.RunUntil(() => MakerAssets.Instance.GetLocalUserChallenge(501, third, "D-2").isSynced, 300));
                Assert.Equal("complete", server.Store.userChallenges.Single(c => c.user == 501 && c.challenge == third).status);
            }
            finally
            {
                LegacyScenes.Stop(server);
            }
        }
            /// <summary>
        /// The competition running at login is the one the stadium door opens; once the keys to success are seen, the zone's
        /// entry button starts a new design, which the server keeps as the user's entry.
        /// </summary>
        [Fact]
        public void TheStadiumDoorOpensTheRunningCompetitionAndANewDesignIsTheUsersEntry()
        {
            var server = LegacyScenes.Serve();
            try
            {
                LegacyScenes.LoginOnline();
                EngineLoop.RunFor(5f);
                var competition = Competition.Instance.currentCompetitionDetails;
                Assert.Equal("Moon homes", competition.title);
                Assert.Null(competition.userSubmission);
                // The stadium door, up and left of the hub's middle.
                foreach (var line in new[] { "mouse 579 817", "down", "up" }) LegacyScenes.Line(line);
                Assert.True(EngineLoop.RunUntil(() => Competition.Instance.zonePanel.activeSelf, 900));
                Assert.Equal("Entries close at the end of June.", ReferenceManagerStart.Instance.competitionTermsLabel.text);

                // The entry button asks for the keys to success first; seen, it starts the entry.
                foreach (var line in new[] { "click StartRoot/currentEntryButton", "click PopupCanvas/CompetitionRequireKeysPopup/closeButton",
                                             "click StartRoot/PopupButtons/KeysToSuccessButton", "click PopupCanvas/KeysToSuccessPopup/closeButton", "click StartRoot/currentEntryButton" })
                {
                    LegacyScenes.Line(line);
                    EngineLoop.RunFor(1f);
                }
                var form = LegacyScenes.WaitForCall(server, "SubmitDesignToCompetition").Form;
                Assert.Equal("31", form["competition_id"]);
                Assert.True(EngineLoop.RunUntil(() => competition.userSubmission != null, 600));
                Assert.Equal(ShapeManager.Instance.GetDesign().globalUID, competition.userSubmission.design_id);
                Assert.Equal(form["design_id"], server.Store.competitions[0].entries.Single(e => e.user == 501).design);
            }
            finally
            {
                LegacyScenes.Stop(server);
            }
        }
    }
}
