/*
 * Drives one category tile in the shape and block panels or in the shop. SetCategory picks its
 * picture: built-in categories load a bundled resource chosen by design type and language, and
 * others resolve a pack id and load a cached image from disk through SetImageFromDisk. Pressing
 * the tile either selects a shop pack or switches the voxel or shape panel's category and closes
 * the category panel. Select copies the picture into selectedTexture and toggles its UV offset
 * every half second until the tile is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ArabicSupport;
using DG.Tweening;
using UnityEngine;

namespace CyneRa.Legacy
{
public class CategoryButton : MonoBehaviour {
	public int packId = -1;
	public string category = "";
	public Transform contentScaler;
	public EnuDesignType module = EnuDesignType.NoModule;
	public UITexture packTexture;
	public UIButtonScale buttonScale;
	public GameObject loadingIndicator;
	public GameObject newShapesBadge;
	public UITexture selectedTexture;
	public bool shopPack;
	void Start() {
		// Pops the tile in to full size; EnableButtonScale runs as the oncomplete, so button
		// scaling starts only after the tween ends.
		iTween.ScaleTo(base.gameObject, iTween.Hash("scale", Vector3.one, "time", 0.35f, "easetype", iTween.EaseType.easeOutBack, "oncomplete", "EnableButtonScale", "oncompletetarget", base.gameObject));
	}
	private void OnDisable() {
		// FlipSelectedTexture was started by name, so it can be stopped by name here.
		StopCoroutine("FlipSelectedTexture");
	}
	void EnableButtonScale() {
		buttonScale.enabled = true;
	}
	public void SetCategory(string category) {
		this.category = category;
		if (UserSettings.Instance.newShapesInCategory.ContainsKey(category) || UserSettings.Instance.newBlocksInCategory.ContainsKey(category)) {
			newShapesBadge.SetActive(value: true);
		}
		if (ShapeExplorer.Instance.IsInternalCategory(category) || category == "_offline") {
			string designKind = ((ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel) ? "shaper" : "blocker");
			string languageSuffix = "";
			// Chinese cultures use the "_chinese" image for every category, while Ukrainian and
			// Spanish use their suffix for every category except "Learn". E.g. "Learn" for a shape
			// design under Chinese loads internal_shape_packs/Learn_shaper_small_chinese.
			if (global::SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture != null && global::SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Contains("zh")) {
				languageSuffix = "_chinese";
			}
			else if (global::SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture != null && global::SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("uk") && category != "Learn") {
				languageSuffix = "_uk";
			}
			else if (global::SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture != null && global::SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("es") && category != "Learn") {
				languageSuffix = "_es";
			}
			packTexture.mainTexture = Resources.Load("internal_shape_packs/" + category + "_" + designKind + "_small" + languageSuffix) as Texture2D;
			loadingIndicator.SetActive(value: false);
			return;
		}
		packId = ShapeExplorer.Instance.GetCardPackIdFromCategoryString(category);
		// An unknown pack id is only logged when online; in both cases the disk lookup below runs
		// with the id that was found.
		if (packId == -1 && SocialManager.Instance.m_bIsConnectedToInternet) {
			Debug.LogError("pack id not found and not internal pack");
		}
		SetImageFromDisk();
	}
	public void Select() {
		selectedTexture.mainTexture = packTexture.mainTexture;
		StartCoroutine("FlipSelectedTexture");
	}
	public void SetImageFromDisk() {
		string packKind = ((ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel) ? "shape" : "block");
		string path = MakerAssets.PATH_UI_TEXTURES + packKind + "_pack_small_" + packId + ".png";
		FileInfo fileInfo = new FileInfo(path);
		// Falls back to the same name with .jpg; if neither file exists, the indicator and texture
		// stay as they are.
		if (!fileInfo.Exists) {
			fileInfo = new FileInfo(path.Replace(".png", ".jpg"));
		}
		if (fileInfo.Exists) {
			loadingIndicator.SetActive(value: false);
			FileStream fileStream = fileInfo.OpenRead();
			byte[] imageBytes = new byte[fileInfo.Length];
			fileStream.Read(imageBytes, 0, (int)fileInfo.Length);
			fileStream.Close();
			// LoadImage replaces the 4x4 size with the decoded image's dimensions.
			Texture2D packImage = new Texture2D(4, 4);
			packImage.LoadImage(imageBytes);
			packImage.name = "CategoryButton " + packId;
			packTexture.mainTexture = packImage;
			loadingIndicator.SetActive(value: false);
		}
	}
	public void OnButtonPressed() {
		if (shopPack) {
			ShapeExplorer.Instance.SelectPack(base.gameObject);
		}
		else if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel) {
			VoxelPanelManager.Instance.UserCategoryChanged(category);
			VoxelPanelManager.Instance.CloseCategoryPanel();
		}
		else {
			ShapePanelManager.Instance.UserCategoryChanged(category);
			ShapePanelManager.Instance.CloseCategoryPanel();
		}
	}
	IEnumerator FlipSelectedTexture() {
		float yOne = 0.005f;
		float yTwo = 0.395f;
		while (true) {
			yield return new WaitForSeconds(0.5f);
			Rect uvRect = selectedTexture.uvRect;
			// Toggles between 0.005 and 0.395; a starting value equal to neither goes to 0.005
			// first.
			uvRect.y = ((selectedTexture.uvRect.y == yOne) ? yTwo : yOne);
			selectedTexture.uvRect = uvRect;
		}
	}
}}
