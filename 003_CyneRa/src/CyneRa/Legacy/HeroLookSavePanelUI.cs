/*
 * Shows the panel where the player names a hero look and chooses whether it is for sale, then
 * hands the name, sell type and price to the hero editor. InitUI opens the panel and fills it from
 * a price info object. Start wires the next, close and detail-close buttons. The two public
 * listeners switch between for-sale and not-for-sale. The panel keeps the price info from the last
 * InitUI call, so InitUI must run before the set-price listener or the next button is used.
 */
using UnityEngine;
using DataModel;
using CyneRa.Legacy;
using SmartLocalization;

namespace CyneRa.Legacy
{
    public class HeroLookSavePanelUI : MonoBehaviour
    {
        #region Public

        public UIInput designNameInput;
        /// <summary>
        /// InitUI sets this from the price info, the two listeners then change it, and the next
        /// button passes it to the editor.
        /// </summary>
        public SellType SellType { get; private set; }

        #endregion

        #region Serialized

        [SerializeField] private GameObject _panelRoot;
        [SerializeField] private UIButton _nextBtn;

        [SerializeField] private GameObject notForSaleSelected, forSaleSelected;

        [SerializeField] private UILabel _totalPriceLabel;

        [SerializeField] private UIButton _detailBtn;
        [SerializeField] private HeroLookDetailPanelUI _detailPanel;

        [SerializeField] private UIButton _closeBtn;
        [SerializeField] private System.Collections.Generic.List<UIButton> _closeDetailBtns;
        #endregion

        #region Private

        /// <summary>
        /// Set by InitUI and read without a null check by OnSetPriceListener and
        /// OnNextBtnClickListener.
        /// </summary>
        private HeroLookPriceInfo _cachedPriceInfo;

        #endregion

        private void Start()
        {
            foreach (var btn in _closeDetailBtns)
            {
                // Every detail-close button only hides the detail panel; the save panel stays
                // open.
                EventDelegate.Set(btn.onClick, HideDetailPanel);
            }
            EventDelegate.Set(_nextBtn.onClick, OnNextBtnClickListener);
            EventDelegate.Set(_closeBtn.onClick, CloseHeroLookSavePanel);
        }

        public void InitUI(HeroLookPriceInfo priceInfo)
        {
            // If any part is not for sale there is no total to show, so the label shows "-"
            // instead of the number.
            _totalPriceLabel.text = priceInfo.hasNotForSalePart ? "-" : priceInfo.totalPrice.ToString();

            _detailPanel.gameObject.SetActive(false);
            // EventDelegate.Set replaces the earlier handler, so calling InitUI again does not
            // stack handlers; the lambda keeps this call's priceInfo for the detail panel.
            EventDelegate.Set(_detailBtn.onClick, () =>
            {
                OpenDetailPanel(priceInfo);
            });
            _cachedPriceInfo = priceInfo;

            _panelRoot.SetActive(true);

            // The default choice follows the price info: any part that is not for sale forces
            // NotForSale, otherwise ForSale.
            if(priceInfo.hasNotForSalePart)
            {
                SellType = SellType.NotForSale;
            }
            else
            {
                SellType = SellType.ForSale;
            }

            forSaleSelected.SetActive(SellType == SellType.ForSale);
            notForSaleSelected.SetActive(SellType == SellType.NotForSale);
        }

        public void OnNotForSaleListener()
        {
            SellType = SellType.NotForSale;
            forSaleSelected.SetActive(false);
            notForSaleSelected.SetActive(true);
        }
        public void OnSetPriceListener()
        {
            // When a part is not for sale, switching to for-sale is refused with a popup and
            // SellType stays as it was.
            if (_cachedPriceInfo.hasNotForSalePart)
            {
                var languageManager = LanguageManager.Instance;

                PopupManager.Instance.ShowInfoPopup(
                    languageManager.GetTextValue("PopupTitleStlDownload"),
                    languageManager.GetTextValue("PopupNotForSaleDescription"),
                    languageManager.GetTextValue("ButtonOk"),
                    null, "", PopupType.message);
                return;
            }

            SellType = SellType.ForSale;
            notForSaleSelected.SetActive(false);
            forSaleSelected.SetActive(true);
        }
        private void OnNextBtnClickListener()
        {
            HeroEditor.Instance.savingLook = true;

            // The cached total price is passed even when SellType is NotForSale.
            HeroEditor.Instance.OnHeroLookSaveNextBtnClickListener(designNameInput.value, SellType, _cachedPriceInfo.totalPrice);
            HideDetailPanel();
            CloseHeroLookSavePanel();
        }

        private void OpenDetailPanel(HeroLookPriceInfo priceInfo)
        {
            _detailPanel.gameObject.SetActive(true);
            _detailPanel.InitUI(priceInfo);
        }

        private void HideDetailPanel()
        {
            _detailPanel.gameObject.SetActive(false);
        }

        private void CloseHeroLookSavePanel()
        {
            _panelRoot.SetActive(false);
        }
    }
}
