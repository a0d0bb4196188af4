/*
 * Runs a report wizard through one scene-wide instance. ShowReportPopup records what is being
 * reported and opens the first screen. Each sub-screen writes the player's choice into
 * screenFlow[screenFlowIndex] and calls ToNextScreen, which combines the current depth with that
 * choice to pick the next screen and then moves the index one level deeper. The Report…Screen
 * methods only map the report type to localization keys, sprite names and colours and hand them to
 * one of the screen components. Answers gathered along the way sit in public fields until
 * SendReport passes them, with the type and asset id, to SocialManager and destroys the popup.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class ReportPopup : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake; any later instance removes only its own component.
        /// </summary>
        public static ReportPopup Instance;

        public Transform parentElement;

        public GameObject reportScreen;

        public ReportOptionsScreen reportOptionsScreen;
        public ReportTextInputScreen reportTextInputScreen;
        public ReportEmailInputScreen reportEmailInputScreen;
        public ReportMessageOnlyScreen reportMessageOnlyScreen;
        public ReportMessageIconScreen reportMessageIconScreen;
        public EnuReportPopupType type;

        /// <summary>
        /// Has one entry per wizard level 0–3, each holding the option number 1–3 chosen at that
        /// level; screenFlowIndex is the level ToNextScreen acts on next.
        /// </summary>
        public int[] screenFlow;
        public int screenFlowIndex;

        public string emailAddress;
        /// <summary>
        /// Written by OnOptionSelect with the tapped label's text and by the text input screen with
        /// the typed text, so the later of the two is what SendReport sends.
        /// </summary>
        public string textInput;
        public float localY;
        public string assetID;
        void Awake()
        {
            // Destroy(this) removes only the duplicate component and leaves its GameObject; the
            // return keeps the duplicate from overwriting Instance or resetting the shared wizard
            // state.
            if (Instance != null)
            {
                Destroy(this);
                return;
            }

            Instance = this;

            screenFlow = new int[4];
            screenFlowIndex = 0;
            emailAddress = null;
            textInput = null;

            if (parentElement)
            {
                localY = parentElement.transform.localPosition.y;
            }
        }

        /// <summary>
        /// Level 0 is always recorded as choice 1 and the index moves to 1 before the root screen
        /// appears, so the root screen's own choice lands in screenFlow[1]. On a fresh instance,
        /// screenFlow becomes {1,0,0,0} and screenFlowIndex becomes 1.
        /// </summary>
        public void ShowReportPopup(EnuReportPopupType reportType, string currentAssetID)
        {
            type = reportType;
            assetID = currentAssetID;

            screenFlow[screenFlowIndex] = 1;
            screenFlowIndex++;

            Instance.ReportRootScreen();
        }
        /// <summary>
        /// The caller must already have stored the player's choice at screenFlow[screenFlowIndex].
        /// For a ReportMaze trace, root option 2 stores screenFlow[1]=2, case 1 shows the follow-up
        /// options, and the index becomes 2. Option 3 there stores screenFlow[2]=3, case 2 shows
        /// the too-hard screen, and the index becomes 3.
        /// </summary>
        public void ToNextScreen()
        {
            switch (screenFlowIndex)
            {
                case 0:
                    //ReportRootScreen
                    break;
                case 1:
                    //ReportOptionsScreen
                    switch (screenFlow[screenFlowIndex])
                    {
                        case 1:
                            Instance.ReportEmailInputScreen();
                            break;
                        case 2:
                            if(type == EnuReportPopupType.ReportComment)
                            {
                                Instance.ReportBeKindScreen();
                            }
                            else
                            {
                                Instance.ReportOptionsScreen();
                            }
                            break;
                        case 3:
                            Instance.ReportTextInputScreen();
                            break;
                    }
                    break;
                case 2:
                    //Sub Screens
                    switch (screenFlow[screenFlowIndex])
                    {
                        // Entry 0 is what a level holds when nothing wrote to it, for example
                        // after the free-text screen advances without storing a choice.
                        case 0:
                            Instance.ReportEmailInputScreen();//Screen should never appear
                            break;
                        case 1:
                            if (type == EnuReportPopupType.ReportUser)
                            {
                                Instance.ReportEmailInputScreen();
                            }
                            else
                            {
                                Instance.ReportBeKindScreen();
                            }
                            break;
                        case 2:
                            if (type == EnuReportPopupType.ReportUser)
                            {
                                Instance.ReportOptionsSubScreen();
                            }
                            else
                            {
                                Instance.ReportLikeMindScreen();
                            }
                            break;
                        case 3:
                            if (type == EnuReportPopupType.ReportUser)
                            {
                                Instance.ReportTextInputScreen();
                            }
                            else
                            {
                                Instance.ReportMoneyOrHardScreen();
                            }
                            break;
                    }
                    break;
                case 3:
                    //3rd Level Screen
                    switch (screenFlow[screenFlowIndex])
                    {
                        case 0:
                            Instance.ReportEmailInputScreen();//Screen should never appear
                            break;
                        case 1:
                            Instance.ReportBeKindScreen();//Screen should never appear
                            break;
                        case 2:
                            Instance.ReportLikeMindScreen();//Screen should never appear
                            break;
                        case 3:
                            Instance.ReportMoneyOrHardScreen();
                            break;
                    }
                    break;
            }
            // The index advances after every call, even when no case matched, so each ToNextScreen
            // moves exactly one level deeper; screenFlow has slots 0–3 only.
            screenFlowIndex++;
        }
        /// <summary>
        /// Builds the first screen for the current type. Entries left null keep whatever the option
        /// sprites already show, because ShowOptions skips empty values: these are the icons and
        /// colours for mission, maze and design, and the first icon for comments.
        /// </summary>
        public void ReportRootScreen()
        {
            string title = null;
            string message = null;
            string[] optionsLabel = new string[3];
            string[] optionsIcon = new string[3];
            string[] optionsColor = new string[3];

            switch (type)
            {
                case EnuReportPopupType.ReportUser:
                    title = "ReportUserTitle";
                    message = "ReportUserMessage";
                    optionsLabel[0] = "ReportOptionOffensiveUser";
                    optionsLabel[1] = "ReportOptionBadDesignsUser";
                    optionsLabel[2] = "ReportOptionOther";
                    optionsIcon[0] = "Herojis_Swearing";
                    optionsIcon[1] = "64px_BrokenHeart-Solid";
                    optionsColor[0] = "#96C93D";
                    optionsColor[1] = "#CFD3D3";
                    break;
                case EnuReportPopupType.ReportComment:
                    title = "ReportCommentTitle";
                    message = "ReportCommentMessage";
                    optionsLabel[0] = "ReportOptionOffensiveComment";
                    optionsLabel[1] = "ReportOptionSpamComment";
                    optionsLabel[2] = "ReportOptionOther";
                    optionsIcon[1] = "64px_Spam-Bin";
                    optionsColor[1] = "#D9EEEE";
                    break;
                case EnuReportPopupType.ReportMission:
                    title = "ReportMissionTitle";
                    message = "ReportMissionMessage";
                    optionsLabel[0] = "ReportOptionOffensive";
                    optionsLabel[1] = "ReportOptionDontLikeMission";
                    optionsLabel[2] = "ReportOptionOther";
                    break;
                case EnuReportPopupType.ReportMaze:
                    title = "ReportMazeTitle";
                    message = "ReportMazeMessage";
                    optionsLabel[0] = "ReportOptionOffensive";
                    optionsLabel[1] = "ReportOptionDontLikeMaze";
                    optionsLabel[2] = "ReportOptionOther";
                    break;
                case EnuReportPopupType.ReportDesign:
                    title = "ReportDesignTitle";
                    message = "ReportDesignMessage";
                    optionsLabel[0] = "ReportOptionOffensive";
                    optionsLabel[1] = "ReportOptionDontLikeDesign";
                    optionsLabel[2] = "ReportOptionOther";
                    break;
                case EnuReportPopupType.ReportPrintShopProblem:
                    title = "ReportPrintShopProblemTitle";
                    message = "ReportPrintShopProblemMessage";
                    break;
            }

            // Print-shop problems skip the options and open a free-text screen directly; that
            // screen's Next button emails the text instead of advancing the wizard.
            if (type == EnuReportPopupType.ReportPrintShopProblem)
            {
                reportTextInputScreen.ShowTextInput(title, message, "ReportProblemTextInput");
                return;
            }
                reportOptionsScreen.ShowOptions(title, message, optionsLabel, optionsIcon, optionsColor, true);
        }
        /// <summary>
        /// Builds the follow-up options after root choice 2. Comment and Mission share a two-choice
        /// layout with empty third entries and the third row hidden. Maze and Design offer a third
        /// choice, which level 2 sends to the too-hard or money screen.
        /// </summary>
        public void ReportOptionsScreen()
        {
            string title = null;
            string message = null;
            string[] optionsLabel = new string[3];
            string[] optionsIcon = new string[3];
            string[] optionsColor = new string[3];
            bool thirdButton = true;

            switch (type)
            {
                case EnuReportPopupType.ReportUser:
                    title = "ReportDontLikeTitle";
                    message = "ReportBadDesignsUserMessage";
                    optionsLabel[0] = "ReportOptionBadDesignsUserOffensive";
                    optionsLabel[1] = "ReportOptionBadDesignsUserDontLike";
                    optionsLabel[2] = "ReportOptionOther";
                    optionsIcon[0] = "Herojis_Crying Face";
                    optionsIcon[1] = "64px_BrokenHeart-Solid";
                    // These nulls make ShowOptions leave the third icon and colour as they already
                    // are for ReportUser.
                    optionsIcon[2] = null;
                    optionsColor[0] = "#EF3742";
                    optionsColor[1] = "#CFD3D3";
                    optionsColor[2] = null;
                    break;
                case EnuReportPopupType.ReportComment:
                case EnuReportPopupType.ReportMission:
                    title = "ReportDontLikeTitle";
                    message = "ReportMissionMessage";
                    optionsLabel[0] = "ReportOptionNotGoodMission";
                    optionsLabel[1] = "ReportOptionCopy";
                    optionsLabel[2] = "";
                    optionsIcon[0] = "64px_BrokenHeart-Solid";
                    optionsIcon[1] = "MAK_Gallery_Version - Rocket";
                    optionsIcon[2] = "";
                    optionsColor[0] = "#CFD3D3";
                    optionsColor[1] = "#0D598F";
                    optionsColor[2] = "";
                    thirdButton = false;
                    break;
                case EnuReportPopupType.ReportMaze:
                    title = "ReportDontLikeTitle";
                    message = "ReportMazeMessage";
                    optionsLabel[0] = "ReportOptionNotGood";
                    optionsLabel[1] = "ReportOptionCopy";
                    optionsLabel[2] = "ReportOptionHard";
                    optionsIcon[0] = "64px_BrokenHeart-Solid";
                    optionsIcon[1] = "MAK_Gallery_Version - Rocket";
                    optionsIcon[2] = "Herojis_Exploding Head 2";
                    optionsColor[0] = "#CFD3D3";
                    optionsColor[1] = "#0D598F";
                    optionsColor[2] = "#4E4F54";
                    break;
                case EnuReportPopupType.ReportDesign:
                    title = "ReportDontLikeTitle";
                    message = "ReportDesignMessage";
                    optionsLabel[0] = "ReportOptionNotGood";
                    optionsLabel[1] = "ReportOptionCopy";
                    optionsLabel[2] = "ReportOptionExpensive";
                    optionsIcon[0] = "64px_BrokenHeart-Solid";
                    optionsIcon[1] = "MAK_Gallery_Version - Rocket";
                    optionsIcon[2] = "MAK_Modal_Big M Token";
                    optionsColor[0] = "#CFD3D3";
                    optionsColor[1] = "#0D598F";
                    optionsColor[2] = "#00ADA8";
                    break;
            }

            reportOptionsScreen.ShowOptions(title, message, optionsLabel, optionsIcon, optionsColor, thirdButton);
        }
        /// <summary>
        /// Only ReportUser fills anything here, and in this class the method is called only for
        /// ReportUser at level 2 with choice 2. Any other type would pass a null title and message
        /// with arrays of nulls.
        /// </summary>
        public void ReportOptionsSubScreen()
        {
            //For Report user - If user wants inappropriate Design
            string title = null;
            string message = null;
            string[] optionsLabel = new string[3];
            string[] optionsIcon = new string[3];
            string[] optionsColor = new string[3];

            switch (type)
            {
                case EnuReportPopupType.ReportUser:
                    title = "ReportDontLikeTitle";
                    message = "ReportBadDesignsUserMessage";
                    optionsLabel[0] = "ReportOptionBadDesignsUserNotGood";
                    optionsLabel[1] = "ReportOptionBadDesignsUserCopy";
                    optionsLabel[2] = "ReportOptionBadDesignsUserExpensive";
                    optionsIcon[0] = "64px_BrokenHeart-Solid";
                    optionsIcon[1] = "MAK_Gallery_Version - Rocket";
                    optionsIcon[2] = "MAK_Modal_Big M Token";
                    optionsColor[0] = "#CFD3D3";
                    optionsColor[1] = "#0D598F";
                    optionsColor[2] = "#00ADA8";
                    break;
                case EnuReportPopupType.ReportDesign:
                    break;
                case EnuReportPopupType.ReportComment:
                    break;
                case EnuReportPopupType.ReportPrintShopProblem:
                    break;
                case EnuReportPopupType.ReportMaze:
                    break;
                case EnuReportPopupType.ReportMission:
                    break;
            }
            reportOptionsScreen.ShowOptions(title, message, optionsLabel, optionsIcon, optionsColor, true);
        }
        /// <summary>
        /// All five option-based types share the same keys; ReportPrintShopProblem matches no case
        /// and would pass null keys.
        /// </summary>
        public void ReportEmailInputScreen()
        {
            string title = null;
            string message = null;
            string textFieldLabel = null;
            string emailParentsMessage = null;

            switch (type)
            {
                case EnuReportPopupType.ReportUser:
                case EnuReportPopupType.ReportComment:
                case EnuReportPopupType.ReportDesign:
                case EnuReportPopupType.ReportMaze:
                case EnuReportPopupType.ReportMission:
                    title = "ReportEmailInputTitle";
                    message = "ReportEmailInputMessage";
                    textFieldLabel = "ReportEmailTextField";
                    emailParentsMessage = "ReportEmailParentsMessage";
                    break;
            }

            reportEmailInputScreen.ShowEmailInput(title, message, textFieldLabel, emailParentsMessage);
        }
        /// <summary>
        /// Supplies per-type keys for the free-text step; print-shop problems build their own text
        /// screen in ReportRootScreen, so they have no case here.
        /// </summary>
        public void ReportTextInputScreen()
        {
            string title = null;
            string message = null;
            string textFieldLabel = null;

            switch (type)
            {
                case EnuReportPopupType.ReportUser:
                    title = "ReportUserTitle";
                    message = "ReportTextInputMessageUser";
                    textFieldLabel = "ReportTextInputFieldUser";
                    break;
                case EnuReportPopupType.ReportComment:
                    title = "ReportCommentTitle";
                    message = "ReportTextInputMessageComment";
                    textFieldLabel = "ReportTextInputFieldComment";
                    break;
                case EnuReportPopupType.ReportMission:
                    title = "ReportMissionTitle";
                    message = "ReportTextInputMessageMission";
                    textFieldLabel = "ReportTextInputFieldMission";
                    break;
                case EnuReportPopupType.ReportMaze:
                    title = "ReportMazeTitle";
                    message = "ReportTextInputMessageMaze";
                    textFieldLabel = "ReportTextInputFieldMaze";
                    break;
                case EnuReportPopupType.ReportDesign:
                    title = "ReportDesignTitle";
                    message = "ReportTextInputMessageDesign";
                    textFieldLabel = "ReportTextInputFieldDesign";
                    break;
            }

            reportTextInputScreen.ShowTextInput(title, message, textFieldLabel);
        }

        /// <summary>
        /// Mission and Comment use the icon screen with type-specific text and icon, while Maze,
        /// Design and User share a text-only screen. Each branch makes its own Show call, so
        /// ReportPrintShopProblem shows nothing.
        /// </summary>
        public void ReportBeKindScreen()
        {
            string title = null;
            string message = null;
            string suggestion = null;

            switch (type)
            {
                case EnuReportPopupType.ReportMission:
                    title = "ReportBeKindTitle";
                    message = "ReportBeKindMessageMission";
                    suggestion = "ReportBeKindSuggestionMission";
                    reportMessageIconScreen.ShowMessageIcon(title, message, suggestion, EnuMessageIconScreenType.MissionStar, assetID);
                    break;
                case EnuReportPopupType.ReportComment:
                    title = "ReportBeKindTitle";
                    message = "ReportBeKindMessageComment";
                    suggestion = "ReportBeKindSuggestionComment";
                    reportMessageIconScreen.ShowMessageIcon(title, message, suggestion, EnuMessageIconScreenType.BrokenHeart, assetID);
                    break;
                case EnuReportPopupType.ReportMaze:
                case EnuReportPopupType.ReportDesign:
                case EnuReportPopupType.ReportUser:
                    title = "ReportBeKindTitle";
                    message = "ReportBeKindMessage";
                    suggestion = "ReportBeKindSuggestion";
                    reportMessageOnlyScreen.ShowMessageOnly(title, message, suggestion, assetID);
                    break;
            }
        }

        /// <summary>
        /// The icon screen is shown whatever the type; for ReportPrintShopProblem its keys stay
        /// null.
        /// </summary>
        public void ReportLikeMindScreen()
        {
            string title = null;
            string message = null;
            string suggestion = null;

            switch (type)
            {
                case EnuReportPopupType.ReportUser:
                case EnuReportPopupType.ReportComment:
                case EnuReportPopupType.ReportDesign:
                case EnuReportPopupType.ReportMaze:
                case EnuReportPopupType.ReportMission:
                    title = "ReportLikeMindTitle";
                    message = "ReportLikeMindMessage";
                    suggestion = "ReportLikeMindSuggestion";
                    break;
            }

            reportMessageIconScreen.ShowMessageIcon(title, message, suggestion, EnuMessageIconScreenType.LikeMind, assetID);
        }
        /// <summary>
        /// Design and user reports end on the money message, while comment, maze and mission
        /// reports end on the too-hard icon screen. No screen is shown for print-shop problems.
        /// </summary>
        public void ReportMoneyOrHardScreen()
        {
            string title = null;
            string message = null;
            string suggestion = null;

            switch (type)
            {
                case EnuReportPopupType.ReportUser:
                    title = "ReportMoneyTitle";
                    message = "ReportMoneyMessage";
                    suggestion = "ReportMoneySuggestion";
                    reportMessageOnlyScreen.ShowMessageOnly(title, message, suggestion, assetID);
                    break;
                case EnuReportPopupType.ReportDesign:
                    title = "ReportMoneyTitle";
                    message = "ReportMoneyMessage";
                    suggestion = "ReportMoneySuggestion";
                    reportMessageOnlyScreen.ShowMessageOnly(title, message, suggestion, assetID);
                    break;
                case EnuReportPopupType.ReportComment:
                case EnuReportPopupType.ReportMaze:
                case EnuReportPopupType.ReportMission:
                    title = "ReportHardTitle";
                    message = "ReportHardMessage";
                    suggestion = "ReportHardSuggestion";
                    reportMessageIconScreen.ShowMessageIcon(title, message, suggestion, EnuMessageIconScreenType.Hard, assetID); 
                    break;
            }
        }
        /// <summary>
        /// As the final step, the enum is sent as its integer value together with the collected
        /// email, text and asset id, and the popup is closed straight after the call returns.
        /// </summary>
        public void SendReport()
        {
            int ntype = (int)type;
            SocialManager.Instance.ReportAbuse(ntype, emailAddress, textInput, assetID, 0, HandleSocialEvents.Instance.gameObject);
            
            Instance.CloseReportPopup();
        }

        /// <summary>
        /// Destroys the reportScreen object; nothing here resets screenFlow, screenFlowIndex or the
        /// collected answers.
        /// </summary>
        public void CloseReportPopup()
        {
            Destroy(reportScreen);
        }

    }
}
