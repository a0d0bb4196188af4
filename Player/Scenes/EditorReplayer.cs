using System;
using System.Collections;
using UnityEngine;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The replayer's UI (ReplayManager loads it from Resources as "Prefabs/DesignReplayerUI"): the UI manager with
    /// its score and grabber managers, and under its root panel one page each: the start page, the learn page (step
    /// text, counters, timer), the replay controls, the finish page (complete and time-out panels) and the reveal.
    /// </summary>
    public static class EditorReplayer
    {
        public static void Build(Transform held)
        {
            var managerType = Find("CyneRa.Legacy.ReplayerUIManager");
            var dictionaryType = Find("CyneRa.Legacy.ReplayerUIDictionary");
            var pageType = Find("CyneRa.Legacy.ReplayerUIPage");
            if (managerType == null || dictionaryType == null || pageType == null) return;

            var prefab = MakeUI("DesignReplayerUI", held);
            var manager = prefab.AddComponent(managerType);
            Add(prefab, "CyneRa.Legacy.ReplayerScoreManager");
            Add(prefab, "CyneRa.Legacy.ReplayerGrabberManager");
            var root = MakeUI("Root", prefab.transform, false).AddComponent<UIPanel>();
            TrySet(manager, "_rootPanel", root);

            var pages = (IDictionary)Activator.CreateInstance(dictionaryType);
            Component Page(string page, string typeName, params string[] skip)
            {
                var unit = Add(MakeUI(page, root.transform), typeName);
                if (unit == null) return null;
                SceneReferences.Fill(unit, 1, skip);
                pages[Enum.Parse(pageType, page)] = unit;
                return unit;
            }
            Page("StartUI", "CyneRa.Legacy.ReplayerStartUIUnit");
            // The learn page's buttons, each with the states the page switches it between. (The author's character is
            // made when the design has comments.)
            var learn = Page("LearnUI", "CyneRa.Legacy.ReplayLearnUIUnit", "authorCharacter", "nextButton", "commentNextButton", "previousButton", "skipButton");
            TrySet(learn, "nextButton", StateButton(learn, "NextButton", "next", "done", "disabled"));
            TrySet(learn, "commentNextButton", StateButton(learn, "CommentNextButton", "next", "done", "disabled"));
            TrySet(learn, "previousButton", StateButton(learn, "PreviousButton", "previous", "disabled"));
            TrySet(learn, "skipButton", StateButton(learn, "SkipButton", "skip", "disabled"));
            var replay = Page("ReplayUI", "CyneRa.Legacy.ReplayUIUnit", "playPauseButton", "spinButton");
            TrySet(replay, "playPauseButton", StateButton(replay, "PlayPauseButton", "play", "pause"));
            TrySet(replay, "spinButton", StateButton(replay, "SpinButton", "play", "pause"));
            var finish = Page("LearnFinishUI", "CyneRa.Legacy.ReplayerFinishUIUnit", "completeUI", "timeoutUI");
            if (finish != null)
            {
                foreach (var (field, typeName) in new[] { ("completeUI", "CyneRa.Legacy.ReplayLearnCompleteUnit"), ("timeoutUI", "CyneRa.Legacy.ReplayLearnTimeoutUnit") })
                {
                    var unit = Add(MakeUI(field, finish.transform), typeName);
                    // The panels' coloured strip is a sprite.
                    TrySet(unit, "spriteStrip", MakeUI("SpriteStrip", unit.transform).AddComponent<UISprite>().transform);
                    SceneReferences.Fill(unit, 1);
                    TrySet(finish, field, unit);
                }
            }
            Page("RevealUI", "CyneRa.Legacy.ReplayRevealUI");
            TrySet(manager, "replayerUIDictionary", pages);
            Resources.Register("Prefabs/DesignReplayerUI", prefab);
        }

        /// <summary>A button with named states (MEButton): its background, label and collider, each state plain.</summary>
        static Component StateButton(Component page, string name, params string[] states)
        {
            var buttonType = Find("CyneRa.Legacy.MEButton");
            var stateType = buttonType?.GetNestedType("ButtonState");
            if (page == null || stateType == null) return null;
            var go = MakeUI(name, page.transform);
            var ui = go.AddComponent<UIButton>();
            var button = go.AddComponent(buttonType);
            TrySet(button, "button", ui);
            TrySet(button, "background", MakeUI("Background", go.transform).AddComponent<UISprite>());
            TrySet(button, "label", MakeUI("Label", go.transform).AddComponent<UILabel>());
            TrySet(button, "collider", go.AddComponent<BoxCollider>());
            var list = Array.CreateInstance(stateType, states.Length);
            for (int i = 0; i < states.Length; i++)
            {
                var state = Activator.CreateInstance(stateType);
                stateType.GetField("id").SetValue(state, states[i]);
                stateType.GetField("backgroundColour").SetValue(state, Color.white);
                stateType.GetField("clickable").SetValue(state, states[i] != "disabled");
                stateType.GetField("enable").SetValue(state, new GameObject[0]);
                stateType.GetField("disable").SetValue(state, new GameObject[0]);
                list.SetValue(state, i);
            }
            TrySet(button, "myStates", list);
            return button;
        }
    }
}
