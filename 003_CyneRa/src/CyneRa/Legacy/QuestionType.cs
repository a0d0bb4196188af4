namespace CyneRa.Legacy { 
    public enum QuestionType
    {
        Regular,
        SelectMultipleNoWrong,
        TextInput,
        SelectMultipleRightAndWrong,
        SelectAnyOneAnswer
    }
}
