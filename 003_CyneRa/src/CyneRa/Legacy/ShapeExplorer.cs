using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DarkTonic.MasterAudio;
using DataModel;
using JetBrains.Annotations;
using CyneRa.MeshImportScene;
using CyneRa.SvgImporter;
using NodeCanvas.Framework;
using SmartLocalization;
using UnityEngine;
using Custom.Tool;
using UnityEngine.Networking;

namespace CyneRa.Legacy
{
    //Controls the shape explorer, categories, cards, search tab etc
    public class ShapeExplorer : MonoBehaviour
    {
        public static ShapeExplorer Instance;

        public GameObject rootObject;              //ShapeExplorer root object
        public GameObject cardsPanel;              //Explorer root object
        public GameObject luckyDipPanel;           //Lucky dip panel
        public UIButton luckyDipUIButton;

        public GameObject cardPrefab;
        public GameObject card_Mine_NoResultsPrefab;
        public GameObject luckyDipRewardPanel;
        public Card luckyDipRewardCard;
        public UIDraggableCamera cardsDraggableCamera;

        //The different sort-by buttons
        public UIButtonSelectable shaperButton;
        public UIButtonSelectable blockerButton;
        public UIButtonSelectable heroButton;
        public UIButtonSelectable luckyDipButton;

        [SerializeField] private GameObject _packsPanelGameobject;
        [SerializeField] private UIGrid _packsContentRoot;

        public GameObject cardsLoadingIndicator;
        public UIGrid cardsGrid;                 //Grid containing shape cards
        public GameObject selectedPackObject;    //Object shown when a pack is selected to replace the settings buttons
        public UITexture selectedPackTex;        //UITexture in the selected pack object
        public GameObject displayCardPanel;      //Card info panel
        public Card displayCard;                 //The actual card
        public GameObject buyCardButton;        //Buy CardButton
        public GameObject addToDesignButton;    //Add to design button
        public UISlider cardsScrollBar;
        public bool luckyDipInProgress;
        public GameObject luckyDipMachine;      //3D machine in the 3d scene
        public GameObject dummyCardPrefab;
        public Transform cardDummyStartTransform;
        public Transform cardDummyEndTransform;

        public bool openedOnCard = false;

        private DataModelMesh _meshToAward;
        private GameObject _dummyCard;

        public SpeechBubble shopkeepSpeechBubble;

        public GameObject minePanel;          //Mine tab
        public GameObject searchPanel;        //Search tab
        public UIButtonSelectable featuredUiButton;



        public GameObject shapePackPrefabObject; //Prefab used to instantiate shape packs

        [Serializable]
        public class ShapePackData
        {
            //These values should match those given by the server geojson (so we can use the same geojson pack parser)
            public string packName;
            public string packCategory;
            public int packCost;
            public string packDescription;
            public int packId;
            public int titleTextPosition;

            public string orderBy; //Defines the position of the pack relative to all other packs
            public DateTime updatedAt;
            public MeshType meshType;

            public List<string> meshIdsInPack = new List<string>();
        }

        public ShapePackData[] shaperInternalPackDatas; //Shape explorer packs defined in the inspector. Some are replicated on the server so we can check cards in these packs
        public ShapePackData[] blockerInternalPackDatas; //Block explorer packs defined in the inspector. Some are replicated on the server so we can check cards in these packs
        public ShapePackData[] heroInternalPackDatas;   //Hero explorer packs defined in the inspector. Some are replicated on the server so we can check cards in these packs

        public int internalPackLimit = 25; //The max amount of shapes from each internal pack to show

        public GameObject userTokensObject; //The line containing the number of tokens the user has
        public GameObject flashInsufficientTokensObject; //This label is flashed when tokens not enough for purchase
        public Transform minusTokenPositionLuckyDip;    //Position of animation in the luckydip panel
        public Transform minusTokenPositionGeneric;     //Position of animation in the shapeinfo panel
        public UILabel userTokenCountLabel;             //Label containing the number of tokens the user has.

        public UIInput rightPanelTitle; //The rightpanel title can be edited, this is the object showing it

        public BoxCollider titleInputCollider; //Used to detect that the title is being edited
        public GameObject editTitleBackgroundObject; //Used to instantiate edit title popup when title is clicked

        public bool packsLoading = false; //packs are loading from the server, stop us loading them twice

        public UIScrollView featuredScrollPanel;
        public UIDraggableCamera featuredDraggableCamera;
        public GameObject packsLoadingIndicator;

        public bool userHasNoShaperUnlocksLeft; //All shaper shapes are unlocked
        public bool userHasNoBlockerUnlocksLeft; //All blocker shapes are unlocked
        public bool userHasNoHeroUnlocksLeft;   //All hero shapes are unlocked
        public GameObject outOfOrderSign; //instruct user all shapes are unlocked

        public ParticleSystem rainbowUnlockParticle; //Played when the user unlocks a rainbow card

        public GameObject minusOnePrefab;



        //Selected shape panel
        public Card shapeInfoCard;                             //The card showing the selected mesh info
        public GameObject shapeInfoPanelObject;                //Panel showing on the right when a flat card is selected
        public BoxCollider descriptionInputCollider;           //Used to tell if the description label is being edited
        public GameObject editDescriptionBackgroundObject;     //Instantiated to edit description
        public UILabel shapeInfoUnlockCostLabel;               //Label telling user how much a shape will cost
        public UILabel shapeInfoImportedByLabel;               //How many imports this shape has had
        public GameObject shapeInfoUnlockButton;               //Button to unlock this shape if locked
        public GameObject shapeInfoEditObject;                 //Objects to edit/remove this shape if user owns it
        public GameObject shapeInfoOwnedObject;                //Shown when the user owns this shape
        public TagsFlow shapeInfoPopularTags;                  //Most popular tags  used on this shape
        public TagsFlow shapeInfoMyTags;                       //How tags used by anyone
        public GameObject shapeInfoAddTagLargeObject;          //Add tag button
        public GameObject shapeInfoAddTagSmallObject;          //Add tag button
        public BrowserItemClick[] shapeInfoTopDesigns;         //Objects showing top designs that use this shape
        public OnDragShape[] onDragShapeRelatedMeshes;         //Related meshes for the shape the user is viewing
        public UILabel attributionLabel;                       //Label providing attribution/copyright information
        public GameObject removeButton;                        //The button to remove this shape (private users imports and scans)
        public GameObject topDesignsObject;                    //Object containing top designs and unlock button
        public int topDesignsYPosWithUnlock;
        public int topDesignsYPosWithoutUnlock;

        // below are selected shape pack panel
        public GameObject packInfoPanelObject;             //Panel showing info about a pack of shapes. Can be unlocked
        public UILabel packInfoTitleLabel;                 //Label containing title of the pack
        public UITexture packInfoTexture;                  //Texture of the pack
        public UILabel packInfoDescription;                //Description of the pack
        public UILabel packInfoCostLabel;                  //The cost to unlock
        public GameObject packInfoUnlockButton;                //Button to unlock the pack
        public GameObject packInfoOwnedObject;                  //Shown when the pack is owned
        public GameObject packInfoTopDesignParentObject;   //Object containing any designs that use shapes in the pack
        public BrowserItemClick[] packInfoTopDesigns;      //Top designs that use shapes in this pack

        public ParticleSystem packInfoUnlockObjectParticleSystem;

        //Search
        public UILabel searchResultsLabel;                  //Shows results for "XXXX" Label
        public GameObject searchLoadingIndicator;           //Loading indicator for the search
        public UIGrid searchGrid;                           //Grid containing the search results
        public UIScrollView searchPanelScrollView;          //Scroll view object
        public string awaitingSearch;                       //The string being searched for, results are sometimes back of order of previous searches 
        public GameObject noResultsLabelObject;             //There are no results match the users search
        public UIInput searchInput;

        public GameObject blackRightPanelObject; //Black panel behind the image thumbnail in the shape info

        public string CurrentCategory { get { return UserSettings.Instance.currentCategory; } }
        public string SelectedMeshId { get { return _currentlySelectedShape == null ? "" : _currentlySelectedShape.uniqueID; } }
        public int SelectedPackId { get { return _currentlyDisplayedShapePack == null ? -1 : _currentlyDisplayedShapePack.packId; } }
        public string SelectedPackCategory { get { return _currentlyDisplayedShapePack == null ? "" : _currentlyDisplayedShapePack.packCategory; } }

        public string VisibleRightPanel { get { return _visibleRightPanel; } }


        //Locks out buttons/clicks from other dragcallers for 1 frame
        private bool _clicksLocked = false;

        private bool LookingAtShape { get { return shapeInfoPanelObject.activeSelf; } }
        private bool LookingAtPack { get { return packInfoPanelObject.activeSelf; } }
        public string _visibleLeftPanel = "featured";
        private string _visibleRightPanel = "luckyDip";

        private ShapePackData _currentlyDisplayedShapePack;
        private DataModelMesh _currentlySelectedShape;
        private bool _editorBarsCameraStateOnOpen;
        private OnDragShape _currentlySelectedDragShape;
        public UIButtonSelectable _selectedSortButton;
        private IEnumerator _smallImageCoroutine;

        private void Awake()
        {
            Instance = this;
            _selectedSortButton = shaperButton;
        }

        // Use this for initialization

        private void Start()
        {
            LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;

            //Hack to add mesh ids for local shapes to the "My Shapes" final artwork pack instead of fetching from the server
            foreach (var packData in shaperInternalPackDatas)
            {
                if (packData.packCategory == "_44")
                {
                    packData.meshIdsInPack.AddRange(HandleSocialEvents.Instance.meshInCategoriesIds["_44"]); //Final artwork pack
                }
            }

            foreach (var packData in blockerInternalPackDatas)
            {
                //Hack to add mesh ids for local shapes to the "My Block Art" final artwork pack instead of fetching from the server
                if (packData.packCategory == "_23")
                {
                    packData.meshIdsInPack.AddRange(HandleSocialEvents.Instance.meshInVoxelCategoriesIds["_23"]); //Final artwork pack
                }
            }

            //Fix to add "Imported" pack to every user even though the pack is not on the server
            if (!shaperInternalPackDatas.Any(x => x.packCategory == "_imported"))
            {
                //Convert shaperInternalPackDatas array to a list and add a new "imported pack".
                List<ShapePackData> internalPackList = shaperInternalPackDatas.ToList();
                internalPackList.Add(new ShapePackData
                {
                    packName = "Imported",
                    packCategory = "_imported",
                    packDescription =
                        "Through a process known as 'importing', certain Makers are able to bring shapes inside the Empire. We don't quite know how they do it, but the results have been - incredible! All manner of shapes find their way into this pack so keep an eye on them and see what our Makers import next!",
                    packId = 0,
                    titleTextPosition = 8,
                    meshType = MeshType.Man3DModel
                });
                shaperInternalPackDatas = internalPackList.ToArray();
            }
        }

