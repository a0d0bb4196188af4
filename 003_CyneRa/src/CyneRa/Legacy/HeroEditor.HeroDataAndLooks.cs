/*
 * Shows the editor hero and keeps its outfit data in step with what is on screen. AddToDataModel,
 * RemoveFromDataModel and UpdateColoursOnDataModelPart edit the part list on the user hero design
 * from DesignManager.GetUserHero. LoadHeroFromData works the other way: it rebuilds the displayed
 * slots from a DataModelHero through SelectPart and clears every slot it did not fill. Saving a
 * look clones the current hero data into a new HeroLook design and gives each owned, non-costume
 * part a read-only copy of its mesh and design; SaveThisLookCoroutine then snapshots and stores
 * the look mesh held in _currentPartMesh. Slot arrays such as displayedParts are indexed by mesh
 * type minus 100.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;

namespace CyneRa.Legacy
{
	public partial class HeroEditor : MonoBehaviour
	{
		/// <summary>
		/// When spinning is true, parents the editor hero to the spawn transform, starts an endless
		/// iTween spin and returns early. Otherwise it unparents the hero and stops the spin. Once
		/// unparented, the hero faces Euler(90,180,0) only when the user is logged in and
		/// checkpoint is false, and Euler(0,180,0) in every other case.
		/// </summary>
		public void SetHeroParentWithSpin(bool spinning = true, bool checkpoint = false)
		{
			var hero = ReferenceManagerSplash.Instance.editorHero;
			if(spinning)
			{
				hero.transform.parent = ReferenceManagerSplash.Instance.heroSpawnTransform;
				
				// RotateBy with z = 1 turns the spawn transform one full revolution about z every
				// 20 seconds, looping forever. The hero is now a child, so it spins with it.
				iTween.RotateBy(ReferenceManagerSplash.Instance.heroSpawnTransform.gameObject, iTween.Hash("z", 1, "time", 20.0f, "easetype", "easeInOutCubic", "looptype", "loop"));
				// Local rotation and position are set after parenting, so the hero sits at the
				// spawn point's origin wherever it was before.
				hero.transform.localRotation = Quaternion.Euler(90, 180f, 0);
				hero.transform.localPosition = Vector3.zero;
				return;
			}

			if(hero)
			{
				hero.transform.parent = null;
				hero.transform.rotation = SocialManager.Instance.m_bIsLoggedIn && !checkpoint ? Quaternion.Euler(90, 180f, 0) : Quaternion.Euler(0, 180f, 0);
			}
			// The tween is stopped and the spawn transform reset to identity even when there is no
			// hero, so the next spin starts from a level orientation.
			iTween.Stop(ReferenceManagerSplash.Instance.heroSpawnTransform.gameObject);
			ReferenceManagerSplash.Instance.heroSpawnTransform.rotation = Quaternion.identity;
		}		
		// ================
		
		public bool CanChangeColour()
		{
			// An empty slot returns false. For example, a slot whose enum value is 105 reads
			// displayedParts[5].
			if (displayedParts[(int)selectedSlot - 100] != null)
			{
				var hp = displayedParts[(int)selectedSlot - 100].GetComponent<HeroPart>();

				// A hair or beard mesh that MeshManager does not know, or whose ownerID is -1, can
				// always be recoloured, whatever its preset count.
				if (selectedSlot == DataModel.MeshType.Hair || selectedSlot == DataModel.MeshType.Beard) {
					DataModelMesh dmm = MeshManager.Instance.GetMeshData(hp.meshUid);
					
					if(dmm == null || dmm.ownerID == -1)
							return true;
				}
				
				// Any other part, including an owned hair or beard, needs at least two presets to
				// offer a choice.
				if (hp.presets.Count > 1) {
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Yields one frame before selecting the "clear" button, so it only works when started with
		/// StartCoroutine.
		/// </summary>
		public System.Collections.IEnumerator SelectClearButton()
		{
			yield return null;
			SelectButtonWithUid("clear");
		}

		/// <summary>
		/// Compares with exact Color equality against each button's first sprite colour and selects
		/// only the first match. When nothing matches, nothing is selected.
		/// </summary>
		public void FindAndSelectColourPreset(Color colour)
		{
			foreach (ColourPreset button in presetColourButtons)
			{
				if (button.sprites[0].color == colour)
				{
					SelectColourPreset(button);
					break;
				}
			}
		}

		/// <summary>
		/// Skin and hair or beard changes are only pushed onto the undo stack here; hair and beard
		/// share the Hair entry and store the current hair colour. For any other slot, when not
		/// painting, the chosen colour overwrites the selected preset and the part's whole colour
		/// table is written to a text file.
		/// </summary>
		public void AcceptedColourPicker(Color colour)
		{
			if (selectedSlot == DataModel.MeshType.HeroSkin)
			{
				ShapeManager.Instance.AddToUndo(DataModel.MeshType.HeroSkin, selectedSkinColour);
			}
			else if (selectedSlot == DataModel.MeshType.Hair || selectedSlot == DataModel.MeshType.Beard)
			{
				ShapeManager.Instance.AddToUndo(DataModel.MeshType.Hair, selectedHairColour);
			}
			else if (!_painting)
			{
				HeroPart heroPart = GetPartInSlot(selectedSlot);

				if (heroPart != null)
				{
					// The colour goes into the preset whose button is selected. The preset's
					// replacements array needs at least one entry for the third write.
					int idx = GetIdxOfSelectedPresetButton();

					heroPart.presets[idx].primary = colour;
					heroPart.presets[idx].secondary = colour;
					heroPart.presets[idx].replacements[0] = colour;

					// LeftHand maps to "hand". Any other slot drops the first four characters of
					// its enum name and lowercases the rest, and the file is named
					// slot_part_hex_codes under MakerAssets.PATH_HEX_CODES.
					string slotName = selectedSlot == DataModel.MeshType.LeftHand
						? "hand"
						: selectedSlot.ToString().Substring(4).ToLower();
					
					string partName = MeshManager.Instance.GetMeshData(heroPart.meshUid).meshName;
					FileInfo predefinedFile = new FileInfo(MakerAssets.PATH_HEX_CODES + slotName + "_" + partName + "_hex_codes");

					// The file holds the part's colours as comma-separated RRGGBB values on the
					// first line, then two lines per preset: "primary,secondary" and its
					// replacements. For example, colours FF0000 and 0000FF with one preset give
					// "FF0000,0000FF\n", then "P,S\n", then "R1,R2\n".
					string output = string.Empty;
					string colourString = string.Empty;

					for (int indexHexCodeColours = 0; indexHexCodeColours < heroPart.colours.Count; indexHexCodeColours++)
					{
						string colourValues = ColorUtility.ToHtmlStringRGB(heroPart.colours[indexHexCodeColours]);
						// A comma goes only between entries, so the last value has no trailing
						// separator.
						colourString += colourValues + (indexHexCodeColours < heroPart.colours.Count - 1 ? "," : "");

					}

					string[] presetColour = new string[heroPart.presets.Count];
					for (int indexOfPresets = 0; indexOfPresets < heroPart.presets.Count; indexOfPresets++)
					{
						string primarySecondColour = ColorUtility.ToHtmlStringRGB(heroPart.presets[indexOfPresets].primary) + "," + ColorUtility.ToHtmlStringRGB(heroPart.presets[indexOfPresets].secondary);

						string replacementsString = string.Empty;
						for (int indexOfReplacements = 0; indexOfReplacements < heroPart.presets[indexOfPresets].replacements.Length; indexOfReplacements++)
						{
							replacementsString += ColorUtility.ToHtmlStringRGB(heroPart.presets[indexOfPresets].replacements[indexOfReplacements]) + (indexOfReplacements < heroPart.presets[indexOfPresets].replacements.Length - 1 ? "," : "");
						}

						presetColour[indexOfPresets] = primarySecondColour + "\n" + replacementsString;
					}

					output = colourString + "\n";
					for (int indexOfColorString = 0; indexOfColorString < presetColour.Length; indexOfColorString++)
					{
						output += presetColour[indexOfColorString] + "\n";
					}

					// WriteAllText replaces any file already at that path.
					File.WriteAllText(predefinedFile.FullName, output);
				}
			}
		}

		public void ResetPanel()
		{
			// Selects the first sort button and deselects every other button that is selected, so
			// only the first is left selected.
			for (int indexOfSortButton = 0; indexOfSortButton < sortButtonParent.childCount; indexOfSortButton++)
			{
				if (indexOfSortButton == 0)
				{
					sortButtonParent.GetChild(indexOfSortButton).GetComponent<UIButtonSelectable>().ChangeSelection(true);
				}
				else
				{
					UIButtonSelectable sorter = sortButtonParent.GetChild(indexOfSortButton).GetComponent<UIButtonSelectable>();
					if (sorter && sorter.isSelected)
					{
						sorter.ChangeSelection(false);
					}
				}
			}
		}

		public void ClearEditorHero()
		{
			var hero = ReferenceManagerSplash.Instance.editorHero;

			//if active game has a hero, use that (eg ChallengeManager)
			if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null) {
				hero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();
			}

			// The hero found above only acts as a guard. What gets reset is the shared spawn
			// transform's spin and rotation, the same reset as the non-spinning path of
			// SetHeroParentWithSpin.
			if (hero != null) {
				iTween.Stop(ReferenceManagerSplash.Instance.heroSpawnTransform.gameObject);
				ReferenceManagerSplash.Instance.heroSpawnTransform.transform.rotation = Quaternion.identity;
			}
		}

		#region DataModel

		/// <summary>
		/// Appends a part record to the user hero design. It does nothing in image-maker mode or
		/// when there is no user hero, and it creates heroData and its parts list when they are
		/// missing.
		/// </summary>
		public void AddToDataModel(DataModel.MeshType meshType, string partUid)
		{
			if(SocialManager.Instance.isImageMaker)
			{
				return;
			}

			var designInfo = DesignManager.Instance.GetUserHero();

			if (designInfo == null)
				return;

			if (designInfo.heroData == null)
				designInfo.heroData = new DataModel.DataModelHero();

			// Uses the same minus-100 indexing as displayedParts. Old records are removed when the
			// slot currently shows a part, whatever the data model holds.
			var index = (int)meshType - 100;
			if (displayedParts[index] != null)
				RemoveFromDataModel(meshType);

			var part = new DataModel.DataHeroPartSetup();
			part.meshUID = partUid;

			// When the mesh is unknown, the record is still added after an error is logged, but
			// meshUserId is not set.
			var meshData = MeshManager.Instance.GetMeshData(partUid);

			if (meshData != null) {
				part.meshUserId = meshData.ownerID;
			} else {
				Debug.LogError("don't have a mesh for this part " + partUid);
			}

			// A hat records Hat as its mount point override, so RemoveFromDataModel and
			// LoadHeroFromData treat it as the Hat slot whatever its mesh type.
			if (meshType == DataModel.MeshType.Hat)
				part.mountPointOverride = DataModel.MeshType.Hat;

			if (designInfo.heroData.parts == null)
				designInfo.heroData.parts = new List<DataModel.DataHeroPartSetup>();

			designInfo.heroData.parts.Add(part);
		}

		/// <summary>
		/// Removes every record whose mesh type matches the slot or whose mount point override
		/// equals it; a record with an unknown mesh matches only through the override. Matches are
		/// collected first and removed afterwards, because removing from a List during its foreach
		/// throws.
		/// </summary>
		public void RemoveFromDataModel(DataModel.MeshType meshType)
		{
			if(SocialManager.Instance.isImageMaker)
			{
				return;
			}

			var heroDesign = DesignManager.Instance.GetUserHero();

			if (heroDesign == null || heroDesign.heroData == null ||  heroDesign.heroData.parts == null)
				return;

			var toRemove = new List<DataModel.DataHeroPartSetup>();

			foreach (var part in heroDesign.heroData.parts)
			{
				var mesh = MeshManager.Instance.GetMeshData(part.meshUID);

				if ((mesh != null && mesh.meshType == meshType) || part.mountPointOverride == meshType)
					toRemove.Add(part);
			}

			foreach (var part in toRemove)
				heroDesign.heroData.parts.Remove(part);
		}

		/// <summary>
		/// Rebuilds the colour replacements on every record whose mesh type equals the updated
		/// part's mesh type, with one entry per pair from GetColorReplacements. Records with
		/// unknown meshes are skipped, and an unknown updated mesh changes nothing.
		/// </summary>
		public void UpdateColoursOnDataModelPart(HeroPart heroPart)
		{
			if(SocialManager.Instance.isImageMaker)
			{
				return;
			}

			var designInfo = DesignManager.Instance.GetUserHero();

			if (designInfo == null || designInfo.heroData == null || heroPart == null)
				return;

			var updatedMesh = MeshManager.Instance.GetMeshData(heroPart.meshUid);

			if (updatedMesh == null)
				return;

			if (designInfo.heroData.parts != null)
			{
				foreach (var part in designInfo.heroData.parts)
				{
					if (part != null)
					{
						var partMesh = MeshManager.Instance.GetMeshData(part.meshUID);

						if (partMesh != null && partMesh.meshType == updatedMesh.meshType)
						{
							if (part.colorReplacements != null)
								part.colorReplacements.Clear();
							else
								part.colorReplacements = new List<DataModel.DataColorReplacement>();

							foreach (var colourReplacement in heroPart.GetColorReplacements())
							{
								var dataModelColourReplacement = new DataModel.DataColorReplacement();

								// The key of each pair becomes the colour to replace and the value
								// becomes its target, both converted to the serializable colour
								// form.
								dataModelColourReplacement.colorToReplace = DataModelShape.Color32ToSerializableColor(colourReplacement.Key);
								dataModelColourReplacement.targetColor = DataModelShape.Color32ToSerializableColor(colourReplacement.Value);

								part.colorReplacements.Add(dataModelColourReplacement);
							}
						}
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// During a tutorial in part sub-edit, this only advances the tutorial and returns.
		/// Otherwise it ends any tutorial, hides the delete markers, settles an active challenge
		/// and navigates back through LoginManager.
		/// </summary>
		public void FinishButtonPressed()
		{
			if (PopupTutorials.Instance.PopupTutorialActive)
			{
				if (inPartSubedit)
				{
					PopupTutorials.Instance.NextPressed();
					return;
				}
				PopupTutorials.Instance.EndCurrentTutorial();
			}
			HideDeleteOnHeroParts();

			// Skipped while a temporary hero is being edited. An incomplete challenge is rewarded
			// when online and completed locally when offline. A newly completed challenge is then
			// centred, and activeChallenge is cleared in every case.
			if(ChallengeManager.Instance.activeChallenge != null && !LoginManager.Instance.EditingTempHero)
			{
				if (ChallengeManager.Instance.activeChallenge.Status != "complete")
				{
					if (SocialManager.Instance.m_bIsConnectedToInternet)
					{
						ChallengeManager.Instance.GrantActiveReward();
					}
					else
					{
						ChallengeManager.Instance.CompleteActiveChallenge();
					}
				}

				if (ChallengeManager.Instance.activeChallenge.newlyCompleted)
				{
					ChallengeManager.Instance.CenterOnChallengeObject(ChallengeManager.Instance.activeChallenge.id);
				}
				ChallengeManager.Instance.activeChallenge = null;
			}

			// Only the temporary-hero edit marks finishedHero, and it does so before the back
			// navigation runs.
			if(LoginManager.Instance.EditingTempHero) {
				finishedHero = true;
			}
			LoginManager.Instance.OnBackButtonClicked();
		}

		#region Wear it now (save look)

		/// <summary>
		/// Prices the look from the displayed parts, using each GameObject's name as the mesh uid
		/// and skipping "clear" and empty names. An owned part (ownerID not -1) with a positive
		/// cost adds to the total, and a cost of -1 flags a not-for-sale part. For example, owned
		/// parts at 10 and 5 plus one at -1 give totalPrice 15 and hasNotForSalePart true.
		/// </summary>
		public void SaveThisLookPressed()
		{			
			var hero = new HeroLookPriceInfo();

			hero.partsInfo = new List<DataModelMesh>();
			
			foreach (GameObject part in displayedParts)
			{
				if (part != null && part.name != "clear" && !string.IsNullOrEmpty(part.name))
				{
					var mesh = MeshManager.Instance.GetMeshData(part.name);
					
					if(mesh != null)
					{
						if(mesh.cost > 0 && mesh.ownerID != -1)
						{
							hero.totalPrice += mesh.cost;
						}
						else if(mesh.cost == -1)
						{
							hero.hasNotForSalePart = true;
						}
						
						hero.partsInfo.Add(mesh);
					}
				}
			}

			HeroLookSavePanelUI.InitUI(hero);
		}

		public void OnHeroLookSaveNextBtnClickListener(string titleName, SellType sellType, int sellPrice)
		{
			// Any sale type other than ForSale stores a cost of -1 on both the design and the look
			// mesh.
			int price = sellType == SellType.ForSale ? sellPrice : -1;
			
			// The hero data is cloned, so rewriting the look's part uids below leaves the live
			// design alone. The loop reads the original part at the same index i as the clone.
			var partsDesign = ShapeManager.Instance.GetDesign();

			// creating a new, real type of design
			var newDesign = new DesignInfo();
			newDesign.globalUID = SocialManager.Instance.GenerateGUID();
			newDesign.heroData = partsDesign.heroData.Clone();
            newDesign.designType = EnuDesignType.HeroLook;
			newDesign.title = titleName;
			newDesign.cost = price;
			newDesign.authorID = SocialManager.Instance.m_nUserID;
			newDesign.authorName = SocialManager.Instance.m_sUsername;
			newDesign.creationDate = DateTime.Now;
			newDesign.modificationDate = DateTime.Now;

			// _currentPartMesh is the look's own mesh and is shared with SaveThisLookCoroutine,
			// which snapshots and saves it. It must not be reassigned until that coroutine has
			// finished.
			_currentPartMesh = MeshManager.Instance.CreateDataModelMesh(DataModel.MeshType.HeroLook, "", newDesign.globalUID);

			_currentPartMesh.meshName = titleName;
			_currentPartMesh.SetLocalisedName(titleName);
			_currentPartMesh.cost = price;
			_currentPartMesh.designUid = newDesign.globalUID;
			_currentPartMesh.ownerID = SocialManager.Instance.m_nUserID;
			_currentPartMesh.ownerName = SocialManager.Instance.m_sUsername;
			_currentPartMesh.modificationDate = DateTime.Now;
			_currentPartMesh.isInHeroDrawer = true;

			newDesign.meshUid = _currentPartMesh.uniqueID;

			// For each part, an unknown mesh is logged and keeps its uid. Costume parts and parts
			// with ownerID -1 keep pointing at the base mesh. Every other part gets a cloned mesh
			// with a fresh uid, parentUID set to the source, image URLs built from the new uid,
			// copied textures and readOnly set.
			for (var i = 0; i < newDesign.heroData.parts.Count; i++)
			{
				var part = partsDesign.heroData.parts[i];

				var mesh = MeshManager.Instance.GetMeshData(part.meshUID);

				if (mesh == null)
				{
					Debug.LogError("Mesh was null for hero part " + part.meshUID + " index " + i);
					continue;
				}

				//if this is a bundled (not for sale) part, don't create a new part. just use the base one.
				if(mesh.meshType != DataModel.MeshType.HeroCostume && mesh.ownerID != -1)
				{
					var newPartMesh = mesh.Clone();

					newPartMesh.uniqueID = SocialManager.Instance.GenerateGUID();

					newPartMesh.parentUID = mesh.uniqueID;
					newPartMesh.cost = mesh.cost;
					newPartMesh.originalCost = mesh.cost;

					newPartMesh.pictureUrl = "img/mesh/thumbnail/" + newPartMesh.uniqueID + ".jpg";
					newPartMesh.largePictureUrl = "img/mesh/" + newPartMesh.uniqueID + "_lrg.jpg";

					if(mesh.meshType == DataModel.MeshType.HeroCostume)
					{
						newPartMesh.extraTextureUrl = "img/mesh/extra/" + newPartMesh.uniqueID + ".png";
					}

					if (mesh.GetTexture() != null)
					{
						newPartMesh.SetTexture(mesh.GetTexture(), true, false, true);
					}

					if (mesh.GetLargeTexture() != null)
					{
						newPartMesh.SetTexture(mesh.GetLargeTexture(), false, false, true);
					}

					if (mesh.GetExtraTexture() != null)
					{
						newPartMesh.SetTexture(mesh.GetExtraTexture(), false, true, true);
					}

					newPartMesh.readOnly = true;

					DesignInfo designInfo = null;

					// The part design comes from the DesignDisplay under the part's mount
					// transform; an override of 100 or more wins over the mesh type, as in
					// LoadHeroFromData. When no display or design is shown, the part is skipped
					// and keeps its original uid.
					var designDisplay = GetPartParentTransform((int)part.mountPointOverride >= 100 ? part.mountPointOverride : mesh.meshType).GetComponentInChildren<DesignDisplay>();
					if (designDisplay == null || designDisplay.displayedDesign == null)
					{
						Debug.LogFormat("missing designDisplay.design with mesh_uid {0} when saving a look...", part.meshUID);
						continue;
					}

					designInfo = designDisplay.displayedDesign;

					if (designInfo == null)
					{
						designInfo = DesignManager.Instance.GetDesignWithMeshUid(part.meshUID);
						if (designInfo == null)
						{
							Debug.LogErrorFormat("design is null for mesh part {0}", mesh.uniqueID);
							continue;
						}
					}

					// The copy takes the source's parentUID and records the source's title, author
					// and language as its parent fields. It keeps the source cost and is
					// read-only, and the copied mesh and the copied design point at each other by
					// uid.
					var partDesign = designInfo.Clone();

					partDesign.parentUID = designInfo.parentUID;
					partDesign.parentTitle = designInfo.title;
					partDesign.parentAuthorID = designInfo.authorID;
					partDesign.parentAuthorName = designInfo.authorName;
					partDesign.parentLanguageCode = designInfo.languageCode;
					
					partDesign.cost = designInfo.cost;
					partDesign.readOnly = true;

					newPartMesh.designUid = partDesign.globalUID;
					partDesign.meshUid = newPartMesh.uniqueID;
					// The look points at the copied mesh only once the copy is saved below; a part
					// whose design is missing keeps its own mesh.
					newDesign.heroData.parts[i].meshUID = newPartMesh.uniqueID;

					// The copied mesh is saved before its design, and the part design is then
					// passed to HandleSocialEvents.
					newPartMesh.Save(true, true, false, true, false);

					partDesign.Save(false, true);
					HandleSocialEvents.Instance.SaveChanges(partDesign);
				}
			}

			// The look design is saved here but not passed to HandleSocialEvents; the coroutine
			// passes it on after the snapshots.
			newDesign.Save(false, true);

			StartCoroutine(SaveThisLookCoroutine(newDesign));
		}

		/// <summary>
		/// Runs the same save flow as OnHeroLookSaveNextBtnClickListener, but takes the title and
		/// price from the mesh title panel. Here parts with unknown meshes are skipped silently,
		/// the look is passed to HandleSocialEvents before the coroutine starts, and the SaveLook
		/// task is counted.
		/// </summary>
		public void SaveThisLookComplete()
		{
			meshTitlePanel.SetActive(false);

			string lookTitle = meshTitleInput.value.Trim();

			if(lookTitle == string.Empty)
				lookTitle = "";

			// Empty or non-numeric price text counts as the minimum price, as the price field's
			// deselect sets it.
			int price = notForSaleObject.activeSelf ? -1 : Int32.TryParse(meshPriceInput.value, out var typedPrice) ? typedPrice : _meshMinimumPrice;

			var partsDesign = ShapeManager.Instance.GetDesign();

			// creating a new, real type of design
			var newDesign = new DesignInfo();
			newDesign.globalUID = SocialManager.Instance.GenerateGUID();
			newDesign.heroData = partsDesign.heroData.Clone();
            newDesign.designType = EnuDesignType.HeroLook;
			newDesign.title = lookTitle;
			newDesign.cost = price;
			newDesign.authorID = SocialManager.Instance.m_nUserID;
			newDesign.authorName = SocialManager.Instance.m_sUsername;
			newDesign.creationDate = DateTime.Now;
			newDesign.modificationDate = DateTime.Now;

			// Create a temp data model mesh to send to the main model
			_currentPartMesh = MeshManager.Instance.CreateDataModelMesh(DataModel.MeshType.HeroLook, "", newDesign.globalUID);

			_currentPartMesh.meshName = lookTitle;
			_currentPartMesh.SetLocalisedName(lookTitle);
			_currentPartMesh.cost = price;
			_currentPartMesh.designUid = newDesign.globalUID;
			_currentPartMesh.ownerID = SocialManager.Instance.m_nUserID;
			_currentPartMesh.ownerName = SocialManager.Instance.m_sUsername;
			_currentPartMesh.modificationDate = DateTime.Now;
			_currentPartMesh.isInHeroDrawer = true;

			newDesign.meshUid = _currentPartMesh.uniqueID;

			for (var i = 0; i < newDesign.heroData.parts.Count; i++)
			{
				var part = partsDesign.heroData.parts[i];

				var mesh = MeshManager.Instance.GetMeshData(part.meshUID);

				//if this is a bundled (not for sale) part, don't create a new part. just use the base one.
				if(mesh != null && mesh.meshType != DataModel.MeshType.HeroCostume && mesh.ownerID != -1)
				{
					var newPartMesh = mesh.Clone();

					newPartMesh.uniqueID = SocialManager.Instance.GenerateGUID();

					newPartMesh.parentUID = mesh.uniqueID;
					newPartMesh.cost = mesh.cost;
					newPartMesh.originalCost = mesh.cost;

					newPartMesh.pictureUrl = "img/mesh/thumbnail/" + newPartMesh.uniqueID + ".jpg";
					newPartMesh.largePictureUrl = "img/mesh/" + newPartMesh.uniqueID + "_lrg.jpg";

					if(mesh.meshType == DataModel.MeshType.HeroCostume)
					{
						newPartMesh.extraTextureUrl = "img/mesh/extra/" + newPartMesh.uniqueID + ".png";
					}

					if (mesh.GetTexture() != null)
					{
						newPartMesh.SetTexture(mesh.GetTexture(), true, false, true);
					}

					if (mesh.GetLargeTexture() != null)
					{
						newPartMesh.SetTexture(mesh.GetLargeTexture(), false, false, true);
					}

					if (mesh.GetExtraTexture() != null)
					{
						newPartMesh.SetTexture(mesh.GetExtraTexture(), false, true, true);
					}

					newPartMesh.readOnly = true;

					DesignInfo designInfo = null;

					var designDisplay = GetPartParentTransform((int)part.mountPointOverride >= 100 ? part.mountPointOverride : mesh.meshType).GetComponentInChildren<DesignDisplay>();
					if (designDisplay == null || designDisplay.displayedDesign == null)
					{
						Debug.LogFormat("missing designDisplay.design with mesh_uid {0} when saving a look...", part.meshUID);
						continue;
					}

					designInfo = designDisplay.displayedDesign;

					if (designInfo == null)
					{
						designInfo = DesignManager.Instance.GetDesignWithMeshUid(part.meshUID);
						if (designInfo == null)
						{
							Debug.LogErrorFormat("design is null for mesh part {0}", mesh.uniqueID);
							continue;
						}
					}
					
					var partDesign = designInfo.Clone();
					partDesign.parentUID = designInfo.parentUID;
					partDesign.parentTitle = designInfo.title;
					partDesign.parentAuthorID = designInfo.authorID;
					partDesign.parentAuthorName = designInfo.authorName;
					partDesign.parentLanguageCode = designInfo.languageCode;
					
					partDesign.cost = designInfo.cost;

					partDesign.readOnly = true;

					newPartMesh.designUid = partDesign.globalUID;
					partDesign.meshUid = newPartMesh.uniqueID;
					newDesign.heroData.parts[i].meshUID = newPartMesh.uniqueID;
					
					newPartMesh.Save(true, true, false, true, false);
					
					partDesign.Save(false, true);
					HandleSocialEvents.Instance.SaveChanges(partDesign);
				}
			}

			// The SaveLook objective is credited with the look's full part count, including parts
			// that were not copied.
			TODOList.Instance.DidTask(TODOList.Objective.SaveLook, newDesign.heroData.parts.Count);
			newDesign.Save(false, true); 
			HandleSocialEvents.Instance.SaveChanges(newDesign);
			StartCoroutine(SaveThisLookCoroutine(newDesign));
		}

		/// <summary>
		/// Takes two snapshots: the first passes the look mesh in _currentPartMesh, the second
		/// passes the look design as the last argument. It then saves the images and the mesh and
		/// registers the mesh. Users without full member privileges get isShared false before the
		/// design is sent. Finally it restores the editor camera's viewport and orbit, clears
		/// savingLook and switches slot.
		/// </summary>
		IEnumerator SaveThisLookCoroutine(DesignInfo lookDesign)
		{
			yield return StartCoroutine(ShapeManager.Instance.GetSnapshotAndSave(lookDesign, false, false, false, false, false, null, false, _currentPartMesh));
			yield return StartCoroutine(ShapeManager.Instance.GetSnapshotAndSave(lookDesign, false, false, false, false, false, null, false, null, lookDesign));

			lookDesign.SaveImages();
			_currentPartMesh.Save(true, true, false, true, false);
			
			// Inserting at index 0 puts the newest look first in the HeroLook list; this is
			// skipped when that list is null.
			if(meshesBySlot[DataModel.MeshType.HeroLook] != null)
				meshesBySlot[DataModel.MeshType.HeroLook].Insert(0, _currentPartMesh);

			MeshManager.Instance.AddMeshData(_currentPartMesh);

			heroPartEditingType = DataModel.MeshType.HeroLook;

			if (SocialManager.Instance.CurrentUserHasFullMemberPrivileges == false)
			{
				lookDesign.isShared = false;
			}

			HandleSocialEvents.Instance.SaveChanges(lookDesign);

			var editingCamera = ReferenceManagerSplash.Instance.editorShapesCamera;
			
			editingCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.editorBottomRight;

			editingCamera.GetComponent<CameraOrbit>().DoOrbit(Vector2.zero);

			savingLook = false;
			StartCoroutine(SwitchSlotWhenReady());
		}

		/// <summary>
		/// Closes the title panel and cancels the save. If the costume slot is selected, it turns
		/// the paint tools and painting mode back on.
		/// </summary>
		public void BackFromMeshTitlePanel()
		{
			meshTitlePanel.SetActive(false);
			savingLook = false;

			if (selectedSlot == DataModel.MeshType.HeroCostume)
			{
				paintComponentParent.SetActive(true);
				EnableBrushes();
				_painting = true;
			}
		}

		#endregion

		#region Not for sale part panel

		/// <summary>
		/// Adds one PartInfoRow per not-for-sale mesh to the grid, then resets the scroll view and
		/// repositions the grid once every row exists.
		/// </summary>
		void ShowNotForSalePartsPanel(List<DataModelMesh> notForSaleParts)
		{
			partNotForSalePanel.SetActive(true);

			foreach (var data in notForSaleParts)
			{
				var child = NGUITools.AddChild(partNotForSaleGrid.gameObject, partNotForSaleInfoPrefab).GetComponent<PartInfoRow>();

				child.SetData(data);
			}

			partNotForSaleScrollView.ResetPosition();
			partNotForSaleGrid.Reposition();
		}

		public void NotForPartsPanelCancelPressed()
		{
			// Destroys every row, then hides this panel and shows the title panel again.
			for (int index = partNotForSaleGrid.GetChildList().Count - 1; index >= 0; index--)
			{
				Destroy(partNotForSaleGrid.GetChild(index).gameObject);
			}
			partNotForSalePanel.SetActive(false);
			meshTitlePanel.SetActive(true);
		}

		public void NotForPartsPanelNextPressed()
		{
			for (int index = partNotForSaleGrid.GetChildList().Count - 1; index >= 0; index--)
			{
				// Each row saves its mesh before it is destroyed.
				partNotForSaleGrid.GetChild(index).GetComponent<PartInfoRow>().SaveMesh();

				Destroy(partNotForSaleGrid.GetChild(index).gameObject);
			}
			partNotForSalePanel.SetActive(false);

			// The title text is read before SaveThisLookPressed runs and written back after it, so
			// the field keeps what was typed.
			var title = meshTitleInput.value;

			SaveThisLookPressed();
			meshTitleInput.value = title;
		}

		#endregion

		#region Purchase

		/// <summary>
		/// Creates a local placeholder design and HeroLook mesh, both owned by the current user and
		/// marked waitingForResponse, before the purchase request is sent. It returns the new
		/// design uid. The title is the source title plus " copy", while the thumbnail and texture
		/// come from DesignManager.selectedDesign.
		/// </summary>
		public string PurchaseHeroLook(string lookDesignUid)
		{
			var design = new DesignInfo();
			design.globalUID = SocialManager.Instance.GenerateGUID();
            design.designType = EnuDesignType.HeroLook;
			design.authorID = SocialManager.Instance.m_nUserID;
			design.authorName = SocialManager.Instance.m_sUsername;
			design.title = DesignManager.Instance.GetDesign(lookDesignUid).title + " copy";
			design.snapshotThumbnail = DesignManager.Instance.selectedDesign.snapshotThumbnail;
			design.waitingForResponse = true;
			// Creation time and hotScore use UTC, whereas the saved-look paths use local time.
			design.creationDate = DateTime.UtcNow;
			design.hotScore = DateTime.UtcNow;

			DataModelMesh meshData = new DataModelMesh();
			meshData.uniqueID = SocialManager.Instance.GenerateGUID();
			meshData.meshType = DataModel.MeshType.HeroLook;
			meshData.ownerID = SocialManager.Instance.m_nUserID;
			meshData.designUid = design.globalUID;

			design.meshUid = meshData.uniqueID;

			DesignManager.Instance.AddNewOwnedDesign(design);

			var selectedMeshData = MeshManager.Instance.GetMeshData(DesignManager.Instance.selectedDesign.meshUid);

			if (selectedMeshData != null)
			{
				meshData.texture = selectedMeshData.texture;
			}

			meshData.waitingForResponse = true;

			MeshManager.Instance.Meshes.Add(meshData.uniqueID, meshData);

			if(meshesBySlot[meshData.meshType] != null)
			{
				meshesBySlot[meshData.meshType].Insert(0, meshData);

				// refresh UI if we're in this slot
				if(selectedSlot == DataModel.MeshType.HeroLook && CurrentScroller.gameObject.activeInHierarchy)
					ReselectSelectedSlot();
			}

			SocialManager.Instance.PurchaseDesign(lookDesignUid, design.globalUID, false, HandleSocialEvents.Instance.gameObject, meshData.uniqueID);

			if(SocialManager.Instance.worldAvailableForUser)
			{
				HomeMenu.Instance.newDesignsBadge.SetActive(true);
			}

			return design.globalUID;
		}

		#endregion
		#region Wear it now (saved look)

		public void SetDesignUidToWear(string designUid)
		{
			Debug.LogFormat("setting uid to wear to {0}", designUid);
			// Stores the uid for a later wear and hides the wear-it-now loading indicator.
			_designUidToWear = designUid;

			DesignManager.Instance.wearItNowLoadingIndicator.SetActive(false);
		}

		public void ClearHeroFetchingParts(Hero hero)
		{
			// remove the hero
			// remove the list of a list of jobs 
			// if list of jobs is 0, remove it from list of fetching parts
			foreach (var pair in _fetchingPartsForHero.ToList())
			{
				pair.Value.RemoveAll(info => info.heroToUse == hero);
				
				if (pair.Value.Count == 0)
				{
					_fetchingPartsForHero.Remove(pair.Key);
				}
			}
		}
		
		/// <summary>
		/// Rebuilds a hero from saved data. The target defaults to the editor hero, or to the
		/// active game's avatar when there is one. It applies the skin colour (white when missing)
		/// and the hair colour (a fixed default when missing), shows parts, queues unknown meshes
		/// for fetching and clears the unfilled slots. It can then copy the data onto the user hero
		/// and store it, and it always calls ChallengeManager.HeroReady.
		/// </summary>
		public void LoadHeroFromData(DataModel.DataModelHero dataModelHero, 
			bool storeHeroData = true, 
			bool setEditorHeroData = true, 
			bool loadingLook = false, 
			bool saveToDataModel = true,
			Hero heroToUse = null)
		{
			if (heroToUse == null)
			{
				heroToUse = ReferenceManagerSplash.Instance.editorHero;

				//if active game has a hero, use that (eg ChallengeManager)
				if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null) {
					heroToUse = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();
				}
			}

			// loadingParts is reset only when loading the editor hero.
			if (heroToUse == ReferenceManagerSplash.Instance.editorHero)
			{
				loadingParts.Clear();
			}

			// Fetches queued for this hero by an earlier load are dropped, so only the ones this
			// load queues remain.
			ClearHeroFetchingParts(heroToUse);
			
			heroToUse.skinColour = (dataModelHero.skinColor != null) ? (Color)DataModelShape.SerializableColorToColor32(dataModelHero.skinColor) : Color.white;
			heroToUse.hairColour = (dataModelHero.hairColor != null) ? (Color)DataModelShape.SerializableColorToColor32(dataModelHero.hairColor) : new Color(0.60784316f, 0.37254903f, 0.05490196f);

			UpdateSelectedSkinButton(heroToUse.skinColour);

			// We use an int array here to remember what parts are displayed,
			// because simply checking displayedParts != null doesn't work in
			// the settings screen (second time visiting settings hero isn't
			// updated correctly)
			int[] partsDisplayed = new int[17];

			if (dataModelHero.parts != null)
			{
				//copy list of parts in case the model changes while we are iterating over parts loaded from save file
				//seems to cause errors, because we load a file, and adding them to the data model causes weird behaviour.
				DataModel.DataHeroPartSetup[] parts = dataModelHero.parts.ToArray();

				List<string> uidsToGetInfoFor = new List<string>();
				List<DataModel.MeshType> displayedTypes = new List<DataModel.MeshType>();

				foreach (var part in parts)
				{
					var meshData = MeshManager.Instance.GetMeshData(part.meshUID);

					if (meshData != null)
					{
						var meshType = meshData.meshType;

						// An override of 100 or more decides the slot; for example, a Hat override
						// puts the part in the Hat slot whatever its mesh type.
						if ((int)part.mountPointOverride >= 100)
						{
							meshType = part.mountPointOverride;
						}

						// Only the first part for each slot is shown and later duplicates are
						// ignored. HeroLook parts are never displayed.
						if (meshType != DataModel.MeshType.HeroLook && !displayedTypes.Contains(meshType))
						{
							displayedTypes.Add(meshType);
							SelectPart(meshType, meshData.uniqueID, part, true, heroToUse, loadingLook, true, saveToDataModel);
							partsDisplayed[(int)meshType - 100] = 1;
						}
					}
					else
					{
						//not for sale part player doesn't own
						uidsToGetInfoFor.Add(part.meshUID);
						// Unknown meshes are queued with their override, and their uids are
						// requested together below. Their slots stay unmarked, so the loop further
						// down clears them in the meantime.
						QueueHeroPartFetch(part.meshUID, heroToUse, part.mountPointOverride);
					}
				} // end of foreach parts

				if(uidsToGetInfoFor.Count > 0)
					SocialManager.Instance.GetBasicMeshInfo(uidsToGetInfoFor, HandleSocialEvents.Instance.gameObject);
			} // end of if parts

			if (partsDisplayed[(int)DataModel.MeshType.HeroCostume - 100] == 0)
				SelectPart(DataModel.MeshType.HeroCostume, "clear", null, true, heroToUse, false, false, saveToDataModel);

			// Every unmarked slot except HeroLook and HeroSkin is set to "clear", so parts from an
			// earlier load do not linger.
			for (int i = 0; i < partsDisplayed.Length; i++)
			{
				if (partsDisplayed[i] == 0)
				{
					var meshType = (DataModel.MeshType)(i + 100);
					if (meshType != DataModel.MeshType.HeroLook && meshType != DataModel.MeshType.HeroSkin)
						SelectPart(meshType, "clear", null, true, heroToUse, false, false, saveToDataModel);
				}
			}

			// We have to add this in so that when the DataModelHero object is created on user login,
			// it has the last edited parts on it.
			if (setEditorHeroData) {
				// If this fails for whatever reason, the logged in user will have an empty hero
				var heroDesign = DesignManager.Instance.GetUserHero();

				if (heroDesign == null || heroDesign.heroData == null)
				{
					Debug.LogWarning("User hero is not available - cannot store the edited hero data on it.");
				}
				else
				{
					heroDesign.heroData.animationFrame = dataModelHero.animationFrame;
					heroDesign.heroData.animationName = dataModelHero.animationName;
					heroDesign.heroData.hairColor = dataModelHero.hairColor;
					// The parts list is copied into a new list, but the part records inside are
					// the same objects as in dataModelHero.
					heroDesign.heroData.parts = (dataModelHero.parts != null) ? new List<DataModel.DataHeroPartSetup>(dataModelHero.parts) : null;
					heroDesign.heroData.skinColor = dataModelHero.skinColor;
					heroDesign.SaveMetadata();
				}
			}


			// Callers pass false to show a hero without storing its data.
			if (storeHeroData)
				StoreHeroData(dataModelHero);

			// HeroReady is called after every load, even while parts are still being fetched.
			ChallengeManager.Instance.HeroReady();
		}

		#endregion
	}
}
