using System.Linq;
using CyneRa.Legacy;
using DataModel;
using UnityEngine;
using Xunit;
using Tests.LegacyEditor;
using Tests.LegacySocial;

namespace Tests.LegacyOther
{
    /// <summary>J51: the hero editor puts a part on the hero's record, colours its skin, and prices the look from its parts.</summary>
    public class HeroEditorTests
    {
        /// <summary>A hero part in the shape store: a mesh of its slot, with its price and owner.</summary>
        static DataModelMesh Part(string uid, MeshType slot, int cost, int originalCost, int owner)
        {
            var mesh = EditorScenes.Cube(uid);
            mesh.meshType = slot;
            mesh.cost = cost;
            mesh.originalCost = originalCost;
            mesh.ownerID = owner;
            return mesh;
        }

        /// <summary>A part as the hero shows it in its slot.</summary>
        static void Wear(DataModelMesh mesh)
        {
            var part = new GameObject(mesh.uniqueID).AddComponent<HeroPart>();
            part.meshUid = mesh.uniqueID;
            HeroEditor.Instance.displayedParts[(int)mesh.meshType - 100] = part.gameObject;
        }

        [Fact]
        public void TheLookIsPricedFromItsParts()
        {
            EditorScenes.Open();
            var editor = HeroEditor.Instance;
            var me = SocialManager.Instance.m_nUserID;
            // Hair another maker sells for 10; eyes of the user's own, made for 3 and sold for 5; a free stock nose.
            Wear(Part("hair-1", MeshType.HeroHair, 10, 10, me + 1));
            Wear(Part("eye-1", MeshType.HeroEye, 5, 3, me));
            Wear(Part("nose-1", MeshType.HeroNose, 4, 4, -1));
            editor.meshPriceInput.value = "30";

            editor.ShowMinimumPriceDetailPanel();

            Assert.True(editor.minimumPriceDetailPanel.activeSelf);
            Assert.Equal("10\n5\n-\n\n15", editor.minimumPriceDetailPartsPriceLabel.text);
            Assert.Equal("10\n3\n-\n\n13", editor.minimumPriceDetailPartsCostLabel.text);
            Assert.Equal("-\n2\n-\n\n2", editor.minimumPriceDetailPartsProfitLabel.text);
            Assert.Equal("30", editor.minimumPriceDetailPartsSellPriceLabel.text);
            Assert.Equal("15", editor.minimumPriceDetailPartsSellProfitLabel.text);
            Assert.Equal("17", editor.minimumPriceDetailPartsYouGetLabel.text);

            // The price goes up by one, to fifty at most; the table follows.
            editor.PlusPriceButtonPressed();
            Assert.Equal("31", editor.meshPriceInput.value);
            Assert.Equal("18", editor.minimumPriceDetailPartsYouGetLabel.text);
            editor.meshPriceInput.value = "50";
            editor.PlusPriceButtonPressed();
            Assert.Equal("50", editor.meshPriceInput.value);
            Assert.True(string.IsNullOrEmpty(EditorScenes.Report()), EditorScenes.Report());
        }

        [Fact]
        public void APartAndASkinColourGoOnTheUsersHero()
        {
            EditorScenes.Open();
            var editor = HeroEditor.Instance;
            // Hair another maker made (a design of theirs), among the hair the slot offers.
            var hair = Part("hair-1", MeshType.HeroHair, 10, 10, 77);
            hair.designUid = "hair-design-1";
            MeshManager.Instance.initialHeroMeshUids.Add(hair.uniqueID);
            MeshManager.Instance.initialHeroMeshUids.Add(Part("voice-1", MeshType.HeroSound, 0, 0, -1).uniqueID);
            MeshManager.Instance.initialHeroMeshUids.Add(Part("hand-1", MeshType.HeroRightHand, 0, 0, -1).uniqueID);
            // (The start's login screen comes first: it hides the editor, SocialManager.ConnectionAndAccounts.cs:88-112.)
            EngineLoop.RunFor(6f);
            // The user's hero, as the gallery holds the user's own designs.
            var hero = new DesignInfo { globalUID = "hero-1", designType = EnuDesignType.Hero, authorID = SocialManager.Instance.m_nUserID, heroData = new DataModelHero() };
            DesignManager.Instance.ownedDesigns.Add(hero.globalUID, hero);

            // The profile's hero button opens the hero in the editor; the hair tab lists the hair; a press on one wears it.
            Player.Commands.Run("click SocialManagers/User Settings/buttonHero");
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() == hero, 300), EditorScenes.Report());
            var skinBefore = ReferenceManagerSplash.Instance.editorHero.skinColour;
            // The extended hand tab, pressed as the editor opens (before its looks list has started), lists the right hand's parts.
            Player.Commands.Run("click StartRoot/HeroEditor/HeroPanel/SlotTabs/LeftHandTab");
            EngineLoop.Frames(5);
            Assert.Contains("hand-1", editor.partScroller.GetComponentsInChildren<HeroPartButton>().Select(b => b.GetPartId));
            Player.Commands.Run("click StartRoot/HeroEditor/HeroPanel/SlotTabs/HairTab");
            EngineLoop.Frames(5);
            var button = editor.partScroller.GetComponentsInChildren<HeroPartButton>().Single(b => b.GetPartId == "hair-1");
            Player.Commands.Run("click StartRoot/HeroEditor/HeroPanel/PartPanel/PartScrollView/Grid/" + button.name);
            // The skin tab's swatch pressed.
            var skin = editor.skinButtonParent.GetChild(2).GetComponentInChildren<UISprite>().color;
            Player.Commands.Run("click StartRoot/HeroEditor/HeroPanel/SlotTabs/SkinTab");
            Player.Commands.Run("click StartRoot/HeroEditor/HeroPanel/SkinPanel/SkinButtons/SkinButton2");

