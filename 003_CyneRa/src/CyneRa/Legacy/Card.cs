/*
 * Displays one mesh as a collectable card, with text labels, a rarity badge, card-type textures on
 * the renderer's material and a picture of the shape. SetMesh fills everything from a
 * DataModelMesh. ShowImage uses the mesh's texture if it has one; otherwise it starts FetchImage,
 * which downloads the picture, writes it under MakerAssets.PATH_MESHES and redraws if the card
 * still shows the same mesh. Flip and AestheticRotation turn the card with iTween, and
 * CardUnlocked updates the look when a locked mesh becomes available.
 */
using System.Collections;
using System.IO;
using ArabicSupport;
using UnityEngine;

namespace CyneRa.Legacy
{
public class Card : MonoBehaviour {
	public Material regularMaterial;
	public Material rainbowMaterial;
	public Renderer myRenderer;
	public UIDragCamera uiDragCamera;
	public bool @dynamic;
	public DataModelMesh dataModelMesh;
	public UILabel titleLabel;
	public UILabel descriptionLabel;
	public UILabel costLabel;
	public UILabel rarityLabel;
	public UISprite raritySprite;
	public Color uncommonFrom;
	public Color uncommonTo;
	public Color rareFrom;
	public Color rareTo;
	public Color superRareFrom;
	public Color superRareTo;
	public Color rainbowFrom;
	public Color rainbowTo;
	public Color labelDarkColour;
	public UITexture shapeTexture;
	public bool luckyDip;
	public bool aestheticRotation;
	public bool useThumbnailImage;
	/// <summary>
	/// Set by Flip; ShowImage uses it to flip the card face-up once its picture is shown.
	/// </summary>
	private bool _faceDown;
	/// <summary>
	/// Set when an image was requested while the object was inactive, so OnEnable starts the
	/// download then.
	/// </summary>
	bool _getImageWhenEnabled;
	bool wasArabic;
	NGUIText.Alignment originalTitleAlignment;
	NGUIText.Alignment originalDescriptionAlignment;
	UIWidget.Pivot originalTitlePivot;
	UIWidget.Pivot originalDescriptionPivot;
	/// <summary>
	/// The pivots are saved once so SetMesh can mirror them for Arabic and restore them afterwards.
	/// </summary>
	void Awake() {
		originalTitlePivot = titleLabel.pivot;
		originalDescriptionPivot = descriptionLabel.pivot;
	}
	private void OnEnable() {
		if (_getImageWhenEnabled) {
			base.StartCoroutine("FetchImage");
		}
	}
	public void SetMesh(DataModelMesh dataModelMesh, bool fetchImageIfDoesNotExist = true) {
		this.dataModelMesh = dataModelMesh;
		string title = dataModelMesh.GetLocalisedName();
		string description = dataModelMesh.GetLocalisedDescription();
		// For Arabic the description is reshaped and re-wrapped to the label width; pivots are
		// restored only if an earlier call had switched them.
		if (ArabicFixer.IsCurrentLanguageArabic) {
			wasArabic = true;
			titleLabel.pivot = ArabicFixer.GetProperPivot(originalTitlePivot);
			descriptionLabel.pivot = ArabicFixer.GetProperPivot(originalDescriptionPivot);
			description = ArabicFixer.Fix(description, true);
			description = ArabicFixer.GetCorrectMultiLineText(description, descriptionLabel.width, descriptionLabel.bitmapFont, descriptionLabel.ArabicFontSize);
		}
		else if (wasArabic) {
			titleLabel.pivot = originalTitlePivot;
			descriptionLabel.pivot = originalDescriptionPivot;
		}
		titleLabel.text = title;
		descriptionLabel.text = description;
		costLabel.text = dataModelMesh.cost.ToString();
		// Unlocked meshes get a dark grey cost (76, 79, 84 out of 255), and locked ones get a
		// white cost.
		costLabel.color = dataModelMesh.unlocked ? new Color(76f / 255f, 79f / 255f, 84f / 255f) : Color.white;
		// Must run before the texture calls below, because it may replace myRenderer.material with
		// the rainbow or regular material, and textures set earlier would be on the discarded one.
		SetRarity(dataModelMesh.rarity, false);
		// Voxel meshes use the "blocker" card, Shape and Mesh use the "shaper" card, and any other
		// type uses the "hero" card, e.g. resource cards/card_shaper_base.
		string cardType = (dataModelMesh.meshType == DataModel.MeshType.Voxel) ? "blocker" : ((dataModelMesh.meshType == DataModel.MeshType.Shape || dataModelMesh.meshType == DataModel.MeshType.Mesh) ? "shaper" : "hero");
		myRenderer.material.SetTexture("_MainTex", Resources.Load("cards/card_" + cardType + "_base") as Texture2D);
		if (dataModelMesh.rarity == "Rainbow") {
			myRenderer.material.SetTexture("vxvvvw", Resources.Load("cards/card_rainbow_mask") as Texture2D);
			myRenderer.material.SetTexture("vwwxwx", Resources.Load("cards/rainbow") as Texture2D);
			myRenderer.material.SetTexture("xvwvwx", Resources.Load("cards/card_rainbow_normal") as Texture2D);
		}
		else {
			myRenderer.material.SetTexture("vxvvvw", Resources.Load("cards/card_mask") as Texture2D);
		}
		// A value of 1 renders a locked card in greyscale, and 0 renders it in full colour.
		myRenderer.material.SetFloat("_Greyscale", dataModelMesh.unlocked ? 0f : 1f);
		ShowImage(fetchImageIfDoesNotExist);
	}
	public void Clear() {
		dataModelMesh = null;
		myRenderer.material = null;
		shapeTexture.mainTexture = null;
	}
	public bool ImageExists() {
		if (useThumbnailImage) {
			return dataModelMesh.GetTexture() != null;
		}
		return dataModelMesh.GetLargeTexture() != null;
	}
	/// <summary>
	/// Picks the thumbnail or large texture by useThumbnailImage. Without a picture it downloads
	/// now if the object is active, or defers to OnEnable unless the card is dynamic; with
	/// fetchIfDoesNotExist false nothing is requested.
	/// </summary>
	public void ShowImage(bool fetchIfDoesNotExist) {
		Texture2D texture = useThumbnailImage ? dataModelMesh.GetTexture() : dataModelMesh.GetLargeTexture();
		if (texture) {
			shapeTexture.mainTexture = texture;
			if (!luckyDip) {
				if (_faceDown) {
					Flip(true, false);
				}
				else if (aestheticRotation) {
					// Starts at 165 degrees so AestheticRotation can swing it between there and
					// 195.
					base.gameObject.transform.localEulerAngles = new Vector2(0f, 165f);
					AestheticRotation();
				}
			}
		}
		else if (fetchIfDoesNotExist) {
			if (base.gameObject.activeInHierarchy) {
				base.StartCoroutine("FetchImage");
			}
			else if (!@dynamic) {
				_getImageWhenEnabled = true;
			}
		}
	}
	IEnumerator FetchImage() {
		// The id is captured first because the card may be given another mesh while the download
		// runs.
		string fetchingMeshId = dataModelMesh.uniqueID;
		string location = "";
		if (useThumbnailImage) {
			location = "img/mesh/thumbnail/" + fetchingMeshId + ".jpg";
		}
		else {
			location = "img/mesh/" + fetchingMeshId + "_lrg.jpg";
		}
		// Waits for the download, then takes the texture out of SocialManager's shared dictionary
		// so the entry does not linger there.
		yield return base.StartCoroutine(SocialManager.Instance.LoadTexturePerformQuery(location, "", 2, true, ""));
		Texture2D texture = SocialManager.Instance.m_dRequestedTextures[location];
		SocialManager.Instance.m_dRequestedTextures.Remove(location);
		if (texture != null) {
			string shapeImagePath = "";
			if (useThumbnailImage) {
				shapeImagePath = MakerAssets.PATH_MESHES + fetchingMeshId + ".png";
			}
			else {
				shapeImagePath = MakerAssets.PATH_MESHES + fetchingMeshId + "_lrg.png";
			}
			FileStream fileStream = new FileInfo(shapeImagePath).OpenWrite();
			byte[] pngBytes = texture.EncodeToPNG();
			// Truncating first keeps a longer file already on disk from leaving trailing bytes
			// after the new PNG.
			fileStream.SetLength(0L);
			fileStream.Flush();
			fileStream.Write(pngBytes, 0, pngBytes.Length);
			fileStream.Close();
			// Redraws only if the card still shows the mesh that was fetched; passing false
			// prevents another download.
			if (dataModelMesh != null && dataModelMesh.uniqueID == fetchingMeshId) {
				ShowImage(false);
			}
		}
	}
	public void SelectCard() {
		AnalyticsManager.Instance.LogEvent("Shop:Card:Select", -1f);
		ShapeExplorer.Instance.SelectShape(null, dataModelMesh.uniqueID);
	}
	public void Flip(bool faceUp, bool instant) {
		iTween.Stop(base.gameObject);
		// Face up is 180 degrees, or 165 with aesthetic rotation, and face down is 0. An animated
		// flip takes 0.75 s and then starts AestheticRotation.
		float yAngle = faceUp ? (aestheticRotation ? 165f : 180f) : 0f;
		if (instant) {
			base.transform.localEulerAngles = new Vector2(0f, yAngle);
			AestheticRotation();
		}
		else {
			iTween.RotateTo(base.gameObject, iTween.Hash("y", yAngle, "time", 0.75f, "easetype", iTween.EaseType.easeOutCubic, "oncomplete", "AestheticRotation", "oncompletetarget", base.gameObject));
		}
		_faceDown = !faceUp;
	}
	void AestheticRotation() {
		if (aestheticRotation) {
			// Ping-pongs the y angle between its current value and 195 over 5 s per leg, with no
			// end.
			iTween.RotateTo(base.gameObject, iTween.Hash("y", 195f, "time", 5, "easetype", iTween.EaseType.easeInOutCubic, "looptype", iTween.LoopType.pingPong));
		}
	}
	/// <summary>
	/// Passing true keeps the current material, so textures set by SetMesh survive. A locked mesh
	/// hides the badge and uses the dark label colour whatever the rarity. When unlocked, each
	/// known rarity picks its gradient pair, and Common turns the gradient off.
	/// </summary>
	public void SetRarity(string rarityString, bool ignoreMaterialReassign) {
		rarityLabel.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("Rarity" + rarityString, true).ToUpper();
		if (!ignoreMaterialReassign) {
			myRenderer.material = ((rarityString == "Rainbow") ? rainbowMaterial : regularMaterial);
		}
		raritySprite.applyGradient = rarityString != "Common";
		if (!dataModelMesh.unlocked) {
			raritySprite.gameObject.SetActive(value: false);
			rarityLabel.color = labelDarkColour;
			return;
		}
		raritySprite.gameObject.SetActive(value: true);
		if (rarityString == "Common") {
			raritySprite.applyGradient = false;
			rarityLabel.color = labelDarkColour;
		}
		else if (rarityString == "Uncommon") {
			raritySprite.gradientTop = uncommonFrom;
			raritySprite.gradientBottom = uncommonTo;
			rarityLabel.color = Color.white;
		}
		else if (rarityString == "Rare") {
			raritySprite.gradientTop = rareFrom;
			raritySprite.gradientBottom = rareTo;
			rarityLabel.color = Color.white;
		}
		else if (rarityString == "SuperRare") {
			raritySprite.gradientTop = superRareFrom;
			raritySprite.gradientBottom = superRareTo;
			rarityLabel.color = Color.white;
		}
		else if (rarityString == "Rainbow") {
			raritySprite.gradientTop = rainbowFrom;
			raritySprite.gradientBottom = rainbowTo;
			rarityLabel.color = Color.white;
		}
	}
	/// <summary>
	/// Clears the greyscale and re-runs SetRarity without swapping the material, which now shows
	/// the badge.
	/// </summary>
	public void CardUnlocked() {
		myRenderer.material.SetFloat("_Greyscale", 0f);
		SetRarity(dataModelMesh.rarity, true);
	}
}}
