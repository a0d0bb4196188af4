/*
 * Attaches, swaps and clears the parts worn by a Hero, for both the editor hero and other heroes
 * such as game avatars. Saved hero data is applied part by part: parts whose mesh record is
 * already cached are attached at once, and the rest are queued and batch-requested so
 * HeroPartReceived can attach them later. SelectPart is the central step. It filters hero and slot
 * combinations, records undo, then hands off to ClearPart or LoadPart, which branch by slot kind:
 * costume, pose, look, sound or ordinary mesh slot. For the editor hero, mesh-slot objects are
 * tracked in displayedParts, indexed by slot enum value minus 100, and pending loads are tracked
 * in loadingParts under part name plus mesh uid.
 */
using DarkTonic.MasterAudio;
using SmartLocalization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AssetBundles;
using UnityEngine;
using DataModel;

namespace CyneRa.Legacy
{
    public partial class HeroEditor : MonoBehaviour
    {
        /// <summary>
        /// Walks every button under skinButtonParent and selects the one whose first child's sprite
        /// colour equals targetColour under Unity's Color equality. All other buttons are
        /// deselected, so if nothing matches, every swatch ends up deselected.
        /// </summary>
        public void UpdateSelectedSkinButton(Color targetColour)
        {
            foreach (Transform skinButtonTransform in skinButtonParent)
            {
                if (targetColour == skinButtonTransform.GetChild(0).GetComponent<UISprite>().color)
                {
                    skinButtonTransform.GetComponent<UIButtonSelectable>().ChangeSelection(true);
                    skinButtonTransform.GetComponent<UIButtonSelectable>().UpdateColor(true, true);
                }
                else
                {
                    skinButtonTransform.GetComponent<UIButtonSelectable>().ChangeSelection(false);
                    skinButtonTransform.GetComponent<UIButtonSelectable>().UpdateColor(false, true);
                }
            }
        }

        public bool TryLoadUserHeroOnHero(Hero hero)
        {
            // A null hero or a missing user design or hero data returns false and leaves the hero
            // untouched. Only a full success returns true.
            if (hero == null) return false;

            DesignInfo heroDesignInfo = DesignManager.Instance.GetUserHero();
            if (heroDesignInfo == null || heroDesignInfo.heroData == null) return false;

            LoadHeroDataOnHero(hero, heroDesignInfo.heroData);
            return true;
        }

        public void LoadHeroDataOnHero(Hero hero, DataModelHero dataModelHero, bool ignoreAura = false)
        {
            // The hero is cleared and its pending fetches are dropped before the data is checked,
            // so passing null data leaves the hero empty rather than unchanged.
            if (hero == null) return;
            hero.Clear();
            ClearHeroFetchingParts(hero);
            if (dataModelHero == null) return;

            // Missing colours fall back to white skin and a fixed default hair colour.
            hero.skinColour = dataModelHero.skinColor != null ? DataModelShape.SerializableColorToColor32(dataModelHero.skinColor) : Color.white;
            hero.hairColour = dataModelHero.hairColor != null ? DataModelShape.SerializableColorToColor32(dataModelHero.hairColor) : new Color(155f / 255, 95f / 255, 14f / 255);
            // One flag per mount slot, at index slot value minus 100. For example, a part mounted
            // on slot value 105 sets loadedMounts[5]. Any flag still 0 at the end has its slot
            // cleared below.
            int[] loadedMounts = new int[17];
            if (dataModelHero.parts != null)
            {
                List<string> neededUids = new List<string>();
                // Parts with a cached mesh record are attached immediately. Parts without one are
                // marked loading, their uids are collected for a single batched info request, and
                // they are queued for HeroPartReceived.
                foreach (DataHeroPartSetup part in dataModelHero.parts)
                {
                    DataModelMesh data = MeshManager.Instance.GetMeshData(part.meshUID);

                    if (data != null)
                    {
                        if (GameMaker.Instance.ActiveGame != null)
                        {
                            // && binds tighter than ||, but the enclosing check already requires
                            // an active game. So an MECharacter is filtered here only while a game
                            // is active. Skipped body and face parts are never marked loading, and
                            // their flags stay 0, so a clear is sent for those slots at the end.
                            if (GameMaker.Instance.ActiveGame != null && hero.gameObject == GameMaker.Instance.ActiveGame.avatar || hero is MECharacter)
                            {
                                if (data.meshType == MeshType.HeroBody || data.meshType == MeshType.HeroFace)
                                {
                                    continue;
                                }
                            }
                        }

                        hero.LoadingPart(part.meshUID);
                        // The override is used only when its integer value is at least 100, which
                        // is the slot range. A lower value, such as a default 0, falls back to the
                        // mesh's own type.
                        MeshType mountPoint = (int)part.mountPointOverride >= 100 ? part.mountPointOverride : data.meshType;
                        // Positional arguments pass the saved part as existingPart, skip undo,
                        // keep isInEditor and loadingLook false, and keep saveToDataModel true.
                        SelectPart(mountPoint, data.uniqueID, part, true, hero, false, false, true);
                        // Assumes the mount value lies in 100–116 so that the index fits the
                        // 17-entry array.
                        loadedMounts[(int)mountPoint - 100] = 1;
                    }
                    else
                    {
                        hero.LoadingPart(part.meshUID);
                        neededUids.Add(part.meshUID);
                        QueueHeroPartFetch(part.meshUID, hero, part.mountPointOverride);
                    }
                }

                if (neededUids.Count > 0)
                {
                    // One request covers every missing uid. Replies are delivered through the
                    // HandleSocialEvents object, which leads on to HeroPartReceived.
                    SocialManager.Instance.GetBasicMeshInfo(neededUids, HandleSocialEvents.Instance.gameObject);
                }
            }

            if (loadedMounts[(int)MeshType.HeroCostume - 100] == 0)
            {
                // When no part filled the costume slot, the costume is reset to its base look
                // through the "clear" path.
                SelectPart(MeshType.HeroCostume, "clear", ignoreUndo: true, heroToUse: hero);
            }
            for (int i = 0; i < loadedMounts.Length; i++)
            {
                if (loadedMounts[i] == 0)
                {
                    // Turns the index back into a slot. For example, i = 5 becomes MeshType value
                    // 105.
                    var type = (MeshType)(i + 100);
                    SelectPart(type, "clear", ignoreUndo: true, heroToUse: hero);
                }
            }
        }

