/*
 * Shows the user's shape categories other than the current one as a column of buttons that scale
 * in one after another, and removes them again. OpenList toggles: with buttons present it closes
 * the list, otherwise it rebuilds _keys and calls FoldDown. _keys and _childButtons stay
 * index-aligned, and each button's click delegate carries its index, which ButtonClicked and
 * DeleteButtonClicked use to look up the key.
 */
using DarkTonic.MasterAudio;
using CyneRa.Extensions;
using SmartLocalization;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class FoldOutList : MonoBehaviour
    {
        public float timeToScaleFull = 0.5f;
        public float timeBetweenFoldDowns = 0.3f;
        public int verticalGap = 10;

        public GameObject buttonPrefab;
        public GameObject newAlertIcon;

        List<string> _keys = new List<string>();
        List<GameObject> _childButtons = new List<GameObject>();

        public void OpenList()
        {
            // A second call while the list is open acts as a close.
            if (_childButtons.Count > 0)
            {
                CloseList();
                return;
            }

            // A copy, so removing the current category affects only this list and not
            // UserSettings.
            _keys = new List<string>(UserSettings.Instance.userCategories);
            _keys.Remove(UserSettings.Instance.currentCategory);
            FoldDown();
        }

        void FoldDown()
        {
            int count = 0;
            for (int i = 0; i < _keys.Count; i++)
            {
                var child = NGUITools.AddChild(gameObject, buttonPrefab);
                child.transform.localScale = new Vector2(1f, 0f);
                _childButtons.Add(child);
                int t;
                // Positions alternate around the origin for the first ten buttons, then stack
                // upward. With verticalGap 10: i=0 gives 10, i=1 gives -10, i=2 gives 20, i=3
                // gives -20, i=4 gives 30; once five odd buttons have gone below, count stays at
                // 5, so i=10 gives 60 and i=11 gives 70.
                if (count < 5 && i % 2 == 1)
                {
                    t = (count + 1) * -verticalGap;
                    count++;
                }
                else
                {
                    t = i * verticalGap + verticalGap - (count * verticalGap);
                }

                child.transform.localPosition = new Vector2(child.transform.localPosition.x, t);
                // Keys starting with an underscore are built-in categories: the label is localized
                // as "Category" plus the rest of the key, and they get no delete button; a null
                // lookup falls back to the raw key.
                var isUserCategory = _keys[i][0] != '_';
                var relevantLabel = isUserCategory ? _keys[i] : LanguageManager.Instance.GetTextValue("Category" + _keys[i].Substring(1));
                child.GetComponentInChildren<UILabel>().text = relevantLabel ?? _keys[i];

                if (UserSettings.Instance.newShapesInCategory.ContainsKey(_keys[i]))
                {
                    var newShapesTag = child.transform.Find("new_shapes").gameObject;
                    newShapesTag.GetComponentInChildren<UILabel>().text = UserSettings.Instance.newShapesInCategory[_keys[i]].ToString();
                    newShapesTag.transform.localScale = Vector3.one;
                }

                // Each button starts at y scale 0 and grows to 1, delayed by i *
                // timeBetweenFoldDowns so they fold down in sequence.
                iTween.ScaleTo(child, iTween.Hash("y", 1f, "delay", i * timeBetweenFoldDowns, "time", timeToScaleFull, "easetype", "easeOutBounce"));

                var del = new EventDelegate(this, "ButtonClicked");
                del.parameters[0].value = i;
                EventDelegate.Set(child.GetComponent<UIButton>().onClick, del);

                // The delete button is taken as the last child of the button prefab.
                var deleteButton = child.transform.GetChild(child.transform.childCount - 1).gameObject;
                if (isUserCategory)
                {
                    del = new EventDelegate(this, "DeleteButtonClicked");
                    del.parameters[0].value = i;
                    EventDelegate.Set(deleteButton.GetComponent<UIButton>().onClick, del);
                    deleteButton.gameObject.transform.localScale = Vector3.one;
                }
                else
                {
                    deleteButton.SetActive(false);
                }
            }
        }

        public void CloseList()
        {
            foreach (var aChildButton in _childButtons)
            {
                Destroy(aChildButton);
            }
            _childButtons.Clear();
        }

        [UsedImplicitly]
        public void ButtonClicked(int index)
        {
            ShapePanelManager.Instance.UserCategoryChanged(_keys[index]);
            CloseList();
        }

        [UsedImplicitly]
        public void DeleteButtonClicked(int index)
        {
            var key = _keys[index];

            HandleSocialEvents.Instance.meshInCategoriesIds.Remove(key);
            UserSettings.Instance.userCategories.Remove(key);

            SocialManager.Instance.RemoveMeshTagByUser(key, null);

            // Walks backwards so each later button moves to the spot its predecessor still holds
            // and its click and delete delegates get an index one lower; the deleted button is
            // then destroyed and removed, keeping _childButtons, _keys and delegate indices
            // aligned.
            for (int i = _childButtons.Count - 1; i >= 0; i--)
            {
                if (i > index)
                {
                    _childButtons[i].GetComponent<UIButton>().onClick[0].parameters[0].value = i - 1;
                    _childButtons[i].transform.GetChild(_childButtons[i].transform.childCount - 1).gameObject.GetComponent<UIButton>().onClick[0].parameters[0].value = i - 1;
                    iTween.MoveTo(_childButtons[i].gameObject, iTween.Hash("position", _childButtons[i - 1].transform.localPosition, "islocal", true, "time", 0.25f, "easetype", "easeOutCubic"));
                }
                else if (i == index)
                {
                    Destroy(_childButtons[i].gameObject);
                    _childButtons.RemoveAt(i);
                    break;
                }
            }
            _keys.RemoveAt(index);
            // When the deleted key was the current category, the first remaining user category
            // becomes current, which needs at least one left.
            if (UserSettings.Instance.currentCategory == key)
            {
                ShapePanelManager.Instance.UserCategoryChanged(UserSettings.Instance.userCategories[0]);
            }
        }
    }
}
