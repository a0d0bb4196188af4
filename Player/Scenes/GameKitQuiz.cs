using UnityEngine;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The game kit's quiz (QuizDisplay), which GameKit.GetCurrentQuizUI loads from Resources ("Prefabs/QuizUI") as a quiz
    /// challenge's game shows its question: the title card (its header, title and description, and its button on), the question
    /// panel (the question in its box, the answers' table, the submit button with its states and progress, the image a question
    /// may show, the host's feedback typed out with the next button), the tokens won and the confetti; an answer is a prefab of its
    /// own, which the table takes a copy of for each answer.
    /// </summary>
    public static class GameKitQuiz
    {
        public static void Register(Transform held)
        {
            var quizType = Find("CyneRa.Legacy.QuizDisplay");
            if (quizType == null) return;
            var prefabs = Make("QuizPrefabs", held, false);
            var go = MakeUI("QuizUI", prefabs.transform);
            var quiz = go.AddComponent(quizType);

            var title = MakeUI("TitleRootPanel", go.transform, false);
            TrySet(quiz, "titleRootPanel", title);
            TrySet(quiz, "titleLetsPlayLabel", MakeUI("TitleLetsPlayLabel", title.transform).AddComponent<TextFx.TextFxNGUI>());
            TrySet(quiz, "titleLabel", MakeUI("TitleLabel", title.transform).AddComponent<TextFx.TextFxNGUI>());
            TrySet(quiz, "titleDescriptionLabel", MakeUI("TitleDescriptionLabel", title.transform).AddComponent<UILabel>());
            Button("TitleNextButton", title.transform, quiz, "TitleNextButtonPressed");

            var question = MakeUI("QuestionRootPanel", go.transform, false);
            TrySet(quiz, "questionRootPanel", question);
            var box = MakeUI("QuestionBox", question.transform);
            TrySet(quiz, "questionBox", box);
            TrySet(quiz, "questionLabel", MakeUI("QuestionLabel", box.transform).AddComponent<UILabel>());
            TrySet(quiz, "answerTable", MakeUI("AnswerTable", question.transform).AddComponent<UITable>());
            TrySet(quiz, "selectedAnswerTransform", MakeUI("SelectedAnswer", question.transform).transform);
            var submit = EditorReplayer.StateButton(question.transform, "SubmitButton", "disabled", "next", "progress", "progress_next");
            ((UIButton)Get(submit, "button")).onClick.Add(new EventDelegate((MonoBehaviour)quiz, "OnSubmitButtonClicked"));
            TrySet(quiz, "submitButton", submit);
            TrySet(quiz, "submitProgressImage", MakeUI("ProgressImage", submit.transform).AddComponent<UISprite>());
            TrySet(quiz, "submitProgressCountLabel", MakeUI("ProgressCountLabel", submit.transform).AddComponent<UILabel>());
            TrySet(quiz, "submitProgressTotalLabel", MakeUI("ProgressTotalLabel", submit.transform).AddComponent<UILabel>());
            var image = MakeUI("ImagePromptRoot", question.transform, false);
            TrySet(quiz, "imagePromptRoot", image);
            TrySet(quiz, "imagePromptTexture", MakeUI("ImagePromptTexture", image.transform).AddComponent<UITexture>());
            TrySet(quiz, "imagePromptLoading", MakeUI("ImagePromptLoading", image.transform, false));
            var feedback = MakeUI("FeedbackPanel", question.transform, false);
            TrySet(quiz, "feedbackPanel", feedback);
            var feedbackLabel = MakeUI("FeedbackLabel", feedback.transform).AddComponent<UILabel>();
            TrySet(quiz, "feedbackLabel", feedbackLabel);
            TrySet(quiz, "feedbackTypewriter", feedbackLabel.gameObject.AddComponent<TypewriterEffect>());
            // (The quiz sets what its next button does.)
            TrySet(quiz, "buttonNext", Button("NextButton", feedback.transform, null, null).GetComponent<UIButton>());

            // The tokens a right answer drops into the counter (a wrong one's shatter), and the confetti of a quiz won.
            var token = Make("DropToken", prefabs.transform);
            token.AddComponent<Animator>();
            TrySet(quiz, "dropTokenPrefab", token);
            foreach (var parent in new[] { "dropTokenParent", "tokenContainerParent", "tokenShatterParent" })
                TrySet(quiz, parent, MakeUI(parent, go.transform).transform);
            var counter = MakeUI("TokenCounter", go.transform);
            TrySet(quiz, "tokenCounter", counter);
            TrySet(quiz, "tokenCounterLabel", MakeUI("TokenCounterLabel", counter.transform).AddComponent<UILabel>());
            TrySet(quiz, "confettiParticle", Make("Confetti", go.transform).AddComponent<ParticleSystem>());

            // An answer: its button and label (scaled in as the question shows), its border (the answer's mark), the particles of a
            // right one; a press on it answers (QuizAnswerUIUnit.OnClick).
            var answer = MakeUI("Answer", prefabs.transform);
            answer.AddComponent<BoxCollider>();
            var unit = Add(answer, "CyneRa.Legacy.QuizAnswerUIUnit");
            var scale = MakeUI("Scale", answer.transform, false);
            TrySet(unit, "scaleTransform", scale.transform);
            TrySet(unit, "answerButton", EditorReplayer.StateButton(scale.transform, "AnswerButton"));
            TrySet(unit, "border", MakeUI("Border", scale.transform, false).AddComponent<UISprite>());
            TrySet(unit, "correctParticle", Make("CorrectParticle", answer.transform).AddComponent<ParticleSystem>());
            TrySet(unit, "quizDisplay", quiz);
            TrySet(quiz, "answerPrefab", answer);
            // A free answer: its input (its edits count the words), scaled in as the question shows.
            var free = MakeUI("AnswerInput", prefabs.transform);
            var input = MakeInput("Input", free.transform, null, null, null);
            var freeUnit = Add(free, "CyneRa.Legacy.QuizAnswerUIInput");
            TrySet(freeUnit, "input", input);
            TrySet(freeUnit, "inputCollider", input.GetComponent<BoxCollider>());
            TrySet(freeUnit, "scaleTransform", input.transform);
            TrySet(quiz, "answerInputPrefab", free);
            Resources.Register("Prefabs/QuizUI", go);
        }
    }
}
