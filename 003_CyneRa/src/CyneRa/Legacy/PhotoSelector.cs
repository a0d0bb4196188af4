/*
 * Drives one photo tile for the currently selected design. SetPhotoInfo binds a PhotoInfo,
 * subscribes to its change event and starts a thumbnail download; OnPhotoChanged then draws
 * whatever thumbnail the info holds, cropped to fill the tile. OnPress, OnDrag and Update together
 * tell a tap from a drag or a long hold. A tap while the plus sprite shows opens an upload prompt,
 * and any other tap starts a high-resolution download. Accept and remove buttons send requests
 * through SocialManager, and Reset undoes the binding so the tile can be reused.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class PhotoSelector : MonoBehaviour
    {
        public PhotoInfo photoInfo;
        public UITexture textureObject;
        public UISprite backgroundSprite;
        public UISprite plusSprite;
        public UISprite selectionSprite;
        public GameObject acceptButton;
        public GameObject removeButton;

        /// <summary>
        /// Tap-detection state, set on press and cleared on release. dragged turns true once the
        /// touch moves more than 10 screen units from the press point, and Update clears isPressed
        /// after a one-second hold.
        /// </summary>
        private bool isPressed;
        private Vector2 mouseDownLocation;
        /// <summary>
        /// Squared (to 100) and compared with the squared distance from the press point, so no
        /// square root is needed.
        /// </summary>
        private static float MAX_DRAG_THRESHOLD_FOR_TAP = 10;
        private bool dragged;
        private float timePressed;
        private static float MAX_TIME_FOR_TAP = 1;

        public LoadingIndicator loadingIndicator;

        private void Awake()
        {

            // Click handlers are hooked once here; a button that is not assigned is skipped.
            if (removeButton != null)
            {
                UIEventListener.Get(removeButton).onClick += OnRemoveButtonClicked;
            }
            if (acceptButton != null)
            {
                UIEventListener.Get(acceptButton).onClick += OnAcceptButtonClicked;
            }
        }

        /// <summary>
        /// Removes the handler so the PhotoInfo does not keep calling into a destroyed tile.
        /// </summary>
        private void OnDestroy()
        {
            if (photoInfo != null)
            {
                photoInfo.onPhotoChangedE -= OnPhotoChanged;
            }
        }

        /// <summary>
        /// Only adds a handler, and Reset is what removes it, so a tile should be Reset before it
        /// gets another PhotoInfo; otherwise it stays subscribed to both.
        /// </summary>
        public void SetPhotoInfo(PhotoInfo info)
        {
            photoInfo = info;
            photoInfo.onPhotoChangedE += OnPhotoChanged;

            // Load thumbnail straight away
            if (photoInfo.photoThumbnail == null && !string.IsNullOrEmpty(info.thumbnailUrl))
            {
                // Starts the thumbnail download only when no thumbnail is cached and a URL exists.
                // The coroutine runs on MakerAssets, so that object owns it rather than this tile.
                // OnPhotoChanged hides the spinner once a thumbnail is present.
                MakerAssets.Instance.StartCoroutine(SocialManager.Instance.LoadTextureWWW(photoInfo.thumbnailUrl, photoInfo.photoUID.ToString(), DesignManager.Instance.selectedDesign.globalUID, false, true, true));
                ShowLoadingIndicator();
            }

            // Check if already loaded
            OnPhotoChanged();

            // Check accept and decline
            if (photoInfo != null && photoInfo.isAccepted == false && DesignManager.Instance.selectedDesign.authorID == SocialManager.Instance.m_nUserID)
            {
                acceptButton.SetActive(true);
                removeButton.SetActive(true);
            }

        }

        private void Update()
        {
            // A hold longer than MAX_TIME_FOR_TAP without dragging cancels the tap, so the release
            // does nothing.
            if (dragged == false && isPressed == true && Time.time - timePressed > MAX_TIME_FOR_TAP)
            {
                isPressed = false; // they're holding for too long, they want to scroll
            }
        }

        /// <summary>
        /// Unbinds the info and returns the tile to its empty look: background shown, and texture,
        /// plus sprite, selection and both buttons hidden.
        /// </summary>
        public void Reset()
        {
            if (photoInfo != null)
            {
                photoInfo.onPhotoChangedE -= OnPhotoChanged;
                photoInfo = null;
            }

            HideLoadingIndicator();
            textureObject.mainTexture = null;
            textureObject.enabled = false;
            backgroundSprite.enabled = true;
            plusSprite.enabled = false;
            selectionSprite.enabled = false;
            acceptButton.SetActive(false);
            removeButton.SetActive(false);
        }

        private void OnPress(bool pressed)
        {
            if (pressed == true)
            {
                isPressed = true;
                mouseDownLocation = UICamera.currentTouch.pos;
                timePressed = Time.time;
            }
            else
            {

                // A tap needs isPressed still set, meaning no long hold, and no drag; both flags
                // are cleared after every release.
                if (dragged == false && isPressed == true)
                {

                    // The popup is given this GameObject and the ChooseImage name as its callback.
                    if (plusSprite.enabled == true)
                    {
                        // they tapped without drag
                        var lm = SmartLocalization.LanguageManager.Instance;

                        PopupManager.Instance.ShowYesNoPopup(lm.GetTextValue("InfoLincense3DPrint").ToUpper(), lm.GetTextValue("PopupContentImageUpload"), lm.GetTextValue("ButtonOk"), lm.GetTextValue("ButtonCancel"), gameObject, nameof(ChooseImage), PopupType.upload_image);
                    }
                    else
                    {
                        // Lazy load hi res image
                        if (photoInfo != null && photoInfo.photoHiRes == null && !string.IsNullOrEmpty(photoInfo.photoUrl))
                        {
                            MakerAssets.Instance.StartCoroutine(SocialManager.Instance.LoadTextureWWW(photoInfo.photoUrl, photoInfo.photoUID.ToString(), DesignManager.Instance.selectedDesign.globalUID, false, false, true));
                        }
                    }
                }

                isPressed = false;
                dragged = false;
            }
        }

        /// <summary>
        /// Opens the photo file input only when the popup passes true.
        /// </summary>
        public void ChooseImage(bool displayBrowser)
        {
            if (displayBrowser)
            {
                MakerAssets.Instance.StartCoroutine(MakerAssets.Instance.ShowFileInput(FileInputType.Photo, 0));
            }
        }

        private void OnDrag(Vector2 delta)
        {

            if (isPressed == true && dragged == false)
            {

                // Example: a move of 6 and 8 gives 36 + 64 = 100, which is not over 100, so it is
                // still a tap; a move of 7 and 8 gives 113 and marks a drag.
                float diffX = mouseDownLocation.x - UICamera.currentTouch.pos.x;
                float diffY = mouseDownLocation.y - UICamera.currentTouch.pos.y;
                float diffSquared = diffX * diffX + diffY * diffY;

                // check if they dragged too much to be considered a press
                if (diffSquared > (MAX_DRAG_THRESHOLD_FOR_TAP * MAX_DRAG_THRESHOLD_FOR_TAP))
                {
                    dragged = true;
                }

            }

        }

        /// <summary>
        /// Checks login, then connectivity, then that a design is selected, and shows an info popup
        /// for the first two failures. The request names HandleSocialEvents as the object to
        /// receive the reply.
        /// </summary>
        private void OnRemoveButtonClicked(GameObject go)
        {
            if (SocialManager.IsLoggedIn == true)
            {
                if (SocialManager.IsConnectedToInternet == true)
                {
                    if (DesignManager.Instance.selectedDesign != null)
                    {
                        SocialManager.Instance.RemoveDesignPhoto(DesignManager.Instance.selectedDesign.globalUID, photoInfo.photoUID, HandleSocialEvents.Instance.gameObject);
                    }
                }
                else
                {
                    var lm = SmartLocalization.LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle66"), lm.GetTextValue("ConnectionError"), lm.GetTextValue("ButtonOk"));
                }
            }
            else
            {
                var lm = SmartLocalization.LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle66"), lm.GetTextValue("PopupContent8"), lm.GetTextValue("ButtonOk"));
            }
        }

        private void OnAcceptButtonClicked(GameObject go)
        {
            // Both buttons are hidden at once, before the request goes out.
            acceptButton.SetActive(false);
            removeButton.SetActive(false);

            if (DesignManager.Instance.selectedDesign != null)
            {
                SocialManager.Instance.AcceptDesignPhoto(DesignManager.Instance.selectedDesign.globalUID, photoInfo.photoUID, HandleSocialEvents.Instance.gameObject);
            }
        }

        private void OnPhotoChanged()
        {
            if (photoInfo != null)
            {
                textureObject.mainTexture = photoInfo.photoThumbnail;
                if (textureObject.mainTexture != null)
                {
                    textureObject.name = "PhotoSelector PhotoImage:" + photoInfo.photoUID + " w: " + textureObject.mainTexture.width + " h: " + textureObject.mainTexture.height;
                    textureObject.enabled = true;
                    backgroundSprite.enabled = false;
                    HideLoadingIndicator();

                    // Ratios of tile size to texture size. If either exceeds 1, the texture is
                    // smaller than the tile on that axis, so both are divided by the larger ratio:
                    // that one becomes 1 and the other becomes the visible fraction. Example: a
                    // 200x100 tile with a 100x100 texture gives 2 and 1, then 1 and 0.5, so uvRect
                    // (0, 0.25, 1, 0.5) shows the full width and the middle half of the height.
                    float xStep = (float)textureObject.width / textureObject.mainTexture.width;
                    float yStep = (float)textureObject.height / textureObject.mainTexture.height;

                    if (xStep > 1f || yStep > 1)
                    {
                        if (xStep > yStep)
                        {
                            yStep = yStep / xStep;
                            xStep = 1f;
                        }
                        else
                        {
                            xStep = xStep / yStep;
                            yStep = 1f;
                        }
                    }

                    // The rect is always centred. With both ratios at or below 1, for example a
                    // 100x100 tile on a 400x200 texture, the steps 0.25 and 0.5 give (0.375, 0.25,
                    // 0.25, 0.5), a centred patch at one texel per tile unit.
                    textureObject.uvRect = new Rect((0.5f) * (1 - xStep), (0.5f) * (1 - yStep), xStep, yStep);
                }

                // A selected tile also sends the new image to the SelectedGalleryItem view.
                if (selectionSprite.enabled == true)
                {
                    SelectedGalleryItem.Instance.RefreshPhotoImage(photoInfo);
                }
            }
        }

        public void HideLoadingIndicator()
        {
            if (loadingIndicator)
            {
                loadingIndicator.gameObject.SetActive(false);
            }
        }

        public void ShowLoadingIndicator()
        {
            if (loadingIndicator != null)
            {
                loadingIndicator.gameObject.SetActive(true);
            }
        }
    }
}
