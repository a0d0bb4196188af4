/*
 * Creates, edits and duplicates custom hero parts: the costume slot is painted directly on the
 * hero's base model with Paint in 3D, and the other slots are built from shapes through
 * `ShapeManager`. The button handlers send `HeroCostume` to `StartPainting` and the other slots,
 * except `headTexture` and `randomizedHairColor`, to the `EditPart` coroutine. A painting session
 * sets `_painting`, `_currentEditType`, `_removedPartUid`, `hasDrawn` and `_currentPartMesh`, and
 * later calls read them. `CancelNewPart` uses them to restore the previous costume, while
 * `SavePartPressed`, `ShowMeshTitlePanel` and `CompleteNewPart` use them to save the result.
 * Saving captures the painted texture, or swaps in white materials for shape parts, and then
 * `TakeCustomPartSnapshots` writes the mesh snapshot before the design snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CyneRa.Legacy;
using PaintIn3D;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
    public partial class HeroEditor : MonoBehaviour
    {
    	/// <summary>
    	/// While painting, this only clears the paint texture and returns, with no undo entry.
    	/// Otherwise it pushes a copy of the user hero's data onto undo, clears every displayed
    	/// slot, the skin and hair colour and the hero, and can empty the saved parts list.
    	/// </summary>
    	public void ResetHero(bool addUndo = true, bool saveToDataModel = true)
    	{
    		// Like the other methods here, this uses the active game's avatar `Hero` when one
    		// exists, and otherwise the splash editor hero.
    		Hero editorHero = ReferenceManagerSplash.Instance.editorHero;
    		if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null)
    		{
    			editorHero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();
    		}
    		if (_painting)
    		{
    			P3dPaintableTexture paintableTexture = editorHero.baseModelTransform.gameObject.GetComponent<P3dPaintableTexture>();
    			// In Edit or Duplicate mode the texture may not be activated yet. Setting
    			// `hasDrawn` makes a later back or save press treat the cleared texture as a
    			// change.
    			if (_currentEditType != EditType.Create && !paintableTexture.Activated)
    			{
    				paintableTexture.Activate();
    				hasDrawn = true;
    			}
    			// The alpha is set to zero, the same clear colour `StartPainting` gives a new
    			// costume.
    			Color clearColour = selectedSkinColour;
    			clearColour.a = 0f;
    			paintableTexture.Clear(clearColour);
    			return;
    		}
    		DesignInfo userHero = DesignManager.Instance.GetUserHero();
    		if (addUndo && userHero != null && userHero.heroData != null)
    		{
    			DataModel.DataModelHero heroData = DesignManager.Instance.GetUserHero().heroData;
    			DataModel.DataModelHero dataModelHero = new DataModel.DataModelHero();
    			dataModelHero.animationFrame = heroData.animationFrame;
    			dataModelHero.animationName = heroData.animationName;
    			dataModelHero.hairColor = heroData.hairColor;
    			// The parts list is copied into a new `List` so that clearing `heroData.parts`
    			// further down does not also empty this undo entry.
    			dataModelHero.parts = new List<DataModel.DataHeroPartSetup>((heroData.parts != null) ? heroData.parts : new List<DataModel.DataHeroPartSetup>());
    			dataModelHero.skinColor = heroData.skinColor;
    			ShapeManager.Instance.AddToUndo(dataModelHero);
    		}
    		// Slot index `i` maps to `MeshType` `i + 100`, so `displayedParts[3]` is cleared
    		// through `MeshType` 103 with the uid "clear".
    		for (int i = 0; i < displayedParts.Length; i++)
    		{
    			if (displayedParts[i] != null)
    			{
    				SelectPart((DataModel.MeshType)(i + 100), "clear", null, true, editorHero, true, false, false, "", false);
    			}
    		}
    		SetSkinColour(Color.white, true, false, false);
    		SelectPart(DataModel.MeshType.randomizedHairColor, "clear", null, true, editorHero, true, false, false, "", false);
    		editorHero.Clear(true);
    		// This runs only when `saveToDataModel` is set and the user hero has at least one
    		// part. Each part's `meshUID` is logged as an error before the list is emptied.
    		if (DesignManager.Instance.GetUserHero() != null && DesignManager.Instance.GetUserHero().heroData != null && DesignManager.Instance.GetUserHero().heroData.parts != null && DesignManager.Instance.GetUserHero().heroData.parts.Count > 0 && saveToDataModel)
    		{
    			foreach (DataModel.DataHeroPartSetup part in DesignManager.Instance.GetUserHero().heroData.parts)
    			{
    				Debug.LogError("Removing hero part with missing mesh UID " + part.meshUID);
    			}
    			DesignManager.Instance.GetUserHero().heroData.parts.Clear();
    		}
    		if (addUndo)
    		{
    			// The refresh is called by name after 0.25 seconds through `Invoke`, so the string
    			// must match the method name.
    			Invoke("RefreshUndoRedoClearButtons", 0.25f);
    		}
    	}

    	public bool ArePartsLoading()
    	{
    		if (loadingParts.Count > 0)
    		{
    			return true;
    		}
    		return false;
    	}

    	/// <summary>
    	/// Walks every part parent transform in the `MeshType` range and returns `true` if any
    	/// `DesignDisplay` under one is `Loading` or `Filling`. The `break` leaves only the inner
    	/// loop, and once `result` is `true` it stays `true`.
    	/// </summary>
    	public bool AreDesignDisplaysLoading()
    	{
    		bool result = false;
    		// Checks every mesh type from HeroHair up to but not including blend7.
    		for (DataModel.MeshType meshType = DataModel.MeshType.HeroHair; meshType < DataModel.MeshType.blend7; meshType = meshType + 1)
    		{
    			// Slots without a parent transform are skipped.
    			Transform partParentTransform = GetPartParentTransform(meshType, null);
    			if (!(partParentTransform != null))
    			{
    				continue;
    			}
    			DesignDisplay[] designDisplays = partParentTransform.GetComponentsInChildren<DesignDisplay>();
    			if (designDisplays == null)
    			{
    				continue;
    			}
    			foreach (DesignDisplay designDisplay in designDisplays)
    			{
    				if (designDisplay.state == DesignDisplay.State.Loading || designDisplay.state == DesignDisplay.State.Filling)
    				{
    					result = true;
    					break;
    				}
    			}
    		}
    		return result;
    	}

    	/// <summary>
    	/// Unlike the Edit and Duplicate handlers, this hides the slot tabs before checking the
    	/// slot, even for `headTexture` and `randomizedHairColor`, where nothing is started.
    	/// </summary>
    	public void MakeButtonPressed()
    	{
    		HideSlotTabs();
    		if (selectedSlot == DataModel.MeshType.HeroCostume)
    		{
    			StartPainting(EditType.Create);
    		}
    		else if (selectedSlot != DataModel.MeshType.headTexture && selectedSlot != DataModel.MeshType.randomizedHairColor)
    		{
    			StartCoroutine(EditPart(selectedSlot, EditType.Create));
    		}
    	}

    	public void EditPartButtonPressed()
    	{
    		if (selectedSlot == DataModel.MeshType.HeroCostume)
    		{
    			HideSlotTabs();
    			StartPainting(EditType.Edit);
    		}
    		else if (selectedSlot != DataModel.MeshType.headTexture && selectedSlot != DataModel.MeshType.randomizedHairColor)
    		{
    			StartCoroutine(EditPart(selectedSlot, EditType.Edit));
    		}
    	}

    	public void DuplicatePartButtonPressed()
    	{
    		if (selectedSlot == DataModel.MeshType.HeroCostume)
    		{
    			HideSlotTabs();
    			StartPainting(EditType.Duplicate);
    		}
    		else if (selectedSlot != DataModel.MeshType.headTexture && selectedSlot != DataModel.MeshType.randomizedHairColor)
    		{
    			StartCoroutine(EditPart(selectedSlot, EditType.Duplicate));
    		}
    	}

    	/// <summary>
    	/// For the costume, this keeps the work only if something was drawn; for shape slots, only
    	/// if the canvas holds shapes. Otherwise the session is cancelled. Any active popup
    	/// tutorial is ended in every case.
    	/// </summary>
    	public void CustomPartBackButtonPressed()
    	{
    		Hero editorHero = ReferenceManagerSplash.Instance.editorHero;
    		if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null)
    		{
    			editorHero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();
    		}
    		if (selectedSlot == DataModel.MeshType.HeroCostume)
    		{
    			editorHero.baseModelTransform.gameObject.GetComponent<P3dPaintableTexture>();
    			if (hasDrawn)
    			{
    				SetTitleAndCostToCurrentMesh();
    				CompleteNewPart();
    			}
    			else
    			{
    				CancelNewPart();
    			}
    		}
    		else if (ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Count > 0)
    		{
    			SetTitleAndCostToCurrentMesh();
    			CompleteNewPart();
    		}
    		else
    		{
    			PartCreateEditCancel();
    		}
    		if (PopupTutorials.Instance.PopupTutorialActive)
    		{
    			PopupTutorials.Instance.EndCurrentTutorial();
    		}
    	}

    	/// <summary>
    	/// A cost of -1 marks a part as not for sale: the price label is hidden, `notForSaleObject`
    	/// is shown and the price input keeps its old value. A Create session or a null mesh resets
    	/// the title to empty and the price to 0.
    	/// </summary>
    	private void SetTitleAndCostToCurrentMesh()
    	{
    		if (_currentPartMesh == null || _currentEditType == EditType.Create)
    		{
    			meshPriceInput.label.gameObject.SetActive(true);
    			notForSaleObject.SetActive(false);
    			meshPriceInput.value = 0.ToString();
    			meshTitleInput.value = "";
    		}
    		else
    		{
    			Debug.LogFormat("MESHPANEL: SetTitleAndCostToCurrentMesh - currentPartMesh name = {0}, currentPartMesh cost = {1}", (_currentPartMesh == null) ? "NULL" : _currentPartMesh.meshName, (_currentPartMesh == null) ? "NULL" : _currentPartMesh.cost.ToString());
    			meshPriceInput.label.gameObject.SetActive(_currentPartMesh.cost > -1);
    			notForSaleObject.SetActive(_currentPartMesh.cost == -1);
    			if (_currentPartMesh.cost > -1)
    			{
    				meshPriceInput.value = _currentPartMesh.cost.ToString();
    			}
    			meshTitleInput.value = _currentPartMesh.meshName;
    		}
    	}

    	/// <summary>
    	/// The mesh snapshot of `_currentPartMesh` is awaited first. The design snapshot is then
    	/// started without waiting: `CurrentCostumeDesign` for costumes, the `ShapeManager` design
    	/// for other slots.
    	/// </summary>
    	private IEnumerator TakeCustomPartSnapshots(DataModel.MeshType meshType)
    	{
    		leavingCustomPart = true;
    		yield return StartCoroutine(ShapeManager.Instance.GetSnapshotAndSave(false, false, false, false, false, null, false, _currentPartMesh, null));
    		if (meshType == DataModel.MeshType.HeroCostume)
    		{
    			StartCoroutine(ShapeManager.Instance.GetSnapshotAndSave(false, false, false, false, false, null, false, null, CurrentCostumeDesign));
    		}
    		else
    		{
    			StartCoroutine(ShapeManager.Instance.GetSnapshotAndSave(false, false, false, false, false, null, false, null, ShapeManager.Instance.GetDesign()));
    		}
    	}

    	/// <summary>
    	/// The `_painting` guard makes a second call ignored until `CancelNewPart` resets it.
    	/// `_removedPartUid` records the costume in the slot, or "clear", so that a cancel can put
    	/// it back. Create and Duplicate remove the current costume part and its data model entry,
    	/// while Edit keeps them.
    	/// </summary>
    	private void StartPainting(EditType editType)
    	{
    		if (_painting)
    		{
    			return;
    		}
    		Hero editorHero = ReferenceManagerSplash.Instance.editorHero;
    		if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null)
    		{
    			editorHero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();
    		}
    		if (editType != EditType.Edit)
    		{
    			HeroPart partInSlot = GetPartInSlot(DataModel.MeshType.HeroCostume);
    			if (partInSlot != null)
    			{
    				_removedPartUid = partInSlot.meshUid;
    				UnityEngine.Object.Destroy(partInSlot);
    			}
    			else
    			{
    				_removedPartUid = "clear";
    			}
    			RemoveFromDataModel(DataModel.MeshType.HeroCostume);
    		}
    		else
    		{
    			HeroPart partInSlot = GetPartInSlot(DataModel.MeshType.HeroCostume);
    			if (partInSlot != null)
    			{
    				_removedPartUid = partInSlot.meshUid;
    			}
    			else
    			{
    				_removedPartUid = "clear";
    			}
    		}
    		// The shields over the undo and redo buttons are switched on for the painting session.
    		foreach (GameObject undoShield in undoButtonShields)
    		{
    			undoShield.SetActive(true);
    		}
    		foreach (GameObject redoShield in redoButtonShields)
    		{
    			redoShield.SetActive(true);
    		}
    		if (editType == EditType.Create)
    		{
    			SwitchToCustomCostumeMaterials(editorHero, editorHero.GetComponentInChildren<Renderer>());
    		}
    		else if (editType == EditType.Edit)
    		{
    			// The mesh data is looked up by the base model's transform name before that name
    			// is overwritten with "Base" below, so these steps must stay in this order.
    			_currentPartMesh = MeshManager.Instance.GetMeshData(editorHero.baseModelTransform.name);
    		}
    		else if (editType == EditType.Duplicate)
    		{
    			// The clone gets a new GUID and is saved at once, so it exists as its own mesh
    			// separate from the source.
    			_currentPartMesh = MeshManager.Instance.GetMeshData(editorHero.baseModelTransform.name).Clone();
    			_currentPartMesh.uniqueID = SocialManager.Instance.GenerateGUID();
    			_currentPartMesh.Save(true, true, false, false, false);
    		}
    		_currentEditType = editType;
    		editorHero.baseModelTransform.name = "Base";
    		editorHero.baseModelTransform.GetComponent<BoxCollider>().enabled = false;
    		// Starts the coroutine by its string name, so the name must match `AssumeTPose`.
    		StartCoroutine("AssumeTPose");
    		SetPartsTransparency(true, DataModel.MeshType.HeroCostume);
    		SetPartColliderStates(false);
    		// A paintable texture is added for each session. `CancelNewPart` destroys it and
    		// adjusts the static `InstanceCount` and `FirstInstance`.
    		P3dPaintableTexture p3dPaintableTexture = editorHero.baseModelTransform.gameObject.AddComponent<P3dPaintableTexture>();
    		NGUITools.AddChild(editorHero.baseModelTransform.gameObject, -1).AddComponent<P3dTriggerAudio>();
    		paintComponentParent.SetActive(true);
    		// Create starts from a transparent skin colour. Edit and Duplicate bind slot 0
    		// `_MainTex` and start from the renderer's current main texture.
    		if (editType == EditType.Create)
    		{
    			Color clearColour = selectedSkinColour;
    			clearColour.a = 0f;
    			p3dPaintableTexture.Color = clearColour;
    			p3dPaintableTexture.Activate();
    		}
    		else
    		{
    			P3dSlot slot = new P3dSlot(0, "_MainTex");
    			p3dPaintableTexture.Slot = slot;
    			p3dPaintableTexture.Texture = editorHero.GetComponentInChildren<Renderer>().material.mainTexture;
    		}
    		partPanel.SetActive(false);
    		skinPanel.SetActive(false);
    		slotHeaderLabel.text = GetFriendlySlotName(DataModel.MeshType.HeroCostume);
    		paintPanel.SetActive(true);
    		EnableBrushes();
    		// `hasDrawn` starts as `true` only for a Duplicate whose texture is activated here;
    		// every other case starts at `false`.
    		if (_currentEditType == EditType.Duplicate && !p3dPaintableTexture.Activated)
    		{
    			p3dPaintableTexture.Activate();
    			hasDrawn = true;
    		}
    		else
    		{
    			hasDrawn = false;
    		}
    		_painting = true;
    	}

    	/// <summary>
    	/// `MeshType` values 100 to 116 map to `displayedParts` indices 0 to 16. The selected slot,
    	/// `headTexture`, `randomizedHairColor` and `HeroCostume` are skipped, and the colliders
    	/// under each remaining `DesignDisplay` are turned on or off.
    	/// </summary>
    	private void SetPartColliderStates(bool enable)
    	{
    		for (int i = 100; i < 117; i++)
    		{
    			DataModel.MeshType meshType = (DataModel.MeshType)i;
    			if (meshType != selectedSlot && meshType != DataModel.MeshType.headTexture && meshType != DataModel.MeshType.randomizedHairColor && meshType != DataModel.MeshType.HeroCostume)
    			{
    				int slotIndex = i - 100;
    				if (!(displayedParts[slotIndex] != null))
    				{
    					continue;
    				}
    				DesignDisplay designDisplay = displayedParts[slotIndex].GetComponent<DesignDisplay>();
    				if (designDisplay != null)
    				{
    					Collider[] colliders = designDisplay.transform.GetComponentsInChildren<Collider>();
    					foreach (Collider collider in colliders)
    					{
    						collider.enabled = enable;
    					}
    				}
    			}
    		}
    	}

    	/// <summary>
    	/// The custom material goes in index 0 and the regular one in index 1, with no texture and
    	/// tinted with the hero's skin colour. `_heroMat` is read back from the renderer, so it
    	/// refers to the renderer's own material at index 1.
    	/// </summary>
    	public void SwitchToCustomCostumeMaterials(Hero hero, Renderer heroRenderer)
    	{
    		regularCostumeMat.mainTexture = null;
    		regularCostumeMat.color = hero.skinColour;
    		Material[] materials = new Material[2] { customCostumeMat, regularCostumeMat };
    		heroRenderer.materials = materials;
    		_heroMat = heroRenderer.materials[1];
    	}

    	/// <summary>
    	/// This is the single-material form of the method above, so `_heroMat` becomes the
    	/// renderer's only material.
    	/// </summary>
    	public void SwitchToRegularCostumeMaterial(Hero hero, Renderer heroRenderer)
    	{
    		regularCostumeMat.mainTexture = null;
    		regularCostumeMat.color = hero.skinColour;
    		Material[] materials = new Material[1] { regularCostumeMat };
    		heroRenderer.materials = materials;
    		_heroMat = heroRenderer.material;
    	}

    	/// <summary>
    	/// In image-maker mode the pose jumps to the end of "tpose" (normalized time 1) between two
    	/// single-frame waits, with off-screen updates on. Otherwise it cross-fades over 0.25
    	/// seconds and waits 0.5 seconds, so the blend has ended before the mesh is baked into the
    	/// collider used for painting.
    	/// </summary>
    	public IEnumerator AssumeTPose()
    	{
    		Hero heroToUse = ReferenceManagerSplash.Instance.editorHero;
    		if (GameMaker.Instance != null && GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null)
    		{
    			heroToUse = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();
    		}
    		if (heroToUse == null)
    		{
    			Debug.LogError("heroToUse is null in AssumeTPose");
    			yield break;
    		}
    		if (SocialManager.Instance.isImageMaker)
    		{
    			heroToUse.baseModelTransform.GetComponent<SkinnedMeshRenderer>().updateWhenOffscreen = true;
    			yield return null;
    			if (heroToUse != null && heroToUse.anim != null)
    			{
    				heroToUse.anim.Play("tpose", -1, 1f);
    			}
    			yield return null;
    		}
    		else
    		{
    			heroToUse.anim.CrossFadeInFixedTime("tpose", 0.25f);
    			yield return new WaitForSeconds(0.5f);
    		}
    		if (heroToUse != null && heroToUse.baseModelTransform != null)
    		{
    			BakeHeroMesh(heroToUse.baseModelTransform.gameObject);
    		}
    		ShowHidePartsButtonPressed();
    		showHidePartsButton.gameObject.SetActive(true);
    	}

    	/// <summary>
    	/// The regular animation is restored, and the collider is rebaked after 0.5 seconds so it
    	/// matches the new pose.
    	/// </summary>
    	private IEnumerator ResumeAnimation()
    	{
    		Hero heroToUse = ReferenceManagerSplash.Instance.editorHero;
    		if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null)
    		{
    			heroToUse = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();
    		}
    		if (heroToUse == null)
    		{
    			Debug.LogError("heroToUse is null in ResumeAnimation");
    			yield break;
    		}
    		heroToUse.GetComponent<Hero>().UpdateAnimation();
    		yield return new WaitForSeconds(0.5f);
    		// Bakes the mesh of the hero that was animated.
    		BakeHeroMesh(heroToUse.baseModelTransform.gameObject);
    	}

    	/// <summary>
    	/// Replaces any `MeshCollider` with a new one built from the current skinned pose. Each
    	/// baked vertex is multiplied by 0.016666668, so (60, 120, 0) becomes about (1, 2, 0),
    	/// before the bounds are recalculated.
    	/// </summary>
    	private void BakeHeroMesh(GameObject gobj)
    	{
    		MeshCollider meshCollider = gobj.GetComponent<MeshCollider>();
    		if (meshCollider)
    		{
    			Debug.LogWarning("Already has a meshcollider");
    			UnityEngine.Object.DestroyImmediate(meshCollider);
    		}
    		meshCollider = gobj.AddComponent<MeshCollider>();
    		Mesh mesh = new Mesh();
    		gobj.GetComponent<SkinnedMeshRenderer>().BakeMesh(mesh);
    		Vector3[] vertices = mesh.vertices;
    		float scale = 0.016666668f;
    		for (int i = 0; i < vertices.Length; i++)
    		{
    			vertices[i] *= scale;
    		}
    		mesh.vertices = vertices;
    		mesh.RecalculateBounds();
    		// The shared mesh is cleared before the baked mesh is assigned.
    		meshCollider.sharedMesh = null;
    		meshCollider.sharedMesh = mesh;
    		meshCollider.enabled = true;
    	}

    	/// <summary>
    	/// An open shape capture is cancelled first. For the costume, no strokes means a cancel,
    	/// except in Duplicate, which still goes to the title panel. For shapes, Create asks for a
    	/// title, Edit and Duplicate complete directly, and an empty canvas cancels.
    	/// </summary>
    	public void SavePartPressed()
    	{
    		if (ShapeCapture.Instance.rootPanel.activeSelf)
    		{
    			ShapeCapture.Instance.Cancel(false);
    		}
    		if (selectedSlot == DataModel.MeshType.HeroCostume)
    		{
    			if (!hasDrawn)
    			{
    				if (_currentEditType == EditType.Duplicate)
    				{
    					// An unchanged duplicate takes its design from `ShapeManager`, since
    					// `CompleteNewPart` is not run to build one.
    					CurrentCostumeDesign = ShapeManager.Instance.GetDesign();
    					ShowMeshTitlePanel();
    				}
    				else
    				{
    					CancelNewPart();
    				}
    			}
    			else
    			{
    				ShowMeshTitlePanel();
    			}
    		}
    		else if (ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Count > 0)
    		{
    			if (_currentEditType == EditType.Create)
    			{
    				ShowMeshTitlePanel();
    			}
    			else
    			{
    				SetTitleAndCostToCurrentMesh();
    				CompleteNewPart();
    			}
    		}
    		else
    		{
    			PartCreateEditCancel();
    		}
    	}

    	/// <summary>
    	/// The minimum price resets to 0 unless the slot is `shapes`. Create and Duplicate open the
    	/// title panel, and Duplicate fills it from the cloned mesh. Edit fills the fields and
    	/// completes at once without showing the panel, leaving the price input unchanged when the
    	/// cost is -1.
    	/// </summary>
    	public void ShowMeshTitlePanel()
    	{
    		if (selectedSlot != DataModel.MeshType.shapes)
    		{
    			_meshMinimumPrice = 0;
    		}
    		Debug.LogFormat("MESHPANEL: ShowMeshTitlePanel - selectedSlot = {0}, currentEditType = {1}", selectedSlot.ToString(), _currentEditType.ToString());
    		if (_currentEditType == EditType.Create || _currentEditType == EditType.Duplicate)
    		{
    			meshTitleInput.value = string.Empty;
    			meshPriceInput.label.gameObject.SetActive(true);
    			meshPriceInput.value = "0";
    			notForSaleObject.SetActive(false);
    			CloseMinimumPricePanel();
    			meshTitlePanel.SetActive(true);
    			if (selectedSlot == DataModel.MeshType.HeroCostume)
    			{
    				paintComponentParent.SetActive(false);
    				DisableBrushes();
    			}
    			if (_currentEditType == EditType.Duplicate)
    			{
    				meshTitleInput.value = _currentPartMesh.meshName;
    				if (_currentPartMesh.cost == -1)
    				{
    					notForSaleObject.SetActive(true);
    					meshPriceInput.label.gameObject.SetActive(false);
    				}
    				else
    				{
    					notForSaleObject.SetActive(false);
    					meshPriceInput.label.gameObject.SetActive(true);
    					meshPriceInput.value = _currentPartMesh.cost.ToString();
    				}
    			}
    			else
    			{
    				notForSaleObject.SetActive(false);
    				meshPriceInput.label.gameObject.SetActive(true);
    			}
    		}
    		else
    		{
    			meshTitleInput.value = _currentPartMesh.meshName;
    			if (_currentPartMesh.cost == -1)
    			{
    				notForSaleObject.SetActive(true);
    				meshPriceInput.label.gameObject.SetActive(false);
    			}
    			else
    			{
    				meshPriceInput.value = _currentPartMesh.cost.ToString();
    			}
    			CompleteNewPart();
    		}
    	}

    	/// <summary>
    	/// Does nothing unless a painting session is active. Otherwise it tears down the paint
    	/// components and restores part visibility, colliders, panels and sticker buttons, then
    	/// reselects the recorded costume uid, or "clear", and re-enables the base `MeshCollider`.
    	/// </summary>
    	public void CancelNewPart()
    	{
    		if (!_painting)
    		{
    			return;
    		}
    		paintComponentParent.SetActive(false);
    		DisableBrushes();
    		_painting = false;
    		Hero editorHero = ReferenceManagerSplash.Instance.editorHero;
    		if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null)
    		{
    			editorHero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();
    		}
    		editorHero.SetPartsVisibility(true);
    		SetPartColliderStates(true);
    		P3dPaintableTexture paintableTexture = editorHero.baseModelTransform.gameObject.GetComponent<P3dPaintableTexture>();
    		// The coroutine is started before the paintable texture is destroyed and keeps running
    		// afterwards.
    		StartCoroutine(ResumeAnimation());
    		UnityEngine.Object.Destroy(paintableTexture);
    		// The static instance bookkeeping is adjusted by hand alongside the `Destroy` call.
    		P3dPaintableTexture.InstanceCount--;
    		P3dPaintableTexture.FirstInstance = null;
    		UnityEngine.Object.Destroy(editorHero.baseModelTransform.gameObject.GetComponent<P3dPaintable>());
    		editorHero.SetPartsVisibility(true);
    		showHidePartsButton.gameObject.SetActive(false);
    		RevealSlotTabs(false);
    		meshTitlePanel.SetActive(false);
    		paintPanel.SetActive(false);
    		for (int i = 0; i < stickerButtonTextures.Length; i++)
    		{
    			stickerButtonTextures[i].mainTexture = null;
    		}
    		partPanel.SetActive(true);
    		SetPartsTransparency(false, selectedSlot);
    		SelectPartFromHeroEditor(DataModel.MeshType.HeroCostume, _removedPartUid, null, true, false);
    		editorHero.baseModelTransform.GetComponent<MeshCollider>().enabled = true;
    	}

    	/// <summary>
    	/// Sets `needsSnapshot`, and when a look is being saved it hands off to
    	/// `SaveThisLookComplete` instead. Costumes are captured from the painted texture; shape
    	/// parts return early on an empty canvas. Both paths end by starting
    	/// `TakeCustomPartSnapshots`.
    	/// </summary>
    	public void CompleteNewPart()
    	{
    		needsSnapshot = true;
    		if (savingLook)
    		{
    			SaveThisLookComplete();
    			return;
    		}
    		Hero editorHero = ReferenceManagerSplash.Instance.editorHero;
    		if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null)
    		{
    			editorHero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();
    		}
    		if (selectedSlot == DataModel.MeshType.HeroCostume)
    		{
    			P3dPaintableTexture paintableTexture = editorHero.baseModelTransform.gameObject.GetComponent<P3dPaintableTexture>();
    			// A `Texture2D` the size of the paint render texture is filled with `ReadPixels`
    			// from the active `RenderTexture` at the origin. `Apply` then uploads it before it
    			// is set on the mesh.
    			Texture2D paintedTexture = new Texture2D(paintableTexture.Current.width, paintableTexture.Current.height);
    			RenderTexture.active = paintableTexture.Current;
    			paintedTexture.ReadPixels(new Rect(0f, 0f, paintableTexture.Current.width, paintableTexture.Current.height), 0, 0);
    			paintedTexture.Apply();
    			if (_currentEditType == EditType.Create)
    			{
    				_currentPartMesh = CreateNewCostume("new costume");
    			}
    			_currentPartMesh.SetTexture(paintedTexture, false, true, false);
    			editorHero.SetPartsVisibility(false);
    			if (_currentEditType == EditType.Create || _currentEditType == EditType.Duplicate)
    			{
    				CurrentCostumeDesign = CreateCostumeDesignInfo();
    			}
    			else if (_currentEditType == EditType.Edit)
    			{
    				// In Edit mode, a costume whose design lookup fails gets a new design that is
    				// linked to the mesh's `uniqueID`.
    				CurrentCostumeDesign = DesignManager.Instance.GetDesign(_currentPartMesh.designUid);
    				if (CurrentCostumeDesign == null)
    				{
    					CurrentCostumeDesign = CreateCostumeDesignInfo();
    					CurrentCostumeDesign.meshUid = _currentPartMesh.uniqueID;
    					Debug.LogWarning("Missing related design for costume mesh " + _currentPartMesh.uniqueID + "... creating new design");
    				}
    			}
    			StartCoroutine(TakeCustomPartSnapshots(selectedSlot));
    		}
    		else
    		{
    			if (ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Count <= 0)
    			{
    				return;
    			}
    			if (_currentEditType == EditType.Create)
    			{
    				// A new shape mesh is tied to the current design's `globalUID`.
    				_currentPartMesh = MeshManager.Instance.CreateDataModelMesh(heroPartEditingType, "", ShapeManager.Instance.GetDesign().globalUID);
    			}
    			if (ChallengeManager.Instance.activeChallenge != null && selectedSlot == DataModel.MeshType.eyes)
    			{
    				// For eyes during a challenge, every tag starting with "_challenge" is dropped
    				// and one tag for the active challenge is added, so challenge id 42 yields
    				// "_challenge42".
    				List<DataModel.DataModelTag> tags = new List<DataModel.DataModelTag>();
    				foreach (DataModel.DataModelTag tagData in ShapeManager.Instance.GetDesign().tagDatas)
    				{
    					if (!tagData.text.StartsWith("_challenge"))
    					{
    						tags.Add(tagData);
    					}
    				}
    				DataModel.DataModelTag challengeTag = new DataModel.DataModelTag
    				{
    					text = "_challenge" + ChallengeManager.Instance.activeChallenge.id,
    					userID = SocialManager.Instance.m_nUserID,
    					languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode
    				};
    				tags.Add(challengeTag);
    				ShapeManager.Instance.GetDesign().tagDatas = tags;
    			}
    			editorHero.SetPartsVisibility(false);
    			Renderer heroRenderer = editorHero.GetComponentInChildren<Renderer>();
    			Material[] materials = heroRenderer.materials;
    			for (int i = 0; i < materials.Length; i++)
    			{
    				// The original materials are kept in `_tempMat` at the same indices, so it
    				// must hold at least as many entries as the renderer has materials.
    				_tempMat[i] = materials[i];
    				materials[i] = WhiteMaterialForSnapshot;
    			}
    			heroRenderer.materials = materials;
    			StartCoroutine(TakeCustomPartSnapshots(selectedSlot));
    		}
    	}
    }
}
