/*
 * Drives the text tool of the shape editor. Typed text goes through the bad word filter, and
 * outside Chinese it is stripped of characters beyond printable ASCII before being stored in
 * filteredText. From there it either creates a new text shape, loading the font store scene first
 * if needed, or updates the selected one. UpdateTextMesh builds the geometry with a TTFText on
 * text3d and copies it into a DataModelMesh. isTextObjectSelected, set by OnLayerSelect, decides
 * which path a change takes, and fontName holds the font used for both.
 */
namespace CyneRa.Legacy
{
    using System;
    using Crosstales.BadWord;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using DarkTonic.MasterAudio;
    using SmartLocalization;

    public class TextPanelState : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last instance to wake is the one other code reaches.
        /// </summary>
        public static TextPanelState Instance;

        [Header("Components")]
        public UIInput textInput;
        public InputFieldME inputField;
        public UIGrid fontGrid;
        public GameObject fontGridItemTemplate;
        public UIPopupListEx fontPopupEx;
        public GameObject text3d;
        public GameObject cursorPrefab;
        public GameObject cursorObject;
        public BadWordManager badWordManager;
        public ManagerMask BadwordManager = ManagerMask.BadWord;

        [Header("Settings")]
        public string filteredText = "";

        [HideInInspector]
        public string fontName;
        public bool isTextObjectSelected;
        public bool isPanelVisible;
        private List<String> _badWords = new List<String>();
        public bool chineseFontsUsed;

        void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            EventDelegatemanager.onFontChange += FontChange;
            isPanelVisible = true;

            LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;
            inputField.onEndEdit.AddListener(OnEndEditListener);
            // Called once here so the font list is filled before any language change arrives.
            OnLanguageChanged(LanguageManager.Instance);
        }

        void Update()
        {
            if (!isTextObjectSelected) { return; }

            // When the selected text shape goes away, the panel deselects itself on the next
            // frame.
            if (!ShapeManager.Instance.selectedText)
            {
                OnLayerSelect(null, false);
            }
        }

        public void OnLanguageChanged(LanguageManager thisLanguageManager)
        {
            if (fontPopupEx != null)
            {
                // The list is replaced rather than cleared before it is refilled.
                if (fontPopupEx.items.Count > 0)
                    fontPopupEx.items = new List<string>();

                if (thisLanguageManager.CurrentlyLoadedCulture.languageCode == "zh-CHS" || thisLanguageManager.CurrentlyLoadedCulture.languageCode == "zh-HK")
                {
                    fontPopupEx.isLocalized = true;
                }
                else
                {
                    fontPopupEx.isLocalized = false;
                    thisLanguageManager.GetTextValue("Font_EditorScreen1");
                }
                List<string> theseFonts = new List<string>();
                if (TTFTextFontStore.Instance != null)
                {
                    for (int i = 0; i < TTFTextFontStore.Instance.embeddedFonts.Count; ++i)
                    {
                        TTFTextFontStoreFont thisFont = TTFTextFontStore.Instance.embeddedFonts[i];
                        //There are too many fonts that can however the international characters are embedded  in the fonts and you can display it
                        if (thisLanguageManager.CurrentlyLoadedCulture.languageCode == "zh-CHS" || thisLanguageManager.CurrentlyLoadedCulture.languageCode == "zh-HK")
                        {
                            if (thisFont.fontid.StartsWith("Microsoft YaHei") || thisFont.fontid.StartsWith("FangSong") || thisFont.fontid.StartsWith("KaiTi"))
                                theseFonts.Add(thisFont.fontid);
                        }
                        else
                        {
                            theseFonts.Add(thisFont.fontid);
                        }
                        // A default font is picked while fontName is empty: the second font
                        // collected, in store order, because sorting happens only after the loop.
                        // With stored fonts A, B, C it becomes B; with a single font it stays
                        // empty.
                        if (theseFonts.Count == 2 && string.IsNullOrEmpty(fontName))
                            fontName = theseFonts[1];
                    }
                }
                theseFonts.Sort();
                fontPopupEx.items.AddRange(theseFonts);
            }
        }

        public void StartWritingNewText()
        {
            AnalyticsManager.Instance.LogEvent("Shaper:Button:Text");

            // Clearing the selection first means the next OnTextChanged takes the new-text branch
            // instead of editing a shape.
            isTextObjectSelected = false;
            if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "zh-CHS" || LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "zh-HK")
                inputField.text = "文本";
            else
                inputField.text = "Text";


        }

        public void OnTextBoxSelected()
        {

        }

        public void OnTextChanged()
        {
            filteredText = inputField.text;
            // filteredText starts as the raw input and is replaced by the masked version only when
            // the filter finds at least one bad word.
            _badWords = MultiManager.GetAll(inputField.text, BadwordManager);
         
            // Check if the text contains bad words.
            if (_badWords.Count > 0)
            {
                filteredText = MultiManager.ReplaceAll(inputField.text, BadwordManager);
            }
            // This check is skipped for the two Chinese language codes and for the three Chinese
            // font families.
            if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode != "zh-CHS" && LanguageManager.Instance.CurrentlyLoadedCulture.languageCode != "zh-HK"
                && !fontName.StartsWith("FangSong") && !fontName.StartsWith("Microsoft YaHei") && !fontName.StartsWith("KaiTi"))
            {
                bool latinWarning = false;
                for (int i  = 0; i < filteredText.Length; i++)
                {
                    // Any character below 32 or from 127 up is out of range; Replace turns every
                    // copy of it into a space and keeps the length, so i stays valid. For example
                    // hé! becomes h ! and one warning is shown.
                    if (filteredText[i] < (char)32 || filteredText[i] >= (char)127)
                    {
                        latinWarning = true;
                        filteredText = filteredText.Replace(filteredText[i], ' ');
                    }

                    
                }
                if(latinWarning)
                    ShapeManager.Instance.ShowMessageAtTop(LanguageManager.Instance.GetTextValue("EditorScreenLatinCharacters"));
            }
           
            if (isTextObjectSelected)
            {
                // An existing text shape is never given empty text; a single space is used
                // instead.
                if (string.IsNullOrEmpty(filteredText))
                {
                    filteredText = " ";
                }
                    
                MasterAudio.PlaySoundAndForget("Input");
                DataModelShape ms = ShapeManager.Instance.selectedText.GetComponent<ViewShape>().dataModelShape;

                // Annotations only store the text; other shapes have their mesh rebuilt.
                if (ms.modelBase.isAnnotation)
                {
                    ms.modelBase.text = filteredText;
                }
                else
                {
                    UpdateTextMesh();
                }

            }
            else
            {
                // With nothing selected, only non-empty text starts a new shape.
                if (filteredText != "")
                    StartCoroutine(AddText());
            }
        }



        public IEnumerator AddText()
        {
            // The font store is a scene loaded from asset bundles on first use: the Chinese one
            // for any language code starting with zh, the default one otherwise.
            if (TTFTextFontStore.Instance == null)
            {
                ShapeManager.Instance.ShowLoadingIndicator(false);
                yield return null;
                if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("zh"))
                {
                    yield return AssetBundles.AssetBundleManager.LoadLevelAsync("scene_font_store_chinese", "TTFTextFontStoreChinese");
                    chineseFontsUsed = true;
                }
                else
                {
                    AssetBundles.AssetBundleManager.SetSourceAssetBundleDirectoryBase();
                    yield return AssetBundles.AssetBundleManager.LoadLevelAsync("scene_font_store", "TTFTextFontStore");
                    chineseFontsUsed = false;
                }
                // This waits frame by frame until the store's Instance is set after loading, then
                // refills the font list from it.
                while (TTFTextFontStore.Instance == null) { yield return null; }
                OnLanguageChanged(LanguageManager.Instance);
                ShapeManager.Instance.HideLoadingIndicator();
            }
            MasterAudio.PlaySoundAndForget("AddShape");
            UpdateTextMesh(true);
        }

        public void OnFontChange()
        {
            FontChange(fontPopupEx.value);
        }

        private void FontChange(string _fontName)
        {
            if (TTFTextFontStore.Instance != null)
            {
                // Names that no embedded font uses are ignored, and nothing happens before the
                // store is loaded.
                if (TTFTextFontStore.Instance.embeddedFonts.Where(s => s.fontid == _fontName).Count() > 0)
                {
                    fontName = _fontName;

                    // The mesh is rebuilt only while a text shape is being edited; otherwise the
                    // font is just kept for the next new text.
                    if (isTextObjectSelected)
                    {
                        //add to undo  with text shape
                        UpdateTextMesh();
                    }
                }
            }
        }

        private void OnEndEditListener(string text)
        {
            if (!String.IsNullOrEmpty(text))
            {
                // During a match replay a non-empty edit is recorded as a text update.
                if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
                    ReplayManager.Instance.ActionMade(true, DataModel.UndoRedoType.TextUpdate, false);

            }
        }


        /// <summary>
        /// With isNew false, ShapeManager.selectedText must be a shape with a ViewShape. Work is
        /// done only for new text or when font or text differ from the model, so reselecting an
        /// unchanged shape rebuilds nothing.
        /// </summary>
        public void UpdateTextMesh(bool isNew = false)
        {
            DataModelShape ms = null;
            if (!isNew)
                ms = ShapeManager.Instance.selectedText.GetComponent<ViewShape>().dataModelShape;

            if (isNew || fontName != ms.modelBase.fontName || filteredText != ms.modelBase.text)
            {
                // The undo entry is taken before anything changes, so it captures the old text and
                // font.
                if (!isNew)
                    ShapeManager.Instance.AddToUndo(ShapeManager.Instance.selectedText, DataModel.UndoRedoType.TextUpdate);

                // Set font
                TTFText ttfText = text3d.GetComponent<TTFText>();
                ttfText.FontId = fontName;

                // Set text
                ttfText.Text = filteredText;

                // Rebuild mesh
                ttfText.RebuildMesh();

                // Get mesh
                Mesh mf = text3d.GetComponent<MeshFilter>().mesh;
                mf.name = "Text3d " + ttfText.Text;

                DataModelMesh mfdm = null;
                if (isNew)
                {
                    // New text gets its own mesh record with a fresh GUID, registered with
                    // MeshManager; an edit reuses the record the shape already points to by
                    // meshUID.
                    mfdm = new DataModelMesh();
                    mfdm.isText = true;
                    mfdm.isGenerated = true;
                    mfdm.meshName = "Text";
                    mfdm.SetLocalisedName("Text");
                    string uid = SocialManager.Instance.GenerateGUID();
                    mfdm.uniqueID = uid;
                    MeshManager.Instance.AddMeshData(mfdm);
                }
                else
                {
                    mfdm = MeshManager.Instance.Meshes[ms.modelBase.meshUID];
                }

                mfdm.isBaseDataLoaded = true;
                // The data model keeps its own copies of the mesh arrays, then derives an outline
                // and a split mesh from them.
                mfdm.vertices = (Vector3[])mf.vertices.Clone();
                mfdm.uv = (Vector2[])mf.uv.Clone();
                mfdm.triangles = (int[])mf.triangles.Clone();
                mfdm.ExtractOutlineFromText(ttfText);
                mfdm.GenerateSplitMesh();
                mfdm.OnMeshChanged();

                if (isNew)
                {
                    GameObject newShape = ShapeManager.Instance.AddShape("", mfdm.uniqueID, Vector3.zero, true, fontName, filteredText, true);
                    ShapeManager.Instance.selectedShapes.Clear();
                    ShapeManager.Instance.selectedShapes.Add(newShape);
                    ShapeManager.Instance.OnSelectionChanged();
                    ShapeManager.Instance.ResetRaise(true);
                    // Selecting the new shape through OnLayerSelect sets isTextObjectSelected, so
                    // further typing edits this shape instead of adding another.
                    Instance.OnLayerSelect(newShape, true);
                }
                else
                {
                    // The model is updated after the undo entry and the mesh, and the font popup
                    // is moved to match.
                    ms.modelBase.text = filteredText;
                    ms.modelBase.fontName = fontName;
                    ShapeManager.Instance.CalculateBounds();
                    if (fontPopupEx != null)
                        fontPopupEx.value = fontName;
                }

                if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay && isNew)
                    ReplayManager.Instance.ActionMade(true, DataModel.UndoRedoType.AddShape, false);
            }
        }

        public void RefreshFontListSelection(string sNewFont)
        {
            // Nothing changes, fontName included, when there is no font popup.
            if (fontPopupEx != null)
            {
                fontPopupEx.value = sNewFont;
                fontName = sNewFont;
            }
        }

        public void OnLayerSelect(GameObject shape, bool isText = false)
        {

            if (ShapeManager.Instance != null)
                ShapeManager.Instance.selectedText = shape;

            // isText true needs a non-null shape, since its ViewShape is read at once.
            if (isText)
            {
                ViewShape vs = ShapeManager.Instance.selectedText.GetComponent<ViewShape>();

                isTextObjectSelected = false; //used to prevent recompute of font meshes used
                if (fontName != vs.dataModelShape.modelBase.fontName)
                    RefreshFontListSelection(vs.dataModelShape.modelBase.fontName);
                isTextObjectSelected = true;

                this.transform.GetChild(0).gameObject.SetActive(true);
                inputField.enabled = true;
                inputField.text = vs.dataModelShape.modelBase.text;
                ShapeManager.Instance.isTextSelected = true;


                // The touch keyboard is shown only on handheld devices, but it is hidden on every
                // deselect.
                if (SystemInfo.deviceType == DeviceType.Handheld)
                {
                    WindowsVirtualKeyboard.ShowTouchKeyboard();
                }
            }
            else
            {
                WindowsVirtualKeyboard.HideTouchKeyboard();
                isTextObjectSelected = false;
                if (ShapeManager.Instance != null)
                {
                    ShapeManager.Instance.isTextSelected = false;
                }

                // While UICamera.ignoreInput is set, the input text and panel are left as they are
                // on deselect; KeyboardDidShowiOS clears that flag.
                if (!UICamera.ignoreInput)
                {
                    inputField.text = string.Empty;
                    this.transform.GetChild(0).gameObject.SetActive(false);
                    if (cursorObject != null)
                        cursorObject.SetActive(false);
                }
            }

        }

        public void KeyboardDidShowiOS()
        {
            UICamera.ignoreInput = false;
        }
    }

}
