using System.IO;
using System.Linq;
using CyneRa.Legacy;
using DataModel;
using UnityEngine;
using Xunit;
using Tests.LegacyEditor;

namespace Tests.LegacyOther
{
    /// <summary>J58: the teacher's report of the students on this device is written as one HTML file (pictures inline).</summary>
    public class ReportTests
    {
        const string Pin = "4321";

        /// <summary>A student on this device as the app keeps one: a folder of designs (.psv with a picture), user challenges and the user file.</summary>
        static string LocalStudent()
        {
            var root = Path.Combine(MakerAssets.PATH_ROOT, "pupil_pw_7");
            Directory.CreateDirectory(Path.Combine(root, "Designs"));
            Directory.CreateDirectory(Path.Combine(root, "UserChallenges"));
            var picture = new Texture2D(4, 4);
            var i = 0;
            foreach (var (uid, title, type) in new[] { ("d-rocket-1", "Rocket", (int)Challenge.ChallengeType.curriculum), ("d-house-22", "House <1>", (int)Challenge.ChallengeType.none) })
            {
                var design = new DesignInfo { globalUID = uid, title = title, description = "made at school", authorID = 7, challengeType = type, creationDate = new System.DateTime(2024, 5, 1 + i++) };
                File.WriteAllBytes(Path.Combine(root, "Designs", uid + ".psv"), design.Serialize());
                File.WriteAllBytes(Path.Combine(root, "Designs", uid + ".png"), picture.EncodeToPNG());
            }
            var result = new UserChallenge { challengeId = 90001, userId = 7, designUID = "d-rocket-1", status = "complete", updatedAt = new System.DateTime(2024, 5, 3) };
            result.assessment = new DataModelAssessment { ChallengeId = 90001, UserId = 7, DesignId = "d-rocket-1", ResultIndex = 1, Feedback = "Great work" };
            File.WriteAllBytes(Path.Combine(root, "UserChallenges", "90001.uc"), result.Serialize());
            File.WriteAllBytes(Path.Combine(root, "7.user"), new UserInfo { realname = "Ada Lovelace" }.Serialize());
            return root;
        }

        /// <summary>
        /// The export is offered in the UAE regions to a teacher with a password (an install's config gives both): the report
        /// panel of the settings page, as the login scene holds it, shown with the page.
        /// </summary>
        static ReportGenerator ReportPanel()
        {
            SocialManager.Instance.activeRegion = EnuRegion.UAE;
            TeacherPasswordAccess.Instance.password = SocialManager.Instance.GetMd5Hash(Pin).ToUpper();
            UserSettings.Instance.profileMasterPanel.SetActive(true);
            UserSettings.Instance.settingsSettings.SetActive(true);
            EngineLoop.Frames(2);
            return UserSettings.Instance.settingsSettings.GetComponentInChildren<ReportGenerator>();
        }

        const string Panel = "Cameras/PopupsCamera/ProfileMasterPanel/SettingsSettings/ReportGenerator/";

        static string OutputFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "h10-report-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void TheReportIsWrittenAsOneHtmlFile()
        {
            EditorScenes.Open();
            LocalStudent();
            var report = ReportPanel();
            var folder = OutputFolder();

            Assert.True(report.NotLoading.transform.parent.gameObject.activeSelf);
            Player.Commands.Run("click " + Panel + "ExportReportButton/NotLoading");
            Assert.Contains("Ada Lovelace (pupil)", report.StudentDropdown.items);
            report.StudentDropdown.value = "Ada Lovelace (pupil)";
            Player.Commands.Run("type " + Panel + "DownloadDialoguePanel/TeacherPassword " + Pin);
            Player.Commands.Run("file " + folder);
            Player.Commands.Run("click " + Panel + "DownloadDialoguePanel/DownloadButton");
            Assert.True(EngineLoop.RunUntil(() => Directory.GetFiles(folder, "*.html").Length == 1 && File.ReadAllText(Directory.GetFiles(folder, "*.html")[0]).Contains("</html>"), 600), EditorScenes.Report());
            // Once the folder is shown, the button is no longer loading.
            Assert.True(EngineLoop.RunUntil(() => report.NotLoading.activeSelf, 60), EditorScenes.Report());

            var file = Assert.Single(Directory.GetFiles(folder, "*.html"));
            Assert.Equal("report_Ada_Lovelace_pupil.html", Path.GetFileName(file));
            var html = File.ReadAllText(file);
            Assert.Contains("<h1>pupil</h1>", html);
            Assert.Contains("<p style=\"color:#82BC00\">1 Above Satisfactory</p>", html);
            Assert.Contains("<b>Design title: Rocket</b>", html);
            Assert.Contains("<b>Teacher's Feedback:</b> Great work", html);
            Assert.True(html.Contains("<b>House &lt;1&gt;</b>"), html);
            Assert.Contains("src=\"data:image/png;base64,", html);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AWrongTeacherPasswordWritesNothing()
        {
            EditorScenes.Open();
            LocalStudent();
            var report = ReportPanel();
            var folder = OutputFolder();

            Player.Commands.Run("click " + Panel + "ExportReportButton/NotLoading");
            Player.Commands.Run("type " + Panel + "DownloadDialoguePanel/TeacherPassword 0000");
            Player.Commands.Run("file " + folder);
            Player.Commands.Run("click " + Panel + "DownloadDialoguePanel/DownloadButton");
            EngineLoop.Frames(30);

            Assert.True(report.DownloadErrorPanel.activeSelf);
            Assert.Empty(Directory.GetFiles(folder));
            Player.Commands.Run("file");
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// In the UAE regions the settings page, opened from the me tab, offers the report and hides the change-password row;
        /// the settings' own object stays on (the next log-in's and the quit's coroutines run on it).
        /// </summary>
        [Fact]
        public void TheUAESettingsPageOffersTheReportAndKeepsTheSettingsOn()
        {
            var server = Tests.LegacySocial.LegacyScenes.Serve();
            try
            {
                Tests.LegacySocial.LegacyScenes.LoginOnline();
                SocialManager.Instance.activeRegion = EnuRegion.UAE;
                Tests.LegacySocial.LegacyScenes.Line("click Cameras/PopupsCamera/HomeMenu/TopBar/MeTab");
                Tests.LegacySocial.LegacyScenes.Line("click Cameras/PopupsCamera/ProfileMasterPanel/ProfileButtons/ButtonSettings");
                Assert.True(UserSettings.Instance.downloadReport.activeInHierarchy);
                Assert.False(UserSettings.Instance.addChangePasswordButton.activeInHierarchy);
                Assert.True(UserSettings.Instance.gameObject.activeInHierarchy);
            }
            finally
            {
                Tests.LegacySocial.LegacyScenes.Stop(server);
                Tests.LegacySocial.LegacyScenes.Cleanup();
            }
        }
    }
}