        private void OnLanguageChanged(LanguageManager thisLanguageManager)
        {
            //Delete old packs images
            if (!string.IsNullOrEmpty(MakerAssets.PATH_UI_TEXTURES))
            {
                var root = new DirectoryInfo(MakerAssets.PATH_UI_TEXTURES);
                try
                {
                    // Every top-level file whose name contains "pack" is deleted, so images in the
                    // old language are downloaded again. The filter is a substring match on the
                    // whole file name.
                    foreach (var file in root.GetFiles("*", SearchOption.TopDirectoryOnly).Where(s => s.Name.Contains("pack")).ToArray())
                    {
                        File.Delete(file.FullName);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Exception deleting texture files: " + e);
                }
            }

            // The flag is set before starting the fetch, and GetSmallShapePackImagesCoroutine
            // clears it when done.
            HandleSocialEvents.Instance.isFetchingShapePackSmallImages = true; //Limit other server calls while waiting for 
            GetSmallShapePackImages();
        }

        public ShapePackData GetShapePackData(EnuDesignType module, string category)
        {
            List<ShapePackData> packList = new List<ShapePackData>();
            Debug.Log("Getting Shape Pack Data");

            if (IsInternalCategory(category))
            {
                // Voxel is checked first, then shaper editors, and everything else falls back to
                // hero.
                packList = module == EnuDesignType.Voxel ? blockerInternalPackDatas.ToList() : DesignInfo.IsShaperEditor(module) ? shaperInternalPackDatas.ToList() : heroInternalPackDatas.ToList();
            }
            else
            {
                packList = DesignInfo.IsShaperEditor(module) ? UserSettings.Instance.shapePackDatas : module == EnuDesignType.Voxel ? UserSettings.Instance.blockPackDatas : UserSettings.Instance.heroPackDatas;
            }

            foreach (var packData in packList)
            {
                if (packData.packCategory == category)
                {
                    return packData;
                }
            }

            return null;
        }


        public ShapePackData GetShapePackDataById(int id, string category)
        {
            // Internal categories are matched by category and the id is ignored. Server packs are
            // matched by id alone, across shaper, block and hero lists in that order, so the first
            // match wins.
            if (IsInternalCategory(category))
            {
                foreach (var packData in shaperInternalPackDatas)
                {
                    if (packData.packCategory == category)
                    {
                        return packData;
                    }
                }
                foreach (var packData in blockerInternalPackDatas)
                {
                    if (packData.packCategory == category)
                    {
                        return packData;
                    }
                }
                foreach (var packData in heroInternalPackDatas)
                {
                    if (packData.packCategory == category)
                    {
                        return packData;
                    }
                }
            }
            else
            {
                foreach (var packData in UserSettings.Instance.shapePackDatas)
                {
                    if (packData.packId == id)
                    {
                        return packData;
                    }
                }
                foreach (var packData in UserSettings.Instance.blockPackDatas)
                {
                    if (packData.packId == id)
                    {
                        return packData;
                    }
                }
                foreach (var packData in UserSettings.Instance.heroPackDatas)
                {
                    if (packData.packId == id)
                    {
                        return packData;
                    }
                }
            }

            return null;
        }


        public void ResetInternalPacks()
        {
            foreach (var packData in shaperInternalPackDatas)
            {
                // These two packs keep their ids, because they were filled from local data at
                // Start and cannot be fetched again.
                if (packData.packCategory != "_44")
                {
                    packData.meshIdsInPack.Clear();
                }
            }
            foreach (var packData in blockerInternalPackDatas)
            {
                if (packData.packCategory != "_23")
                {
                    packData.meshIdsInPack.Clear();
                }
            }
            foreach (var packData in heroInternalPackDatas)
            {
                packData.meshIdsInPack.Clear();
            }
        }

        //Called from button just after AppControl resolves click on ui button 
        public void OpenButtonClicked(GameObject callerObject = null)
        {
            AnalyticsManager.Instance.LogEvent("Shaper:Button:Shop");

            //Return to start if in tutorial
            if (PopupTutorials.Instance.PopupTutorialActive)
            {
                PopupTutorials.Instance.EndCurrentTutorial();
            }

            if (ARManager.Instance != null && ARManager.Instance.isAREnabled)
            {
                ARManager.Instance.ToggleActiveState(false);
            }

            //Give message if not connected to internet
            if (!SocialManager.Instance.m_bIsConnectedToInternet)
            {
                LanguageManager localLanguageManager = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(localLanguageManager.GetTextValue("ConnectionErrorTitle"), localLanguageManager.GetTextValue("PopupContentShapeExplorerOffline"), localLanguageManager.GetTextValue("ButtonOk"), (GameObject)null, "");
            }
            else
            {
                Open();
            }
        }

        //Called from elsewhere in the code to open the shape explorer but show the appropriate categories/shapes
        public void Open(bool showTutorial = false)
        {
            AnalyticsManager.Instance.LogScreen("shop");
            ShapeManager.Instance.DeselectAllShapes();
            ReferenceManagerSplash.Instance.cameraCubeController.SetActive(false); //Cam cube off
            EventManager.EnableEditorCameras(false); //Camera off
            ReferenceManagerEditor.Instance.directionalLighting.SetActive(false);    //Light off
            ReferenceManagerEditor.Instance.platformObject.SetActive(false);    //Light off

            _bought = false; //Turns true after a single unlock action (incase they unlock multiple then  hit back)

            cardsPanel.SetActive(false);
            luckyDipPanel.SetActive(false);
            luckyDipUIButton.gameObject.SetActive(false);
            _packsPanelGameobject.SetActive(true);

            //Hide ui
            ChallengeManager.Instance.pressFinishWhenDonePrompt.SetActive(false);

            rootObject.SetActive(true); //This object control the panels for display cards etc

            EnuDesignType currentDesignType = ShapeManager.Instance.GetDesign() != null ? ShapeManager.Instance.GetDesign().designType : EnuDesignType.Shaper;

            // isSelected is cleared first, so OnClick runs its selection logic even when this tab
            // was already active. That logic opens the packs panel for the right editor.
            if (currentDesignType == EnuDesignType.Voxel)
            {
                if (blockerButton.isSelected)
                {
                    blockerButton.isSelected = false; //We want it to select again, this hack makes it so it does select even if it is selected (edge case as that shouldnt be the case)
                }
                blockerButton.OnClick(); //This does all the work like opening the building cap catgory and packs panels
            }
            else if (currentDesignType == EnuDesignType.Hero)
            {
                if (heroButton.isSelected)
                {
                    heroButton.isSelected = false; //We want it to select again, this hack makes it so it does select even if it is selected (edge case as that shouldnt be the case)
                }
                heroButton.OnClick(); //This does all the work like opening the building cap catgory and packs panels
            }
            else
            {
                if (shaperButton.isSelected)
                {
                    shaperButton.isSelected = false; //We want it to select again, this hack makes it so it does select even if it is selected (edge case as that shouldnt be the case)
                }
                shaperButton.OnClick(); //This does all the work like opening the shape cap catgory and packs panels
            }

            shopkeepSpeechBubble.SaySomething("EnterShop");
        }

        public void OpenOnCard(string uid)
        {
            if (ShapeManager.Instance.isTextSelected)
            {
                ShapeManager.Instance.DeselectAllShapes(); //Open Shape Explorer moves the design around based on the aspect ration of the shape. This fixes this. Is their a more general fix? (Worked for a shape but not text)
            }

            AnalyticsManager.Instance.LogScreen("shop");
            EnuDesignType currentDesignType = ShapeManager.Instance.GetDesign() != null ? ShapeManager.Instance.GetDesign().designType : EnuDesignType.Shaper;
            ReferenceManagerSplash.Instance.cameraCubeController.SetActive(false); //Cam cube off
            EventManager.EnableEditorCameras(false); //Camera off
            ReferenceManagerEditor.Instance.directionalLighting.SetActive(false);    //Light off
            ReferenceManagerEditor.Instance.platformObject.SetActive(false);    //Platform off
            luckyDipPanel.SetActive(false);
            luckyDipUIButton.gameObject.SetActive(false);
            _packsPanelGameobject.SetActive(false);

            cardsPanel.SetActive(true);
            rootObject.SetActive(true); //This object control the panels for display cards etc

            if (currentDesignType == EnuDesignType.Voxel)
            {
                if (blockerButton.isSelected)
                {
                    blockerButton.isSelected = false; //We want it to select again, this hack makes it so it does select even if it is selected (edge case as that shouldnt be the case)
                }
                blockerButton.OnClick(); //This does all the work like opening the building cap catgory and packs panels
            }
            else if (currentDesignType == EnuDesignType.Hero)
            {
                if (heroButton.isSelected)
                {
                    heroButton.isSelected = false; //We want it to select again, this hack makes it so it does select even if it is selected (edge case as that shouldnt be the case)
                }
                heroButton.OnClick(); //This does all the work like opening the building cap catgory and packs panels
            }
            else
            {
                if (shaperButton.isSelected)
                {
                    shaperButton.isSelected = false; //We want it to select again, this hack makes it so it does select even if it is selected (edge case as that shouldnt be the case)
                }
                shaperButton.OnClick(); //This does all the work like opening the shape cap catgory and packs panels
            }

            //Get the mesh and create a card based on the uid
            ShapePackData relevantPack;

            // Hero packs are found by mesh type, not by the current category, and their header
            // image comes from the disk cache.
            if (currentDesignType != EnuDesignType.Hero)
            {
                selectedPackTex.mainTexture = DesignInfo.IsShaperEditor(currentDesignType) ? ShapePanelManager.Instance.editorCategoryButtonTexture.mainTexture : VoxelPanelManager.Instance.categoryButtonTexture.mainTexture;
                relevantPack = GetShapePackData(currentDesignType, DesignInfo.IsShaperEditor(currentDesignType) ? UserSettings.Instance.currentCategory : UserSettings.Instance.currentCategoryVoxel);
            }
            else
            {
                MeshType meshType = MeshManager.Instance.GetMeshData(uid).meshType;
                
                // If no hero pack has this mesh type, relevantPack is null and the grid opens
                // empty.
                relevantPack = UserSettings.Instance.heroPackDatas.FirstOrDefault(x => x.meshType == meshType);
                
                SetHeroImageFromDisk(relevantPack != null ? relevantPack.packId : -1);
            }

            selectedPackObject.SetActive(true);
            searchResultsLabel.gameObject.SetActive(false); //Its not search based
            noResultsLabelObject.SetActive(false);
            CreateCards(relevantPack != null ? relevantPack.meshIdsInPack : new List<string>());

            _currentlyDisplayedShapePack = relevantPack;
            _packsPanelGameobject.SetActive(false); //Packs panel off
            cardsPanel.SetActive(true); //Cards panel on
            cardsGrid.Reposition();
            cardsGrid.enabled = true;

            // An empty OnDragShape with a uid makes SelectShape look the mesh up by id.
            SelectShape(null, uid); //Open on specific card


            // While this is set, back closes the shop instead of returning to the packs panel.
            openedOnCard = true;

            if (PopupTutorials.Instance.ActiveTutorial != null)
            {
                PopupTutorials.Instance.PauseTutorial();
                if (PopupTutorials.Instance.ActiveTutorialName == "hero")
                {
                    PopupTutorials.Instance.backFromShopPanel.SetActive(true);
                }
            }
        }

        public void SetHeroImageFromDisk(int packId)
        {
            // Png is tried before jpg. If neither exists, the header texture is cleared rather
            // than keeping the previous pack's image.
            var fileInfo = new FileInfo(MakerAssets.PATH_UI_TEXTURES + "hero_pack_small_" + packId + ".png");
            if (!fileInfo.Exists)
            {
                fileInfo = new FileInfo(MakerAssets.PATH_UI_TEXTURES + "hero_pack_small_" + packId + ".jpg");
            }
            if (fileInfo.Exists)
            {
                FileStream stream = fileInfo.OpenRead();
                byte[] buffer = new byte[fileInfo.Length];
                // The whole file is read in one call into a buffer sized from FileInfo.Length.
                stream.Read(buffer, 0, (int)fileInfo.Length);
                stream.Close();

                Texture2D tex = new Texture2D(4, 4);
                tex.LoadImage(buffer);

                selectedPackTex.mainTexture = tex;
            }
            else
            {
                selectedPackTex.mainTexture = null;
            }
        }

        //Flips back to pack panel from category panel
        public void CloseButtonPressed()
        {
            if (_packsPanelGameobject.activeSelf)
            {
                //We are on the packs panel, shut it down
                Close();
            }
            else if (cardsPanel.activeSelf)
            {
                //Mine Sort - return to packs
                ClearGrid(cardsGrid);
                cardsPanel.SetActive(false);
                _packsPanelGameobject.SetActive(true);
                LoadPacks(_selectedSortButton);
                shopkeepSpeechBubble.Hide();
                return;
            }
        }

        //Closes the shape explorer
        public void Close()
        {
            rootObject.SetActive(false);
            openedOnCard = false;

            //Get rid of all objects that were previously instantiated. If we do not do this they can persist between openings
            ClearGridAndDisableGameObject(_packsContentRoot, _packsPanelGameobject);

            ClearGrid(cardsGrid);
            cardsPanel.SetActive(false);

            MasterAudio.StopAllOfSound("LuckyDipWhirlLoop");

            if (luckyDipRewardPanel.activeSelf)
            {
                luckyDipRewardPanel.SetActive(false);
                luckyDipRewardCard.Clear();
            }

            if (!_bought)
            {
                AnalyticsManager.Instance.LogEvent("Shop:ClosedWithoutBuying");
            }

            // -1 stands for no design, so none of the editor panel branches below match.
            EnuDesignType currentDesignType = ShapeManager.Instance.GetDesign() != null ? ShapeManager.Instance.GetDesign().designType : (EnuDesignType)(-1);

            if (ShapeManager.Instance.isEditorEnabled)
            {
                if (currentDesignType == EnuDesignType.Voxel)
                {
                    ReferenceManagerStart.Instance.slidePanelVoxel.gameObject.SetActive(true);
                }
                else if (currentDesignType == EnuDesignType.Hero)
                {
                    ReferenceManagerStart.Instance.heroPanel.SetActive(true);
                }
                else if (DesignInfo.IsShaperEditor(currentDesignType))
                {
                    ReferenceManagerStart.Instance.slidePanel3D.Show();
                }

                ReferenceManagerSplash.Instance.cameraCubeController.SetActive(true);
                EventManager.EnableEditorCameras(true);
                AnalyticsManager.Instance.LogScreen("editor");
                // The platform only returns if the workspace has a floor state other than None.
                ReferenceManagerEditor.Instance.platformObject.SetActive(DesignManager.Instance.workspace.platformState != WorkspacePanel.FloorState.None);

                ChallengeManager.Instance.pressFinishWhenDonePrompt.SetActive(Onboarding.Instance.ShouldShowFinishPrompt());
            }
            ReferenceManagerEditor.Instance.directionalLighting.SetActive(true);

            if (PopupTutorials.Instance.ActiveTutorial != null)
            {
                if (PopupTutorials.Instance.backFromShopPanel.activeSelf)
                {
                    PopupTutorials.Instance.backFromShopPanel.SetActive(false);
                }
                PopupTutorials.Instance.ResumeTutorial();
            }

            // Clearing the search field on close means the next open starts without an old query.
            searchInput.value = "";
        }

        private void ClearGrid(UIGrid grid)
        {
            // Children are destroyed in reverse order. Destroy is deferred, so the child count
            // does not change during the loop.
            for (var i = grid.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(grid.transform.GetChild(i).gameObject);
            }

            // Only the cards grid also resets the header texture and the display card.
            if (grid == cardsGrid)
            {
                selectedPackTex.mainTexture = null;

                if (displayCard != null)
                {
                    displayCard.Clear();
                }

                if (displayCardPanel != null)
                {
                    displayCardPanel.SetActive(false);
                }
            }
        }

        public void OnBackButtonPressed()
        {
            if (cardsPanel.activeSelf && !openedOnCard)
            {
                BackToSelectedSortButton();
            }
            else
            {
                Close();
            }
        }

        public void BackToSelectedSortButton()
        {
            SortButtonSelected(_selectedSortButton);
        }

        public void SortButtonSelected(UIButtonSelectable uiButton)
        {
            // Tapping the active tab while its packs are already listed does nothing. This avoids
            // rebuilding the same packs.
            if (_selectedSortButton == uiButton && !cardsPanel.activeSelf && _packsContentRoot.transform.childCount > 0)
            {
                return;
            }

            AnalyticsManager.Instance.LogEvent("Shop:Button:" + uiButton.name + "Tab");

            //Get rid of all objects that were previously instantiated. If we do not do this they can persist between openings
            ClearGridAndDisableGameObject(_packsContentRoot, _packsPanelGameobject);
            ClearGrid(cardsGrid);

            if (cardsPanel.activeSelf)
            {
                cardsPanel.SetActive(false);
                _packsPanelGameobject.SetActive(true);
                shopkeepSpeechBubble.Hide();
            }


            if (uiButton == luckyDipButton)
            {
                //Lucky Dip Tab
                EnuDesignType designType = ShapeManager.Instance.GetDesign() == null ? EnuDesignType.Shaper : ShapeManager.Instance.GetDesign().designType;

                // && binds tighter than ||. The sign shows when the current design's type has no
                // unlocks left, and a missing design counts as Shaper.
                if (designType == EnuDesignType.Shaper && userHasNoShaperUnlocksLeft || designType == EnuDesignType.Voxel && userHasNoBlockerUnlocksLeft || designType == EnuDesignType.Hero && userHasNoHeroUnlocksLeft)
                {
                    outOfOrderSign.SetActive(true);
                }
                else
                {
                    outOfOrderSign.SetActive(false);
                }

                luckyDipPanel.SetActive(true);
                luckyDipUIButton.gameObject.SetActive(true);
                MasterAudio.PlaySoundAndForget("LuckyDipWhirlLoop");

                shopkeepSpeechBubble.SaySomething("LuckyDip");
            }
            else
            {
                //Any other tab

                //Turn off stuff from Lucky Dip
                luckyDipPanel.SetActive(false);
                _packsPanelGameobject.SetActive(true);
                luckyDipUIButton.gameObject.SetActive(false);
                if (luckyDipRewardPanel.activeSelf)
                {
                    luckyDipRewardPanel.SetActive(false);
                    luckyDipRewardCard.Clear();
                    shopkeepSpeechBubble.Hide();
                }
                MasterAudio.StopAllOfSound("LuckyDipWhirlLoop");

                LoadPacks(uiButton);
                shopkeepSpeechBubble.Hide();

            }
        }

        //Loads the internal packs, then the server packs (requesting them from the server if we don't have them yet)
        private void LoadPacks(UIButtonSelectable sortButton)
        {
            Debug.Log("Loading Shape Packs for "+ LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);

            EnuDesignType type;

            if (sortButton == shaperButton)
            {
                type = EnuDesignType.Shaper;
            }
            else if (sortButton == blockerButton)
            {
                type = EnuDesignType.Voxel;
            }
            else
            {
                type = EnuDesignType.Hero;
            }

            // Internal packs come first in the grid. Server packs are appended after them, and
            // ordering then depends on the object names.
            foreach (var packData in type == EnuDesignType.Voxel ? blockerInternalPackDatas : type == EnuDesignType.Shaper ? shaperInternalPackDatas : heroInternalPackDatas)
            {
                // Any internal pack whose name contains "Learn" is left out of the shop.
                if (!packData.packName.Contains("Learn")) //But exclude this category if it is the learn category
                {
                    GameObject newPackObject = NGUITools.AddChild(_packsContentRoot.gameObject, shapePackPrefabObject);
                    newPackObject.name = "internal_pack" + packData.orderBy;

                    CategoryButton shapePackObject = newPackObject.GetComponent<CategoryButton>();
                    shapePackObject.module = type;
                    shapePackObject.category = packData.packCategory;

                    string typeString = type == EnuDesignType.Voxel ? "_blocker" : type == EnuDesignType.Shaper ? "_shaper" : "_hero";

                    string localizationSuffix = "";
                    // "zh" matches anywhere in the code, while "uk" and "es" must be at the start.
                    // Other languages use the unsuffixed texture.
                    if (LanguageManager.Instance.CurrentlyLoadedCulture != null && LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Contains("zh"))
                    {
                        localizationSuffix = "_chinese";
                    }
                    else if (LanguageManager.Instance.CurrentlyLoadedCulture != null && LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("uk"))
                    {
                        localizationSuffix = "_uk";
                    }
                    else if (LanguageManager.Instance.CurrentlyLoadedCulture != null && LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("es"))
                    {
                        localizationSuffix = "_es";
                    }

                    Texture2D tex = Resources.Load("internal_shape_packs/" + packData.packCategory + typeString + "_small" + localizationSuffix) as Texture2D;
                    shapePackObject.packTexture.mainTexture = tex;
                    shapePackObject.loadingIndicator.SetActive(false);
                    shapePackObject.shopPack = true;
                }
            }

            // Packs are only requested from the server when the cached list for this type is empty
            // and no request is in flight. The server reply is expected to call
            // GenerateShapePacks.
            if (type == EnuDesignType.Voxel && UserSettings.Instance.blockPackDatas.Count > 0 || (type == EnuDesignType.Shaper && UserSettings.Instance.shapePackDatas.Count > 0 || type == EnuDesignType.Hero && UserSettings.Instance.heroPackDatas.Count > 0)) //We have server data
            {
                GenerateShapePacks(sortButton);
            }
            else if (!packsLoading)//We do not have server data, get some
            {
                packsLoading = true;
                packsLoadingIndicator.SetActive(true);
                SocialManager.Instance.GetShapePacks(type, HandleSocialEvents.Instance.gameObject);
            }
            // The tab is recorded even when packs are still loading, so the reply builds packs for
            // the right type.
            _selectedSortButton = sortButton;
        }

        private EnuDesignType DesignTypeFromSortButton(UIButtonSelectable sortButton)
        {
            if (sortButton == shaperButton)
            {
                return EnuDesignType.Shaper;
            }
            else if (sortButton == blockerButton)
            {
                return EnuDesignType.Voxel;
            }
            return EnuDesignType.Hero;
        }

        //Generates all the shape packs, either for the 1st time or any time after (during a double check for new shapes for example)
        public void GenerateShapePacks(UIButtonSelectable sortButton)
        {
            packsLoadingIndicator.SetActive(false);
            EnuDesignType type = DesignTypeFromSortButton(sortButton);

            foreach (ShapePackData packData in type == EnuDesignType.Voxel ? UserSettings.Instance.blockPackDatas : type == EnuDesignType.Shaper ? UserSettings.Instance.shapePackDatas : UserSettings.Instance.heroPackDatas)
            {
                GameObject newPackObject = NGUITools.AddChild(_packsContentRoot.gameObject, shapePackPrefabObject);
                // Names begin with orderBy, so the grid's name-based sorting follows the server
                // order.
                newPackObject.name = "pack" + packData.orderBy; //Helps with reposition later, not the actual category id

                //Set Category Object
                CategoryButton categoryObject = newPackObject.GetComponent<CategoryButton>();
                categoryObject.packId = packData.packId;
                categoryObject.module = type;

                //As the pack data gets updated image gets downloaded for the 1st time
                categoryObject.shopPack = true;
                StartCoroutine(LoadPackImage(categoryObject)); //see if image is on disk else downloads it
            }

            //Trigger UIGrid to reposition, but only after this frame
            StartCoroutine(RepositionAndReset());
        }

        private IEnumerator RepositionAndReset()
        {
            // One frame is waited so the new children exist before the grid lays them out.
            yield return null;
            _packsContentRoot.repositionNow = true; //Block pack packs grid is inside is active
        }

        public void AddShapeToInternalPack(EnuDesignType module, string category, string meshId)
        {
            // Anything that is not Voxel, including Hero, goes to the shaper internal packs.
            ShapePackData[] internalPacks = module == EnuDesignType.Voxel ? blockerInternalPackDatas : shaperInternalPackDatas;

            foreach (ShapePackData packData in internalPacks)
            {
                if (packData.packCategory == category)
                {
                    // Inserted at the front, so the newest shape shows first.
                    packData.meshIdsInPack.Insert(0, meshId);
                    return;
                }
            }
        }

        public void RemoveShapeFromInternalPack(EnuDesignType module, string category, string meshId)
        {
            ShapePackData[] internalPacks = module == EnuDesignType.Voxel ? blockerInternalPackDatas : shaperInternalPackDatas;

            if (internalPacks != null)
            {
                foreach (ShapePackData packData in internalPacks)
                {
                    if (packData.packCategory == category)
                    {
                        packData.meshIdsInPack.Remove(meshId);
                        break;
                    }
                }
            }

            RemoveCardFromGrid(meshId);
        }

        private void RemoveCardFromGrid(string meshId)
        {
            if (cardsGrid == null)
            {
                return;
            }
            foreach (var cardTransform in cardsGrid.GetChildList())
            {
                var card = cardTransform.GetComponent<Card>();

                if (card == null || card.dataModelMesh == null || card.dataModelMesh.uniqueID != meshId)
                {
                    continue;
                }

                Destroy(cardTransform.gameObject);

                //The card was removed, update the grid
                cardsGrid.enabled = true;
                // Reposition only works on an active grid. Otherwise, repositionNow defers the
                // layout until it is enabled.
                if (cardsGrid.gameObject.activeInHierarchy)
                {
                    cardsGrid.Reposition();
                }
                else
                {
                    cardsGrid.repositionNow = true;
                }
                break;
            }
        }

        //Trigger server download of small images
        public void GetSmallShapePackImages()
        {
            //Kill existing sequence if called repeatedly
            if (_smallImageCoroutine != null)
            {
                StopCoroutine(_smallImageCoroutine);
            }

            //Coroutine requires active gameobject to start
            if (!gameObject.activeInHierarchy)
            {
                HandleSocialEvents.Instance.isFetchingShapePackSmallImages = false;
                return;
            }

            IEnumerator coroutineTemp = GetSmallShapePackImagesCoroutine();
            StartCoroutine(coroutineTemp);
            _smallImageCoroutine = coroutineTemp;
        }

        public void SwingSign()
        {
            iTween.Stop(outOfOrderSign);
            // The sign is reset to its base rotation before punching. Otherwise, repeated taps
            // would stack punch offsets onto an already rotated sign.
            outOfOrderSign.transform.localEulerAngles = new Vector3(0, 180, 0);
            iTween.PunchRotation(outOfOrderSign, iTween.Hash("z", 5f, "islocal", true, "time", 3f));
        }

        #region Search
        //You can search for shapes here, everything is taken care of by the buttons in the inspector
        public void SearchForShapes(string searchTerm)
        {
            if (searchTerm == "")
            {
                return;
            }

            if (!SocialManager.Instance.m_bIsConnectedToInternet)
            {
                LanguageManager localLanguageManager = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(localLanguageManager.GetTextValue("ConnectionErrorTitle"), localLanguageManager.GetTextValue("ConnectionErrorTryAgain"), localLanguageManager.GetTextValue("ButtonOk"), (GameObject)null, "");
            }
            else
            {
                searchResultsLabel.gameObject.SetActive(false);
                noResultsLabelObject.SetActive(false);
                selectedPackObject.SetActive(false);
                ClearGridAndDisableGameObject(_packsContentRoot, _packsPanelGameobject);
                ClearGrid(cardsGrid);
                cardsPanel.SetActive(true);

                cardsLoadingIndicator.SetActive(true);
                // The label shows this term. Replies to older searches still add their cards, so
                // the label reflects only the last query sent.
                awaitingSearch = searchTerm;

                // The category argument is 3 for blocker, -1 for shaper and 100 otherwise. The two
                // values after it are passed as 100 and 0.
                SocialManager.Instance.GetMatchingMeshes(searchTerm, _selectedSortButton == blockerButton ? 3 : _selectedSortButton == shaperButton ? -1 : 100, 100, 0, false, HandleSocialEvents.Instance.gameObject);
                shopkeepSpeechBubble.SaySomething("Search", searchTerm);
            }
        }

        public void SearchResultsReceived(List<DataModelMesh> searchedShapes)
        {
            cardsLoadingIndicator.SetActive(false);
            searchResultsLabel.text = "Results for \"" + awaitingSearch + "\"";
            searchResultsLabel.gameObject.SetActive(true);
            foreach (DataModelMesh dmm in searchedShapes)
            {
                GameObject card = NGUITools.AddChild(cardsGrid.gameObject, cardPrefab);
                card.transform.localScale = cardPrefab.transform.localScale;
                card.GetComponent<Card>().useThumbnailImage = true;
                card.GetComponent<Card>().Flip(false, true);
                card.GetComponent<Card>().SetMesh(MeshManager.Instance.GetMeshData(dmm.uniqueID));
                card.GetComponent<Card>().uiDragCamera.draggableCamera = cardsDraggableCamera;
            }

            // Reposition is skipped when there are no results, and only the no-results label is
            // shown.
            if (searchedShapes.Count > 0)
            {
                cardsGrid.Reposition();
            }
            else
            {
                //No results
                noResultsLabelObject.SetActive(true);
            }
        }
        #endregion

        //Called after login, Clears grids and class variables, used by optional pack-select popup
        public void Reset()
        {
            if (PopulateAssets.Instance != null && searchGrid != null)
            {
                PopulateAssets.Instance.ClearShapeGrid(searchGrid.gameObject, searchPanelScrollView, 0);
            }
            ClearGridAndDisableGameObject(_packsContentRoot, _packsPanelGameobject);
            ClearGrid(cardsGrid);
            _currentlySelectedShape = null;
            _currentlyDisplayedShapePack = null;
        }

        //Adds the meshes to the internal packs category objects
        public void FillPackMeshes(EnuDesignType module, string category)
        {
            ShapePackData packData = GetShapePackData(module, category);

            if (packData == null) //should never happen, just a precaution
            {
                Debug.LogError("Got meshes for non existant shape pack? pack category = " + category + ", module = " + module);
                return;
            }

            // Ids are only copied into a pack when it is empty, so repeated server replies do not
            // duplicate them. Internal packs are capped at internalPackLimit, others at 100. For
            // example, 140 ids with a limit of 25 keeps ids 0 to 24.
            if (packData.meshIdsInPack.Count == 0)
            {
                var internalCategory = IsInternalCategory(category);

                int limit = internalCategory ? internalPackLimit : 100;
                if (module == EnuDesignType.Voxel)
                {
                    packData.meshIdsInPack.AddRange(HandleSocialEvents.Instance.meshInVoxelCategoriesIds[category].Count <= limit ? HandleSocialEvents.Instance.meshInVoxelCategoriesIds[category] : HandleSocialEvents.Instance.meshInVoxelCategoriesIds[category].GetRange(0, limit));
                }
                else if (module == EnuDesignType.Shaper)
                {
                    packData.meshIdsInPack.AddRange(HandleSocialEvents.Instance.meshInCategoriesIds[category].Count <= limit ? HandleSocialEvents.Instance.meshInCategoriesIds[category] : HandleSocialEvents.Instance.meshInCategoriesIds[category].GetRange(0, limit));
                }
                else if (module == EnuDesignType.Hero)
                {
                    packData.meshIdsInPack.AddRange(HandleSocialEvents.Instance.meshInHeroCategoriesIds[category].Count <= limit ? HandleSocialEvents.Instance.meshInHeroCategoriesIds[category] : HandleSocialEvents.Instance.meshInHeroCategoriesIds[category].GetRange(0, limit));
                }
            }

            // Cards are rebuilt only if the reply is for the pack currently on screen. Otherwise
            // the ids are stored for the next SelectPack.
            if (cardsPanel.activeSelf && _currentlyDisplayedShapePack != null && _currentlyDisplayedShapePack.packId == packData.packId) //If the cards panel is open and on this category, trigger a refresh
            {
                for (var i = cardsGrid.transform.childCount - 1; i >= 0; i--)
                {
                    Destroy(cardsGrid.transform.GetChild(i).gameObject);
                }
                CreateCards(packData.meshIdsInPack);
                if (cardsGrid.gameObject.activeSelf)
                {
                    cardsGrid.Reposition();
                }
                else
                {
                    cardsGrid.repositionNow = true;
                }
                cardsLoadingIndicator.SetActive(false);
            }
        }

        public bool IsInternalCategory(string category)
        {
            foreach (ShapePackData packData in shaperInternalPackDatas)
            {
                if (packData.packCategory == category)
                {
                    return true;
                }
            }
            foreach (ShapePackData packData in blockerInternalPackDatas)
            {
                if (packData.packCategory == category)
                {
                    return true;
                }
            }
            foreach (ShapePackData packData in heroInternalPackDatas)
            {
                if (packData.packCategory == category)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsInternalPack(GameObject shapePackGameObject)
        {
            ShapePackData shapePackData = shapePackGameObject.GetComponent<ShapePackObject>().packData;

            if (Array.IndexOf(shaperInternalPackDatas, shapePackData) != -1)
            {
                return true;
            }
            if (Array.IndexOf(blockerInternalPackDatas, shapePackData) != -1)
            {
                return true;
            }
            if (Array.IndexOf(heroInternalPackDatas, shapePackData) != -1)
            {
                return true;
            }

            return false;
        }

        //Called from clicking a pack, opens up pack
        public void SelectPack(GameObject packObject)
        {
            CategoryButton shapePackObject = packObject.GetComponent<CategoryButton>();

            //Get the actual pack data as the category button objects go through a few iterations of creation/deletion
            ShapePackData packData = GetShapePackDataById(shapePackObject.packId, shapePackObject.category);

            AnalyticsManager.Instance.LogEvent("Shop:Button:Pack", shapePackObject.packId);

            // The pack button's texture is read into selectedPackTex before clearing. Destroy
            // takes effect at the end of the frame, so the button is still readable.
            ClearGridAndDisableGameObject(_packsContentRoot, _packsPanelGameobject);
            ClearGrid(cardsGrid);

            selectedPackTex.mainTexture = shapePackObject.packTexture.mainTexture;
            selectedPackObject.SetActive(true);
            searchResultsLabel.gameObject.SetActive(false);
            noResultsLabelObject.SetActive(false);

            //Fill the pack with the mesh ids we grabbed from the server
            if (packData.meshIdsInPack.Count == 0)
            {
                //If these are dynamic packs we will request the ids
                EnuDesignType designType = DesignTypeFromSortButton(_selectedSortButton);
                if (designType == EnuDesignType.Voxel)
                {
                    SocialManager.Instance.GetMeshInfoForVoxelCategory(packData.packCategory, true, HandleSocialEvents.Instance.gameObject);
                }
                else if (designType == EnuDesignType.Shaper)
                {
                    SocialManager.Instance.GetMeshInfoForCategory(packData.packCategory, true, HandleSocialEvents.Instance.gameObject);
                }
                else
                {
                    SocialManager.Instance.GetMeshInfoForHeroCategory(packData.packCategory, true, HandleSocialEvents.Instance.gameObject);
                }
                cardsLoadingIndicator.SetActive(true);
            }
            else
            {
                CreateCards(packData.meshIdsInPack);
            }

            _currentlyDisplayedShapePack = packData;
            cardsPanel.SetActive(true);

            //Card grid takes a frame to create child objects, we may as well do it that frame we are not busy
            if (cardsGrid.gameObject.activeSelf)
            {
                cardsGrid.Reposition();
            }
            else
            {
                cardsGrid.repositionNow = true;
            }

            cardsGrid.enabled = true;

            //Reset the draggable camera back to the top of the scroll bar
            cardsDraggableCamera.ResetToTop();

            shopkeepSpeechBubble.SaySomething("SelectPack");
        }

        //Called for each pack we select, or each time it needs more cards - triggers the creation of the card
        private void CreateCards(List<string> meshUids)
        {
            //Force loading indicator off
            cardsLoadingIndicator.SetActive(false);
            // The scroll bar is reset to the top before cards are added, so a new pack never opens
            // part way down.
            cardsScrollBar.Set(0, true);

            // An empty "_mine" pack gets one placeholder card, so the grid is not blank. Other
            // empty packs show nothing.
            if (meshUids.Count() == 0 && SelectedPackCategory == "_mine")
            {
                GameObject card = NGUITools.AddChild(Instance.cardsGrid.gameObject, Instance.card_Mine_NoResultsPrefab);
                card.transform.localScale = Instance.card_Mine_NoResultsPrefab.transform.localScale;
                shopkeepSpeechBubble.SaySomething("NoResultsMyBlockerShapes");
            }

            //Creates a card for each 3D modelqs
            foreach (string t in meshUids)
            {
                // This one id is skipped by value every time, so no card is created for it.
                if (t == "fc3ba896-2270-4971-877a-d918f451104f")//Deprecated shape, wont exist
                {
                    continue;
                }
                GameObject card = NGUITools.AddChild(cardsGrid.gameObject, cardPrefab);
                card.transform.localScale = cardPrefab.transform.localScale;
                card.GetComponent<Card>().useThumbnailImage = true;
                card.GetComponent<Card>().Flip(false, true);
                // GetMeshData is looked up per id. Cards rely on the mesh manager already holding
                // data for every id in the pack.
                card.GetComponent<Card>().SetMesh(MeshManager.Instance.GetMeshData(t));
                card.GetComponent<Card>().uiDragCamera.draggableCamera = cardsDraggableCamera;
            }
        }

        public void HideDisplayCard()
        {
            if (!displayCard.dataModelMesh.unlocked)
            {
                AnalyticsManager.Instance.LogEvent("Shop:Card:ClosedWithoutBuying");
            }

            displayCard.Clear();
            displayCardPanel.SetActive(false);
            shopkeepSpeechBubble.Hide();
        }

        //Select a card to view it's stats etc
        public void SelectShape(OnDragShape onDragShape, string meshId = "")
        {
            // With no meshId, onDragShape must be set. With a meshId, onDragShape is ignored.
            DataModelMesh mesh = meshId == "" ? onDragShape.GetMesh : MeshManager.Instance.GetMeshData(meshId);

            _currentlySelectedShape = mesh;
            displayCard.SetMesh(mesh);
            displayCardPanel.SetActive(true);
            buyCardButton.SetActive(!displayCard.dataModelMesh.unlocked);
            // Add to Design needs the mesh unlocked, its type matching the open design, and the
            // mesh not being a hero type.
            addToDesignButton.SetActive(MeshMatchesCurrentDesign(mesh.meshType) && !mesh.meshType.ToString().Contains("Hero") && displayCard.dataModelMesh.unlocked);

            shopkeepSpeechBubble.SaySomething(mesh.unlocked ? "SelectCard" : "AskToBuy");
        }

        private bool MeshMatchesCurrentDesign(MeshType meshType)
        {
            EnuDesignType currentDesignType = ShapeManager.Instance.GetDesign() != null ? ShapeManager.Instance.GetDesign().designType : (EnuDesignType)(-1);
            bool meshMatchesCurrentDesign = false;
            // Shaper designs accept both Man and Woman model types. Hero designs accept any type
            // whose name contains "Hero".
            if (currentDesignType == EnuDesignType.Voxel && meshType == MeshType.Blocks)
            {
                meshMatchesCurrentDesign = true;
            }
            else if (currentDesignType == EnuDesignType.Shaper && (meshType == MeshType.Man3DModel || meshType == MeshType.Woman3DModel))
            {
                meshMatchesCurrentDesign = true;
            }
            else if (currentDesignType == EnuDesignType.Hero && meshType.ToString().Contains("Hero"))
            {
                meshMatchesCurrentDesign = true;
            }

            return meshMatchesCurrentDesign;
        }

        //Called when edit title button clicked, brings up popup
        public void EditMeshInfo()
        {
            PopupManager.Instance.ShowEditMeshPopup(_currentlySelectedShape, gameObject, "SetMeshInfo");
        }

        //Called when popup closed, sets details of mesh if necessary
        public void SetMeshInfo(bool change)
        {
            if (change)
            {
                shapeInfoCard.titleLabel.text = _currentlySelectedShape.GetLocalisedName();
                shapeInfoCard.descriptionLabel.text = _currentlySelectedShape.GetLocalisedDescription();
                // The English meshName is sent with the localised description, and the other
                // fields are passed as empty or null.
                SocialManager.Instance.EditMesh(_currentlySelectedShape.uniqueID, _currentlySelectedShape.meshName, _currentlySelectedShape.GetLocalisedDescription(), _currentlySelectedShape.cost, "", _currentlySelectedShape.source_link ?? "", null, false, "", HandleSocialEvents.Instance.gameObject);
                _currentlySelectedShape.SaveMetadata(false);
            }
        }

        private IEnumerator UpdateDescriptionCollider()
        {
            yield return null;
            yield return null;
        }

        public void UpdateMeshInfo()
        {
            //change title
            if (SocialManager.Instance.m_bIsConnectedToInternet)
            {
                SocialManager.Instance.UpdateMeshInfo(_currentlySelectedShape.uniqueID, rightPanelTitle.value, "", HandleSocialEvents.Instance.gameObject);
            }
            // The same text is stored as both the English name and the localised name.
            _currentlySelectedShape.meshName = rightPanelTitle.value; //English name
            _currentlySelectedShape.SetLocalisedName(rightPanelTitle.value);
            _currentlySelectedShape.SaveMetadata(false);
        }

        //Called from the lucky dip tab, where user can guess rarity to get a new shape
        public void UseLuckyDip()
        {
            //Just return if we are already requesting the machine
            if (luckyDipInProgress || outOfOrderSign.activeSelf || luckyDipRewardPanel.activeSelf)
            {
                if (outOfOrderSign.activeSelf)
                {
                    SwingSign();
                }
                return;
            }

            // The lucky dip costs exactly one token. It is deducted locally before the server
            // request, so the label updates at once.
            if (SocialManager.Instance.tokens >= 1)
            {
                SocialManager.Instance.tokens -= 1;
                UserSettings.Instance.profileSettingsTokenCountLabel.text = SocialManager.Instance.tokens.ToString();
                SocialManager.Instance.GetMeshForLuckyDip(ShapeManager.Instance.GetDesign() != null ? ShapeManager.Instance.GetDesign().designType : EnuDesignType.Shaper, HandleSocialEvents.Instance.gameObject, "");
                // The shake lasts 30 seconds only so that it outlasts the server round trip.
                // AwardLuckyDip stops it as soon as a mesh arrives, so the real timing comes from
                // the server.
                iTween.ShakeRotation(luckyDipMachine, iTween.Hash("y", 2f, "time", 30f)); //30 seconds, nice and long, actual reward it managed separately
                luckyDipInProgress = true;
            }
            else
            {
                shopkeepSpeechBubble.SaySomething("NotEnoughTokens");
            }
        }

        //Triggered from the server requests, gets machine stopping and eventually gives the reward
        public void AwardLuckyDip(DataModelMesh dataModelMesh)
        {
            iTween.Stop(luckyDipMachine);
            // Resets the machine to its rest pose after the tween stops, so the next shake starts
            // from the same orientation.
            luckyDipMachine.transform.localEulerAngles = new Vector3(-90, 0, 0);
            // If the shop was closed, the lucky dip tab was left, or no dip is in progress, the
            // award is applied with no animation. The shape is still unlocked and reordered even
            // though the user cannot see the machine.
            if (!rootObject.activeSelf || !luckyDipPanel.activeSelf || !luckyDipInProgress)
            {
                SilentlyUnlockShape(dataModelMesh);
                luckyDipInProgress = false;
            }
            else
            {
                _meshToAward = dataModelMesh;
                // The large image is cached as a png under the mesh id. It is only downloaded when
                // that file is missing, and it is fetched in parallel with the card drop
                // animation.
                if (!new FileInfo(MakerAssets.PATH_MESHES + dataModelMesh.uniqueID + "_lrg.png").Exists)
                {
                    // Started by name, so it can also be stopped by name. GetLuckyDipCardImage
                    // reads _meshToAward at its start, so it must begin before GiveReward clears
                    // that field.
                    StartCoroutine("GetLuckyDipCardImage");
                }
                DropDummyCard();
                MasterAudio.PlaySoundAndForget("LuckyDipEject");
            }
        }

        private IEnumerator GetLuckyDipCardImage() //Callback for lucky dip card, download the card thumbnail if we don;t already have it
        {
            // The uid is captured before the first yield, because GiveReward may set _meshToAward
            // to null while the download is running.
            var uid = _meshToAward.uniqueID;
            var location = $"{SocialManager.Instance.m_sAssetRootUrl}img/mesh/{uid}_lrg.jpg";
            yield return StartCoroutine(SocialManager.Instance.LoadTexturePerformQuery(location, "", 2));
            Texture2D dataModelMeshImageResult  = SocialManager.Instance.m_dRequestedTextures[location];
            SocialManager.Instance.m_dRequestedTextures.Remove(location);
            if (dataModelMeshImageResult != null)
            {
                var fileStream = new FileInfo(MakerAssets.PATH_MESHES + uid + "_lrg.png").OpenWrite();
                var itemBGBytes = dataModelMeshImageResult.EncodeToPNG();
                // OpenWrite does not truncate, so the length is set to zero first. Otherwise a
                // shorter png would leave trailing bytes from an older, longer file.
                fileStream.SetLength(0);
                fileStream.Flush();
                fileStream.Write(itemBGBytes, 0, itemBGBytes.Length);
                fileStream.Close();
                // The image is only applied if the reward card is still showing this same mesh. By
                // the time the download finishes, the card may have been collected or reused for
                // another dip.
                if (luckyDipRewardCard.gameObject.activeSelf && luckyDipRewardCard.dataModelMesh != null && luckyDipRewardCard.dataModelMesh.uniqueID == uid)
                {
                    luckyDipRewardCard.ShowImage(false);
                }
            }
        }

        private void DropDummyCard()
        {
            _dummyCard = Instantiate(dummyCardPrefab, cardDummyStartTransform.position, dummyCardPrefab.transform.rotation);
            string typeString = ShapeManager.Instance.GetDesign() == null ? "shaper" : ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel ? "blocker" : ShapeManager.Instance.GetDesign().designType == EnuDesignType.Hero ? "hero" : "shaper";
            _dummyCard.GetComponent<Renderer>().material.SetTexture("_MainTex", Resources.Load("cards/card_" + typeString + "_base") as Texture2D);
            iTween.MoveTo(_dummyCard, iTween.Hash("position", cardDummyEndTransform.position, "time", 0.75f, "easetype", "easeOutCubic",
                "oncomplete", "DummyCardDropped", "oncompletetarget", gameObject));
        }

        private void DummyCardDropped()
        {
            StartCoroutine("GiveReward");
        }

        ///<summary>Gives the user the reward. Triggered from a callback either when the dip returns a prize, of from dummy card animation complete (whichever happens last)</summary>
        public IEnumerator GiveReward()
        {
            // Waits until a mesh has been awarded. This coroutine can start from the dummy card
            // finishing its drop before the server reply has arrived, so it polls each frame and
            // the reward is only shown once both have happened.
            while (_meshToAward == null)
            {
                yield return null;
            }
            Destroy(_dummyCard);
            luckyDipRewardCard.SetMesh(_meshToAward, false);
            luckyDipRewardPanel.SetActive(true);
            iTween.Stop(luckyDipRewardCard.gameObject);
            luckyDipRewardCard.transform.localEulerAngles = new Vector3(0, 180, 5);
            // The card starts face down at 180 degrees with a 5 degree tilt. It turns to 10
            // degrees, and FlipCard then continues to -180, so the reveal comes from two chained
            // tweens.
            iTween.RotateTo(luckyDipRewardCard.gameObject, iTween.Hash("y", 10, "time", 0.75f, "easetype", "easeOutSine",
                "oncomplete", "FlipCard", "oncompletetarget", gameObject));
            MasterAudio.PlaySoundAndForget("LuckyDipJingle");
            UnlockShapeInGrids(_meshToAward.uniqueID, true);
            shopkeepSpeechBubble.SaySomething(_meshToAward.rarity == "Rainbow" ? "LuckyDipRewardRainbow" : "LuckyDipReward");
            // Clearing the awarded mesh and the in-progress flag last lets the next lucky dip
            // start, and makes a later GiveReward wait again instead of reusing this mesh.
            _meshToAward = null;
            luckyDipInProgress = false;
        }

        private void FlipCard()
        {
            iTween.RotateTo(luckyDipRewardCard.gameObject, iTween.Hash("y", -180, "time", 0.75f, "easetype", "easeInOutQuad",
                "oncomplete", "CardRotation", "oncompletetarget", gameObject));
        }

        private void CardRotation()
        {
            shopkeepSpeechBubble.SaySomething(luckyDipRewardCard.dataModelMesh.rarity == "Rainbow" ? "LuckyDipRewardRainbow" : "LuckyDipReward");

            if (luckyDipRewardCard.dataModelMesh.rarity == "Rainbow")
            {
                rainbowUnlockParticle.gameObject.SetActive(true);
                rainbowUnlockParticle.Play();
                TODOList.Instance.DidTask(TODOList.Objective.RainbowCard);
            }

            // This loops forever as an idle spin. CollectReward, or closing the shop, clears the
            // card.
            iTween.RotateBy(luckyDipRewardCard.gameObject, iTween.Hash("y", 1f, "time", 10f, "easetype", "easeInOutBack", "looptype", "loop"));
        }

        //Called from the lucky dip panel once a user has seen there reward (or their punishment if it is a rubbish shape)
        public void CollectReward()
        {
            luckyDipRewardPanel.SetActive(false);
            luckyDipRewardCard.Clear();
            shopkeepSpeechBubble.Hide();
        }

        private IEnumerator ReselectTopLeftShape() //Called after search finished to reselect top left card, gives correct tags etc
        {
            yield return null;
            // Two frames are waited. The first lets the grid settle which card is top left, and
            // the second lets that card be marked as unlocked.
            yield return null; //Bit daft but we wait a frame to let the grid decide which card is top left (think it waits a frame anyway hence stops flickering), and another to let the card get marked as unlocked (which happens a frame after AwardLuckyDip())
            OnDragShape onDragShape = searchGrid.GetChild(0).GetComponentInChildren<OnDragShape>();
            SelectShape(onDragShape);
        }

        /// <summary>
        /// Action for attribution link clicked
        /// </summary>
        [Obsolete("Part of an old display for buying shape cards that is not used. Delete")]
        [UsedImplicitly]
        public void AttributionLinkClicked()
        {
            if (_currentlySelectedShape != null && _currentlySelectedShape.source_link != "")
            {
                Application.OpenURL(_currentlySelectedShape.source_link);
            }
        }

        public void AddToDesignButtonPressed()
        {
            AnalyticsManager.Instance.LogEvent("Shop:Card:AddToDesign");
            // Close runs before the add, so the editor cameras and panels are back when the shape
            // appears. The uid is copied first because SvgImporterHelper is handed a coroutine
            // that outlives the shop.
            if (SvgImporterHelper.IsSvgImportGroup(_currentlySelectedShape.uniqueID))
            {
                string uid = _currentlySelectedShape.uniqueID;
                Close();
                ShapeManager.Instance.StartCoroutine(SvgImporterHelper.AddSvgImportGroup(uid, Vector3.zero));
            }
            else
            {
                // If base data loads synchronously, the shape is added at once. Otherwise,
                // shapeToAdd marks it for adding when the server reply arrives.
                if (!_currentlySelectedShape.isBaseDataLoaded)
                {
                    _currentlySelectedShape.GetBaseData(true);
                }
                Close();

                if (_currentlySelectedShape.isBaseDataLoaded)
                {
                    // This reads GetDesign without a null check, so a design is expected to be
                    // open here.
                    if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                    {
                        StartCoroutine(World.Instance.AddCapture(_currentlySelectedShape));
                    }
                    else
                    {
                        ShapeManager.Instance.AddAndSelectShape(Vector3.zero, _currentlySelectedShape.uniqueID);
                    }
                }
                else //Wait for it to load then add it
                {
                    ShapeManager.Instance.ShowLoadingIndicator();
                    ShapeManager.Instance.shapeToAdd = _currentlySelectedShape.uniqueID;
                    SocialManager.Instance.GetMeshData(_currentlySelectedShape.uniqueID, gameObject);
                }
            }
        }

        public void ImportStlButtonPressed()
        {
            AnalyticsManager.Instance.LogEvent("Shaper:Button:ImportStl");

            LanguageManager localLanguageManager = LanguageManager.Instance;
            if (SocialManager.Instance.m_bIsConnectedToInternet)
            {
                // Stale import variables are removed before a new import, so later popups do not
                // pick up data from an earlier run.
                GlobalBlackboard tempBlackBoard = GlobalBlackboard.Find("CyneRaBlackBoard");
                tempBlackBoard.RemoveVariable("MeshImport_CurrentImportedMeshData");
                tempBlackBoard.RemoveVariable("MeshImport_SnapshotTexture");
                tempBlackBoard.RemoveVariable("MeshImport_ImportedDataModelMesh");
                tempBlackBoard.RemoveVariable("MeshImport_ImportedViewShape");

                //Start mesh selection 
                MeshImporterHelper.StartMeshImportProcess(delegate(ImportMeshDataContainer importedMeshDataContainer)
                {
                    //In mesh selection we import a mesh outside of app 
                    //For the next step in mesh importer we need to convert that imported mesh into dataMeshModel and add it to shaper app
                    tempBlackBoard.AddVariable<ImportMeshDataContainer>("MeshImport_CurrentImportedMeshData");
                    MeshImporterHelper.ConvertAndAddToLocalShaper(
                        importedMeshData: importedMeshDataContainer,
                        aTags: new[] {"imported", "_imported"},
                        languageCode: LanguageManager.Instance.CurrentlyLoadedCulture.languageCode,
                        onComplete: delegate(DataModelMesh resultDataModelMesh)
                        {
                            tempBlackBoard.AddVariable<Texture2D>("MeshImport_SnapshotTexture");
                            tempBlackBoard.AddVariable("MeshImport_ImportedDataModelMesh", resultDataModelMesh);
                            
                            //We add and select the mesh in the editor and ask the next popup to capture a snapshot of it.
                            ViewShape importedViewShape = ShapeManager.Instance.AddAndSelectShape(Vector3.zero, resultDataModelMesh.uniqueID);
                            tempBlackBoard.AddVariable("MeshImport_ImportedViewShape", importedViewShape);

                            //Add snapshot window with title
                            PopupGenerator.ShowViewPopup("MeshImporterSnapshotViewPopup");
                        });
                }, delegate(string error)
                {
                    Debug.LogError(error);
                    PopupManager.Instance.ShowInfoPopup(localLanguageManager.GetTextValue("TitleOhNo"), error, localLanguageManager.GetTextValue("ButtonOk"));
                });
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup(localLanguageManager.GetTextValue("ConnectionRequiredTitle"), localLanguageManager.GetTextValue("PopupContent8"), localLanguageManager.GetTextValue("ButtonOk"));
            }
        }

        //Sets the details of the top designs
        public void SetTopDesign(int index, DesignInfo designInfo, bool isPack)
        {
            // The index must be within the top-designs array of the chosen panel.
            BrowserItemClick browserItemClick = isPack ? packInfoTopDesigns[index] : shapeInfoTopDesigns[index];
            if (designInfo == null)
            {
                browserItemClick.myLoadingIndicator.gameObject.SetActive(false);
                browserItemClick.noResultObject.SetActive(true);
            }
            else
            {
                browserItemClick.designInfo = designInfo;
                browserItemClick.RefreshDesignInfo();    //Image could have come in already but just thumnail needed . Don't set from here

                if (browserItemClick.designInfo.GetThumbnailSnapshot() != null) //Have image yet, thumbnail downloaded in SetPngLageIfInCache()
                {
                    browserItemClick.OnImageReceived();
                }
                else //Don't have image yet thumnail download in GetImageIfInCache()
                {
                    // Cover pictures are only requested with a thumbnail url and a connection.
                    // Otherwise the loading state remains.
                    if (browserItemClick.designInfo.thumbnailUrl != "" && SocialManager.IsConnectedToInternet)
                    {
                        StartCoroutine(SocialManager.Instance.GetCoverPicture(browserItemClick.designInfo, true, true, browserItemClick.gameObject));
                    }
                }
            }
        }

        public void FlashInsufficientTokens()
        {
            // Stopping first restarts the flash, so rapid taps do not overlap two loops.
            StopCoroutine("FlashInsufficientTokensCoroutine");
            StartCoroutine("FlashInsufficientTokensCoroutine");
        }

        //Flashed the insufficient tokens button 3 times
        private IEnumerator FlashInsufficientTokensCoroutine()
        {
            flashInsufficientTokensObject.SetActive(false);
            // Six toggles from hidden give three visible flashes, each lasting 0.25 seconds, and
            // the object ends hidden.
            for (int i = 0; i < 6; i++)
            {
                flashInsufficientTokensObject.SetActive(!flashInsufficientTokensObject.activeSelf);
                yield return new WaitForSeconds(0.25f);
            }
            flashInsufficientTokensObject.SetActive(false);
        }

        //Called when shape was successfully unlocked to show the user how many tokens they lost
        public void ShowMinusTokens(int cost, bool luckyDip)
        {
            // The cost and luckyDip parameters do not change the animation.
            iTween.RotateBy(userTokensObject, iTween.Hash("y", -2, "islocal", true, "time", 2.5f, "easetype", "easeOutCubic"));
            StopCoroutine("FlashUserTokens");
            StartCoroutine("FlashUserTokens");
        }

        //Called when a purchase is attempted, flashes brackets around number of tokens (two colors)
        private IEnumerator FlashUserTokens()
        {
            userTokenCountLabel.gameObject.SetActive(true);
            // Sixteen toggles at 0.25 seconds flash for 4 seconds. The label starts shown and an
            // even count leaves it shown.
            for (int i = 0; i < 16; i++)
            {
                yield return new WaitForSeconds(0.25f);
                userTokenCountLabel.gameObject.SetActive(!userTokenCountLabel.gameObject.activeSelf);
            }
        }

        private void MinusOneTweenComplete(GameObject minusOneObject)
        {
            Destroy(minusOneObject);
        }

        //Called from button inside shape info when a user clicks to buy a shape
        public void UnlockShapeOrPack()
        {
            // && binds tighter than ||. This reads as "looking at a shape and too poor for it" or
            // "looking at a pack and too poor for it". Only the visible panel's price is checked.
            if (LookingAtShape && SocialManager.Instance.tokens < _currentlySelectedShape.cost || LookingAtPack && SocialManager.Instance.tokens < _currentlyDisplayedShapePack.packCost)
            {
                FlashInsufficientTokens();
                return;
            }

            string itemName = LookingAtShape ? LanguageManager.Instance.GetTextValue("ShapeExplorerUnlockShape") : LanguageManager.Instance.GetTextValue("ShapeExplorerUnlockPack");

            // The placeholders are <arg1> for current tokens, <arg2> for the item word and <arg3>
            // for the price. For example, with 12 tokens and a shape costing 5, the text reads
            // with 12, "shape" and 5.
            string description = LanguageManager.Instance.GetTextValue("ShapeExplorerUnlockMessage").Replace("<arg1>", SocialManager.Instance.tokens.ToString()).Replace("<arg2>", itemName).Replace("<arg3>", LookingAtShape ? _currentlySelectedShape.cost.ToString() : _currentlyDisplayedShapePack.packCost.ToString());

            string title = LanguageManager.Instance.GetTextValue("ShapeExplorerUnlock") + " " + itemName;

            // The reply arrives by name at UnlockPopupChoice on this object. Renaming that method
            // breaks the popup callback.
            PopupManager.Instance.ShowYesNoPopup(title, description, LanguageManager.Instance.GetTextValue("ButtonYes"), LanguageManager.Instance.GetTextValue("ButtonNo"), gameObject, "UnlockPopupChoice");
        }

        public void UnlockCard()
        {
            if (displayCard.dataModelMesh == null)
            {
                Debug.LogWarning("UnlockCard with null selected shape");
                return;
            }

            // Tokens are deducted locally before the server call, and the mesh is marked unlocked
            // at once. The server request comes last, after the local state and metadata are
            // saved.
            if (SocialManager.Instance.tokens >= displayCard.dataModelMesh.cost) //User has enough tokens for this shape
            {
                MasterAudio.PlaySoundAndForget("BuyItem");
                _bought = true;

                AnalyticsManager.Instance.LogEvent("Shop:Card:Bought");
                //Take or give tokens to the local user.
                SocialManager.Instance.tokens -= displayCard.dataModelMesh.cost;

                displayCard.dataModelMesh.unlocked = true;
                UserSettings.Instance.profileSettingsTokenCountLabel.text = SocialManager.Instance.tokens.ToString();
                string category = displayCard.dataModelMesh.category;

                //Generate a new array of MeshIds to move the mesh to the top after being unlocked on just this user machine
                if (_selectedSortButton == blockerButton)
                {
                    if (HandleSocialEvents.Instance.meshInVoxelCategoriesIds.ContainsKey(category) && HandleSocialEvents.Instance.meshInVoxelCategoriesIds[category] != null)
                    {
                        HandleSocialEvents.Instance.meshInVoxelCategoriesIds[category].Remove(displayCard.dataModelMesh.uniqueID);
                        HandleSocialEvents.Instance.meshInVoxelCategoriesIds[category].Insert(0, displayCard.dataModelMesh.uniqueID);
                    }
                }
                else if (_selectedSortButton == shaperButton)
                {
                    if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey(category) && HandleSocialEvents.Instance.meshInCategoriesIds[category] != null)
                    {
                        HandleSocialEvents.Instance.meshInCategoriesIds[category].Remove(displayCard.dataModelMesh.uniqueID);
                        HandleSocialEvents.Instance.meshInCategoriesIds[category].Insert(0, displayCard.dataModelMesh.uniqueID);
                    }
                }
                else if (_selectedSortButton == heroButton)
                {
                    if (HandleSocialEvents.Instance.meshInHeroCategoriesIds.ContainsKey(category) && HandleSocialEvents.Instance.meshInHeroCategoriesIds[category] != null)
                    {
                        HandleSocialEvents.Instance.meshInHeroCategoriesIds[category].Remove(displayCard.dataModelMesh.uniqueID);
                        HandleSocialEvents.Instance.meshInHeroCategoriesIds[category].Insert(0, displayCard.dataModelMesh.uniqueID);
                    }
                }
                
                UnlockShapeInGrids(displayCard.dataModelMesh.uniqueID, true);

                iTween.RotateBy(displayCard.gameObject, iTween.Hash("y", 1f, "time", 0.85f, "easetype", "easeOutQuad"));
                displayCard.CardUnlocked();
                buyCardButton.SetActive(false);

                // Hero meshes are never offered for Add to Design, even in a hero design. The same
                // exclusion applies in SelectShape.
                addToDesignButton.SetActive(MeshMatchesCurrentDesign(displayCard.dataModelMesh.meshType) && !displayCard.dataModelMesh.meshType.ToString().Contains("Hero"));

                shopkeepSpeechBubble.SaySomething("BuySomething");

                //anim done in those functions.
                displayCard.dataModelMesh.SaveMetadata(false);

                SocialManager.Instance.UnlockShapes(new List<string>{displayCard.dataModelMesh.uniqueID}, displayCard.dataModelMesh.cost, HandleSocialEvents.Instance.gameObject);

            }
            else
            {
                AnalyticsManager.Instance.LogEvent("Shop:Card:BuyNotEnoughTokens");
                shopkeepSpeechBubble.SaySomething("NotEnoughTokens");
            }
        }

        //find the category of the mesh by checking the category tag and skipping _public if it is set as the first tag
        private string GetCategoryFromTags(DataModelMesh dataModelMesh, string excludeString = "")
        {
            // Tags are checked in order, skipping one matching excludeString. The first of the
            // three library tags wins, and "_shape_library" is the fallback.
            foreach (DataModel.DataModelTag tag in dataModelMesh.tagDatas)
            {
                if (tag.text != excludeString)
                {
                    if (tag.text == "_shape_library" || tag.text == "_imported" || tag.text == "_drawn")
                    {
                        return tag.text;
                    }
                }
            }
            return "_shape_library";
        }

        //Called if user selects yes from the popup, unlocks the selected shape
        private void UnlockPopupChoice(bool unlock)
        {
            if (unlock)
            {
                if (LookingAtShape)
                {
                    if (_currentlySelectedShape == null)
                    {
                        Debug.LogWarning("UnlockPopupChoice with null selected shape");
                        return;
                    }

                    SocialManager.Instance.tokens -= _currentlySelectedShape.cost;
                    UserSettings.Instance.profileSettingsTokenCountLabel.text = SocialManager.Instance.tokens.ToString();
                    userTokenCountLabel.text = SocialManager.Instance.tokens.ToString() + SocialManager.Instance.tokenLocalisation(SocialManager.Instance.tokens);
                    ShowMinusTokens(_currentlySelectedShape.cost, false);
                    _currentlySelectedShape.unlocked = true;
                    //Generate a new array of MeshIds to move the mesh to the top after being unlocked on just this user machine

                    string c = _currentlySelectedShape.category; //Should only be one category at this point

                    // Design type is derived from the mesh type. Blocks means Voxel, any type
                    // whose name contains "Hero" means Hero, and everything else means Shaper.
                    EnuDesignType type = _currentlySelectedShape.meshType == MeshType.Blocks ? EnuDesignType.Voxel : (_currentlySelectedShape.meshType.ToString().Contains("Hero") ? EnuDesignType.Hero : EnuDesignType.Shaper);

                    if (type == EnuDesignType.Voxel) //Implied unlock
                    {
                        if (HandleSocialEvents.Instance.meshInVoxelCategoriesIds.ContainsKey(c) && HandleSocialEvents.Instance.meshInVoxelCategoriesIds[c] != null)
                        {
                            HandleSocialEvents.Instance.meshInVoxelCategoriesIds[c].Remove(_currentlySelectedShape.uniqueID);
                            HandleSocialEvents.Instance.meshInVoxelCategoriesIds[c].Insert(0, _currentlySelectedShape.uniqueID);
                        }
                    }
                    else if (type == EnuDesignType.Hero)
                    {
                        if (HandleSocialEvents.Instance.meshInHeroCategoriesIds.ContainsKey(c) && HandleSocialEvents.Instance.meshInHeroCategoriesIds[c] != null)
                        {
                            HandleSocialEvents.Instance.meshInHeroCategoriesIds[c].Remove(_currentlySelectedShape.uniqueID);
                            HandleSocialEvents.Instance.meshInHeroCategoriesIds[c].Insert(0, _currentlySelectedShape.uniqueID);
                        }
                    }
                    else if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey(c) && HandleSocialEvents.Instance.meshInCategoriesIds[c] != null)
                    {
                        HandleSocialEvents.Instance.meshInCategoriesIds[c].Remove(_currentlySelectedShape.uniqueID);
                        HandleSocialEvents.Instance.meshInCategoriesIds[c].Insert(0, _currentlySelectedShape.uniqueID);
                    }

                    // The unlock time is set before SelectShape, so the refreshed display card
                    // sees the new state.
                    _currentlySelectedShape.unlockedOn = DateTime.Now;
                    SelectShape(null, _currentlySelectedShape.uniqueID);
                    UnlockShapeInGrids(_currentlySelectedShape.uniqueID, true);

                    shapeInfoCard.CardUnlocked();
                    shapeInfoUnlockButton.SetActive(false);
                    topDesignsObject.transform.localPosition = new Vector2(topDesignsObject.transform.localPosition.x, topDesignsYPosWithoutUnlock);


                    _currentlySelectedShape.SaveMetadata(false);

                    SocialManager.Instance.UnlockShapes(new List<string>{_currentlySelectedShape.uniqueID}, _currentlySelectedShape.cost, HandleSocialEvents.Instance.gameObject);
                }
                else if (LookingAtPack)
                {
                    if (_currentlyDisplayedShapePack == null)
                    {
                        Debug.LogWarning("UnlockPopupChoice with null selected pack");
                        return;
                    }

                    //Remove tokens
                    SocialManager.Instance.tokens -= _currentlyDisplayedShapePack.packCost;
                    UserSettings.Instance.profileSettingsTokenCountLabel.text = SocialManager.Instance.tokens.ToString();
                    userTokenCountLabel.text = SocialManager.Instance.tokens.ToString() + SocialManager.Instance.tokenLocalisation(SocialManager.Instance.tokens);
                    ShowMinusTokens(_currentlyDisplayedShapePack.packCost, false);

                    List<string> shapeIds = new List<string>();
                    bool updateCurrentCategory = false;

                    //Unlock each shape in the pack
                    foreach (string meshId in _currentlyDisplayedShapePack.meshIdsInPack)
                    {
                        DataModelMesh meshData = MeshManager.Instance.GetMeshData(meshId);

                        if (meshData != null && !meshData.unlocked)
                        {
                            EnuDesignType type = meshData.meshType == MeshType.Blocks ? EnuDesignType.Voxel : (meshData.meshType.ToString().Contains("Hero") ? EnuDesignType.Hero : EnuDesignType.Shaper);

                            if (type == EnuDesignType.Voxel) //Implied unlock
                            {
                                if (HandleSocialEvents.Instance.meshInVoxelCategoriesIds.ContainsKey(meshData.category) && HandleSocialEvents.Instance.meshInVoxelCategoriesIds[meshData.category] != null)
                                {
                                    HandleSocialEvents.Instance.meshInVoxelCategoriesIds[meshData.category].Remove(meshId);
                                    HandleSocialEvents.Instance.meshInVoxelCategoriesIds[meshData.category].Insert(0, meshId);
                                }

                                if (UserSettings.Instance.currentCategoryVoxel == meshData.category)
                                {
                                    updateCurrentCategory = true;
                                }

                            }
                            else if (type == EnuDesignType.Hero)
                            {
                                if (HandleSocialEvents.Instance.meshInHeroCategoriesIds.ContainsKey(meshData.category) && HandleSocialEvents.Instance.meshInHeroCategoriesIds[meshData.category] != null)
                                {
                                    HandleSocialEvents.Instance.meshInHeroCategoriesIds[meshData.category].Remove(meshId);
                                    HandleSocialEvents.Instance.meshInHeroCategoriesIds[meshData.category].Insert(0, meshId);
                                }
                            }
                            else
                            {
                                if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey(meshData.category) && HandleSocialEvents.Instance.meshInCategoriesIds[meshData.category] != null)
                                {
                                    HandleSocialEvents.Instance.meshInCategoriesIds[meshData.category].Remove(meshId);
                                    HandleSocialEvents.Instance.meshInCategoriesIds[meshData.category].Insert(0, meshId);
                                }

                                // Only Shaper and Voxel meshes can flag the current category. Hero
                                // meshes never trigger the refresh.
                                if (UserSettings.Instance.currentCategory == meshData.category)
                                {
                                    updateCurrentCategory = true;
                                }
                            }

                            shapeIds.Add(meshId);
                            meshData.unlocked = true;
                            // false stops a per-mesh editor grid refresh. A single
                            // RefreshCurrentCategoryIndexes runs after the loop if any mesh
                            // belonged to the current category.
                            UnlockShapeInGrids(meshId, false);

                            meshData.SaveMetadata(false);
                        }
                    }

                    if (updateCurrentCategory)
                    {
                        PopulateAssets.Instance.RefreshCurrentCategoryIndexes();
                    }

                    // One request covers the whole pack, with the full pack cost. If every mesh
                    // was already unlocked, the list may be empty.
                    SocialManager.Instance.UnlockShapes(shapeIds, _currentlyDisplayedShapePack.packCost, HandleSocialEvents.Instance.gameObject);
                }
            }
        }

