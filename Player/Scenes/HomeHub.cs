using System;
using UnityEngine;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The home world of the home scene (IsoWorld): the hub's ground the hero walks on, the buildings with their
    /// doors (a door trigger at each entrance), the iso camera that looks down on it, the click marker, and the
    /// editor hero walking on it with a navigation agent. Hidden until the home screen shows it.
    /// </summary>
    public static class HomeHub
    {
        /// <summary>The home world's references the scene leaves empty: the door the hero is sent to (set at run time), the speech bubble parent (read nowhere).</summary>
        internal static readonly string[] RunTimeOrUnread = { "doorToEnter", "speechBubbleParent" };

        public static void Build(Transform parent)
        {
            var isoType = Find("CyneRa.Legacy.IsoWorld");
            var doorType = Find("CyneRa.Legacy.DoorType");
            if (isoType == null || doorType == null) { Console.WriteLine("[Player] the home world is not in the build."); return; }
            int layer = Math.Max(0, LayerMask.NameToLayer("Hero"));

            var hub = Make("IsoWorld", parent);
            var iso = hub.AddComponent(isoType);
            var root = Make("IsoWorldRoot", hub.transform, false);
            TrySet(iso, "isoWorldRoot", root);

            // The iso camera looks down from above the point it follows (the camera target the hub's zooms move).
            var cameraTarget = Make("IsoCameraTarget", hub.transform);
            TrySet(iso, "cameraTarget", cameraTarget);
            var camera = Make("IsoWorldCamera", cameraTarget.transform).AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 110f;
            camera.transform.position = new Vector3(0f, 300f, 0f);
            camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            TrySet(iso, "isoWorldCamera", camera);
            // The view's size, once the world is unlocked and while onboarding keeps it locked.
            TrySet(iso, "worldUnlockedIsoCameraSize", 110f);
            TrySet(iso, "worldLockedIsoCameraSize", 110f);

            var ground = Make("Ground", root.transform);
            ground.tag = "Walkable";
            ground.layer = layer;
            ground.AddComponent<BoxCollider>().size = new Vector3(400f, 1f, 400f);

            // The mission maker, who talks with the hero (his dialogue ships with the app: Resources/dialogues); the character
            // doors lead to him, and the hero stops at his engage point, in front of him.
            Component missionMaker = null;
            var characterType = Find("CyneRa.Legacy.MECharacter");
            if (characterType != null)
            {
                var maker = Make("MissionMaker", root.transform);
                maker.transform.position = new Vector3(0f, 0f, -40f);
                var makerAnimator = maker.AddComponent<Animator>();
                missionMaker = maker.AddComponent(characterType);
                // His animator and walker are his own, as the lab's character's are.
                TrySet(missionMaker, "anim", makerAnimator);
                TrySet(missionMaker, "navMeshAgent", maker.AddComponent<UnityEngine.AI.NavMeshAgent>());
                HeroBody(missionMaker.transform);
                TrySet(missionMaker, "generatesDialogue", true);
                TrySet(missionMaker, "dialogueFileName", "MissionMaker");
                TrySet(missionMaker, "username", "Mission Maker");
                // He is a character of the app's own, by his user id (the server's characters give his look, from the character cache).
                TrySet(missionMaker, "loadType", Enum.Parse(characterType.GetNestedType("LoadType"), "UserId"));
                TrySet(missionMaker, "userId", 600);
                var engage = Make("PlayerEngage", maker.transform).transform;
                engage.localPosition = new Vector3(0f, 0f, 20f);
                TrySet(missionMaker, "playerEngageTransform", engage);
                // His talk button on its button canvas, hidden until the code offers a talk (MECharacter.ShowTalkButton).
                var buttonCanvas = Make("ButtonCanvas", maker.transform).AddComponent<Canvas>();
                TrySet(missionMaker, "buttonCanvas", buttonCanvas);
                var talk = MakeUI("TalkButtonParent", buttonCanvas.transform, false);
                TrySet(missionMaker, "talkButtonParent", talk.transform);
                TrySet(missionMaker, "talkButton", MakeUI("TalkButton", talk.transform).AddComponent<UnityEngine.UI.Button>());
                SceneReferences.Fill(missionMaker, 0);
                TrySet(iso, "missionMakerCharacter", missionMaker);
            }

            // One building per door kind, in DoorType order, round the square; each has its entrance and a door trigger.
            var kinds = Enum.GetValues(doorType);
            var buildings = new GameObject[kinds.Length];
            var toDisable = new GameObject[kinds.Length];
            var exits = new Transform[kinds.Length];
            for (int i = 0; i < kinds.Length; i++)
            {
                var kind = kinds.GetValue(i);
                var angle = i * Mathf.PI * 2f / kinds.Length;
                var building = Make("Building_" + kind, root.transform);
                building.transform.position = new Vector3(Mathf.Cos(angle) * 120f, 0f, Mathf.Sin(angle) * 120f);
                buildings[i] = building;
                toDisable[i] = Make("Components_" + kind, building.transform);
                var entrance = Make("Entrance", building.transform).transform;
                entrance.position = building.transform.position * 0.8f;
                exits[i] = Make("Exit", building.transform).transform;
                exits[i].position = building.transform.position * 0.7f;
                var door = Make("Door_" + kind, building.transform);
                door.tag = "Door";
                door.layer = layer;
                door.transform.position = entrance.position + Vector3.up * 5f;
                door.AddComponent<BoxCollider>().size = new Vector3(20f, 10f, 20f);
                var trigger = Add(door, "CyneRa.Legacy.DoorEnterTrigger");
                TrySet(trigger, "doorType", kind);
                TrySet(trigger, "entranceTransform", entrance);
                TrySet(trigger, "targetZoomTransform", building.transform);
                TrySet(trigger, "meCharacter", missionMaker);
                // The game door opens the game browser on the maze (the game maker's first game).
                if (kind.ToString() == "game" && Find("CyneRa.Legacy.GameMaker") is Type gameMakerType && UnityEngine.Object.FindObjectOfType(gameMakerType) is Component gameMaker
                    && Get(gameMaker, "games") is Array games && games.Length > 0)
                    TrySet(trigger, "game", games.GetValue(0));
            }
            TrySet(iso, "buildings", buildings);
            TrySet(iso, "buildingComponentsToDisable", toDisable);
            TrySet(iso, "heroExitRoomTransforms", exits);
            // The rocket pad at the mission hall (buildings[7], whose exit CancelRocket walks to) holds the user's rocket, which shows
            // the design made for the rocket challenge and launches when clicked; the flight's own rocket is hidden.
            foreach (var (field, holder) in new[] { ("RocketPad", buildings[7].transform), ("RocketFlight", Make("RocketFlightHolder", root.transform, false).transform) })
            {
                var rocket = Add(Make(field, holder), "CyneRa.Legacy.Rocketship");
                rocket.transform.position = buildings[7].transform.position * 0.55f;
                TrySet(rocket, "design", Make("Design", rocket.transform).AddComponent(Find("CyneRa.Legacy.DesignDisplay")));
                TrySet(iso, field, rocket);
            }

            var marker = Make("ClickMarker", root.transform, false);
            marker.AddComponent<Animator>();
            TrySet(iso, "clickMarker", marker);
            TrySet(iso, "environmentalAudioCurve", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(200f, 0f)));

            // The hero (made with the splash references) walks the hub.
            var splash = Find("CyneRa.Legacy.ReferenceManagerSplash")?.GetField("Instance")?.GetValue(null) as Component;
            var hero = splash != null ? Get(splash, "editorHero") as Component : null;
            if (hero != null) hero.gameObject.tag = "Hero";
            // It turns its head to the character it talks with.
            if (hero != null && Find("CyneRa.Legacy.LookAt") is Type lookAtType && hero.GetComponent(lookAtType) == null)
                TrySet(hero, "lookAt", hero.gameObject.AddComponent(lookAtType));

            // The character manager the hub's walk clicks disengage, unless the scenes already hold one.
            var charactersType = Find("CyneRa.Legacy.MECharacterManager");
            if (charactersType != null && UnityEngine.Object.FindObjectOfType(charactersType) == null)
            {
                var characters = Make("MECharacterManager", hub.transform).AddComponent(charactersType);
                // The training lab's own character (BrickBot), hidden until a room of the lab moves him to its stand (the
                // mission maker stays in the hub). His parts are set as the scene holds them: hidden, he has not woken.
                var bot = Make("BrickBot", root.transform, false);
                var trainer = bot.AddComponent(characterType);
                HeroBody(bot.transform);
                TrySet(trainer, "anim", bot.AddComponent<Animator>());
                TrySet(trainer, "navMeshAgent", bot.AddComponent<UnityEngine.AI.NavMeshAgent>());
                bot.GetComponent<UnityEngine.AI.NavMeshAgent>().speed = 60f;
                TrySet(trainer, "avatarMovement", Add(bot, "CyneRa.Legacy.AvatarMovement"));
                // He guides a new account's onboarding: a character of the app's own, by his user id (the login's onboarding
                // gives it too; his look from the character cache), speaking his dialogue (Resources/dialogues) to the hero at his
                // engage point.
                TrySet(trainer, "guide", true);
                TrySet(trainer, "username", "BrickBot");
                TrySet(trainer, "dialogueFileName", "BrickBot");
                TrySet(trainer, "loadType", Enum.Parse(characterType.GetNestedType("LoadType"), "UserId"));
                TrySet(trainer, "userId", 601);
                var botEngage = Make("PlayerEngage", bot.transform).transform;
                botEngage.localPosition = new Vector3(0f, 0f, 20f);
                TrySet(trainer, "playerEngageTransform", botEngage);
                TrySet(characters, "trainingLabCharacter", trainer);
                SceneReferences.Fill(characters, 1, "dialogueAudioReader");
                // The dialogue text types itself out, in the dialogue box (hidden until a character speaks) under the speaker's name, with its next sign.
                var dialogueText = ((Component)Get(characters, "dialogueTextLabel")).gameObject;
                dialogueText.transform.SetParent(((GameObject)Get(characters, "dialogueBox")).transform, false);
                ((Component)Get(characters, "dialogueUsernameText")).transform.SetParent(dialogueText.transform.parent, false);
                ((Component)Get(characters, "dialogueNextAnim")).transform.SetParent(dialogueText.transform.parent, false);
                dialogueText.AddComponent<TypewriterEffect>();
                // A press on the dialogue box goes on to the next line.
                var box = (GameObject)Get(characters, "dialogueBox");
                box.AddComponent<BoxCollider>();
                box.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)characters, "DialogueBoxPressed"));
                // The box's speaker button reads the dialogue text aloud (its loading sign shows while the speech is fetched).
                var speaker = MakeUI("SpeakerButton", box.transform, false);
                speaker.AddComponent<BoxCollider>();
                speaker.AddComponent<UIButton>();
                var reader = Add(speaker, "CyneRa.Legacy.AudioReader");
                TrySet(reader, "labelsToRead", new[] { (UILabel)Get(characters, "dialogueTextLabel") });
                TrySet(reader, "textToRead", new TMPro.TextMeshProUGUI[0]);
                TrySet(reader, "loadingIndicator", MakeUI("Loading", speaker.transform, false));
                TrySet(characters, "dialogueAudioReader", reader);
                speaker.SetActive(true);
                // A question's yes and no answers, in the box, shown once its text has typed out.
                var yesNo = ((GameObject)Get(characters, "dialogueYesNoButtons")).transform;
                yesNo.SetParent(box.transform, false);
                Button("YesButton", yesNo, characters, "SpeechPositivePressed");
                Button("NoButton", yesNo, characters, "SpeechNegativePressed");
                // A line's own buttons (Buttons lines of the dialogue file), in their grid in the box: copies of a button with its
                // label, inner colour and icon.
                ((Component)Get(characters, "customButtonGrid")).transform.SetParent(box.transform, false);
                var custom = MakeUI("CustomButton", Make("Prefabs", characters.transform, false).transform);
                custom.AddComponent<BoxCollider>();
                custom.AddComponent<UIButton>();
                MakeUI("label", custom.transform).AddComponent<UILabel>();
                foreach (var part in new[] { "inner", "icon" }) MakeUI(part, custom.transform).AddComponent<UISprite>();
                TrySet(characters, "customButtonPrefab", custom);
            }

            // The notice board, which the code shows while the hero looks at the daily challenge and hides otherwise: the day's title
            // and description, the offline image and the button that starts the challenge (its background, icon and label).
            // The board itself stands at the daily building (buildings[6]), its screen's colour tweened as the hero comes and goes.
            var boardInWorld = Make("NoticeBoard", buildings[6].transform);
            TrySet(iso, "noticeBoardAnim", boardInWorld.AddComponent<Animator>());
            TrySet(iso, "dailyScreenTween", Make("Screen", boardInWorld.transform).AddComponent<TweenColor>());
            var board = Make("NoticeBoardUi", hub.transform, false);
            TrySet(iso, "noticeBoardUi", board);
            foreach (var field in new[] { "dailyScreenTitle", "dailyScreenDescription" }) TrySet(iso, field, Make(field, board.transform).AddComponent<UILabel>());
            TrySet(iso, "dailyOfflineImage", Make("dailyOfflineImage", board.transform, false));
            var daily = Make("dailyIconButton", board.transform);
            TrySet(iso, "dailyIconButton", daily);
            daily.AddComponent<BoxCollider>();
            daily.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)iso, "StartDailyChallengePressed"));
            TrySet(iso, "dailyButtonBackgroundSprite", Make("Background", daily.transform).AddComponent<UISprite>());
            TrySet(iso, "dailyButtonIconSprite", Make("Icon", daily.transform).AddComponent<UISprite>());
            TrySet(iso, "dailyButtonLabel", Make("Label", daily.transform).AddComponent<UILabel>());
            // The daily challenge's countdown: its three labels in one widget, which the notice board moves for right-to-left languages.
            var countdown = Make("DailyCountdown", board.transform).AddComponent<UIWidget>();
            foreach (var field in new[] { "dailyCounterHours", "dailyCounterMinutes", "dailyCounterSeconds" })
                TrySet(iso, field, Make(field, countdown.transform).AddComponent<UILabel>());

            // The hand that points the way to the training lab, which the code shows and hides (HomeMenu.cs:235, IsoWorld.cs:316).
            TrySet(iso, "trainingLabPromptHand", Make("TrainingLabPromptHand", root.transform, false).AddComponent<Animator>());
            SceneReferences.Fill(iso, 1, RunTimeOrUnread);

            // The gesture detector that turns the mouse into the clicks the hub's input handles, shown and hidden with the hub.
            Make("Gesture", root.transform).AddComponent<IT_Gesture>();
            BuildOnboarding(root.transform, buildings);
        }

        /// <summary>
        /// The guided onboarding's intros on the hub (Onboarding.locationIntroductions), one a phase, each at its building: the new
        /// user's and the advanced tutorials' at the training lab, the curriculum's at its building, the world's at the home. In each
        /// the hero walks from the hub's middle and BrickBot from the building's entrance to their places before it, the camera
        /// moves to them and closes in, and BrickBot speaks (the phase's dialogue). The buildings an unlock punches and their
        /// particles, by door.
        /// </summary>
        static void BuildOnboarding(Transform root, GameObject[] buildings)
        {
            var onboardingType = Find("CyneRa.Legacy.Onboarding");
            var onboarding = onboardingType != null ? UnityEngine.Object.FindObjectOfType(onboardingType) as Component : null;
            var trainer = Find("CyneRa.Legacy.MECharacterManager") is Type managerType && UnityEngine.Object.FindObjectOfType(managerType) is Component manager ? Get(manager, "trainingLabCharacter") : null;
            if (onboarding == null || trainer == null) return;
            var introType = onboardingType.GetNestedType("LocationIntro");
            var stageType = introType.GetNestedType("Stage");
            var doorType = Find("CyneRa.Legacy.DoorType");
            var places = new[] { ("NewUserIntro", "academy"), ("CurriculumIntro", "curriculum"), ("UnlockWorldIntro", "home"), ("AdvancedTutorialIntro", "academy") };
            var intros = Array.CreateInstance(introType, places.Length);
            for (int i = 0; i < places.Length; i++)
            {
                var (phase, door) = places[i];
                var building = buildings[(int)Enum.Parse(doorType, door)].transform.position;
                Transform Place(string name, float along)
                {
                    var place = Make(phase + name, root).transform;
                    place.position = building * along;
                    place.rotation = Quaternion.LookRotation(building.normalized * (name.StartsWith("Character") ? -1f : 1f));
                    return place;
                }
                var intro = Activator.CreateInstance(introType);
                Set(intro, "phase", Enum.Parse(onboardingType.GetNestedType("Phase"), phase));
                Set(intro, "character", trainer);
                Set(intro, "playerStartTransform", Place("PlayerStart", 0.1f));
                Set(intro, "playerEndTransform", Place("PlayerEnd", 0.45f));
                Set(intro, "characterStartTrans", Place("CharacterStart", 0.8f));
                Set(intro, "characterEndTrans", Place("CharacterEnd", 0.6f));
                Set(intro, "cameraZoomTrans", Place("CameraZoom", 0.52f));
                Set(intro, "cameraZoomSize", 50f);
                var stages = (System.Collections.IList)Get(intro, "stages");
                foreach (var stage in new[] { "EnterPlayer", "EnterCharacter", "TweenCamera", "StartDialogue" })
                {
                    // The hero sets off once the hub is shown (a second on); the dialogue goes on when it ends (its last line pressed).
                    var next = stage == "StartDialogue" ? "None" : "OnComplete";
                    stages.Add(Set(Set(Set(Activator.CreateInstance(stageType), "stageEnum", Enum.Parse(introType.GetNestedType("StageEnum"), stage)), "nextEnum", Enum.Parse(stageType.GetNestedType("NextEnum"), next)),
                                   "startDelay", stage == "EnterPlayer" ? 1f : 0f));
                }
                intros.SetValue(intro, i);
            }
            TrySet(onboarding, "locationIntroductions", intros);
            TrySet(onboarding, "buildingMeshesToScaleOnUnlock", Array.ConvertAll(buildings, b => b.transform));
            TrySet(onboarding, "buildingUnlockParticles", Array.ConvertAll(buildings, b => Make("UnlockParticles", b.transform).AddComponent<ParticleSystem>()));
        }

        /// <summary>
        /// The training lab's choice room (ChallengeManager.choicePanel, seen by its choiceCamera, which it holds): a door to each room, in the
        /// order choiceDoors and Door.doorType count them (0 the video room, 1 the basic challenges, 2 the advanced ones), which
        /// opens, zooms in and leads into its room when clicked; the world button of the lab and of each room (the challenge
        /// map holds the basic ones), from a room back to the lab and from the lab back to the hub; and that of the choose-your-path
        /// page, back to the hub (a path's map goes back to that page).
        /// </summary>
        public static void BuildTrainingLab(Component challenges)
        {
            var doorType = Find("CyneRa.Legacy.Door");
            if (challenges == null || doorType == null) return;
            var room = ((GameObject)Get(challenges, "choicePanel")).transform;
            var camera = (Camera)Get(challenges, "choiceCamera");
            camera.transform.SetParent(room, false);
            var names = new[] { "VideoRoomDoor", "BasicChallengesDoor", "AdvancedChallengesDoor" };
            var doors = new Component[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                var go = Make(names[i], room);
                go.transform.position = camera.transform.position + new Vector3((i - 1) * 10f, 0f, 30f);
                go.AddComponent<BoxCollider>().size = new Vector3(6f, 10f, 1f);
                doors[i] = go.AddComponent(doorType);
                TrySet(doors[i], "anim", go.AddComponent<Animator>());
                TrySet(doors[i], "doorType", i);
                TrySet(doors[i], "cam", camera);
                TrySet(doors[i], "zoomTransform", go.transform);
                TrySet(doors[i], "zoomTime", 0.5f);
            }
            TrySet(challenges, "choiceDoors", doors);
            foreach (var panel in new[] { "choicePanel", "challengeMap", "videoPanel", "advancedPanel", "choosePathPanel" })
                Button("WorldButton", ((GameObject)Get(challenges, panel)).transform, challenges, "WorldButtonPressed");
            // The rooms' greetings (ChallengeManager.cs:1068, 1099, 1230).
            foreach (var (panel, field, category) in new[] { ("videoPanel", "videoRoomSpeechBubble", "EnterVideoRoom"), ("advancedPanel", "advancedTutorialSpeechBubble", "EnterAdvancedTutorials"),
                                                            ("choosePathPanel", "challengePathSpeechBubble", "EnterChoosePath") })
                TrySet(challenges, field, ShapeShop.SpeechBubble(((GameObject)Get(challenges, panel)).transform, field, (category, category == "EnterVideoRoom" ? "EnterVideoRoom2" : category)));

            // Each room's own list of its kind of challenge, which its search fills (as many as it has cells): the video room's
            // videos, a click on one plays it; the advanced room's lessons, a click on one replays its design in the editor.
            var challengeType = Find("CyneRa.Legacy.Challenge").GetNestedType("ChallengeType");
            foreach (var (panel, field, kind, cellType) in new[] { ("videoPanel", "videoScroller", "video", "CyneRa.Legacy.VideoBrowseObject"),
                                                                   ("advancedPanel", "advancedScroller", "advanced", "CyneRa.Legacy.TutorialBrowseObject") })
            {
                var scroller = LoginScene.Scroller(((GameObject)Get(challenges, panel)).transform, "Challenges", Find("CyneRa.Legacy.InfiniteScrollChallenges"));
                TrySet(scroller, "challengeType", Enum.Parse(challengeType, kind));
                for (int i = 0; i < 4; i++)
                {
                    var cell = MakeUI("Challenge" + i, ((Component)Get(scroller, "wrapContent")).transform);
                    cell.AddComponent<BoxCollider>();
                    SceneReferences.Fill(Add(cell, cellType), 0);
                }
                TrySet(challenges, field, scroller);
            }
            // The advanced room's tags, a button each (in the lab's tag colours) that shows the lessons of that tag, in the tags' flow.
            var tags = (Component)Get(challenges, "advancedTagsFlow");
            var tag = MakeUI("TagButton", Make("Prefabs", tags.transform, false).transform);
            tag.AddComponent<BoxCollider>();
            SceneReferences.Fill(Add(tag, "CyneRa.Legacy.TagButton"), 0);
            TrySet(tags, "tagPrefab", tag);
            TrySet(tags, "parentObject", tags.gameObject);
            TrySet(tags, "AddTagButton", null);
            // Its more button, a tag button of its own at the end of the first row when the tags take more than one, shows them all
            // (and closes them again).
            var more = EditorReplayer.StateButton(tags, "MoreButton", "more", "close");
            TrySet(Add(more.gameObject, "CyneRa.Legacy.TagButton"), "moreButton", true);
            ((UIButton)Get(more, "button")).onClick.Add(new EventDelegate((MonoBehaviour)challenges, "MorePressed"));
            TrySet(tags, "moreButton", more);
            TrySet(tags, "viewMoreButton", more.gameObject);
            // The flow shows its first row until more is pressed; the button reads More, and Close while all rows show.
            TrySet(tags, "maxRowCount", 1f);
            foreach (var state in (Array)Get(more, "myStates")) Set(state, "labelKey", (string)Get(state, "id") == "more" ? "TagsMore" : "TagsClose");
            more.GetType().GetMethod("SetState").Invoke(more, new object[] { "more" });
            TrySet(challenges, "advancedTagColours", new[] { new Color(0.86f, 0.59f, 0.88f), new Color(0.5f, 0.84f, 0.83f), new Color(0.99f, 0.75f, 0.22f) });
        }

        /// <summary>A character's body ("Base", as Hero.Clear restores it): a mesh with the costume material and the skin material.</summary>
        internal static void HeroBody(Transform hero)
        {
            var body = Make("Base", hero);
            body.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "HeroBody" };
            body.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Standard")) { name = "Costume" }, new Material(Shader.Find("Standard")) { name = "Skin" } };
        }
    }
}
