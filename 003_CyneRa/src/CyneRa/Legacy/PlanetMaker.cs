/*
 * Runs the planet-type maker game: it keeps the scene objects it spawns for a design's items in
 * `placedItems`, and mirrors placements, removals and rotations into the design's `gameData.items`
 * and the voxel terrain. Planet generation data is stored in `design.otherData` as "MEv1" plus
 * base64 gzip, and decoded again in DesignLoaded. Nested designs (checkpoints, design displays,
 * new designs) use `previousDesigns` as a stack, with `currentDesign` and `rootDesign` tracking
 * where the player is. Editor and play transitions fire Script events in a fixed order:
 * StartEditor raises OnEditorLoad, FadeInWhenReady raises OnReady and then calls SpawnPlayer, and
 * SpawnPlayer leads either to PanComplete or to StartPlaying. Camera path commands are edited in
 * place on an item's Script and then re-serialised into the item's atoms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ArabicSupport;
using DataModel;
using CyneRa.Legacy.MiniGameKit;
using CyneRa.Legacy.OldPlanet;
using PicaVoxel;
using SmartLocalization;
using TMPro;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class PlanetMaker : MakerGame, IMessageReplyHandler
{
	/// <summary>
	/// Pairs a serialised item record with the scene object spawned for it. The character and
	/// movement references stay null when the two-argument constructor is used.
	/// </summary>
	[Serializable]
	public struct PlacedItem
	{
		public DataModel.Item itemData;

		public GameObject itemObject;

		public MECharacter meCharacter;

		public PlanetMovement planetMovement;

		/// <summary>
		/// A struct constructor must assign every field, so the character-specific references are
		/// set to null explicitly here.
		/// </summary>
		public PlacedItem(DataModel.Item itemData, GameObject itemObject)
		{
			this.itemData = itemData;
			this.itemObject = itemObject;
			meCharacter = null;
			planetMovement = null;
		}

		/// <summary>
		/// Chains to the two-argument constructor first, then replaces its two nulls with the given
		/// components.
		/// </summary>
		public PlacedItem(DataModel.Item itemData, GameObject itemObject, MECharacter meCharacter, PlanetMovement planetMovement)
			: this(itemData, itemObject)
		{
			this.meCharacter = meCharacter;
			this.planetMovement = planetMovement;
		}
	}

	/// <summary>
	/// Filled by both AddItem overloads and emptied by ClearItemObjects, which destroys each
	/// object. GetNextItemId derives new ids from the records held here.
	/// </summary>
	[SerializeField]
	public List<PlacedItem> placedItems = new List<PlacedItem>();

	/// <summary>
	/// The two Header attributes only group the following fields in the inspector.
	/// </summary>
	[SerializeField]
	[Header("Planet Specific Objects")]
	[Header("UI")]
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

	public UnityEngine.Color[] gridColours = new Color[2];

	public GameObject gridItemPrefab;

	public Material platformMaterial;

	public GameObject[] itemPrefabs;

	public Transform itemButtonParent;

	/// <summary>
	/// Iterated by SelectedItem, so it must hold the palette item buttons before that method runs.
	/// </summary>
	private List<UIButtonSelectable> _itemButtons;

	/// <summary>
	/// Scene item wrappers, looked up by point (ContainsPoint), by item type or by object. This
	/// list is separate from `placedItems`, and each removal path destroys the wrapped object.
	/// </summary>
	private List<ItemObject> _itemObjects = new List<ItemObject>();

	public GameObject itemSelectedShields;

	public GameObject boxAddShield;

	public GameObject jumpButton;

	public UITexture jumpIconTexture;

	public GameObject jumpCountCircle;

	public UILabel jumpCountLabel;

	public GameObject jumpCountInfinite;

	public GameObject jumpSpacePrompt;

	/// <summary>
	/// Cleared by SpawnPlayer whenever the player spawns into the root design.
	/// </summary>
	public bool usedJumpThisMaze;

	/// <summary>
	/// Created on the first CompleteAddItem call only, so the user challenge is registered at most
	/// once per instance.
	/// </summary>
	private Challenge _challenge;

	public Transform tutorialCameraPanStart;

	public Transform bridgeViewTransform;

	public float panTime = 1.5f;

	public GameObject titlePanel;

	public UILabel titleNameLabel;

	public UILabel titleAuthorLabel;

	public TweenAlpha titleTween;

	public TweenAlpha authorTween;

	public GameObject[] tutorialPanels;

	public GameObject ghostCubes;

	public GameObject endGameTutorialUiPanel;

	public GameObject tutorialPanelOverlays;

	public float gameCamMinDistance = 2f;

	public float gameCamMaxDistanceEditing = 8f;

	public Color startPositionColour;

	public Color endPositionColour;

	public GameObject startMarkerPrefab;

	public GameObject endMarkerPrefab;

	public GameObject endGameUiPanel;

	public UILabel endGameTimerLabel;

	public UILabel endGamePreviousLabel;

	public GameObject keepMakingButton;

	public GameObject cameraPos;

	private GameObject _startMarker;

	private GameObject _endMarker;

	private UIButtonSelectable _previousModeButton;

	public GameObject TouchControls;

	public GameObject TouchJoystick;

	public GameObject TouchJoystickShield;

	public GameObject needStartHint;

	public GameObject needEndHint;

	public GameObject needTestHint;

	public GameObject needTestShield;

	public GameObject testShield;

	public GameObject keyboardHint;

	/// <summary>
	/// Supplies the title and author name that StartCameraPan shows outside the tutorial.
	/// </summary>
	public Challenge _gameChallenge;

	/// <summary>
	/// Each label's GameObject is destroyed in ClearItemDisplays before the list is cleared.
	/// </summary>
	public List<SayLabelUI> sayLabels = new List<SayLabelUI>();

	private Quaternion _avatarInitialRotation;

	/// <summary>
	/// Set true, with `_timer` zeroed, by PanComplete and ResetPlay.
	/// </summary>
	private bool _counting;

	private float _timer;

	private int challengeIdEditingRoom = 447026;

	private int challengeIdCatwalk = 447027;

	private int challengeIdPodium = 447028;

	private bool movedHero;

	/// <summary>
	/// Reset to -1 at the end of every CreateItems call.
	/// </summary>
	public int completedChallengeID = -1;

	public int gamePhase;

	/// <summary>
	/// Set by CheckpointLoadDesign and not cleared in this class. While it is true, DesignLoaded no
	/// longer overwrites `rootDesign` or `currentDesign`, and SpawnPlayer takes its nested-design
	/// path.
	/// </summary>
	private bool checkpointUsed;

	/// <summary>
	/// The first design loaded while the stack is empty and no checkpoint has been used.
	/// </summary>
	public DesignInfo rootDesign;

	/// <summary>
	/// The design currently being edited or played. It is updated by checkpoint loads, by new
	/// designs and by leaving a nested design.
	/// </summary>
	public DesignInfo currentDesign;

	public bool startingChallenge;

	/// <summary>
	/// Subtracted from the avatar position to place the camera before the pan. With the avatar at
	/// the origin, the camera starts at (9.9, -6.1, 10.2).
	/// </summary>
	public Vector3 _panOffset = new Vector3(-9.9f, 6.1f, -10.2f);

	/// <summary>
	/// Link points whose OnItemComplete "Say" command has already fired. ItemIsComplete skips any
	/// link found here.
	/// </summary>
	public List<PicaVoxelPoint> triggeredItems = new List<PicaVoxelPoint>();

	/// <summary>
	/// A stack of the designs left behind when entering a nested design; the last element is the
	/// top.
	/// </summary>
	public List<DesignInfo> previousDesigns = new List<DesignInfo>();

	/// <summary>
	/// The top of the stack, or `rootDesign` when the stack is empty.
	/// </summary>
	public DesignInfo PreviousDesign
	{
		get
		{
			if (previousDesigns.Count > 0)
			{
				return previousDesigns[previousDesigns.Count - 1];
			}
			return rootDesign;
		}
	}

	public GameObject prefabPlayer;

	public CommandDictionary commandDictionary;

	/// <summary>
	/// Set by StartSelectingLinkedItemForParameter. While it is non-null, LinkingCommand reports
	/// true.
	/// </summary>
	private Command _linkingCommand;

	/// <summary>
	/// Optional values: ResetPlay moves or aims the camera only when a value is present.
	/// </summary>
	private Vector3? _cacheCamTargetPos;

	private Vector3? _cacheCamPos;

	public int GameScore { get; set; }

	public bool LinkingCommand => _linkingCommand != null;

	/// <summary>
	/// Built by CacheLavaLocations. GetDistanceToClosestLavaBlock reads its Count, so the cache
	/// must be built before that call.
	/// </summary>
	private List<Vector3> _lavaPoints;

	/// <summary>
	/// Built by CacheIceLocations, and read the same way by GetDistanceToClosestIceBlock.
	/// </summary>
	private List<Vector3> _icePoints;

	/// <summary>
	/// Eighteen animation names, indexed from 0 to 17.
	/// </summary>
	public static string[] characterAnimations = new string[18]
	{
		"Chicken Dancing", "Spinning", "Clapping", "Nervous", "Waving", "Swimming", "BBoy Dancing", "Hanging", "Singing", "Capoeira",
		"Floating", "Shuffling", "Pointing", "Jumping", "Sitting", "Jumping Jacks", "Hopping", "Pushing"
	};

	public PlanetMaker()
	{
	}

	private void Update()
	{
	}

	public override void EnterGame()
	{
	}

	/// <summary>
	/// FirstOrDefault on a struct sequence yields a default PlacedItem whose `itemObject` is null,
	/// so an unknown id returns null. With duplicate ids, the first entry in list order wins.
	/// </summary>
	public GameObject GetItemObjectById(int id)
	{
		return placedItems.Where((PlacedItem x) => x.itemData.id == id).FirstOrDefault().itemObject;
	}

	/// <summary>
	/// Returns the largest id plus one. An empty list gives 1, and ids 3, 7 and 5 give 8. Ids of
	/// zero or below never raise the start value of 0.
	/// </summary>
	public int GetNextItemId()
	{
		int highestId = 0;
		foreach (PlacedItem placedItem in placedItems)
		{
			if (placedItem.itemData.id > highestId)
			{
				highestId = placedItem.itemData.id;
			}
		}
		return highestId + 1;
	}

	/// <summary>
	/// Always tracks the scene pair. Passing true also appends the item to the saved design; false
	/// leaves the design data unchanged.
	/// </summary>
	public void AddItem(DataModel.Item item, GameObject itemObject, bool addToGameData)
	{
		placedItems.Add(new PlacedItem(item, itemObject));
		if (addToGameData)
		{
			CompleteAddItem(item);
		}
	}

	/// <summary>
	/// Same as the other overload, but also stores the character and movement components in the
	/// entry.
	/// </summary>
	public void AddItem(DataModel.Item item, GameObject itemObject, MECharacter meCharacter, PlanetMovement planetMovement, bool addToGameData)
	{
		placedItems.Add(new PlacedItem(item, itemObject, meCharacter, planetMovement));
		if (addToGameData)
		{
			CompleteAddItem(item);
		}
	}

	/// <summary>
	/// Stamps the change time in ticks, appends the item and saves the metadata.
	/// </summary>
	private void CompleteAddItem(DataModel.Item item)
	{
		DesignInfo design = ShapeManager.Instance.GetDesign();
		design.lastChange = DateTime.Now.Ticks;
		design.gameData.items.Add(item);
		design.SaveMetadata();
		// Only the first call creates and registers the planet challenge, using the current
		// design's globalUID as its template.
		if (_challenge == null)
		{
			_challenge = new Challenge();
			_challenge.title = "Planet";
			_challenge.description = "";
			_challenge.challengeType = Challenge.ChallengeType.planet;
			_challenge.templateDesignUID = design.globalUID;
			SocialManager.Instance.AddUserChallenge(_challenge.title, _challenge.description, 12, _challenge.templateDesignUID, (int)_challenge.challengeType, HandleSocialEvents.Instance.gameObject);
		}
	}

	/// <summary>
	/// Disables each character's Animator through MECharacter.anim. The component is fetched from
	/// the object rather than from the stored struct field, so this works for items added by either
	/// overload.
	/// </summary>
	public void PauseAllCharacters()
	{
		foreach (PlacedItem placedItem in placedItems)
		{
			if (placedItem.itemData.itemType == ItemType.Character)
			{
				placedItem.itemObject.GetComponent<MECharacter>().anim.enabled = false;
			}
		}
	}

	/// <summary>
	/// Re-enables the animators that PauseAllCharacters turned off.
	/// </summary>
	public void UnpauseAllCharacters()
	{
		foreach (PlacedItem placedItem in placedItems)
		{
			if (placedItem.itemData.itemType == ItemType.Character)
			{
				placedItem.itemObject.GetComponent<MECharacter>().anim.enabled = true;
			}
		}
	}

	/// <summary>
	/// Relies on every Character item's object carrying a PlanetMovement component.
	/// </summary>
	public void ShowCharacterPaths()
	{
		foreach (PlacedItem placedItem in placedItems)
		{
			if (placedItem.itemData.itemType == ItemType.Character)
			{
				placedItem.itemObject.GetComponent<PlanetMovement>().ShowPath();
			}
		}
	}

	public void HideCharacterPaths()
	{
		foreach (PlacedItem placedItem in placedItems)
		{
			if (placedItem.itemData.itemType == ItemType.Character)
			{
				placedItem.itemObject.GetComponent<PlanetMovement>().HidePath();
			}
		}
	}

	/// <summary>
	/// Reads only item state 0, which must exist. It finds the first Command atom naming the
	/// say-on-press command and returns the first String atom after it. For atoms [Command Say,
	/// Float, String "Hi"] the result is "Hi". It returns empty when the atom list is null, the
	/// command is missing, or no String follows it.
	/// </summary>
	public string GetDialogueForItem(DataModel.Item itemData)
	{
		int gameItemState = 0;
		if (itemData.itemStates[gameItemState].itemAtoms == null)
		{
			return string.Empty;
		}
		DataModelGameKitAtom commandAtom = itemData.itemStates[gameItemState].itemAtoms.Where((DataModelGameKitAtom x) => x.type == DataModelGameKitDataType.Command && x.str == Script.CommandSayOnPress.name).FirstOrDefault();
		if (commandAtom == null)
		{
			return string.Empty;
		}
		// Starts just past the command atom, so the command's own name string is never returned.
		for (int i = itemData.itemStates[gameItemState].itemAtoms.IndexOf(commandAtom) + 1; i < itemData.itemStates[gameItemState].itemAtoms.Count; i++)
		{
			DataModelGameKitAtom valueAtom = itemData.itemStates[gameItemState].itemAtoms[i];
			if (valueAtom.type == DataModelGameKitDataType.String)
			{
				return valueAtom.str;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Works the same way as GetDialogueForItem, but looks for the play-animation command and
	/// returns its first String argument.
	/// </summary>
	public string GetAnimationForItem(DataModel.Item itemData)
	{
		int gameItemState = 0;
		if (itemData.itemStates[gameItemState].itemAtoms == null)
		{
			return string.Empty;
		}
		DataModelGameKitAtom commandAtom = itemData.itemStates[gameItemState].itemAtoms.Where((DataModelGameKitAtom x) => x.type == DataModelGameKitDataType.Command && x.str == Script.CommandPlayAnimation.name).FirstOrDefault();
		if (commandAtom == null)
		{
			return string.Empty;
		}
		for (int i = itemData.itemStates[gameItemState].itemAtoms.IndexOf(commandAtom) + 1; i < itemData.itemStates[gameItemState].itemAtoms.Count; i++)
		{
			DataModelGameKitAtom valueAtom = itemData.itemStates[gameItemState].itemAtoms[i];
			if (valueAtom.type == DataModelGameKitDataType.String)
			{
				return valueAtom.str;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Serialises the current generator state, gzips it, base64-encodes it and prefixes "MEv1".
	/// DesignLoaded strips these four characters before decoding.
	/// </summary>
	public void UpdatePlanetName(TMP_InputField planetNameInput)
	{
		DesignInfo design = ShapeManager.Instance.GetDesign();
		MEPlanet data = PlanetGenerator.Instance.CurrentToMEPlanet();
		byte[] inArray = GzipUtil.Compress(PlanetGenerator.Instance.PlanetToData(data));
		design.otherData = "MEv1" + Convert.ToBase64String(inArray);
		design.lastChange = DateTime.Now.Ticks;
		ShapeManager.Instance.AutoSaveDesign();
	}

	/// <summary>
	/// Both lists are walked from the end. Null display entries are skipped, but the lists are
	/// still cleared afterwards.
	/// </summary>
	public void ClearItemDisplays()
	{
		for (int i = sayLabels.Count - 1; i >= 0; i--)
		{
			UnityEngine.Object.Destroy(sayLabels[i].gameObject);
		}
		sayLabels.Clear();
		for (int i = displayedDesigns.Count - 1; i >= 0; i--)
		{
			if (displayedDesigns[i] != null)
			{
				// The display is reset before its GameObject is destroyed.
				displayedDesigns[i].CleanUpAndReset();
				UnityEngine.Object.Destroy(displayedDesigns[i].gameObject);
			}
		}
		displayedDesigns.Clear();
	}

	/// <summary>
	/// LinkingCommand stays true until `_linkingCommand` is cleared elsewhere.
	/// </summary>
	public void StartSelectingLinkedItemForParameter(Command c)
	{
		_linkingCommand = c;
		ShapeManager.Instance.ShowMessageAtTop("Select the item you wait for", "", true);
	}

	/// <summary>
	/// Reacts only to GetUserInfo replies that carry a "UserUID" key. A result of 0 shows a
	/// localized popup with the reply's "msg". Any other result previews the design named by
	/// "heroUID", unless that string is empty.
	/// </summary>
	public void HandleReplies(Dictionary<string, object> aData)
	{
		if ((string)aData["request_type"] == "GetUserInfo" && aData.ContainsKey("UserUID"))
		{
			if ((int)aData["result"] == 0)
			{
				LanguageManager instance = LanguageManager.Instance;
				PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("PopupTitle17"), (string)aData["msg"], instance.GetTextValue("ButtonOk"), null);
				return;
			}
			string heroUID = (string)aData["heroUID"];
			if (heroUID != string.Empty)
			{
				StartCoroutine(SocialManager.Instance.PreviewDesign(heroUID, DateTime.MaxValue, HandleSocialEvents.Instance.gameObject));
			}
		}
	}

	/// <summary>
	/// Returns the first Character in `_itemObjects` order, or null if there is none.
	/// </summary>
	public GameObject GetFirstAvatar()
	{
		for (int i = 0; i < _itemObjects.Count; i++)
		{
			if (_itemObjects[i].itemType == ItemType.Character)
			{
				return _itemObjects[i].itemObj;
			}
		}
		return null;
	}

	/// <summary>
	/// Finds the wrapper for the completed object, then scans every wrapper's Script, including its
	/// own, for OnItemComplete events. An event fires when its first command links to a point
	/// inside the completed item and that link is not already in `triggeredItems`.
	/// </summary>
	public void ItemIsComplete(GameObject item, bool retriggerOnLoad = false, string linkFilterID = "")
	{
		ItemObject itemObj = _itemObjects.Where((ItemObject x) => x.itemObj == item).FirstOrDefault();
		if (itemObj == null)
		{
			Debug.LogError("ItemIsComplete with item " + item.name + " couldn't find corresponding itemObject");
			return;
		}
		foreach (ItemObject otherItemObject in _itemObjects)
		{
			Script itemScript = otherItemObject.itemObj.GetComponent<Script>();
			if (!(itemScript != null) || !itemScript.RespondsToEvent(Script.OnItemComplete))
			{
				continue;
			}
			for (int i = 0; i < itemScript.eventTriggers.Count; i++)
			{
				MiniGameKit.Event @event = itemScript.eventTriggers[i];
				// Events of another type, events with no commands, and events whose first link
				// lies outside the completed item are skipped.
				if ((object)@event.e != Script.OnItemComplete || @event.commands.Count <= 0 || !itemObj.ContainsPoint(@event.commands[0].link))
				{
					continue;
				}
				// A linear scan, so each event costs time proportional to the number of links
				// already triggered.
				bool alreadyTriggered = false;
				foreach (PicaVoxelPoint triggeredItem in triggeredItems)
				{
					if (triggeredItem == @event.commands[0].link)
					{
						alreadyTriggered = true;
					}
				}
				if (!alreadyTriggered)
				{
					// An empty filter re-raises the whole event after 0.1 s. A filter runs only
					// the linked command that matches it, immediately.
					if (linkFilterID == "")
					{
						itemScript.TriggerEventAfterDelay(Script.OnItemComplete, 0.1f);
					}
					else
					{
                        itemScript.TriggerLinkedCommand(Script.OnItemComplete, linkFilterID);
                    }
					// Only "Say" commands are recorded, so other command types fire again on every
					// completion.
					if (@event.commands[0].commandType.name == "Say")
					{
						triggeredItems.Add(@event.commands[0].link);
					}
				}
				else
				{
					Debug.LogWarning("Skipping triggering item at at " + @event.commands[0].link?.ToString() + " with script " + itemScript);
				}
			}
		}
	}

	/// <summary>
	/// Only autosaves the current design.
	/// </summary>
	public void CheckpointLinkDesign(GameObject itemObj, UIInput input)
	{
		ShapeManager.Instance.AutoSaveDesign();
	}

	/// <summary>
	/// Captures the current globalUID and pushes the current design before LoadDesign replaces it.
	/// It saves the old design, opens a blank voxel design under a fresh GUID, records the old UID
	/// as its parent, saves again and spawns the new design's items.
	/// </summary>
	public void CheckpointCreateDesign(GameObject itemObj)
	{
		string globalUID = ShapeManager.Instance.GetDesign().globalUID;
		previousDesigns.Add(ShapeManager.Instance.GetDesign());
		string designUID = SocialManager.Instance.GenerateGUID();
		ShapeManager.Instance.AutoSaveDesign();
		ShapeManager.Instance.LoadDesign(null, DesignManager.Instance.gameObject, null, EnuDesignType.Voxel, true, true, false, designUID);
		DesignInfo design = ShapeManager.Instance.GetDesign();
		design.parentUID = globalUID;
		ShapeManager.Instance.AutoSaveDesign();
		CreateItems(design.gameData.items);
	}

	/// <summary>
	/// Like CheckpointCreateDesign, but opens a Shaper design under the given UID. It skips the
	/// save before loading, spawns no items and does not change `currentDesign`.
	/// </summary>
	public void DesignDisplayCreateDesign(string designUID)
	{
		DesignInfo design = ShapeManager.Instance.GetDesign();
		string globalUID = design.globalUID;
		previousDesigns.Add(design);
		ShapeManager.Instance.LoadDesign(null, DesignManager.Instance.gameObject, null, EnuDesignType.Shaper, true, true, true, designUID);
		ShapeManager.Instance.GetDesign().parentUID = globalUID;
		ShapeManager.Instance.AutoSaveDesign();
	}

	/// <summary>
	/// Pops the stack, which must not be empty. `hadContent` is read before ClearCanvas, which
	/// would otherwise make every design look empty. OnLoad is raised on all scene Scripts before
	/// switching back to the planet view.
	/// </summary>
	public void LeaveCurrentDesign()
	{
		ShapeManager.Instance.AutoSaveDesign();
		bool hadContent = ShapeManager.Instance.GetDesign() != null && !DesignManager.Instance.DesignIsEmpty(ShapeManager.Instance.GetDesign());
		ShapeManager.Instance.ClearCanvas(true);
		currentDesign = previousDesigns[previousDesigns.Count - 1];
		previousDesigns.RemoveAt(previousDesigns.Count - 1);
		ShapeManager.Instance.shapeCanvas.editCanvasSaveInfo = currentDesign;
		Script[] scripts = UnityEngine.Object.FindObjectsOfType<Script>();
		Script[] sceneScripts = scripts;
		foreach (Script script in sceneScripts)
		{
			script.TriggerEvent(Script.OnLoad);
		}
		ShapeManager.Instance.ShowHideEditorSlidePanel(showPanel: false);
		PlanetManager.Instance.SwitchToPlanetView(hadContent);
	}

	public void CheckpointSetPrevious(GameObject itemObj)
	{
	}

	/// <summary>
	/// If the target is the top of the stack this is a return, so the top is popped. Otherwise the
	/// current design is pushed and the target is fetched. Example: with stack [A] and current B,
	/// loading A leaves an empty stack and current A, while loading C leaves [A, B] and current C.
	/// </summary>
	public void CheckpointLoadDesign(string designUID)
	{
		// Reverts in-progress voxel edits and saves before the design is swapped out.
		World.Instance.modifyTerrain.RevertEditingVoxels();
		ShapeManager.Instance.AutoSaveDesign();
		DesignInfo designInfo = null;
		checkpointUsed = true;
		if (previousDesigns.Count > 0 && designUID == previousDesigns[previousDesigns.Count - 1].globalUID)
		{
			designInfo = previousDesigns[previousDesigns.Count - 1];
			previousDesigns.RemoveAt(previousDesigns.Count - 1);
		}
		else
		{
			previousDesigns.Add(currentDesign);
			designInfo = DesignManager.Instance.GetDesign(designUID);
		}
		currentDesign = designInfo;
		ShapeManager.Instance.LoadDesign(designInfo, DesignManager.Instance.gameObject, null, EnuDesignType.Voxel, false, false, false, "");
		DesignManager.Instance.FinishGoingToEditor(true);
		CreateItems(currentDesign.gameData.items);
		// The editor panel is shown unless the game is in the Playing state.
		ShapeManager.Instance.ShowHideEditorSlidePanel(GameMaker.Instance.gameState != GameState.Playing);
		Script[] scripts = UnityEngine.Object.FindObjectsOfType<Script>();
		if (scripts != null)
		{
			Script[] sceneScripts = scripts;
			foreach (Script script in sceneScripts)
			{
				// OnLoad is raised before OnStateStart for each Script.
				script.TriggerEvent(Script.OnLoad);
				script.TriggerEvent(Script.OnStateStart);
			}
		}
	}

	/// <summary>
	/// The integer is cast straight to EnuDesignType. The current design is pushed before the blank
	/// design of that type replaces it.
	/// </summary>
	public void CreateNewDesign(int designTypeInt)
	{
		ShapeManager.Instance.AutoSaveDesign();
		previousDesigns.Add(currentDesign);
		EnuDesignType designType = (EnuDesignType)designTypeInt;
		ShapeManager.Instance.LoadDesign(null, DesignManager.Instance.gameObject, null, designType, false, false, false, "");
		DesignManager.Instance.FinishGoingToEditor(true);
		currentDesign = ShapeManager.Instance.GetDesign();
		ShapeManager.Instance.ShowHideEditorSlidePanel(showPanel: true);
	}

	/// <summary>
	/// Clears both the saved atoms of the item under this object and the Script's live triggers,
	/// then refreshes its UI.
	/// </summary>
	public void CheckpointDetachDesign(GameObject itemObj)
	{
		Script itemScript = itemObj.GetComponent<Script>();
		if (itemScript)
		{
			PicaVoxelPoint voxelArrayPosition = World.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(itemScript.transform.position);
			GameMaker.Instance.ActiveGame.GetItemAtPoint(voxelArrayPosition).itemAtoms = new List<DataModelGameKitAtom>();
			itemScript.eventTriggers.Clear();
			itemScript.UpdateUI();
		}
	}

	/// <summary>
	/// SingleOrDefault throws if more than one CameraMovement wrapper exists. PlaceItem replaces
	/// any existing CameraMovement item, which keeps at most one in the design data.
	/// </summary>
	public void CameraPathTrigger(string pathID)
	{
		ItemObject itemObj = _itemObjects.SingleOrDefault((ItemObject x) => x.itemType == ItemType.CameraMovement);
		if (itemObj != null)
		{
			itemObj.itemObj.GetComponent<Script>().TriggerCommandID(Script.OnCustom, pathID);
		}
		else
		{
			Debug.LogError("CameraPathTrigger couldn't find CameraPosition item");
		}
	}

	public void OnCameraPathComplete(string pathID)
	{
		// Re-syncs the orbit controller with the camera after the path has moved it.
		ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateInternalValues(false);
	}

	/// <summary>
	/// Builds a MoveCamera command whose parameters are String "Path", Float 1, String
	/// "Linear,Linear,Path", then one ThreeVectors atom holding the camera's current position,
	/// Euler angles and scale. The point methods below assume the first three parameters are this
	/// fixed header.
	/// </summary>
	public void CameraPathAdd(GameObject itemObj, MiniGameKit.Event eventTrigger)
	{
		if (itemObj.GetComponent<Script>())
		{
			PicaVoxelPoint voxelArrayPosition = World.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(itemObj.transform.position);
			GameMaker.Instance.ActiveGame.GetItemAtPoint(voxelArrayPosition);
			List<Atom> scriptAtomList = new List<Atom>();
			scriptAtomList.Add(new Atom(DataType.String));
			scriptAtomList[0].str = "Path";
			scriptAtomList.Add(new Atom(DataType.Float));
			scriptAtomList[1].f = 1f;
			scriptAtomList.Add(new Atom(DataType.String));
			scriptAtomList[2].str = "Linear,Linear,Path";
			scriptAtomList.Add(new Atom(DataType.ThreeVectors));
			scriptAtomList[3].v0 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
			scriptAtomList[3].v1 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles;
			scriptAtomList[3].v2 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.localScale;
			eventTrigger.NewCommand(Script.CommandMoveCamera, scriptAtomList);
		}
	}

	/// <summary>
	/// Appends the current camera transform as a new point. The Script is then re-serialised into
	/// the item's atoms, so the saved data matches the edited command.
	/// </summary>
	public void CameraPathAddPoint(GameObject itemObj, Command command)
	{
		Script itemScript = itemObj.GetComponent<Script>();
		if (itemScript)
		{
			PicaVoxelPoint voxelArrayPosition = World.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(itemObj.transform.position);
			DataModel.Item itemAtPoint = GameMaker.Instance.ActiveGame.GetItemAtPoint(voxelArrayPosition);
			Atom atom = new Atom(command, DataType.ThreeVectors);
			atom.v0 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
			atom.v1 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles;
			atom.v2 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.localScale;
			command.parameters.Add(atom);
			itemAtPoint.itemAtoms = itemScript.Serialise();
			itemScript.UpdateUI();
		}
	}

	/// <summary>
	/// `index` counts over the full parameter list, so points start at 3 after the header. Exactly
	/// one entry is removed.
	/// </summary>
	public void CameraPathDeletePoint(GameObject itemObj, Command command, int index)
	{
		Script itemScript = itemObj.GetComponent<Script>();
		if (itemScript)
		{
			PicaVoxelPoint voxelArrayPosition = World.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(itemObj.transform.position);
			DataModel.Item itemAtPoint = GameMaker.Instance.ActiveGame.GetItemAtPoint(voxelArrayPosition);
			command.parameters.RemoveRange(index, 1);
			itemAtPoint.itemAtoms = itemScript.Serialise();
			itemScript.UpdateUI();
		}
	}

	/// <summary>
	/// Overwrites the stored point with the current camera transform, then re-serialises.
	/// </summary>
	public void CameraPathSetPoint(GameObject itemObj, Command command, int index)
	{
		Script itemScript = itemObj.GetComponent<Script>();
		if (itemScript)
		{
			PicaVoxelPoint voxelArrayPosition = World.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(itemObj.transform.position);
			DataModel.Item itemAtPoint = GameMaker.Instance.ActiveGame.GetItemAtPoint(voxelArrayPosition);
			command.parameters[index].v0 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
			command.parameters[index].v1 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles;
			command.parameters[index].v2 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.localScale;
			itemAtPoint.itemAtoms = itemScript.Serialise();
			itemScript.UpdateUI();
		}
	}

	/// <summary>
	/// Moves the camera to the stored point. The command is not changed, but the atoms are still
	/// re-serialised and the UI refreshed.
	/// </summary>
	public void CameraPathShowPoint(GameObject itemObj, Command command, int index)
	{
		Script itemScript = itemObj.GetComponent<Script>();
		if (itemScript)
		{
			PicaVoxelPoint voxelArrayPosition = World.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(itemObj.transform.position);
			DataModel.Item itemAtPoint = GameMaker.Instance.ActiveGame.GetItemAtPoint(voxelArrayPosition);
			ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = command.parameters[index].v0;
			ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles = command.parameters[index].v1;
			ReferenceManagerSplash.Instance.editorShapesCamera.transform.localScale = command.parameters[index].v2;
			itemAtPoint.itemAtoms = itemScript.Serialise();
			itemScript.UpdateUI();
		}
	}

	/// <summary>
	/// Keeps the three header parameters and replaces all points with one made from the current
	/// camera. A command with 6 parameters drops 3, then gains 1, ending with 4.
	/// </summary>
	public void CameraPathClearPoints(GameObject itemObj, Command command)
	{
		Script itemScript = itemObj.GetComponent<Script>();
		if (itemScript)
		{
			PicaVoxelPoint voxelArrayPosition = World.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(itemObj.transform.position);
			DataModel.Item itemAtPoint = GameMaker.Instance.ActiveGame.GetItemAtPoint(voxelArrayPosition);
			command.parameters.RemoveRange(3, command.parameters.Count - 3);
			Atom atom = new Atom(command, DataType.ThreeVectors);
			atom.v0 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
			atom.v1 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles;
			atom.v2 = ReferenceManagerSplash.Instance.editorShapesCamera.transform.localScale;
			command.parameters.Add(atom);
			itemAtPoint.itemAtoms = itemScript.Serialise();
			itemScript.UpdateUI();
		}
	}

	/// <summary>
	/// Only Planet designs pause the avatar and start generation; other types are ignored.
	/// </summary>
	public override void DesignCreated(EnuDesignType designType)
	{
		if (designType == EnuDesignType.Planet)
		{
			PlanetManager.Instance.avatarMovement.PauseAvatar();
			StartCoroutine(GeneratePlanet());
		}
	}

	/// <summary>
	/// Generates from a single default planet entry, polls once per frame until every planet
	/// reports generated, then stores the encoded data in the same "MEv1" format as
	/// UpdatePlanetName.
	/// </summary>
	private IEnumerator GeneratePlanet()
	{
		List<Planet> planets = PlanetGenerator.Instance.Generate(new List<PlanetData>
		{
			PlanetGenerator.Instance.defaultPlanetData
		}, PlanetGenerator.Instance.defaultGenerationData.ToGenerationVars());
		bool allReady;
		do
		{
			allReady = true;
			foreach (Planet item in planets)
			{
				if (!item.HasGenerated())
				{
					allReady = false;
					break;
				}
			}
			if (!allReady)
			{
				yield return null;
			}
		}
		while (!allReady);
		DesignInfo design = ShapeManager.Instance.GetDesign();
		MEPlanet data = PlanetGenerator.Instance.CurrentToMEPlanet();
		byte[] inArray = GzipUtil.Compress(PlanetGenerator.Instance.PlanetToData(data));
		design.otherData = "MEv1" + Convert.ToBase64String(inArray);
		// Only the first generated planet is kept, named after the user and tied to this design's
		// UID.
		PlanetManager.Instance.generatedPlanet = planets[0];
		planets[0].designUid = design.globalUID;
		planets[0].name = SocialManager.Instance.m_sUsername + "'s Planet";
		PlanetManager.Instance.planetNameInput.text = SocialManager.Instance.m_sUsername + "'s Planet";
		PlanetManager.Instance.userPlanetUid = design.globalUID;
	}

	public override void DesignLoaded(EnuDesignType designType)
	{
		DesignInfo selectedDesign = DesignManager.Instance.selectedDesign;
		// A length above 4 ensures there is payload after the four-character prefix. The prefix's
		// content is not checked, only skipped.
		if (selectedDesign != null && selectedDesign.otherData != null && selectedDesign.otherData.Length > 4)
		{
			byte[] planetData = GzipUtil.Decompress(Convert.FromBase64String(selectedDesign.otherData.Substring(4)), 0L);
			PlanetGenerator.Instance.LoadPlanet(planetData, selectedDesign.globalUID);
		}
		if (selectedDesign != null && selectedDesign.gameData != null)
		{
			// Root and current design are set only on the first load, with an empty stack and no
			// checkpoint used, so nested loads keep the original root.
			if (previousDesigns.Count == 0 && !checkpointUsed)
			{
				rootDesign = selectedDesign;
				currentDesign = selectedDesign;
			}
		}
		else
		{
			Debug.LogWarning("DesignLoaded with null design");
		}
	}

	/// <summary>
	/// Spawns the avatar first. On the root design, a play session skips the camera pan by calling
	/// PanComplete directly and resets the per-play counters. Nested designs instead restart Script
	/// states, or switch to Playing if not already there.
	/// </summary>
	private void SpawnPlayer()
	{
		PlanetManager.Instance.avatarMovement.Spawn();
		if (previousDesigns.Count == 0 && !checkpointUsed)
		{
			if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.playGame)
			{
				PanComplete();
				runsThisPlay = 0;
				sawRatingThisPlay = false;
			}
			usedJumpThisMaze = false;
			World.Instance.modifyTerrain.SyncUndoItemsToWorld();
			return;
		}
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
		}
	}

	/// <summary>
	/// Expects names of the form "id-suffix". "42-abc" requests info for user 42, while names with
	/// any other number of '-' parts are ignored. int.Parse throws if the first part is not an
	/// integer.
	/// </summary>
	public void OnPlayerEnteredRoom(string name)
	{
		string[] nameParts = name.Split('-');
		if (nameParts.Length == 2)
		{
			int userId = int.Parse(nameParts[0]);
			SocialManager.Instance.GetUserInfo(userId, base.gameObject, "");
		}
	}

	public override void DesignModified()
	{
	}

	/// <summary>
	/// The nested branches amount to an OR: the result is true if any of the six block buttons is
	/// selected.
	/// </summary>
	public override bool MaterialSelected()
	{
		if (!(ReferenceManagerStart.Instance.addIceBlockButton.isSelected))
		{
			if (!(ReferenceManagerStart.Instance.addLavaBlockButton.isSelected))
			{
				if (!(ReferenceManagerStart.Instance.addGrassBlockButton.isSelected))
				{
					if (!(ReferenceManagerStart.Instance.addBrickBlockButton.isSelected))
					{
						if (!(ReferenceManagerStart.Instance.addStoneBlockButton.isSelected))
						{
							return ReferenceManagerStart.Instance.addWoodBlockButton.isSelected;
						}
						return true;
					}
					return true;
				}
				return true;
			}
			return true;
		}
		return true;
	}

	public override void DeselectItems()
	{
	}

	public void UpdateJumps()
	{
	}

	/// <summary>
	/// Marks only the selected button with the dashed sprite. The shields are shown unless the
	/// selection is one of the six block buttons.
	/// </summary>
	public void SelectedItem(UIButtonSelectable selected)
	{
		foreach (UIButtonSelectable itemButton in _itemButtons)
		{
			itemButton.transform.GetChild(0).GetComponent<UISprite>().spriteName = ((itemButton == selected) ? "dashed_circle" : "LargerCircle1");
			itemButton.ChangeSelection(itemButton == selected);
			itemButton.UpdateColor(instant: true, hoverOff: true);
		}
		ReferenceManagerStart.Instance.DeselectPaletteButtons();
		itemSelectedShields.SetActive(selected != ReferenceManagerStart.Instance.addLavaBlockButton && selected != ReferenceManagerStart.Instance.addIceBlockButton && selected != ReferenceManagerStart.Instance.addGrassBlockButton && selected != ReferenceManagerStart.Instance.addBrickBlockButton && selected != ReferenceManagerStart.Instance.addStoneBlockButton && selected != ReferenceManagerStart.Instance.addWoodBlockButton);
		boxAddShield.SetActive(selected != ReferenceManagerStart.Instance.addLavaBlockButton && selected != ReferenceManagerStart.Instance.addIceBlockButton && selected != ReferenceManagerStart.Instance.addGrassBlockButton && selected != ReferenceManagerStart.Instance.addBrickBlockButton && selected != ReferenceManagerStart.Instance.addStoneBlockButton && selected != ReferenceManagerStart.Instance.addWoodBlockButton);
		// If a paint, fill, face, camera, start or end tool is active, or a non-block item is
		// chosen while box-add is active, the add tool is clicked and the other tools deselected.
		if (ReferenceManagerStart.Instance.selectableBoxPaint.isSelected || ReferenceManagerStart.Instance.selectableFillPaint.isSelected || ReferenceManagerStart.Instance.selectablePaint.isSelected || ReferenceManagerStart.Instance.selectableFace.isSelected || ReferenceManagerStart.Instance.selectableCamera.isSelected || ReferenceManagerStart.Instance.addStartPointButton.isSelected || ReferenceManagerStart.Instance.addEndPointButton.isSelected || (selected != ReferenceManagerStart.Instance.addLavaBlockButton && selected != ReferenceManagerStart.Instance.addIceBlockButton && selected != ReferenceManagerStart.Instance.addGrassBlockButton && selected != ReferenceManagerStart.Instance.addBrickBlockButton && selected != ReferenceManagerStart.Instance.addStoneBlockButton && selected != ReferenceManagerStart.Instance.addWoodBlockButton && ReferenceManagerStart.Instance.selectableBoxAdd.isSelected))
		{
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

	/// <summary>
	/// Has an effect only in the tutorial, where it records the move and hides the keyboard hint.
	/// </summary>
	public void MovedHero()
	{
		if (tutorial)
		{
			movedHero = true;
			keyboardHint.SetActive(false);
		}
	}

	/// <summary>
	/// Locks controls and, outside the tutorial, shows the title panel; Arabic puts the author name
	/// before the localized label. With an avatar, the camera starts offset from it and moves to
	/// `cameraPos` over `panTime` after a 1 s delay. The rotation tween has no delay, so it starts
	/// at once.
	/// </summary>
	private void StartCameraPan()
	{
		controlsLocked = true;
		if (!tutorial)
		{
			titleNameLabel.text = _gameChallenge.title;
			if (ArabicFixer.IsCurrentLanguageArabic)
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
			ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = avatar.transform.position - _panOffset;
			ReferenceManagerSplash.Instance.editorShapesCamera.transform.LookAt(avatar.transform.position, Vector3.back);
			Vector3 position = cameraPos.transform.position;
			CameraFader.Instance.FadeBackIn();
			// iTween calls "PanComplete" by name on this GameObject, so renaming that method
			// breaks the end of the pan.
			iTween.MoveTo(ReferenceManagerSplash.Instance.editorShapesCamera.gameObject, iTween.Hash("position", position, "time", panTime, "delay", 1f, "easetype", "easeInOutQuad", "oncomplete", "PanComplete", "oncompletetarget", base.gameObject));
			iTween.RotateTo(ReferenceManagerSplash.Instance.editorShapesCamera.gameObject, cameraPos.transform.eulerAngles, panTime);
		}
		else
		{
			PanComplete();
		}
	}

	/// <summary>
	/// Ends the intro: unlocks controls, enters Playing and restarts the timer from zero.
	/// </summary>
	private void PanComplete()
	{
		titlePanel.SetActive(false);
		controlsLocked = false;
		GameMaker.Instance.SetState(GameState.Playing);
		_timer = 0f;
		_counting = true;
	}

	public override void ProgressTutorial()
	{
	}

	/// <summary>
	/// Only camera-movement, camera-look and context-sensitive items toggle their "model" child,
	/// which must exist. Models are visible while editing, and in play only for context-sensitive
	/// items whose Script responds to OnTouch.
	/// </summary>
	public override void SetItemVisibleState(bool editing)
	{
		foreach (ItemObject item in _itemObjects)
		{
			bool active = editing || (item.itemType == ItemType.ContextSensitive && item.itemObj.GetComponent<Script>().RespondsToEvent(Script.OnTouch));
			if (item.itemType == ItemType.CameraMovement || item.itemType == ItemType.CameraLook || item.itemType == ItemType.ContextSensitive)
			{
				item.itemObj.transform.Find("model").gameObject.SetActive(active);
			}
		}
	}

	/// <summary>
	/// Each guard logs and returns before CreateItems could touch a missing design, non-voxel
	/// design, missing item list or unloaded voxel frame.
	/// </summary>
	public override void UpdateItems()
	{
		DesignInfo design = ShapeManager.Instance.GetDesign();
		if (design == null)
		{
			Debug.LogError("Attempting to load MazeMaker items on a null design.");
			return;
		}
		if (design.designType != EnuDesignType.Voxel)
		{
			Debug.LogError("Attempting to load MazeMaker items on a " + design.designType.ToString() + " design: " + design.globalUID);
			return;
		}
		if (design.gameData == null || design.gameData.items == null)
		{
			Debug.LogError("Attempting to load MazeMaker items with no gamedata");
			return;
		}
		if (World.Instance.modifyTerrain == null || World.Instance.modifyTerrain.voxelObject == null || World.Instance.modifyTerrain.voxelObject.GetCurrentFrame() == null)
		{
			Debug.LogError("Attempting to load MazeMaker items with no blocker data loaded");
			return;
		}
		CreateItems(design.gameData.items);
	}

	/// <summary>
	/// Unlocks the camera, hides the end panel and resets play. The back-to-edit button is shown
	/// only outside play sessions.
	/// </summary>
	public void RestartGame()
	{
		GameMaker.Instance.ActiveGame.cameraLocked = false;
		if (DesignManager.Instance.designLoadReason != DesignManager.DesignLoadReason.playGame)
		{
			ReferenceManagerStart.Instance.gameBackToEditButton.SetActive(true);
		}
		endGamePanel.SetActive(false);
		ResetPlay(true);
	}

	/// <summary>
	/// Snapshots the camera so CloseEndGameUi can restore it when exiting to My Creations.
	/// </summary>
	public override void EditorFinishButtonPressed()
	{
		snapCameraPosition = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
		snapCameraRotation = ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation;
		snapCameraFov = ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView;
		CloseEndGameUi();
	}

	/// <summary>
	/// The tutorial branch records that a maze has been made, locally and on the server.
	/// Non-tutorial play sessions stop after showing the rating panel.
	/// </summary>
	public void CloseEndGameUi()
	{
		if (tutorial)
		{
			endGameTutorialUiPanel.SetActive(false);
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
		if (!tutorial && DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.playGame)
		{
			GameMaker.Instance.ShowRateGamePanel();
			sawRatingThisPlay = true;
			return;
		}
		if (GameMaker.Instance.gameState == GameState.Playing)
		{
			GameMaker.Instance.SetState(GameState.Inactive);
		}
		// True only when neither in the tutorial nor in a play session. In that case the snapshot
		// camera is restored and the design is marked shared and saved.
		bool exitToMyCreations = !tutorial && !(DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.playGame);
		if (exitToMyCreations)
		{
			DesignInfo design = ShapeManager.Instance.GetDesign();
			if (design != null)
			{
				ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = snapCameraPosition;
				ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation = snapCameraRotation;
				ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = snapCameraFov;
				ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateInternalValues(false);
				design.isShared = true;
				design.lastChange = DateTime.Now.Ticks;
				design.SaveMetadata();
			}
		}
		DesignManager.Instance.LeaveEditor(false, false, false, false, null, false, exitToMyCreations, false);
	}

	/// <summary>
	/// Scans every voxel of the current frame in z, y, x order. The world position of each active
	/// voxel whose data equals 252 is cached, so the cost grows with X × Y × Z.
	/// </summary>
	private void CacheLavaLocations()
	{
		_lavaPoints = new List<Vector3>();
		for (int i = 0; i < World.Instance.modifyTerrain.voxelObject.GetCurrentFrame().ZSize; i++)
		{
			for (int j = 0; j < World.Instance.modifyTerrain.voxelObject.GetCurrentFrame().YSize; j++)
			{
				for (int k = 0; k < World.Instance.modifyTerrain.voxelObject.GetCurrentFrame().XSize; k++)
				{
					PicaVoxelPoint point = new PicaVoxelPoint(k, j, i);
					Voxel? voxelAtArrayPosition = World.Instance.modifyTerrain.voxelObject.GetVoxelAtArrayPosition(point);
					if (voxelAtArrayPosition.HasValue && voxelAtArrayPosition.Value.Active && voxelAtArrayPosition.Value.data == 252)
					{
						_lavaPoints.Add(World.Instance.modifyTerrain.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(point));
					}
				}
			}
		}
	}

	/// <summary>
	/// Same scan as CacheLavaLocations, collecting active voxels whose data equals 253.
	/// </summary>
	private void CacheIceLocations()
	{
		_icePoints = new List<Vector3>();
		for (int i = 0; i < World.Instance.modifyTerrain.voxelObject.GetCurrentFrame().ZSize; i++)
		{
			for (int j = 0; j < World.Instance.modifyTerrain.voxelObject.GetCurrentFrame().YSize; j++)
			{
				for (int k = 0; k < World.Instance.modifyTerrain.voxelObject.GetCurrentFrame().XSize; k++)
				{
					PicaVoxelPoint point = new PicaVoxelPoint(k, j, i);
					Voxel? voxelAtArrayPosition = World.Instance.modifyTerrain.voxelObject.GetVoxelAtArrayPosition(point);
					if (voxelAtArrayPosition.HasValue && voxelAtArrayPosition.Value.Active && voxelAtArrayPosition.Value.data == 253)
					{
						_icePoints.Add(World.Instance.modifyTerrain.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(point));
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns -1 when there are no cached points, otherwise the smallest straight-line distance
	/// from `mazeAvatar`, found by a linear scan.
	/// </summary>
	public override float GetDistanceToClosestLavaBlock()
	{
		if (_lavaPoints.Count == 0)
		{
			return -1f;
		}
		float closestDistance = float.PositiveInfinity;
		for (int i = 0; i < _lavaPoints.Count; i++)
		{
			float distance = Vector3.Distance(mazeAvatar.transform.position, _lavaPoints[i]);
			if (distance < closestDistance)
			{
				closestDistance = distance;
			}
		}
		return closestDistance;
	}

	/// <summary>
	/// Same rule as the lava version, applied to `_icePoints`.
	/// </summary>
	public override float GetDistanceToClosestIceBlock()
	{
		if (_icePoints.Count == 0)
		{
			return -1f;
		}
		float closestDistance = float.PositiveInfinity;
		for (int i = 0; i < _icePoints.Count; i++)
		{
			float distance = Vector3.Distance(mazeAvatar.transform.position, _icePoints[i]);
			if (distance < closestDistance)
			{
				closestDistance = distance;
			}
		}
		return closestDistance;
	}

	/// <summary>
	/// Passes `cleared` as `ignoreData`, so removed items do not write their voxel data back.
	/// </summary>
	public override void DesignCleared()
	{
		RemoveAllItems(ShapeManager.Instance.GetDesign(), cleared: true);
	}

	/// <summary>
	/// The buttons are tested in a fixed order and the first selected one decides the code. -1
	/// means nothing is selected.
	/// </summary>
	public override int GetPlacingItemType()
	{
		if (ReferenceManagerStart.Instance.addStartPointButton.isSelected)
		{
			return 0;
		}
		if (ReferenceManagerStart.Instance.addEndPointButton.isSelected)
		{
			return 1;
		}
		if (ReferenceManagerStart.Instance.addIceBlockButton.isSelected)
		{
			return 2;
		}
		if (ReferenceManagerStart.Instance.addLavaBlockButton.isSelected)
		{
			return 3;
		}
		if (ReferenceManagerStart.Instance.addGrassBlockButton.isSelected)
		{
			return 9;
		}
		if (ReferenceManagerStart.Instance.addBrickBlockButton.isSelected)
		{
			return 10;
		}
		if (ReferenceManagerStart.Instance.addStoneBlockButton.isSelected)
		{
			return 11;
		}
		if (ReferenceManagerStart.Instance.addWoodBlockButton.isSelected)
		{
			return 12;
		}
		if (ReferenceManagerStart.Instance.addSingleJumpButton.isSelected)
		{
			return 5;
		}
		if (ReferenceManagerStart.Instance.addInfiniteJumpButton.isSelected)
		{
			return 6;
		}
		if (ReferenceManagerStart.Instance.addZombieBlockButton.isSelected)
		{
			return 4;
		}
		if (ReferenceManagerStart.Instance.addButtonButton.isSelected)
		{
			return 15;
		}
		if (ReferenceManagerStart.Instance.addBillboardButton.isSelected)
		{
			return 16;
		}
		if (ReferenceManagerStart.Instance.addPersonButton.isSelected)
		{
			return 17;
		}
		if (ReferenceManagerStart.Instance.addCheckpointButton.isSelected)
		{
			return 18;
		}
		if (ReferenceManagerStart.Instance.addDesignDisplayButton.isSelected)
		{
			return 19;
		}
		if (ReferenceManagerStart.Instance.addCameraPositionButton.isSelected)
		{
			return 20;
		}
		if (ReferenceManagerStart.Instance.addCameraTargetButton.isSelected)
		{
			return 21;
		}
		if (ReferenceManagerStart.Instance.addQuizButton.isSelected)
		{
			return 22;
		}
		if (ReferenceManagerStart.Instance.addTimerButton.isSelected)
		{
			return 23;
		}
		return -1;
	}

	/// <summary>
	/// Character and MissionControl get their prefabs. Any other type creates and returns a new
	/// empty GameObject on every call.
	/// </summary>
	private GameObject GetItemPrefab(ItemType itemType)
	{
		if (itemType == ItemType.Character)
		{
			return PlanetManager.Instance.characterPrefab;
		}
		if (itemType == ItemType.MissionControl)
		{
			return PlanetManager.Instance.missionControlPrefab;
		}
		return new GameObject();
	}

	/// <summary>
	/// Positions are used unchanged, and a missing rotation falls back to identity. Each item is
	/// placed through PlanetManager.
	/// </summary>
	public void CreateItems(List<DataModel.Item> items)
	{
		foreach (DataModel.Item item in items)
		{
			Vector3 position = FromSerializableVector(item.itemPosition);
			Quaternion rotation = ((item.itemRotation != null) ? Quaternion.Euler(FromSerializableVector(item.itemRotation)) : Quaternion.identity);
			PlanetManager.Instance.PlaceExistingItem(item, position, rotation);
		}
		completedChallengeID = -1;
	}

	/// <summary>
	/// Compares stored float coordinates exactly with the integer point. It recolours only the
	/// first Zombie or jump item found there.
	/// </summary>
	public override void PaintItemAtPoint(PicaVoxelPoint point, int data)
	{
		DesignInfo design = ShapeManager.Instance.GetDesign();
		if (design == null)
		{
			return;
		}
		foreach (DataModel.Item item in design.gameData.items)
		{
			if (item.itemPosition.x == (float)point.X && item.itemPosition.y == (float)point.Y && item.itemPosition.z == (float)point.Z && (item.itemType == ItemType.Zombie || item.itemType == ItemType.InfiniteJump || item.itemType == ItemType.SingleJump))
			{
				item.itemData = (byte)data;
				return;
			}
		}
	}

	/// <summary>
	/// Walks backwards so removals do not shift the unvisited indices. Items outside the resized
	/// frame are removed with their voxel data written back, then the rest are re-created.
	/// </summary>
	public override void PlatformResized()
	{
		DesignInfo design = ShapeManager.Instance.GetDesign();
		for (int i = design.gameData.items.Count - 1; i >= 0; i--)
		{
			DataModel.Item item = design.gameData.items[i];
			if (World.Instance.modifyTerrain.voxelObject.IsPointOutsideOfFrame(ToPicaVoxelPoint(item.itemPosition)))
			{
				RemoveItem(design, item, ignoreData: false, batch: false);
			}
		}
		CreateItems(design.gameData.items);
	}

	/// <summary>
	/// Raises OnEditorLoad on every Script, then waits in FadeInWhenReady before spawning the
	/// player.
	/// </summary>
	public override void StartEditor()
	{
		Debug.LogFormat("{0}: StartEditor", name);
		Script[] scripts = UnityEngine.Object.FindObjectsOfType<Script>();
		if (scripts != null)
		{
			Script[] sceneScripts = scripts;
			foreach (Script script in sceneScripts)
			{
				script.TriggerEvent(Script.OnEditorLoad);
			}
		}
		StartCoroutine(FadeInWhenReady());
	}

	/// <summary>
	/// OnExit is raised only when leaving a play session. Item objects and displays are then
	/// cleared, and the plate visibility is restored from PlayerPrefs, defaulting to visible.
	/// </summary>
	public override void LeftEditor(DesignManager.DesignLoadReason designLoadReson)
	{
		Debug.LogFormat("{0}: LeftEditor", name);
		PlanetManager.Instance.LeftEditor();
		if (designLoadReson == DesignManager.DesignLoadReason.playGame)
		{
			Script[] scripts = UnityEngine.Object.FindObjectsOfType<Script>();
			if (scripts != null)
			{
				Script[] sceneScripts = scripts;
				foreach (Script script in sceneScripts)
				{
					script.TriggerEvent(Script.OnExit);
				}
			}
		}
		ClearItemObjects();
		ClearItemDisplays();
		ReferenceManagerEditor.Instance.platformRoot.SetActive(PlayerPrefs.GetInt("PlateVisibility", 1) == 1);
		PlanetManager.Instance.planetRoot.SetActive(false);
		GameMaker.Instance.ActiveGame = null;
		CameraFader.Instance.FadeBackIn();
	}

	/// <summary>
	/// Each Script resets its states before OnStateStart so every run begins fresh. Always returns
	/// true.
	/// </summary>
	public override bool StartPlaying()
	{
		Script[] scripts = UnityEngine.Object.FindObjectsOfType<Script>();
		if (scripts != null)
		{
			Script[] sceneScripts = scripts;
			foreach (Script script in sceneScripts)
			{
				script.ResetStates();
				script.TriggerEvent(Script.OnStateStart);
			}
		}
		return true;
	}

	/// <summary>
	/// Shows the loading indicator and waits 1 s. It then polls every frame until each active,
	/// non-null design display is Ready or Failed, and waits for a stable frame rate.
	/// </summary>
	private IEnumerator FadeInWhenReady()
	{
		ShapeManager.Instance.ShowLoadingIndicator(blackWithNoSpinner: false);
		yield return new WaitForSeconds(1f);
		bool isReady = false;
		while (!isReady)
		{
			bool allPreviewsReady = true;
			for (int i = displayedDesigns.Count - 1; i >= 0; i--)
			{
				if (displayedDesigns[i] != null && displayedDesigns[i].state != DesignDisplay.State.Ready && displayedDesigns[i].state != DesignDisplay.State.Failed && displayedDesigns[i].gameObject.activeInHierarchy)
				{
					allPreviewsReady = false;
				}
			}
			if (allPreviewsReady)
			{
				isReady = true;
				continue;
			}
			yield return null;
		}
		yield return StartCoroutine(PerfManager.Instance.WaitForStableFrameRate(2f));
		Script[] scripts = UnityEngine.Object.FindObjectsOfType<Script>();
		if (scripts != null)
		{
			Script[] sceneScripts = scripts;
			foreach (Script script in sceneScripts)
			{
				// OnReady is raised before SpawnPlayer, so Scripts are ready before the avatar
				// appears.
				script.TriggerEvent(Script.OnReady);
			}
		}
		ShapeManager.Instance.HideLoadingIndicator();
		SpawnPlayer();
		CameraFader.Instance.FadeBackIn();
	}

	private void HostWave()
	{
		this.GetFirstAvatar().GetComponent<Animator>().CrossFadeInFixedTime("waving", 0.2f);
	}

	/// <summary>
	/// Restores gravity to (0, -9.8, 0) in case play changed it.
	/// </summary>
	public override void EndPlaying(GameState state)
	{
		Debug.LogFormat("{0}: EndPlaying", name);
		ClearItemDisplays();
		GameMaker.Instance.ActiveGame.cameraLocked = false;
		Physics.gravity = new Vector3(0f, -9.8f, 0f);
	}

	/// <summary>
	/// The make button is hidden during play sessions. Confetti is off on a loss.
	/// </summary>
	public override void LoseGame()
	{
		endGameHeaderLabel.text = "GAME OVER";
		endGameScoreLabel.text = GameScore.ToString();
		endGameMakeButton.SetActive(DesignManager.Instance.designLoadReason != DesignManager.DesignLoadReason.playGame);
		confettiParticle.SetActive(value: false);
		endGamePanel.SetActive(true);
	}

	/// <summary>
	/// Same panel as LoseGame, with the win header and confetti on.
	/// </summary>
	public override void WinGame()
	{
		endGameHeaderLabel.text = "You win!";
		endGameScoreLabel.text = GameScore.ToString();
		endGameMakeButton.SetActive(DesignManager.Instance.designLoadReason != DesignManager.DesignLoadReason.playGame);
		confettiParticle.SetActive(value: true);
		endGamePanel.SetActive(true);
	}

	/// <summary>
	/// Does nothing in the tutorial. With no argument it uses the current design, storing null
	/// instead when that design is empty.
	/// </summary>
	public override void SetTemplateDesign(DesignInfo designInfo = null)
	{
		if (!tutorial)
		{
			if (designInfo == null)
			{
				designInfo = ShapeManager.Instance.GetDesign();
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
	}

	/// <summary>
	/// Rotates a Zombie, or any item when the active game is a GameKit. `itemValue` cycles 0 → 1 →
	/// 2 → 3 → 0 (3 + 1 = 4 wraps to 0), and each step turns the object 90° about Vector3.back.
	/// </summary>
	public override void RotateItemAtPoint(PicaVoxelPoint point)
	{
		DesignInfo design = ShapeManager.Instance.GetDesign();
		if (design == null)
		{
			return;
		}
		foreach (DataModel.Item item in design.gameData.items)
		{
			if ((item.itemType == ItemType.Zombie || GameMaker.Instance.ActiveGame is GameKit) && item.itemPosition.x == (float)point.X && item.itemPosition.y == (float)point.Y && item.itemPosition.z == (float)point.Z)
			{
				item.itemValue++;
				if (item.itemValue > 3)
				{
					item.itemValue = 0;
				}
				_itemObjects.Where((ItemObject x) => x.ContainsPoint(point)).FirstOrDefault().itemObj.transform.Rotate(Vector3.back, 90f);
				break;
			}
		}
	}

	/// <summary>
	/// The pattern match skips items without a wrapper at their point or without a Zombie
	/// component.
	/// </summary>
	public void SetZombiesActive(bool activeState)
	{
		DesignInfo design = ShapeManager.Instance.GetDesign();
		if (design != null && design.gameData != null)
		{
			foreach (DataModel.Item item in design.gameData.items)
			{
				if (item.itemType == ItemType.Zombie && GetItemObjectAtPoint(ToPicaVoxelPoint(item.itemPosition)) is ItemObject { itemObj: var itemObj } && itemObj.TryGetComponent<Zombie>(out var zombie))
				{
					zombie.SetActiveState(activeState);
				}
			}
		}
	}

	/// <summary>
	/// Uses the same matching as SetZombiesActive, calling Reset on each zombie.
	/// </summary>
	public void ResetZombies()
	{
		DesignInfo design = ShapeManager.Instance.GetDesign();
		if (design != null && design.gameData != null)
		{
			foreach (DataModel.Item item in design.gameData.items)
			{
				if (item.itemType == ItemType.Zombie && GetItemObjectAtPoint(ToPicaVoxelPoint(item.itemPosition)) is ItemObject { itemObj: var itemObj } && itemObj.TryGetComponent<Zombie>(out var zombie))
				{
					zombie.Reset();
				}
			}
		}
	}

	/// <summary>
	/// Uses the same matching as SetZombiesActive, calling Stop on each zombie.
	/// </summary>
	public void StopZombies()
	{
		DesignInfo design = ShapeManager.Instance.GetDesign();
		if (design != null && design.gameData != null)
		{
			foreach (DataModel.Item item in design.gameData.items)
			{
				if (item.itemType == ItemType.Zombie && GetItemObjectAtPoint(ToPicaVoxelPoint(item.itemPosition)) is ItemObject { itemObj: var itemObj } && itemObj.TryGetComponent<Zombie>(out var zombie))
				{
					zombie.Stop();
				}
			}
		}
	}

	/// <summary>
	/// Removes items from the end in batch mode, so the terrain gets no per-item notification. All
	/// wrappers are then destroyed immediately and the list is cleared.
	/// </summary>
	private void RemoveAllItems(DesignInfo design, bool cleared = false)
	{
		for (int i = design.gameData.items.Count - 1; i >= 0; i--)
		{
			RemoveItem(design, design.gameData.items[i], cleared, batch: true);
		}
		foreach (ItemObject item in _itemObjects)
		{
			UnityEngine.Object.DestroyImmediate(item.itemObj);
		}
		_itemObjects.Clear();
	}

	/// <summary>
	/// The public form never writes voxel data back and never notifies the terrain.
	/// </summary>
	public override void RemoveItem(DesignInfo design, DataModel.Item item)
	{
		RemoveItem(design, item, ignoreData: true, batch: true);
	}

	/// <summary>
	/// Destroys only the objects tracked in `placedItems`; `_itemObjects` is left alone.
	/// </summary>
	public override void ClearItemObjects()
	{
		foreach (PlacedItem placedItem in placedItems)
		{
			if (placedItem.itemObject != null)
			{
				UnityEngine.Object.Destroy(placedItem.itemObject);
			}
		}
		placedItems.Clear();
	}

	/// <summary>
	/// Start and end markers destroy their marker objects. Without `batch`, the terrain is
	/// notified. Without `ignoreData`, a voxel carrying the item's `itemData` is written back at
	/// its position and chunks are rebuilt. The item is then removed from the design.
	/// </summary>
	private void RemoveItem(DesignInfo design, DataModel.Item item, bool ignoreData = false, bool batch = false)
	{
		if (item.itemType == ItemType.StartMarker)
		{
			UnityEngine.Object.DestroyImmediate(_startMarker);
		}
		else if (item.itemType == ItemType.EndMarker)
		{
			UnityEngine.Object.DestroyImmediate(_endMarker);
		}
		if (!batch)
		{
			World.Instance.modifyTerrain.OnItemChange(item, added: false);
		}
		if (!ignoreData)
		{
			World.Instance.modifyTerrain.voxelObject.SetVoxelAtArrayPosition(ToPicaVoxelPoint(item.itemPosition), new Voxel
			{
				data = item.itemData
			}, updateChunks: true);
		}
		design.RemoveItem(item);
	}

	/// <summary>
	/// Scans from the end, so the last item at the point is taken. Its data byte is read before
	/// removal and returned, or null if no item is there.
	/// </summary>
	public override byte? RemoveItemAtPoint(PicaVoxelPoint point, bool ignoreData)
	{
		DesignInfo design = ShapeManager.Instance.GetDesign();
		for (int i = design.gameData.items.Count - 1; i >= 0; i--)
		{
			DataModel.Item item = design.gameData.items[i];
			if (point == ToPicaVoxelPoint(item.itemPosition))
			{
				RemoveItemObjectAtPosition(point);
				byte itemData = item.itemData;
				RemoveItem(design, item, ignoreData, batch: false);
				World.Instance.modifyTerrain.voxelObject.UpdateAllChunks();
				return itemData;
			}
		}
		return null;
	}

	/// <summary>
	/// Positions are truncated to integers before comparing. The first match wins, and null means
	/// the cell is empty.
	/// </summary>
	public override DataModel.Item GetItemAtPoint(PicaVoxelPoint point)
	{
		foreach (DataModel.Item item in ShapeManager.Instance.GetDesign().gameData.items)
		{
			if (point == ToPicaVoxelPoint(item.itemPosition))
			{
				return item;
			}
		}
		return null;
	}

	public override ItemObject GetItemObjectAtPoint(PicaVoxelPoint point)
	{
		foreach (ItemObject item in _itemObjects)
		{
			if (item.ContainsPoint(point))
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// Uses the same truncated comparison as GetItemAtPoint.
	/// </summary>
	public override bool ItemExistsAtPoint(PicaVoxelPoint point)
	{
		foreach (DataModel.Item item in ShapeManager.Instance.GetDesign().gameData.items)
		{
			if (point == ToPicaVoxelPoint(item.itemPosition))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Destroys and removes only the last wrapper containing the point.
	/// </summary>
	private void RemoveItemObjectAtPosition(PicaVoxelPoint point)
	{
		for (int i = _itemObjects.Count - 1; i >= 0; i--)
		{
			if (_itemObjects[i].ContainsPoint(point))
			{
				UnityEngine.Object.DestroyImmediate(_itemObjects[i].itemObj);
				_itemObjects.RemoveAt(i);
				break;
			}
		}
	}

	/// <summary>
	/// Zeroes the score and restores the cached camera with -Z as up. Zombies are reset, every
	/// wrapper is reactivated and the timer restarts.
	/// </summary>
	public override void ResetPlay(bool restartTimer)
	{
		GameScore = 0;
		if (_cacheCamPos.HasValue)
		{
			ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = _cacheCamPos.Value;
		}
		if (_cacheCamTargetPos.HasValue)
		{
			ReferenceManagerSplash.Instance.editorShapesCamera.transform.LookAt(_cacheCamTargetPos.Value, new Vector3(0f, 0f, -1f));
		}
		UpdateJumps();
		ResetZombies();
		foreach (ItemObject itemObject in _itemObjects)
		{
			itemObject.itemObj.SetActive(value: true);
		}
		_timer = 0f;
		_counting = true;
	}

	/// <summary>
	/// An occupied cell is left unchanged, except that a click (not a drag) on a Zombie turns it
	/// 90°. Either way the method returns before saving.
	/// </summary>
	public override void PlaceItem(Voxel voxel, Vector3 worldPosition, PicaVoxelPoint arrayPoint, ItemType itemType, bool dragging)
	{
		DesignInfo design = ShapeManager.Instance.GetDesign();
		DataModel.Item item = null;
		DataModel.Item itemOfType = design.GetItemOfType(itemType);
		foreach (DataModel.Item existingItem in design.gameData.items)
		{
			if (existingItem.itemPosition.x == (float)arrayPoint.X && existingItem.itemPosition.y == (float)arrayPoint.Y && existingItem.itemPosition.z == (float)arrayPoint.Z)
			{
				if (existingItem.itemType == ItemType.Zombie && !dragging)
				{
					existingItem.itemValue++;
					if (existingItem.itemValue > 3)
					{
						existingItem.itemValue = 0;
					}
					_itemObjects.Where((ItemObject x) => x.ContainsPoint(arrayPoint)).FirstOrDefault().itemObj.transform.Rotate(Vector3.back, 90f);
				}
				return;
			}
		}
		switch (itemType)
		{
		// These types allow one instance per design: the existing one, captured before the loop,
		// is removed with its voxel data restored before the new one is added.
		case ItemType.StartMarker:
		case ItemType.EndMarker:
		case ItemType.CameraMovement:
		case ItemType.CameraLook:
		case ItemType.Quiz:
		case ItemType.Timer:
			if (itemOfType != null)
			{
				RemoveItem(design, itemOfType, ignoreData: false, batch: false);
			}
			item = new DataModel.Item();
			item.itemType = itemType;
			item.itemPosition = ToSerializableVector(arrayPoint);
			item.itemData = voxel.data;
			design.gameData.items.Add(item);
			World.Instance.modifyTerrain.OnItemChange(item, added: true);
			break;
		case ItemType.SpawnJump:
			item = new DataModel.Item();
			item.itemType = itemType;
			item.itemPosition = ToSerializableVector(arrayPoint);
			// A voxel `_data` of 0 falls back to the selected colour.
			item.itemData = ((voxel._data != 0) ? voxel._data : ((byte)VoxelPersistance.SelectedColor));
			design.gameData.items.Add(item);
			World.Instance.modifyTerrain.OnItemChange(item, added: true);
			break;
		default:
			item = new DataModel.Item();
			item.itemType = itemType;
			item.itemPosition = ToSerializableVector(arrayPoint);
			item.itemData = ((voxel._data != 0) ? voxel._data : ((byte)VoxelPersistance.SelectedColor));
			design.gameData.items.Add(item);
			World.Instance.modifyTerrain.OnItemChange(item, added: true);
			break;
		}
		// After saving, every item in the design is placed again through CreateItems.
		design.SaveMetadata();
		CreateItems(design.gameData.items);
	}

	/// <summary>
	/// Casting truncates toward zero: 2.9 becomes 2 and -0.5 becomes 0.
	/// </summary>
	public static PicaVoxelPoint ToPicaVoxelPoint(DataModel.SerializableVector3 serializedVector)
	{
		return new PicaVoxelPoint((int)serializedVector.x, (int)serializedVector.y, (int)serializedVector.z);
	}

	/// <summary>
	/// Integer voxel coordinates become floats exactly.
	/// </summary>
	public static DataModel.SerializableVector3 ToSerializableVector(PicaVoxelPoint point)
	{
		return new DataModel.SerializableVector3(point.X, point.Y, point.Z);
	}

	public static DataModel.SerializableVector3 ToSerializableVector(Vector3 v)
	{
		return new DataModel.SerializableVector3(v.x, v.y, v.z);
	}

	public static Vector3 FromSerializableVector(DataModel.SerializableVector3 v)
	{
		return new Vector3(v.x, v.y, v.z);
	}
}
}
