/*
 * Runs a voxel game-kit mode in which a player builds a level from voxels and placed items,
 * attaches small event/command scripts to those items, and then plays it. The design's item list
 * is the source of truth. UpdateMazeData destroys every spawned item object and rebuilds it from
 * that list, so methods that change the list (PlaceItem, RemoveItem, PlatformResized, checkpoint
 * design switches) call it afterwards. Checkpoint items can link to other designs, and
 * previousDesigns works as a stack so loading the design on top of it steps back. Playing runs
 * through StartPlaying, which caches camera poses, spawns the avatar, fires OnLoad, and then
 * starts a coroutine that fires OnReady once displays have loaded. LeftEditor and EndPlaying undo
 * the play-time and editor state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GardaZo;
using CyneRa.Legacy.MiniGameKit;
using SmartLocalization;
using System;
using System.Linq;
using CyneRa.Legacy.OldPlanet;
using DarkTonic.MasterAudio;
using Event = CyneRa.Legacy.MiniGameKit.Event;

namespace CyneRa.Legacy
{
    public class GameKit : MakerGame, IMessageReplyHandler
    {
        #region Public Variables

        public GameObject scriptEditorPanel;

        public ItemObject selectedItemObject;
        public UILabel selectedItemTitleLabel;
        public UIGrid scriptEditorGrid;

        public GameObject scriptEventUIPrefab;
        public GameObject scriptCommandUIPrefab;
        public GameObject scriptCommandUIPrefabWithLink;
        public GameObject scriptParameterUIPrefab;
        public GameObject scriptOpenLevelButtonUIPrefab;
        public GameObject scriptLinkLevelInputUIPrefab;

        public GameObject scriptCommandUIMoveCameraPrefab;
        public GameObject scriptDataTypeUICameraPointPrefab;

        public GameObject endGamePanel;
        public UILabel endGameHeaderLabel;
        public UILabel endGameScoreLabel;
        public GameObject endGameMakeButton;
        public GameObject confettiParticle;

        public Color[] gridColours = new Color[2];

        public GameObject gridItemPrefab;

        /// <summary>
        /// Live scene objects built by UpdateMazeData, one per placed item. Each one records the
        /// voxel points it occupies, which is how lookups by point find it.
        /// </summary>
        List<ItemObject> _itemObjects = new List<ItemObject>();

        public Material platformMaterial;

        public GameObject[] itemPrefabs;

        public Transform itemButtonParent;
        /// <summary>
        /// Filled in Awake from the children of itemButtonParent that carry a UIButtonSelectable;
        /// children without one are skipped.
        /// </summary>
        List<UIButtonSelectable> _itemButtons;

        public GameObject itemSelectedShields;
        public GameObject boxAddShield;

        public GameObject jumpButton;
        public UITexture jumpIconTexture;
        public GameObject jumpCountCircle;
        public UILabel jumpCountLabel;
        public GameObject jumpCountInfinite;
        public GameObject jumpSpacePrompt;

        /// <summary>
        /// Seconds the intro camera tween in StartCameraPan takes to move from the offset start
        /// pose to cameraPos.
        /// </summary>
        public float panTime = 1.5f;

        public float gameCamMinDistance = 2f;
        public float gameCamMaxDistanceEditing = 8f;

        public List<SayLabelUI> sayLabels = new List<SayLabelUI>();

        int challengeIdEditingRoom = 447026;
        int challengeIdCatwalk = 447027;
        int challengeIdPodium = 447028;

        /// <summary>
        /// Subtracted from the avatar position to get the intro camera's start point. With the
        /// avatar at the origin the camera starts at (9.9, -6.1, 10.2).
        /// </summary>
        public Vector3 _panOffset = new Vector3(-9.9f, 6.1f, -10.2f);
        /// <summary>
        /// Cleared whenever a design is created or spawned; while it is false, UpdateJumps shows
        /// the space-bar prompt each time the avatar has jumps.
        /// </summary>
        public bool usedJumpThisMaze = false;
        /// <summary>
        /// Best local run time in milliseconds for a creation that is not being played as a
        /// published game; -1 means no run yet.
        /// </summary>
        public int bestTimeThisCreation = -1;

        /// <summary>
        /// Reset to -1 by EnterGame and at the end of every UpdateMazeData rebuild.
        /// </summary>
        public int completedChallengeID = -1;
        /// <summary>
        /// Link points of OnItemComplete triggers whose first command is a Say and which have
        /// already fired. A point listed here blocks that trigger from firing again.
        /// </summary>
        public List<PicaVoxel.PicaVoxelPoint> triggeredItems = new List<PicaVoxel.PicaVoxelPoint>();
        /// <summary>
        /// Stack of designs left behind through checkpoints or CreateNewDesign; the top entry is
        /// the design to return to.
        /// </summary>
        public List<DesignInfo> previousDesigns = new List<DesignInfo>();


        public Transform tutorialCameraPanStart;

        public new Transform bridgeViewTransform;

        public GameObject titlePanel;
        public UILabel titleNameLabel;
        public UILabel titleAuthorLabel;
        public TweenAlpha titleTween;
        public TweenAlpha authorTween;


        public GameObject[] tutorialPanels;
        public GameObject ghostCubes;
        public GameObject endGameTutorialUiPanel;
        public GameObject tutorialPanelOverlays;

        public Color startPositionColour;
        public Color endPositionColour;

        public GameObject startMarkerPrefab;
        public GameObject endMarkerPrefab;

        public GameObject endGameUiPanel;
        public UILabel endGameTimerLabel;
        public UILabel endGamePreviousLabel;
        public GameObject keepMakingButton;

        public GameObject cameraPos;

        public GameObject prefabPlayer;

        public CommandDictionary commandDictionary;
        #endregion

        

        #region Private Variables
        GameObject _startMarker;
        GameObject _endMarker;

        UIButtonSelectable _previousModeButton;
        #endregion

        /// <summary>
        /// Design to return to: the top of the previousDesigns stack, or rootDesign when the stack
        /// is empty.
        /// </summary>
        public DesignInfo PreviousDesign
        {
            get
            {
                if (previousDesigns.Count > 0)
                {
                    return previousDesigns[previousDesigns.Count - 1];
                }
                else
                {
                    return rootDesign;
                }
            }
        }

        /// <summary>
        /// Set to 0 by ResetPlay and StartPlaying, and shown on the win and lose panels.
        /// </summary>
        public int GameScore { get; set; }

        
        public GameObject TouchControls;
        public GameObject TouchJoystick;
        public GameObject TouchJoystickShield;
        public GameObject needStartHint;
        public GameObject needEndHint;
        public GameObject needTestHint;
        public GameObject needTestShield;
        public GameObject testShield;
        public GameObject keyboardHint;
        public Challenge _gameChallenge;
        /// <summary>
        /// Captured in Awake so StartPlaying can reset the avatar to this rotation before applying
        /// the start item's quarter turns.
        /// </summary>
        Quaternion _avatarInitialRotation;
        /// <summary>
        /// While true, Update adds frame time to _timer. PanComplete, ResetPlay and non-published
        /// StartPlaying set it, and ReachedMazeEnd and LeftEditor clear it.
        /// </summary>
        bool _counting = false;
        /// <summary>
        /// Elapsed play time in seconds; ReachedMazeEnd converts it to whole milliseconds.
        /// </summary>
        float _timer;
        /// <summary>
        /// Set by MovedHero in tutorial mode; stops the keyboard hint from being shown in Update.
        /// </summary>
        bool movedHero = false;
        public int gamePhase;
        /// <summary>
        /// Set when a checkpoint loads a design and cleared by EnterGame and StartPlaying. While it
        /// is set, DesignLoaded and SpawnPlayer skip their fresh-load path.
        /// </summary>
        bool checkpointUsed = false;

        /// <summary>
        /// First design loaded with an empty stack and no checkpoint use; PreviousDesign falls back
        /// to it.
        /// </summary>
        public DesignInfo rootDesign;
        /// <summary>
        /// Design currently shown. Checkpoint and CreateNewDesign push it onto previousDesigns
        /// before replacing it.
        /// </summary>
        public DesignInfo currentDesign;

        public bool startingChallenge = false;

        /// <summary>
        /// Registers an NGUI click delegate on every item button. The delegate names the method
        /// "SelectedItem" as a string and sets its first parameter to the button itself, so
        /// renaming SelectedItem or changing its parameter breaks every button.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            // Prepare arrays and dictionaries
            _itemButtons = new List<UIButtonSelectable>();

            // Assign item selection action to item buttons
            foreach (Transform childTransform in itemButtonParent)
            {
                UIButtonSelectable button = childTransform.GetComponent<UIButtonSelectable>();

                if (button != null)
                {
                    _itemButtons.Add(button);
                    EventDelegate onClick = new EventDelegate(this, "SelectedItem");
                    onClick.parameters[0].value = button;
                    button.onClick.Add(onClick);

                }
            }

            // The avatar must already be assigned at Awake, because its starting rotation is read
            // here.
            _avatarInitialRotation = avatar.transform.rotation;
        }

        /// <summary>
        /// Advances the run timer while counting. In tutorial mode, with camera and controls
        /// unlocked, it shows the keyboard hint once the timer passes 3 seconds and the hero has
        /// not moved.
        /// </summary>
        void Update()
        {
            if (_counting)
                _timer += Time.deltaTime;

            if (tutorial)
            {
                if (!cameraLocked)
                {
                    if (!controlsLocked)
                    {  
                        // The _timer > 3f test means the hint can only appear after PanComplete or
                        // ResetPlay has started counting.
                        if (!movedHero && _timer > 3f)
                        {
                            if (!keyboardHint.activeSelf)
                            {
                                keyboardHint.SetActive(true);
                            }
                        }
                    }
                }
            }
            
        }
        #region IMakerGame Members

        /// <summary>
        /// Resets editor-side state for a freshly created design: hides the platform root, shows
        /// the simple platform unless the planet view is up, sets the block size slider to 0 and
        /// applies it, and clears the finish flag and the best time for this creation.
        /// </summary>
        public override void DesignCreated(EnuDesignType designType)
        {
            ReferenceManagerEditor.Instance.platformRoot.SetActive(false);

            if (PlanetManager.Instance == null || !PlanetManager.Instance.planetRoot.activeSelf)
            {
                ReferenceManagerEditor.Instance.simplePlatformObject.SetActive(true);
            }

            hasPressedFinish = false;
            bestTimeThisCreation = -1;
            ReferenceManagerStart.Instance.blockSizeSlider.Set(0f);
            ReferenceManagerStart.Instance.SetBlockSize();
            ReferenceManagerStart.Instance.SwitchVoxelPanel(true);
            SetWinnable(false);

            usedJumpThisMaze = false;
        }

        /// <summary>
        /// Clears the checkpoint stack and flag and registers this game as the active one. After
        /// this, the next DesignLoaded treats its design as the root.
        /// </summary>
        public override void EnterGame()
        {
            completedChallengeID = -1;
            checkpointUsed = false;
            // With the stack emptied, PreviousDesign returns rootDesign until a checkpoint pushes
            // again.
            previousDesigns.Clear();
            GameMaker.Instance.ActiveGame = this;
            challengeType = Challenge.ChallengeType.gameKit;
            needTestShield.SetActive(false);
        }

        /// <summary>
        /// Filled by StartPlaying from the camera position and camera target items. Both are
        /// cleared at the start of every StartPlaying, so a design without these items falls back
        /// to live values.
        /// </summary>
        Vector3? _cacheCamPos = null;
        Vector3? _cacheCamTargetPos = null;

        /// <summary>
        /// Returns the cached camera item position from the last StartPlaying, or the editor
        /// camera's current position when no camera position item was found.
        /// </summary>
        public Vector3 GetCameraPosition()
        {
            if (_cacheCamPos.HasValue)
            {
                return _cacheCamPos.Value;
            }
            else
            {
                return ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
            }
        }

        /// <summary>
        /// Returns the cached camera target item position, or the avatar's current position when no
        /// target item was found.
        /// </summary>
        public Vector3 GetCameraTarget()
        {
            if (_cacheCamTargetPos.HasValue)
            {
                return _cacheCamTargetPos.Value;
            }
            else
            {
                return avatar.transform.position;
            }
        }

        /// <summary>
        /// Destroys every speech label and every non-null displayed design, calling CleanUpAndReset
        /// on each design first, then empties both lists. The loops run from the end, and null
        /// entries in displayedDesigns are skipped.
        /// </summary>
        public void ClearItemDisplays()
        {
            for (int i = sayLabels.Count - 1; i >= 0; i--)
            {
                Destroy(sayLabels[i].gameObject);
            }
            sayLabels.Clear();
            for (int i = displayedDesigns.Count - 1; i >= 0; i--)
            {
                if (displayedDesigns[i] != null)
                {
                    displayedDesigns[i].CleanUpAndReset();
                    Destroy(displayedDesigns[i].gameObject);
                }
            }
            displayedDesigns.Clear();
        }

        /// <summary>
        /// True while StartSelectingLinkedItemForParameter is waiting for the user to pick an item;
        /// SelectItemObject checks it first.
        /// </summary>
        public bool LinkingCommand
        {
            get { return _linkingCommand != null; }
        }

        Command _linkingCommand = null;

        /// <summary>
        /// Enters link-picking mode for the command and shows a top-screen prompt. The next
        /// SelectItemObject call stores the clicked point in this command instead of selecting the
        /// item.
        /// </summary>
        public void StartSelectingLinkedItemForParameter(Command c)
        {
            _linkingCommand = c;
            ShapeManager.Instance.ShowMessageAtTop("Select the item you wait for", "", true);
        }

        /// <summary>
        /// Handles only replies whose request_type is GetUserInfo and that contain a UserUID. A
        /// nonzero result starts a preview of the returned hero design when its UID is not empty; a
        /// zero result shows an info popup carrying the reply's msg text.
        /// </summary>
        public void HandleReplies(Dictionary<string, object> aData)
        {
            string s_REQUEST_TYPE = (string)aData["request_type"];
            if (s_REQUEST_TYPE == "GetUserInfo")
            {
                if (!aData.ContainsKey("UserUID")) return;
                // int.Parse throws a FormatException if UserUID is not a plain integer string.
                int n_userUID = int.Parse((string)aData["UserUID"]);
                // The result is unboxed with an int cast, so the reply must store it as a boxed
                // int and not as a string or long.
                if ((int)aData["result"] != 0)
                {
                    string username = (aData.ContainsKey("UserName")) ? (string)aData["UserName"] : UserPopup.Instance.userNameLabel.text;
                    string heroDesignUID = (string)aData["heroUID"];
                    // An empty heroUID skips the preview, but the key must still be present or the
                    // dictionary lookup above throws.
                    if (heroDesignUID != string.Empty)
                    {
                        StartCoroutine(SocialManager.Instance.PreviewDesign(heroDesignUID, DateTime.MaxValue, HandleSocialEvents.Instance.gameObject, true));
                    }
                }
                else
                {
                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle17"), (string)aData["msg"], lm.GetTextValue("ButtonOk"), null, "");
                }
            }
        }

        /// <summary>
        /// Handles a click on a placed item. In linking mode the click completes the link; a second
        /// click on the already selected item rotates it; otherwise the item becomes selected and
        /// its script editor opens, with a Script component added if it has none.
        /// </summary>
        public void SelectItemObject(ItemObject itemObject, PicaVoxel.PicaVoxelPoint point)
        {
            //Can't select item if linking command for item
            if (LinkingCommand)
            {
                // Only the clicked voxel point is stored. Later matching through
                // ItemObject.ContainsPoint accepts either voxel of a two-voxel item.
                _linkingCommand.link = point;
                // The command's parent is its event and that event's parent is the Script, so this
                // refreshes the whole script UI of the item that owns the command.
                _linkingCommand.parent.parent.UpdateUI();
                ShapeManager.Instance.HideMessageAtTop();
                _linkingCommand = null;
                return;
            }

            //If object is already selected, rotate the object
            if (selectedItemObject == itemObject)
            {
                // Rotation goes through the first point, which UpdateMazeData sets to the item's
                // own position, so RotateItemAtPoint finds the matching design item.
                RotateItemAtPoint(itemObject.points[0]);
                return;
            }

            selectedItemObject = itemObject;
            // Items without a script get one here, so the editor panel always has a script to show
            // even for items saved without atoms.
            Script script = itemObject.itemObj.GetComponent<Script>();
            if (script == null)
            {
                script = itemObject.itemObj.AddComponent<Script>();
            }
            if (script != null)
            {
                script.UpdateUI();
            }
            Color offColour = new Color(165f / 255f, 169f / 255f, 171f / 255f, 1f);
            // Turns the tools tab off so the script editor panel takes its place on screen.
            ReferenceManagerStart.Instance.toolsTabButton.ChangeSelection(false);
            selectedItemTitleLabel.text = itemObject.itemType.ToString();
            scriptEditorPanel.SetActive(true);
        }



        /// <summary>
        /// Returns the scene object of the first GameKitAvatar item in build order, or null when
        /// there is none. HostWave depends on this.
        /// </summary>
        public GameObject GetFirstAvatar()
        {
            for (int j = 0; j < _itemObjects.Count; j++)
            {
                if (_itemObjects[j].itemType == DataModel.ItemType.GameKitAvatar)
                {
                    ItemObject itemObject = _itemObjects[j];
                    return itemObject.itemObj;
                }
            }
            return null;
        }

        public void LoadDataOnAvatar(string nickname, DesignInfo design)
        {
        }

        /// <summary>
        /// Called when a placed item completes. It finds every script with an OnItemComplete event
        /// whose first command links to one of that item's voxels and fires it. Pass linkFilterID
        /// to fire only the linked command; leave it empty to fire the whole event after 0.1 s.
        /// </summary>
        public void ItemIsComplete(GameObject item, bool retriggerOnLoad = false, string linkFilterID = "")
        {
            // Items are matched by scene-object reference, so the GameObject must be one created
            // by the current UpdateMazeData pass; an object from an earlier rebuild is logged and
            // ignored.
            var itemObject = _itemObjects.Where(x => x.itemObj == item).FirstOrDefault();
            if (itemObject == null)
            {
                Debug.LogError("ItemIsComplete with item " + item.name 
                    + " couldn't find corresponding itemObject");
                return;
            }
            foreach (var group in _itemObjects)
            {
                var script = group.itemObj.GetComponent<Script>();
                if (script != null && script.RespondsToEvent(Script.OnItemComplete))
                {
                    for (int i = 0; i < script.eventTriggers.Count; i++)
                    {
                        var trigger = script.eventTriggers[i];
                        if (trigger.e == Script.OnItemComplete)
                        {
                            // Only the first command's link is checked. A trigger with no
                            // commands, or whose first command links elsewhere, is skipped even if
                            // later commands link to this item.
                            if (trigger.commands.Count > 0 && itemObject.ContainsPoint(trigger.commands[0].link))
                            {
                                //Check if item has already been triggered if it's a popup script
                                bool canTrigger = true;
                                // Linear search of the points already fired; one match is enough
                                // to block the trigger.
                                foreach (PicaVoxel.PicaVoxelPoint point in triggeredItems)
                                {
                                    if (point == trigger.commands[0].link)
                                    {
                                        canTrigger = false;
                                    }
                                }
                                if (canTrigger)
                                {
                                    // With an empty filter the event is delayed by 0.1 s; with a
                                    // filter, TriggerLinkedCommand gets the ID and no delay is
                                    // passed.
                                    if (linkFilterID == "")
                                    {
                                        script.TriggerEventAfterDelay(Script.OnItemComplete, 0.1f);
                                    }
                                    else
                                    {
                                        script.TriggerLinkedCommand(Script.OnItemComplete, linkFilterID);
                                    }
                                    // Only need to dissalow item script for speech bubbles
                                    if (trigger.commands[0].commandType.name == "Say")
                                    {
                                        // Recording the link point makes this Say trigger one-shot
                                        // until triggeredItems is cleared. Triggers with other
                                        // command types are not recorded and can fire again.
                                        triggeredItems.Add(trigger.commands[0].link);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Replaces an item's script with a single On Touch event whose Load Design command carries
        /// the trimmed text from the input field, then autosaves. The atom order Event, Command,
        /// String is the flat form Deserialise reads back into one event holding one command with
        /// one parameter.
        /// </summary>
        public void CheckpointLinkDesign(GameObject itemObj, UIInput input)
        {
            Script script = itemObj.GetComponent<Script>();
            if (script)
            {
                PicaVoxel.PicaVoxelPoint point = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(itemObj.transform.position);
                DataModel.Item item = GameMaker.Instance.ActiveGame.GetItemAtPoint(point);
                // Any script the item already had is discarded here, not merged.
                item.itemAtoms = new List<DataModel.DataModelGameKitAtom>();

                item.itemAtoms.Add(new DataModel.DataModelGameKitAtom());
                item.itemAtoms[0].type = DataModel.DataModelGameKitDataType.Event;
                item.itemAtoms[0].str = "On Touch";

                item.itemAtoms.Add(new DataModel.DataModelGameKitAtom());
                item.itemAtoms[1].type = DataModel.DataModelGameKitDataType.Command;
                item.itemAtoms[1].str = "Load Design";

                item.itemAtoms.Add(new DataModel.DataModelGameKitAtom());
                item.itemAtoms[2].type = DataModel.DataModelGameKitDataType.String;
                // Trim removes surrounding whitespace, so a pasted UID with stray spaces still
                // matches in CheckpointLoadDesign.
                item.itemAtoms[2].str = input.value.Trim();

                // Rebuilds the live script from the new atoms so the change is visible without a
                // maze rebuild.
                script.Deserialise(item.itemAtoms);
            }
            ShapeManager.Instance.AutoSaveDesign();
        }

        /// <summary>
        /// Creates a new empty voxel design under a fresh GUID, makes the checkpoint item load it,
        /// then switches the editor to it. The current design is pushed first and becomes the new
        /// design's parent, so SetPrevious and CheckpointLoadDesign can step back to it.
        /// </summary>
        public void CheckpointCreateDesign(GameObject itemObj)
        {
            string design = ShapeManager.Instance.GetDesign().globalUID;
            // Pushed before LoadDesign replaces the current design; afterwards GetDesign returns
            // the new one.
            previousDesigns.Add(ShapeManager.Instance.GetDesign());
            // The GUID is generated up front so it can go into the checkpoint's atoms and also be
            // passed to LoadDesign as the new design's UID.
            string newDesignLink = SocialManager.Instance.GenerateGUID();

            Script script = itemObj.GetComponent<Script>();
            if (script)
            {
                PicaVoxel.PicaVoxelPoint point = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(itemObj.transform.position);
                DataModel.Item item = GameMaker.Instance.ActiveGame.GetItemAtPoint(point);
                item.itemAtoms = new List<DataModel.DataModelGameKitAtom>();

                item.itemAtoms.Add(new DataModel.DataModelGameKitAtom());
                item.itemAtoms[0].type = DataModel.DataModelGameKitDataType.Event;
                item.itemAtoms[0].str = "On Touch";

                item.itemAtoms.Add(new DataModel.DataModelGameKitAtom());
                item.itemAtoms[1].type = DataModel.DataModelGameKitDataType.Command;
                item.itemAtoms[1].str = "Load Design";

                item.itemAtoms.Add(new DataModel.DataModelGameKitAtom());
                item.itemAtoms[2].type = DataModel.DataModelGameKitDataType.String;
                item.itemAtoms[2].str = newDesignLink;

                script.Deserialise(item.itemAtoms);
            }
            ShapeManager.Instance.AutoSaveDesign();
            // The design that owns the checkpoint was autosaved just above, so its new On Touch
            // script is stored before the switch.
            ShapeManager.Instance.LoadDesign(null, DesignManager.Instance.gameObject, null, EnuDesignType.Voxel, true, true, false, newDesignLink);
            DesignInfo d = ShapeManager.Instance.GetDesign();
            // A non-empty parentUID also lets StartPlaying run this design without a start item.
            d.parentUID = design;
            ShapeManager.Instance.AutoSaveDesign();
            // Rebuilds item objects for the new design so the old design's objects are removed
            // from the scene.
            UpdateMazeData(d.gameData.items, Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame());
        }

        /// <summary>
        /// Points an item's On Touch Load Design command at the design on top of previousDesigns.
        /// The stack must not be empty, or the index -1 throws. Unlike the other checkpoint
        /// setters, this one refreshes the UI but does not autosave.
        /// </summary>
        public void CheckpointSetPrevious(GameObject itemObj)
        {
            Script script = itemObj.GetComponent<Script>();
            if (script)
            {
                PicaVoxel.PicaVoxelPoint point = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(itemObj.transform.position);
                DataModel.Item item = GameMaker.Instance.ActiveGame.GetItemAtPoint(point);
                item.itemAtoms = new List<DataModel.DataModelGameKitAtom>();

                item.itemAtoms.Add(new DataModel.DataModelGameKitAtom());
                item.itemAtoms[0].type = DataModel.DataModelGameKitDataType.Event;
                item.itemAtoms[0].str = "On Touch";

                item.itemAtoms.Add(new DataModel.DataModelGameKitAtom());
                item.itemAtoms[1].type = DataModel.DataModelGameKitDataType.Command;
                item.itemAtoms[1].str = "Load Design";

                item.itemAtoms.Add(new DataModel.DataModelGameKitAtom());
                item.itemAtoms[2].type = DataModel.DataModelGameKitDataType.String;
                // Loading this UID in CheckpointLoadDesign matches the stack top, so that call
                // pops instead of pushing.
                item.itemAtoms[2].str = previousDesigns[previousDesigns.Count - 1].globalUID;

                script.Deserialise(item.itemAtoms);
                script.UpdateUI();
            }
        }

        /// <summary>
        /// Switches play to another design by UID, using previousDesigns as a back stack. Example:
        /// starting on A, loading B pushes A; loading A again matches the top and pops it, leaving
        /// an empty stack with A current. Every script then gets OnLoad.
        /// </summary>
        public void CheckpointLoadDesign(string designUID)
        {
            // Editing voxels are reverted and the current design is autosaved before the switch,
            // so changes made in play are not carried into the saved design.
            Singleton<World>.Instance.modifyTerrain.RevertEditingVoxels();
            ShapeManager.Instance.AutoSaveDesign();
            DesignInfo d = null;

            // Marks the load as a checkpoint move so DesignLoaded keeps rootDesign and SpawnPlayer
            // takes the continue-playing path.
            checkpointUsed = true;

            // moving back to what we were on before
            if (previousDesigns.Count > 0 && designUID == previousDesigns[previousDesigns.Count - 1].globalUID)
            {
                // Going back: the saved DesignInfo instance on the stack is reused instead of
                // being fetched by UID.
                d = previousDesigns[previousDesigns.Count - 1];
                previousDesigns.RemoveAt(previousDesigns.Count - 1);
            }
            else // loading somewhere new
            {
                // Going forward: the design being left is pushed so it can be returned to later.
                previousDesigns.Add(currentDesign);
                d = DesignManager.Instance.GetDesign(designUID);
            }

            // currentDesign is set before LoadDesign so the DesignLoaded callback, which checks
            // the stack, sees a consistent state.
            currentDesign = d;

            // The DesignInfo is passed to LoadDesign directly, so a null from GetDesign for an
            // unknown UID reaches LoadDesign and the UpdateMazeData call below.
            ShapeManager.Instance.LoadDesign(d, DesignManager.Instance.gameObject, null, EnuDesignType.Voxel, false, false);
            DesignManager.Instance.FinishGoingToEditor(true, false);
            
            // Items are rebuilt from currentDesign's data, using the voxel frame that LoadDesign
            // has just put in place.
            UpdateMazeData(currentDesign.gameData.items, Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame());
            ShapeManager.Instance.ShowHideEditorSlidePanel(GameMaker.Instance.gameState != GameState.Playing);
            // FindObjectsOfType returns only active Script components, so scripts on hidden items
            // do not get OnLoad.
            Script[] scripts = UnityEngine.Object.FindObjectsOfType<Script>();
            if (scripts != null)
            {
                foreach (Script es in scripts)
                {
                    es.TriggerEvent(Script.OnLoad);
                }
            }
        }
        
        /// <summary>
        /// Pushes the current design, then creates and opens a new empty design of the given type,
        /// hides the avatar and shows the editor slide panel. The int must be a valid EnuDesignType
        /// value; it is cast without a range check.
        /// </summary>
        public void CreateNewDesign(int designTypeInt)
        {
            ShapeManager.Instance.AutoSaveDesign();
            previousDesigns.Add(currentDesign);

            // The parameter is an int so the method can be wired to a UI event that passes a
            // number; the cast maps it straight to the enum.
            EnuDesignType designType = (EnuDesignType)designTypeInt;

            ShapeManager.Instance.LoadDesign(null, DesignManager.Instance.gameObject, null, designType, false, false);
            DesignManager.Instance.FinishGoingToEditor(true, false);
            currentDesign = ShapeManager.Instance.GetDesign();
            // The avatar is hidden because the new design starts in editing with no spawn.
            avatar.SetActive(false);
            ShapeManager.Instance.ShowHideEditorSlidePanel(true);
        }
        
        /// <summary>
        /// Removes every event from an item's script and empties its stored atoms. It reads the
        /// first event's first command's first parameter, so the script must already hold the
        /// structure the checkpoint setters write.
        /// </summary>
        public void CheckpointDetachDesign(GameObject itemObj)
        {
            Script script = itemObj.GetComponent<Script>();
            if (script)
            {
                string designLoaded = script.eventTriggers[0].commands[0].parameters[0].str;
                PicaVoxel.PicaVoxelPoint point = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(script.transform.position);
                DataModel.Item item = GameMaker.Instance.ActiveGame.GetItemAtPoint(point);
                item.itemAtoms = new List<DataModel.DataModelGameKitAtom>();
                // eventTriggers is cleared on the live script and itemAtoms is replaced with an
                // empty list, so the saved data and the scene agree without a Deserialise call.
                script.eventTriggers.Clear();
                script.UpdateUI();
            }
        }

        /// <summary>
        /// Fires the OnCustom command with the given ID on the design's camera position item.
        /// SingleOrDefault throws if two such items exist; PlaceItem keeps that type unique by
        /// replacing any existing one.
        /// </summary>
        public void CameraPathTrigger(string pathID)
        {
            DesignInfo design = DesignManager.Instance.selectedDesign;
            // The search runs over _itemObjects, so it only sees items built by the last
            // UpdateMazeData.
            ItemObject cameraIO = _itemObjects.SingleOrDefault(x => x.itemType == DataModel.ItemType.GameKitCameraPosition);
            if (cameraIO != null)
            {
                cameraIO.itemObj.GetComponent<Script>().TriggerCommandID(Script.OnCustom, pathID);
            }
            else
            {
                Debug.LogError("CameraPathTrigger couldn't find CameraPosition item");
            }
        }

        /// <summary>
        /// Resynchronises the orbit controller with wherever the camera path left the camera, so
        /// orbiting continues from the new pose instead of jumping back.
        /// </summary>
        public void OnCameraPathComplete(string pathID)
        {
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateInternalValues();
        }

        /// <summary>
        /// Adds a MoveCamera command to the event with a fixed parameter layout: index 0 the string
        /// "Path", index 1 the float 1, index 2 the string "Linear,Linear,Path", and index 3 onward
        /// one ThreeVectors atom per path point. The first point is the editor camera's current
        /// pose.
        /// </summary>
        public void CameraPathAdd(GameObject itemObj, Event eventTrigger)
        {
            Script script = itemObj.GetComponent<Script>();
            if (script)
            {
                PicaVoxel.PicaVoxelPoint point = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(itemObj.transform.position);
                DataModel.Item item = GameMaker.Instance.ActiveGame.GetItemAtPoint(point);

                // Atoms built here are not yet bound to a command; NewCommand receives the list
                // and builds the command from it.
                List<Atom> atoms = new List<Atom>();
                atoms.Add(new Atom(DataType.String));
                atoms[0].str = "Path";

                atoms.Add(new Atom(DataType.Float));
                atoms[1].f = 1;

                atoms.Add(new Atom(DataType.String));
                // The other camera path methods leave indices 0 to 2 untouched, and ClearPoints
                // removes only from index 3.
                atoms[2].str = "Linear,Linear,Path";

                // A ThreeVectors atom stores a whole camera pose: v0 position, v1 Euler angles and
                // v2 local scale.
                atoms.Add(new Atom(DataType.ThreeVectors));
                atoms[3].v0 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
                atoms[3].v1 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles;
                atoms[3].v2 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.localScale;

                eventTrigger.NewCommand(Script.CommandMoveCamera, atoms);
            }
        }

        /// <summary>
        /// Appends the editor camera's current pose as a new path point at the end of the command's
        /// parameters. It then serialises the whole script into the design item so the point is
        /// saved with the design.
        /// </summary>
        public void CameraPathAddPoint(GameObject itemObj, Command command)
        {
            Script script = itemObj.GetComponent<Script>();
            if (script)
            {
                PicaVoxel.PicaVoxelPoint point = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(itemObj.transform.position);
                DataModel.Item item = GameMaker.Instance.ActiveGame.GetItemAtPoint(point);
                // This Atom constructor takes the owning command, unlike the ones in CameraPathAdd
                // that are created before a command exists.
                Atom atom = new Atom(command, DataType.ThreeVectors);
                atom.v0 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
                atom.v1 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles;
                atom.v2 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.localScale;
                command.parameters.Add(atom);
                // Serialise rebuilds the item's full atom list from the live script, replacing
                // whatever itemAtoms held before.
                item.itemAtoms = script.Serialise();
                script.UpdateUI();
            }
        }

        /// <summary>
        /// Removes the parameter at index and saves the script. index counts over the whole
        /// parameter list, including the three leading settings, so the first path point is index
        /// 3.
        /// </summary>
        public void CameraPathDeletePoint(GameObject itemObj, Command command, int index)
        {
            Script script = itemObj.GetComponent<Script>();
            if (script)
            {
                PicaVoxel.PicaVoxelPoint point = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(itemObj.transform.position);
                DataModel.Item item = GameMaker.Instance.ActiveGame.GetItemAtPoint(point);
                // RemoveRange(index, 1) removes one element, and throws ArgumentException when
                // index is past the end.
                command.parameters.RemoveRange(index, 1);
                item.itemAtoms = script.Serialise();
                script.UpdateUI();
            }
        }

        /// <summary>
        /// Overwrites the pose stored at parameter index with the editor camera's current pose,
        /// then saves.
        /// </summary>
        public void CameraPathSetPoint(GameObject itemObj, Command command, int index)
        {
            Script script = itemObj.GetComponent<Script>();
            if (script)
            {
                PicaVoxel.PicaVoxelPoint point = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(itemObj.transform.position);
                DataModel.Item item = GameMaker.Instance.ActiveGame.GetItemAtPoint(point);
                command.parameters[index].v0 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
                command.parameters[index].v1 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles;
                command.parameters[index].v2 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.localScale;
                item.itemAtoms = script.Serialise();
                script.UpdateUI();
            }
        }

        /// <summary>
        /// Moves the editor camera to the pose stored at parameter index so the user can preview
        /// it. The script is re-serialised and its UI refreshed, even though only the camera
        /// changes.
        /// </summary>
        public void CameraPathShowPoint(GameObject itemObj, Command command, int index)
        {
            Script script = itemObj.GetComponent<Script>();
            if (script)
            {
                PicaVoxel.PicaVoxelPoint point = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(itemObj.transform.position);
                DataModel.Item item = GameMaker.Instance.ActiveGame.GetItemAtPoint(point);
                // The transform is set directly, with no tween, so the preview jumps instantly.
                ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = command.parameters[index].v0;
                ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles = command.parameters[index].v1;
                ReferenceManagerSplash.Instance.editorShapesCamera.transform.localScale = command.parameters[index].v2;
                item.itemAtoms = script.Serialise();
                script.UpdateUI();
            }
        }

        /// <summary>
        /// Removes every path point, leaving only the three settings parameters, then adds the
        /// current camera pose as the only point. Example: 6 parameters become 3 after
        /// RemoveRange(3, 3), and 4 after the add. The command must already hold at least 3
        /// parameters.
        /// </summary>
        public void CameraPathClearPoints(GameObject itemObj, Command command)
        {
            Script script = itemObj.GetComponent<Script>();
            if (script)
            {
                PicaVoxel.PicaVoxelPoint point = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(itemObj.transform.position);
                DataModel.Item item = GameMaker.Instance.ActiveGame.GetItemAtPoint(point);
                // Count - 3 is the number of point atoms after the three settings.
                command.parameters.RemoveRange(3, command.parameters.Count - 3);
                Atom atom = new Atom(command, DataType.ThreeVectors);
                atom.v0 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
                atom.v1 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles;
                atom.v2 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.localScale;
                command.parameters.Add(atom);
                item.itemAtoms = script.Serialise();
                script.UpdateUI();
            }
        }

        /// <summary>
        /// Called after a design loads. It rebuilds items, caches lava and ice positions, and
        /// records the design as root and current only on a fresh load. SpawnPlayer runs even when
        /// the design or its game data is null.
        /// </summary>
        public override void DesignLoaded(EnuDesignType designType)
        {
            var design = DesignManager.Instance.selectedDesign;
            Debug.LogFormat("{0}: DesignLoaded. Selected design is ", (design != null) ? design.globalUID : "null");
            if (design != null && design.gameData != null)
            {
                ReferenceManagerEditor.Instance.platformRoot.SetActive(false);
                UpdateMazeData(design.gameData.items, Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame());
                CacheLavaLocations();
                CacheIceLocations();
                // After a checkpoint move or a non-empty stack, rootDesign stays the first design,
                // and CheckpointLoadDesign manages currentDesign.
                if (previousDesigns.Count == 0 && !checkpointUsed)
                {
                    rootDesign = design;
                    currentDesign = design;
                }
            }
            else
            {
                Debug.LogWarning("DesignLoaded with null design");
            }

            // Runs after the item rebuild so that StartPlaying, when SpawnPlayer reaches it, sees
            // the new start and camera items.
            SpawnPlayer();
        }

        /// <summary>
        /// Prepares the avatar after a load. A fresh load loads the user's hero look and either
        /// starts a published game or resets the editor. A checkpoint load goes straight into
        /// playing. Nothing is done while the planet view is active, or when the avatar or user
        /// hero is missing.
        /// </summary>
        void SpawnPlayer()
        {
            // Skipping here leaves avatar and editor state as they were while the planet root is
            // shown.
            if (PlanetManager.Instance != null && PlanetManager.Instance.planetRoot.activeSelf)
            {
                return;
            }

            if (avatar == null || DesignManager.Instance.GetUserHero() == null)
            {
                Debug.LogError("Null avatar or user hero in SpawnPlayer");
                return;
            }

            avatar.GetComponent<MazeAvatar>().makerGame = this;
            

            // Same test as DesignLoaded: no design on the stack and no checkpoint used means this
            // is the player's first entry into the design.
            if (previousDesigns.Count == 0 && !checkpointUsed)
            {
                avatar.SetActive(false);
                avatar.GetComponent<MazeAvatar>().isLoading = false;

                HeroEditor.Instance.LoadHeroDataOnHero(avatar.GetComponent<Hero>(), DesignManager.Instance.GetUserHero().heroData, false);

                bestTimeThisCreation = -1;
                // A published game skips the camera pan and calls PanComplete directly, which sets
                // the Playing state and starts the timer; run and rating counters are reset for
                // the new play session.
                if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.playGame)
                {
                    // PanComplete is a method call here, so the titlePanel it hides may simply
                    // have never been shown.
                    PanComplete();
                    runsThisPlay = 0;
                    sawRatingThisPlay = false;
                    
                }
                else
                {
                    hasPressedFinish = false;
                    ReferenceManagerStart.Instance.blockSizeSlider.Set(0f);
                    ReferenceManagerStart.Instance.SetBlockSize();
                    ReferenceManagerStart.Instance.SwitchVoxelPanel(true);
                    ReferenceManagerEditor.Instance.simplePlatformObject.SetActive(true);
                    SetWinnable(false);
                }
                usedJumpThisMaze = false;
                Singleton<World>.Instance.modifyTerrain.SyncUndoItemsToWorld();
            }
            else
            {
                // If the state is already Playing, StartPlaying is called directly; otherwise the
                // state is switched to Playing.
                if (GameMaker.Instance.gameState == GameState.Playing)
                {
                    StartPlaying();
                }
                else
                {
                    GameMaker.Instance.SetState(GameState.Playing);
                }
                if (DesignManager.Instance.designLoadReason != DesignManager.DesignLoadReason.playGame)
                {
                    hasPressedFinish = false;
                    ReferenceManagerStart.Instance.blockSizeSlider.Set(0f);
                    ReferenceManagerStart.Instance.SetBlockSize();
                    ReferenceManagerStart.Instance.SwitchVoxelPanel(true);
                    ReferenceManagerEditor.Instance.simplePlatformObject.SetActive(true);
                    SetWinnable(false);
                    
                }
            }
        }

        /// <summary>
        /// Expects a name of the form "&lt;user id&gt;-&lt;name&gt;", for example "42-abc", and
        /// requests that user's info with this object as the reply target. A name with no hyphen or
        /// with more than one hyphen is ignored, and a non-numeric id makes int.Parse throw.
        /// </summary>
        public void OnPlayerEnteredRoom(string name)
        {
            string[] playerName = name.Split('-');

            if (playerName.Length == 2)
            {

                int id = int.Parse(playerName[0]);
                string oldName = playerName[1];
                SocialManager.Instance.GetUserInfo(id, gameObject);
            }
        }

        /// <summary>
        /// Any edit to the design goes through SetWinnable(false).
        /// </summary>
        public override void DesignModified()
        {
            SetWinnable(false);
        }

        /// <summary>
        /// True when any of the six block-material buttons (ice, lava, grass, brick, stone, wood)
        /// is selected; GetPlacingItemType's codes 2, 3 and 9 to 12 come from the same six buttons.
        /// </summary>
        public override bool MaterialSelected()
        {
            return ReferenceManagerStart.Instance.addIceBlockButton.isSelected || ReferenceManagerStart.Instance.addLavaBlockButton.isSelected || ReferenceManagerStart.Instance.addGrassBlockButton.isSelected ||
                ReferenceManagerStart.Instance.addBrickBlockButton.isSelected || ReferenceManagerStart.Instance.addStoneBlockButton.isSelected || ReferenceManagerStart.Instance.addWoodBlockButton.isSelected;
        }

        /// <summary>
        /// Returns every item button to its unselected look and hides both selection shields. The
        /// button's first child must carry the UISprite whose name is swapped.
        /// </summary>
        public override void DeselectItems()
        {
            foreach (UIButtonSelectable b in _itemButtons)
            {
                b.transform.GetChild(0).GetComponent<UISprite>().spriteName = "LargerCircle1";
                b.ChangeSelection(false);
                b.UpdateColor(true, true);
            }
            itemSelectedShields.SetActive(false);
            boxAddShield.SetActive(false);
        }

        /// <summary>
        /// Closes the script editor only if an item is selected; otherwise it does nothing.
        /// </summary>
        public void DeselectItemObject()
        {
            if (selectedItemObject != null)
            {
                scriptEditorPanel.SetActive(false);
                selectedItemObject = null;
            }
        }

        /// <summary>
        /// Syncs the jump UI with the avatar's jump count: -1 means unlimited, a positive number is
        /// a count, and 0 hides the button. Example: 3 shows the yellow spring and the label "3";
        /// -1 shows the rainbow spring and the infinity marker with no label. Values below -1 leave
        /// the UI unchanged.
        /// </summary>
        public void UpdateJumps()
        {
            int jumps = mazeAvatar.jumps;
            if (jumps > 0 || jumps == -1)
            {
                // The icon is loaded from Resources by path each time, so both textures must exist
                // under GameMaker/MazeMaker in a Resources folder.
                string texturePath = jumps == -1 ? "Rainbow Spring_84px" : "Yellow Spring_84px";
                jumpIconTexture.mainTexture = Resources.Load("GameMaker/MazeMaker/" + texturePath) as Texture2D;

                // The button only pops in from zero scale when it was hidden, so repeated updates
                // while visible do not replay the bounce.
                if (!jumpButton.activeSelf)
                {
                    jumpButton.transform.localScale = Vector3.zero;
                    jumpButton.SetActive(true);
                    iTween.ScaleTo(jumpButton, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBounce"));
                }

                // The infinity marker and the number label are exclusive: -1 shows only the marker
                // and a positive count shows only the label.
                jumpCountInfinite.SetActive(jumps == -1);

                jumpCountLabel.gameObject.SetActive(jumps > 0);
                // Scaling to 0.85 and tweening back to 1 makes the count circle pulse on every
                // update.
                jumpCountCircle.transform.localScale = Vector3.one * .85f;
                jumpCountLabel.text = jumps.ToString();
                iTween.ScaleTo(jumpCountCircle, iTween.Hash("scale", Vector3.one, "time", 0.35f, "easetype", "easeOutBounce"));

                // The prompt is only activated here; this method never hides it.
                if(!usedJumpThisMaze)
                {
                    jumpSpacePrompt.SetActive(true);
                }
            }
            else if (jumps == 0)
            {
                // Only hides the button; the icon texture is cleared separately in LeftEditor.
                if (jumpButton.activeSelf)
                {
                    jumpButton.SetActive(false);
                }
            }

           
        }

        /// <summary>
        /// Legacy method for UIButton OnClick property.
        /// </summary>
        public void SelectedItem(UIButtonSelectable selected)
        {
            // Marks only the clicked button as selected, deselects the palette and shows the
            // shields unless a block-material button was chosen. The first child's sprite is
            // swapped to show which button is active.
            foreach (UIButtonSelectable b in _itemButtons)
            {
                b.transform.GetChild(0).GetComponent<UISprite>().spriteName = b == selected ? "dashed_circle" : "LargerCircle1";
                b.ChangeSelection(b == selected);
                b.UpdateColor(true, true);
            }
            ReferenceManagerStart.Instance.DeselectPaletteButtons();
            // Both shields use the same test: they are active for any item button that is not one
            // of the six block-material buttons.
            itemSelectedShields.SetActive(selected != ReferenceManagerStart.Instance.addLavaBlockButton && selected != ReferenceManagerStart.Instance.addIceBlockButton && selected != ReferenceManagerStart.Instance.addGrassBlockButton && selected != ReferenceManagerStart.Instance.addBrickBlockButton && selected != ReferenceManagerStart.Instance.addStoneBlockButton && selected != ReferenceManagerStart.Instance.addWoodBlockButton);
            boxAddShield.SetActive(selected != ReferenceManagerStart.Instance.addLavaBlockButton && selected != ReferenceManagerStart.Instance.addIceBlockButton && selected != ReferenceManagerStart.Instance.addGrassBlockButton && selected != ReferenceManagerStart.Instance.addBrickBlockButton && selected != ReferenceManagerStart.Instance.addStoneBlockButton && selected != ReferenceManagerStart.Instance.addWoodBlockButton);

            // Because && binds tighter than ||, the last three lines form one term: a non-material
            // button with box-add selected. Any one of the paint, face, camera, start or end tools
            // being selected also passes on its own. Example: picking an item while box-add is on
            // switches to the single add tool.
            if(ReferenceManagerStart.Instance.selectableBoxPaint.isSelected || ReferenceManagerStart.Instance.selectableFillPaint.isSelected
                || ReferenceManagerStart.Instance.selectablePaint.isSelected || ReferenceManagerStart.Instance.selectableFace.isSelected
                || ReferenceManagerStart.Instance.selectableCamera.isSelected
                || ReferenceManagerStart.Instance.addStartPointButton.isSelected || ReferenceManagerStart.Instance.addEndPointButton.isSelected
                || selected != ReferenceManagerStart.Instance.addLavaBlockButton && selected != ReferenceManagerStart.Instance.addIceBlockButton &&
                selected != ReferenceManagerStart.Instance.addGrassBlockButton && selected != ReferenceManagerStart.Instance.addBrickBlockButton &&
                selected != ReferenceManagerStart.Instance.addStoneBlockButton && selected != ReferenceManagerStart.Instance.addWoodBlockButton &&
                ReferenceManagerStart.Instance.selectableBoxAdd.isSelected)
            {
                // Clicking selectableAdd runs its own handler first; the other tool buttons are
                // then deselected one by one so only add stays active.
                ReferenceManagerStart.Instance.selectableAdd.OnClick();
                ReferenceManagerStart.Instance.selectableCamera.ChangeSelection(false);
                ReferenceManagerStart.Instance.selectableSubtract.ChangeSelection(false);
                ReferenceManagerStart.Instance.selectablePaint.ChangeSelection(false);

                ReferenceManagerStart.Instance.selectableBoxAdd.ChangeSelection(false);
                ReferenceManagerStart.Instance.selectableBoxSubtract.ChangeSelection(false);
                ReferenceManagerStart.Instance.selectableBoxPaint.ChangeSelection(false);
                ReferenceManagerStart.Instance.selectableFillPaint.ChangeSelection(false);
                ReferenceManagerStart.Instance.selectableFace.ChangeSelection(false);
            }
        }
        #region Public Methods
        /// <summary>
        /// Only has an effect in tutorial mode, where it records that the hero moved and hides the
        /// keyboard hint so Update will not show it again.
        /// </summary>
        public void MovedHero()
        {
            if (tutorial)
            {
                movedHero = true;
                keyboardHint.SetActive(false);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Locks controls, shows the title card with the challenge title and author outside
        /// tutorials, places the camera at the avatar minus _panOffset looking at it, and tweens it
        /// to cameraPos. PanComplete runs at the end of the tween, or immediately when there is no
        /// avatar.
        /// </summary>
        private void StartCameraPan()
        {
            controlsLocked = true;

            if (!tutorial)
            {
                // _gameChallenge must be set before a non-tutorial pan, or reading its title
                // throws.
                titleNameLabel.text = _gameChallenge.title;
                // For Arabic the localized "by" text goes after the author name instead of before
                // it.
                if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
                {
                    titleAuthorLabel.text = _gameChallenge.authorName + " " + LanguageManager.Instance.GetTextValue("DetailsPanel1");
                }
                else
                {
                    titleAuthorLabel.text = LanguageManager.Instance.GetTextValue("DetailsPanel1") + " " + _gameChallenge.authorName;
                }
                titlePanel.SetActive(true);

                titleTween.ResetToBeginning();
                titleTween.PlayForward();

                authorTween.ResetToBeginning();
                authorTween.PlayForward();

            }

            if (avatar != null)
            {

                // Example: avatar at (1, 2, 0) with the default offset gives a camera start of
                // (10.9, -4.1, 10.2).
                ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = avatar.transform.position - _panOffset;
                // Vector3.back is the up direction for LookAt, which matches the -Z up the rest of
                // this code uses for camera targets.
                ReferenceManagerSplash.Instance.editorShapesCamera.transform.LookAt(avatar.transform.position, Vector3.back);
                var endPos = cameraPos.transform.position;
                
                CameraFader.Instance.FadeBackIn();
                // iTween calls PanComplete by name on this object once the move ends, so renaming
                // PanComplete silently stops play from starting; the 1 s delay keeps the title
                // card visible before the camera moves.
                iTween.MoveTo(ReferenceManagerSplash.Instance.editorShapesCamera.gameObject, iTween.Hash("position", endPos,
                    "time", panTime, "delay", 1.0f, "easetype", "easeInOutQuad", "oncomplete", "PanComplete", "oncompletetarget", gameObject));
                iTween.RotateTo(ReferenceManagerSplash.Instance.editorShapesCamera.gameObject, cameraPos.transform.eulerAngles, panTime);
            }
            else
            {
                // Without an avatar there is nothing to pan to, so play starts right away.
                PanComplete();
            }
        }
        /// <summary>
        /// Ends the intro: hides the title, unlocks controls, switches to Playing and restarts the
        /// timer from zero.
        /// </summary>
        private void PanComplete()
        {
            titlePanel.SetActive(false);
            controlsLocked = false;
            GameMaker.Instance.SetState(GameState.Playing);
            // The timer is zeroed here so time spent on the intro pan is not counted in the run.
            _timer = 0;
            _counting = true;
        }

        public override void ProgressTutorial()
        {

        }

        /// <summary>
        /// Shows the "model" child of camera position, camera target and GameKitObject items while
        /// editing. During play only a GameKitObject whose script handles OnTouch stays visible.
        /// Every such item must have a child named "model" and GameKitObject items must have a
        /// Script, because neither lookup is null-checked here.
        /// </summary>
        public override void SetItemVisibleState(bool editing)
        {
            foreach (ItemObject it in _itemObjects)
            {
                // The && is evaluated before the ||, so outside editing only a GameKitObject with
                // an OnTouch handler makes showModel true.
                var showModel = (editing ||
                        it.itemType == DataModel.ItemType.GameKitObject &&
                        it.itemObj.GetComponent<Script>().RespondsToEvent(Script.OnTouch));
                if (it.itemType == DataModel.ItemType.GameKitCameraPosition ||
                    it.itemType == DataModel.ItemType.GameKitCameraTargetPosition ||
                    it.itemType == DataModel.ItemType.GameKitObject)
                {
                    it.itemObj.transform.Find("model").gameObject.SetActive(showModel);
                }
            }
        }

        /// <summary>
        /// Rebuilds item objects for the current design after checking that it exists, is a voxel
        /// design, has game data and items, and that a voxel frame is loaded. Each failed check
        /// logs an error and returns without touching the scene.
        /// </summary>
        public override void UpdateItems()
        {
            DesignInfo d = ShapeManager.Instance.GetDesign();
            if (d == null)
            {
                Debug.LogError("Attempting to load MazeMaker items on a null design.");
                return;
            }
            if (d.designType != EnuDesignType.Voxel)
            {
                Debug.LogError("Attempting to load MazeMaker items on a " + d.designType + " design: " + d.globalUID);
                return;
            }
            if (d.gameData == null || d.gameData.items == null)
            {
                Debug.LogError("Attempting to load MazeMaker items with no gamedata");
                return;
            }
            // Short-circuit evaluation means each later part is only read once the earlier ones
            // are non-null.
            if (Singleton<World>.Instance.modifyTerrain == null || Singleton<World>.Instance.modifyTerrain.voxelObject == null
                || Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame() == null)
            {
                Debug.LogError("Attempting to load MazeMaker items with no blocker data loaded");
                return;
            }
            UpdateMazeData(d.gameData.items, Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame());
        }

        /// <summary>
        /// Stops the timer and hides the jump button. In a tutorial it shows the tutorial end
        /// panel; otherwise it reports the time through CompleteActiveGame and hides the
        /// back-to-edit button.
        /// </summary>
        [System.ObsoleteAttribute]
        public void ReachedMazeEnd()
        {
            _counting = false;
            jumpButton.SetActive(false);
            if (tutorial)
            {
                endGameTutorialUiPanel.SetActive(true);
            }
            else
            {
                // Seconds become rounded milliseconds: a _timer of 12.3456 gives 12346.
                int milliseconds = Mathf.RoundToInt(_timer * 1000);
                CompleteActiveGame(milliseconds);
                ReferenceManagerStart.Instance.gameBackToEditButton.SetActive(false);
            }
        }

        /// <summary>
        /// Fills the end-of-run panel. For a published game, a first or faster time is stored and
        /// sent to the server, the user is placed in the top-score table, and the header reflects
        /// the new rank. A slower time is still sent, with a flag of false. Outside published games
        /// only the creation's local best is kept.
        /// </summary>
        [System.ObsoleteAttribute]
        public void CompleteActiveGame(int milliseconds)
        {
            LanguageManager lm = LanguageManager.Instance;
            if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.playGame)
            {
                // bestScore -1 means no previous completion, so the first run always counts as an
                // improvement.
                if (ChallengeManager.Instance.activeChallenge.bestScore == -1 || milliseconds < ChallengeManager.Instance.activeChallenge.bestScore)
                {
                    // Captured before bestScore is overwritten, so the personal-best text can
                    // still tell a first completion from an improvement.
                    bool isFirstTimePlaying = ChallengeManager.Instance.activeChallenge.bestScore == -1;
                    int previousBest = 0;
                    if (!isFirstTimePlaying)
                    {
                        previousBest = ChallengeManager.Instance.activeChallenge.bestScore;
                    }

                    ChallengeManager.Instance.activeChallenge.bestScore = milliseconds;
                    // Unlike the slower-time upload below, this call passes true as its sixth
                    // argument.
                    SocialManager.Instance.UpdateUserChallenge("", "complete", ChallengeManager.Instance.activeChallenge.id, null, milliseconds, true, true);

                    bool addedToHighScores = false;
                    // If the user's name is already in the table, that entry's score is replaced;
                    // because this branch only runs for a faster time, the entry can only improve.
                    for (int i = 0; i < ChallengeManager.Instance.activeChallenge.bestScores.Length; i++)
                    {
                        BestScore bestScore = ChallengeManager.Instance.activeChallenge.bestScores[i];
                        if (bestScore != null && bestScore.username == SocialManager.Instance.m_sUsername)
                        {
                            bestScore.score = milliseconds;
                            addedToHighScores = true;
                            break;
                        }
                    }
                    if (!addedToHighScores)
                    {
                        // A ranking below 6 places the time in a slot at index 4, the last one the
                        // table writes to. The re-sort below then moves it to its place.
                        if (ChallengeManager.Instance.activeChallenge.GetTimeRanking(milliseconds) < 6)
                        {
                            // This overwrites whatever was in slot 4, so the table needs at least
                            // five slots.
                            ChallengeManager.Instance.activeChallenge.bestScores[4] = new BestScore(SocialManager.Instance.m_sUsername, milliseconds);
                            addedToHighScores = true;
                        }
                    }
                    if (addedToHighScores)
                    {
                        // Sorts by score ascending with empty slots last, since they sort as
                        // float.MaxValue. Example: [30000, null, 25000, 41000, 28000] becomes
                        // [25000, 28000, 30000, 41000, null].
                        ChallengeManager.Instance.activeChallenge.bestScores = ChallengeManager.Instance.activeChallenge.bestScores.OrderBy(x => x != null ? x.score : float.MaxValue).ToArray();
                    }

                    // -1 means the user is not in the table; 0 means first place, which also turns
                    // on the confetti.
                    int newRank = ChallengeManager.Instance.activeChallenge.GetUserRank(SocialManager.Instance.m_sUsername);
                    confettiParticle.SetActive(newRank == 0);

                    if (newRank != -1)
                    {
                        if (newRank == 0)
                        {
                            endGameHeaderLabel.text = lm.GetTextValue("MazeManiaEndWorldRecord");
                            endGamePreviousLabel.text = lm.GetTextValue("MazeManiaEndSubWorldRecord");
                            endGameHeaderLabel.color = new Color(253f / 255f, 190f / 255f, 56f / 255f);
                        }
                        else
                        {
                            // The placement ordinal is built by hand: rank index 1 gives "2ND", 2
                            // gives "3RD", and 3 or higher gives "4TH" and so on. Index 0 goes to
                            // the world-record branch, so no "ST" suffix is needed.
                            endGameHeaderLabel.text = lm.GetTextValue("MazeManiaEndPlaced").Replace("<arg>", (newRank + 1).ToString() + (((newRank + 1) == 2) ? "ND" : ((newRank + 1) == 3) ? "RD" : "TH"));
                            endGamePreviousLabel.text = lm.GetTextValue("MazeManiaEndSubPlaced");
                            endGameHeaderLabel.color = new Color(242f / 255f, 123f / 255f, 125f / 255f);
                        }
                    }
                    else
                    {
                        // Not in the table but faster than before: a personal best. A first
                        // completion shows no previous time.
                        endGameHeaderLabel.text = lm.GetTextValue("MazeManiaEndPersonalBest");
                        endGameHeaderLabel.color = new Color(130f / 255f, 188f / 255f, 0f / 255f);
                        if (isFirstTimePlaying)
                        {
                            endGamePreviousLabel.text = "";
                        }
                        else
                        {
                            endGamePreviousLabel.text = lm.GetTextValue("MazeManiaEndSubPreviousBest") + " " + GameBrowser.Instance.FormatMilliseconds(previousBest);
                        }
                    }

                    // Refreshes the browser's time section only when the challenge that was played
                    // is the one currently active.
                    if (_gameChallenge.id == ChallengeManager.Instance.activeChallenge.id)
                    {
                        GameBrowser.Instance.UpdateSelectedTimeSection(ChallengeManager.Instance.activeChallenge);
                    }
                }
                else
                {
                    // A slower run keeps the stored best and shows it next to this run's time.
                    endGameHeaderLabel.text = lm.GetTextValue("MazeManiaEndYourTime");
                    endGamePreviousLabel.text = lm.GetTextValue("MazeManiaEndSubYourBest") + " " + GameBrowser.Instance.FormatMilliseconds(ChallengeManager.Instance.activeChallenge.bestScore);
                    endGameHeaderLabel.color = new Color(0f, 173f / 255f, 168f / 255f);

                    // The same completion is reported with false as the sixth argument.
                    SocialManager.Instance.UpdateUserChallenge("", "complete", ChallengeManager.Instance.activeChallenge.id, null, milliseconds, false, true);
                }
                // Published games hide the keep-making button; creations show it below.
                keepMakingButton.SetActive(false);
            }
            else
            {
                // Keeps the minimum. Example: from -1, a 42000 ms run becomes the best, and a
                // later 45000 ms run leaves it at 42000.
                if (bestTimeThisCreation == -1 || milliseconds < bestTimeThisCreation)
                {
                    bestTimeThisCreation = milliseconds;
                }
                
                endGameHeaderLabel.text = lm.GetTextValue("MazeManiaEndYourTime");
                
                if (bestTimeThisCreation != -1)
                {
                    endGamePreviousLabel.text = lm.GetTextValue("MazeManiaEndSubYourBest") + " " + GameBrowser.Instance.FormatMilliseconds(bestTimeThisCreation);
                }
                else
                {
                    endGamePreviousLabel.text = "";
                }
                
                endGameHeaderLabel.color = new Color(0f, 173f / 255f, 168f / 255f);
                // The keep-making button is shown for creations so the author can go back to
                // editing.
                keepMakingButton.SetActive(true);
            }
            endGameTimerLabel.text = GameBrowser.Instance.FormatMilliseconds(milliseconds);
            endGameUiPanel.SetActive(true);
        }

        /// <summary>
        /// Unlocks the camera, restores the back-to-edit button outside published games, hides the
        /// end panel and resets play with a fresh timer.
        /// </summary>
        public void RestartGame()
        {
            GameMaker.Instance.ActiveGame.cameraLocked = false;
            if (DesignManager.Instance.designLoadReason != DesignManager.DesignLoadReason.playGame)
            {
                ReferenceManagerStart.Instance.gameBackToEditButton.SetActive(true);
            }
            endGamePanel.SetActive(false);
            // ResetPlay sets the timer to zero and starts counting, so no separate call to start
            // the timer is needed.
            ResetPlay(true);
        }

        #endregion

        /// <summary>
        /// Saves the editor camera's position, rotation and field of view before closing the end
        /// UI, so CloseEndGameUi can put the camera back when it leaves a creation.
        /// </summary>
        public override void EditorFinishButtonPressed()
        {
            snapCameraPosition = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
            snapCameraRotation = ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation;
            snapCameraFov = ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView;
            CloseEndGameUi();
        }

        /// <summary>
        /// Closes the end-of-run UI and continues. A tutorial records that the user has made a
        /// maze, both locally and on the server. A published game opens the rating panel. Anything
        /// else leaves Playing, restores and saves a creation, and exits the editor.
        /// </summary>
        public void CloseEndGameUi()
        {
            if (tutorial)
            {
                endGameTutorialUiPanel.SetActive(false);
                // The local flag, the saved user info and the server completion are all updated,
                // so the tutorial finish is recorded in each place.
                GameBrowser.Instance.hasMadeMaze = true;
                SocialManager.Instance.localUserInfo.hasMadeMaze = true;
                SocialManager.Instance.localUserInfo.Save();

                SocialManager.Instance.AddUserCompletionByName("has_made_maze", "", HandleSocialEvents.Instance.gameObject);
            }
            else
            {
                endGameUiPanel.SetActive(false);
                hasPressedFinish = true;
            }
            // Published non-tutorial games stay in the editor scene and only show the rating
            // panel; sawRatingThisPlay records that it was shown.
            if (!tutorial && DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.playGame)
            {
                GameMaker.Instance.ShowRateGamePanel();
                sawRatingThisPlay = true;
            }
            else
            {
                // Switches to Inactive only when currently Playing, so this branch also works when
                // reached from editing.
                if (GameMaker.Instance.gameState == GameState.Playing)
                {
                    GameMaker.Instance.SetState(GameState.Inactive);
                }

                // A creation is a non-tutorial design that was not opened as a published game.
                bool isCreation = (!tutorial && DesignManager.Instance.designLoadReason != DesignManager.DesignLoadReason.playGame);
                if (isCreation)
                {
                    var design = ShapeManager.Instance.GetDesign();
                    if (design != null)
                    {
                        // Restores the camera captured by EditorFinishButtonPressed. CameraOrbit
                        // is then resynced so it does not snap back to its old orbit.
                        ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = snapCameraPosition;
                        ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation = snapCameraRotation;
                        ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = snapCameraFov;
                        ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateInternalValues();
                        // Marks the creation shared and stamps lastChange with the current local
                        // time in ticks before saving its metadata.
                        design.isShared = true;
                        design.lastChange = DateTime.Now.Ticks;
                        design.SaveMetadata(true);
                    }

                }
                // isCreation is passed as the last argument, so LeaveEditor can tell creations
                // from tutorials and published games.
                DesignManager.Instance.LeaveEditor(false, false, false, false, null, false, isCreation);
            }
        }

        /// <summary>
        /// World positions of every active voxel whose data byte equals 252, filled by
        /// CacheLavaLocations. It stays null until the first cache call.
        /// </summary>
        List<Vector3> _lavaPoints;

        /// <summary>
        /// Scans the whole voxel frame and stores the world position of each active voxel whose
        /// data byte is 252. The cost grows with X times Y times Z: a 16 by 16 by 16 frame means
        /// 4096 lookups.
        /// </summary>
        void CacheLavaLocations()
        {
            _lavaPoints = new List<Vector3>();
            // The frame is fetched again on each loop test, so the sizes used are those of
            // whatever frame is current.
            for (int z = 0; z < Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().ZSize; z++)
            {
                for (int y = 0; y < Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().YSize; y++)
                {
                    for (int x = 0; x < Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().XSize; x++)
                    {
                        PicaVoxel.PicaVoxelPoint voxelPoint = new PicaVoxel.PicaVoxelPoint(x, y, z);
                        PicaVoxel.Voxel? nVoxel = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelAtArrayPosition(voxelPoint, false);
                        if (nVoxel != null && nVoxel.Value.Active)
                        {
                            // Only active voxels are tested, so an inactive voxel that still holds
                            // this data byte is not cached.
                            if (nVoxel.Value.data == 252)
                            {
                                _lavaPoints.Add(Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(voxelPoint));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// World positions of every active voxel whose data byte equals 253, filled by
        /// CacheIceLocations.
        /// </summary>
        List<Vector3> _icePoints;

        /// <summary>
        /// Same full-frame scan as CacheLavaLocations, matching data byte 253 instead.
        /// </summary>
        void CacheIceLocations()
        {
            _icePoints = new List<Vector3>();
            for (int z = 0; z < Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().ZSize; z++)
            {
                for (int y = 0; y < Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().YSize; y++)
                {
                    for (int x = 0; x < Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().XSize; x++)
                    {
                        PicaVoxel.PicaVoxelPoint voxelPoint = new PicaVoxel.PicaVoxelPoint(x, y, z);
                        PicaVoxel.Voxel? nVoxel = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelAtArrayPosition(voxelPoint, false);
                        if (nVoxel != null && nVoxel.Value.Active)
                        {
                            if (nVoxel.Value.data == 253)
                            {
                                _icePoints.Add(Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(voxelPoint));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the straight-line distance from the maze avatar to the nearest cached lava
        /// position, or -1 when none are cached. The cache must have been built, by DesignLoaded or
        /// StartPlaying, before this is called.
        /// </summary>
        public override float GetDistanceToClosestLavaBlock()
        {
            if (_lavaPoints.Count == 0)
            {
                return -1;
            }

            // Linear minimum over every cached point, starting from infinity so the first point
            // always replaces it.
            float best = Mathf.Infinity;
            for (int i = 0; i < _lavaPoints.Count; i++)
            {
                float dist = Vector3.Distance(mazeAvatar.transform.position, _lavaPoints[i]);
                if (dist < best)
                {
                    best = dist;
                }
            }
            return best;
        }

        /// <summary>
        /// Same as the lava search but over the ice cache; -1 when there are no ice positions.
        /// </summary>
        public override float GetDistanceToClosestIceBlock()
        {
            if (_icePoints.Count == 0)
            {
                return -1;
            }

            float best = Mathf.Infinity;
            for (int i = 0; i < _icePoints.Count; i++)
            {
                float dist = Vector3.Distance(mazeAvatar.transform.position, _icePoints[i]);
                if (dist < best)
                {
                    best = dist;
                }
            }
            return best;
        }

        /// <summary>
        /// Removes every item from the current design and destroys its scene objects, passing
        /// cleared so item removal does not write item data back into voxels.
        /// </summary>
        public override void DesignCleared()
        {
            DesignInfo design = ShapeManager.Instance.GetDesign();

            RemoveAllItems(design, true);

            SetWinnable(false);
        }

        /// <summary>
        /// Maps the first selected placement button to an item type code, checking the buttons in a
        /// fixed order. Later buttons are read only when all earlier ones are off. -1 means nothing
        /// placeable is selected.
        /// </summary>
        public override int GetPlacingItemType()
        {
            // 0 for start position
            if (ReferenceManagerStart.Instance.addStartPointButton.isSelected)
            {
                // The numeric codes are returned as plain ints, so they must line up with the
                // numbering of DataModel.ItemType that callers convert them to.
                return 0;
            }
            // 1 for end position
            else if (ReferenceManagerStart.Instance.addEndPointButton.isSelected)
            {
                return 1;
            }
            // 2 for ice block
            else if (ReferenceManagerStart.Instance.addIceBlockButton.isSelected)
            {
                return 2;
            }
            // 3 for lava block
            else if (ReferenceManagerStart.Instance.addLavaBlockButton.isSelected)
            {
                return 3;
            }
            // 9 for grass block
            else if (ReferenceManagerStart.Instance.addGrassBlockButton.isSelected)
            {
                return 9;
            }
            //10 for brick block
            else if (ReferenceManagerStart.Instance.addBrickBlockButton.isSelected)
            {
                return 10;
            }
            //11 for stone block
            else if (ReferenceManagerStart.Instance.addStoneBlockButton.isSelected)
            {
                return 11;
            }
            //12 for wood block
            else if (ReferenceManagerStart.Instance.addWoodBlockButton.isSelected)
            {
                return 12;
            }
            // 5 for single jump
            else if (ReferenceManagerStart.Instance.addSingleJumpButton.isSelected)
            {
                return 5;
            }
            //6 for infinite jump
            else if (ReferenceManagerStart.Instance.addInfiniteJumpButton.isSelected)
            {
                return 6;
            }
            //4 for zombie
            else if (ReferenceManagerStart.Instance.addZombieBlockButton.isSelected)
            {
                return 4;
            }
            else if (ReferenceManagerStart.Instance.addButtonButton.isSelected)
            {
                // From here on the codes come straight from the ItemType enum.
                return (int)DataModel.ItemType.GameKitButton;
            }
            else if (ReferenceManagerStart.Instance.addBillboardButton.isSelected)
            {
                return (int)DataModel.ItemType.GameKitBillboard;
            }
            else if (ReferenceManagerStart.Instance.addPersonButton.isSelected)
            {
                return (int)DataModel.ItemType.GameKitAvatar;
            }
            else if (ReferenceManagerStart.Instance.addCheckpointButton.isSelected)
            {
                return (int)DataModel.ItemType.GameKitDesignDisplay;
            }
            else if (ReferenceManagerStart.Instance.addDesignDisplayButton.isSelected)
            {
                return (int)DataModel.ItemType.GameKitObject;
            }
            else if (ReferenceManagerStart.Instance.addCameraPositionButton.isSelected)
            {
                return (int)DataModel.ItemType.GameKitCameraPosition;
            }
            else if (ReferenceManagerStart.Instance.addCameraTargetButton.isSelected)
            {
                return (int)DataModel.ItemType.GameKitCameraTargetPosition;
            }
            else if (ReferenceManagerStart.Instance.addQuizButton.isSelected)
            {
                return (int)DataModel.ItemType.GameKitQuiz;
            }
            else if (ReferenceManagerStart.Instance.addTimerButton.isSelected)
            {
                return (int)DataModel.ItemType.GameKitTimer;
            }
            // No placement button is selected.
            return -1;
        }

        /// <summary>
        /// Destroys the markers and every item object, then rebuilds them all from the item list.
        /// Start and End paint their voxel with a fixed colour and get a marker; every other listed
        /// type gets a prefab with a Script built from its atoms. A second pass fires
        /// OnItemComplete triggers whose linked item displays a completed challenge. Finally all
        /// chunks are redrawn.
        /// </summary>
        public void UpdateMazeData(List<DataModel.Item> items, PicaVoxel.Frame frame)
        {
            // DestroyImmediate is used so the old objects are gone before new ones are created in
            // the same frame; a destroyed marker then compares equal to null below.
            DestroyImmediate(_startMarker);
            DestroyImmediate(_endMarker);
            foreach (ItemObject it in _itemObjects)
            {
                DestroyImmediate(it.itemObj);
            }
            _itemObjects.Clear();
            // Item types outside the two lists below are skipped and get no scene object.
            foreach (DataModel.Item item in items)
            {
                // Positions are stored as a serializable vector and cast to ints here to get the
                // voxel array coordinates.
                PicaVoxel.PicaVoxelPoint point = ToPicaVoxelPoint(item.itemPosition);
                Vector3 voxelPos = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelWorldPosition(point.X, point.Y, point.Z);
                if (item.itemType == DataModel.ItemType.Start || item.itemType == DataModel.ItemType.End)
                {
                    // SelectColour is given the start or end colour to get a palette index, and
                    // SelectedColor is restored afterwards so the user's chosen paint colour is
                    // not changed by the rebuild.
                    int prevColour = VoxelPersistance.SelectedColor;
                    int colourIndex = Singleton<World>.Instance.modifyTerrain.SelectColour((Color32)(item.itemType == DataModel.ItemType.Start ? startPositionColour : endPositionColour), 0, 0, true);
                    Singleton<World>.Instance.modifyTerrain.voxelObject.SetVoxelAtArrayPosition(point, new PicaVoxel.Voxel() { data = (byte)colourIndex }, true);
                    // The voxel written above now holds the marker's palette index, so the start
                    // and end cells show their colours.
                    VoxelPersistance.SelectedColor = prevColour;


                    // The markers sit half a unit toward -Z from the voxel centre; item prefabs
                    // below use the same offset.
                    if (item.itemType == DataModel.ItemType.Start)
                    {
                        // Only the first Start item creates the marker; a second Start in the same
                        // list just moves it.
                        if(_startMarker == null)
                        {
                            _startMarker = Instantiate(itemPrefabs[0], voxelPos - Vector3.forward * 0.5f, startMarkerPrefab.transform.rotation);
                            var active = GameMaker.Instance.gameState == GameState.Editing;
                            _startMarker.SetActive(active);
                            // itemValue counts quarter turns: value 2 turns the marker 180 degrees
                            // around Vector3.back.
                            _startMarker.transform.Rotate(Vector3.back, item.itemValue * 90f);
                        }
                        else
                        {
                            _startMarker.transform.position = voxelPos - Vector3.forward * 0.5f;
                        }
                        
                        
                        // Start and End occupy only their own voxel, unlike the two-voxel items
                        // below.
                        PicaVoxel.PicaVoxelPoint[] points = new PicaVoxel.PicaVoxelPoint[] { point };
                        _itemObjects.Add(new ItemObject(_startMarker, points, item.itemType));
                    }
                    else if (item.itemType == DataModel.ItemType.End)
                    {
                        // The end marker is made clickable with a BoxCollider and its first child
                        // spins continuously; nothing is added when a second End item just moves
                        // it.
                        if (_endMarker == null)
                        {
                            _endMarker = Instantiate(itemPrefabs[1], voxelPos - Vector3.forward * 0.5f, endMarkerPrefab.transform.rotation);
                            // RotateBy with y -1 over 5 s looping turns the child one full turn
                            // every 5 seconds.
                            iTween.RotateBy(_endMarker.transform.GetChild(0).gameObject, iTween.Hash("y", -1, "time", 5f, "easetype", "linear", "looptype", "loop"));
                            _endMarker.AddMissingComponent<BoxCollider>();
                        }
                        else
                        {
                            _endMarker.transform.position = voxelPos - Vector3.forward * 0.5f;
                        }

                        PicaVoxel.PicaVoxelPoint[] points = new PicaVoxel.PicaVoxelPoint[] { point };
                        _itemObjects.Add(new ItemObject(_endMarker, points, item.itemType));
                    }
                }
                else if (item.itemType == DataModel.ItemType.Zombie
                         || item.itemType == DataModel.ItemType.LevelLink
                         || item.itemType == DataModel.ItemType.Checkpoint
                         || item.itemType == DataModel.ItemType.GameKitButton
                         || item.itemType == DataModel.ItemType.GameKitBillboard
                         || item.itemType == DataModel.ItemType.GameKitAvatar
                         || item.itemType == DataModel.ItemType.GameKitObject
                         || item.itemType == DataModel.ItemType.GameKitCameraPosition
                         || item.itemType == DataModel.ItemType.GameKitCameraTargetPosition
                         || item.itemType == DataModel.ItemType.GameKitDesignDisplay
                         || item.itemType == DataModel.ItemType.GameKitQuiz
                         || item.itemType == DataModel.ItemType.GameKitTimer
                    )
                {
                    // itemPrefabs is indexed by the ItemType value, so the array order must match
                    // the enum. Each prefab's own rotation is kept as the base orientation.
                    GameObject newObject = Instantiate(itemPrefabs[(int)item.itemType], voxelPos - Vector3.forward * 0.5f, itemPrefabs[(int)item.itemType].transform.rotation);
                    newObject.name = item.itemType.ToString();
                    // Same quarter-turn rule as the start marker: itemValue 3 is 270 degrees.
                    newObject.transform.Rotate(Vector3.back, item.itemValue * 90f);
                    // Each of these items claims its own voxel and the one at z - 1, so lookups by
                    // point match either voxel.
                    PicaVoxel.PicaVoxelPoint[] points = new PicaVoxel.PicaVoxelPoint[] { point, point + new PicaVoxel.PicaVoxelPoint(0, 0, -1) };
                    ItemObject itemObject = new ItemObject(newObject, points, item.itemType);
                    _itemObjects.Add(itemObject);

                    // A fresh Script is added every rebuild and filled from the saved atoms, so
                    // itemAtoms on the design item is the lasting copy of the script.
                    Script es = newObject.AddComponent<Script>();
                    es.Deserialise(item.itemAtoms);
                    // Links the script back to its ItemObject so script commands can reach the
                    // item's points.
                    es.itemObject = itemObject;


                    // Only these five types hide their model outside editing.
                    if (item.itemType == DataModel.ItemType.GameKitCameraPosition
                        || item.itemType == DataModel.ItemType.GameKitCameraTargetPosition
                        || item.itemType == DataModel.ItemType.GameKitObject
                        || item.itemType == DataModel.ItemType.GameKitQuiz
                        || item.itemType == DataModel.ItemType.GameKitTimer)
                    {

                        var active = GameMaker.Instance.gameState == GameState.Editing;
                        // Same visibility rule as SetItemVisibleState, applied at build time; here
                        // a missing "model" child is tolerated.
                        var showModel = (active ||
                            item.itemType == DataModel.ItemType.GameKitObject &&
                            newObject.GetComponent<Script>().RespondsToEvent(Script.OnTouch));
                        var model = newObject.transform.Find("model");
                        if (model != null)
                        {
                            model.gameObject.SetActive(showModel);
                        }

                        // In play, a quiz without an OnExit event gets one that hides the item, so
                        // every quiz hides when play ends. SingleOrDefault throws if a script has
                        // more than one OnExit event.
                        if (item.itemType == DataModel.ItemType.GameKitQuiz && !active)
                        {
                            Event exitEvent = es.eventTriggers
                                .SingleOrDefault(x => x.e == Script.OnExit);
                            if (exitEvent == null)
                            {
                                exitEvent = new Event(es, Script.OnExit);
                                es.eventTriggers.Add(exitEvent);
                                exitEvent.NewCommand(Script.CommandHide);
                            }
                        }
                    }

                    // In quiz and talk-show challenges, avatar items use the quiz animator, so the
                    // "waving" state that HostWave plays must exist in that controller.
                    if (ChallengeManager.Instance.activeChallenge != null &&
                        (ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.quiz ||
                        ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.talkShow))
                    {
                        if (item.itemType == DataModel.ItemType.GameKitAvatar)
                        {
                            newObject.GetComponent<Animator>().runtimeAnimatorController = quizAnimatorController;
                        }
                    }
                }
            }

            // Runs after every item exists, because a trigger can link to an item later in the
            // list. For each OnItemComplete trigger it looks for the item its first command links
            // to; if that item has a DisplayChallenge command for a completed challenge, the
            // trigger fires after 0.5 s. Say links are recorded in triggeredItems so they do not
            // fire again.
            foreach (ItemObject itemObject in _itemObjects)
            {
                var script = itemObject.itemObj.GetComponent<Script>();
                if (script != null && script.RespondsToEvent(Script.OnItemComplete))
                {
                    for (int i = 0; i < script.eventTriggers.Count; i++)
                    {
                        var trigger = script.eventTriggers[i];
                        if (trigger.e == Script.OnItemComplete)
                        {
                            foreach (var group in _itemObjects)
                            {
                                // The commands check is repeated for every candidate item; a
                                // trigger with no commands never matches.
                                if (trigger.commands.Count > 0 && group.ContainsPoint(trigger.commands[0].link))
                                {
                                    var otherScript = group.itemObj.GetComponent<Script>();
                                    if (otherScript != null)
                                    {
                                        var displayChallengeCommand = otherScript.GetCommandOfType(Script.CommandDisplayChallenge);
                                        if (displayChallengeCommand != null)
                                        {
                                            // The challenge ID is read from the first parameter of
                                            // the DisplayChallenge command as an int.
                                            if (ChallengeManager.Instance.IsChallengeComplete(displayChallengeCommand.parameters[0].i))
                                            {
                                                bool canTrigger = true;
                                                foreach (PicaVoxel.PicaVoxelPoint point in triggeredItems)
                                                {
                                                    if (point == trigger.commands[0].link)
                                                    {
                                                        canTrigger = false;
                                                    }
                                                }
                                                if (canTrigger)
                                                {
                                                    // The delay is longer than the 0.1 s used in
                                                    // ItemIsComplete.
                                                    script.TriggerEventAfterDelay(Script.OnItemComplete, 0.5f);
                                                    if (trigger.commands[0].commandType.name == "Say")
                                                    {
                                                        triggeredItems.Add(trigger.commands[0].link);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            completedChallengeID = -1;

            // Item voxel writes use a deferred flag, so chunks are redrawn once here and textures
            // reapplied after all items are done.
            Singleton<World>.Instance.modifyTerrain.voxelObject.UpdateAllChunks();
            Singleton<World>.Instance.ApplyTexturesFromData();

            SetWinnable(false);
        }

        /// <summary>
        /// Stores a new data byte on the design item at the point, but only for Zombie, LevelLink
        /// and Checkpoint items; the loop stops at the first one found. Other item types at the
        /// point are left unchanged.
        /// </summary>
        public override void PaintItemAtPoint(PicaVoxel.PicaVoxelPoint point, int data)
        {
            DesignInfo d = ShapeManager.Instance.GetDesign();
            if (d != null)
            {
                foreach (DataModel.Item item in d.gameData.items)
                {
                    if (item.itemPosition.x == point.X && item.itemPosition.y == point.Y && item.itemPosition.z == point.Z)
                    {
                        // RemoveItem later writes itemData back into the voxel, so painting here
                        // decides what the voxel becomes when the item is removed.
                        if (item.itemType == DataModel.ItemType.Zombie
                            || item.itemType == DataModel.ItemType.LevelLink
                            || item.itemType == DataModel.ItemType.Checkpoint)
                        {
                            item.itemData = (byte)data;
                            break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// After the voxel frame changes size, removes every item that now lies outside it, writing
        /// its data back and notifying the terrain, then rebuilds the scene.
        /// </summary>
        public override void PlatformResized()
        {
            DesignInfo design = ShapeManager.Instance.GetDesign();

            // Runs backwards because RemoveItem deletes from the same list.
            for (int i = design.gameData.items.Count - 1; i >= 0; i--)
            {
                DataModel.Item item = design.gameData.items[i];
                if (Singleton<World>.Instance.modifyTerrain.voxelObject.IsPointOutsideOfFrame(ToPicaVoxelPoint(item.itemPosition)))
                {
                    RemoveItem(design, item, false, false);
                }
            }
            // A single rebuild after all removals, instead of one per item.
            UpdateMazeData(design.gameData.items, Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame());
        }

        /// <summary>
        /// Puts the scene into editing: hides the avatar and end panel, restores editor UI and
        /// reverts editing voxels unless the planet view is active, shows every item, refreshes the
        /// editor buttons for this game's item types and fires OnEditorLoad on every active script.
        /// </summary>
        public override void StartEditor()
        {
            Debug.LogFormat("{0}: StartEditor", name);
            avatar.GetComponent<MazeAvatar>().isLoading = false;
            avatar.SetActive(false);
            endGamePanel.SetActive(false);
            if (PlanetManager.Instance == null || !PlanetManager.Instance.planetRoot.activeSelf)
            {
                ReferenceManagerSplash.Instance.cameraCubeController.SetActive(true);
                ReferenceManagerStart.Instance.gameBackToEditButton.SetActive(false);
                ReferenceManagerStart.Instance.tabButtonParent.SetActive(true);
                ReferenceManagerEditor.Instance.simplePlatformObject.SetActive(true);
                ReferenceManagerStart.Instance.SwitchVoxelPanel(true);
                // Reverting here discards voxel changes made during play before editing resumes.
                Singleton<World>.Instance.modifyTerrain.RevertEditingVoxels();
            }

            // Items hidden during play are reactivated so all of them can be edited.
            foreach (ItemObject it in _itemObjects)
            {
                it.itemObj.SetActive(true);
            }

            foreach (EditorButtonDisplayHandler editorButtonHandler in ReferenceManagerStart.Instance.editorButtonHandlers)
            {
                editorButtonHandler.ShowCorrectButtons(validItemTypes.ToList(), true);
            }

            // FindObjectsOfType finds only active components, which is why the items are
            // reactivated first.
            Script[] scripts = UnityEngine.Object.FindObjectsOfType<Script>();
            if (scripts != null)
            {
                foreach(Script es in scripts)
                {
                    es.TriggerEvent(Script.OnEditorLoad);
                }
            }
        }

        /// <summary>
        /// Tears the game down when leaving the editor, with three exit paths: a published game
        /// fires OnExit and returns to the challenge map; the my-designs tab returns to the
        /// gallery; anything else returns to the game browser. All paths then destroy items and
        /// displays, reset UI and locks, and stop the music playlist.
        /// </summary>
        public override void LeftEditor(DesignManager.DesignLoadReason designLoadReson)
        {
            Debug.LogFormat("{0}: LeftEditor", name);
            // OnExit fires before items are cleared, so scripts can still act on their objects;
            // quiz items built for play hide themselves through the OnExit event UpdateMazeData
            // added.
            if (designLoadReson == DesignManager.DesignLoadReason.playGame)
            {
                Script[] scripts = FindObjectsOfType<Script>();
                if (scripts != null)
                {
                    foreach (Script es in scripts)
                    {
                        es.TriggerEvent(Script.OnExit);
                    }
                }

                // Quiz and talk-show challenges go back to the curriculum map; other published
                // games reopen the selected-game panel over the navigation map.
                if (ChallengeManager.Instance.activeChallenge != null &&
                    (ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.quiz ||
                    ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.talkShow))
                {
                    ChallengeManager.Instance.EnterChallengeMap(ChallengeManager.ChallengeLocation.curriculumChallenges);
                }
                else
                {
                    GameMaker.Instance.gameBrowserPanel.SetActive(true);
                    GameBrowser.Instance.browserPanel.SetActive(false);
                    GameBrowser.Instance.selectedGamePanel.SetActive(true);
                    ChallengeManager.Instance.EnterChallengeMap(ChallengeManager.ChallengeLocation.navigationMap);
                }
                GameMaker.Instance.ActiveGame = null;

                Singleton<World>.Instance.modifyTerrain.RevertEditingVoxels();
            }
            else if (HomeMenu.Instance.myDesignsTab.isSelected)
            {
                // Reopens the profile's my-designs view and shows the selected design, passing
                // whether it has replay data. selectedDesign must not be null here.
                UserSettings.Instance.OnShowProfileMasterPanelClicked(false);
                UserSettings.Instance.OnHideProfileSettingsClicked();
                UserSettings.Instance.buttonProfile.ChangeSelection(false);
                UserSettings.Instance.OnShowMyDesignsClicked(false);
                DesignManager.Instance.ShowSelectedGalleryItem(DesignManager.Instance.selectedDesign.hasReplayData);
                GameMaker.Instance.ActiveGame = null;
            }
            else // was from Creator menu
            {
                // Coming from the creator, the browser panel is shown and told a new game has been
                // finished.
                GameMaker.Instance.gameBrowserPanel.SetActive(true);
                GameBrowser.Instance.FinishedNewGame();

            }

            if (ReferenceManagerStart.Instance.toonCountdownObject != null)
            {
                Destroy(ReferenceManagerStart.Instance.toonCountdownObject);
            }
            GameMaker.Instance.clickMarker.SetActive(false);
            // Scene objects and displays are removed while the design data stays as it is.
            ClearItemObjects();
            ClearItemDisplays();
            avatar.SetActive(false);
            DeselectItems();

            // Reset selected colour
            if (ReferenceManagerStart.Instance.currentColor != null)
            {
                ReferenceManagerStart.Instance.SetCurrentColor(ReferenceManagerStart.Instance.currentColor, true);
            }

            // Stops any running camera tween, such as the intro pan, before the field of view is
            // reset to 60.
            iTween.Stop(ReferenceManagerSplash.Instance.editorShapesCamera.gameObject);
            ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = 60;
            jumpButton.SetActive(false);
            jumpIconTexture.mainTexture = null;
            ReferenceManagerSplash.Instance.cameraCubeController.SetActive(false);
            ClearHints();
            
                
            DeselectItems();

            tutorialPanelOverlays.SetActive(false);
            ReferenceManagerEditor.Instance.simplePlatformObject.SetActive(false);
            GameMaker.Instance.tapToPlaceItemPanel.SetActive(false);
            titlePanel.SetActive(false);

            ReferenceManagerStart.Instance.SwitchVoxelPanel(false);
            ReferenceManagerStart.Instance.gameBackToEditButton.SetActive(false);
            endGameUiPanel.SetActive(false);
            ghostCubes.SetActive(false);
            endGameTutorialUiPanel.SetActive(false);


            // The start and end placement buttons are only reset when selected, and UpdateColor
            // refreshes their look.
            if(ReferenceManagerStart.Instance.addStartPointButton.isSelected)
            {
                ReferenceManagerStart.Instance.addStartPointButton.ChangeSelection(false);
                ReferenceManagerStart.Instance.addStartPointButton.UpdateColor(true, true);
            }
            if (ReferenceManagerStart.Instance.addEndPointButton.isSelected)
            {
                ReferenceManagerStart.Instance.addEndPointButton.ChangeSelection(false);
                ReferenceManagerStart.Instance.addEndPointButton.UpdateColor(true, true);
            }

            // Clears the timer, countdown, camera lock and control lock so the next session starts
            // unlocked.
            _counting = false;
            isCountdownActive = false;
            cameraLocked = false;
            controlsLocked = false;

            ReferenceManagerEditor.Instance.platformRoot.SetActive(false);
            keyboardHint.SetActive(false);

            // Every game trigger object is hidden on exit.
            foreach (GameTrigger gameTrigger in gameTriggers)
            {
                gameTrigger.gameObject.SetActive(false);
            }
            // The tutorial flag is cleared last; the cleanup steps above still read it.
            tutorial = false;

            DarkTonic.MasterAudio.MasterAudio.StopPlaylist();
        }

        /// <summary>
        /// Hides the start, end and test hints and every tutorial panel.
        /// </summary>
        public void ClearHints()
        {
            needStartHint.SetActive(false);
            needEndHint.SetActive(false);
            foreach (GameObject tutorialPanel in tutorialPanels)
            {
                tutorialPanel.SetActive(false);
            }
            needTestHint.SetActive(false);
        }

        /// <summary>
        /// Undoes play-only state: destroys the quiz UI, stops the intro drum, the quiz bus and the
        /// crowd playlist, unlocks the camera, cancels the face zoom, hides the jump button and
        /// restores gravity. The simple platform comes back only when returning to an editing
        /// session that is enabled.
        /// </summary>
        public override void EndPlaying(GameState state)
        {
            Debug.LogFormat("{0}: EndPlaying", name);

            // The Unity bool check also treats a destroyed quiz UI as missing.
            if (_quizUI)
            {
                Destroy(_quizUI.gameObject);
                _quizUI = null;
            }

            if (_quizIntroDrum != null)
            {
                _quizIntroDrum.ActingVariation.Stop();
            }
            DarkTonic.MasterAudio.MasterAudio.StopBus("QuizBus");
            DarkTonic.MasterAudio.MasterAudio.StopPlaylist("Crowd");

            GameMaker.Instance.ActiveGame.cameraLocked = false;
            mazeAvatar.CancelZoomOnFace();
            jumpButton.SetActive(false);
            // Restores the gravity that StartPlaying set to zero.
            Physics.gravity = new Vector3(0, -9.8f, 0);
            if (GameMaker.Instance.prevState == GameState.Editing && ShapeManager.Instance.isEditorEnabled)
            {
                ReferenceManagerEditor.Instance.simplePlatformObject.SetActive(true);
            }
        }

        /// <summary>
        /// Shows the end panel as a loss with the current score, and offers the make button only
        /// outside published games.
        /// </summary>
        public override void LoseGame()
        {
            endGameHeaderLabel.text = "GAME OVER";
            endGameScoreLabel.text = GameScore.ToString();
            endGameMakeButton.SetActive(DesignManager.Instance.designLoadReason != DesignManager.DesignLoadReason.playGame);
            confettiParticle.SetActive(false);
            endGamePanel.SetActive(true);
            mazeAvatar.Lose();
        }

        /// <summary>
        /// Same panel as LoseGame, as a win with confetti.
        /// </summary>
        public override void WinGame()
        {
            endGameHeaderLabel.text = "You win!";
            endGameScoreLabel.text = GameScore.ToString();
            endGameMakeButton.SetActive(DesignManager.Instance.designLoadReason != DesignManager.DesignLoadReason.playGame);
            confettiParticle.SetActive(true);
            endGamePanel.SetActive(true);
            mazeAvatar.Win();
        }

        /// <summary>
        /// Records which design a game is based on. With no argument it uses the current design
        /// unless that design is empty, in which case the template is cleared. Tutorials never set
        /// one. The browser is refreshed at the end in both non-tutorial cases.
        /// </summary>
        public override void SetTemplateDesign(DesignInfo designInfo = null)
        {
            //For converting tutorial games that used to always have a template design to having one
            if (tutorial)
            {
                return;
            }
            
            // Only the no-argument path checks for emptiness; an explicitly passed design is
            // stored as is.
            if (designInfo == null)
            {
                designInfo = ShapeManager.Instance.GetDesign();
                //A template design of an empty maze doesn't make sense
                if (DesignManager.Instance.DesignIsEmpty(designInfo))
                {
                    templateDesign = null;
                }
                else
                {
                    templateDesign = designInfo;
                }
            }
            else
            {
                templateDesign = designInfo;
            }
            GameBrowser.Instance.UpdateTemplateDesign();
        }

        /// <summary>
        /// Advances the quarter-turn value of the design item at the point through 0, 1, 2, 3 and
        /// back to 0, and turns its scene object another 90 degrees. The first matching item wins.
        /// </summary>
        public override void RotateItemAtPoint(PicaVoxel.PicaVoxelPoint point)
        {
            DesignInfo d = ShapeManager.Instance.GetDesign();
            if (d != null)
            {
                foreach (DataModel.Item item in d.gameData.items)
                {
                    // While this game is the active one, the type test passes for every item, so
                    // any item at the point can rotate.
                    if (item.itemType == DataModel.ItemType.Zombie
                            || GameMaker.Instance.ActiveGame is GameKit)
                    {
                        if (item.itemPosition.x == point.X && item.itemPosition.y == point.Y && item.itemPosition.z == point.Z)
                        {
                            // Example: value 3 becomes 4, wraps to 0, and the object still turns
                            // 90 degrees, completing a full turn.
                            item.itemValue++;
                            if (item.itemValue > 3)
                            {
                                item.itemValue = 0;
                            }
                            // A point with a design item but no scene object gives null here, and
                            // the Rotate call then throws.
                            ItemObject itemObject = _itemObjects.Where(x => x.ContainsPoint(point)).FirstOrDefault();
                            itemObject.itemObj.transform.Rotate(Vector3.back, 90f);
                            break;
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Enables or disables every zombie: each Zombie design item is mapped to its scene object
        /// by point, and items with a Zombie component get the new state. Items without a scene
        /// object or without the component are skipped.
        /// </summary>
        public void SetZombiesActive(bool activeState)
        {
            DesignInfo d = ShapeManager.Instance.GetDesign();
            if (d != null && d.gameData != null)
            {
                foreach(DataModel.Item item in d.gameData.items)
                {
                    if (item.itemType == DataModel.ItemType.Zombie)
                    {
                        ItemObject itemObject = GetItemObjectAtPoint(ToPicaVoxelPoint(item.itemPosition));
                        if (itemObject != null)
                        {
                            Zombie zombie;
                            if (itemObject.itemObj.TryGetComponent<Zombie>(out zombie))
                            {
                                zombie.SetActiveState(activeState);

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same walk as SetZombiesActive, calling Reset on each zombie component; ResetPlay uses it
        /// to restore zombies between runs.
        /// </summary>
        public void ResetZombies()
        {
            DesignInfo d = ShapeManager.Instance.GetDesign();
            if (d != null && d.gameData != null)
            {
                foreach(DataModel.Item item in d.gameData.items)
                {
                    if(item.itemType == DataModel.ItemType.Zombie)
                    {
                        ItemObject itemObject = GetItemObjectAtPoint(ToPicaVoxelPoint(item.itemPosition));
                        if (itemObject != null)
                        {
                            Zombie zombie;
                            if (itemObject.itemObj.TryGetComponent(out zombie))
                            {
                                zombie.Reset();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same walk again, calling Stop on each zombie component.
        /// </summary>
        public void StopZombies()
        {
            DesignInfo d = ShapeManager.Instance.GetDesign();
            if (d != null && d.gameData != null)
            {
                foreach (DataModel.Item item in d.gameData.items)
                {
                    if (item.itemType == DataModel.ItemType.Zombie)
                    {
                        ItemObject itemObject = GetItemObjectAtPoint(ToPicaVoxelPoint(item.itemPosition));
                        if (itemObject != null)
                        {
                            Zombie zombie;
                            if (itemObject.itemObj.TryGetComponent(out zombie))
                            {
                                zombie.Stop();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every design item in batch mode, so the terrain is not told about each one, then
        /// destroys and forgets every item object.
        /// </summary>
        void RemoveAllItems(DesignInfo design, bool cleared = false)
        {
            // Backwards because RemoveItem deletes from this list.
            for (int i = design.gameData.items.Count - 1; i >= 0; i--)
            {
                RemoveItem(design, design.gameData.items[i], cleared, true);
            }
            foreach (ItemObject it in _itemObjects)
            {
                DestroyImmediate(it.itemObj);
            }
            _itemObjects.Clear();
        }

        /// <summary>
        /// The public entry point always ignores item data and works in batch mode, so the voxel
        /// under the item is not rewritten and the terrain is not notified.
        /// </summary>
        public override void RemoveItem(DesignInfo design, DataModel.Item item)
        {
            RemoveItem(design, item, true, true);
        }

        /// <summary>
        /// Destroys both markers and every item object with Destroy, which takes effect at the end
        /// of the frame, then clears the list.
        /// </summary>
        public override void ClearItemObjects()
        {
            if (_startMarker != null)
            {
                Destroy(_startMarker);
            }
            if (_endMarker != null)
            {
                Destroy(_endMarker);
            }
            foreach (ItemObject it in _itemObjects)
            {
                Destroy(it.itemObj);
            }
            _itemObjects.Clear();
        }

        /// <summary>
        /// Removes one design item: destroys its marker for Start or End, notifies the terrain
        /// unless batch is set, writes the item's saved data byte back into its voxel unless
        /// ignoreData is set, and removes it from the design. Other item scene objects are left for
        /// the caller or the next rebuild.
        /// </summary>
        void RemoveItem(DesignInfo design, DataModel.Item item, bool ignoreData = false, bool batch = false)
        {
            if (item.itemType == DataModel.ItemType.Start)
            {
                DestroyImmediate(_startMarker);
            }
            else if (item.itemType == DataModel.ItemType.End)
            {
                DestroyImmediate(_endMarker);
            }
            if (!batch)
            {
                Singleton<World>.Instance.modifyTerrain.OnItemChange(item, false);
            }

            // Writing itemData back restores the voxel's value as it was stored on the item, which
            // for markers replaces the marker colour.
            if (!ignoreData)
            {
                Singleton<World>.Instance.modifyTerrain.voxelObject.SetVoxelAtArrayPosition(ToPicaVoxelPoint(item.itemPosition), new PicaVoxel.Voxel() { data = item.itemData }, true);
            }
            design.RemoveItem(item);
        }

        /// <summary>
        /// Removes the design item at the point together with its scene object and returns the
        /// item's stored data byte, or null when no item is there. Only the last matching item in
        /// the list is removed, since the search runs backwards and stops at the first hit.
        /// </summary>
        public override byte? RemoveItemAtPoint(PicaVoxel.PicaVoxelPoint point, bool ignoreData)
        {
            DesignInfo design = ShapeManager.Instance.GetDesign();
            for (int i = design.gameData.items.Count - 1; i >= 0; i--)
            {
                DataModel.Item item = design.gameData.items[i];
                if (point == ToPicaVoxelPoint(item.itemPosition))
                {
                    // The scene object is removed first, so the design item is still present for
                    // the lookup.
                    RemoveItemObjectAtPosition(point);
                    // Read before RemoveItem, because the item is removed from the design there.
                    byte resultData = item.itemData;
                    RemoveItem(design, item, ignoreData, false);

                    // Redraws chunks so the restored voxel becomes visible at once.
                    Singleton<World>.Instance.modifyTerrain.voxelObject.UpdateAllChunks();
                    return resultData;
                }
            }
            return null;

        }

        /// <summary>
        /// Linear search of the current design's items, returning the first one stored at the point
        /// or null. Only the item's own voxel matches, not the extra z - 1 voxel its scene object
        /// claims.
        /// </summary>
        public override DataModel.Item GetItemAtPoint(PicaVoxel.PicaVoxelPoint point)
        {
            DesignInfo design = ShapeManager.Instance.GetDesign();
            foreach (DataModel.Item item in design.gameData.items)
            {
                if (point == ToPicaVoxelPoint(item.itemPosition))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first scene item whose voxel points include the point, so the second voxel
        /// of a two-voxel item also matches; null when none does.
        /// </summary>
        public override ItemObject GetItemObjectAtPoint(PicaVoxel.PicaVoxelPoint point)
        {
            foreach(ItemObject itemObject in _itemObjects)
            {
                if (itemObject.ContainsPoint(point))
                {
                    return itemObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Same match as GetItemAtPoint, returning only whether an item was found.
        /// </summary>
        public override bool ItemExistsAtPoint(PicaVoxel.PicaVoxelPoint point)
        {
            DesignInfo design = ShapeManager.Instance.GetDesign();
            foreach (DataModel.Item item in design.gameData.items)
            {
                if (point == ToPicaVoxelPoint(item.itemPosition))
                {
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// Destroys and removes the last scene item in the list that covers the point; at most one
        /// is removed.
        /// </summary>
        void RemoveItemObjectAtPosition(PicaVoxel.PicaVoxelPoint point)
        {
            for (int i = _itemObjects.Count - 1; i >= 0; i--)
            {
                if (_itemObjects[i].ContainsPoint(point))
                {
                    DestroyImmediate(_itemObjects[i].itemObj);
                    _itemObjects.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Restarts a run: zeroes the score, puts the avatar on the start item facing along the
        /// start-to-end direction, reapplies cached camera poses, clears jumps, resets zombies,
        /// reactivates every item and restarts the timer.
        /// </summary>
        public override void ResetPlay(bool restartTimer)
        {
            GameScore = 0;

            DesignInfo design = ShapeManager.Instance.GetDesign();
            PicaVoxel.Frame f = Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame();
            // Fallback position used only when the design has no start item.
            avatar.transform.position = new Vector3(0, 0, -10);
            mazeAvatar.ResetAnim();

            // If several start items exist, the last one in the list sets the position.
            foreach (DataModel.Item item in design.gameData.items)
            {
                if (item.itemType == DataModel.ItemType.Start)
                {
                    // Array coordinates are turned into world space by centring on the frame.
                    // Example: x 3 in a frame 16 wide gives 3 - 8 + 0.5 = -4.5; z is shifted by
                    // the whole depth.
                    avatar.transform.position = new Vector3(item.itemPosition.x - f.XSize / 2.0f + 0.5f, item.itemPosition.y - f.YSize / 2.0f + 0.5f, item.itemPosition.z - f.ZSize);
                }
            }
            avatar.SetActive(true);

            Vector3 dir = Vector3.zero;
            // With only a start marker, the direction points from the start toward the world
            // origin; with no start marker it stays zero.
            if (_endMarker != null && _startMarker != null)
            {
                // The direction from start to end is used only when both markers exist.
                dir = _endMarker.transform.position - _startMarker.transform.position;
            }
            else if(_startMarker != null)
            {
                dir = Vector3.zero - _startMarker.transform.position;
            }

            // Converts the direction into a heading with 90 at +X. Example: (1, 0) gives 90, (0,
            // 1) gives 0 and (-1, 0) gives -90; a zero direction gives Atan2(0, 0) = 0, so 90.
            mazeAvatar.Spawn(90 - 180.0f / Mathf.PI * Mathf.Atan2(dir.y, dir.x)); // Vector2.right would be 90 instead

            // The camera is only moved when StartPlaying found camera items; otherwise it stays
            // where it is.
            if (_cacheCamPos.HasValue)
            {
                ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = _cacheCamPos.Value;
            }
            if (_cacheCamTargetPos.HasValue)
            {
                ReferenceManagerSplash.Instance.editorShapesCamera.transform.LookAt(_cacheCamTargetPos.Value, new Vector3(0, 0, -1));
            }


            // Jumps are set to 0 before UpdateJumps, so the jump button is hidden at the start of
            // each run.
            avatar.GetComponent<MazeAvatar>().jumps = 0;
            UpdateJumps();
            ResetZombies();
            mazeAvatar.CancelZoomOnFace();
            foreach (ItemObject it in _itemObjects)
            {
                it.itemObj.SetActive(true);
            }  
            
            // Counting starts at once; there is no intro pan on a restart.
            _timer = 0;
            _counting = true;
        }

        /// <summary>
        /// Adds an item of the given type at the array point, unless an item already sits there. A
        /// click on an existing zombie without dragging rotates it instead. Start, End, camera,
        /// quiz and timer items are limited to one per design by removing the existing one first.
        /// The design is then saved and the scene rebuilt.
        /// </summary>
        public override void PlaceItem(PicaVoxel.Voxel voxel, Vector3 worldPosition, PicaVoxel.PicaVoxelPoint arrayPoint, DataModel.ItemType itemType, bool dragging)
        {
            DesignInfo design = ShapeManager.Instance.GetDesign();
            DataModel.Item newItem = null;
            // Looked up before the loop so the single-instance types below can remove the previous
            // item of their type.
            DataModel.Item existingItem = design.GetItemOfType(itemType);
            // check pos exists already
            foreach (DataModel.Item item in design.gameData.items)
            {
                // Only the item's own voxel is compared, so placing on the second voxel of a
                // two-voxel item is allowed.
                if (item.itemPosition.x == arrayPoint.X && item.itemPosition.y == arrayPoint.Y && item.itemPosition.z == arrayPoint.Z)
                {
                    // Dragging over a zombie leaves it as it is, so only a single click rotates
                    // it.
                    if (item.itemType == DataModel.ItemType.Zombie && !dragging)
                    {
                        item.itemValue++;
                        if (item.itemValue > 3)
                        {
                            item.itemValue = 0;
                        }
                        ItemObject itemObject = _itemObjects.Where(x => x.ContainsPoint(arrayPoint)).FirstOrDefault();
                        itemObject.itemObj.transform.Rotate(Vector3.back, 90f);
                    }
                    // Returns before saving, so clicking an occupied point never changes the saved
                    // design except for the zombie's rotation value.
                    return; // no changes here
                }
            }
            // Every branch records the voxel's data byte on the item so RemoveItem can restore it
            // later.
            switch (itemType)
            {
                case DataModel.ItemType.Start:
                case DataModel.ItemType.End:
                case DataModel.ItemType.GameKitCameraPosition:
                case DataModel.ItemType.GameKitCameraTargetPosition:
                case DataModel.ItemType.GameKitQuiz:
                case DataModel.ItemType.GameKitTimer:
                    // Removing the old item in non-batch mode restores its voxel and notifies the
                    // terrain before the new one is added.
                    if (existingItem != null)
                    {
                        RemoveItem(design, existingItem, false, false);
                    }
                    newItem = new DataModel.Item();
                    newItem.itemType = itemType;
                    newItem.itemPosition = ToSerializableVector(arrayPoint);
                    newItem.itemData = voxel.data;
                    design.gameData.items.Add(newItem);
                    Singleton<World>.Instance.modifyTerrain.OnItemChange(newItem, true);
                    break;
                case DataModel.ItemType.GameKitDesignDisplay:
                    newItem = new DataModel.Item();
                    newItem.itemType = itemType;
                    newItem.itemPosition = ToSerializableVector(arrayPoint);
                    // A voxel whose data is 0 takes the currently selected colour instead.
                    // Example: placing on a voxel with data 0 while colour 5 is selected stores 5.
                    newItem.itemData = voxel._data != 0 ? voxel._data : (byte)VoxelPersistance.SelectedColor;
                    design.gameData.items.Add(newItem);
                    Singleton<World>.Instance.modifyTerrain.OnItemChange(newItem, true);
                    break;
                default:
                    newItem = new DataModel.Item();
                    newItem.itemType = itemType;
                    newItem.itemPosition = ToSerializableVector(arrayPoint);
                    // Same colour fallback for every remaining type.
                    newItem.itemData = voxel._data != 0 ? voxel._data : (byte)VoxelPersistance.SelectedColor;
                    design.gameData.items.Add(newItem);
                    Singleton<World>.Instance.modifyTerrain.OnItemChange(newItem, true);
                    break;

            }
            // Saving metadata before the rebuild stores the new item even if building it fails.
            design.SaveMetadata(true);
            // The full rebuild creates the new item's scene object along with all the others.
            UpdateMazeData(design.gameData.items, Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame());
        }

        public void SetWinnable(bool newState)
        {
        }


        /// <summary>
        /// Replaces any other hint with the one that asks the user to test the level.
        /// </summary>
        public void DemandTest()
        {
            ClearHints();
            needTestHint.SetActive(true);
        }
        #region Helpers

        #region Conversions

        /// <summary>
        /// Casts each component to int, truncating toward zero: 2.9 becomes 2 and -0.5 becomes 0.
        /// Stored positions are expected to be whole numbers already.
        /// </summary>
        public static PicaVoxel.PicaVoxelPoint ToPicaVoxelPoint(DataModel.SerializableVector3 serializedVector)
        {
            return new PicaVoxel.PicaVoxelPoint((int)serializedVector.x, (int)serializedVector.y, (int)serializedVector.z);
        }

        /// <summary>
        /// Whole voxel coordinates convert to floats without loss, so ToPicaVoxelPoint gives back
        /// the same point.
        /// </summary>
        public static DataModel.SerializableVector3 ToSerializableVector(PicaVoxel.PicaVoxelPoint point)
        {
            return new DataModel.SerializableVector3(point.X, point.Y, point.Z);
        }

        public static DataModel.SerializableVector3 ToSerializableVector(Vector3 v)
        {
            return new DataModel.SerializableVector3(v.x, v.y, v.z);
        }

        /// <summary>
        /// Used to turn stored atom vectors, such as a Move By offset, back into Unity vectors.
        /// </summary>
        public static Vector3 FromSerializableVector(DataModel.SerializableVector3 v)
        {
            return new Vector3(v.x, v.y, v.z);
        }

        #endregion

        #endregion
        
        /// <summary>
        /// The one quiz UI instance, created on demand by GetCurrentQuizUI and destroyed by
        /// EndPlaying.
        /// </summary>
        QuizDisplay _quizUI;

        /// <summary>
        /// Returns the quiz UI, creating it under the bottom UI anchor when it is missing and
        /// creation is allowed; otherwise it returns the current one, which may be null. The prefab
        /// is loaded from Resources once and cached.
        /// </summary>
        public QuizDisplay GetCurrentQuizUI(bool shouldCreateIfNotExist)
        {
            // The Unity bool test also catches a UI that was destroyed but is still referenced.
            if (!_quizUI && shouldCreateIfNotExist)
            {
                if(!_quizUIPrefab)
                    _quizUIPrefab = Resources.Load("Prefabs/QuizUI") as GameObject;
                // The prefab must exist at Prefabs/QuizUI in a Resources folder, and its root must
                // carry a QuizDisplay.
                GameObject go = UnityEngine.Object.Instantiate(_quizUIPrefab, ReferenceManagerStart.Instance.mainUiBottomAnchor.transform);
                _quizUI = go.GetComponent<QuizDisplay>();
                _quizUI.InitUI();
            }
            return _quizUI;
        }

        public RuntimeAnimatorController quizAnimatorController;
        GameObject _quizUIPrefab;

        PlaySoundResult _quizIntroDrum;
        public PlaySoundResult quizIntroLoop;

        /// <summary>
        /// Enters play. It resets state, turns gravity off, builds colliders, caches the camera
        /// poses from items, places and rotates the avatar on the start item, and fires OnLoad on
        /// every active script before starting the fade-in coroutine. It returns false, showing the
        /// start hint, when there is no start item and the design has no parent design.
        /// </summary>
        public override bool StartPlaying()
        {
            checkpointUsed = false;
            avatar.GetComponent<MazeAvatar>().isLoading = false;
            avatar.SetActive(false);
            ClearHints();
            GameScore = 0;

            // Gravity is turned off during play; EndPlaying sets it back to -9.8 on Y.
            Physics.gravity = new Vector3(0f, 0f, 0f);

            bool hasStart = false;
            DesignInfo design = ShapeManager.Instance.GetDesign();
            
            PicaVoxel.Frame f = Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame();
            // Mesh colliders are generated before the avatar spawns, so it has ground to stand on.
            f.GenerateMeshColliders();

            GameMaker.Instance.ActiveGame.cameraLocked = true;

            // Cleared so camera poses from a previous design do not carry over when this one lacks
            // camera items.
            _cacheCamPos = null;
            _cacheCamTargetPos = null;

            // Every item is checked. If several start or camera items exist, the last one of each
            // kind wins.
            foreach (DataModel.Item item in design.gameData.items)
            {
                if (item.itemType == DataModel.ItemType.Start)
                {
                    hasStart = true;
                    // Same frame-centring formula as ResetPlay.
                    avatar.transform.position = new Vector3(item.itemPosition.x - f.XSize / 2.0f + 0.5f, item.itemPosition.y - f.YSize / 2.0f + 0.5f, item.itemPosition.z - f.ZSize);
                    avatar.transform.rotation = _avatarInitialRotation;
                    // The avatar rotation is reset first, so the start item's quarter turns do not
                    // add up across plays.
                    avatar.transform.Rotate(Vector3.back, item.itemValue * 90f);
                }
                else if (item.itemType == DataModel.ItemType.GameKitCameraPosition)
                {
                    PicaVoxel.PicaVoxelPoint point = ToPicaVoxelPoint(item.itemPosition);
                    Vector3 voxelWorldPosition = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelWorldPosition(point.X, point.Y, point.Z);
                    // recenter
                    if (item.itemAtoms != null)
                    {
                        for (var i = 0; i < item.itemAtoms.Count; i++)
                        {
                            var atom = item.itemAtoms[i];
                            if (atom.type == DataModel.DataModelGameKitDataType.Command &&
                                atom.str == "Move By")
                            {
                                // Adds the vector of the atom after each Move By command to the
                                // camera position. Example: voxel at (2, 3, -1) plus Move By (0,
                                // 0, -5) gives (2, 3, -6). A Move By atom that is last in the list
                                // makes the i + 1 index throw.
                                voxelWorldPosition += FromSerializableVector(item.itemAtoms[i + 1].v0);
                            }
                        }
                    }
                    // The voxel position, plus any offsets, becomes the play camera position that
                    // ResetPlay and GetCameraPosition reuse.
                    _cacheCamPos = voxelWorldPosition;

                }
                else if (item.itemType == DataModel.ItemType.GameKitCameraTargetPosition)
                {
                    PicaVoxel.PicaVoxelPoint point = ToPicaVoxelPoint(item.itemPosition);
                    Vector3 voxelWorldPosition = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelWorldPosition(point.X, point.Y, point.Z);
                    // The target uses the bare voxel position, with no Move By offsets.
                    _cacheCamTargetPos = voxelWorldPosition;
                }
            }

            // The caches are only built here when they do not exist yet; DesignLoaded rebuilds
            // them on every load.
            if (_lavaPoints == null)
            {
                CacheLavaLocations();
            }

            if (_icePoints == null)
            {
                CacheIceLocations();
            }

            // Designs made by a checkpoint have a parentUID and may be played without a start
            // item.
            if (!hasStart && string.IsNullOrEmpty(design.parentUID))
            {
                needStartHint.SetActive(true);
                return false;
            }
            else
            {
                ReferenceManagerEditor.Instance.simplePlatformObject.SetActive(false);
                ClearHints();
                ghostCubes.SetActive(false);
                avatar.SetActive(true);

                // The avatar spawns with a heading of 90, the same value ResetPlay computes for a
                // direction along +X.
                mazeAvatar.Spawn(90f);

                if (_cacheCamPos.HasValue)
                {
                    ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = _cacheCamPos.Value;
                }
                if (_cacheCamTargetPos.HasValue)
                {
                    ReferenceManagerSplash.Instance.editorShapesCamera.transform.LookAt(_cacheCamTargetPos.Value, new Vector3(0, 0, -1));
                }
                ReferenceManagerSplash.Instance.cameraCubeController.SetActive(false);

                // Published games do not start the timer here; PanComplete starts it.
                if (DesignManager.Instance.designLoadReason != DesignManager.DesignLoadReason.playGame)
                {
                    _timer = 0;
                    _counting = true;
                }
            }
            GameMaker.Instance.tapToPlaceItemPanel.SetActive(false);
            ReferenceManagerEditor.Instance.simplePlatformObject.SetActive(false);

            // OnLoad runs once the avatar and camera are in place but before displays finish
            // loading; OnReady comes later from FadeInWhenReady.
            Script[] eventScripts = UnityEngine.Object.FindObjectsOfType<Script>();
            if (eventScripts != null)
            {
                foreach (Script es in eventScripts)
                {
                    es.TriggerEvent(Script.OnLoad);
                }
            }

            // Returns true right away; the fade-in and OnReady happen later, over several frames.
            StartCoroutine(FadeInWhenReady());
            return true;
        }
        /// <summary>
        /// Keeps the loading indicator up until play can begin: it waits 1 s, polls each frame
        /// until every active non-null design display is Ready or Failed, then waits for a stable
        /// frame rate. After that it starts quiz audio and the host wave for quiz challenges, fires
        /// OnReady on every active script, hides the indicator and fades in.
        /// </summary>
        IEnumerator FadeInWhenReady()
        {
            ShapeManager.Instance.ShowNonEditingLoadingIndicator(false);
            
            // The fixed second lets displays created during StartPlaying begin loading before they
            // are polled.
            yield return new WaitForSeconds(1);

            bool isReady = false;
            // A display that never reaches Ready or Failed keeps this loop, and the loading
            // indicator, going indefinitely; inactive displays do not count.
            while(!isReady)
            {
                bool allDisplaysReady = true;
                for (int i = displayedDesigns.Count - 1; i >= 0; i--)
                {
                    // Failed counts as finished, so one broken design display does not block play.
                    if (displayedDesigns[i] != null && displayedDesigns[i].state != DesignDisplay.State.Ready
                        && displayedDesigns[i].state != DesignDisplay.State.Failed
                        && displayedDesigns[i].gameObject.activeInHierarchy)
                    {
                        allDisplaysReady = false;
                    }
                }
                if(allDisplaysReady)
                {
                    isReady = true;
                } else
                {
                    // Waits one frame before checking again.
                    yield return null;
                }
            }
            // The argument 2 is passed to WaitForStableFrameRate, and the coroutine continues only
            // when that wait completes.
            yield return StartCoroutine(PerfManager.Instance.WaitForStableFrameRate(2));

            // Quiz and talk-show challenges get the crowd cheer, the intro drum, a welcome line,
            // the crowd playlist and the host wave.
            if (ChallengeManager.Instance.activeChallenge != null &&
                (ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.quiz ||
                ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.talkShow))
            {
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("CrowdCheerBig");

                _quizIntroDrum = DarkTonic.MasterAudio.MasterAudio.PlaySound("QuizIntro", 1, null, 0, "QuizIntroDrum");
                if(_quizIntroDrum != null && _quizIntroDrum.ActingVariation != null)
                {
                    // When the drum finishes, PlayQuizIntroLoop starts the looping intro, so the
                    // loop follows the drum.
                    _quizIntroDrum.ActingVariation.SoundFinished += () => PlayQuizIntroLoop();
                }
                Debug.Log("QUIZ: Template DesignId " + ChallengeManager.Instance.activeChallenge.templateDesignUID);
                CharacterVoice.SayWelcome(ChallengeManager.Instance.QuizHostName, 0.6f);
                DarkTonic.MasterAudio.MasterAudio.StartPlaylist("Crowd");
                // Invoke calls HostWave by name after 0.6 s, so renaming HostWave breaks the wave.
                Invoke("HostWave", 0.6f);
            }

            // OnReady fires only after displays are ready and the frame rate is stable.
            Script[] eventScripts = UnityEngine.Object.FindObjectsOfType<Script>();
            if (eventScripts != null)
            {
                foreach (Script es in eventScripts)
                {
                    es.TriggerEvent(Script.OnReady);
                }
            }
            // The indicator is hidden before the camera fades back in.
            ShapeManager.Instance.HideNonEditingLoadingIndicator();
            CameraFader.Instance.FadeBackIn();
        }

        /// <summary>
        /// Starts the looping quiz intro after the drum ends, but only while the editor is still
        /// enabled, so the loop does not start if the player has already left.
        /// </summary>
        void PlayQuizIntroLoop()
        {
            if (ShapeManager.Instance.isEditorEnabled)
            {
                quizIntroLoop = DarkTonic.MasterAudio.MasterAudio.PlaySound("QuizIntro", 1, null, 0, "QuizIntroLoop");
            }
        }

        /// <summary>
        /// Plays the waving animation on the first avatar item over 0.2 s. It needs an avatar item
        /// whose Animator has a "waving" state, which is why UpdateMazeData gives quiz avatars the
        /// quiz controller.
        /// </summary>
        void HostWave()
        {
            GetFirstAvatar().GetComponent<Animator>().CrossFadeInFixedTime("waving", 0.2f);
        }
    }
}
