using System;
using System.Collections.Generic;
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.LegacySocial
{
    /// <summary>Opens the app as the Player does (persistent scene, splash, login scene, home scene) and waits for the home scene.</summary>
    static class LegacyScenes
    {
        public static void BootToHome()
        {
            EngineLoop.Reset();
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
            Assert.True(EngineLoop.RunUntil(() => ReferenceManagerStart.Instance != null && DesignManager.Instance != null && GallerySearch.Instance != null, 3000));
            EngineLoop.Frames(5);
        }

        /// <summary>A server reply as SocialManager hands it on: the JSON read by the same reader, with the request's method and data.</summary>
        public static Dictionary<string, object> Reply(string method, string json, string clientData = null)
        {
            var data = (Dictionary<string, object>)Pathfinding.Serialization.JsonFx.JsonReader.Deserialize(json);
            data["request_type"] = method;
            if (clientData != null) data["clientData"] = clientData;
            return data;
        }

        /// <summary>One design as the gateway lists it.</summary>
        public static string Design(string uid, string title, int owner = 42)
        {
            return "{\"DesignUID\":\"" + uid + "\",\"DisplayName\":\"" + title + "\",\"OwnerUID\":\"" + owner + "\",\"OwnerName\":\"maker" + owner + "\"," +
                   "\"Type\":\"1\",\"CreationDate\":\"2024-03-01 10:00:00\",\"ModificationDate\":\"2024-03-02 10:00:00\",\"ParentUID\":\"\"," +
                   "\"PictureUrl\":\"\",\"ThumbnailUrl\":\"\",\"Likes\":\"3\",\"ViewCount\":\"10\",\"Comments\":\"1\",\"Description\":\"\"," +
                   "\"language_code\":\"en\",\"cost\":\"0\",\"bg_color\":\"\"}";
        }

        /// <summary>
        /// The gateway's answer to a successful LoginUser, with the fields LoginManager's login reply reads (user, session,
        /// levels, policies, news, to-do tasks...). <paramref name="server"/> is the test server, which also serves the assets.
        /// </summary>
        public static string LoginReply(string name, int uid, string server)
        {
            return "{\"result\":1,\"UserName\":\"" + name + "\",\"UserUID\":\"" + uid + "\",\"SessionToken\":\"session-" + uid + "\"," +
                   "\"Email\":\"" + name + "@school.example\",\"PictureUrl\":\"\",\"asset_url\":\"" + server + "assets/\",\"sso_service\":null," +
                   "\"curriculum\":\"1\",\"hasCreatedDesign\":1,\"finished_onboarding_tasks\":\"t\",\"user_promised\":1,\"waiting_missions\":\"\"," +
                   "\"accountType\":\"user\",\"who_can_comment\":\"everyone\",\"language_code\":\"en\"," +
                   "\"CanExportKeychain\":\"t\",\"CanExportDoodler\":\"f\",\"CanExportAvatar\":\"f\",\"CanExportBlocker\":\"f\"," +
                   "\"SharingPolicy\":\"2\",\"ViewingPolicy\":\"2\",\"stl_limit\":\"5\",\"stl_download_count\":\"1\"," +
                   "\"hasSeenUserChallenges\":1,\"tutorialProgress\":{\"total\":\"10\",\"done\":\"4\"},\"latestVersion\":\"\"," +
                   "\"tokens\":\"12\",\"level_info\":{\"tokens\":\"12\",\"level\":\"3\",\"current_points\":\"250\",\"level_end\":\"400\",\"points_required\":\"200\",\"title\":\"Builder\",\"medals\":\"2\"}," +
                   "\"has_seen_level_up\":\"t\",\"member_level\":\"0\",\"member_cutoff_date\":\"2021-04-25 00:00:00\",\"parent_pin\":null,\"polar_access_token\":null," +
                   "\"onboarding_step\":null,\"Description\":\"I make rockets\",\"AccountCreationDate\":\"2023-09-01 08:00:00\",\"heroUID\":\"\",\"heroUpdatedAt\":\"\"," +
                   "\"news\":{\"0\":{\"id\":\"7\",\"title\":\"Space week\",\"text_short\":\"Build a rocket\",\"text_long\":\"Build a rocket and share it\",\"image_url\":\"\",\"video_url\":\"\",\"url\":null}}," +
                   "\"todo_tasks\":[{\"todo_task_id\":\"31\",\"title\":\"Like a design\",\"objective\":\"DesignLike\",\"points\":\"10\",\"i_value\":\"1\",\"s_value\":null,\"progress\":\"0\"," +
                   "\"cumulative\":\"f\",\"parent_id\":null,\"done\":\"f\",\"icon_type\":\"Heart\",\"time_remaining\":\"05:00:00\"}]}";
        }

        public const string PasswordHash = "5f4dcc3b5aa765d61d8327deb882cf99";

        /// <summary>The gateway's answers to the requests a logged-in start sends; any other method gets {"result":1}.</summary>
        public static string Gateway(TestServer.Request r, string name, int uid, string server)
        {
            switch (r.Method)
            {
                case "LoginUser": return LoginReply(name, uid, server);
                case "GetShouldCensor": return "{\"result\":1,\"censor\":false}";
                case "GetOwnedDesigns": return "{\"result\":0,\"no_designs\":1}";
                default: return "{\"result\":1}";
            }
        }

        /// <summary>
        /// Opens the app as the Player does with a saved user who logs in to the test server: the login reply is the
        /// gateway's, and the test waits until the login screen has given way to the home screen. <paramref name="answer"/>
        /// answers a request first (null: the gateway's answer).
        /// </summary>
        public static void LoginOnline(TestServer server, string name = "rocketmaker", int uid = 4242, Func<TestServer.Request, string> answer = null)
        {
            EngineLoop.Reset();
            PlayerPrefs.SetString("Username", name);
            PlayerPrefs.SetString("PasswordHash", PasswordHash);
            PlayerPrefs.SetInt("AutoLogin", 1);
            server.Answer = r => answer?.Invoke(r) ?? Gateway(r, name, uid, server.Address);
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
            Assert.True(EngineLoop.RunUntil(() => HandleSocialEvents.Instance != null && HandleSocialEvents.Instance.isLoggedIn && LoginManager.Instance.hasLoggedInThisSession
                                                 && !ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf, 3000));
            EngineLoop.Frames(10);
        }

        /// <summary>Runs frames until the server has had a request for the method.</summary>
        public static TestServer.Request WaitForCall(TestServer server, string method, int frames = 600)
        {
            Assert.True(EngineLoop.RunUntil(() => server.Calls(method).Any(), frames), "no " + method + " request");
            return server.Calls(method).Last();
        }

        /// <summary>The app server stand-in, freshly seeded, with the app's server address pointed at it.</summary>
        public static AppServer.Server Serve()
        {
            var server = AppServer.Server.Start();
            LocalServer.Address = server.Address;
            return server;
        }

        public static void Stop(AppServer.Server server)
        {
            server.Dispose();
            LocalServer.Address = null;
        }

        public static void Cleanup()
        {
            foreach (var key in new[] { "Username", "PasswordHash", "Password", "AutoLogin", "UserID" }) PlayerPrefs.DeleteKey(key);
        }
    }
}
