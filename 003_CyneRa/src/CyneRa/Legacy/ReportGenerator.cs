/*
 * Builds one self-contained HTML report per local user, listing their designs and teacher
 * assessments. ShowDialogue fills the student dropdown and GenerateReport checks the teacher
 * password before asking for a folder. GenerateReportAtLocation receives that folder and starts
 * the coroutine chain: users, then per-user file loading, then HTML writing. Create opens the
 * shared writer, AddDesign and the other helpers append to it, and Publish closes it, so writes
 * must happen in that order. Image downloads run beside the loading and are tracked in
 * activeRequests, which the per-user step drains before it writes anything.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DataModel;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class ReportGenerator : MonoBehaviour
    {
        public GameObject DownloadDialoguePanel;
        public GameObject DownloadErrorPanel;
        public GameObject UIBlocker;
        public UIInput TeacherPassword;
        public UIPopupListEx StudentDropdown;
        public UIPopupListEx ContentDropdown;

        /// <summary>
        /// Folder picked by the user; GenerateReportAtLocation stores it, Create places report
        /// files in it and the coroutine opens it in Explorer at the end.
        /// </summary>
        private string path = "";

        /// <summary>
        /// Assigned only in ShowDialogue and GenerateReport, so it stays null until one of them has
        /// run on some instance.
        /// </summary>
        public static ReportGenerator Instance;
        /// <summary>
        /// Loading is shown and NotLoading hidden while reports are being generated, then swapped
        /// back afterwards.
        /// </summary>
        public GameObject Loading;
        public GameObject NotLoading;

        public List<LocalUser> users;

        /// <summary>
        /// Number of files or designs handled between frame yields; with 8, the coroutines pause
        /// after the 8th, 16th and so on.
        /// </summary>
        public int StepsPerYield = 8;

        /// <summary>
        /// Hex colours used in AddBodyText style attributes: red for Below Satisfactory, yellow for
        /// Satisfactory, green for Above Satisfactory.
        /// </summary>
        private string red = "#EF3742";
        private string yellow = "#F68C28";
        private string green = "#82BC00";

        /// <summary>
        /// Shared by Create, the Add helpers and Publish, which write the one open report file in
        /// sequence.
        /// </summary>
        private StreamWriter writer;
        /// <summary>
        /// Counts designs written in the current section; its parity decides when AddDesign opens
        /// or closes a two-column table row.
        /// </summary>
        private int designsWritten;

        /// <summary>
        /// Makes Update do its work on the first frame only.
        /// </summary>
        bool UIButtonActiveConfigured = false;
        public void Update()
        {
            if (UIButtonActiveConfigured)
                return;

            // The report button's parent stays visible only when the region is UAE or UAEStaging
            // and a teacher password is set.
            if ((SocialManager.Instance.activeRegion != EnuRegion.UAE && SocialManager.Instance.activeRegion != EnuRegion.UAEStaging) || TeacherPasswordAccess.Instance.password == "")
                NotLoading.transform.parent.gameObject.SetActive(false);

            UIButtonActiveConfigured = true;
        }

        /// <summary>
        /// Resets the dialogue and rebuilds the student list from the users stored on this device.
        /// </summary>
        public void ShowDialogue()
        {
            Instance = this;
            DownloadDialoguePanel.SetActive(true);
            DownloadErrorPanel.SetActive(false);
            UIBlocker.SetActive(true);
            TeacherPassword.value = "";
            StudentDropdown.Clear();
            StudentDropdown.itemData.Clear();
            // Entry 0 stands for every user; GenerateReportCoroutine compares the selection
            // against items[0] to detect it.
            StudentDropdown.AddItem("All users on this device");
            StudentDropdown.itemData[StudentDropdown.itemData.Count - 1] = "All users on this device";

            users = MakerAssets.Instance.GetLocalUsers();
            foreach (LocalUser user in users)
            {
                // If the user file is missing or unreadable the catch leaves name empty and the
                // label falls back to the username alone.
                string name = "";
                try
                {
                    UserInfo userInfo = new UserInfo();
                    userInfo.Deserialize(File.ReadAllBytes(user.rootPath + Path.DirectorySeparatorChar + user.id + ".user"));
                    name = userInfo.realname;
                }
                catch
                {
                }

                StudentDropdown.AddItem(name == "" || name == null ? user.username : name + " (" + user.username + ")");
                // The item's data holds the bare username, which GenerateReportCoroutine matches
                // against LocalUser.username.
                StudentDropdown.itemData[StudentDropdown.itemData.Count - 1] = user.username;
            }
            StudentDropdown.value = StudentDropdown.items[0];
            ContentDropdown.value = ContentDropdown.items[0];
            TeacherPassword.value = "";
        }

        public void ClearDialogue()
        {
            DownloadDialoguePanel.SetActive(false);
            DownloadErrorPanel.SetActive(false);
            UIBlocker.SetActive(false);
        }

        public void ClearError()
        {
            DownloadErrorPanel.SetActive(false);
        }

        /// <summary>
        /// A wrong password shows the error panel and stops; otherwise the file picker opens, and
        /// its result is expected to reach GenerateReportAtLocation.
        /// </summary>
        public void GenerateReport()
        {
            Instance = this;
            if (!TeacherPasswordAccess.Instance.CheckPassword(TeacherPassword.value))
            {
                DownloadErrorPanel.SetActive(true);
                return;
            }

            StartCoroutine(MakerAssets.Instance.ShowFileInput(FileInputType.Report));
        }

        /// <summary>
        /// Callback for the folder picker; a cancelled pick only closes the dialogue.
        /// </summary>
        public void GenerateReportAtLocation(string path, bool cancelled = false)
        {
            if (cancelled)
            {
                ClearDialogue();
                return;
            }

            this.path = path;
            StartCoroutine(GenerateReportCoroutine());
            // The coroutine has already been started, so hiding the dialogue here does not stop
            // the generation.
            ClearDialogue();
        }

        private IEnumerator GenerateReportCoroutine()
        {
            // Keeps the coroutine running while the window loses focus; it is switched back off
            // once every report is done.
            Application.runInBackground = true;
            Loading.SetActive(true);
            NotLoading.SetActive(false);
            // The first content option means every design is written, which adds the Other Designs
            // section.
            bool contents = ContentDropdown.value == ContentDropdown.items[0];
            users = MakerAssets.Instance.GetLocalUsers();
            foreach (LocalUser user in users)
            {
                // With "All users" selected every user gets a report; otherwise only the user
                // whose username equals the selected item data.
                if (StudentDropdown.value == StudentDropdown.items[0] || StudentDropdown.data.ToString() == user.username)
                {

                    // Users are processed one at a time, each report being finished before the
                    // next begins.
                    yield return StartCoroutine(GenerateReportForUser(user, contents));
                }
            }
            // Opens Windows Explorer at the output folder, with forward slashes turned into
            // backslashes for that command.
            System.Diagnostics.Process.Start("explorer.exe", "/root,\"" + path.Replace('/', '\\') + "\"");
            Loading.SetActive(false);
            NotLoading.SetActive(true);
            Application.runInBackground = false;
        }




        /// <summary>
        /// Designs whose images are still being fetched; GenerateReportForUser waits until this
        /// list is empty.
        /// </summary>
        private List<DesignInfo> activeRequests = new List<DesignInfo>();
        private IEnumerator FetchImage(DesignInfo di, string rootPath)
        {
            // A design already in the list is not fetched a second time.
            if (activeRequests.Contains(di))
                yield break;

            activeRequests.Add(di);

            if (string.IsNullOrEmpty(di.snapshotUrl) && string.IsNullOrEmpty(di.thumbnailUrl))
            {
                // With no known URL, a thumbnail path is built from the first three characters of
                // globalUID plus the full UID.
                di.thumbnailUrl = "img/design/thumbnail/" + di.globalUID.Substring(0, 3) + "/" + di.globalUID + ".jpg";
            }

            yield return StartCoroutine(SocialManager.Instance.GetCoverPicture(di, true, true, this.gameObject));

            // Saves the fetched images into the user's Designs folder, then removes the design
            // from the pending list.
            di.SaveImages(rootPath + Path.DirectorySeparatorChar + "Designs" + Path.DirectorySeparatorChar);

            activeRequests.Remove(di);
        }


        /// <summary>
        /// Loads a user's designs, challenges and profile from disk, waits for pending image
        /// fetches, then writes that user's report.
        /// </summary>
        private IEnumerator GenerateReportForUser(LocalUser user, bool allDesigns = false)
        {
            List<DesignInfo> designs = new List<DesignInfo>();
            List<UserChallenge> userChallenges = new List<UserChallenge>();
            Texture2D hero = null;

            int yieldCount = 0;

            if (Directory.Exists(user.rootPath + Path.DirectorySeparatorChar + "Designs"))
            {
                // Only .psv files are read as designs; each one's picture is looked for beside it
                // under the same name.
                FileInfo[] files = new DirectoryInfo(user.rootPath + Path.DirectorySeparatorChar + "Designs").GetFiles("*.psv");
                foreach (FileInfo file in files)
                {
                    string fileName = file.FullName;
                    byte[] fileBytes = File.ReadAllBytes(fileName);
                    DesignInfo di = new DesignInfo();
                    di.Deserialize(fileBytes);

                    // Picture lookup order is .jpg, .png, _thumb.jpg, then _thumb.png; the first
                    // file that exists is used.
                    string colourFile = fileName.Replace(".psv", ".jpg");
                    if (!File.Exists(colourFile))
                        colourFile = fileName.Replace(".psv", ".png");

                    if (!File.Exists(colourFile))
                        colourFile = fileName.Replace(".psv", "_thumb.jpg");

                    if (!File.Exists(colourFile))
                        colourFile = fileName.Replace(".psv", "_thumb.png");

                    if (File.Exists(colourFile))
                    {
                        Texture2D tex = new Texture2D(1, 1);
                        tex.LoadImage(File.ReadAllBytes(colourFile));
                        di.snapshotThumbnail = tex;

                        // A Hero design authored by this user becomes the profile picture; if
                        // several exist, the last one read wins.
                        if (di.designType == EnuDesignType.Hero)
                        {
                            if (di.authorID == user.id)
                            {
                                hero = tex;
                            }
                        }
                    }
                    else
                    {
                        // With no local picture a download is started without waiting; the wait
                        // happens later, before the report is written.
                        StartCoroutine(FetchImage(di, user.rootPath));
                    }

                    // Only the user's own non-Hero designs are listed, kept newest first by
                    // insertion: with dates [Mar, Jan], a Feb design goes in at index 1.
                    if (di.authorID == user.id && di.designType != EnuDesignType.Hero)
                    {
                        bool added = false;
                        for (int i = 0; i < designs.Count; i++)
                        {
                            if (di.creationDate > designs[i].creationDate)
                            {
                                added = true;
                                designs.Insert(i, di);
                                break;
                            }
                        }

                        // A design not newer than any listed one, including one that ties the
                        // oldest, goes to the end.
                        if (!added)
                            designs.Add(di);
                    }
                    
                    // yieldCount carries over from the design loop into the challenge loop, so
                    // yields keep their spacing across both.
                    yieldCount++;
                    if (yieldCount % StepsPerYield == 0)
                        yield return null;
                }
            }

            if (Directory.Exists(user.rootPath + Path.DirectorySeparatorChar + "UserChallenges"))
            {
                foreach (string file in Directory.GetFiles(user.rootPath + Path.DirectorySeparatorChar + "UserChallenges"))
                {
                    byte[] fileBytes = File.ReadAllBytes(file);
                    UserChallenge userChallenge = new UserChallenge();
                    userChallenge.Deserialize(fileBytes);
                    userChallenges.Add(userChallenge);
                    
                    yieldCount++;
                    if (yieldCount % StepsPerYield == 0)
                        yield return null;
                }
            }

            // The profile is read from the user's root folder, then from the UserList subfolder;
            // if both fail, curriculum 0 and an empty real name are used.
            UserInfo ui = new UserInfo();
            try
            {
                ui.Deserialize(File.ReadAllBytes(user.rootPath + Path.DirectorySeparatorChar + user.id + ".user"));
            }
            catch
            {
                try
                {
                    ui.Deserialize(File.ReadAllBytes(user.rootPath + Path.DirectorySeparatorChar + "UserList" + Path.DirectorySeparatorChar + user.id + ".user"));
                }
                catch
                {
                    ui.curriculum = 0;
                    ui.realname = "";
                }
            }

            // Waits one frame at a time until every FetchImage started above has saved its images.
            while (activeRequests.Count > 0)
            {
                yield return null;
            }

            yield return StartCoroutine(GenerateReportDocument(user.username, ui, designs, userChallenges, hero, allDesigns));
        }

        /// <summary>
        /// Returns the matching challenge record with the latest updatedAt; on a tie the first one
        /// found is kept, and null if none match.
        /// </summary>
        private UserChallenge GetUserChallenge(int userID, string designID, List<UserChallenge> userChallenges)
        {
            UserChallenge selectedChallenge = null;

            foreach (UserChallenge userChallenge in userChallenges)
            {
                if (userChallenge.userId == userID && userChallenge.designUID == designID)
                {
                    if (selectedChallenge == null || userChallenge.updatedAt > selectedChallenge.updatedAt)
                        selectedChallenge = userChallenge;
                }
            }

            return selectedChallenge;
        }

        /// <summary>
        /// Writes the header, the curriculum challenge grid and, when allDesigns is set, the other
        /// designs, then closes the file through Publish.
        /// </summary>
        private IEnumerator GenerateReportDocument(string username, DataModelUser user, List<DesignInfo> designs, List<UserChallenge> challenges, Texture2D herotex, bool allDesigns)
        {
            Create(username, user == null ? "" : user.realname);

            writer.Write(@"
      <table class='primary-outer header'>
        <tr>
          <td class='personal-info'>");
            AddPicture(herotex, "hero");
            writer.Write("<br />");
            writer.Write("<h1>" + Encode(username) + "</h1>");
            writer.Write(Encode(user.realname) + "<br />");
            writer.Write("<br />");
            writer.Write(@"
          </td>
          <td>
            <table>
              <tr>
                <td>
                  <h3>Curriculum Challenges</h3>");

            // Index 0 counts Satisfactory, 1 Above and 2 Below; a missing assessment or an index
            // outside 0 to 2 is not counted.
            int[] assessmentRank = { 0, 0, 0 };
            foreach (UserChallenge challenge in challenges)
            {
                if (challenge.assessment != null && challenge.assessment.ResultIndex >= 0 && challenge.assessment.ResultIndex < 3)
                    assessmentRank[challenge.assessment.ResultIndex]++;
            }

            // These totals cover every challenge record of the user, including ones whose design
            // is not listed below.
            AddBodyText(assessmentRank[1] + " Above Satisfactory", green);
            AddBodyText(assessmentRank[0] + " Satisfactory", yellow);
            AddBodyText(assessmentRank[2] + " Below Satisfactory", red);
            writer.Write(@"
                </td>");
            writer.Write(@"
              </tr>
            </table>
          </td>  
        </tr>  
      </table>
");
            writer.Write("<hr />");

            writer.Write(@"      <table class='primary-outer curriculum-challenges'>
        <tr><td colspan=""2""><h1>Curriculum Aligned Challenges</h1></td></tr>");

            // Challenges
            designsWritten = 0;
            for (int designIndex = 0; designIndex < designs.Count; designIndex++)
            {
                DesignInfo di = designs[designIndex];

                if (di.challengeType == (int)Challenge.ChallengeType.curriculum)
                {
                    AddDesign(di, true, challenges);
                    // designsWritten has already been incremented in AddDesign, so this yields
                    // after every StepsPerYield designs written.
                    if (designsWritten % StepsPerYield == 0)
                        yield return null;
                }
            }
            // An odd count leaves the last row with a single cell still open; with 3 designs the
            // second row is closed here.
            if (designsWritten % 2 == 1)
                writer.Write("</tr>");
            
            writer.Write(@"     
        </table>
      <hr />");

            //  All Designs
            if (allDesigns)
            {
                writer.Write(@"     
      <table class='primary-outer'>
        <tr>
          <td colspan=""2""><h1>Other Designs</h1></td>
        </tr>
");

                // The count restarts so the Other Designs grid starts a new row on its first item.
                designsWritten = 0;
                for (int designIndex = 0; designIndex < designs.Count; designIndex++)
                {
                    DesignInfo di = designs[designIndex];

                    if (di.challengeType != (int)Challenge.ChallengeType.curriculum)
                    {
                        if (di.challengeType == (int)Challenge.ChallengeType.custom)
                        {
                            // For custom-challenge designs, yields whatever GetCustomChallenge
                            // returns for the linked id before the design is written.
                            yield return ChallengeManager.Instance.GetCustomChallenge(di.linkedId);
                        }

                        AddDesign(di);
                        if (designsWritten % StepsPerYield == 0)
                            yield return null;
                    }
                }
                if (designsWritten % 2 == 1)
                    writer.Write("</tr>");
                writer.Write("</table>");
            }

            Publish();
        }

        /// <summary>
        /// Writes one design as a table cell in a two-column grid, with challenge details when
        /// isChallenge is set and a record matches.
        /// </summary>
        private void AddDesign(DesignInfo di, bool isChallenge = false, List<UserChallenge> userChallenges = null)
        {
            // An even count opens a new row and an odd count closes it after the cell, so designs
            // pair up two per row.
            if (designsWritten % 2 == 0)
                writer.Write("<tr>");
            writer.Write("<td class='design-item'>");
            writer.Write("<table><tr><td class='image'>");
            // Prefers the thumbnail over the full snapshot; with neither, the image cell is left
            // empty.
            if (di.snapshotThumbnail != null)
                AddPicture(di.snapshotThumbnail);
            else if (di.snapshotTexture != null)
                AddPicture(di.snapshotTexture);
            writer.Write("</td><td class='details'>");

            bool addedChallenge = false;
            if (isChallenge && userChallenges != null)
            {
                UserChallenge userChallenge = GetUserChallenge(di.authorID, di.globalUID, userChallenges);
                if (userChallenge != null)
                {
                    // Looks for a curriculum challenge first and falls back to the custom
                    // challenge dictionary under the same id.
                    Challenge curriculumChallenge = MakerAssets.Instance.GetCurriculumChallenge(userChallenge.challengeId);
                    if (curriculumChallenge == null && ChallengeManager.Instance.customChallenges.ContainsKey(userChallenge.challengeId))
                        curriculumChallenge = ChallengeManager.Instance.customChallenges[userChallenge.challengeId];
                    if (curriculumChallenge != null)
                    {
                        AddBodyText("<b>Challenge: " + Encode(curriculumChallenge.title) + "</b>");
                        // Turns a literal backslash-n in the stored description into a real
                        // newline before encoding.
                        AddBodyText(Encode(curriculumChallenge.description.Replace("\\n", "\n")));
                        AddBodyText("Curriculum Level: " + LoginManager.GetGradeFromCurriculum(curriculumChallenge.curriculumLevel));
                        if (curriculumChallenge.curriculumInfo != null)
                        {
                            foreach (ChallengeCurriculumInfo curriculumInfo in curriculumChallenge.curriculumInfo)
                            {
                                if (userChallenge.assessment != null && curriculumInfo.shortName == userChallenge.assessment.CurriculumName)
                                {
                                    AddBodyText("<b>Curriculum " + Encode(curriculumInfo.shortName) + ":</b> " + Encode(curriculumInfo.description));
                                }
                            }
                        }
                    }
                    // Set whenever a record is found, even if its challenge could not be resolved,
                    // so the plain details below are skipped.
                    addedChallenge = true;
                    AddBodyText("<b>Design title: " + (di.title == "" ? "Untitled" : Encode(di.title)) + "</b>");
                    AddBodyText("<b>Description:</b> " + (di.description == "" ? "..." : Encode(di.description)));
                    AddBodyText("<b>Created on:</b> " + di.creationDate.ToString());
                    if (userChallenge.assessment != null)
                    {
                        if (userChallenge.assessment.ResultIndex == 0)
                            AddBodyText("<b>Result:</b> Satisfactory", yellow);
                        else if (userChallenge.assessment.ResultIndex == 1)
                            AddBodyText("<b>Result:</b> Above Satisfactory", green);
                        else if (userChallenge.assessment.ResultIndex == 2)
                            AddBodyText("<b>Result:</b> Below Satisfactory", red);
                        AddBodyText("<b>Teacher's Feedback:</b> " + Encode(userChallenge.assessment.Feedback));
                    }
                }
            }
            // Designs with no challenge record get the title, description and date without the
            // challenge labels.
            if (!addedChallenge)
            {
                AddBodyText("<b>" + (di.title == "" ? "Untitled" : Encode(di.title)) + "</b>");
                AddBodyText("<b>Description:</b> " + (di.description == "" ? "..." : Encode(di.description)));
                AddBodyText("<b>Created on:</b> " + di.creationDate.ToString());
            }

            writer.Write("</td></tr></table></td>");
            if (designsWritten % 2 == 1)
                writer.Write("</tr>");
            designsWritten++;
        }

        /// <summary>
        /// Null becomes an empty string, then HTML special characters are escaped.
        /// </summary>
        private static string Encode(string text)
        {
            return System.Net.WebUtility.HtmlEncode(text ?? "");
        }

        /// <summary>
        /// Text is written as given, so callers encode user content themselves and pass their own
        /// bold tags; an empty colour adds no style attribute.
        /// </summary>
        private void AddBodyText(string text, string colour = "")
        {
            writer.Write("<p" + (colour != "" ? " style=\"color:" + colour + "\"" : "") + ">" + text + "</p>\n");
        }

        private void AddTitle(string text)
        {
            writer.Write("<h1>" + text + "</h1>\n");
        }

        /// <summary>
        /// Embeds the texture as a base64 PNG data URI so the HTML file carries its own images; a
        /// null texture writes nothing.
        /// </summary>
        private void AddPicture(Texture2D picture, string cssClass = "")
        {
            if (picture == null)
                return;
            string pngString = System.Convert.ToBase64String(picture.EncodeToPNG());
            writer.Write("<img " + (cssClass == "" ? "" : "class=\"" + cssClass + "\" ") + " src=\"data:image/png;base64," + pngString + "\">\n");
        }

        /// <summary>
        /// Opens a new report file in the chosen folder and writes the document head with its title
        /// and stylesheet.
        /// </summary>
        private void Create(string name = "", string realname = "")
        {
            if (realname == null)
                realname = "";

            name = MakerAssets.Sanitise(name);
            realname = MakerAssets.Sanitise(realname);

            // For example, username "sam" with real name "Ann Lee" gives "report_Ann_Lee_sam";
            // both parts have been sanitised first.
            string fileName = "report_" + (realname == "" ? "" : realname.Replace(' ', '_') + "_") + name;
            // If the name exists, the lowest free suffix is used: with report_x.html and
            // report_x_(1).html present, report_x_(2).html is created.
            if (File.Exists(Path.Combine(path, fileName + ".html")))
            {
                int i = 1;
                while (File.Exists(Path.Combine(path, fileName + "_(" + i + ").html")))
                    i++;

                fileName += "_(" + i + ")";
            }

            writer = new StreamWriter(Path.Combine(path, fileName + ".html"));

            writer.Write(@"
<!DOCTYPE html>
<html>
  <head>");
            writer.Write("<title>" + Encode(name) + (realname == "" ? "" : " - " + Encode(realname)) + " - Designs and Assessment</title>\n");
            writer.Write(@"
    <link href=""https://fonts.googleapis.com/css?family=Rubik:400,700"" rel=""stylesheet"">
    <style>

        /*
            remove any inline styles from html
            remove width and heights off img tags
            remove cellpadding on table
            remove cellspacing
            remove valight
            set the html title to include username
        */
        #content {
          font-family: Rubik, Arial, Helvetica, sans-serif;
          max-width: 1000px;
          margin: 0 auto;
          color: #999;
          font-size:13px;
        }

        h1 {
          color: #00ADA8;
          font-size: 32px;
          font-weight: bold;
          line-height: 38px;
          margin-top: 30px;
          margin-bottom: 12px;
        }

        h3 {
          color: #999;
          font-size: 13px;
          font-weight: bold;
          margin-top: 40px;
        }

        hr {
          border: 0;
          height: 0;
          border-top: 1px solid rgba(0, 0, 0, 0.1);
          border-bottom: 1px solid rgba(255, 255, 255, 0.3);
          margin: 20px 0 0 0;
          width: 98%;
        }

        img {
          width: 100%;
          float: left;
          border-radius: 2px;
        }

        .hero {
          width: 30%;
        }

        img.hero {
          border-radius: 50%;
          box-shadow: rgba(0, 0, 0, 0.75) 4px 4px 25px -4px;
          width: 150px;
          height: 150px;
          margin: 20px 20px 0 0;
          float: left;
        }

        table {
          width: 100%;
        }

        table.header .personal-info {
          font-size: 16px;
        }

        table.primary-outer tr  td {
          width: 50%;
          vertical-align: top;
        }

        .design-item .image {
          width: 30%;
        }

        .design-item .details {
          width: 70%;
          padding: 10px;
        }    

        .above-satisfactory {
          color: green;
        }

        .satisfactory {
          color: orange;
        }   

        .below-satisfactory {
          color: red;
        }    

    </style>
  </head>
  <body>
    <div id=""content"">
");
        }

        /// <summary>
        /// Closes the page markup and the writer; Create must be called again before anything else
        /// is written.
        /// </summary>
        private void Publish()
        {
            writer.Write(@"
    </div>
  </body>
</html> 
");
            writer.Close();
        }
    }
}
