using System;
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using Xunit;

namespace Tests.LegacySocial
{
    /// <summary>J48: the gallery's search and tabs, as a user logged in to the app server stand-in types it.</summary>
    public class GalleryTests : IDisposable
    {
        readonly AppServer.Server _server = LegacyScenes.Serve();

        public void Dispose()
        {
            LegacyScenes.Stop(_server);
            LegacyScenes.Cleanup();
        }

        // A user's first design, made and left in the editor, is saved online with its pictures: put under the asset root and their places
        // kept on the design, which lists them; the server keeps that the user has made one.
        [Fact]
        public void AFirstSavedDesignsPicturesAreKeptWithIt()
        {
            lock (_server.Store) _server.Store.users.Add(new AppServer.User { id = 510, name = "grace", password = "grace-pw" });
            LegacyScenes.LoginOnline("grace", "grace-pw");
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "DesignTab");
            EngineLoop.RunFor(1f);
            LegacyScenes.Line("click StartRoot/FreeDesignPanel/ModularButtons/ShaperButton");
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() != null, 300));
            string uid = ShapeManager.Instance.GetDesign().globalUID;
            LegacyScenes.Line("click StartRoot/ShapePanel/shape3DInShapePanelGrid/005");
            EngineLoop.Frames(30);
            LegacyScenes.Line("click Cameras/PopupsCamera/backButton");

            var form = LegacyScenes.WaitForCall(_server, "SetDesignImageUrls", 1200).Form;
            Assert.Equal(uid, form["DesignUID"]);
            Assert.True(EngineLoop.RunUntil(() => _server.Store.Design(uid)?.thumbnail == form["ThumbnailUrl"], 300));
            Assert.Equal("img/design/thumbnail/" + uid.Substring(0, 3) + "/" + uid + ".jpg", form["ThumbnailUrl"]);
            Assert.True(_server.Store.files.ContainsKey("assets/" + form["ThumbnailUrl"]) && _server.Store.files.ContainsKey("assets/" + form["PictureUrl"]));
            LegacyScenes.WaitForCall(_server, "UserCreatedFirstDesign");
            Assert.True(EngineLoop.RunUntil(() => _server.Store.Account("grace").createdFirstDesign, 300));
        }

        [Fact]
        public void ASearchSendsTheWordsAndListsTheStoredDesignsThatHoldThem()
        {
            LegacyScenes.LoginOnline();
            var designs = DesignManager.Instance;

            // On the gallery of everyone's designs (the user's own designs are searched on the device): the stand-in's four.
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "GalleryTab");
            Assert.True(EngineLoop.RunUntil(() => designs.searchedDesigns.Count(d => d != null) == 4, 600));
            // A cell's heart likes its design (the server keeps it), and pressed again clears the like.
            BrowserItemClick cell = null;
            Assert.True(EngineLoop.RunUntil(() => (cell = designs.wrapContent.GetComponentsInChildren<BrowserItemClick>().SingleOrDefault(c => c.designInfo?.globalUID == "D-1")) != null, 300));
            var heart = "click StartRoot/homePageCamera/GalleryRoot/GalleryGrid/GalleryWrapContent/" + cell.name + "/likeButton";
            LegacyScenes.Line(heart);
            Assert.True(EngineLoop.RunUntil(() => _server.Store.Likes(_server.Store.Design("D-1")) == 1, 300));
            LegacyScenes.Line(heart);
            Assert.True(EngineLoop.RunUntil(() => _server.Store.Likes(_server.Store.Design("D-1")) == 0, 300));
            LegacyScenes.Line("type StartRoot/uiBarsHomeScreenCamera/GallerySearch/SearchInput rocket");

            Assert.True(EngineLoop.RunUntil(() => _server.Calls("GetMatchingLevels").Any(r => r.Form["Keywords"] == "rocket"), 300));
            Assert.True(EngineLoop.RunUntil(() => designs.searchedDesigns.Count(d => d != null) == 2, 600));
            // The most viewed first, as the gallery sorts ("hot").
            Assert.Equal(new[] { "Red rocket", "Moon rocket" }, designs.searchedDesigns.Where(d => d != null).Select(d => d.title));
            Assert.Equal(new[] { "ada", "alan" }, designs.searchedDesigns.Where(d => d != null).Select(d => d.authorName));
            // The gallery's first cell shows the first design found.
            Assert.True(EngineLoop.RunUntil(() => designs.GetBrowserItemByIndex(0).designInfo?.globalUID == "D-2", 300));
            // The search's clear button: the whole gallery again, the button gone.
            LegacyScenes.Line("click StartRoot/uiBarsHomeScreenCamera/GallerySearch/ClearResultsButton");
            Assert.True(EngineLoop.RunUntil(() => designs.searchedDesigns.Count(d => d != null) == 4, 600));
            Assert.False(designs.buttonClearResultsObject.activeSelf);
            // The scope's choices list the gallery by the one chosen: mine, her own two; then the type's: blocks (voxel), the one of them.
            Func<string[]> titles = () => designs.wrapContent.GetComponentsInChildren<BrowserItemClick>().Where(c => c.designInfo != null).Select(c => c.designInfo.title).OrderBy(t => t).ToArray();
            foreach (var (options, choice, listed) in new[] { ("searchScopeOptions", "mine", new[] { "Points game", "Red rocket" }), ("searchTypeOptions", "Voxel", new[] { "Points game" }) })
            {
                LegacyScenes.Line("click StartRoot/uiBarsHomeScreenCamera/" + options);
                LegacyScenes.Line("click StartRoot/uiBarsHomeScreenCamera/" + options.Replace("Options", "Choices") + "/Grid/" + choice);
                Assert.True(EngineLoop.RunUntil(() => titles().SequenceEqual(listed), 600), string.Join(",", titles()));
            }
        }

        /// <summary>The gallery of everyone's designs, with that many more in the stand-in's data, open with its first page of 30.</summary>
        DesignManager GalleryWithMoreDesigns(int count)
        {
            lock (_server.Store)
                for (int i = 0; i < count; i++)
                    _server.Store.designs.Add(new AppServer.Design { uid = "X-" + i, title = "Extra " + i, owner = 502, views = 1, created = "2024-03-01 10:00:00", modified = "2024-03-02 10:00:00" });
            LegacyScenes.LoginOnline();
            var designs = DesignManager.Instance;
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "GalleryTab");
            Assert.True(EngineLoop.RunUntil(() => designs.searchedDesigns.Count(d => d != null) == 30, 600));
            return designs;
        }

        [Fact]
        public void ADragOrTheWheelOverTheGalleryScrollsItsRowsOnToItsEndAndBack()
        {
            var designs = GalleryWithMoreDesigns(40);

            // Dragged up from its first row (across the middle of the screen), the gallery follows the pointer and brings its later rows in,
            // a row of cells at a time; past the first page's 30 designs the next page is asked for, and the last rows' cells show the last designs.
            for (int i = 0; i < 2; i++)
                foreach (var line in new[] { "mouse 960 540", "down", "mouse 960 700", "mouse 960 1000", "up" })
                {
                    LegacyScenes.Line(line);
                    EngineLoop.RunFor(0.1f);
                }
            Assert.True(EngineLoop.RunUntil(() => _server.Calls("GetMatchingLevels").Any(r => r.Int("Offset") > 0), 600));
            Assert.True(EngineLoop.RunUntil(() => designs.searchedDesigns.Count(d => d != null) == 44, 600));
            Assert.True(EngineLoop.RunUntil(() => Enumerable.Range(36, 8).All(i => designs.GetBrowserItemByIndex(i)?.designInfo == designs.searchedDesigns[i]), 600));

            // Dragged on past them: the empty page asked for as the 60th cell comes in ends the gallery, whose scroll bar takes the view
            // back over its last row, and the cells past it are hidden.
            for (int i = 0; i < 2; i++)
                foreach (var line in new[] { "mouse 960 540", "down", "mouse 960 1000", "up" })
                {
                    LegacyScenes.Line(line);
                    EngineLoop.RunFor(0.1f);
                }
            Assert.True(EngineLoop.RunUntil(() => designs.wrapContent.GetComponentsInChildren<BrowserItemClick>().Select(c => c.designInfo).SequenceEqual(designs.searchedDesigns.Skip(40)), 600));
            Assert.Equal(-1000f, designs.gridPanel.GetComponent<UIPanel>().clipOffset.y, 1);

            // The wheel turned up over it brings the first rows back.
            LegacyScenes.Line("mouse 960 540");
            for (int i = 0; i < 8; i++)
            {
                LegacyScenes.Line("scroll 5");
                EngineLoop.RunFor(0.5f);
            }
            Assert.True(EngineLoop.RunUntil(() => Enumerable.Range(0, 8).All(i => designs.GetBrowserItemByIndex(i)?.designInfo == designs.searchedDesigns[i]), 600));
        }

        [Fact]
        public void ADragPastTheGallerysLastRowStopsThere()
        {
            var designs = GalleryWithMoreDesigns(27);

            // Dragged up a row at a time to its eighth row, whose page of 3 designs is the last, and on: the view stays over that row.
            LegacyScenes.Line("mouse 960 540");
            LegacyScenes.Line("down");
            for (int row = 1; row <= 10; row++)
            {
                LegacyScenes.Line("mouse 960 " + (540 + row * 100));
                EngineLoop.RunFor(0.1f);
                if (row == 7) Assert.True(EngineLoop.RunUntil(() => designs.searchedDesigns.Count(d => d != null) == 31, 600));
            }
            LegacyScenes.Line("up");
            Assert.Equal(-700f, designs.gridPanel.GetComponent<UIPanel>().clipOffset.y);
            Assert.Equal(designs.searchedDesigns[30], designs.GetBrowserItemByIndex(30).designInfo);
        }

        [Fact]
        public void TheSelectedDesignsAuthorLineListsTheMakersDesignsAndTheGalleryTabGoesBack()
        {
            LegacyScenes.LoginOnline();
            var designs = DesignManager.Instance;
            LegacyScenes.OpenFromGallery("D-1");

            // The author line: the other maker's tab, with alan's two designs.
            LegacyScenes.Line("click StartRoot/Gallery/SelectedGalleryItem/BaseAuthorLabel");
            Assert.True(EngineLoop.RunUntil(() => _server.Calls("GetMatchingLevels").Any(r => r["OwnerUID"] == "502"), 300));
            Assert.True(EngineLoop.RunUntil(() => designs.searchedDesigns.Count(d => d != null) == 2, 600));
            Assert.All(designs.searchedDesigns.Where(d => d != null), d => Assert.Equal("alan", d.authorName));
            Assert.True(designs.isOtherUserDesigns);
            // The search box names him (its label, its words empty).
            Assert.Equal(("", "alan"), (GallerySearch.Instance.searchInput.value, GallerySearch.Instance.searchInput.label.text));

            // The gallery's tab: everyone's designs again.
            LegacyScenes.Line("click StartRoot/uiBarsHomeScreenCamera/GalleryTabs/buttonGallery");
            Assert.True(EngineLoop.RunUntil(() => designs.searchedDesigns.Count(d => d != null) == 4, 600));
            Assert.False(designs.isOtherUserDesigns);

            // His profile's designs button lists his two designs again; its missions button his missions in the mission browser.
            LegacyScenes.OpenFromGallery("D-1");
            LegacyScenes.Line("click " + LegacyScenes.Selected + "AuthorButton");
            LegacyScenes.Line("click " + LegacyScenes.Popups + "UserPopup/DesignsButton");
            Assert.True(EngineLoop.RunUntil(() => _server.Calls("GetMatchingLevels").Count(r => r["OwnerUID"] == "502") == 2 && designs.searchedDesigns.Count(d => d != null) == 2, 600));
            Assert.True(designs.isOtherUserDesigns);
            LegacyScenes.OpenFromGallery("D-1");
            LegacyScenes.Line("click " + LegacyScenes.Selected + "AuthorButton");
            // A mission of ada's is not among his, on the list's first showing too.
            lock (_server.Store) _server.Store.challenges.Add(new AppServer.CustomChallenge { id = 5399, type = 3, title = "Sand castle", author = 501, runs = 9 });
            LegacyScenes.Line("click " + LegacyScenes.Popups + "UserPopup/ChallengesButton");
            var missions = ChallengeBrowser.Instance.missionScroller;
            Assert.True(EngineLoop.RunUntil(() => _server.Calls("SearchCustomChallenges").Any(c => c["authorId"] == "502") && missions.gameObject.activeInHierarchy
                                                  && missions.GetComponentsInChildren<ChallengeBrowseObject>().Count(c => c.authorLabel.text == "alan") == 2, 600));
            EngineLoop.RunFor(2f);
            Assert.Equal(new[] { "alan", "alan" }, missions.GetComponentsInChildren<ChallengeBrowseObject>().Select(c => c.authorLabel.text));
        }

        [Fact]
        public void TheGallerysOwnMyDesignsTabListsTheUsersDesignsAlone()
        {
            LegacyScenes.LoginOnline();
            var designs = DesignManager.Instance;
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "GalleryTab");
            Assert.True(EngineLoop.RunUntil(() => designs.searchedDesigns.Count(d => d != null) == 4, 600));

            var adas = designs.searchedDesigns.Where(d => d != null && d.authorName == "ada").Select(d => d.globalUID).OrderBy(u => u).ToArray();
            Assert.Equal(2, adas.Length);

            // The gallery panel's own my-designs tab stands for the top bar's: ada's two designs, and no one else's.
            LegacyScenes.Line("click StartRoot/uiBarsHomeScreenCamera/GalleryTabs/buttonMyDesigns");
            string[] Shown() => UnityEngine.Object.FindObjectsOfType<BrowserItemClick>().Where(c => c.transform.parent.name == "GalleryWrapContent" && c.gameObject.activeInHierarchy && c.designInfo != null)
                                                         .Select(c => c.designInfo.globalUID).OrderBy(u => u).ToArray();
            Assert.True(EngineLoop.RunUntil(() => Shown().SequenceEqual(adas), 600), string.Join(",", Shown()));
            // The gallery shows no label of a back button it has not.
            Assert.DoesNotContain(designs.GetComponentsInChildren<UILabel>(), l => l.name == "backButtonLabel");
            // A sort chosen there is said by the my-designs bubble, not the gallery's curator.
            foreach (var line in new[] { "click StartRoot/uiBarsHomeScreenCamera/searchSortOptions", "click StartRoot/uiBarsHomeScreenCamera/searchSortChoices/Grid/new" }) LegacyScenes.Line(line);
            // (Its choices opened over it, placed through the camera that draws it.)
            Assert.True(Vector3.Distance(designs.searchSortOptions.transform.position, designs.searchSortOptions.buttonGrid.transform.position) < 0.01f);
            Assert.Equal("Here are the newest designs.", ReferenceManagerStart.Instance.speechBubbleMyDesigns.GetComponentInChildren<UILabel>().text);
            Assert.NotEqual("Here are the newest designs.", designs.curatorSpeechBubble.GetComponentInChildren<UILabel>().text);
            // (The free design's and the finish steps' bubbles are their panels' own too.)
            Assert.True(ReferenceManagerStart.Instance.freeDesignSpeech.transform.IsChildOf(ReferenceManagerStart.Instance.freeDesignPanel.transform));
            Assert.True(UnityEngine.Object.FindObjectOfType<CompleteStepsHandler>().speechBubble.transform.IsChildOf(UnityEngine.Object.FindObjectOfType<CompleteStepsHandler>().completeMasterPanel.transform));
        }
    
        [Fact]
        public void TheTokenOnAnotherMakersDesignBuysItWithTheUsersTokensWhichItsMakerCollectsOnce()
        {
            LegacyScenes.LoginOnline();
            LegacyScenes.OpenFromGallery("D-3");
            // Its price is on the token button; the owner's price and set-price field are not listed.
            var page = SelectedGalleryItem.Instance;
            Assert.Equal(("5", false, false), (Player.Commands.FindPath(LegacyScenes.Selected + "costButton/costLabel")?.GetComponent<UILabel>().text,
                                               page.ownerCostLabel.gameObject.activeInHierarchy, page.setPriceInput.gameObject.activeInHierarchy));

            // alan's Moon rocket costs 5 of ada's 12 tokens: the buy panel asks, and its yes buys it (a copy of it is hers).
            LegacyScenes.Line("click " + LegacyScenes.Selected + "costButton");
            Assert.Equal("Buy this design for 5 tokens?", SelectedGalleryItem.Instance.buyDesignLabel.text);
            LegacyScenes.Line("click " + LegacyScenes.Selected + "buyDesignPanel/buyDesignYesButton");
            LegacyScenes.WaitForCall(_server, "PurchaseDesign");
            Assert.Equal(7, SocialManager.Instance.tokens);
            Assert.Equal(7, _server.Store.users.Single(u => u.name == "ada").tokens);
            Assert.Contains(_server.Store.designs, d => d.parent == "D-3" && d.owner == 501);

            // alan's messages tell of the sale with its 5 tokens to collect: the reward collects them, his at the next login too,
            // where the sale has no reward left.
            NotificationDisplay Sale()
            {
                LegacyScenes.LoginOnline("alan", "alan-pw");
                LegacyScenes.Line("click " + LegacyScenes.TopBar + "MeTab");
                LegacyScenes.Line("click " + LegacyScenes.Profile + "ProfileButtons/ButtonMessages");
                var row = NotificationsManager.Instance.messageScroller.wrapContent.GetComponentsInChildren<NotificationDisplay>(true)[0];
                Assert.True(EngineLoop.RunUntil(() => row.groupNotification?.groupType == "sold_design", 600));
                return row;
            }
            var sale = Sale();
            Assert.Equal(("ada bought Moon rocket", "5", true), (sale.textLabel.text, sale.rewardLabel.text, sale.rewardObject.activeSelf));
            LegacyScenes.Line("click Cameras/PopupsCamera/ProfileMasterPanel/MessagesScreen/MessageScroller/WrapContent/Row0/rewardObject");
            Assert.True(EngineLoop.RunUntil(() => _server.Store.Account("alan").tokens == 9, 600));
            Assert.Equal(9, SocialManager.Instance.tokens);
            sale = Sale();
            Assert.Equal((0, false, 9), (sale.groupNotification.tokens, sale.rewardObject.activeSelf, SocialManager.Instance.tokens));
        }

        // In Japanese (the profile's language list) the token's buy panel asks in Japanese.
        [Fact]
        public void TheBuyPanelAsksInTheUsersLanguage()
        {
            LegacyScenes.LoginOnline();
            foreach (var line in new[] { "click " + LegacyScenes.TopBar + "MeTab", "click " + LegacyScenes.Profile + "ProfileButtons/ButtonSettings", "pick " + LegacyScenes.Profile + "SettingsSettings/LanguageList Japanese (日本人)" })
                LegacyScenes.Line(line);
            LegacyScenes.OpenFromGallery("D-3");
            LegacyScenes.Line("click " + LegacyScenes.Selected + "costButton");
            Assert.Equal("このデザインを 5 トークンで買いますか？", SelectedGalleryItem.Instance.buyDesignLabel.text);
        }

        /// <summary>
        /// Another maker's design opened to customise is not the user's: a presentation's end offers it for its price (the buy
        /// controls); cancelled, they hide, and the next presentation's end does not offer it again.
        /// </summary>
        [Fact]
        public void ThePresentationsEndOffersAnotherMakersDesignWhoseBuyCanBeCancelled()
        {
            LegacyScenes.LoginOnline();
            LegacyScenes.OpenFromGallery("D-3");
            LegacyScenes.Line("click " + LegacyScenes.Selected + "Button (Edit)");
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() != null, 600));
            EngineLoop.RunFor(1f);
            var designs = DesignManager.Instance;
            Assert.False(designs.ownerOfCurrentDesign);
            // The editor's tabs are the owner's alone (EventManager.cs:326-330): the presentation tab's choice is made as its press makes it.
            Assert.False(ReferenceManagerStart.Instance.tabButtonParent.activeSelf);
            designs.EditorTabButtonPressed("Presentation");
            LegacyScenes.Line("click StartRoot/presentationPanel/presentButton");
            Assert.True(designs.buyDesignControls.activeSelf);
            Assert.Equal("This design costs 5 tokens. Would you like to buy it?", designs.buyDesignLabel.text);
            LegacyScenes.Line("click StartRoot/Gallery/BuyDesignControls/CancelButton");
            Assert.False(designs.buyDesignControls.activeSelf);
            LegacyScenes.Line("click StartRoot/presentationPanel/presentButton");
            Assert.False(designs.buyDesignControls.activeSelf);
            // The view-design present (shown with a design's notes alone, DesignManager.EditorSetupAndColours.cs:276), as its press makes it: with no notes it ends at once, the offer hidden.
            AnnotationsManager.Instance.PresentButtonPressed();
            Assert.False(AnnotationsManager.Instance.isPresenting || designs.buyDesignControls.activeSelf);
        }

        // The challenge a design was made for: its title lists the designs kept with that challenge (ada's Points game, and alan's Tower made for it too).
        [Fact]
        public void TheSelectedDesignsChallengeTitleListsTheDesignsMadeForIt()
        {
            lock (_server.Store) { var tower = _server.Store.Design("D-1"); tower.challengeId = 9001; tower.challengeType = 10; }
            LegacyScenes.LoginOnline();
            LegacyScenes.OpenFromGallery("D-4");
            LegacyScenes.Line("click " + LegacyScenes.Selected + "challengeInfo/challengeTitle");
            Assert.True(EngineLoop.RunUntil(() => _server.Calls("GetMatchingLevels").Any(r => r["Keywords"] == "_challenge9001"), 300));
            Assert.True(EngineLoop.RunUntil(() => DesignManager.Instance.searchedDesigns.Where(d => d != null).Select(d => d.globalUID).OrderBy(u => u).SequenceEqual(new[] { "D-1", "D-4" }), 600));
        }

        [Fact]
        public void TheSelectedDesignsCompetitionTitleListsItsEntriesAndTheOwnersDeleteButtonDeletesIt()
        {
            LegacyScenes.LoginOnline();
            var designs = DesignManager.Instance;
            LegacyScenes.OpenFromGallery("D-3");

            // The competition alan entered it in: the gallery's search for its entries lists it alone.
            LegacyScenes.Line("click " + LegacyScenes.Selected + "competitionInfo/competitionTitle");
            Assert.True(EngineLoop.RunUntil(() => _server.Calls("GetMatchingLevels").Any(r => r["Keywords"] == "_cid31"), 300));
            Assert.True(EngineLoop.RunUntil(() => designs.searchedDesigns.Count(d => d != null) == 1, 600));
            Assert.Equal("D-3", designs.searchedDesigns[0].globalUID);

            // The search button searches for the words typed.
            LegacyScenes.Line("type StartRoot/uiBarsHomeScreenCamera/GallerySearch/SearchInput rocket");
            LegacyScenes.Line("click StartRoot/uiBarsHomeScreenCamera/GallerySearch/SearchButton");
            Assert.True(EngineLoop.RunUntil(() => designs.searchedDesigns.Count(d => d != null) == 2, 600));
            Assert.Equal("Here is what I found for rocket.", designs.curatorSpeechBubble.GetComponentInChildren<UILabel>().text);

            // ada's own Red rocket: its delete button asks, and yes deletes it on the server.
            LegacyScenes.OpenFromGallery("D-2");
            LegacyScenes.Line("click " + LegacyScenes.Selected + "deleteButton");
            LegacyScenes.Line("click " + LegacyScenes.Popups + "PopupYesNo/buttonLeft");
            LegacyScenes.WaitForCall(_server, "DeleteLevel");
            Assert.True(EngineLoop.RunUntil(() => _server.Store.Design("D-2") == null, 300));
        }
    
        [Fact]
        public void TheEditDetailsPopupKeepsTheOwnersTitlePriceAndPrivacy()
        {
            LegacyScenes.LoginOnline();
            LegacyScenes.OpenFromGallery("D-2");
            const string details = LegacyScenes.Popups + "EditDetailsPopup/";

            // ada's Red rocket: a new title, three tokens more and one less (an empty price goes back to the one saved), private.
            LegacyScenes.Line("click " + LegacyScenes.Selected + "editDetailsButton");
            LegacyScenes.Line("type " + details + "titleInput Red rocket two");
            foreach (var button in new[] { "CostPlusButton", "CostPlusButton", "CostPlusButton", "CostMinusButton" }) LegacyScenes.Line("click " + details + button);
            Assert.Equal("2", Player.Commands.FindPath(details + "costInput").GetComponent<UIInput>().value);
            LegacyScenes.Line("click " + details + "privacyToggle");
            LegacyScenes.Line("click " + details + "CloseButton");

            var save = LegacyScenes.WaitForCall(_server, "SaveDesign");
            Assert.Equal(("Red rocket two", "2"), (save["DisplayName"], save["Cost"]));
            Assert.True(EngineLoop.RunUntil(() => _server.Calls("ShareDesign").Any(r => r["IsShared"] == "False"), 300));
            Assert.Equal("2", SelectedGalleryItem.Instance.ownerCostLabel.text);

            // Opened again, set not for sale: kept so on the server, and marked so.
            foreach (var line in new[] { "click " + LegacyScenes.Selected + "editDetailsButton", "click " + details + "NotForSaleButton", "click " + details + "CloseButton" })
                LegacyScenes.Line(line);
            Assert.True(EngineLoop.RunUntil(() => _server.Store.Design("D-2").cost == -1, 300));
            Assert.True(SelectedGalleryItem.Instance.notForSaleMark.activeSelf);

            // Opened once more with a new title, a price shown with plus and then not for sale again: saved not for sale.
            foreach (var line in new[] { "click " + LegacyScenes.Selected + "editDetailsButton", "type " + details + "titleInput Red rocket three",
                                         "click " + details + "CostPlusButton", "click " + details + "NotForSaleButton", "click " + details + "CloseButton" })
                LegacyScenes.Line(line);
            Assert.True(EngineLoop.RunUntil(() => _server.Calls("SaveDesign").Any(r => r["DisplayName"] == "Red rocket three"), 300));
            Assert.Equal("-1", _server.Calls("SaveDesign").Last(r => r["DisplayName"] == "Red rocket three")["Cost"]);
        }

        [Fact]
        public void TheOthersButtonOfARemadeDesignListsTheMakersWhoChangedItOnTheWay()
        {
            // alan's Tower was made from hedy's Rocket tower, made from his Moon rocket: the attribution panel names him as its maker
            // and hedy as one who changed it; her name searches the gallery for her designs.
            LegacyScenes.LoginOnline();
            LegacyScenes.OpenFromGallery("D-1");
            LegacyScenes.Line("click " + LegacyScenes.Selected + "othersButton");
            var asked = LegacyScenes.WaitForCall(_server, "GetDesignHeirarchy");
            Assert.Equal(("D-1", "5"), (asked["designUid"], asked["limit"]));
            var panel = DesignManager.Instance.galleryAttributionPanel;
            Assert.True(EngineLoop.RunUntil(() => panel.editedByGrid.transform.childCount == 1, 300));
            Assert.Equal(("alan", "hedy"), (panel.authorLabel.text, panel.editedByGrid.GetComponentInChildren<UILabel>().text));
            LegacyScenes.Line("click StartRoot/Gallery/GalleryAttributionPanel/EditedByGrid/EditedByLabel");
            Assert.True(EngineLoop.RunUntil(() => _server.Calls("GetMatchingLevels").Any(r => r["OwnerUID"] == "503"), 300));
            Assert.False(panel.gameObject.activeSelf);
        }

        [Fact]
        public void APhotoChosenForADesignIsCroppedAndKeptWithIt()
        {
            // ada's Red rocket's photo slot: its plus asks her to mind the licence (ticked), then a picture chosen opens the image
            // editor, whose accept sends the crop (512 pixels square, JPEG); the server keeps it and the design lists it.
            LegacyScenes.LoginOnline();
            var design = LegacyScenes.OpenFromGallery("D-2");
            var picture = new Texture2D(64, 48);
            string file = System.IO.Path.Combine(Application.persistentDataPath, "photo.png");
            System.IO.File.WriteAllBytes(file, picture.EncodeToPNG());
            LegacyScenes.Line("click " + LegacyScenes.Selected + "PhotoSelector");
            LegacyScenes.Line("click " + LegacyScenes.Popups + "PopupYesNo/toggle");
            LegacyScenes.Line("file " + file);
            LegacyScenes.Line("click " + LegacyScenes.Popups + "PopupYesNo/buttonLeft");
            Assert.True(EngineLoop.RunUntil(() => ImageEditor.Instance != null && ImageEditor.Instance.texture.mainTexture != null, 300));
            LegacyScenes.Line("click " + LegacyScenes.Popups + "ImageEditor/Buttons/AcceptButton");

            Assert.Equal("D-2", LegacyScenes.WaitForCall(_server, "AddDesignPhoto")["DesignUID"]);
            Assert.True(EngineLoop.RunUntil(() => design.photoList.Count == 1, 300));
            var kept = _server.Store.Design("D-2").photos.Single();
            Assert.Equal((_server.Address + kept.url, 501), (design.photoList[0].photoUrl, design.photoList[0].ownerUID));
            var crop = new Texture2D(1, 1);
            Assert.True(crop.LoadImage(_server.Store.files[kept.url]));
            Assert.Equal((512, 512), (crop.width, crop.height));
        }

        [Fact]
        public void AClassStudentsSaveStlSendsTheDesignsStlToTheAddressTyped()
        {
            // ada, a class's student, may export: her Red rocket's save-STL button (in its send menu) opens the get-STL popup (not the export on the
            // device), which refuses an empty address and sends the one typed.
            LegacyScenes.LoginOnline();
            LegacyScenes.OpenFromGallery("D-2");
            LegacyScenes.Line("click " + LegacyScenes.Selected + "SendButton");
            LegacyScenes.Line("click " + LegacyScenes.Selected + "SendButton/SaveSTLButton");
            const string popup = LegacyScenes.Popups + "PopupGetStl/PopupRoot/";
            LegacyScenes.Line("type " + popup + "EmailInput");
            LegacyScenes.Line("click " + popup + "EmailButton");
            Assert.True(PopupManager.Instance.currentTextPopup.incorrectEmailError.activeSelf);
            LegacyScenes.Line("type " + popup + "EmailInput ada@rockets.org");
            LegacyScenes.Line("click " + popup + "EmailButton");
            LegacyScenes.WaitForCall(_server, "ExportDesignToSTL");
            Assert.True(EngineLoop.RunUntil(() => _server.Store.stlExports.Count == 1, 300));
            Assert.Equal(("D-2", "ada@rockets.org"), (_server.Store.stlExports[0]["DesignUID"], _server.Store.stlExports[0]["ReceiverEmail"]));
        }
}
}
