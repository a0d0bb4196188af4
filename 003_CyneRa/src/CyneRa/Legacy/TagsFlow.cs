/*
 * Lays out NGUI tag buttons in rows that fill left to right and wrap to a new row when full, and
 * turns typed input into tags saved on the selected mesh. Each row is a UITable under
 * parentObject, placed rowHeight lower than the one before it. Each row also keeps its own running
 * width, which is used to decide when to wrap. Awake creates the first row; AddTag, RemoveTag,
 * Clear and ResizeBackround then share flowRows, currentRow and tagList. AddTagButton is kept at
 * the end of the last tag, and when tags are removed, tags from later rows are pulled up to fill
 * the gap.
 */
using System.Collections;
using System.Collections.Generic;
using CyneRa.Helper;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class TagsFlow : MonoBehaviour
    {
        /// <summary>
        /// ResizeBackround only moves AddTagButton along with the typed-tag background, and
        /// repositions after wrapping or hitting the cap, when both this flag and isMyTagsFlow are
        /// true.
        /// </summary>
        public bool isShapeExplorer = false;

        public bool isMyTagsFlow = false;

        public GameObject parentObject;
        public UIScrollView draggablePanel;
        public GameObject saveButton;

        public GameObject tagPrefab;

        public Vector2 tagPadding;
        public UISprite newTagBG;
        public GameObject dynamicTagPrefab;
        private GameObject dynamicTag;
        /// <summary>
        /// Width of the typed-tag background: label width plus padding on each side, capped at
        /// rowMaxWidth. ResizeBackround uses it to decide whether the background still fits in the
        /// current row.
        /// </summary>
        private float dynamicWidth = 0f;

        /// <summary>
        /// Zero means rows are unlimited; otherwise an item that would start a new row once
        /// flowRows.Count reaches this value is refused.
        /// </summary>
        public float maxRowCount = 0f;

        public Tag.enuClickBehaviour clickBehaviour;

        public UILabel countLabel;

        public UIInput inputField;

        public GameObject AddTagButton;

        public MEButton moreButton;

        public GameObject viewMoreButton;

        public GameObject popupPanel;

        public float rowHeight = 34f;
        public float rowMaxWidth = 216f;
        /// <summary>
        /// Horizontal padding on each side of the typed-tag background, so its width is the label
        /// width plus 2 * padding.
        /// </summary>
        private int padding = 15;

        /// <summary>
        /// Rows from top to bottom; row i sits at local y = -rowHeight * i, and RemoveFlowRowAt
        /// keeps this spacing when it removes a row.
        /// </summary>
        private List<FlowRow> flowRows = new List<FlowRow>();
        public List<TagButton> tagList = new List<TagButton>();
        private List<string> existingTagDatas = new List<string>();

        [HideInInspector]
        public EnuItemType itemType;

        /// <summary>
        /// The row that new items are appended to. CreateNewFlowRow sets it to the row it creates,
        /// and RemoveFlowRowAt sets it to the last row.
        /// </summary>
        private FlowRow currentRow;

        public string[] reservedKeywordsForMeshes;

        /// <summary>
        /// Returned as a float so it can be compared directly with maxRowCount.
        /// </summary>
        public float currentRowCount
        {
            get { return flowRows.Count; }
        }

        /// <summary>
        /// Creates the first row so that currentRow exists before any AddTag, Clear or
        /// ResizeBackround call.
        /// </summary>
        void Awake()
        {
            if (parentObject == null)
            {
                parentObject = gameObject;
            }
            flowRows.Add(CreateNewFlowRow());
        }

        /// <summary>
        /// The new row is placed using the row count before the caller adds it: with two rows
        /// already present and rowHeight 34, it goes to y = -68. As a side effect it becomes
        /// currentRow, and the caller must add it to flowRows. It copies parentObject's layer so
        /// the same camera draws it.
        /// </summary>
        private FlowRow CreateNewFlowRow()
        {
            GameObject newRow = new GameObject("FlowRow");
            newRow.transform.parent = parentObject.transform;
            newRow.transform.localPosition = new Vector3(0, -rowHeight * flowRows.Count, -1);
            newRow.transform.localScale = Vector3.one;
            newRow.transform.localRotation = Quaternion.identity;
            newRow.layer = parentObject.layer;
            UITable table = newRow.AddComponent<UITable>();
            table.padding = tagPadding;
            table.maxChildDepth = 2;

            FlowRow aFlowRow = new FlowRow();
            aFlowRow.content = table;

            currentRow = aFlowRow;

            table.Reposition();
            return aFlowRow;
        }

        /// <summary>
        /// Moves every later row up by rowHeight to close the gap, then destroys the row. When the
        /// row is the current one and the only one left, it is kept and only its width is reset to
        /// 0.
        /// </summary>
        private void RemoveFlowRowAt(int index)
        {
            if (index >= 0)
            {
                for (int i = index + 1; i < flowRows.Count; i++)
                {
                    flowRows[i].content.transform.localPosition += new Vector3(0f, rowHeight, 0f);
                }

                if (flowRows[index] != currentRow || flowRows.Count > 1)
                {
                    // Destroy takes effect at the end of the frame, so the row is first detached
                    // from parentObject and no longer counts among its children in the meantime.
                    flowRows[index].content.transform.parent = flowRows[index].content.transform.parent.parent;
                    Destroy(flowRows[index].content.gameObject);
                    flowRows.RemoveAt(index);
                    currentRow = flowRows[flowRows.Count - 1];
                }
                else
                {
                    currentRow.width = 0f;
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole layout from aTags. When mustShowTag is set, the tags of the row that
        /// holds it are put first, so they stay together at the top.
        /// </summary>
        public void PopulateWithTags(List<string> aTags, string mustShowTag = null)
        {
            if (string.IsNullOrEmpty(mustShowTag) == false)
            {
                List<string> currentExistingTags = new List<string>();
                foreach (FlowRow row in flowRows)
                {
                    // The list is cleared for each row, so it ends up holding only the row where
                    // mustShowTag was found. If no row holds it, the list holds the last row's
                    // tags.
                    currentExistingTags.Clear();
                    bool found = false;
                    foreach (Transform trans in row.content.GetChildList())
                    {
                        TagButton tagButton = trans.GetComponent<TagButton>();
                        if (tagButton == null)
                        {
                            continue;
                        }

                        if (tagButton.tag == mustShowTag)
                        {
                            found = true;
                        }

                        currentExistingTags.Add(tagButton.tag);
                    }

                    if (found)
                    {
                        break;
                    }
                }

                // The remaining tags are appended without duplicates. For example, rows
                // [a,b][c,d], mustShowTag "d" and aTags [a,b,c,d,e] give [c,d,a,b,e].
                foreach (string tagText in aTags)
                {
                    if (currentExistingTags.Contains(tagText) == false)
                    {
                        currentExistingTags.Add(tagText);
                    }
                }

                aTags = currentExistingTags;
            }

            Clear();

            int idx = 0;

            // The add button takes index 0, so the first real tag gets colour index 1 %
            // advancedTagColours.Length.
            if (AddTagButton != null)
            {
                AddTagButton.SetActive(true);
                AddTag(null, idx, AddTagButton);
                idx++;
            }

            foreach (string tagText in aTags)
            {
                // Empty strings are skipped and do not use up a colour. A false result means the
                // row cap was reached, so the remaining tags are not added.
                if (tagText.Length > 0)
                {
                    if (AddTag(tagText, idx % ChallengeManager.Instance.advancedTagColours.Length) == false)
                        break;
                    idx++;
                }
            }

            foreach (FlowRow aRow in flowRows)
            {
                aRow.content.Reposition();
            }
        }

        /// <summary>
        /// With addButton set, only that button is placed, wrapping first if its collider width
        /// does not fit. Otherwise a tag is created from tagPrefab and coloured with
        /// advancedTagColours[idx], so idx must be in range. Every item adds its width + 2 *
        /// tagPadding.x to the row, and an item fits while width + row width + tagPadding.x &lt;=
        /// rowMaxWidth. Example: with rowMaxWidth 216 and tagPadding.x 4, a row at 150 takes a
        /// 60-wide tag (214), and the row width then becomes 218.
        /// </summary>
        public bool AddTag(string tag, int idx, GameObject addButton = null)
        {
            if (addButton == null)
            {
                GameObject newTag = (GameObject) Instantiate(tagPrefab);

                PopupManager.SetLayer(newTag, parentObject.layer);

                TagButton tapButton = newTag.GetComponent<TagButton>();

                tapButton.container = this;

                tapButton.SetData(ChallengeManager.Instance.advancedTagColours[idx], tag);

                // The add button is taken out of whichever row holds it, and its width is
                // subtracted from that row, so it can be appended again after the new tag.
                if (AddTagButton != null)
                {
                    foreach (FlowRow aRow in flowRows)
                    {
                        if (aRow.content.transform == AddTagButton.transform.parent)
                        {
                            aRow.width -= (AddTagButton.GetComponent<Collider>() as BoxCollider).size.x +
                                          tagPadding.x * 2;
                        }
                    }
                    AddTagButton.transform.parent = parentObject.transform;
                }

                if (tapButton.width + currentRow.width + tagPadding.x > rowMaxWidth)
                {
                    // On the first overflow, while only one row exists, the view-more button is
                    // placed at the end of that row and counted in its width. This happens before
                    // the cap check, so with maxRowCount 1 the single row ends with view-more.
                    if (flowRows.Count == 1 && viewMoreButton != null)
                    {
                        viewMoreButton.transform.parent = currentRow.content.transform;
                        viewMoreButton.transform.SetAsLastSibling();
                        currentRow.width += (viewMoreButton.GetComponent<Collider>() as BoxCollider).size.x +
                                            tagPadding.x * 2;
                        currentRow.content.Reposition();
                        viewMoreButton.SetActive(true);
                    }

                    // Cap reached: the new tag is thrown away and the add button goes back to the
                    // end of the current row.
                    if (maxRowCount != 0 && flowRows.Count >= maxRowCount)
                    {
                        Destroy(newTag);

                        if (AddTagButton != null)
                        {
                            AddTagButton.transform.parent = currentRow.content.transform;
                            AddTagButton.transform.SetAsLastSibling();
                        }

                        currentRow.content.Reposition();

                        return false;
                    }

                    flowRows.Add(CreateNewFlowRow());
                }

                newTag.transform.parent = currentRow.content.transform;
                currentRow.width += tapButton.width + tagPadding.x * 2;
                newTag.transform.localPosition = Vector3.zero;
                newTag.transform.localScale = Vector3.one;
                newTag.transform.SetAsLastSibling();
                // The add button always follows the newest tag. If another add button's width
                // would no longer fit, an empty row is opened for the next item; the button stays
                // in the old row until the next call detaches it.
                if (AddTagButton != null)
                {
                    AddTagButton.transform.parent = currentRow.content.transform;
                    AddTagButton.transform.SetAsLastSibling();
                    currentRow.width += (AddTagButton.GetComponent<Collider>() as BoxCollider).size.x +
                                        tagPadding.x * 2;
                    if ((AddTagButton.GetComponent<Collider>() as BoxCollider).size.x + currentRow.width +
                        tagPadding.x > rowMaxWidth)
                    {
                        if (maxRowCount != 0 && flowRows.Count >= maxRowCount)
                        {
                            // The tag is kept and recorded, but returning false makes
                            // PopulateWithTags stop adding.
                            tagList.Add(tapButton);
                            return false;
                        }
                        else
                        {
                            flowRows.Add(CreateNewFlowRow());
                        }
                    }
                }

                tagList.Add(tapButton);
            }
            else
            {
                // Path for the add button itself: it uses the same fit test and cap as a tag, but
                // it is not added to tagList.
                if ((addButton.GetComponent<Collider>() as BoxCollider).size.x + currentRow.width + tagPadding.x >
                    rowMaxWidth)
                {
                    if (maxRowCount != 0 && flowRows.Count >= maxRowCount)
                    {
                        return false;
                    }
                    else
                    {
                        flowRows.Add(CreateNewFlowRow());
                    }
                }

                addButton.transform.parent = currentRow.content.transform;
                currentRow.width += (addButton.GetComponent<Collider>() as BoxCollider).size.x + tagPadding.x * 2;
                addButton.transform.localPosition = Vector3.zero;
            }

            return true;
        }

        /// <summary>
        /// Takes the tag out of its row, then repacks the rows from the affected one onward. Each
        /// later row gives up its leading tags to the row above for as long as they fit, and
        /// repacking stops at the first row that gains nothing.
        /// </summary>
        public void RemoveTag(TagButton tagToRemove)
        {
            GameObject rowToRemove = tagToRemove.transform.parent.gameObject;
            // Read before detaching, because detaching changes the sibling indices.
            bool wasFirstInRow = tagToRemove.transform.GetSiblingIndex() == 0;
            tagToRemove.transform.parent = tagToRemove.transform.parent.parent;

            for (int idx = 0; idx < flowRows.Count; idx++)
            {
                if (flowRows[idx].content.gameObject == rowToRemove)
                {
                    // This local shadows the field; currentRow itself changes here only through
                    // RemoveFlowRowAt.
                    FlowRow currentRow = flowRows[idx];
                    currentRow.width -= tagToRemove.width + tagPadding.x * 2;

                    // A width of 0 means the row held only this tag. The single remaining row is
                    // kept; any other empty row is removed, and repacking starts from the row
                    // above it.
                    if (currentRow.width == 0)
                    {
                        if (flowRows.Count == 1)
                        {
                            break;
                        }

                        RemoveFlowRowAt(idx);

                        if (idx > 0)
                        {
                            idx--;
                        }
                    }
                    else if (idx > 0 && wasFirstInRow)
                    {
                        FlowRow previousRow = flowRows[idx - 1];

                        Tag previousTag = currentRow.content.transform.GetChild(0).GetComponent<Tag>();

                        if (previousTag && previousTag.width + previousRow.width + tagPadding.x <= rowMaxWidth)
                        {
                            idx--;
                        }
                    }

                    for (int rowIdx = idx; rowIdx < flowRows.Count; rowIdx++)
                    {
                        bool isPositionChanged = false;

                        currentRow = flowRows[rowIdx];

                        // A row emptied by an earlier pull is removed, and the index is stepped
                        // back so the row that slides into its place is still handled.
                        if (currentRow.width == 0)
                        {
                            RemoveFlowRowAt(rowIdx);
                            rowIdx--;
                        }
                        else
                        {
                            if (rowIdx + 1 < flowRows.Count)
                            {
                                FlowRow rowToFix = flowRows[rowIdx + 1];
                                for (int i = 0; i < rowToFix.content.transform.childCount; i++)
                                {
                                    Transform tagTran = rowToFix.content.transform.GetChild(i);
                                    Tag tag = tagTran.GetComponent<Tag>();
                                    if (tag)
                                    {
                                        // Tags are moved in order, and the first one that does not
                                        // fit ends the pull, so the tag order across rows is kept.
                                        if (tag.width + currentRow.width + tagPadding.x > rowMaxWidth)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            tagTran.parent = currentRow.content.transform;
                                            var width = tag.width + tagPadding.x * 2;
                                            currentRow.width += width;
                                            rowToFix.width -= width;
                                            isPositionChanged = true;
                                        }
                                    }
                                }
                            }

                            currentRow.content.Reposition();

                            if (isPositionChanged == false)
                            {
                                break;
                            }
                        }
                    }

                    break;
                }
            }

            // Bookkeeping and destruction happen after repacking, which has already detached the
            // tag from its row.
            tagList.Remove(tagToRemove);
            existingTagDatas.Remove(tagToRemove.tag);
            Destroy(tagToRemove.gameObject);

            if (countLabel != null)
            {
                countLabel.text = string.Format("({0} tags total)", tagList.Count);
            }
        }

        /// <summary>
        /// Resets the input and the scroll, hides view-more by moving it under this object, and
        /// destroys every tag and row. It leaves one fresh empty row as currentRow.
        /// </summary>
        public void Clear()
        {
            if (inputField)
            {
                inputField.value = "";
            }

            if (draggablePanel)
            {
                draggablePanel.ResetPosition();
            }

            if (viewMoreButton != null)
            {
                viewMoreButton.transform.parent = transform;
                viewMoreButton.SetActive(false);
            }

            foreach (TagButton tagButton in tagList)
            {
                // Tags are detached before Destroy so the old rows' child lists no longer contain
                // them during the rest of this frame.
                tagButton.transform.parent = tagButton.transform.parent.parent;
                Destroy(tagButton.gameObject);
            }

            tagList.Clear();
            foreach (FlowRow aFlowRow in flowRows)
            {
                Destroy(aFlowRow.content.gameObject);
            }

            flowRows.Clear();
            flowRows.Add(CreateNewFlowRow());

            // AddTagButton may still be a child of a destroyed row. Because Destroy completes at
            // the end of the frame, moving it into the new row here keeps it from being destroyed
            // along with the old one.
            if (AddTagButton != null)
            {
                AddTagButton.transform.parent = currentRow.content.transform;
            }
        }

        public void OnSubmit()
        {
            OnSubmitTags(true);
        }

        public void OnNewTagTextChanged()
        {
            ResizeBackround();
        }

        /// <summary>
        /// Called as the typed text changes. The wrap check uses dynamicWidth from the previous
        /// change, then the width is recomputed. Past the row cap, the typed-tag object is
        /// destroyed; otherwise it moves to a new row.
        /// </summary>
        private void ResizeBackround()
        {
            if (dynamicWidth + currentRow.width + tagPadding.x > rowMaxWidth)
            {
                //if reached maxRowCount
                if (maxRowCount != 0 && flowRows.Count >= maxRowCount)
                {
                    Destroy(dynamicTag);

                    if (isShapeExplorer && isMyTagsFlow)
                    {
                        currentRow.content.Reposition();
                    }

                    return;
                }
                else
                {
                    if (isShapeExplorer && isMyTagsFlow)
                    {
                        // The add button is detached before the new row is created and attached
                        // after the typed tag, so it ends up after the typed tag in the new row.
                        AddTagButton.transform.parent = parentObject.transform;
                        flowRows.Add(CreateNewFlowRow());
                        dynamicTag.transform.parent = currentRow.content.transform;
                        AddTagButton.transform.parent = currentRow.content.transform;
                    }
                    else
                    {
                        flowRows.Add(CreateNewFlowRow());
                        dynamicTag.transform.parent = currentRow.content.transform;
                    }
                }
            }

            float newWidth = inputField.label.width;

            // Example: a label width of 100 gives 130. A label width of 200 gives 230, which
            // exceeds 216, so the label is clamped to 186 and dynamicWidth becomes 216.
            dynamicWidth = newWidth + padding * 2;

            if (dynamicWidth > rowMaxWidth)
            {
                inputField.label.overflowMethod = UILabel.Overflow.ClampContent;
                inputField.label.width = (int) rowMaxWidth - padding * 2;
                dynamicWidth = rowMaxWidth;
            }

            newTagBG.SetDimensions((int) dynamicWidth, newTagBG.height);

            if (isShapeExplorer)
            {
                currentRow.content.Reposition();
            }
        }

        /// <summary>
        /// Only acts in EditMode. It reads the raw text from SL_NGUIInput, treats spaces as commas
        /// and splits on commas with empty entries dropped. So "red  blue,green" gives red, blue
        /// and green.
        /// </summary>
        private void OnSubmitTags(bool saveChanges)
        {
            if (clickBehaviour == Tag.enuClickBehaviour.EditMode)
            {
                string[] tagsToAdd = inputField.gameObject.GetComponent<SL_NGUIInput>().textBeforeFixes.Replace(' ', ',').Split(new char[] {','}, System.StringSplitOptions.RemoveEmptyEntries);
                int numTagsAdded = 0;
                string badWord = "";
                bool changeTagsInMyWorksheets = false;
                List<DataModel.DataModelTag> tagsToSave = new List<DataModel.DataModelTag>();

                // Check for new entries
                foreach (string tag in tagsToAdd)
                {
                    // A token starting with '_' is rejected: the input is cleared and a popup is
                    // shown a couple of frames later.
                    if (tag[0] == '_')
                    {
                        StartCoroutine(ShowDisallowedPopupMessage());
                        UIInput.current.value = "";
                    }
                    else
                    {
                        string formattedTag = ValidateTag(tag);
                        // Tokens of one character or fewer after cleaning are dropped silently.
                        if (formattedTag.Length > 1)
                        {
                            // For mesh items, reserved keywords are skipped; only the last one
                            // found is remembered, for the popup.
                            if (itemType == EnuItemType.Mesh &&
                                System.Array.IndexOf(reservedKeywordsForMeshes, formattedTag) >= 0)
                            {
                                badWord = formattedTag;
                            }
                            else
                            {
                                DataModel.DataModelTag aDataModelTag = new DataModel.DataModelTag();
                                aDataModelTag.text = formattedTag;
                                aDataModelTag.userID = SocialManager.Instance.m_nUserID;
                                aDataModelTag.languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
                                numTagsAdded++;
                                tagsToSave.Add(aDataModelTag);
                            }
                        }
                    }
                }

                if (changeTagsInMyWorksheets == true)
                {
                    ShapePanelManager.Instance.RefreshUserCategories();
                }

                // Check if no new entries
                if (numTagsAdded == 0)
                {
                    GameObject newPanel = null;

                    if (badWord != "")
                    {
                        //Show a pop up to notify of the  found reserved keyword
                        LanguageManager gameLang = LanguageManager.Instance;

                        newPanel = PopupManager.Instance.ShowInfoPopup(
                            gameLang.GetTextValue("PopupTitle71"),
                            gameLang.GetTextValue("PopupContent91")
                                .Replace("<arg>", badWord),
                            gameLang.GetTextValue("ButtonOk"),
                            null, "", PopupType.message);
                    }
                    else
                    {
                        // Show a pop up to notify of invalid tags
                        LanguageManager gameLang = LanguageManager.Instance;

                        newPanel = PopupManager.Instance.ShowInfoPopup(
                            gameLang.GetTextValue("PopupTitle71"),
                            gameLang.GetTextValue(
                                "PopupContent58"),
                            gameLang.GetTextValue("ButtonOk"),
                            null, "", PopupType.message);
                    }

                    if (newPanel != null)
                    {
                        if (newPanel.GetComponent<UIPanel>() == null)
                        {
                            newPanel.AddComponent<UIPanel>();
                        }

                        newPanel.GetComponent<UIPanel>().depth = 9;
                    }
                }
                else
                {
                    // At least one tag was accepted, so the typed-tag background is hidden.
                    dynamicTag.SetActive(false);
                }

                // The condition comes down to itemType == Mesh. New tags are added to the selected
                // mesh unless TagExists finds them, and the metadata is saved. The full split
                // token array, including rejected tokens, is then passed to
                // ValidateAndAddMeshTags. Points are awarded only when the device is connected.
                if (saveChanges && itemType != EnuItemType.None && itemType == EnuItemType.Mesh)
                {
                    DataModelMesh selectedMesh = ShapeExplorer.Instance.GetSelectedShape();

                    foreach (DataModel.DataModelTag dataModelTag in tagsToSave)
                    {
                        if (DesignActionHelper.TagExists(selectedMesh.tagDatas, dataModelTag) == false)
                        {
                            selectedMesh.tagDatas.Add(dataModelTag);
                        }
                    }
                    
                    selectedMesh.SaveMetadata(false);
                    SocialManager.Instance.ValidateAndAddMeshTags(selectedMesh, tagsToAdd);
                    if (SocialManager.Instance.m_bIsConnectedToInternet)
                        SocialManager.Instance.AwardPoints("tag_shape");

                    if (isShapeExplorer)
                    {
                        currentRow.content.Reposition();
                    }
                }
            }
        }

        /// <summary>
        /// Runs up to the first yield inside StartCoroutine, so this popup opens two frames after
        /// OnSubmitTags has finished, including after any popup it showed.
        /// </summary>
        IEnumerator ShowDisallowedPopupMessage()
        {
            yield return null;
            yield return null;
            LanguageManager gameLang = LanguageManager.Instance;

            PopupManager.Instance.ShowInfoPopup(
                gameLang.GetTextValue("PopupTitleInvalidTag"),
                gameLang.GetTextValue("PopupContentInvalidTag"),
                gameLang.GetTextValue("ButtonOk"),
                null, "", PopupType.message);
        }

        /// <summary>
        /// Removes tab, newline, carriage return, space and comma characters and keeps everything
        /// else unchanged, so "a b,c" becomes "abc".
        /// </summary>
        private string ValidateTag(string sTag)
        {
            System.Text.StringBuilder formattedTag = new System.Text.StringBuilder();
            for (int i = 0; i < sTag.Length; i++)
            {
                char c = sTag[i];
                switch (c)
                {
                    case '\t':
                    case '\n':
                    case '\r':
                    case ' ':
                    case ',':
                        break;

                    default:
                        formattedTag.Append(c);
                        break;
                }
            }

            return formattedTag.ToString();
        }

        /// <summary>
        /// Trailing spaces are trimmed first so exactly one space separates the tags: "red  " plus
        /// "blue" gives "red blue".
        /// </summary>
        public void AddToInput(string sTag)
        {
            string text = inputField.value.TrimEnd(' ');
            if (text != "")
            {
                text = text + " " + sTag;
            }
            else
            {
                text = sTag;
            }

            inputField.value = text;
        }

        /// <summary>
        /// Removes sTag only as a whole token bounded by spaces, commas, the start or the end.
        /// Delimiters are merged, so removing "blue" from "red blue green" gives "red green".
        /// </summary>
        public void RemoveFromInput(string sTag)
        {
            string text = inputField.value.Replace(" " + sTag + " ", " ")
                .Replace("," + sTag + " ", ",")
                .Replace(" " + sTag + ",", ",")
                .Replace("," + sTag + ",", ",");
            if (text == sTag)
            {
                text = "";
            }
            else
            {
                if (text.StartsWith(sTag + " ") || text.StartsWith(sTag + ","))
                {
                    text = text.Remove(0, sTag.Length + 1);
                }

                if (text.EndsWith(" " + sTag) || text.EndsWith("," + sTag))
                {
                    text = text.Remove(text.Length - sTag.Length - 1, sTag.Length + 1);
                }
            }

            inputField.value = text;
        }

        /// <summary>
        /// width is the sum of item widths plus 2 * tagPadding.x per item, kept by hand rather than
        /// measured from the table.
        /// </summary>
        private class FlowRow
        {
            public UITable content;
            public float width;
        }
    }
}
