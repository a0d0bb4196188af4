/*
 * Saves a newly painted costume or a part built from shapes, registers it with the mesh manager
 * and the social backend, refreshes the part lists and buttons, and then ends the paint or
 * sub-edit mode. The paint tools (brush choice, size, colour and sticker) and the price panel
 * (not-for-sale toggle, step buttons and minimum-price breakdown) set up the values that
 * FinishCompleteNewPart later reads from meshPriceInput and notForSaleObject. PartCreateSetCamera
 * and SetPartsTransparency prepare the hero for editing one slot. FinishCompleteNewPart and
 * PartCreateEditStop undo that setup, using originalHeroPosition and _cachedMats, which hold state
 * between the calls. Several methods use the active game's avatar instead of the splash editor
 * hero when a game with an avatar is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DataModel;
using PaintIn3D;
using SmartLocalization;
using UnityEngine;
using CyneRa.Utilities;
using UnityEngine.Networking;
using Action = System.Action;
using Random = UnityEngine.Random;
using DesignType = DataModel.DesignType;

namespace CyneRa.Legacy {
    public partial class HeroEditor : MonoBehaviour {
        /// <summary>
        /// Commits the part being edited. The Heroes slot is a painted costume saved through
        /// CurrentCostumeDesign. Every other slot is a shape design saved through ShapeManager's
        /// current design. In edit mode the existing icons are then uploaded again, and
        /// PartCreateEditStop runs last in every case.
        /// </summary>
        public void FinishCompleteNewPart() {
            // Puts back the materials that SetPartsTransparency cached for every slot except the
            // selected one, before any part is reloaded.
            SetPartsTransparency(false, selectedSlot);
            var hero = ReferenceManagerSplash.Instance.editorHero;
            // If a game with an avatar is active, its Hero is edited instead of the splash editor
            // hero; the same rule appears in the other methods that look up the hero.
            if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null) hero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();
            if (selectedSlot == MeshType.Heroes) {
                // The P3dPaintableTexture on the base model holds the painted costume; it is
                // destroyed further down once the mesh has been saved.
                var paintableBase = hero.baseModelTransform.gameObject.GetComponent<P3dPaintableTexture>();
                StartCoroutine(ResumeAnimation());

                var meshTitle = meshTitleInput.value.Trim();
                // An empty or whitespace-only title falls back to "new costume", so a costume is
                // never saved with a blank name.
                if (meshTitle == string.Empty) meshTitle = "new costume";

                _currentPartMesh.meshName = meshTitle;
                _currentPartMesh.SetLocalisedName(meshTitle);
                // A visible not-for-sale marker stores a cost of -1; otherwise the price text is
                // parsed, and int.Parse throws on text that is not a whole number.
                var cost = notForSaleObject.activeSelf ? -1 : int.Parse(meshPriceInput.value);
                _currentPartMesh.cost = cost;
                _currentPartMesh.isInHeroDrawer = true;

                CurrentCostumeDesign.title = meshTitle;
                CurrentCostumeDesign.cost = cost;
                CurrentCostumeDesign.meshUid = _currentPartMesh.uniqueID;
                CurrentCostumeDesign.designType = EnuDesignType.HeroCostume;
                // The design is saved first, and its globalUID is read only after that call to
                // link the mesh to the design.
                HandleSocialEvents.Instance.SaveChanges(CurrentCostumeDesign, false, 0);
                _currentPartMesh.designUid = CurrentCostumeDesign.globalUID;

                _currentPartMesh.Save(true, true, false);

                MeshManager.Instance.AddMeshData(_currentPartMesh);

                // Painting state is cleared and the paint components are removed from the base
                // model, so the next costume edit starts from a fresh paintable.
                paintableBase.ClearStates();
                Destroy(paintableBase);
                // The static instance count and first instance of P3dLinkedBehaviour are changed
                // by hand at the same point as the Destroy call.
                P3dLinkedBehaviour<P3dPaintableTexture>.InstanceCount--;
                P3dLinkedBehaviour<P3dPaintableTexture>.FirstInstance = null;
                Destroy(hero.baseModelTransform.gameObject.GetComponent<P3dPaintable>());

                // In edit mode the part is already listed: its button icon is refreshed and its
                // mesh is moved to the front of the slot list. New parts are inserted at the front
                // instead.
                if (_currentEditType == EditType.Edit) {
                    foreach (Transform button in CurrentScroller.transform) {
                        if (!button.gameObject.activeSelf) continue;
                        HeroPartButton heroPartButton = button.GetComponent<HeroPartButton>();
                        if (heroPartButton != null && heroPartButton.GetPartId == _currentPartMesh.uniqueID) {
                            button.GetComponentInChildren<UITexture>().mainTexture = _currentPartMesh.texture;

                            // The index is found by uniqueID; removing the entry and inserting it
                            // at 0 moves it to the front, so index 3 becomes index 0 and entries 0
                            // to 2 each shift down by one.
                            int partIndexOfMesh = GetPartIndexOfMesh(_currentPartMesh.meshType, heroPartButton.GetPartId);
                            var mesh = meshesBySlot[_currentPartMesh.meshType][partIndexOfMesh];

                            meshesBySlot[_currentPartMesh.meshType].Remove(mesh);
                            meshesBySlot[_currentPartMesh.meshType].Insert(0, mesh);

                            break;
                        }
                    }
                }
                else {
                    meshesBySlot[_currentPartMesh.meshType].Insert(0, _currentPartMesh);
                    // Only new costumes are recorded for undo, along with _removedPartUid, the
                    // part they replaced.
                    ShapeManager.Instance.AddToUndo(MeshType.Heroes, _currentPartMesh.uniqueID, _removedPartUid);
                }

                meshTitlePanel.SetActive(false);
                RevealSlotTabs(false);
                paintPanel.SetActive(false);
                for (int i = 0; i < stickerButtonTextures.Length; i++) {
                    stickerButtonTextures[i].mainTexture = null;
                }
                partPanel.SetActive(true);
                // Reloads the saved costume onto the hero, then updates the filter and undo
                // buttons to match the new list order.
                LoadCostume(hero, true, true, MeshType.Heroes, _currentPartMesh.uniqueID);
                FilterCurrentParts();   
                RefreshUndoRedoClearButtons();
                BakeHeroMesh(hero.baseModelTransform.gameObject);
            }
            else {
                // Evaluated as LeftArms, or as RightArms while the LeftArms slot is selected,
                // because && binds tighter than ||. In those cases the shapes are mirrored and the
                // mesh is stored as a right arm.
                if (_currentPartMesh.meshType == MeshType.LeftArms ||
                    _currentPartMesh.meshType == MeshType.RightArms &&
                    selectedSlot == MeshType.LeftArms) {
                    FlipDesignForLeftHand();
                }
                var meshTitle = meshTitleInput.value.Trim();
                if (meshTitle == string.Empty) meshTitle = "";
                
                _currentPartMesh.meshName = meshTitle;
                _currentPartMesh.SetLocalisedName(meshTitle);
                var price = notForSaleObject.activeSelf ? -1 : int.Parse(meshPriceInput.value);
                _currentPartMesh.cost = price;

                // The mesh is linked to the current shape design before it is saved, so the saved
                // mesh already carries its designUid.
                _currentPartMesh.designUid = ShapeManager.Instance.GetDesign().globalUID;
                
                _currentPartMesh.isInHeroDrawer = true;

                // The arguments true, true, false are the same ones the costume branch passes to
                // Save.
                _currentPartMesh.Save(true, true, false);

                MeshManager.Instance.AddMeshData(_currentPartMesh);

                ShapeManager.Instance.GetDesign().title = meshTitle;
                ShapeManager.Instance.GetDesign().cost = price;
                ShapeManager.Instance.GetDesign().isShared = true;
                ShapeManager.Instance.GetDesign().meshUid = _currentPartMesh.uniqueID;

                // A left-hand design is saved as a right-hand design, which matches
                // FlipDesignForLeftHand turning the mesh type into RightArms.
                if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.HeroLeftHand)
                    ShapeManager.Instance.GetDesign().designType = EnuDesignType.HeroRightHand;
                ShapeManager.Instance.GetDesign().SaveMetadata();

                // The canvas is prepared first, then sharing is turned off for users without full
                // member privileges, and only then is the design sent to SaveChanges with the
                // current timeline time.
                ShapeManager.Instance.shapeCanvas.PrepareCanvasToSave();
                if (!SocialManager.Instance.CurrentUserHasFullMemberPrivileges)
                    ShapeManager.Instance.GetDesign().isShared = false;
                HandleSocialEvents.Instance.SaveChanges(ShapeManager.Instance.GetDesign(), false, ShapeManager.Instance.currentTime);

                StartCoroutine(ResumeAnimation());
                var meshType = _currentPartMesh.meshType;
                if (_currentEditType == EditType.Edit) {
                    foreach (Transform button in CurrentScroller.transform) {
                        if (!button.gameObject.activeSelf) continue;
                        HeroPartButton heroPartButton = button.GetComponent<HeroPartButton>();
                        if (heroPartButton != null && heroPartButton.GetPartId == _currentPartMesh.uniqueID) {
                            button.GetComponentInChildren<UITexture>().mainTexture = _currentPartMesh.texture;

                            int partIndexOfMesh = GetPartIndexOfMesh(meshType, heroPartButton.GetPartId);
                            var mesh = meshesBySlot[meshType][partIndexOfMesh];

                            meshesBySlot[meshType].Remove(mesh);
                            meshesBySlot[meshType].Insert(0, mesh);

                            break;
                        }
                    }
                }
                else {
                    meshesBySlot[meshType].Insert(0, _currentPartMesh);
                }

                RevealSlotTabs(false);
                meshTitlePanel.SetActive(false);
                paintPanel.SetActive(false);
                for (int i = 0; i < stickerButtonTextures.Length; i++) {
                    stickerButtonTextures[i].mainTexture = null;
                }
                partPanel.SetActive(true);

                // goToEditHero is set before LeaveEditor so that leaving the shape editor returns
                // to hero editing.
                goToEditHero = true;
                DesignManager.Instance.LeaveEditor(false);
                LoadPart(hero, true, true, heroPartEditingType, _currentPartMesh.uniqueID);

                // One mesh can fill both arm slots. If the other arm currently shows this same
                // mesh, it is reloaded too so both arms show the new version.
                if (heroPartEditingType == MeshType.LeftArms && Instance.GetPartInSlot(MeshType.RightArms) != null &&
                     Instance.GetPartInSlot(MeshType.RightArms).meshUid == _currentPartMesh.uniqueID) {
                    LoadPart(hero, true, true, MeshType.RightArms, _currentPartMesh.uniqueID);
                }
                if (heroPartEditingType == MeshType.RightArms && Instance.GetPartInSlot(MeshType.LeftArms) != null &&
                      Instance.GetPartInSlot(MeshType.LeftArms).meshUid == _currentPartMesh.uniqueID) {
                    LoadPart(hero, true, true, MeshType.LeftArms, _currentPartMesh.uniqueID);
                }
                
                // The slot can only be selected again after the part scroller becomes active, so
                // the coroutine waits for it.
                StartCoroutine(SwitchSlotWhenReady());
                RefreshUndoRedoClearButtons();
            }
            
            
            // In edit mode the server copies of the icons are replaced. Textures that
            // ImageCompression reports as not readable are swapped for the readable copies it
            // returns in the out variables. They are encoded as JPG at quality 95, or PNG for the
            // optional extra texture, and any copies are destroyed once the coroutine has been
            // started.
            if (_currentEditType == EditType.Edit) {
                Texture2D compressTexture1 = null;
                Texture2D compressTexture2 = null;
                Texture2D compressTexture3 = null;
                var texture = _currentPartMesh.texture;
                var largeTexture = _currentPartMesh.largeTexture;
                var extraTexture = _currentPartMesh.extraTexture;
                if (ImageCompression.IsNotReadable(_currentPartMesh.texture, out compressTexture1)) texture = compressTexture1;
                if (ImageCompression.IsNotReadable(_currentPartMesh.largeTexture, out compressTexture2)) largeTexture = compressTexture2;
                if (_currentPartMesh.extraTexture != null && ImageCompression.IsNotReadable(_currentPartMesh.extraTexture, out compressTexture3)) extraTexture = compressTexture3;
                // The encoded byte arrays are built before the coroutine starts, which is why the
                // temporary textures can be destroyed right after this call.
                StartCoroutine(SocialManager.Instance.EditMeshIcons(_currentPartMesh.uniqueID, texture.EncodeToJPG(95), largeTexture.EncodeToJPG(95),
                        extraTexture != null ? extraTexture.EncodeToPNG() : null,
                        null,
                        HandleSocialEvents.Instance.gameObject));
                if (compressTexture1 != null) Destroy(compressTexture1);
                if (compressTexture2 != null) Destroy(compressTexture2);
                if (compressTexture3 != null) Destroy(compressTexture3);
            }
            PartCreateEditStop();
        }


        /// <summary>
        /// Mirrors every shape on the canvas across the x axis at time 0 and changes the mesh type
        /// to RightArms. Applied once, it turns a left-hand design into a right-hand one.
        /// </summary>
        public void FlipDesignForLeftHand() {
            _currentPartMesh.meshType = MeshType.RightArms;

            foreach (var shapeGo in ShapeManager.Instance.shapeCanvas.ShapesInCanvas) {
                var viewShape = shapeGo.GetComponent<ViewShape>();
                if (viewShape) {
                    // Only the first keyframe (time 0) is mirrored; any other keyframes are left
                    // as they are.
                    var currentTime = 0;
                    var dataModelShape = viewShape.dataModelShape;
                    var position = dataModelShape.GetPosition(currentTime);
                    // Negating x mirrors the position, so a shape at x = 3 moves to x = -3.
                    position.x *= -1;
                    dataModelShape.SetPosition(currentTime, position);

                    // The flip flag is toggled rather than set, so mirroring twice gives back the
                    // original state.
                    dataModelShape.modelBase.isFlipped = !dataModelShape.modelBase.isFlipped;

                    // Negating the y and z parts of the snap rotation, and then the z rotation
                    // below, gives the mirrored orientation that matches the negated x position.
                    var rotation = dataModelShape.GetSnapRotation(currentTime);
                    rotation.y = -rotation.y;
                    rotation.z = -rotation.z;
                    dataModelShape.SetSnapRotation(rotation, currentTime);

                    var zrot = dataModelShape.GetRotation(currentTime);
                    dataModelShape.SetRotation(currentTime, -zrot);

                    // Re-evaluates the view so the shape shows its new transform right away.
                    viewShape.EvaluateShape(currentTime, false);
                }
            }
        }

        /// <summary>
        /// Builds a fresh, unsaved and shared costume design for the current user with a new GUID.
        /// All of its timestamps come from separate DateTime.Now calls, so they can differ by a few
        /// ticks.
        /// </summary>
        public DesignInfo CreateCostumeDesignInfo() {
            return new DesignInfo {
                designType = EnuDesignType.HeroCostume,
                appVersion = SocialManager.Instance.appVersion,
                modificationDate = DateTime.Now,
                creationDate = DateTime.Now,
                hotScore = DateTime.Now,
                lastChange = DateTime.Now.Ticks,
                authorID = SocialManager.Instance.m_nUserID,
                authorName = SocialManager.Instance.m_sUsername,
                authorPictureUrl = SocialManager.Instance.m_sUserPictureUrl,
                globalUID = SocialManager.Instance.GenerateGUID(),
                neverSaved = true,
                isShared = true,
                title = "",
                cost = 0,
                locked = false
            };
        }

        /// <summary>
        /// Yields once per frame and logs a warning each time until the scroller is active in the
        /// hierarchy, then reselects heroPartEditingType.
        /// </summary>
        IEnumerator SwitchSlotWhenReady()
        {
            while (!CurrentScroller.gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Waiting for panel to go live");
                yield return null;
            }
            SlotSelected("", heroPartEditingType);
        }
        
        
        /// <summary>
        /// Linear search by uniqueID that returns the first matching index. It returns -1 if the
        /// slot's list is null or no entry matches.
        /// </summary>
        public int GetPartIndexOfMesh(MeshType meshType, string meshUid) {
            if (meshesBySlot[meshType] == null)
            {
                return -1;
            }
            for (int i = 0; i < meshesBySlot[meshType].Count; i++) {
                if (meshesBySlot[meshType][i].uniqueID == meshUid) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Creates an empty Heroes mesh with the given title and an empty third argument.
        /// </summary>
        DataModelMesh CreateNewCostume(string title) {
            return MeshManager.Instance.CreateDataModelMesh(MeshType.Heroes, title, "");
        }

        /// <summary>
        /// Activates only the brush whose name matches the selected button, and switches between
        /// the paint and sticker sub-panels.
        /// </summary>
        public void EnableBrushes() {
            circleBrush.gameObject.SetActive(_selectedBrush.name == "brushCircle");
            squareBrush.gameObject.SetActive(_selectedBrush.name == "brushSquare");
            sprayBrush.gameObject.SetActive(_selectedBrush.name == "brushSpray");
            stickerBrush.gameObject.SetActive(_selectedBrush.name == "brushSticker");
            eraserBrush.gameObject.SetActive(_selectedBrush.name == "brushEraser");
            paintSubPanel.SetActive(_selectedBrush.name != "brushSticker");
            stickerSubPanel.SetActive(_selectedBrush.name == "brushSticker");
            if (stickerSubPanel.activeSelf) {
                // Sticker textures are loaded from Resources each time the sticker panel opens,
                // and the buttons are filled in load order.
                var stickers = Resources.LoadAll<Texture2D>("GameMaker/CrazyCostumes/stickers/");
                for (int i = 0; i < stickers.Length; i++) {
                    stickerButtonTextures[i].mainTexture = stickers[i];
                }
            } else {
                // Leaving sticker mode clears the sticker button textures.
                for (int i = 0; i < stickerButtonTextures.Length; i++) {
                    stickerButtonTextures[i].mainTexture = null;
                }
            }
        }

        /// <summary>
        /// Turns off all five brushes without changing _selectedBrush, so EnableBrushes can turn
        /// the same one back on later.
        /// </summary>
        public void DisableBrushes() {
            circleBrush.gameObject.SetActive(false);
            squareBrush.gameObject.SetActive(false);
            sprayBrush.gameObject.SetActive(false);
            stickerBrush.gameObject.SetActive(false);
            eraserBrush.gameObject.SetActive(false);
        }

        /// <summary>
        /// Called with the brush button itself, whose name picks the brush in EnableBrushes.
        /// </summary>
        public void BrushSelected(GameObject button) {
            _selectedBrush = button;
            EnableBrushes();
        }

        /// <summary>
        /// Maps the slider's 0 to 1 range to paint radius 0.5 to 8 and sticker radius 4 to 12. For
        /// example, a slider at 0.5 gives paint radius 4.25 and sticker radius 8.
        /// </summary>
        public void BrushSizeChanged() {
            float size = Mathf.Lerp(0.5f, 8, UIProgressBar.current.value);
            circleBrush.Radius = size;
            squareBrush.Radius = size;
            sprayBrush.Radius = size;
            eraserBrush.Radius = size;
            float stickerSize = Mathf.Lerp(4, 12, UIProgressBar.current.value);
            stickerBrush.Radius = stickerSize;
        }

        /// <summary>
        /// Only the circle, square and spray brushes take the colour; the eraser and sticker
        /// brushes do not.
        /// </summary>
        public void BrushColourChanged(UISprite colourSprite, bool fromColourPicker = false) {
            circleBrush.Color = colourSprite.color;
            squareBrush.Color = colourSprite.color;
            sprayBrush.Color = colourSprite.color;
            // A colour coming back from the custom picker only updates the brushes, which keeps
            // the swatch selection from opening the picker again.
            if (fromColourPicker) return;
            var parent = colourSprite.transform.parent;
            // Tapping the swatch that is already selected opens the custom colour picker. Tapping
            // another swatch moves the "selected" marker to it.
            if (parent == selectedColour) {
                DesignManager.Instance.customColour.OpenCustomColourPicker(colourSprite.color, CyneRa.Legacy.CustomColourType.AvatarPaint);
            }
            else {
                if (selectedColour != null) selectedColour.transform.Find("selected").gameObject.SetActive(false);
                parent.transform.Find("selected").gameObject.SetActive(true);
                selectedColour = parent;
            }
        }

        /// <summary>
        /// The sticker brush uses the tapped button's texture, and its parent becomes
        /// selectedSticker.
        /// </summary>
        public void StickerChanged(UITexture tex) {
            stickerBrush.Texture = tex.mainTexture;
            var parent = tex.transform.parent;
            if (parent != selectedSticker) selectedSticker = parent;
        }

        /// <summary>
        /// Stops any running tweens, shrinks every unselected tab to zero width over 0.5 s, and
        /// makes every tab, including the selected one, non-interactive.
        /// </summary>
        public void HideSlotTabs()
        {
            slotTabsHidden = true;
            for (int i = 0; i < slotTabButtons.Length; i++)
            {
                iTween.Stop(slotTabButtons[i].gameObject);
                if (!slotTabButtons[i].isSelected)
                    iTween.ScaleTo(slotTabButtons[i].gameObject, iTween.Hash("x", 0f, "time", 0.5f, "easetype", "easeOutCubic"));

                slotTabButtons[i].isSelectable = false;
                slotTabButtons[i].isEnabled = false;
            }

            upDownButtonParent.SetActive(false);
        }
    
        /// <summary>
        /// Brings back the tabs that HideSlotTabs shrank. With instant set, the full scale is set
        /// directly; otherwise only x is tweened back to 1 over 0.5 s.
        /// </summary>
        public void RevealSlotTabs(bool instant) {
            slotTabsHidden = false;

            for (int i = 0; i < slotTabButtons.Length; i++) {
                if (!slotTabButtons[i].isSelected) {
                    if (instant) {
                        slotTabButtons[i].transform.localScale = Vector3.one;
                    }
                    else {
                        iTween.ScaleTo(slotTabButtons[i].gameObject,
                            iTween.Hash("x", 1f, "time", 0.5f, "easetype", "easeOutBounce"));
                    }
                }

                slotTabButtons[i].isSelectable = true;
                slotTabButtons[i].isEnabled = true;
            }

            upDownButtonParent.SetActive(true);
        }

        /// <summary>
        /// Shows the not-for-sale marker over the hidden price label; FinishCompleteNewPart then
        /// saves the part with a cost of -1.
        /// </summary>
        public void NotForSaleButtonPressed() {
            meshPriceInput.label.gameObject.SetActive(false);
            notForSaleObject.SetActive(true);
        }

        /// <summary>
        /// While not for sale: if _notForSaleParts has entries, the title panel is swapped for a
        /// panel listing those parts; otherwise the price is switched on at _meshMinimumPrice.
        /// While for sale, the price goes up by one and stops at 50, so 50 stays 50.
        /// </summary>
        public void PlusPriceButtonPressed() {
            Debug.LogFormat("MESHPANEL: PlusPriceButtonPressed - notForSaleObject.activeSelf = {0}, _notForSaleParts.Count {1}", notForSaleObject.activeSelf, _notForSaleParts.Count);

            if (notForSaleObject.activeSelf) {
                if (_notForSaleParts.Count > 0) {
                    meshTitlePanel.SetActive(false);
                    ShowNotForSalePartsPanel(_notForSaleParts);
                }
                else {
                    notForSaleObject.SetActive(false);
                    meshPriceInput.value = _meshMinimumPrice.ToString();
                    meshPriceInput.label.gameObject.SetActive(true);
                }
            }
            else {
                // int.Parse throws if the price field holds text that is not a whole number.
                var value = int.Parse(meshPriceInput.value); 
                if (value < 50) value++;
                meshPriceInput.value = value.ToString();
            }

            // Keeps the breakdown panel's numbers in step with the new price while it is open.
            if (minimumPriceDetailPanel.activeSelf) UpdateMinimumPriceDetailLabel();
        }

        /// <summary>
        /// While not for sale, this only shows the not-for-sale parts panel. While for sale, it
        /// lowers the price by one down to 0, but stops at a positive minimum price and shows a
        /// warning instead. For example, with a minimum of 10 and a price of 10, the price stays 10
        /// and the warning appears.
        /// </summary>
        public void MinusPriceButtonPressed() {
            Debug.LogFormat("MESHPANEL: MinusPriceButtonPressed - notForSaleObject.activeSelf = {0}, _notForSaleParts.Count {1}", notForSaleObject.activeSelf, _notForSaleParts.Count);

            if (notForSaleObject.activeSelf) {
                if (_notForSaleParts.Count > 0) {
                    meshTitlePanel.SetActive(false);
                    ShowNotForSalePartsPanel(_notForSaleParts);
                }
            }
            else {
                var value = int.Parse(meshPriceInput.value);
                if (_meshMinimumPrice > 0 && value == _meshMinimumPrice) {
                    ShowMinimumPriceWarning();
                    return;
                }

                if (value > 0) value--;
                meshPriceInput.value = value.ToString();
            }

            if (minimumPriceDetailPanel.activeSelf) UpdateMinimumPriceDetailLabel();
        }

        /// <summary>
        /// Selecting the price field while the part is not for sale puts it back on sale at the
        /// minimum price.
        /// </summary>
        public void PriceInputSelected()
        {
            Debug.LogFormat("MESHPANEL: PriceInputSelected - notForSaleObject.activeSelf = {0}", notForSaleObject.activeSelf);

            if (notForSaleObject.activeSelf)
            {
                notForSaleObject.SetActive(false);
                meshPriceInput.value = _meshMinimumPrice.ToString();
                meshPriceInput.label.gameObject.SetActive(true);
            }
        }
        
        /// <summary>
        /// Fills the "&lt;arg&gt;" placeholder in both localised texts with the minimum price. The
        /// warning panel replaces the detail panel.
        /// </summary>
        public void ShowMinimumPriceWarning() {
            minimumPriceWarningLabel.text = LanguageManager.Instance.GetTextValue( "LabelMinimumPriceWarning").Replace("<arg>", _meshMinimumPrice.ToString());
            minimumPriceDetailedWarningLabel.text = LanguageManager.Instance.GetTextValue("LabelMinimumPriceDetailWarning").Replace("<arg>", _meshMinimumPrice.ToString());

            minimumPriceDetailPanel.SetActive(false);
            minimumPriceWarningPanel.SetActive(true);
        }

        public void ShowMinimumPriceDetailPanel() {
            UpdateMinimumPriceDetailLabel();
            minimumPriceDetailPanel.SetActive(true);
        }

        /// <summary>
        /// Builds one column line per displayed part (slot name, current price, new cost, profit)
        /// plus a total row, and then the sell price, sell profit and total amount the user gets.
        /// Zero values show as "-".
        /// </summary>
        void UpdateMinimumPriceDetailLabel() {
            var parts = "";
            var partCost = "";
            var partNewCost = "";
            var partProfit = "";
            var totalCost = 0;
            var totalNewCost = 0;
            var totalProfit = 0;

            foreach (GameObject displayPart in displayedParts) {
                // Empty slots and objects without a HeroPart are skipped, so they add nothing to
                // the totals.
                if (displayPart == null) continue;
                var part = displayPart.GetComponent<HeroPart>();
                if (part == null) continue;

                var meshData = MeshManager.Instance.GetMeshData(part.meshUid);
                var productCost = meshData.cost;
                var productNewCost = meshData.originalCost;
                // An owner ID of -1 counts as free, so both values are 0. A part owned by another
                // user has new cost equal to price, so its profit is 0. For the user's own part,
                // profit is price minus originalCost; for example, 20 - 15 = 5.
                if (meshData.ownerID == -1) {
                    productCost = 0;
                    productNewCost = 0;
                }
                else if (meshData.ownerID != SocialManager.Instance.m_nUserID) {
                    productNewCost = productCost;
                }
                var profit = productCost - productNewCost;

                parts += GetSaveSlotName((EnuDesignType)meshData.meshType) + "\n";
                partCost += (productCost == 0 ? "-" : productCost.ToString()) + "\n";
                partNewCost += (productNewCost == 0 ? "-" : productNewCost.ToString()) + "\n";
                partProfit += (profit == 0 ? "-" : profit.ToString()) + "\n";
                totalCost += productCost;
                totalNewCost += productNewCost;
                totalProfit += profit;
            }
            // The total row is separated by a blank line in every column, so the columns stay
            // aligned line by line.
            parts += "\nParts price";
            partCost += "\n" + totalCost;
            partNewCost += "\n" + totalNewCost;
            partProfit += "\n" + totalProfit;

            minimumPriceDetailPartsLabel.text = parts;
            minimumPriceDetailPartsPriceLabel.text = partCost;
            minimumPriceDetailPartsCostLabel.text = partNewCost;
            minimumPriceDetailPartsProfitLabel.text = partProfit;

            var sellPrice = int.Parse(meshPriceInput.value);
            // Sell profit is the price above the total part cost. For example, a price of 40 with
            // parts totalling 30 gives 10. Adding a part profit of 5 gives "you get" 15.
            var sellProfit = sellPrice - totalCost;


            minimumPriceDetailPartsSellPriceLabel.text = sellPrice.ToString();
            minimumPriceDetailPartsSellProfitLabel.text = sellProfit.ToString();

            var youGetTotal = totalProfit + sellProfit;
            minimumPriceDetailPartsYouGetLabel.text = youGetTotal.ToString();
        }

        public void CloseMinimumPricePanel() {
            minimumPriceDetailPanel.SetActive(false);
            minimumPriceWarningPanel.SetActive(false);
        }

        /// <summary>
        /// Scales, turns and moves the hero so the slot's parent transform ends up at the origin,
        /// facing the camera at a fixed size. The earlier position is stored in
        /// originalHeroPosition for PartCreateEditStop.
        /// </summary>
        public void PartCreateSetCamera(MeshType slottype, bool fromZero = false)
        {
            var hero = ReferenceManagerSplash.Instance.editorHero;
            if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null) hero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();
            // fromZero first resets the hero to the origin at scale 60, so the steps below start
            // from a known pose.
            if (fromZero) {
                hero.transform.position = Vector3.zero;
                hero.transform.localScale = Vector3.one * 60;
            }
            // Recorded after the optional reset, so PartCreateEditStop returns the hero to this
            // point.
            originalHeroPosition = hero.transform.localPosition;
            var modelTransform = hero.transform;
            var parentTransform = Instance.GetPartParentTransform(slottype, hero);
            if (parentTransform != null) {
                // Scaling by 60 divided by the parent's world scale makes that scale 60 on each
                // axis. For example, a local scale of 60 with a parent lossy scale of 30 becomes
                // 120.
                modelTransform.localScale = new Vector3(
                    60 * modelTransform.localScale.x / parentTransform.lossyScale.x,
                    60 * modelTransform.localScale.y / parentTransform.lossyScale.y,
                    60 * modelTransform.localScale.z / parentTransform.lossyScale.z);
                // modelTransform is the hero's own transform, so multiplying by its inverse
                // rotation resets it to identity before the -90 degree tilt about x.
                modelTransform.rotation *= Quaternion.Inverse(hero.transform.rotation);
                modelTransform.rotation *= Quaternion.Euler(-90, 0, 0);
                // The parent position is read after the scale and rotation change. Subtracting it
                // puts the part at the world origin, and the hero is then pushed 40 units along
                // -z.
                modelTransform.position -= parentTransform.position;
                modelTransform.position += new Vector3(0,0,-40);
            }
            else {
                Debug.LogError("Error: null transform from GetPartParentTransform");
            }
        }

        /// <summary>
        /// Swaps every slot except the selected one, Feets and Shoes to a single transparent
        /// material with a wireframe generator, or puts them back. Original materials are kept in
        /// _cachedMats by renderer, so each true call must be followed by a false call before the
        /// next true, because Dictionary.Add throws on a key already present.
        /// </summary>
        public void SetPartsTransparency(bool transparent, MeshType selectedSlot)
        {
            var hero = ReferenceManagerSplash.Instance.editorHero;
            if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null) hero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();
            // Values 100 to 116 are cast to MeshType, and p - 100 indexes displayedParts. For
            // example, p = 105 reads displayedParts[5].
            for (int p = 100; p < 117; p++)
            {
                MeshType type = (MeshType)p;
                if (type == selectedSlot || type == MeshType.Feets || type == MeshType.Shoes) continue;
                // The Heroes value stands for the base body, which is found as the first Renderer
                // under the hero.
                if (type == MeshType.Heroes)
                {
                    var rend = hero.GetComponentInChildren<Renderer>();
                    if (transparent)
                    {
                        _cachedMats.Add(rend, rend.materials);
                        rend.materials = new Material[] { transparentMaterial };
                        rend.gameObject.AddComponent<TheAmazingWireframeGenerator>();
                    }
                    else
                    {
                        // Restoring only touches renderers found in the cache, so a renderer that
                        // was never made transparent is left alone.
                        if (_cachedMats.ContainsKey(rend))
                        {
                            rend.materials = _cachedMats[rend];
                            _cachedMats.Remove(rend);
                            var twg = rend.gameObject.GetComponent<TheAmazingWireframeGenerator>();
                            if (twg != null) Destroy(twg);
                        }
                    }
                }
                else
                {
                    var partsIndex = (int)type - 100;
                    if (displayedParts[partsIndex] == null) continue;

                    // A part with a DesignDisplay has one renderer per child; otherwise a
                    // HeroPart's own renderer, or failing that its first child renderer, is used.
                    var outfit = displayedParts[partsIndex].GetComponent<DesignDisplay>();
                    if (outfit != null) {
                        foreach (Transform child in outfit.transform) {
                            var rend = child.GetComponent<Renderer>();
                            if (rend == null) continue;
                            if (transparent)
                            {
                                _cachedMats.Add(rend, rend.materials);
                                rend.materials = new Material[] { transparentMaterial };
                                rend.gameObject.AddComponent<TheAmazingWireframeGenerator>();
                            }
                            else
                            {
                                if (_cachedMats.ContainsKey(rend))
                                {
                                    rend.materials = _cachedMats[rend];
                                    _cachedMats.Remove(rend);
                                    var twg = rend.gameObject.GetComponent<TheAmazingWireframeGenerator>();
                                    if (twg != null) Destroy(twg);
                                }
                            }
                        }
                    }
                    else if (displayedParts[partsIndex].GetComponent<HeroPart>() != null) {
                        var rend = displayedParts[partsIndex].GetComponent<Renderer>();
                        if (rend == null) rend = displayedParts[partsIndex].GetComponentInChildren<Renderer>();
                        if (rend == null) continue;
                        if (transparent)
                        {
                            _cachedMats.Add(rend, rend.materials);
                            rend.materials = new Material[] { transparentMaterial };
                            rend.gameObject.AddComponent<TheAmazingWireframeGenerator>();
                        }
                        else
                        {
                            if (_cachedMats.ContainsKey(rend))
                            {
                                rend.materials = _cachedMats[rend];
                                _cachedMats.Remove(rend);
                                var twg = rend.gameObject.GetComponent<TheAmazingWireframeGenerator>();
                                if (twg != null) Destroy(twg);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless painting or a part sub-edit is active. Painting is checked first, so
        /// if both flags are set only painting is closed.
        /// </summary>
        public void PartCreateEditStop()
        {
            if (!inPartSubedit && !_painting) return;

            var hero = ReferenceManagerSplash.Instance.editorHero;
            if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null) hero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();
        
            if (_painting)
            {
                // Leaving paint mode hides the brushes, resets the shapes camera orbit and turns
                // the part colliders back on.
                paintComponentParent.SetActive(false);
                DisableBrushes();
                _painting = false;
                ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().DoOrbit(Vector2.zero);
                SetPartColliderStates(true);
            }
            else
            {
                // Leaving a sub-edit puts the hero back at the position stored by
                // PartCreateSetCamera and resets the light rotation and camera offset.
                hero.transform.localPosition = originalHeroPosition;
                ReferenceManagerEditor.Instance.directionalLighting.transform.localRotation = Quaternion.Euler(0, 0, 0);
                ReferenceManagerSplash.Instance.cameraCubeController.GetComponent<CameraCubeController>().SetOffset(Vector2.zero);
                inPartSubedit = false;
            }

            // In both cases every part is shown again, the base model collider is re-enabled, the
            // viewport corner is restored and the show/hide parts button is hidden.
            hero.SetPartsVisibility(true);
            hero.baseModelTransform.GetComponent<MeshCollider>().enabled = true;
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.editorBottomRight;
            showHidePartsButton.gameObject.SetActive(false);
        }
    }
}
