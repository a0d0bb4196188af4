/*
 * Fills a price breakdown panel from a HeroLookPriceInfo. Each part mesh becomes a row, with its
 * cost in the "my" column when the current user owns it and in the "other" column otherwise. Rows
 * are followed by a separator row and a totals row, and the background grows with the number of
 * parts.
 */
using UnityEngine;
using SmartLocalization;

namespace CyneRa.Legacy
{

    public class HeroLookDetailPanelUI : MonoBehaviour
    {
        [SerializeField] private GameObject _partPricePrefab;
        [SerializeField] private UILabel _titleTotalPrice;
        [SerializeField] private UIGrid _priceGrid;
        [SerializeField] private UISprite _background;

        public void InitUI(HeroLookPriceInfo priceInfo)
        {
            // Clears rows from any earlier call so repeated InitUI calls do not stack rows.
            NGUITools.DestroyChildren(_priceGrid.transform);

            int mySoloParts = 0;
            int otherParts = 0;
            int totalPriceToCalculate = 0;

            foreach (var dataModelMesh in priceInfo.partsInfo)
            {
                var partPriceItem =
                    NGUITools.AddChild(_priceGrid.gameObject, _partPricePrefab).GetComponent<HeroLookPartPriceItem>();
                // Parts with ownerID −1 show a price of "0" and add nothing to either total.
                if (dataModelMesh.ownerID != -1)
                {
                    if (dataModelMesh.ownerID != SocialManager.Instance.m_nUserID)
                    {
                        partPriceItem.InitPriceItem(
                            string.IsNullOrEmpty(dataModelMesh.GetLocalisedName()) ? LanguageManager.Instance.GetTextValue("DetailsPanel31") : dataModelMesh.GetLocalisedName(),
                            "-",
                            dataModelMesh.cost.ToString());
                        otherParts += dataModelMesh.cost;
                    }
                    else
                    {
                        partPriceItem.InitPriceItem(
                            string.IsNullOrEmpty(dataModelMesh.GetLocalisedName()) ? LanguageManager.Instance.GetTextValue("DetailsPanel31") : dataModelMesh.GetLocalisedName(),
                            dataModelMesh.cost.ToString(),
                            "-");
                        mySoloParts += dataModelMesh.cost;
                    }
                }
                else
                {
                    partPriceItem.InitPriceItem(dataModelMesh.GetLocalisedName(), "-", "0");
                }
            }
            // The title shows both columns added together; with own parts costing 4 and others'
            // parts 6 it reads 10.
            totalPriceToCalculate = otherParts + mySoloParts ;
            _titleTotalPrice.text = totalPriceToCalculate.ToString();
            NGUITools.AddChild(_priceGrid.gameObject, _partPricePrefab).GetComponent<HeroLookPartPriceItem>()
                .InitPriceItem("-", "-", "-");
            NGUITools.AddChild(_priceGrid.gameObject, _partPricePrefab).GetComponent<HeroLookPartPriceItem>()
                .InitPriceItem(LanguageManager.Instance.GetTextValue("HeroLookSavePanel_Total"),mySoloParts.ToString(),otherParts.ToString());
            
            _priceGrid.Reposition();
            // Grows by 19 per part from a base of 255, so three parts give 312.
            var height = 255 + priceInfo.partsInfo.Count * 19;
            _background.height = height;
        }
    }
}
