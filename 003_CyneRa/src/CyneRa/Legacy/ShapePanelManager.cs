/*
 * Drives the shape panel: it shows the current category's thumbnail on the category button, opens
 * and closes a grid of category buttons, and loads the shape list when a category is picked.
 * Internal categories and "_offline" take their thumbnail from Resources with a language suffix.
 * Other categories read a small png or jpg from the UI texture folder by pack id, and the one
 * texture loaded from disk is held in _loadedCategoryTexture and destroyed when replaced. A
 * category change reuses cached mesh ids, builds the list from unlocked local meshes when offline
 * or in image-maker mode, or else sends a server request and shows a loading indicator. The class
 * also switches between drawing and browsing modes and sets the finish or hero save skin.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ArabicSupport;
using DarkTonic.MasterAudio;
using DG.Tweening;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class ShapePanelManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so it refers to the most recently awakened panel.
        /// </summary>
        public static ShapePanelManager Instance;
        public UILabel headerLabel;
        public GameObject proTrainingShields;
        public GameObject finishSkin;
        public GameObject heroSkin;
        public UISprite heroIconSprite;
        public UILabel heroSaveLabel;
        public UIPanel colorsPanel;
        public GameObject undoButton;
        public GameObject finishButton;
        public GameObject undoButtonShield;
        public GameObject redoButtonShield;
        public GameObject clearButtonShield;
        public GameObject finishButtonShield;
        public GameObject categoryButton;
        /// <summary>
        /// Floating "+1" marker shown by ShapeAddedToCategory and hidden by
        /// CategoryButtonTweenFinished; while it is active, a delayed CategoryButtonTweenFinished
        /// call is still pending.
        /// </summary>
        public GameObject plusOne;
        public GameObject categoryRootPanel;
        public GameObject categoryButtonLoadingObject;
        public UITexture editorCategoryButtonTexture;
        public UIGrid categoryButtonGrid;
        public UIScrollView categoryScrollView;
        public GameObject newShapesBadge;
        public UIButtonSelectable editorButton;
        public UIButtonSelectable switchButton;
        public UIButtonSelectable drawButton;
        public UIButton exploreShapesButton;
        public GameObject headingDrawer;
        public GameObject headingSwitch;
        public UILabel headingEditor;
        [Space]
        public GameObject panelDrawer;
        public GameObject panelEditor;
        public GameObject[] menuItems;
        [Space]
        public GameObject cameraDrawerGrid;
        public GameObject cameraEditorGrid;
        public GameObject drawerGridDisableOverlay;
        public GameObject editorGridDisableOverlay;
        [Space]
        public Transform drawerBottomRight;
        public UIScrollView menuPanel;
        public GameObject tableSection3D;
        public GameObject shapeRotationPoint;

        [Space] public UIToggle advancedControlToggle;
        public GameObject tableSectionShaperControls;
        
        [Space]
        public GameObject helpButton;

        public GameObject shapesLoadingIndicator;
        /// <summary>
        /// Shown only when an offline or image-maker category change finds no local shapes; hidden
        /// at the start of every category change.
        /// </summary>
        public GameObject labelGoOnline;
    
        public GameObject[] shaperExclusiveButtons;
        [HideInInspector]
        public GameObject shaperClearButton;
    
        /// <summary>
        /// Buttons created each time the category panel opens; CloseCategoryPanel destroys and
        /// clears them, and CategoryImageReceived searches them by pack id.
        /// </summary>
        private List<CategoryButton> _categoryButtons = new List<CategoryButton>();

        /// <summary>
        /// Sequence that joins the pop-in scale tweens of all category buttons, so its completion
        /// callback fires after the last one ends.
        /// </summary>
        private Sequence _appearSequence;

        /// <summary>
        /// Only texture this class decodes from disk; it is destroyed whenever a new one replaces
        /// it, so at most one is kept alive. Textures from Resources are never stored here.
        /// </summary>
        private Texture2D _loadedCategoryTexture;

        private void Awake()
        {
            Instance = this;
            // If the shared 3D shape grid already has children, the shapes are ready, so the
            // loading indicator is hidden at once.
            if (ReferenceManagerStart.Instance && ReferenceManagerStart.Instance.shape3DInShapePanelGrid.transform.childCount > 0)
            {
                shapesLoadingIndicator.SetActive(false);
            }
            // Loads the saved background and lighting palettes into their button sets; the string
            // prefixes tell the two palettes apart.
            DesignManager.Instance.workspace.LoadLocalWorkspaceColorPalette(DesignManager.Instance.workspace.backgroundColourButtons, CustomColourType.Background, "BG_");
            DesignManager.Instance.workspace.LoadLocalWorkspaceColorPalette(DesignManager.Instance.workspace.lightingColourButtons, CustomColourType.Lighting, "DL_");
        }

        void Start()
        {
            // Sets the category button thumbnail for the category stored in user settings.
            RefreshUserCategories();

            // The badge turns on when any category holds unseen shapes; UserCategoryChanged turns
            // it off once the last such entry is removed.
            if (UserSettings.Instance.newShapesInCategory.Count > 0)
            {
                newShapesBadge.SetActive(true);
            }

            shaperClearButton = transform.FindDeepChild("ButtonClear").gameObject;
        }

        void OnDisable()
        {
            // A visible "+1" means the delayed CategoryButtonTweenFinished has not run yet. It is
            // cancelled and run now, so the button scale, thumbnail and marker are reset when the
            // panel is disabled instead of by a later timer.
            if (plusOne.activeSelf)
            {
                CancelInvoke("CategoryButtonTweenFinished");
                CategoryButtonTweenFinished();
            }
        }

        /// <summary>
        /// Design type values below 100 show the plain finish skin, and values of 100 and above are
        /// hero slots. For a hero slot the slot icon is shown, flipped horizontally for
        /// HeroLeftHand, and the label joins the localized "save" text S with the part name P. It
        /// reads "S P", or "P S" when the current language is Arabic.
        /// </summary>
        public void SetFinishSkin(EnuDesignType designType)
        {
            finishSkin.SetActive((int)designType < 100);
            heroSkin.SetActive((int)designType >= 100);

            if ((int)designType >= 100)
            {
                heroIconSprite.spriteName = HeroEditor.Instance.GetSpriteNameForHeroSlot((int)designType);
                heroIconSprite.flip = designType == EnuDesignType.HeroLeftHand ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
                heroIconSprite.MakePixelPerfect();
                string partName = HeroEditor.Instance.GetSaveSlotName(designType);
                string saveLocStr = $"{LanguageManager.Instance.GetTextValue("ButtonSave")}";
                if (ArabicFixer.IsCurrentLanguageArabic)
                {
                    heroSaveLabel.text = $"{partName} {saveLocStr}";
                }
                else
                {
                    heroSaveLabel.text = $"{saveLocStr} {partName}";
                }
            }
        }

        /// <summary>
        /// Updates only the category button's thumbnail from the current category; it does not
        /// change the listed shapes.
        /// </summary>
        public void RefreshUserCategories()
        {
            var cat = UserSettings.Instance.currentCategory;
            // An empty current category falls back to the category of the first internal pack.
            if (cat == "")
            {
                cat = ShapeExplorer.Instance.shaperInternalPackDatas[0].packCategory;
            }

            // Internal packs and "_offline" use a bundled texture. The suffix checks run in order,
            // and "zh" wins first. Ukrainian- or Spanish-style suffixes are skipped for "Learn",
            // so "Learn" with an "es" culture loads "internal_shape_packs/Learn_shaper_small".
            // With no loaded culture, no suffix is added.
            if (ShapeExplorer.Instance.IsInternalCategory(cat) || cat == "_offline")
            {
                string companionString = "";

                if (LanguageManager.Instance.CurrentlyLoadedCulture != null && LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Contains("zh"))
                {
                    companionString = "_chinese";
                }
                else if (LanguageManager.Instance.CurrentlyLoadedCulture != null && LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("uk") && (cat != "Learn"))
                {
                    companionString = "_uk";
                }
                else if (LanguageManager.Instance.CurrentlyLoadedCulture != null && LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("es") && (cat != "Learn"))
                {
                    companionString = "_es";
                }

                editorCategoryButtonTexture.mainTexture = Resources.Load("internal_shape_packs/" + cat + "_shaper_small" + companionString) as Texture2D;
                categoryButtonLoadingObject.SetActive(false);
            }
            else
            {
                // Other categories map to a pack id. For id 12 the path is
                // "<PATH_UI_TEXTURES>shape_pack_small_12.png", and if that file is missing the
                // same name with ".jpg" is tried.
                int packId = ShapeExplorer.Instance.GetCardPackIdFromCategoryString(cat);
                if (packId == -1)
                {
                    Debug.LogError($"pack id not found and not internal pack - {cat}");
                }

                var packCategoryPath = $"{MakerAssets.PATH_UI_TEXTURES}shape_pack_small_{packId}.png";
                FileInfo f = new FileInfo(packCategoryPath);
                if (!f.Exists)
                {
                    f = new FileInfo(packCategoryPath.Replace(".png", ".jpg"));
                }
                if (f.Exists)
                {
                    // The whole file is read into memory, and LoadImage replaces the 4x4
                    // placeholder size with the decoded image's real size.
                    FileStream stream = f.OpenRead();
                    byte[] allBytes = new byte[f.Length];
                    stream.Read(allBytes, 0, (int)f.Length);
                    stream.Close();
                    Texture2D categoryImage = new Texture2D(4, 4);
                    categoryImage.LoadImage(allBytes);
                    categoryImage.name = "ShapePanelManager category button";
                    editorCategoryButtonTexture.mainTexture = categoryImage;
                    // The old disk texture is destroyed only after the new one is assigned, so the
                    // button never points at a destroyed texture.
                    if (_loadedCategoryTexture != null) Destroy(_loadedCategoryTexture);
                    _loadedCategoryTexture = categoryImage;
                    categoryButtonLoadingObject.SetActive(false);
                }
                else
                {
                    // With no image on disk yet, the button is blanked and shows its loading
                    // object; CategoryImageReceived calls this method again once the pack image
                    // arrives.
                    editorCategoryButtonTexture.mainTexture = null;
                    categoryButtonLoadingObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Toggles the category grid: pressing while it is open closes it, and pressing while it is
        /// closed builds it again from scratch.
        /// </summary>
        public void CategoryButtonPressed()
        {
            Debug.Log($"DEBUG: Getting Category Button Shapes");
            if (categoryRootPanel.activeSelf)
            {
                AnalyticsManager.Instance.LogEvent("Shaper:Button:CloseShapePacks");
                CloseCategoryPanel();
            }
            else
            {
                // The grid cannot be opened while a match replay is loaded.
                if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay) return;

                AnalyticsManager.Instance.LogEvent("Shaper:Button:OpenShapePacks");
                categoryRootPanel.SetActive(true);
                MasterAudio.PlaySoundAndForget("OpenShapePacks");

                _appearSequence = DOTween.Sequence();

                int delayCount = 0;
                // One button is created per user category under the grid, and the current
                // category's button starts selected. Non-internal categories get their pack id and
                // a name from the pack's order, and their image is loaded by a coroutine that runs
                // on ShapeExplorer.
                foreach (string userCategory in UserSettings.Instance.userCategories)
                {
                    var cat = NGUITools.AddChild(categoryButtonGrid.gameObject, ReferenceManagerStart.Instance.categoryButtonPrefab);
                    CategoryButton label = cat.GetComponent<CategoryButton>();
                    label.SetCategory(userCategory);
                    label.module = EnuDesignType.Shaper;
                    if (UserSettings.Instance.currentCategory == userCategory)
                    {
                        label.Select();
                    }

                    _categoryButtons.Add(label);

                    if (!ShapeExplorer.Instance.IsInternalCategory(userCategory))
                    {
                        foreach (var data in UserSettings.Instance.shapePackDatas)
                        {
                            if (data.packCategory == userCategory)
                            {
                                cat.name = "pack" + data.orderBy;
                                label.packId = data.packId;
                                break;
                            }
                        }
                        ShapeExplorer.Instance.StartCoroutine(ShapeExplorer.Instance.LoadPackImage(label));
                    }

                    // Staggered pop-in: the button at index n starts after n × 0.01 s, so the
                    // tenth button (index 9) waits 0.09 s, and each one scales to 1 over 0.33 s
                    // with an overshooting ease.
                    _appearSequence.Join(label.contentScaler.DOScale(1, 0.33f).SetEase(Ease.OutBack).SetDelay(delayCount * 0.01f));
                    delayCount++;
                }
                _appearSequence.OnComplete(AppearSequenceComplete);
                _appearSequence.Play();
                StartCoroutine(RepositionCategoryGrid());
            }
        }

        /// <summary>
        /// Runs after the overshoot ends, so the grid is clamped inside the panel at its final
        /// size.
        /// </summary>
        void AppearSequenceComplete()
        {
            categoryButtonGrid.ConstrainWithinPanel();
        }

        /// <summary>
        /// Waits one frame before laying out the buttons added this frame, then another frame so
        /// the scroll view resets against the new layout.
        /// </summary>
        IEnumerator RepositionCategoryGrid()
        {
            yield return null;
            categoryButtonGrid.Reposition();
            yield return null;
            categoryScrollView.ResetPosition();
        }

        /// <summary>
        /// Destroys every button made on open and clears the list, so the next open does not
        /// duplicate them.
        /// </summary>
        public void CloseCategoryPanel()
        {
            categoryRootPanel.SetActive(false);
            categoryScrollView.ResetPosition();
            foreach (CategoryButton label in _categoryButtons)
            {
                Destroy(label.gameObject);
            }
            _categoryButtons.Clear();
        }

        /// <summary>
        /// Unless the current category is "_drawn", the category button pulses in a ping-pong scale
        /// to 1.1 that loops until stopped. It also shows the "_drawn" thumbnail for now; unlike
        /// the other thumbnail paths, "Learn" gets no exception here because the category is always
        /// "_drawn".
        /// </summary>
        public void ShapeAddedToCategory()
        {
            if (UserSettings.Instance.currentCategory != "_drawn")
            {
                iTween.ScaleTo(categoryButton, iTween.Hash("scale", Vector3.one * 1.1f, "delay", 0.15f, "time", 1f, "easetype", "easeOutBack", "looptype", "pingPong"));
                string companionString = "";
                if (LanguageManager.Instance.CurrentlyLoadedCulture != null && LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Contains("zh"))
                {
                    companionString = "_chinese";
                }
                else if (LanguageManager.Instance.CurrentlyLoadedCulture != null && LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("uk"))
                {
                    companionString = "_uk";
                }
                else if (LanguageManager.Instance.CurrentlyLoadedCulture != null && LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("es"))
                {
                    companionString = "_es";
                }
                editorCategoryButtonTexture.mainTexture = Resources.Load("internal_shape_packs/_drawn_shaper_small" + companionString) as Texture2D;
            }

            // Restarts the "+1" from its fixed start point and moves it up to local y -50 over 2
            // s. The 2.5 s delayed call then stops the pulse and restores the real thumbnail.
            iTween.Stop(plusOne);
            plusOne.transform.localPosition = new Vector2(111, -97);
            plusOne.SetActive(true);
            iTween.MoveTo(plusOne, iTween.Hash("y", -50f, "islocal", true, "time", 2f, "easetype", "easeOutCubic"));
            Invoke("CategoryButtonTweenFinished", 2.5f);
        }

        /// <summary>
        /// Ends the "added to category" feedback: it stops the looping pulse, resets the scale to 1
        /// and rebuilds the thumbnail for the current category the same way RefreshUserCategories
        /// does.
        /// </summary>
        public void CategoryButtonTweenFinished()
        {
            iTween.Stop(categoryButton);
            categoryButton.transform.localScale = Vector3.one;

            if (ShapeExplorer.Instance.IsInternalCategory(UserSettings.Instance.currentCategory) ||
                UserSettings.Instance.currentCategory == "_offline")
            {
                string companionString = "";
                // If the language manager is gone, no suffix is added, so the default-language
                // texture loads.
                if (LanguageManager.Instance)
                {
                    if (LanguageManager.Instance.CurrentlyLoadedCulture != null && LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Contains("zh"))
                    {
                        companionString = "_chinese";
                    }
                    else if (LanguageManager.Instance.CurrentlyLoadedCulture != null && LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("uk") && (UserSettings.Instance.currentCategory != "Learn"))
                    {
                        companionString = "_uk";
                    }
                    else if (LanguageManager.Instance.CurrentlyLoadedCulture != null && LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("es") && (UserSettings.Instance.currentCategory != "Learn"))
                    {
                        companionString = "_es";
                    }
                }

                editorCategoryButtonTexture.mainTexture = Resources.Load("internal_shape_packs/" + UserSettings.Instance.currentCategory + "_shaper_small" + companionString) as Texture2D;
                categoryButtonLoadingObject.SetActive(false);
            }
            else
            {
                int packId = ShapeExplorer.Instance.GetCardPackIdFromCategoryString(UserSettings.Instance.currentCategory);
                if (packId == -1)
                {
                    Debug.LogError($"pack id not found and not internal pack");
                }

                var packCategoryPath = $"{MakerAssets.PATH_UI_TEXTURES}shape_pack_small_{packId}.png";

                FileInfo f = new FileInfo(packCategoryPath);
                if (!f.Exists)
                {
                    f = new FileInfo(packCategoryPath.Replace(".png", ".jpg"));
                }
                if (f.Exists)
                {
                    FileStream stream = f.OpenRead();
                    byte[] allBytes = new byte[f.Length];
                    stream.Read(allBytes, 0, (int)f.Length);
                    stream.Close();
                    Texture2D categoryImage = new Texture2D(4, 4);
                    categoryImage.LoadImage(allBytes);
                    categoryImage.name = "ShapePanelManager category button";
                    editorCategoryButtonTexture.mainTexture = categoryImage;
                    if (_loadedCategoryTexture != null) Destroy(_loadedCategoryTexture);
                    _loadedCategoryTexture = categoryImage;
                    categoryButtonLoadingObject.SetActive(false);
                }
                else
                {
                    // A missing file only shows the loading object here; the texture left over
                    // from ShapeAddedToCategory stays until an image arrives.
                    categoryButtonLoadingObject.SetActive(true);
                }
            }

            iTween.Stop(plusOne);
            plusOne.SetActive(false);
        }

        /// <summary>
        /// Called with the pack id of a freshly saved pack image. Any open grid button for that
        /// pack reloads from disk, and the main button refreshes when the current category is that
        /// pack's string, for example "_7" for pack 7.
        /// </summary>
        public void CategoryImageReceived(int packId)
        {
            foreach (var cb in _categoryButtons)
            {
                if (cb.packId == packId)
                {
                    cb.SetImageFromDisk();
                }
            }

            if (UserSettings.Instance.currentCategory == $"_{packId}")
            {
                RefreshUserCategories();
            }
        }

        /// <summary>
        /// A repeat of the current category is ignored unless forceUpdate is set.
        /// </summary>
        public void UserCategoryChanged(string newCategory, bool forceUpdate = false)
        {
            if (!forceUpdate && UserSettings.Instance.currentCategory == newCategory) return;

            // Visiting a category clears its unseen-shapes entry, and the badge hides once no
            // category has unseen shapes left.
            if (UserSettings.Instance.newShapesInCategory.ContainsKey(newCategory))
            {
                UserSettings.Instance.newShapesInCategory.Remove(newCategory);
                if (UserSettings.Instance.newShapesInCategory.Count == 0)
                {
                    newShapesBadge.SetActive(false);
                }
            }

            labelGoOnline.SetActive(false);
            
            // Thumbnail selection matches RefreshUserCategories, except that a missing disk image
            // leaves the current texture in place.
            if (ShapeExplorer.Instance.IsInternalCategory(newCategory) || newCategory == "_offline")
            {
                string companionString = "";
                if (LanguageManager.Instance.CurrentlyLoadedCulture != null && LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Contains("zh"))
                {
                    companionString = "_chinese";
                }
                else if (LanguageManager.Instance.CurrentlyLoadedCulture != null && LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("uk") && (newCategory != "Learn"))
                {
                    companionString = "_uk";
                }
                else if (LanguageManager.Instance.CurrentlyLoadedCulture != null && LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("es") && (newCategory != "Learn"))
                {
                    companionString = "_es";
                }
                editorCategoryButtonTexture.mainTexture = Resources.Load("internal_shape_packs/" + newCategory + "_shaper_small" + companionString) as Texture2D;
                categoryButtonLoadingObject.SetActive(false);
            }
            else
            {
                int packId = ShapeExplorer.Instance.GetCardPackIdFromCategoryString(newCategory);
                if (packId == -1)
                {
                    Debug.LogError($"pack id not found and not internal pack");
                }
                
                var packCategoryPath = $"{MakerAssets.PATH_UI_TEXTURES}shape_pack_small_{packId}.png";

                FileInfo f = new FileInfo(packCategoryPath);
                if (!f.Exists)
                {
                    f = new FileInfo(packCategoryPath.Replace(".png", ".jpg"));
                }
                if (f.Exists)
                {
                    FileStream stream = f.OpenRead();
                    byte[] allBytes = new byte[f.Length];
                    stream.Read(allBytes, 0, (int)f.Length);
                    stream.Close();
                    Texture2D categoryImage = new Texture2D(4, 4);
                    categoryImage.LoadImage(allBytes);
                    categoryImage.name = "ShapePanelManager category button";
                    editorCategoryButtonTexture.mainTexture = categoryImage;
                    if (_loadedCategoryTexture != null) Destroy(_loadedCategoryTexture);
                    _loadedCategoryTexture = categoryImage;
                    categoryButtonLoadingObject.SetActive(false);
                }
                else
                {
                    categoryButtonLoadingObject.SetActive(true);
                }
            }

            // Cached mesh ids for the category mean no lookup is needed. The category is stored,
            // and then shapes are populated for the current design's type, or -1 when no design is
            // loaded.
            if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey(newCategory))
            {
                UserSettings.Instance.currentCategory = newCategory;
                ShapeManager.Instance.StartCoroutine(PopulateAssets.Instance.PopulateShapes(false, (EnuDesignType)((ShapeManager.Instance.GetDesign() != null) ? (int)ShapeManager.Instance.GetDesign().designType : -1), true));
            }
            else
            {
                UserSettings.Instance.currentCategory = newCategory;
                
                // Offline or in image-maker mode, the list is built locally. It takes unlocked
                // meshes of this category whose base data loads, and keeps the ids MakerAssets
                // reports as available on the device.
                if (!SocialManager.Instance.m_bIsConnectedToInternet || SocialManager.Instance.isImageMaker)
                {
                    List<DataModelMesh> categoryMeshes = new List<DataModelMesh>();
                    foreach (var pair in MeshManager.Instance.Meshes)
                    {
                    
                        DataModelMesh mesh = pair.Value;
                        if (mesh.unlocked && mesh.category == newCategory)
                        {
                            if (mesh.GetBaseData(false))
                            {
                                categoryMeshes.Add(mesh);
                            }
                        }
                    }

                    var localShapesInCategory = MakerAssets.Instance.GetLocalMeshListForCategory(categoryMeshes, false);
                    if (localShapesInCategory.Count > 0)
                    {
                        if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey(newCategory))
                        {
                            HandleSocialEvents.Instance.meshInCategoriesIds.Remove(newCategory);
                        }

                        // Any cached entry is removed first because Dictionary.Add throws on a key
                        // that already exists; the shape list is then cleared before the new one
                        // is populated.
                        HandleSocialEvents.Instance.meshInCategoriesIds.Add(newCategory, new List<string>(localShapesInCategory));
                        PopulateAssets.Instance.ClearShapes(false,false);
                        StartCoroutine(PopulateAssets.Instance.PopulateShapes(false, (EnuDesignType)((ShapeManager.Instance.GetDesign() != null) ? (int)ShapeManager.Instance.GetDesign().designType : -1), true));
                    }
                    else
                    {
                        // With no local shapes, the list is emptied and marked as showing this
                        // category, and the user is told to go online.
                        PopulateAssets.Instance.ClearShapes(false, false);
                        PopulateAssets.Instance.displayedEditorCategory = newCategory;
                        if (localShapesInCategory.Count == 0)
                        {
                            labelGoOnline.SetActive(true);
                        }
                    }
                }
                else
                {
                    // Online, the server is asked for the category's meshes with replies going to
                    // the HandleSocialEvents object. The list is cleared and the loading indicator
                    // shown while the request is pending.
                    SocialManager.Instance.GetMeshInfoForCategory(newCategory, false, HandleSocialEvents.Instance.gameObject);
                    PopulateAssets.Instance.ClearShapes(false,false);
                    shapesLoadingIndicator.SetActive(true);
                }
            }
        }

        /// <summary>
        /// While the shape editor is on, pressing this button does not leave editing. If drawing is
        /// active, a save dialog opens instead; otherwise the button just stays selected.
        /// </summary>
        public void OnEditorButtonClicked(GameObject go = null)
        {
            if (ShapeEditor.IsShapeEditorEnabled)
            {
                if (!drawButton.isSelected)
                {
                    editorButton.ChangeSelection(true);
                }
                else
                {
                    editorButton.ChangeSelection(false);
                    ShapeEditor.Instance.ShowSaveDialog();
                }

            }
            else
            {
                // When the editor tab is selected, drawing mode or switch mode is turned off first
                // (drawing through OnDrawButtonClicked, which logs its analytics event). A new
                // shape edit is then started.
                if (editorButton.isSelected)
                {
                    if (drawButton.isSelected)
                    {
                        drawButton.ChangeSelection(false);
                        OnDrawButtonClicked(false);
                    }
                    else if (switchButton.isSelected)
                    {
                        switchButton.ChangeSelection(false);
                        if (headingDrawer != null)
                        {
                            headingDrawer.SetActive(true);
                        }
                        if (headingSwitch != null)
                        {
                            headingSwitch.SetActive(false);
                        }
                        drawerGridDisableOverlay.SetActive(false);
                    }

                    RefreshEditorPanel();
                }
            }
        }

        /// <summary>
        /// Reads the draw button's selection, which the UI has already toggled, as the mode to
        /// enter. AR is switched off before the panels change.
        /// </summary>
        public void OnDrawButtonClicked(bool supressAnalytics = false)
        {
            if (!supressAnalytics)
            {
                AnalyticsManager.Instance.LogEvent("Shaper:Button:Draw");
            }
        
            if (ARManager.Instance != null && ARManager.Instance.isAREnabled)
            {
                ARManager.Instance.ToggleActiveState(false);
            }

            ShapeEditor.Instance.drawShape = drawButton.isSelected;
            bool b = drawButton.isSelected;

            panelEditor.SetActive(b);

            // Leaving draw mode hides the drawing hint; panelEditor, the 3D shape list and the
            // menu items are toggled in opposite directions.
            if (!b) { ShapeEditor.Instance.drawInfo.SetActive(false); }

            if (ShapeManager.Instance.scrollViewShapes3DPanel)
                ShapeManager.Instance.scrollViewShapes3DPanel.SetActive(!b);

            foreach (GameObject gameobject in menuItems)
            {
                gameobject.SetActive(!b);
            }

            if (b)
            {
                // Entering draw mode deselects all shapes, starts a new shape with no id, shields
                // the tab buttons and hides the "press finish" prompt.
                ShapeManager.Instance.DeselectAllShapes();
                ShapeEditor.Instance.ClearShapeId();
                ShapeEditor.Instance.CreateOrEditShape(true);

                DesignManager.Instance.ToggleShieldOnTabButtons(true);

                ChallengeManager.Instance.pressFinishWhenDonePrompt.SetActive(false);
            }

            // In both directions, the view returns to bird's-eye and undo/redo are disabled, since
            // no edit history applies yet.
            ShapeManager.Instance.SetBirdsEyeView();
            ShapeEditor.Instance.undoButton.SetState("disabled");
            ShapeEditor.Instance.redoButton.SetState("disabled");
        }

        public void OnImportButtonClicked()
        {
            PopupManager.Instance.ShowShaperImportPopup();
            if (ARManager.Instance != null && ARManager.Instance.isAREnabled)
            {
                ARManager.Instance.ToggleActiveState(false);
            }
        }

        /// <summary>
        /// Sets the editor heading and starts a fresh shape edit with no id, which is the same
        /// start used when entering draw mode.
        /// </summary>
        void RefreshEditorPanel()
        {
            if (headingEditor != null)
            {
                headingEditor.text = "SHAPES - Draw a shape, then tap option on the right";
            }

            ShapeEditor.Instance.ClearShapeId();
            ShapeEditor.Instance.CreateOrEditShape(true);
        }

        /// <summary>
        /// Called when the advanced-controls toggle changes, so the shape manager re-evaluates its
        /// mode.
        /// </summary>
        public void OnAdvancedOptionsChanged()
        {
            ShapeManager.Instance.EvaluateMode();
        }

        /// <summary>
        /// Shows a localized message at the top of the screen when a disabled button is tapped.
        /// </summary>
        public void OnButtonTapWhenDisabled()
        {
            ShapeManager.Instance.ShowMessageAtTop(LanguageManager.Instance.GetTextValue("EditorScreenAdvancedFirst"));
        }

        /// <summary>
        /// Shows or hides every button in shaperExclusiveButtons together.
        /// </summary>
        public void EnableDisableShaperExclusiveButtons(bool enable)
        {
            foreach (GameObject button in shaperExclusiveButtons)
            {
                button.SetActive(enable);
            }
        }
    }
}
