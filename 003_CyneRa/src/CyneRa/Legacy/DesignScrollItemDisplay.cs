/*
 * Shows one design, with its title and thumbnail, as an entry in a recycled scrolling list.
 * SetData binds the entry and picks a click action by game mode: place the design on a planet or
 * import it into the editor. The SetImage coroutine then finds a thumbnail, trying memory first,
 * then a PNG or JPG file on disk, then a server download that is cached to disk as JPG. It also
 * crops the image to the widget and plays a pop-in sound when the entry lies inside the clip area.
 * Clear resets the entry for reuse and frees its texture when memory is low.
 */
using DarkTonic.MasterAudio;
using CyneRa.Extensions;
using CyneRa.Legacy.OldPlanet;
using CyneRa.Utilities;
using System.Collections;
using System.IO;
using UnityEngine;
using SmartLocalization;
using CyneRa.Legacy.MiniGameKit;


namespace CyneRa.Legacy
{

    public class DesignScrollItemDisplay : WrapObject
    {

        public UILabel titleLabel;
        public UITexture snapshotTexture;

        /// <summary>
        /// Set by SetData and cleared by Clear; SetImage does nothing but the crop and sound steps
        /// while it is null.
        /// </summary>
        private DesignInfo _designData;
        /// <summary>
        /// The texture this entry last built from a disk file, destroyed before a new one replaces
        /// it.
        /// </summary>
        private Texture2D _loadedTexture;

        public override void SetData(ISearchable iSearchable)
        {
            DesignInfo info = iSearchable as DesignInfo;
            _designData = info;

            // An empty title shows the localised fallback text instead of a blank label.
            titleLabel.text = info.title == "" ? LanguageManager.Instance.GetTextValue("DetailsPanel31") : info.title;
            snapshotTexture.mainTexture = info.GetThumbnailSnapshot();

            loadingIndicator.SetActive(false);

            if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame is PlanetMaker)
            {
                // EventDelegate.Set replaces the onClick list, so a recycled entry keeps only the
                // handler for its current mode.
                EventDelegate.Set(gameObject.GetComponent<UIButton>().onClick, new EventDelegate.Callback(AddDesignToPlanet));
            }
            else
            {
                EventDelegate.Set(gameObject.GetComponent<UIButton>().onClick, new EventDelegate.Callback(ImportDesign));
            }
        }

        void ImportDesign()
        {
            ShapeManager.Instance.ImportDesign(_designData);
            transform.parent.GetComponent<InfiniteScrollDesigns>().Close();
        }

        void AddDesignToPlanet()
        {
            // Places a new custom item keyed by the design's global UID, fires its OnLoad script
            // event, selects it, then closes the scroll list.
            GameObject design = PlanetManager.Instance.PlaceNewItem(DataModel.ItemType.custom, _designData.globalUID);
            design.GetComponent<Script>().TriggerEvent(Script.OnLoad);
            PlanetManager.Instance.SelectItemObject(design, true);
            transform.parent.GetComponent<InfiniteScrollDesigns>().Close();
        }

        public override void Clear()
        {
            if (PerfManager.Instance != null)
            {
                // The shown texture is destroyed only on low-memory devices or when the low-memory
                // check is given the 15 MB threshold; otherwise only the reference is dropped.
                if (PerfManager.Instance.IsLowMemoryDevice() || PerfManager.Instance.IsInLowMemoryState(15728640))
                {
                    //Destroy it after 15MB
                    Destroy(snapshotTexture.mainTexture);
                }
            }

            snapshotTexture.mainTexture = null;
            titleLabel.text = string.Empty;
            _designData = null;
        }

