/*
 * Renders text as a QR code texture through ZXing and checks what a DecodeByStaticPic panel writes
 * to its result label, both for a code and for a plain white picture. The login test saves such a
 * picture as a PNG, starts the Player's persistent scene against a local server and drives the
 * login screen by commands. It then checks that the server's LoginWithQR call carries the card's
 * text and that the mass login screen lists two students.
 */
using System.IO;
using System.Linq;
using CyneRa.Legacy;
using CyneRa.Legacy.QRCode;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.LegacyOther
{
    /// <summary>J59: a picture of a QR code decodes to its text on the panel's label; a class's login card shown to the camera logs the class in.</summary>
    public class QRCodeTests
    {
        /// <summary>
        /// Exposed as internal so other tests can build QR pictures too.
        /// </summary>
        internal static Texture2D QrPicture(string text, int size)
        {
            var matrix = new ZXing.QrCode.QRCodeWriter().encode(text, ZXing.BarcodeFormat.QR_CODE, size, size);
            var tex = new Texture2D(size, size);
            var pixels = new Color32[size * size];
            // ZXing's matrix counts rows from the top, while texture rows count from the bottom,
            // so row y is written to row size-1-y; with size 200, matrix row 0 fills pixels 39800
            // to 39999, the texture's top row.
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    pixels[(size - 1 - y) * size + x] = matrix[x, y] ? new Color32(0, 0, 0, 255) : new Color32(255, 255, 255, 255);
            tex.SetPixels32(pixels);
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// The panel decodes targetTex and writes the text it finds into resultText, so both are
        /// set before Decode is called.
        /// </summary>
        static DecodeByStaticPic Panel(Texture2D picture)
        {
            var go = new GameObject("QRDecode");
            var panel = go.AddComponent<DecodeByStaticPic>();
            panel.targetTex = picture;
            panel.resultText = new GameObject("Result").AddComponent<UnityEngine.UI.Text>();
            return panel;
        }

        [Fact]
        public void AQrPictureDecodesToItsText()
        {
            EngineLoop.Reset();
            var panel = Panel(QrPicture("classcode:ABC123", 200));
            panel.Decode();
            Assert.Equal("classcode:ABC123", panel.resultText.text);
        }

        // The login screen's QR button opens the scanner; the camera sees the picture the Player's file line names, the
        // class's card: the code goes to the server, which names the class, and the class's login lists its students.
        [Fact]
        public void AClassLoginCardShownToTheCameraLogsTheClassInAndListsItsStudents()
        {
            EngineLoop.Reset();
            var server = Tests.LegacySocial.LegacyScenes.Serve();
            // A GUID in the name keeps runs apart; the finally block deletes the file.
            var picture = Path.Combine(Path.GetTempPath(), "qr-card-" + System.Guid.NewGuid().ToString("N") + ".png");
            try
            {
                File.WriteAllBytes(picture, QrPicture("class7b-login-card", 200).EncodeToPNG());
                Player.Scenes.Register();
                SceneManager.LoadScene(Player.Scenes.Persistent);
                // Nothing is clicked until the login manager has started and the social layer
                // reports a connection.
                Assert.True(EngineLoop.RunUntil(() => LoginManager.Instance != null && LoginManager.Instance.hasStarted && SocialManager.IsConnectedToInternet, 3000));
                EngineLoop.Frames(30);
                const string root = "Cameras/LoginScreenCamera/LoginUI/";
                Player.Commands.Run("click " + root + "LoginOptionsPanel/LoginButton");
                Player.Commands.Run("file " + picture);
                Player.Commands.Run("click " + root + "LoginUserPanel/DesktopSection/QRButton");

                // The card's text reaches the server as the qrString form field.
                Assert.Equal("class7b-login-card", Tests.LegacySocial.LegacyScenes.WaitForCall(server, "LoginWithQR").Form["qrString"]);
                var grid = LoginManager.Instance.studentsGrid;
                // The QR panel closes once the class login has listed its students.
                Assert.True(EngineLoop.RunUntil(() => LoginManager.Instance.massLoginScreen.activeSelf && grid.transform.childCount == 2, 600));
                Assert.False(LoginManager.Instance.qrUIPanel.activeSelf);
            }
            finally
            {
                // Runs even when an assertion fails, so later tests get a stopped server and a
                // clean scene.
                Tests.LegacySocial.LegacyScenes.Stop(server);
                Tests.LegacySocial.LegacyScenes.Cleanup();
                File.Delete(picture);
            }
        }

        [Fact]
        public void APictureWithoutACodeDecodesToNothing()
        {
            EngineLoop.Reset();
            var blank = new Texture2D(64, 64);
            var pixels = new Color32[64 * 64];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(255, 255, 255, 255);
            blank.SetPixels32(pixels);
            var panel = Panel(blank);
            panel.Decode();
            // A picture with no code leaves the label empty.
            Assert.Equal("", panel.resultText.text);
        }
    }
}