        /// <summary>
        /// Snapshots the hero data into originalHeroData. The parts list is a new list holding the
        /// same part objects, and the colour fields are assigned rather than cloned, so changing a
        /// shared part object also changes the snapshot.
        /// </summary>
        void StoreHeroData(DataModelHero dataModelHero)
        {
            originalHeroData = new DataModelHero();
            originalHeroData.animationFrame = dataModelHero.animationFrame;
            originalHeroData.animationName = dataModelHero.animationName;
            originalHeroData.hairColor = dataModelHero.hairColor;
            originalHeroData.parts = dataModelHero.parts != null ? new List<DataHeroPartSetup>(dataModelHero.parts) : null;
            originalHeroData.skinColor = dataModelHero.skinColor;
        }

        /// <summary>
        /// Scans the meshes of the given type in order and returns the uniqueID of the first whose
        /// display name equals partName. If none match, it returns string.Empty.
        /// </summary>
        public string GetPartMeshUID(MeshType meshType, string partName)
        {
            foreach (string partId in MeshManager.Instance.GetMeshIdsByType(meshType))
            {
                DataModelMesh meshData = MeshManager.Instance.GetMeshData(partId);
                if (meshData.meshName == partName)
                {
                    return meshData.uniqueID;
                }
            }

            return string.Empty;
        }

        public void FinishedTween(GameObject tweener)
        {
            // The counter is shared across calls and is not reset here. The second call and every
            // later one stop the tweens on tweener and whiten every sort button.
            ++tweenFinishCount;
            if (tweenFinishCount >= 2)
            {
                iTween.Stop(tweener);
                foreach (Transform child in sortButtonParent)
                {
                    child.gameObject.GetComponent<UISprite>().color = Color.white;
                }
            }
        }

