/*
 * Handles one answer button in a quiz. For multi-select questions a click toggles this answer's
 * selection. For single-choice questions a click hands the answer to the quiz display and submits
 * it through SocialManager straight away. WasAnswered then colours the border by correctness,
 * shakes the button and plays particles when the answer is correct. A correctly answered unit
 * ignores any later clicks.
 */
using UnityEngine;
using DG.Tweening;

namespace CyneRa.Legacy
{
    public class QuizAnswerUIUnit : ReplayUIBase
    {
        public Transform scaleTransform;
        public MEButton answerButton;
        public UISprite border;
        public int answerID;
        public int questionID;
        public bool isCorrect;
        public QuizDisplay quizDisplay;
        public ParticleSystem correctParticle;
        public bool isSelected;
        public bool wasAnsweredCorrectly;
        public NGUIText.Alignment originalTextAlignment;
        
        public override void InitUI()
        {
        }

        void Start()
        {
            originalTextAlignment = answerButton.label.alignment;
        }

        public override void SetDisplay(bool to)
        {
            answerButton.gameObject.SetActive(to);
        }

        public void OnClick()
        {
            // Once the display allows no more selections, only units that are already selected
            // still react, so a click can still undo a choice.
            if(wasAnsweredCorrectly || (!quizDisplay.CanSelectMoreAnswers() && !isSelected))
                return;

            if(quizDisplay.GetStage() == QuizDisplay.Stage.WaitingForAnswer)
            {
                if ((quizDisplay.CurrentQuestion.questionType == QuestionType.SelectMultipleRightAndWrong) ||
                        (quizDisplay.CurrentQuestion.questionType == QuestionType.SelectMultipleNoWrong))
                {
                    // A second click clears the choice. The submit button state is refreshed after
                    // every toggle.
                    isSelected = !isSelected;
                    border.color = (isSelected ? Colours.Instance.brightBlue : Color.white);
                    border.gameObject.SetActive(isSelected);
                    quizDisplay.UpdateSubmitButtonState();
                }
                else if((quizDisplay.CurrentQuestion.questionType == QuestionType.SelectOneAnswer) ||
                        (quizDisplay.CurrentQuestion.questionType == QuestionType.SelectAnyOneAnswer))
                {
                    quizDisplay.SelectedAnswer(transform);
                    SocialManager.Instance.SubmitQuizAnswer(ChallengeManager.Instance.sessionUID, answerID, "", "", questionID, quizDisplay.gameObject);
                }
            }
        }

        public void WasAnswered()
        {
            border.color = (isCorrect ? Colours.Instance.lime : Colours.Instance.muskPink);
            border.gameObject.SetActive(true);
            transform.DOShakeScale(1, .35f, 10, 0f, true);
            if(isCorrect)
            {
                correctParticle.Play();
            }
            // Only a correct answer blocks further clicks; a wrong one stays clickable.
            wasAnsweredCorrectly = isCorrect;
        }

        public void Deselect()
        {
            // Clears the selection and hides the border but leaves wasAnsweredCorrectly as it is.
            isSelected = false;
            border.color = Color.white;
            border.gameObject.SetActive(false);
        }
    }
}
