/*
 * Shows one mesh part as a recycled cell in a wrapping scroll list in the hero editor. SetData
 * takes the mesh from the searchable item, sets the selection border and the delete overlay, and
 * SetImage fills the picture. The picture comes from the mesh's texture if it has one, and
 * otherwise from a download whose result comes back through ImageReceived. The id "clear" marks a
 * special entry: it shows a clear sprite, or a back icon while the editor is in delete mode.
 * Deleting asks for confirmation first and then updates the mesh, its parent design, the cloud
 * copy and the editor's slot list.
 */
using DataModel;
using CyneRa.Extensions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using SmartLocalization;

/// <summary>
/// The HeroPartButton class inherits from WrapObject and so is wrapped within a scrollview and… stuff
/// </summary>


namespace CyneRa.Legacy
{
	public class HeroPartButton : WrapObject
    {

        /// <summary>
        /// Returns an empty string when no mesh is set; SetData compares it with "clear".
        /// </summary>
        public string GetPartId
		{
			get
			{
				if (_mesh == null)
				{
					return "";
				}
				return _mesh.GetId();
			}
		}
		
		/// <summary>
		/// Gets the design uid based on the _mesh owned by this object
		/// </summary>
		/// <value>The get design uid.</value>
		public string GetDesignUid
		{
			get
			{
				if (_mesh == null)
				{
					return "";
				}

				return _mesh.designUid;
			}
		}
		
		/// <summary>
		/// Gets the part user identifier.
		/// </summary>
		/// <value>The part user identifier.</value>
		public int GetPartUserId
		{
			get
			{
				if (_mesh == null)
				{
					// -1 means no mesh is set.
					return -1;
				}

				return _mesh.ownerID;
			}
		}

        public UISprite clearSprite;
        public GameObject backIconObject;
        public GameObject[] disableForBackButton;
		public GameObject deletePanel;

		private List<MeshType> _clearTypesOnDelete = new List<MeshType>();
		
        /// <summary>
        /// SetData sets this and Clear sets it to null. SetImage, SetPictureUrl, ImageReceived and
        /// ConfirmDeleteMesh use it without a null check, so they need SetData to have run first.
        /// </summary>
        private DataModelMesh _mesh;

		/// <summary>
		/// Clears this instance of unecessary data
		/// </summary>
		public override void Clear()
		{
            // Puts the cell back into its loading state so it can be reused for another item.
            _mesh = null;
            clearSprite.gameObject.SetActive(false);
            backIconObject.SetActive(false);
            foreach (GameObject go in disableForBackButton)
            {
                go.SetActive(true);
            }
            uiTexture.gameObject.SetActive(true);
			uiTexture.mainTexture = null;
			loadingIndicator.SetActive(true);
		}

        public override void SetData(ISearchable iSearchable)
        {
            _mesh = iSearchable.GetValue() as DataModelMesh;

            // The cell is highlighted only if its part is worn in the selected slot. Otherwise the
            // first child's border is reset, and if the editor still points at this cell as the
            // selected button, that reference is cleared.
            if (HeroEditor.Instance.WearingPartInSelectedSlot(_mesh.uniqueID))
            {
                HeroEditor.Instance.SelectButtonWithUid(_mesh.uniqueID);
            }
            else
            {
                UISprite spr = this.transform.GetChild(0).GetComponent<UISprite>();
                spr.color = Color.white;
                spr.spriteName = "2pixelborder";

                if (HeroEditor.Instance.selectedPartButton == gameObject)
                {
                    HeroEditor.Instance.selectedPartButton = null;
                }
            }

			// The delete overlay appears only in delete mode, never on the "clear" entry, and only
			// for parts that have a design uid.
			deletePanel.SetActive(HeroEditor.Instance._showingDeleteOnPartButtons && GetPartId != "clear" && !string.IsNullOrEmpty(GetDesignUid));
			
            base.SetData(iSearchable);
        }
		
		public void SelectPart()
		{
			if (_mesh == null)
			{
				return;
			}

			// Taps are ignored while a request for this mesh is still waiting for a response.
			if (_mesh.waitingForResponse)
			{
				return;
			}

            // In delete mode the "clear" entry works as a back button: it leaves delete mode
            // instead of selecting a part.
            if (_mesh.uniqueID == "clear" && HeroEditor.Instance._showingDeleteOnPartButtons)
            {
                HeroEditor.Instance.HideDeleteOnHeroParts();
				return;
            }

			HeroEditor.Instance.SelectPartFromHeroEditor(HeroEditor.Instance.selectedSlot, _mesh.uniqueID);
		}
		
		public void SetPictureUrl(string url)
		{
			_mesh.pictureUrl = url;
			// Goes through the scroller, which stops this cell's earlier image coroutine before it
			// starts a new one.
			HeroEditor.Instance.CurrentScroller.SetImageForWrapObject(this, _mesh);
		}
		
