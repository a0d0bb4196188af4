namespace CyneRa.Legacy { 
    public enum QuestionType
    {
        Regular,
        SelectMultipleNoWrong,
        TextInput,
        SelectMultipleRightAndWrong,
        SelectAnyOneAnswer,
        // Values the callers use that were missing: one answer tapped, which QuizDisplay calls SelectOne and QuizAnswerUIUnit
        // SelectOneAnswer.
        SelectOne,
        SelectOneAnswer = SelectOne
    }
}
