/*
 * Plays a streamed video in a resizable popup with play/pause, replay, mute, expand and a seek
 * slider, and reports how much was watched. SetData stores the URL and PlayVideoDelay prepares the
 * player. VideoPrepareCompleted starts a coroutine that waits the requested delay, plays and sets
 * HasInit; seeks requested before that are deferred by a coroutine. Update moves the slider and
 * time label each frame, tracks MaxProgressReached and WatchedSeconds, and detects the final
 * frame. When the popup is disabled, the watched time is reported and a video challenge may be
 * completed once more than 90% was reached.
 */
using System;
using System.Collections;
using System.IO;
using CyneRa.Legacy;
using CyneRa.Utilities;
using SmartLocalization;
using SuperScrollView;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace CyneRa.UI
{
    public class UnityVideoPlayPopup : UIPopupExtension
    {
        /// <summary>
        /// One value shared by all instances. The first Update to see RequestToPause or
        /// RequestToUnpause acts on it and moves it on, so any other popup then sees only Paused or
        /// None.
        /// </summary>
        public static GlobalVideoPlayStatusType GlobalVideoPlayStatus = GlobalVideoPlayStatusType.None;

        [Space(5)]
        [Header("External Components")]
        public RectTransform rootPanel = null;
        public RawImage videoPlayRawImage = null;

        public VideoPlayer unityVideoPlayer = null;
        public UnityVideoPlaySlider videoSlider = null;
        
        public TextMeshProUGUI videoProgressText = null;

        public GameObject loadingIndicator = null;
        public Image stopOrPlayButtonIcon = null;
        
        public GameObject muteVolumeCover = null;
        public GameObject replayCover = null;

        public Button backButton = null;
        public Button stopOrPlayButton = null;
        public Button replayButton = null;
        public Button volumeOnOffButton = null;
        public Button expandContractButton = null;

        public GameObject playIcon = null;
        public GameObject pauseIcon = null;

        public Image expandContractIcon = null;
        public Sprite expandIconSprite = null;
        public Sprite contractIconSprite = null;

        /// <summary>
        /// The rootPanel size captured in InitUI, restored when leaving expanded mode.
        /// </summary>
        protected Vector2 _initialPopupRootDimensions = Vector2.zero;

        public Action OnVideoPopupClose;
        
        /// <summary>
        /// Becomes true only once the prepared video starts playing. Until then the play button is
        /// ignored and seeks are deferred.
        /// </summary>
        public bool HasInit { get; protected set; } = false;

        public bool HasFinishedPlaying { get; protected set; } = false;

        public bool IsPlaying => unityVideoPlayer.isPlaying;

        public bool HasMuted { get; protected set; } = false;

        public bool IsExpanded { get; protected set; } = false;

        /// <summary>
        /// Set by the slider on pointer down or drag and cleared when a seek completes. While it is
        /// set, Update stops writing to the slider so it doesn't fight the user's thumb.
        /// </summary>
        public bool IsDragging { get; set; } = false;

        /// <summary>
        /// Set while a seek waits for HasInit. Like IsDragging, it suspends the per-frame slider
        /// update.
        /// </summary>
        public bool IsUpdating { get; set; } = false;

        public string StreamVideoURL { get; protected set; } = string.Empty;

        public string TotalTimeLengthStr { get; protected set; } = string.Empty;

        public float InitPlayDelayTime { get; set; } = 0f;

        /// <summary>
        /// A 0..1 fraction of frames, not seconds. It is compared against 0.9 for the watch-video
        /// task and challenge completion.
        /// </summary>
        public float MaxProgressReached { get; protected set; } = 0;

        /// <summary>
        /// The furthest playback time seen, truncated to whole seconds; 12.8 s is stored as 12.
        /// </summary>
        public int WatchedSeconds { get; protected set; } = 0;

        protected Coroutine _playVideoDelayCoroutine = null;
        protected RotateScript _loadingCoverRotateScript = null;
        protected Coroutine _delayResetCoroutine = null;
        protected Coroutine _waitForUpdatingCompleteCoroutine = null;

        public override void Awake()
        {
            base.Awake();
        }

        public override void Start()
        {
            base.Start();

            InitUI();
        }

        protected virtual void Update()
        {
            // While a pause is requested or active, the rest of Update is skipped, so progress
            // tracking and end detection are frozen.
            switch (GlobalVideoPlayStatus)
            {
                case GlobalVideoPlayStatusType.RequestToPause:
                    unityVideoPlayer.Pause();

                    GlobalVideoPlayStatus = GlobalVideoPlayStatusType.Paused;
                    return;
                case GlobalVideoPlayStatusType.Paused:
                    return;
                case GlobalVideoPlayStatusType.RequestToUnpause:
                    unityVideoPlayer.Play();

                    GlobalVideoPlayStatus = GlobalVideoPlayStatusType.None;
                    return;
            }

            // Update the value of video player display
            if (unityVideoPlayer.frameCount > 0 && unityVideoPlayer.frame < (long)(unityVideoPlayer.frameCount - 1) && !IsDragging && !IsUpdating)
            {
                // Update the slider when the video is playing
                var progress = unityVideoPlayer.frame / (float)unityVideoPlayer.frameCount;
                // Progress is frame over frameCount, so with 300 frames, frame 150 gives 0.5.
                // Frame 299 never reaches here because it takes the last-frame branch below.
                videoSlider.SetValueWithoutNotify(progress);

                // Only minutes and seconds are shown, so an hour-long offset of 1:02:05 displays
                // as 02:05.
                var currentTimeSpan = TimeSpan.FromSeconds(unityVideoPlayer.time);
                var currentProgressStr = string.Format($"{currentTimeSpan.Minutes:D2}:{currentTimeSpan.Seconds:D2}");
                videoProgressText.text = currentProgressStr + "/" + TotalTimeLengthStr;

                if (progress > MaxProgressReached)
                {
                    MaxProgressReached = progress;
                }

                // Keeps the furthest time reached, so seeking back never lowers it, while seeking
                // forward raises it even over skipped parts.
                if (unityVideoPlayer.time > WatchedSeconds)
                {
                    WatchedSeconds = (int)unityVideoPlayer.time;
                }
            }
            // To handle when it reaches the last frame 
            else if (
                !HasFinishedPlaying 
                && unityVideoPlayer.frameCount > 0 
                && unityVideoPlayer.frame == (long)(unityVideoPlayer.frameCount - 1)
                && !IsDragging && !IsUpdating)
            {
                // Once set, this flag stops the branch from firing again every frame while the
                // player rests on the last frame. DelayReset or a new start clears it.
                HasFinishedPlaying = true;
                videoSlider.SetValueWithoutNotify(1f);
                videoProgressText.text = TotalTimeLengthStr + "/" + TotalTimeLengthStr;

                OnVideoPlayCompleted();
            }
        }

        /// <summary>
        /// The report must run before CleanUp, because CleanUp clears StreamVideoURL and
        /// RecordPlayedStatus returns early without it.
        /// </summary>
        public override void OnDisable()
        {
            base.OnDisable();
            
            RecordPlayedStatus();
            CleanUp();
        }

        /// <summary>
        /// Unity calls this when the rect changes size, so an expanded popup is refitted to its
        /// container after the change.
        /// </summary>
        protected virtual void OnRectTransformDimensionsChange()
        {
            if (IsExpanded)
            {
                ResizePopupToFitContainer();
            }
        }

        protected virtual void InitUI()
        {
            // Keeps the device awake during playback; CleanUp restores the system setting.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            
            // Add listeners
            backButton.onClick.AddListener(OnCloseButtonClicked);
            stopOrPlayButton.onClick.AddListener(OnPlayOrStopButtonClicked);
            replayButton.onClick.AddListener(OnReplayButtonClicked);
            volumeOnOffButton.onClick.AddListener(OnVolumeOnOffButtonClicked);
            expandContractButton.onClick.AddListener(OnExpandContractButtonClicked);

            // Init UI components
            replayCover.SetActive(false);
            loadingIndicator.SetActive(true);

            unityVideoPlayer.errorReceived += UnityVideoPlayer_errorReceived;

            // This panel is shown here and hidden again in CleanUp.
            PauseManager.Instance.NGUIPanel.SetActive(true);

            if (_loadingCoverRotateScript == null)
            {
                _loadingCoverRotateScript = loadingIndicator.GetComponentInChildren<RotateScript>();
                if (_loadingCoverRotateScript)
                {
                    _loadingCoverRotateScript.speed = 50f;
                }
            }

            // Captured before any expansion, so contracting returns to the prefab size. Small
            // screens then start expanded.
            _initialPopupRootDimensions = rootPanel.sizeDelta;

            if (PerfManager.Instance.isSmallScreen)
            {
                // By default, put the video on full video screen mode unless it's a huge screen...
                // We still have to make sure if the video size still fit into the whole screen
                SetVideoExpansionMode(true);
            }
        }

        protected virtual void ResizePopupToFitContainer()
        {
            // Takes the size of the container's bounds; the next step keeps 90% of it as the box
            // the panel may fill.
            Vector3 combinedBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(Container.RectTransform).size;
            
            var parentOriDimension = (Vector2) combinedBounds * 0.9f;

            // Scales the panel's current size, so repeated fits keep the same aspect ratio.
            var newPopupDimension = FitWithAspectRatio(rootPanel.sizeDelta, parentOriDimension);

            rootPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newPopupDimension.x);
            rootPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newPopupDimension.y);
            rootPanel.ForceUpdateRectTransforms();
        }

        /// <summary>
        /// Fit the dimensions with givven aspect ratio (ie: width:height = 16x9) to fit in to the maxDimensions
        /// </summary>
        /// <param name="dimensions">The original dimensions</param>
        /// <param name="maxDimensions">The maximum expanding dimensions</param>
        public static Vector2 FitWithAspectRatio(Vector2 dimensions, Vector2 maxDimensions)
        {
            // The smaller axis ratio is used so both sides fit. For example, 1600x900 into
            // 1800x1800 gives min(1.125, 2) = 1.125, so the result is 1800x1012.5. A zero
            // dimension gives an infinite or NaN ratio.
            var scaleRatio = Mathf.Min(maxDimensions.x / dimensions.x, maxDimensions.y / dimensions.y);
            return dimensions * scaleRatio;
        }

        protected virtual void ResizePopupToInitialDimensions()
        {
            rootPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _initialPopupRootDimensions.x);
            rootPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _initialPopupRootDimensions.y);
            rootPanel.ForceUpdateRectTransforms();
        }

        /// <summary>
        /// On a playback error, any active challenge is completed and centred first. The popup is
        /// then hidden and an info popup shows the localized error.
        /// </summary>
        protected virtual void UnityVideoPlayer_errorReceived(VideoPlayer source, string message)
        {
            if (ChallengeManager.Instance != null && ChallengeManager.Instance.activeChallenge != null)
            {
                var challengeId = ChallengeManager.Instance.activeChallenge.id;
                ChallengeManager.Instance.CompleteActiveChallenge();
                ChallengeManager.Instance.CenterOnChallengeObject(challengeId);
            }

            Hide(false);

            // Create Message
            var lm = LanguageManager.Instance;
            PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitleWarning"), lm.GetTextValue("VideoPlayerErrorMessage"), lm.GetTextValue("ButtonOk"), null);
        }

        public override void SetData(object dataObj)
        {
            // Non-string or empty data leaves the previous URL in place.
            var playInfo = dataObj as string;
            if (!string.IsNullOrEmpty(playInfo))
            {
                StreamVideoURL = playInfo;
            }
        }

        protected virtual void CleanUp()
        {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;            
            
            StreamVideoURL = string.Empty;
            
            PauseManager.Instance.NGUIPanel.SetActive(false);
        }

        public void PlayVideoDelay(float delayTime = 0f)
        {
            // With no URL nothing is prepared, and the loading indicator stays visible.
            if (string.IsNullOrEmpty(StreamVideoURL))
            {
                DebugLogUtils.LogErrorRelease("UnityVideoPlayer: Set data failed - invalid url...");
                replayCover.SetActive(false);
                loadingIndicator.SetActive(true);
                return;
            }
            
            // Cancels any pending delayed start, so an earlier preparation cannot begin playing
            // after this one.
            if (_playVideoDelayCoroutine != null)
            {
                StopCoroutine(_playVideoDelayCoroutine);
                _playVideoDelayCoroutine = null;
            }
            
            // Stop previous video if it's playing
            if (unityVideoPlayer.isPlaying)
            {
                unityVideoPlayer.Stop();
            }

            // The prepare callback takes no delay argument, so the delay is stored here for
            // VideoPrepareCompleted to read.
            InitPlayDelayTime = delayTime;
            unityVideoPlayer.url = LocalServer.Redirect(StreamVideoURL); // the video's host is reached on this machine
            // Removing before adding keeps a single handler however often this method runs.
            unityVideoPlayer.prepareCompleted -= VideoPrepareCompleted;
            unityVideoPlayer.prepareCompleted += VideoPrepareCompleted;
            // Preparation is asynchronous; playback begins from VideoPrepareCompleted.
            unityVideoPlayer.Prepare();
        }

        public void SkipToPercent(float pct)
        {
            // Before playback has started, the seek is parked. IsUpdating freezes the slider, and
            // a coroutine repeats this call once HasInit is true.
            if (!HasInit)
            {
                IsUpdating = true;
                WaitForUpdatingComplete(pct);
                return;
            }
            
            loadingIndicator.SetActive(true);

            // pct is a 0..1 fraction of frames, so 0.25 of 400 frames seeks to frame 100. The cast
            // truncates any fractional frame.
            var frame = unityVideoPlayer.frameCount * pct;

            // Removing before adding keeps a single completion handler across repeated seeks.
            unityVideoPlayer.seekCompleted -= OnSkipToPercentCompleted;
            unityVideoPlayer.seekCompleted += OnSkipToPercentCompleted;

            // Not work in the editor mode but working in Android/iOS for a build
            unityVideoPlayer.frame = (long)frame;
        }

        /// <summary>
        /// IsDragging is cleared only once the seek lands, so Update doesn't overwrite the slider
        /// with the old position meanwhile.
        /// </summary>
        protected virtual void OnSkipToPercentCompleted(VideoPlayer source)
        {
            loadingIndicator.SetActive(false);
            IsDragging = false;
        }

        protected virtual void WaitForUpdatingComplete(float toPercent)
        {
            // Only the latest deferred seek survives; an earlier target is discarded.
            if (_waitForUpdatingCompleteCoroutine != null)
            {
                StopCoroutine(_waitForUpdatingCompleteCoroutine);
                _waitForUpdatingCompleteCoroutine = null;
            }

            _waitForUpdatingCompleteCoroutine = StartCoroutine(WaitForUpdatingCompleteIEum(toPercent));
        }

        protected virtual IEnumerator WaitForUpdatingCompleteIEum(float toPercent)
        {
            loadingIndicator.SetActive(true);
            while (!HasInit) yield return null;
            
            // HasInit is true here, so this call takes the real seek path. The indicator and flags
            // are then reset straight away, without waiting for the seek to complete.
            SkipToPercent(toPercent);

            loadingIndicator.SetActive(false);
            IsDragging = false;
            IsUpdating = false;
        }

        protected virtual void VideoPrepareCompleted(VideoPlayer source)
        {
            _playVideoDelayCoroutine = StartCoroutine(PlayVideoDelayIEum(InitPlayDelayTime));
        }

        protected virtual IEnumerator PlayVideoDelayIEum(float delayTime)
        {
            // The total length is formatted once as mm:ss, before the delay, for the label Update
            // builds.
            var timeSpan = TimeSpan.FromSeconds(unityVideoPlayer.length);
            TotalTimeLengthStr = string.Format($"{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}");
            yield return new WaitForSeconds(delayTime);

            loadingIndicator.SetActive(false);
            unityVideoPlayer.Play();

            // Force reset the value
            HasInit = true;
            // Resetting this flag lets the last-frame branch in Update fire for the new playback.
            HasFinishedPlaying = false;
            
            UpdatePlayOrStopButtonIcon();
        }

        protected virtual void RecordPlayedStatus()
        {
            // An empty URL means none was set or CleanUp already ran, so nothing is reported.
            if (string.IsNullOrEmpty(StreamVideoURL))
            {
                return;
            }
            
            // Record that we've played all the url... no need to play again! 
            var extension = Path.GetExtension(StreamVideoURL);
            // The name is the last path segment without its extension; a URL ending in
            // /clips/intro.mp4 gives intro. Replace strips every occurrence of the extension text
            // in that segment, not only the suffix.
            var videoName = string.Empty;
            
            var splits = StreamVideoURL.Split('/');
            if (splits.Length > 0)
            {
                videoName = string.IsNullOrEmpty(extension) ? splits[^1] : splits[^1].Replace(extension, "");
            }
            
            // Watched-time reporting and the watch-video task run only while SocialManager reports
            // a connection.
            if (SocialManager.Instance.m_bIsConnectedToInternet)
            {
                SocialManager.Instance.UserPlayedVideo(EnuVideoType.Url.ToString().ToLower(), 0, WatchedSeconds, null);
                AnalyticsManager.Instance.LogEvent($"Video:{videoName}:{WatchedSeconds.ToString()}");
                SocialManager.Instance.HitFunnelEvent($"Video:Close:{videoName}", WatchedSeconds.ToString("F1"));

                // The task counts only in the video room and only after more than 90% of frames
                // were reached.
                if (ChallengeManager.Instance.currentLocation == ChallengeManager.ChallengeLocation.videoRoom
                    && MaxProgressReached > 0.9f)
                {
                    TODOList.Instance.DidTask(TODOList.Objective.WatchVideo, 1);
                }
            }

            // Set completeness to a branded mentor video when challenge completeness is at 90% or more otherwise show a warning message
            // @Note: Only for Branded Mentor Video Challenges
            if (ChallengeManager.Instance.activeChallenge != null
                && ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.video
                && ChallengeManager.Instance.currentLoadedChallenges == ChallengeManager.ChallengeLocation.curriculumChallenges)
            {
                // Here MaxProgressReached decides the outcome; OnCloseButtonClicked uses the
                // slider value instead.
                if (MaxProgressReached > 0.9f)
                {
                    int challengeId = ChallengeManager.Instance.activeChallenge.id;
                    ChallengeManager.Instance.CompleteActiveChallenge();
                    ChallengeManager.Instance.CenterOnChallengeObject(challengeId);
                }
                else
                {
                    if (ChallengeManager.Instance.activeChallenge.Status != "complete")
                    {
                        var lm = LanguageManager.Instance;
                        PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupWatchMoreTitle"), lm.GetTextValue("PopupWatchMoreBody"), lm.GetTextValue("ButtonOk"), null);
                    }
                    // The active challenge is cleared whether or not the warning was shown.
                    ChallengeManager.Instance.activeChallenge = null;
                }
            }
        }

        protected virtual void SetVideoExpansionMode(bool expanded)
        {
            IsExpanded = expanded;

            if (IsExpanded)
            {
                ResizePopupToFitContainer();
            }
            else
            {
                ResizePopupToInitialDimensions();
            }
            
            // The icon shows what the next click will do: the contract sprite while expanded.
            expandContractIcon.sprite = IsExpanded ? contractIconSprite : expandIconSprite;
        }

        protected virtual void OnPlayOrStopButtonClicked()
        {
            // Clicks are ignored until the first playback has started.
            if (!HasInit) return;
            
            replayCover.SetActive(false);

            if (IsPlaying)
            {
                unityVideoPlayer.Pause();
            }
            else
            {
                unityVideoPlayer.Play();

                // Resuming clears HasFinishedPlaying after one second, so end detection can fire
                // again later.
                DelayReset();
            }

            UpdatePlayOrStopButtonIcon();
        }

        protected virtual void UpdatePlayOrStopButtonIcon(bool force = false, bool state = false)
        {
            // With force set, state is shown as given; otherwise the play icon appears whenever
            // the player is not playing. OnVideoPlayCompleted passes (true, true) to show play.
            var show = force ? state : !IsPlaying;
            
            playIcon.SetActive(show);
            pauseIcon.SetActive(!show);
        }

        protected virtual void OnVolumeOnOffButtonClicked()
        {
            HasMuted = !HasMuted;

            muteVolumeCover.SetActive(HasMuted);

            // Mute this video if only its output type is Direct Sound
            if (unityVideoPlayer.audioOutputMode == VideoAudioOutputMode.Direct)
            {
                // Only the Direct output mode is muted per audio track; with other modes only the
                // cover is toggled.
                for (ushort i=0; i<unityVideoPlayer.audioTrackCount; i++)
                {
                    unityVideoPlayer.SetDirectAudioMute(i, HasMuted);
                }
            }
        }

        protected virtual void OnExpandContractButtonClicked()
        {
            SetVideoExpansionMode(!IsExpanded);
        }

        protected virtual void OnReplayButtonClicked()
        {
            replayCover.SetActive(false);
            // Rewinds to frame 0 and plays. Passing force alone sets state to false, which shows
            // the pause icon without reading IsPlaying.
            unityVideoPlayer.frame = 0;
            unityVideoPlayer.Play();

            DelayReset();
            UpdatePlayOrStopButtonIcon(true);
        }

        /// <summary>
        /// The challenge is settled from the slider position, and activeChallenge is cleared in
        /// both branches. A later RecordPlayedStatus therefore finds no active challenge and
        /// neither completes it again nor repeats the warning.
        /// </summary>
        protected virtual void OnCloseButtonClicked()
        {
            unityVideoPlayer.Stop();
            
            // if they are running the challenge subject
            // Read more message appear when user close the video without playing min 90% of the video
            if (ChallengeManager.Instance.activeChallenge != null
                && ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.video
                && ChallengeManager.Instance.currentLoadedChallenges == ChallengeManager.ChallengeLocation.curriculumChallenges)
            {
                if (videoSlider.value > 0.9f)
                {
                    int challengeId = ChallengeManager.Instance.activeChallenge.id;
                    ChallengeManager.Instance.CompleteActiveChallenge();
                    ChallengeManager.Instance.CenterOnChallengeObject(challengeId);
                    ChallengeManager.Instance.activeChallenge = null;
                }
                else
                {
                    if (ChallengeManager.Instance.activeChallenge.Status != "complete")
                    {
                        var lm = LanguageManager.Instance;
                        PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupWatchMoreTitle"), lm.GetTextValue("PopupWatchMoreBody"), lm.GetTextValue("ButtonOk"), null);
                    }

                    ChallengeManager.Instance.activeChallenge = null;
                }
            }

            Hide();
            // Listeners are notified after Hide has been called.
            OnVideoPopupClose?.Invoke();
        }

        protected virtual void OnVideoPlayCompleted()
        {
            // Reaching the last frame counts as fully watched, even if earlier parts were skipped
            // by seeking.
            MaxProgressReached = 1f;
            if (unityVideoPlayer.time > WatchedSeconds)
            {
                WatchedSeconds = (int)unityVideoPlayer.time;
            }
            replayCover.SetActive(true);
            UpdatePlayOrStopButtonIcon(true, true);
        }

        protected virtual IEnumerator DelayResetIEum()
        {
            yield return new WaitForSeconds(1f);

            HasFinishedPlaying = false;
        }

        /// <summary>
        /// Restarts the one-second timer, so only the most recent play clears the flag.
        /// </summary>
        protected virtual void DelayReset()
        {
            if (_delayResetCoroutine != null)
            {
                StopCoroutine(_delayResetCoroutine);
                _delayResetCoroutine = null;
            }
            
            _delayResetCoroutine = StartCoroutine(DelayResetIEum());
        }
    }
}
