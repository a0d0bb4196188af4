using System;
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using Xunit;

namespace Tests.LegacySocial
{
    /// <summary>J49: likes, to-do tasks, comments, follows, notifications and news of a user logged in to the test server.</summary>
    public class SocialTests : IDisposable
    {
        readonly TestServer _server = new TestServer();

        public void Dispose()
        {
            _server.Dispose();
            LegacyScenes.Cleanup();
        }

        /// <summary>Logs in; the gallery's search gets one design of another maker, and other requests <paramref name="answer"/>'s answer.</summary>
        DesignInfo LoginAndOpenADesign(Func<TestServer.Request, string> answer = null)
        {
            LegacyScenes.LoginOnline(_server, answer: r => r.Method == "GetMatchingLevels"
                ? "{\"result\":1,\"offset\":0,\"designs\":[" + LegacyScenes.Design("d-1", "Rocket", 42) + "]}"
                : answer?.Invoke(r));
            var designs = DesignManager.Instance;
            designs.ChangeGallery(designs.buttonGallery);
            Assert.True(EngineLoop.RunUntil(() => designs.searchedDesigns.Any(d => d != null && d.globalUID == "d-1"), 600));
            var design = designs.searchedDesigns.First(d => d != null && d.globalUID == "d-1");
            designs.selectedDesign = design;
            return design;
        }

        [Fact]
        public void LikingADesignSendsTheLikeAndTheLikeTaskIsCollected()
        {
            var design = LoginAndOpenADesign(r => r.Method == "CompleteTODOTask" ? "{\"result\":1}" : null);
            var task = TODOList.Instance.tasks.Single();
            Assert.Equal(TODOList.Objective.DesignLike, task.objective);

            EventManager.LikeOrUnlikeDesign(design);

            Assert.Equal("d-1", LegacyScenes.WaitForCall(_server, "LikeDesign").Form["DesignUID"]);
            Assert.True(design.isLikedByMe);
            Assert.Equal(4, design.likes);
            var increment = LegacyScenes.WaitForCall(_server, "IncrementTODOTask").Form;
            Assert.Equal("31", increment["TODOTaskId"]);
            Assert.Equal("1", increment["incrementBy"]);

            // The task is complete: its popup offers the reward, which the server grants.
            var popup = TODOList.Instance.ui.currentTaskCompletePopup;
            Assert.NotNull(popup);
            Assert.Equal("Like a design", popup.taskLabel.text);
            popup.CollectReward();
            Assert.Equal("31", LegacyScenes.WaitForCall(_server, "CompleteTODOTask").Form["TODOTaskId"]);
            Assert.True(EngineLoop.RunUntil(() => task.done, 300));
        }
        static string Comment(int id, string text, int user, string name, int likes)
        {
            return "{\"CommentUID\":\"" + id + "\",\"UserUID\":\"" + user + "\",\"UserName\":\"" + name + "\",\"PictureUrl\":\"\",\"Text\":\"" + text + "\"," +
                   "\"Date\":\"2024-03-03 09:00:00\",\"Likes\":\"" + likes + "\",\"Dislikes\":\"0\",\"MyRate\":\"0\",\"language_code\":\"en\"}";
        }

