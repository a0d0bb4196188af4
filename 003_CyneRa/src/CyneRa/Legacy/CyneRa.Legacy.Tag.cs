/*
 * Drives one tag chip in a tag flow. SetData fills the label, reshaping Arabic-script text, sets
 * how clicks behave and sizes the background and collider to the label. Colour tweens switch
 * between the active look and the inactive look read at Start. A click does nothing in display
 * mode; in edit mode, when the cross is shown, it deletes the tag from the selected design or
 * shape; in selection mode it toggles the tag in the container's search input and reruns the
 * gallery search.
 */
using System.Collections.Generic;
using UnityEngine;
using Obvious.Soap;
using DataModel;


namespace CyneRa.Legacy
{
	public class Tag : MonoBehaviour
	{
		/// <summary>
		/// Holds a tag's text, user id and language code, with the language defaulting to en-GB.
		/// </summary>
		public class TagData
		{
			public string text;
			public int user_id;
			public string language_code;

			public TagData (string text, int user_id, string language_code = "en-GB")
			{
				this.text = text;
				this.user_id = user_id;
				this.language_code = language_code;
			}
		}
		public enum enuClickBehaviour
		{
			DisplayMode,
			EditMode,
			SelectionMode
		}

		[HideInInspector]
		public DataModelTag tagData;
		public GameObject tagBackground;
		Color inactiveBackgroundColor;
		public GameObject deleteCross;
		public UILabel tagLabel;
		Color inactiveLabelColor;
		public TagsFlow container;
		public bool isActive;
		public Color activeBackgroundColor = Color.black;
		public Color activeLabelColor = Color.gray;
		[HideInInspector]
		public float width;
		public enuClickBehaviour clickBehaviour;

		/// <summary>
		/// Each colour tween lasts this many seconds, and padding is added on each side of the
		/// label.
		/// </summary>
		float duration = 0.05f;
		int padding = 15;

		void Start ()
		{
			// The inactive colours are the widgets' starting colours, so they are read before any
			// switch to active.
			inactiveBackgroundColor = tagBackground.GetComponent<UIWidget> ().color;
			inactiveLabelColor = tagLabel.GetComponent<UIWidget> ().color;
			if (isActive) {
				SwitchColor ();
			}
		}

		void SwitchColor ()
		{
			TweenColor.Begin (tagBackground, duration, isActive ? activeBackgroundColor : inactiveBackgroundColor);
			TweenColor.Begin (tagLabel.gameObject, duration, isActive ? activeLabelColor : inactiveLabelColor);
		}

		public void SetActive ()
		{
			isActive = true;
			SwitchColor ();
		}

		public void SetInactive ()
		{
			isActive = false;
			SwitchColor ();
		}

		public void SetData (DataModelTag tagData, enuClickBehaviour mode, bool bActive, bool deletable)
		{
			this.tagData = tagData;
			tagLabel.text = tagData.text;
			// Text coded as Persian or Arabic, or holding Arabic characters, goes through
			// ArabicFixer before display.
			if (tagData.languageCode == "fa-IR" || tagData.languageCode.StartsWith ("ar") || 
                ArabicSupport.ArabicFixer.HasArabicCharacters(tagLabel.text))
            {
				tagLabel.text = ArabicSupport.ArabicFixer.Fix(tagLabel.text, true);
			}

			clickBehaviour = mode;

			// A deletable tag moves its label left by 11 and shows the cross.
			if (deletable) {
				tagLabel.transform.localPosition -= new Vector3 (11, 0, 0);
				UISprite sprite = tagBackground.GetComponent<UISprite> ();
				sprite.width = sprite.width + 25;
				width += 25;
				deleteCross.SetActive (true);
			}
			if (mode == enuClickBehaviour.EditMode) {
				// Edit-mode tags pass drags on to the scroll view.
				gameObject.AddComponent<UIDragScrollView> ();
			}

			if (bActive) {
				SetActive ();
			}

			// Resize sets width again from the label, keeping the 25 of room for a shown delete
			// cross.
			Resize ();
		}

