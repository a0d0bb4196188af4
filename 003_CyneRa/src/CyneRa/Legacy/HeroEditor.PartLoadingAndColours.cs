/*
 * Loads hero parts (costume, pose, sound and design-based looks) onto a Hero and keeps the
 * editor's colour, undo and shield buttons in step with what is shown. Each loader records the
 * previous part where it applies, updates the data model only for new edits (no existingPart),
 * calls heroToUse.PartLoaded and removes its key from loadingParts so LoadingPartInSlot stops
 * reporting the slot. Costume parts live on the body renderer object itself, while other parts
 * hang under slot transforms that GetPartParentTransform picks. Colour presets, skin and hair
 * colours are written to the live parts, the user hero's data and, where requested, the undo
 * stack.
 */
namespace CyneRa.Legacy {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using DataModel;
	using UnityEngine;
	
	public partial class HeroEditor : MonoBehaviour
	{
		/// <summary>
		/// Returns the uid of the costume being replaced: the renderer object's name, which the
		/// load paths set to meshUid. It returns "clear" if the editor hero had no textured or
		/// multi-material costume, and an empty string for other heroes. Outside the editor or for
		/// non-editor heroes, the hero's own renderer is used. Otherwise the editor hero's renderer
		/// and _heroMat are used.
		/// </summary>
		private string LoadCostume(Hero heroToUse, bool isInEditor, bool isEditorHero, MeshType meshType, string meshUid, DataHeroPartSetup existingPart = null)
		{
			var mesh = MeshManager.Instance.GetMeshData(meshUid);
			// MeshType names are cut after their first four characters and lowercased to build the
			// loading key prefix; HeroRightHand is spelled out as "hand". The same prefix plus
			// meshUid must be removed from loadingParts on every exit path, or LoadingPartInSlot
			// keeps reporting the slot as busy.
			var loadingKeyPrefix = (meshType != MeshType.HeroRightHand ? meshType.ToString().Substring(4).ToLower() : "hand");
			var result = string.Empty;
			var material = (!isInEditor || !isEditorHero) ? heroToUse.GetComponentInChildren<Renderer>(true).material : _heroMat;
			var renderer = (!isInEditor || !isEditorHero) ? heroToUse.GetComponentInChildren<Renderer>(true) : ReferenceManagerSplash.Instance.editorHero.GetComponentInChildren<Renderer>(true);
			if (isEditorHero)
			{
				if (material.mainTexture != null || heroToUse.GetComponentInChildren<Renderer>(true).materials.Length > 1)
				{
					result = heroToUse.GetComponentInChildren<Renderer>(true).gameObject.name;
					// Before the new costume goes on, its design overlay object in slot 7 is
					// destroyed and the data model entry is dropped.
					var costumeSlotIndex = 7;
					if (displayedParts[costumeSlotIndex] != null)
					{
						Destroy(displayedParts[costumeSlotIndex]);
						displayedParts[costumeSlotIndex] = null;
					}
					if (isInEditor)
					{
						RemoveFromDataModel(MeshType.HeroCostume);
					}
				}
				else
				{
					result = "clear";
				}
			}
			GetPartParentTransform(meshType);
			// Mesh data not yet known: the object is tagged with the uid and a fetch is queued,
			// and the loading key is cleared at once.
			if (mesh == null)
			{
				heroToUse.AddLoadingIndicator(MeshType.HeroCostume);
				var heroPart = renderer.gameObject.GetComponent<HeroPart>();
				if (heroPart == null)
				{
					heroPart = renderer.gameObject.AddComponent<HeroPart>();
				}
				heroPart.meshUid = meshUid;
				renderer.gameObject.name = meshUid;
				SocialManager.Instance.GetBasicMeshInfo(new List<string> { meshUid }, HandleSocialEvents.Instance.gameObject);
				QueueHeroPartFetch(meshUid, heroToUse, MeshType.UNDEFINED);
                loadingParts.Remove(loadingKeyPrefix + meshUid);
            }
			else
			{
				var extraTexture = mesh.GetExtraTexture();
				// A custom costume has an extra texture, either already in memory or still at a
				// URL. A regular costume has neither and takes its texture from an asset bundle.
				if (extraTexture != null || !string.IsNullOrEmpty(mesh.extraTextureUrl))
				{
					var customHeroPart = renderer.gameObject.GetComponent<HeroPart>();
					if (customHeroPart == null)
					{
						customHeroPart = renderer.gameObject.AddComponent<HeroPart>();
					}
					customHeroPart.meshUid = meshUid;
					SwitchToCustomCostumeMaterials(heroToUse, renderer);
					renderer.gameObject.name = meshUid;
					// A costume with a design gets a separate DesignDisplay object under the
					// renderer transform, stored in slot 7. OnCostumeLoaded later activates or
					// deactivates it. Edit buttons show only when the open user popup belongs to
					// this hero. The second-to-last flag is true when the mesh owner is the
					// current user.
					if (!string.IsNullOrEmpty(mesh.designUid))
					{
						var designUid = mesh.designUid;
						var partParentTransform = GetPartParentTransform(meshType, heroToUse);
						var designObject = new GameObject(meshUid);
						designObject.transform.parent = partParentTransform;
						var designDisplay = designObject.AddComponent<DesignDisplay>();
						var showButtons = PopupManager.Instance.currentUserPopup != null && PopupManager.Instance.currentUserPopup.hero == heroToUse;
						var modificationDate = mesh.modificationDate;
						var heroPartLoadingState = new HeroPartLoadingState(heroToUse, meshType, string.Empty, null);
						designDisplay.DisplayDesign(designUid, modificationDate, -1, showButtons, new DesignDisplay.DesignLoadCallback(heroPartLoadingState.LoadCompleteCallback), mesh.ownerID == SocialManager.Instance.m_nUserID, true);
						designDisplay.relatedMesh = mesh;
						designObject.AddComponent<HeroPart>().meshUid = meshUid;
						var costumeSlotIndex = 7;
						displayedParts[costumeSlotIndex] = designObject;
					}
					// The five preset colour buttons are set to flat light grey and disabled while
					// a custom costume is on.
					for (var i = 0; i < 5; i++)
					{
						presetColourButtons[i].SetColours(new Color(0.914f, 0.914f, 0.914f), new Color(0.914f, 0.914f, 0.914f));
						presetColourButtons[i].SetEnabled(false);
					}
					if (existingPart == null && isEditorHero && isInEditor)
					{
						AddToDataModel(MeshType.HeroCostume, meshUid);
					}
					// A texture already in memory is applied at once and completes the load.
					// Without one, a download coroutine starts and a loading indicator is added.
					if (extraTexture != null)
					{
                        loadingParts.Remove(loadingKeyPrefix + meshUid);
                        renderer.material.mainTexture = extraTexture;
						heroToUse.PartLoaded(meshUid);
						OnCostumeLoaded(true);
					}
					else
					{
						heroToUse.AddLoadingIndicator(MeshType.HeroCostume);
						StartCoroutine(SocialManager.Instance.LoadMeshTextureWWW(mesh.extraTextureUrl, mesh.uniqueID, null, false, heroToUse));
					}
				}
				else
				{
					SwitchToRegularCostumeMaterial(heroToUse, renderer);
                    AssetBundles.AssetBundleManager.SetSourceAssetBundleDirectoryBase();
                    // The key prefix goes to the loader, along with renderer, hero and flags.
                    StartCoroutine(assetBundleLoader.LoadTextureAsync(loadingKeyPrefix, mesh.meshName, meshUid, renderer, heroToUse, existingPart, isEditorHero));
					heroToUse.PartLoaded(meshUid);
				}
			}
			return result;
		}
		/// <summary>
		/// Switches the slot-7 design overlay between Activated and Deactivated; does nothing if no
		/// overlay exists.
		/// </summary>
		public void OnCostumeLoaded(bool succeeded)
		{
			var costumeSlotIndex = 7;
			if (displayedParts[costumeSlotIndex] != null)
			{
				displayedParts[costumeSlotIndex].GetComponent<DesignDisplay>().SetState(succeeded ? DesignDisplay.State.Activated : DesignDisplay.State.Deactivated);
			}
		}
		/// <summary>
		/// Looks up the pose by uid first, then by meshName among pose meshes, where the last match
		/// wins. An unknown pose clears the key and falls back to ClearPose. The result is the uid
		/// of the editor hero's current clip, or empty.
		/// </summary>
		private string LoadPose(Hero heroToUse, bool isInEditor, bool isEditorHero, MeshType meshType, string meshUid, DataHeroPartSetup existingPart = null)
		{
			var result = string.Empty;
			var loadingString = (meshType != MeshType.HeroRightHand ? meshType.ToString().Substring(4).ToLower() : "hand");
			var mesh = MeshManager.Instance.GetMeshData(meshUid);
			if (mesh == null)
			{
				foreach (var poseMesh in MeshManager.Instance.GetHeroMeshesForSlot(MeshType.HeroPose))
				{
					if (meshUid == poseMesh.meshName)
					{
						mesh = poseMesh;
					}
				}
			}
			if (mesh == null)
			{
                loadingParts.Remove(loadingString + meshUid);
                return ClearPose(heroToUse, isInEditor, isEditorHero);
			}
			if (isEditorHero && heroToUse.GetComponent<Animator>().GetCurrentAnimatorClipInfo(0).Length > 0)
			{
				var animatorClipInfo = heroToUse.GetComponent<Animator>().GetCurrentAnimatorClipInfo(0)[0];
				result = GetPartMeshUID(MeshType.HeroPose, animatorClipInfo.clip.name);
				if (isInEditor)
				{
					RemoveFromDataModel(MeshType.HeroPose);
				}
			}
			if (!isEditorHero)
			{
				if (heroToUse.GetComponent<Animator>())
				{
					heroToUse.GetComponent<Animator>().Play(mesh.meshName);
				}
			}
			else
			{
				// StartCoroutine runs ChangeAnimationAndUpdateColliders up to its first yield
				// straight away. ChangeAnimation therefore reads _loadingPoseInEditor while it is
				// still set, and the flag is reset before the 1.5 s wait. In 3D only animationName
				// is recorded.
				if (!heroToUse.in3d)
				{
					_loadingPoseInEditor = isInEditor;
					StartCoroutine(ChangeAnimationAndUpdateColliders(heroToUse.GetComponent<Animator>(), mesh.meshName));
					_loadingPoseInEditor = false;
				}
				heroToUse.animationName = mesh.meshName;
			}
			if (existingPart == null && isEditorHero)
			{
				AddToDataModel(MeshType.HeroPose, meshUid);
			}
			heroToUse.PartLoaded(meshUid);
			loadingParts.Remove(loadingString + meshUid);
            return result;
		}
		/// <summary>
		/// Same lookup and fallback as LoadPose, using the fixed prefix "sound" for the loading
		/// key. An unknown sound clears through ClearSound. In the editor the voice is previewed by
		/// playing voiceName + "Laugh".
		/// </summary>
		private string LoadSound(Hero heroToUse, bool isInEditor, bool isEditorHero, string meshUid, DataHeroPartSetup existingPart = null)
		{
			var result = string.Empty;
			var mesh = MeshManager.Instance.GetMeshData(meshUid);
			if (mesh == null)
			{
				foreach (var soundMesh in MeshManager.Instance.GetHeroMeshesForSlot(MeshType.HeroSound))
				{
					if (meshUid == soundMesh.meshName)
					{
						mesh = soundMesh;
					}
				}
			}
			if (mesh == null)
			{
                loadingParts.Remove("sound" + meshUid);
                return ClearSound(heroToUse, isInEditor, isEditorHero);
			}
			heroToUse.voiceName = mesh.meshName;
			if (isInEditor)
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(heroToUse.voiceName + "Laugh", 1f, null, 0f, null, null);
			}
			if (existingPart == null && isEditorHero)
			{
				AddToDataModel(MeshType.HeroSound, meshUid);
			}
			heroToUse.PartLoaded(meshUid);
			loadingParts.Remove("sound" + meshUid);
            return result;
        }
		/// <summary>
		/// Callback for a design data response: dropping the uid from activeLookRequests lets
		/// LoadLook tell a finished request from a pending one.
		/// </summary>
		public void DesignInfoReceived(Dictionary<string, object> aData)
		{
			object uid;
			if (aData.TryGetValue("DesignUID", out uid) && uid != null)
			{
				activeLookRequests.Remove(uid.ToString());
			}
		}
		/// <summary>
		/// Polls every 0.1 s until the design and its heroData exist, then builds the hero from
		/// that data. The request countdown starts at 0, so the first pass sends a request and
		/// resets it to 50. A re-request (about every 5 s) happens only if none is pending. The
		/// timeout of 200 passes ends the wait after about 20 s.
		/// </summary>
		private IEnumerator LoadLook(Hero heroToUse, bool isInEditor, bool isEditorHero, MeshType meshType, string meshUid, DataHeroPartSetup existingPart = null, string designUid = "")
		{
			var mesh = MeshManager.Instance.GetMeshData(meshUid);
			var designId = designUid != "" ? designUid : mesh.designUid;
			var design = DesignManager.Instance.GetDesign(designId);
			var timeSinceDataRequest = 0;
			var timeout = 200;
			while (design == null || design.heroData == null)
			{
				var remaining = timeSinceDataRequest - 1;
				timeSinceDataRequest = remaining;
				if (remaining <= 0)
				{
					if (!activeLookRequests.Contains(designId))
					{
						activeLookRequests.Add(designId);
						SocialManager.Instance.GetDesignData(designId);
					}
					timeSinceDataRequest = 50;
				}
				remaining = timeout - 1;
				timeout = remaining;
				if (remaining <= 0)
				{
					Debug.LogError("Could not fetch look design: " + designId);
					activeLookRequests.Remove(designId);
                    loadingParts.Remove("look" + meshUid);
                    yield break;
				}
				yield return new WaitForSeconds(0.1f);
				design = DesignManager.Instance.GetDesign(designId);
				// The design is still missing, but DesignInfoReceived has already cleared the
				// request, so the response held no data and the load is abandoned.
				if (design == null && !activeLookRequests.Contains(designId))
				{
					Debug.LogError("Design request returned but didn't give me any data for " + designId);
                    loadingParts.Remove("look" + meshUid);
                    yield break;
				}
			}
			var heroData = design.heroData;
			activeLookRequests.Remove(designId);
            loadingParts.Remove("look" + meshUid);
            LoadHeroFromData(heroData, isEditorHero, isEditorHero, isInEditor, isEditorHero, heroToUse);
		}
		/// <summary>
		/// In image-maker mode there is no wait, because ChangeAnimation jumps straight to the
		/// clip's end. Otherwise it waits 1.5 s, the same value given to CrossFade. The editor
		/// hero's mesh is then baked, but only if it carries a MeshCollider.
		/// </summary>
		public IEnumerator ChangeAnimationAndUpdateColliders(Animator anim, string animationName)
		{
			ChangeAnimation(anim, animationName);
			if (!SocialManager.Instance.isImageMaker)
			{
				yield return new WaitForSeconds(1.5f);
			}
			if (ReferenceManagerSplash.Instance.editorHero.baseModelTransform.GetComponent<MeshCollider>() != null)
			{
				BakeHeroMesh(ReferenceManagerSplash.Instance.editorHero.baseModelTransform.gameObject);
			}
		}
		/// <summary>
		/// Interactive mode plays a scale punch and a 1.5 cross-fade. It plays voice and snapshot
		/// sounds only when the shape editor is enabled during an editor pose load. Image-maker
		/// mode plays the clip on the first matching layer (-1) at normalized time 1, its last
		/// frame.
		/// </summary>
		public void ChangeAnimation(Animator anim, string animationName)
		{
			if (!SocialManager.Instance.isImageMaker)
			{
				ReferenceManagerSplash.Instance.editorHero.baseModelTransform.GetComponent<SkinnedMeshRenderer>().updateWhenOffscreen = true;
				iTween.Stop(ReferenceManagerSplash.Instance.editorHero.gameObject);
				iTween.PunchScale(ReferenceManagerSplash.Instance.editorHero.gameObject, iTween.Hash(new object[]
				{
					"amount",
					Vector3.one * 1.5f,
					"time",
					1f
				}));
				anim.CrossFade(animationName, 1.5f);
				if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled && _loadingPoseInEditor)
				{
					DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(ReferenceManagerSplash.Instance.editorHero.voiceName + "Create", 1f, null, 0f, null, null);
					DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Snapshot", 1f, null, 0f, null, null);
				}
			}
			else
			{
				anim.Play(animationName, -1, 1f);
			}
		}
		/// <summary>
		/// Slots 100–112 map to button sprites 02–14, so slot 105 gives "-07". Slot 114 shares
		/// sprite 11 with 109, 115 gives "hanger", and any other slot gives an empty string.
		/// </summary>
		public string GetSpriteNameForHeroSlot(int slot)
		{
			switch (slot)
			{
			case 100:
				return "MAK_Avatar buttons-02";
			case 101:
				return "MAK_Avatar buttons-03";
			case 102:
				return "MAK_Avatar buttons-04";
			case 103:
				return "MAK_Avatar buttons-05";
			case 104:
				return "MAK_Avatar buttons-06";
			case 105:
				return "MAK_Avatar buttons-07";
			case 106:
				return "MAK_Avatar buttons-08";
			case 107:
				return "MAK_Avatar buttons-09";
			case 108:
				return "MAK_Avatar buttons-10";
			case 109:
			case 114:
				return "MAK_Avatar buttons-11";
			case 110:
				return "MAK_Avatar buttons-12";
			case 111:
				return "MAK_Avatar buttons-13";
			case 112:
				return "MAK_Avatar buttons-14";
			case 115:
				return "hanger";
			}
			return "";
		}
		/// <summary>
		/// True only when at least one preset button is enabled and every enabled button shows the
		/// same colour on both sprites. With buttons 0 and 1 enabled, one two-tone button makes it
		/// false. With all buttons disabled it is false too.
		/// </summary>
		public bool SelectedPartHasOneColour()
		{
			for (var i = 0; i < 5; i++)
			{
				if (presetColourButtons[i].IsEnabled && presetColourButtons[i].sprites[0].color != presetColourButtons[i].sprites[1].color)
				{
					return false;
				}
			}
			for (var j = 0; j < 5; j++)
			{
				if (presetColourButtons[j].IsEnabled)
				{
					return true;
				}
			}
			return false;
		}
		public void StartCustomPartTutorial()
		{
			IsoWorld.Instance.ToggleVisibility(false);
			StartCoroutine(StartCustomPartTutorialWhenLoaded());
		}
		/// <summary>
		/// Checks every frame until owned designs have arrived and the user hero has heroData, then
		/// fires the custom-part challenge action.
		/// </summary>
		public IEnumerator StartCustomPartTutorialWhenLoaded()
		{
			while (HandleSocialEvents.Instance.isWaitingForOwnedDesigns || DesignManager.Instance.GetUserHero() == null || DesignManager.Instance.GetUserHero().heroData == null)
			{
				yield return null;
			}
			var heroCustomPartChallenge = ChallengeManager.Instance.GetHeroCustomPartChallenge();
			ChallengeManager.Instance.ChallengeActionButtonPressed(null, heroCustomPartChallenge);
		}
		public void SetSelectedParentsActiveState(bool isActive)
		{
			foreach (var selectedMarker in presetSelectedParents)
			{
				selectedMarker.SetActive(isActive);
			}
		}
		/// <summary>
		/// A shield is switched on when its action is unavailable. Undo and redo follow their stack
		/// counts, and clear and finish follow IsHeroEmpty. Nothing changes while
		/// ShapeManager.Instance is null.
		/// </summary>
		public void RefreshUndoRedoClearButtons()
		{
			if (ShapeManager.Instance != null)
			{
				foreach (var undoShield in undoButtonShields)
				{
					undoShield.SetActive(ShapeManager.Instance.shapeCanvas.undoStates.Count == 0);
				}
				foreach (var redoShield in redoButtonShields)
				{
					redoShield.SetActive(ShapeManager.Instance.shapeCanvas.redoStates.Count == 0);
				}
				var heroIsEmpty = IsHeroEmpty();
				foreach (var clearShield in clearButtonShields)
				{
					clearShield.SetActive(heroIsEmpty);
				}
				foreach (var finishShield in finishButtonShields)
				{
					finishShield.SetActive(heroIsEmpty);
				}
				// Shop is blocked for a temporary hero, when offline, during the first challenge's
				// popup tutorial, and in the pose, aura and sound slots.
				var shopBlocked = LoginManager.Instance.EditingTempHero || !SocialManager.Instance.m_bIsConnectedToInternet || (ChallengeManager.Instance.activeChallenge != null && ChallengeManager.Instance.activeChallenge.idx == 0 && PopupTutorials.Instance.PopupTutorialActive) || selectedSlot == MeshType.HeroPose || selectedSlot == MeshType.HeroAura || selectedSlot == MeshType.HeroSound;
				foreach (var shopShield in shopButtonShields)
				{
					shopShield.SetActive(shopBlocked);
				}
				looksShield.SetActive(LoginManager.Instance.EditingTempHero);
				if (selectedSlot == MeshType.HeroAura || selectedSlot == MeshType.HeroPose || selectedSlot == MeshType.HeroSound || LoginManager.Instance.EditingTempHero || (ChallengeManager.Instance.activeChallenge != null && ChallengeManager.Instance.activeChallenge.idx == 0 && PopupTutorials.Instance.PopupTutorialActive))
				{
					createPartShield.SetActive(true);
					editPartShield.SetActive(true);
					duplicatePartShield.SetActive(true);
					return;
				}
				createPartShield.SetActive(false);
				// For a costume, the uid is the renderer object's name. Duplicating needs known
				// mesh data, and editing also needs the current user to own it.
				if (selectedSlot == MeshType.HeroCostume)
				{
					var costumeUid = ReferenceManagerSplash.Instance.editorHero.baseModelTransform.name;
					var meshData = MeshManager.Instance.GetMeshData(costumeUid);
					editPartShield.SetActive(meshData == null || meshData.ownerID != SocialManager.Instance.m_nUserID);
					duplicatePartShield.SetActive(meshData == null);
					return;
				}
				// The slot's MeshType value minus 100 is its displayedParts index (HeroCostume gives 7
				// above).
				var slotIndex = (int)(selectedSlot - 100);
				duplicatePartShield.SetActive(true);
				editPartShield.SetActive(true);
				// Other slots unlock duplicate only for a displayed design part outside
				// IsRewardedPart's list. Edit is unlocked only if the current user also authored
				// that design.
				if (displayedParts[slotIndex] != null && displayedParts[slotIndex].GetComponent<DesignDisplay>() != null && !IsRewardedPart(displayedParts[slotIndex].GetComponent<DesignDisplay>().displayUid))
				{
					duplicatePartShield.SetActive(false);
					if (displayedParts[slotIndex].GetComponent<DesignDisplay>().displayedDesign != null && displayedParts[slotIndex].GetComponent<DesignDisplay>().displayedDesign.authorID == SocialManager.Instance.m_nUserID)
					{
						editPartShield.SetActive(false);
					}
				}
			}
		}
		/// <summary>
		/// Plain equality test against six fixed uids.
		/// </summary>
		private bool IsRewardedPart(string uid)
		{
			return uid == "2882de3f-1bae-42ff-8af6-a48c7ac74134" || uid == "7027aa64-da7f-47c9-90da-830974296dc7" || uid == "fe2e1a05-7078-4a6a-9c98-74aa83486883" || uid == "4f85f9aa-e310-4e52-9171-861668c3268f" || uid == "2fc1df39-e269-4267-b976-efd168578d8a" || uid == "ed9e349b-56d1-4155-9271-90ea592eedfa";
		}
		/// <summary>
		/// Prefix test over loadingParts keys of the form prefix + meshUid. While "hairabc" is
		/// loading, LoadingPartInSlot("hair") is true.
		/// </summary>
		private bool LoadingPartInSlot(string assetKey)
		{
			var result = false;
			foreach (var loadingKey in loadingParts)
			{
				if (loadingKey.StartsWith(assetKey))
				{
					result = true;
					break;
				}
			}
			return result;
		}
		/// <summary>
		/// Defaults to the editor hero. Costume and BG both resolve to the body renderer's
		/// transform, and any type not listed gives null.
		/// </summary>
		public Transform GetPartParentTransform(MeshType meshType, Hero heroToUse = null)
		{
			if (heroToUse == null)
			{
				heroToUse = ReferenceManagerSplash.Instance.editorHero;
			}
			if (meshType == MeshType.HeroBack)
			{
				return heroToUse.backTransform;
			}
			if (meshType == MeshType.HeroRightHand)
			{
				return heroToUse.rightHandTransform;
			}
			if (meshType == MeshType.HeroLeftHand)
			{
				return heroToUse.leftHandTransform;
			}
			if (meshType == MeshType.HeroAura)
			{
				return heroToUse.auraTransform;
			}
			if (meshType == MeshType.HeroBase)
			{
				return heroToUse.baseTransform;
			}
			if (meshType == MeshType.HeroCostume)
			{
				return heroToUse.GetComponentInChildren<Renderer>(true).transform;
			}
			if (meshType == MeshType.HeroHead)
			{
				return heroToUse.headTransform;
			}
			if (meshType == MeshType.HeroHair)
			{
				return heroToUse.hairTransform;
			}
			if (meshType == MeshType.HeroEye)
			{
				return heroToUse.eyeTransform;
			}
			if (meshType == MeshType.HeroNose)
			{
				return heroToUse.noseTransform;
			}
			if (meshType == MeshType.HeroMouth)
			{
				return heroToUse.mouthTransform;
			}
			if (meshType == MeshType.HeroEar)
			{
				return heroToUse.earTransform;
			}
			if (meshType == MeshType.HeroBeard)
			{
				return heroToUse.beardTransform;
			}
			if (meshType == MeshType.BG)
			{
				return heroToUse.GetComponentInChildren<Renderer>(true).transform;
			}
			return null;
		}
		private List<string> GetPartsForSlot(MeshType meshType)
		{
			return MeshManager.Instance.GetMeshIdsByType(meshType);
		}
		/// <summary>
		/// Costume parts sit on the renderer object, so only it is checked. Other slots search the
		/// slot transform and its children.
		/// </summary>
		public HeroPart GetPartInSlot(MeshType meshType)
		{
			HeroPart heroPart = null;
			var partParentTransform = GetPartParentTransform(meshType);
			if (meshType == MeshType.HeroCostume)
			{
				heroPart = partParentTransform.GetComponent<HeroPart>();
			}
			else
			{
				heroPart = partParentTransform.GetComponentInChildren<HeroPart>();
			}
			return heroPart;
		}
		/// <summary>
		/// Pressing the already selected preset opens the custom picker with its colour instead, in
		/// hair mode for hair and beard and tint mode otherwise. If any part's name contains
		/// "medusa", the hair slot is coloured like a regular part rather than with hair colours.
		/// </summary>
		public void SetColourPreset(GameObject button, bool ignoreUndo = false)
		{
			if (button.GetComponent<ColourPreset>().selected.activeInHierarchy)
			{
				var colour = button.GetComponent<ColourPreset>().sprites[0].color;
				var type = (selectedSlot == MeshType.HeroHair || selectedSlot == MeshType.HeroBeard) ? CustomColourType.AvatarHair : CustomColourType.PartTint;
				DesignManager.Instance.customColour.OpenCustomColourPicker(colour, type);
				return;
			}
			SelectColourPreset(button.GetComponent<ColourPreset>());
			var hasMedusaPart = false;
			var editorHeroParts = ReferenceManagerSplash.Instance.editorHero.GetComponentsInChildren<HeroPart>();
			foreach (var heroPart in editorHeroParts)
			{
				if (heroPart.gameObject.name.Contains("medusa"))
				{
					hasMedusaPart = true;
				}
			}
			var partInSlot = GetPartInSlot(selectedSlot);
			if (partInSlot != null || (selectedSlot == MeshType.HeroHair && !hasMedusaPart) || selectedSlot == MeshType.HeroBeard)
			{
				// The preset index is the single character after '(' in the button name, so
				// "Preset (3)" gives 3. Only indices 0–9 can be read.
				var presetIndex = int.Parse(button.name.Substring(button.name.IndexOf('(') + 1, 1));
				// Hair and beard share one hair colour. The undo entry is recorded under HeroHair
				// even for beard, and the colour is pushed to every part, the user hero data and
				// the editor hero.
				if ((selectedSlot == MeshType.HeroHair && !hasMedusaPart) || selectedSlot == MeshType.HeroBeard)
				{
					ShapeManager.Instance.AddToUndo(MeshType.HeroHair, selectedHairColour);
					selectedHairColour = hairColours[presetIndex];
					foreach (var hairPart in ReferenceManagerSplash.Instance.editorHero.GetComponentsInChildren<HeroPart>())
					{
						hairPart.SetColourSkinHair(hairColours[presetIndex], false);
					}
					var userHero = DesignManager.Instance.GetUserHero();
					if (userHero != null && userHero.heroData != null)
					{
						userHero.heroData.hairColor = DataModelShape.Color32ToSerializableColor(selectedHairColour);
					}
					ReferenceManagerSplash.Instance.editorHero.hairColour = hairColours[presetIndex];
				}
				else
				{
					// This branch runs only when partInSlot is non-null. The undo snapshot copies
					// each target colour and hue adjustment before the preset changes them.
					if (!ignoreUndo)
					{
						var undoTargetColours = new Color[partInSlot.crep.Length];
						for (var j = 0; j < undoTargetColours.Length; j++)
						{
							undoTargetColours[j] = partInSlot.crep[j].targetColor;
						}
						var undoHueAdjustments = new VacuumShaders.TextureAdjustments.Adjust_HueSaturateLightness[partInSlot.hue.Length];
						for (var k = 0; k < undoHueAdjustments.Length; k++)
						{
							undoHueAdjustments[k] = new VacuumShaders.TextureAdjustments.Adjust_HueSaturateLightness(partInSlot.hue[k]);
						}
						ShapeManager.Instance.AddToUndo(selectedSlot, undoTargetColours, undoHueAdjustments);
					}
					
					partInSlot.SetColourPreset(presetIndex);
					RefreshUndoRedoClearButtons();
				}
			}
			// The change time and sound are applied even when no part took the colour.
			var heroDesign = DesignManager.Instance.GetUserHero();
			if (heroDesign != null)
			{
				heroDesign.lastChange = DateTime.Now.Ticks;
			}
			DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("SetColour", 1f, null, 0f, null, null);
		}
		/// <summary>
		/// Leaves exactly the marker of the given preset active. If the preset is not in
		/// presetColourButtons, none is active.
		/// </summary>
		public void SelectColourPreset(ColourPreset preset)
		{
			selectedPreset = preset;
			foreach (var colourPreset in presetColourButtons)
			{
				colourPreset.selected.SetActive(colourPreset == preset);
			}
		}
		/// <summary>
		/// Returns -1 when selectedPreset is null or not one of the buttons.
		/// </summary>
		public int GetIdxOfSelectedPresetButton()
		{
			return Array.IndexOf(presetColourButtons, selectedPreset);
		}
		public UIButtonSelectable GetSelectedSkinButton()
		{
			foreach (Transform skinButtonTransform in skinButtonParent)
			{
				var skinButtonSelectable = skinButtonTransform.GetComponent<UIButtonSelectable>();
				if (skinButtonSelectable.isSelected)
				{
					return skinButtonSelectable;
				}
			}
			return null;
		}
		/// <summary>
		/// Tab i maps to MeshType.HeroHair + i, so tab order must follow the enum order from
		/// HeroHair on. It returns ALL when no tab is selected.
		/// </summary>
		public MeshType GetSelectedTab()
		{
			for (var i = 0; i < slotTabButtons.Length; i++)
			{
				if (slotTabButtons[i].isSelected)
				{
					return MeshType.HeroHair + i;
				}
			}
			return MeshType.ALL;
		}
		/// <summary>
		/// A second press on the current skin colour opens the custom picker instead of reapplying.
		/// </summary>
		public void SetSkinColourButtonPressed(UISprite colourSprite)
		{
			if (selectedSkinColour == colourSprite.color)
			{
				DesignManager.Instance.customColour.OpenCustomColourPicker(selectedSkinColour, CustomColourType.AvatarSkin);
				return;
			}
			SetSkinColour(colourSprite.color, false, true, true);
			DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("SetColour", 1f, null, 0f, null, null);
		}
		/// <summary>
		/// When a game is running with an avatar, that avatar is coloured instead of the editor
		/// hero. The previous skin colour is pushed to undo under MeshType.ALL before it is
		/// overwritten.
		/// </summary>
		public void SetSkinColour(Color colour, bool ignoreUndo = false, bool saveToDataModel = true, bool processParts = true)
		{
			var editorHero = ReferenceManagerSplash.Instance.editorHero;
			if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null)
			{
				editorHero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();
			}
			if (!ignoreUndo)
			{
				ShapeManager.Instance.AddToUndo(MeshType.ALL, editorHero.skinColour);
			}
			editorHero.skinColour = colour;
			selectedSkinColour = colour;
			if (processParts)
			{
				var heroParts = editorHero.GetComponentsInChildren<HeroPart>();
				foreach (var heroPart in heroParts)
				{
					heroPart.SetColourSkinHair(colour, true);
				}
			}
			if (saveToDataModel)
			{
				var userHero = DesignManager.Instance.GetUserHero();
				if (userHero != null && userHero.heroData != null)
				{
					userHero.heroData.skinColor = DataModelShape.Color32ToSerializableColor(selectedSkinColour);
				}
			}
			RefreshUndoRedoClearButtons();
			// A second body material is tinted with the skin colour as well (the body of a hidden hero too, as Hero.Clear finds it).
			if (editorHero.GetComponentInChildren<Renderer>(true).materials.Length > 1)
			{
				editorHero.GetComponentInChildren<Renderer>(true).materials[1].color = selectedSkinColour;
			}
		}
		/// <summary>
		/// Unlike SetColourPreset, no undo entry is recorded here.
		/// </summary>
		public void SetHairColour(Color colour)
		{
			selectedHairColour = colour;
			var editorHero = ReferenceManagerSplash.Instance.editorHero;
			if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null)
			{
				editorHero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();
			}
			var heroParts = editorHero.GetComponentsInChildren<HeroPart>();
			foreach (var heroPart in heroParts)
			{
				heroPart.SetColourSkinHair(colour, false);
			}
			var userHero = DesignManager.Instance.GetUserHero();
			if (userHero != null && userHero.heroData != null)
			{
				userHero.heroData.hairColor = DataModelShape.Color32ToSerializableColor(selectedHairColour);
			}
		}
		/// <summary>
		/// Delete markers on parts are hidden before the reset.
		/// </summary>
		public void ResetHeroWithUndo()
		{
			HideDeleteOnHeroParts();
			ResetHero(true, true);
		}
	}
}
