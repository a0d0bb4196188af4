/*
 * Plain data for a quiz question and its answers, with flags for whether the question has been
 * answered. Unless set otherwise, correctAnswers defaults to 1 and minWords to 6.
 */
using System.Collections.Generic;

namespace CyneRa.Legacy
{
    public class AnswerData
    {
        public int id;
        public string answer;
        public string reply;
        public bool isCorrect;
    }

    public class QuestionData
    {
        public int id;
        public string question;
        public bool isRequired;
        public int tokens;
        public bool isAnswered = false;
        public List<AnswerData> answers;
        public QuestionType questionType;
        public string imageUrl;
        public int correctAnswers = 1;
        public int minWords = 6;
        public bool wasAnsweredThisSession = false;
    }
}
