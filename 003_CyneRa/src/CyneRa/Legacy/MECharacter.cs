/*
 * Drives a non-player character that loads an avatar look, speaks lines read from dialogue text
 * files, and turns to face the player while they talk. InitCharacter picks the look from a cached
 * or loaded design, a network request or nothing, and moves _loadState toward Spawned. Part
 * tracking calls FullyLoaded once the last part is in. Engaging runs from Engage or EngageInGame
 * through HasApproached and ZoomedIn, which starts speech; Update checks distances each frame, and
 * Disengage restores the camera. The talk button is tracked in _talkButtonState, so each show adds
 * one click listener and each hide removes it.
 */
using System;
using IEnumerableExtension = Custom.Tool.IEnumerableExtension;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataModel;
using DG.Tweening;
using CyneRa.Legacy.MiniGameKit;
using CyneRa.Legacy.OldPlanet;
using SmartLocalization;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace CyneRa.Legacy
{
	public class MECharacter : Hero
	{
		/// <summary>
		/// InitCharacter reads this: ManualTrigger skips loading entirely, None spawns at once with
		/// no look, UserId fills lookUid from the cached character list and may ask for user info,
		/// and LookUid previews the design named by lookUid.
		/// </summary>
		public enum LoadType
		{
			None,
			UserId,
			LookUid,
			ManualTrigger
		}

		/// <summary>
		/// Values are ordered and compared with &gt;=: LoadingUser is set in InitCharacter,
		/// LoadingAvatar in PreviewAvatarDesign, ApplyingAvatar in LoadDataOnAvatar and Randomise,
		/// and Spawned in FullyLoaded or the offline fallback. Reset returns it to Empty.
		/// </summary>
		private enum LoadState
		{
			Empty,
			LoadingUser,
			LoadingAvatar,
			ApplyingAvatar,
			Spawned
		}

		/// <summary>
		/// Ordered as well: IsEngaged is true for any state past NotEngaged, and Update rotates
		/// both characters for Zooming and Engaged.
		/// </summary>
		private enum EngageState
		{
			NotEngaged,
			Approaching,
			Zooming,
			Engaged
		}

		/// <summary>
		/// ShowTalkButton acts only from Hiding or Hidden, and HideTalkButton only from Showing or
		/// Shown. This keeps the click listener from being added twice.
		/// </summary>
		private enum ButtonState
		{
			Showing,
			Shown,
			Hiding,
			Hidden
		}

		[Header("MECharacter")]
		[Space(20f)]
		public bool guide;

		public LoadType loadType;

		public string lookUid;

		public int userId;

		public string username;

		public Transform playerEngageTransform;

		public Transform focusOverride;

		public Canvas buttonCanvas;

		public Transform talkButtonParent;

		public Button talkButton;

		[HideInInspector]
		public string guid;

		/// <summary>
		/// Compared against the player's distance in Update: below it while Approaching triggers
		/// HasApproached, and above it while Engaged triggers Disengage. Set by InitCharacter and
		/// by Engage for the guide.
		/// </summary>
		[HideInInspector]
		public float engageDistance;

		/// <summary>
		/// While true, Update never disengages on distance. SetLockedTarget sets it, and the
		/// non-planet path of Disengage clears it.
		/// </summary>
		[HideInInspector]
		public bool lockEngageState;

		public bool generatesDialogue = true;

		[Header("Speech")]
		public string dialogueFileName;

		public Dialogue activeDialogue;

		/// <summary>
		/// Filled by BuildDialogues and searched by condition in GetRandomDialogueForCondition.
		/// </summary>
		private List<Dialogue> _dialogues = new List<Dialogue>();

		private LoadState _loadState;

		private ButtonState _talkButtonState = ButtonState.Hidden;

		private EngageState _engageState;

		private Hero _hero;

		/// <summary>
		/// The object this character talks to. Update reads it only while Approaching, Zooming or
		/// Engaged, so it must be set before any of those states.
		/// </summary>
		private GameObject _target;

		private Camera _targetCam;

		private Vector3 _targetCamOrigin;

		/// <summary>
		/// Stored by InitCharacter and run by FullyLoaded before the state becomes Spawned.
		/// </summary>
		private UnityAction _callback;

		private bool _autoScale;

		public bool IsEngaged => _engageState > EngageState.NotEngaged;

		public bool HasSpawned => _loadState == LoadState.Spawned;

		/// <summary>
		/// Looks up the Hero component on first use and caches it.
		/// </summary>
		public Hero Hero
		{
			get
			{
				if (_hero == null)
				{
					_hero = GetComponent<Hero>();
				}
				return _hero;
			}
		}

		public override void Awake()
		{
			base.Awake();
			// Points the talk button's FaceCamera at the planet camera, but only when both the
			// button parent and a PlanetManager exist.
			if (talkButtonParent != null && PlanetManager.Instance != null)
			{
				talkButtonParent.GetComponent<FaceCamera>().camera = PlanetManager.Instance.cam;
			}
		}

		private void Update()
		{
			if (!generatesDialogue)
			{
				return;
			}
			if ((lookAt != null) && lookAt.looking)
			{
				// With no target yet, the head follows the editor hero.
				Vector3 lookTarget = _target == null ? ReferenceManagerSplash.Instance.editorHero.transform.position : _target.transform.position;
				lookAt.lookAtTargetPosition = lookTarget;
			}
			// Inside a PlanetMaker game, Update only steers the head; approach and facing are
			// skipped.
			if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame is PlanetMaker)
			{
				return;
			}
			if (_engageState == EngageState.Approaching)
			{
				// In a GameKit game the player is the maze avatar; otherwise it is the editor
				// hero.
				Vector3 playerPosition = (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame is GameKit) ? GameMaker.Instance.ActiveGame.mazeAvatar.transform.position : ReferenceManagerSplash.Instance.editorHero.transform.position;
				if (Vector3.Distance(playerPosition, _target.transform.position) < engageDistance)
				{
					HasApproached();
					return;
				}
			}
			else if (_engageState >= EngageState.Zooming)
			{
				// A running game with an avatar uses the XY plane with -forward as up. Otherwise
				// the XZ plane is used with world up, so zeroing z or y keeps each turn flat.
				bool inRunningGame = (GameMaker.Instance.ActiveGame != null) && (GameMaker.Instance.ActiveGame.avatar != null);
				if (_engageState == EngageState.Engaged)
				{
					Vector3 playerPosition = (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame is GameKit) ? GameMaker.Instance.ActiveGame.mazeAvatar.transform.position : ReferenceManagerSplash.Instance.editorHero.transform.position;
					float playerDistance = Vector3.Distance(playerPosition, _target.transform.position);
					// Walking past engageDistance ends the talk unless the engagement is locked.
					if (!lockEngageState && playerDistance > engageDistance)
					{
						Disengage(false);
					}
				}
				// The target turns toward this character first. A Slerp factor of 3 * deltaTime is
				// about 0.05 per frame at 60 fps, so the turn eases in over several frames.
				Vector3 lookDirection = transform.position - _target.transform.position;
				if (inRunningGame)
				{
					lookDirection.z = 0;
				}
				else
				{
					lookDirection.y = 0;
				}
				Vector3 up = inRunningGame ? -Vector3.forward : Vector3.up;
				Quaternion lookRotation = Quaternion.LookRotation(lookDirection, up);
				_target.transform.rotation = Quaternion.Slerp(_target.transform.rotation, lookRotation, 3f * Time.deltaTime);
				// The direction is then reversed so this character turns toward the target in the
				// same plane.
				lookDirection = _target.transform.position - transform.position;
				if (inRunningGame)
				{
					lookDirection.z = 0;
				}
				else
				{
					lookDirection.y = 0;
				}
				Debug.DrawRay(transform.position, lookDirection * 20f, Color.blue);
				lookRotation = Quaternion.LookRotation(lookDirection, up);
				transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, 3f * Time.deltaTime);
			}
		}

		public override void OnEnable()
		{
			// Loads only while Empty, that is on the first enable or after Reset, so re-enabling a
			// spawned character keeps its look.
			if (_loadState == LoadState.Empty)
			{
				InitCharacter(null, true);
			}
		}

		private void OnDisable()
		{
			iTween.Stop(base.gameObject);
		}

		/// <summary>
		/// Records a part as pending. Duplicate uids are ignored, so each part counts once.
		/// </summary>
		public override void LoadingPart(string uid)
		{
			if (!loadingUids.Contains(uid))
			{
				loadingUids.Add(uid);
			}
		}

		/// <summary>
		/// The last removal calls FullyLoaded. A call with an unknown uid while nothing is pending
		/// also reaches a count of 0 and calls it again.
		/// </summary>
		public override void PartLoaded(string uid)
		{
			loadingUids.Remove(uid);
			if (loadingUids.Count == 0)
			{
				FullyLoaded();
			}
		}

		public override void FullyLoaded()
		{
			// The callback runs before _loadState becomes Spawned, so HasSpawned is still false
			// inside it.
			if (_callback != null)
			{
				_callback();
			}
			_loadState = LoadState.Spawned;
			if (anim != null)
			{
				anim.CrossFadeInFixedTime("Idle", 0.5f);
			}
		}

		public override void EnableAnimation()
		{
		}

		public override void SetIn3D(bool value)
		{
		}

		public void ClearDialogue()
		{
			_dialogues.Clear();
		}

		public void InitCharacter(UnityAction callback = null, bool autoScale = true)
		{
			// A ManualTrigger character loads only through direct calls such as LoadAvatarLook.
			if (loadType == LoadType.ManualTrigger)
			{
				return;
			}
			// Kept at MaxValue unless a cached entry matches userId; it is then passed to
			// GetCachedDesign.
			DateTime localUpdatedAt = DateTime.MaxValue;
			DesignInfo design;
			if (loadType == LoadType.UserId && MECharacterManager.Instance.CachedMECharacters != null)
			{
				// The loop does not stop at the first match, so when ids repeat, the last matching
				// entry sets lookUid and the name.
				foreach (Dictionary<string, object> current in MECharacterManager.Instance.CachedMECharacters)
				{
					if (int.Parse(current["MECharacterID"].ToString()) == userId)
					{
						lookUid = current["MEHeroUID"].ToString();
						localUpdatedAt = DateTime.Parse((string)current["MEHeroUpdatedAt"]);
						base.gameObject.name = current["MECharacterName"].ToString();
					}
				}
			}
			_hero = GetComponent<Hero>();
			// The returned guid tags the user-info and design-preview requests below.
			guid = MECharacterManager.Instance.RegisterCharacter(this);
			iTween.Stop(base.gameObject);
			_loadState = LoadState.LoadingUser;
			// With no look to load, the character is marked spawned at once with a fixed engage
			// distance of 3.
			if (loadType == LoadType.None)
			{
				engageDistance = 3f;
				FullyLoaded();
				return;
			}
			_callback = callback;
			_autoScale = autoScale;
			if (generatesDialogue)
			{
				// Inside a game the distance is 3. Outside, it is the gap between this character
				// and playerEngageTransform plus 10, so a gap of 5 gives 15.
				engageDistance = ((GameMaker.Instance.ActiveGame != null) ? 3f : (Vector3.Distance(playerEngageTransform.position, transform.position) + 10f));
				SetDialogues();
				// Removing the handler before adding it leaves exactly one subscription, even when
				// InitCharacter runs repeatedly.
				LanguageManager.Instance.OnChangeLanguage -= new ChangeLanguageEventHandler(OnLanguageChanged);
				LanguageManager.Instance.OnChangeLanguage += new ChangeLanguageEventHandler(OnLanguageChanged);
			}
			// DesignManager is tried first, then the cached design. The look is applied directly
			// only when its data is loaded and heroData exists.
			design = DesignManager.Instance.GetDesign(lookUid);
			if (design == null)
			{
				design = MakerAssets.Instance.GetCachedDesign(lookUid, localUpdatedAt);
			}
			if (design != null && design.isDataLoaded && design.heroData != null)
			{
				LoadDataOnAvatar(design);
				return;
			}
			if (SocialManager.Instance.m_bIsConnectedToInternet)
			{
				// Online, a UserId character asks for user info, routed through the manager object
				// and guid; other types preview the design by uid.
				if (loadType == LoadType.UserId)
				{
					SocialManager.Instance.GetUserInfo(userId, MECharacterManager.Instance.gameObject, guid);
					return;
				}
				PreviewAvatarDesign(lookUid, username, DateTime.MinValue);
				return;
			}
			else
			{
				// Offline, the design is previewed only if a cached copy exists; otherwise the
				// character counts as spawned with no look and plays Idle.
				if (MakerAssets.Instance.GetCachedDesign(lookUid, DateTime.MinValue) != null)
				{
					PreviewAvatarDesign(lookUid, username, DateTime.MinValue);
					return;
				}
				_loadState = LoadState.Spawned;
				anim.Play("Idle");
				return;
			}
		}

		public void LoadAvatarLook(string lookUid)
		{
			// A repeated request for the look already loading or applied is ignored.
			if (this.lookUid == lookUid && _loadState >= LoadState.LoadingAvatar)
			{
				return;
			}
			loadType = LoadType.LookUid;
			// The literal "random" builds a look locally instead of fetching a design.
			if (lookUid == "random")
			{
				Randomise();
				return;
			}
			PreviewAvatarDesign(lookUid, "", DateTime.MinValue);
		}

		private void Randomise()
		{
			DataModelHero heroData = new DataModelHero();
			// Each color channel is drawn from 0.4 to 1.
			Color skinColor = new Color(Random.Range(0.4f, 1f), Random.Range(0.4f, 1f), Random.Range(0.4f, 1f));
			heroData.skinColor = DataModelShape.Color32ToSerializableColor(skinColor);
			Color hairColor = new Color(Random.Range(0.4f, 1f), Random.Range(0.4f, 1f), Random.Range(0.4f, 1f));
			heroData.hairColor = DataModelShape.Color32ToSerializableColor(hairColor);
			heroData.parts = new List<DataHeroPartSetup>();
			// Mesh types are taken from the integer values 100 to 108, nine slots in all.
			for (int i = 100; i < 109; i++)
			{
				MeshType meshType = (MeshType)i;
				// Slots up to Hair are always filled. Later slots pass when a roll in 0 to 99 is
				// below 50, which is half the time.
				float chancePercent = (meshType <= MeshType.Hair) ? 100f : 50f;
				int roll = Random.Range(0, 100);
				if (roll < chancePercent)
				{
					string randomMeshUidInSlot = HeroEditor.Instance.GetRandomMeshUidInSlot(meshType);
					// A slot with no mesh uid is left out of the parts list.
					if (!string.IsNullOrEmpty(randomMeshUidInSlot))
					{
						DataHeroPartSetup heroPartData = new DataHeroPartSetup();
						heroPartData.meshUID = randomMeshUidInSlot;
						heroPartData.meshUserId = -1;
						heroData.parts.Add(heroPartData);
					}
				}
			}
			_loadState = LoadState.ApplyingAvatar;
			HeroEditor.Instance.LoadHeroDataOnHero(_hero, heroData, false);
		}

		private void OnLanguageChanged(LanguageManager thisLanguageManager)
		{
			// Rebuilds the dialogues in the new language.
			_dialogues.Clear();
			SetDialogues();
		}

		public void ShowTalkButton()
		{
			if (talkButton != null && (_talkButtonState == ButtonState.Hiding || _talkButtonState == ButtonState.Hidden))
			{
				_talkButtonState = ButtonState.Showing;
				// A running tween is killed so it cannot finish and overwrite the new state. The
				// scale starts at zero so the OutBack ease grows it to full size over 0.66 s.
				ShortcutExtensions.DOKill(talkButtonParent.transform);
				talkButtonParent.transform.localScale = Vector3.zero;
				talkButtonParent.gameObject.SetActive(true);
				ShortcutExtensions.DOScale(talkButtonParent.transform, Vector3.one, 0.66f).SetEase(Ease.OutBack).OnComplete(TalkButtonShown);
				Script script = GetComponent<Script>();
				// Added here and removed in HideTalkButton, so the Script component's handler is
				// attached only while the button is up.
				talkButton.onClick.AddListener(script.TalkButtonPressed);
			}
		}

		private void TalkButtonShown()
		{
			_talkButtonState = ButtonState.Shown;
		}

		public void HideTalkButton()
		{
			if (talkButton != null && (_talkButtonState == ButtonState.Showing || _talkButtonState == ButtonState.Shown))
			{
				_talkButtonState = ButtonState.Hiding;
				ShortcutExtensions.DOKill(talkButtonParent.transform);
				// Shrinks over 0.33 s; DisableTalkButton then deactivates it and marks it Hidden.
				ShortcutExtensions.DOScale(talkButtonParent.transform, Vector3.zero, 0.33f).SetEase(Ease.InCubic).OnComplete(DisableTalkButton);
				Script script = GetComponent<Script>();
				talkButton.onClick.RemoveListener(script.TalkButtonPressed);
			}
		}

		private void DisableTalkButton()
		{
			talkButtonParent.gameObject.SetActive(false);
			_talkButtonState = ButtonState.Hidden;
		}

		private void SetDialogues()
		{
			string languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
			// The downloaded file is named by language, dialogue file name and userId, for example
			// en_guide_12.txt.
			FileInfo fileInfo = new FileInfo(MakerAssets.PATH_DIALOGUES + languageCode + "_" + dialogueFileName + "_" + userId + ".txt");
			if (SocialManager.Instance.m_bIsConnectedToInternet)
			{
				// Its write time is sent with the update request. The request goes out whether or
				// not the file already exists.
				SocialManager.Instance.GetUpdatedDialogue(dialogueFileName + "_" + userId, fileInfo.LastWriteTimeUtc, HandleSocialEvents.Instance.gameObject);
			}
			// A local file takes priority. Otherwise the bundled resource named by language and
			// dialogue name only, without userId, is used.
			if (fileInfo.Exists)
			{
				StreamReader streamReader = new StreamReader(fileInfo.FullName);
				string fileText = streamReader.ReadToEnd();
				streamReader.Close();
				BuildDialogues(fileText);
				return;
			}
			TextAsset textAsset = (TextAsset)Resources.Load("dialogues/" + languageCode + "_" + dialogueFileName, typeof(TextAsset));
			if (textAsset)
			{
				BuildDialogues(textAsset.text);
			}
		}

		/// <summary>
		/// Each non-empty line without a colon names a Dialogue.Condition and starts a new
		/// dialogue. Each line with a colon becomes a node of the current one. For example, Default
		/// followed by two node lines yields one Default dialogue of two nodes. An unknown
		/// condition name makes Enum.Parse throw.
		/// </summary>
		public void BuildDialogues(string fileText)
		{
			_dialogues.Clear();
			List<string> lines;
			// Any carriage return means the file is split on CRLF; otherwise it is split on LF.
			if (fileText.Contains("\r"))
			{
				lines = new List<string>(fileText.Split(new string[]
				{
					"\r\n"
				}, StringSplitOptions.None));
			}
			else
			{
				lines = new List<string>(fileText.Split('\n', StringSplitOptions.None));
			}
			Dialogue dialogue = new Dialogue();
			foreach (string item in lines)
			{
				if (!string.IsNullOrEmpty(item))
				{
					if (!item.Contains(":"))
					{
						// A dialogue is kept only when it has nodes, so the empty one made before
						// the first header is dropped.
						if (dialogue.nodes.Count > 0)
						{
							_dialogues.Add(dialogue);
						}
						dialogue = new Dialogue();
						dialogue.condition = (Dialogue.Condition)Enum.Parse(typeof(Dialogue.Condition), item);
					}
					else
					{
						Dialogue.DialogueNode dialogueNode = ParseLine(item);
						if (dialogueNode == null)
						{
							// IndexOf returns the first identical line, so a repeated line reports
							// the line number of its earliest copy.
							Debug.LogError("parsing dialogue file " + dialogueFileName + " failed with an incorrect number of arguments on line " + (lines.IndexOf(item) + 1).ToString());
						}
						else
						{
							dialogue.nodes.Add(dialogueNode);
						}
					}
				}
			}
			// The last dialogue is added even with no nodes; an empty file leaves one empty
			// dialogue.
			_dialogues.Add(dialogue);
		}

		/// <summary>
		/// A line splits on colons into type, text and next node indexes. For example, a line such
		/// as Type:Hi {text|username}:2:3 gives the text Hi plus the trimmed username, and next
		/// indexes 2 and 3. A colon inside the text would shift every later field.
		/// </summary>
		private Dialogue.DialogueNode ParseLine(string line)
		{
			string[] fields = line.Split(':', StringSplitOptions.None);
			string text = fields[1];
			string animName = string.Empty;
			bool animAll = false;
			int unlockValue = -1;
			Dialogue.DialogueNode.NodeType nodeType;
			List<Dialogue.DialogueNode.Button> buttons = null;
			// Button nodes carry their buttons in braces: label,colour,icon,width,height,callback
			// and an optional target, with buttons separated by |.
			if (fields[0].StartsWith("Buttons"))
			{
				nodeType = Dialogue.DialogueNode.NodeType.Buttons;
				buttons = new List<Dialogue.DialogueNode.Button>();
				int braceStart = fields[0].IndexOf('{');
				int braceEnd = fields[0].IndexOf('}');
				string[] buttonSpecs = fields[0].Substring(braceStart + 1, braceEnd - (braceStart + 1)).Split('|', StringSplitOptions.None);
				for (int i = 0; i < buttonSpecs.Length; i++)
				{
					string[] buttonFields = buttonSpecs[i].Split(',', StringSplitOptions.None);
					Dialogue.DialogueNode.Button button = default(Dialogue.DialogueNode.Button);
					button.label = buttonFields[0];
					button.backgroundColour = buttonFields[1];
					button.iconName = buttonFields[2];
					button.iconWidth = int.Parse(buttonFields[3]);
					button.iconHeight = int.Parse(buttonFields[4]);
					button.callback = buttonFields[5];
					// With exactly six fields the callback target is empty.
					if (buttonFields.Length == 6)
					{
						button.callbackTarget = "";
					}
					else
					{
						button.callbackTarget = buttonFields[6];
					}
					button.index = i;
					buttons.Add(button);
				}
			}
			else
			{
				nodeType = (Dialogue.DialogueNode.NodeType)Enum.Parse(typeof(Dialogue.DialogueNode.NodeType), fields[0]);
			}
			// Each {kind|value} tag is cut from the text. Username tags insert the trimmed name,
			// upper-cased for USERNAME. Anim and anim_all set the animation, and anim_all also
			// sets animAll. Unlock parses an integer. Any other tag is removed and nothing is
			// inserted.
			while (text.Contains("{"))
			{
				int tagStart = text.IndexOf('{');
				int tagEnd = text.IndexOf('}');
				string[] tagParts = text.Substring(tagStart + 1, tagEnd - (tagStart + 1)).Split('|', StringSplitOptions.None);
				string replacement = string.Empty;
				if (tagParts[0] == "text")
				{
					if (tagParts[1] == "username")
					{
						replacement = SocialManager.Instance.m_sUsername.Trim();
					}
					else if (tagParts[1] == "USERNAME")
					{
						replacement = SocialManager.Instance.m_sUsername.Trim().ToUpper();
					}
				}
				else if (tagParts[0] == "anim")
				{
					animName = tagParts[1];
				}
				else if (tagParts[0] == "anim_all")
				{
					animName = tagParts[1];
					animAll = true;
				}
				else if (tagParts[0] == "unlock")
				{
					unlockValue = int.Parse(tagParts[1]);
				}
				// Replace removes every identical copy of the tag at once.
				text = text.Replace(text.Substring(tagStart, tagEnd - tagStart + 1), replacement);
			}
			// Every field after the text is a next index, so a two-field line gets an empty array.
			int[] nextIndexes = new int[fields.Length - 2];
			for (int j = 0; j < nextIndexes.Length; j++)
			{
				nextIndexes[j] = int.Parse(fields[j + 2]);
			}
			Dialogue.DialogueNode dialogueNode = new Dialogue.DialogueNode
			{
				nodeType = nodeType,
				text = text,
				animName = animName,
				animAll = animAll,
				unlockValue = unlockValue,
				nextIndexes = nextIndexes
			};
			if (nodeType == Dialogue.DialogueNode.NodeType.Buttons)
			{
				dialogueNode.buttons = buttons.ToArray();
			}
			return dialogueNode;
		}

		public void PreviewAvatarDesign(string uid, string username, DateTime avatarUpdatedAt)
		{
			lookUid = uid;
			this.username = username;
			// The coroutine runs on the manager, so it is tied to the manager's lifetime rather
			// than this object's.
			MECharacterManager.Instance.StartCoroutine(SocialManager.Instance.PreviewDesign(lookUid, avatarUpdatedAt, HandleSocialEvents.Instance.gameObject, true, false, guid));
			_loadState = LoadState.LoadingAvatar;
		}

		public void LoadDataOnAvatar(DesignInfo design)
		{
			// Applies the design's hero data to this character.
			_loadState = LoadState.ApplyingAvatar;
			HeroEditor.Instance.LoadHeroDataOnHero(_hero, design.heroData, false);
		}

		public void Reset()
		{
			// Does nothing while Empty. Otherwise it clears the look and dialogue and returns to
			// Empty, so the next OnEnable loads again.
			if (_loadState == LoadState.Empty)
			{
				return;
			}
			Clear(false);
			_loadState = LoadState.Empty;
			ClearDialogue();
		}

		public void Engage(GameObject target)
		{
			// Ignored while any engagement is running.
			if (_engageState > EngageState.NotEngaged)
			{
				return;
			}
			_engageState = EngageState.Approaching;
			_target = target;
			_targetCam = IsoWorld.Instance.isoWorldCamera;
			_targetCamOrigin = _targetCam.transform.position;
			// During early onboarding the guide sends the player to an onboarding spot. The engage
			// distance is widened to the gap to that spot plus 10, so arriving there counts as
			// close enough.
			if (guide && Onboarding.Instance.phase < Onboarding.Phase.UnlockWorldIntro)
			{
				Vector3 guideEngagePosition = Onboarding.Instance.GetGuideEngagePosition();
				IsoWorld.Instance.MoveHeroToLocation(guideEngagePosition);
				engageDistance = Vector3.Distance(transform.position, guideEngagePosition) + 10f;
			}
			else
			{
				IsoWorld.Instance.MoveHeroToLocation(playerEngageTransform.position);
			}
			ChallengeManager.Instance.ClosePopupTutorials();
		}

		public void EngageInGame(GameObject target, Vector3 approachPos, string text)
		{
			// While already engaged, a new line is appended to the running dialogue unless a node
			// with the same text exists.
			if (_engageState > EngageState.NotEngaged)
			{
				Dialogue.DialogueNode newNode = ParseLine(text);
				Dialogue.DialogueNode existingNode = activeDialogue.nodes.Where((Dialogue.DialogueNode x) => x.text == newNode.text).FirstOrDefault();
				if (existingNode == null)
				{
					activeDialogue.nodes.Add(newNode);
				}
				return;
			}
			Dialogue dialogue = new Dialogue();
			dialogue.nodes.Add(ParseLine(text));
			activeDialogue = dialogue;
			_engageState = EngageState.Approaching;
			_target = target;
			_targetCam = ReferenceManagerSplash.Instance.editorShapesCamera;
			_targetCamOrigin = _targetCam.transform.position;
			// The maze avatar walks toward approachPos; Update fires HasApproached once it is
			// within engageDistance.
			GameMaker.Instance.ActiveGame.mazeAvatar.MoveToPos(approachPos);
		}

		/// <summary>
		/// Skips the approach and zoom: the character is set Engaged and speaks the single node at
		/// once.
		/// </summary>
		public void StartDialogue(string text)
		{
			Dialogue dialogue = new Dialogue();
			SetEngagedState();
			dialogue.nodes.Add(ParseLine(text));
			activeDialogue = dialogue;
			MECharacterManager.Instance.SpeakWithCharacter(this, activeDialogue.Start());
		}

		public void SetEngagedState()
		{
			_engageState = EngageState.Engaged;
		}

		private void HasApproached()
		{
			if (GameMaker.Instance.ActiveGame == null)
			{
				Vector3 focusPosition = (focusOverride == null) ? transform.position : focusOverride.position;
				if (guide && Onboarding.Instance.phase < Onboarding.Phase.UnlockWorldIntro)
				{
					focusPosition = Onboarding.Instance.GetGuideFocusPosition();
				}
				// Outside a game the orthographic camera zooms to the focus point. ZoomedIn is
				// reached through the message name passed with this object.
				CameraFader.Instance.ZoomCamera(_targetCam, focusPosition, 0.85f, _targetCam.orthographicSize, 160f, "ZoomedIn", base.gameObject, null);
			}
			else
			{
				ShortcutExtensions.DOKill(_targetCam);
				// Inside a game the field of view narrows to 26 over 0.5 s, and ZoomedIn runs when
				// the tween completes.
				ShortcutExtensions.DOFieldOfView(_targetCam, 26f, 0.5f).OnComplete(ZoomedIn);
				ShortcutExtensions.DOLookAt(_targetCam.transform, transform.position, 0.5f, AxisConstraint.None, -Vector3.forward);
			}
			if (lookAt)
			{
				lookAt.looking = true;
			}
			_target.GetComponentInChildren<Hero>().lookAt.lookAtTargetPosition = transform.position;
			_target.GetComponentInChildren<Hero>().lookAt.looking = true;
			// Zooming makes Update start turning both characters toward each other.
			_engageState = EngageState.Zooming;
		}

		/// <summary>
		/// Engages at once without walking or zooming, and the lock keeps Update from disengaging
		/// on distance.
		/// </summary>
		public void SetLockedTarget(GameObject target)
		{
			lockEngageState = true;
			_target = target;
			_targetCam = IsoWorld.Instance.isoWorldCamera;
			if (lookAt)
			{
				lookAt.looking = true;
			}
			_target.GetComponentInChildren<Hero>().lookAt.lookAtTargetPosition = transform.position;
			_target.GetComponentInChildren<Hero>().lookAt.looking = true;
			_engageState = EngageState.Engaged;
		}

		public void ZoomedIn()
		{
			_engageState = EngageState.Engaged;
			// Outside a game the dialogue is picked by condition; inside one the dialogue set by
			// EngageInGame is used.
			if (!GameMaker.Instance.ActiveGame)
			{
				activeDialogue = SetActiveDialogue();
			}
			MECharacterManager.Instance.SpeakWithCharacter(this, activeDialogue.Start());
		}

		/// <summary>
		/// Conditions are tried in priority order: onboarding phases, then offline, locked world or
		/// maze, first maze, missing rocket, waiting missions, tutorial progress and finally
		/// Default. A condition with no dialogues falls through to the next check. If no Default
		/// dialogue exists, the result is null.
		/// </summary>
		private Dialogue SetActiveDialogue()
		{
			Dialogue dialogue = null;
			if (Onboarding.Instance.phase == Onboarding.Phase.NewUserWorldIntro)
			{
				dialogue = GetRandomDialogueForCondition(Dialogue.Condition.NewUser);
			}
			if (dialogue == null && Onboarding.Instance.phase == Onboarding.Phase.WaitingForLevel3)
			{
				// More than one completed tutorial picks StartedTutorials: 2 gives
				// StartedTutorials and 1 gives NoTutorials.
				Dialogue.Condition condition = (ChallengeManager.Instance.GetNumTutorialsCompleted() > 1) ? Dialogue.Condition.StartedTutorials : Dialogue.Condition.NoTutorials;
				dialogue = GetRandomDialogueForCondition(condition);
			}
			if (dialogue == null && Onboarding.Instance.phase == Onboarding.Phase.CurriculumIntro)
			{
				dialogue = GetRandomDialogueForCondition(Dialogue.Condition.CurriculumIntro);
			}
			if (dialogue == null && Onboarding.Instance.phase == Onboarding.Phase.WaitingForCurriculum)
			{
				dialogue = GetRandomDialogueForCondition(Dialogue.Condition.WaitingForCurriculum);
			}
			if (dialogue == null && Onboarding.Instance.phase == Onboarding.Phase.UnlockWorldIntro)
			{
				Dialogue.Condition introCondition = Dialogue.Condition.WorldUnlockedIntro;
				// From the fourth intro stage on the second variants are used; users outside a
				// school get the NoSchool versions.
				if (Onboarding.Instance.currentIntroIdx > 2)
				{
					if (!UserSettings.Instance.IsSchoolUser)
					{
						introCondition = Dialogue.Condition.WorldUnlockedIntroNoSchool2;
					}
					else
					{
						introCondition = Dialogue.Condition.WorldUnlockedIntro2;
					}
				}
				else if (!UserSettings.Instance.IsSchoolUser)
				{
					introCondition = Dialogue.Condition.WorldUnlockedIntroNoSchool;
				}
				else
				{
					introCondition = Dialogue.Condition.WorldUnlockedIntro;
				}
				dialogue = GetRandomDialogueForCondition(introCondition);
			}
			if (dialogue == null && Onboarding.Instance.phase == Onboarding.Phase.AdvancedTutorialIntro)
			{
				dialogue = GetRandomDialogueForCondition(Dialogue.Condition.AdvancedTutorialIntro);
			}
			if (dialogue == null && !SocialManager.Instance.m_bIsConnectedToInternet)
			{
				dialogue = GetRandomDialogueForCondition(Dialogue.Condition.Offline);
			}
			if (dialogue == null && !SocialManager.Instance.worldAvailableForUser)
			{
				dialogue = GetRandomDialogueForCondition(Dialogue.Condition.WorldLocked);
			}
			if (dialogue == null && !SocialManager.Instance.gameZoneAvailableForUser)
			{
				dialogue = GetRandomDialogueForCondition(Dialogue.Condition.MazeLocked);
			}
			if (dialogue == null && !SocialManager.Instance.localUserInfo.hasMadeMaze)
			{
				dialogue = GetRandomDialogueForCondition(Dialogue.Condition.FirstVisitMaze);
			}
			if (dialogue == null && !Rocketship.hasRocketDesign)
			{
				dialogue = GetRandomDialogueForCondition(Dialogue.Condition.NoRocket);
			}
			if (dialogue == null && SocialManager.Instance.waitingMissions.Count > 0)
			{
				dialogue = GetRandomDialogueForCondition(Dialogue.Condition.TeacherMission);
			}
			// Once location 0 has been fetched this session, completion is counted from its
			// challenge statuses; otherwise the ChallengeManager totals are used.
			if (dialogue == null && ChallengeManager.Instance.locationsFetchedThisSession[0])
			{
				List<Challenge> challenges = MakerAssets.Instance.GetChallenges(0, SocialManager.Instance.curriculum);
				int completedCount = 0;
				for (int i = 0; i < challenges.Count; i++)
				{
					if (challenges[i].Status == "complete")
					{
						completedCount++;
					}
				}
				// Zero or one complete gives NoTutorials; fewer than all gives StartedTutorials;
				// all complete gives FinishedTutorials. An empty list with completedCount 0 hits NoTutorials
				// first.
				if (completedCount <= 1)
				{
					dialogue = GetRandomDialogueForCondition(Dialogue.Condition.NoTutorials);
				}
				if (dialogue == null && completedCount < challenges.Count)
				{
					dialogue = GetRandomDialogueForCondition(Dialogue.Condition.StartedTutorials);
				}
				if (dialogue == null && completedCount == challenges.Count)
				{
					dialogue = GetRandomDialogueForCondition(Dialogue.Condition.FinishedTutorials);
				}
			}
			else if (dialogue == null)
			{
				// Same thresholds on the running totals: 3 of 5 complete gives StartedTutorials,
				// and 5 of 5 gives FinishedTutorials.
				if (ChallengeManager.Instance.tutorialsComplete <= 1)
				{
					dialogue = GetRandomDialogueForCondition(Dialogue.Condition.NoTutorials);
				}
				if (dialogue == null && ChallengeManager.Instance.tutorialsComplete < ChallengeManager.Instance.totalTutorials)
				{
					dialogue = GetRandomDialogueForCondition(Dialogue.Condition.StartedTutorials);
				}
				if (dialogue == null && ChallengeManager.Instance.tutorialsComplete == ChallengeManager.Instance.totalTutorials)
				{
					dialogue = GetRandomDialogueForCondition(Dialogue.Condition.FinishedTutorials);
				}
			}
			if (dialogue == null)
			{
				dialogue = GetRandomDialogueForCondition(Dialogue.Condition.Default);
			}
			return dialogue;
		}

		private Dialogue GetRandomDialogueForCondition(Dialogue.Condition condition)
		{
			// Picks uniformly among dialogues with this condition; the integer Random.Range
			// excludes its upper bound, so every index 0 to Count-1 can come up.
			List<Dialogue> matching = IEnumerableExtension.ToList(from x in _dialogues
			where x.condition == condition
			select x);
			if (matching.Count > 0)
			{
				return matching[Random.Range(0, matching.Count)];
			}
			return null;
		}

		/// <summary>
		/// Does nothing when not engaged. In every other case it ends in NotEngaged, and instant is
		/// passed only to HideSpeech.
		/// </summary>
		public void Disengage(bool instant = false)
		{
			if (_engageState == EngageState.NotEngaged)
			{
				return;
			}
			MECharacterManager.Instance.HideSpeech(instant);
			// The planet path plays the selected item's animation, deselects the item and unpauses
			// the avatar, and leaves the camera and look-at settings as they are.
			if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame is PlanetMaker)
			{
				string animationForItem = PlanetManager.Instance.planetMaker.GetAnimationForItem(PlanetManager.Instance.selectedPlacedItem.Value.itemData);
				if (!string.IsNullOrEmpty(animationForItem))
				{
					PlayAnimation(animationForItem, 0f);
				}
				PlanetManager.Instance.DeselectItemObject();
				PlanetManager.Instance.avatarMovement.UnpauseAvatar();
			}
			else
			{
				// The camera is restored only if the zoom had started; a player still approaching
				// has not moved it.
				if (_engageState >= EngageState.Zooming)
				{
					if (GameMaker.Instance.ActiveGame == null)
					{
						// Leaving the guide during an intro phase moves onboarding to its next
						// stage.
						if (Onboarding.Instance.phase == Onboarding.Phase.NewUserWorldIntro || Onboarding.Instance.phase == Onboarding.Phase.CurriculumIntro || Onboarding.Instance.phase == Onboarding.Phase.AdvancedTutorialIntro || Onboarding.Instance.phase == Onboarding.Phase.UnlockWorldIntro)
						{
							Onboarding.Instance.NextIntroStage();
						}
						// The iso camera zooms back to the world camera target and size.
						CameraFader.Instance.ZoomCamera(_targetCam, IsoWorld.Instance.IsoCameraTarget.position, 0.85f, _targetCam.orthographicSize, IsoWorld.Instance.IsoCameraSize, "", null, null);
					}
					else
					{
						ShortcutExtensions.DOKill(_targetCam);
						// In a game the field of view returns to 60, and the camera moves and
						// turns back to the GameKit's position and target over 0.85 s.
						ShortcutExtensions.DOFieldOfView(_targetCam, 60f, 0.85f);
						GameKit gameKit = GameMaker.Instance.ActiveGame as GameKit;
						Vector3 cameraPosition = gameKit.GetCameraPosition();
						Vector3 cameraTarget = gameKit.GetCameraTarget();
						_targetCam.transform.DOMove(cameraPosition, 0.85f);
						Quaternion lookRotation = Quaternion.LookRotation(cameraTarget - cameraPosition, -Vector3.forward);
						_targetCam.transform.DORotateQuaternion(lookRotation, 0.85f);
					}
				}
				if (lookAt)
				{
					lookAt.looking = false;
				}
				_target.GetComponent<Hero>().lookAt.looking = false;
				if (GameMaker.Instance.ActiveGame != null)
				{
					if (GameMaker.Instance.ActiveGame.mazeAvatar != null)
					{
						GameMaker.Instance.ActiveGame.mazeAvatar.locked = false;
					}
					// Talking to this character counts as completing it in a GameKit game.
					if (GameMaker.Instance.ActiveGame is GameKit)
					{
						(GameMaker.Instance.ActiveGame as GameKit).ItemIsComplete(base.gameObject, true, "");
					}
				}
				lockEngageState = false;
			}
			_engageState = EngageState.NotEngaged;
		}

		public void MoveTo(Vector3 target)
		{
			// The agent is enabled first because a disabled NavMeshAgent cannot take a
			// destination.
			avatarMovement.enabled = true;
			navMeshAgent.enabled = true;
			navMeshAgent.SetDestination(target);
		}

		public void ReachedTrainingLab()
		{
			// Turns over one second to match the training character's default orientation.
			base.transform.DORotate(IsoWorld.Instance.trainingCharacterDefaultTrans.eulerAngles, 1f, RotateMode.Fast);
		}

		private void OnDestroy()
		{
			// Removing the character from the manager and dropping the language handler leaves
			// neither holding a destroyed object.
			MECharacterManager.Instance.UnregisterCharacter(this);
			if (LanguageManager.HasInstance)
			{
				LanguageManager.Instance.OnChangeLanguage -= new ChangeLanguageEventHandler(OnLanguageChanged);
			}
		}

		public void PlayAnimation(string animName, float delay = 0f)
		{
			// Cross-fades over 0.4 s; the state name must exist in the animator.
			anim.CrossFadeInFixedTime(animName, 0.4f);
		}

		/// <summary>
		/// Plays the state for a single frame and then disables the animator, freezing the
		/// character on that pose.
		/// </summary>
		public void ShowAnimationFrame(string animation)
		{
			anim.enabled = true;
			anim.Play(animation);
			StartCoroutine("DisableAnimator");
		}

		private IEnumerator DisableAnimator()
		{
			// Waiting one frame lets the animator apply the pose before it is turned off.
			yield return null;
			anim.enabled = false;
			yield break;
		}
	}
}