        public override IEnumerator SetImage(ISearchable iSearchable)
        {
            bool hasThumbnail = false;
            if (_designData != null)
            {
                if (_designData.snapshotThumbnail != null)
                {
                    snapshotTexture.mainTexture = _designData.snapshotThumbnail;
                    loadingIndicator.SetActive(false);
                    hasThumbnail = true;
                }
                else
                {
                    // Looks for "<uid>_thumb.png" in the designs folder first and falls back to
                    // the same name with .jpg.
                    string thumbnailPath = MakerAssets.PATH_DESIGNS + _designData.globalUID + "_thumb.png";
                    FileInfo f = new FileInfo(thumbnailPath);
                    if (!f.Exists)
                    {
                        f = new FileInfo(thumbnailPath.Replace(".png", ".jpg"));
                    }

                    if (f.Exists)
                    {
                        if (_loadedTexture != null) Destroy(_loadedTexture);
                        // The 4x4 size is only a starting size; LoadImage replaces it with the
                        // decoded image's dimensions.
                        Texture2D tex = new Texture2D(4, 4);
                        _loadedTexture = tex;
                        FileStream file = f.OpenRead();
                        byte[] bytes = new byte[f.Length];
                        // Reads the whole file into a buffer sized from FileInfo.Length before
                        // decoding.
                        file.Read(bytes, 0, (int) f.Length);
                        file.Close();
                        tex.LoadImage(bytes);
                        snapshotTexture.mainTexture = tex;
                        loadingIndicator.SetActive(false);
                        hasThumbnail = true;
                    }
                }
            }
            
            if (!hasThumbnail && _designData != null)
            {
                loadingIndicator.SetActive(true);
                // LOAD FROM SERVER
                string location = _designData.thumbnailUrl;
                // Waits for the download; the result is read from the shared texture dictionary
                // under the URL key and then removed from it.
                yield return SocialManager.Instance.LoadTexturePerformQuery(location, "", 2, false, "");
                Texture2D tex = SocialManager.Instance.m_dRequestedTextures[location];
                SocialManager.Instance.m_dRequestedTextures.Remove(location);
                if (tex != null)
                {
                    string outputPath = MakerAssets.PATH_DESIGNS + _designData.globalUID + "_thumb";
                    // Saves the download as JPG at quality 95 under the designs folder, so a later
                    // call can find it through the disk path.
                    ImageCompression.EncodeJPGToFile(tex, 95, outputPath);
                    snapshotTexture.mainTexture = tex;
                    loadingIndicator.SetActive(false);
                }
                else
                {
                    loadingIndicator.SetActive(false);
                }
            }

            if (snapshotTexture.mainTexture != null)
            {                
                // Crops to fill the widget around the centre; a 200-wide widget on a 400-wide
                // texture gives ratio 0.5 and x offset 0.25, so the middle half is shown.
                float newHeightRatio = (float) snapshotTexture.width/snapshotTexture.mainTexture.width;
                float newWidthRatio = (float)snapshotTexture.height / snapshotTexture.mainTexture.height;
                snapshotTexture.uvRect = new Rect(0.5f*(1-newHeightRatio), 0.5f*(1-newWidthRatio), newHeightRatio, newWidthRatio);

                bool isVisible = true;

                // Only entries inside a wrap list whose parent has a UIPanel are tested; any other
                // entry counts as visible.
                if (transform.parent.GetComponent<UIWrapContent>() != null && transform.parent.parent.GetComponent<UIPanel>() != null)
                {
                    float clipRange = transform.parent.parent.GetComponent<UIPanel>().finalClipRegion.w;
                    float minClipRange = transform.parent.parent.GetComponent<UIPanel>().finalClipRegion.y;
                    float clipOffset = transform.parent.parent.GetComponent<UIPanel>().clipOffset.y;
                    float position = transform.localPosition.y + transform.parent.transform.localPosition.y;
                    float top = position + 0.5f*transform.parent.GetComponent<UIWrapContent>().itemSize;
                    float bottom = position - 0.5f*transform.parent.GetComponent<UIWrapContent>().itemSize;

                    // Visible when the entry's vertical span, at half of itemSize each side of its
                    // position, overlaps the band of height w centred on finalClipRegion.y.
                    isVisible = (bottom < minClipRange + 0.5f * clipRange) && (top > minClipRange - 0.5f * clipRange);
                }
                
                if (isVisible)
                {
                    // Plays at a random musical pitch so that entries appearing together do not
                    // sound identical.
                    MasterAudio.PlaySoundAndForget("ItemPopIn", 1f, HelperExtension.GetRandomMusicalPitch(), 0f);
                }
            }
        }
    }

}