        public void SilentlyUnlockShape(DataModelMesh dataModelMesh)
        {
            string meshId = dataModelMesh.uniqueID;
            string c = dataModelMesh.category;

            // Any mesh that is not Blocks goes to the shaper lists, including Hero meshes, unlike
            // the other unlock paths.
            if (dataModelMesh.meshType == MeshType.Blocks) //Implied unlock. Remove and add at 0
            {
                if (HandleSocialEvents.Instance.meshInVoxelCategoriesIds.ContainsKey(c) && HandleSocialEvents.Instance.meshInVoxelCategoriesIds[c] != null)
                {
                    HandleSocialEvents.Instance.meshInVoxelCategoriesIds[c].Remove(meshId);
                    HandleSocialEvents.Instance.meshInVoxelCategoriesIds[c].Insert(0, meshId);
                }
            }
            else
            {
                if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey(c) && HandleSocialEvents.Instance.meshInCategoriesIds[c] != null)
                {
                    HandleSocialEvents.Instance.meshInCategoriesIds[c].Remove(meshId);
                    HandleSocialEvents.Instance.meshInCategoriesIds[c].Insert(0, meshId);
                }
            }

            dataModelMesh.unlocked = true;

            dataModelMesh.SaveMetadata(false);

            UnlockShapeInGrids(dataModelMesh.uniqueID, true);
        }

