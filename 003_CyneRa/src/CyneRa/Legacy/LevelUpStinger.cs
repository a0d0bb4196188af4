/*
 * Runs the level-up celebration and the lucky-dip card reward that follows it. ShowLevelUpStinger
 * either opens the stinger and starts a chain of iTween tweens, or only refreshes the level text
 * and icon if the stinger is already open. Each tween's oncomplete callback, resolved by method
 * name on this object, starts the next step: the scale-up, then the punch, the name reveal and the
 * token drops into the money box, then a repeating pig wobble after the last token lands. For the
 * reward, DropCapsule drops a dummy card and GiveReward waits until SetMeshToAward supplies the
 * shape before it shows, flips and unlocks the real card. _meshToAward, luckyDipInProgress and
 * _card are shared across these steps, and ResetLuckyDip and Close tear them down.
 */
using System;
using System.Collections;
using DarkTonic.MasterAudio;
using CyneRa.Utilities;
using NodeCanvas.Framework;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class LevelUpStinger : MonoBehaviour
	{
		/// <summary>
		/// Assigned in Awake, so it refers to whichever instance woke last.
		/// </summary>
		public static LevelUpStinger Instance;
		public float levelNameTweenTime = 2.5f;
		public float levelUpLightMoveTime = 3f;
		public float levelUpScaleTime = 2f;
		public float levelIconRotateTime = 3f;
		public float makersTweenTime = 2f;
		public float punchRotationTime = 0.85f;
		public float starTweenTime = 3f;
		public Transform text3dParent;

		public GameObject cardPrefab;
		public GameObject cardDummyPrefab;
		public Transform cardDummyStartTransform;
		public Transform cardDummyEndTransform;
		public GameObject rootObject;
		public GameObject levelUpStingerParentObject;
		public GameObject gumballMachine;
		public GameObject uiPanel;
		public TextMesh levelNumberTextMesh;
		public TextMesh levelNameTextMesh;
		public Light levelUpLight;
		public GameObject levelIcon;
		public Renderer levelIconRenderer;

		public GameObject maskedMakerBoy;
		public GameObject maskedMakerGirl;
		public GameObject tokenPrefab;
		public Transform tokenstartTransform;
		public Transform tokenEndTransform;
		public GameObject moneyBoxObject;
		public TextMesh moneyBoxText;
		public Color pigPulseColour;
		public bool luckyDipInProgress;
		public Vector3 punchRotationAmount;
		public GameObject leftStar;
		public GameObject rightStar;

		public GameObject rewardsButton;
		public GameObject rewardsButtonCenter;
		public GameObject rewardsButtonOuter;
		public Material rewardShapeMaterial;
		public GameObject rewardTextBar;
		public TextMesh shapeNameTextMesh;
		public Transform rewardsCoinTurnPosition;
		public GameObject rewardsHandleObject;
		public GameObject capsulePrefab;
		public Transform shapePositionTransform;
		public ParticleSystem smokeExplosionParticle;
		public Transform newCoinTransform;
		public GameObject rewardsLeftArrow;
		public GameObject rewardsRightArrow;

		public GameObject boySpeechBubble;
		public UILabel boySpeechLabel;

		public GameObject tappingFinger;
		public Transform genericTappingTransform;
		public Transform signalTapTransform;
		public Transform pigTapTransform;

		/// <summary>
		/// Captured in Awake so ShowLevelUpStinger can undo the slide to x -3.5 that
		/// SwitchToRewards makes.
		/// </summary>
		private Vector3 _rootObjectInitialPosition;
		private float _rewardsButtonCenterInitialLocalYPosition;
		/// <summary>
		/// Restored by StopPigRotations so a wobble cut off mid-punch doesn't leave the pig tilted.
		/// </summary>
		private Quaternion _pigInitialLocalRotation;
		private GameObject _dummyCard;
		/// <summary>
		/// Set by SetMeshToAward and polled by GiveReward; cleared after the award or by
		/// ResetLuckyDip, which silently unlocks a mesh that was delivered but never shown.
		/// </summary>
		private DataModelMesh _meshToAward;
		private bool _showingRewards;
		/// <summary>
		/// Number of tokens dropped into the money box; the drop with the last index (count - 1)
		/// starts the pig wobble loop.
		/// </summary>
		private int _tokensToAward;

		private GameObject _card;
		private GlobalBlackboard _globalBlackboard;

		/// <summary>
		/// Uses activeInHierarchy, so this is false when a parent is inactive even if rootObject
		/// itself is active, unlike the activeSelf checks used elsewhere.
		/// </summary>
		public bool IsVisible => rootObject.activeInHierarchy;

		private void Awake()
		{
			Instance = this;
			_rootObjectInitialPosition = rootObject.transform.position;
			_rewardsButtonCenterInitialLocalYPosition = rewardsButtonCenter.transform.localPosition.y;
			_pigInitialLocalRotation = moneyBoxObject.transform.localRotation;
			LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;
			// Called once by hand so the text matching the current language is in place before any
			// change event fires.
			OnLanguageChanged(LanguageManager.Instance);
		}

		private void Start()
		{
			// Looked up in Start, so a ShowLevelUpStinger call made before Start sees null and
			// skips the planet-loading check.
			_globalBlackboard = GlobalBlackboard.Find("CyneRaBlackBoard");
		}

		/// <summary>
		/// Keeps one localized 3D text child under text3dParent and replaces it only when the first
		/// child's name lacks the language key; a clone's "(Clone)" suffix still contains the key.
		/// Example: switching to zh-HK with "english(Clone)" present destroys it and loads the
		/// chinese prefab.
		/// </summary>
		private void OnLanguageChanged(LanguageManager thisLanguageManager)
		{
			if (thisLanguageManager.CurrentlyLoadedCulture.languageCode == "zh-CHS" || thisLanguageManager.CurrentlyLoadedCulture.languageCode == "zh-HK")
			{
				if (text3dParent.childCount == 0 || !text3dParent.GetChild(0).name.Contains("chinese"))
				{
					if (text3dParent.childCount > 0)
						Destroy(text3dParent.GetChild(0).gameObject);
					var thisText = Instantiate(Resources.Load("3d_text/chinese"), text3dParent.transform.position, Quaternion.identity) as GameObject;
					// The instance is re-parented and then its local scale and position are reset,
					// so it sits at the parent's origin at unit scale.
					thisText.transform.parent = text3dParent;
					thisText.transform.localScale = Vector3.one;
					thisText.transform.localPosition = Vector3.zero;
					return;
				}
			}
			else if (thisLanguageManager.CurrentlyLoadedCulture.languageCode == "es" || thisLanguageManager.CurrentlyLoadedCulture.languageCode == "es")
			{
				if (text3dParent.childCount == 0 || !text3dParent.GetChild(0).name.Contains("spanish"))
				{
					if (text3dParent.childCount > 0)
						Destroy(text3dParent.GetChild(0).gameObject);
					var thisText = Instantiate(Resources.Load("3d_text/spanish"), text3dParent.transform.position, Quaternion.identity) as GameObject;
					thisText.transform.parent = text3dParent;
					thisText.transform.localScale = Vector3.one;
					thisText.transform.localPosition = Vector3.zero;
				}
			}
			else
			{
				//english
				if (text3dParent.childCount == 0 || !text3dParent.GetChild(0).name.Contains("english"))
				{
					if (text3dParent.childCount > 0)
						Destroy(text3dParent.GetChild(0).gameObject);
					var thisText = Instantiate(Resources.Load("3d_text/english"), text3dParent.transform.position, Quaternion.identity) as GameObject;
					thisText.transform.parent = text3dParent;
					thisText.transform.localScale = Vector3.one;
					thisText.transform.localPosition = Vector3.zero;
				}
			}
		}

		private void SetMeshToAward(DataModelMesh dataModelMesh)
		{
			// If the lucky-dip page is gone, the shape is unlocked without the card animation and
			// _meshToAward stays null.
			if (!ShapeExplorer.Instance.rootObject.activeSelf || ShapeExplorer.Instance.VisibleRightPanel != "luckyDip" || !luckyDipInProgress)
			{
				//page has been exited, simply unlock the shape silently and leave rewards page
				ShapeExplorer.Instance.SilentlyUnlockShape(dataModelMesh);
				return;
			}

			_meshToAward = dataModelMesh;

			// Looks for a local large image as .png, then as .jpg, and downloads only when neither
			// exists.
			var fileName = MakerAssets.PATH_MESHES + _meshToAward.uniqueID + "_lrg.png";
			var fi = new System.IO.FileInfo(fileName);
			if (!fi.Exists)
			{
				fi = new System.IO.FileInfo(fileName.Replace(".png", ".jpg"));
				//check for jpg
			}

			if (!fi.Exists)
			{
				//no large image stored locally, download it
				StartCoroutine("GetLuckyDipCardImage");
			}
		}

		private IEnumerator GetLuckyDipCardImage()
		{
			// The id is copied before yielding because GiveReward can clear _meshToAward or a new
			// award can replace it while the download runs.
			var meshId = _meshToAward.uniqueID;
			var location = "http://3d.shapes.example/img/mesh/" + _meshToAward.uniqueID + "_lrg.jpg";

			yield return StartCoroutine(SocialManager.Instance.LoadTexturePerformQuery(location, "", 2));
			// The query leaves its result in a shared dictionary keyed by URL; the entry is
			// removed after reading so the dictionary doesn't keep the texture.
			var tTexture2d = SocialManager.Instance.m_dRequestedTextures[location];
			SocialManager.Instance.m_dRequestedTextures.Remove(location);

			if (tTexture2d != null)
			{
				ImageCompression.EncodeJPGToFile(tTexture2d, 95, MakerAssets.PATH_MESHES + meshId + "_lrg");

				// Redraws the card only if it is still showing the mesh that was downloaded.
				if (_card != null && _card.GetComponent<Card>().dataModelMesh.uniqueID == meshId)
				{
					_card.GetComponent<Card>().ShowImage(false);
				}
			}
		}

		/// <summary>
		/// Hooked to the LevelUpCue's SoundFinished; the loop plays only if the stinger is still
		/// open when the cue ends.
		/// </summary>
		private void StartLoop()
		{
			if (rootObject.activeSelf)
				MasterAudio.PlaySoundAndForget("LevelUpLoop");
		}

		/// <summary>
		/// Oncomplete of the scale-up in ShowLevelUpStinger. The name reveal starts after 1 s and
		/// the token drops after 2.5 s, both running alongside the punch.
		/// </summary>
		private void LevelStingerTweenComplete()
		{
			iTween.PunchRotation(levelUpStingerParentObject, iTween.Hash("amount", punchRotationAmount, "time", punchRotationTime, "oncomplete", "PunchRotationComplete", "oncompletetarget", gameObject));
			StartCoroutine("RevealLevelName");
			StartCoroutine("CreateLevelTokensToDrop");
		}

		private void PunchRotationComplete()
		{
			// Settles the parent back to the identity rotation once the punch finishes.
			iTween.RotateTo(levelUpStingerParentObject, Vector3.zero, 1);
		}

		private IEnumerator RevealLevelName()
		{
			yield return new WaitForSeconds(1f);
			levelNameTextMesh.gameObject.SetActive(true);

			iTween.PunchRotation(levelNameTextMesh.gameObject, iTween.Hash("z", 8.5f, "islocal", true, "time", 1.5f));
		}

		private IEnumerator CreateLevelTokensToDrop()
		{
			//for the number of tokens to award, make as many tokens as possible to drop from token drop
			//position to money box
			yield return new WaitForSeconds(2.5f);

			// Each token is named by its index so TokenDropComplete can find the last one. With 3
			// tokens, the drops start at 2.5, 2.85 and 3.2 s and land 1 s later each, in order.
			// With 0 tokens nothing drops and the pig loop never starts.
			for (var i = 0; i < _tokensToAward; i++)
			{
				var token = Instantiate(tokenPrefab, tokenstartTransform.position, tokenPrefab.transform.rotation);
				token.name = i.ToString();

				iTween.MoveTo(token, iTween.Hash("position", tokenEndTransform.transform.position,
					"time", 1f, "easetype", "easeInQuart", "oncomplete", "TokenDropComplete", "oncompletetarget", gameObject, "oncompleteparams", token));

				yield return new WaitForSeconds(0.35f);
			}
		}

		private void TokenDropComplete(GameObject token)
		{
			MasterAudio.PlaySoundAndForget("TokenDrop");
			var tokenIndex = int.Parse(token.name);
			Destroy(token);

			// Only the last token's punch chains on to the repeating pig wobble.
			if (tokenIndex == _tokensToAward - 1)
			{
				iTween.PunchRotation(moneyBoxObject, iTween.Hash("amount", Vector3.one * 10, "time", .50f,
					"oncomplete", "StartPigRotations", "oncompletetarget", gameObject));
			}
			else
			{
				iTween.PunchRotation(moneyBoxObject, Vector3.one * 10, .50f);
			}

			// The text starts at the token total minus the award, so each landing counts it up to
			// the new total. Example: 10 tokens plus an award of 3 shows 10, then 11, 12 and 13.
			moneyBoxText.text = (int.Parse(moneyBoxText.text) + 1).ToString();
		}

		private void StartPigRotations()
		{
			// First wobble after 2 s, then one every 3 s until StopPigRotations.
			InvokeRepeating("PunchPigRotation", 2, 3);
		}

		private void PunchPigRotation()
		{
			iTween.PunchRotation(moneyBoxObject, iTween.Hash("z", 15f, "time", 1f));
		}

		private void StopPigRotations()
		{
			CancelInvoke("PunchPigRotation");
			moneyBoxObject.transform.localRotation = _pigInitialLocalRotation;
		}

		public void SwitchToRewards()
		{
			// Repeated clicks are ignored until ShowLevelUpStinger resets the flag.
			if (_showingRewards)
				return;

			_showingRewards = true;

			//set up rewards button and tween it over
			iTween.MoveTo(rewardsButtonCenter, iTween.Hash("y", 0f, "islocal", true, "time", .5f));
			// Delayed 0.51 s so the return starts just after the 0.5 s dip to y 0 finishes.
			iTween.MoveTo(rewardsButtonCenter, iTween.Hash("y", _rewardsButtonCenterInitialLocalYPosition, "islocal", true, "time", .5f, "delay", .51f));

			//tween whole object over
			iTween.MoveTo(rootObject, iTween.Hash("delay", 0.25f, "x", -3.5f, "time", 1f, "easetype", "easeInOutBack"));
			iTween.RotateTo(levelUpStingerParentObject,
				iTween.Hash("delay", 0.25f, "y", -45f, "time", 1f, "easetype", "linear"));
		}

		private void DropCapsule()
		{
			_dummyCard = Instantiate(cardDummyPrefab, cardDummyStartTransform.position, cardDummyPrefab.transform.rotation);
			// "blocker" for a voxel design, otherwise "shaper", including when there is no design.
			// Example: voxel loads "cards/card_blocker_base".
			var cardTextureLocation = ShapeManager.Instance.GetDesign() != null &&
			                          ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel ? "blocker" : "shaper";
			_dummyCard.GetComponent<Renderer>().material.SetTexture("_MainTex", Resources.Load("cards/card_" + cardTextureLocation + "_base") as Texture2D);

			//tween
			iTween.MoveTo(_dummyCard, iTween.Hash("position", cardDummyEndTransform.transform.position, "time", 0.75f,
				"easetype", "easeOutCubic", "oncomplete", "DummyCardDropped", "oncompletetarget", gameObject));
		}

		private void DummyCardDropped()
		{
			StartCoroutine("GiveReward");
		}

		private IEnumerator GiveReward()
		{
			// Polls once per frame until SetMeshToAward delivers a mesh, so the card appears 1 s
			// after both the drop and the delivery have happened.
			while (_meshToAward == null)
			{
				yield return null;
			}
			yield return new WaitForSeconds(1f);

			//animate the card growing
			_card = Instantiate(cardPrefab, shapePositionTransform.position, Quaternion.identity);
			// The dummy card is swapped for the real card at the shape position.
			Destroy(_dummyCard);

			var cardScript = _card.GetComponent<Card>();
			cardScript.luckyDip = true;
			cardScript.SetMesh(_meshToAward, false);
			// Starts the chain RotateTo y 10, then FlipCard to -180, then CardRotation's endless
			// spin.
			iTween.RotateTo(_card, iTween.Hash("y", 10, "time", 0.75f, "easetype", "easeOutSine", "oncomplete", "FlipCard", "oncompletetarget", gameObject));

			var newCategoryCreated = false;
			// Only tags owned by the current user count. The shape goes to the front of an
			// existing category list or into a new one, and user categories are refreshed only
			// when a new one was made.
			foreach (var categoryTag in _meshToAward.tagDatas)
			{				
				if (categoryTag.userID == SocialManager.Instance.m_nUserID)
				{
					// if the category already exists put the shape at its front
					if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey(categoryTag.text))
					{
						HandleSocialEvents.Instance.meshInCategoriesIds[categoryTag.text].Insert(0, _meshToAward.uniqueID);
					}
					else
					{
						// create a new category in dictionary to assist with muscle memory of just added shape appearing at front of bucket
						HandleSocialEvents.Instance.meshInCategoriesIds.Add(categoryTag.text, new System.Collections.Generic.List<string> { _meshToAward.uniqueID });
						newCategoryCreated = true;
					}
				}				
			}

			if(newCategoryCreated)
				ShapePanelManager.Instance.RefreshUserCategories();

			ShapeExplorer.Instance.UnlockShapeInGrids(_meshToAward.uniqueID, true);
			// Cleared so a later ResetLuckyDip doesn't unlock the shape a second time.
			_meshToAward = null;
			luckyDipInProgress = false;
		}

		private void FlipCard()
		{
			iTween.RotateTo(_card, iTween.Hash("y", -180, "time", 0.75f, "easetype", "easeInOutQuad", "oncomplete", "CardRotation", "oncompletetarget", gameObject));
		}

		private void CardRotation()
		{
			// The rainbow particle stays on until ResetLuckyDip stops and hides it.
			if (_card.GetComponent<Card>().dataModelMesh.rarity == "Rainbow")
			{
				ShapeExplorer.Instance.rainbowUnlockParticle.gameObject.SetActive(true);
				ShapeExplorer.Instance.rainbowUnlockParticle.Play();
			}

			// Loops until the card is destroyed by ResetLuckyDip.
			iTween.RotateBy(_card, iTween.Hash("y", 1f, "time", 10f, "easetype", "easeInOutBack", "looptype", "loop"));
		}

		private void ClearReward()
		{
			if (_dummyCard != null)
				Destroy(_dummyCard);
		}

		public void ResetLuckyDip()
		{
			// GiveReward was started by name, so this name-based stop cancels a reward still
			// waiting for its mesh.
			StopCoroutine("GiveReward");
			iTween.Stop(gumballMachine, true);
			if (_card != null)
				Destroy(_card);
			ShapeExplorer.Instance.rainbowUnlockParticle.Stop();
			ShapeExplorer.Instance.rainbowUnlockParticle.gameObject.SetActive(false);
			rewardTextBar.SetActive(false);
			rewardTextBar.transform.rotation = Quaternion.Euler(new Vector3(90f, 0f, 0f));
			gumballMachine.SetActive(true);
			ClearReward();
			// A mesh that was delivered but not yet shown is unlocked silently so the award isn't
			// lost.
			if (luckyDipInProgress && _meshToAward != null)
			{
				ShapeExplorer.Instance.SilentlyUnlockShape(_meshToAward);
				_meshToAward = null;
			}

			luckyDipInProgress = false;
		}

		public void Close(bool forcedClose = false)
		{
			SocialManager.Instance.userHasLevelledUpBefore = true;
			if (ShapeManager.Instance.isEditorEnabled)
			{
				ShapeManager.Instance.HideLoadingIndicator();
			}
			
			UserSettings.Instance.uiBlocker.SetActive(false);
			tappingFinger.SetActive(false);
			uiPanel.SetActive(false);
			ClearReward();
			rootObject.SetActive(false);
			if (ShapeManager.Instance.isEditorEnabled)
				ShapeManager.Instance.HideLoadingIndicator();
			else
				DesignManager.Instance.HideLoadingIndicator();

			if (ChallengeManager.Instance.unlockWorld)
				ChallengeManager.Instance.UnlockWorld();

			// ReachLevel is reported for every level except 3.
			if (UserSettings.Instance.userLevel != 3)
				TODOList.Instance.DidTask(TODOList.Objective.ReachLevel, UserSettings.Instance.userLevel);
			// Stops the cue and the loop started by StartLoop.
			MasterAudio.StopBus("LevelUpBus");
		}

		public void ShowLevelUpStinger(int level, string levelName, int tokensToAward, bool containsExistingProgress = false)
		{
			// While the planet module is loading, the call does nothing at all: no tokens are
			// added and no level-up is marked seen.
			if (_globalBlackboard != null && _globalBlackboard.GetVariableValue<bool>("ME_PlanetModuleLoadingStatus"))
				return;

			// A closed stinger gets the full opening; an open one only has its displayed level
			// raised.
			if (!rootObject.activeSelf)
			{
				if (ShapeManager.Instance.isEditorEnabled)
				{
					ShapeManager.Instance.ShowLoadingIndicator(true);
				}
				else
				{
					//ignore if the user isn't logged in
					if (!HandleSocialEvents.Instance.isLoggedIn)
						return;
					UserSettings.Instance.uiBlocker.SetActive(true);
				}

				_tokensToAward = tokensToAward;
				luckyDipInProgress = false;
				_showingRewards = false;
				uiPanel.SetActive(false);
				// Tokens are credited at once, while the money box shows the old count and is
				// counted up by the token drops.
				SocialManager.Instance.tokens += tokensToAward;
				UserSettings.Instance.profileSettingsTokenCountLabel.text = SocialManager.Instance.tokens.ToString();
				rootObject.transform.position = _rootObjectInitialPosition;
				// Starts from zero scale so the scale-up grows it to 1.4, and from zero rotation
				// to undo the turn made by SwitchToRewards.
				levelUpStingerParentObject.transform.localScale = Vector3.zero;
				levelUpStingerParentObject.transform.rotation = Quaternion.identity;
				moneyBoxText.text = (SocialManager.Instance.tokens - tokensToAward).ToString();
				boySpeechBubble.SetActive(false);
				levelNumberTextMesh.text = level.ToString();
				if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
				{
					levelName = ArabicSupport.ArabicFixer.Fix(levelName);
				}
				levelNameTextMesh.text = levelName;
				levelNameTextMesh.gameObject.SetActive(false);
				foreach (var levelMaterial in levelIconRenderer.materials)
				{
					// The same texture is used as the main and emission map, chosen by level
					// number. Example: level 7 loads "level_icons/lvl_7".
					levelMaterial.mainTexture = Resources.Load("level_icons/lvl_" + level.ToString()) as Texture2D;
					levelMaterial.SetTexture("_EmissionMap", Resources.Load("level_icons/lvl_" + level.ToString()) as Texture2D);
				}

				moneyBoxObject.SetActive(true);
				rewardsButton.SetActive(true);

				//enable game object
				rootObject.SetActive(true);

				//stop pig's rotating if it is still doing so
				StopPigRotations();

				iTween.ScaleTo(levelUpStingerParentObject, iTween.Hash("scale", Vector3.one * 1.4f, "time", levelUpScaleTime,
					"easetype", "easeInExpo", "oncomplete", "LevelStingerTweenComplete", "oncompletetarget", gameObject));
				iTween.RotateBy(levelIcon, iTween.Hash("y", -1, "islocal", true, "time", levelIconRotateTime, "easetype", "linear", "looptype", "loop"));

				iTween.ScaleTo(maskedMakerBoy, iTween.Hash("scale", maskedMakerBoy.transform.localScale * .95f, "time", makersTweenTime, "islocal", true, "easetype", "easeInOutQuad", "looptype", "pingPong"));
				iTween.ScaleTo(maskedMakerGirl, iTween.Hash("scale", maskedMakerGirl.transform.localScale * .95f, "time", makersTweenTime, "islocal", true, "easetype", "easeInOutQuad", "looptype", "pingPong"));

				iTween.RotateBy(leftStar, iTween.Hash("z", -1, "islocal", true, "time", starTweenTime, "easetype", "linear", "looptype", "loop"));
				iTween.RotateBy(rightStar, iTween.Hash("z", 1, "islocal", true, "time", starTweenTime, "easetype", "linear", "looptype", "loop"));

				iTween.ColorTo(rewardsButtonCenter, iTween.Hash("color", Color.red, "time", .5f, "easetype", "easeInOutCubic", "looptype", "pingPong"));
				iTween.ColorTo(rewardsButtonOuter, iTween.Hash("color", Color.red, "time", .5f, "easetype", "easeInOutCubic", "looptype", "pingPong"));

				// The light moves to its mirrored local x, starting 0.5 s before the scale-up
				// ends.
				iTween.MoveTo(levelUpLight.gameObject, iTween.Hash("x", -levelUpLight.transform.localPosition.x, "delay", levelUpScaleTime - .5f, "time", levelUpLightMoveTime, "islocal", true,
					"easetype", "easeInOutCubic"));

				//start sound fx
				var thisSoundPlayResult = MasterAudio.PlaySound("LevelUpCue");
				// PlaySound can return null, in which case the loop is never chained.
				if (thisSoundPlayResult != null)
				{
					thisSoundPlayResult.ActingVariation.SoundFinished += StartLoop;
				}

				if (ShapeManager.Instance.isEditorEnabled)
					ShapeManager.Instance.ShowLoadingIndicator(true);
				else
					DesignManager.Instance.ShowLoadingIndicator(true);
			}
			//just update the values on level up
			else
			{
				// Updates only when the new level is higher than the one shown. In this branch
				// tokensToAward is neither credited nor dropped.
				if (level > int.Parse(levelNumberTextMesh.text))
				{
					levelNumberTextMesh.text = level.ToString();
					if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
					{
						levelName = ArabicSupport.ArabicFixer.Fix(levelName);
					}
					levelNameTextMesh.text = levelName;

					foreach (var levelMaterial in levelIconRenderer.materials)
					{
						levelMaterial.mainTexture = Resources.Load("level_icons/lvl_" + level.ToString()) as Texture2D;
						levelMaterial.SetTexture("_EmissionMap", Resources.Load("level_icons/lvl_" + level.ToString()) as Texture2D);
					}

				}
			}

			// Runs for both a fresh opening and an update.
			SocialManager.Instance.UserHasSeenLevelUp(HandleSocialEvents.Instance.gameObject);

			//juuuuuuust in case
			if (level >= 3 && !SocialManager.Instance.worldAvailableForUser)
				ChallengeManager.Instance.unlockWorld = true;
		}
	}
}
