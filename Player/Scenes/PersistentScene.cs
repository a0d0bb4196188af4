using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The persistent scene: the event service, the scene manager with its scene configs, the scene queue
    /// (splash, then the login scene), the loading canvas, the device log, the sub-module loaders, the patch updater's
    /// launcher and the expiry check (whose date is left as the scene has it: not set).
    /// </summary>
    public static class PersistentScene
    {
        static ScriptableObject Config(string sceneName, bool active, bool progress)
        {
            return Asset("CyneRa.Common.SceneConfigScriptable", sceneName,
                ("sceneName", sceneName), ("setToActiveScene", active), ("showLoadingProgress", progress), ("sceneLoadMode", LoadSceneMode.Additive));
        }

        /// <summary>
        /// The screen-effect canvas and, per generic fade, a prefab (kept inactive under the manager): a full-screen cover
        /// image whose alpha the fade effect drives. The planet's module loader waits for its fade to finish.
        /// </summary>
        static void FadeEffects(Component manager)
        {
            if (manager == null) return;
            var canvas = MakeUI("ScreenEffectCanvas", manager.transform, false);
            canvas.AddComponent<Canvas>();
            Set(manager, "_screenEffectCanvas", canvas.GetComponent<Canvas>());
            var prefabs = Make("EffectPrefabs", manager.transform, false);
            var candidates = (System.Collections.IDictionary)Get(manager, "EffectCandidateDictionary");
            var effectType = Find("CyneRa.Common.CameraEffect.CameraEffectType");
            foreach (var (effect, fade) in new[] { ("GenericFadeInOut", "FadeInOut"), ("GenericFadeInOnly", "FadeInOnly"), ("GenericFadeOutOnly", "FadeOutOnly") })
            {
                var prefab = MakeUI(effect, prefabs.transform);
                var cover = prefab.AddComponent<UnityEngine.UI.Image>();
                cover.color = Color.clear;
                var fader = Add(prefab, "CyneRa.Common.CameraEffect.CameraFadeEffect");
                if (fader == null) continue;
                var fadeField = fader.GetType().GetField("_fadeType", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                fadeField.SetValue(fader, System.Enum.Parse(fadeField.FieldType, fade));
                Set(fader, "_fadeCoverImage", cover);
                candidates[System.Enum.Parse(effectType, effect)] = prefab;
            }
        }

        /// <summary>The tooltip (or a scene's own kind of it): its box (a background with the localised text, which takes no raycasts) fades in under a tweener root.</summary>
        internal static void Tooltip(Transform canvas, string typeName = "Custom.Tool.TooltipManager")
        {
            var go = MakeUI("Tooltip", canvas, false);
            var root = MakeUI("TweenerRoot", go.transform, false);
            var background = MakeUI("Background", root.transform);
            var text = MakeUI("Text", background.transform);
            var label = text.AddComponent<TMPro.TextMeshProUGUI>();
            label.raycastTarget = false;
            var localised = Add(text, "SmartLocalization.Editor.LocalisedTextExtension");
            var tweener = Add(go, "Custom.Tool.FadeMoveTweener");
            TrySet(tweener, "tweenTarget", root);
            TrySet(tweener, "tweenerType", System.Enum.Parse(Find("Custom.Tool.TweenerType"), "Fade"));
            TrySet(tweener, "endFadeValue", 1f);
            var tooltip = Add(go, typeName);
            TrySet(tooltip, "_parentRootRectTransform", canvas);
            TrySet(tooltip, "_tweenerRootRectTransform", root.transform);
            TrySet(tooltip, "_backgroundRectTransform", background.transform);
            TrySet(tooltip, "_tooltipText", label);
            TrySet(tooltip, "_tweener", tweener);
            TrySet(tooltip, "_localisedTextExtention", localised);
            go.SetActive(true);
        }

        public static void Build(Scene scene)
        {
            var splash = Config(SplashOnlyScene.Name, false, false);
            var login = Config(LoginScene.Name, true, true);
            var configs = new List<ScriptableObject> { splash, login };
            foreach (var name in new[] { "Maker3DStart", "Maker3DEditor", "Maker3D_PlanetCollabScene", "Maker3D_AdvanceModuleScene", "Maker3D_MeshImporterScene", "Maker3D_PersistentDataScene" })
                configs.Add(Config(name, true, true));

            var managers = Make("PersistentManagers");
            Add(managers, "CyneRa.Utilities.ME_EventService");
            Set(Add(managers, "CyneRa.PersistentScene.MakersSceneManager"), "_localSceneAssets", configs);
            Set(Add(managers, "CyneRa.PersistentScene.PersistentSceneController"), "_sceneLoadingQueue", new List<ScriptableObject> { splash, login });
            Set(Add(managers, "CyneRa.PersistentScene.DeviceLogFileHandler"), "_allowedLogType", new[] { LogType.Error, LogType.Assert, LogType.Warning, LogType.Log, LogType.Exception });
            Add(managers, "CyneRa.PersistentScene.DateTimeLocker");
            Add(managers, "CyneRa.Legacy.PatchUpdater.Launcher"); // the launcher's update check, on its own thread
            // The patcher's settings: its patch archives beside the builds on the app's update server.
            MHLab.PATCH.PatchApplier.RemoteUrl = CyneRa.Legacy.PatchUpdater.Updater.CdnServer + "/versions/win/patches/";
            // The app-wide screen effects (fades between scenes and modules): the effect canvas and the fade prefabs.
            FadeEffects(Add(managers, "CyneRa.Common.CameraEffect.GlobalCameraEffectManager"));

            // The app's shared NodeCanvas blackboard ("CyneRaBlackBoard": login state, user, server address...).
            var globalBlackboard = Make("CyneRaBlackBoard").AddComponent<NodeCanvas.Framework.GlobalBlackboard>();
            globalBlackboard.identifier = "CyneRaBlackBoard";

            var loaders = Make("SubModuleLoaders");
            var handler = Add(loaders, "CyneRa.Common.ME_SubModuleLoadingHandler");
            if (handler != null)
            {
                var dictionary = (System.Collections.IDictionary)Get(handler, "_subModuleLoaderDictionary");
                foreach (var (child, typeName) in new[] { ("AdvanceModuleLoader", "CyneRa.Common.AdvanceModuleLoader"), ("PlanetCollabModuleLoader", "CyneRa.Common.PlanetCollabModuleLoader") })
                {
                    var loader = Add(Make(child, loaders.transform), typeName);
                    if (loader != null) dictionary[(string)loader.GetType().GetField("StateName").GetValue(null)] = loader;
                    if (loader != null && child == "PlanetCollabModuleLoader") Set(loader, "_globalBlackboard", globalBlackboard);
                    if (loader != null && child == "PlanetCollabModuleLoader") Set(loader, "_homeToPlanetPortalTemplate", PlanetCollabScene.Portal(Make("PortalPrefab", loaders.transform, false).transform));
                }
                Set(handler, "_currentActiveLoader", new List<Component>());
            }

            // The event system of the app's first scene, which the UI of every later scene uses.
            Make("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>().gameObject.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
            // The canvas Doozy's popups open on, with the tooltip box that follows the pointer (hidden until an item asks).
            var popupCanvas = MakeUI("PopupCanvas");
            popupCanvas.AddComponent<Canvas>();
            popupCanvas.AddComponent<Doozy.Engine.UI.UICanvas>().CanvasName = "PopupCanvas";
            Tooltip(popupCanvas.transform);
            // The fonts for the languages whose letters the default fonts lack.
            var fonts = Add(Make("FontManager"), "FontManager");
            foreach (var font in new[] { "ArabicTMPFont", "ChineseTMPFont", "UkrainianBoldTMPFont" })
            {
                var asset = ScriptableObject.CreateInstance<TMPro.TMP_FontAsset>();
                asset.name = font;
                TrySet(fonts, font, asset);
            }
            // The app-wide STL export service (the gallery, the export popup and the product creator call its Instance).
            Add(Make("STLExportService"), "CyneRa.Utilities.STLExportService");

            var canvas = MakeUI("PersistentLoadingCanvas");
            canvas.AddComponent<Canvas>();
            var fill = MakeUI("ProgressFill", canvas.transform).AddComponent<UnityEngine.UI.Image>();
            fill.type = UnityEngine.UI.Image.Type.Filled;
            Set(Add(canvas, "CyneRa.PersistentScene.PersistentLoadingViewUI"), "_loadingProgressFillImage", fill);
            Add(canvas, "CyneRa.PersistentScene.PersistentLoadingCanvasController");
        }
    }
}
