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
            var learn = Page("LearnUI", "CyneRa.Legacy.ReplayLearnUIUnit", "authorCharacter", "nextButton", "commentNextButton", "previousButton", "skipButton", "learnBoxAnimator", "feedbackAnim", "tryAgainAnim");
            // The feedback and try-again animations: each plays "show", whose events (sent to the receiver beside the
            // animator) show the step's score, move on to the next step or take the learner back a step.
            TrySet(learn, "feedbackAnim", ClipAnimator(learn, "FeedbackAnim", ("FeedbackOn", 0.25f), ("FeedbackFinished", 1.5f)));
            TrySet(learn, "tryAgainAnim", ClipAnimator(learn, "TryAgainAnim", ("TryAgainGoBack", 0.5f), ("TryAgainAnimFinished", 1.5f)));
            if (learn != null) SceneReferences.Fill(learn, 1, "authorCharacter", "nextButton", "commentNextButton", "previousButton", "skipButton", "learnBoxAnimator");
            // The step timer is on the page's HUD widget, which the page hides when it closes: the lesson's end stops its count.
            if (learn != null && Get(learn, "timerDisplay") is Component timer && Get(learn, "hubUIWidget") is Component hud)
                timer.transform.SetParent(hud.transform, false);
            // The try-again panel (shown at a first mistake) closes on its button, which lets the learner go back a step.
            if (learn != null && Get(learn, "tryAgainInfoPanel") is GameObject tryAgain)
            {
                var close = MakeUI("CloseButton", tryAgain.transform);
                close.AddComponent<BoxCollider>();
                close.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)learn, "CloseTryAgainInfoPanel"));
            }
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
            // Its delete-step button takes the step shown out of the replay (kept when an admin's replay ends); it is with the step's box.
            if (learn != null) Button("DeleteStepButton", ((GameObject)Get(learn, "descriptionPanel")).transform, learn, "OnDeleteCurrentStepClicked");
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
                    // The time-out panel's buttons, in the panel under the scaler that grows them in: continue spends a life,
                    // retry starts the lesson again, exit leaves it.
                    if (field == "timeoutUI")
                    {
                        var scaler = (Transform)Get(unit, "buttonScaler");
                        scaler.SetParent(((GameObject)Get(unit, "rootPanel")).transform, false);
                        foreach (var (button, method) in new[] { ("continueButton", "UseLifeButtonClickListener"), ("restartButton", "OnRetryButtonClickListener"), ("quitButton", "OnExitButtonClickListener") })
                        {
                            var ui = (UIButton)Get(unit, button);
                            ui.transform.SetParent(scaler, false);
                            ui.onClick.Add(new EventDelegate((MonoBehaviour)unit, method));
                        }
                    }
                    // The complete panel's help button, in the panel, tells how the score is made.
                    if (field == "completeUI")
                    {
                        var help = (UIButton)Get(unit, "helpButton");
                        help.transform.SetParent(((GameObject)Get(unit, "rootPanel")).transform, false);
                        help.onClick.Add(new EventDelegate((MonoBehaviour)unit, "OnHelpButtonClicked"));
                    }
                    // The score bars count up to the accuracy (of 100) and the mistake score (of 50).
                    if (field == "completeUI") { Set(Get(unit, "accuracyBar"), "maxValue", 100); Set(Get(unit, "timeBar"), "maxValue", 50); }
                    TrySet(finish, field, unit);
                }
            }
            var reveal = Page("RevealUI", "CyneRa.Legacy.ReplayRevealUI");
            // Each page's parts are in the holder its page shows and hides (SetDisplay): the start page's anchorRoot, the learn page's HUD
            // widget, the replay controls' widget (its admin's step buttons in adminButtons, which InitUI shows to an admin replaying as
            // one; its speed slider in the popup its speed button opens), the complete and time-out panels' rootPanel, the reveal's panel.
            void Into(Component unit, string holder, params string[] parts)
            {
                if (unit == null || !(Get(unit, holder) is UnityEngine.Object held)) return;
                var into = held is GameObject go ? go.transform : ((Component)held).transform;
                var moved = parts.Length > 0 ? parts.Select(part => ((Component)Get(unit, part)).transform) : unit.transform.Cast<Transform>().Where(part => part != into);
                foreach (var part in moved.ToList()) part.SetParent(into, false);
            }
            if (replay != null) ((UIButton)Get(replay, "speedButton")).onClick.Add(new EventDelegate((MonoBehaviour)replay, "ToggleSpeedPopup"));
            Into(replay, "adminButtons", "updateViewButton", "addCommentButton", "addColourChangeButton", "setStartButton", "saveButton", "deselectShapesButton",
                 "closeShapeMenuButton", "deleteStepButton", "removeCommentHighlightButton", "nextStepButton", "previousStepButton");
            Into(replay, "speedPopup", "speedSlider");
            // The learn page's step buttons are with the step's box (descriptionPanel, which the page hides for a comment, the one thing a
            // replay shows of it: ShowComment, ReplayLearnUIUnit.cs:361-421), the comment's next with the comment.
            Into(learn, "descriptionPanel", "nextButton", "previousButton", "skipButton");
            Into(learn, "commentObject", "commentNextButton", "commentAuthorLabel", "commentInput", "commentCollider", "commentTypewriter");
            foreach (var (unit, holder) in new[] { (pages[Enum.Parse(pageType, "StartUI")] as Component, "anchorRoot"), (learn, "hubUIWidget"), (replay, "replayWidget"),
                                                   (Get(finish, "completeUI") as Component, "rootPanel"), (Get(finish, "timeoutUI") as Component, "rootPanel"), (reveal, "revealPanel") })
                Into(unit, holder);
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
            // What a step points at carries a highlight of the name the replay asks for: the undo button, and the move,
            // scale and rotate icons round the selection (in the 3D view).
            var references = Find("CyneRa.Legacy.ReferenceManagerStart") is Type startType ? (Component)UnityEngine.Object.FindObjectOfType(startType) : null;
            var shapes = Find("CyneRa.Legacy.ShapeManager") is Type shapesType ? (Component)UnityEngine.Object.FindObjectOfType(shapesType) : null;
            var icons = shapes != null ? Get(shapes, "cachedShapeUIs") as IDictionary : null;
            var targets = new List<(string, GameObject, bool)> { ("Undo", (references != null ? Get(references, "undoButton") as Component : null)?.gameObject, false) };
            foreach (var (name, icon) in new[] { ("Move", "MoveIcon"), ("Scale", "ScaleIcon"), ("Rotate", "RotateIcon") })
                foreach (DictionaryEntry entry in icons ?? new Hashtable())
                    if (entry.Key.ToString() == icon) targets.Add((name, entry.Value as GameObject, true));
            foreach (var (name, target, in3d) in targets)
            {
                if (target == null) continue;
                var highlight = Add(target, "CyneRa.Legacy.Highlightable");
                TrySet(highlight, "name", name);
                TrySet(highlight, "highlightTrans", target.transform);
                TrySet(highlight, "size", 1f);
                TrySet(highlight, "in3d", in3d);
            }

            // The selected design's page in the gallery: its replay button plays the design's steps, its learn button starts the lesson.
            var selectedType = Find("CyneRa.Legacy.SelectedGalleryItem");
            var selected = selectedType != null ? (Component)UnityEngine.Object.FindObjectOfType(selectedType) : null;
            var galleryType = Find("CyneRa.Legacy.DesignManager");
            var screen = galleryType != null ? Get(UnityEngine.Object.FindObjectOfType(galleryType), "selectedGalleryItemRoot") as GameObject : null;
            if (selected != null && screen != null && Get(selected, "replayButton") is GameObject replay && replay.GetComponent<UIButton>() == null)
            {
                // (On the selected design's screen, always shown: a shield covers it when the design has no steps to replay.)
                replay.transform.SetParent(screen.transform, false);
                replay.SetActive(true);
                replay.AddComponent<BoxCollider>();
                replay.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)selected, "OnReplay"));
                // Its shield lies over it (a collider in front of its own), shown for a design with no steps (DesignManager.SelectedDesignAndGalleries.cs:603).
                if (Get(selected, "replayButtonShield") is GameObject shield)
                {
                    shield.transform.SetParent(replay.transform, false);
                    shield.transform.localPosition = new Vector3(0f, 0f, -1f);
                    shield.AddComponent<BoxCollider>();
                }
                var learnButton = MakeUI("LearnButton", replay.transform.parent);
                learnButton.AddComponent<BoxCollider>();
                learnButton.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)selected, "OnLearn"));
            }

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
            if (references != null && Get(references, "shape3DInShapePanelGrid") is GameObject drawer && drawer.GetComponent<UIGrid>() is UIGrid cells && cells.maxPerLine == 0)
                cells.maxPerLine = 4;
        }

        /// <summary>An animator whose "show" state plays a clip with the given events (at their times; the last one at its end).</summary>
        static Animator ClipAnimator(Component page, string name, params (string function, float time)[] events)
        {
            if (page == null) return null;
            var go = MakeUI(name, page.transform);
            var clip = new AnimationClip { name = "show", length = events.Max(e => e.time) };
            foreach (var (function, time) in events) clip.AddEvent(new AnimationEvent { functionName = function, time = time });
            var animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = new RuntimeAnimatorController { name = name, animationClips = new[] { clip } };
            Add(go, "CyneRa.Legacy.AnimationEventReceiver");
            return animator;
        }

        /// <summary>A button with named states (MEButton): its background, label and collider, each state plain.</summary>
        internal static Component StateButton(Component page, string name, params string[] states)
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
