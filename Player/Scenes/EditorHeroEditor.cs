using System;
using UnityEngine;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The hero editor's panels (HeroEditor): its panel with the finish panel and its button, the skin colour swatches, the five
    /// colour presets, the hair colours and the list of the open slot's parts; the made part's title panel with its price input and not-for-sale mark.
    /// </summary>
    public static class EditorHeroEditor
    {
        public static void Build(Transform held)
        {
            var heroType = Find("CyneRa.Legacy.HeroEditor");
            var hero = heroType != null ? (Component)UnityEngine.Object.FindObjectOfType(heroType) : null;
            if (hero == null || Get(hero, "heroFinishPanel") != null) return; // (built already, with the home scene)

            // The hero editor's panel, hidden until the code shows it (HeroEditor.heroPanel, ReferenceManagerStart.heroPanel): its tabs, the
            // open slot's header, parts, skin colours, looks and paint panels, its buttons and finish are in it.
            var heroPanel = MakeUI("HeroPanel", hero.transform, false);
            TrySet(hero, "heroPanel", heroPanel);
            if (Find("CyneRa.Legacy.ReferenceManagerStart") is Type startType && UnityEngine.Object.FindObjectOfType(startType) is Component start)
                TrySet(start, "heroPanel", heroPanel);
            TrySet(hero, "slotHeaderLabel", MakeUI("SlotHeaderLabel", heroPanel.transform).AddComponent<UILabel>());
            // The open slot's parts (partPanel), the skin tab's colours (skinPanel) and the looks tab's panel, one shown at a time (SlotSelected).
            var partPanel = MakeUI("PartPanel", heroPanel.transform);
            TrySet(hero, "partPanel", partPanel);
            var skinPanel = MakeUI("SkinPanel", heroPanel.transform, false);
            TrySet(hero, "skinPanel", skinPanel);
            var looks = MakeUI("LookPanel", heroPanel.transform, false);
            TrySet(hero, "lookPanel", looks);
            // (The finish panel active itself: HeroEditor.Awake takes its button with GetComponentInChildren, which skips inactive objects.)
            var finish = MakeUI("HeroFinishPanel", heroPanel.transform);
            // (Its button's shield, shown while the hero is empty: HeroEditor.PartLoadingAndColours.cs:469-474.)
            TrySet(hero, "finishButtonShields", new[] { MakeUI("Shield", Button("FinishButton", finish.transform, hero, "FinishButtonPressed").transform, false) });
            TrySet(hero, "heroFinishPanel", finish);
            // The costume materials: the regular one (in the skin colour) and the one a custom costume's texture goes on; the see-through
            // one the hero's other parts take while a part is made, and the white one the hero takes for a new part's snapshot.
            foreach (var field in new[] { "regularCostumeMat", "customCostumeMat", "transparentMaterial", "WhiteMaterialForSnapshot" })
                TrySet(hero, field, new Material(Shader.Find("Standard")) { name = field });

            var skins = MakeUI("SkinButtons", skinPanel.transform).transform;
            // Six skin tones, each swatch's sprite in its colour.
            var tones = new[] { new Color(1f, 0.87f, 0.77f), new Color(0.94f, 0.76f, 0.62f), new Color(0.8f, 0.6f, 0.45f), new Color(0.63f, 0.44f, 0.3f), new Color(0.45f, 0.3f, 0.2f), new Color(0.3f, 0.2f, 0.13f) };
            // A press on one puts its colour on the hero's skin.
            for (int i = 0; i < 6; i++)
            {
                var swatch = MakeUI("SkinButton" + i, skins);
                var sprite = MakeUI("Skin" + i, swatch.transform).AddComponent<UISprite>();
                sprite.color = tones[i];
                swatch.AddComponent<BoxCollider>();
                var select = new EventDelegate((MonoBehaviour)hero, "SetSkinColourButtonPressed");
                select.parameters[0].value = sprite;
                Add(swatch, "CyneRa.Legacy.UIButtonSelectable").GetComponent<UIButton>().onClick.Add(select);
                if (i == 0) TrySet(hero, "defaultSkinColourButton", swatch.GetComponent<UIButton>());
            }
            TrySet(hero, "skinButtonParent", skins);
            TrySet(hero, "hairColours", new[] { new Color(0.2f, 0.12f, 0.05f), new Color(0.9f, 0.75f, 0.4f), new Color(0.6f, 0.2f, 0.1f), Color.black, new Color(0.8f, 0.8f, 0.8f) });

            var presetType = Find("CyneRa.Legacy.ColourPreset");
            if (presetType != null)
            {
                var presets = Array.CreateInstance(presetType, 5);
                for (int i = 0; i < 5; i++)
                {
                    // (Named "Preset (n)": the editor reads the preset's number from its name.)
                    var preset = MakeUI("Preset (" + i + ")", partPanel.transform).AddComponent(presetType);
                    // Each preset is a button (ColourPreset enables and disables it); a press puts its colours on the open slot's part.
                    var apply = new EventDelegate((MonoBehaviour)hero, "SetColourPreset");
                    apply.parameters[0].value = preset.gameObject;
                    preset.gameObject.AddComponent<BoxCollider>();
                    preset.gameObject.AddComponent<UIButton>().onClick.Add(apply);
                    TrySet(preset, "sprites", new[] { MakeUI("Top", preset.transform).AddComponent<UISprite>(), MakeUI("Bottom", preset.transform).AddComponent<UISprite>() });
                    SceneReferences.Fill(preset, 1);
                    presets.SetValue(preset, i);
                    if (i == 0) TrySet(hero, "selectedPreset", preset);
                }
                TrySet(hero, "presetColourButtons", presets);
            }

            // The open slot's parts, and in the looks tab's panel the saved looks (HeroEditor.CurrentScroller): a scroll view whose grid is the
            // paged list, its cells the part buttons (a border first, then the picture and its spinner); a press on one wears its part or look.
            var scrollerType = Find("CyneRa.Legacy.InfiniteScrollHero");
            var cellType = Find("CyneRa.Legacy.HeroPartButton");
            foreach (var (panel, kind) in new[] { (partPanel, "Part"), (looks, "Look") })
            {
                if (scrollerType == null || cellType == null) break;
                var view = MakeUI(kind + "ScrollView", panel.transform);
                var grid = MakeUI("Grid", view.transform);
                var scroller = grid.AddComponent(scrollerType);
                TrySet(scroller, "scrollView", view.AddComponent<UIScrollView>());
                if (panel == partPanel) TrySet(hero, "partGrid", view.GetComponent<UIScrollView>());
                TrySet(scroller, "wrapContent", grid.AddComponent<UIWrapContent>());
                for (int i = 0; i < 8; i++)
                {
                    var cell = MakeUI(kind + "Button" + i, grid.transform);
                    MakeUI("Border", cell.transform).AddComponent<UISprite>();
                    var part = cell.AddComponent(cellType);
                    cell.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)part, "SelectPart"));
                    // Its delete panel (shown in the editor's delete mode on a part made from a design), whose button deletes the part.
                    var deletePanel = MakeUI("deletePanel", cell.transform, false);
                    TrySet(part, "deletePanel", deletePanel);
                    Button("DeleteButton", deletePanel.transform, part, "DeletePart");
                    SceneReferences.Fill(part, 0);
                    // (The button shown as selected is one of the cells, the first one until a part is worn.)
                    if (i == 0 && panel == partPanel) TrySet(hero, "selectedPartButton", cell);
                }
                // Its search input (its change lists the slot's parts whose name holds the text), clear button and indicators sit beside
                // the grid (the grid holds only cells).
                var search = MakeUI("SearchInput", view.transform).AddComponent<UIInput>();
                search.label = MakeUI("Label", search.transform).AddComponent<UILabel>();
                search.onChange.Add(new EventDelegate((MonoBehaviour)scroller, "FilterResults"));
                TrySet(scroller, "searchInput", search);
                TrySet(scroller, "searchClearButton", MakeUI("SearchClearButton", view.transform).AddComponent<UIButton>());
                foreach (var indicator in new[] { "loadingIndicator", "noResultsObject", "offlineIndicator" })
                    TrySet(scroller, indicator, MakeUI(indicator, view.transform, false));
                TrySet(hero, kind.ToLower() + "Scroller", scroller);
            }

            // The title panel a made part's finish opens (outside the hero panel, which a part made in the editor hides): the part's title
            // and price; next saves the part, back goes on making it.
            var title = MakeUI("MeshTitlePanel", hero.transform, false);
            TrySet(hero, "meshTitlePanel", title);
            TrySet(hero, "meshTitleInput", MakeInput("MeshTitleInput", title.transform, null, null, null));
            Button("NextButton", title.transform, hero, "CompleteNewPart");
            Button("BackButton", title.transform, hero, "BackFromMeshTitlePanel");

            // (The price is a whole number: the field takes digits alone, PriceInputDeselected parses it.)
            var price = MakeUI("MeshPriceInput", title.transform).AddComponent<UIInput>();
            price.label = MakeUI("Label", price.transform).AddComponent<UILabel>();
            price.validation = UIInput.Validation.Integer;
            price.value = "0";
            TrySet(hero, "meshPriceInput", price);
            // The price's buttons: one more, one less, not for sale, and the table of what the look's parts cost.
            foreach (var (name, method) in new[] { ("PlusPriceButton", "PlusPriceButtonPressed"), ("MinusPriceButton", "MinusPriceButtonPressed"), ("NotForSaleButton", "NotForSaleButtonPressed"),
                                                   ("PriceDetailButton", "ShowMinimumPriceDetailPanel") })
            {
                var button = MakeUI(name, title.transform);
                button.AddComponent<BoxCollider>();
                button.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)hero, method));
            }
            // The panel of a look's parts that are not for sale, which takes the title panel's place (HeroEditor.cs:283-289): their list, cancel
            // and next (HeroEditor.HeroDataAndLooks.cs:735-775).
            var notForSale = MakeUI("PartNotForSalePanel", hero.transform, false);
            TrySet(hero, "partNotForSalePanel", notForSale);
            var notForSaleView = MakeUI("PartNotForSaleScrollView", notForSale.transform).AddComponent<UIScrollView>();
            TrySet(hero, "partNotForSaleScrollView", notForSaleView);
            TrySet(hero, "partNotForSaleGrid", MakeUI("PartNotForSaleGrid", notForSaleView.transform).AddComponent<UIGrid>());
            Button("CancelButton", notForSale.transform, hero, "NotForPartsPanelCancelPressed");
            Button("NextButton", notForSale.transform, hero, "NotForPartsPanelNextPressed");
            // The price's panels, hidden until shown, each with its labels and a close button: the table of what the look's parts
            // cost, and the warning of a price under the minimum.
            foreach (var (panelField, labels) in new[] { ("minimumPriceDetailPanel", "DetailParts DetailPartsPrice DetailPartsCost DetailPartsProfit DetailPartsSellPrice DetailPartsSellProfit DetailPartsYouGet"),
                                                         ("minimumPriceWarningPanel", "Warning DetailedWarning") })
            {
                var panel = MakeUI(panelField, title.transform, false);
                foreach (var label in labels.Split(' '))
                    TrySet(hero, "minimumPrice" + label + "Label", MakeUI("minimumPrice" + label + "Label", panel.transform).AddComponent<UILabel>());
                Button("CloseButton", panel.transform, hero, "CloseMinimumPricePanel");
                TrySet(hero, panelField, panel);
            }

            // The slot tabs, one per hero slot in slot order (the editor counts a tab's slot from its place): a press opens
            // the slot's parts (or the skin colours, or the saved looks).
            var tabs = MakeUI("SlotTabs", heroPanel.transform).transform;
            var slots = new[] { "Hair", "Eye", "Nose", "Mouth", "Ear", "Beard", "Head", "Costume", "Back", "RightHand", "Base", "Aura", "Pose", "Skin", "LeftHand", "Look", "Sound" };
            var tabButtons = new System.Collections.Generic.List<Component>();
            foreach (var slot in slots)
            {
                var tab = MakeUI(slot + "Tab", tabs);
                tab.AddComponent<BoxCollider>();
                var button = Add(tab, "CyneRa.Legacy.UIButtonSelectable");
                var open = new EventDelegate((MonoBehaviour)hero, "SlotSelected");
                open.parameters[0].value = slot;
                ((UIButton)button).onClick.Add(open);
                TrySet(button, "selectableButtonRoot", tabs);
                tabButtons.Add(button);
                // (The looks and skin tabs are the ones the editor opens a hero on, a new user's at the skin: DesignManager.EditorSetupAndColours.cs:194-201;
                // the hair tab the one the hero tutorial goes on to.)
                if (slot == "Look" || slot == "Skin") TrySet(hero, slot.ToLower() + "Button", button);
                // (The looks tab's shield, shown while a new user's hero is made: HeroEditor.PartLoadingAndColours.cs:482.)
                if (slot == "Look") TrySet(hero, "looksShield", MakeUI("Shield", tab.transform, false));
                if (slot == "Hair") TrySet(hero, "hairSortButton", button);
            }
            TrySet(hero, "slotTabButtons", tabButtons);
            TrySet(hero, "tabButtonParent", tabs);
            // The tabs' down button shows their second row, the up button the first again.
            foreach (var (field, method) in new[] { ("upButton", "UpButtonPressed"), ("downButton", "DownButtonPressed") })
                TrySet(hero, field, Button(field, heroPanel.transform, hero, method, field == "downButton"));
            // The open slot's make, edit and duplicate buttons (a new part of the slot, the worn one, or a copy of it, made in the editor),
            // its delete button, which shows (or hides) the parts' delete panels, and its shop button (the gallery's designs of the slot).
            // The first three each with its shield, shown while the slot or the part can't be made, edited or copied (HeroEditor.PartLoadingAndColours.cs:484-513),
            // and the shop button with its shield, shown for a new user's hero, offline, and on the slots with no shop (:475-481).
            foreach (var (name, method, shield) in new[] { ("MakeButton", "MakeButtonPressed", "createPartShield"), ("EditPartButton", "EditPartButtonPressed", "editPartShield"),
                                                           ("DuplicatePartButton", "DuplicatePartButtonPressed", "duplicatePartShield"), ("DeletePartsButton", "ToggleDeleteOnHeroPartButtons", null),
                                                           ("ShopButton", "ShopButtonClicked", "shopButtonShields") })
            {
                var button = Button(name, heroPanel.transform, hero, method);
                if (shield == null) continue;
                var cover = MakeUI("Shield", button.transform, false);
                TrySet(hero, shield, shield == "shopButtonShields" ? new[] { cover } : (object)cover);
            }
            // The worn part's name, which the code shows only as a part is loaded with its label (LoadPart, HeroEditor.PartSelection.cs:657-668; no caller asks for it).
            TrySet(hero, "heroPartText", MakeUI("HeroPartText", heroPanel.transform, false).AddComponent<TextFx.TextFxNGUI>());
            // The clear button takes every part off the hero (undo puts them back); its shield shows while the hero is empty (HeroEditor.PartLoadingAndColours.cs:466-470).
            TrySet(hero, "clearButtonShields", new[] { MakeUI("Shield", Button("ClearButton", heroPanel.transform, hero, "ResetHeroWithUndo").transform, false) });
            // (No buy button is made, as no code reads buyButtonObject: so no locks, which DesignManager.EditorSetupAndColours.cs:225-232 shows while a new user's hero is made.)
            TrySet(hero, "buyButtonLocks", new GameObject[0]);
            // The button that shows or hides the hero's other parts while a part is made, shown only then (DesignManager.GoToEditor.cs:189, HeroEditor.CustomPartPainting.cs:441).
            TrySet(hero, "showHidePartsButton", Button("ShowHidePartsButton", hero.transform, hero, "ShowHidePartsButtonPressed", false, Find("CyneRa.Legacy.UIButtonSelectable")).GetComponent<UIButton>());
            // Its own undo and redo (the editor bars' camera is off while the home world shows behind the hero, IsoWorld.cs:336), each covered
            // by its shield while there is nothing to undo or redo.
            foreach (var (name, clickType) in new[] { ("UndoButton", "Undo"), ("RedoButton", "Redo") })
                TrySet(hero, clickType.ToLower() + "ButtonShields", new[] { MakeUI("Shield", StartScene.ClickEvent(Button(name, heroPanel.transform, null, null), clickType).transform, false) });
            // The costume tab's paint panel (its make, edit and duplicate paint the costume on the hero): the brushes, the paint and
            // sticker sub-panels, the brush size slider, the brushes' buttons (each chooses its brush by its name, HeroEditor.EnableBrushes;
            // the circle chosen) and the sticker panel's stickers (each gives the sticker brush its picture).
            var paint = MakeUI("PaintPanel", heroPanel.transform, false);
            TrySet(hero, "paintPanel", paint);
            var brushes = Make("PaintComponents", hero.transform, false);
            TrySet(hero, "paintComponentParent", brushes);
            foreach (var field in new[] { "circleBrush", "eraserBrush", "squareBrush", "sprayBrush", "stickerBrush" })
                TrySet(hero, field, Make(field, brushes.transform).AddComponent(heroType.GetField(field).FieldType));
            var brushPanel = MakeUI("PaintSubPanel", paint.transform);
            TrySet(hero, "paintSubPanel", brushPanel);
            var stickerPanel = MakeUI("StickerSubPanel", paint.transform, false);
            TrySet(hero, "stickerSubPanel", stickerPanel);
            foreach (var name in new[] { "brushCircle", "brushSquare", "brushSpray", "brushSticker", "brushEraser" })
            {
                var brush = Button(name, paint.transform, hero, "BrushSelected");
                brush.GetComponent<UIButton>().onClick[0].parameters[0].value = brush;
                if (name == "brushCircle") TrySet(hero, "_selectedBrush", brush);
            }
            var stickers = new UITexture[3];
            for (int i = 0; i < stickers.Length; i++)
            {
                var sticker = Button("Sticker" + i, stickerPanel.transform, hero, "StickerChanged");
                sticker.GetComponent<UIButton>().onClick[0].parameters[0].value = stickers[i] = MakeUI("Picture", sticker.transform).AddComponent<UITexture>();
            }
            TrySet(hero, "stickerButtonTextures", stickers);
            // The sticker chosen (the first, the sticker brush's own), and the paint's colour swatches, each its colour's sprite and the mark
            // the chosen one shows: a press paints in its colour, and on the chosen one opens the custom colour picker, whose colour it then
            // takes (HeroEditor.BrushColourChanged; ColorPicker.cs:309, MEColourPicker.cs:224); the first, white, the brushes' own, is chosen.
            TrySet(hero, "selectedSticker", stickers[0].transform.parent);
            var paintColours = new[] { Color.white, Color.black, Color.red, new Color(1f, 0.8f, 0f), new Color(0.1f, 0.6f, 0.2f), new Color(0.1f, 0.4f, 0.9f) };
            for (int i = 0; i < paintColours.Length; i++)
            {
                var swatch = Button("PaintColour" + i, brushPanel.transform, hero, "BrushColourChanged");
                var sprite = MakeUI("Colour", swatch.transform).AddComponent<UISprite>();
                sprite.color = paintColours[i];
                MakeUI("selected", swatch.transform, i == 0);
                swatch.GetComponent<UIButton>().onClick[0].parameters[0].value = sprite;
                if (i == 0) TrySet(hero, "selectedColour", swatch.transform);
            }
            var size = MakeUI("BrushSizeSlider", brushPanel.transform).AddComponent<UISlider>();
            size.foregroundWidget = MakeUI("Foreground", size.transform).AddComponent<UISprite>();
            size.onChange.Add(new EventDelegate((MonoBehaviour)hero, "BrushSizeChanged"));

            // The looks tab's panel: its button saves the look the hero wears, in the look's save panel.
            Button("SaveLookButton", looks.transform, hero, "SaveThisLookPressed");
            HeroLookSavePanel(hero.transform);
            // The design manager's controls over a design open in the editor: the wear-it-now button of a look the user owns (its
            // loading sign while a bought look's copy comes), and the buy controls on another maker's design (the question, buy and
            // cancel; the curator comes in from off screen).
            if (Find("CyneRa.Legacy.DesignManager") is Type designsType && UnityEngine.Object.FindObjectOfType(designsType) is Component designs)
            {
                var wear = Button("WearItNowButton", designs.transform, hero, "WearItNowButtonClicked", false);
                TrySet(designs, "wearItNowButton", wear);
                TrySet(designs, "wearItNowLoadingIndicator", MakeUI("LoadingIndicator", wear.transform, false));
                var buy = MakeUI("BuyDesignControls", designs.transform, false);
                TrySet(designs, "buyDesignControls", buy);
                TrySet(designs, "buyDesignLabel", MakeUI("BuyDesignLabel", buy.transform).AddComponent<UILabel>());
                Button("BuyButton", buy.transform, designs, "PurchaseActiveDesign");
                Button("CancelButton", buy.transform, designs, "CancelBuyDesignPressed");
                TrySet(designs, "buyDesignCuratorPrefab", Make("BuyDesignCurator", buy.transform, false));
                foreach (var field in new[] { "curatorOnscreenTransform", "curatorOffscreenTransform" })
                    TrySet(designs, field, Make(field, buy.transform).transform);
                TrySet(designs, "buyDesignCuratorScale", 1f);
            }

            // The profile's hero button opens the user's hero in the editor.
            var settings = Find("CyneRa.Legacy.UserSettings") is Type settingsType ? (Component)UnityEngine.Object.FindObjectOfType(settingsType) : null;
            if (settings != null && Get(settings, "buttonHero") is UIButton heroButton && heroButton.onClick.Count == 0)
                heroButton.onClick.Add(new EventDelegate((MonoBehaviour)settings, "OnShowHeroClicked"));
        }

        /// <summary>
        /// The look's save panel, which the hero editor loads from Resources and adds beside its title panel
        /// (HeroEditor.HeroLookSavePanelUI): the look's name, its total price and the table of what its parts cost, the not
        /// for sale and set price choices (each with the mark of the one chosen), next and close.
        /// </summary>
        static void HeroLookSavePanel(Transform hero)
        {
            var panelType = Find("CyneRa.Legacy.HeroLookSavePanelUI");
            if (panelType == null) return;
            var prefabs = Make("Prefabs", hero, false);
            var save = MakeUI("HeroLookSavePanel", prefabs.transform);
            var ui = save.AddComponent(panelType);
            var root = MakeUI("PanelRoot", save.transform, false);
            TrySet(ui, "_panelRoot", root);
            TrySet(ui, "designNameInput", MakeInput("DesignNameInput", root.transform, null, null, null));
            TrySet(ui, "notForSaleSelected", MakeUI("Selected", Button("NotForSaleButton", root.transform, ui, "OnNotForSaleListener").transform, false));
            TrySet(ui, "forSaleSelected", MakeUI("Selected", Button("SetPriceButton", root.transform, ui, "OnSetPriceListener").transform, false));
            TrySet(ui, "_totalPriceLabel", MakeUI("TotalPriceLabel", root.transform).AddComponent<UILabel>());
            // (The panel sets what the next, close and detail buttons do.)
            foreach (var (field, name) in new[] { ("_detailBtn", "DetailButton"), ("_nextBtn", "NextButton"), ("_closeBtn", "CloseButton") })
                TrySet(ui, field, Button(name, root.transform, null, null).GetComponent<UIButton>());
            var detail = MakeUI("DetailPanel", root.transform, false);
            var table = Add(detail, "CyneRa.Legacy.HeroLookDetailPanelUI");
            TrySet(table, "_priceGrid", MakeUI("PriceGrid", detail.transform).AddComponent<UIGrid>());
            TrySet(table, "_titleTotalPrice", MakeUI("TitleTotalPrice", detail.transform).AddComponent<UILabel>());
            TrySet(table, "_background", MakeUI("Background", detail.transform).AddComponent<UISprite>());
            // A row of the table: the part's name, the user's price and the other makers' price.
            var row = MakeUI("PartPriceRow", prefabs.transform);
            var item = Add(row, "CyneRa.Legacy.HeroLookPartPriceItem");
            foreach (var label in new[] { "_nameLabel", "_myPriceLabel", "_otherPriceLabel" })
                TrySet(item, label, MakeUI(label.TrimStart('_'), row.transform).AddComponent<UILabel>());
            TrySet(table, "_partPricePrefab", row);
            TrySet(ui, "_detailPanel", table);
            TrySet(ui, "_closeDetailBtns", new[] { Button("CloseDetailButton", detail.transform, null, null).GetComponent<UIButton>() });
            Resources.Register("Prefabs/HeroLookSavePanel", save);
        }
    }
}
