using System;
using System.Collections.Generic;
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using Xunit;

namespace Tests.LegacySocial
{
    /// <summary>J49: likes, to-do tasks, comments, follows, notifications and news of a user logged in to the app server stand-in.</summary>
    public class SocialTests : IDisposable
    {
        AppServer.Server _server = LegacyScenes.Serve();

        public void Dispose()
        {
            LegacyScenes.Stop(_server);
            LegacyScenes.Cleanup();
        }

        /// <summary>Logs in as ada and opens another maker's design from the gallery: alan's "Tower" (D-1).</summary>
        DesignInfo LoginAndOpenADesign()
        {
            LegacyScenes.LoginOnline();
            var design = LegacyScenes.OpenFromGallery("D-1");
            Assert.Equal("Tower", design.title);
            return design;
        }

        [Fact]
        public void LikingADesignSendsTheLikeAndTheLikeTaskIsCollected()
        {
            var design = LoginAndOpenADesign();
            var task = TODOList.Instance.tasks.Single();
            Assert.Equal(TODOList.Objective.DesignLike, task.objective);
            // No task popup before a task is done, and the list itself is on the profile page alone.
            Assert.Null(TODOList.Instance.ui.currentTaskCompletePopup);
            Assert.Null(TODOList.Instance.ui.currentNewTaskPopup);
            Assert.False(TODOList.Instance.ui.gameObject.activeInHierarchy);

            LegacyScenes.Line("click " + LegacyScenes.Selected + "LikeButton");

            Assert.Equal("D-1", LegacyScenes.WaitForCall(_server, "LikeDesign").Form["DesignUID"]);
            Assert.True(design.isLikedByMe);
            Assert.Equal(1, design.likes);
            // The server keeps the like and tells the design's owner.
            Assert.True(EngineLoop.RunUntil(() => _server.Store.Likes(_server.Store.Design("D-1")) == 1, 300));
            Assert.Contains(_server.Store.notifications, n => n.user == 502 && n.type == "design_like" && n.design == "D-1");
            var increment = LegacyScenes.WaitForCall(_server, "IncrementTODOTask").Form;
            Assert.Equal("31", increment["TODOTaskId"]);
            Assert.Equal("1", increment["incrementBy"]);

            // The task is complete: its popup offers the reward, which the server grants.
            var popup = TODOList.Instance.ui.currentTaskCompletePopup;
            Assert.NotNull(popup);
            Assert.Equal("Like a design", popup.taskLabel.text);
            popup.getRewardButton.OnClick();
            Assert.Equal("31", LegacyScenes.WaitForCall(_server, "CompleteTODOTask").Form["TODOTaskId"]);
            Assert.True(EngineLoop.RunUntil(() => task.done, 300));
            // Its 10 points reach her profile's bar: 460, 60 into level 3.
            Assert.True(EngineLoop.RunUntil(() => UserSettings.Instance.profileSettingsPointsLabel.text == "60/200", 600), UserSettings.Instance.profileSettingsPointsLabel.text);
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "MeTab");
            Assert.True(TODOList.Instance.ui.gameObject.activeInHierarchy);
        }
        /// <summary>A language change while the daily tasks are listed (the training tasks done) leaves them listed.</summary>
        [Fact]
        public void ALanguageChangeKeepsTheDailyTasksListed()
        {
            LegacyScenes.LoginOnline();
            var todo = TODOList.Instance;
            Assert.True(EngineLoop.RunUntil(() => todo.tasks != null, 300));
            var task = todo.tasks.Single();
            Assert.True(todo.ui.IsTaskActive(task));
            var language = SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
            SmartLocalization.LanguageManager.Instance.ChangeLanguage("en-US");
            try
            {
                Assert.True(todo.ui.IsTaskActive(task));
            }
            finally
            {
                SmartLocalization.LanguageManager.Instance.ChangeLanguage(language);
            }
        }
        /// <summary>A design made earlier in the day whose daily tasks (five hours of them left) are listed counts for them; one made before
        /// they began, a day before they end, does not.</summary>
        [Fact]
        public void ADesignMadeSinceTheDailyTasksBeganCountsForThem()
        {
            LegacyScenes.LoginOnline();
            var todo = TODOList.Instance;
            Assert.True(EngineLoop.RunUntil(() => todo.tasks != null, 300));
            Assert.True(todo.WasCreatedThisTODOAssignment(DateTime.Now.AddHours(-6)));
            Assert.False(todo.WasCreatedThisTODOAssignment(DateTime.Now.AddHours(-20)));
        }
        /// <summary>A user who has not finished onboarding (as one made in the app) gets the shipped training tasks; a like, a follow and the
        /// basic training (the path's reward card calls DidBasicTraining) each bring their popup and reward, and the last brings the daily tasks.</summary>
        [Fact]
        public void ANewUsersTrainingTasksAreCompletedAndTheDailyTasksFollow()
        {
            lock (_server.Store) _server.Store.users.Add(new AppServer.User { id = 510, name = "grace", password = "grace-pw", finishedOnboarding = false });
            LegacyScenes.LoginOnline("grace", "grace-pw");
            var todo = TODOList.Instance;
            Assert.Equal("Training tasks", todo.ui.headerLabel.text);
            Assert.Equal(new[] { "Finish Basic Training", "Follow a maker", "Like a design" }, todo.onboardingTasks.Select(t => t.title).OrderBy(t => t));
            void Collect(string title)
            {
                Assert.True(EngineLoop.RunUntil(() => todo.ui.currentTaskCompletePopup != null && todo.ui.currentTaskCompletePopup.taskLabel.text == title, 300));
                // The popup opens as the task's progress is sent; that reaches the server before a person could collect (the server
                // refuses to complete a task it has not seen done), so the reward is collected once it has.
                var task = todo.onboardingTasks.Single(t => t.title == title);
                Assert.True(EngineLoop.RunUntil(() => { lock (_server.Store) return _server.Store.Account("grace").taskProgress.GetValueOrDefault(task.TODOTaskId) >= task.iValue; }, 300));
                todo.ui.currentTaskCompletePopup.getRewardButton.OnClick();
                Assert.True(EngineLoop.RunUntil(() => todo.onboardingTasks.Single(t => t.title == title).done && todo.ui.currentTaskCompletePopup == null, 300));
            }
            LegacyScenes.OpenFromGallery("D-1");
            LegacyScenes.Line("click " + LegacyScenes.Selected + "LikeButton");
            Collect("Like a design");
            LegacyScenes.Line("click " + LegacyScenes.Selected + "AuthorButton");
            LegacyScenes.Line("click " + LegacyScenes.Popups + "UserPopup/FollowButton");
            Collect("Follow a maker");
            Assert.Equal(20, _server.Store.Account("grace").points);
            todo.DidBasicTraining();
            Collect("Finish Basic Training");

            LegacyScenes.WaitForCall(_server, "CompleteOnboardingTasks");
            Assert.True(EngineLoop.RunUntil(() => todo.ui.headerLabel.text == "Daily tasks", 300));
            Assert.Equal("Like a design", todo.tasks.Single().title);
            Assert.True(_server.Store.Account("grace").finishedOnboarding);
        }
        /// <summary>A training task's reward collected while the server is down (the popup gives it at once) is synced done when the
        /// server answers again, and its points then reach the user.</summary>
        [Fact]
        public void ATrainingTaskCollectedOfflineBringsItsPointsOnceSynced()
        {
            lock (_server.Store) _server.Store.users.Add(new AppServer.User { id = 510, name = "grace", password = "grace-pw", finishedOnboarding = false });
            LegacyScenes.LoginOnline("grace", "grace-pw");
            LegacyScenes.OpenFromGallery("D-1");
            LegacyScenes.Line("click " + LegacyScenes.Selected + "LikeButton");
            var todo = TODOList.Instance;
            Assert.True(EngineLoop.RunUntil(() => todo.ui.currentTaskCompletePopup != null, 300));
            int port = new Uri(_server.Address).Port;
            string kept = System.IO.Path.GetTempFileName();
            lock (_server.Store) { _server.Store.SavePath = kept; _server.Store.Save(); }
            _server.Dispose();
            todo.ui.currentTaskCompletePopup.getRewardButton.OnClick();
            Assert.True(EngineLoop.RunUntil(() => todo.onboardingTasks.Single(t => t.title == "Like a design").done && !SocialManager.IsConnectedToInternet, 3000));

            _server = AppServer.Server.Start(port, kept);
            Assert.Equal("True", LegacyScenes.WaitForCall(_server, "SyncUserTODOTask", 3000).Form["done"]);
            Assert.True(EngineLoop.RunUntil(() => _server.Store.Account("grace").points == 10, 300));
        }
        [Fact]
        public void TheOpenedDesignsCommentsAreListedAndANewCommentIsSent()
        {
            // Two comments on alan's design in the store: the second liked by both users, the first by one.
            lock (_server.Store)
            {
                _server.Store.comments.Add(new AppServer.Comment { id = 11, user = 502, design = "D-1", text = "Cool fins", date = "2024-03-03 09:00:00", rates = { [501] = 1 } });
                _server.Store.comments.Add(new AppServer.Comment { id = 12, user = 501, design = "D-1", text = "Make it taller", date = "2024-03-03 10:00:00", rates = { [501] = 1, [502] = 1 } });
                _server.Store.comments.Add(new AppServer.Comment { id = 13, user = 502, design = "D-2", text = "Too red", date = "2024-03-03 11:00:00" });
                _server.Store.Design("D-1").created = DateTime.Now.AddDays(-40).ToString("yyyy-MM-dd HH:mm:ss");
            }
            var design = LoginAndOpenADesign();
            // Its card in the gallery (hidden while its page shows) names its maker after "by"; its page says it was made a month ago.
            var card = DesignManager.Instance.wrapContent.GetComponentsInChildren<BrowserItemClick>(true).First(c => c.designInfo?.globalUID == "D-1");
            Assert.Equal(("by [c][F27B7D]alan[-][/c]", "1 month ago"), (card.labelAuthor.text, SelectedGalleryItem.Instance.creationDateLabel.text));
            Assert.Equal("D-1", LegacyScenes.WaitForCall(_server, "GetComments").Form["DesignUID"]);
            Assert.True(EngineLoop.RunUntil(() => design.commentList.Count == 2, 300));
            // The batch is sorted by likes, most liked first.
            Assert.Equal(new[] { "Make it taller", "Cool fins" }, design.commentList.Select(c => c.text));

            // ada is a member: the comment field keeps the focus, and Return sends what she typed.
            LegacyScenes.Line("type " + LegacyScenes.Selected + "CommentInput Nice rocket");
            var form = LegacyScenes.WaitForCall(_server, "AddComment").Form;
            Assert.Equal("D-1", form["DesignUID"]);
            Assert.Equal("Nice rocket", form["Text"]);
            // The comment shows at once, then takes the server's id when the reply comes.
            Assert.True(EngineLoop.RunUntil(() => _server.Store.comments.Any(c => c.text == "Nice rocket"), 300));
            int id = _server.Store.comments.Single(c => c.text == "Nice rocket").id;
            Assert.True(EngineLoop.RunUntil(() => design.commentList.Any(c => c.text == "Nice rocket" && c.id == id), 300));
            Assert.Equal(3, design.commentList.Count);
            // The page's comment list shows a row for each.
            var rows = SelectedGalleryItem.Instance.commentList.commentList.Select(c => c.commentLabel.text).ToList();
            Assert.Contains("Nice rocket", rows);
            Assert.Contains("Cool fins", rows);
            // Her own comment's edit button: the comment she sends next replaces its text.
            LegacyScenes.Line("click StartRoot/Gallery/SelectedGalleryItem/CommentList/CommentTable/12/EditButton");
            LegacyScenes.Line("type " + LegacyScenes.Selected + "CommentInput Make it much taller");
            var update = LegacyScenes.WaitForCall(_server, "UpdateComment").Form;
            Assert.Equal(("12", "Make it much taller"), (update["comment_id"], update["updated_text"]));
            Assert.True(EngineLoop.RunUntil(() => _server.Store.comments.Single(c => c.id == 12).text == "Make it much taller", 300));
            // alan's comment has an edit button too (the app's own): the server refuses her edit, which the app logs, and keeps his text.
            var logs = new List<string>();
            Application.LogCallback collect = (condition, trace, type) => logs.Add(condition);
            Application.logMessageReceived += collect;
            LegacyScenes.Line("click StartRoot/Gallery/SelectedGalleryItem/CommentList/CommentTable/11/EditButton");
            LegacyScenes.Line("type " + LegacyScenes.Selected + "CommentInput Cool wings");
            Assert.True(EngineLoop.RunUntil(() => logs.Contains("There was an error updating comment '11' on the server"), 300));
            Application.logMessageReceived -= collect;
            Assert.Equal("Cool fins", _server.Store.comments.Single(c => c.id == 11).text);

            // The divider under alan's comment (which she liked): like clears her like, dislike, then like again; each rate kept.
            const string table = "StartRoot/Gallery/SelectedGalleryItem/CommentList/CommentTable/";
            string Divider() => table + "CommentSummary(Clone)#" + (Array.FindIndex(SelectedGalleryItem.Instance.commentList.container.GetComponentsInChildren<CommentSummary>(), d => d.parentComment.commentData.id == 11) + 1) + "/";
            foreach (var (button, rate) in new[] { ("LikeButton", 0), ("DislikeButton", -1), ("LikeButton", 1) })
            {
                LegacyScenes.Line("click " + Divider() + button);
                Assert.True(EngineLoop.RunUntil(() => _server.Store.comments.Single(c => c.id == 11).rates[501] == rate, 300), button);
            }
            // Its reply is kept under it; its report too.
            LegacyScenes.Line("click " + Divider() + "ReplyButton");
            // (A reply under five letters is not sent: the popup says why.)
            LegacyScenes.Line("type " + LegacyScenes.Popups + "CommentReplyPopup/PopupRoot/TextInput Yes");
            LegacyScenes.Line("click " + LegacyScenes.Popups + "CommentReplyPopup/PopupRoot/SendButton");
            var tooShort = ReferenceManagerSplash.Instance.popupHighRoot.Find("PopupInfo").GetComponent<SimplePopup>();
            Assert.Equal(("Not sent", "Your message is too short. Please write at least 5 letters."), (tooShort.titleLabel.text, tooShort.messageLabel.text));
            LegacyScenes.Line("click " + LegacyScenes.Popups + "PopupInfo/buttonCenter");
            LegacyScenes.Line("type " + LegacyScenes.Popups + "CommentReplyPopup/PopupRoot/TextInput They are");
            LegacyScenes.Line("click " + LegacyScenes.Popups + "CommentReplyPopup/PopupRoot/SendButton");
            Assert.True(EngineLoop.RunUntil(() => _server.Store.comments.Any(c => c.text == "They are" && c.parent == 11), 300));
            LegacyScenes.Line("click " + Divider() + "ReportButton");
            LegacyScenes.Line("click " + LegacyScenes.Popups + "ReportDesignPopup/ReportOptionsScreen/Option1");
            LegacyScenes.Line("click " + LegacyScenes.Popups + "ReportDesignPopup/ReportOptionsScreen/ButtonNext");
            LegacyScenes.Line("click " + LegacyScenes.Popups + "ReportDesignPopup/ReportEmailInputScreen/ButtonOk");
            Assert.True(EngineLoop.RunUntil(() => _server.Store.reports.Any(r => r["AssetUID"] == "11" && r["type"] == ((int)EnuReportPopupType.ReportComment).ToString()), 300));
            // Her own comment's delete asks first: no keeps it, yes deletes it on the server.
            const string confirm = LegacyScenes.Selected + "DeleteCommentConfirmPanel/";
            LegacyScenes.Line("click " + table + "12/deleteButton");
            LegacyScenes.Line("click " + confirm + "NoButton");
            Assert.False(SelectedGalleryItem.Instance.deleteCommentConfirmPanel.activeSelf);
            LegacyScenes.Line("click " + table + "12/deleteButton");
            LegacyScenes.Line("click " + confirm + "YesButton");
            Assert.True(EngineLoop.RunUntil(() => !_server.Store.comments.Any(c => c.id == 12), 300));
            Assert.Equal(new[] { "12" }, _server.Calls("DeleteComment").Select(c => c["comment_id"]));
            Assert.Contains(_server.Store.comments, c => c.id == 11);
            // On her own design alan's comment has a delete too, which deletes it on the server.
            LegacyScenes.OpenFromGallery("D-2");
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find(table + "13/deleteButton") != null, 300));
            LegacyScenes.Line("click " + table + "13/deleteButton");
            LegacyScenes.Line("click " + confirm + "YesButton");
            Assert.True(EngineLoop.RunUntil(() => !_server.Store.comments.Any(c => c.id == 13), 300));
            // A comment that ends in an email address is sent too.
            LegacyScenes.Line("type " + LegacyScenes.Selected + "CommentInput Write to me at ada@mail.com");
            Assert.True(EngineLoop.RunUntil(() => _server.Store.comments.Any(c => c.text.StartsWith("Write to me at ada")), 300));
        }
        [Fact]
        public void FollowingTheAuthorFromTheirProfileSendsTheFollow()
        {
            LoginAndOpenADesign();
            LegacyScenes.Line("click " + LegacyScenes.Selected + "AuthorButton");

            var popup = PopupManager.Instance.currentUserPopup;
            Assert.NotNull(popup);
            // (The home world's characters ask for their makers' profiles too.)
            Assert.True(EngineLoop.RunUntil(() => _server.Calls("GetUserInfo").Any(c => c["UserUID"] == "502"), 600));
            Assert.True(EngineLoop.RunUntil(() => popup.descriptionLabel.text == "I build towers", 300));
            Assert.Equal("0", popup.followerCountLabel.text);

            LegacyScenes.Line("click " + LegacyScenes.Popups + "UserPopup/FollowButton");
            Assert.Equal("502", LegacyScenes.WaitForCall(_server, "FollowUser").Form["toFollowId"]);
            Assert.Equal("1", popup.followerCountLabel.text);
            Assert.True(EngineLoop.RunUntil(() => _server.Store.Followers(_server.Store.Account(502)) == 1, 300));
            // Clicked again, it unfollows.
            LegacyScenes.Line("click " + LegacyScenes.Popups + "UserPopup/FollowButton");
            Assert.Equal("502", LegacyScenes.WaitForCall(_server, "UnfollowUser").Form["toUnfollowId"]);
            Assert.Equal("0", popup.followerCountLabel.text);
            // The more menu's block button blocks alan, and clicked again unblocks him.
            var ada = _server.Store.Account("ada");
            LegacyScenes.Line("click " + LegacyScenes.Popups + "UserPopup/MoreButton");
            EngineLoop.Frames(30);
            LegacyScenes.Line("click " + LegacyScenes.Popups + "UserPopup/MoreButton/BlockUserButton");
            Assert.True(EngineLoop.RunUntil(() => ada.blocks.Contains(502), 300));
            Assert.False(popup.blockedButton.gameObject.activeSelf);
            LegacyScenes.Line("click " + LegacyScenes.Popups + "UserPopup/MoreButton");
            LegacyScenes.Line("click " + LegacyScenes.Popups + "UserPopup/MoreButton/BlockUserButton");
            Assert.True(EngineLoop.RunUntil(() => _server.Calls("UnblockUser").Any() && !ada.blocks.Contains(502), 300));
            // Its close button closes it.
            LegacyScenes.Line("click " + LegacyScenes.Popups + "UserPopup/CloseButton");
            Assert.True(popup == null);
            // Opened again, the more menu's report button closes it and opens the report on alan, its reasons with their icons.
            LegacyScenes.Line("click " + LegacyScenes.Selected + "AuthorButton");
            LegacyScenes.Line("click " + LegacyScenes.Popups + "UserPopup/MoreButton");
            LegacyScenes.Line("click " + LegacyScenes.Popups + "UserPopup/MoreButton/ReportUserButton");
            Assert.True(PopupManager.Instance.currentUserPopup == null);
            var report = PopupManager.Instance.currentReportPopup;
            Assert.Equal("Herojis_Swearing", report.reportOptionsScreen.optionsIcon[0].spriteName);
        }

        [Fact]
        public void TheLoginsNewsIsShownItsVideoPlaysAndClosingItTellsTheServer()
        {
            LegacyScenes.LoginOnline();
            var news = NewsManager.Instance;
            Assert.True(news.newsModal.activeSelf);
            var item = news.newsItemGrid.GetComponentsInChildren<NewsItem>(true).Single();
            Assert.Equal("Space week", item.titleLabel.text);
            Assert.Equal("Build a rocket", item.messageLabel.text);

            // J79: its video (5 s) plays in the video popup as it shows: stop and play, a seek by the slider, the end (the replay
            // cover), replay; closing it posts how long it was watched.
            const string popup = "PopupCanvas/UnityVideoPlayPopup/";
            LegacyScenes.Line("click Cameras/PopupsCamera/NewsModal/Scroll View/Grid/NewsItem");
            var video = Doozy.Engine.UI.UIPopup.VisiblePopups.Single(p => p.PopupName == "UnityVideoPlayPopup").GetComponent<CyneRa.UI.UnityVideoPlayPopup>();
            Assert.True(EngineLoop.RunUntil(() => video.HasInit, 300));
            Assert.False(video.loadingIndicator.activeSelf);
            EngineLoop.RunFor(1.5f);
            LegacyScenes.Line("click " + popup + "stopOrPlayButton");
            Assert.False(video.IsPlaying);
            Assert.Equal("00:01/00:05", video.videoProgressText.text);
            LegacyScenes.Line("click " + popup + "stopOrPlayButton");
            LegacyScenes.Line("type " + popup + "videoSlider 0.6");
            Assert.Equal(3.0, video.unityVideoPlayer.time, 1);
            EngineLoop.RunFor(2.5f);
            Assert.True(video.HasFinishedPlaying && video.replayCover.activeSelf);
            Assert.Equal("00:05/00:05", video.videoProgressText.text);
            LegacyScenes.Line("click " + popup + "replayButton");
            Assert.True(video.IsPlaying && !video.replayCover.activeSelf);
            // Watched to its last frame: 4 whole seconds.
            Assert.Equal(4, video.WatchedSeconds);
            LegacyScenes.Line("click " + popup + "backButton");
            Assert.False(Doozy.Engine.UI.UIPopup.AnyPopupVisible);
            Assert.Equal("4", LegacyScenes.WaitForCall(_server, "UserPlayedVideo").Form["watchedSeconds"]);
            Assert.True(EngineLoop.RunUntil(() => _server.Store.videosPlayed.Count == 1, 300));

            LegacyScenes.Line("click Cameras/PopupsCamera/NewsModal/CloseButton");
            Assert.False(news.newsModal.activeSelf);
            Assert.Equal("7", LegacyScenes.WaitForCall(_server, "CloseNewsForUser").Form["idsToClose"]);
            Assert.Contains(7, NotificationsManager.Instance.notificationIdsClosed);
            Assert.True(EngineLoop.RunUntil(() => _server.Store.Account("ada").closedNews.Contains(7), 300));
        }

        // A video streamed from a url with no file extension (as a challenge's video opens the popup): closing its popup still
        // tells the server it was played.
        [Fact]
        public void AVideoWhoseUrlHasNoExtensionIsRecordedWhenClosed()
        {
            _server.Store.files["assets/video/space_week"] = _server.Store.files["assets/video/space_week.mp4"];
            LegacyScenes.LoginOnline();
            Custom.Tool.PopupGenerator.ShowViewPopup("UnityVideoPlayPopup", _server.Address + "assets/video/space_week");
            EngineLoop.Frames(2);
            var video = Doozy.Engine.UI.UIPopup.VisiblePopups.Single(p => p.PopupName == "UnityVideoPlayPopup").GetComponent<CyneRa.UI.UnityVideoPlayPopup>();
            Assert.True(EngineLoop.RunUntil(() => video.HasInit, 300));
            LegacyScenes.Line("click PopupCanvas/UnityVideoPlayPopup/backButton");
            Assert.False(Doozy.Engine.UI.UIPopup.AnyPopupVisible);
            LegacyScenes.WaitForCall(_server, "UserPlayedVideo");
            Assert.True(EngineLoop.RunUntil(() => _server.Store.videosPlayed.Count == 1, 300));
        }

        // A teacher's pause (the seed's, for hedy): the notification poll starts the listening for it, and the app stops with its popup,
        // whose panel holds back a press on the world (the stadium's door, locked for her) until the pause is over.
        [Fact]
        public void ATeachersPauseStopsTheAppWithItsPopup()
        {
            LegacyScenes.LoginOnline("hedy", "hedy-pw");
            Assert.True(EngineLoop.RunUntil(() => PauseManager.Instance.IsPaused, 600));
            Assert.Equal(0f, Time.timeScale);
            var pause = Doozy.Engine.UI.UIPopup.VisiblePopups.Single(p => p.PopupName == "AppPausePopup");
            Assert.Equal("Your teacher has paused the app.", ((CyneRa.UI.AppPausePopup)pause).text.text);
            // As it shows it holds the app back with the input blocker, as it hides it frees it.
            var blocker = ReferenceManagerSplash.Instance.uiBlockerInvisible;
            Assert.True(blocker.activeSelf);
            var notice = ChallengeManager.Instance.popupTutorialUnlockedAt;
            foreach (var line in new[] { LegacyScenes.CloseNews, "mouse 579 817", "down", "up" }) LegacyScenes.Line(line);
            Assert.False(notice.activeSelf);
            lock (_server.Store) _server.Store.notifications.Add(new AppServer.Notification { id = 903, user = 503, type = "super_pause", text = "stop", created = AppServer.Store.Now() });
            Assert.True(EngineLoop.RunUntil(() => !PauseManager.Instance.IsPaused, 300, 0.5f));
            EngineLoop.RunFor(1f);
            Assert.False(blocker.activeSelf);
            foreach (var line in new[] { "mouse 579 817", "down", "up" }) LegacyScenes.Line(line);
            Assert.True(notice.activeSelf);
        }

        // The makers' message asking a teacher-like user (alan, who manages the school's planets) whether they teach: its banner opens the teacher trial offer.
        [Fact]
        public void TheTeacherPromptsBannerOpensTheTeacherTrialOffer()
        {
            LegacyScenes.LoginOnline("alan", "alan-pw");
            var notifications = NotificationsManager.Instance;
            Assert.True(EngineLoop.RunUntil(() => notifications.inAppNotificationObject.activeSelf && notifications.currentlyDisplayedInAppNotification?.name == "IsTeacherPrompt1", 600));
            LegacyScenes.Line("click SocialManagers/NotificationsManager/inAppNotificationObject");
            var offer = Doozy.Engine.UI.UIPopup.VisiblePopups.Single(p => p.PopupName == "TeacherTrialPopup");
            Assert.StartsWith("Are you a teacher?", offer.transform.Find("Message").GetComponent<TMPro.TextMeshProUGUI>().text);
            // Its yes opens the teacher and school form; sent, the form's button says how it went (the trial service is not on this machine).
            LegacyScenes.Line("click PopupCanvas/TeacherTrialPopup/yesButton");
            const string form = "PopupCanvas/TeacherAndSchoolInformationPopup/";
            var sent = Player.Commands.FindPath(form + "sendMessageButton/Text").GetComponent<TMPro.TextMeshProUGUI>();
            Assert.Equal("Send", sent.text);
            // Its message of a wrong field shows only once a field is wrong (the school's left empty), until the field is typed.
            var wrong = sent.transform.parent.parent.Find("wrongInformationText").GetComponent<TMPro.TMP_Text>();
            Assert.False(wrong.gameObject.activeSelf);
            LegacyScenes.Line("type " + form + "teacherName Alan T");
            LegacyScenes.Line("click " + form + "sendMessageButton");
            Assert.Equal((true, "Please enter school name"), (wrong.gameObject.activeSelf, wrong.text));
            LegacyScenes.Line("type " + form + "schoolName Hilltop School");
            Assert.False(wrong.gameObject.activeSelf);
            LegacyScenes.Line("click " + form + "sendMessageButton");
            Assert.True(EngineLoop.RunUntil(() => sent.text == "Fail to create trial, please try again", 600), sent.text);
            // Its close leaves the offer, whose own close frees the screen.
            LegacyScenes.Line("click " + form + "closeButton");
            Assert.Equal(new[] { "TeacherTrialPopup" }, Doozy.Engine.UI.UIPopup.VisiblePopups.Select(p => p.PopupName));
            LegacyScenes.Line("click PopupCanvas/TeacherTrialPopup/CloseButton");
            Assert.False(Doozy.Engine.UI.UIPopup.AnyPopupVisible || ReferenceManagerSplash.Instance.uiBlockerInvisible.activeSelf);
        }

        [Fact]
        public void AMakersMessageWithALinkOpensItFromItsPopup()
        {
            lock (_server.Store)
                _server.Store.notifications.Add(new AppServer.Notification { id = 88, user = 501, type = "direct_message", name = "Guide", text = "A message from the makers", message = "Our new guide: https://help.vendor.example/guide", created = "2024-03-12 09:00:00" });
            LegacyScenes.LoginOnline();
            var notifications = NotificationsManager.Instance;
            Assert.True(EngineLoop.RunUntil(() => notifications.inAppNotificationObject.activeSelf && notifications.currentlyDisplayedInAppNotification?.id == 88, 600));
            // The banner opens the message; a click on the popup's body opens its link and closes it.
            LegacyScenes.Line("click SocialManagers/NotificationsManager/inAppNotificationObject");
            var popup = ReferenceManagerSplash.Instance.popupHighRoot.Find("PopupInfo").GetComponent<SimplePopup>();
            Assert.Equal("https://help.vendor.example/guide", popup.onClickUrl);
            LegacyScenes.Line("click " + LegacyScenes.Popups + "PopupInfo/Body");
            EngineLoop.Frame();
            Assert.True(popup == null);
        }

        [Fact]
        public void TheNotificationPollCountsTheUnreadAndQueuesTheNewOnes()
        {
            // Two unread notifications for ada in the store: one of a kind this build knows, one it does not.
            lock (_server.Store)
            {
                _server.Store.notifications.Add(new AppServer.Notification { id = 81, user = 501, type = "design_like", text = "alan liked your design", design = "D-2", created = "2024-03-03 09:00:00" });
                _server.Store.notifications.Add(new AppServer.Notification { id = 82, user = 501, type = "unknown_kind", text = "?", created = "2024-03-03 09:00:00" });
            }
            LegacyScenes.LoginOnline();
            var notifications = NotificationsManager.Instance;
            Assert.True(EngineLoop.RunUntil(() => notifications.unreadNotificationCount == 2, 600));
            Assert.True(UserSettings.Instance.unreadNotificationsBadge.activeSelf);
            // A kind this build knows is kept (shown, or queued while the editor is open); one it does not is ignored.
            var kept = notifications.inAppNotifications.Concat(notifications.queuedNotifications).ToList();
            Assert.Contains(kept, n => n.id == 81 && n.type == "design_like" && n.target_uid == "D-2");
            Assert.DoesNotContain(kept, n => n.id == 82);
            // Its banner's close button closes it, which the server keeps.
            Assert.True(EngineLoop.RunUntil(() => notifications.inAppNotificationObject.activeSelf && notifications.currentlyDisplayedInAppNotification?.id == 81, 600));
            LegacyScenes.Line("click SocialManagers/NotificationsManager/inAppNotificationObject/CloseButton");
            Assert.Equal("81", LegacyScenes.WaitForCall(_server, "CloseInAppNotification").Form["notification_id"]);
            Assert.True(EngineLoop.RunUntil(() => !notifications.inAppNotificationObject.activeSelf, 300));
        }

        [Fact]
        public void TheProfilesMessagesButtonListsTheGroupsAndARowOpensItsMessages()
        {
            // ada commented twice on alan's design and hedy once, ada liked it, then followed him (newer than the makers' message the seed holds for him).
            lock (_server.Store)
            {
                _server.Store.notifications.Add(new AppServer.Notification { id = 85, user = 502, from = 501, type = "design_comment", text = "ada commented on your design", design = "D-1", created = "2024-03-10 11:00:00" });
                _server.Store.notifications.Add(new AppServer.Notification { id = 86, user = 502, from = 501, type = "design_comment", text = "ada commented on your design", design = "D-1", created = "2024-03-10 12:00:00" });
                _server.Store.comments.Add(new AppServer.Comment { id = 21, user = 503, design = "D-1", text = "Nice colours", date = "2024-03-10 12:30:00", parent = 0 });
                _server.Store.notifications.Add(new AppServer.Notification { id = 87, user = 502, from = 503, type = "design_comment", text = "hedy commented on your design", design = "D-1", comment = 21, created = "2024-03-10 12:30:00" });
                _server.Store.notifications.Add(new AppServer.Notification { id = 83, user = 502, from = 501, type = "design_like", text = "ada liked your design", design = "D-1", created = "2024-03-11 09:00:00" });
                _server.Store.notifications.Add(new AppServer.Notification { id = 84, user = 502, from = 501, type = "new_follower", text = "ada follows you", created = "2024-03-12 09:00:00" });
            }
            LegacyScenes.LoginOnline("alan", "alan-pw");
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "MeTab");
            // The messages filter, on the profile page, is the messages button: it opens the page.
            var settings = UserSettings.Instance;
            string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
            LegacyScenes.Line("click " + PathOf(settings.buttonMessagesPopup.transform));
            Assert.True(settings.messagesPanel.activeSelf);
            // Each page button shows its page alone (the one it deselects hides its own), each with its name.
            foreach (var page in new[] { "ButtonSettings", "ButtonParent", "ButtonMessages" }) LegacyScenes.Line("click " + LegacyScenes.Profile + "ProfileButtons/" + page);
            Assert.Equal(new[] { false, false, false, true }, new[] { settings.profileSettings, settings.settingsSettings, settings.parentStartPanel, settings.messagesPanel }.Select(p => p.activeSelf));
            Assert.Equal("Settings", settings.buttonSettings.GetComponentInChildren<UILabel>().text);
            var rows = NotificationsManager.Instance.messageScroller.wrapContent.GetComponentsInChildren<NotificationDisplay>(true);
            Assert.True(EngineLoop.RunUntil(() => rows[2].groupNotification != null, 600));
            // Pressed again it offers the groups: the likes chosen list the like alone; all, every group again.
            foreach (var group in new[] { "Likes", "All" })
            {
                LegacyScenes.Line("click " + LegacyScenes.Profile + "ProfileButtons/ButtonMessages");
                // Each group's choice is named (not the page's 'Messages').
                Assert.Equal(group, GameObject.Find(LegacyScenes.Profile + "MessagesScreen/FilterGrid/" + group + "/label").GetComponent<UILabel>().text);
                // They open over the button (placed through the camera that draws it).
                Assert.True(Vector3.Distance(settings.buttonMessagesPopup.transform.position, settings.buttonMessagesPopup.buttonGrid.transform.position) < 0.01f);
                LegacyScenes.Line("click " + LegacyScenes.Profile + "MessagesScreen/FilterGrid/" + group);
                Assert.True(EngineLoop.RunUntil(() => rows[0].textLabel.text == (group == "Likes" ? "ada liked Tower" : "ada follows you") && rows[1].gameObject.activeSelf == (group == "All"), 600), group);
            }
            Assert.Equal("All", settings.buttonMessagesPopup.selectedLabel.text);
            Assert.True(EngineLoop.RunUntil(() => rows[2].groupNotification != null, 600));
            // Newest first, each with its group's icon (the code's order: the follow's group has none of its own).
            Assert.Equal(("ada follows you", "notification_heart"), (rows[0].textLabel.text, rows[0].iconSprite.spriteName));
            Assert.Equal(("ada liked Tower", "notification_chat"), (rows[1].textLabel.text, rows[1].iconSprite.spriteName));
            // Three comments by two people; the makers' message is no group (it comes as a banner).
            Assert.Equal("hedy and 1 other person commented on Tower", rows[2].textLabel.text);
            Assert.True(EngineLoop.RunUntil(() => !rows[3].gameObject.activeSelf, 60));

            LegacyScenes.Line("click Cameras/PopupsCamera/ProfileMasterPanel/MessagesScreen/MessageScroller/WrapContent/Row1");
            var message = NotificationsManager.Instance.messageScroller.selectedMessageScroll.wrapContent.GetComponentInChildren<SelectedNotificationDisplay>(true);
            Assert.True(EngineLoop.RunUntil(() => message.textLabel.text.StartsWith("ada liked Tower"), 600), message.textLabel.text);

            // The follower's message: its follow button follows ada back.
            const string selected = "Cameras/PopupsCamera/ProfileMasterPanel/MessagesScreen/SelectedMessageScroller/WrapContent/";
            LegacyScenes.Line("click Cameras/PopupsCamera/ProfileMasterPanel/MessagesScreen/MessageScroller/WrapContent/Row0");
            Assert.True(EngineLoop.RunUntil(() => message.textLabel.text.StartsWith("ada started following you") && message.followButton.activeSelf, 600), message.textLabel.text);
            LegacyScenes.Line("click " + selected + message.name + "/followButton");
            Assert.Equal("501", LegacyScenes.WaitForCall(_server, "FollowUser").Form["toFollowId"]);
            // A comment's message: its reply button opens the reply popup, whose text is sent as a reply to that comment.
            LegacyScenes.Line("click Cameras/PopupsCamera/ProfileMasterPanel/MessagesScreen/MessageScroller/WrapContent/Row2");
            Assert.True(EngineLoop.RunUntil(() => message.textLabel.text.Contains("commented") && message.commentButtons.activeSelf, 600), message.textLabel.text);
            // hedy's comment: its like, like again (cleared) and dislike are kept on it, its report too.
            foreach (var (button, rate) in new[] { ("LikeButton", 1), ("LikeButton", 0), ("DislikeButton", -1) })
            {
                LegacyScenes.Line("click " + selected + message.name + "/commentButtons/" + button);
                Assert.True(EngineLoop.RunUntil(() => _server.Store.comments.Single(c => c.id == 21).rates.GetValueOrDefault(502, 9) == rate, 300), button);
            }
            LegacyScenes.Line("click " + selected + message.name + "/commentButtons/ReportButton");
            LegacyScenes.Line("click " + LegacyScenes.Popups + "ReportDesignPopup/ReportOptionsScreen/Option1");
            LegacyScenes.Line("click " + LegacyScenes.Popups + "ReportDesignPopup/ReportOptionsScreen/ButtonNext");
            LegacyScenes.Line("click " + LegacyScenes.Popups + "ReportDesignPopup/ReportEmailInputScreen/ButtonOk");
            Assert.True(EngineLoop.RunUntil(() => _server.Store.reports.Any(r => r["AssetUID"] == "21" && r["type"] == ((int)EnuReportPopupType.ReportComment).ToString()), 300));
            LegacyScenes.Line("click " + selected + message.name + "/commentButtons/ReplyButton");
            LegacyScenes.Line("type " + LegacyScenes.Popups + "CommentReplyPopup/PopupRoot/TextInput Thanks!");
            LegacyScenes.Line("click " + LegacyScenes.Popups + "CommentReplyPopup/PopupRoot/SendButton");
            var reply = LegacyScenes.WaitForCall(_server, "AddComment").Form;
            Assert.Equal(("D-1", "Thanks!"), (reply["DesignUID"], reply["Text"]));
            Assert.NotEqual("0", reply["replyToId"]);

            // The groups opened are marked read on the server: read still when alan logs in again.
            Assert.True(EngineLoop.RunUntil(() => _server.Calls("MarkGroupNotificationAsRead").Any(c => c["groupNotificationId"] == "83"), 600));
            LegacyScenes.LoginOnline("alan", "alan-pw");
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "MeTab");
            LegacyScenes.Line("click Cameras/PopupsCamera/ProfileMasterPanel/ProfileButtons/ButtonMessages");
            rows = NotificationsManager.Instance.messageScroller.wrapContent.GetComponentsInChildren<NotificationDisplay>(true);
            Assert.True(EngineLoop.RunUntil(() => rows[2].groupNotification != null, 600));
            Assert.All(rows.Take(3), r => Assert.True(r.groupNotification.read));
            // His dislike of hedy's comment is kept: her message shows it again.
            LegacyScenes.Line("click Cameras/PopupsCamera/ProfileMasterPanel/MessagesScreen/MessageScroller/WrapContent/Row2");
            message = NotificationsManager.Instance.messageScroller.selectedMessageScroll.wrapContent.GetComponentInChildren<SelectedNotificationDisplay>(true);
            Assert.True(EngineLoop.RunUntil(() => message.textLabel.text.Contains("Nice colours") && message.dislikeSprite.spriteName == "dislikeSpriteSolid", 600), message.dislikeSprite.spriteName);
            // Its close button closes the page, back on the profile page; the messages button opens it again.
            LegacyScenes.Line("click Cameras/PopupsCamera/ProfileMasterPanel/MessagesScreen/CloseButton");
            Assert.True(!UserSettings.Instance.messagesPanel.activeSelf && UserSettings.Instance.profileSettings.activeInHierarchy);
            LegacyScenes.Line("click Cameras/PopupsCamera/ProfileMasterPanel/ProfileButtons/ButtonMessages");
            Assert.True(UserSettings.Instance.messagesPanel.activeSelf);
            // A press on hedy's message opens its design, the page closed; the design's back brings the page back with her message.
            Assert.True(EngineLoop.RunUntil(() => rows[2].groupNotification != null, 600));
            LegacyScenes.Line("click Cameras/PopupsCamera/ProfileMasterPanel/MessagesScreen/MessageScroller/WrapContent/Row2");
            Assert.True(EngineLoop.RunUntil(() => message.textLabel.text.Contains("Nice colours"), 600));
            LegacyScenes.Line("click " + selected + message.name);
            Assert.True(DesignManager.Instance.selectedGalleryItemRoot.activeSelf && DesignManager.Instance.selectedDesign.globalUID == "D-1");
            Assert.False(UserSettings.Instance.messagesPanel.activeSelf);
            LegacyScenes.Line("click " + LegacyScenes.Selected + "BackButton");
            Assert.True(UserSettings.Instance.messagesPanel.activeSelf && message.textLabel.text.Contains("Nice colours"));
            // The profile's back leaves the home world alone; the messages button opens the page again with its lists; the gallery tab leaves the gallery alone.
            settings = UserSettings.Instance;
            LegacyScenes.Line("click " + LegacyScenes.Profile + "BackButton");
            Assert.True(EngineLoop.RunUntil(() => IsoWorld.Instance.isoWorldRoot.activeInHierarchy, 300));
            Assert.False(settings.messagesPanel.activeInHierarchy);
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "MeTab");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "ProfileButtons/ButtonMessages");
            Assert.True(EngineLoop.RunUntil(() => settings.messagesPanel.activeInHierarchy && rows[2].gameObject.activeInHierarchy, 600));
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "GalleryTab");
            Assert.False(settings.messagesPanel.activeInHierarchy);
        }

        // A reward's points (the gallery search's, once) are kept: the profile's bar fills with them, and they are hers on the next login.
        [Fact]
        public void ARewardsPointsAreTheUsersOnTheNextLogin()
        {
            LegacyScenes.LoginOnline();
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "GalleryTab");
            LegacyScenes.Line("type StartRoot/uiBarsHomeScreenCamera/GallerySearch/SearchInput rocket");
            Assert.Equal("search_gallery", LegacyScenes.WaitForCall(_server, "AwardPoints").Form["completionName"]);
            // 450 points and 10 more: level 3 (400 to 600), the star flown to the bar.
            Assert.True(EngineLoop.RunUntil(() => UserSettings.Instance.profileSettingsPointsLabel.text == "60/200", 600), UserSettings.Instance.profileSettingsPointsLabel.text);
            Assert.Equal(460, _server.Store.Account("ada").points);

            LegacyScenes.LoginOnline();
            Assert.Equal("60/200", UserSettings.Instance.profileSettingsPointsLabel.text);
        }

        // A reward that reaches a new level shows its stinger, which credits the level's tokens: the stand-in gives none, so alan keeps his 4.
        [Fact]
        public void AReachedLevelsStingerCreditsNoTokensTheServerDidNotGive()
        {
            lock (_server.Store) _server.Store.Account("alan").points = 390;
            LegacyScenes.LoginOnline("alan", "alan-pw");
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "GalleryTab");
            LegacyScenes.Line("type StartRoot/uiBarsHomeScreenCamera/GallerySearch/SearchInput rocket");
            Assert.True(EngineLoop.RunUntil(() => LevelUpStinger.Instance.levelNumberTextMesh.text == "3", 900));
            Assert.Equal((4, 4), (SocialManager.Instance.tokens, _server.Store.Account("alan").tokens));
            // Once it has grown, the level's name shows.
            Assert.True(EngineLoop.RunUntil(() => LevelUpStinger.Instance.levelNameTextMesh.gameObject.activeInHierarchy, 600));
            // Over the home world it holds presses back: the portal asks nothing.
            bool Asked() => Doozy.Engine.UI.UIPopup.VisiblePopups.Exists(p => p.PopupName == "HomeToPlanetConfirmPopup");
            foreach (var line in new[] { LegacyScenes.CloseNews, "click " + LegacyScenes.TopBar + "ChallengeTab", "mouse 1598 736", "down", "up" }) LegacyScenes.Line(line);
            EngineLoop.RunFor(4f);
            Assert.False(Asked());
            // Its rewards button slides it over to its rewards; a press on its exit (top right) closes it, and the blocker with it.
            LegacyScenes.Line("click StartRoot/LevelUpStinger/rootObject/rewardsButton");
            Assert.True(EngineLoop.RunUntil(() => LevelUpStinger.Instance.rootObject.transform.position.x < -3.4f, 300));
            foreach (var line in new[] { "mouse 1824 972", "down", "up" }) LegacyScenes.Line(line);
            Assert.False(LevelUpStinger.Instance.IsVisible || UserSettings.Instance.uiBlocker.activeSelf || LevelUpStinger.Instance.moneyBoxObject.activeInHierarchy);
            // Then it asks for the planet's code.
            foreach (var line in new[] { "mouse 1598 736", "down", "up" }) LegacyScenes.Line(line);
            Assert.True(EngineLoop.RunUntil(Asked, 600));
        }
    }
}
