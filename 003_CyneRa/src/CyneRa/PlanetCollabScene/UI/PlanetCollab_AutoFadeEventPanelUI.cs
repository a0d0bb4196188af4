/*
 * Shows a scrolling feed of one-line player notices, such as players landing on or leaving the
 * planet, plus a test notice. Events from `_extEventNotifier` become `EventTextObjectRequest`
 * entries queued in `_candidateRequests`. Each `Update`, `ProcessEventObjectDisplay` waits out the
 * current line's display time. It then takes the oldest request, or adds a blank filler line when
 * the queue is empty, and instantiates a text object for it. It destroys the oldest objects past
 * `_maxObjectCount` and tweens `_itemRoot` into a slide-up. Listeners attach in `OnEnable`;
 * `OnDisable` detaches them and stops pending coroutines.
 */
using Custom.Editor;
using Custom.PriorityEventService;
using FishNet.Object;
using CyneRa.FishNetModule.Common;
using CyneRa.PlanetCollabScene;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{
    /// <summary>
    /// One queued feed line. `elapsedTime` grows only while this is the line currently on display.
    /// </summary>
    [Serializable]
    public class EventTextObjectRequest
    {
        public string senderName;
        public Color senderNameColor;
        public string content;
        public Color contentColor;
        /// <summary>
        /// Zero means the panel's `_itemDisplayDuration` applies. Any other value replaces it for
        /// this line only.
        /// </summary>
        public float OverrideDisplayTime;
        public float elapsedTime;

    }

    public class PlanetCollab_AutoFadeEventPanelUI : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField]
        private Transform _itemRoot;
        [SerializeField]
        private ScrollRect _itemScrollRect;
        [SerializeField]
        private GameObject _textObjectTemplatePrefab;
        [SerializeField]
        private EventNotifier _extEventNotifier;
        [SerializeField]
        private DataBlackboard _extDataBlackBoard;
        [Header("Settings")]
        [SerializeField]
        private float _itemDisplayDuration = 2f;
        [SerializeField]
        private float _smoothScrollDuration = 0.3f;
        /// <summary>
        /// Caps consecutive blank lines added while the queue is empty. Showing a real request
        /// resets the run.
        /// </summary>
        [SerializeField]
        private int _maxEmptyEventObjectCount = 3;
        /// <summary>
        /// Text objects beyond this count are destroyed oldest first. With 5, adding a sixth
        /// destroys the first.
        /// </summary>
        [SerializeField]
        private int _maxObjectCount = 5;
        [SerializeField]
        private bool _enableDebugLog;

        [SerializeField]
        private Color _defaultSenderNameColor = Color.red;
        [SerializeField]
        private Color _defaultContentColor = Color.white;
        [InspectorReadOnly]
        [SerializeField]
        private List<EventTextObjectRequest> _candidateRequests = new List<EventTextObjectRequest>();
        [InspectorReadOnly]
        [SerializeField]
        private List<PlanetCollab_EventTextObjectUI> _displayedEventTextObjects = new List<PlanetCollab_EventTextObjectUI>();
        [InspectorReadOnly]
        [SerializeField]
        private EventTextObjectRequest _lastRequest;
        /// <summary>
        /// Timing gate for the next line. It is null only before anything has been shown.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField]
        private EventTextObjectRequest _currentDisplayedRequest;

        private Coroutine _scrollTweenCoroutine;
        /// <summary>
        /// Kept so `CleanUp` can snap `_itemRoot` to where an interrupted slide was heading.
        /// </summary>
        private float _scrollTargetY;
        private RectTransform _itemRootRect;

        /// <summary>
        /// Delay coroutines started by `DelayOneFrameToInvoke`. Entries are only cleared in
        /// `CleanUp`.
        /// </summary>
        private List<Coroutine> _candidateCoroutines = new List<Coroutine>();
        /// <summary>
        /// Blank lines added in a row since the last real request.
        /// </summary>
        private int _emptyEventObejctCount;

        private const string Internal_Text_Event = "Internal_Text_Event";

        /// <summary>
        /// `_itemRoot` must be a `RectTransform`, otherwise this cast yields null and
        /// `SmoothSlideUp` fails on the cached rect.
        /// </summary>
        private void OnEnable()
        {
            _itemRootRect = _itemRoot as RectTransform;

            InitEventListener(true);
        }
        private void OnDisable()
        {
            InitEventListener(false);
            CleanUp();
        }

        private void Update()
        {
            ProcessEventObjectDisplay();
        }

        #region External Event Listener Feature...
        /// <summary>
        /// Always removes first, so repeated enables leave a single subscription; with `isAdd`
        /// false it only unsubscribes.
        /// </summary>
        private void InitEventListener(bool isAdd)
        {
            _extEventNotifier.OnEventNotified -= OnHandleExtEvents;

            if (isAdd)
            {
                _extEventNotifier.OnEventNotified += OnHandleExtEvents;
            }
        }
        /// <summary>
        /// Snapping to `_scrollTargetY` keeps a disable mid-slide from leaving the root up to 50
        /// units off. Stopping the delay coroutines keeps queued spawn handlers from running later.
        /// </summary>
        private void CleanUp()
        {
            if (_scrollTweenCoroutine != null)
            {
                StopCoroutine(_scrollTweenCoroutine);
                _scrollTweenCoroutine = null;
                _itemRootRect.anchoredPosition = new Vector2(_itemRootRect.anchoredPosition.x, _scrollTargetY);
            }
            if (_candidateCoroutines != null && _candidateCoroutines.Count > 0)
            {
                foreach (Coroutine c in _candidateCoroutines)
                {
                    StopCoroutine(c);
                }
                _candidateCoroutines.Clear();
            }
        }
        /// <summary>
        /// Routes by event name, and ignores any other names. Only the spawn notice is deferred, by
        /// one second; despawn and test notices queue immediately.
        /// </summary>
        private void OnHandleExtEvents(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName)) return;

            if (eventName == "PlanetCollab_OnOtherPlayerSpawned")
            {
                // We delay onehandle other player joined because, the actual player info won't get assign onetime...
                DelayOneFrameToInvoke(() => OnHandleOtherPlayerSpawned(eventData), 1f);
                return;
            }
            if (eventName == "PlanetCollab_OnOtherPlayerDespawned")
            {
                OnHandleOtherPlayerDespawned(eventData);
                return;
            }
            if (eventName == Internal_Text_Event)
            {
                OnHandleTestEvent(eventData);
                return;
            }
        }
        /// <summary>
        /// we delay one frame to start the flow A cuz, reference is getting sort out after some frame... 
        /// if we don't delay it, datablackboard's reference is null cuz it get destory a frame too early that the exit time not propagate...
        /// </summary>
        /// <param name="toDo"></param>
        private void DelayOneFrameToInvoke(Action toDo, float delayTime)
        {
            var delayCoroutine = StartCoroutine(DelayOneFrameToInvokeIEum(toDo, delayTime));
            _candidateCoroutines.Add(delayCoroutine);
        }
        private IEnumerator DelayOneFrameToInvokeIEum(Action toDo, float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            toDo?.Invoke();
        }

        private PlanetCollab_EventTextObjectUI CreateEventTextObject(string senderName, Color senderColor,
            string contentText, Color contentColor)
        {

            // The prefab must carry `PlanetCollab_EventTextObjectUI` on its root, or `SetData` is
            // called on null.
            var newObj = Instantiate(_textObjectTemplatePrefab, _itemRoot).GetComponent<PlanetCollab_EventTextObjectUI>();
            newObj.SetData(senderName, senderColor, contentText, contentColor);
            return newObj;
        }
        /// <summary>
        /// A line advances once its timer passes its duration. With override 0 and duration 2, the
        /// next line appears on the first frame `elapsedTime` reaches 2. When the blank cap is hit,
        /// the method returns before replacing `_currentDisplayedRequest`, so its timer keeps
        /// running and a newly queued request appears on the very next frame.
        /// </summary>
        private void ProcessEventObjectDisplay()
        {
            if (_currentDisplayedRequest != null)
            {
                _currentDisplayedRequest.elapsedTime += Time.deltaTime;

                if (_currentDisplayedRequest.OverrideDisplayTime != 0)
                {
                    if (_currentDisplayedRequest.elapsedTime < _currentDisplayedRequest.OverrideDisplayTime)
                    {
                        return;
                    }
                }
                else if (_currentDisplayedRequest.elapsedTime < _itemDisplayDuration)
                {
                    return;
                }
            }

            // An empty queue adds a blank line with null text and all-zero colours. That line
            // takes up a row and keeps older lines scrolling away.
            if (_candidateRequests == null || _candidateRequests.Count == 0)
            {
                if (_emptyEventObejctCount >= _maxEmptyEventObjectCount)
                {
                    return;
                }

                _emptyEventObejctCount += 1;
                _currentDisplayedRequest = new EventTextObjectRequest();
                var emptyTextObject = CreateEventTextObject(_currentDisplayedRequest.senderName, _currentDisplayedRequest.senderNameColor,
                    _currentDisplayedRequest.content, _currentDisplayedRequest.contentColor);
                _displayedEventTextObjects.Add(emptyTextObject);
            }
            else
            {
                // A real request restarts the blank-line allowance.
                _emptyEventObejctCount = 0;
                // First in, first out: the oldest queued request is shown next.
                _currentDisplayedRequest = _candidateRequests[0];
                _candidateRequests.RemoveAt(0);

                var newEventTextObject = CreateEventTextObject(_currentDisplayedRequest.senderName, _currentDisplayedRequest.senderNameColor,
                    _currentDisplayedRequest.content, _currentDisplayedRequest.contentColor);

                _displayedEventTextObjects.Add(newEventTextObject);
            }

            // Trimming happens before the slide, so the layout rebuild runs after the count is cut
            // back.
            CleanUpHidenObjects();

            SmoothSlideUp();
        }

        /// <summary>
        /// Rebuilds the layout so the new child has its place, then drops the root 50 units and
        /// tweens it back up. For example, y 0 becomes -50, then eases back to 0 over
        /// `_smoothScrollDuration`. Any running slide is stopped, and its target becomes whatever y
        /// the root held at this call.
        /// </summary>
        private void SmoothSlideUp()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(_itemRootRect);

            Vector2 newPos = _itemRootRect.anchoredPosition;
            _itemRootRect.anchoredPosition = new Vector2(newPos.x, newPos.y - 50f);

            if (_scrollTweenCoroutine != null)
                StopCoroutine(_scrollTweenCoroutine);
            _scrollTargetY = newPos.y;
            _scrollTweenCoroutine = StartCoroutine(TweenContentPosition(newPos.y));
        }
        /// <summary>
        /// Eases with `SmoothStep` from the current y to `targetY`. If `_smoothScrollDuration` is
        /// zero or less, the loop never runs and the final line snaps straight to the target.
        /// Clearing the handle tells `CleanUp` that no slide is pending.
        /// </summary>
        private IEnumerator TweenContentPosition(float targetY)
        {
            var startY = _itemRootRect.anchoredPosition.y;
            var elapsed = 0f;

            while (elapsed < _smoothScrollDuration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.SmoothStep(0, 1, elapsed / _smoothScrollDuration);
                var newPos = _itemRootRect.anchoredPosition;
                newPos.y = Mathf.Lerp(startY, targetY, t);
                _itemRootRect.anchoredPosition = newPos;
                yield return null;
            }

            _itemRootRect.anchoredPosition = new Vector2(_itemRootRect.anchoredPosition.x, targetY);
            _scrollTweenCoroutine = null;
        }

        /// <summary>
        /// Removes from index 0, so the oldest lines go first. `Destroy` takes effect at the end of
        /// the frame.
        /// </summary>
        private void CleanUpHidenObjects()
        {
            if (_displayedEventTextObjects == null) return;
            if (_displayedEventTextObjects.Count == 0) return;
            if (_displayedEventTextObjects.Count <= _maxObjectCount) return;

            while (_displayedEventTextObjects.Count > 0 && _displayedEventTextObjects.Count > _maxObjectCount)
            {
                var firstEventObject = _displayedEventTextObjects[0];
                _displayedEventTextObjects.RemoveAt(0);
                Destroy(firstEventObject.gameObject);
            }
        }
        #endregion

        #region Event Handling...
        /// <summary>
        /// Inspector context-menu action. It sends "Player N", with N from 0 to 9998, back through
        /// the notifier, so it only shows up while this panel is enabled and listening.
        /// </summary>
        [ContextMenu("Send Test Event")]
        private void SendTextEvent()
        {
            _extEventNotifier.NotifyEvent(Internal_Text_Event, $"Player {UnityEngine.Random.Range(0, 9999)}");
        }
        /// <summary>
        /// A non-string payload gives a null sender name; the line is still queued.
        /// </summary>
        private void OnHandleTestEvent(object eventData)
        {
            var newRequest = new EventTextObjectRequest
            {
                senderName = eventData as string,
                senderNameColor = _defaultSenderNameColor,
                content = "is testing the event chat.",
                contentColor = _defaultContentColor
            };

            _candidateRequests.Add(newRequest);
        }

        /// <summary>
        /// Expects the spawned player's `GameObject`. The name is the second comma-separated field
        /// of that player's info string, and infos with fewer than two fields are dropped.
        /// </summary>
        private void OnHandleOtherPlayerSpawned(object eventData)
        {
            if (eventData == null) return;

            GameObject remotePlayerObjectGO = eventData as GameObject;
            if (remotePlayerObjectGO == null) return;

            var targetPlayerInfoList = GetRemotePlayerInfo(remotePlayerObjectGO);

            if (targetPlayerInfoList == null) return;
            if (targetPlayerInfoList.Length < 2) return;

            string senderName = targetPlayerInfoList[1];

            var newRequest = new EventTextObjectRequest
            {
                senderName = senderName,
                senderNameColor = _defaultSenderNameColor,
                content = "has landed on the planet.",
                contentColor = _defaultContentColor
            };

            _candidateRequests.Add(newRequest);
        }
        /// <summary>
        /// Expects a two-item tuple of `GameObject` and `GameRoomPlayerInfo`, and reads the name
        /// from the tuple's info rather than the blackboard. Any other payload shape is ignored.
        /// </summary>
        private void OnHandleOtherPlayerDespawned(object eventData)
        {
            if (eventData == null) return;

            // The reason why I used tuple again, it because logout and exit planet having different timing...
            if (eventData is not ITuple tuple || tuple.Length != 2 || tuple[0] is not GameObject || tuple[1] is not GameRoomPlayerInfo playerInfo)
            {
                // means already logout, with raw GameRoomPlayer Info...
                return;
            }

            var targetPlayerInfoList = playerInfo.playerInfo.Split(",");
            if (targetPlayerInfoList == null) return;
            if (targetPlayerInfoList.Length < 2) return;
            string senderName = targetPlayerInfoList[1];

            var newRequest = new EventTextObjectRequest
            {
                senderName = senderName,
                senderNameColor = _defaultSenderNameColor,
                content = "has left the planet.",
                contentColor = _defaultContentColor
            };

            _candidateRequests.Add(newRequest);
        }
        /// <summary>
        /// Looks up the object's `OwnerId` in the blackboard's active player list and splits that
        /// player's info on commas. Any missing piece returns null, with a log only when
        /// `_enableDebugLog` is on.
        /// </summary>
        private string[] GetRemotePlayerInfo(GameObject remotePlayerObjectGO)
        {
            if (remotePlayerObjectGO == null) return null;

            FN_ClientNetworkObject targetClientNetObj = remotePlayerObjectGO.GetComponent<FN_ClientNetworkObject>();

            if (targetClientNetObj == null) return null;

            if (_extDataBlackBoard.TryGetData("PlanetCollab_GameRoom_ActivePlayerList", out object roomPlayerData) == false)
            {
                if (_enableDebugLog)
                {
                    Debug.Log("<color=blue>[PlanetCollab_AutoFadeEventPanelUI]</color>: <color=orange>active player list data not found...</color>");
                }
                return null;
            }
            // The stored value must be a `Dictionary<int, GameRoomPlayerInfo>`, or this cast
            // throws. A stored null passes the cast and is caught below.
            var currentPlayerList = (Dictionary<int, GameRoomPlayerInfo>)roomPlayerData;
            if (currentPlayerList == null)
            {
                if (_enableDebugLog)
                {
                    Debug.Log("<color=blue>[PlanetCollab_AutoFadeEventPanelUI]</color>: <color=orange>active player list data not found...</color>");
                }
                return null;
            }
            if (currentPlayerList.ContainsKey(targetClientNetObj.OwnerId) == false)
            {
                if (_enableDebugLog)
                {
                    Debug.Log("<color=blue>[PlanetCollab_AutoFadeEventPanelUI]</color>: <color=orange>owner Id not found in the PlayerInfos...</color>");
                }
                return null;
            }

            return currentPlayerList[targetClientNetObj.OwnerId].playerInfo.Split(",");
        }
        #endregion
    }
}
