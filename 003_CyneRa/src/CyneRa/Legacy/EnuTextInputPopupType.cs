/*
 * Kinds of text input popup. Values follow declaration order, starting with ReportDesign as 0.
 */
namespace CyneRa.Legacy { 
    public enum EnuTextInputPopupType
    {
        ReportDesign, ReportComment, SendSTLEmail, SendSTLEmailGears, SetProxyCredentials,
        SchoolDetails, Feedback, EnterKey, ReportChallenge, ReportUser, CommentReply, ReplayComment, SetChallengeInfo
    }
}
