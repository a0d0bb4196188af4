using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obvious.Soap;
using DataModel;
using MeshType = DataModel.MeshType;

namespace CyneRa.Legacy
{
	/// <summary>
	/// Class for HeroEditor pop-up.
	/// Access and manipulate HeroParts.
	/// </summary>
	public partial class HeroEditor : MonoBehaviour
	{
		#region Structures

		private struct HeroPartMountInfo
		{
			public Hero heroToUse;
			public MeshType mountPointOverride;

			public HeroPartMountInfo(Hero h, MeshType m)
			{
				heroToUse = h;
				mountPointOverride = m;
			}
		}

		/// <summary>
		/// Keeps track of ongoing hero part loads, and executes code
		/// after the load is complete.
		/// </summary>
		private class HeroPartLoadingState
		{
			Hero heroToUse;
			MeshType partType;
			string meshUid;
			GameObject loadingIndicator;
			bool hasSpecificLoadingIndicator;

			/// <summary>
			/// Constructor method for HeroPartLoadingState.
			/// </summary>
			/// <param name="h">Hero object to add part to (null will default to editor hero).</param>
			/// <param name="type">Mesh type of part.</param>
			/// <param name="uid">Part's mesh UID.</param>
			/// <param name="indicator">Loading indicator attached to hero.</param>
			public HeroPartLoadingState(Hero h, MeshType type, string uid, GameObject indicator = null)
			{
				// When a null is passed, use the editor hero.
				if (h == null)
					heroToUse = ReferenceManagerSplash.Instance.editorHero;
				else
					heroToUse = h;

				this.partType = type;
				this.meshUid = uid;
				this.loadingIndicator = indicator;
				this.hasSpecificLoadingIndicator = (indicator != null);
			}

			/// <summary>
			/// Called when part load is finished.
			/// </summary>
			/// <param name="gobj"></param>
			public void LoadCompleteCallback(GameObject gobj)
			{
				// Hero was probably destroyed while this was running.. just exit.
				if (heroToUse == null)
					return;

				// Allow clickability on part if needed.
				if (gobj != null && heroToUse == ReferenceManagerSplash.Instance.editorHero && HeroEditor.Instance.HeroPartsAreClickable())
					HeroEditor.Instance.UpdateClickabilityOnPart(gobj.transform, true);

				// Stop fetching this loaded part request.
				if (!string.IsNullOrEmpty(this.meshUid))
					heroToUse.PartLoaded(this.meshUid);

				// Remove loading indicator.
				if (hasSpecificLoadingIndicator)
				{
					// A specific indicator is destroyed directly; without one, the hero removes
					// its own indicator for this part type.
					if (loadingIndicator != null)
						Destroy(this.loadingIndicator);
				}
				else
				{
					heroToUse.RemoveLoadingIndicator(partType);
				}
			}
		}

		private enum EditType
		{
			Create,
			Edit,
			Duplicate
		}

		#endregion

		// List of various different hero parts.
		public List<string> costumeParts = new List<string>();
		public List<string> hairParts = new List<string>();
		public List<string> eyeParts = new List<string>();
		public List<string> earParts = new List<string>();
		public List<string> noseParts = new List<string>();
		public List<string> beardParts = new List<string>();
		public List<string> mouthParts = new List<string>();
		public List<string> headParts = new List<string>();
		public List<string> backParts = new List<string>();
		public List<string> handParts = new List<string>();
		public List<string> auraParts = new List<string>();
		public List<string> baseParts = new List<string>();

		public string hiddenHeroMask = "CarouselMenu";

		// List of parts to fetch.
		public List<MeshType> fetchingMeshParts = new List<MeshType>();

		// The currently selected slot that the HeroEditor will be targeting.
		public MeshType selectedSlot = MeshType.HeroHair;

		/// <summary>
		/// A subset of meshes that are blocked from sale, typically because they
		/// skip multi-use meshes because count is 1.
		/// </summary>
		private List<DataModelMesh> _notForSaleParts = new List<DataModelMesh>();

		/// <summary>
		/// Dictionary to track part loads for heroes. Used for skipping redundant requests.
		/// </summary>
		private Dictionary<string, List<HeroPartMountInfo>> _fetchingPartsForHero
			= new Dictionary<string, List<HeroPartMountInfo>>();

		// Removed part.
		private string _removedPartUid = "clear";

