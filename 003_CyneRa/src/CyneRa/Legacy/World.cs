/*
 * Runs the voxel design workspace of the block editor. It loads designs from recipe strings,
 * clears them, drops captured shapes into free space, builds a height-map design from an image,
 * and measures the design's extent. Each path works on the current frame of modifyTerrain's
 * voxelObject, and most record undo state through modifyTerrain before changing voxels. Start
 * builds two textures that ApplyTexturesFromData puts on every chunk: coloursTexture holds item
 * images and palette swatches, and propertiesTexture holds per-palette metallic and smoothness.
 * ApplyTexturesFromData must run again after any palette change. SetDimensionsFromData and
 * IsPointInBounds fill the cached _minBounds and _maxBounds, which the size and bounds getters
 * then read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DataModel;
using DG.Tweening;
using JetBrains.Annotations;
using SmartLocalization;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Scene singleton that every design operation goes through. It needs a ModifyTerrain component
    /// on the same GameObject, fetched in Awake, and it needs Start to have run before textures can
    /// be applied.
    /// </summary>
    public class World : Singleton<World>
    {
        public bool isActive;
        public bool blockerTutorialActive;

        /// <summary>
        /// Taken from the same GameObject in Awake. Nearly every method reaches the voxel volume,
        /// wireframe volume, undo stack and selection through it.
        /// </summary>
        public ModifyTerrain modifyTerrain;
        public GameObject chunk;

        public int chunkSize = 16;

        public int minX;
        public int maxX;
        public int minY;
        public int maxY;
        public int maxZ;

        public MeshRenderer grid;

        public UISlider blockSizeSlider;
        /// <summary>
        /// Filled lazily from ReferenceManagerStart the first time UpdateSliderIcons runs.
        /// </summary>
        private UISprite[] blockSizeIcons;

        public Color selectedIconColour;
        public Color unselectedIconColour;

        private UILabel blockSizeLabel;

        /// <summary>
        /// Alignment origin for legacy version 0 recipes. A cell is loaded only when its distance
        /// from this offset, taken as an absolute value, is a multiple of the block size.
        /// </summary>
        public int negativeOffsetX;
        public int negativeOffsetY;

        public Texture2D testImage;
        public bool receivingWebcamTeture = false;

        /// <summary>
        /// Cached design extent in voxel array coordinates, inclusive at both ends. The getters
        /// read whatever the last SetDimensionsFromData or IsPointInBounds call stored here.
        /// </summary>
        private Vector3 _minBounds = Vector3.zero;
        private Vector3 _maxBounds = Vector3.zero;

        [HideInInspector]
        public bool firstLoad = true;

        private UIToggle _invertImageCheckBox;

        private UILabel _invertImageLabel;

        /// <summary>
        /// Upper limit on the column height, in voxels, that CreateBlockerImage stacks for one
        /// pixel. Its heights start at 1 to 11 before this cap is applied.
        /// </summary>
        public int imageMaxHeight = 15;

        public bool dataAltered = false;

        public int originalSize = -1;

        public Texture2D coloursTexture;
        public Texture2D propertiesTexture;

        /// <summary>
        /// Unique IDs of captured meshes added since the last clear or load. Each ID is stored
        /// once, and the list is emptied by ClearAll, ClearAllData and LoadData.
        /// </summary>
        public List<string> meshesUsed;


        private void Awake()
        {
            modifyTerrain = GetComponent<ModifyTerrain>();
            meshesUsed = new List<string>();
        }


        /// <summary>
        /// Subscribes to language changes and calls the handler once so it also runs for the
        /// language already active. It then builds the shared textures that ApplyTexturesFromData
        /// later fills with palette data.
        /// </summary>
        private void Start()
        {
            blockSizeLabel = ReferenceManagerStart.Instance.blockSizeLabel;

            var thisLanguageManager = LanguageManager.Instance;
            thisLanguageManager.OnChangeLanguage += OnChangeLanguage;
            OnChangeLanguage(thisLanguageManager);

            // Laid out as 128×128 point-filtered texels. The lower 64×64 holds 16×16 palette
            // swatches of 4×4 pixels each, and the rows from y 64 to 127 hold the 32×32 item
            // images copied below. Point filtering keeps neighbouring swatches from blending
            // together.
            coloursTexture = new Texture2D(128, 128, TextureFormat.RGBA32, false);
            coloursTexture.filterMode = FilterMode.Point;
            coloursTexture.name = "Blocker coloursTexture";

            // Holds 16×16 cells of 2×2 pixels, one cell per palette index from 0 to 255, written
            // by ApplyTexturesFromData.
            propertiesTexture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            propertiesTexture.filterMode = FilterMode.Point;
            propertiesTexture.name = "Blocker propertiesTexture";

            // Each item image is copied as a 32×32 block, so every resource must supply exactly
            // 32×32 pixels. The top row at y 96 takes four images, and the row at y 64 takes two
            // in its left half.
            Color32[] pixelsToCopy = ((Texture2D) Resources.Load("Items/lava")).GetPixels32();
            coloursTexture.SetPixels32(0, 96, 32, 32, pixelsToCopy);
            pixelsToCopy = ((Texture2D) Resources.Load("Items/ice")).GetPixels32();
            coloursTexture.SetPixels32(32, 96, 32, 32, pixelsToCopy);
            pixelsToCopy = ((Texture2D) Resources.Load("Items/grass")).GetPixels32();
            coloursTexture.SetPixels32(64, 96, 32, 32, pixelsToCopy);
            pixelsToCopy = ((Texture2D) Resources.Load("Items/red_brick")).GetPixels32();
            coloursTexture.SetPixels32(96, 96, 32, 32, pixelsToCopy);
            pixelsToCopy = ((Texture2D) Resources.Load("Items/grey_stone")).GetPixels32();
            coloursTexture.SetPixels32(0, 64, 32, 32, pixelsToCopy);
            pixelsToCopy = ((Texture2D) Resources.Load("Items/wood")).GetPixels32();
            coloursTexture.SetPixels32(32, 64, 32, 32, pixelsToCopy);

            // Upload the pasted item images to the GPU. Palette swatches are written and uploaded
            // later by ApplyTexturesFromData.
            coloursTexture.Apply();
        }

        private void OnDestroy()
        {
            // Unsubscribing is skipped when no language manager exists during teardown.
            if (LanguageManager.HasInstance)
            {
                LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
            }
        }


        private void OnChangeLanguage(LanguageManager thisLanguageManager)
        {
        }


        /// <summary>
        /// Does nothing for false. For true, the texture file picker coroutine is started on
        /// MakerAssets, so its lifetime follows that object rather than this one.
        /// </summary>
        public void ShowImageFileBrowser(bool opt)
        {
            if (opt)
            {
                MakerAssets.Instance.StartCoroutine(MakerAssets.Instance.ShowFileInput(FileInputType.Texture, 0));
            }
        }

        /// <summary>
        /// Wipes the whole design as one undoable step. A snapshot of every voxel, together with a
        /// copy of the design's item list, is pushed before the frame is regenerated, so undo can
        /// bring back both the voxels and the items.
        /// </summary>
        public void ClearAll()
        {
            PicaVoxel.Frame frame = modifyTerrain.voxelObject.GetCurrentFrame();
            PicaVoxel.PicaVoxelBox wholeFrame = new PicaVoxel.PicaVoxelBox(new PicaVoxel.PicaVoxelPoint(Vector3.zero), new PicaVoxel.PicaVoxelPoint(frame.XSize - 1, frame.YSize - 1, frame.ZSize - 1));
            
            // Stays null when the design or its game data has no items. The snapshot is then
            // recorded without items.
            List<Item> items = null;
            DesignInfo info = ShapeManager.Instance.GetDesign();
            if (info != null && info.gameData != null && info.gameData.items != null)
            {
                // Copied into a new list so that later edits to the design's item list do not
                // change what the snapshot holds.
                items = new List<Item>(info.gameData.items);
            }
            
            modifyTerrain.AddChangeState(true, frame.Voxels, wholeFrame, new PicaVoxel.PicaVoxelPoint(frame.XSize, frame.YSize, frame.ZSize), null, null, null, items);
            // A fresh change invalidates anything that could still be redone.
            modifyTerrain.ClearRedo();

            // The explosion particles and camera shake run only in the interactive editor, never
            // in image maker mode.
            if (!SocialManager.Instance.isImageMaker)
            {
                ShapeManager.Instance.explodeParticle.Play();
                iTween.ShakePosition(ReferenceManagerSplash.Instance.editorShapesCamera.gameObject, iTween.Hash("amount", Vector3.one * 2, "time", 1.5f));
            }

            modifyTerrain.voxelObject.GetCurrentFrame().GenerateNewFrame(true);

            if (GameMaker.Instance.ActiveGame != null)
            {
                GameMaker.Instance.ActiveGame.DesignCleared();
            }

            modifyTerrain.voxelObject.UpdateAllChunks();
            // The selection set is emptied in place, and the same emptied set is passed back so
            // the selection display updates to show nothing.
            modifyTerrain._selectedPoints.Clear();
            modifyTerrain.SetSelection(modifyTerrain._selectedPoints, true, false);

            DimensionsManager.Instance.SetAllActive(false);

            if (VoxelPanelManager.Instance != null)
            {
                VoxelPanelManager.Instance.clearButtonShield.SetActive(true);
                VoxelPanelManager.Instance.finishButtonShield.SetActive(true);
            }

            // Captured mesh IDs no longer apply once the design is empty.
            meshesUsed.Clear();
            modifyTerrain.RefreshUndoRedoClearButtons();
        }

        /// <summary>
        /// Empties both the solid volume and the wireframe volume without adding an undo state or
        /// rebuilding chunk meshes. Callers that need undo or a redraw do those steps themselves,
        /// as CreateBlockerImage does.
        /// </summary>
        public void ClearAllData()
        {
            modifyTerrain.voxelObject.GetCurrentFrame().ClearData();
            modifyTerrain.wireframeVoxelObject.GetCurrentFrame().ClearData();

            if (VoxelPanelManager.Instance != null)
            {
                VoxelPanelManager.Instance.clearButtonShield.SetActive(true);
                VoxelPanelManager.Instance.finishButtonShield.SetActive(true);
            }

            meshesUsed.Clear();
        }

        /// <summary>
        /// A missing ModifyTerrain or a missing volume counts as empty, so this never throws for
        /// either.
        /// </summary>
        public bool IsDesignEmpty()
        {
            return modifyTerrain == null || modifyTerrain.voxelObject == null || modifyTerrain.voxelObject.IsEmpty();
        }

        /// <summary>
        /// Seeds the min bounds at 99 and the max bounds at 0 before the frame's SetBoundsValues
        /// updates them. The result is the extent scaled by voxel size, and GetDimensions also
        /// positions the on-screen measuring markers.
        /// </summary>
        public Vector3 SetDimensionsFromData()
        {
            _maxBounds = Vector3.zero;
            _minBounds = new Vector3(99f, 99f, 99f);

            modifyTerrain.voxelObject.GetCurrentFrame().SetBoundsValues(ref _minBounds, ref _maxBounds);
            return GetDimensions();
        }

        /// <summary>
        /// Refreshes the cached bounds without reseeding them and then tests the point inclusively
        /// on all three axes. A point on the min or max face counts as inside.
        /// </summary>
        public bool IsPointInBounds(PicaVoxel.PicaVoxelPoint point)
        {
            modifyTerrain.voxelObject.GetCurrentFrame().SetBoundsValues(ref _minBounds, ref _maxBounds);

            return point.X >= _minBounds.x && point.X <= _maxBounds.x && point.Y >= _minBounds.y && point.Y <= _maxBounds.y && point.Z >= _minBounds.z && point.Z <= _maxBounds.z;
        }

        /// <summary>
        /// Returns 0 for a missing or empty volume. Otherwise min and max are converted to array
        /// positions with GetVoxelArrayPosition and the active voxels inside that box are counted.
        /// </summary>
        public int GetNumBlocksInBounds(Vector3 min, Vector3 max)
        {
            if (modifyTerrain.voxelObject == null || modifyTerrain.voxelObject.IsEmpty())
            {
                return 0;
            }

            PicaVoxel.PicaVoxelBox box = new PicaVoxel.PicaVoxelBox(modifyTerrain.voxelObject.GetVoxelArrayPosition(min), modifyTerrain.voxelObject.GetVoxelArrayPosition(max));
            return modifyTerrain.voxelObject.GetCurrentFrame().GetNumActiveVoxels(box);
        }

        /// <summary>
        /// Size in voxels, inclusive. Bounds of min 3 and max 10 give 8 on that axis. The cached
        /// bounds are read without being refreshed.
        /// </summary>
        public Vector3 GetBoundsSize()
        {
            int xDim = (int) _maxBounds.x - (int) _minBounds.x + 1;
            int yDim = (int) _maxBounds.y - (int) _minBounds.y + 1;
            int zDim = (int) _maxBounds.z - (int) _minBounds.z + 1;

            return new Vector3(xDim, yDim, zDim);
        }

        /// <summary>
        /// Centred on the midpoint of the cached bounds, offset by the frame's local position. The
        /// size is max minus min, without the +1 that GetBoundsSize adds, so min 3 and max 10 give
        /// a size of 7 centred at 6.5.
        /// </summary>
        public Bounds GetDesignBounds()
        {
            Vector3 sizeInNum = modifyTerrain.voxelObject.GetCurrentFrame().transform.localPosition + new Vector3(0.5f * (_minBounds.x + _maxBounds.x), 0.5f * (_minBounds.y + _maxBounds.y), 0.5f * (_minBounds.z + _maxBounds.z));
            return new Bounds(sizeInNum, new Vector3(_maxBounds.x - _minBounds.x, _maxBounds.y - _minBounds.y, _maxBounds.z - _minBounds.z));
        }

        /// <summary>
        /// Turns the cached bounds into a size in world units. When the dimensions overlay is
        /// enabled, it also shows or hides the measuring arrows and writes the three size labels.
        /// The return value is the same whether or not the overlay is shown.
        /// </summary>
        public Vector3 GetDimensions()
        {
            int xDim = (int) _maxBounds.x - (int) _minBounds.x + 1;
            int yDim = (int) _maxBounds.y - (int) _minBounds.y + 1;
            int zDim = (int) _maxBounds.z - (int) _minBounds.z + 1;

            // Inclusive voxel count per axis times VoxelSize. With x from 0 to 19 and a VoxelSize
            // of 2, the x dimension is 40.
            Vector3 dimensions = new Vector3(xDim * modifyTerrain.voxelObject.VoxelSize, yDim * modifyTerrain.voxelObject.VoxelSize, zDim * modifyTerrain.voxelObject.VoxelSize);

            if (DimensionsManager.Instance.IsDimensionsEnabled)
            {
                // Stays true if no chunk is found or if any step in the try block throws. Either
                // way the overlay is hidden below.
                bool isEmpty = true;

                try
                {
                    PicaVoxel.Chunk[,,] chunks = null;
                    if (modifyTerrain != null && modifyTerrain.voxelObject != null && modifyTerrain.voxelObject.GetCurrentFrame() != null)
                    {
                        chunks = modifyTerrain.voxelObject.GetCurrentFrame().GetChunks;
                    }
                    if (chunks != null)
                    {
                        foreach (PicaVoxel.Chunk chunk in chunks)
                        {
                            if (chunk != null && !chunk.IsEmpty)
                            {
                                isEmpty = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        Debug.LogWarning("World.GetDimensions has null chunks - " + modifyTerrain);
                        Debug.LogWarning(modifyTerrain.voxelObject);
                        Debug.LogWarning(modifyTerrain.voxelObject.GetCurrentFrame());
                        Debug.LogWarning(modifyTerrain.voxelObject.GetCurrentFrame().GetChunks);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                // The overlay is hidden for an empty design, and also while an active tutorial is
                // not yet unlocked. The && binds tighter than ||, so the tutorial condition is
                // tested as one unit.
                if (isEmpty || PopupTutorials.Instance.ActiveTutorial != null && !PopupTutorials.Instance.ActiveTutorial.unlocked)
                {
                    DimensionsManager.Instance.SetAllActive(false);
                    return dimensions;
                }

                // Only the move and scale-arrow in-scene controls are activated alongside the
                // dimensions.
                DimensionsManager.Instance.SetAllActive(true, InSceneUIType.Move, InSceneUIType.ScaleArrow);

                // Marker positions are fractions of the frame size, shifted into the range -0.5 to
                // 0.5. The max edge uses max + 1 so the marker sits on the far face of the last
                // voxel. With XSize 40, min 0 and max 39, the markers land at -0.5 and 0.5.
                float minXPos = (_minBounds.x / modifyTerrain.voxelObject.GetCurrentFrame().XSize) - 0.5f;
                float maxXPos = (_maxBounds.x + 1.0f) / modifyTerrain.voxelObject.GetCurrentFrame().XSize - 0.5f;
                ReferenceManagerEditor.Instance.blockerDimensionsX[0].transform.localPosition = new Vector3(ReferenceManagerEditor.Instance.blockerDimensionsX[0].transform.localPosition.x, ReferenceManagerEditor.Instance.blockerDimensionsX[0].transform.localPosition.y, minXPos);
                ReferenceManagerEditor.Instance.blockerDimensionsX[1].transform.localPosition = new Vector3(ReferenceManagerEditor.Instance.blockerDimensionsX[0].transform.localPosition.x, ReferenceManagerEditor.Instance.blockerDimensionsX[0].transform.localPosition.y, maxXPos);
                // Each label is placed on its axis at the midpoint between its two markers.
                float adjustedPosition = (minXPos + maxXPos) / 2.0f;
                ReferenceManagerEditor.Instance.blockerDimensionsLabels[0].transform.localPosition = new Vector3(ReferenceManagerEditor.Instance.blockerDimensionsLabels[0].transform.localPosition.x, ReferenceManagerEditor.Instance.blockerDimensionsLabels[0].transform.localPosition.y, adjustedPosition);

                // On the Y axis the direction is inverted: 0.5 minus the fraction. Min 0 maps to
                // 0.5, and max YSize - 1 maps to -0.5.
                float minYPos = 0.5f - (_minBounds.y / modifyTerrain.voxelObject.GetCurrentFrame().YSize);
                float maxYPos = 0.5f - ((_maxBounds.y + 1.0f) / modifyTerrain.voxelObject.GetCurrentFrame().YSize);
                ReferenceManagerEditor.Instance.blockerDimensionsY[0].transform.localPosition = new Vector3(ReferenceManagerEditor.Instance.blockerDimensionsY[0].transform.localPosition.x, ReferenceManagerEditor.Instance.blockerDimensionsY[0].transform.localPosition.y, minYPos);
                ReferenceManagerEditor.Instance.blockerDimensionsY[1].transform.localPosition = new Vector3(ReferenceManagerEditor.Instance.blockerDimensionsY[0].transform.localPosition.x, ReferenceManagerEditor.Instance.blockerDimensionsY[0].transform.localPosition.y, maxYPos);
                adjustedPosition = (minYPos + maxYPos) / 2.0f;
                ReferenceManagerEditor.Instance.blockerDimensionsLabels[1].transform.localPosition = new Vector3(ReferenceManagerEditor.Instance.blockerDimensionsLabels[1].transform.localPosition.x, ReferenceManagerEditor.Instance.blockerDimensionsLabels[1].transform.localPosition.y, adjustedPosition);

                float minZPos = (_minBounds.z / modifyTerrain.voxelObject.GetCurrentFrame().ZSize) - 0.5f;
                float maxZPos = (_maxBounds.z + 1.0f) / modifyTerrain.voxelObject.GetCurrentFrame().ZSize - 0.5f;
                ReferenceManagerEditor.Instance.blockerDimensionsZ[0].transform.localPosition = new Vector3(ReferenceManagerEditor.Instance.blockerDimensionsZ[0].transform.localPosition.x, ReferenceManagerEditor.Instance.blockerDimensionsZ[0].transform.localPosition.y, minZPos);
                ReferenceManagerEditor.Instance.blockerDimensionsZ[1].transform.localPosition = new Vector3(ReferenceManagerEditor.Instance.blockerDimensionsZ[0].transform.localPosition.x, ReferenceManagerEditor.Instance.blockerDimensionsZ[0].transform.localPosition.y, maxZPos);
                adjustedPosition = (minZPos + maxZPos) / 2.0f;
                ReferenceManagerEditor.Instance.blockerDimensionsLabels[2].transform.localPosition = new Vector3(ReferenceManagerEditor.Instance.blockerDimensionsLabels[2].transform.localPosition.x, ReferenceManagerEditor.Instance.blockerDimensionsLabels[2].transform.localPosition.y, adjustedPosition);

                // In imperial mode the values are scaled by 0.03937008 and given an inch-mark
                // suffix. Otherwise they stay unscaled with a millimetre suffix. Each unit uses
                // its own number format from DimensionsManager.
                Vector3 actualDimensions = dimensions * (DimensionsManager.Instance.UsingImperialSystem ? 0.03937008f : 1.0f);
                ReferenceManagerEditor.Instance.blockerDimensionsLabels[0].text = actualDimensions.x.ToString(DimensionsManager.Instance.UsingImperialSystem ? DimensionsManager.Instance.ISDecimalType : DimensionsManager.Instance.MetricDecimalType) + (DimensionsManager.Instance.UsingImperialSystem ? " \"" : " [sup]mm");
                ReferenceManagerEditor.Instance.blockerDimensionsLabels[1].text = actualDimensions.y.ToString(DimensionsManager.Instance.UsingImperialSystem ? DimensionsManager.Instance.ISDecimalType : DimensionsManager.Instance.MetricDecimalType) + (DimensionsManager.Instance.UsingImperialSystem ? " \"" : " [sup]mm");
                ReferenceManagerEditor.Instance.blockerDimensionsLabels[2].text = actualDimensions.z.ToString(DimensionsManager.Instance.UsingImperialSystem ? DimensionsManager.Instance.ISDecimalType : DimensionsManager.Instance.MetricDecimalType) + (DimensionsManager.Instance.UsingImperialSystem ? " \"" : " [sup]mm");
            }

            return dimensions;
        }

        /// <summary>
        /// Coroutine that stamps a saved mesh into the design. The mesh's voxel data is
        /// deserialized into a temporary frame, remapped to the current palette, and handed to
        /// AddShape.
        /// </summary>
        public IEnumerator AddCapture(DataModelMesh dataModelMesh)
        {
            // The selectable camera is clicked only when it is not already selected, so repeated
            // captures do not toggle it.
            if (!ReferenceManagerStart.Instance.selectableCamera.isSelected)
            {
                ReferenceManagerStart.Instance.selectableCamera.OnClick();
            }

            PicaVoxel.Frame frame = UnityEngine.Object.Instantiate(modifyTerrain.voxelObject.FramePrefab, Vector3.zero, Quaternion.identity).GetComponent<PicaVoxel.Frame>();
            frame.Deserialize(dataModelMesh.voxelData);
            frame.AdjustToCurrentPalette();
            // The current colour is selected again after the palette adjustment. The true argument
            // is passed as the call requires.
            modifyTerrain.SelectColour(ReferenceManagerStart.Instance.currentColor, true);
            
            if (!meshesUsed.Contains(dataModelMesh.uniqueID))
            {
                meshesUsed.Add(dataModelMesh.uniqueID);
            }

            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AddShape");

            //This needs to wait till it is complete before saving
            yield return StartCoroutine(AddShape(frame));
            // The temporary frame is destroyed only after AddShape finishes, because AddShape
            // reads its voxels and array positions.
            UnityEngine.Object.Destroy(frame.gameObject);
        }

        /// <summary>
        /// Coroutine that places a frame at a central empty region of the volume as one undoable
        /// step, then selects the placed voxels. ApplyTexturesFromData runs whether or not space
        /// was found.
        /// </summary>
        public IEnumerator AddShape(PicaVoxel.Frame frame)
        {
            PicaVoxel.PicaVoxelPoint volumeSize = new PicaVoxel.PicaVoxelPoint(modifyTerrain.voxelObject.XSize, modifyTerrain.voxelObject.YSize, modifyTerrain.voxelObject.ZSize);
            PicaVoxel.PicaVoxelPoint frameSize = new PicaVoxel.PicaVoxelPoint(frame.XSize, frame.YSize, frame.ZSize);
            PicaVoxel.PicaVoxelPoint maxCoord = new PicaVoxel.PicaVoxelPoint(frame.XSize - 1, frame.YSize - 1, frame.ZSize - 1);

            PicaVoxel.PicaVoxelBox frameBox = new PicaVoxel.PicaVoxelBox(new PicaVoxel.PicaVoxelPoint(0, 0, 0), maxCoord);

            ShapeManager.Instance.ShowLoadingIndicator(false);
            // Waits one frame so the loading indicator can draw before the empty-space search
            // runs.
            yield return null;
            // Searches for a box of frameSize that is empty in the current voxels. A null result
            // means no such box exists.
            PicaVoxel.PicaVoxelBox freeSpace = PicaVoxel.Helper.GetCentralEmptyBox(ref modifyTerrain.voxelObject.GetCurrentFrame().Voxels, volumeSize, frameSize);
            ShapeManager.Instance.HideLoadingIndicator();

            if (freeSpace == null)
            {
                ShapeManager.Instance.ShowMessageAtTop(LanguageManager.Instance.GetTextValue("EditorScreenNoSpaceFound"));
            }
            else {
                // Records only the target box as the undo state, before any voxels are copied into
                // it.
                modifyTerrain.AddChangeState(true, modifyTerrain.voxelObject.GetCurrentFrame().Voxels, freeSpace, volumeSize, null, null, null, null);

                //Copy into real frame
                PicaVoxel.Helper.CopyVoxelsInBox(ref frame.Voxels, ref modifyTerrain.voxelObject.GetCurrentFrame().Voxels, frameBox, freeSpace, frameSize, volumeSize);
                // The chunks are rebuilt right after the copy so the solid volume shows the new
                // voxels.
                modifyTerrain.voxelObject.UpdateAllChunks();

                //Copy into wireframe frame
                PicaVoxel.Helper.CopyVoxelsInBox(ref modifyTerrain.voxelObject.GetCurrentFrame().Voxels, ref modifyTerrain.wireframeVoxelObject.GetCurrentFrame().Voxels, freeSpace, freeSpace, volumeSize, volumeSize);
                
                // Brush state starts from the placed box with no rotation, so later brush moves
                // begin from this placement.
                VoxelPersistance.BrushSourceBounds = freeSpace;
                VoxelPersistance.BrushRotation = Vector3.zero;
                VoxelPersistance.BrushRotationQuantised = Vector3.zero;
                PicaVoxel.PicaVoxelPoint brushOffset = freeSpace.BottomLeftFront;
                // Array positions of the source frame, offset by the placed box's
                // bottom-left-front corner, become the new selection.
                HashSet<PicaVoxel.PicaVoxelPoint> selectedPoints = frame.GetAllArrayPositions(brushOffset);

                modifyTerrain.SetSelection(selectedPoints, true, false);
                modifyTerrain.ClearRedo();
                modifyTerrain.OnDataChanged();
            }

            ApplyTexturesFromData();
        }


        /// <summary>
        /// Rebuilds the design from a recipe string and returns false only for a null recipe or a
        /// failure in every parsing fallback. An empty string creates a blank volume sized from
        /// player preferences. A string starting with "MEv1" is the version 1 format, and anything
        /// else is read as legacy version 0.
        /// </summary>
        public bool LoadData(string recipe)
        {
            if (recipe == null)
            {
                return false;
            }

            //Cler the undo stack
            modifyTerrain.ResetUndoStates();

            // The undo stack is reset before this check, so even an empty recipe starts a fresh
            // history.
            if (recipe != "")
            {
                // The four-character "MEv1" tag is removed further down before base64 decoding.
                // Version 0 recipes are decoded whole.
                int formatVersion = recipe.StartsWith("MEv1") ? 1 : 0;
                if (formatVersion == 0)
                {
                    //Version 0 palette
                    PicaVoxel.Volume.PaletteColors[1 ] = new Color32(139, 4, 252, 255);
                    PicaVoxel.Volume.PaletteColors[2 ] = new Color32(83, 83, 83, 255);
                    PicaVoxel.Volume.PaletteColors[3 ] = new Color32(121, 211, 45, 255);
                    PicaVoxel.Volume.PaletteColors[4 ] = new Color32(88, 17, 5, 255);
                    PicaVoxel.Volume.PaletteColors[5 ] = new Color32(45, 20, 192, 255);
                    PicaVoxel.Volume.PaletteColors[6 ] = new Color32(9, 70, 3, 255);
                    PicaVoxel.Volume.PaletteColors[7 ] = new Color32(136, 57, 30, 255);
                    PicaVoxel.Volume.PaletteColors[8 ] = new Color32(4, 122, 164, 255);
                    PicaVoxel.Volume.PaletteColors[9 ] = new Color32(224, 210, 47, 255);
                    PicaVoxel.Volume.PaletteColors[10] = new Color32(0, 0, 0, 255);
                    PicaVoxel.Volume.PaletteColors[11] = new Color32(146, 163, 51, 255);
                    PicaVoxel.Volume.PaletteColors[12] = new Color32(175, 175, 175, 255);
                    PicaVoxel.Volume.PaletteColors[13] = new Color32(79, 88, 194, 255);
                    PicaVoxel.Volume.PaletteColors[14] = new Color32(19, 65, 74, 255);
                    PicaVoxel.Volume.PaletteColors[15] = new Color32(53, 12, 58, 255);
                    PicaVoxel.Volume.PaletteColors[16] = new Color32(255, 255, 255, 255);
                    // Palette entries 1 to 16 all get the same metallic value of 77 and smoothness
                    // value of 105 for legacy designs.
                    for (byte i = 1; i <= 16; i++)
                    {
                        PicaVoxel.Volume.PaletteMetallic[i] = 77;
                        PicaVoxel.Volume.PaletteSmoothness[i] = 105;
                    }
                }
                else
                {
                    recipe = recipe.Substring(4);
                }

                try
                {
                    byte[] bytes = Convert.FromBase64String(recipe);

                    if (formatVersion == 1)
                    {
                        // LoadMainVolume returns the offset where the main volume data ends.
                        // Anything after that offset in the decompressed bytes is serialized undo
                        // data.
                        long headerPos = modifyTerrain.voxelObject.LoadMainVolume(bytes);
                        byte[] decompressed = GzipUtil.Decompress(bytes, 3);

                        // The undo data is restored only when bytes remain past the main volume,
                        // and the undo buttons are then refreshed to match.
                        if (headerPos < decompressed.Length)
                        {
                            //Load the unchanged data boxes 
                            byte[] changeData = new byte[decompressed.Length - headerPos];
                            Array.Copy(decompressed, headerPos, changeData, 0, decompressed.Length - headerPos);
                            modifyTerrain.DeserialiseUndoBoxed(changeData);
                            modifyTerrain.RefreshUndoRedoClearButtons();
                        }
                    }
                    else if (formatVersion == 0)
                    {
                        // The block size is read from the top three bits of byte 3, using mask 224
                        // and a shift of 5, which gives an index from 0 to 7. GetActualBlockSize
                        // maps 0 to 4, 1 to 1, 2 to 2, 3 to 6, and everything else to 8.
                        int sizeIndex = (bytes[3] & 224) >> 5;
                        int blockSize = GetActualBlockSize(sizeIndex);
                        // Side length, in voxels, of the cube filled for each kept cell. Block
                        // sizes of 1 and 2 fill 1, and 4, 6 and 8 fill 2, 3 and 4.
                        int blockActiveSize = blockSize <= 2 ? 1 : blockSize / 2;

                        // A block size of 1 gets an 80³ volume, and every other size gets 40³
                        // because coordinates are halved below.
                        int size = blockSize == 1 ? 80 : 40;

                        modifyTerrain.voxelObject.CreateNew(size, size, size);

                        // Exactly 576000 bytes means the dense layout of 120 × 40 × 120 cells at
                        // one byte each. Any other length is read as a list of 4-byte records: x,
                        // y, z and colour.
                        if (bytes.Length != 576000)
                        {
                            // Pre version 9, compatible code

                            for (int i = 0; i < bytes.Length; i += 4)
                            {
                                int x = bytes[i];
                                int y = bytes[i + 1];
                                // The record's z is flipped as 79 minus the value, but the
                                // alignment test below uses the raw z byte.
                                int z = 79 - bytes[i + 2];

                                int xWithoutOffset = Mathf.Abs(x - negativeOffsetX);
                                int yWithoutOffset = Mathf.Abs(y - negativeOffsetY);

                                // Only cells on the block grid are kept. Take block size 4, a raw
                                // x 20 and y 16 that pass the offset test, and a z byte of 8, so z
                                // is 71. The coordinates halve to 10, 8 and 35.
                                if (xWithoutOffset % blockSize == 0 && yWithoutOffset % blockSize == 0 && bytes[i + 2] % blockSize == 0)
                                {
                                    x = blockSize == 1 ? x : x / 2;
                                    y = blockSize == 1 ? y : y / 2;
                                    z = blockSize == 1 ? z : z / 2;

                                    // The colour sits in the low five bits, mask 31. Zero means
                                    // empty and is skipped, and stored voxel data is the index +
                                    // 1.
                                    int colourIndex = bytes[i + 3] & 31;

                                    if (colourIndex != 0)
                                    {

                                        // Fills a blockActiveSize cube. X and y grow upward from
                                        // the cell while z grows downward. In the earlier example,
                                        // x 10 to 11, y 8 to 9 and z 35 and 34 are set.
                                        for (int l = 0; l < blockActiveSize; l++)
                                        {
                                            for (int m = 0; m < blockActiveSize; m++)
                                            {
                                                for (int n = 0; n > -blockActiveSize; n--)
                                                {
                                                    PicaVoxel.PicaVoxelPoint arrayPos = new PicaVoxel.PicaVoxelPoint(x + l, y + m, z + n);
                                                    modifyTerrain.voxelObject.SetVoxelAtArrayPosition(arrayPos, new PicaVoxel.Voxel {data = (byte) (colourIndex + 1)}, true);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Version 9 onwards, this should be all files

                            int index = 0;
                            // The dense layout is ordered x, then y, then z, with z changing
                            // fastest, and index advances for every cell whether or not it is
                            // kept.
                            for (int x = 0; x < 120; x++)
                            {
                                for (int y = 0; y < 40; y++)
                                {
                                    for (int z = 0; z < 120; z++)
                                    {
                                        // The file's y becomes the volume's Z, flipped as 79 - y,
                                        // and the file's z becomes the volume's Y.
                                        int yFlipped = 79 - y;
                                        int xWithoutOffset = Mathf.Abs(x - negativeOffsetX);
                                        int yWithoutOffset = Mathf.Abs(z - negativeOffsetY);

                                        // The vertical test uses yFlipped + 1. With block size 2,
                                        // y 0 gives yFlipped 79, the test passes, and the cell
                                        // lands at volume Z 39.
                                        if (xWithoutOffset % blockSize == 0 && yWithoutOffset % blockSize == 0 && (yFlipped + 1) % blockSize == 0)
                                        {
                                            int xPos = blockSize == 1 ? x : x / 2;
                                            int zPos = blockSize == 1 ? z : z / 2;
                                            
                                            int colourIndex = bytes[index] & 31;

                                            if (colourIndex != 0)
                                            {
                                                for (int l = 0; l < blockActiveSize; l++)
                                                {
                                                    for (int m = 0; m < blockActiveSize; m++)
                                                    {
                                                        for (int n = 0; n > -blockActiveSize; n--)
                                                        {
                                                            PicaVoxel.PicaVoxelPoint arrayPos = new PicaVoxel.PicaVoxelPoint(xPos + l, zPos + m, (blockSize == 1 ? yFlipped : yFlipped / 2) + n);
                                                            modifyTerrain.voxelObject.SetVoxelAtArrayPosition(arrayPos, new PicaVoxel.Voxel {data = (byte) (colourIndex + 1)}, true);
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        index ++;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);

                    //Try loading as loose string
                    try
                    {
                        // A second base64 decode of the same string is tried. The dot-separated
                        // parse below runs only if this decode also throws.
                        Debug.LogWarning("BLOCKER: Exception load");
                        Convert.FromBase64String(recipe);
                    }

                    catch (Exception e2)
                    {
                        Debug.LogException(e2);
                        
                        //Try slow string split load
                        try
                        {
                            // The slow path reads one decimal value per cell from a dot-separated
                            // list in the same x, y, z order as the dense layout. The first value
                            // also supplies the block size bits and creates the volume.
                            string[] vals = recipe.Split('.');
                            int sizeIndex = -1;
                            int blockSize = -1;
                            int blockActiveSize = -1;
                            int index = 0;
                            int colour = 0;

                            for (int x = 0; x < 120; x++)
                            {
                                for (int y = 0; y < 40; y++)
                                {
                                    for (int z = 0; z < 120; z++)
                                    {
                                        // A value that is not a number leaves colour at 0, so that
                                        // cell stays empty. A list shorter than 576000 values
                                        // throws, which ends the load with false.
                                        int.TryParse(vals[index], out colour);

                                        if (sizeIndex == -1)
                                        {
                                            sizeIndex = (colour & 224) >> 5;
                                            blockSize = GetActualBlockSize(sizeIndex);
                                            blockActiveSize = blockSize <= 2 ? 1 : blockSize / 2;

                                            int size = blockSize == 1 ? 80 : 40;
                                            modifyTerrain.voxelObject.CreateNew(size, size, size);
                                        }

                                        int yFlipped = 79 - y;
                                        int xWithoutOffset = Mathf.Abs(x - negativeOffsetX);
                                        int yWithoutOffset = Mathf.Abs(z - negativeOffsetY);

                                        if (xWithoutOffset % blockSize == 0 && yWithoutOffset % blockSize == 0 && (yFlipped + 1) % blockSize == 0)
                                        {
                                            int xPos = blockSize == 1 ? x : x / 2;
                                            int zPos = blockSize == 1 ? z : z / 2;
                                            
                                            colour &= 31;

                                            if (colour != 0)
                                            {
                                                for (int l = 0; l < blockActiveSize; l++)
                                                {
                                                    for (int m = 0; m < blockActiveSize; m++)
                                                    {
                                                        for (int n = 0; n > -blockActiveSize; n--)
                                                        {
                                                            PicaVoxel.PicaVoxelPoint arrayPos = new PicaVoxel.PicaVoxelPoint(xPos + l, zPos + m, (blockSize == 1 ? yFlipped : yFlipped / 2) + n);
                                                            modifyTerrain.voxelObject.SetVoxelAtArrayPosition(arrayPos, new PicaVoxel.Voxel {data = (byte) (colour + 1)}, true);
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        index ++;
                                    }
                                }
                            }
                        }
                        catch (Exception e3)
                        {
                            Debug.LogException(e3);
                            return false;
                        }
                    }
                }

                // Only version 0 loads call OnDataChanged here. A version 1 load goes through
                // LoadMainVolume instead.
                if (formatVersion == 0)
                {
                    modifyTerrain.OnDataChanged();
                }
            }
            else
            {
                // New from scratch
                int sizeX = PlayerPrefs.GetInt("BlockerEditingSizeX", 40);
                int sizeY = PlayerPrefs.GetInt("BlockerEditingSizeY", 40);
                int sizeZ = PlayerPrefs.GetInt("BlockerEditingSizeZ", 40);

                if (sizeX < DesignManager.Instance.workspace.minBaseSize.x)
                {
                    sizeX = (int) DesignManager.Instance.workspace.minBaseSize.x;
                }

                if (sizeX > DesignManager.Instance.workspace.maxBaseSize.x)
                {
                    sizeX = (int) DesignManager.Instance.workspace.maxBaseSize.x;
                }

                if (sizeY < DesignManager.Instance.workspace.minBaseSize.y)
                {
                    sizeY = (int) DesignManager.Instance.workspace.minBaseSize.y;
                }

                if (sizeY > DesignManager.Instance.workspace.maxBaseSize.y)
                {
                    sizeY = (int) DesignManager.Instance.workspace.maxBaseSize.y;
                }

                if (sizeZ < DesignManager.Instance.workspace.minBaseSize.z)
                {
                    sizeZ = (int) DesignManager.Instance.workspace.minBaseSize.z;
                }

                if (sizeZ > DesignManager.Instance.workspace.maxBaseSize.z)
                {
                    sizeZ = (int) DesignManager.Instance.workspace.maxBaseSize.z;
                }

                modifyTerrain.voxelObject.CreateNew(sizeX, sizeY, sizeZ);
                
                DesignManager.Instance.workspace.SetPlatformSize(sizeY, sizeX, sizeZ, EnuDesignType.Voxel);
                modifyTerrain.OnDataChanged();
            }

            // Applied after every successful load so the chunk materials pick up the palette just
            // set.
            ApplyTexturesFromData();

            meshesUsed.Clear();

            // Image maker mode is told the design has finished loading through a Unity message.
            if (SocialManager.Instance.isImageMaker)
            {
                ProductCreator.Instance.SendMessage("FinishLoadingDesign", 1);
            }

            return true;
        }

        /// <summary>
        /// Rewrites both shared textures from the current palette and assigns coloursTexture as the
        /// main texture of every chunk's shared material. Before Start creates the textures, this
        /// returns without doing anything.
        /// </summary>
        public void ApplyTexturesFromData()
        {
            int i = 0;
            if (coloursTexture == null)
            {
                return;
            }

            // Grid lines are never drawn in image maker mode. Otherwise they follow the
            // ShowBlockerLines preference, where 1 turns them on.
            bool gridLines = !SocialManager.Instance.isImageMaker && PlayerPrefs.GetInt("ShowBlockerLines") == 1;
            SetBlockerGridLinesTexture(gridLines);

            // Steps across 16 × 16 cells of 2 × 2 pixels, with palette index i rising along x and
            // then y, so index 17 sits at pixel (2, 2). RGB holds the metallic value and alpha
            // holds smoothness.
            for (int y = 0; y < 32; y += 2)
            {
                for (int x = 0; x < 32; x += 2)
                {
                    Color32 color = new Color32(PicaVoxel.Volume.PaletteMetallic[i], PicaVoxel.Volume.PaletteMetallic[i], PicaVoxel.Volume.PaletteMetallic[i], PicaVoxel.Volume.PaletteSmoothness[i]);
                    propertiesTexture.SetPixels32(x, y, 2, 2, new Color32[] {color, color, color, color});
                    i++;
                }
            }

            coloursTexture.Apply();
            propertiesTexture.Apply();

            // Chunks are reached only when the whole chain from ModifyTerrain to the chunk array
            // exists. Each chunk must carry a MeshRenderer.
            if (modifyTerrain != null && modifyTerrain.voxelObject != null && modifyTerrain.voxelObject.GetCurrentFrame() != null && modifyTerrain.voxelObject.GetCurrentFrame().GetChunks != null)
            {
                PicaVoxel.Chunk[,,] chunks = modifyTerrain.voxelObject.GetCurrentFrame().GetChunks;
                int lastX = chunks.GetUpperBound(0);
                int lastY = chunks.GetUpperBound(1);
                int lastZ = chunks.GetUpperBound(2);
                for (int j = chunks.GetLowerBound(0); j <= lastX; j++)
                {
                    for (int k = chunks.GetLowerBound(1); k <= lastY; k++)
                    {
                        for (int l = chunks.GetLowerBound(2); l <= lastZ; l++)
                        {
                            chunks[j, k, l].GetComponent<MeshRenderer>().sharedMaterial.mainTexture = coloursTexture;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws palette index z into a 4 × 4 cell of the lower 64 × 64 region, with indices 0 to
        /// 255 running along x and then y. The pixel array fills rows from the bottom: the outer
        /// ring of 12 pixels gets the border colour and the central 2 × 2 gets the palette colour.
        /// With grid lines off, the border colour is the palette colour as well, so the whole cell
        /// is one colour.
        /// </summary>
        private void SetBlockerGridLinesTexture(bool showGridLines)
        {
            int z = 0;
            for (int y = 0; y < 64; y += 4)
            {
                for (int x = 0; x < 64; x += 4)
                {
                    Color32 color = showGridLines ? (Color32) Color.grey : PicaVoxel.Volume.PaletteColors[z];
                    coloursTexture.SetPixels32(x, y, 4, 4, new Color32[] {color, color, color, color, color, PicaVoxel.Volume.PaletteColors[z], PicaVoxel.Volume.PaletteColors[z], color, color, PicaVoxel.Volume.PaletteColors[z], PicaVoxel.Volume.PaletteColors[z], color, color, color, color, color});
                    z++;
                }
            }
        }

        /// <summary>
        /// Replaces each pixel with its grayscale value, keeps alpha, and uploads the result. The
        /// texture passed in is changed in place.
        /// </summary>
        private void MakeGrayscale(Texture2D tex)
        {
            Color[] pixels = tex.GetPixels();
            for (int i = 0; i < pixels.Length; i++)
            {
                float gs = pixels[i].grayscale;
                pixels[i] = new Color(gs, gs, gs, pixels[i].a);
            }

            tex.SetPixels(pixels);
            tex.Apply();
        }

        /// <summary>
        /// Turns an image into a height-map design. The image is scaled to the frame width, reduced
        /// to a 239-colour palette, and each pixel becomes a column whose height follows its
        /// brightness. The old design is kept as one undo state, and the texture passed in is
        /// destroyed at the end.
        /// </summary>
        public void CreateBlockerImage(Texture2D texture)
        {
            if (ShapeManager.Instance.GetDesign() != null)
            {
                ShapeManager.Instance.GetDesign().hasImportedData = true;
            }

            DesignManager.Instance.workspace.SetPlatformSize(40.0f, 40.0f, 40.0f, EnuDesignType.Voxel);

            PicaVoxel.Frame frame = modifyTerrain.voxelObject.GetCurrentFrame();
            PicaVoxel.PicaVoxelBox wholeFrame = new PicaVoxel.PicaVoxelBox(new PicaVoxel.PicaVoxelPoint(Vector3.zero), new PicaVoxel.PicaVoxelPoint(frame.XSize - 1, frame.YSize - 1, frame.ZSize - 1));
            // The palette-changed flag is set before the undo snapshot is recorded, because the
            // palette is rewritten further down.
            modifyTerrain._paletteChanged = true;
            modifyTerrain.AddChangeState(true, frame.Voxels, wholeFrame, new PicaVoxel.PicaVoxelPoint(frame.XSize, frame.YSize, frame.ZSize), null, null, null, null);
            modifyTerrain.ClearRedo();
            
            // The voxels are cleared after the snapshot is taken so that undo can bring them back.
            ClearAllData();

            modifyTerrain.voxelObject.GetCurrentFrame().GenerateNewFrame(true);

            int width = texture.width;
            int height = texture.height;
            int maxDim = modifyTerrain.voxelObject.GetCurrentFrame().XSize;

            // The longer side is scaled to the frame's X size, keeping the aspect ratio. A 200 ×
            // 100 image with an X size of 40 becomes 40 × 20, and a square image becomes 40 × 40.
            if (width > height)
            {
                int adjustedHeight = Mathf.RoundToInt((float) height / width * maxDim);
                TextureScale.Bilinear(texture, maxDim, adjustedHeight);
            }
            else if (height > width)
            {
                int adjustedWidth = Mathf.RoundToInt((float) width / height * maxDim);
                TextureScale.Bilinear(texture, adjustedWidth, maxDim);
            }
            else
            {
                TextureScale.Bilinear(texture, maxDim, maxDim);
            }

            Color32[] pixels32 = texture.GetPixels32();

            // Get 239 palette from original image
            ColourQuantizer.Instance.Prepare();
            foreach (Color32 color in pixels32)
            {
                ColourQuantizer.Instance.AddColor(color);
            }

            // The quantized colours fill palette entries 1 to 239, and their usage counts are
            // reset. Entry 0 and the entries after the returned colours are left as they were.
            List<Color32> palette = ColourQuantizer.Instance.OnGetPalette(239);
            for (int i = 0; i < palette.Count; i++)
            {
                PicaVoxel.Volume.PaletteColors[i + 1] = palette[i];
                PicaVoxel.Volume.PaletteRefCount[i + 1] = 0;
            }

            ApplyTexturesFromData();

            // Convert to grayscale texture to read heights
            MakeGrayscale(texture);
            // pixels holds the grayscale copy and pixels32 keeps the original colours. They share
            // the same order, so index p points to the same pixel in both.
            Color[] pixels = texture.GetPixels();

            width = texture.width;
            int currentX = 0;
            int currentY = 0;
            int count = 0;
            int max = modifyTerrain.voxelObject.GetCurrentFrame().YSize - 1;

            for (int p = 0; p < pixels.Length; p++)
            {
                // Get 0-10 height value in integer
                int colourHeight = Mathf.RoundToInt(ColorPicker.RGBColorToHSVColor(pixels[p])[2] * 10);
                // Find unquantized colour value and use it
                int colourIndex = Array.IndexOf(PicaVoxel.Volume.PaletteColors, ColourQuantizer.Instance.GetClosestColour(pixels32[p]));

                if (colourIndex == -1)
                {
                    colourIndex = 1;
                }

                PicaVoxel.Volume.PaletteRefCount[colourIndex]++;

                // Always have the bottom layer at least added onto for a minecraft look
                colourHeight += 1;

                // After the +1, heights run from 1 to 11. They are cut down only when
                // imageMaxHeight is set below 11.
                if (colourHeight > imageMaxHeight)
                {
                    colourHeight = imageMaxHeight;
                }

                // Set taller layers, from the top down
                int currentZpos = max;
                // Stacks voxels downward along Z from YSize - 1. A height of 8 fills Z from max
                // down to max - 7 at this pixel's X and Y.
                for (int i = 0; i < colourHeight; i++)
                {
                    modifyTerrain.voxelObject.SetVoxelAtArrayPosition(currentX, currentY, currentZpos, new PicaVoxel.Voxel {data = (byte) colourIndex});
                    currentZpos--;
                }

                // Keep track of position, reset if need
                currentX++;
                count++;
                // Pixels come row by row, so after width pixels X wraps to 0 and Y moves to the
                // next row.
                if (count >= width)
                {
                    currentY++;
                    currentX = 0;
                    count = 0;
                }
            }

            ApplyTexturesFromData();
            modifyTerrain.voxelObject.UpdateAllChunks();

            // The caller's texture is destroyed here and must not be used after this call.
            UnityEngine.Object.Destroy(texture);
            modifyTerrain.OnDataChanged();

            // Points are awarded only while connected to the internet.
            if (SocialManager.Instance.m_bIsConnectedToInternet)
            {
                SocialManager.Instance.AwardPoints("import_blocker_image");
            }

            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().ResetView(ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<TweenTransform>());
        }

        /// <summary>
        /// Maps the three-bit size index from legacy recipes to a block size. Indices 0 to 3 give
        /// 4, 1, 2 and 6, and any other value gives 8.
        /// </summary>
        private int GetActualBlockSize(int sizeIndex)
        {
            switch (sizeIndex)
            {
                case 0:
                    return 4;
                case 1:
                    return 1;
                case 2:
                    return 2;
                case 3:
                    return 6;
                default:
                    return 8;
            }
        }

        [Obsolete("Appears unused. Remove.")]
        private void UpdateSliderIcons()
        {
            if (blockSizeIcons == null)
            {
                blockSizeIcons = ReferenceManagerStart.Instance.blockSizeIcons;
            }
            
            int selectedIndex = 0;

            if (blockSizeSlider.value == 0.25f)
            {
                selectedIndex = 1;
                blockSizeLabel.text = "2";
            }
            else if (blockSizeSlider.value == 0.5f)
            {
                selectedIndex = 2;
                blockSizeLabel.text = "4";
            }
            else if (blockSizeSlider.value == 0.75f)
            {
                selectedIndex = 3;
                blockSizeLabel.text = "6";
            }
            else if (blockSizeSlider.value == 1.0f)
            {
                selectedIndex = 4;
                blockSizeLabel.text = "8";
            }
            else
            {
                blockSizeLabel.text = "1";
            }

            for (int i = 0; i < blockSizeIcons.Length; i++)
            {
                if (i == selectedIndex)
                {
                    blockSizeIcons[i].color = selectedIconColour;
                }
                else
                {
                    blockSizeIcons[i].color = unselectedIconColour;
                }
            }
        }

        [UsedImplicitly]
        private void WritePaletteTextureFileDebug()
        {
            DirectoryInfo directory = new DirectoryInfo($"./{"RuntimeAssets"}");
            if (!directory.Exists)
            {
                return;
            }
            
            byte[] bytes = coloursTexture.EncodeToPNG();
            FileStream stream = new FileInfo($"./{"RuntimeAssets"}{Path.DirectorySeparatorChar}albedo.png").OpenWrite();
            // OpenWrite does not truncate an existing file, so the length is set to zero first.
            // Otherwise a smaller PNG would leave old bytes at the end of the file.
            stream.SetLength(0);
            stream.Flush();
            stream.Write(bytes, 0, bytes.Length);
            stream.Close();
            
            bytes = propertiesTexture.EncodeToPNG();
            stream = new FileInfo($"./{"RuntimeAssets"}{Path.DirectorySeparatorChar}properties.png").OpenWrite();
            stream.SetLength(0);
            stream.Flush();
            stream.Write(bytes, 0, bytes.Length);
            stream.Close();
        }
    }
}
