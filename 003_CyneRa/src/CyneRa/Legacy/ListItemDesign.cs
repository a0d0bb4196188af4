/*
 * Shows a design's title, with surrounding whitespace trimmed, after the base class records the
 * data and index. The data must be a DesignInfo.
 */
using TMPro;
using SuperScrollView;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class ListItemDesign : MEListItem
    {
        //reference to the title text
        public TextMeshProUGUI titleText;

        public override void SetItemData(object data, int itemIndex)
        {
            base.SetItemData(data, itemIndex);
            DesignInfo designInfo = data as DesignInfo;
            titleText.text = designInfo.title.Trim();
        }
    }
}