        //Called when a shape has been unlocked, passes to grids which have the shape to update the unlock text
        public void UnlockShapeInGrids(string meshId, bool refreshEditorGrid)
        {
            MeshType meshType = MeshManager.Instance.GetMeshData(meshId).meshType;
            EnuDesignType designType = meshType == MeshType.Blocks ? EnuDesignType.Voxel : (meshType.ToString().Contains("Hero") ? EnuDesignType.Hero : EnuDesignType.Shaper);

            // Hero unlocks only update the shop cards grid. They return before the editor panel
            // grids and new-shape counters are touched.
            if (designType == EnuDesignType.Hero)
            {
                foreach (Transform cardTransform in cardsGrid.transform)
                {
                    Card cardInGrid = cardTransform.GetComponent<Card>();
                    if (cardInGrid.dataModelMesh.uniqueID == meshId)
                    {
                        cardInGrid.CardUnlocked();
                        break;
                    }
                }

                // Assigning the parameter has no effect once the method returns. The early return
                // alone skips the editor refresh.
                refreshEditorGrid = false;
                return;
            }

            // Unlike the hero branch, this loop does not stop at the first match. Every card for
            // this mesh in the grid is updated.
            foreach (Transform cardTransform in cardsGrid.transform)
            {
                Card cardInGrid = cardTransform.GetComponent<Card>();
                if (cardInGrid.dataModelMesh.uniqueID == meshId)
                {
                    cardInGrid.CardUnlocked();
                }
            }

            //draggable shape may have been the last mesh into the active grid move them to top left
            if (GridContainsMeshButton(ReferenceManagerStart.Instance.shape3DInShapePanelGrid.GetComponent<UIGrid>(), meshId) || GridContainsMeshButton(ReferenceManagerStart.Instance.shape3DInVoxelGrid.GetComponent<UIGrid>(), meshId))
            {
                if (designType == EnuDesignType.Voxel)
                {
                    UnlockShapeInGrid(ReferenceManagerStart.Instance.shape3DInVoxelGrid.GetComponent<UIGrid>(), meshId, true);
                }
                else
                {
                    UnlockShapeInGrid(ReferenceManagerStart.Instance.shape3DInShapePanelGrid.GetComponent<UIGrid>(), meshId, true);
                }
            }
            else
            {
                //draggable shape isn't in the active category so add it to the approripate category to be visible on next load
                string category = MeshManager.Instance.GetMeshData(meshId).category;
                MeshManager.Instance.GetMeshData(meshId).newShape = true;
                // When the mesh's category is the one open in the editor, a button is added at
                // once. Other categories only get a count and a badge, which are shown on next
                // load.
                if (designType == EnuDesignType.Shaper && UserSettings.Instance.currentCategory == category || designType == EnuDesignType.Voxel && UserSettings.Instance.currentCategoryVoxel == category)
                {
                    PopulateAssets.Instance.AddShapeToGrid(meshId, PopulateAssets.Instance.shape3DInShapePanelPrefab, PopulateAssets.Instance.currentShapesGrid, false).GetComponentInChildren<OnDragShape>().newIconObject.SetActive(true);
                }
                else if (designType == EnuDesignType.Voxel)
                {
                    if (UserSettings.Instance.newBlocksInCategory.ContainsKey(category))
                    {
                        UserSettings.Instance.newBlocksInCategory[category]++;
                    }
                    else
                    {
                        UserSettings.Instance.newBlocksInCategory.Add(category, 1);
                    }

                    if (VoxelPanelManager.Instance != null)
                    {
                        VoxelPanelManager.Instance.newShapesBadge.SetActive(true);
                    }
                }
                else
                {
                    if (UserSettings.Instance.newShapesInCategory.ContainsKey(category))
                    {
                        UserSettings.Instance.newShapesInCategory[category]++;
                    }
                    else
                    {
                        UserSettings.Instance.newShapesInCategory.Add(category, 1);
                    }

                    if (ShapePanelManager.Instance != null)
                    {
                        ShapePanelManager.Instance.newShapesBadge.SetActive(true);
                    }
                }
            }
            if (refreshEditorGrid)
            {
                // This indexes the dictionary directly by the current category. The current
                // category key is expected to be present whenever an editor refresh is requested.
                var meshIdsInPack = designType == EnuDesignType.Voxel ? HandleSocialEvents.Instance.meshInVoxelCategoriesIds[UserSettings.Instance.currentCategoryVoxel] : HandleSocialEvents.Instance.meshInCategoriesIds[UserSettings.Instance.currentCategory];
                if (meshIdsInPack != null && meshIdsInPack.Contains(meshId))
                {
                    PopulateAssets.Instance.RefreshCurrentCategoryIndexes();
                }
            }
        }

