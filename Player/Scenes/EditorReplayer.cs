using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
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
        public static void Build(Transform sceneRoot, Transform held)
        {
            LearnModePieces(sceneRoot, held);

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
            var learn = Page("LearnUI", "CyneRa.Legacy.ReplayLearnUIUnit", "authorCharacter", "nextButton", "commentNextButton", "previousButton", "skipButton", "learnBoxAnimator");
            if (learn != null)
            {
                // The step's box: a sprite, with the border and background sprites it resizes by name.
                var box = MakeUI("LearnBox", learn.transform);
                box.AddComponent<UISprite>();
                MakeUI("border", box.transform).AddComponent<UISprite>();
                MakeUI("Sprite", box.transform).AddComponent<UISprite>();
                TrySet(learn, "learnBoxAnimator", box.AddComponent<Animator>());
            }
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
                    // (Beside the finish page, not under it: the page turns its panels on before it shows itself.)
                    var unit = Add(MakeUI(field, root.transform), typeName);
                    // The panels' coloured strip is a sprite.
                    TrySet(unit, "spriteStrip", MakeUI("SpriteStrip", unit.transform).AddComponent<UISprite>().transform);
                    if (field == "timeoutUI")
                    {
                        // The life dolls, one a starting life: each with its renderer, and the particles of its spending.
                        var dolls = new GameObject[3];
                        var particles = new ParticleSystem[3];
                        for (int i = 0; i < dolls.Length; i++)
                        {
                            dolls[i] = MakeUI("LifeDoll" + i, unit.transform);
                            MakeUI("Doll", dolls[i].transform).AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "LifeDoll" };
                            particles[i] = dolls[i].AddComponent<ParticleSystem>();
                        }
                        TrySet(unit, "lifeDolls", dolls);
                        TrySet(unit, "lifeDollParticles", particles);
                    }
                    SceneReferences.Fill(unit, 1);
                    TrySet(finish, field, unit);
                }
            }
            Page("RevealUI", "CyneRa.Legacy.ReplayRevealUI");
            TrySet(manager, "replayerUIDictionary", pages);
            Resources.Register("Prefabs/DesignReplayerUI", prefab);
        }

        /// <summary>
        /// What learn mode uses in the editor, unless the scenes hold it already: the step highlights, the app's own
        /// "Learn" shape pack (the category the lesson's shapes are listed under) and the drawer's shape cell they go in.
        /// </summary>
        static void LearnModePieces(Transform root, Transform held)
        {
            var highlightType = Find("CyneRa.Legacy.HighlightManager");
            if (highlightType != null && UnityEngine.Object.FindObjectOfType(highlightType) == null)
                Make("HighlightManager", root).AddComponent(highlightType);

            var explorerType = Find("CyneRa.Legacy.ShapeExplorer");
            var explorer = explorerType != null ? (Component)UnityEngine.Object.FindObjectOfType(explorerType) : null;
            var packType = explorerType?.GetNestedType("ShapePackData");
            if (explorer != null && packType != null)
            {
                var packs = ((Array)Get(explorer, "shaperInternalPackDatas"))?.Cast<object>().ToList() ?? new List<object>();
                if (!packs.Any(p => (string)packType.GetField("packCategory").GetValue(p) == "Learn"))
                {
                    var pack = Activator.CreateInstance(packType);
                    packType.GetField("packName").SetValue(pack, "Learn");
                    packType.GetField("packCategory").SetValue(pack, "Learn");
                    packType.GetField("packId").SetValue(pack, -1);
                    packs.Add(pack);
                    var array = Array.CreateInstance(packType, packs.Count);
                    for (int i = 0; i < packs.Count; i++) array.SetValue(packs[i], i);
                    Set(explorer, "shaperInternalPackDatas", array);
                }
            }

            var populateType = Find("CyneRa.Legacy.PopulateAssets");
            var populate = populateType != null ? (Component)UnityEngine.Object.FindObjectOfType(populateType) : null;
            if (populate != null && Get(populate, "shape3DInShapePanelPrefab") == null)
            {
                // The cell: the shape's drag handle with its icon and loading spinner.
                var cell = MakeUI("Shape3DInShapePanel", held);
                var drag = Add(cell, "CyneRa.Legacy.OnDragShape");
                TrySet(drag, "iconTexture", MakeUI("Icon", cell.transform).AddComponent<UITexture>());
                TrySet(drag, "loadingIndicator", MakeUI("LoadingIndicator", cell.transform));
                TrySet(populate, "shape3DInShapePanelPrefab", cell);
            }
            // The drawer's grid lays its shapes out four a line.
            var referencesType = Find("CyneRa.Legacy.ReferenceManagerStart");
            var references = referencesType != null ? (Component)UnityEngine.Object.FindObjectOfType(referencesType) : null;
            if (references != null && Get(references, "shape3DInShapePanelGrid") is GameObject drawer && drawer.GetComponent<UIGrid>() is UIGrid cells && cells.maxPerLine == 0)
                cells.maxPerLine = 4;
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
