/*
 * Exercises the Custom framework's runtime pieces inside a simulated engine loop: the context
 * wheel spawner and its nested wheels, the cooldown handler, the expandable button, the camera
 * controller's orbit, top-down and free-fly states, the thread job system, and the OBJ text writer
 * and reader. The engine-driven tests start from EngineLoop.Reset and build objects through the
 * SceneBuilder helpers, often on an inactive GameObject whose private fields are filled by Set
 * before activation. They then advance time with Frame, RunFor or RunUntil and check the outcome.
 * Events travel through EventNotifier scriptable objects, and input is faked through
 * Input.SetMouseScroll and Input.SetKey.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Custom.ContextWheel;
using Custom.CoolDownSystem;
using Custom.ExpendableButton;
using Custom.PriorityEventService;
using Custom.SerializableDictionary;
using Custom.Tool;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Player.SceneBuilder;

namespace Tests.CustomLibraries
{
    /// <summary>J25–J30: the Custom framework's wheel, cooldowns, expandable button, camera states, thread jobs and OBJ text.</summary>
    public class CustomFrameworkTests
    {
        /// <summary>A leaf action that remembers its clicks (an app's own actions override OnActionClick the same way).</summary>
        public class RecordingAction : GenericContextWheelAction
        {
            /// <summary>
            /// Counts how often the wheel invoked this action; the nested-wheel test expects
            /// exactly one click.
            /// </summary>
            public int Clicks;
            public override void OnActionClick(GenericContextWheel parentContextWheel, GenericContextWheelButton parentBtn)
            {
                // Incremented before the base call, so the click is recorded whatever the base
                // handling then does to the wheel.
                Clicks++;
                base.OnActionClick(parentContextWheel, parentBtn);
            }
        }

        /// <summary>
        /// Builds a wheel template under the inactive templates parent, so the template itself
        /// stays inactive. It has a root whose CanvasGroup is faded by a FadeMoveTweener, plus a
        /// button template that the wheel clones for each action. Every duration is 0.1 s, so a
        /// RunFor of 0.3 to 0.5 s covers a whole expand or fade.
        /// </summary>
        static GameObject WheelPrefab(Transform templates)
        {
            var wheelGo = MakeUI("Wheel", templates);
            var root = MakeUI("Root", wheelGo.transform);
            // Alpha 0 is the hidden start; the tweener's endFadeValue of 1 is where the fade-in
            // ends.
            root.AddComponent<CanvasGroup>().alpha = 0f;
            var tweener = wheelGo.AddComponent<FadeMoveTweener>();
            tweener.tweenTarget = root;
            tweener.endFadeValue = 1f;
            tweener.Duration = 0.1f;
            var wheel = wheelGo.AddComponent<GenericContextWheel>();
            wheel.m_RectTransform = (RectTransform)wheelGo.transform;
            wheel.rootCanvasGroup = root.GetComponent<CanvasGroup>();
            wheel.rootFadeTweener = tweener;
            wheel.expandDuration = 0.1f;
            wheel.hideDuration = 0.1f;
            wheel.wheelFadeInDuration = 0.1f;
            wheel.wheelFadeOutDuration = 0.1f;

            var buttonGo = MakeUI("WheelButton", templates);
            var button = buttonGo.AddComponent<GenericContextWheelButton>();
            button.textMesh = buttonGo.AddComponent<TextMeshProUGUI>();
            button.m_button = buttonGo.AddComponent<Button>();
            // This field is found by reflection and filled with a new component of whatever type
            // the field declares, so the test needs no compile-time reference to that type.
            var doozyField = typeof(GenericContextWheelButton).GetField("doozyUIButton");
            doozyField.SetValue(button, buttonGo.AddComponent(doozyField.FieldType));
            // Each spawned wheel button is cloned from this template.
            wheel.contextWheelButtonPrefab = buttonGo;
            return wheelGo;
        }

        [Fact]
        public void TheContextWheelSpawnsOnItsEventNestsRunsItsActionAndHides()
        {
            EngineLoop.Reset();
            var camera = Make("Main Camera").AddComponent<Camera>();
            // Tagged MainCamera so Camera.main returns it; it is placed 10 units back along z.
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0, 0, -10);
            // The templates sit under an inactive parent, so the wheel and button templates never
            // run their own lifecycle.
            var templates = Make("Templates", active: false).transform;
            var wheelPrefab = WheelPrefab(templates);

            var notifier = ScriptableObject.CreateInstance<EventNotifier>();
            var events = new List<(string, object)>();
            // Records every notified event in order, so the spawned wheel and the hide result can
            // be read back later.
            notifier.OnEventNotified += (name, data) => events.Add((name, data));

            // The canvas starts inactive so the spawner's fields are assigned by Set before its
            // Awake and OnEnable run on activation.
            var canvasGo = MakeUI("Canvas", active: false);
            var canvas = canvasGo.AddComponent<Canvas>();
            ((RectTransform)canvasGo.transform).sizeDelta = new Vector2(800, 600);
            var spawner = canvasGo.AddComponent<GenericContextWheelSpawner>();
            spawner.trackingCanvas = canvas;
            // "Default" is the type string the wheel data names below; the second test shows that
            // a type with no entry spawns nothing.
            var prefabs = new StringToGameobjectSerializableDictionary { { "Default", wheelPrefab } };
            Set(spawner, "_contextWheelPrefabDictionary", prefabs);
            Set(spawner, "_localEventNotifier", notifier);
            canvasGo.SetActive(true);
            // One frame lets the newly active spawner run its start-up.
            EngineLoop.Frame();

            // The data has two levels: the root wheel shows "More" and "Copy", and "More" opens a
            // nested wheel that holds the recording leaf "Delete".
            var leaf = ScriptableObject.CreateInstance<RecordingAction>();
            leaf.actionName = "Delete";
            var nestedData = ScriptableObject.CreateInstance<GenericContextWeelData>();
            nestedData.type = "Default";
            nestedData.contextWheelActions = new List<GenericContextWheelAction> { leaf };
            var open = ScriptableObject.CreateInstance<GenericContextWheelAction>();
            open.actionName = "More";
            open.nestedContextWheelData = nestedData;
            var data = ScriptableObject.CreateInstance<GenericContextWeelData>();
            data.type = "Default";
            var copy = ScriptableObject.CreateInstance<GenericContextWheelAction>();
            copy.actionName = "Copy";
            data.contextWheelActions = new List<GenericContextWheelAction> { open, copy };

            // The spawn event's payload is a tuple of the wheel data and the scene position the
            // wheel should follow.
            notifier.NotifyEvent(ContextWheelConstantUtils.ContextWheelEvent_OnSpawnContextWheel_Position, (data, new Vector3(1, 2, 0)));
            // The spawner answers with an OnContextWheelSpawned event whose payload is the new
            // wheel; Single also checks that it fires only once.
            var first = (GenericContextWheel)events.Single(e => e.Item1 == ContextWheelConstantUtils.ContextWheelEvent_OnContextWheelSpawned).Item2;
            Assert.NotNull(first);
            Assert.Equal(new Vector3(1, 2, 0), first.FollowScenePosition);
            // 0.5 s covers the 0.1 s expand and fade, after which the wheel is initialized and its
            // buttons carry the action names in list order.
            EngineLoop.RunFor(0.5f);
            Assert.True(first.HasInitialized);
            Assert.Equal(new[] { "More", "Copy" }, first.SpawnedContextButtons.Select(b => b.textMesh.text));
            // Two buttons sit left and right of the centre, expandRadius away.
            Assert.Equal(100f, first.SpawnedContextButtons[0].transform.localPosition.x, 3);

            // Clicking "More" opens the nested data in a new wheel. The spawner then lists only
            // that wheel, and the nested data's ParentData points back at the root data.
            first.SpawnedContextButtons[0].m_button.onClick.Invoke();
            var nested = spawner.ContextWheelDisplayed.Single();
            Assert.NotSame(first, nested);
            Assert.Same(data, nestedData.ParentData);
            EngineLoop.RunFor(0.5f);
            // Unity's overloaded == reports a destroyed object as null, which is how the parent's
            // destruction is observed.
            Assert.True(first == null, "the parent wheel is destroyed after its fade-out");

            // Clicking the leaf runs its OnActionClick once and leaves no wheel displayed.
            nested.SpawnedContextButtons.Single().m_button.onClick.Invoke();
            Assert.Equal(1, leaf.Clicks);
            Assert.Empty(spawner.ContextWheelDisplayed);

            // A fresh spawn at another position, followed by an explicit hide event that names
            // that wheel.
            notifier.NotifyEvent(ContextWheelConstantUtils.ContextWheelEvent_OnSpawnContextWheel_Position, (data, new Vector3(3, 0, 0)));
            var again = spawner.ContextWheelDisplayed.Single();
            EngineLoop.RunFor(0.3f);
            notifier.NotifyEvent(ContextWheelConstantUtils.ContextWheelEvent_OnHideContextWheel, again);
            // The hide is reported as an OnContextWheelHided event with payload true, and the
            // wheel is destroyed once its fade-out finishes.
            Assert.Equal(true, events.Last().Item2);
            Assert.Equal(ContextWheelConstantUtils.ContextWheelEvent_OnContextWheelHided, events.Last().Item1);
            EngineLoop.RunFor(0.5f);
            Assert.True(again == null);
        }

        [Fact]
        public void AWheelOpenedTwiceAtTheSamePlaceTogglesOffAndAnUnknownTypeSpawnsNothing()
        {
            EngineLoop.Reset();
            var camera = Make("Main Camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            var templates = Make("Templates", active: false).transform;
            var canvasGo = MakeUI("Canvas", active: false);
            var spawner = canvasGo.AddComponent<GenericContextWheelSpawner>();
            spawner.trackingCanvas = canvasGo.AddComponent<Canvas>();
            Set(spawner, "_contextWheelPrefabDictionary", new StringToGameobjectSerializableDictionary { { "Default", WheelPrefab(templates) } });
            Set(spawner, "_localEventNotifier", ScriptableObject.CreateInstance<EventNotifier>());
            canvasGo.SetActive(true);
            EngineLoop.Frame();

            var data = ScriptableObject.CreateInstance<GenericContextWeelData>();
            data.type = "Default";
            data.contextWheelActions = new List<GenericContextWheelAction>();
            // The first call returns the new wheel. The same data at the same position a second
            // time returns null and removes the wheel already shown, so the displayed list ends
            // empty.
            Assert.NotNull(spawner.SpawnContextWheel(data, Vector3.one));
            Assert.Null(spawner.SpawnContextWheel(data, Vector3.one));
            Assert.Empty(spawner.ContextWheelDisplayed);

            // A type with no entry in the prefab dictionary gives null.
            data.type = "Unknown";
            Assert.Null(spawner.SpawnContextWheel(data, Vector3.zero));
        }

        [Fact]
        public void ACoolDownCountsDownAndReportsItsIdWhenDone()
        {
            EngineLoop.Reset();
            var notifier = ScriptableObject.CreateInstance<EventNotifier>();
            // Same inactive-then-Set pattern: the handler's notifier and table are assigned before
            // activation.
            var go = Make("CoolDowns", active: false);
            var handler = go.AddComponent<CustomCoolDownHandler>();
            var table = ScriptableObject.CreateInstance<CustomCoolDownTableScriptable>();
            Set(handler, "_externalEventNotifier", notifier);
            Set(handler, "_cooldownTable", table);
            go.SetActive(true);
            var removed = new List<string>();
            // The removed event's payload is cast to a list of ids and appended, so each finished
            // id is collected.
            notifier.OnEventNotified += (name, data) => { if (name == CustomCoolDownConstantUtils.CCD_OnCoolDownRemoved) removed.AddRange((List<string>)data); };

            // A 0.5 s cooldown, added through the add event rather than a direct call.
            var info = new CoolDownInfo(0.5f);
            notifier.NotifyEvent(CustomCoolDownConstantUtils.CCD_OnAddCoolDown, info);
            // Halfway, at 0.25 s, it is still cooling with about 0.25 s left; the range 0.2 to 0.3
            // allows for frame steps. Nothing has been removed yet.
            EngineLoop.RunFor(0.25f);
            Assert.True(table.GetCoolDownInfo(info.uniqueId).IsCoolingDown);
            Assert.InRange(table.GetCoolDownInfo(info.uniqueId).timeLeft, 0.2f, 0.3f);
            Assert.Empty(removed);

            // 0.3 s more makes 0.55 s, past the 0.5 s duration: the id is reported removed exactly
            // once, and the table no longer holds it.
            EngineLoop.RunFor(0.3f);
            Assert.Equal(new[] { info.uniqueId }, removed);
            Assert.Null(table.GetCoolDownInfo(info.uniqueId));
        }

        [Fact]
        public void APausedCoolDownWaitsAndOneWithoutAnIdIsIgnored()
        {
            EngineLoop.Reset();
            var notifier = ScriptableObject.CreateInstance<EventNotifier>();
            var go = Make("CoolDowns", active: false);
            var handler = go.AddComponent<CustomCoolDownHandler>();
            var table = ScriptableObject.CreateInstance<CustomCoolDownTableScriptable>();
            Set(handler, "_externalEventNotifier", notifier);
            Set(handler, "_cooldownTable", table);
            go.SetActive(true);

            // playing false holds the countdown, and an empty uniqueId keeps the second cooldown
            // out of the table.
            var paused = new CoolDownInfo(0.1f) { playing = false };
            var anonymous = new CoolDownInfo(0.1f) { uniqueId = "" };
            notifier.NotifyEvent(CustomCoolDownConstantUtils.CCD_OnAddCoolDown, paused);
            notifier.NotifyEvent(CustomCoolDownConstantUtils.CCD_OnAddCoolDown, anonymous);
            // After 0.5 s, five times the duration, the paused cooldown still has its full 0.1 s,
            // and the table holds a single key.
            EngineLoop.RunFor(0.5f);
            Assert.Equal(0.1f, table.GetCoolDownInfo(paused.uniqueId).timeLeft);
            Assert.Single(table.GetAllKeys());
        }

        [Fact]
        public void TheExpandableButtonOpensToItsItemsHeightAndClosesAgain()
        {
            EngineLoop.Reset();
            // Built inactive and wired before activation; the content is a vertical layout with
            // spacing 10.
            var go = MakeUI("Expandable", active: false);
            var expandable = go.AddComponent<CustomExpendableButton>();
            expandable.rootButton = go.AddComponent<Button>();
            var icon = MakeUI("Icon", go.transform);
            expandable.iconCanvasGroup = icon.AddComponent<CanvasGroup>();
            var content = MakeUI("Content", go.transform);
            expandable.expandedContentRoot = (RectTransform)content.transform;
            expandable.expandedContentCanvasGroup = content.AddComponent<CanvasGroup>();
            expandable.expandedContentLayoutElement = content.AddComponent<LayoutElement>();
            content.AddComponent<VerticalLayoutGroup>().spacing = 10;
            // Two items, each with a preferred height of 40.
            for (int i = 0; i < 2; i++)
            {
                var itemGo = MakeUI("Item" + i, content.transform);
                itemGo.AddComponent<LayoutElement>().preferredHeight = 40;
                var item = itemGo.AddComponent<CustomExpendableButtonItem>();
                item.button = itemGo.AddComponent<Button>();
                item.canvasGroup = itemGo.AddComponent<CanvasGroup>();
                expandable.subButtons.Add(item);
            }
            // clicked starts at -1 so that index 0 can be told apart from no click.
            int clicked = -1, expanded = 0, collapsed = 0;
            expandable.OnSubButtonClicked = i => clicked = i;
            expandable.OnExpanded = () => expanded++;
            expandable.OnCollapsed = () => collapsed++;
            go.SetActive(true);
            // On activation the button is collapsed and its content hidden.
            Assert.Equal(CustomExpendableButton.State.Collapsed, expandable.CurrentState);
            Assert.False(content.activeSelf);

            // A root click enters Expanding; after 1 s the button is expanded and OnExpanded has
            // run once.
            expandable.rootButton.onClick.Invoke();
            Assert.Equal(CustomExpendableButton.State.Expanding, expandable.CurrentState);
            EngineLoop.RunFor(1f);
            Assert.True(expandable.IsExpanded);
            Assert.Equal(1, expanded);
            // 40 + 10 + 40 = 90: the two item heights plus one spacing gap become the content's
            // preferred height.
            Assert.Equal(90f, expandable.expandedContentLayoutElement.preferredHeight, 3);
            Assert.Equal(1f, expandable.subButtons[1].CurrentAlpha, 3);
            // The icon fades out as the items fade in.
            Assert.Equal(0f, expandable.iconCanvasGroup.alpha, 3);

            // Clicking item 1 reports index 1 and collapses the button. After 1 s the state is
            // Collapsed, OnCollapsed has run once, the content is inactive and its height is back
            // to 0.
            expandable.subButtons[1].button.onClick.Invoke();
            Assert.Equal(1, clicked);
            EngineLoop.RunFor(1f);
            Assert.Equal(CustomExpendableButton.State.Collapsed, expandable.CurrentState);
            Assert.Equal(1, collapsed);
            Assert.False(content.activeSelf);
            Assert.Equal(0f, expandable.expandedContentLayoutElement.preferredHeight, 3);
        }

        /// <summary>
        /// Puts a camera under its own root transform and a register on an inactive object; the id,
        /// profile, camera and root are set before activation. In these tests, activation is what
        /// lets the controller find the camera by id.
        /// </summary>
        static CustomCameraRegister RegisterCamera(string id, CustomCameraSettingProfile profile, out Camera camera)
        {
            var root = Make(id + "Root");
            camera = Make(id + "Camera", root.transform).AddComponent<Camera>();
            var go = Make(id + "Register", active: false);
            var register = go.AddComponent<CustomCameraRegister>();
            Set(register, "_uniqueStrId", id);
            Set(register, "_profileSetting", profile);
            Set(register, "_targetCamera", camera);
            Set(register, "_targetCameraRoot", root.transform);
            go.SetActive(true);
            return register;
        }

        [Fact]
        public void TheCameraControllerSwitchesBetweenOrbitTopDownAndFreeFly()
        {
            EngineLoop.Reset();
            // RegisteredCameras is static, so it is cleared to drop cameras registered by earlier
            // tests.
            CustomCameraController.RegisteredCameras.Clear();
            var target = Make("Target").transform;
            target.position = new Vector3(1, 0, 2);
            var orbitProfile = ScriptableObject.CreateInstance<CustomOrbitSettingProfile>();
            orbitProfile.obitTarget = target;
            orbitProfile.TargetDistance = 8f;
            var topDownProfile = ScriptableObject.CreateInstance<CustomTopDownSettingProfile>();
            var freeFlyProfile = ScriptableObject.CreateInstance<CustomFreeFlySettingProfile>();
            var orbit = RegisterCamera("Orbit", orbitProfile, out _);
            var topDown = RegisterCamera("TopDown", topDownProfile, out var topCamera);
            var freeFly = RegisterCamera("FreeFly", freeFlyProfile, out _);
            var controller = Make("Controller").AddComponent<CustomCameraController>();
            EngineLoop.Frame();

            // An unknown id returns false; a registered id returns true and sets the matching
            // state type.
            Assert.False(controller.SwitchToCamera("Missing"));
            Assert.True(controller.SwitchToCamera("Orbit"));
            Assert.IsType<CustomOrbitState>(controller.CurrentCamState);
            EngineLoop.Frame();
            // After one frame the orbit root sits 8 units from the target, the profile's
            // TargetDistance, pitched at 45 degrees.
            Assert.Equal(8f, Vector3.Distance(orbit.TargetCameraRoot.position, target.position), 3);
            Assert.Equal(45f, orbit.TargetCameraRoot.eulerAngles.x, 2);
            // One scroll notch up moves the camera in by DistanceStep, while the profile's
            // TargetDistance stays at 8, so the state keeps its own distance.
            Input.SetMouseScroll(new Vector2(0, 1));
            EngineLoop.Frame();
            Assert.Equal(8f - orbitProfile.DistanceStep, Vector3.Distance(orbit.TargetCameraRoot.position, target.position), 3);
            Assert.Equal(8f, orbitProfile.TargetDistance, 3);

            // Switching records the previous register in LastActiveCamera and makes the top-down
            // camera orthographic.
            Assert.True(controller.SwitchToCamera("TopDown"));
            var topState = Assert.IsType<CustomTopDownState>(controller.CurrentCamState);
            Assert.Same(orbit, controller.LastActiveCamera);
            Assert.True(topCamera.orthographic);
            var zooms = new List<float>();
            topState.OnZoomChange = z => zooms.Add(z);
            // A scroll of 2 gives one zoom change of 4, reported through OnZoomChange and applied
            // as the orthographic size.
            Input.SetMouseScroll(new Vector2(0, 2));
            EngineLoop.Frame();
            Assert.Equal(new[] { 4f }, zooms);
            Assert.Equal(4f, topCamera.orthographicSize, 3);

            Assert.True(controller.SwitchToCamera("FreeFly"));
            Assert.IsType<CustomFreeFlyState>(controller.CurrentCamState);
            var start = freeFly.TargetCameraRoot.position;
            // Holding W for 1 s moves the root by about MoveSpeed units (speed times one second,
            // to one decimal), along its forward direction as the positive dot product shows.
            Input.SetKey(KeyCode.W, true);
            EngineLoop.RunFor(1f);
            Input.SetKey(KeyCode.W, false);
            Assert.Equal(freeFlyProfile.MoveSpeed, Vector3.Distance(start, freeFly.TargetCameraRoot.position), 1);
            Assert.True(Vector3.Dot(freeFly.TargetCameraRoot.position - start, freeFly.TargetCameraRoot.forward) > 0);
        }

        [Fact]
        public void TheTopDownCameraGlidesBackWhenResetAndStaysInItsZoomRange()
        {
            EngineLoop.Reset();
            CustomCameraController.RegisteredCameras.Clear();
            var profile = ScriptableObject.CreateInstance<CustomTopDownSettingProfile>();
            var register = RegisterCamera("TopDown", profile, out var camera);
            var controller = Make("Controller").AddComponent<CustomCameraController>();
            EngineLoop.Frame();
            controller.SwitchToCamera("TopDown");
            var state = (CustomTopDownState)controller.CurrentCamState;

            // 40 scroll-in frames drive the zoom to its lower bound, where the size clamps at
            // minZoom.
            for (int i = 0; i < 40; i++) { Input.SetMouseScroll(new Vector2(0, 1)); EngineLoop.Frame(); }
            Assert.Equal(profile.minZoom, camera.orthographicSize, 3);

            // The root is offset and the state disposed, which starts a glide back; RunUntil
            // allows up to 600 frames for IsZoomFocusing to end.
            register.TargetCameraRoot.position += new Vector3(5, 0, 5);
            state.Dispose();
            Assert.True(EngineLoop.RunUntil(() => !state.IsZoomFocusing, 600));
            // The glide ends at the origin, with the size at DCZoomTargetOut.
            Assert.Equal(Vector3.zero, register.TargetCameraRoot.position);
            Assert.Equal(profile.DCZoomTargetOut, camera.orthographicSize, 3);
        }

        /// <summary>Runs frames until done (work goes on meanwhile on the thread pool), for at most 30 s.</summary>
        static bool Wait(System.Func<bool> done)
        {
            // The stopwatch bounds the wait in real time, because the job runs on pool threads
            // that frames alone don't advance.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > 30) return false;
                EngineLoop.Frame();
                // Sleeping 1 ms yields to the worker between frames.
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>A job as the app writes them: its work on the pool thread, then completion through the system.</summary>
        public class SumJob : CustomNativeJob
        {
            /// <summary>
            /// The sum of 1 to 100, expected to be 5050.
            /// </summary>
            public int Sum;
            public int WorkerThread;
            /// <summary>
            /// When set, the job blocks on it before any work, so a test can cancel the job while
            /// it waits.
            /// </summary>
            public ManualResetEventSlim Gate;

            public override void CustomJob(object state, int key, CustomThreadJobSystem owner)
            {
                WorkerThread = Thread.CurrentThread.ManagedThreadId;
                Gate?.Wait();
                for (int i = 1; i <= 100; i++) Sum += i;
                // The base call hands completion back to the owning system, which the tests expect
                // to report on the main thread.
                base.CustomJob(state, key, owner);
            }
        }

        [Fact]
        public void AQueuedJobCompletesAndItsCallbackRunsOnTheMainThread()
        {
            EngineLoop.Reset();
            var system = Make("Jobs").AddComponent<CustomThreadJobSystem>();
            int mainThread = Thread.CurrentThread.ManagedThreadId;
            var job = new SumJob();
            JobState result = JobState.None;
            int callbackThread = 0;
            // Queueing returns true; queueing the same job object again returns false.
            Assert.True(system.QueueJob(job, (state, finished) => { result = state; callbackThread = Thread.CurrentThread.ManagedThreadId; }));
            Assert.False(system.QueueJob(job, (s, j) => { }));

            // The callback reports Completed with a Sum of 5050. It runs on the main thread while
            // the work ran on another thread, and the tracker is empty afterwards.
            Assert.True(Wait(() => result != JobState.None));
            Assert.Equal(JobState.Completed, result);
            Assert.Equal(5050, job.Sum);
            Assert.Equal(mainThread, callbackThread);
            Assert.NotEqual(mainThread, job.WorkerThread);
            Assert.Empty(system.JobTracker);

            // ExecuteInUpdate from another thread only queues the action: after Join it has not
            // run, and the next frame runs it on the main thread.
            UnityThreadJobManager.InitUnityThread();
            int dispatchedThread = 0;
            var worker = new Thread(() => UnityThreadJobManager.ExecuteInUpdate(() => dispatchedThread = Thread.CurrentThread.ManagedThreadId));
            worker.Start();
            worker.Join();
            Assert.Equal(0, dispatchedThread);
            EngineLoop.Frame();
            Assert.Equal(mainThread, dispatchedThread);
        }

        [Fact]
        public void ACancelledJobReportsCancelled()
        {
            EngineLoop.Reset();
            var system = Make("Jobs").AddComponent<CustomThreadJobSystem>();
            // The closed gate keeps the job waiting, so the cancel below lands before the work
            // ends.
            var job = new SumJob { Gate = new ManualResetEventSlim(false) };
            var results = new List<JobState>();
            system.QueueJob(job, (state, finished) => { lock (results) results.Add(state); });
            // CancelJob takes the job's hash code as its key.
            system.CancelJob(job.GetHashCode());
            // Opening the gate lets the job finish; its single callback reports Cancelled, and the
            // tracker ends empty.
            job.Gate.Set();
            Assert.True(Wait(() => { lock (results) return results.Count > 0; }));
            Assert.Equal(new[] { JobState.Cancelled }, results);
            Assert.Empty(system.JobTracker);
        }

        [Fact]
        public void AMeshWrittenAsObjTextReadsBackToTheSameVerticesAndTriangles()
        {
            // A tetrahedron: 4 vertices and 4 triangles.
            var vertices = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1.5f) };
            var triangles = new List<int> { 0, 2, 1, 0, 1, 3, 0, 3, 2, 1, 2, 3 };
            // The text starts with a group line and writes faces 1-based, so the first triangle 0,
            // 2, 1 appears as "f 1 3 2".
            string obj = MeshToObjHelper.ExportToObjStr(vertices, triangles, "Tetra");
            Assert.StartsWith("g Tetra", obj);
            Assert.Contains("f 1 3 2", obj);

            // Reading back gives the same vertices and one index list per face: four faces of
            // three indices.
            var result = ObjToMeshHelper.LoadFromString(obj);
            Assert.Equal(vertices, result.MeshVertices);
            Assert.Equal(triangles, result.MeshIndices.SelectMany(f => f).ToList());
            Assert.Equal(4, result.MeshIndices.Count);
        }

        [Fact]
        public void ObjTextWrittenWhereTheCultureUsesADecimalCommaStillHasPoints()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // The German culture formats 0.5 as "0,5", yet the writer still emits decimal points.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                string obj = MeshToObjHelper.ExportToObjStr(new List<Vector3> { new Vector3(0.5f, 1.25f, 2f), new Vector3(1, 0, 0), new Vector3(0, 1, 0) }, new List<int> { 0, 1, 2 }, "Tri");
                // x is written negated as -0.5, and reading negates it back, so the round trip
                // returns 0.5.
                Assert.Contains("v -0.5 1.25 2", obj);
                Assert.Equal(new Vector3(0.5f, 1.25f, 2f), ObjToMeshHelper.LoadFromString(obj).MeshVertices[0]);
            }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void ObjTextWithCommentsNormalsAndSlashedFacesReadsOnlyPositionsAndCorners()
        {
            // Comment, material, object, normal and texture lines are skipped, and the CRLF line
            // still parses. The vertex missing its z gets 0, and each "1/1/1" face corner
            // contributes only its position index before the first slash.
            string obj = "# cube corner\nmtllib a.mtl\no Part\nv 1 2 3\nv 4 5 6\r\nv 7 8\nvn 0 1 0\nvt 0.5 0.5\nusemtl red\nf 1/1/1 2/1/1 3/1/1\n";
            var result = ObjToMeshHelper.LoadFromString(obj);
            // Every x comes back negated: "v 1 2 3" gives (-1, 2, 3).
            Assert.Equal(new[] { new Vector3(-1, 2, 3), new Vector3(-4, 5, 6), new Vector3(-7, 8, 0) }, result.MeshVertices);
            Assert.Equal(new[] { 0, 1, 2 }, result.MeshIndices.Single());
        }

        [Fact]
        public void ACubeOfQuadFacesReadFromObjTextRebuildsIntoTwelveTriangles()
        {
            // A unit cube with 8 corners and 6 quad faces.
            string obj = "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nv 0 0 1\nv 1 0 1\nv 1 1 1\nv 0 1 1\n" +
                         "f 1 4 3 2\nf 5 6 7 8\nf 1 2 6 5\nf 4 8 7 3\nf 1 5 8 4\nf 2 3 7 6\n";
            var result = ObjToMeshHelper.LoadFromString(obj);
            // RebuildMesh splits each quad into two triangles, giving 6 × 2 × 3 = 36 indices and
            // bounds of size 1 on each axis.
            ObjToMeshHelper.RebuildMesh(ref result);
            Assert.NotNull(result.TriangulatedMesh);
            Assert.Equal(36, result.TriangulatedMesh.triangles.Length);
            Assert.Equal(Vector3.one, result.TriangulatedMesh.bounds.size);
            // The faces as read stay whole.
            Assert.All(result.MeshIndices, f => Assert.Equal(4, f.Count));
        }
    }
}