        public string GetPackNameFromId(int id)
        {
            // Only shaper and block server packs are searched. Hero and internal packs return "".
            foreach (ShapePackData packData in UserSettings.Instance.shapePackDatas)
            {
                if (packData.packId == id)
                {
                    return packData.packName;
                }
            }
            foreach (ShapePackData packData in UserSettings.Instance.blockPackDatas)
            {
                if (packData.packId == id)
                {
                    return packData.packName;
                }
            }
            return "";
        }

        //Called when the user changes category from the cameras category panel (we optionally force refresh update if shopkeep changes it)
        public void UserCategoryChanged(string newCategory, bool forceUpdate = false)
        {
            //If we already got the shapes for this category
            if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey(newCategory) || HandleSocialEvents.Instance.meshInVoxelCategoriesIds.ContainsKey(newCategory) || HandleSocialEvents.Instance.meshInHeroCategoriesIds.ContainsKey(newCategory))
            {
                StartCoroutine(PopulateAssets.Instance.PopulateShapes(true, ShapeManager.Instance.GetDesign() != null ? ShapeManager.Instance.GetDesign().designType : (EnuDesignType)(-1), true, false, forceUpdate ? newCategory : ""));
                // This expects the search grid to have at least one child, or GetChild(0) fails.
                OnDragShape onDragShape = searchGrid.GetChild(0).GetComponentInChildren<OnDragShape>();
                SelectShape(onDragShape);
            }
            else //Fetch the shapes
            {
                if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                {
                    SocialManager.Instance.GetMeshInfoForVoxelCategory(newCategory, true, HandleSocialEvents.Instance.gameObject);
                }
                else if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Shaper)
                {
                    SocialManager.Instance.GetMeshInfoForCategory(newCategory, true, HandleSocialEvents.Instance.gameObject);
                }
                else if(ShapeManager.Instance.GetDesign().designType == EnuDesignType.Hero)
                {
                    SocialManager.Instance.GetMeshInfoForHeroCategory(newCategory, true, HandleSocialEvents.Instance.gameObject);
                }
                PopulateAssets.Instance.ClearShapes(true, false);
                searchLoadingIndicator.SetActive(true);
            }
        }

        //Triggered after pack data is returned from the server, can request more shapes as this restarts after finishing
        public IEnumerator GetSmallShapePackImagesCoroutine()
        {
            // Shaper categories are checked first, then voxel ones. A category in both lists is
            // treated as shaper.
            List<string> 
                categories = new List<string>();
            categories.AddRange(UserSettings.Instance.userCategories);
            categories.AddRange(UserSettings.Instance.userCategoriesVoxel);

            // No small images are fetched when the server address contains that substring. The
            // coroutine still clears its handle and the fetching flag afterwards.
            if (!SocialManager.Instance.m_sApplicationServerAddress.Contains("dev"))
            {
                foreach (string category in categories)
                {
                    int packId = GetCardPackIdFromCategoryString(category);
                    if (packId != -1)
                    {
                        // A category counts as shaper if it is in userCategories. Anything found
                        // only in the voxel list is saved with the "block" prefix.
                        bool shaper = UserSettings.Instance.userCategories.Contains(category);
                        string moduleString = shaper ? "shape" : "block";

                        //See if image is already on disk and skip if so
                        if (new FileInfo(MakerAssets.PATH_UI_TEXTURES + moduleString + "_pack_small_" + packId + ".png").Exists)
                        {
                            continue;
                        }

                        string language = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
                        // The full culture code "uk-UA" is shortened to "uk" for the image
                        // request. Other codes are sent unchanged.
                        if (language == "uk-UA")
                        {
                            language = "uk";
                        }
                        var location = SocialManager.Instance.activeWebServerAddress + "/shape_packs/get_small_image/" + packId + ".jpg?l=" + language; //We try to get the SmallImage, which should just be a small base64 jpg
                        yield return StartCoroutine(SocialManager.Instance.LoadTexturePerformQuery(location, "", 2)); // when we pass relative path as 2nd parameter it will check if the file 1st exists in cache and only download if it doesn;t
                        Texture2D packImage = SocialManager.Instance.m_dRequestedTextures[location];
                        SocialManager.Instance.m_dRequestedTextures.Remove(location);
                        if (packImage != null)
                        {
                            //Save loaded image to disk for future use. Should only need to do this once ever unless user changes languages
                            FileStream fileStream = new FileInfo(MakerAssets.PATH_UI_TEXTURES + moduleString + "_pack_small_" + packId + ".png").OpenWrite();
                            var itemBGBytes = packImage.EncodeToPNG();
                            // The stream is truncated because OpenWrite keeps the existing length.
                            // A smaller new image would otherwise end in stale bytes.
                            fileStream.SetLength(0);
                            fileStream.Flush();
                            fileStream.Write(itemBGBytes, 0, itemBGBytes.Length);
                            fileStream.Close();

                            //Apply the image now it has been saved, as the call from SocialManager may have happened before the old file was deleted
                            if (ShapePanelManager.Instance && shaper)
                            {
                                ShapePanelManager.Instance.CategoryImageReceived(packId);
                            }
                            else if (VoxelPanelManager.Instance && !shaper)
                            {
                                VoxelPanelManager.Instance.CategoryImageReceived(packId);
                            }
                        }
                    }
                }
            }
            // The handle and flag are cleared only when the loop completes. If the coroutine is
            // stopped, GetSmallShapePackImages overwrites the handle anyway.
            _smallImageCoroutine = null; //Tidy up so this can be started again
            HandleSocialEvents.Instance.isFetchingShapePackSmallImages = false;
        }

        public int GetCardPackIdFromCategoryString(string category)
        {
            // Only categories that start with "_" and end in digits give an id. For example, "_12"
            // gives 12, while "_mine" or "" give -1.
            if (category != null && category.Length>0 && category[0] == '_')
            {
                var tempString = category.Substring(1); //Remove the underscore
                int sizeReturn;
                if (int.TryParse(tempString, out sizeReturn)) //Try and get an int form the remaining string
                {
                    return sizeReturn;
                }
            }
            return -1;
        }

        public IEnumerator LoadPackImage(CategoryButton cb) //Try and load pack image from the disk, or download it if not available
        {
            Debug.Log("Loading Pack Images from " + MakerAssets.PATH_UI_TEXTURES);
            var directoryInfo = new DirectoryInfo(MakerAssets.PATH_UI_TEXTURES);
            string moduleString = cb.module == EnuDesignType.Shaper ? "shape" : cb.module == EnuDesignType.Voxel ? "block" : "hero";
            string filename = moduleString + "_pack_small_" + cb.packId + ".png";
            FileInfo[] fileInfo = directoryInfo.GetFiles(filename);
            // Cached images are tried as png first, then jpg. Either extension is accepted for the
            // same pack id.
            if (fileInfo.Length < 1) //For chinese shape explorer images
            {
                fileInfo = directoryInfo.GetFiles(filename.Replace(".png", ".jpg"));
            }
            if (fileInfo.Length > 0)
            {
                FileInfo f = fileInfo[0];
                FileStream stream = f.OpenRead();
                byte[] buffer = new byte[f.Length];
                stream.Read(buffer, 0, (int)f.Length);
                stream.Close();

                // Starts at 4x4 because LoadImage resizes the texture to the decoded image.
                Texture2D tex = new Texture2D(4, 4) {name = "ShapeExplorer LoadPackImage"};
                tex.LoadImage(buffer);
                cb.loadingIndicator.SetActive(false);
                cb.packTexture.mainTexture = tex;
            }
            else
            {
                if (!SocialManager.Instance.m_sApplicationServerAddress.Contains("dev"))
                {
                    string language = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
                    if (language == "uk-UA")
                    {
                        language = "uk";
                    }
                    var location = SocialManager.Instance.activeWebServerAddress + "/shape_packs/get_small_image/" + cb.packId + ".jpg?l=" + language; //We try to get the SmallImage, which should just be a small base64 jpg
                    yield return StartCoroutine(SocialManager.Instance.LoadTexturePerformQuery(location, "", 2)); // when we pass relative path as 2nd parameter it will check if the file 1st exists in cache and only download if it doesn;t
                    Texture2D packImage = SocialManager.Instance.m_dRequestedTextures[location];
                    SocialManager.Instance.m_dRequestedTextures.Remove(location);
                    if (packImage != null)
                    {
                        // The coroutine may resume after its button was destroyed, for example
                        // when the grid was cleared during the download. Unity's null check
                        // catches that.
                        if (cb != null)
                        {
                            cb.loadingIndicator.SetActive(false);
                            cb.packTexture.mainTexture = packImage;
                        }

                        // The selected-pack header only takes the downloaded image if it has no
                        // texture yet. A texture already in place is not replaced.
                        if (_currentlyDisplayedShapePack != null && _currentlyDisplayedShapePack.packId == cb.packId && selectedPackTex.mainTexture == null)
                        {
                            selectedPackTex.mainTexture = packImage; //Set thumbnail image in selected pack object if user has already opened it
                        }

                        //Save loaded image to disk for future use. Should only need to do this once ever unless user changes languages
                        FileStream fileStream = new FileInfo(MakerAssets.PATH_UI_TEXTURES + moduleString + "_pack_small_" + cb.packId + ".png").OpenWrite();
                        var itemBGBytes = packImage.EncodeToPNG();
                        // The stream is truncated before writing, for the same reason as the other
                        // cached pack images.
                        fileStream.SetLength(0);
                        fileStream.Flush();
                        fileStream.Write(itemBGBytes, 0, itemBGBytes.Length);
                        fileStream.Close();
                    }
                }
            }
        }

        //Checks if a shape is in the current grids, could be optimised but don't think it is necessary for small numbers of shapes (starting to think we should use a dictionary for one of these objects)
        private bool GridContainsMeshButton(UIGrid grid, string meshId)
        {
            foreach (Transform t in grid.GetChildList())
            {
                var dragShape = t.GetComponentInChildren<OnDragShape>();
                if (dragShape && dragShape.uniqueID == meshId)
                {
                    return true;
                }
            }
            return false;
        }

        public OnDragShape GetShapeInGrid(UIGrid grid, string meshId)
        {
            foreach (Transform t in grid.GetChildList())
            {
                var dragShape = t.GetComponentInChildren<OnDragShape>();
                if (dragShape && dragShape.uniqueID == meshId)
                {
                    return dragShape;
                }
            }
            return null;
        }

        public DataModelMesh GetSelectedShape()
        {
            if (_currentlySelectedShape != null)
            {
                return _currentlySelectedShape;
            }
            return null;
        }
        
        public void RemoveShapeFromGrid(UIGrid grid, string meshId)
        {
            foreach (Transform t in grid.GetChildList())
            {
                var dragShape = t.GetComponentInChildren<OnDragShape>();
                if (dragShape && dragShape.uniqueID == meshId)
                {
                    Destroy(t.gameObject);
                    grid.enabled = true;
                    if (grid.gameObject.activeInHierarchy)
                    {
                        grid.Reposition();
                    }
                    else
                    {
                        grid.repositionNow = true;
                    }
                    break;
                }
            }
        }
        
        private void UnlockShapeInGrid(UIGrid grid, string meshId, bool showNewIcon)
        {
            foreach (Transform t in grid.GetChildList())
            {
                var dragShape = t.GetComponentInChildren<OnDragShape>();
                if (dragShape && dragShape.uniqueID == meshId)
                {
                    dragShape.BreakChains();
                    if (showNewIcon)
                    {
                        dragShape.GetMesh.newShape = true;
                        dragShape.newIconObject.SetActive(true);
                    }
                    break;
                }
            }
        }

        private bool IsShapePackFullyUnlocked(ShapePackObject shapePack)
        {
            //Go through the meshes and test that they are all unlocked
            foreach (string meshId in shapePack.packData.meshIdsInPack)
            {
                // Every id must resolve in the mesh manager. An empty pack counts as fully
                // unlocked.
                if (!MeshManager.Instance.GetMeshData(meshId).unlocked)
                {
                    return false;
                }
            }
            return true;
        }


        private void ClearGridAndDisableGameObject(UIGrid grid, GameObject gameObject)
        {
            for (int i = grid.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(grid.transform.GetChild(i).gameObject);
            }
            // The parameter hides Component.gameObject, so this disables the panel that was passed
            // in, not this object.
            gameObject.SetActive(false);
        }

        private bool _bought;
    }
}