		// Backup of material list, designed for part replacement, randomization and flashing.
		private Dictionary<Renderer, Material[]> _cachedMats = new Dictionary<Renderer, Material[]>();

		private List<string> activeLookRequests = new List<string>();

		private Material[] _tempMat = new Material[2];

		private string partRemovedForCustomisation = "clear";
		
		/// <summary>
		/// Leaves the part editor and returns to the part panel.
		/// </summary>
		private void PartCreateEditCancel()
		{
			RevealSlotTabs(false);
			meshTitlePanel.SetActive(false);
			paintPanel.SetActive(false);

			for (int i = 0; i < stickerButtonTextures.Length; i++)
				stickerButtonTextures[i].mainTexture = null;

			partPanel.SetActive(true);

			// Tell shoppertype selector inside customisation design menu to open up shoptype panel.
			Instance.goToEditHero = true;
			DesignManager.Instance.LeaveEditor(false);
		}

		/// <summary>
		/// Called when we leave a part editor.
		/// </summary>
		public void PartCreateEditCancelComplete()
		{
			// Ready for specific types.
			StartCoroutine(SwitchSlotWhenReady());
			StartCoroutine(ResumeAnimation());

			RefreshUndoRedoClearButtons();
			
			// Make part visibility on, position back to normal, collider back on.

			Hero tempHero = ReferenceManagerSplash.Instance.editorHero;

			// When a game has an active avatar, that avatar is the target instead of the editor
			// hero; the same choice is repeated in each method that touches the hero.
			if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null)
				tempHero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();

			tempHero.SetPartsVisibility(true);
			inPartSubedit = false;

			// Undoes the move done in EditPart by restoring the position stored there; rotation
			// and scale are not restored here.
			tempHero.transform.localPosition = originalHeroPosition;

			// Lights back on.
			ReferenceManagerEditor.Instance.directionalLighting.transform.localRotation = Quaternion.Euler(0, 0, 0);

			// Camera farther
			ReferenceManagerSplash.Instance.cameraCubeController.GetComponent<CameraCubeController>().SetOffset(Vector2.zero);

			// Refresh part transparency
			SetPartsTransparency(false, selectedSlot);

			// Re-enable colliders.
			SetPartColliderStates(true);

			// Re-enable collider on hero.
			tempHero.baseModelTransform.GetComponent<MeshCollider>().enabled = true;

			// If a new part was made and the part was replaced/overwritten during any of this, wear the new equipment
			if (_currentEditType != EditType.Edit)
			{
				// For Create and Duplicate, re-wears the part that was removed when editing began,
				// or "clear" when the slot was empty.
				SelectPartFromHeroEditor(heroPartEditingType, _removedPartUid);
			}
		}

		public void PartCreateEditCancelCancel()
		{
		}
		
		public void ShopButtonClicked()
		{
			ReferenceManagerSplash.Instance.cameraCubeController.SetActive(false);
			ReferenceManagerEditor.Instance.directionalLighting.SetActive(false);
			EventManager.EnableEditorCameras(false);

			DesignManager.Instance.SetGalleryType(DesignManager.GalleryType.Hero);

			// Use the current editor tab's selection subtypes.
			MeshType selType = (selectedSlot == MeshType.Blank2) ? MeshType.Base : selectedSlot;
			GallerySearch.Instance.CurrentSelectedType = selType.ToString();
			DesignManager.Instance.searchTypeOptions.SetSelectedByTitle(selType.ToString());

			DesignManager.Instance.ChangeGallery(DesignManager.Instance.buttonGallery);

			EventManager.EnableHomeScreenCameras(true);
		}

		public void WearItNowButtonClicked()
		{
			DesignInfo design = DesignManager.Instance.GetDesign(_designUidToWear);

			if (design != null)
			{
				// Designs without a mesh UID are ignored without any message; only a missing
				// design is logged.
				if (!string.IsNullOrEmpty(design.meshUid))
				{
					DesignInfo newDesign = DesignManager.Instance.GetUserHero();
					// The chosen look is copied into the user's hero design through a byte round
					// trip before it is saved.
					newDesign.HeroDataFromByteArray(design.HeroDataToByteArray());
					newDesign.Save(false, true);

					HomeMenu.Instance.MeTabSelected();
					UserSettings.Instance.OnShowHeroClicked(true);
					DesignManager.Instance.leaveEditorDesignOverride = design;
					needsSnapshot = true;
				}
			}
			else
			{
				Debug.LogError("Attempt to wear NULL look design!");
			}
		}

