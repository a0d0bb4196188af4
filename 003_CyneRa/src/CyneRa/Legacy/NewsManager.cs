/*
 * Opens the news modal and keeps the list of news item objects inside it. NewsItemsReceived shows
 * the modal and creates one item per NewsData unless a social sync is running; each item is
 * instantiated, tracked in activeNewsItems and filled through NewsItem.SetData. CloseNewsModal
 * removes every item, recording its id as closed, then hides the modal and sends the ids to
 * SocialManager. Instance points at the manager that ran Awake most recently.
 */
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;
using DarkTonic.MasterAudio;

namespace CyneRa.Legacy
{

    public class NewsManager : MonoBehaviour
    {
        public static NewsManager Instance;
        public GameObject newsModal;
        public GameObject newsItemPrefab;
        public GameObject newsItemGrid;
        public GameObject newsScrollBar;

        private List<GameObject> activeNewsItems = new List<GameObject>();
        
        private void Awake()
        {
            Instance = this;
        }

        public void NewsItemsReceived(List<NewsData> newsDatas)
        {
            // While a sync is in progress the whole batch is dropped: no sound, no modal and no
            // items.
            if (SocialManager.Instance.syncInProgress)
            {
                return;
            }
            MasterAudio.PlaySoundAndForget("NewsCue");
            newsModal.SetActive(true);
            foreach (var newsData in newsDatas)
            {
                var newGo = AddNewsItemToModal();
                var newsItem = newGo.GetComponent<NewsItem>();
                if (newsItem != null)
                {
                    newsItem.SetData(newsData);
                }
            }
        }

        public void CloseNewsModal()
        {
            // The array is sized before removal starts. Walking backwards lets RemoveNewsItem
            // shrink the list without shifting the indexes still to visit, so slot i receives the
            // id of item i.
            var seenIdx = new int[activeNewsItems.Count];
            for (var i = activeNewsItems.Count - 1; i >= 0; i--)
            {
                seenIdx[i] = RemoveNewsItem(activeNewsItems[i]);
            }
            newsModal.SetActive(false);
            SocialManager.Instance.CloseNewsForUser(seenIdx);
        }

        public GameObject AddNewsItemToModal()
        {
            var newNewsItem = Instantiate(newsItemPrefab, newsItemGrid.transform);
            // The item is moved under the modal's first child and its local transform is reset
            // before it is tracked and handed to the grid.
            newNewsItem.transform.parent = newsModal.transform.GetChild(0);
            newNewsItem.transform.localPosition = Vector3.zero;
            newNewsItem.transform.localRotation = Quaternion.identity;
            newNewsItem.transform.localScale = Vector3.one;
            newNewsItem.name = newsItemPrefab.name;
            activeNewsItems.Add(newNewsItem);
            newsItemGrid.GetComponent<UIGrid>().AddChild(newNewsItem.transform);
            AdjustScroller();
            return newNewsItem;
        }

        public bool HasNewsItem(int id)
        {
            foreach (var t in activeNewsItems)
            {
                // Every tracked object is expected to carry a NewsItem; the scan is linear in the
                // item count.
                if (t.GetComponent<NewsItem>().notificationId == id)
                {
                    return true;
                }
            }
            return false;
        }

        private int RemoveNewsItem(GameObject newsObj)
        {
            var id = newsObj.GetComponent<NewsItem>().notificationId;
            // The id is recorded as closed before the object is destroyed, so closing the modal
            // marks every item as seen.
            NotificationsManager.Instance.notificationIdsClosed.Add(id);
            activeNewsItems.Remove(newsObj);
            newsItemGrid.GetComponent<UIGrid>().RemoveChild(newsObj.transform);
            Destroy(newsObj);
            newsItemGrid.transform.parent.gameObject.GetComponent<UIScrollView>().UpdateScrollbars(true);
            newsItemGrid.transform.parent.gameObject.GetComponent<UIScrollView>().UpdatePosition();
            AdjustScroller();
            return id;
        }

        private void AdjustScroller()
        {
            // With more than two items the scroller is left as it is. With two or fewer, for
            // example after removals bring three items down to two, the scrollbar is set to 0.5
            // and the view is repositioned.
            if (activeNewsItems.Count > 2)
            { 
                return;
            }
            newsItemGrid.transform.parent.gameObject.GetComponent<UIScrollView>().UpdateScrollbars(true);
            newsScrollBar.GetComponent<UIScrollBar>().value = .5f;
            newsScrollBar.GetComponent<UIScrollBar>().ForceUpdate();
            newsItemGrid.transform.parent.gameObject.GetComponent<UIScrollView>().UpdatePosition();
        }

    }

}