        public void SelectButtonWithUid(string meshUid)
        {
            // The previously highlighted button is restored to a white "2pixelborder" sprite
            // before searching, so at most one button stays highlighted.
            if (selectedPartButton != null)
            {
                UISprite sprite = selectedPartButton.transform.GetChild(0).GetComponent<UISprite>();
                sprite.color = Color.white;
                sprite.spriteName = "2pixelborder";
            }
            foreach (Transform button in CurrentScroller.transform)
            {
                if (button.gameObject.activeSelf)
                {
                    HeroPartButton heroPartButton = button.GetComponent<HeroPartButton>();

                    // An empty part id never matches. Only the first active matching button is
                    // highlighted and remembered. If none match, selectedPartButton still refers
                    // to the old button, now unhighlighted.
                    if (heroPartButton != null && heroPartButton.GetPartId != "" && heroPartButton.GetPartId == meshUid)
                    {
                        UISprite sprite = button.transform.GetChild(0).GetComponent<UISprite>();
                        sprite.color = Colours.Instance.muskPink50;
                        sprite.spriteName = "Border";
                        selectedPartButton = button.gameObject;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Searches active buttons in CurrentScroller like SelectButtonWithUid but changes no
        /// visuals and has no empty-id guard. Returns null when nothing matches.
        /// </summary>
        public HeroPartButton GetHeroPartButtonForMesh(string meshUid)
        {
            foreach (Transform button in CurrentScroller.transform)
            {
                if (button.gameObject.activeSelf)
                {
                    HeroPartButton heroPartButton = button.GetComponent<HeroPartButton>();

                    if (heroPartButton != null && heroPartButton.GetPartId == meshUid)
                    {
                        return heroPartButton;
                    }
                }
            }

            return null;
        }

        public List<DataModelMesh> GetReadOnlyPartsWeAreWearingInLook(DataModelHero lookDesignData)
        {
            // A null look returns an empty list. The look's parts list itself must not be null.
            List<DataModelMesh> readOnly = new List<DataModelMesh>();
            if (lookDesignData == null) return readOnly;

            for (int partIndex = 0; partIndex < lookDesignData.parts.Count; partIndex++)
            {
                DataHeroPartSetup hpsGenericLoop = lookDesignData.parts[partIndex];

                // This throws if there is no user hero.
                if (WearingPart(DesignManager.Instance.GetUserHero().heroData, hpsGenericLoop.meshUID))
                {
                    // Parts the user hero also wears are kept only when their mesh record is
                    // cached and flagged readOnly. Uncached ones are skipped.
                    DataModelMesh meshData = MeshManager.Instance.GetMeshData(hpsGenericLoop.meshUID);

                    if (meshData != null && meshData.readOnly)
                    {
                        readOnly.Add(meshData);
                    }
                }
            }

            return readOnly;
        }

        /// <summary>
        /// Returns true at the first part whose meshUID equals meshUid. Needs a non-null hero and
        /// parts list.
        /// </summary>
        public bool WearingPart(DataModelHero dataModelhero, string meshUid)
        {
            for (int i = 0; i < dataModelhero.parts.Count; i++)
            {
                var hps = dataModelhero.parts[i];
                
                if (hps.meshUID == meshUid)
                {
                    return true;
                }
            }

            return false;
        }

        public bool WearingPartInSelectedSlot(string meshUid)
        {
            // Prefers the active game's avatar, falling back to the editor hero, the same choice
            // made in SelectPartFromHeroEditor.
            Hero hero = ReferenceManagerSplash.Instance.editorHero;

            if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null)
            {
                hero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();
            }

            // Index into displayedParts: selectedSlot value minus 100.
            int slotType = (int) selectedSlot - 100;
            if (selectedSlot == MeshType.HeroCostume)
            {
                // The costume is matched by the costume transform's name. "clear" matches the name
                // "Base", which ClearCostume assigns on reset.
                if (hero.baseModelTransform.name == meshUid)
                {
                    return true;
                }
                else if (meshUid == "clear" && hero.baseModelTransform.name == "Base")
                {
                    return true;
                }
            }
            else
            {
                // Other slots compare the uid on the displayed part's HeroPart. "clear" matches an
                // empty slot.
                if (displayedParts[slotType] != null && displayedParts[slotType].GetComponent<HeroPart>().meshUid == meshUid)
                {
                    return true;
                }
                else if (meshUid == "clear" && displayedParts[slotType] == null)
                {
                    return true;
                }
                else if (selectedSlot == MeshType.HandLeft && displayedParts[9] != null && displayedParts[9].GetComponent<HeroPart>().meshUid == meshUid)
                {
                    return true;
                }
                else if (selectedSlot == MeshType.HandRight && displayedParts[14] != null && displayedParts[14].GetComponent<HeroPart>().meshUid == meshUid)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the same target hero as WearingPartInSelectedSlot, then calls SelectPart with
        /// isInEditor true. That enables undo, data-model updates, the busy-slot guard and button
        /// highlighting.
        /// </summary>
        public void SelectPartFromHeroEditor(MeshType meshType, string meshUid, DataHeroPartSetup existingPart = null, bool ignoreUndo = false, bool showLabel = false)
        {
            Hero hero = ReferenceManagerSplash.Instance.editorHero;

            if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.avatar != null)
            {
                hero = GameMaker.Instance.ActiveGame.avatar.GetComponent<Hero>();
            }

            SelectPart(meshType, meshUid, existingPart, ignoreUndo, hero, true, showLabel: showLabel);
        }

        /// <summary>
        /// A coroutine for parts selected from the network. Cached meshes and "clear" apply at
        /// once. Otherwise it requests the mesh info, shows a loading indicator and polls each
        /// frame until the record appears. Both paths pass saveToDataModel false, so the hero never
        /// counts as the editor hero.
        /// </summary>
        public IEnumerator _SelectNetworkPart(MeshType meshType, string meshUid, Hero hero)
        {
            if (MeshManager.Instance.GetMeshData(meshUid) != null || meshUid == "clear")
            {
                SelectPart(meshType, meshUid, ignoreUndo: true, heroToUse: hero, saveToDataModel: false);
            }
            else
            {
                SocialManager.Instance.GetBasicMeshInfo(new List<string>{meshUid}, HandleSocialEvents.Instance.gameObject);
                hero.AddLoadingIndicator(meshType);

                while (MeshManager.Instance.GetMeshData(meshUid) == null)
                {
                    yield return null;
                }

                SelectPart(meshType, meshUid, ignoreUndo: true, heroToUse: hero, saveToDataModel: false);
            }
        }

        public void SelectPart(MeshType meshType, string meshUid, DataHeroPartSetup existingPart = null, bool ignoreUndo = false,
                                            Hero heroToUse = null, bool isInEditor = false, bool loadingLook = false, bool saveToDataModel = true, string designUid = "", bool showLabel = false)
        {
            // A null hero makes the whole call a no-op.
            if (heroToUse == null)
            {
                return;
            }
            // An empty uid is treated the same as an explicit "clear".
            if (meshUid == string.Empty)
            {
                meshUid = "clear";
            }

            // Derives the part name by dropping the first four characters of the enum name and
            // lowercasing, so HeroHair becomes "hair". Both hands map to "hand" explicitly. The
            // name keys loadingParts and names the asset to instantiate.
            string partName = meshType == MeshType.HandLeft || meshType == MeshType.HandRight ? "hand" : meshType.ToString().Substring(4).ToLower();
            // In the editor, a new pick is ignored while LoadingPartInSlot reports a pending load
            // for this part name.
            if (isInEditor && LoadingPartInSlot(partName))
            {
                return;
            }

            if (heroToUse != null)
            {
                // Heroes whose object name contains "PlayerAvatar" never change face, body or pose
                // here, not even by clearing.
                if (heroToUse.name.Contains("PlayerAvatar"))
                {
                    if (meshType == MeshType.HeroFace || meshType == MeshType.HeroBody || meshType == MeshType.PoseSelect)
                    {
                        return;
                    }
                }
            }

            // Counts as the editor hero only when saveToDataModel is also true. Network and
            // preview loads pass false, so they leave displayedParts and the data model alone.
            bool isEditorHero = heroToUse == ReferenceManagerSplash.Instance.editorHero && saveToDataModel;

            // Before a fresh look replaces the editor hero, the whole user hero is snapshotted
            // into undo so one undo restores every part. A null parts list is saved as an empty
            // one.
            if (meshType == MeshType.LookSelect && existingPart == null && isEditorHero)
            {
                DesignInfo designInfo = DesignManager.Instance.GetUserHero();
                if (designInfo != null)
                {
                    DataModelHero heroData = designInfo.heroData;
                    DataModelHero undoHeroData = new DataModelHero();
                    undoHeroData.animationFrame = heroData.animationFrame;
                    undoHeroData.animationName = heroData.animationName;
                    undoHeroData.hairColor = heroData.hairColor;
                    undoHeroData.parts = new List<DataHeroPartSetup>(heroData.parts != null ? heroData.parts : new List<DataHeroPartSetup>());
                    undoHeroData.skinColor = heroData.skinColor;

                    ShapeManager.Instance.AddToUndo(undoHeroData);
                }
            }

            string previousPartName = string.Empty;
            if (meshUid == "clear")
            {
                // The clear path drops any pending load key, clears the slot, and reports the uid
                // as loaded with the indicator removed, so the hero's loading bookkeeping
                // completes.
                loadingParts.Remove(partName + meshUid);
                previousPartName = ClearPart(heroToUse, isInEditor, isEditorHero, meshType);
                RefreshUndoRedoClearButtons();
                heroToUse.RemoveLoadingIndicator(meshType);
                heroToUse.PartLoaded(meshUid);

                if (isEditorHero)
                {
                    // A cleared slot has nothing to colour, so all five preset swatches are greyed
                    // out and disabled.
                    for (int i = 0; i < 5; i++)
                    {
                        presetColourButtons[i].SetColours(new Color(0.914f, 0.914f, 0.914f), new Color(0.914f, 0.914f, 0.914f));
                        presetColourButtons[i].SetEnabled(false);
                    }
                }
            }
            else
            {
                if (isEditorHero)
                {
                    // Only editor-hero loads are tracked, for example under "hair" + uid. The key
                    // is removed by the clear path or by the design branch of LoadPart.
                    loadingParts.Add(partName + meshUid);
                }
                
                previousPartName = LoadPart(heroToUse, isInEditor, isEditorHero, meshType, meshUid, existingPart, loadingLook, designUid, showLabel);
            }

            // Swatch, undo and timestamp bookkeeping run only for fresh, undoable picks made in
            // the editor, not for saved parts being reapplied.
            if (existingPart == null && isInEditor && !ignoreUndo)
            {
                if (meshType == MeshType.HeroHair || meshType == MeshType.HeroHair)
                {
                    DataModelMesh partData = MeshManager.Instance.GetMeshData(meshUid);
                    bool hasOneColour = false;
                    // Hair meshes with an ownerID other than -1 get greyed, disabled swatches. All
                    // other hair gets the five hairColours presets, enabled.
                    if (partData != null && partData.ownerID != -1)
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            presetColourButtons[i].SetColours(new Color(0.914f, 0.914f, 0.914f), new Color(0.914f, 0.914f, 0.914f));
                            presetColourButtons[i].SetEnabled(false);
                            hasOneColour = true;
                        }
                    }

                    if (!hasOneColour)
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            presetColourButtons[i].SetColours(hairColours[i], hairColours[i]);
                            presetColourButtons[i].SetEnabled(true);
                        }
                    }
                }
                // When SelectedPartHasOneColour holds, hair reselects the preset matching the
                // current hair colour, and other parts take the first preset.
                if (SelectedPartHasOneColour())
                {
                    if (meshType == MeshType.HeroHair || meshType == MeshType.HeroHair)
                    {
                        FindAndSelectColourPreset(selectedHairColour);
                    }
                    else
                    {
                        SelectColourPreset(presetColourButtons[0]);
                    }
                }

                // Non-look changes stamp lastChange with the current ticks and push a single-slot
                // undo step with the previous part name. Looks were already snapshotted above.
                if (meshType != MeshType.LookSelect)
                {
                    DesignInfo designInfo = DesignManager.Instance.GetUserHero();
                    if (designInfo != null)
                    {
                        designInfo.lastChange = DateTime.Now.Ticks;
                        ShapeManager.Instance.AddToUndo(meshType, meshUid, previousPartName);
                    }
                }
            }
            if (isInEditor)
            {
                SelectButtonWithUid(meshUid);
            }
            // Runs on every path that passes the early returns, after the slot state has changed.
            RefreshUndoRedoClearButtons();
        }