		void Resize ()
		{
			UISprite sprite = tagBackground.GetComponent<UISprite> ();

			float actualWidth = tagLabel.width;
			int crossRoom = deleteCross.activeSelf ? 25 : 0;
			// Width is the label plus padding each side, plus room for a shown delete cross; e.g.
			// a 100 label gives 130, capped at the row's maximum with the label clipped to fit.
			width = actualWidth + padding * 2 + crossRoom;
			if (width > container.rowMaxWidth) {
				tagLabel.overflowMethod = UILabel.Overflow.ClampContent;
				tagLabel.width = ((int)container.rowMaxWidth) - padding * 2 - crossRoom;
				width = container.rowMaxWidth;
			}

			sprite.SetDimensions ((int)width, sprite.height);

			// The collider is widened to match the chip and must be a BoxCollider for the cast.
			BoxCollider col = (BoxCollider)GetComponent<Collider> ();
			col.size = new Vector3 (width, col.size.y, col.size.z);
		}

		void OnClick ()
		{
			if (clickBehaviour == enuClickBehaviour.DisplayMode)		// click behaviour for DISPLAY MODE (tag displayed but no action)
			{
				return;
			}

			if (clickBehaviour == enuClickBehaviour.EditMode) 		// click behaviour for EDIT MODE (makes both design & shape tags deletable)
			{
				// Design tags are removed from the selected design, whose metadata is saved only
				// if loaded, and the removal is sent through SocialManager.
				if (container.itemType == EnuItemType.Design) {
					if (deleteCross.activeInHierarchy) {
						DesignManager.Instance.selectedDesign.tagDatas.Remove (tagData);
						if (DesignManager.Instance.selectedDesign.isDataLoaded) {
							DesignManager.Instance.selectedDesign.SaveMetadata (true);
						}
						SocialManager.Instance.ValidateThenAddOrRemoveTags (false, DesignManager.Instance.selectedDesign, new string[]{ tagData.text });
					}
				} else if (container.itemType == EnuItemType.Mesh) {
					DataModelMesh dmMesh = ShapeExplorer.Instance.GetSelectedShape ();
					if (deleteCross.activeInHierarchy) {
						// The shape leaves the tag's category. An emptied category is dropped from
						// the user's categories and the panel refreshed; otherwise, if it is the
						// current category, the shape leaves the grid.
						if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey (tagData.text)) {
							HandleSocialEvents.Instance.meshInCategoriesIds [tagData.text].Remove (dmMesh.uniqueID);
							if (HandleSocialEvents.Instance.meshInCategoriesIds [tagData.text].Count == 0) {
								HandleSocialEvents.Instance.meshInCategoriesIds.Remove (tagData.text);
								UserSettings.Instance.userCategories.Remove (tagData.text);
								ShapePanelManager.Instance.RefreshUserCategories ();
							} else if (UserSettings.Instance.currentCategory == tagData.text) {
								ShapeExplorer.Instance.RemoveShapeFromGrid (ReferenceManagerStart.Instance.shape3DInShapePanelGrid.GetComponent<UIGrid> (), dmMesh.uniqueID);
							}
						}

						// The removal is sent and the tag dropped from the mesh whether or not the
						// category was tracked.
						SocialManager.Instance.AddOrRemoveMeshTags (false, dmMesh.uniqueID, tagData.text, HandleSocialEvents.Instance.gameObject);
						dmMesh.tagDatas.Remove (tagData);
					}
				}
				return;
			}

			if (clickBehaviour == enuClickBehaviour.SelectionMode)	// click behaviour for SELECTION MODE (records tag to input list and shows as selected)
			{
				isActive = !isActive;
				SwitchColor ();
				if (isActive) {
					container.AddToInput (tagLabel.text);	// add to input list (so can be selected by user in Gallery to use to search by tag/s)
				} else {
					container.RemoveFromInput (tagLabel.text);		// input list remove
				}
				// The search reruns with the previous text after every toggle.
				GallerySearch.Instance.OnSubmit (GallerySearch.Instance.sPreviousInputText, "");
			}
		}
	}
}
