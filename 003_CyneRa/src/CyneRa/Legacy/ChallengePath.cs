/*
 * Lays out challenge and reward cards as children of this object in a serpentine path of three
 * cards per row, running left to right, or right to left when the header label holds Arabic text.
 * PopulateChallengeCards clears the old cards, picks a prefab for each challenge, places and fills
 * each card, and tells it which way the path runs to the next card. The challenge list is kept so
 * that a language change, subscribed in Start, can rebuild the path under the new header.
 * ChallengePathData holds one path entry parsed from a dictionary of string values.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

using SmartLocalization;

namespace CyneRa.Legacy
{
    public class ChallengePath : MonoBehaviour
    {
        public enum Direction
        {
            Left,
            Right,
            Down
        }

        /// <summary>
        /// Direction used to place the next card and drawn from the current one; _right records
        /// which way the finished row ran, so the row after a Down step runs the other way.
        /// </summary>
        private Direction _currentDirection = Direction.Right;
        private bool _right = true;
        public float xGap;
        public float yGap;

        public GameObject loadingIcon;

        [SerializeField] private GameObject challengeCardPrefab;
        [SerializeField] private GameObject rewardCardPrefab;
        /// <summary>
        /// End marker that Clear keeps as a child and that is moved onto the last card.
        /// </summary>
        [SerializeField] private Transform dummyBottom;

        public List<PathCardBase> pathCards = new List<PathCardBase>();


        [System.Obsolete]
        public bool HasInitialized { get; private set; }

        private void Awake()
        {
        }

        private void Start()
        {
            LanguageManager.Instance.OnChangeLanguage += OnLanguageChangeRefreshPath;
        }
        private void OnDestroy()
        {
            // Skips unsubscribing when the manager is already gone.
            if (LanguageManager.Instance)
            {
                LanguageManager.Instance.OnChangeLanguage -= OnLanguageChangeRefreshPath;
            }
        }

        public void PopulateChallengeCards(List<Challenge> challenges, bool cacheToLocal = true)
        {
            Clear();

            loadingIcon.SetActive(false);

            if (ArabicSupport.ArabicFixer.HasArabicCharacters(ChallengeManager.Instance.headerLabel.text))
            {
                _currentDirection = Direction.Left;
                _right = false;
            }
            else
            {
                _currentDirection = Direction.Right;
                _right = true;
            }

            _lastPoint = new Vector2(0, 0);

            // Starting Right: cards 0 to 2 take columns 0, 1 and 2 of row 0; after card 2 the
            // direction is Down, so card 3 stays in column 2 of row 1; then cards 4 and 5 run Left
            // to columns 1 and 0, and card 6 drops to column 0 of row 2.
            for (int i = 0; i < challenges.Count; i++)
            {
                float X = 0f;
                if (_currentDirection == Direction.Right)
                {
                    X = (i % 3) * xGap;
                }
                else if (_currentDirection == Direction.Down)
                {
                    X = _lastPoint.x;
                }
                else
                {
                    X = (2 - (i % 3)) * xGap;
                }

                // i / 3 is integer division, so cards 0 to 2 get Y 0, cards 3 to 5 get yGap, and
                // so on.
                float Y = (i == 0) ? 0 : (Mathf.FloorToInt(i / 3) * yGap);

                GameObject card = Instantiate(challenges[i].challengeType == global::CyneRa.Legacy.Challenge.ChallengeType.reward ? rewardCardPrefab : challengeCardPrefab, transform);
                card.transform.name = "Challenge" + i.ToString();


                card.transform.localPosition = new Vector2(X, Y);

                PathCardBase c = card.GetComponent<PathCardBase>();
                pathCards.Add(c);
                c.SetValues(challenges[i]);

                _lastPoint = new Vector2(X, Y);

                // A Down step lasts for one card, and then the direction flips so the new row runs
                // back the other way.
                if (_currentDirection == Direction.Down)
                {
                    _currentDirection = _right ? Direction.Left : Direction.Right;
                    _right = !_right;
                }
                else
                {
                    if ((i + 1) % 3 == 0)
                    {
                        _currentDirection = Direction.Down;
                    }
                }

                // Every card but the last shows a connector to the next card, marked complete for
                // the first numCompleted cards; the last card gets the end marker instead.
                if (i < challenges.Count - 1)
                {
                    bool complete = i < ChallengeManager.Instance.numCompleted;
                    c.ShowPath(_currentDirection, complete);
                }
                else
                {
                    dummyBottom.transform.localPosition = _lastPoint;
                }
            }

            if (cacheToLocal)
            {
                // A refresh passes false because this list is already stored.
                _populatedChallengeData = challenges;
            }
        }

        private void OnLanguageChangeRefreshPath(LanguageManager thisLanguageManager)
        {
            RefreshLocalPathCards();
        }
        private void RefreshLocalPathCards()
        {
            // The header is set first because PopulateChallengeCards reads it to choose the
            // direction; with no cached list, or an empty one, nothing happens.
            if (_populatedChallengeData != null && _populatedChallengeData.Count > 0)
            {
                ChallengeManager.Instance.headerLabel.text = _populatedChallengeData[0].title;
                PopulateChallengeCards(_populatedChallengeData, false);
            }
        }

        public void Clear()
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                if (transform.GetChild(i) != dummyBottom)
                {
                    // Unity's Destroy takes effect at the end of the frame, so the old cards still
                    // count as children until then.
                    Destroy(transform.GetChild(i).gameObject);
                }
            }

            pathCards.Clear();
        }

        public ChallengePathData ParseChallengePathData(Dictionary<string, object> data)
        {
            ChallengePathData rowData = new ChallengePathData();
            // Every value must be a string; a missing key throws, and int.Parse throws on a
            // non-numeric id.
            rowData.id = int.Parse((string)data["id"]);
            rowData.title = (string)data["title"];
            rowData.description = (string)data["short_description"];
            rowData.imgFileName = (string)data["image_file_name"];
            // Only "t" counts as true; isLocked stays false.
            rowData.isComplete = (string)data["is_complete"] == "t" ? true : false;

            return rowData;
        }
        private Vector2 _lastPoint;
        private List<Challenge> _populatedChallengeData;
    }

    /// <summary>
    /// Exposes a path entry to ISearchable by its id as a string, with the entry itself as the
    /// value.
    /// </summary>
    public class ChallengePathData : ISearchable
    {
        public int id;
        public string title;
        public string description;
        public string imgFileName;
        public bool isComplete;
        public bool isLocked;
        public string GetId()
        {
            return id.ToString();
        }

        public object GetValue()
        {
            return this;
        }
    }
}
