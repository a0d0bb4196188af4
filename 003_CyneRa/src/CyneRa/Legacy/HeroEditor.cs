/*
 * Runs the hero editor screen. It keeps a cache of part meshes per slot in meshesBySlot, where
 * null means a slot is not loaded yet. Selecting a slot tab either shows the cached list in the
 * current infinite scroller or starts a load. Aura and pose lists come from MeshManager, offline
 * slots use the default meshes, and other slots ask the server and are shown later through
 * SlotMeshesReceived. The class also checks the price input when it loses focus, toggles delete
 * mode on part buttons and loads saved skin and hair colours from PlayerPrefs. Awake must run
 * first, because it sets the static Instance and creates the slot map that the other methods
 * index.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

using PaintIn3D;

namespace CyneRa.Legacy
{
    public partial class HeroEditor : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake. PopulateDefaultHeroMeshes reads its material map through this reference
        /// rather than through this.
        /// </summary>
        public static HeroEditor Instance;

        public string defaultVoice = "AnonymousEnglishNeutral";

        public TextFx.TextFxNGUI heroPartText;

        public GameObject genericHeroPrefab;

        public Transform avatarOffScreenTransform;
        public Transform avatarOnScreenTransform;
        public Transform avatarBottomLeftScreenTransform;
        public Transform avatarIncomingCommentTransform;
        public Light commenterLight;

        
        /// <summary>
        /// The warning is shown through ShowMinimumPriceWarning when PriceInputDeselected resets a
        /// price that is too low. The detail labels are refreshed by UpdateMinimumPriceDetailLabel
        /// whenever the detail panel is active.
        /// </summary>
        public GameObject minimumPriceWarningPanel;
        public GameObject minimumPriceDetailPanel;
        public UILabel minimumPriceWarningLabel;
        public UILabel minimumPriceDetailedWarningLabel;
        public UILabel minimumPriceDetailPartsLabel;
        public UILabel minimumPriceDetailPartsPriceLabel;
        public UILabel minimumPriceDetailPartsCostLabel;
        public UILabel minimumPriceDetailPartsProfitLabel;
        public UILabel minimumPriceDetailPartsSellPriceLabel;
        public UILabel minimumPriceDetailPartsSellProfitLabel;
        public UILabel minimumPriceDetailPartsYouGetLabel;

        public GameObject partNotForSalePanel;
        public GameObject partNotForSaleInfoPrefab;
        public UIScrollView partNotForSaleScrollView;
        public UIGrid partNotForSaleGrid;

        public GameObject upButton;
        public GameObject downButton;
        public GameObject upDownButtonParent;
        public Transform tabButtonParent;

        public GameObject partLoadingIndicatorPrefab;

        public Material transparentMaterial;

        /// <summary>
        /// Awake and ClearDrawers add a null entry for each mesh type from HeroHair to HeroSound
        /// that PartHasMeshes accepts, so HeroSkin and HeroHandExtended are never keys. A null list
        /// means not loaded, and SlotSelected then loads it. An empty list means loaded, with no
        /// parts.
        /// </summary>
        public Dictionary<DataModel.MeshType, List<DataModelMesh>> meshesBySlot;
        // Declared in no piece: the part materials of owned hero-part designs, by design id and slot. Nothing
        // fills it, so owned designs are not added to the slot lists.
        public Dictionary<string, Dictionary<DataModel.MeshType, Material>> heroPartMaterialsByDesignIdAndType = new Dictionary<string, Dictionary<DataModel.MeshType, Material>>();
        public UIButtonSelectable showHidePartsButton;
        public GameObject paintSubPanel;
        public GameObject stickerSubPanel;
        public UITexture[] stickerButtonTextures;
        public Texture2D removePartTexture;

        private HeroLookSavePanelUI _heroLookSavePanelUI;

        public HeroLookSavePanelUI HeroLookSavePanelUI
        {
            get
            {
                // Unity's bool test on an object is false both for null and for a destroyed
                // object, so a destroyed panel is created again. The prefab is added under the
                // mesh title panel's parent, so meshTitlePanel must be assigned before the first
                // read.
                if (!_heroLookSavePanelUI)
                    _heroLookSavePanelUI = NGUITools.AddChild(meshTitlePanel.transform.parent.gameObject, Resources.Load("Prefabs/HeroLookSavePanel") as GameObject).GetComponent<HeroLookSavePanelUI>();

                return _heroLookSavePanelUI;
            }
        }

        public AssetBundleLoader assetBundleLoader;

        public UIButtonSelectable[] slotTabButtons;

        public Material customCostumeMat;
        public Material regularCostumeMat;

        public GameObject createPartShield;
        public GameObject editPartShield;
        public GameObject duplicatePartShield;
        public GameObject[] shopButtonShields;
        public GameObject paintComponentParent;
        public P3dPaintSphere circleBrush, eraserBrush;
        public P3dPaintDecal squareBrush, sprayBrush, stickerBrush;
        public Texture2D paintTexture;

        public GameObject meshTitlePanel;
        public UIInput meshTitleInput;
        public UIInput meshPriceInput;
        /// <summary>
        /// A value of 0 turns off the minimum check in PriceInputDeselected. Negative or empty
        /// prices are still reset to this value.
        /// </summary>
        private int _meshMinimumPrice = 0;

        public UILabel slotHeaderLabel;

        public GameObject notForSaleObject;

        public GameObject[] undoButtonShields;
        public GameObject[] redoButtonShields;
        public GameObject[] clearButtonShields;
        public GameObject[] finishButtonShields;

        public GameObject finishButton;

        public GameObject[] buyButtonLocks;

        public GameObject hairTabButton;
        public GameObject itemsUiPanel;
        public GameObject actionButtonsPanel;
        public GameObject colourButtonParent;

        public UIButtonSelectable hairSortButton, defaultSkinColourButton;
        public GameObject[] partLoadingIndicators;

        public Transform sortButtonParent;

        public GameObject buyButtonObject;

        public int tweenFinishCount;

        public string selectedCategory = "TypeLooks";

        public UIButtonSelectable lookButton, skinButton;

        public GameObject looksShield;

        /// <summary>
        /// CurrentScroller picks lookScroller for the look slot and partScroller for every other
        /// slot.
        /// </summary>
        public InfiniteScroll partScroller, lookScroller;
        public UIScrollView partGrid;

        public GameObject partButtonPrefab;

        /// <summary>
        /// Flipped only by ToggleDeleteOnHeroPartButtons. While it is true, eligible part buttons
        /// show their delete panels and the clear button acts as a back button.
        /// </summary>
        public bool _showingDeleteOnPartButtons { get; private set; }

        /// <summary>
        /// True while any mesh uid still has mount requests queued by QueueHeroPartFetch.
        /// </summary>
        public bool IsFetchingParts()
        {
            return _fetchingPartsForHero.Count > 0;
        }

        /// <summary>
        /// Groups mount requests by mesh uid, so one part load can serve several heroes or mount
        /// points. A hero and override pair that is already queued is not added twice. For example,
        /// queuing (A, H, HeroHead) twice leaves one entry, while (A, H, HeroRightHand) adds a
        /// second.
        /// </summary>
        private void QueueHeroPartFetch(string meshUid, Hero hero, DataModel.MeshType mountPointOverride)
        {
            List<HeroPartMountInfo> infosForUid;

            if (!_fetchingPartsForHero.TryGetValue(meshUid, out infosForUid))
            {
                infosForUid = new List<HeroPartMountInfo>();
                _fetchingPartsForHero.Add(meshUid, infosForUid);
            }

            if (!infosForUid.Any(info => info.heroToUse == hero && info.mountPointOverride == mountPointOverride))
                infosForUid.Add(new HeroPartMountInfo(hero, mountPointOverride));
        }

        /// <summary>
        /// Only these two types return false. Skin is edited through the skin panel, and the
        /// extended hand uses the right hand's list.
        /// </summary>
        public static bool PartHasMeshes(DataModel.MeshType m)
        {
            return m != DataModel.MeshType.HeroHandExtended && m != DataModel.MeshType.HeroSkin;
        }

        #region unity
        void Awake()
        {
            Instance = this;
            // IsHeroEmpty counts the hero as having parts if any of these 17 entries is not null.
            displayedParts = new GameObject[17];
            LoadLocalSkinAndHairColourPalette();
            // Throws if the finish panel has no UIButton child, because GetComponentInChildren
            // then returns null.
            heroFinishButton = heroFinishPanel.GetComponentInChildren<UIButton>().gameObject;
            // NGUI binds this handler by method name, so the string must stay the same as the
            // PriceInputSelected method's name.
            meshPriceInput.onSelect.Add(new EventDelegate(this, "PriceInputSelected"));
            meshesBySlot = new Dictionary<DataModel.MeshType, List<DataModelMesh>>();
            // Every slot starts as null (not loaded). SlotSelected relies on the key existing and
            // on null meaning it must load that slot.
            for (int i = (int)DataModel.MeshType.HeroHair; i <= (int)DataModel.MeshType.HeroSound; i++)
            {
                if (PartHasMeshes((DataModel.MeshType)i))
                    meshesBySlot.Add((DataModel.MeshType)i, null);
            }

            meshPriceInput.onDeselect.Add(new EventDelegate(PriceInputDeselected));
        }

        private bool _showingDefaultMeshes = false;
        void Start()
        {
            // Renderer.material gives the renderer its own material instance, so later changes to
            // _heroMat affect only this editor hero.
            _heroMat = ReferenceManagerSplash.Instance.editorHero.GetComponentInChildren<Renderer>().material;
            slotHeaderLabel.text = GetFriendlySlotName(selectedSlot);
        }
        #endregion

        #region public methods

        /// <summary>
        /// Turned on when GetMeshPartsForSlot starts a server request, and turned off when a slot's
        /// list is filled or shown from cache.
        /// </summary>
        public void ToggleScrollLoadingIndicators(bool visible)
        {
            for (int i = 0; i < partLoadingIndicators.Length; ++i)
                partLoadingIndicators[i].SetActive(visible);
        }

        /// <summary>
        /// The up and down buttons swap, so only one is visible. Up puts the tab row at y 0, and
        /// Down moves it to y 108.
        /// </summary>
        public void UpButtonPressed()
        {
            upButton.SetActive(false);
            tabButtonParent.localPosition = new Vector2(tabButtonParent.localPosition.x, 0f);
            downButton.SetActive(true);
        }

        public void DownButtonPressed()
        {
            downButton.SetActive(false);
            tabButtonParent.localPosition = new Vector2(tabButtonParent.localPosition.x, 108f);
            upButton.SetActive(true);
        }

        /// <summary>
        /// Only leaves delete mode. When delete mode is already off, it does nothing.
        /// </summary>
        public void HideDeleteOnHeroParts()
        {
            if (_showingDeleteOnPartButtons)
                ToggleDeleteOnHeroPartButtons();
        }

        public void ToggleDeleteOnHeroPartButtons()
        {
            // While a popup tutorial is active, delete mode can be turned off but not on.
            if (PopupTutorials.Instance.PopupTutorialActive && !_showingDeleteOnPartButtons)
                return;

            _showingDeleteOnPartButtons = !_showingDeleteOnPartButtons;

            // Walks only the direct children of the current scroller, which are the visible part
            // buttons.
            foreach (Transform partButton in CurrentScroller.transform)
            {
                HeroPartButton hpb = partButton.GetComponent<HeroPartButton>();

                // A delete panel appears only on the user's own designs. The button needs a design
                // uid, a part user id other than -1 and a part that is not rewarded. Leaving
                // delete mode hides every panel.
                if (hpb != null && hpb.GetPartId != "clear")
                    hpb.deletePanel.SetActive(_showingDeleteOnPartButtons && !string.IsNullOrEmpty(hpb.GetDesignUid) && hpb.GetPartUserId != -1 && !IsRewardedPart(hpb.GetDesignUid));
                else if (hpb != null && hpb.GetPartId == "clear")
                {
                    // In delete mode the clear button becomes a back button: its clear sprite and
                    // listed objects hide, and the back icon shows. Leaving delete mode reverses
                    // this.
                    hpb.clearSprite.gameObject.SetActive(!_showingDeleteOnPartButtons);
                    hpb.backIconObject.SetActive(_showingDeleteOnPartButtons);

                    foreach (GameObject go in hpb.disableForBackButton)
                        go.SetActive(!_showingDeleteOnPartButtons);
                }
            }
        }
        #endregion

        /// <summary>
        /// Depends on selectedSlot, so changing the slot changes which scroller every later call
        /// touches.
        /// </summary>
        public InfiniteScroll CurrentScroller { get { return selectedSlot == DataModel.MeshType.HeroLook ? lookScroller : partScroller; } }

        public GameObject heroPanel;
        public GameObject skinPanel;
        public GameObject partPanel;
        public GameObject paintPanel;
        public GameObject lookPanel;
        public bool savingLook = false;
        public bool leavingCustomPart;

        public Transform skinButtonParent;
        public Color[] hairColours;
        public Color selectedSkinColour;
        public Color selectedHairColour;
        public List<string> loadingParts;

        private Material _heroMat;
        public Material heroBackgroundMaterial;
        public Material WhiteMaterialForSnapshot;

        private void PriceInputDeselected()
        {
            Debug.LogFormat("MESHPANEL: PriceInputDeselected - _notForSaleParts.Count > 0 = {0}, meshPriceInput.value = {1}", (_notForSaleParts.Count > 0).ToString(), meshPriceInput.value);
            // Parts that are not for sale take priority. The price entry is hidden and those parts
            // are listed instead of checking the price.
            if (_notForSaleParts.Count > 0)
            {
                notForSaleObject.SetActive(true);
                meshPriceInput.label.gameObject.SetActive(false);
                meshTitlePanel.SetActive(false);
                ShowNotForSalePartsPanel(_notForSaleParts);
            }
            else
            {
                try
                {
                    // The empty check runs first, so int.Parse never sees an empty string here.
                    // Text that is not a number (a lone minus) or too large a number is reset to
                    // the minimum below.
                    if (meshPriceInput.value == string.Empty || int.Parse(meshPriceInput.value) < 0 || (_meshMinimumPrice > 0 && int.Parse(meshPriceInput.value) < _meshMinimumPrice))
                    {
                        // With a minimum of 50, typing 30 lands here: the box becomes 50 and the
                        // warning shows. With a minimum of 0, typing -5 becomes 0.
                        meshPriceInput.value = _meshMinimumPrice.ToString();
                        ShowMinimumPriceWarning();
                    }
                }
                catch (Exception e) when (e is OverflowException || e is FormatException)
                {
                    // A number that cannot be parsed is reset to the same minimum, but no warning
                    // panel is shown.
                    meshPriceInput.value = _meshMinimumPrice.ToString();
                }

                // Runs after either path, so the detail breakdown matches the corrected price.
                if (minimumPriceDetailPanel.activeSelf)
                    UpdateMinimumPriceDetailLabel();
            }
        }

        public ColourPreset selectedPreset;
        public ColourPreset[] presetColourButtons;
        public GameObject[] presetSelectedParents;

        public GameObject[] displayedParts;

        [HideInInspector]
        public bool goToEditHero;
        public GameObject editorHeroPrefab;

        [HideInInspector]
        public DataModel.DataModelHero originalHeroData;

        public DesignInfo CurrentCostumeDesign { get; private set; }

        /// <summary>
        /// Skin swatches are keyed by button name. A child named X reads HeroSkinColour_X and tints
        /// its first child's UISprite, so renaming a button loses its saved colour. Hair colours
        /// are keyed by index, so hairColours[2] reads HeroHairColour_2. Keys that are missing
        /// leave the colour set in the inspector.
        /// </summary>
        private void LoadLocalSkinAndHairColourPalette()
        {
            for (int i = 0; i < skinButtonParent.childCount; i++)
            {
                Transform t = skinButtonParent.GetChild(i);
                string tName = t.name;

                if (PlayerPrefs.HasKey("HeroSkinColour_" + tName))
                {
                    int palette = PlayerPrefs.GetInt("HeroSkinColour_" + tName);
                    t.GetChild(0).GetComponent<UISprite>().color = ColorPicker.IntToColor(palette);

                }
            }

            for (int i = 0; i < hairColours.Length; i++)
            {
                if (PlayerPrefs.HasKey("HeroHairColour_" + i.ToString()))
                {
                    int palette = PlayerPrefs.GetInt("HeroHairColour_" + i.ToString());
                    hairColours[i] = ColorPicker.IntToColor(palette);
                }
            }
        }

        /// <summary>
        /// Gives the labels for slot headers. Right hand and extended hand share one label. Any
        /// type not listed, including HeroLook, falls back to the looks label.
        /// </summary>
        public string GetFriendlySlotName(DataModel.MeshType meshType)
        {
            var lm = global::SmartLocalization.LanguageManager.Instance;

            if (meshType == DataModel.MeshType.HeroSkin) return lm.GetTextValue("HeroTypeSkin");
            if (meshType == DataModel.MeshType.HeroBack) return lm.GetTextValue("HeroTypeBackExtended");
            if (meshType == DataModel.MeshType.HeroHandExtended) return lm.GetTextValue("HeroTypeHandExtended");
            if (meshType == DataModel.MeshType.HeroRightHand) return lm.GetTextValue("HeroTypeHandExtended");
            if (meshType == DataModel.MeshType.HeroAura) return lm.GetTextValue("HeroTypeAuras");
            if (meshType == DataModel.MeshType.HeroBase) return lm.GetTextValue("HeroTypeBases");
            if (meshType == DataModel.MeshType.HeroCostume) return lm.GetTextValue("HeroTypeCostumes");
            if (meshType == DataModel.MeshType.HeroHead) return lm.GetTextValue("HeroTypeHeadExtended");
            if (meshType == DataModel.MeshType.HeroHair) return lm.GetTextValue("HeroTypeHair");
            if (meshType == DataModel.MeshType.HeroEye) return lm.GetTextValue("HeroTypeEyes");
            if (meshType == DataModel.MeshType.HeroNose) return lm.GetTextValue("HeroTypeNoses");
            if (meshType == DataModel.MeshType.HeroMouth) return lm.GetTextValue("HeroTypeMouths");
            if (meshType == DataModel.MeshType.HeroEar) return lm.GetTextValue("HeroTypeEars");
            if (meshType == DataModel.MeshType.HeroBeard) return lm.GetTextValue("HeroTypeBeardExtended");
            if (meshType == DataModel.MeshType.HeroPose) return lm.GetTextValue("HeroTypePoses");
            if (meshType == DataModel.MeshType.HeroSound) return lm.GetTextValue("HeroTypeSound");

            return lm.GetTextValue("HeroTypeLooks");
        }

        /// <summary>
        /// Gives labels for the type of a saved design, with singular words for back, aura, base,
        /// costume, nose and mouth. Any type not listed falls back to the looks label.
        /// </summary>
        public string GetSaveSlotName(EnuDesignType designType)
        {
            var lm = global::SmartLocalization.LanguageManager.Instance;

            if (designType == EnuDesignType.HeroSkin) return lm.GetTextValue("HeroTypeSkin");
            if (designType == EnuDesignType.HeroBack) return lm.GetTextValue("HeroTypeBackSingular");
            if (designType == EnuDesignType.HeroRightHand) return lm.GetTextValue("HeroTypeHandExtended");
            if (designType == EnuDesignType.HeroLeftHand) return lm.GetTextValue("HeroTypeHandExtended");
            if (designType == EnuDesignType.HeroAura) return lm.GetTextValue("HeroTypeAuraSingular");
            if (designType == EnuDesignType.HeroBase) return lm.GetTextValue("HeroTypeBaseSingular");
            if (designType == EnuDesignType.HeroCostume) return lm.GetTextValue("HeroTypeCostumeSingular");
            if (designType == EnuDesignType.HeroHead) return lm.GetTextValue("HeroTypeHeadExtended");
            if (designType == EnuDesignType.HeroHair) return lm.GetTextValue("HeroTypeHair");
            if (designType == EnuDesignType.HeroEye) return lm.GetTextValue("HeroTypeEyes");
            if (designType == EnuDesignType.HeroNose) return lm.GetTextValue("HeroTypeNoseSingular");
            if (designType == EnuDesignType.HeroMouth) return lm.GetTextValue("HeroTypeMouthSingular");
            if (designType == EnuDesignType.HeroEar) return lm.GetTextValue("HeroTypeEars");
            if (designType == EnuDesignType.HeroBeard) return lm.GetTextValue("HeroTypeBeardExtended");
            if (designType == EnuDesignType.HeroPose) return lm.GetTextValue("HeroTypePoses");

            return lm.GetTextValue("HeroTypeLooks");
        }

        /// <summary>
        /// Replaces every mesh slot's list with the default meshes of that slot. A slot with no
        /// default gets an empty list, not null, so SlotSelected will not load it again. With
        /// includeOwned set, meshes of owned designs are added to the list for their own mesh type.
        /// </summary>
        public void PopulateDefaultHeroMeshes(bool includeOwned)
        {
            List<DataModelMesh> defaultMeshes = new List<DataModelMesh>();
            foreach (string s in MeshManager.Instance.initialHeroMeshUids)
            {
                defaultMeshes.Add(MeshManager.Instance.GetMeshData(s));
            }

            for (int i = (int)DataModel.MeshType.HeroHair; i <= (int)DataModel.MeshType.HeroSound; i++)
            {
                if (PartHasMeshes((DataModel.MeshType)i))
                {
                    if (defaultMeshes != null)
                    {
                        // For example, if three default uids resolve to hair meshes, HeroHair gets
                        // a new list holding those three.
                        List<DataModelMesh> meshes = defaultMeshes.Where(x => x.meshType == (DataModel.MeshType)i).ToList();
                        if (meshes != null && meshes.Count > 0)
                            meshesBySlot[(DataModel.MeshType)i] = meshes;
                        else
                            meshesBySlot[(DataModel.MeshType)i] = new List<DataModelMesh>();
                    }
                    else
                        meshesBySlot[(DataModel.MeshType)i] = new List<DataModelMesh>();
                }
            }

            if (includeOwned)
            {
                // An owned design is kept only if the material map has its global uid. Each kept
                // design is matched to its mesh by design uid.
                DesignInfo[] completedNonUserDesigns = DesignManager.Instance.ownedDesigns.Values.Where(d => HeroEditor.Instance.heroPartMaterialsByDesignIdAndType.ContainsKey(d.globalUID)).ToArray();
                for (int i = 0; i < completedNonUserDesigns.Length; i++)
                {
                    DataModelMesh localDesign = MeshManager.Instance.GetMeshDataWithDesignUid(completedNonUserDesigns[i].globalUID);
                    if (localDesign != null)
                        meshesBySlot[localDesign.meshType].Add(localDesign);
                }
            }
        }

        /// <summary>
        /// Chooses where a slot's parts come from, after mapping the extended hand to the right
        /// hand. Aura and pose lists are taken from MeshManager and shown at once. When offline,
        /// the defaults plus owned designs are shown. Otherwise the server is asked, and the list
        /// appears later through SlotMeshesReceived.
        /// </summary>
        public void GetMeshPartsForSlot(DataModel.MeshType meshType)
        {
            if (meshType == DataModel.MeshType.HeroHandExtended)
                meshType = DataModel.MeshType.HeroRightHand;

            if (meshType == DataModel.MeshType.HeroAura || meshType == DataModel.MeshType.HeroPose)
            {
                // A fresh list each call, so calling again does not duplicate entries.
                meshesBySlot[meshType] = new List<DataModelMesh>();
                meshesBySlot[meshType].AddRange(MeshManager.Instance.GetHeroMeshesForSlot(meshType));
                FillMeshPartsForSlot(meshType);
            }
            else if (!SocialManager.IsConnectedToInternet)
            {
                // Offline, every slot is rebuilt, not just this one.
                PopulateDefaultHeroMeshes(true);
                FillMeshPartsForSlot(meshType);
            }
            else
            {
                // A slot that is already waiting for a reply is not requested again. Its mark is
                // removed by SlotMeshesReceived or ClearDrawers.
                if (fetchingMeshParts.Contains(meshType))
                    return;

                ToggleScrollLoadingIndicators(true);
                fetchingMeshParts.Add(meshType);
                SocialManager.Instance.GetHeroSlotMeshes(meshType, HandleSocialEvents.Instance.gameObject);
            }
        }

        public void SlotMeshesReceived(DataModel.MeshType meshType)
        {
            // The pending mark is removed even if the user has moved to another tab. The list is
            // shown only if the slot is still selected; a right-hand reply also counts when the
            // extended hand tab is selected.
            fetchingMeshParts.Remove(meshType);

            if (selectedSlot == meshType || (selectedSlot == DataModel.MeshType.HeroHandExtended && meshType == DataModel.MeshType.HeroRightHand))
                FillMeshPartsForSlot(meshType);
        }

        public void FillMeshPartsForSlot(DataModel.MeshType meshType)
        {
            if (meshType == DataModel.MeshType.HeroHandExtended)
                meshType = DataModel.MeshType.HeroRightHand;

            // A null list means there is nothing to show yet. The loading indicators are hidden
            // before the edit and paint checks, so they also hide when those checks return early.
            if (meshesBySlot[meshType] != null)
            {
                Debug.LogFormat("fill all {0} of the {1} meshes", meshesBySlot[meshType].Count, meshType.ToString());
                ToggleScrollLoadingIndicators(false);

                if (inPartSubedit || _painting)
                    return;

                List<DataModelMesh> libraryParts = meshesBySlot[meshType];

                //create modelmeshes for any waiting parts
                List<DataModelMesh> partsWaitingCreation = MeshManager.Instance.GetWaitingForResponseMeshesOfType(meshType);
                // libraryParts is the cached list itself, so meshes waiting for a server response
                // are inserted into meshesBySlot as well, and they are listed first.
                if (partsWaitingCreation.Count > 0)
                    libraryParts.InsertRange(0, partsWaitingCreation);

                if (meshType == DataModel.MeshType.HeroPose)
                    libraryParts = libraryParts.Where(x => x.meshName != "idle").ToList();

                //cast to back to List<ISearchable>
                var objList = libraryParts.ConvertAll(x => (ISearchable)x);
                CurrentScroller.AddSearchResults(objList, 0, -1);
            }
        }

        public void FilterCurrentParts()
        {
            CurrentScroller.Clear();
            // An empty filter shows the cached list itself. Otherwise only meshes whose name
            // contains the filter text are shown, and the match is case sensitive. The extended hand
            // tab filters the right hand's list, as SlotSelected shows it.
            DataModel.MeshType actualSlot = selectedSlot == DataModel.MeshType.HeroHandExtended ? DataModel.MeshType.HeroRightHand : selectedSlot;
            List<DataModelMesh> results = CurrentScroller.filter == string.Empty ? meshesBySlot[actualSlot] : meshesBySlot[actualSlot].Where(x => x.meshName.Contains(CurrentScroller.filter)).ToList();

            //cast to back to List<ISearchable>
            var objList = results.ConvertAll(x => (ISearchable)x);
            CurrentScroller.AddSearchResults(objList, 0, -1);
            // Asks the scroll view to reset its position for the new results.
            CurrentScroller.scrollView.resetPositionNow = true;
        }

        public void ClearDrawers(bool populateWithDefault = true)
        {
            // When defaults are already showing and defaults are wanted again, nothing is done.
            // Passing false always clears, and leaves every slot null so the next tab press loads
            // it.
            if (_showingDefaultMeshes && populateWithDefault)
                return;

            meshesBySlot.Clear();
            meshesBySlot = new Dictionary<DataModel.MeshType, List<DataModelMesh>>();
            for (int i = (int)DataModel.MeshType.HeroHair; i <= (int)DataModel.MeshType.HeroSound; i++)
            {
                if (PartHasMeshes((DataModel.MeshType)i))
                    meshesBySlot.Add((DataModel.MeshType)i, null);
            }

            if (populateWithDefault)
                PopulateDefaultHeroMeshes(true);

            _showingDefaultMeshes = populateWithDefault;

            // Pending marks are cleared so any slot can be requested again.
            fetchingMeshParts.Clear();

            // Refreshes the list on screen only when the editor is on and the part panel is
            // showing.
            if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled && partPanel.activeInHierarchy)
                ReselectSelectedSlot();
        }

        /// <summary>
        /// Picks evenly among the slot's default meshes. With int bounds, Random.Range leaves out
        /// the upper bound, so with 3 meshes the index is 0, 1 or 2. Skin, the extended hand or a
        /// slot with no defaults gives an empty string.
        /// </summary>
        public string GetRandomMeshUidInSlot(DataModel.MeshType slot)
        {
            if (!PartHasMeshes(slot))
                return string.Empty;

            List<DataModelMesh> defaultMeshes = new List<DataModelMesh>();
            foreach (string s in MeshManager.Instance.initialHeroMeshUids)
            {
                defaultMeshes.Add(MeshManager.Instance.GetMeshData(s));
            }

            List<DataModelMesh> randomMeshes = defaultMeshes.Where(x => x.meshType == slot).ToList();
            if (randomMeshes.Count > 0)
                return randomMeshes[UnityEngine.Random.Range(0, randomMeshes.Count)].uniqueID;
            else
                return string.Empty;
        }

        /// <summary>
        /// The hero counts as empty when no part is displayed, the skin is white, the base model is
        /// named Base and the animation is idle.
        /// </summary>
        public bool IsHeroEmpty()
        {
            foreach (GameObject go in displayedParts)
            {
                if (go != null)
                    return false;
            }

            Hero hero = ReferenceManagerSplash.Instance.editorHero;
            // The active game's avatar is checked when there is one; otherwise the splash editor
            // hero is checked.
            if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null)
                hero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();

            if (hero.skinColour != Color.white)
                return false;
            if (hero != null && hero.baseModelTransform.name != "Base")
                return false;
            if (hero != null && hero.animationName != "idle")
                return false;

            return true;
        }

        public void ResetUnlockedShapesToInitial()
        {
            foreach (string s in MeshManager.Instance.initialHeroMeshUids)
            {
                // Only unlocks the default meshes. It does not lock any other mesh.
                MeshManager.Instance.GetMeshData(s).unlocked = true;
            }

            if (ShapeManager.Instance && ShapeManager.Instance.isEditorEnabled)
                ReselectSelectedSlot();
        }

        public void ReselectSelectedSlot()
        {
            // The forced slot gets past SlotSelected's same-slot early return, so the list is
            // rebuilt from the cache, or loaded if it is null.
            SlotSelected("", selectedSlot);
        }

        private bool slotTabsHidden = false;
        /// <summary>
        /// slotName is the type name without the Hero prefix, so Hair parses to HeroHair. A
        /// non-zero forcedSlot overrides it. Pressing the tab that is already selected does
        /// nothing, and any press while painting does nothing.
        /// </summary>
        public void SlotSelected(string slotName, DataModel.MeshType forcedSlot = (DataModel.MeshType)0)
        {
            // Runs before the early returns, so delete mode always ends when a tab is pressed.
            HideDeleteOnHeroParts();

            if (slotName == selectedSlot.ToString() && forcedSlot == 0) return;

            if (_painting) return;

            // While the tabs are hidden, a press only calls HideSlotTabs and selects nothing.
            if (slotTabsHidden)
            {
                HideSlotTabs();
                return;
            }

            if (MEColourPicker.IsColourPickerActive)
            {
                DesignManager.Instance.customColour.CloseColourPanel(true);
                // During a popup tutorial the colour picker still closes, but the slot stays where
                // it is.
                if (PopupTutorials.Instance.PopupTutorialActive)
                    forcedSlot = selectedSlot;
            }

            // Enum.Parse throws if Hero plus the name is not a MeshType member. From here on,
            // CurrentScroller is the new slot's scroller.
            selectedSlot = forcedSlot == 0 ? (DataModel.MeshType)Enum.Parse(typeof(DataModel.MeshType), "Hero" + slotName) : forcedSlot;
            slotHeaderLabel.text = GetFriendlySlotName(selectedSlot);

            //To avoid clearing the search results, we need to clear the input box text without firing its onChange events.
            var cachedOnChangeCallbacks = CurrentScroller.searchInput.onChange;
            CurrentScroller.searchInput.onChange = null;
            CurrentScroller.searchInput.value = string.Empty;
            CurrentScroller.searchInput.onChange = cachedOnChangeCallbacks;

            // Only one of the three panels is active: skin, look, or the part panel for every
            // other slot.
            partPanel.SetActive(selectedSlot != DataModel.MeshType.HeroSkin && !(selectedSlot == DataModel.MeshType.HeroLook));
            skinPanel.SetActive(selectedSlot == DataModel.MeshType.HeroSkin);
            lookPanel.SetActive(selectedSlot == DataModel.MeshType.HeroLook);

            // Old results are cleared only once the scroller is set up.
            if (CurrentScroller.init)
            {
                CurrentScroller.Clear();
                CurrentScroller.HideWrapObjects();
            }

            DataModel.MeshType actualSlot = selectedSlot == DataModel.MeshType.HeroHandExtended ? DataModel.MeshType.HeroRightHand : selectedSlot;

            if (selectedSlot != DataModel.MeshType.HeroSkin)
            {
                // A null list means the slot was never loaded or was cleared, so it is loaded now.
                if (meshesBySlot[actualSlot] == null)
                {
                    Debug.LogFormat("fetching meshes for slot {0}", actualSlot.ToString());
                    GetMeshPartsForSlot(actualSlot);
                }
                else
                {
                    ToggleScrollLoadingIndicators(false);

                    //cast List<DataModelMesh> to List<ISearchable>
                    var objList = meshesBySlot[actualSlot].ConvertAll(x => (ISearchable)x);

                    // A scroller that is not ready yet gets the list from FillPartsAfterInit once
                    // it is ready.
                    if (CurrentScroller.Initialized)
                    {
                        Debug.LogFormat("display all {0} {1} meshes", meshesBySlot[actualSlot].Count, actualSlot.ToString());
                        CurrentScroller.AddSearchResults(objList, 0, -1);
                    }
                    else
                        StartCoroutine(FillPartsAfterInit(objList));
                }
            }

            // Runs even when the list is still loading, so the undo, redo and clear buttons match
            // the new slot.
            RefreshUndoRedoClearButtons();
        }

        private IEnumerator FillPartsAfterInit(List<ISearchable> isbs)
        {
            // Checks once per frame until the scroller reports that it is ready.
            while (CurrentScroller.Initialized == false)
                yield return null;

            Debug.LogFormat("part scroller initialized! display all {0} {1} meshes", isbs.Count, selectedSlot.ToString());
            CurrentScroller.AddSearchResults(isbs, 0, -1);
        }

        public void ClearSlotMeshes(DataModel.MeshType slot)
        {
            // Returns early when the slot is already unloaded, so a tab on screen is not
            // reselected twice.
            if (meshesBySlot[slot] == null) return;

            meshesBySlot[slot] = null;

            // If the cleared slot is the one on screen, reselecting it starts the new load at
            // once.
            if (ShapeManager.Instance.isEditorEnabled && ReferenceManagerStart.Instance.heroPanel.activeInHierarchy && selectedSlot == slot)
                ReselectSelectedSlot();
        }

        #region make a hero
        public bool finishedHero;
        public GameObject heroFinishPanel;
        public GameObject heroFinishButton;
        #endregion

        private string _designUidToWear;
        public bool needsSnapshot;

        #region meshbuilding stuff
        /// <summary>
        /// While this is true, SlotSelected ignores tab presses and FillMeshPartsForSlot shows
        /// nothing.
        /// </summary>
        public bool _painting = false;
        public GameObject _selectedBrush;
        public DataModelMesh _currentPartMesh;

        public GameObject selectedPartButton;

        private EditType _currentEditType;

        public Transform selectedColour, selectedSticker;

        private bool _loadingPoseInEditor;

        public bool hasDrawn;

        /// <summary>
        /// While this is true, FillMeshPartsForSlot leaves the scroller as it is.
        /// </summary>
        public bool inPartSubedit;
        public DataModel.MeshType heroPartEditingType;
        private Vector3 originalHeroPosition;

        private bool heroPartsAreClickable;
        #endregion
    }
}
