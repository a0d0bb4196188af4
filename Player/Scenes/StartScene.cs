using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The home scene, opened additively by SocialManager's login flow through the persistent scene's
    /// ME_TryOpenScene event: the home references (ReferenceManagerStart), the gallery (DesignManager with a paged
    /// list of eight cells, GallerySearch); the home menu is in the login scene, which the connection test reaches first.
    /// </summary>
    public static class StartScene
    {
        public const string Name = "Maker3DStart";


        /// <summary>
        /// The shapes panel's import button, and the popup it shows (the Resources prefab "Prefabs/PopupShaperImport"): its
        /// Design, STL and SVG buttons, which the popup manager wires, its close button and its overlay.
        /// </summary>
        static void ImportButton(Component shapePanel, Transform root)
        {
            var button = MakeUI("ButtonImport", shapePanel.transform);
            button.AddComponent<BoxCollider>();
            button.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)shapePanel, "OnImportButtonClicked"));
            var popup = MakeUI("PopupShaperImport", MakeUI("PopupShaperImportPrefab", root, false).transform);
            foreach (var option in new[] { "Button (Design)", "Button (STL)", "Button (SVG)", "Button (Close)" })
            {
                var optionButton = MakeUI(option, popup.transform);
                optionButton.AddComponent<BoxCollider>();
                optionButton.AddComponent<UIButton>();
            }
            MakeUI("overlay", popup.transform).AddComponent<UIWidget>();
            Resources.Register("Prefabs/PopupShaperImport", popup);
        }

        /// <summary>
        /// The challenge path's popups the popup manager loads from Resources by path, the objects it finds by name in each: a path
        /// assessment's submit ("Prefabs/PopupChallengePathSubmit": its title and message, finish, back and OK, its overlay) and a path
        /// that needs a newer app ("Prefabs/NeedUpdateForCourse": its message, back, the store link, its overlay). The manager wires
        /// their buttons.
        /// </summary>
        static void PathPopups(Transform root)
        {
            var holder = MakeUI("PathPopupPrefabs", root, false);
            foreach (var (name, labels, buttons, overlay) in new[] { ("PopupChallengePathSubmit", new[] { "Label (Title)", "Label (Message)" }, new[] { "Button (Finish)", "Button (Back)", "Button (Ok)" }, "overlay"),
                                                                     ("NeedUpdateForCourse", new[] { "Label (Message)", "Label (Link)" }, new[] { "Button (Back)" }, "Background (Overlay)") })
            {
                var popup = MakeUI(name, holder.transform);
                foreach (var label in labels) MakeUI(label, popup.transform).AddComponent<UILabel>();
                foreach (var button in buttons) Button(button, popup.transform, null, null);
                MakeUI(overlay, popup.transform).AddComponent<UIWidget>();
                Resources.Register("Prefabs/" + name, popup);
            }
            // The link is a label the user presses.
            var link = holder.transform.Find("NeedUpdateForCourse/Label (Link)").gameObject;
            link.AddComponent<BoxCollider>();
            link.AddComponent<UIButton>();
        }

        /// <summary>The design tab's panel: the Shaper and Voxel buttons start a new design, the advanced-module button opens that module.</summary>
        static GameObject FreeDesignPanel(Transform parent)
        {
            var go = MakeUI("FreeDesignPanel", parent, false);
            var panel = Add(go, "CyneRa.Legacy.FreeDesignPanel");
            if (panel == null) { go.SetActive(true); return go; }
            var row = MakeUI("ModularButtons", go.transform);
            TrySet(panel, "modularBtnLayoutGroup", row.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>());
            TrySet(panel, "modularBtnRectTransform", row.GetComponent<RectTransform>());
            foreach (var button in new[] { "ShaperButton", "VoxelButton" })
            {
                var click = new EventDelegate((MonoBehaviour)panel, "ModuleButtonPressed");
                var b = MakeUI(button, row.transform);
                click.parameters[0].value = b;
                b.AddComponent<BoxCollider>();
                b.AddComponent<UIButton>().onClick.Add(click);
            }
            var advanced = MakeUI("advancedModularUIBtn", row.transform);
            advanced.AddComponent<BoxCollider>();
            var advancedButton = advanced.AddComponent<UIButton>();
            advancedButton.onClick.Add(new EventDelegate((MonoBehaviour)panel, "OnAdvanceModularBtnClicked"));
            TrySet(panel, "advancedModularUIBtn", advancedButton);
            TrySet(panel, "advancedModularBtnPanel", advanced.AddComponent<UIPanel>());
            TrySet(panel, "_requirementText", MakeUI("RequirementText", advanced.transform).AddComponent<UILabel>());
            foreach (var background in new[] { "backgroundMeshRenderer", "backgroundWallMeshRenderer" })
                TrySet(panel, background, Make(background, go.transform).AddComponent<MeshRenderer>());
            go.SetActive(true);
            return go;
        }

        /// <summary>The legacy screens' click handler on a button: what a click does is named by its click type.</summary>
        internal static Component ClickEvent(GameObject go, string clickType, GameObject objectToUse = null)
        {
            var click = Add(go, "CyneRa.Legacy.EventManager");
            TrySet(click, "clicktype", Enum.Parse(Find("CyneRa.Legacy.EventManager+enuClickType"), clickType));
            if (objectToUse != null) TrySet(click, "objectToUse", objectToUse);
            return click;
        }

        /// <summary>
        /// The selected design's screen: its author (whose name opens their profile), the like, more (with the report), customise, back,
        /// open, save-picture and send (with the save-STL) buttons,
        /// the AI review button, the comment field (Return sends the comment, with the names it mentions) and a comment's delete confirm.
        /// </summary>
        static void SelectedScreen(Component selected, Transform screen)
        {
            var popupsType = Find("CyneRa.Legacy.PopupManager");
            var popups = popupsType != null ? (Component)UnityEngine.Object.FindObjectOfType(popupsType) : null;
            var author = MakeUI("AuthorButton", screen);
            author.AddComponent<BoxCollider>();
            ClickEvent(author, "ShowUserPopup", popups != null ? (GameObject)Get(popups, "userPopup") : null);
            var selectable = Find("CyneRa.Legacy.UIButtonSelectable");
            var like = Button("LikeButton", screen, null, null, type: selectable);
            ClickEvent(like, "LikeOrUnlikeDesign");
            TrySet(selected, "likeButton", like.GetComponent<UIButton>());
            TrySet(selected, "likeButtonSprite", MakeUI("Icon", like.transform).AddComponent<UISprite>());
            // Another maker's design (UpdateInfo shows these): its more button opens a menu with the report button, its small customise
            // button opens a copy in the editor.
            var more = Button("MoreButton", screen, null, null, false);
            var moreMenu = more.AddComponent(Find("CyneRa.Legacy.MEButtonPopout"));
            more.GetComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)moreMenu, "Toggle"));
            var report = Button("Button (ReportDesign)", more.transform, null, null, false, selectable);
            ClickEvent(report, "ShowTextInputPopup");
            TrySet(moreMenu, "buttons", new[] { report });
            TrySet(selected, "moreButton", more);
            TrySet(selected, "moreButtonPopout", moreMenu);
            TrySet(selected, "reportAbuseButton", report.GetComponent<UIButton>());
            var customise = Button("CustomiseButtonSmall", screen, null, null, false);
            ClickEvent(customise, "SwitchToEditor");
            TrySet(selected, "customiseButtonSmall", customise);
            TrySet(selected, "backButton", Button("BackButton", screen, selected, "BackButtonPressed"));
            // The design's photo slot, empty: its plus offers to add a photo (its accept and remove buttons hidden, for a photo it shows).
            var photo = Add(MakeUI("PhotoSelector", screen), "CyneRa.Legacy.PhotoSelector");
            if (photo != null)
            {
                photo.gameObject.AddComponent<BoxCollider>();
                TrySet(photo, "textureObject", MakeUI("Photo", photo.transform).AddComponent<UITexture>());
                foreach (var sprite in new[] { "backgroundSprite", "plusSprite", "selectionSprite" })
                    TrySet(photo, sprite, MakeUI(sprite, photo.transform).AddComponent<UISprite>());
                ((UISprite)Get(photo, "selectionSprite")).enabled = false;
                foreach (var button in new[] { "acceptButton", "removeButton" }) TrySet(photo, button, Button(button, photo.transform, null, null, false));
                TrySet(photo, "loadingIndicator", MakeUI("LoadingIndicator", photo.transform, false).AddComponent(Find("CyneRa.Legacy.LoadingIndicator")));
            }
            // The others button of a design remade by more makers (UpdateInfo shows it) opens the attribution panel.
            TrySet(selected, "othersButton", Button("othersButton", screen, selected, "ShowAttribution", false));
            // The design's open and save-picture buttons (the design manager goes on editing once the design's data has
            // come, by the open button's name).
            foreach (var (name, method) in new[] { ("Button (Edit)", "OpenDesign"), ("SaveImageButton", "SaveShareButtonPressed") })
            {
                var button = Button(name, screen, selected, method);
                if (name == "Button (Edit)") TrySet(selected, "editButton", button);
            }
            // The send button's menu holds the save-STL button (the STL export closes it, EventManager.ShowExportPopup).
            var send = Button("SendButton", screen, null, null);
            var sendMenu = send.AddComponent(Find("CyneRa.Legacy.MEButtonPopout"));
            send.GetComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)sendMenu, "Toggle"));
            TrySet(sendMenu, "buttons", new[] { Button("SaveSTLButton", send.transform, selected, "SaveSTLButtonPressed", false) });
            TrySet(selected, "sendMEButtonPopout", sendMenu);
            var review = Add(Make("AIReviewButton", screen), "CyneRa.Maker3DStartScene.AIReviewButtonHolder");
            if (review != null) Button("Button", review.transform, null, null, type: selectable);
            var comment = MakeInput("CommentInput", screen, null, null, null);
            Add(comment.gameObject, "CyneRa.Legacy.SL_NGUIInput");
            var suggestions = Add(comment.gameObject, "CyneRa.Legacy.SuggestionInput");
            if (suggestions != null)
            {
                TrySet(suggestions, "suggestionPanel", Make("SuggestionPanel", comment.transform, false));
                TrySet(suggestions, "suggestionGrid", MakeUI("SuggestionGrid", comment.transform).AddComponent<UIGrid>());
                TrySet(suggestions, "suggestionButtonPrefab", Make("SuggestionButton", comment.transform, false));
                comment.onSubmit.Add(new EventDelegate((MonoBehaviour)suggestions, "OnSubmit"));
            }
            TrySet(selected, "commentInput", comment);
            // A comment's delete asks first: yes deletes it, no keeps it.
            var deleteComment = MakeUI("DeleteCommentConfirmPanel", screen, false);
            TrySet(selected, "deleteCommentConfirmPanel", deleteComment);
            Button("YesButton", deleteComment.transform, selected, "DeleteCommentConfirmed");
            Button("NoButton", deleteComment.transform, selected, "DeleteCommentCanceled");
            // The owner's delete and edit-details buttons, the print slot of a design in the print queue, the record-video button, and the titles of the
            // challenge or competition a design was made for (each searches the gallery for its designs): UpdateInfo shows those that apply.
            foreach (var (field, method) in new[] { ("deleteButton", "DeleteButtonPressed"), ("printSlotButton", "IsInPrintQueueButtonPressed"), ("editDetailsButton", "EditDesignDetails") })
                TrySet(selected, field, Button(field, screen, selected, method, false));
            Button("RecordVideoButton", screen, selected, "RecordVideoButtonPressed");
            foreach (var (info, title, method) in new[] { ("challengeInfo", "challengeTitle", "ChallengeTitlePressed"), ("competitionInfo", "competitionTitle", "CompetitionTitlePressed") })
            {
                var panel = MakeUI(info, screen, false);
                TrySet(selected, info, panel);
                TrySet(selected, title, Button(title, panel.transform, selected, method).AddComponent<UILabel>());
            }
            // The price (a token) on another maker's design opens the buy panel, whose yes buys it (the tokens go, the copy is the user's,
            // its picture flies to the my-designs tab); where the user can't buy it, a cross stands in for the yes.
            TrySet(selected, "costButton", Button("costButton", screen, selected, "TokenPressed", false));
            var buy = MakeUI("buyDesignPanel", screen, false);
            TrySet(selected, "buyDesignPanel", buy);
            foreach (var label in new[] { "buyDesignLabel", "buyDesignCostLabel" }) TrySet(selected, label, MakeUI(label, buy.transform).AddComponent<UILabel>());
            TrySet(selected, "buyDesignYesButton", Button("buyDesignYesButton", buy.transform, selected, "PurchaseDesignFromGallery"));
            TrySet(selected, "buyDesignCloseButton", Button("buyDesignCloseButton", buy.transform, null, null));
            TrySet(selected, "buyDesignCross", MakeUI("buyDesignCross", buy.transform, false));
            var highlight = MakeUI("myDesignsHighlight", screen, false);
            highlight.AddComponent<Animator>();
            TrySet(selected, "myDesignsHighlight", highlight);
        }

        static readonly Vector3 GalleryAt = new Vector3(0f, -100000f, 0f);

        public static void Build(Scene scene)
        {
            var root = Make("StartRoot");
            var references = Add(root, "CyneRa.Legacy.ReferenceManagerStart");
            // The home screen's NGUI root, and the grids of the shapes panel (shaper and blocker) its rows are laid out in.
            TrySet(references, "mainUiRoot", root.AddComponent<UIRoot>());
            // The main UI's bottom anchor (a game kit quiz shows there).
            TrySet(references, "mainUiBottomAnchor", MakeUI("mainUiBottomAnchor", root.transform));
            // (Each grid is in its editor's sliding panel, the shapes panel and the blocks panel below, hidden until the editor slides it in.)
            var slidePanel3D = Add(MakeUI("ShapePanel", root.transform, false), "CyneRa.Legacy.PanelSlider");
            TrySet(references, "slidePanel3D", slidePanel3D);
            var slidePanelVoxel = Add(MakeUI("VoxelPanel", root.transform, false), "CyneRa.Legacy.PanelSlider");
            TrySet(references, "slidePanelVoxel", slidePanelVoxel);
            foreach (var (shapeGrid, slidePanel) in new[] { ("shape3DInShapePanelGrid", slidePanel3D), ("shape3DInVoxelGrid", slidePanelVoxel) })
                TrySet(references, shapeGrid, MakeUI(shapeGrid, slidePanel != null ? slidePanel.transform : root.transform, slidePanel != null).AddComponent<UIGrid>().gameObject);
            TrySet(references, "isoMyDesigns", Make("IsoMyDesigns", root.transform, false));
            // The user's designs' own bubble, in their scene: how many there are, a sort chosen there, a design to pick (EventManager.cs:479-490,
            // GallerySearch.cs:643-669, SocialManager.ChallengesAndNotifications.cs:41).
            TrySet(references, "speechBubbleMyDesigns", ShapeShop.SpeechBubble(((GameObject)Get(references, "isoMyDesigns")).transform, "speechBubbleMyDesigns",
                   ("ShowNone", "CuratorShowNone"), ("SelectHot", "CuratorSelectHot"), ("SelectNew", "CuratorSelectNew")));
            // The editor's tabs, and the button back to making the game being played (the game maker's).
            var tabButtons = Make("tabButtonParent", root.transform, false);
            TrySet(references, "tabButtonParent", tabButtons);
            var gameMaker = Find("CyneRa.Legacy.GameMaker") is Type gameMakerType ? UnityEngine.Object.FindObjectOfType(gameMakerType) as Component : null;
            if (gameMaker != null)
            {
                var backToEdit = Button("gameBackToEditButton", root.transform, gameMaker, "KeepMakingPressed");
                backToEdit.SetActive(false);
                TrySet(references, "gameBackToEditButton", backToEdit);
                // The editor's control panel a game slides away while it is played and back for its editing: the blocks panel.
                TrySet(gameMaker, "editorControlPanel", slidePanelVoxel);
            }
            // A game's countdown before its play (its particles time it) and where it shows.
            var countdown = Make("ToonCountdown", root.transform, false);
            countdown.AddComponent<ParticleSystem>();
            TrySet(references, "toonCountdownPrefab", countdown);
            TrySet(references, "toonCountdownParent", MakeUI("toonCountdownParent", root.transform).transform);
            // The games' item buttons (the game maker's maze holds them, the game kit shares them), and the strip's display of a game's own.
            var itemButtons = Find("CyneRa.Legacy.MazeMaker") is Type mazeType && UnityEngine.Object.FindObjectOfType(mazeType) is Component maze ? Get(maze, "itemButtonParent") as Transform : null;
            if (itemButtons != null)
            {
                foreach (Transform button in itemButtons) if (button.GetComponent<UIButton>() != null) TrySet(references, button.name, button.GetComponent<UIButton>());
                TrySet(references, "editorButtonHandlers", itemButtons.GetComponents(Find("CyneRa.Legacy.EditorButtonDisplayHandler")));
            }
            TrySet(references, "freeDesignPanel", FreeDesignPanel(root.transform));
            // Its own bubble, whose welcome (HomeMenu.cs:476) no language file has a line for.
            TrySet(references, "freeDesignSpeech", ShapeShop.SpeechBubble(((GameObject)Get(references, "freeDesignPanel")).transform, "freeDesignSpeech"));
            // The object TTF Text builds a text's mesh on (the advance module's text tool copies it).
            var text3d = Make("Text3d", root.transform);
            text3d.AddComponent<MeshFilter>();
            text3d.AddComponent<MeshRenderer>();
            text3d.AddComponent<TTFText>();
            TrySet(references, "text3d", text3d);

            var gallery = MakeUI("Gallery", root.transform);
            // The gallery's root, its grid and scroll bar, which the code hides while a chosen design's screen shows (and sets lower under
            // the competition's sort buttons).
            var galleryRoot = MakeUI("GalleryRoot", gallery.transform);
            var grid = MakeUI("GalleryGrid", galleryRoot.transform);
            // The gallery scrolls down its rows in a view a row high (4 cells of 100); its cells, on the UI layer the home page camera
            // sees, hand the wheel turned over them to it. It stands far below the scenes' worlds, whose cameras and casts its
            // colliders would meet.
            grid.transform.localPosition = GalleryAt;
            var gridPanel = grid.AddComponent<UIPanel>();
            gridPanel.clipping = UIDrawCall.Clipping.SoftClip;
            gridPanel.baseClipRegion = new Vector4(150f, 0f, 400f, 100f);
            var gridView = grid.AddComponent<UIScrollView>();
            gridView.movement = UIScrollView.Movement.Vertical;
            gridView.verticalScrollBar = MakeUI("GalleryScrollBar", galleryRoot.transform).AddComponent<UIScrollBar>();
            var wrap = MakeUI("GalleryWrapContent", grid.transform);
            var wrapContent = wrap.AddComponent<UIWrapContent>();
            wrapContent.columnCount = 4;
            for (int i = 0; i < 8; i++)
            {
                var cell = MakeUI("GalleryItem" + i, wrap.transform);
                cell.layer = LayerMask.NameToLayer("UI");
                cell.AddComponent<BoxCollider>().size = new Vector3(wrapContent.itemSize, wrapContent.itemSize, 1f);
                cell.AddComponent<UIDragScrollView>();
                // Its ribbon, whose sprite names a competition entry's place.
                var item = Add(cell, "CyneRa.Legacy.BrowserItemClick");
                TrySet(item, "winnerRibbonObject", MakeUI("winnerRibbonObject", cell.transform, false).AddComponent<UISprite>().gameObject);
                // Its heart (shown online) with its sound: a press likes the design, or clears the like.
                var like = Button("likeButton", cell.transform, null, null, false);
                like.layer = cell.layer;
                var heart = MakeUI("heartSprite", like.transform).AddComponent<UISprite>();
                var likeClick = new EventDelegate((MonoBehaviour)item, "LikeUnlikeButtonClicked");
                likeClick.parameters[0].value = heart;
                like.GetComponent<UIButton>().onClick.Add(likeClick);
                TrySet(item, "likeButton", like);
                TrySet(item, "heartSprite", heart);
                TrySet(item, "buttonClicker", Add(like, "CyneRa.Legacy.ButtonClicker"));
            }

            var designs = Add(gallery, "CyneRa.Legacy.DesignManager");
            // The gallery's curator, who tells of a chosen design's price (SelectedGalleryItem.cs:1195-1218), greets the gallery, online or not, and tells of
            // a search, a challenge's or competition's designs and a scope or sort chosen (EventManager.cs:512-524, DesignManager.cs:401-409, GallerySearch.cs:625-669).
            TrySet(designs, "curatorSpeechBubble", ShapeShop.SpeechBubble(gallery.transform, "curatorSpeechBubble", ("FreeDesign", "CuratorFreeDesign"), ("FreeForTeachers", "CuratorFreeForTeachers"),
                   ("NotForSale", "PopupNotForSaleDescription"), ("PurchaseQuestion", "CuratorPurchaseQuestion"), ("NotEnoughTokens", "ReportMoneySuggestion"),
                   ("EnterGallery", "CuratorEnterGallery"), ("Search", "CuratorSearch"), ("Challenge", "CuratorChallenge"), ("Offline", "CuratorOffline"), ("SelectWorld", "CuratorSelectWorld"),
                   ("SelectMine", "CuratorSelectMine"), ("SelectHot", "CuratorSelectHot"), ("SelectNew", "CuratorSelectNew"), ("ShowNone", "CuratorShowNone")));
            TrySet(designs, "wrapContent", wrapContent);
            TrySet(designs, "galleryRoot", galleryRoot);
            TrySet(designs, "gridPanel", grid);
            // The shipped designs the gallery leaves out: the old planet's home planet, the hero's initial hair and aura.
            TrySet(designs, "excludeDefaultUids", new[] { "8a1c7700-d7ae-11eb-b8bc-0242ac130003", "752b5b1a-a6b1-483c-91fb-6f6b2c24bec9", "961d114c-007a-4843-b1cd-e66bcda8db60" });
            // The selected design's screen, shown while a design chosen in the gallery is open.
            var selectedScreen = Make("SelectedGalleryItem", gallery.transform, false);
            TrySet(designs, "selectedGalleryItemRoot", selectedScreen);
            TrySet(designs, "ownedDesignsLoadingLabel", Make("OwnedDesignsLoading", gallery.transform, false));
            // The panel that lists who a design was made from, hidden until shown; its author's name is a button.
            var attribution = Add(MakeUI("GalleryAttributionPanel", gallery.transform, false), "CyneRa.Legacy.AttributionPanel");
            if (attribution != null)
            {
                var attributionAuthor = MakeUI("AuthorLabel", attribution.transform);
                attributionAuthor.AddComponent<BoxCollider>();
                attributionAuthor.AddComponent<UIButton>();
                TrySet(attribution, "authorLabel", attributionAuthor.AddComponent<UILabel>());
                // The grid of the makers who changed it on the way (five at most), each a copy of a name button; the overlay behind closes the panel.
                TrySet(attribution, "editedByLimit", 5);
                TrySet(attribution, "editedByGrid", MakeUI("EditedByGrid", attribution.transform).AddComponent<UIGrid>());
                var editedBy = MakeUI("EditedByLabel", Make("Prefabs", attribution.transform, false).transform);
                editedBy.AddComponent<BoxCollider>();
                editedBy.AddComponent<UIButton>();
                editedBy.AddComponent<UILabel>();
                TrySet(attribution, "editedByPrefab", editedBy);
                TrySet(attribution, "overlay", Button("AttributionOverlay", gallery.transform, attribution, "Hide", false));
                TrySet(designs, "galleryAttributionPanel", attribution);
            }
            // The gallery's tabs (all designs, my designs, another maker's designs): one stays selected, and a click changes the gallery.
            // The design manager's my-designs button is the top bar's tab (its Start takes it): the gallery's own tab stands for it.
            var tabs = MakeUI("GalleryTabs", gallery.transform);
            var myDesignsTab = Find("CyneRa.Legacy.HomeMenu") is Type homeMenuType && UnityEngine.Object.FindObjectOfType(homeMenuType) is Component homeMenu ? (Component)Get(homeMenu, "myDesignsTab") : null;
            foreach (var button in new[] { "buttonGallery", "buttonMyDesigns", "buttonOtherUsersDesigns" })
            {
                var go = MakeUI(button, tabs.transform);
                go.AddComponent<BoxCollider>();
                var selectable = Add(go, "CyneRa.Legacy.UIButtonSelectable");
                TrySet(selectable, "keepOneSelected", true);
                TrySet(selectable, "selectableButtonRoot", tabs.transform);
                ClickEvent(go, "ChangeGallery", button == "buttonMyDesigns" ? myDesignsTab?.gameObject : null);
                TrySet(designs, button, selectable);
            }
            // Another maker's designs are reached from a design's author line alone (nothing in the code shows that tab).
            tabs.transform.Find("buttonOtherUsersDesigns").gameObject.SetActive(false);
            // The gallery's staff-picks switch, which a search for a maker's designs turns back to the normal gallery; it
            // follows the gallery's visibility (the gallery is its theatre) and shows or hides the tabs.
            var tabBrowser = Add(Make("GalleryTabBrowser", gallery.transform, false), "CyneRa.Legacy.GalleryTabBrowser");
            if (tabBrowser != null)
            {
                TrySet(tabBrowser, "_galleryTheatre", Add(gallery, "CyneRa.Legacy.GalleryTheatre"));
                TrySet(tabBrowser, "_galleryButtonsPanel", tabs.transform);
                SceneReferences.Fill(tabBrowser, 1);
                tabBrowser.gameObject.SetActive(true);
            }
            // The search field: Return, or its search button, searches the gallery for its words.
            var search = Add(Make("GallerySearch", gallery.transform), "CyneRa.Legacy.GallerySearch");
            if (search != null)
            {
                Button("SearchButton", search.transform, search, "SearchButtonPressed");
                var input = MakeInput("SearchInput", search.transform, null, null, null);
                input.onSubmit.Add(new EventDelegate((MonoBehaviour)search, "OnInputSubmit"));
                TrySet(search, "searchInput", input);
                // It is the search box the code shows with the gallery's choices, online (DesignManager.cs:356, DesignManager.GoToEditor.cs:36).
                TrySet(designs, "searchBox", search.gameObject);
                // The clear button a search shows: the whole gallery again.
                TrySet(designs, "buttonClearResultsObject", Button("ClearResultsButton", search.transform, search, "ClearSearch", false));
                // The gallery's choices (scope, sort, type and, on the user's designs, owner), each a popup whose buttons are titled as the code
                // selects them and named by a key of the language files; a button (made from the choice prefab in the popup's grid, beside the
                // popup, which hides while open) lists the gallery by it: the scope and sort by OnSortButtonClicked, the type by
                // OnTypeButtonSelected, the owner by OnOwnerButtonClicked, each with the name GallerySearch gives it.
                var popupButtonType = Find("CyneRa.Legacy.PopupButton");
                var choice = LoginScene.PopupChoice(Make("GalleryChoicePrefabs", gallery.transform, false).transform);
                foreach (var (field, choices, method) in new[] {
                    ("searchScopeOptions", "world:World:BrowserScopeWorld school:School:BrowserScopeSchool class:Class:BrowserScopeClass mine:Mine:BrowserScopeMine language:Language:BrowserScopeWorld", "OnSortButtonClicked"),
                    ("searchSortOptions", "hot:Hot:BrowserSortHot new:New:BrowserSortNew", "OnSortButtonClicked"),
                    ("searchTypeOptions", "All:All:BrowserStatusAll Shaper:Shaper:Categoryshaper Voxel:Voxel:Categoryblocker HeroLook:HeroLook:HeroTypeLooks HeroHair:HeroHair:HeroTypeHair " +
                        "HeroEye:HeroEye:HeroTypeEyes HeroNose:HeroNose:HeroTypeNoses HeroMouth:HeroMouth:HeroTypeMouths HeroEar:HeroEar:HeroTypeEars HeroBeard:HeroBeard:HeroTypeBeardExtended " +
                        "HeroHead:HeroHead:HeroTypeHeadExtended HeroCostume:HeroCostume:HeroTypeCostumes HeroBack:HeroBack:HeroTypeBackExtended HeroRightHand:HeroRightHand:HeroTypeHandExtended HeroBase:HeroBase:HeroTypeBases", "OnTypeButtonSelected"),
                    ("searchOwnerOptions", "Anyone:Anyone:BrowserStatusAll Me:Me:BrowserScopeMine", "OnOwnerButtonClicked") })
                {
                    var go = MakeUI(field, gallery.transform, false);
                    go.AddComponent<BoxCollider>();
                    var popup = Add(go, "CyneRa.Legacy.ButtonPopup");
                    TrySet(popup, "isScopePopup", field == "searchScopeOptions");
                    TrySet(popup, "isDesignTypePopup", field == "searchTypeOptions");
                    var titles = choices.Split(' ');
                    var buttons = Array.CreateInstance(popupButtonType, titles.Length);
                    for (int i = 0; i < titles.Length; i++)
                    {
                        var parts = titles[i].Split(':');
                        var click = new EventDelegate((MonoBehaviour)search, method);
                        click.parameters[0].value = parts[1];
                        buttons.SetValue(Set(Set(Set(Activator.CreateInstance(popupButtonType), "title", parts[0]), "labelKey", parts[2]), "onClick", click), i);
                    }
                    TrySet(popup, "popupButtons", buttons);
                    TrySet(popup, "popupButtonPrefab", choice);
                    var choicesPanel = MakeUI(field.Replace("Options", "Choices"), gallery.transform, false);
                    TrySet(popup, "popupPanel", choicesPanel);
                    TrySet(popup, "buttonGrid", MakeUI("Grid", choicesPanel.transform));
                    // (Its cam, the camera that draws it, is the UI bars camera, set with the bars.)
                    SceneReferences.Fill(popup, 0, "cam");
                    // The owner shows on the user's designs alone (DesignManager.SetUIBarsToMyDesigns).
                    go.SetActive(field != "searchOwnerOptions");
                    TrySet(designs, field, popup);
                }
            }
            // The page of the design chosen in the gallery (its author, likes, comments), and the rows its comment list
            // copies: a comment and the divider that sums up its replies.
            var selected = Add(Make("SelectedGalleryItemPage", gallery.transform), "CyneRa.Legacy.SelectedGalleryItem");
            if (selected != null)
            {
                var held = Make("SelectedGalleryItemPrefabs", selected.transform, false);
                var author = MakeUI("BaseAuthorLabel", selected.transform).AddComponent<UILabel>();
                author.gameObject.AddComponent<BoxCollider>();
                TrySet(selected, "baseAuthorLabel", author);
                var commentPanel = MakeUI("CommentList", selected.transform);
                commentPanel.AddComponent<UIPanel>();
                var comments = Add(commentPanel, "CyneRa.Legacy.CommentList");
                var table = MakeUI("CommentTable", comments.transform);
                TrySet(comments, "container", table.AddComponent<UITable>());
                TrySet(comments, "scrollView", MakeUI("CommentScrollView", comments.transform).AddComponent<UIScrollView>());
                foreach (var (field, type) in new[] { ("commentPrefab", "CyneRa.Legacy.Comment"), ("discussionDividerPrefab", "CyneRa.Legacy.CommentSummary") })
                {
                    var row = Add(MakeUI(type.Substring(type.LastIndexOf('.') + 1), held.transform), type);
                    SceneReferences.Fill(row, 0);
                    TrySet(comments, field, row != null ? row.gameObject : null);
                }
                // A comment's edit button: the comment typed next replaces its text.
                var commentRow = (GameObject)Get(comments, "commentPrefab");
                if (commentRow != null) Button("EditButton", commentRow.transform, commentRow.GetComponent(Find("CyneRa.Legacy.Comment")), "EditCommentPressed");
                // The divider's like and dislike icons, whose outline sprites turn solid for the user's own rating.
                var summary = ((GameObject)Get(comments, "discussionDividerPrefab"))?.GetComponent(Find("CyneRa.Legacy.CommentSummary"));
                if (summary != null)
                {
                    ((UISprite)Get(summary, "likeSprite")).spriteName = "IconLikeOutline";
                    ((UISprite)Get(summary, "dislikeOnSprite")).spriteName = "IconDislikeOutline";
                    // Its like, dislike, reply and report buttons.
                    foreach (var (name, method) in new[] { ("LikeButton", "LikeOrClearLike"), ("DislikeButton", "DislikeOrClearDislike"), ("ReplyButton", "ReplyToConversation"), ("ReportButton", "ReportButtonPressed") })
                        Button(name, summary.transform, summary, method);
                }
                TrySet(selected, "commentList", comments);
                SelectedScreen(selected, selectedScreen.transform);
            }
            // The home screen's popup buttons: keys to success, the competition's terms and video (their holders take NGUI's
            // click), and the input kind (its button shows the current kind's icon).
            var popupButtons = MakeUI("PopupButtons", root.transform);
            foreach (var (name, holder) in new[] { ("KeysToSuccessButton", "KeysToSuccessButtonHolder"), ("TermsAndConditionsButton", "TermsAndConditionsButtonHolder"), ("WatchCompetitionVideoButton", "WatchCompetitionVideoButtonHolder") })
            {
                var go = MakeUI(name, popupButtons.transform);
                go.AddComponent<BoxCollider>();
                Add(go, "CyneRa.Maker3DStartScene." + holder);
            }
            // The video button's collider, icon and grey overlay are those the competition turns on and greys by its video (Competition.cs:205-212).
            var videoButton = popupButtons.transform.Find("WatchCompetitionVideoButton");
            TrySet(references, "watchVideoCompetitionCollider", videoButton.GetComponent<BoxCollider>());
            TrySet(references, "watchVideoCompetitionSprite", MakeUI("Icon", videoButton).AddComponent<UISprite>());
            TrySet(references, "watchVideoCompetitionGreyOverlay", MakeUI("GreyOverlay", videoButton, false));
            var changeInput = MakeUI("ChangeInputButton", popupButtons.transform, false);
            var changeInputHolder = Add(changeInput, "CyneRa.Maker3DStartScene.ChangeInputButtonHolder");
            if (changeInputHolder != null)
            {
                changeInput.AddComponent<BoxCollider>();
                var changeInputButton = changeInput.AddComponent<UIButton>();
                changeInputButton.onClick.Add(new EventDelegate((MonoBehaviour)changeInputHolder, "ShowChangeInput"));
                TrySet(changeInputHolder, "_button", changeInputButton);
                TrySet(changeInputHolder, "_inputIcon", MakeUI("Icon", changeInput.transform).AddComponent<UISprite>());
            }
            changeInput.SetActive(true);

            // The browsers whose designs the gallery also looks up.
            var gameBrowser = Add(Make("GameBrowser", root.transform), "CyneRa.Legacy.GameBrowser");
            // The game browser's title screen (its create button opens the templates, its tutorial button starts the game maker's
            // tutorial, its back button goes to the home world), the template page (a template chosen or making one's own starts a new maze in
            // the editor, its back button goes to the list) and the panel the tutorial's end opens for a new maker (its two steps, its next button stepping through them).
            if (gameBrowser != null)
            {
                var titleScreen = Make("titleScreenPanel", gameBrowser.transform, false);
                Button("CreateButton", titleScreen.transform, gameBrowser, "CreateGameButtonPressed");
                Button("TutorialButton", titleScreen.transform, gameMaker, "StartTutorial");
                Button("BackButton", titleScreen.transform, gameBrowser, "BackButtonPressed");
                TrySet(gameBrowser, "titleScreenPanel", titleScreen);
                TrySet(gameBrowser, "titleScreenAnim", titleScreen.AddComponent<Animator>());
                var templates = Make("templatePanel", gameBrowser.transform, false);
                // Make your own: its picture (the maker's unfinished maze, or an empty one), its plus (with no maze) and its label (make or keep making).
                var makeYourOwn = Button("MakeYourOwnButton", templates.transform, gameBrowser, "SelectTemplate");
                TrySet(gameBrowser, "templateMakeYourOwnTex", MakeUI("Picture", makeYourOwn.transform).AddComponent<UITexture>());
                TrySet(gameBrowser, "templateOwnPlus", MakeUI("Plus", makeYourOwn.transform));
                TrySet(gameBrowser, "templateOwnLabel", MakeUI("Label", makeYourOwn.transform).AddComponent<UILabel>());
                Button("BackButton", templates.transform, gameBrowser, "BackFromTemplateBrowser");
                TrySet(gameBrowser, "templatePanel", templates);
                // Its five templates, the designs it names (shipped as DefaultAssets/Designs/MazeTemplate1 to 5): a press on one chooses it
                // (BrowserItemClick.OnClick).
                var templateItems = new List<Component>();
                for (int i = 0; i < 5; i++)
                {
                    var templateItem = Add(MakeUI("Template" + i, templates.transform), "CyneRa.Legacy.BrowserItemClick");
                    templateItem.gameObject.AddComponent<BoxCollider>();
                    TrySet(templateItem, "isTemplate", true);
                    templateItems.Add(templateItem);
                }
                TrySet(gameBrowser, "templateItems", templateItems);
                var newToMazes = Make("newToMazesPanel", gameBrowser.transform, false);
                TrySet(gameBrowser, "newToMazesSteps", new[] { Make("Step0", newToMazes.transform), Make("Step1", newToMazes.transform, false) });
                Button("NextButton", newToMazes.transform, gameBrowser, "NextNewToMazesButtonPressed");
                TrySet(gameBrowser, "newToMazesPanel", newToMazes);
            }
            var missionBrowser = Add(Make("ChallengeBrowser", root.transform), "CyneRa.Legacy.ChallengeBrowser");
            // The challenges and the onboarding steps, which the login reply sets up (replies wait for this scene). (Named as
            // the design loader knows it: a challenge's design comes back to it to be edited.)
            var challenges = Add(Make("challenge_manager", root.transform), "CyneRa.Legacy.ChallengeManager");
            // The challenge screen: its own NGUI camera (a 2D one, as NGUI sets one up: the mission browser's choices are placed through it),
            // off until the challenge tab shows it.
            var challengeScreen = Make("ChallengeScreen", root.transform, false);
            UIView(challengeScreen.AddComponent<Camera>(), "Default");
            Add(challengeScreen, "UICamera");
            TrySet(challenges, "rootObject", challengeScreen);
            // The checkpoint a new account passes (its password).
            StartCheckpoint.Build(challenges);
            // The notice a locked building's door shows: the level that opens it, and its close button.
            if (challenges != null)
            {
                var unlockedAt = MakeUI("popupTutorialUnlockedAt", challenges.transform, false);
                TrySet(Add(MakeUI("Label", unlockedAt.transform).AddComponent<UILabel>().gameObject, "CyneRa.Legacy.SL_NGUILabel"), "localizedKey", "WorldUnlockedAtLevel3");
                Button("CloseButton", unlockedAt.transform, challenges, "ClosePopupTutorials");
                TrySet(challenges, "popupTutorialUnlockedAt", unlockedAt);
            }
            Add(Make("Onboarding", root.transform), "CyneRa.Legacy.Onboarding");
            // The shape packs the home scene's shape panel lists (the login reply refreshes the user's categories).
            var explorer = Add(Make("ShapeExplorer", root.transform), "CyneRa.Legacy.ShapeExplorer");
            // Its blocks' own pack (the user's blocks), the category the blocks panel opens on.
            var packType = explorer?.GetType().GetNestedType("ShapePackData");
            if (packType != null)
            {
                var pack = Activator.CreateInstance(packType);
                Set(pack, "packName", "My Blocks");
                Set(pack, "packCategory", "_mine");
                var packs = Array.CreateInstance(packType, 1);
                packs.SetValue(pack, 0);
                TrySet(explorer, "blockerInternalPackDatas", packs);
            }
            // Its screen, packs, cards and display card (the pack and card prefabs held hidden).
            ShapeShop.Build(explorer, Make("ShapeExplorerPrefabs", root.transform, false).transform);
            // The teacher's local assessment of a challenge (its password and assessment panels).
            Add(Make("LocalAssessmentManager", root.transform), "CyneRa.Legacy.LocalAssessmentManager");
            // The hero editor and its panels: the home screen's hero panel edits the hero, and the offline login fills its
            // default parts as soon as this scene is up (before the editor scene opens).
            var heroEditor = Add(Make("HeroEditor", root.transform), "CyneRa.Legacy.HeroEditor");
            // Its asset bundle loader keeps itself across scene loads (DontDestroyOnLoad), as only a root object can.
            TrySet(heroEditor, "assetBundleLoader", Add(Make("AssetBundleLoader"), "CyneRa.Legacy.AssetBundleLoader"));
            EditorHeroEditor.Build(root.transform);
            // The home world the hero walks, with its buildings and doors.
            HomeHub.Build(root.transform);

            // The audio listener that follows the hero, a root of its own (the planet module finds it after hiding the home screen, and hides it while open).
            Add(Make("AudioListener"), "CyneRa.Legacy.AudioListenerTarget");

            // The notes and presentation of a design viewed from the home screen (AnnotationsManager, in the login scene): the view-design buttons call them,
            // with the presentation panel's themes (EditorNotes), which the notes and the presentation set on them (AnnotationsManager.cs:379-390, 547-825).
            // The notes button shows for a design with notes (AnnotationsManager.cs:373, 579), the presentation's in their root, shown with the notes (:381-386).
            var presentationButtons = MakeUI("viewDesignPresentationButtonRoot", root.transform, false);
            TrySet(references, "viewDesignPresentationButtonRoot", presentationButtons);
            foreach (var button in new[] { "viewDesignToggleNotesButton", "viewDesignPresentButton", "viewDesignStopButton", "viewDesignPresentNextButton", "viewDesignPresentPreviousButton" })
                TrySet(references, button, EditorNotes.ThemedButton(button, button == "viewDesignToggleNotesButton" ? root.transform : presentationButtons.transform, "enabled", "disabled", "play", "pause"));
            if (references != null) ((Component)Get(references, "viewDesignToggleNotesButton")).gameObject.SetActive(false);
            // The shapes panel (its clear button found by name) and the blocks panel, whose no-results sprites keep their anchors: each is its
            // sliding panel's own object, which the hero button and a customise hide and the editor's slide shows again.
            var shapePanel = Add(slidePanel3D.gameObject, "CyneRa.Legacy.ShapePanelManager");
            if (shapePanel != null) MakeUI("ButtonClear", shapePanel.transform);
            if (shapePanel != null) ImportButton(shapePanel, root.transform);
            ShapeShop.BuildCategories(shapePanel, references, explorer, Make("CategoryPrefabs", root.transform, false).transform);
            PathPopups(root.transform);
            TrySet(references, "shapePanelManager", shapePanel);
            var voxelPanel = Add(slidePanelVoxel.gameObject, "CyneRa.Legacy.VoxelPanelManager");
            foreach (var sprite in new[] { "noResultSprite1", "noResultSprite2", "noResultSprite3" })
                if (voxelPanel != null) TrySet(voxelPanel, sprite, MakeUI(sprite, voxelPanel.transform, false).AddComponent<UISprite>().gameObject);
            TrySet(references, "voxelPanelManager", voxelPanel);
            // Its category list, as the shape panel's: the user's blocks (the blocks' own pack) and the login's block packs after them.
            if (voxelPanel != null) ShapeShop.CategoryList(voxelPanel, "categoryButtonTexture");
            if (Find("CyneRa.Legacy.UserSettings") is Type settingsType && UnityEngine.Object.FindObjectOfType(settingsType) is Component settings)
                TrySet(settings, "internalCategoriesVoxel", new[] { "_mine" });
            // The game's play button and the games' item buttons are in the blocks panel's game part, which the panel shows while a game is made (SwitchVoxelPanel).
            if (voxelPanel != null && gameMaker != null && itemButtons != null)
                TrySet(voxelPanel, "enableForGame", new[] { Button("PlayButton", voxelPanel.transform, gameMaker, "Play", false), itemButtons.gameObject });

            // The custom colour panel (MEColourPicker, Doozy's view Editor/CustomColourPanel, inactive while hidden), which a second press
            // on the selected background or lighting swatch or on the current colour opens: its header, the HSV picker (a colour typed in
            // its hex field is the picker's colour, which ColourPicked applies), the preview sphere, the matcap row (the plain matcap's
            // toggle alone: no matcap texture ships), accept, cancel and revert. Doozy's graph shows it on ShowCustomColour and hides it
            // on HideCustomColour and on ShowWorkspace (the workspace's view shown in its place).
            if (designs != null && Find("CyneRa.Legacy.MEColourPicker") is Type colourPickerType)
            {
                var colourPanel = MakeUI("CustomColourPanel", gallery.transform, false);
                var colourView = colourPanel.AddComponent<Doozy.Engine.UI.UIView>();
                colourView.ViewCategory = "Editor";
                colourView.ViewName = "CustomColourPanel";
                colourView.DisableGameObjectWhenHidden = true;
                var customColour = colourPanel.AddComponent(colourPickerType);
                var hsvPicker = MakeUI("ColorPicker", colourPanel.transform).AddComponent<HSVPicker.ColorPicker>();
                hsvPicker.onValueChanged.AddPersistentListener(customColour, "ColourPicked");
                TrySet(customColour, "customPicker", hsvPicker);
                var hex = MakeUI("HexInput", hsvPicker.transform);
                hex.AddComponent<TMPro.TMP_InputField>();
                hex.AddComponent<HSVPicker.HexColorField>().hsvpicker = hsvPicker;
                TrySet(customColour, "headerText", MakeUI("HeaderText", colourPanel.transform).AddComponent<TMPro.TextMeshProUGUI>());
                var sphere = MakeUI("SelectedSphere", colourPanel.transform).AddComponent<MeshRenderer>();
                sphere.material = new Material(Shader.Find("Standard")) { name = "SelectedSphere" };
                TrySet(customColour, "selectedSphere", sphere);
                var matcaps = MakeUI("MatcapPanel", colourPanel.transform);
                TrySet(customColour, "matcapPanel", matcaps);
                var plain = MakeUI("PlainMatcapToggle", matcaps.transform).AddComponent<UnityEngine.UI.Toggle>();
                MakeUI("RawImage", plain.transform).AddComponent<UnityEngine.UI.RawImage>().texture = new Texture2D(1, 1) { name = "UnityWhite" };
                TrySet(customColour, "matcapToggleGroup", matcaps.AddComponent<UnityEngine.UI.ToggleGroup>());
                TrySet(customColour, "matcapToggles", new[] { plain });
                foreach (var (button, method) in new[] { ("AcceptButton", "Accept"), ("CancelButton", "Cancel"), ("RevertButton", "RevertColour") })
                    MakeUI(button, colourPanel.transform).AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(customColour, method);
                TrySet(designs, "customColour", customColour);
                foreach (var (gameEvent, shown) in new[] { ("ShowCustomColour", true), ("HideCustomColour", false), ("ShowWorkspace", false) })
                {
                    var listener = gallery.AddComponent<Doozy.Engine.GameEventListener>();
                    listener.GameEvent = gameEvent;
                    listener.Event.AddListener(() => { if (shown) colourView.Show(); else colourView.Hide(); });
                }
            }
            // The workspace panel (its swatches, floor, design area and size) with the lighting's knob, Doozy's view Editor/WorkspacePanel
            // (ShapeManager.SpecialModesAndZoom.cs:272), inactive while hidden: the graph shows it on ShowWorkspace (the workspace tab) and hides it on HideWorkspace
            // and on ShowCustomColour (the custom colour panel shown in its place, MEColourPicker.cs:373). Its fields are filled below.
            if (designs != null && Find("CyneRa.Legacy.WorkspacePanel") is Type workspaceType)
            {
                var workspaceView = MakeUI("workspace", gallery.transform, false).AddComponent<Doozy.Engine.UI.UIView>();
                workspaceView.ViewCategory = "Editor";
                workspaceView.ViewName = "WorkspacePanel";
                workspaceView.DisableGameObjectWhenHidden = true;
                TrySet(designs, "workspace", workspaceView.gameObject.AddComponent(workspaceType));
                TrySet(designs, "lighting", Add(MakeUI("lighting", workspaceView.transform), "CyneRa.Legacy.DesignLighting"));
                foreach (var (gameEvent, shown) in new[] { ("ShowWorkspace", true), ("HideWorkspace", false), ("ShowCustomColour", false) })
                {
                    var listener = gallery.AddComponent<Doozy.Engine.GameEventListener>();
                    listener.GameEvent = gameEvent;
                    listener.Event.AddListener(() => { if (shown) workspaceView.Show(); else workspaceView.Hide(); });
                }
            }
            // The editor's colour palette: a swatch per colour (its material holds the colour), a click sets the selection's colour. It colours
            // shapes and blocks (DesignManager.EditorSetupAndColours.cs:491): it is in the editor's tabs, shown for an editable design in either editor, hidden on leaving it (EventManager.cs:330, 375).
            if (references != null && designs != null)
            {
                var palette = MakeUI("Palette", tabButtons.transform);
                var rings = MakeUI("PaletteHighlights", tabButtons.transform);
                var swatches = new List<Component>();
                var highlights = new List<UISprite>();
                foreach (var (name, colour) in new[] { ("Red", Color.red), ("Yellow", Color.yellow), ("Green", Color.green), ("Blue", Color.blue), ("White", Color.white), ("Black", Color.black) })
                {
                    var swatch = MakeUI(name, palette.transform);
                    swatch.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard")) { name = name, color = colour };
                    swatch.AddComponent<BoxCollider>();
                    var paletteColor = Add(swatch, "CyneRa.Legacy.PaletteColor");
                    // Its edit icon, shown while it is the current colour, dark on a light colour and light on a dark one.
                    var editIcon = MakeUI("EditIcon", swatch.transform, false).AddComponent<UISprite>();
                    TrySet(paletteColor, "selectedObjects", new[] { editIcon.gameObject });
                    var threshold = Add(swatch, "CyneRa.Legacy.SetColourByThreshold");
                    TrySet(threshold, "source", swatch.GetComponent<MeshRenderer>());
                    TrySet(threshold, "target", editIcon);
                    SceneReferences.Fill(paletteColor, 0);
                    var click = new EventDelegate((MonoBehaviour)designs, "ChangeColour");
                    click.parameters[0].value = paletteColor;
                    swatch.AddComponent<UIButton>().onClick.Add(click);
                    swatches.Add(paletteColor);
                    // Its highlight ring, named as the swatch, whose sprite marks the current colour.
                    var highlight = MakeUI(name, rings.transform).AddComponent<UISprite>();
                    MakeUI("Ring", highlight.transform).AddComponent<UISprite>();
                    highlights.Add(highlight);
                }
                TrySet(references, "paletteButtons", swatches);
                TrySet(references, "currentColor", swatches[0].transform);
                TrySet(references, "paletteSelectHighlight", highlights);
                // The custom colour picker, the main one (by its tag): a press or drag on its colour map (a plain generated one: hue
                // across, value up) picks the colour there for the selection and the current swatch; Return in its hex field sets
                // the colour typed. It is drawn by the other UI camera, on its layer, at the right of the screen below its middle, in the shapes
                // panel's colours panel: shown with that panel in the shaper editor (DesignManager.GoToEditor.cs:175), hidden with it elsewhere (EventManager.cs:377).
                var colours = MakeUI("colorsPanel", slidePanel3D.transform).AddComponent<UIPanel>();
                TrySet(shapePanel, "colorsPanel", colours);
                var pickerObject = MakeUI("colorPicker", colours.transform);
                pickerObject.tag = "ColorPicker";
                pickerObject.layer = LayerMask.NameToLayer("UILayer");
                pickerObject.transform.localPosition = new Vector3(1.4f, -0.5f, 0f);
                pickerObject.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
                pickerObject.AddComponent<BoxCollider>();
                var map = new Texture2D(64, 64) { name = "ColorSelector" };
                for (int y = 0; y < map.height; y++)
                    for (int x = 0; x < map.width; x++) map.SetPixel(x, y, Color.HSVToRGB(x / (float)map.width, 1f, y / (map.height - 1f)));
                map.Apply();
                var mapTexture = pickerObject.AddComponent<UITexture>();
                mapTexture.mainTexture = map;
                var picker = Add(pickerObject, "CyneRa.Legacy.ColorPicker");
                TrySet(picker, "uiTex", mapTexture);
                TrySet(picker, "mainPicker", picker);
                var hex = MakeInput("HexInput", pickerObject.transform, null, null, null);
                var setCode = new EventDelegate((MonoBehaviour)picker, "SetColorCode");
                setCode.parameters[0].obj = hex;
                setCode.parameters[0].field = "value";
                hex.onSubmit.Add(setCode);
                // While it is typed in, a selected text stops taking the keys, and is selected again after.
                var hexField = Add(hex.gameObject, "CyneRa.Components.HexInputField");
                hex.onSelect.Add(new EventDelegate((MonoBehaviour)hexField, "OnInputFieldSelected"));
                hex.onDeselect.Add(new EventDelegate((MonoBehaviour)hexField, "OnInputFieldDeselected"));
                TrySet(picker, "hexInput", hex);
                TrySet(references, "colorPicker", picker);
                // Its material sliders (NGUI's): moving one sets the metallic, smoothness or normal strength of the current colour
                // and the selected shapes; they start at the current colour's.
                foreach (var (name, method, value) in new[] { ("sliderMetallic", "OnMetallicChange", "metallic"), ("sliderSmoothness", "OnSmoothnessChange", "smoothness"), ("sliderNormalStrength", "OnNormalStrengthChange", "normalStrength") })
                {
                    var slider = MakeUI(name, pickerObject.transform).AddComponent<UISlider>();
                    slider.Set((float)Get(swatches[0], value), false);
                    slider.onChange.Add(new EventDelegate((MonoBehaviour)picker, method));
                    TrySet(references, name, slider);
                }
                // The sphere beside it that shows the colour chosen.
                var sphere = Make("ColourSphere", pickerObject.transform).AddComponent<MeshRenderer>();
                sphere.material = new Material(Shader.Find("Standard"));
                TrySet(designs, "sphereRenderer", sphere);
                // The NGUI shield under the UGUI panels that stand over the shapes panel, shown on the AR, workspace, presentation and print
                // shop tabs (CyneRa.Legacy.DesignManager.cs:174) and with the custom colour panel (MEColourPicker.cs:116): a collider on the
                // other UI camera's layer in front of the picker, over the side panel's column (from left of the picker to the view's right
                // edge), not the design beside it, whose presses (the AR floor tap) a hit on that layer would end (ShapeManager.ActionsAndManipulationControls.cs:427-434).
                var shield = MakeUI("presentationPanelNGUIShield", root.transform, false);
                shield.layer = pickerObject.layer;
                shield.transform.localPosition = new Vector3(1.45f, 0f, -1f);
                shield.AddComponent<BoxCollider>().size = new Vector3(0.67f, 2f, 0.01f);
                TrySet(references, "presentationPanelNGUIShield", shield);
            }

            EditorFinish.Build(references, designs);
            // The snapshot's flash, hidden until a picture is taken: its renderer's material colour fades in and out.
            if (references != null)
            {
                var flash = Make("flashObject", references.transform, false);
                flash.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
                TrySet(references, "flashObject", flash);
                // The message at the top of the editor (the shape manager's): its label and sprite in its panel, which hides 3 s after it shows.
                var messagePanel = Make("messagePanel", references.transform, false);
                TrySet(references, "messagePanel", messagePanel);
                TrySet(references, "messageLabel", MakeUI("messageLabel", messagePanel.transform).AddComponent<UILabel>());
                TrySet(references, "messageSprite", MakeUI("messageSprite", messagePanel.transform).AddComponent<UISprite>());
                // The voxel editor's block size panel: its slider (at size 1) sets the block size, its sprite shows it. It is the blocks panel's, which it
                // follows (ShapeManager.AddingShapesAndUpdate.cs:238-241, VoxelPanelManager.cs:207, 278, 590): hidden with it on leaving the editor, whose tools tab it shows (DesignManager.LeavingEditor.cs:184).
                var blockSizePanel = MakeUI("blockSizePanel", slidePanelVoxel.transform, false);
                TrySet(references, "blockSizePanel", blockSizePanel);
                var blockSizeSlider = MakeUI("blockSizeSlider", blockSizePanel.transform).AddComponent<UISlider>();
                blockSizeSlider.value = 0f;
                blockSizeSlider.onChange.Add(new EventDelegate((MonoBehaviour)references, "SetBlockSize"));
                TrySet(references, "blockSizeSlider", blockSizeSlider);
                TrySet(references, "blockSizeSprite", MakeUI("blockSizeSprite", blockSizePanel.transform).AddComponent<UISprite>());
            }
            // The level-up stinger, here since Escape on the login screens asks whether it shows (LoginManager.BackButtonAndLoginInputs.cs:145).
            Add(Make("LevelUpStinger", root.transform), "CyneRa.Legacy.LevelUpStinger");
            // Every other reference the scene file sets gets a plain object of its own.
            // (The gallery's selection and current tab are set at run time, the design browser is loaded from the resources: none in the scene;
            // nor the label of a back button the gallery has not, which the code checks for, DesignManager.cs:253, DesignManager.SelectedDesignAndGalleries.cs:830; its hall of fame and current
            // entries buttons are the competition zone's: EditorChallengePath.BuildCompetitionZone; its tab grid is the editor's tabs', made below; no code
            // reads its matcap buttons, special mode label, home screen panel or recording sliders, DesignManager.cs:25, 33, 92, 119-120.)
            foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true))
                SceneReferences.Fill(component, 1, component == designs ? new[] { "selectedGalleryItem", "currentGallery", "previousGallery", "_designBrowserPrefab", "backButtonLabel",
                                                                                  "buttonHallOfFame", "buttonCurrentEntries", "tabButtonGrid",
                                                                                  "matcapButtons", "specialModeLabel", "mainHomeScreenPanel", "micSensitivitySlider", "recordingTimeSlider" }
                                                   // (No code reads these references' parts (the board overlays but to hand them to the shape manager, which reads them nowhere: ReferenceManagerEditor.cs:122);
                                                   // the blocks editor's tools are its scene's: EditorScene.cs; the tab shields are the tab buttons', below;
                                                   // the hero colour presets are read for a part from a bundle alone, AssetBundleLoader.cs:204-226, and no bundle is served here: :138.)
                                                   : component == references ? new[] { "cameraFadeImage", "platformStateSlider", "resizeToggle", "viewportColorOptions", "shape2DGridScrollBar",
                                                             "colourColliders", "singleColours", "collidersToLockForShaperTutorial", "previewCamera", "invertImageCheckbox", "invertImageLabel",
                                                             "blockSizeUpButton", "blockSizeDownButton", "blockerUndoButton", "scaleModeButton", "polaroidUITexture", "polaroidOverlaySprite",
                                                             "polaroidAuthorLabel", "drawnPolaroidTitleLabel", "drawnPolaroidAuthorLabel", "allBlockerModeButtons", "tabShields", "dynamicTabShields",
                                                             "heroColorPresets", "boardOverlays" }
                                                   // (A button menu's panel and shifted button are optional: MEButtonPopout.cs checks them.)
                                                   : component.GetType().Name == "MEButtonPopout" ? new[] { "panel", "shiftTransform" }
                                                   // (The game browser's list, best times and more button are its panels', made below: EditorChallengePath.BuildGameBrowser.)
                                                   : component == gameBrowser ? new[] { "gameScroller", "topTimeLabels", "selectedMoreButton" }
                                                   // (The mission browser's list, module buttons and more button too: EditorChallengePath.BuildMissionBrowser.)
                                                   : component == missionBrowser ? new[] { "missionScroller", "challengeModuleButtons", "selectedMoreButton" }
                                                   // (No code reads the chosen design's comment scroller, SelectedGalleryItem.cs:145; its comments are the comment list's.)
                                                   : component == selected ? new[] { "commentScroller" }
                                                   // (Nor the challenges' countdown label, offline label or advanced tag table, ChallengeManager.cs:118, 259, 303; the video and
                                                   // advanced rooms' lists are their rooms': HomeHub.BuildTrainingLab.)
                                                   : component == challenges ? new[] { "countdownTimeLabel", "offlineLabel", "advancedChallengeTagTable", "videoScroller", "advancedScroller" }
                                                   // (The gallery's choices' cam is the UI bars camera, set below with the bars.)
                                                   : component.GetType().Name == "ButtonPopup" ? new[] { "cam" }
                                                   // (The home world's references the scene leaves empty: HomeHub.RunTimeOrUnread.)
                                                   : component.GetType().Name == "IsoWorld" ? HomeHub.RunTimeOrUnread
                                                   // (No cell reads its description, attribution parent or scroll cell's image; a maze template, the app's own, has no author,
                                                   // counts or like button either: BrowserItemClick.cs checks them.)
                                                   : component.GetType().Name == "BrowserItemClick" ? ((bool)Get(component, "isTemplate")
                                                   ? new[] { "labelAuthor", "labelLikes", "labelViews", "labelComments", "spriteComments", "likeButton", "heartSprite", "buttonClicker", "offlineImage",
                                                             "labelDescription", "attributionParent", "uiTexture" } : new[] { "labelDescription", "attributionParent", "uiTexture" }) : new string[0]);
            // The level-up stinger (3D, seen by the popups camera): its rewards button, shown with it, slides it over to its rewards; a press
            // on its exit_button, on the Stingers layer at the top right of that camera's view, closes it (DesktopInputManager.cs:1028).
            if (Find("CyneRa.Legacy.LevelUpStinger") is Type stingerType && root.GetComponentInChildren(stingerType) is MonoBehaviour stinger)
            {
                var rewards = (GameObject)Get(stinger, "rewardsButton");
                rewards.transform.SetParent(((GameObject)Get(stinger, "rootObject")).transform, false);
                // Its parts show with it: what its scale-in grows (the level's text, number, name and icon, the stars and the makers), the
                // light, the money box with its count, the ends of the tokens' drop into it, the boy's bubble; the rewards button's rings.
                Transform Part(string name) => Get(stinger, name) is GameObject go ? go.transform : ((Component)Get(stinger, name)).transform;
                foreach (var (part, holder) in new[] { ("levelUpStingerParentObject", "rootObject"), ("text3dParent", "levelUpStingerParentObject"),
                             ("levelNumberTextMesh", "levelUpStingerParentObject"), ("levelNameTextMesh", "levelUpStingerParentObject"),
                             ("levelIcon", "levelUpStingerParentObject"), ("levelIconRenderer", "levelIcon"), ("leftStar", "levelUpStingerParentObject"),
                             ("rightStar", "levelUpStingerParentObject"), ("maskedMakerBoy", "levelUpStingerParentObject"), ("maskedMakerGirl", "levelUpStingerParentObject"),
                             ("levelUpLight", "rootObject"), ("moneyBoxObject", "rootObject"), ("moneyBoxText", "moneyBoxObject"), ("tokenstartTransform", "rootObject"),
                             ("tokenEndTransform", "moneyBoxObject"), ("boySpeechBubble", "rootObject"), ("rewardsButtonCenter", "rewardsButton"), ("rewardsButtonOuter", "rewardsButton") })
                    Part(part).SetParent(Part(holder), false);
                // Those the code never shows are on (the fill's bare objects start hidden).
                foreach (var part in new[] { "levelUpStingerParentObject", "levelIcon", "leftStar", "rightStar", "maskedMakerBoy", "maskedMakerGirl", "rewardsButtonCenter", "rewardsButtonOuter" })
                    Part(part).gameObject.SetActive(true);
                rewards.AddComponent<BoxCollider>();
                rewards.AddComponent<UIButton>().onClick.Add(new EventDelegate(stinger, "SwitchToRewards"));
                var exit = Make("exit_button", stinger.transform);
                exit.layer = LayerMask.NameToLayer("Stingers");
                exit.transform.localPosition = new Vector3(1.6f, 0.8f, 0f);
                exit.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.2f);
            }
            EditorChallengePath.BuildPathList(challenges);
            EditorChallengePath.BuildPathPage(challenges);
            EditorChallengePath.BuildMissionBrowser(missionBrowser, challenges);
            EditorChallengePath.BuildGameBrowser(gameBrowser);
            // Its choices open over their buttons, placed through the challenge screen's camera, which draws its widgets (on with the home world, whose door opens it).
            if (gameBrowser != null)
                foreach (var field in new[] { "scopeButtonPopup", "sortButtonPopup", "statusButtonPopup" }) TrySet((Component)Get(gameBrowser, field), "cam", challengeScreen.GetComponent<Camera>());
            // The panel the game maker shows and hides with the game browser (its own object stays on: its coroutines, the fade's message) holds the browser's panels.
            if (gameBrowser != null && gameMaker != null)
            {
                var browserPanels = Make("gameBrowserPanel", gameBrowser.transform, false);
                EditorChallengePath.Move(gameBrowser, browserPanels.transform, "titleScreenPanel", "browserPanel", "selectedGamePanel", "templatePanel", "createGamePanel", "shareGamePanel", "newToMazesPanel");
                TrySet(gameMaker, "gameBrowserPanel", browserPanels);
            }
            HomeHub.BuildTrainingLab(challenges);
            // The lab's rooms, the paths' page and a path's page are the challenge screen's: hidden with it when a challenge starts or a tab leaves it.
            if (challenges != null) EditorChallengePath.Move(challenges, challengeScreen.transform, "choicePanel", "videoPanel", "advancedPanel", "advancedTagsFlow", "choosePathPanel", "challengeMap");
            // The lab's poster is its choice room's (ChallengeManager.cs:1041-1044), the advanced tags' more overlay their overlay panel's (:745-747).
            if (challenges != null) ((Component)Get(Get(challenges, "choicePosterTextureLoader"), "uiTexture")).transform.SetParent(((GameObject)Get(challenges, "choicePanel")).transform, false);
            if (challenges != null) EditorChallengePath.Move(challenges, ((GameObject)Get(challenges, "advancedTagsOverlayPanel")).transform, "advancedTagsMoreOverlay");
            EditorChallengePath.BuildCompetitionZone(references);
            EditorChallengePath.BuildLocalAssessment(references);
            // The editor's undo and redo buttons undo and redo the design's last step. They are on the editor's UI bars, drawn by
            // the bars camera, whose events are on only while a design is open (EventManager.EnableEditorCameras): off at start.
            if (references != null)
            {
                var bars = ((Component)Get(references, "uiBarsEditorScreenCamera")).gameObject;
                ((Behaviour)Add(bars, "UICamera")).enabled = false;
                foreach (var (button, clickType) in new[] { ("undoButton", "Undo"), ("redoButton", "Redo") })
                {
                    var go = ((Component)Get(references, button)).gameObject;
                    go.transform.SetParent(bars.transform, false);
                    ClickEvent(go, clickType);
                }
            }
            // The editor's tab buttons each show their tab (tools, workspace, AR, presentation, challenge, print shop). They are in the editor's tabs
            // (tabButtonParent, EventManager.cs:326-330), in the grid the design manager lays out again as it shows those a design has (DesignManager.GoToEditor.cs:269-278).
            if (references != null && designs != null)
            {
                var tabGrid = MakeUI("tabButtonGrid", tabButtons.transform).AddComponent<UIGrid>();
                TrySet(designs, "tabButtonGrid", tabGrid);
                var tabShields = new List<GameObject>();
                var dynamicTabShields = new List<GameObject>();
                foreach (var (button, tab) in new[] { ("toolsTabButton", "Tools"), ("workspaceTabButton", "Workspace"), ("arTabButton", "AR"),
                                                      ("presentationTabButton", "Presentation"), ("challengeTabButton", "Challenge"), ("printShopTab", "PrintShop") })
                {
                    var show = new EventDelegate((MonoBehaviour)designs, "EditorTabButtonPressed");
                    show.parameters[0].value = tab;
                    var tabButton = (UIButton)Get(references, button);
                    tabButton.onClick.Add(show);
                    tabButton.transform.SetParent(tabGrid.transform, false);
                    // Its shield, under it (the code tells a tab by its shield's parent, CyneRa.Legacy.DesignManager.cs:201-206), hidden until the code shields the tabs
                    // (ToggleShieldOnTabButtons); the AR, presentation and print shop tabs' own, shown while the design can't use them (DesignManager.EditorSetupAndColours.cs:405-424, the print's by its name).
                    tabShields.Add(MakeUI("Shield", tabButton.transform, false));
                    if (tab == "AR" || tab == "Presentation" || tab == "PrintShop") dynamicTabShields.Add(MakeUI(tab + "Shield", tabButton.transform, false));
                }
                TrySet(references, "tabShields", tabShields.ToArray());
                TrySet(references, "dynamicTabShields", dynamicTabShields.ToArray());
            }
            // The home page camera draws the NGUI home page, the UI bars camera its top and bottom bars. The home page camera looks at
            // the UI layer a pixel a unit, the gallery's first row across the middle of the screen (its second cell in the centre).
            if (references != null)
            {
                foreach (var camera in new[] { "homePageCamera", "uiBarsHomeScreenCamera" }) Add(((Component)Get(references, camera)).gameObject, "UICamera");
                var homePage = (Camera)Get(references, "homePageCamera");
                homePage.orthographic = true;
                homePage.orthographicSize = Screen.height * 0.5f;
                homePage.depth = 1f;
                homePage.cullingMask = 1 << LayerMask.NameToLayer("UI");
                homePage.transform.localPosition = GalleryAt + new Vector3(100f, 0f, -100f);
                // It holds the gallery's root, whose grid (where it stood) shows with it, in the gallery and the user's designs, not on the home world or in the lab,
                // where the code turns the camera's object off (EventManager.cs:421-425, HomeMenu.cs:471-473, Competition.cs:659-661).
                galleryRoot.transform.SetParent(homePage.transform, false);
                grid.transform.localPosition = GalleryAt - homePage.transform.localPosition;
                // The gallery's bars (its tabs, search and choices) are the UI bars camera's, which the code turns off on the home world, in the lab, on the
                // free design and while a chosen design shows (EventManager.cs:391-396, 432-434, HomeMenu.cs:468-470, DesignManager.SelectedDesignAndGalleries.cs:616-622); its curator
                // stands in the gallery's iso scene (EventManager.cs:400); the chosen design's page shows with its screen (DesignManager.SelectedDesignAndGalleries.cs:598, 706).
                foreach (var bar in new[] { "GalleryTabs", "GalleryTabBrowser", "GallerySearch", "searchScopeOptions", "searchScopeChoices", "searchSortOptions", "searchSortChoices",
                                            "searchTypeOptions", "searchTypeChoices", "searchOwnerOptions", "searchOwnerChoices", "scopeDividers0", "scopeDividers1", "scopeDividers2" })
                    gallery.transform.Find(bar)?.SetParent(((Component)Get(references, "uiBarsHomeScreenCamera")).transform, false);
                // Its choices open over their popup's button, placed through the camera that draws it (ButtonPopup.CreatePopupButton).
                foreach (var field in new[] { "searchScopeOptions", "searchSortOptions", "searchTypeOptions", "searchOwnerOptions" })
                    TrySet((Component)Get(designs, field), "cam", Get(references, "uiBarsHomeScreenCamera"));
                // The class buttons' parent is the class popup's, the new design note's label its panel's (DesignManager.SelectedDesignAndGalleries.cs:908, 972-999).
                EditorChallengePath.Move(designs, ((GameObject)Get(designs, "multiClassPopup")).transform, "popupMultipleClassButtonParent");
                EditorChallengePath.Move(designs, ((GameObject)Get(designs, "createNewDesignInfoPanel")).transform, "createNewDesignInfoLabel");
                // A challenge's gallery title and sprite are its section's (EventManager.cs:440), the challenge's title and description the challenge tab's
                // panel's (CyneRa.Legacy.DesignManager.cs:133), the block size's icons and label its panel's; the blocks editor's tools and redo are the blocks
                // panel's, the shape manager's group, ungroup, 3D view and layer count (ReferenceManagerEditor.cs:124-129) the shapes panel's.
                EditorChallengePath.Move(references, ((GameObject)Get(references, "challengeGallerySection")).transform, "challengeGalleryLabel", "challengeSprite");
                EditorChallengePath.Move(references, ((GameObject)Get(references, "challengePanel")).transform, "challengeTitleLabel", "challengeDescriptionLabel");
                EditorChallengePath.Move(references, ((GameObject)Get(references, "blockSizePanel")).transform, "blockSizeIcons", "blockSizeLabel");
                EditorChallengePath.Move(references, slidePanelVoxel.transform, "selectableCamera", "selectableAdd", "selectableBoxAdd", "selectableFace", "selectableFillPaint",
                                         "selectableSubtract", "selectableBoxPaint", "selectablePaint", "selectableBoxSubtract", "blockerRedoButton");
                EditorChallengePath.Move(references, slidePanel3D.transform, "groupButton", "ungroupButton", "button3DView", "labelLayerCount");
                // The shapes' and blocks' scroll views and the shapes' scroll bar and drag area are their panels' (PopulateAssets.cs:177-246, DesignManager.GoToEditor.cs:102);
                // the presentation's progress fill is its object's, the token award's message its panel's, the polaroid's title and description the polaroid's.
                EditorChallengePath.Move(references, slidePanel3D.transform, "shape3DInShapePanelDraggablePanel", "shape3DGridScrollBar", "shape3DDragCollider");
                EditorChallengePath.Move(references, slidePanelVoxel.transform, "shape3DInVoxelDraggablePanel");
                EditorChallengePath.Move(references, ((GameObject)Get(references, "viewDesignProgressFillObject")).transform, "viewDesignProgressFillImage");
                EditorChallengePath.Move(references, ((GameObject)Get(references, "tokenAwardPanel")).transform, "tokenPanelMessageLabel");
                EditorChallengePath.Move(references, ((GameObject)Get(references, "polaroidObject")).transform, "polaroidTitleInput", "polaroidDescriptionInput");
                ((Component)Get(designs, "curatorSpeechBubble")).transform.SetParent(((GameObject)Get(references, "isoGalleryScene")).transform, false);
                // So does its light (whose turn a maker's profile takes, UserPopup.cs:85).
                ((Component)Get(references, "isoGalleryLight")).transform.SetParent(((GameObject)Get(references, "isoGalleryScene")).transform, false);
                // The buyer's price and its free and not-for-sale marks are the token button's, shown on another maker's design alone; the owner's price
                // and the set-price panel (its field and not-for-sale mark; the code only hides the panel, DesignManager.SelectedDesignAndGalleries.cs:649) are his ownerCost's
                // (SelectedGalleryItem.cs:850, 864-865, 1152-1172).
                if (selected != null)
                {
                    EditorChallengePath.Move(selected, ((GameObject)Get(selected, "costButton")).transform, "costLabel", "costFreeObject", "costNotForSaleSprite");
                    EditorChallengePath.Move(selected, ((GameObject)Get(selected, "ownerCost")).transform, "ownerCostLabel", "setPricePanel");
                    EditorChallengePath.Move(selected, ((GameObject)Get(selected, "setPricePanel")).transform, "setPriceInput", "setPriceNotForSale");
                }
                var pageParts = new List<Transform>();
                if (selected != null) foreach (Transform part in selected.transform) pageParts.Add(part);
                foreach (var part in pageParts) part.SetParent(selectedScreen.transform, false);
            }
        }
    }
}