        /// <summary>
        /// Costume, pose and sound slots are handled by their own clear methods. For ordinary
        /// slots, the editor hero's tracked object is removed from the data model (only in the
        /// editor), destroyed and nulled. Then every child under the slot's parent transform is
        /// destroyed for any hero. Returns the removed object's name, or empty when there was none.
        /// </summary>
        public string ClearPart(Hero heroToUse, bool isInEditor, bool isEditorHero, MeshType meshType)
        {
            string removedPartName = string.Empty;
            int slotIndex = (int)meshType - 100;
            if (meshType == MeshType.HeroCostume)
            {
                return ClearCostume(heroToUse, isInEditor, isEditorHero);
            }
            if (meshType == MeshType.PoseSelect)
            {
                return ClearPose(heroToUse, isInEditor, isEditorHero);
            }
            if (meshType == MeshType.SoundSelect)
            {
                return ClearSound(heroToUse, isInEditor, isEditorHero);
            }
            if (isEditorHero && displayedParts[slotIndex] != null)
            {
                removedPartName = displayedParts[slotIndex].name;
                if (isInEditor)
                {
                    RemoveFromDataModel(meshType);
                }
                Destroy(displayedParts[slotIndex]);
                displayedParts[slotIndex] = null;
            }
            Transform partParentTransform = GetPartParentTransform(meshType, heroToUse);
            if (partParentTransform != null)
            {
                foreach (Transform child in partParentTransform)
                {
                    Destroy(child.gameObject);
                }
            }
            return removedPartName;
        }