            var part = Assert.Single(hero.heroData.parts, p => p.meshUID == "hair-1");
            Assert.Equal(77, part.meshUserId);
            Assert.Equal("hair-1", editor.displayedParts[0].name);
            Assert.Equal(skin, ReferenceManagerSplash.Instance.editorHero.skinColour);
            Assert.Equal(skin, ReferenceManagerSplash.Instance.editorHero.GetComponentInChildren<Renderer>().materials[1].color);
            Assert.Equal((Color32)skin, DataModelShape.SerializableColorToColor32(hero.heroData.skinColor));
            // Undo puts the colour back.
            ShapeManager.Instance.Undo();
            EngineLoop.Frames(5);
            Assert.Equal(skinBefore, ReferenceManagerSplash.Instance.editorHero.skinColour);
            // The sounds tab's voice pressed: the hero speaks with it, and its record holds it.
            Player.Commands.Run("click StartRoot/HeroEditor/HeroPanel/SlotTabs/SoundTab");
            EngineLoop.Frames(5);
            Player.Commands.Run("click StartRoot/HeroEditor/HeroPanel/PartPanel/PartScrollView/Grid/" + editor.partScroller.GetComponentsInChildren<HeroPartButton>().Single(b => b.GetPartId == "voice-1").name);
            Assert.Equal(("voice-1", "voice-1"), (ReferenceManagerSplash.Instance.editorHero.voiceName, hero.heroData.parts.Last().meshUID));
            Assert.True(string.IsNullOrEmpty(EditorScenes.Report()), EditorScenes.Report());
        }

        /// <summary>A part's second colour preset chosen: its red-keyed (hue-shifted) colour is saved as that preset's, not the first's.</summary>
        [Fact]
        public void APartsColourPresetIsTheColourItSaves()
        {
            EditorScenes.Open();
            var part = new GameObject("hair-1").AddComponent<HeroPart>();
            part.gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            var key = new Color(1f, 0f, 0f);
            var presets = new System.Collections.Generic.List<ColorPreset> { new ColorPreset { replacements = new[] { Color.red } }, new ColorPreset { replacements = new[] { Color.green } } };
            part.UpdateTexture(new System.Collections.Generic.List<Color> { key }, presets, "hair", false, ReferenceManagerSplash.Instance.editorHero);
            part.SetColourPreset(1);
            Assert.Equal(Color.green, part.GetColorReplacements()[key]);
        }

        /// <summary>
        /// The looks tab's save button opens the look's save panel (a prefab from Resources): the look's total, the table of what its
        /// parts cost; saved not for sale under its name, it is a look design of the user's, listed in the looks tab, worn when pressed.
        /// </summary>
        [Fact]
        public void TheLooksTabSavesTheLookTheHeroWears()
        {
            EditorScenes.Open();
            // (The start's login screen comes first: it hides the editor, SocialManager.ConnectionAndAccounts.cs:88-112.)
            EngineLoop.RunFor(6f);
            var hero = new DesignInfo { globalUID = "hero-1", designType = EnuDesignType.Hero, authorID = SocialManager.Instance.m_nUserID, heroData = new DataModelHero { parts = new System.Collections.Generic.List<DataHeroPartSetup>() } };
            DesignManager.Instance.ownedDesigns.Add(hero.globalUID, hero);
            Player.Commands.Run("click SocialManagers/User Settings/buttonHero");
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() == hero, 120), EditorScenes.Report());
            // Hair another maker sells for 10, eyes of the user's own for 5; on the hero's record, a back another maker sells for 2, whose
            // design isn't shown yet.
            hero.heroData.parts.Add(new DataHeroPartSetup { meshUID = Part("back-1", MeshType.HeroBack, 2, 2, 77).uniqueID });
            Wear(Part("hair-1", MeshType.HeroHair, 10, 10, 77));
            Wear(Part("eye-1", MeshType.HeroEye, 5, 3, SocialManager.Instance.m_nUserID));

            const string Panel = "StartRoot/HeroEditor/HeroLookSavePanel/PanelRoot/";
            foreach (var line in new[] { "click StartRoot/HeroEditor/HeroPanel/SlotTabs/LookTab", "click StartRoot/HeroEditor/HeroPanel/LookPanel/SaveLookButton", "click " + Panel + "DetailButton" })
                Player.Commands.Run(line);
            // (Its buttons are its own from its first frame.)
            EngineLoop.Frames(1);
            var panel = HeroEditor.Instance.HeroLookSavePanelUI;
            Assert.Equal("15", panel.transform.Find("PanelRoot/TotalPriceLabel").GetComponent<UILabel>().text);
            Assert.Equal(new[] { "-", "5", "-", "5" }, panel.GetComponentsInChildren<HeroLookPartPriceItem>().Select(row => row.transform.Find("myPriceLabel").GetComponent<UILabel>().text));
            Assert.True(panel.transform.Find("PanelRoot/SetPriceButton/Selected").gameObject.activeSelf);
            foreach (var line in new[] { "click " + Panel + "DetailPanel/CloseDetailButton", "click " + Panel + "NotForSaleButton", "type " + Panel + "DesignNameInput Space look", "click " + Panel + "NextButton" })
                Player.Commands.Run(line);
            EngineLoop.Frames(30);

            Assert.False(panel.transform.Find("PanelRoot").gameObject.activeSelf);
            var look = Assert.Single(MeshManager.Instance.Meshes.Values, m => m.meshType == MeshType.HeroLook);
            Assert.Equal(("Space look", -1, SocialManager.Instance.m_nUserID), (look.meshName, look.cost, look.ownerID));
            // Its record holds the back itself, as no copy of it (with a design) was made.
            Assert.Equal("back-1", DesignManager.Instance.GetDesign(look.designUid).heroData.parts.Single().meshUID);
            // The looks tab lists it; pressed, it is worn (its record holds the back alone: the hair and eyes go).
            var cell = HeroEditor.Instance.lookScroller.GetComponentsInChildren<HeroPartButton>().Single(b => b.GetPartId == look.uniqueID);
            Player.Commands.Run("click StartRoot/HeroEditor/HeroPanel/LookPanel/LookScrollView/Grid/" + cell.name);
            Assert.True(EngineLoop.RunUntil(() => HeroEditor.Instance.displayedParts[0] == null && HeroEditor.Instance.displayedParts[1] == null, 120), EditorScenes.Report());
            Assert.True(string.IsNullOrEmpty(EditorScenes.Report()), EditorScenes.Report());
        }
            /// <summary>
        /// A stored user opens the hero from the profile's hero button, puts on a costume and sees it priced, leaves the editor,
        /// logs out and in again: the hero opens again with its hair slot's parts (the hero editor's slot names are its slots
        /// 100-116).
        /// </summary>
        [Fact]
        public void AfterALogoutTheSameUsersHeroOpensAgain()
        {
            var server = LegacyScenes.Serve();
            try
            {
                errors.Clear();
                // alan has no hero yet (the seed's is taken out): his first login gives him one to make.
                lock (server.Store) server.Store.designs.RemoveAll(d => d.uid == "HD-2");
                LegacyScenes.LoginOnline("alan", "alan-pw");
                // The server's characters are cached at login (GetHeroDesignCache): the mission maker's hero design, its two parts.
                Assert.True(EngineLoop.RunUntil(() => MakerAssets.Instance.GetCachedDesign("MM-1", System.DateTime.MinValue)?.heroData.parts.Count == 2, 300));
                Application.logMessageReceived += Collect;
                for (int login = 0; login < 2; login++)
                {
                    if (login == 1)
                    {
                        foreach (var line in new[] { "click " + LegacyScenes.TopBar + "MeTab", "click " + LegacyScenes.Profile + "ProfileButtons/ButtonSettings",
                                                     "click " + LegacyScenes.Profile + "SettingsSettings/LogoutButton" })
                            LegacyScenes.Line(line);
                        Assert.True(EngineLoop.RunUntil(() => !SocialManager.IsLoggedIn && ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf, 300));
                        EngineLoop.Frames(30);
                        LegacyScenes.Line("click " + LegacyScenes.LoginUI + "LoginOptionsPanel/LoginButton");
                        LegacyScenes.Line("type " + LegacyScenes.LoginUI + "LoginUserPanel/DesktopSection/UsernameInput alan");
                        LegacyScenes.Line("type " + LegacyScenes.LoginUI + "LoginUserPanel/DesktopSection/PasswordInput alan-pw");
                        Assert.True(EngineLoop.RunUntil(() => SocialManager.IsLoggedIn && HomeMenu.Instance.meTab.gameObject.activeInHierarchy, 900));
                        // (The saved hero's costume has loaded.)
                        Assert.True(EngineLoop.RunUntil(() => HeroEditor.Instance.loadingParts.Count == 0, 300), string.Join("\n", errors));
                        EngineLoop.Frames(30);
                    }
                    Player.Commands.Run("click SocialManagers/User Settings/buttonHero");
                    Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign()?.designType == EnuDesignType.Hero, 300), string.Join("\n", errors));
                    Player.Commands.Run("click StartRoot/HeroEditor/HeroPanel/SlotTabs/HairTab");
                    Assert.True(EngineLoop.RunUntil(() => HeroEditor.Instance.meshesBySlot[MeshType.HeroHair]?.Count == 4, 300), string.Join("\n", errors));
                    if (login == 0)
                    {
                        // The app's own hair (no maker's) goes on and takes a hair colour preset.
                        EngineLoop.Frames(5);
                        var plain = HeroEditor.Instance.partScroller.GetComponentsInChildren<HeroPartButton>().Single(b => b.GetPartId == PlainHair);
                        Player.Commands.Run("click StartRoot/HeroEditor/HeroPanel/PartPanel/PartScrollView/Grid/" + plain.name);
                        Assert.True(EngineLoop.RunUntil(() => HeroEditor.Instance.GetPartInSlot(MeshType.HeroHair)?.meshUid == PlainHair && HeroEditor.Instance.loadingParts.Count == 0, 300), string.Join("\n", errors));
                        Player.Commands.Run("click StartRoot/HeroEditor/HeroPanel/PartPanel/Preset (2)");
                        Assert.Equal(HeroEditor.Instance.hairColours[2], ReferenceManagerSplash.Instance.editorHero.hairColour);
                        // A costume of the server's with its own texture (a custom costume) goes on.
                        Player.Commands.Run("click StartRoot/HeroEditor/HeroPanel/SlotTabs/CostumeTab");
                        Assert.True(EngineLoop.RunUntil(() => HeroEditor.Instance.meshesBySlot[MeshType.HeroCostume]?.Count == 1, 300));
                        EngineLoop.Frames(5);
                        Player.Commands.Run("click StartRoot/HeroEditor/HeroPanel/PartPanel/PartScrollView/Grid/PartButton1");
                        Assert.True(EngineLoop.RunUntil(() => HeroEditor.Instance.displayedParts[7] != null, 300), string.Join("\n", errors));
                        Player.Commands.Run("click StartRoot/HeroEditor/HeroPanel/SlotTabs/HairTab");
                    }
                    Player.Commands.Run("click Cameras/PopupsCamera/backButton");
                    Assert.True(EngineLoop.RunUntil(() => !ShapeManager.Instance.isEditorEnabled, 300));
                    EngineLoop.Frames(30);
                }
                // (The second login loads the saved hero while the login screen hides the editor hero.)
                Assert.DoesNotContain(errors, e => e.Contains("KeyNotFound") || e.Contains("IndexOutOfRange") || e.Contains("NullReference"));
            }
            finally
            {
                Application.logMessageReceived -= Collect;
                LegacyScenes.Stop(server);
            }
        }

        /// <summary>The hero editor's controls shown with its panel alone; the clear button (undone), the tabs' down and up buttons, the hand tab, the hair
        /// slot's search and make button (the part titled and priced in its panel: letters refused, not for sale); a worn costume deleted after.</summary>
        [Fact]
        public void TheHeroEditorsButtonsMoveTheTabsMarkThePriceAndMakeAPart()
        {
            var server = LegacyScenes.Serve();
            try
            {
                LegacyScenes.LoginOnline();
                const string Editor = "StartRoot/HeroEditor/HeroPanel/", Title = "StartRoot/HeroEditor/MeshTitlePanel/";
                // On the home screen none of the hero editor's buttons shows; its hero button opens them.
                Assert.Empty(HeroEditor.Instance.GetComponentsInChildren<UIButton>());
                // Nor the worn part's name, the not-for-sale parts' list or the edit button's shield, which are in their panels.
                Assert.DoesNotContain(new Component[] { HeroEditor.Instance.heroPartText, HeroEditor.Instance.partNotForSaleGrid, HeroEditor.Instance.editPartShield.transform }, c => c.gameObject.activeInHierarchy);
                // The finish button's, the shop button's and the looks tab's shields (an empty hero's; a new user's hero's, offline) lie on them.
                Assert.Equal(new[] { "FinishButton", "ShopButton", "LookTab" }, new[] { HeroEditor.Instance.finishButtonShields.Single(), HeroEditor.Instance.shopButtonShields.Single(), HeroEditor.Instance.looksShield }.Select(shield => shield.transform.parent.name));
                LegacyScenes.Line("click SocialManagers/User Settings/buttonHero");
                Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign()?.designType == EnuDesignType.Hero, 300));
                var editor = HeroEditor.Instance;
                // Clear: the bare hero; the hero editor's undo: its parts back; its redo: bare again; Ctrl+Z: its parts back.
                Assert.True(EngineLoop.RunUntil(() => editor.loadingParts.Count == 0, 300));
                var worn = editor.displayedParts.Where(p => p != null).Select(p => p.name).ToArray();
                LegacyScenes.Line("click " + Editor + "ClearButton");
                EngineLoop.Frames(5);
                Assert.DoesNotContain(editor.displayedParts, p => p != null);
                LegacyScenes.Line("click " + Editor + "UndoButton");
                Assert.True(EngineLoop.RunUntil(() => editor.displayedParts.Count(p => p != null) == worn.Length && editor.loadingParts.Count == 0, 300));
                LegacyScenes.Line("click " + Editor + "RedoButton");
                EngineLoop.Frames(5);
                Assert.DoesNotContain(editor.displayedParts, p => p != null);
                foreach (var line in new[] { "hold LeftControl 0.5", "key Z" }) LegacyScenes.Line(line);
                Assert.True(EngineLoop.RunUntil(() => editor.displayedParts.Count(p => p != null) == worn.Length && editor.loadingParts.Count == 0, 300));
                Assert.Equal(worn, editor.displayedParts.Where(p => p != null).Select(p => p.name));
                // (The hero panel off the world's origin, as a screen's layout may place it: the tabs move up and down alone.)
                var heroPanel = editor.tabButtonParent.parent;
                heroPanel.localPosition += new Vector3(-300f, 0f, 0f);
                LegacyScenes.Line("click " + Editor + "downButton");
                Assert.Equal((0f, 108f, true), (editor.tabButtonParent.localPosition.x, editor.tabButtonParent.localPosition.y, editor.upButton.activeSelf));
                LegacyScenes.Line("click " + Editor + "upButton");
                Assert.Equal((0f, 0f, true), (editor.tabButtonParent.localPosition.x, editor.tabButtonParent.localPosition.y, editor.downButton.activeSelf));
                heroPanel.localPosition -= new Vector3(-300f, 0f, 0f);
                // The hand tab after the skin's is the extended hand: the hand's header over the right hand's parts.
                LegacyScenes.Line("click " + Editor + "SlotTabs/LeftHandTab");
                EngineLoop.RunFor(1f);
                Assert.Equal(editor.GetFriendlySlotName(MeshType.HeroRightHand), editor.slotHeaderLabel.text);
                // Its search filters the right hand's parts (none holds the word); emptied, the search lists them all again.
                LegacyScenes.Line("type " + Editor + "PartPanel/PartScrollView/SearchInput Rocket");
                Assert.Equal(new[] { "clear" }, Listed());
                LegacyScenes.Line("type " + Editor + "PartPanel/PartScrollView/SearchInput");
                // The poses tab lists the app's own pose: pressed, the hero strikes it; the auras tab's aura goes on.
                foreach (var tab in new[] { "PoseTab", "AuraTab" })
                    foreach (var line in new[] { "SlotTabs/" + tab, "PartPanel/PartScrollView/Grid/PartButton1" }) LegacyScenes.Line("click " + Editor + line);
                Assert.Equal(("chickenDance", "3927db9d-43c1-408f-990c-c06071a75683"), (ReferenceManagerSplash.Instance.editorHero.animationName, editor.GetPartInSlot(MeshType.HeroAura)?.meshUid));

                // The hair tab's search lists the hair whose name holds the word typed; emptied, all of it again. Its make button starts a
                // new hair in the editor.
                LegacyScenes.Line("click " + Editor + "SlotTabs/HairTab");
                // (Its list, the server's reply, shown, the clear cell and the four hairs: a search typed before its cells are filled, a frame after the reply, is overwritten by them.)
                Assert.True(EngineLoop.RunUntil(() => Listed().Length == 5, 300));
                // The hair worn is alan's: its edit button's shield covers it.
                Assert.NotNull(GameObject.Find(Editor + "EditPartButton/Shield"));
                string[] Listed() => editor.partScroller.GetComponentsInChildren<HeroPartButton>().Select(b => b.GetPartId).ToArray();
                LegacyScenes.Line("type " + Editor + "PartPanel/PartScrollView/SearchInput Plain");
                Assert.Equal(new[] { "clear", PlainHair }, Listed());
                LegacyScenes.Line("type " + Editor + "PartPanel/PartScrollView/SearchInput");
                Assert.Equal(5, Listed().Length);
                LegacyScenes.Line("click " + Editor + "MakeButton");
                Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.GetDesign()?.designType == (EnuDesignType)MeshType.HeroHair, 300));
                // A cube and the shapes panel's finish (the panel the hero button hid is shown again, the blocks panel not) open its title
                // panel, whose back goes on making it; titled, next makes it (its snapshot taken), keeps it on the server and puts it on; the
                // worn costume (Rocket suit) is then deleted (yes) and comes off.
                LegacyScenes.Line("click StartRoot/ShapePanel/shape3DInShapePanelGrid/005");
                EngineLoop.RunFor(1f);
                Assert.False(ReferenceManagerStart.Instance.voxelPanelManager.gameObject.activeSelf);
                foreach (var line in new[] { "click StartRoot/ShapePanel/FinishButton", "click " + Title + "BackButton" })
                    LegacyScenes.Line(line);
                Assert.False(editor.meshTitlePanel.activeSelf);
                LegacyScenes.Line("click StartRoot/ShapePanel/FinishButton");
                // The price's detail shows its table, and a price the field refuses (letters: nothing kept) or one under the minimum its warning;
                // each closes by its button.
                LegacyScenes.Line("click " + Title + "PriceDetailButton");
                Assert.True(editor.minimumPriceDetailPartsLabel.isVisible && editor.minimumPriceDetailPartsLabel.text.EndsWith("Parts price"));
                LegacyScenes.Line("click " + Title + "minimumPriceDetailPanel/CloseButton");
                foreach (var typed in new[] { "abc", "-3" })
                {
                    LegacyScenes.Line("type " + Title + "MeshPriceInput " + typed);
                    Assert.True(editor.minimumPriceWarningLabel.isVisible && editor.meshPriceInput.value == "0", EditorScenes.Report());
                    LegacyScenes.Line("click " + Title + "minimumPriceWarningPanel/CloseButton");
                }
                // A lone minus (no number) is the minimum too.
                LegacyScenes.Line("type " + Title + "MeshPriceInput -");
                Assert.Equal("0", editor.meshPriceInput.value);
                Assert.False(editor.minimumPriceWarningLabel.isVisible || editor.minimumPriceDetailPartsLabel.isVisible);
                foreach (var line in new[] { "click " + Title + "NotForSaleButton", "type " + Title + "MeshTitleInput Spiky hair", "click " + Title + "NextButton" })
                    LegacyScenes.Line(line);
                Assert.True(EngineLoop.RunUntil(() => server.Store.meshes.Any(m => m.name == "Spiky hair" && m.type == 100), 600));
                Assert.Equal("Spiky hair", MeshManager.Instance.GetMeshData(editor.displayedParts[(int)MeshType.HeroHair - 100].name).meshName);
                // (The hero editor again, its tabs grown back.)
                Assert.True(EngineLoop.RunUntil(() => editor.heroPanel.activeInHierarchy && editor.slotTabButtons.All(tab => tab.transform.localScale.x == 1f), 300));
                LegacyScenes.Line("click " + Editor + "SlotTabs/CostumeTab");
                EngineLoop.RunFor(1f);
                EditorScenes.Errors.Clear();
                LegacyScenes.Line("click " + Editor + "DeletePartsButton");
                var cell = Object.FindObjectsOfType<HeroPartButton>().Single(b => b.deletePanel.activeSelf);
                LegacyScenes.Line("click " + Editor + "PartPanel/PartScrollView/Grid/" + cell.name + "/deletePanel/DeleteButton");
                LegacyScenes.Line("click " + LegacyScenes.Popups + "PopupYesNo/buttonLeft");
                EngineLoop.RunFor(1f);
                Assert.Equal(("Base", ""), (ReferenceManagerSplash.Instance.editorHero.baseModelTransform.name, EditorScenes.Report()));
            }
            finally { LegacyScenes.Stop(server); LegacyScenes.Cleanup(); }
        }

        /// <summary>The costume tab's make button opens the paint panel (the costume is painted on the hero); its slider sizes the brushes.</summary>
        [Fact]
        public void TheCostumeIsPaintedWithABrushOfTheSizeChosen()
        {
            var server = LegacyScenes.Serve();
            try
            {
                LegacyScenes.LoginOnline();
                const string Editor = "StartRoot/HeroEditor/HeroPanel/";
                LegacyScenes.Line("click SocialManagers/User Settings/buttonHero");
                Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign()?.designType == EnuDesignType.Hero, 300));
                LegacyScenes.Line("click " + Editor + "SlotTabs/CostumeTab");
                EngineLoop.Frames(5);
                LegacyScenes.Line("click " + Editor + "MakeButton");
                var editor = HeroEditor.Instance;
                Assert.True(editor.paintPanel.activeSelf && editor.circleBrush.gameObject.activeSelf);
                LegacyScenes.Line("type " + Editor + "PaintPanel/PaintSubPanel/BrushSizeSlider 0.5");
                Assert.Equal((4.25f, 8f), (editor.circleBrush.Radius, editor.stickerBrush.Radius));
                // A colour swatch paints in its colour; pressed again it opens the custom colour picker for the paint.
                LegacyScenes.Line("click " + Editor + "PaintPanel/PaintSubPanel/PaintColour2");
                Assert.True(editor.circleBrush.Color == Color.red && editor.selectedColour.name == "PaintColour2" && !DesignManager.Instance.customColour.gameObject.activeInHierarchy);
                LegacyScenes.Line("click " + Editor + "PaintPanel/PaintSubPanel/PaintColour2");
                Assert.True(DesignManager.Instance.customColour.gameObject.activeInHierarchy);
                // The sticker brush's button shows its stickers, one of which is chosen; the spray's brings back the paint panel.
                LegacyScenes.Line("click " + Editor + "PaintPanel/brushSticker");
                LegacyScenes.Line("click " + Editor + "PaintPanel/StickerSubPanel/Sticker1");
                Assert.True(editor.stickerBrush.gameObject.activeSelf && !editor.circleBrush.gameObject.activeSelf && editor.selectedSticker.name == "Sticker1");
                LegacyScenes.Line("click " + Editor + "PaintPanel/brushSpray");
                Assert.True(editor.sprayBrush.gameObject.activeSelf && editor.paintSubPanel.activeSelf && !editor.stickerSubPanel.activeSelf);
            }
            finally { LegacyScenes.Stop(server); LegacyScenes.Cleanup(); }
        }

        /// <summary>
        /// The costume tab's delete button shows the delete panel on ada's own part (Rocket suit, made from her Red rocket); its
        /// delete, answered no, keeps it, and answered yes deletes it with its design on the server.
        /// </summary>
        [Fact]
        public void APartDeletedInTheHeroEditorIsDeletedWithItsDesignOnTheServer()
        {
            var server = LegacyScenes.Serve();
            try
            {
                LegacyScenes.LoginOnline();
                const string Editor = "StartRoot/HeroEditor/HeroPanel/";
                LegacyScenes.Line("click SocialManagers/User Settings/buttonHero");
                Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign()?.designType == EnuDesignType.Hero, 300));
                LegacyScenes.Line("click " + Editor + "SlotTabs/CostumeTab");
                EngineLoop.RunFor(1f);
                LegacyScenes.Line("click " + Editor + "DeletePartsButton");
                var cell = Object.FindObjectsOfType<HeroPartButton>().Single(b => b.deletePanel.activeSelf);
                foreach (var answer in new[] { "buttonRight", "buttonLeft" })
                {
                    LegacyScenes.Line("click " + Editor + "PartPanel/PartScrollView/Grid/" + cell.name + "/deletePanel/DeleteButton");
                    LegacyScenes.Line("click " + LegacyScenes.Popups + "PopupYesNo/" + answer);
                    EngineLoop.RunFor(1f);
                    Assert.Equal(answer == "buttonRight", server.Store.heroMeshes.Any(m => m.name == "Rocket suit") && server.Store.Design("D-2") != null);
                }
            }
            finally { LegacyScenes.Stop(server); LegacyScenes.Cleanup(); }
        }

        /// <summary>
        /// The open slot's shop button searches the hero gallery for the slot's designs (by the slot's name as a design type):
        /// the hair tab's for hair, the looks tab's for looks, which lists alan's look for sale.
        /// </summary>
        [Fact]
        public void TheShopButtonSearchesTheHeroGalleryForTheOpenSlotsDesigns()
        {
            var server = LegacyScenes.Serve();
            try
            {
                LegacyScenes.LoginOnline();
                // (The gallery's own scope set to mine first: the shop keeps the hero gallery's scope, and still asks the server.)
                foreach (var line in new[] { "click " + LegacyScenes.TopBar + "GalleryTab", "click StartRoot/uiBarsHomeScreenCamera/searchScopeOptions", "click StartRoot/uiBarsHomeScreenCamera/searchScopeChoices/Grid/mine" })
                    LegacyScenes.Line(line);
                Assert.Equal("Mine", GallerySearch.Instance.CurrentSelectedScope);
                const string Editor = "StartRoot/HeroEditor/HeroPanel/";
                foreach (var (tab, type) in new[] { ("HairTab", "100"), ("LookTab", "115") })
                {
                    // (The shop is the gallery's, which hides the hero editor: the hero button opens it again.)
                    LegacyScenes.Line("click SocialManagers/User Settings/buttonHero");
                    Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && HeroEditor.Instance.heroPanel.activeInHierarchy, 300));
                    LegacyScenes.Line("click " + Editor + "SlotTabs/" + tab);
                    EngineLoop.Frames(5);
                    LegacyScenes.Line("click " + Editor + "ShopButton");
                    Assert.True(EngineLoop.RunUntil(() => server.Calls("GetMatchingLevels").Any(r => r["Type"] == type && r["HeroGallery"] == "1"), 300));
                }
                Assert.True(EngineLoop.RunUntil(() => DesignManager.Instance.searchedDesigns.Select(d => d.globalUID).SequenceEqual(new[] { "LK-1" }), 300));
            }
            finally { LegacyScenes.Stop(server); LegacyScenes.Cleanup(); }
        }

        /// <summary>
        /// A look bought in the hero editor's shop (alan's Star explorer, 5 of ada's 12 tokens) is ada's (a quit then ends): at her next login it opens
        /// from her designs with its wear-it-now button, which puts it on her hero (its plain hair), saved when she leaves the editor.
        /// </summary>
        [Fact]
        public void ALookBoughtInTheShopIsWornFromTheUsersDesigns()
        {
            var server = LegacyScenes.Serve();
            void Open(string uid)
            {
                BrowserItemClick cell = null;
                Assert.True(EngineLoop.RunUntil(() => (cell = Object.FindObjectsOfType<BrowserItemClick>().FirstOrDefault(c => c.designInfo?.globalUID == uid && c.transform.parent.name == "GalleryWrapContent")) != null, 600));
                LegacyScenes.Line("click StartRoot/homePageCamera/GalleryRoot/GalleryGrid/GalleryWrapContent/" + cell.name);
            }
            try
            {
                LegacyScenes.LoginOnline();
                LegacyScenes.Line("click SocialManagers/User Settings/buttonHero");
                Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign()?.designType == EnuDesignType.Hero, 300));
                foreach (var line in new[] { "click StartRoot/HeroEditor/HeroPanel/SlotTabs/LookTab", "click StartRoot/HeroEditor/HeroPanel/ShopButton" })
                    LegacyScenes.Line(line);
                Open("LK-1");
                foreach (var button in new[] { "costButton", "buyDesignPanel/buyDesignYesButton" })
                    LegacyScenes.Line("click " + LegacyScenes.Selected + button);
                var copy = LegacyScenes.WaitForCall(server, "PurchaseDesign")["newUid"];
                Assert.True(EngineLoop.RunUntil(() => server.Store.Design(copy) != null, 300));
                Assert.Equal(7, server.Store.users.Single(u => u.name == "ada").tokens);
                // The copy's mesh is on the server (the reply's row): a quit waits for no upload.
                Application.Quit();
                Assert.True(EngineLoop.RunUntil(() => Application.QuitRequested, 300));

                LegacyScenes.LoginOnline();
                LegacyScenes.Line("click " + LegacyScenes.TopBar + "MyDesignsTab");
                Open(copy);
                LegacyScenes.Line("click " + LegacyScenes.Selected + "Button (Edit)");
                Assert.True(EngineLoop.RunUntil(() => DesignManager.Instance.wearItNowButton.activeInHierarchy, 600));
                LegacyScenes.Line("click StartRoot/Gallery/WearItNowButton");
                Assert.Equal(PlainHair, DesignManager.Instance.GetUserHero().heroData.parts.Single().meshUID);
                // (The hero opens in the editor, wearing it.)
                Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign()?.globalUID == "HD-1" && HeroEditor.Instance.loadingParts.Count == 0, 600));
                EngineLoop.RunFor(1f);
                LegacyScenes.Line("click Cameras/PopupsCamera/backButton");
                Assert.True(EngineLoop.RunUntil(() => server.Store.Design("HD-1").data == server.Store.Design("LK-1").data, 600));
            }
            finally { LegacyScenes.Stop(server); LegacyScenes.Cleanup(); }
        }

        /// <summary>
        /// A look ada saves from the looks tab (not for sale, named) is kept on the server with its copy of her Moon hair (a hero
        /// part's mesh has no data: its design holds it), and the looks tab lists it again at her next login on a new device.
        /// </summary>
        [Fact]
        public void ALookSavedInTheLooksTabComesBackOnANewDevice()
        {
            var server = LegacyScenes.Serve();
            const string Panel = "StartRoot/HeroEditor/HeroLookSavePanel/PanelRoot/";
            void OpenLooks()
            {
                LegacyScenes.Line("click SocialManagers/User Settings/buttonHero");
                Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign()?.designType == EnuDesignType.Hero, 300));
                LegacyScenes.Line("click StartRoot/HeroEditor/HeroPanel/SlotTabs/LookTab");
                EngineLoop.RunFor(1f);
            }
            try
            {
                LegacyScenes.LoginOnline();
                OpenLooks();
                foreach (var line in new[] { "click StartRoot/HeroEditor/HeroPanel/LookPanel/SaveLookButton", "click " + Panel + "NotForSaleButton", "type " + Panel + "DesignNameInput Moon look", "click " + Panel + "NextButton" })
                    LegacyScenes.Line(line);
                AppServer.StoredMesh look = null;
                Assert.True(EngineLoop.RunUntil(() => (look = server.Store.meshes.FirstOrDefault(m => m.type == 115 && m.name == "Moon look")) != null, 600));
                Assert.True(EngineLoop.RunUntil(() => server.Store.meshes.Any(m => m.type == 100 && m.owner == look.owner), 300));
                // The copy's design holds the app's stock cube, which the app asks to make public once shared: named public, it is asked no more.
                Assert.True(EngineLoop.RunUntil(() => server.Calls("MakeMeshesPublic").Any() && HandleSocialEvents.Instance.meshesToShare.Count == 0, 300));

                foreach (var file in System.IO.Directory.GetFiles(MakerAssets.PATH_MESHES, look.uid + "*")) System.IO.File.Delete(file);
                MeshManager.Instance.Meshes.Remove(look.uid);
                LegacyScenes.LoginOnline();
                OpenLooks();
                Assert.True(EngineLoop.RunUntil(() => HeroEditor.Instance.GetPartIndexOfMesh(MeshType.HeroLook, look.uid) >= 0, 600));
            }
            finally { LegacyScenes.Stop(server); LegacyScenes.Cleanup(); }
        }

        const string PlainHair = "5b2e7f40-0c1d-4e3a-9b8c-7d6e5f4a3b21";
        static readonly System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();
        static void Collect(string condition, string stackTrace, LogType type) { if (type == LogType.Exception) errors.Add(condition); }
    }
}