		public void ShowHidePartsButtonPressed()
		{
			Hero tempHero = ReferenceManagerSplash.Instance.editorHero;

			if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null)
				tempHero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();

			tempHero.SetPartsVisibility(showHidePartsButton.isSelected);
		}

		/// <summary>
		/// Finds what was clicked on.
		/// This is used for both Parts and Cards Galleries.
		/// </summary>
		/// <param name="pos"> The position where the mouse clicked. </param>
		/// <param name="id"> The finger id used in pressing. </param>
		public void HandleMouseClick(Vector2 pos, int id)
		{
			// If a popup UI is open or doing editing, return because the click should have nothing to do.
			if (inPartSubedit || _painting || meshTitlePanel.activeSelf)
				return;

			RaycastHit hit;
			// A hit on the UI layer or the popups layer swallows the click, so the avatar behind a
			// button is never selected.
			if (Physics.Raycast(ReferenceManagerStart.Instance.otherUICamera.ScreenPointToRay(pos), out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("UILayer")))
				return;

			if (Physics.Raycast(ReferenceManagerSplash.Instance.popupsCamera.ScreenPointToRay(pos), out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Popups")))
				return;

			// Only the Hero and Shapes layers are tested; a tap that misses both hides the delete
			// buttons on hero parts.
			if (Physics.Raycast(ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(pos), out hit, Mathf.Infinity, (1 << LayerMask.NameToLayer("Hero")) | (1 << LayerMask.NameToLayer("Shapes"))))
			{
				if (heroPartsAreClickable)
				{
					// Go up transform chain to see if any of the parents contain ObjectHolder
					Transform root = hit.collider.transform;
					// Walks up from the hit collider so that tapping any child mesh of a part
					// still resolves to the part's parent transform; the first matching ancestor
					// wins.
					while (root != null)
					{
						// Slot enum values 100 to 116 map onto slotTabButtons by subtracting 100,
						// so tab index 0 is slot 100; the tab list must stay in that same order
						// and hold at least 17 entries.
						for (MeshType mt = MeshType.HeroHair; mt <= MeshType.HeroSound; mt++)
						{
							if (root == GetPartParentTransform(mt))
							{
								slotTabButtons[(int) mt - 100].OnClick();
								return;
							}
						}
						root = root.parent;
					}
				}
			}
			else
			{
				HideDeleteOnHeroParts();
			}
		}

		public bool HeroPartsAreClickable()
		{
			return heroPartsAreClickable;
		}

		public void MakeHeroPartsClickable() // I WANNA TOUCH YOU
		{
			if (heroPartsAreClickable)
				return;

			// Make sure we target the right hero.
			Hero tempHero = ReferenceManagerSplash.Instance.editorHero;

			if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null)
				tempHero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();

			GameObject heroObject = tempHero.baseModelTransform.gameObject;

			// Get hero mesh, bake it, and disable the hero's box collider for touch handling.
			BakeHeroMesh(heroObject);
			// The box collider is disabled so raycasts reach the per-part mesh colliders instead
			// of stopping on the hero's bounding box.
			heroObject.GetComponent<BoxCollider>().enabled = false;

			// For everything which had a mesh filter, add a mesh collider.
			UpdateClickabilityOnPart(null, true);

			heroPartsAreClickable = true;
		}

		public void MakeHeroPartsUnclickable()
		{
			if (!heroPartsAreClickable)
				return;

			// Make sure we target the right hero.
			Hero tempHero = ReferenceManagerSplash.Instance.editorHero;

			if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null)
				tempHero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();

			UpdateClickabilityOnPart(null, false);
			// Restores the box collider that MakeHeroPartsClickable disabled, so the two calls
			// must stay paired.
			tempHero.baseModelTransform.gameObject.GetComponent<BoxCollider>().enabled = true;
			heroPartsAreClickable = false;
		}

		/// <summary>
		/// Changes the clickability of a hero part. Use bakehero before calling on null root.
		/// </summary>
		/// <param name="root"> Target we adding/removing colliders on. </param>
		/// <param name="state"> Active state. </param>
		public void UpdateClickabilityOnPart(Transform root, bool state)
		{
			Hero tempHero = ReferenceManagerSplash.Instance.editorHero;

			if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null)
				tempHero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();

			List<Transform> loopStart = new List<Transform>();
			if (root == null)
			{
				loopStart.Add(tempHero.transform);
			}
			else
			{
				loopStart.Add(root);
			}

			// Breadth-first walk over the whole hierarchy, using the list as a queue by always
			// taking index 0; children are queued before the node itself is processed.
			while (loopStart.Count > 0)
			{
				// Pop the current item off the stack.
				Transform t = loopStart[0];
				loopStart.RemoveAt(0);
			
				// Process the current item.
				foreach (Transform tr in t)
				{
					loopStart.Add(tr);
				}

				// Added or destroy the collider where necessary.
				if (t.gameObject.GetComponent<MeshCollider>() != null)
				{
					// Destroy the mesh collider when set to false OR if we have a mesh filter (a fresh one is made below).
					if (!state || t.gameObject.GetComponent<MeshFilter>() != null)
						Destroy(t.gameObject.GetComponent<MeshCollider>());
				}

				// Create a mesh collider, using the mesh we know exists. Only if state is true.
				if (state && t.gameObject.GetComponent<MeshFilter>() != null)
				{
					MeshCollider col = t.gameObject.AddComponent<MeshCollider>();
					// Colliders are marked convex, which bounds each part by its hull rather than
					// its exact surface.
					col.convex = true;
				}
			}
		}

		public void SetCameraForPart(MeshType slotType)
		{
			// Slot values start at 100, so Head or any slot indexes partCameraPositions and
			// partCameraOffset as value minus 100; both arrays hold 16 entries, covering slots 100
			// to 115.
			int newType = (int)slotType - 100;

			// Apply presets.
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().x += 180f;
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateExternalValues();

			// Head part has a small offset, it needs to be set before position.
			if(slotType == MeshType.Head)
				ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().totalPositionShift = GetPartParentTransform(slotType).position + partCameraOffset[newType];
			else
				ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().totalPositionShift = GetPartParentTransform(slotType).position;

			// The orbit is turned 180 degrees and pushed 40 units farther than the table value;
			// for the first entry (24, 32, 42) that gives x 204, y 32, distance 82.
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().x = partCameraPositions[newType].x + 180;
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().y = partCameraPositions[newType].y;
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().distance = partCameraPositions[newType].z + 40;
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateExternalValues();
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateDefaultPosition();
		}

		/// <summary>
		/// Camera angles for editing part types.
		/// Each Vector3 corresponds to a different angle (starting at 100).
		/// </summary>
		public readonly Vector3[] partCameraPositions = new Vector3[] { new Vector3(24, 32, 42), new Vector3(0, 0, 16), new Vector3(0, 0, 16), new Vector3(0, 0, 16), new Vector3(45, 20, 30), new Vector3(25, 20, 30), new Vector3(26, 32, 50), new Vector3(0, 10, 50), new Vector3(150, 10, 100), new Vector3(50, 46, 22), new Vector3(30, 45, 42), new Vector3(30, 45, 42), new Vector3(30, 45, 42), new Vector3(30, 45, 42), new Vector3(-50, 46, 22), new Vector3(0, 10, 50) };

		/// <summary>
		/// Applies offset to parts, for editing.
		/// Each Vector3 corresponds to a different angle (starting at 100).
		/// </summary>
		public readonly Vector3[] partCameraOffset = new Vector3[] { new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(8, -8, 0), new Vector3(0, 0, 20), new Vector3(0, 0, -10), new Vector3(0, 0, -50), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, -50) };

		/// <summary>
		/// Hero edit part function, called from the "PART" button on the shop section.
		/// </summary>
		private IEnumerator EditPart(MeshType slotType, EditType action)
		{
			// Access correct hero the avatar to utilise.
			Hero tempHero = ReferenceManagerSplash.Instance.editorHero;
			if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null)
				tempHero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();

			int newType = (int) slotType - 100;

			// Exit the editor if the slot we are trying to edit is a loading indicator.
			if (tempHero.IsLoadingIndicatorActive(slotType))
			{
				RevealSlotTabs(false);
				yield break;
			}

			inPartSubedit = true;
			heroPartEditingType = slotType;
			_currentEditType = action;

			// Reset the removed part and stop animations.
			partRemovedForCustomisation = "clear";

			// Waits for the T-pose to finish before the hero position is stored and the hero is
			// rescaled and moved, so the part transform is read in its posed place.
			yield return StartCoroutine("AssumeTPose");

			// Store initial pos value for reversion later.
			originalHeroPosition = tempHero.transform.localPosition;
			
			// Move hero into cage and change materials to the transparent one on the
			Transform t = GetPartParentTransform(heroPartEditingType, tempHero);

			Transform h = tempHero.transform;

			// Scales the hero so the selected part ends up about 60 units across; for example, a
			// part with lossy scale 2 on a hero of local scale 1 gives a new scale of 30.
			h.localScale = new Vector3(Mathf.Abs(60 * h.localScale.x / t.lossyScale.x),
				Mathf.Abs(60 * h.localScale.y / t.lossyScale.y),
				Mathf.Abs(60 * h.localScale.z / t.lossyScale.z));
			
			// Make floors align, then center on editor camera.
			h.rotation *= Quaternion.Inverse(tempHero.transform.rotation);
			h.rotation *= Quaternion.Euler(-90, 0, 0);
			// Moves the part's position to the origin and then back 40 units on z so it sits in
			// front of the editor camera.
			h.position -= t.position;
			h.position += new Vector3(0, 0, -40);

			// Disable colliders
			tempHero.baseModelTransform.GetComponent<BoxCollider>().enabled = false;
			tempHero.baseModelTransform.GetComponent<MeshCollider>().enabled = false;

			// Check if we have a displayedparts override (in Heroes this should always be the case).
			DesignInfo origOverrideDesign = null;
			DataModelMesh origOverrideMesh = null;
			if (displayedParts[newType] != null && displayedParts[newType].GetComponent<DesignDisplay>() != null)
			{
				origOverrideDesign = displayedParts[newType].GetComponent<DesignDisplay>().displayedDesign;
				origOverrideMesh = displayedParts[newType].GetComponent<DesignDisplay>().relatedMesh;
			}

			// If this is NOT an edit, we want to store what was removed.
			if (action != EditType.Edit)
			{
				HeroPart part = GetPartInSlot(slotType);
				if(part != null)
					_removedPartUid = part.meshUid;
				else
					_removedPartUid = "clear";
			}
			
			// Hide the old part and remove the part in the spot of the slot on the hero.
			ClearPart(null, true, true, slotType);
			RemoveFromDataModel(slotType);
			SetPartsTransparency(true, slotType);

			// With no design attached to the displayed part, Edit and Duplicate also fall back to
			// Create.
			if (action == EditType.Create || origOverrideDesign == null)
			{
				// Start editor (go to CreateIntro state).
				DesignManager.Instance.StartGoToEditor("Create", null, false, (EnuDesignType)selectedSlot);
			}
			else
			{
				if (action == EditType.Edit)
				{
					_currentPartMesh = origOverrideMesh;
					DesignManager.Instance.selectedDesign = origOverrideDesign;
					DesignManager.Instance.StartGoToEditor("Edit", null, false, (EnuDesignType)selectedSlot);
				}
				else if (action == EditType.Duplicate)
				{
					// Duplicate saves a clone under a new GUID, so the original mesh and its cost
					// stay on their own record.
					_currentPartMesh = origOverrideMesh.Clone();
					_currentPartMesh.cost = origOverrideMesh.cost;
					_currentPartMesh.uniqueID = SocialManager.Instance.GenerateGUID();
					_currentPartMesh.Save();

					DesignManager.Instance.selectedDesign = origOverrideDesign;
					DesignManager.Instance.StartGoToEditor("Customise", null, false, (EnuDesignType)selectedSlot);
				}
			}
			
			// Set camera so we view the correct part.
			ShowHidePartsButtonPressed(); // Set to show hero parts is false really.
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().x += 180f;
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateExternalValues();
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().totalPositionShift = GetPartParentTransform(slotType).position;

			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().TweenTo(partCameraPositions[newType].x + 180, partCameraPositions[newType].y, partCameraPositions[newType].z + 40);
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateDefaultPosition();

			// Reduce the lighting to show the part.
			ReferenceManagerEditor.Instance.directionalLighting.transform.localRotation = Quaternion.Euler(90, 0, 0);

			// Uncheck the show/hide hero parts
			showHidePartsButton.ChangeSelection(false);

			tempHero.SetPartsVisibility(false);
			ReferenceManagerSplash.Instance.cameraCubeController.GetComponent<CameraCubeController>().SetOffset(new Vector2(180, 0));

			yield return null;
		}
	}

	
}