        string ClearCostume(Hero heroToUse, bool isInEditor, bool isEditorHero)
        {
            string name = "";
            // The editor shares _heroMat, while other heroes use their first renderer's material
            // instance. That renderer includes inactive children.
            Material material = isInEditor ? _heroMat : heroToUse.GetComponentInChildren<Renderer>(true).material;

            if (isEditorHero)
            {
                // The previous name is the renderer object's name when any of its materials has a
                // texture, and "clear" otherwise. This distinguishes a worn costume from the base
                // look.
                bool hasTexture = false;
                foreach (Material mat in heroToUse.GetComponentInChildren<Renderer>(true).materials)
                {
                    if(mat.mainTexture != null)
                    {
                        hasTexture = true;
                    }
                }
                if (hasTexture)
                {
                    name = heroToUse.GetComponentInChildren<Renderer>(true).gameObject.name;
                    if (isInEditor)
                    {
                        RemoveFromDataModel(MeshType.HeroCostume);
                    }
                }
                else
                {
                    name = "clear";
                }
            }
            // The costume object is tracked at fixed displayedParts entry 7 and is destroyed for
            // any hero, not only the editor hero.
            int slotIndex = 7;
            if (displayedParts[slotIndex] != null)
            {
                Destroy(displayedParts[slotIndex]);
                displayedParts[slotIndex] = null;
            }
            
            material.mainTexture = null;
            SwitchToRegularCostumeMaterial(heroToUse, heroToUse.GetComponentInChildren<Renderer>(true));
            Renderer costumeRenderer = heroToUse.GetComponentInChildren<Renderer>(true);
            // Renaming to "Base" is what WearingPartInSelectedSlot checks to recognise a cleared
            // costume.
            costumeRenderer.name = "Base";
            HeroPart heroPartClear = costumeRenderer.gameObject.GetComponent<HeroPart>();

            // Reuses the renderer's HeroPart or adds one, then applies a single base colour and
            // tags it with uid "clear".
            if (heroPartClear == null)
            {
                heroPartClear = costumeRenderer.gameObject.AddComponent<HeroPart>();
            }

            List<Color> basicCostumeColours = new List<Color>();
            basicCostumeColours.Add(new Color(000f / 255, 000f / 255, 250f / 255));
            heroPartClear.UpdateTexture(basicCostumeColours, new List<ColorPreset>(), "costume", isEditorHero, heroToUse);

            heroPartClear.meshUid = "clear";

            return name;
        }

