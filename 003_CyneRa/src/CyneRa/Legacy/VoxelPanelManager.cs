/*
 * Runs the voxel editor's side panel: the button showing the current shape category, the pop-up
 * grid of category buttons, the empty-result and go-online notices, and the layout switch between
 * game and editing modes. One scene instance is reachable through Instance. Category changes go
 * through UserCategoryChanged, which updates UserSettings, picks a header image from Resources or
 * from a cached file, and then either shows shapes from known mesh ids, builds that id list from
 * local meshes when offline, or asks SocialManager for it. A language change only raises a flag,
 * and LateUpdate then moves the no-result labels and sprites for Arabic and restores the cached
 * layout afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class VoxelPanelManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake with no check for an existing instance, so the last VoxelPanelManager to
        /// wake is the one other code reaches.
        /// </summary>
        public static VoxelPanelManager Instance;

        /// <summary>
        /// SwitchVoxelPanel turns these off in game mode and on otherwise; enableForGame gets the
        /// opposite state.
        /// </summary>
        public GameObject[] disableForGame;
        public GameObject[] enableForGame;

        public Transform centerSection;

        [Header("shields")]
        public GameObject undoButtonShield;
        public GameObject redoButtonShield;
        public GameObject clearButtonShield;
        public GameObject finishButtonShield;

        [Header("Category buttons/panels")]
        public UITexture categoryButtonTexture;
        public GameObject categoryButtonLoadingObject;
        public GameObject categoryRootPanel;
        public UIGrid categoryButtonGrid;
        public UIScrollView categoryScrollView;
        public GameObject newShapesBadge;
        /// <summary>
        /// Buttons built by CategoryButtonPressed; they stay alive until CloseCategoryPanel
        /// destroys them and empties the list.
        /// </summary>
        private List<CategoryButton> _categoryButtons = new List<CategoryButton>();
        public GameObject noResultsObject;

        public GameObject finishButton;

        public GameObject colorsPanel;

        public GameObject shapesLoadingIndicator;

        public GameObject labelGoOnline;
        private Sequence _appearSequence;

        public GameObject noResultLbl1;
        public GameObject noResultLbl2;
        public GameObject noResultLbl3;
        public GameObject noResultLbl4;

        public GameObject noResultSprite1;
        public GameObject noResultSprite2;
        public GameObject noResultSprite3;

        /// <summary>
        /// Layout of the no-result labels as placed in the scene, cached in Start so LateUpdate can
        /// restore it after Arabic.
        /// </summary>
        private Vector3 originalLbl1Position;
        private Vector3 originalLbl2Position;
        private Vector3 originalLbl3Position;
        private Vector3 originalLbl4Position;

        /// <summary>
        /// Only the x component of these is applied; y and z come from each label's current
        /// position.
        /// </summary>
        public Vector3 requiredArabicLbl1Position;
        public Vector3 requiredArabicLbl2Position;
        public Vector3 requiredArabicLbl3Position;
        public Vector3 requiredArabicLbl4Position;

        /// <summary>
        /// Absolute NGUI anchor offsets applied to the no-result sprites while Arabic is active.
        /// </summary>
        public int requiredSprite1LeftAnchor;
        public int requiredSprite1RightAnchor;
        public int requiredSprite2LeftAnchor;
        public int requiredSprite2RightAnchor;
        public int requiredSprite3LeftAnchor;
        public int requiredSprite3RightAnchor;

        private int originalNoResultSprite1leftAnchor;
        private int originalNoResultSprite1RightAnchor;
        private int originalNoResultSprite2leftAnchor;
        private int originalNoResultSprite2RightAnchor;
        private int originalNoResultSprite3leftAnchor;
        private int originalNoResultSprite3RightAnchor; // Non-Arabic text need to be reverted order to look perfect so many variables

        /// <summary>
        /// Set by OnLanguageChanged and cleared by the next LateUpdate, so the layout work happens
        /// once per change, one frame later.
        /// </summary>
        private bool languageChanged = false;
        
        /// <summary>
        /// Lets LateUpdate restore the cached layout only when leaving Arabic; a switch between two
        /// other languages leaves the layout alone.
        /// </summary>
        private bool wasArabic = false;

        /// <summary>
        /// The texture last decoded from disk for the header button, kept so it can be destroyed
        /// when a newer one replaces it.
        /// </summary>
        private Texture2D _loadedCategoryTexture;


        void Awake()
        {
            Instance = this;
            // The handler only sets a flag, so subscribing this early is enough for LateUpdate to
            // pick up any later change.
            LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;
            // check if we already have shapes in the shape manager when this object activates, in which case
            // we don't need to display the loading indicator (this handles the case of undoing the whole edit)
            if (ReferenceManagerStart.Instance && ReferenceManagerStart.Instance.shape3DInVoxelGrid.transform.childCount > 0)
            {
                shapesLoadingIndicator.SetActive(false);
            }
            
        }

        private void Start()
        {
            // Caching happens here, before the first LateUpdate, so the originals are read before
            // any Arabic offsets are written over them.
            originalLbl1Position = noResultLbl1.transform.localPosition;
            originalLbl2Position = noResultLbl2.transform.localPosition;
            originalLbl3Position = noResultLbl3.transform.localPosition;
            originalLbl4Position = noResultLbl4.transform.localPosition;

            originalNoResultSprite1leftAnchor = noResultSprite1.GetComponent<UISprite>().leftAnchor.absolute;
            originalNoResultSprite1RightAnchor = noResultSprite1.GetComponent<UISprite>().rightAnchor.absolute;
            originalNoResultSprite2leftAnchor = noResultSprite2.GetComponent<UISprite>().leftAnchor.absolute;
            originalNoResultSprite2RightAnchor = noResultSprite2.GetComponent<UISprite>().rightAnchor.absolute;
            originalNoResultSprite3leftAnchor = noResultSprite3.GetComponent<UISprite>().leftAnchor.absolute;
            originalNoResultSprite3RightAnchor = noResultSprite3.GetComponent<UISprite>().rightAnchor.absolute;

                
            // Sets the header image for the saved category before the panel is first drawn.
            RefreshUserCategories();
            if (UserSettings.Instance.newBlocksInCategory.Count > 0)
            {
                // The badge is shown when at least one category has unseen blocks;
                // UserCategoryChanged hides it again once the last one is visited.
                newShapesBadge.SetActive(true);
            }

            // Raises the flag for the language already loaded, so the first LateUpdate applies the
            // right layout without waiting for a real change.
            OnLanguageChanged(LanguageManager.Instance);
        }

        private void OnEnable()
        {
        }

        private void LateUpdate()
        {
            if (languageChanged)
            {
                languageChanged = false;
                // For Arabic, each label keeps its y and z and takes the configured x, and each
                // sprite's left and right anchors take the configured absolute values.
                if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
                {
                    wasArabic = true;
                    // x position for arabic alignment
                    noResultLbl1.transform.localPosition = new Vector3(requiredArabicLbl1Position.x, noResultLbl1.transform.localPosition.y, noResultLbl1.transform.localPosition.z);
                    noResultLbl2.transform.localPosition = new Vector3(requiredArabicLbl2Position.x, noResultLbl2.transform.localPosition.y, noResultLbl2.transform.localPosition.z);
                    noResultLbl3.transform.localPosition = new Vector3(requiredArabicLbl3Position.x, noResultLbl3.transform.localPosition.y, noResultLbl3.transform.localPosition.z);
                    noResultLbl4.transform.localPosition = new Vector3(requiredArabicLbl4Position.x, noResultLbl4.transform.localPosition.y, noResultLbl4.transform.localPosition.z);

                    noResultSprite1.GetComponent<UISprite>().leftAnchor.absolute = requiredSprite1LeftAnchor;
                    noResultSprite1.GetComponent<UISprite>().rightAnchor.absolute = requiredSprite1RightAnchor;
                    noResultSprite2.GetComponent<UISprite>().leftAnchor.absolute = requiredSprite2LeftAnchor;
                    noResultSprite2.GetComponent<UISprite>().rightAnchor.absolute = requiredSprite2RightAnchor;
                    noResultSprite3.GetComponent<UISprite>().leftAnchor.absolute = requiredSprite3LeftAnchor;
                    noResultSprite3.GetComponent<UISprite>().rightAnchor.absolute = requiredSprite3RightAnchor;
    
                }
                else
                {
                    if (wasArabic)
                    {
                        wasArabic = false;
                        
                        // x position for english alignment
                        noResultLbl1.transform.localPosition = originalLbl1Position;
                        noResultLbl2.transform.localPosition = originalLbl2Position;
                        noResultLbl3.transform.localPosition = originalLbl3Position;
                        noResultLbl4.transform.localPosition = originalLbl4Position;
                        
                        noResultSprite1.GetComponent<UISprite>().leftAnchor.absolute = originalNoResultSprite1leftAnchor;
                        noResultSprite1.GetComponent<UISprite>().rightAnchor.absolute = originalNoResultSprite1RightAnchor;
                        noResultSprite2.GetComponent<UISprite>().leftAnchor.absolute = originalNoResultSprite2leftAnchor;
                        noResultSprite2.GetComponent<UISprite>().rightAnchor.absolute = originalNoResultSprite2RightAnchor;
                        noResultSprite3.GetComponent<UISprite>().leftAnchor.absolute = originalNoResultSprite3leftAnchor;
                        noResultSprite3.GetComponent<UISprite>().rightAnchor.absolute = originalNoResultSprite3RightAnchor;
                    }
                }

            }
        }

        public void OnLanguageChanged(LanguageManager thisLanguageManager)
        {
            languageChanged = true;
        }


        /// <summary>
        /// Builds one button per entry in userCategoriesVoxel, marks the current one selected, and
        /// animates them in. Each button scales to 1 over 0.33 s with a 0.01 s stagger, so the
        /// tenth button (delayCounter 9) starts at 0.09 s. Calling this again without
        /// CloseCategoryPanel adds a second set of buttons to the grid and to _categoryButtons.
        /// </summary>
        public void CategoryButtonPressed()
        {
            categoryRootPanel.SetActive(true);
            ReferenceManagerStart.Instance.blockSizePanel.SetActive(false);
            MasterAudio.PlaySoundAndForget("OpenShapePacks");

            _appearSequence = DOTween.Sequence();

            int delayCounter = 0;
            foreach (string category in UserSettings.Instance.userCategoriesVoxel)
            {
                // NGUITools.AddChild parents the new prefab instance under the grid.
                GameObject categoryButtonObj = NGUITools.AddChild(categoryButtonGrid.gameObject, ReferenceManagerStart.Instance.categoryButtonPrefab);
                CategoryButton categoryButton = categoryButtonObj.GetComponent<CategoryButton>();
                categoryButton.SetCategory(category);
                categoryButton.module = EnuDesignType.Voxel;
                if (UserSettings.Instance.currentCategoryVoxel == category) categoryButton.Select();

                _categoryButtons.Add(categoryButton);

                // Only downloaded packs have pack data and a remote image; internal categories
                // keep whatever the prefab shows.
                if (!ShapeExplorer.Instance.IsInternalCategory(category))
                {
                    foreach (ShapeExplorer.ShapePackData packData in UserSettings.Instance.blockPackDatas)
                    {
                        if (packData.packCategory == category)
                        {
                            // Takes the first pack data whose packCategory matches; e.g. orderBy 3
                            // names the button "pack3". A pack with no match keeps the prefab's
                            // name and packId.
                            categoryButtonObj.name = "pack" + packData.orderBy;
                            categoryButton.packId = packData.packId;
                            break;
                        }
                    }

                    // The coroutine runs on ShapeExplorer rather than on this component.
                    ShapeExplorer.Instance.StartCoroutine(ShapeExplorer.Instance.LoadPackImage(categoryButton));
                }


                _appearSequence.Join(categoryButton.contentScaler.DOScale(1f, 0.33f).SetEase(Ease.OutBack)
                    .SetDelay(delayCounter * 0.01f));
                delayCounter++;
            }

            _appearSequence.Play();

            StartCoroutine(RepositionCategoryGrid());
        }

        /// <summary>
        /// Waits one frame before repositioning the grid, then another before resetting the scroll
        /// view, so the view measures the grid after its new layout.
        /// </summary>
        private IEnumerator RepositionCategoryGrid()
        {
            yield return null;
            categoryButtonGrid.Reposition();
            yield return null;
            categoryScrollView.ResetPosition();
        }

        public void CloseCategoryPanel()
        {
            // Acts only while the panel is open, so calling it again is a no-op and will not bring
            // the block size panel back twice.
            if (categoryRootPanel.activeSelf == true)
            {
                categoryRootPanel.SetActive(false);
                ReferenceManagerStart.Instance.blockSizePanel.SetActive(true);

                foreach (CategoryButton categoryButton in _categoryButtons)
                {
                    Destroy(categoryButton.gameObject);
                }

                _categoryButtons.Clear();
            }
        }

        /// <summary>
        /// Called when a pack image arrives on disk. Every listed button with that packId reloads
        /// its image. If the current category is that pack's string, e.g. packId 42 and category
        /// "_42", the header button is refreshed too, because its image file now exists.
        /// </summary>
        public void CategoryImageReceived(int packId)
        {
            foreach (CategoryButton categoryButton in _categoryButtons)
            {
                if (categoryButton.packId == packId)
                {
                    categoryButton.SetImageFromDisk();
                }
            }

            if (UserSettings.Instance.currentCategoryVoxel == "_" + packId)
            {
                RefreshUserCategories();
            }
        }

        /// <summary>
        /// Sets the header button image for the stored category without changing the category or
        /// the shapes shown.
        /// </summary>
        public void RefreshUserCategories()
        {
            string category = UserSettings.Instance.currentCategoryVoxel;

            // An empty setting falls back to the first internal pack's category, so
            // blockerInternalPackDatas must hold at least one entry.
            if (category == "") category = ShapeExplorer.Instance.blockerInternalPackDatas[0].packCategory;

            if (ShapeExplorer.Instance.IsInternalCategory(category) || category == "_offline")
            {
                // Picks a localized image variant from the language code. The first matching test
                // wins, and any other language or no loaded culture keeps the empty suffix. For
                // example, category "_mine" with code "es" loads
                // "internal_shape_packs/_mine_blocker_small_es".
                string suffix = "";
                if (LanguageManager.Instance.CurrentlyLoadedCulture != null &&
                    LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Contains("zh"))
                {
                    suffix = "_chinese";
                }
                else if (LanguageManager.Instance.CurrentlyLoadedCulture != null &&
                         LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("uk"))
                {
                    suffix = "_uk";
                }
                else if (LanguageManager.Instance.CurrentlyLoadedCulture != null &&
                         LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("es"))
                {
                    suffix = "_es";
                }

                categoryButtonTexture.mainTexture =
                    Resources.Load("internal_shape_packs/" + category + "_blocker_small" + suffix) as Texture2D;
                categoryButtonLoadingObject.SetActive(false);

                // When the cached id list for "_mine" exists but is empty, the no-results notice
                // is shown here and the method returns early.
                if (category == "_mine" && HandleSocialEvents.Instance.meshInVoxelCategoriesIds.ContainsKey("_mine")
                                        && HandleSocialEvents.Instance.meshInVoxelCategoriesIds["_mine"].Count == 0)
                {
                    shapesLoadingIndicator.SetActive(false);
                    noResultsObject.SetActive(true);
                    return;
                }
            }
            else
            {
                int packId = ShapeExplorer.Instance.GetCardPackIdFromCategoryString(category);
                // A failed lookup only logs; the method goes on and looks for
                // "block_pack_small_-1".
                if (packId == -1)
                {
                    Debug.LogError("pack id not found and not internal pack");
                }

                // Tries the .png file first and then the same name with .jpg.
                string path = MakerAssets.PATH_UI_TEXTURES + ("block_pack_small_" + packId + ".png");
                System.IO.FileInfo infoFile = new System.IO.FileInfo(path);
                if (!infoFile.Exists)
                {
                    infoFile = new System.IO.FileInfo(path.Replace(".png", ".jpg"));
                }

                if (infoFile.Exists)
                {
                    var stream = infoFile.OpenRead();
                    // Reads the whole file into one buffer, then LoadImage decodes it and resizes
                    // the 4x4 placeholder texture to the image's real size.
                    byte[] readBinaryData = new byte[infoFile.Length];
                    stream.Read(readBinaryData, 0, (int) infoFile.Length);
                    stream.Close();
                    Texture2D tex2d = new Texture2D(4, 4);
                    tex2d.LoadImage(readBinaryData);
                    tex2d.name = "VoxelPanelManager category button";
                    categoryButtonTexture.mainTexture = tex2d;
                    // Destroys the previously decoded texture before keeping the new one, so
                    // repeated refreshes hold at most one disk-loaded texture from this component.
                    if (_loadedCategoryTexture != null) Destroy(_loadedCategoryTexture);
                    _loadedCategoryTexture = tex2d;
                    categoryButtonLoadingObject.SetActive(false);
                }
                else
                {
                    // No file yet: the button is blanked and the loading object is shown until
                    // CategoryImageReceived triggers another refresh.
                    categoryButtonTexture.mainTexture = null;
                    categoryButtonLoadingObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Switches the voxel category and updates the header image, new-blocks badge, notices and
        /// shape list. Unless forceUpdate is set, choosing the category that is already current
        /// does nothing.
        /// </summary>
        public void UserCategoryChanged(string newCategory, bool forceUpdate = false)
        {
            if (!forceUpdate && UserSettings.Instance.currentCategoryVoxel == newCategory)
            {
                return;
            }

            // check if this pack has any new blocks
            if (UserSettings.Instance.newBlocksInCategory.ContainsKey(newCategory))
            {
                // Visiting a category clears its new-blocks mark; the badge is hidden only when no
                // category has one left.
                UserSettings.Instance.newBlocksInCategory.Remove(newCategory);
                if (UserSettings.Instance.newBlocksInCategory.Count == 0)
                {
                    newShapesBadge.SetActive(false);
                }
            }

            // Both notices are hidden first; the branches below turn one back on only when it
            // applies.
            noResultsObject.SetActive(false);
            labelGoOnline.SetActive(false);
            if (ShapeExplorer.Instance.IsInternalCategory(newCategory) || newCategory == "_offline")
            {
                string suffix = "";
                if (LanguageManager.Instance.CurrentlyLoadedCulture != null &&
                    LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Contains("zh"))
                {
                    suffix = "_chinese";
                }
                else if (LanguageManager.Instance.CurrentlyLoadedCulture != null &&
                         LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("uk"))
                {
                    suffix = "_uk";
                }
                else if (LanguageManager.Instance.CurrentlyLoadedCulture != null &&
                         LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("es"))
                {
                    suffix = "_es";
                }

                // Same image choice as RefreshUserCategories: Resources path built from the
                // category and the language suffix.
                categoryButtonTexture.mainTexture =
                    Resources.Load("internal_shape_packs/" + newCategory + "_blocker_small" + suffix) as Texture2D;
                categoryButtonLoadingObject.SetActive(false);
            }
            else
            {
                int packId = ShapeExplorer.Instance.GetCardPackIdFromCategoryString(newCategory);
                if (packId == -1)
                {
                    Debug.LogError("pack id not found and not internal pack");
                }

                string path = MakerAssets.PATH_UI_TEXTURES + ("block_pack_small_" + packId + ".png");
                System.IO.FileInfo infoFile = new System.IO.FileInfo(path);
                if (!infoFile.Exists)
                {
                    infoFile = new System.IO.FileInfo(path.Replace(".png", ".jpg"));
                }

                if (infoFile.Exists)
                {
                    var stream = infoFile.OpenRead();
                    byte[] readBinaryData = new byte[infoFile.Length];
                    stream.Read(readBinaryData, 0, (int) infoFile.Length);
                    stream.Close();
                    Texture2D tex2d = new Texture2D(4, 4);
                    tex2d.LoadImage(readBinaryData);
                    tex2d.name = "VoxelPanelManager category button";
                    categoryButtonTexture.mainTexture = tex2d;
                    if (_loadedCategoryTexture != null) Destroy(_loadedCategoryTexture);
                    _loadedCategoryTexture = tex2d;
                    categoryButtonLoadingObject.SetActive(false);
                }
                else
                {
                    // Unlike RefreshUserCategories, this keeps the previous texture in place and
                    // only shows the loading object.
                    categoryButtonLoadingObject.SetActive(true);
                }
            }

            // A category whose mesh id list is already cached is shown from that list without any
            // network request.
            if (HandleSocialEvents.Instance.meshInVoxelCategoriesIds.ContainsKey(newCategory))
            {
                UserSettings.Instance.currentCategoryVoxel = newCategory;

                if (HandleSocialEvents.Instance.meshInVoxelCategoriesIds[newCategory].Count > 0)
                {
                    // Non-empty list: PopulateShapes builds the shapes, reading the category from
                    // the currentCategoryVoxel set just above.
                    StartCoroutine(
                        PopulateAssets.Instance.PopulateShapes(false, EnuDesignType.Voxel));
                }
                else
                {
                    // Empty list: the shape area is cleared and marked as showing this category,
                    // so it is not treated as still loading.
                    PopulateAssets.Instance.ClearShapes(false, true);
                    PopulateAssets.Instance.displayedEditorCategoryVoxel = newCategory;
                    shapesLoadingIndicator.SetActive(false);
                    // An empty "_mine" shows the no-results notice, and any other empty category
                    // shows the go-online label when there is no connection.
                    if (newCategory == "_mine")
                    {
                        noResultsObject.SetActive(true);
                        return;
                    }

                    if (!SocialManager.Instance.m_bIsConnectedToInternet)
                    {
                        labelGoOnline.SetActive(true);
                        return;
                    }
                }
            }
            else
            {
                // The category is stored before either branch, so the offline fill and the later
                // network reply both see it as current.
                UserSettings.Instance.currentCategoryVoxel = newCategory;

                if (!SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    List<DataModelMesh> unlockedMeshes = new List<DataModelMesh>();
                    foreach (KeyValuePair<string, DataModelMesh> meshPair in MeshManager.Instance.Meshes)
                    {
                        DataModelMesh meshInfo = meshPair.Value;
                        // Offline, only meshes that are unlocked, belong to this category and
                        // return true from GetBaseData are candidates.
                        if (meshInfo.unlocked && meshInfo.category == newCategory && meshInfo.GetBaseData() == true)
                        {
                            unlockedMeshes.Add(meshInfo);
                        }
                    }
                    
                    List<string> localMeshesForCategory = MakerAssets.Instance.GetLocalMeshListForCategory(unlockedMeshes);
                    
                    if (localMeshesForCategory.Count > 0)
                    {
                        // Dictionary.Add throws on an existing key, so any old entry is removed
                        // before the local list is added under the same key.
                        if (HandleSocialEvents.Instance.meshInVoxelCategoriesIds.ContainsKey(newCategory))
                        {
                            HandleSocialEvents.Instance.meshInVoxelCategoriesIds.Remove(newCategory);
                        }

                        HandleSocialEvents.Instance.meshInVoxelCategoriesIds.Add(newCategory,
                            new List<string>(localMeshesForCategory));

                        PopulateAssets.Instance.ClearShapes(false);
                        StartCoroutine(PopulateAssets.Instance.PopulateShapes(false, EnuDesignType.Voxel));
                    }
                    else
                    {
                        // No local meshes: the area is cleared and the go-online label is shown.
                        PopulateAssets.Instance.ClearShapes(false);
                        PopulateAssets.Instance.displayedEditorCategoryVoxel = newCategory;
                        if (localMeshesForCategory.Count == 0)
                        {
                            labelGoOnline.SetActive(true);
                            return;
                        }
                    }
                }
                else
                {
                    // Online: the request is sent with HandleSocialEvents' object, and the shapes
                    // are cleared and the loading indicator shown until data comes back.
                    SocialManager.Instance.GetMeshInfoForVoxelCategory(newCategory, false,
                        HandleSocialEvents.Instance.gameObject);
                    PopulateAssets.Instance.ClearShapes(false);
                    shapesLoadingIndicator.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Passing true shows the game-mode objects, hides the editing ones and the block size
        /// panel, and moves the center section to y -53; passing false reverses this and uses y
        /// -316.
        /// </summary>
        public void SwitchVoxelPanel(bool game)
        {
            foreach (GameObject obj in enableForGame)
            {
                obj.SetActive(game);
            }

            foreach (GameObject obj in disableForGame)
            {
                obj.SetActive(!game);
            }

            // Assigning a Vector2 to localPosition sets z to 0.
            centerSection.localPosition = new Vector2(centerSection.localPosition.x, game ? -53 : -316);
            ReferenceManagerStart.Instance.blockSizePanel.gameObject.SetActive(!game);
        }
    }
}
