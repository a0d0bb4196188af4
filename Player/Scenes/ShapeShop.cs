using System;
using UnityEngine;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The shape shop (ShapeExplorer) as the home scene holds it: its screen (rootObject, hidden until the shop opens) with the
    /// tabs of the editors' packs (shapes, blocks, hero parts) and the lucky dip's, its back button and search field; the packs' panel with its grid, where the shop
    /// puts a button per pack (shapePackPrefabObject: a CategoryButton, its picture and spinner, whose press opens the pack); the
    /// cards' panel (the pack's picture, the cards' grid, its scroll bar and spinner), where it puts a card per shape (cardPrefab:
    /// a press shows it on the display card); the display card's panel (the card, its buy and add-to-design buttons and its close
    /// button); the lucky dip's machine, button and reward card; the shopkeeper's speech bubble and the user's tokens. The shop's own packs (the basic shapes, the drawn ones)
    /// and the shape panel's category list (its button, the list's panel and grid, a category's button) are set as the scene has them.
    /// </summary>
    public static class ShapeShop
    {
        public static void Build(Component explorer, Transform held)
        {
            var selectableType = Find("CyneRa.Legacy.UIButtonSelectable");
            if (explorer == null || selectableType == null) return;
            var screen = MakeUI("rootObject", explorer.transform, false);
            TrySet(explorer, "rootObject", screen);

            // The tabs: one selected at a time, each shows its editor's packs (SortButtonSelected with itself).
            var tabs = MakeUI("Tabs", screen.transform);
            foreach (var field in new[] { "shaperButton", "blockerButton", "heroButton", "luckyDipButton" })
            {
                var tab = (UIButton)Button(field, tabs.transform, null, null, true, selectableType).GetComponent(selectableType);
                Set(tab, "keepOneSelected", true);
                Set(tab, "selectableButtonRoot", tabs.transform);
                var sort = new EventDelegate((MonoBehaviour)explorer, "SortButtonSelected");
                sort.parameters[0] = new EventDelegate.Parameter((object)tab);
                tab.onClick.Add(sort);
                TrySet(explorer, field, tab);
            }
            // The featured tab, which the code only deselects (a pack's show more) and never shows: hidden among the tabs.
            var featured = Button("featuredUiButton", tabs.transform, null, null, false, selectableType);
            Set(featured.GetComponent(selectableType), "selectableButtonRoot", tabs.transform);
            TrySet(explorer, "featuredUiButton", featured.GetComponent(selectableType));
            Button("BackButton", screen.transform, explorer, "OnBackButtonPressed");
            // Its search field: the words submitted are looked for among the shapes of the tab's editor (SearchForShapes).
            var searchInput = MakeInput("searchInput", screen.transform, null, null, null);
            var searchShapes = new EventDelegate((MonoBehaviour)explorer, "SearchForShapes");
            searchShapes.parameters[0].obj = searchInput;
            searchShapes.parameters[0].field = "value";
            searchInput.onSubmit.Add(searchShapes);
            TrySet(explorer, "searchInput", searchInput);
            var tokens = MakeUI("userTokensObject", screen.transform);
            TrySet(explorer, "userTokensObject", tokens);
            TrySet(explorer, "userTokenCountLabel", MakeUI("userTokenCountLabel", tokens.transform).AddComponent<UILabel>());
            TrySet(explorer, "flashInsufficientTokensObject", MakeUI("flashInsufficientTokensObject", tokens.transform, false));

            // The packs' panel: its grid in a scroll view, whose scroll bar (kept just short of its ends) the panel shows and
            // hides with itself.
            var packsPanel = MakeUI("PacksPanel", screen.transform);
            TrySet(explorer, "_packsPanelGameobject", packsPanel);
            var packsView = MakeUI("PacksScrollView", packsPanel.transform).AddComponent<UIScrollView>();
            TrySet(explorer, "_packsContentRoot", MakeUI("Packs", packsView.transform).AddComponent<UIGrid>());
            var packsBar = MakeUI("PacksScrollBar", packsPanel.transform).AddComponent<UIScrollBar>();
            packsBar.foregroundWidget = MakeUI("Foreground", packsBar.transform).AddComponent<UISprite>();
            var packsScroll = Add(packsPanel, "CyneRa.Maker3DStartScene.Refactor_ScrollViewAndScrollBarNGUI");
            TrySet(packsScroll, "_packsScrollView", packsView);
            TrySet(packsScroll, "_packsScrollBar", packsBar);
            packsBar.onChange.Add(new EventDelegate((MonoBehaviour)packsScroll, "OnScrollBarValueChanged"));
            TrySet(explorer, "packsLoadingIndicator", MakeUI("packsLoadingIndicator", packsPanel.transform, false));
            TrySet(explorer, "shapePackPrefabObject", CategoryButton("Pack", held));

            // The cards' panel: the pack's picture, the grid and its scroll bar, the search's labels.
            var cardsPanel = MakeUI("CardsPanel", screen.transform, false);
            TrySet(explorer, "cardsPanel", cardsPanel);
            var selectedPack = MakeUI("selectedPackObject", cardsPanel.transform, false);
            TrySet(explorer, "selectedPackObject", selectedPack);
            TrySet(explorer, "selectedPackTex", MakeUI("selectedPackTex", selectedPack.transform).AddComponent<UITexture>());
            TrySet(explorer, "cardsGrid", MakeUI("Cards", cardsPanel.transform).AddComponent<UIGrid>());
            TrySet(explorer, "cardsLoadingIndicator", MakeUI("cardsLoadingIndicator", cardsPanel.transform, false));
            var scrollBar = MakeUI("cardsScrollBar", cardsPanel.transform).AddComponent<UISlider>();
            scrollBar.foregroundWidget = MakeUI("Foreground", scrollBar.transform).AddComponent<UISprite>();
            TrySet(explorer, "cardsScrollBar", scrollBar);
            TrySet(explorer, "cardsDraggableCamera", MakeUI("cardsDraggableCamera", cardsPanel.transform).AddComponent<UIDraggableCamera>());
            TrySet(explorer, "searchResultsLabel", MakeUI("searchResultsLabel", cardsPanel.transform, false).AddComponent<UILabel>());
            TrySet(explorer, "noResultsLabelObject", MakeUI("noResultsLabelObject", cardsPanel.transform, false));
            var card = Card("Card", held);
            card.gameObject.AddComponent<BoxCollider>();
            card.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)card, "SelectCard"));
            TrySet(explorer, "cardPrefab", card.gameObject);

            // The display card's panel: the card shown, its buy (locked) and add-to-design (unlocked) buttons, its close button.
            var display = MakeUI("displayCardPanel", screen.transform, false);
            TrySet(explorer, "displayCardPanel", display);
            TrySet(explorer, "displayCard", Card("displayCard", display.transform));
            TrySet(explorer, "buyCardButton", Button("buyCardButton", display.transform, explorer, "UnlockCard"));
            TrySet(explorer, "addToDesignButton", Button("addToDesignButton", display.transform, explorer, "AddToDesignButtonPressed"));
            Button("CloseButton", display.transform, explorer, "HideDisplayCard");
            // The card's title, which opens the edit-title popup (EditMeshInfo); the display card is the one its answer retitles
            // (shapeInfoCard). The popup (the popup manager's popupEditMeshInfoPrefab): the title and description inputs, its
            // save (left) and cancel (right) buttons.
            TrySet(explorer, "editTitleBackgroundObject", Button("editTitleBackgroundObject", display.transform, explorer, "EditMeshInfo"));
            TrySet(explorer, "shapeInfoCard", Get(explorer, "displayCard"));
            if (Find("CyneRa.Legacy.PopupManager") is Type popupsType && UnityEngine.Object.FindObjectOfType(popupsType) is Component popups)
            {
                var edit = MakeUI("PopupEditMesh", held);
                edit.AddComponent<UIPanel>();
                var popup = edit.AddComponent(Find("CyneRa.Legacy.SimplePopup"));
                TrySet(popup, "buttonLeft", Button("buttonLeft", edit.transform, popup, "OnLeftButtonClicked", true, selectableType).GetComponent(selectableType));
                TrySet(popup, "buttonRight", Button("buttonRight", edit.transform, popup, "OnRightButtonClicked", true, selectableType).GetComponent(selectableType));
                foreach (var input in new[] { "titleInput", "descriptionInput" })
                {
                    var field = MakeUI(input, edit.transform).AddComponent<UIInput>();
                    field.label = MakeUI("Label", field.transform).AddComponent<UILabel>();
                    TrySet(popup, input, field);
                }
                // Its check box (a shown, unticked one holds the save button) and centre button (with the other two, a three-way
                // answer) are hidden.
                SceneReferences.Fill(popup, 0);
                ((Component)Get(popup, "toggle")).gameObject.SetActive(false);
                ((Component)Get(popup, "buttonCenter")).gameObject.SetActive(false);
                TrySet(popups, "popupEditMeshInfoPrefab", edit);
            }
            // The lucky dip's tab: the machine (with its out-of-order sign, when no shape is left to win) and its button, which
            // puts a token in; a blank card drops from the machine, then the prize's card shows on the reward panel, whose button
            // collects it.
            var luckyDip = MakeUI("luckyDipPanel", screen.transform, false);
            TrySet(explorer, "luckyDipPanel", luckyDip);
            TrySet(explorer, "luckyDipMachine", MakeUI("luckyDipMachine", luckyDip.transform));
            TrySet(explorer, "outOfOrderSign", MakeUI("outOfOrderSign", luckyDip.transform, false));
            TrySet(explorer, "cardDummyStartTransform", MakeUI("cardDummyStartTransform", luckyDip.transform).transform);
            TrySet(explorer, "cardDummyEndTransform", MakeUI("cardDummyEndTransform", luckyDip.transform).transform);
            TrySet(explorer, "luckyDipUIButton", Button("luckyDipUIButton", screen.transform, explorer, "UseLuckyDip", false).GetComponent<UIButton>());
            var dummy = MakeUI("DummyCard", held);
            dummy.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard")) { name = "Card back" };
            TrySet(explorer, "dummyCardPrefab", dummy);
            var reward = MakeUI("luckyDipRewardPanel", screen.transform, false);
            TrySet(explorer, "luckyDipRewardPanel", reward);
            var rewardCard = Card("luckyDipRewardCard", reward.transform);
            Set(rewardCard, "luckyDip", true);
            TrySet(explorer, "luckyDipRewardCard", rewardCard);
            Button("CollectButton", reward.transform, explorer, "CollectReward");

            // The other parts the code keeps, each in its panel in the screen: the featured packs' drag camera with the packs (their scroll
            // view is the featured one), the token's fly-off point in the lucky dip's panel, and the selected shape's and pack's information
            // panels and the search tab, which the code never shows (it only asks whether the first two are open: LookingAtShape,
            // LookingAtPack), hidden.
            void Parts(GameObject panel, params (string field, Type type)[] parts)
            {
                foreach (var (field, type) in parts)
                {
                    var part = MakeUI(field, panel.transform);
                    TrySet(explorer, field, type == typeof(Transform) ? part.transform : part.AddComponent(type));
                }
            }
            TrySet(explorer, "featuredScrollPanel", packsView);
            Parts(packsPanel, ("featuredDraggableCamera", typeof(UIDraggableCamera)));
            Parts(luckyDip, ("minusTokenPositionLuckyDip", typeof(Transform)));
            var shapeInfo = MakeUI("shapeInfoPanelObject", screen.transform, false);
            TrySet(explorer, "shapeInfoPanelObject", shapeInfo);
            TrySet(explorer, "rightPanelTitle", MakeInput("rightPanelTitle", shapeInfo.transform, null, null, null));
            Parts(shapeInfo, ("titleInputCollider", typeof(BoxCollider)), ("descriptionInputCollider", typeof(BoxCollider)),
                  ("shapeInfoUnlockCostLabel", typeof(UILabel)), ("shapeInfoImportedByLabel", typeof(UILabel)), ("attributionLabel", typeof(UILabel)), ("minusTokenPositionGeneric", typeof(Transform)));
            var packInfo = MakeUI("packInfoPanelObject", screen.transform, false);
            TrySet(explorer, "packInfoPanelObject", packInfo);
            Parts(packInfo, ("packInfoTitleLabel", typeof(UILabel)), ("packInfoTexture", typeof(UITexture)), ("packInfoDescription", typeof(UILabel)),
                  ("packInfoCostLabel", typeof(UILabel)), ("packInfoUnlockObjectParticleSystem", typeof(ParticleSystem)));
            var search = MakeUI("searchPanel", screen.transform, false);
            TrySet(explorer, "searchPanel", search);
            Parts(search, ("searchGrid", typeof(UIGrid)), ("searchPanelScrollView", typeof(UIScrollView)));
            // The rainbow card's particles, hidden until a rainbow card is won (here or at a level up: LevelUpStinger.CardRotation).
            TrySet(explorer, "rainbowUnlockParticle", MakeUI("rainbowUnlockParticle", explorer.transform, false).AddComponent<ParticleSystem>());
            // The tab selected before the shop first opens is the shapes' (as Awake sets it, after the scene has set the tabs).
            TrySet(explorer, "_selectedSortButton", Get(explorer, "shaperButton"));

            // The shopkeeper's speech bubble; of his lines (by what he says them for) the one for a shape the user has too few
            // tokens for: how to earn more.
            TrySet(explorer, "shopkeepSpeechBubble", SpeechBubble(screen.transform, "shopkeepSpeechBubble", ("NotEnoughTokens", "ReportMoneySuggestion")));

            // The shop's own pack of shapes, the drawn ones (the code adds the imported ones'). (Not the basic shapes' pack, "_44": it
            // lists the basic shapes the code names, HandleSocialEvents.SavingAndServerSync.cs:48, whose cards need each shape, and the Player ships
            // nine of the 21.)
            var packType = explorer.GetType().GetNestedType("ShapePackData");
            var packs = Array.CreateInstance(packType, 1);
            var drawn = Activator.CreateInstance(packType);
            Set(drawn, "packName", "My drawings");
            Set(drawn, "packCategory", "_drawn");
            Set(drawn, "orderBy", "000");
            packs.SetValue(drawn, 0);
            TrySet(explorer, "shaperInternalPackDatas", packs);
        }

        /// <summary>The shape panel's category list: its button (which opens and closes the list), the list's panel with its grid and
        /// scroll view, a category's button (the home references' categoryButtonPrefab), and the shop's button (the shop from the editor).</summary>
        public static void BuildCategories(Component shapePanel, Component references, Component explorer, Transform held)
        {
            if (shapePanel == null || references == null) return;
            TrySet(shapePanel, "categoryButton", CategoryList(shapePanel, "editorCategoryButtonTexture"));
            TrySet(references, "categoryButtonPrefab", CategoryButton("Category", held));
            // The list starts with the app's own categories (the user settings' internal ones): the basic shapes, the drawn and the
            // imported ones; the login adds the server's packs after them.
            if (Find("CyneRa.Legacy.UserSettings") is Type settingsType && UnityEngine.Object.FindObjectOfType(settingsType) is Component settings)
                TrySet(settings, "internalCategories", new[] { "_44", "_drawn", "_imported" });
            if (explorer != null)
                TrySet(shapePanel, "exploreShapesButton", Button("exploreShapesButton", shapePanel.transform, explorer, "OpenButtonClicked").GetComponent<UIButton>());
        }

        /// <summary>A panel's category list (the shape panel's, the blocks panel's): its button, which runs CategoryButtonPressed, with the
        /// picture of the category shown (the field named) and its spinner, and the list's panel with its grid and scroll view.</summary>
        internal static GameObject CategoryList(Component panel, string picture)
        {
            var button = Button("categoryButton", panel.transform, panel, "CategoryButtonPressed");
            TrySet(panel, picture, MakeUI(picture, button.transform).AddComponent<UITexture>());
            TrySet(panel, "categoryButtonLoadingObject", MakeUI("categoryButtonLoadingObject", button.transform, false));
            var list = MakeUI("categoryRootPanel", panel.transform, false);
            TrySet(panel, "categoryRootPanel", list);
            TrySet(panel, "categoryScrollView", list.AddComponent<UIScrollView>());
            TrySet(panel, "categoryButtonGrid", MakeUI("Categories", list.transform).AddComponent<UIGrid>());
            return button;
        }

        /// <summary>A pack's or category's button: its picture, spinner, new-shapes badge and the grown-in content; a press runs OnButtonPressed.</summary>
        static GameObject CategoryButton(string name, Transform parent)
        {
            var go = MakeUI(name, parent);
            var button = Add(go, "CyneRa.Legacy.CategoryButton");
            go.AddComponent<BoxCollider>();
            go.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)button, "OnButtonPressed"));
            var content = MakeUI("contentScaler", go.transform);
            TrySet(button, "contentScaler", content.transform);
            TrySet(button, "packTexture", MakeUI("packTexture", content.transform).AddComponent<UITexture>());
            TrySet(button, "selectedTexture", MakeUI("selectedTexture", content.transform).AddComponent<UITexture>());
            TrySet(button, "loadingIndicator", MakeUI("loadingIndicator", content.transform));
            TrySet(button, "newShapesBadge", MakeUI("newShapesBadge", content.transform, false));
            var scale = go.AddComponent<UIButtonScale>();
            scale.enabled = false;
            TrySet(button, "buttonScale", scale);
            return go;
        }

        /// <summary>A shape's card: its face (a renderer with the regular and rainbow materials), title, description, cost, rarity and the shape's picture.</summary>
        /// <summary>A speech bubble (SpeechBubble) under the parent: its bubble, hidden until it speaks, with its label, and its lines by what
        /// it says them for (a category and the language key of its line each).</summary>
        internal static Component SpeechBubble(Transform parent, string name, params (string category, string key)[] lines)
        {
            var speech = Add(MakeUI(name, parent, false), "CyneRa.Legacy.SpeechBubble");
            var bubble = MakeUI("speechBubbleObject", speech.transform, false);
            TrySet(speech, "speechBubbleObject", bubble);
            TrySet(speech, "speechLabel", MakeUI("speechLabel", bubble.transform).AddComponent<UILabel>());
            var keyType = speech.GetType().GetNestedType("SpeechKey");
            var keys = Array.CreateInstance(keyType, lines.Length);
            for (int i = 0; i < lines.Length; i++) keys.SetValue(Set(Set(Activator.CreateInstance(keyType), "category", lines[i].category), "keys", new[] { lines[i].key }), i);
            TrySet(speech, "speechKeys", keys);
            speech.gameObject.SetActive(true);
            return speech;
        }

        static Component Card(string name, Transform parent)
        {
            var go = MakeUI(name, parent);
            var card = Add(go, "CyneRa.Legacy.Card");
            var face = MakeUI("myRenderer", go.transform).AddComponent<MeshRenderer>();
            TrySet(card, "myRenderer", face);
            TrySet(card, "regularMaterial", face.material = new Material(Shader.Find("Standard")) { name = "Card" });
            TrySet(card, "rainbowMaterial", new Material(Shader.Find("Standard")) { name = "Card rainbow" });
            TrySet(card, "uiDragCamera", go.AddComponent<UIDragCamera>());
            foreach (var label in new[] { "titleLabel", "descriptionLabel", "costLabel", "rarityLabel" })
                TrySet(card, label, MakeUI(label, go.transform).AddComponent<UILabel>());
            TrySet(card, "raritySprite", MakeUI("raritySprite", go.transform).AddComponent<UISprite>());
            TrySet(card, "shapeTexture", MakeUI("shapeTexture", go.transform).AddComponent<UITexture>());
            return card;
        }
    }
}