        string ClearPose(Hero heroToUse, bool isInEditor, bool isEditorHero)
        {
            string name = "";
            // Without an Animator only animationName is reset. For the editor hero, the returned
            // name is the clip playing on layer 0, or empty when none is playing.
            Animator animator = heroToUse.GetComponent<Animator>();
            if (animator != null)
            {
                bool in3d = heroToUse.in3d;
                if (isEditorHero)
                {
                    if (animator.GetCurrentAnimatorClipInfo(0).Length != 0)
                    {
                        AnimatorClipInfo clip = animator.GetCurrentAnimatorClipInfo(0)[0];
                        name = clip.clip.name;
                        if (isInEditor)
                        {
                            RemoveFromDataModel(MeshType.PoseSelect);
                        }
                    }
                    // For heroes not in 3D, the editor hero switches to idle through a coroutine
                    // that also updates colliders, and others play idle directly. Heroes in 3D
                    // keep their animator state, but animationName is always reset.
                    if (!in3d)
                    {
                        StartCoroutine(ChangeAnimationAndUpdateColliders(animator, "idle"));
                    }
                }
                else if (!in3d)
                {
                    animator.Play("idle");
                }
            }

            heroToUse.animationName = "idle";

            return name;
        }

        string ClearSound(Hero heroToUse, bool isInEditor, bool isEditorHero)
        {
            string currentVoice = "";
            if (isEditorHero && isInEditor)
            {
                RemoveFromDataModel(MeshType.SoundSelect);
            }
            // Resets the voice to defaultVoice for every hero. In the editor, its "Laugh" cue
            // plays once as a preview, for example a voice "X" plays "XLaugh".
            heroToUse.voiceName = defaultVoice;
            if (isInEditor)
            {
                MasterAudio.PlaySoundAndForget(heroToUse.voiceName + "Laugh", 1f, null, 0f, null, null);
            }
            return currentVoice;
        }

