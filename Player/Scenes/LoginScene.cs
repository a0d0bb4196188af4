using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The login scene that the persistent scene's queue opens after the splash: the scene references
    /// (ReferenceManagerSplash with its cameras), the account managers (SocialManager, HandleSocialEvents, LoginManager,
    /// UserSettings, PopupManager, NotificationsManager...) and the login panels LoginManager shows. SocialManager's
    /// Awake restores the saved user and starts the connection test; the servers are reached at LocalServer's address.
    /// </summary>
    public static class LoginScene
    {
        public const string Name = "M3DSplashAnim";


        static Camera MakeCamera(string name, Transform parent, bool withUICamera)
        {
            var go = Make(name, parent);
            var camera = go.AddComponent<Camera>();
            if (withUICamera) Add(go, "UICamera");
            return camera;
        }

        public static void Build(Scene scene)
        {
            var cameras = Make("Cameras");
            var loginCamera = MakeCamera("LoginScreenCamera", cameras.transform, true);
            var popupsCamera = MakeCamera("PopupsCamera", cameras.transform, true);
            var homeCamera = MakeCamera("Home3DSceneCamera", cameras.transform, false);
            var shapesCamera = MakeCamera("EditorShapesCamera", cameras.transform, false);

            Add(popupsCamera.gameObject, "CyneRa.Legacy.CameraFader");

            var references = Add(Make("ReferenceManagerSplash"), "CyneRa.Legacy.ReferenceManagerSplash");
            TrySet(references, "loginScreenCamera", loginCamera);
            TrySet(references, "popupsCamera", popupsCamera);
            TrySet(references, "home3DSceneCamera", homeCamera);
            TrySet(references, "editorShapesCamera", shapesCamera);
            TrySet(references, "objectsToTweenOnStart", new GameObject[0]);
            TrySet(references, "sceneCameras", new List<Camera> { loginCamera, homeCamera });
            // The hero shown on the home world and in the hero editor: it walks with a navigation agent that drives its
            // animator (AvatarMovement places it as the animator moves).
            var heroObject = Make("EditorHero", references.transform);
            heroObject.tag = "Hero";
            heroObject.AddComponent<UnityEngine.AI.NavMeshAgent>().speed = 60f;
            heroObject.AddComponent<Animator>();
            var avatarMovement = Add(heroObject, "CyneRa.Legacy.AvatarMovement");
            var editorHero = Add(heroObject, "CyneRa.Legacy.Hero");
            TrySet(editorHero, "avatarMovement", avatarMovement);
            TrySet(references, "editorHero", editorHero);

            var managers = Make("SocialManagers");
            Add(managers, "CyneRa.Legacy.PerfManager");
            foreach (var type in new[] { "CyneRa.Legacy.AnalyticsManager", "CyneRa.Legacy.PopupManager", "CyneRa.Legacy.NotificationsManager",
                                         "CyneRa.Legacy.TODOList", "CyneRa.Legacy.NewsManager", "CyneRa.Legacy.UserSettings", "CyneRa.Legacy.MakerAssets",
                                         "CyneRa.Legacy.Competition", "CyneRa.Legacy.MeshManager" })
                Add(Make(type.Substring(type.LastIndexOf('.') + 1), managers.transform), type);
            var social = Add(Make("SocialManager", managers.transform), "CyneRa.Legacy.SocialManager");
            TrySet(social, "connectionTestURLs", new List<string>());
            var handler = Add(Make("HandleSocialEvents", managers.transform), "CyneRa.Legacy.HandleSocialEvents");

            // The home menu (tabs, top bar) is shown over both scenes; the connection test updates it before the home scene opens.
            Add(MakeUI("HomeMenu", popupsCamera.transform), "CyneRa.Legacy.HomeMenu");

            var loginRoot = MakeUI("LoginUI", loginCamera.transform);
            var login = Add(loginRoot, "CyneRa.Legacy.LoginManager");
            var panels = new[] { MakeUI("LoginOptionsPanel", loginRoot.transform), MakeUI("LoginOptionsPanelSmall", loginRoot.transform, false) };
            TrySet(login, "loginOptionFirstPanels", panels);
            TrySet(login, "loginOrNewPanel", panels[0]);
            TrySet(login, "usernamePanel", MakeUI("UsernamePanel", loginRoot.transform, false));
            TrySet(login, "loginUserPanel", MakeUI("LoginUserPanel", loginRoot.transform, false));
            TrySet(login, "moreOptionsButton", MakeUI("MoreOptionsButton", loginRoot.transform, false));
            TrySet(login, "createNewButton", new[] { MakeUI("CreateNewButton", panels[0].transform), MakeUI("CreateNewButtonSmall", panels[1].transform) });
            TrySet(login, "createNewButtonOnLogin", MakeUI("CreateNewButtonOnLogin", loginRoot.transform));
            TrySet(login, "offlineOverlays", new[] { MakeUI("OfflineOverlay", loginRoot.transform, false) });
            TrySet(login, "languageSelectors", new List<Component>());
            var listType = Find("UIPopupListEx");
            if (listType != null)
            {
                var lists = new[] { MakeUI("UsernameList", panels[0].transform).AddComponent(listType), MakeUI("UsernameListSmall", panels[1].transform).AddComponent(listType) };
                TrySet(login, "usernameListStep1", lists);
            }

            // Prefabs the code loads from Resources, under an inactive holder.
            var prefabs = Make("Prefabs", null, false);
            var staging = Make("StagingIndicator", prefabs.transform);
            Add(staging, "CyneRa.Legacy.StagingServerIndicatorUI");
            Resources.Register("Prefabs/StagingIndicator", staging);

            // The profile's points bars: sliders with their fill sprite.
            var settingsType = Find("CyneRa.Legacy.UserSettings");
            var settings = settingsType != null ? managers.GetComponentInChildren(settingsType) : null;
            foreach (var bar in new[] { "pointsFill", "incomingPointsFill" })
            {
                var slider = MakeUI(bar, managers.transform).AddComponent<UISlider>();
                slider.foregroundWidget = MakeUI("Foreground", slider.transform).AddComponent<UISprite>();
                TrySet(settings, bar, slider);
            }

            // Every other reference the scene file sets gets a plain object of its own.
            foreach (var root in new[] { references.gameObject, cameras, managers, loginRoot, prefabs })
                foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true))
                    SceneReferences.Fill(component);
            // The profile's connection label is localised by key.
            if (settings != null) Add(((Component)Get(settings, "profileConnectionSubStatusLabel")).gameObject, "CyneRa.Legacy.SL_NGUILabel");
        }
    }
}
