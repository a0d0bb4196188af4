/*
 * Builds NGUI grids of draggable shape entries from the mesh data held by MeshManager.
 * HandleSocialEvents supplies per-category id lists that decide which meshes belong and what index
 * each entry is named by. PopulateShapes runs as a coroutine: it waits for local meshes to finish
 * loading, clears the target grid or keeps it, and calls AddShapeToGrid for each matching mesh.
 * The target is the regular 3D shape panel, the voxel panel, or the shape explorer search grid.
 * The displayed-category fields record what each grid shows, so repeat calls skip the rebuild
 * unless forced, and the Refresh methods rename entries after a category list changes. When a grid
 * is inactive, repositioning is deferred through its repositionNow and resetPositionNow flags
 * instead of running at once.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DataModel;
using CyneRa.Extensions;
using CyneRa.SvgImporter;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class PopulateAssets : MonoBehaviour
    { 
        public GameObject patternPrefab;
        public GameObject shapeInShapePanelPrefab;
        public GameObject shape3DInShapePanelPrefab;
        public GameObject modelInModelPanelPrefab;
        public GameObject shapes3dLoadingIndicator;
        public GameObject currentShapesGrid;
        /// <summary>
        /// Assigned in Awake, so the most recently awakened instance is the one every static caller
        /// reaches.
        /// </summary>
        public static PopulateAssets Instance;
        public GameObject shapesPanelButton;
        public GameObject loadingItemPrefab;
        /// <summary>
        /// Set as soon as the coroutine is started, before any shapes have actually been added.
        /// </summary>
        public bool hasPopulatedDrawers;
        public Transform shape3DGridLoadingIndicatorAnchor;
        [HideInInspector] public string selectedShapeId = "";
        [HideInInspector] public bool lastFetchSucceeded = true;

        /// <summary>
        /// Category or search term that the explorer grid currently shows; PopulateShapes compares
        /// against it to skip rebuilding the same content.
        /// </summary>
        private string _displayedShapeExplorerCategory;
        /// <summary>
        /// Regular category currently shown in the editor shape panel; PopulateShapes skips that
        /// branch while the requested category equals it.
        /// </summary>
        public string displayedEditorCategory;
        /// <summary>
        /// Voxel category currently shown in the editor voxel panel, checked the same way by the
        /// voxel branch of PopulateShapes.
        /// </summary>
        public string displayedEditorCategoryVoxel;

        private void Awake()
        {
            Instance = this;
            // Defaults to the 3D shape panel grid; PopulateShapes reads its UIGrid before choosing
            // the real target, and AddNewShape adds to it directly.
            currentShapesGrid = ReferenceManagerStart.Instance.shape3DInShapePanelGrid;
        }

        public void PopulateItemsInDrawers()
        {
            // The default design type NoModule makes PopulateShapes run both the regular and the
            // voxel branch for the editor grids.
            StartCoroutine(PopulateShapes(false));
            hasPopulatedDrawers = true;
        }

        private static GameObject GetShapeObject(Transform root)
        {
            // GetComponentInChildren returns null when no MeshRenderer is found, so reading
            // gameObject then throws.
            return root.GetComponentInChildren<MeshRenderer>().gameObject;
        }

        private GameObject AddModelToGrid(string iconname, GameObject prefab, GameObject grid)
        {
            // Parents the new instance under the grid and resets its local position and scale, so
            // it sits at the grid origin at unit size until the grid repositions it.
            GameObject newModel = Instantiate(prefab);
            newModel.transform.parent = grid.transform;
            newModel.transform.localPosition = Vector3.zero;
            newModel.transform.localScale = Vector3.one;
            newModel.GetChildByName("Icon").GetComponent<UISprite>().spriteName = iconname;

            return newModel;
        }

        public GameObject AddShapeToGrid(string keyId, GameObject prefab, GameObject grid, bool shapeExplorer = false, float newScale = 1.0f, int index = -1)
        {
            // Creates one grid entry for a mesh id: it instantiates the prefab, names the entry
            // for sorting, wires the icon texture for 3D entries, copies the grid's layer and
            // selectable root, then binds the mesh data to the entry's OnDragShape.
            DataModelMesh meshData = MeshManager.Instance.GetMeshData(keyId);

            var shape = (GameObject) Instantiate(prefab);
            shape.transform.parent = grid.transform;

            // The voxel grid takes its index from the current voxel category's list; every other
            // grid, the explorer grid included, uses the current regular category's list.
            List<string> ids = grid == ReferenceManagerStart.Instance.shape3DInVoxelGrid ? HandleSocialEvents.Instance.meshInVoxelCategoriesIds[UserSettings.Instance.currentCategoryVoxel] : HandleSocialEvents.Instance.meshInCategoriesIds[UserSettings.Instance.currentCategory];
           // An index of -1 means look the id up. Example: an unlocked mesh at position 7 gives
           // the name "007", and a locked one gives "locked007". An id missing from the list gives
           // IndexOf -1, which formats as "-001".
           var parsedIndex = (index != -1) ? index : ids.IndexOf(keyId);
           shape.name = (meshData.unlocked ? "" : "locked") + parsedIndex.ToString("000");

            OnDragShape onDragShape = shape.GetComponent<OnDragShape>();

            // Only the 3D panel prefab gets icon texture handling and the explorer flag.
            if (prefab == shape3DInShapePanelPrefab)
            {
                // The OnDragShape may sit on a child named Background instead of on the instance
                // root.
                if (onDragShape == null)
                {
                    var background = shape.GetChildByName("Background");
                    onDragShape = background.GetComponent<OnDragShape>();
                }
            
                UITexture texture = onDragShape.iconTexture;
                // Subscribing lets the entry update its icon when the mesh texture changes later,
                // for example after the download below completes.
                meshData.onTextureChangedE += onDragShape.OnTextureChanged;
                texture.mainTexture = meshData.GetTexture();
                // A download starts only when no texture is cached, a picture URL exists and no
                // request is already running. The flag lives on the shared mesh data, so several
                // entries for one mesh start at most one request.
                if (texture.mainTexture == null && !string.IsNullOrEmpty(meshData.pictureUrl) && !meshData.isTextureRequestRunning)
                {
                    meshData.isTextureRequestRunning = true;
                    // The suffix is written back into meshData, so later calls see the URL already
                    // ending in .jpg and do not append it again.
                    if (!meshData.pictureUrl.EndsWith(".jpg"))
                    {
                        meshData.pictureUrl += ".jpg";
                    }

                    StartCoroutine(SocialManager.Instance.LoadMeshTextureWWW(meshData.pictureUrl, meshData.uniqueID, texture));
                }

                // When the texture is already available, the entry plays the pop-in sound at a
                // random musical pitch and hides its loading indicator right away; otherwise the
                // indicator is left as it is.
                if (texture.mainTexture != null)
                {
                    MasterAudio.PlaySoundAndForget("MeshPopIn", 1f, HelperExtension.GetRandomMusicalPitch(), 0f, null, null);
                    onDragShape.loadingIndicator.SetActive(false);
                }

                onDragShape.inShapeExplorer = shapeExplorer;
            }

            // Only the entry and its direct children take the grid's layer; deeper descendants
            // keep theirs.
            shape.layer = grid.layer;
            foreach (Transform child in shape.transform)
            {
                child.gameObject.layer = grid.layer;
                UIButtonSelectable bSelectable = child.GetComponent<UIButtonSelectable>();
                if (bSelectable != null)
                {
                    bSelectable.selectableButtonRoot = grid.transform;
                    // If neither the root nor Background held an OnDragShape, the first selectable
                    // child that carries one is used.
                    if (onDragShape == null)
                    {
                        onDragShape = child.GetComponent<OnDragShape>();
                    }
                }
            }

            shape.transform.localScale = Vector3.one * newScale;
            shape.transform.localPosition = Vector3.zero;

            if (meshData.newShape && onDragShape.newIconObject != null)
            {
                onDragShape.newIconObject.SetActive(true);
            }

            // SetMeshInfo links the entry to its mesh data.
            if (onDragShape != null)
            {
                onDragShape.SetMeshInfo(meshData);
            }

            return shape;
        }

        public void UpdateGridShapes(EnuDesignType designType)
        {
            // Shows the 3D panel. For every design type except Voxel, it also enables the shaper
            // controls and help button and points the drag collider at the shape panel scroll
            // view. Both cases then schedule a scroll reset.
            if (DesignManager.Instance.UIPanel3D != null)
            {
                DesignManager.Instance.UIPanel3D.SetActive(true);
            }

            if (designType != EnuDesignType.Voxel)
            {
                if (ShapePanelManager.Instance && ShapePanelManager.Instance.tableSectionShaperControls)
                {
                    ShapePanelManager.Instance.tableSectionShaperControls.SetActive(true);
                }

                if (ShapePanelManager.Instance && ShapePanelManager.Instance.helpButton)
                {
                    ShapePanelManager.Instance.helpButton.SetActive(true);
                }

                ReferenceManagerStart.Instance.shape3DInShapePanelDraggablePanel.gameObject.SetActive(true);
                ReferenceManagerStart.Instance.shape3DDragCollider.scrollView = ReferenceManagerStart.Instance.shape3DInShapePanelDraggablePanel;
            }

            StartCoroutine(ResetPositions());
        }

        private IEnumerator ResetPositions()
        {
            // Waits two frames after the panel activation above, then resets only if the scroll
            // view is active in the hierarchy by then.
            yield return null;
            yield return null;

            if (ReferenceManagerStart.Instance.shape3DInShapePanelDraggablePanel.gameObject.activeInHierarchy)
            {
                ReferenceManagerStart.Instance.shape3DInShapePanelDraggablePanel.ResetPosition();
            }
        }

        public void RefreshCurrentCategoryIndexes()
        {
            var design = ShapeManager.Instance.GetDesign();
            // A null design counts as non-voxel, so the regular category, grid and scroll view are
            // used.
            var isVoxel = design != null && design.designType == EnuDesignType.Voxel;
            var category = isVoxel ? UserSettings.Instance.currentCategoryVoxel : UserSettings.Instance.currentCategory;
            var grid = isVoxel ? ReferenceManagerStart.Instance.shape3DInVoxelGrid.GetComponent<UIGrid>() : ReferenceManagerStart.Instance.shape3DInShapePanelGrid.GetComponent<UIGrid>();
            // Each child is renamed to its id's current index in the category list. Example: after
            // an id is inserted at position 0, an entry formerly named "004" becomes "005". The
            // grid is then repositioned and the matching scroll view reset.
            var meshInCategory = isVoxel ? HandleSocialEvents.Instance.meshInVoxelCategoriesIds[category] : HandleSocialEvents.Instance.meshInCategoriesIds[category];
            
            foreach (Transform child in grid.GetChildList())
            {
                var draggableShape = child.GetComponentInChildren<OnDragShape>();
                child.name = meshInCategory.IndexOf(draggableShape.uniqueID).ToString("000");
            }

            grid.enabled = true;
            grid.Reposition();

            if (isVoxel)
            {
                ReferenceManagerStart.Instance.shape3DInVoxelDraggablePanel.ResetPosition();
                return;
            }
            ReferenceManagerStart.Instance.shape3DInShapePanelDraggablePanel.ResetPosition();
        }

        public void RefreshCurrentVoxelCategoryIndexes()
        {
            var currentCategoryVoxel = UserSettings.Instance.currentCategoryVoxel;
            var grid = ReferenceManagerStart.Instance.shape3DInVoxelGrid.GetComponent<UIGrid>();
            // If the current voxel category has no id list, nothing is renamed, repositioned or
            // reset.
            if (HandleSocialEvents.Instance.meshInVoxelCategoriesIds.ContainsKey(currentCategoryVoxel))
            {
                List<string> meshInVoxelCategory = HandleSocialEvents.Instance.meshInVoxelCategoriesIds[currentCategoryVoxel];
                foreach (Transform child in grid.GetChildList())
                {
                    var draggableShape = child.GetComponentInChildren<OnDragShape>();
                    child.name = meshInVoxelCategory.IndexOf(draggableShape.uniqueID).ToString("000");
                }

                grid.enabled = true;
                grid.Reposition();
                ReferenceManagerStart.Instance.shape3DInVoxelDraggablePanel.ResetPosition();
            }
        }

        public void ResetCurrentCategories()
        {
            // Any nonempty category now differs from what is recorded, so the next PopulateShapes
            // call rebuilds every grid.
            displayedEditorCategory = "";
            displayedEditorCategoryVoxel = "";
            _displayedShapeExplorerCategory = "";
        }

        public void SearchedShapeExplorer(string searchTerm)
        {
            // Recording the term as the shown category makes a later explorer PopulateShapes with
            // the same forcedCategory skip its rebuild.
            _displayedShapeExplorerCategory = searchTerm;
        }

        public void AddLocalMeshes(List<string> meshInDrawerIDs, List<string> meshInVoxelDrawerIDs)
        {
            // Appends each mesh whose category is the current regular category to the first list,
            // or else one whose category is the current voxel category to the second list. A mesh
            // lands in at most one list, and ids already present are not checked for.
            foreach (var item in MeshManager.Instance.Meshes)
            {
                DataModelMesh mesh = item.Value;
                if (mesh.category == UserSettings.Instance.currentCategory)
                {
                    meshInDrawerIDs.Add(mesh.uniqueID);
                }
                else if (mesh.category == UserSettings.Instance.currentCategoryVoxel)
                {
                    meshInVoxelDrawerIDs.Add(mesh.uniqueID);
                }
            }
        }

        /// <summary>
        /// The designType selects the branches: every type except Voxel runs the regular branch,
        /// and Voxel or NoModule runs the voxel branch, so NoModule runs both. Each branch rebuilds
        /// only when forceUpdate is set or its requested category differs from the one recorded as
        /// shown. With clear false, existing entries stay and only ids not yet in the grid are
        /// added.
        /// </summary>
        public IEnumerator PopulateShapes(bool shapeExplorer = false, EnuDesignType designType = EnuDesignType.NoModule, bool clear = true,
            bool forceUpdate = false, string forcedCategory = "")
        {
            // Yields one frame at a time until MakerAssets reports that local meshes have finished
            // loading.
            while (MakerAssets.Instance.isLoadingLocalMeshes)
            {
                yield return null;
            }

            List<string> ids = null;

            if (designType != EnuDesignType.Voxel)
            {
                // A non-empty forcedCategory overrides the user's current category.
                string category = (forcedCategory == "") ? UserSettings.Instance.currentCategory : forcedCategory;

                if (forceUpdate || (shapeExplorer && _displayedShapeExplorerCategory != category) || (!shapeExplorer && displayedEditorCategory != category))
                {
                    // An unknown category leaves ids null, so the loop below adds nothing and the
                    // grid ends up empty if it was cleared.
                    if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey(category))
                    {
                        ids = HandleSocialEvents.Instance.meshInCategoriesIds[category];
                    }

                    if (clear)
                    {
                        ClearShapes(shapeExplorer);
                    }

                    // The loop walks a snapshot of the mesh collection in that collection's order.
                    // Entry names, not creation order, carry the category order.
                    List<DataModelMesh> meshesCopy = new List<DataModelMesh>(MeshManager.Instance.Meshes.Values);
                    int shapeIndex = 0;

                    List<GameObject> batch = new List<GameObject>();
                    UIGrid grid = currentShapesGrid.GetComponent<UIGrid>();

                    if (ReferenceManagerStart.Instance.shape3DInShapePanelGrid)
                    {
                        shapeIndex = 0;
                        grid = shapeExplorer ? ShapeExplorer.Instance.searchGrid : ReferenceManagerStart.Instance.shape3DInShapePanelGrid.GetComponent<UIGrid>();

                        List<string> idsInGridAlready = new List<string>();
                        // When appending, the ids already in the target grid are collected so that
                        // no mesh gets a second entry.
                        if (!clear)
                        {
                            foreach (Transform child in shapeExplorer ? ShapeExplorer.Instance.searchGrid.transform : ReferenceManagerStart.Instance.shape3DInShapePanelGrid.transform)
                            {
                                OnDragShape onDrag = child.GetComponentInChildren<OnDragShape>();
                                if (onDrag != null)
                                {
                                    idsInGridAlready.Add(onDrag.uniqueID);
                                }
                            }
                        }

                        foreach (DataModelMesh currentShape in meshesCopy)
                        {
                            if (ids != null && ids.Contains(currentShape.uniqueID) && !idsInGridAlready.Contains(currentShape.uniqueID))
                            {
                                // The "_drawn" category shows only MakerBrick meshes; any other
                                // category accepts every mesh type allowed by the next check.
                                if (category != "_drawn" || currentShape.meshType == MeshType.MakerBrick)
                                {
                                    // Voxel meshes and hidden SVG group pieces are left out of the
                                    // regular grids.
                                    if (currentShape.meshType != MeshType.Voxel && !currentShape.IsHiddenSvgGroupPiece())
                                    {
                                        GameObject newshape = AddShapeToGrid(currentShape.uniqueID, shape3DInShapePanelPrefab, grid.gameObject, shapeExplorer, 1f, ids.IndexOf(currentShape.uniqueID));
                                        batch.Add(newshape);
                                        // Entries start inactive and appear one row at a time.
                                        // Example: with maxPerLine 4, entries 1 to 3 stay hidden,
                                        // and the fourth activates all four and empties the batch.
                                        newshape.SetActive(false);
                                        shapeIndex++;

                                        if (shapeIndex % grid.maxPerLine == 0)
                                        {
                                            for (int i = 0; i < batch.Count; i++)
                                            {
                                                batch[i].SetActive(true);
                                            }
                                            batch.Clear();
                                        }
                                    }
                                }
                            }
                        }

                        // Activates the last partial row. Example: 10 entries with maxPerLine 4
                        // leave 2 in the batch here.
                        if (shapeIndex == 0 || batch.Count > 0)
                        {
                            for (int i = 0; i < batch.Count; i++)
                            {
                                batch[i].SetActive(true);
                            }
                            batch.Clear();
                        }

                        if (shapeExplorer)
                        {
                            grid.Reposition();
                            if (ShapeExplorer.Instance.searchPanelScrollView.gameObject.activeInHierarchy)
                            {
                                ShapeExplorer.Instance.searchPanelScrollView.ResetPosition();
                            }
                        }
                        else
                        {
                            // An inactive grid cannot lay out now, so reposition and scroll reset
                            // are flagged to run when it becomes active.
                            if (!ReferenceManagerStart.Instance.shape3DInShapePanelGrid.activeInHierarchy)
                            {
                                grid.repositionNow = true;
                                ReferenceManagerStart.Instance.shape3DInShapePanelDraggablePanel.resetPositionNow = true;
                            }
                            else
                            {
                                grid.Reposition();

                                // When appending, the scroll position is kept so that the view
                                // does not jump back to the start.
                                if (clear)
                                {
                                    ReferenceManagerStart.Instance.shape3DInShapePanelDraggablePanel.ResetPosition();
                                }
                            }
                        }
                    }
                   
                    // The shown category is recorded only after the grid is filled, so the next
                    // call with the same category skips the rebuild.
                    if (shapeExplorer)
                    {
                        _displayedShapeExplorerCategory = category;
                        ShapeExplorer.Instance.searchLoadingIndicator.SetActive(false);
                    }
                    else
                    {
                        displayedEditorCategory = category;
                    }
                    if (ShapePanelManager.Instance && ShapePanelManager.Instance.shapesLoadingIndicator.activeSelf)
                    {
                        ShapePanelManager.Instance.shapesLoadingIndicator.SetActive(false);
                    }
                }
            }
            if (designType == EnuDesignType.Voxel || designType == EnuDesignType.NoModule)
            {
                string category = (forcedCategory != "") ? forcedCategory : UserSettings.Instance.currentCategoryVoxel;
                // In NoModule runs for the explorer, the regular branch has just set
                // _displayedShapeExplorerCategory, so this branch runs only when the voxel
                // category differs from it or when forced.
                if (forceUpdate || (shapeExplorer && _displayedShapeExplorerCategory != category) || (!shapeExplorer && displayedEditorCategoryVoxel != category))
                {
                    if (HandleSocialEvents.Instance.meshInVoxelCategoriesIds.ContainsKey(category))
                    {
                        ids = HandleSocialEvents.Instance.meshInVoxelCategoriesIds[category];
                    }
                    else
                    {
                        ids = null;
                    }

                    if (clear)
                    {
                        // The voxel flag clears the voxel grid, unless shapeExplorer is set, in
                        // which case ClearShapes clears the search grid.
                        ClearShapes(shapeExplorer, true);
                    }

                    List<DataModelMesh> meshesCopy = new List<DataModelMesh>(MeshManager.Instance.Meshes.Values);

                    UIGrid grid = shapeExplorer ? ShapeExplorer.Instance.searchGrid : ReferenceManagerStart.Instance.shape3DInVoxelGrid.GetComponent<UIGrid>();
                    List<string> idsInGridAlready = new List<string>();
                    if (!clear)
                    {
                        foreach (Transform child in grid.transform)
                        {
                            OnDragShape onDrag = child.GetComponentInChildren<OnDragShape>();
                            if (onDrag != null)
                            {
                                idsInGridAlready.Add(onDrag.uniqueID);
                            }
                        }
                    }
                    foreach (DataModelMesh currentShape in meshesCopy)
                    {
                        if (currentShape.meshType == MeshType.Voxel)
                        {
                            // Membership here comes from the mesh's own category, or for
                            // "_offline" from that category's id list, not from ids. Only voxel
                            // meshes are considered, and no row batching is done.
                            if (currentShape.category == category || (category == "_offline" && HandleSocialEvents.Instance.meshInVoxelCategoriesIds.ContainsKey("_offline") && HandleSocialEvents.Instance.meshInVoxelCategoriesIds["_offline"].Contains(currentShape.uniqueID)))
                            {
                                if (!idsInGridAlready.Contains(currentShape.uniqueID))
                                {
                                    // No index is passed, so AddShapeToGrid looks the id up in the
                                    // current voxel list for the voxel grid, or in the current
                                    // regular list for the explorer grid.
                                    AddShapeToGrid(currentShape.uniqueID, shape3DInShapePanelPrefab, grid.gameObject, shapeExplorer);
                                }
                            }
                        }
                    }

                    if (!grid.gameObject.activeInHierarchy)
                    {
                        grid.repositionNow = true;
                        ReferenceManagerStart.Instance.shape3DInVoxelDraggablePanel.resetPositionNow = true;
                    }
                    else
                    {
                        grid.Reposition();
                        if (clear)
                        {
                            ReferenceManagerStart.Instance.shape3DInVoxelDraggablePanel.ResetPosition();
                        }
                    }
            
                    // This branch records only the editor voxel category; the explorer's recorded
                    // category is left as it is.
                    if (!shapeExplorer)
                    {
                        displayedEditorCategoryVoxel = category;
                    }
                    if (VoxelPanelManager.Instance && VoxelPanelManager.Instance.shapesLoadingIndicator.activeSelf)
                    {
                        VoxelPanelManager.Instance.shapesLoadingIndicator.SetActive(false);
                    }
                }
            }
        }

        public void AddNewShape(string sIdKey, string category = "")
        {
            // With a category, the new id goes to a grid or a new-item badge count depending on
            // that category and the current design. Without one, the mesh's drawer flags and type
            // pick the grid. A mesh that matches none of the cases is ignored.
            DataModelMesh meshData = MeshManager.Instance.GetMeshData(sIdKey);

            if (category != "")
            {
                if (category == "_mine")
                {
                    // Goes to the front of the voxel drawer list, and the entry is then renamed by
                    // RefreshCurrentVoxelCategoryIndexes before the grid repositions.
                    HandleSocialEvents.Instance.meshInVoxelDrawerIDs.Insert(0, sIdKey);
                    var newShape = AddShapeToGrid(sIdKey, Instance.shape3DInShapePanelPrefab, ReferenceManagerStart.Instance.shape3DInVoxelGrid, false);
                    var onDraggableShape = newShape.GetComponentInChildren<OnDragShape>();
                    onDraggableShape.newIconObject.SetActive(true);

                    if (VoxelPanelManager.Instance.noResultsObject.activeSelf)
                    {
                        VoxelPanelManager.Instance.noResultsObject.SetActive(false);
                    }
                    RefreshCurrentVoxelCategoryIndexes();
                    return;
                }

                else if (UserSettings.Instance.currentCategory == category)
                {
                    // The index 0 yields the provisional name "000"; RefreshCurrentCategoryIndexes
                    // then renames every entry from the category list and repositions the grid.
                    var newShape = AddShapeToGrid(sIdKey, shape3DInShapePanelPrefab, currentShapesGrid, false, 1f, 0);
                    var onDraggableShape = newShape.GetComponentInChildren<OnDragShape>();
                    onDraggableShape.newIconObject.SetActive(true);
                    RefreshCurrentCategoryIndexes();
                    return;
                }
                else if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                {
                    if (VoxelPanelManager.Instance != null)
                    {
                        VoxelPanelManager.Instance.newShapesBadge.SetActive(true);
                    }
                    if (UserSettings.Instance.newBlocksInCategory.ContainsKey(category))
                    {
                        UserSettings.Instance.newBlocksInCategory[category]++;
                    }
                    else
                    {
                        UserSettings.Instance.newBlocksInCategory.Add(category, 1);
                    }
                    return;
                }
                else
                {
                    if (ShapePanelManager.Instance != null)
                    {
                        ShapePanelManager.Instance.newShapesBadge.SetActive(true);
                    }
                    if (UserSettings.Instance.newShapesInCategory.ContainsKey(category))
                    {
                        UserSettings.Instance.newShapesInCategory[category]++;
                    }
                    else
                    {
                        UserSettings.Instance.newShapesInCategory.Add(category, 1);
                    }
                    return;
                }
            }
            else if (meshData.isInDrawer || meshData.isInToyDesignerDrawer)
            {
                // A MakerBrick in the drawer uses the flat shape prefab in currentShapesGrid; a
                // StructureCreator mesh uses the 3D prefab in the 3D panel grid.
                if (meshData.isInDrawer && meshData.meshType == MeshType.MakerBrick)
                {
                    AddShapeToGrid(sIdKey, shapeInShapePanelPrefab, currentShapesGrid);

                    if (!currentShapesGrid.activeInHierarchy)
                    {
                        currentShapesGrid.GetComponent<UIGrid>().repositionNow = true;
                    }
                    else
                    {
                        currentShapesGrid.GetComponent<UIGrid>().Reposition();
                    }
                }
                else if (meshData.meshType == MeshType.StructureCreator)
                {
                    var grid = ReferenceManagerStart.Instance.shape3DInShapePanelGrid;
                    AddShapeToGrid(sIdKey, shape3DInShapePanelPrefab, grid);

                    if (!grid.activeInHierarchy)
                    {
                        grid.GetComponent<UIGrid>().repositionNow = true;
                    }
                    else
                    {
                        grid.GetComponent<UIGrid>().Reposition();
                    }
                }
            }
        }

        public OnDragShape GetShapeFromGrid(string meshId)
        {
            // Searches only the regular 3D panel grid and returns the first entry whose id
            // matches, or null if none does.
            UIGrid grid = ReferenceManagerStart.Instance.shape3DInShapePanelGrid.GetComponent<UIGrid>();

            foreach (Transform child in grid.GetChildList())
            {
                var draggableShape = child.GetComponentInChildren<OnDragShape>();

                if (draggableShape && draggableShape.uniqueID == meshId)
                {
                    return draggableShape;
                }
            }

            return null;
        }

        public void ClearShapes(bool shapeExplorer = false, bool voxel = false)
        {
            // A set shapeExplorer flag always clears the search grid, whatever the voxel flag
            // says.
            if (!shapeExplorer && !voxel)
            {
                var minIndex = 0;
                ClearShapeGrid(ReferenceManagerStart.Instance.shape3DInShapePanelGrid, ReferenceManagerStart.Instance.shape3DInShapePanelDraggablePanel, minIndex);
            }
            else if (!shapeExplorer && voxel)
            {
                ClearShapeGrid(ReferenceManagerStart.Instance.shape3DInVoxelGrid, ReferenceManagerStart.Instance.shape3DInVoxelDraggablePanel, 0);
            }
            else
            {
                ClearShapeGrid(ShapeExplorer.Instance.searchGrid.gameObject, ShapeExplorer.Instance.searchPanelScrollView, 0);
            }
        }

        public void ClearShapeGrid(GameObject grid, UIScrollView draggablePanel, int minItemIndex)
        {
            // Removes children from the last down to minItemIndex. Example: with 5 children and
            // minItemIndex 2, it removes indices 4, 3 and 2 and keeps the first two.
            if (grid != null)
            {
                for (int i = grid.transform.childCount - 1; i >= minItemIndex; i--)
                {
                    Transform child = grid.transform.GetChild(i);
                    UIRoot root = NGUITools.FindInParents<UIRoot>(child.gameObject);
                    // Destroy takes effect only at the end of the frame, so the child is first
                    // moved out under the UIRoot. That way the Reposition below no longer counts
                    // it, and walking backwards keeps the remaining indices valid.
                    child.parent = root.transform;
                    
                    Destroy(child.gameObject);
                }

                // If the grid is inactive, layout and scroll reset are deferred through flags
                // until it is active again.
                if (!grid.activeInHierarchy)
                {
                    grid.GetComponent<UIGrid>().repositionNow = true;
                    draggablePanel.resetPositionNow = true;
                }
                else
                {
                    grid.GetComponent<UIGrid>().Reposition();
                    draggablePanel.ResetPosition();
                }
            }
        }
    }
}