        /// <summary>
        /// Mesh slots are emptied first, then filled either from a design or from an asset bundle.
        /// Returns the editor hero's previous part name for undo, or empty.
        /// </summary>
        string LoadPart(Hero heroToUse, bool isInEditor, bool isEditorHero, MeshType meshType, string meshUid, DataHeroPartSetup existingPart = null, bool loadingLook = false, string designUid = "", bool showLabel = false)
        {
            DataModelMesh meshData = MeshManager.Instance.GetMeshData(meshUid);
            string partName = meshType == MeshType.HandLeft || meshType == MeshType.HandRight ? "hand" : meshType.ToString().Substring(4).ToLower();
            string previousPartName = string.Empty;
            int slotIndex = (int)meshType - 100;
            if (showLabel)
            {
                // A blank mesh name falls back to localised text for the label. The label requires
                // a cached mesh record.
                string labelText = meshData.meshName.Trim();
                if (labelText == string.Empty)
                {
                    labelText = LanguageManager.Instance.GetTextValue("DetailsPanel31");
                }
                heroPartText.gameObject.SetActive(true);
                heroPartText.SetText(labelText);
                heroPartText.AnimationManager.PlayAnimation(0f, 0);
            }
            if (meshType == MeshType.HeroCostume)
            {
                return LoadCostume(heroToUse, isInEditor, isEditorHero, meshType, meshUid, existingPart);
            }
            if (meshType == MeshType.PoseSelect)
            {
                return LoadPose(heroToUse, isInEditor, isEditorHero, meshType, meshUid, existingPart);
            }
            // Looks load in a coroutine and return an empty previous name. Their undo is the
            // snapshot taken in SelectPart.
            if (meshType == MeshType.LookSelect)
            {
                StartCoroutine(LoadLook(heroToUse, isInEditor, isEditorHero, meshType, meshUid, existingPart, designUid));
                return "";
            }
            if (meshType == MeshType.SoundSelect)
            {
                return LoadSound(heroToUse, isInEditor, isEditorHero, meshUid, existingPart);
            }
            // For the editor hero, the old object's name is kept for undo before it is destroyed.
            // The entry is overwritten by the design branch below, or given to the bundle loader
            // through slotIndex.
            if (displayedParts[slotIndex] != null && isEditorHero)
            {
                previousPartName = displayedParts[slotIndex].name;
                if (isInEditor)
                {
                    RemoveFromDataModel(meshType);
                }
                Destroy(displayedParts[slotIndex]);
            }
            Transform partParentTransform = GetPartParentTransform(meshType, heroToUse);
            if (partParentTransform != null)
            {
                foreach (Transform child in partParentTransform)
                {
                    Destroy(child.gameObject);
                }
            }

            if (meshData == null)
            {
                Debug.LogWarning("Mesh is NULL!?");
            }
            

            // Text after the first colon becomes designUid on the cached mesh record. For example,
            // "design:ab:c" gives "ab:c", because Split is limited to two pieces.
            if (meshUid.StartsWith("design:"))
            {
                meshData.designUid = meshUid.Split(new char[] { ':' }, 2)[1];
            }

            // Design-backed meshes are built by a DesignDisplay under a new child object named
            // after meshUid. All others are instantiated from asset bundles by part name and mesh
            // name.
            if (!string.IsNullOrEmpty(meshData.designUid))
            {
                GameObject loadingIndicator = heroToUse.AddLoadingIndicator(meshType);
                string includedDesignUid = meshData.designUid;
                Transform partParentTransformDesign = GetPartParentTransform(meshType, heroToUse);
                GameObject display = new GameObject(meshUid);
                display.transform.parent = partParentTransformDesign;

                // Both layouts rotate 90° about x and scale by 1/60. Hands sit 0.667 up with x and
                // z scale negated, and other parts sit 0.667 down with uniform scale.
                switch (meshType)
                {
                    case MeshType.HandLeft:
                    case MeshType.HandRight:
                        display.transform.localRotation = Quaternion.Euler(90, 0, 0);
                        display.transform.localPosition = new Vector3(0, 0.6666667f, 0);


                        float scaleHand = 1f / 60;
                        display.transform.localScale = new Vector3(-scaleHand, scaleHand, -scaleHand);
                        break;
                    default:
                        display.transform.localRotation = Quaternion.Euler(90, 0, 0);
                        display.transform.localPosition = new Vector3(0, -0.6666667f, 0);


                        float scale = 1f / 60;
                        display.transform.localScale = new Vector3(scale, scale, scale);
                        break;
                }

                DesignDisplay displayManager = display.gameObject.AddComponent<DesignDisplay>();

                // The popup flag is true only when the open user popup shows this hero. The
                // loading state carries the indicator into the completion callback. The last flag
                // is true when the current user owns the mesh.
                bool currentUserPopup = PopupManager.Instance.currentUserPopup != null && PopupManager.Instance.currentUserPopup.hero == heroToUse;
                HeroPartLoadingState loadingState = new HeroPartLoadingState(heroToUse, meshType, meshUid, loadingIndicator);
                displayManager.DisplayDesign(includedDesignUid, meshData.modificationDate, -1, currentUserPopup, loadingState.LoadCompleteCallback, meshData.ownerID == SocialManager.Instance.m_nUserID, enableCollision: true);

                displayManager.relatedMesh = meshData;
                // Tagging the display with its uid is what WearingPartInSelectedSlot reads.
                HeroPart heroPart = display.gameObject.AddComponent<HeroPart>();
                heroPart.meshUid = meshUid;

                if (isInEditor)
                {
                    AddToDataModel(meshType, meshUid);
                }


                // The slot is tracked for the editor hero, for any call flagged as the editor
                // hero, or in image-maker mode.
                if (heroToUse == ReferenceManagerSplash.Instance.editorHero || isEditorHero || SocialManager.Instance.isImageMaker)
                {
                    displayedParts[slotIndex] = display;
                }
                // The load key is removed right away. Completion of the design is reported through
                // the loading state's callback instead.
                loadingParts.Remove(partName + meshUid);
                RefreshUndoRedoClearButtons();
                for (int j = 0; j < 5; j++)
                {
                    presetColourButtons[j].SetColours(new Color(0.914f, 0.914f, 0.914f), new Color(0.914f, 0.914f, 0.914f));
                    presetColourButtons[j].SetEnabled(false);
                }
            }
            else
            {
                // On the bundle path the indicator is removed before the async instantiation
                // starts. The loader receives the slot index, hero, saved part and flags needed to
                // register the result itself.
                heroToUse.RemoveLoadingIndicator(meshType);
                AssetBundleManager.SetSourceAssetBundleDirectoryBase();
                StartCoroutine(assetBundleLoader.InstantiateGameObjectAsync(partName, meshData.meshName, meshUid, GetPartParentTransform(meshType, heroToUse), slotIndex, heroToUse, existingPart, isEditorHero, loadingLook));
            }

            return previousPartName;
        }

