namespace CyneRa.Legacy { 
    public enum QuestionType
    {
        Regular,
        SelectMultipleNoWrong,
        TextInput,
        SelectMultipleRightAndWrong,
        SelectAnyOneAnswer,
        // Values the callers use that were missing:
        SelectOne,
        SelectOneAnswer
    }
}
