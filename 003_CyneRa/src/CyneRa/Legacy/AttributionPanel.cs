/*
 * Shows a design's author and the other users who edited copies of it, with every name clickable.
 * Show fills in the author line, restores the background heights saved in Awake and asks the
 * social service for the design hierarchy. It passes this object, so the answer arrives through
 * HandleReplies. HandleReplies adds one label per qualifying editor and grows the backgrounds to
 * fit. Hide destroys those labels and clears the author click handlers, so the next Show starts
 * empty. Clicking any name runs SelectUser.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class AttributionPanel : MonoBehaviour, IMessageReplyHandler
    {
        public int editedByLimit;
        public UISprite[] bgSprites;
        public UILabel authorLabel;
        public GameObject editedByPrefab;
        public UIGrid editedByGrid;
        public GameObject loadingIndicator;
        public GameObject overlay;

        const int _gap = 24;

        /// <summary>
        /// Heights the sprites have in the scene, captured once so each Show can undo the growth
        /// added by the previous reply.
        /// </summary>
        int[] _defaultHeights;
        void Awake() {
            _defaultHeights = new int[bgSprites.Length];
            for (int i = 0; i < bgSprites.Length; i++) {
                _defaultHeights[i] = bgSprites[i].height;
            }
        }

        public void Show(DesignInfo designInfo) {
            base.gameObject.SetActive(true);
            
            authorLabel.text = designInfo.baseParentAuthorName;
            // The delegate finds SelectUser by name and fills its two parameter slots in order. A
            // click then calls SelectUser(baseParentAuthorID, baseParentAuthorName).
            EventDelegate ev = new EventDelegate(this, "SelectUser");
            EventDelegate.Parameter param = ev.parameters[0];
            param.value = designInfo.baseParentAuthorID;
            param = ev.parameters[1];
            param.value = designInfo.baseParentAuthorName;
            authorLabel.GetComponent<UIButton>().onClick.Add (ev);
            
            for (int i = 0; i < bgSprites.Length; i++) {
                bgSprites[i].height = _defaultHeights[i];
            }
            
            loadingIndicator.SetActive(true);
            
            // The request is asynchronous, so the spinner stays on until HandleReplies runs.
            // editedByLimit is forwarded as the request's limit.
            SocialManager.Instance.GetDesignHeirarchy(designInfo.globalUID, editedByLimit, base.gameObject);   
            
            if (overlay != null) {
                overlay.SetActive(true);
            }
        }

        public void Hide() {
            for (int i = editedByGrid.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(editedByGrid.transform.GetChild(i).gameObject);
            }
            
            // Without this clear, each Show would stack another SelectUser delegate on the same
            // button.
            authorLabel.GetComponent<UIButton>().onClick.Clear();
            
            base.gameObject.SetActive(false);
            
            if (overlay != null) {
                overlay.SetActive(false);
            }
        }

        public void HandleReplies(Dictionary<string, System.Object> aData) {
            loadingIndicator.SetActive(false);
            
            // A zero result only hides the spinner and leaves the grid empty with default heights.
            if((int)aData["result"] != 0) {
                string baseDesignUid = (string)aData["baseDesignUid"];
                Dictionary< string, System.Object>[] heirarchy = (Dictionary<string, object>[])aData["heirarchy"];
                
                int rowCount = 1;
                string uid;
                for (int i = 0; i < heirarchy.Length; i++) {
                    Dictionary< string, System.Object> designInfo = heirarchy[i];
                    
                    uid = (string)designInfo["uid"];
                    if (uid != baseDesignUid) {
                        
                        int userID = Int32.Parse((string)designInfo["user_id"]);
                        
                        // Skips the signed-in user and the selected design's base author, who
                        // already appears in the author label. A user who made several copies gets
                        // one label per copy.
                        if(userID != SocialManager.Instance.m_nUserID && DesignManager.Instance.selectedDesign.baseParentAuthorID != userID) {
                            
                            string userName = (string)designInfo["username"];
                            
                            Debug.LogFormat("clone {0} by {1}... user id is {2}", uid, userName, userID);
                            
                            GameObject label = NGUITools.AddChild(editedByGrid.gameObject, editedByPrefab);
                            label.GetComponent<UILabel>().text = userName;
                            EventDelegate ev = new EventDelegate(this, "SelectUser");
                            EventDelegate.Parameter param = ev.parameters[0];
                            param.value = userID;
                            param = ev.parameters[1];
                            param.value = userName;
                            label.GetComponent<UIButton>().onClick.Add (ev);
                            rowCount ++;
                        }
                    }
                }
                
                editedByGrid.Reposition();
                
                // rowCount counts the author row plus each added label. Three labels give rowCount
                // 4 and extraHeight (4 - 2) * 24 = 48. With no labels, rowCount is 1 and the
                // backgrounds end 24 below their default heights.
                int extraHeight = (rowCount - 2) * _gap;
                
                for (int i = 0; i < bgSprites.Length; i++) {
                    bgSprites[i].height = _defaultHeights[i] + extraHeight;
                }
            }
        }

        void SelectUser(int userId, string username) {
            
            // Hides the gallery attribution panel held by DesignManager, which is not necessarily
            // this instance.
            DesignManager.Instance.galleryAttributionPanel.Hide();
            
            // The user's own or default account opens My Designs. Any other user opens the gallery
            // filtered by author.
            if(userId == SocialManager.Instance.m_nDefaultUserID || userId == SocialManager.Instance.m_nUserID) {
                
                HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.myDesignsTab);
                HomeMenu.Instance.MyDesignsTabSelected(false);
            }
            else {
                // With the editor enabled, the author search is deferred to a DesignManager
                // coroutine. Otherwise the tab, gallery type and module are set before the author
                // filter is applied directly.
                if(ShapeManager.Instance.isEditorEnabled) {
                    HomeMenu.Instance.GalleryTabSelected(false);
                    DesignManager.Instance.StartCoroutine(DesignManager.Instance._SearchUserInGalleryWhenReady (userId, username));
                }
                else {
                    HomeMenu.Instance.GalleryTabSelected(false);
                    HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.galleryTab);
                    DesignManager.Instance.SetGalleryType(DesignManager.GalleryType.Regular);
                    DesignManager.Instance.currentModule = EnuDesignType.Normal;

                    SelectedGalleryItem.Instance.ShowDesignsByAuthor(userId, username);
                }
            }
        }
    }
}