		public override IEnumerator SetImage(ISearchable iSearchable)
		{
			if (_mesh.uniqueID == "clear")
            {
                loadingIndicator.SetActive(false);
                uiTexture.gameObject.SetActive(false);
                clearSprite.gameObject.SetActive(!HeroEditor.Instance._showingDeleteOnPartButtons);
                backIconObject.SetActive(HeroEditor.Instance._showingDeleteOnPartButtons);
                foreach (GameObject go in disableForBackButton)
                {
                    go.SetActive(!HeroEditor.Instance._showingDeleteOnPartButtons);
                }
            }
			else
			{
                clearSprite.gameObject.SetActive(false);
                uiTexture.gameObject.SetActive(true);
                Texture2D tex = _mesh.GetTexture();
				
				// There are three cases: a texture already exists, a request is pending, or a
				// picture URL exists and a download starts. If none apply, the loading indicator
				// keeps its current state.
				if (tex != null)
				{
					tex.name = _mesh.uniqueID;
					loadingIndicator.SetActive(false);
					uiTexture.mainTexture = tex;
				}
				else if (_mesh.waitingForResponse)
				{
					loadingIndicator.SetActive(true);
				}
				else if (!string.IsNullOrEmpty(_mesh.pictureUrl))
				{
					// This button is passed as the receiver, so the finished texture comes back
					// through ImageReceived.
					StartCoroutine(SocialManager.Instance.LoadMeshTextureWWW(_mesh.pictureUrl, _mesh.uniqueID, null, false, null, this));
					loadingIndicator.SetActive(true);
				}
				
				yield return null;
			}
		}
		
		public override void ImageReceived(string id, Texture2D tex)
		{
			// The PNG is written under the id before the id check, so a texture that arrives after
			// the cell was reused is still saved to disk.
			System.IO.File.WriteAllBytes(MakerAssets.PATH_MESHES + id + ".png", tex.EncodeToPNG());
			
			// The cell may show a different mesh by now, so the texture is applied only if the id
			// still matches.
			if (id == _mesh.uniqueID)
			{
				uiTexture.mainTexture = tex;
                MasterAudio.PlaySoundAndForget("MeshPopIn", 1f, HelperExtension.GetRandomMusicalPitch());
                loadingIndicator.SetActive(false);
			}
		}

		public void DeletePart()
		{
            var languageManager = LanguageManager.Instance;
			// The popup gets this object and the method name "ConfirmDeleteMesh" as the target for
			// the answer, so this string must match the method's name.
			PopupManager.Instance.ShowYesNoPopup(
                languageManager.GetTextValue("DialogTitle7"),
				languageManager.GetTextValue("DialogContent8"),
                languageManager.GetTextValue("ButtonYes"),
                languageManager.GetTextValue("ButtonNo"),
				gameObject, "ConfirmDeleteMesh", PopupType.delete, 10);
		}

		public void ConfirmDeleteMesh(bool confirmed)
		{
			if (confirmed)
			{
				// A part without a design uid has nothing to delete, so the code only leaves
				// delete mode.
				if (string.IsNullOrEmpty(GetDesignUid))
				{
					HeroEditor.Instance.HideDeleteOnHeroParts();
					return;
				}
				
				// Delete mesh
				_mesh.isInHeroDrawer = false;
				// The mesh is marked as deleted and its metadata saved locally before any cloud
				// call, so the deletion still holds when the device is offline.
				_mesh.wasDeleted = true;
				_mesh.SaveMetadata();
				
				// Designs are saved and uploaded on delete (mark as deleted) and then immediately deleted. This is to avoid the bug
				// that appears if you go to the main game and your design isn't deleted in the cloud
				if (!string.IsNullOrEmpty(_mesh.designUid))
				{
					// The parent design is flagged as deleted and dropped as the last edited
					// design. It is saved only if the player owns it and its data is loaded, and
					// then it is removed from challenges and from the competition.
					var parentDesign = DesignManager.Instance.GetDesign(_mesh.designUid);
					if (parentDesign != null)
					{
						parentDesign.isDeleted = true;

						if (ShapeManager.Instance.lastEditedDesignId == parentDesign.globalUID)
						{
							ShapeManager.Instance.lastEditedDesignId = "";
						}

						if (DesignManager.Instance.ownedDesigns.ContainsKey(parentDesign.globalUID) && parentDesign.isDataLoaded)
						{
							parentDesign.SaveMetadata();
						}

						ChallengeManager.Instance.RemoveDesignFromAnyChallenges(parentDesign.globalUID);
						Competition.Instance.RemoveDesignFromCompetition(parentDesign.globalUID);
					}
				}
				
				if (SocialManager.Instance.m_bIsConnectedToInternet)
				{
					SocialManager.Instance.DeleteMeshAndAssociatedDesign(_mesh.uniqueID, HandleSocialEvents.Instance.gameObject);
				}

				if (HeroEditor.Instance.WearingPartInSelectedSlot(_mesh.uniqueID))
				{
					// After the worn part is cleared, if the part still counts as worn and it is a
					// hand, the other hand is cleared as well. Then the user hero's lastChange is
					// updated.
					HeroEditor.Instance.ClearPart(ReferenceManagerSplash.Instance.editorHero, isInEditor: true, isEditorHero: true, _mesh.meshType);

					if (HeroEditor.Instance.WearingPartInSelectedSlot(_mesh.uniqueID))
					{
						if (_mesh.meshType == MeshType.rightHand)
						{
							HeroEditor.Instance.ClearPart(ReferenceManagerSplash.Instance.editorHero, isInEditor: true, isEditorHero: true, meshType: MeshType.leftHand);
						}
						else if (_mesh.meshType == MeshType.leftHand)
						{
							HeroEditor.Instance.ClearPart(ReferenceManagerSplash.Instance.editorHero, isInEditor: true, isEditorHero: true, meshType: MeshType.rightHand);
						}
					}

					DesignInfo hero = DesignManager.Instance.GetUserHero();

					if (hero != null)
					{
						hero.lastChange = System.DateTime.Now.Ticks;
					}
				}

				// The mesh is removed from the selected slot's list, and reselecting the slot
				// refreshes the displayed list.
				HeroEditor.Instance.meshesBySlot[HeroEditor.Instance.selectedSlot].Remove(_mesh);
				HeroEditor.Instance.ReselectSelectedSlot();
			}
		}
    }
}
