/*
 * Runs a quiz show. It requests the quiz data, builds the question and answer widgets, sends the
 * player's picks or text, and then plays the feedback, token and host animations before moving on.
 * Setup shows a title card and starts the request; TitleNextButtonPressed or HandleReplies,
 * whichever runs second, shows the first question. Committing an answer sets _stage to
 * JustAnswered, HandleReplies fills _selectedAnswers from the server reply, and Update then steps
 * through feedback and host response on timers. OnNextClicked adds the score, then retries,
 * advances, starts the bonus round or calls EndQuiz; OnExit, or the title button after EndQuiz,
 * destroys the display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DarkTonic.MasterAudio;
using DG.Tweening;
using SmartLocalization;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace CyneRa.Legacy
{
    public class QuizDisplay : ReplayUIBase, IMessageReplyHandler
    {
        /// <summary>
        /// Stages advance in this order: WaitingForAnswer after a question is shown, JustAnswered
        /// when the player commits, AnswerFeedback and HostResponse from Update's timers, and
        /// GameOver from EndQuiz. ShowCurrentQuestion goes back to WaitingForAnswer for each new
        /// question or retry.
        /// </summary>
        public enum Stage
        {
            WaitingForAnswer,
            JustAnswered,
            AnswerFeedback,
            HostResponse,
            GameOver
        }


        /// <summary>
        /// Identifier passed to SocialManager when Setup requests the quiz data.
        /// </summary>
        public int challengeID;

        public GameObject questionRootPanel;
        public GameObject questionBox;
        public UILabel questionLabel;
        public MEButton submitButton;
        public GameObject feedbackPanel;
        public UILabel feedbackLabel;
        public TypewriterEffect feedbackTypewriter;
        public UITable answerTable;
        public GameObject answerPrefab;
        public GameObject answerInputPrefab;
        /// <summary>
        /// World position the chosen answer button flies to in SelectedAnswer.
        /// </summary>
        public Transform selectedAnswerTransform;

        public UIButton buttonNext;

        /// <summary>
        /// Index into _questions. It advances only when every selected answer was correct, so a
        /// wrong answer keeps the same question for a retry.
        /// </summary>
        public int currentQuestionIndex = 0;
        /// <summary>
        /// ShowFeedback sets this only while it is still -1, so a question answered wrong and then
        /// right keeps 0. ShowCurrentQuestion resets it for each new question.
        /// </summary>
        public int currentQuestionScore = -1; //is -1 until answer is determined

        /// <summary>
        /// Running totals. OnNextClicked adds currentQuestionScore to bonusScore once the bonus
        /// round has begun, and to mainScore before that.
        /// </summary>
        public int mainScore = 0;
        public int bonusScore = 0;

        /// <summary>
        /// Tokens for the current question hang under dropTokenParent while it spins. On a win they
        /// move into tokenContainerParent, and on a loss they fly to tokenShatterParent.
        /// </summary>
        public GameObject dropTokenPrefab;
        public Transform dropTokenParent;
        public Transform tokenContainerParent;

        public Transform tokenShatterParent;
        public GameObject tokenCounter;
        public UILabel tokenCounterLabel;

        public ParticleSystem confettiParticle;


        
        /// <summary>
        /// Progress widgets on the submit button (fill, current count and /total), driven by
        /// UpdateSubmitButtonState.
        /// </summary>
        public UISprite submitProgressImage;
        public UILabel submitProgressCountLabel;
        public UILabel submitProgressTotalLabel;

        
        public GameObject imagePromptRoot;
        public UITexture imagePromptTexture;
        public GameObject imagePromptLoading;

        public GameObject titleRootPanel;
        public TextFx.TextFxNGUI titleLetsPlayLabel;
        public TextFx.TextFxNGUI titleLabel;
        public UILabel titleDescriptionLabel;

        /// <summary>
        /// Alignments cached in Start, so labels switched to right alignment for Arabic text can
        /// return to their designer alignment for other text.
        /// </summary>
        private NGUIText.Alignment headerAlignment_original;
        private NGUIText.Alignment titleAlignment_original;
        private NGUIText.Alignment descriptionAlignment_original;
        /// <summary>
        /// Set once the quiz reply has been parsed. TitleNextButtonPressed only shows a question
        /// when this is true.
        /// </summary>
        private bool _quizDataReceived;
        private List<QuestionData> _questions;
        /// <summary>
        /// Time.time at the last stage change. Update compares it against answerDelay and
        /// feedbackDelay.
        /// </summary>
        private float _stageProgressTime;
        private Quaternion _cameraMainRotation;
        /// <summary>
        /// Server-confirmed answers for the current attempt. It is null from ShowCurrentQuestion
        /// until a SubmitQuizAnswer reply arrives, and Update does not leave JustAnswered while it
        /// is null.
        /// </summary>
        private AnswerData[] _selectedAnswers;

        private Stage _stage = Stage.WaitingForAnswer;
        /// <summary>
        /// Set when the first non-required question is reached. Nothing in this class clears it, so
        /// every later question counts toward bonusScore.
        /// </summary>
        private bool _isBonusRound;

        /// <summary>
        /// Counts questions whose first attempt was wrong. In the no-token case, EndQuiz shows
        /// confetti only when this is zero.
        /// </summary>
        private int _wrongAnswers;
        /// <summary>
        /// Sum of tokens over questions the server did not mark as answered, computed when the quiz
        /// data arrives. EndQuiz compares _winnings against it.
        /// </summary>
        private int _possibleWinnings;
        /// <summary>
        /// Set by EndQuiz so that OnExit does not record the challenge a second time.
        /// </summary>
        private bool _hasEnded;
        private QuizAnswerUIInput _currentUIInput;
        /// <summary>
        /// Kept so that a new question can stop an image load that is still running before starting
        /// its own.
        /// </summary>
        private IEnumerator _imagePromptCoroutine;

        /// <summary>
        /// Seconds Update waits in JustAnswered before showing feedback, and in AnswerFeedback
        /// before the host speaks.
        /// </summary>
        public float answerDelay = 1;
        public float feedbackDelay = 1;

        /// <summary>
        /// Local positions for the answer buttons. Slots 0 and 1 form the upper row (y 123) and
        /// slots 2 and 3 the lower row (y 33). The table has four entries, so layouts cover up to
        /// four answers per question.
        /// </summary>
        private Vector3[] _answerLocalOrigins = new[]
        {
            new Vector3(-228, 123),
            new Vector3(202, 123),
            new Vector3(-228, 33),
            new Vector3(202, 33)
        };

        /// <summary>
        /// Number of tokens that have finished their drop into the container. Each completed drop
        /// adds one in AddTokenToCount.
        /// </summary>
        private int _winnings;
        /// <summary>
        /// Valid only after the quiz data has been parsed and while currentQuestionIndex is below
        /// the question count.
        /// </summary>
        public QuestionData CurrentQuestion => _questions[currentQuestionIndex];

        public Stage GetStage()
        {
            return _stage;
        }
        
        /// <summary>
        /// Binds the Next button to OnNextClicked. EventDelegate.Set replaces any delegates already
        /// in the list, so repeated calls do not stack handlers.
        /// </summary>
        public override void InitUI()
        {
            EventDelegate.Set(buttonNext.onClick, OnNextClicked);
        }
        
        /// <summary>
        /// Toggles only the answer table; the question, title and feedback panels keep their own
        /// state.
        /// </summary>
        public override void SetDisplay(bool to)
        {
            answerTable.gameObject.SetActive(to);
        }

        /// <summary>
        /// Caches the three title labels' designer alignments before ShowTitle can overwrite them.
        /// </summary>
        private void Start()
        {
            headerAlignment_original = titleLetsPlayLabel.alignment;
            titleAlignment_original = titleLabel.alignment;
            descriptionAlignment_original = titleDescriptionLabel.alignment;
        }

        /// <summary>
        /// Drives the timed stage steps after an answer. JustAnswered moves on only once
        /// answerDelay has passed and the reply has filled _selectedAnswers. With answerDelay 1 and
        /// a reply after 3 seconds, feedback appears at about 3 seconds. Each step resets
        /// _stageProgressTime, so the next delay counts from that step.
        /// </summary>
        private void Update()
        {
            if (_stage == Stage.JustAnswered)
            {
                if (Time.time > _stageProgressTime + answerDelay && _selectedAnswers != null)
                {
                    ShowFeedback(_selectedAnswers);
                    _stage = Stage.AnswerFeedback;
                    _stageProgressTime = Time.time;
                }
            }
            else if (_stage == Stage.AnswerFeedback)
            {
                if (Time.time > _stageProgressTime + feedbackDelay)
                {
                    ShowHostResponse(_selectedAnswers);
                    _stage = Stage.HostResponse;
                    _stageProgressTime = Time.time;
                }
            }
        }

        /// <summary>
        /// Returns null when no question has the ID. Single throws on duplicate IDs; HandleReplies
        /// avoids duplicates by adding a question only when this lookup returns null.
        /// </summary>
        private QuestionData GetQuestionByID(int questionID)
        {
            if (!_questions.Any(s => s.id == questionID)) return null;
            return _questions.Single(s => s.id == questionID);
        }

        /// <summary>
        /// Resets the per-challenge display state, asks SocialManager for the quiz data with this
        /// object as the reply target, and shows the opening title. HandleReplies parses the
        /// answer, which may arrive after the player has already dismissed the title.
        /// </summary>
        public void Setup(int challengeID)
        {
            this.challengeID = challengeID;
            currentQuestionIndex = 0;
            NGUITools.DestroyChildren(answerTable.transform);
            submitButton.gameObject.SetActive(false);
            
            SocialManager.Instance.GetQuizData(challengeID, gameObject);

            var lm = LanguageManager.Instance;
            // Without an active challenge, fixed literal strings are shown instead of localized
            // headers.
            if (ChallengeManager.Instance.activeChallenge == null)
            {
                ShowTitle("testing...", "Your QUIZ!", "check if it works okay.");
            }
            else
            {
                // Quiz challenges use the Quiz header keys; any other challenge type uses the
                // TalkShow keys.
                var header1 = ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.quiz ? LanguageManager.Instance.GetTextValue("QuizStartHeader1") : LanguageManager.Instance.GetTextValue("TalkShowStartHeader1");
                var header2 = ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.quiz ? LanguageManager.Instance.GetTextValue("QuizStartHeader2") : LanguageManager.Instance.GetTextValue("TalkShowStartHeader2");
                var subtitle = ChallengeManager.Instance.activeChallenge.subtitle;

                ShowTitle(header1, header2, subtitle);
            }
        }

        /// <summary>
        /// Switches from the question panel to the title panel and fills the three title labels.
        /// Text containing Arabic is stored unchanged in textBeforeFixes, reshaped by ArabicFixer
        /// and right-aligned. Other text restores the alignment cached in Start, so an earlier
        /// Arabic title does not leave the labels right-aligned.
        /// </summary>
        public void ShowTitle(string header, string title, string description, bool confetti = false)
        {
            questionRootPanel.SetActive(false);
            titleRootPanel.SetActive(true);
            if (ArabicSupport.ArabicFixer.HasArabicCharacters(title))
            {
                titleLabel.textBeforeFixes = title;
                title = ArabicSupport.ArabicFixer.Fix(title, true);
                titleLabel.alignment = NGUIText.Alignment.Right;
            }
            else
            {
                titleLabel.alignment = titleAlignment_original;
            }
            
            if (ArabicSupport.ArabicFixer.HasArabicCharacters(header))
            {
                titleLetsPlayLabel.textBeforeFixes = header;
                header = ArabicSupport.ArabicFixer.Fix(header, true);
                titleLetsPlayLabel.alignment = NGUIText.Alignment.Right;
            }
            else
            {
                titleLetsPlayLabel.alignment = headerAlignment_original;
            }
            
            
            if (ArabicSupport.ArabicFixer.HasArabicCharacters(description))
            {
                titleDescriptionLabel.textBeforeFixes = description;
                description = ArabicSupport.ArabicFixer.Fix(description, true);
                // Only the description is also broken into lines after reshaping, using the
                // label's width, bitmap font and Arabic font size.
                description = ArabicSupport.ArabicFixer.GetCorrectMultiLineText(description, titleDescriptionLabel.width, 
                    titleDescriptionLabel.bitmapFont, titleDescriptionLabel.ArabicFontSize);
                titleDescriptionLabel.alignment =  NGUIText.Alignment.Right;
            }
            else
            {
                titleDescriptionLabel.alignment = descriptionAlignment_original;
            }
            
            titleLabel.SetText(title);
            titleLetsPlayLabel.SetText(header);
            // Both animated labels restart their first animation, so each title card plays its
            // intro again.
            titleLetsPlayLabel.AnimationManager.PlayAnimation(0);
            titleLabel.AnimationManager.PlayAnimation(0);
            titleDescriptionLabel.text = description;

            if (confetti)
                confettiParticle.Play();
            
            MasterAudio.PlaySoundAndForget("QuizTitle");
        }

        /// <summary>
        /// After EndQuiz, this button leaves the quiz: it calls the login manager's back handling
        /// and destroys this display. Otherwise it fades out the intro loop over one second, opens
        /// the question panel and, if the data has arrived, shows the current question. If the data
        /// comes later, HandleReplies shows the question because the panel is then active.
        /// </summary>
        public void TitleNextButtonPressed()
        {
            if (_stage == Stage.GameOver)
            {
                LoginManager.Instance.OnBackButtonClicked();
                Destroy(gameObject);
                return;
            }
            // The loop reference is cleared after the fade so a second press does not fade it
            // again.
            if (GameMaker.GetGameKit().quizIntroLoop != null)
            {
                GameMaker.GetGameKit().quizIntroLoop.ActingVariation.FadeOutNowAndStop(1f);
                GameMaker.GetGameKit().quizIntroLoop = null;
            }
            
            titleRootPanel.SetActive(false);
            questionRootPanel.SetActive(true);

            if (_quizDataReceived)
                ShowCurrentQuestion(true);
        }

        /// <summary>
        /// Shows the current question, either fresh (isNewQuestion true) or as a retry after a
        /// wrong answer (false). The first new non-required question instead shows the bonus title
        /// and sets _isBonusRound; the title button then calls this again and the question appears.
        /// Either way, the method ends by setting WaitingForAnswer, clearing _selectedAnswers and
        /// starting the thinking sound and avatar animations.
        /// </summary>
        private void ShowCurrentQuestion(bool isNewQuestion)
        {
            var gameKit = GameMaker.GetGameKit();

            // Example: with questions required, required, optional, the third question first opens
            // the bonus title. On the next call _isBonusRound is true and the question itself
            // appears.
            if (isNewQuestion && !_isBonusRound && !(_questions[currentQuestionIndex].isRequired))
            {
                gameKit.CameraPathTrigger("HostToTitle");
                var lm = LanguageManager.Instance;
                ShowTitle(lm.GetTextValue("QuizBonusHeader1"), lm.GetTextValue("QuizBonusHeader2"), lm.GetTextValue("QuizBonusBody"));

                _isBonusRound = true;
                
                MasterAudio.PlaySoundAndForget("QuizBonus");
            }
            else
            {
                
                gameKit.CameraPathTrigger("HostToQuestion");
                
                // Display question
                if (isNewQuestion)
                {
                    var questionText = _questions[currentQuestionIndex].question;

                    // Arabic question text keeps its unchanged form in textBeforeFixes and is
                    // reshaped for display.
                    if (ArabicSupport.ArabicFixer.HasArabicCharacters(questionText))
                    {
                        questionLabel.textBeforeFixes = questionText;
                        questionText = ArabicSupport.ArabicFixer.Fix(questionText, true);
                    }
                    questionLabel.text = questionText;
                }

                // The question box scales in on every call, which also brings it back after
                // SelectedAnswer hid it.
                ScaleUpAndActive(questionBox.transform, 0);

                // Two-answer questions use the lower row of _answerLocalOrigins and place the
                // question box at y 156 instead of 246.
                var twoAnswers = _questions[currentQuestionIndex].answers.Count == 2;
                if (isNewQuestion)
                {
                    // Position of question box is lower if there's 2 answers
                    questionBox.transform.localPosition = new Vector2(questionBox.transform.localPosition.x, twoAnswers ? 156 : 246);
                    // Destroy any existing answers
                    NGUITools.DestroyChildren(answerTable.transform);
                    
                    // Text questions get a single input widget. Its changes re-run
                    // UpdateSubmitButtonState, so the word-count progress follows the typing.
                    if (CurrentQuestion.questionType == QuestionType.TextInput)
                    {
                        var answerObj = Instantiate(answerInputPrefab, answerTable.transform);
                        _currentUIInput = answerObj.GetComponent<QuizAnswerUIInput>();
                        _currentUIInput.input.onChange.Add(new EventDelegate(UpdateSubmitButtonState));
                        ScaleUpAndActive(_currentUIInput.scaleTransform, 0);
                    }
                    else
                    {
                        // Instantiate new answers
                        // We ned to swap the answers for every two answers if we have Arabic text
                        if (twoAnswers == false && ArabicSupport.ArabicFixer.HasArabicCharacters(_questions[currentQuestionIndex].question))
                        {
                            // Swaps answers in pairs so each row reads right to left: with four
                            // answers the order becomes 1,0,3,2. With an odd number of answers the
                            // last one stays in place. The swap is made in the stored
                            // answer list itself.
                            for (var i = 0; i + 1 < _questions[currentQuestionIndex].answers.Count; i += 2)
                            {
                                var oldAnswerOne = _questions[currentQuestionIndex].answers[i];
                                _questions[currentQuestionIndex].answers[i] = _questions[currentQuestionIndex].answers[i + 1];
                                _questions[currentQuestionIndex].answers[i + 1] = oldAnswerOne;
                            }      
                        }
                        
                
                        // Each answer button takes its slot from _answerLocalOrigins. With four
                        // answers, answer i uses slot i; with two, answer 0 uses slot 2 and answer
                        // 1 uses slot 3.
                        for (var i = 0; i < _questions[currentQuestionIndex].answers.Count; i++)
                        {
                            var answerObj = Instantiate(answerPrefab, answerTable.transform);
                            answerObj.transform.localPosition = _answerLocalOrigins[twoAnswers ? i + 2 : i];
                            var uiUnit = answerObj.GetComponent<QuizAnswerUIUnit>();
                            uiUnit.InitUI();
                            var answerText = _questions[currentQuestionIndex].answers[i].answer;
                            // Arabic answer text is reshaped, wrapped to the button label's width
                            // and right-aligned. Other text restores the unit's own original
                            // alignment.
                            if (ArabicSupport.ArabicFixer.HasArabicCharacters(answerText))
                            {
                                uiUnit.answerButton.label.textBeforeFixes = answerText;
                                answerText = ArabicSupport.ArabicFixer.Fix(answerText, true);
                                answerText = ArabicSupport.ArabicFixer.GetCorrectMultiLineText(answerText, uiUnit.answerButton.label.width,
                                    uiUnit.answerButton.label.bitmapFont, uiUnit.answerButton.label.ArabicFontSize);
                                uiUnit.answerButton.label.alignment = NGUIText.Alignment.Right;
                            }
                            else
                            {
                                uiUnit.answerButton.label.alignment = uiUnit.originalTextAlignment;
                            }

                            uiUnit.answerButton.label.text = answerText;
                            // The unit gets the answer and question IDs, the correctness flag from
                            // the quiz data, and a reference back to this display.
                            uiUnit.answerID = _questions[currentQuestionIndex].answers[i].id;
                            uiUnit.isCorrect = _questions[currentQuestionIndex].answers[i].isCorrect;
                            uiUnit.questionID = _questions[currentQuestionIndex].id;
                            uiUnit.quizDisplay = this;
                        }

                        // Cached count of correct answers. For SelectMultipleRightAndWrong it is
                        // the number of picks the player must make; for example, 2 correct out of
                        // 4 makes the button show /2.
                        _questions[currentQuestionIndex].correctAnswers =
                            _questions[currentQuestionIndex].answers.Where(x => x.isCorrect).Count();
                    }

                    // Only the multi-pick and text types show a submit button; SelectOne and
                    // SelectAnyOneAnswer questions get none.
                    submitButton.gameObject.SetActive(CurrentQuestion.questionType != QuestionType.SelectOne && CurrentQuestion.questionType != QuestionType.SelectAnyOneAnswer);
                    UpdateSubmitButtonState();

                    // Questions without an image URL leave the prompt hidden further down. A load
                    // still running for an earlier question is stopped, so its remaining steps do
                    // not run for this one.
                    if (!string.IsNullOrEmpty(CurrentQuestion.imageUrl))
                    {
                        if (_imagePromptCoroutine != null)
                        {
                            StopCoroutine(_imagePromptCoroutine);
                        }

                        _imagePromptCoroutine = GetAndDisplayQuestionImage(CurrentQuestion.imageUrl);
                        StartCoroutine(_imagePromptCoroutine);
                    }

                    // There are a number of tokens in the DropTokenParent
                    // Drop them one by one from the question box
                    if (!_questions[currentQuestionIndex].isAnswered)
                    {
                        // Tokens are laid out only for questions the server did not mark as
                        // answered; the parent then spins endlessly until an answer is committed.
                        // Each token starts at y 240, or at 100 above the counter if that is
                        // higher. Its z alternates sides with growing spread, so tokens 0 to 3 get
                        // z 0, 7, -14 and 21.
                        for (var i = 0; i < _questions[currentQuestionIndex].tokens; i++)
                        {
                            var tokenY = Mathf.Clamp(tokenCounter.transform.localPosition.y + 100, 240f, float.PositiveInfinity);
                            var newToken = NGUITools.AddChild(dropTokenParent.gameObject, dropTokenPrefab);
                            var dir = i % 2 == 0 ? -1 : 1;
                            var tokenZ = i * 7 * dir;
                            newToken.transform.localPosition = new Vector3(0f, tokenY, tokenZ);
                            // Grows each token to scale 3200 over half a second.
                            newToken.transform.DOScale(Vector3.one * 3200, 0.5f);
                        }

                        // Slowly spin the DropTokenParent
                        dropTokenParent.DOLocalRotate(Vector3.up * 359f, 10f, RotateMode.LocalAxisAdd)
                            .SetLoops(-1)
                            .SetEase(Ease.Linear);
                    }

                    //Setup for this question only
                    currentQuestionScore = -1;
                    
                    // The host speaks for 1.5 seconds as the question appears.
                    CharacterVoice.SpeakForDuration(gameObject, 1.5f, ChallengeManager.Instance.QuizHostName, false, clipOverlap: 0.2f);
                }
                else if (CurrentQuestion.questionType == QuestionType.SelectMultipleRightAndWrong)
                {
                    // Retry of a multi-pick question: picks that were already correct stay
                    // selected and the rest are cleared, so the player only replaces the wrong
                    // ones. The submit button returns.
                    for (var i = 0; i < answerTable.transform.childCount; i++)
                    {
                        var answerObj = answerTable.transform.GetChild(i).gameObject;
                        var uiUnit = answerObj.GetComponent<QuizAnswerUIUnit>();
                        if (uiUnit.wasAnsweredCorrectly == false)
                            uiUnit.Deselect();
                    }
                    submitButton.gameObject.SetActive(true);
                    UpdateSubmitButtonState();
                }
                else
                {
                    // Retry of a single-pick question: SelectedAnswer left only the chosen button
                    // visible, so the first visible child is moved back to its slot. The loop
                    // below then scales the hidden ones back in. Child order matches creation
                    // order, so index i finds the same slot as at creation.
                    for (var i = 0; i < answerTable.transform.childCount; i++)
                    {
                        var answerObj = answerTable.transform.GetChild(i).gameObject;
                        var uiUnit = answerObj.GetComponent<QuizAnswerUIUnit>();
                        if (uiUnit.scaleTransform.gameObject.activeSelf)
                        {
                            answerObj.transform.DOLocalMove(_answerLocalOrigins[twoAnswers ? i + 2 : i], 0.25f);
                            break;
                        }
                    }
                }
            }

            if (CurrentQuestion.questionType != QuestionType.TextInput)
            {
                // Shake the answer boxes in a row
                var shakeCount = 1;
                // Every answer button that is still hidden scales in, each half a second after the
                // previous one: the first at 0.5 s, the second at 1.0 s, and so on.
                for (var i = 0; i < answerTable.transform.childCount; i++)
                {
                    var answerObj = answerTable.transform.GetChild(i).gameObject;
                    var uiUnit = answerObj.GetComponent<QuizAnswerUIUnit>();
                    if (uiUnit.scaleTransform.gameObject.activeSelf == false)
                    {
                        var delay = shakeCount * 0.5f;
                        ScaleUpAndActive(uiUnit.scaleTransform, delay);
                        shakeCount++;
                    }
                }
            }

            if (!string.IsNullOrEmpty(CurrentQuestion.imageUrl))
            {
                ScaleUpAndActive(imagePromptRoot.transform, 0.1f);
            }
            else
            {
                imagePromptRoot.SetActive(false);
            }

            // Opens the stage for a new answer. _selectedAnswers is cleared so that Update waits
            // for the reply to this attempt, not the last one.
            _stage = Stage.WaitingForAnswer;
            _stageProgressTime = Time.time;
            _selectedAnswers = null;
            
            MasterAudio.PlaySoundAndForget("QuizThinking", 1, null, 0, "QuizThinking");
            gameKit.avatarAnimator.CrossFadeInFixedTime("nervous", 0.2f);
            gameKit.GetFirstAvatar().GetComponent<Animator>().CrossFadeInFixedTime("talk", 0.2f);
        }

        /// <summary>
        /// Shows the loading indicator while SocialManager loads the texture. It then reads the
        /// texture from SocialManager's shared dictionary under the same location key and removes
        /// that entry, so it is consumed once. The indexer requires the entry to be present after
        /// the load.
        /// </summary>
        private IEnumerator GetAndDisplayQuestionImage(string location)
        {
            imagePromptTexture.mainTexture = null;
            imagePromptLoading.SetActive(true);
            yield return StartCoroutine(SocialManager.Instance.LoadTexturePerformQuery(location, "",
                2, true));
            imagePromptLoading.SetActive(false);
            var t = SocialManager.Instance.m_dRequestedTextures[location];
            SocialManager.Instance.m_dRequestedTextures.Remove(location);
            imagePromptTexture.mainTexture = t;
        }

        /// <summary>
        /// Sets the submit button's state and progress display for the current question type.
        /// SelectOne and SelectAnyOneAnswer are left untouched.
        /// </summary>
        public void UpdateSubmitButtonState()
        {
            if (CurrentQuestion.questionType == QuestionType.TextInput)
            {
                // A word is any run of letters in any script, so digits and punctuation split or
                // drop words: "it's 42" counts two words. With minWords 5 and three words, the
                // labels read 3 and /5, the fill is 0.6 and the state is progress. From five words
                // on, the state is progress_next and the labels keep their last values.
                var wordCollection = Regex.Matches(_currentUIInput.input.value, @"\p{L}+");
                var stateName = wordCollection.Count >= CurrentQuestion.minWords ? "progress_next" : "progress";
                if (stateName == "progress")
                {
                    submitProgressCountLabel.text = wordCollection.Count.ToString();
                    submitProgressTotalLabel.text = "/" + CurrentQuestion.minWords;
                }
                // The zero check keeps an empty input at fill 0 whatever minWords is.
                submitProgressImage.fillAmount = wordCollection.Count == 0 ? 0 : (float) wordCollection.Count / (float) CurrentQuestion.minWords;
                submitButton.SetState(stateName);
            }
            else if (CurrentQuestion.questionType == QuestionType.SelectMultipleRightAndWrong)
            {
                // Example: with correctAnswers 2 and one pick, the labels read 1 and /2, the fill
                // is 0.5 and the state is progress. The second pick switches the state to
                // progress_next.
                var stateName = CanSelectMoreAnswers() ? "progress" : "progress_next";
                if (stateName == "progress")
                {
                    submitProgressCountLabel.text = GetSelectedAnswersCount().ToString();
                    submitProgressTotalLabel.text = "/" + CurrentQuestion.correctAnswers;
                }
                submitProgressImage.fillAmount = (float)GetSelectedAnswersCount() / (float)CurrentQuestion.correctAnswers;
                submitButton.SetState(stateName);
            }
            else if (CurrentQuestion.questionType == QuestionType.SelectMultipleNoWrong)
            {
                // Any number of picks is accepted; one pick is enough to enable the button.
                submitButton.SetState(GetSelectedAnswersCount() > 0 ? "next" : "disabled");
            }
        }

        /// <summary>
        /// Kills running tweens first so an earlier scale tween cannot override this one. It then
        /// collapses the Y scale to 0 and grows it back to 1 with an overshoot after the given
        /// delay.
        /// </summary>
        private void ScaleUpAndActive(Transform toScaleTransform, float delay)
        {
            toScaleTransform.DOKill();

            toScaleTransform.localScale = new Vector3(1, 0, 1);
            toScaleTransform.gameObject.SetActive(true);

            toScaleTransform.DOScaleY(1, 0.5f)
                .SetEase(Ease.OutBack)
                .SetDelay(delay);
        }

        /// <summary>
        /// Counts buttons that are picked now or were marked correct in an earlier attempt. Earlier
        /// correct picks of a retried multi-pick question therefore still count toward the limit.
        /// </summary>
        private int GetSelectedAnswersCount()
        {
            var selectedCount = 0;
            for (var i = 0; i < answerTable.transform.childCount; i++)
            {
                var answerObj = answerTable.transform.GetChild(i).gameObject;
                var uiUnit = answerObj.GetComponent<QuizAnswerUIUnit>();
                if (uiUnit.isSelected || uiUnit.wasAnsweredCorrectly)
                    selectedCount++;
            }
            return selectedCount;
        }

        /// <summary>
        /// Only SelectMultipleRightAndWrong has a cap, equal to its number of correct answers;
        /// every other type always allows more picks.
        /// </summary>
        public bool CanSelectMoreAnswers()
        {
            return CurrentQuestion.questionType != QuestionType.SelectMultipleRightAndWrong
                   || GetSelectedAnswersCount() < CurrentQuestion.correctAnswers;
        }

        /// <summary>
        /// Commits a single-pick answer visually: the other buttons and the question box hide, the
        /// chosen button flies to selectedAnswerTransform, and the stage becomes JustAnswered.
        /// Nothing is sent from here; Update proceeds once a SubmitQuizAnswer reply has filled
        /// _selectedAnswers.
        /// </summary>
        public void SelectedAnswer(Transform answerTransform)
        {
            // Other Answers hide, selected answer moves towards screen
            for (var i = 0; i < answerTable.transform.childCount; i++)
            {
                var answerObj = answerTable.transform.GetChild(i).gameObject;
                var uiUnit = answerObj.GetComponent<QuizAnswerUIUnit>();
                if (answerObj.transform != answerTransform)
                {
                    uiUnit.scaleTransform.gameObject.SetActive(false);
                }
            }

            questionBox.SetActive(false);
            answerTransform.DOMove(selectedAnswerTransform.position, 0.5f).SetEase(Ease.OutCubic);

            _stage = Stage.JustAnswered;
            _stageProgressTime = Time.time;

            var gameKit = GameMaker.GetGameKit();
            gameKit.CameraPathTrigger("QuestionToUser");

            imagePromptRoot.SetActive(false);
            
            gameKit.avatarAnimator.CrossFadeInFixedTime("angryPoint", 0.2f);

            // Cancel progress
            dropTokenParent.DOKill();
            // Killing the tweens stops the endless spin, and the parent turns back to zero
            // rotation over half a second.
            dropTokenParent.DOLocalRotate(Vector3.zero, 0.5f);
            
            MasterAudio.StopAllOfSound("QuizThinking");
            MasterAudio.PlaySoundAndForget(gameKit.mazeAvatar.GetComponent<Hero>().voiceName + "QuizAnswer");
        }

        /// <summary>
        /// Used by OnSubmitButtonClicked for multi-pick and text questions, whose buttons stay
        /// where they are.
        /// </summary>
        public void SelectedAnswers() // Same as above but without the animation bit
        {
            _stage = Stage.JustAnswered;
            _stageProgressTime = Time.time;
            
            imagePromptRoot.SetActive(false);
            
            var gameKit = GameMaker.GetGameKit();
            gameKit.CameraPathTrigger("QuestionToUser");
            gameKit.avatarAnimator.CrossFadeInFixedTime("angryPoint", 0.2f);

            // Cancel progress
            dropTokenParent.DOKill();
            dropTokenParent.DOLocalRotate(Vector3.zero, 0.5f);
            
            MasterAudio.StopAllOfSound("QuizThinking");
            MasterAudio.PlaySoundAndForget(gameKit.mazeAvatar.GetComponent<Hero>().voiceName + "QuizAnswer");
        }

        /// <summary>
        /// Builds a comma-separated list of the IDs of picked or previously correct buttons, in
        /// child order, for example "12,15". A comma goes before every ID except the first, and no
        /// picks give an empty string.
        /// </summary>
        string GetSelectedAnswerIDString()
        {
            var idString = "";
            for (var i = 0; i < answerTable.transform.childCount; i++)
            {
                var answerObj = answerTable.transform.GetChild(i).gameObject;
                var uiUnit = answerObj.GetComponent<QuizAnswerUIUnit>();
                if (uiUnit.isSelected || uiUnit.wasAnsweredCorrectly)
                {
                    if (!string.IsNullOrEmpty(idString))
                    {
                        idString += ",";
                    }
                    idString += uiUnit.answerID.ToString();
                }
            }
            return idString;
        }

        /// <summary>
        /// Returns the first button whose scale transform is active, which after SelectedAnswer is
        /// the chosen one. Returns null if none is visible.
        /// </summary>
        QuizAnswerUIUnit GetSelectedQuestion()
        {
            for (var i = 0; i < answerTable.transform.childCount; i++)
            {
                var answerObj = answerTable.transform.GetChild(i).gameObject;
                var uiUnit = answerObj.GetComponent<QuizAnswerUIUnit>();
                if (uiUnit.scaleTransform.gameObject.activeSelf)
                {
                    return uiUnit;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Linear search by answer ID; returns null when no button has it.
        /// </summary>
        private QuizAnswerUIUnit GetAnswerUIUnitByID(int id)
        {
            for (var i = 0; i < answerTable.transform.childCount; i++)
            {
                var answerObj = answerTable.transform.GetChild(i).gameObject;
                var uiUnit = answerObj.GetComponent<QuizAnswerUIUnit>();
                if (uiUnit.answerID == id)
                {
                    return uiUnit;
                }
            }
            return null;
        }

        /// <summary>
        /// An empty array counts as all correct.
        /// </summary>
        bool AreAllAnswersCorrect()
        {
            foreach (var answerData in _selectedAnswers)
            {
                if (!answerData.isCorrect) return false;
            }
            return true;
        }
        
        /// <summary>
        /// Marks the answered buttons for SelectOne and SelectMultipleRightAndWrong and sets the
        /// question score on the first attempt. It then plays the correct or the wrong path,
        /// reading the answers from _selectedAnswers as filled by HandleReplies.
        /// </summary>
        void ShowFeedback(AnswerData[] answerDatas)
        {
            foreach (var answerData in _selectedAnswers)
            {
                if (CurrentQuestion.questionType != QuestionType.TextInput && 
                    CurrentQuestion.questionType != QuestionType.SelectMultipleNoWrong &&
                    CurrentQuestion.questionType != QuestionType.SelectAnyOneAnswer)
                {
                    var uiUnit = GetAnswerUIUnitByID(answerData.id);
                    if (uiUnit != null) uiUnit.WasAnswered();
                }
            }
            
            GameKit gameKit = GameMaker.GetGameKit();
            if (currentQuestionScore == -1)
                currentQuestionScore = AreAllAnswersCorrect() ? 1 : 0;
            string[] animationList;
            if (AreAllAnswersCorrect())
            {
                // Tokens are awarded only for success on the first attempt. wasAnsweredThisSession
                // is set at the end of every feedback, so a correct retry after a wrong answer
                // earns none. isAnswered also excludes questions the server reports as already
                // answered.
                if (!CurrentQuestion.isAnswered && !CurrentQuestion.wasAnsweredThisSession && CurrentQuestion.tokens > 0)
                {
                    DropTokensToContainer();
                    SocialManager.Instance.GainedTokens(CurrentQuestion.tokens, true);
                }

                
                animationList = new [] { "victory", "fistPump", "hooray" };
                MasterAudio.PlaySoundAndForget("QuizCorrect");
                MasterAudio.PlaySoundAndForget(gameKit.mazeAvatar.GetComponent<Hero>().voiceName + "QuizCorrect", 1, null, 0.2f);
                MasterAudio.PlaySoundAndForget(_isBonusRound ? "CrowdCheerBig" : "CrowdCheer", 1, null, 0.5f);
                
            }
            else
            {
                animationList = new [] { "overwhelmed", "defeat", "defeated" };
                // On a wrong answer, every token flies to tokenShatterParent with delays of 0.11
                // s, 0.22 s and so on. Only the last token's tween calls ShatterTokens, with the
                // whole array captured, so all tokens shatter together once the last arrives. With
                // no tokens, nothing is scheduled.
                var tokens = new GameObject[dropTokenParent.childCount];

                for (var i = 0; i < dropTokenParent.childCount; i++)
                {
                    var token = dropTokenParent.GetChild(i).gameObject;
                    // Multiplier increment
                    float multi = (i + 1) * 0.11f;

                    tokens[i] = token;
                    
                    if(i == dropTokenParent.childCount - 1)
                        token.transform.DOMove(tokenShatterParent.position, 1).SetDelay(multi).SetEase(Ease.InExpo).OnComplete(() => ShatterTokens(tokens));
                    else
                        token.transform.DOMove(tokenShatterParent.position, 1).SetDelay(multi).SetEase(Ease.InExpo);
                }

                // Only the first wrong attempt at a question is counted.
                if (!CurrentQuestion.wasAnsweredThisSession)
                    _wrongAnswers++;
                
                MasterAudio.PlaySoundAndForget("QuizIncorrect");
                MasterAudio.PlaySoundAndForget(gameKit.mazeAvatar.GetComponent<Hero>().voiceName + "QuizIncorrect");
                MasterAudio.PlaySoundAndForget("CrowdApplause", 1, null, 0.5f);
            }
            // Picks one avatar animation at random from the chosen list.
            gameKit.avatarAnimator.CrossFadeInFixedTime(animationList[Random.Range(0, animationList.Length)], 0.2f);
            
            // Marks the question as attempted, so later attempts neither count as wrong again nor
            // earn tokens.
            CurrentQuestion.wasAnsweredThisSession = true;
        }

        /// <summary>
        /// Plays each token's shatter state and destroys the token two seconds later.
        /// </summary>
        void ShatterTokens(GameObject[] tokens)
        {
            for (var i = 0; i < tokens.Length; i++)
            {
                var animator = tokens[i].GetComponent<Animator>();
                animator.Play("shatter");
                Destroy(animator.gameObject, 2);
            }
        }

        /// <summary>
        /// Shows the host's reply and the Next button. The reply comes from the first answer entry;
        /// for multi-pick questions HandleReplies gives every entry the same reply. Arabic text
        /// keeps its unchanged form on the label and typewriter and is shown reshaped.
        /// </summary>
        void ShowHostResponse(AnswerData[] answerDatas)
        {
            var gameKit = GameMaker.GetGameKit();
            gameKit.CameraPathTrigger("UserToHost");

            feedbackTypewriter.ResetToBeginning();
            var feedbackText = answerDatas[0].reply;
            var feedbackTextFixed = feedbackText;
            
            if (ArabicSupport.ArabicFixer.HasArabicCharacters(feedbackTextFixed))
            {
                feedbackLabel.GetComponent<TypewriterEffect>().unfixedText = feedbackText;
                feedbackLabel.textBeforeFixes = feedbackText;
                feedbackTextFixed = ArabicSupport.ArabicFixer.Fix(feedbackText, true);
            }
            
            feedbackLabel.text = feedbackTextFixed;
            feedbackPanel.SetActive(true);
            buttonNext.gameObject.SetActive(true);
            
            string[] animationList;
            // The host's animation and the flag passed to SpeakWhileTyping both follow
            // AreAllAnswersCorrect.
            if (AreAllAnswersCorrect())
            {
                animationList = new [] { "clap" };
                CharacterVoice.SpeakWhileTyping(gameObject, feedbackTypewriter, ChallengeManager.Instance.QuizHostName, true, clipOverlap: 0.2f);
            }
            else
            {
                animationList = new [] { "no" };
                CharacterVoice.SpeakWhileTyping(gameObject, feedbackTypewriter, ChallengeManager.Instance.QuizHostName, false, clipOverlap: 0.2f);
            }
            
            gameKit.GetFirstAvatar().GetComponent<Animator>().CrossFadeInFixedTime(animationList[Random.Range(0, animationList.Length)], 0.2f);
        }

        /// <summary>
        /// Ignored outside WaitingForAnswer, so repeated presses do not submit twice. Multi-pick
        /// questions send the comma-separated IDs with empty text. Text questions lock the input
        /// and send the trimmed text with an empty ID list. Single-pick types send nothing here.
        /// </summary>
        public void OnSubmitButtonClicked()
        {
            if (_stage != Stage.WaitingForAnswer) return;
            if (CurrentQuestion.questionType == QuestionType.SelectMultipleRightAndWrong ||
                CurrentQuestion.questionType == QuestionType.SelectMultipleNoWrong)
            {
                SelectedAnswers();
                SocialManager.Instance.SubmitQuizAnswer(ChallengeManager.Instance.sessionUID, -1, GetSelectedAnswerIDString(), "", CurrentQuestion.id, gameObject);
            }
            else if (CurrentQuestion.questionType == QuestionType.TextInput)
            {
                SelectedAnswers();
                _currentUIInput.DisableInput();
                var response = _currentUIInput.input.value.Trim();
                SocialManager.Instance.SubmitQuizAnswer(ChallengeManager.Instance.sessionUID, -1, "", response, 
                    CurrentQuestion.id, gameObject);
            }
            
            submitButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Adds the question score, then decides the next step. Two cases end the quiz: a correct
        /// answer to the last question, or any wrong answer in the bonus round. Otherwise a correct
        /// answer advances the index, and a wrong one repeats the question through
        /// ShowCurrentQuestion(false).
        /// </summary>
        public void OnNextClicked()
        {
            if (_isBonusRound)
            {
                bonusScore += currentQuestionScore;
            }
            else
            {
                mainScore += currentQuestionScore;
            }
            feedbackPanel.SetActive(false);

            if ((currentQuestionIndex == _questions.Count - 1 && AreAllAnswersCorrect())
                || (_isBonusRound && !AreAllAnswersCorrect()))
            {
                // This is the last question and they got it right
                // OR They answered wrong in the bonus round
                EndQuiz();
            }
            else
            {
                if (AreAllAnswersCorrect())
                    currentQuestionIndex++;
                
                // Move onto next round
                if (currentQuestionIndex >= ChallengeManager.Instance.activeChallenge.quizRegularQuestions 
                    && ChallengeManager.Instance.activeChallenge.Status != "complete")
                {
                    // Once the index reaches the challenge's regular question count, the challenge
                    // is recorded as complete locally and on the server, as long as its Status is
                    // not yet "complete". Example: with quizRegularQuestions 3, a correct answer
                    // at index 2 moves the index to 3 and triggers this before the next question
                    // or the bonus title appears.
                    ChallengeManager.Instance.CreateLocalUserChallenge(ChallengeManager.Instance.activeChallenge, "", "complete", DateTime.Now, mainScore, bonusScore, 0, ChallengeManager.Instance.sessionUID,  !SocialManager.Instance.m_bIsConnectedToInternet);
                    SocialManager.Instance.UpdateUserChallenge("", "complete", ChallengeManager.Instance.activeChallenge.id, null, -1, false, true, ChallengeManager.Instance.activeChallenge.UserChallenge.score, ChallengeManager.Instance.activeChallenge.UserChallenge.score2, 0, ChallengeManager.Instance.sessionUID);
                }
                ShowCurrentQuestion(AreAllAnswersCorrect());
            }
        }

        /// <summary>
        /// Back is honored only once the regular questions are done or the bonus round has begun;
        /// before that it does nothing.
        /// </summary>
        public void OnBackButtonPressed()
        {
            if (currentQuestionIndex >= ChallengeManager.Instance.activeChallenge.quizRegularQuestions || _isBonusRound)
            {
                OnExit();
                ChallengeManager.Instance.UpdateCompletedChallenge();
            }
        }

        /// <summary>
        /// Returns at once if EndQuiz already ran. Otherwise it stops the quiz audio and destroys
        /// the display, first recording the challenge if one is active and at least one question
        /// was passed. The status is complete when the regular questions are done or the bonus
        /// round began, and started otherwise.
        /// </summary>
        public void OnExit()
        {
            if (_hasEnded) return;
            MasterAudio.StopBus("QuizBus");
            MasterAudio.StopPlaylist("Crowd");
            var completedStatus = (ChallengeManager.Instance.activeChallenge != null
                && currentQuestionIndex >= ChallengeManager.Instance.activeChallenge.quizRegularQuestions)
                || _isBonusRound;
            var completedString = completedStatus ? "complete" : "started";
                
            if (ChallengeManager.Instance.activeChallenge != null && currentQuestionIndex > 0)
            {
                ChallengeManager.Instance.CreateLocalUserChallenge(ChallengeManager.Instance.activeChallenge, "", completedString, DateTime.Now, mainScore, bonusScore, 0, ChallengeManager.Instance.sessionUID, !SocialManager.Instance.m_bIsConnectedToInternet);
                // The server update sends the challenge's current Status string, with
                // completedStatus passed as the separate completion flag.
                SocialManager.Instance.UpdateUserChallenge("", ChallengeManager.Instance.activeChallenge.Status, 
                    ChallengeManager.Instance.activeChallenge.id, null,-1, false, 
                    completedStatus, ChallengeManager.Instance.activeChallenge.UserChallenge.score,
                    ChallengeManager.Instance.activeChallenge.UserChallenge.score2, 0, 
                    ChallengeManager.Instance.sessionUID);
                
                // Best scores are rewritten when either the regular score or the total beats the
                // stored value, and both are then replaced. For example, stored 3 and 4 with a
                // main score of 3 and a bonus of 2 become 3 and 5. The card also gets this run's
                // question counts and refreshes.
                if (mainScore > ChallengeManager.Instance.activeChallenge.quizRegularScore ||
                    (mainScore + bonusScore) > ChallengeManager.Instance.activeChallenge.quizScore)
                {
                    var pathCardBase = ChallengeManager.Instance.GetPathCardById(ChallengeManager.Instance.activeChallenge.id);
                    pathCardBase.challenge.quizScore = mainScore + bonusScore;
                    pathCardBase.challenge.quizRegularScore = mainScore;
                    pathCardBase.challenge.quizQuestions = _questions.Count;
                    pathCardBase.challenge.quizRegularQuestions = _questions.Where(x => x.isRequired).Count();
                    pathCardBase.ConfigureToStatus(false);
                }
            }

            Destroy(gameObject);
        }

        /// <summary>
        /// Ends the quiz: it records completion, updates the best scores and shows a closing title
        /// whose body depends on tokens. The stage becomes GameOver, so the title button then
        /// leaves the quiz.
        /// </summary>
        private void EndQuiz()
        {
            _hasEnded = true;
            var gameKit = GameMaker.GetGameKit();
            gameKit.CameraPathTrigger("HostToTitle");

            MasterAudio.StopAllOfSound("QuizThinking");
            MasterAudio.PlaySoundAndForget("QuizEnd");
            
            var lm = LanguageManager.Instance;

            var endBody = string.Empty;
            var showConfetti = false;
            var gameName = ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.quiz ? "QuizStartHeader2" : "TalkShowStartHeader2";
            // Body choice: with no tokens on offer, it shows the correct count over the required
            // count, with confetti only when no first attempt was wrong. Otherwise it shows none
            // won, all won (for example 7 of 7) or some won (for example 3 of 7); the last two
            // come with confetti.
            if (_possibleWinnings == 0)
            {
                endBody = lm.GetTextValue("QuizEndBodyNumCorrect").Replace("<arg>", mainScore.ToString())
                    .Replace("<arg2>", _questions.Where(x => x.isRequired).Count().ToString());
                showConfetti = _wrongAnswers == 0;
            }
            else if (_winnings == 0)
            {
                endBody = lm.GetTextValue("QuizEndBodyNoTokens");
            }
            else if (_winnings == _possibleWinnings)
            {
                endBody = lm.GetTextValue("QuizEndBodyWonAllTokens").Replace("<arg>", _winnings.ToString()).Replace("<game_name>", lm.GetTextValue(gameName));
                showConfetti = true;
            }
            else
            {
                endBody = lm.GetTextValue("QuizEndBodyWonSomeTokens").Replace("<arg>", _winnings.ToString()).Replace("<game_name>", lm.GetTextValue(gameName));
                showConfetti = true;
            }
           
            ChallengeManager.Instance.CreateLocalUserChallenge(ChallengeManager.Instance.activeChallenge, "", "complete", DateTime.Now, mainScore, bonusScore, 0, ChallengeManager.Instance.sessionUID,  !SocialManager.Instance.m_bIsConnectedToInternet);
            ChallengeManager.Instance.CompleteActiveChallenge();
            // Same best-score rule as in OnExit.
            if (mainScore > ChallengeManager.Instance.activeChallenge.quizRegularScore ||
                (mainScore + bonusScore) > ChallengeManager.Instance.activeChallenge.quizScore)
            {
                var pathCardBase = ChallengeManager.Instance.GetPathCardById(ChallengeManager.Instance.activeChallenge.id);
                pathCardBase.challenge.quizScore = mainScore + bonusScore;
                pathCardBase.challenge.quizRegularScore = mainScore;
                pathCardBase.challenge.quizQuestions = _questions.Count;
                pathCardBase.challenge.quizRegularQuestions = _questions.Where(x => x.isRequired).Count();
                pathCardBase.ConfigureToStatus(false);
            }
            
            ShowTitle(lm.GetTextValue("QuizEndHeader1"), lm.GetTextValue(gameName), endBody, showConfetti);
            gameKit.GetFirstAvatar().GetComponent<Animator>().CrossFadeInFixedTime("chickenDance", 0.2f);
            CharacterVoice.Exclaim(ChallengeManager.Instance.QuizHostName);
            
            _stage = Stage.GameOver;
        }

        /// <summary>
        /// Handles this display's server replies; a result of zero only logs an error. Any request
        /// type other than SubmitQuizAnswer is parsed as the quiz data.
        /// </summary>
        public void HandleReplies(Dictionary<string, object> data)
        {
            var result = (int) data["result"];
            if (result != 0)
            {
                var request_type = (string) data["request_type"];
                if (request_type == "SubmitQuizAnswer")
                {
                    // Single-pick reply: one answer with the server's ID, reply and flag, and
                    // SelectAnyOneAnswer always counts as correct. IDs may arrive as int or
                    // string, and a flag is true only when its string is "t".
                    if (CurrentQuestion.questionType == QuestionType.SelectOne || CurrentQuestion.questionType == QuestionType.SelectAnyOneAnswer)
                    {
                        var answerData = new AnswerData();
                        answerData.id = (data["id"] is int) ? (int)data["id"] : int.Parse((string)data["id"]);
                        answerData.reply = (string) data["reply"];
                        answerData.isCorrect = CurrentQuestion.questionType == QuestionType.SelectAnyOneAnswer || (string) data["is_correct"] == "t";
                        _selectedAnswers = new[] {answerData};
                    }
                    else if (CurrentQuestion.questionType == QuestionType.SelectMultipleRightAndWrong)
                    {
                        // Multi-pick reply: one entry per submitted answer. A single reply,
                        // feedback or wrong_feedback depending on whether all were correct, is
                        // then copied to every entry.
                        var answers = (Dictionary<string, object>[]) data["answers"];
                        _selectedAnswers = new AnswerData[answers.Length];
                        var idx = 0;
                        foreach (var t in answers)
                        {
                            var answerData = new AnswerData();
                            answerData.id = (t["id"] is int) ? (int)t["id"] : int.Parse((string)t["id"]);
                            answerData.isCorrect = (string) t["is_correct"] == "t";
                            _selectedAnswers[idx] = answerData;
                            idx++;
                        }
                        
                        var globalReply = AreAllAnswersCorrect() ? (string) data["feedback"] :
                            (string) data["wrong_feedback"];
                        foreach (var answerData in _selectedAnswers)
                        {
                            answerData.reply = globalReply;
                        }
                    }
                    else if (CurrentQuestion.questionType == QuestionType.TextInput || 
                        CurrentQuestion.questionType == QuestionType.SelectMultipleNoWrong)
                    {
                        // Text and no-wrong questions always count as correct and use the server's
                        // feedback text.
                        var answerData = new AnswerData();
                        answerData.reply = (string) data["feedback"];
                        answerData.isCorrect = true;
                        _selectedAnswers = new[] {answerData};
                    }
                }
                else
                {
                    // The quiz arrives as flat rows, one per answer, each repeating its question's
                    // fields. Rows are grouped by quiz_question_id: the first row for an ID
                    // creates the question, and every row with a non-null quiz_answer_id adds one
                    // answer to it. A row without an answer ID only creates its question.
                    var questions = (Dictionary<string, object>[]) data["quiz"];
                    _questions = new List<QuestionData>();
                    var tokenMultiplier = 0;
                    foreach (var question in questions)
                    {
                        var qid = int.Parse((string) question["quiz_question_id"]);
                        var existingQuestion = GetQuestionByID(qid);
                        if (existingQuestion == null)
                        {
                            existingQuestion = new QuestionData();
                            existingQuestion.id = qid;
                            existingQuestion.question = (string) question["question"];
                            existingQuestion.isRequired = (string) question["is_required"] == "t";
                            existingQuestion.isAnswered = (string)question["answered"] == "t";
                            var questionTypeInt = (question["question_type"] is int) ? (int) question["question_type"] : int.Parse((string) question["question_type"]);
                            existingQuestion.questionType = (QuestionType) questionTypeInt;
                            existingQuestion.imageUrl = (string) question["image_url"];
                            if (question["min_words"] != null)
                                existingQuestion.minWords = (question["min_words"] is int) ? (int)question["min_words"] : int.Parse((string)question["min_words"]);
                            // Non-required questions ignore the server's token count and get
                            // doubling values in row order: the first gets 1, the next 2, then 4,
                            // 8 and so on. Required questions take their tokens from the row.
                            if (existingQuestion.isRequired == false)
                            {
                                if (tokenMultiplier == 0)
                                    tokenMultiplier = 1;
                                else
                                    tokenMultiplier *= 2;
                                existingQuestion.tokens = tokenMultiplier;
                            }
                            else
                            {
                                existingQuestion.tokens = int.Parse((string) question["tokens"]);
                            }
                            existingQuestion.answers = new List<AnswerData>();
                            _questions.Add(existingQuestion);
                        }
                        
                        if (question.ContainsKey("quiz_answer_id") && question["quiz_answer_id"] != null)
                        {
                            var answerData = new AnswerData();
                            answerData.id = int.Parse((string) question["quiz_answer_id"]);
                            answerData.answer = (string) question["answer"];
                            answerData.reply = (string) question["reply"];
                            answerData.isCorrect = (string) question["is_correct"] == "t";
                            existingQuestion.answers.Add(answerData);
                        }
                    }

                    // Example: required questions worth 2 and 3 plus bonus questions worth 1 and
                    // 2, none answered before, give 8. Questions already answered are left out.
                    _possibleWinnings = _questions.Where(x => !x.isAnswered).Sum(y => y.tokens);

                    // If the player has already left the title, the first question is shown now;
                    // otherwise TitleNextButtonPressed shows it.
                    if (questionRootPanel.activeSelf)
                        ShowCurrentQuestion(true);

                    _quizDataReceived = true;
                }
            }
            else
            {
                Debug.LogError("QUIZ: Something went wrong with the load. Do something sane here pls?");
            }
        }

        /// <summary>
        /// Moves every hanging token into tokenContainerParent and bounces it to the container's
        /// origin. Reparenting removes the child from dropTokenParent, so the loop runs downward to
        /// keep each remaining index valid. Delays are i × 0.15 s, so token 0 lands first even
        /// though it is moved last.
        /// </summary>
        private void DropTokensToContainer()
        {
            for (var i = dropTokenParent.childCount - 1; i >= 0; i--)
            {
                // Allows us to access ref within lambda
                var tokenTransform = dropTokenParent.GetChild(i);
                tokenTransform.parent = tokenContainerParent;
                var delay = i * 0.15f;
                tokenTransform.DOLocalMove(Vector2.zero, 0.5f).SetDelay(delay).SetEase(Ease.OutBounce).OnComplete(() => AddTokenToCount(tokenTransform));
            }
        }

        /// <summary>
        /// Runs as each token's drop finishes: it removes the token and raises the shown count, so
        /// _winnings counts only tokens that completed their drop.
        /// </summary>
        private void AddTokenToCount(Transform token)
        {
            Destroy(token.gameObject);
            _winnings++;
            tokenCounterLabel.text = _winnings.ToString();
        }
    }
}
