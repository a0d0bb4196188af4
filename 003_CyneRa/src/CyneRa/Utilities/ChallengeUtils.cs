/*
 * Defines five fixed lower-case challenge status strings as constants, so every caller compares
 * against one shared spelling.
 */
namespace CyneRa.Utilities
{
    public class ChallengeUtils
    {

        public const string ChallengeStatus_Pass = "pass";
        public const string ChallengeStatus_Complete = "complete";
        public const string ChallengeStatus_Waiting = "waiting";
        public const string ChallengeStatus_Fail = "fail";
        public const string ChallengeStatus_Started = "started";

    }


}