        [Fact]
        public void TheOpenedDesignsCommentsAreListedAndANewCommentIsSent()
        {
            var design = LoginAndOpenADesign(r =>
                r.Method == "GetComments" ? "{\"result\":1,\"DesignUID\":\"d-1\",\"comments\":[" + Comment(501, "Cool fins", 42, "maker42", 1) + "," + Comment(502, "Make it taller", 43, "maker43", 5) + "]}" :
                r.Method == "AddComment" ? "{\"result\":1,\"DesignUID\":\"d-1\",\"comments\":[" + Comment(503, "Nice rocket", 4242, "rocketmaker", 0) + "]}" : null);

            DesignManager.Instance.ShowSelectedGalleryItem();
            Assert.Equal("d-1", LegacyScenes.WaitForCall(_server, "GetComments").Form["DesignUID"]);
            Assert.True(EngineLoop.RunUntil(() => design.commentList.Count == 2, 300));
            // The batch is sorted by likes, most liked first.
            Assert.Equal(new[] { "Make it taller", "Cool fins" }, design.commentList.Select(c => c.text));

            SelectedGalleryItem.Instance.commentInput.value = "Nice rocket";
            SelectedGalleryItem.Instance.SubmitComment(null);
            var form = LegacyScenes.WaitForCall(_server, "AddComment").Form;
            Assert.Equal("d-1", form["DesignUID"]);
            Assert.Equal("Nice rocket", form["Text"]);
            // The comment shows at once, then takes the server's id when the reply comes.
            Assert.True(EngineLoop.RunUntil(() => design.commentList.Any(c => c.text == "Nice rocket" && c.id == 503), 300));
            Assert.Equal(3, design.commentList.Count);
            // The page's comment list shows a row for each.
            var rows = SelectedGalleryItem.Instance.commentList.commentList.Select(c => c.commentLabel.text).ToList();
            Assert.Contains("Nice rocket", rows);
            Assert.Contains("Cool fins", rows);
        }
        [Fact]
        public void FollowingTheAuthorFromTheirProfileSendsTheFollow()
        {
            LoginAndOpenADesign(r => r.Method == "GetUserInfo"
                ? "{\"result\":1,\"UserUID\":\"42\",\"UserName\":\"maker42\",\"Description\":\"I build boats\",\"Location\":\"\",\"AccountCreationDate\":\"2023-01-01 00:00:00\"," +
                  "\"Designs\":3,\"Views\":40,\"Likes\":9,\"Followers\":\"5\",\"Comments\":2,\"IsFollowedByMe\":\"0\",\"Blocked\":\"f\",\"LevelName\":\"Builder\",\"LevelNum\":\"3\"," +
                  "\"tokens\":\"4\",\"mentions\":0,\"heroUID\":\"\"}"
                : null);
            DesignManager.Instance.ShowSelectedGalleryItem();
            Player.Commands.Click(PathOf(SelectedGalleryItem.Instance.transform) + "/AuthorButton");

            var popup = PopupManager.Instance.currentUserPopup;
            Assert.NotNull(popup);
            Assert.Equal("42", LegacyScenes.WaitForCall(_server, "GetUserInfo").Form["UserUID"]);
            Assert.True(EngineLoop.RunUntil(() => popup.followerCountLabel.text == "5", 300));
            Assert.Equal("I build boats", popup.descriptionLabel.text);

            popup.followButton.OnClick();
            Assert.Equal("42", LegacyScenes.WaitForCall(_server, "FollowUser").Form["toFollowId"]);
            Assert.Equal("6", popup.followerCountLabel.text);
        }

        static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

        [Fact]
        public void TheLoginsNewsIsShownAndClosingItTellsTheServer()
        {
            LegacyScenes.LoginOnline(_server);
            var news = NewsManager.Instance;
            Assert.True(news.newsModal.activeSelf);
            var item = news.newsItemGrid.GetComponentsInChildren<NewsItem>(true).Single();
            Assert.Equal("Space week", item.titleLabel.text);
            Assert.Equal("Build a rocket", item.messageLabel.text);

            news.CloseNewsModal();
            Assert.False(news.newsModal.activeSelf);
            Assert.Equal("7", LegacyScenes.WaitForCall(_server, "CloseNewsForUser").Form["idsToClose"]);
            Assert.Contains(7, NotificationsManager.Instance.notificationIdsClosed);
        }

        [Fact]
        public void TheNotificationPollCountsTheUnreadAndQueuesTheNewOnes()
        {
            LegacyScenes.LoginOnline(_server, answer: r => r.Method == "CheckGroupNotifications"
                ? "{\"result\":1,\"count\":\"2\",\"Notifications\":[" +
                  "{\"id\":\"81\",\"type_of\":\"design_like\",\"image_url\":\"\",\"text\":\"maker42 liked your design\",\"text_argument\":\"\",\"design_uid\":\"d-9\",\"message\":\"\",\"message_argument\":\"\",\"message_argument_2\":\"\",\"tokens\":\"0\",\"is_localized\":\"f\",\"created_at\":\"2024-03-03 09:00:00\"}," +
                  "{\"id\":\"82\",\"type_of\":\"unknown_kind\",\"image_url\":\"\",\"text\":\"?\",\"text_argument\":\"\",\"message\":\"\",\"message_argument\":\"\",\"message_argument_2\":\"\",\"tokens\":\"0\",\"is_localized\":\"f\",\"created_at\":\"2024-03-03 09:00:00\"}]}"
                : null);
            var notifications = NotificationsManager.Instance;
            Assert.True(EngineLoop.RunUntil(() => notifications.unreadNotificationCount == 2, 600));
            Assert.True(UserSettings.Instance.unreadNotificationsBadge.activeSelf);
            // A kind this build knows is kept (shown, or queued while the editor is open); one it does not is ignored.
            var kept = notifications.inAppNotifications.Concat(notifications.queuedNotifications).ToList();
            Assert.Contains(kept, n => n.id == 81 && n.type == "design_like" && n.target_uid == "d-9");
            Assert.DoesNotContain(kept, n => n.id == 82);
        }
    }
}
