/*
 * Shows a message popup configured by the SketchMessageInfoContainer passed to SetData: Mode picks
 * OK or Yes/No buttons, and a URL replaces them with a play-video or open-link button. Each button
 * click runs the matching callback from the container and then hides the popup. The container is
 * kept in _messageInfo so that later clicks can reach its callbacks and URL.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using CyneRa.Legacy;
using Custom.Tool;
using CyneRa.UI;

namespace Sketch.UI
{
    public class SketchMessagePopupUI : UIPopupExtension
    {
        [SerializeField] private TextMeshProUGUI _headerText = default;
        [SerializeField] private TextMeshProUGUI _messageText = default;
        [SerializeField] private GameObject _LinkButtonPanel = default;
        [SerializeField] private Button _PlayVideoBtn = default;
        [SerializeField] private Button _DisplayURLBtn = default;
        [SerializeField] private Button _OKBtn = default;        
        [SerializeField] private Button _YesBtn = default;
        [SerializeField] private Button _NoBtn = default;

        private SketchMessageInfoContainer _messageInfo;
        
        public override void Awake()
        {
            base.Awake();
        }

        public override void Start()
        {
            base.Start();
            // The numbers passed here are the cases in OnBtnClicked: 0 runs OnOKAction, 1 runs
            // OnYesAction and 2 runs OnNoAction.
            _OKBtn.onClick.AddListener(() =>
            {
                OnBtnClicked(0);
            });
            _YesBtn.onClick.AddListener(() =>
            {
                OnBtnClicked(1);
            });
            _NoBtn.onClick.AddListener(() =>
            {
                OnBtnClicked(2);
            });
            _PlayVideoBtn.onClick.AddListener(() =>
            {
                OnPlayVideo();
            });
            _DisplayURLBtn.onClick.AddListener((() =>
            {
                OnShowURL();
            }));
        }

        public override void SetData(object dataObj)
        {
            // Data of any other type becomes null, and ConfigurePopupMode then leaves every button
            // hidden.
            _messageInfo = dataObj as SketchMessageInfoContainer;
            ConfigurePopupMode(_messageInfo);
            SetTextDisplay(_messageInfo);
        }

        private void SetTextDisplay(SketchMessageInfoContainer textInfo)
        {
            SetLocalisedTextDisplay(_headerText, textInfo.TitleTextLocalised);
            SetLocalisedTextDisplay(_messageText, textInfo.BodyTextLocalised);
        }

        private void ResetAllBtns()
        {
            // The OK, Yes and No buttons are shown and hidden through their parent objects, while
            // the two link buttons are toggled directly.
            _OKBtn.transform.parent.gameObject.SetActive(false);
            _YesBtn.transform.parent.gameObject.SetActive(false);
            _NoBtn.transform.parent.gameObject.SetActive(false);
            _LinkButtonPanel.SetActive(false);
            _DisplayURLBtn.gameObject.SetActive(false);
            _PlayVideoBtn.gameObject.SetActive(false);
        }

        private void ConfigurePopupMode(SketchMessageInfoContainer textInfo)
        {
            ResetAllBtns();
            
            if(textInfo == null)
            {
                return;
            }
            
            // Mode values other than 0 and 1 show none of these buttons.
            switch (textInfo.Mode)
            {
                case 0:
                    _OKBtn.transform.parent.gameObject.SetActive(true);
                    break;
                
                case 1:
                    _YesBtn.transform.parent.gameObject.SetActive(true);
                    _NoBtn.transform.parent.gameObject.SetActive(true);
                    break;
            }

            // Without a URL, the Mode buttons stay as set above.
            if (string.IsNullOrEmpty(textInfo.URL))
            {
                return;
            }

            // The .mp4 check comes first, so an http address ending in .mp4 gets the play-video
            // button rather than the open-link one; a URL matching neither check keeps the Mode
            // buttons.
            if (textInfo.URL.Contains(".mp4"))
            {
                // ResetAllBtns runs again to hide the Mode buttons just shown, leaving the link
                // button as the only button.
                ResetAllBtns();
                HideOnClickOverlay = true;
                _LinkButtonPanel.SetActive(true);
                _PlayVideoBtn.gameObject.SetActive(true);
            }
            else if (textInfo.URL.Contains("http"))
            {
                ResetAllBtns();
                HideOnClickOverlay = true;
                _LinkButtonPanel.SetActive(true);
                _DisplayURLBtn.gameObject.SetActive(true);
            }
        }

        void OnBtnClicked(int type)
        {
            switch (type)
            {   
                case 0: //OKBtn
                    _messageInfo.OnOKAction?.Invoke();
                    break;
                case 1: //Yes
                    _messageInfo.OnYesAction?.Invoke();
                    break;
                case 2: //No
                    _messageInfo.OnNoAction?.Invoke();
                    break;
            }
            
            // The callback runs before Hide, and a null callback is skipped, so the popup closes
            // either way.
            Hide();
        }

        void OnPlayVideo()
        {
            Hide();
            // The URL is passed unchanged as data to the popup that PopupGenerator opens under the
            // name UnityVideoPlayPopup.
            PopupGenerator.ShowViewPopup("UnityVideoPlayPopup", _messageInfo.URL);
        }

        void OnShowURL()
        {
            Hide();
            // Application.OpenURL hands the address to the operating system to open.
            Application.OpenURL(_messageInfo.URL);
        }
    }
}