        /// <summary>
        /// Called when mesh info for meshUid arrives. The queue entry is removed before processing,
        /// so fetches queued again during SelectPart start a fresh list. Null or destroyed heroes
        /// are skipped. A missing record just marks the part loaded. Otherwise SelectPart runs with
        /// isInEditor false, so no undo step is recorded.
        /// </summary>
        public void HeroPartReceived(string meshUid)
        {
            if (_fetchingPartsForHero.TryGetValue(meshUid, out var heroList))
            {
                _fetchingPartsForHero.Remove(meshUid);

                DataModelMesh meshData = MeshManager.Instance.GetMeshData(meshUid);
                foreach (var info in heroList)
                {
                    var hero = info.heroToUse;

                    if (hero == null || meshData == null)
                    {
                        if (hero != null)
                            hero.PartLoaded(meshUid);
                    }
                    else
                    {
                        // Same override rule as when loading hero data: values of 100 or more
                        // replace the mesh's own type.
                        var meshType = (int)info.mountPointOverride >= 100 ? info.mountPointOverride : meshData.meshType;
                    
                        // Because && binds tighter than ||, an MECharacter is filtered here even
                        // when no game is active. Skipped parts are still reported as loaded.
                        if (GameMaker.Instance.ActiveGame != null && hero.gameObject == GameMaker.Instance.ActiveGame.avatar || hero is MECharacter)
                        {
                            if (meshType == MeshType.HeroBody || meshType == MeshType.HeroFace)
                            {
                                hero.PartLoaded(meshUid);
                                continue;
                            }
                        }
                    
                        SelectPart(meshType, meshData.uniqueID, null, false, hero);
                    }
                }
            }
        }
    }
}
