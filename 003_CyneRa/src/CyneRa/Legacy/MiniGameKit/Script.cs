/*
 * Runs one scene object's visual script: it holds events and conditions, each with commands
 * carrying typed parameters, either directly or inside a list of named states. TriggerEvent and
 * its variants pick the current state's events when any states exist and invoke the commands of
 * the matching event, while Update polls the current state's conditions each frame. UpdateUI
 * rebuilds the script editor grid from these lists and wires its buttons back to GameKit methods
 * and to the commands themselves. Serialise flattens the active lists into an ordered atom stream.
 * Deserialise and DeserialiseStates rebuild objects from such streams by resolving type names
 * against the static type lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PicaVoxel;
using DataModel;
using CyneRa.Legacy.OldPlanet;

namespace CyneRa.Legacy.MiniGameKit
{
    /// <summary>
    /// Every instance shares the static type lists below, and the loaders use those lists as the
    /// registry for turning saved names back into types.
    /// </summary>
    public class Script : MonoBehaviour
    {
        public ItemObject itemObject;
        /// <summary>
        /// UpdateUI sets this when asked to or when the object's name contains ROBOT, and nothing
        /// here clears it. The editor's event and command lists follow UpdateUI's parameter, not
        /// this field.
        /// </summary>
        public bool isRobot;

        /// <summary>
        /// Used when states is empty. Once any state exists, triggering, lookups and Serialise read
        /// currentState.eventTriggers instead, while UpdateUI and the checkpoint share code still
        /// read this list.
        /// </summary>
        public List<Event> eventTriggers = new List<Event>();

        /// <summary>
        /// An empty list means stateless mode. ResetStates and DeserialiseStates make the first
        /// entry current.
        /// </summary>
        public List<State> states = new List<State>();
        /// <summary>
        /// Serialise writes these and Deserialise replaces them when there are no states. Update
        /// only checks currentState.conditionTriggers, so these are not polled each frame.
        /// </summary>
        public List<Condition> conditions = new List<Condition>();

        /// <summary>
        /// Must be non-null whenever states has entries, because TriggerEvent and the other lookups
        /// dereference it without a check once states.Count is above zero.
        /// </summary>
        public State currentState;

        /// <summary>
        /// Display names double as identifiers: Serialise writes etype.name and the loaders match
        /// on it, so renaming one stops saved scripts naming the old text from resolving.
        /// </summary>
        public static EventType OnStateStart = new EventType("On State Start");
        public static EventType CheckStateTransition = new EventType("Check State Transition");
        public static EventType OnLoad = new EventType("On Load");
        public static EventType OnReady = new EventType("On Ready");
        public static EventType OnTouch = new EventType("On Touch");
        public static EventType OnItemComplete = new EventType("On Item Complete");
        public static EventType OnEditorLoad = new EventType("On Editor Load");
        public static EventType OnCustom = new EventType("On Custom");
        public static EventType OnExit = new EventType("On Back Button");
        /// <summary>
        /// In non-robot mode the editor shows one event row per entry, in this order. Event loading
        /// searches this list before RobotEventTypes.
        /// </summary>
        public static List<EventType> EventTypes = new List<EventType> { OnStateStart, CheckStateTransition, OnLoad, OnReady, OnTouch, OnItemComplete, OnEditorLoad, OnCustom, OnExit };

        /// <summary>
        /// Each ConditionType declares the parameter DataTypes it takes. CheckCondition finds
        /// Distance To's Int and Float by type rather than by position.
        /// </summary>
        public static ConditionType ConditionDistanceTo = new ConditionType("Distance To", new List<DataType> { DataType.Int, DataType.Float });
        public static ConditionType ConditionIWasHit = new ConditionType("I was hit", new List<DataType> { DataType.Int });
        public static ConditionType ConditionTimePasses = new ConditionType("Time Passes", new List<DataType> { DataType.Float });
        public static ConditionType ConditionFinishedTalking = new ConditionType("I Finished Talking", new List<DataType> { });
        /// <summary>
        /// Condition names resolve only against this list. CheckCondition acts only on Distance To,
        /// so the other three load but do nothing when polled.
        /// </summary>
        public static List<ConditionType> ConditionTypes = new List<ConditionType> { ConditionDistanceTo, ConditionFinishedTalking, ConditionIWasHit, ConditionTimePasses };

        /// <summary>
        /// Command names are the saved identifiers, as with events. Each DataType list declares the
        /// parameters the type takes.
        /// </summary>
        public static CommandType CommandNOP = new CommandType("Do Nothing", new List<DataType> { }, false);
        public static CommandType CommandDestoyColour = new CommandType("Destroy Colour", new List<DataType> { DataType.BlockerColour }, false);
        public static CommandType CommandAddPoints = new CommandType("Add Points", new List<DataType> { DataType.Int }, false);
        public static CommandType CommandSay = new CommandType("Say", new List<DataType> { DataType.String }, false);
        public static CommandType CommandSayOnPress = new CommandType("Say On Press", new List<DataType> { DataType.String }, false);
        public static CommandType CommandCheckpoint = new CommandType("Set Checkpoint", new List<DataType> { }, false);
        public static CommandType CommandWin = new CommandType("Win Game", new List<DataType> { }, false);
        public static CommandType CommandLose = new CommandType("Lose Game", new List<DataType> { }, false);
        public static CommandType CommandLoadDesign = new CommandType("Load Design", new List<DataType> { DataType.String }, false);
        public static CommandType CommandImage = new CommandType("Display Image", new List<DataType> { DataType.String }, false);
        public static CommandType CommandDisplayDesign = new CommandType("Display Design", new List<DataType> { DataType.String }, false);
        public static CommandType CommandDisplayChallenge = new CommandType("Display Challenge", new List<DataType> { DataType.Int }, false);
        public static CommandType CommandGotoChallenge = new CommandType("Go To Challenge", new List<DataType> { }, false);
        public static CommandType CommandHide = new CommandType("Hide", new List<DataType> { }, false);
        public static CommandType CommandReveal = new CommandType("Reveal", new List<DataType> { }, false);
        public static CommandType CommandNewDesign = new CommandType("New Design", new List<DataType> { DataType.Int }, false);
        public static CommandType CommandShowQuizQuestion = new CommandType("Show Quiz Question", new List<DataType> { DataType.Int }, false);
        public static CommandType CommandMove = new CommandType("Move", new List<DataType> { DataType.OneVector }, false);
        public static CommandType CommandRotate = new CommandType("Rotate", new List<DataType> { DataType.OneVector }, false);
        public static CommandType CommandMoveCamera = new CommandType("Move Camera", new List<DataType> { DataType.String, DataType.Float, DataType.String, DataType.ThreeVectors }, true);
        public static CommandType CommandSetTransform = new CommandType("Set Transform", new List<DataType> { DataType.Float, DataType.ThreeVectors }, false);
        public static CommandType CommandPlayAnimation = new CommandType("Play Animation", new List<DataType> { DataType.String }, false);
        public static CommandType CommandSpawnItem = new CommandType("Spawn Item", new List<DataType> { DataType.String }, false);
        public static CommandType CommandGhostMovement = new CommandType("Start Moving", new List<DataType> { DataType.String }, false);
        public static CommandType CommandFollow = new CommandType("Follow Something", new List<DataType> { DataType.String }, false);
        public static CommandType CommandAddForce = new CommandType("Add Force", new List<DataType> { DataType.Int, DataType.OneVector }, false);

        /// <summary>
        /// Commands are loaded back by name from this list, and event commands also from
        /// RobotCommandTypes. CommandRotate is in neither, so a saved atom naming it makes First() throw during load.
        /// </summary>
        public static List<CommandType> CommandTypes = new List<CommandType> { CommandNOP, CommandDestoyColour, CommandAddPoints, CommandSay,CommandSayOnPress, CommandCheckpoint, CommandWin, CommandLose, CommandLoadDesign, CommandImage, CommandDisplayDesign, CommandDisplayChallenge, CommandGotoChallenge, CommandHide, CommandReveal, CommandNewDesign, CommandShowQuizQuestion, CommandMove, CommandMoveCamera, CommandSetTransform, CommandPlayAnimation, CommandSpawnItem, CommandGhostMovement, CommandFollow, CommandAddForce };
        public static List<CommandType> PlayCommandTypes = new List<CommandType> { CommandSpawnItem, CommandHide, CommandReveal, CommandMoveCamera, CommandFollow, CommandAddForce };
        public static List<CommandType> PlayCharacterCommandTypes = new List<CommandType> { CommandPlayAnimation , CommandSayOnPress, CommandGhostMovement };
        public static List<CommandType> PlayNonCharacterCommandTypes = new List<CommandType> { CommandMove, CommandRotate };

        public static CommandType CommandForward = new CommandType("Go Forward", new List<DataType> { }, false);
        public static CommandType CommandBackward = new CommandType("Go Backward", new List<DataType> { }, false);
        public static CommandType CommandLeft = new CommandType("Turn Left", new List<DataType> { }, false);
        public static CommandType CommandRight = new CommandType("Turn Right", new List<DataType> { }, false);
        public static CommandType CommandRepeat = new CommandType("Repeat", new List<DataType> { DataType.Int }, false);
        public static CommandType CommandUntilBlocked = new CommandType("Repeat Until Blocked", new List<DataType> { }, false);
        /// <summary>
        /// The editor offers this list in robot mode. Event loading searches it after CommandTypes,
        /// but condition loading does not.
        /// </summary>
        public static List<CommandType> RobotCommandTypes = new List<CommandType> { CommandNOP, CommandForward, CommandBackward, CommandLeft, CommandRight, CommandRepeat, CommandUntilBlocked };

        /// <summary>
        /// This is the only event a robot's panel shows. Its name is not in EventTypes, so the
        /// event loader also searches RobotEventTypes to resolve it by name.
        /// </summary>
        public static EventType OnRun = new EventType("Program");
        public static List<EventType> RobotEventTypes = new List<EventType> { OnRun };

        /// <summary>
        /// Polls every condition of the current state once per frame, but only while the active
        /// game is a PlanetMaker. With no current state nothing is checked.
        /// </summary>
        void Update()
        {
            //  Check that the game is active and that the state is ready
            if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame is PlanetMaker && currentState != null)
            {
                if (currentState.conditionTriggers != null)
                {
                    foreach (Condition condition in currentState.conditionTriggers)
                    {
                        CheckCondition(condition);
                    }
                }
            }
        }

        /// <summary>
        /// Fires OnItemComplete only when the loaded object carries a DesignDisplay already in the
        /// Ready state. A null object, a missing component or any other state does nothing.
        /// </summary>
        public void OnDesignLoaded(GameObject loadedObject)
        {
            if (loadedObject != null)
            {
                DesignDisplay designLoader = loadedObject.GetComponent<DesignDisplay>();

                if (designLoader != null)
                {
                    if (designLoader.state == DesignDisplay.State.Ready)
                    {
                        TriggerEvent(OnItemComplete);
                    }
                }
            }
        }

        /// <summary>
        /// Returns to the first state without firing OnStateStart, unlike SetState. With no states,
        /// currentState is left as it was.
        /// </summary>
        public void ResetStates()
        {
            if (states.Count > 0)
                currentState = states[0];
        }

        /// <summary>
        /// Titles are compared exactly. Each matching state becomes current in turn and fires
        /// OnStateStart, so duplicate titles fire it once per match and the last match stays
        /// current. No match changes nothing and fires nothing.
        /// </summary>
        public void SetState(string title)
        {
            foreach (State state in states)
            {
                if (state.title == title)
                {
                    currentState = state;
                    TriggerEvent(OnStateStart);
                }
            }
        }

        /// <summary>
        /// The delay is in seconds of scaled game time because the coroutine waits on
        /// WaitForSeconds. The trigger is lost if the coroutine stops first, for example when this
        /// object is disabled or destroyed.
        /// </summary>
        public void TriggerEventAfterDelay(EventType eType, float delay)
        {
            StartCoroutine(TriggerAfterDelay(eType, delay));
        }

        IEnumerator TriggerAfterDelay(EventType etype, float delay)
        {
            yield return new WaitForSeconds(delay);
            TriggerEvent(etype);
        }

        /// <summary>
        /// Runs, in list order, every command of every event whose type matches by reference, using
        /// currentState's events once any state exists. A missing event only logs a warning, and an
        /// event with no commands still counts as handled.
        /// </summary>
        public void TriggerEvent(EventType etype)
        {
            bool callWarning = false;

            List<Event> eventList = eventTriggers;
            if (states.Count > 0)
            {
                eventList = currentState.eventTriggers;
            }
            foreach (Event trigger in eventList)
            {
                if (trigger.e == etype)
                {
                    callWarning = true;
                    // Commands run one after another on this call. If one calls SetState,
                    // currentState changes, but this loop keeps going through the list it already
                    // picked.
                    foreach (Command idea in trigger.commands)
                    {
                        idea.InvokeCommand(gameObject);
                    }
                }
            }

            if (!callWarning)
                Debug.LogWarning("[" + name + "]: ... but we didn't have a trigger for that.");
        }

        /// <summary>
        /// Only Distance To is evaluated; any other condition type returns without touching its
        /// commands. Outside the Editing planet state, every command gets ConditionFailed.
        /// </summary>
        public void CheckCondition(Condition condition)
        {
            if (condition.conditionType.name == "Distance To")
            {
                if (PlanetManager.Instance.planetState == PlanetManager.PlanetState.Editing)
                {
                    // The item id and range are found by type, not position, and parsed from str
                    // on every frame. An item id of -1 measures against the avatar instead of a
                    // placed item.
                    int itemID = int.Parse(condition.parameters.Where(x => x.type == DataType.Int).FirstOrDefault().str);
                    float distance = float.Parse(condition.parameters.Where(x => x.type == DataType.Float).FirstOrDefault().str);
                    GameObject target = itemID == -1 ? PlanetManager.Instance.avatar.gameObject : PlanetManager.Instance.planetMaker.GetItemObjectById(itemID);
                    // Example: with a range of 3.5 and a target 2 units away, 2 <= 3.5, so every
                    // command gets ConditionMet. At exactly 3.5 it still counts as met, and at 3.6
                    // each command gets ConditionFailed.
                    if (Vector3.Distance(transform.position, target.transform.position) <= distance && PlanetManager.Instance.planetState == PlanetManager.PlanetState.Editing)
                    {
                        foreach (Command command in condition.commands)
                        {
                            command.ConditionMet(gameObject);
                        }
                    }
                    else
                    {
                        foreach (Command command in condition.commands)
                        {
                            command.ConditionFailed(gameObject);
                        }
                    }
                }
                else
                {
                    foreach (Command command in condition.commands)
                    {
                        command.ConditionFailed(gameObject);
                    }
                }
            }
        }


        /// <summary>
        /// Picks commands by their first parameter's string rather than by type, so only commands
        /// with at least one parameter can match. Every match across the matching events runs.
        /// </summary>
        public void TriggerCommandID(EventType etype, string commandID)
        {
            bool foundCall = false;
            List<Event> eventList = eventTriggers;
            if (states.Count > 0)
            {
                eventList = currentState.eventTriggers;
            }
            foreach (Event trigger in eventList)
            {
                if (trigger.e == etype)
                {
                    foreach (Command idea in trigger.commands)
                    {
                        if (idea.parameters.Count > 0 && idea.parameters[0].str == commandID)
                        {
                            foundCall = true;
                            idea.InvokeCommand(gameObject);
                        }
                    }
                }
            }

            if (!foundCall)
                Debug.LogWarning("[" + name + "]: ... but we didn't find the command.");
        }

        /// <summary>
        /// Works like TriggerCommandID but compares the command's linkFilterID, which UpdateUI lets
        /// the user edit on On Item Complete rows. Commands without parameters are skipped even
        /// when the filter matches.
        /// </summary>
        public void TriggerLinkedCommand(EventType etype, string linkID)
        {
            bool callWarning = false;

            List<Event> eventList = eventTriggers;
            if (states.Count > 0)
            {
                eventList = currentState.eventTriggers;
            }
            foreach (Event trigger in eventList)
            {
                if (trigger.e == etype)
                {
                    foreach (Command idea in trigger.commands)
                    {
                        // check for the existence of parameters and ensure that it's a 'linked item complete' command
                        if (idea.parameters.Count > 0 && idea.linkFilterID == linkID)
                        {
                            callWarning = true;
                            idea.InvokeCommand(gameObject);
                        }
                    }
                }
            }

            if (!callWarning)
                Debug.LogWarning("[" + name + "]: ... but we didn't find the command.");
        }

        /// <summary>
        /// UpdateUI binds this to the Play button of camera-path rows, so a single command can be
        /// previewed outside any event.
        /// </summary>
        public void TriggerCommand(Command c)
        {
            c.InvokeCommand(gameObject);
        }

        /// <summary>
        /// True as soon as an event of that type exists, even one with no commands. UpdateUI adds
        /// an empty event for every listed type to eventTriggers, so in stateless mode this returns
        /// true for all of them once the editor has been shown.
        /// </summary>
        public bool RespondsToEvent(EventType etype)
        {
            List<Event> eventList = eventTriggers;
            if (states.Count > 0)
            {
                eventList = currentState.eventTriggers;
            }
            foreach (Event trigger in eventList)
            {
                if (trigger.e == etype)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Searches commands across all events, whatever their event type, and returns the first
        /// match in event-then-command order, or null if none matches.
        /// </summary>
        public Command GetCommandOfType(CommandType ctype)
        {
            List<Event> eventList = eventTriggers;
            if (states.Count > 0)
            {
                eventList = currentState.eventTriggers;
            }
            foreach (Event trigger in eventList)
            {
                foreach (Command command in trigger.commands)
                {
                    if (command.commandType == ctype)
                        return command;
                }
            }
            return null;
        }

        /// <summary>
        /// Cached by UpdateUI: an explicit argument replaces it; otherwise, while it is null, the
        /// active game is tried and kept.
        /// </summary>
        private GameKit gameKit;

        /// <summary>
        /// Rebuilds the script editor grid from scratch on each call. The checkpoint, character and
        /// default branches are chosen by comparing this object's name with ItemType names. Buttons
        /// are bound with EventDelegates that name a GameKit or Script method as a string, so those
        /// method names must exist on the target.
        /// </summary>
        public void UpdateUI(bool isRobot = false, GameKit setGameKit = null)
        {
            // A name containing ROBOT in any letter case forces robot mode even if the caller
            // passed false.
            if (name.ToUpper().Contains("ROBOT"))
                isRobot = true;

            if (setGameKit != null)
                gameKit = setGameKit;

            if (gameKit == null)
                gameKit = GameMaker.Instance.ActiveGame as GameKit;

            if (gameKit == null)
            {
                Debug.LogError("gameKit was null. Gamekit not active or some other game selected?");
                return;
            }

            // Only the field is raised here. The lists chosen below follow the parameter, so a
            // stored true does not switch a later call into robot mode unless the name forces it.
            if (isRobot == true)
                this.isRobot = true;

            // kill off the old UI
            for (int i = gameKit.scriptEditorGrid.transform.childCount - 1; i >= 0; i--)
            {
                // Children go from the last index down because DestroyImmediate detaches each one
                // at once, which would shift the indices of a forward loop. Removing them
                // immediately also keeps old rows from sitting beside the new ones.
                DestroyImmediate(gameKit.scriptEditorGrid.transform.GetChild(i).gameObject);
            }

            // The grid's own child list is emptied as well, so it holds only the rows added to
            // gridChildren below.
            var gridChildren = gameKit.scriptEditorGrid.GetChildList();
            gridChildren.Clear();

            // special additions

            if (this.name == ItemType.CheckPoint.ToString())
            {
                // A checkpoint with no events has no linked design yet, so it offers Create, Link
                // and, when earlier designs exist, Set Previous. Otherwise it offers Load and
                // Detach.
                if (eventTriggers.Count == 0)
                {
                    // buttons to create & link designs
                    GameObject openLevelCreateDesign = Instantiate(gameKit.scriptOpenLevelButtonUIPrefab, gameKit.scriptEditorGrid.transform);
                    UIButton openLevelButtonCreateDesign = openLevelCreateDesign.GetComponent<UIButton>();
                    if (openLevelButtonCreateDesign != null)
                    {
                        EventDelegate d = new EventDelegate(gameKit, "CheckpointCreateDesign");
                        d.parameters[0].value = gameObject;
                        openLevelButtonCreateDesign.onClick.Add(d);
                        openLevelButtonCreateDesign.GetComponentInChildren<UILabel>().text = "Create Design";
                    }

                    GameObject openLevelLinkDesign = Instantiate(gameKit.scriptLinkLevelInputUIPrefab, gameKit.scriptEditorGrid.transform);
                    UIInput openLevelInputLinkDesign = openLevelLinkDesign.GetComponent<UIInput>();
                    if (openLevelInputLinkDesign != null)
                    {
                        EventDelegate d = new EventDelegate(gameKit, "CheckpointLinkDesign");
                        d.parameters[0].value = gameObject;
                        d.parameters[1].value = openLevelInputLinkDesign;
                        openLevelInputLinkDesign.onSubmit.Add(d);
                    }

                    if (gameKit.previousDesigns.Count > 0)
                    {
                        GameObject setPreviousDesign = Instantiate(gameKit.scriptOpenLevelButtonUIPrefab, gameKit.scriptEditorGrid.transform);
                        UIButton setPreviousButton = setPreviousDesign.GetComponent<UIButton>();
                        if (setPreviousButton != null)
                        {
                            EventDelegate d = new EventDelegate(gameKit, "CheckpointSetPrevious");
                            d.parameters[0].value = gameObject;
                            setPreviousButton.onClick.Add(d);
                            setPreviousButton.GetComponentInChildren<UILabel>().text = "Set Previous Design";
                        }
                    }
                }
                else
                {
                    GameObject openLevel = Instantiate(gameKit.scriptOpenLevelButtonUIPrefab, gameKit.scriptEditorGrid.transform);
                    UIButton openLevelButton = openLevel.GetComponent<UIButton>();
                    if (openLevelButton != null)
                    {
                        EventDelegate d = new EventDelegate(gameKit, "CheckpointLoadDesign");
                        // The share code comes from the first parameter of the first command of
                        // the first event. A linked checkpoint must therefore hold at least one
                        // command with one parameter, or this indexing throws.
                        string shareCode = eventTriggers[0].commands[0].parameters[0].str;
                        d.parameters[0].value = shareCode;
                        openLevelButton.onClick.Add(d);

                    }

                    GameObject openDetach = Instantiate(gameKit.scriptOpenLevelButtonUIPrefab, gameKit.scriptEditorGrid.transform);
                    UIButton detachButton = openDetach.GetComponent<UIButton>();
                    if (detachButton != null)
                    {
                        EventDelegate d = new EventDelegate(gameKit, "CheckpointDetachDesign");
                        d.parameters[0].value = gameObject;
                        detachButton.onClick.Add(d);
                        detachButton.GetComponentInChildren<UILabel>().text = "Detach Design";
                    }
                }
            }
            else if (this.name == ItemType.Character.ToString())
            {
                // Robot mode shows only the Program event; otherwise there is one row per entry of
                // EventTypes, in that order.
                foreach (EventType etype in isRobot ? RobotEventTypes : EventTypes)
                {
                    // SingleOrDefault throws if two events share a type, so eventTriggers must
                    // hold at most one event per type. Missing ones are created and appended,
                    // which changes what Serialise later writes in stateless mode.
                    Event eventTrigger = eventTriggers.SingleOrDefault(x => x.e == etype);
                    if (eventTrigger == null)
                    {
                        Debug.LogWarning("Didn't find an event for " + etype.name + ", creating");
                        eventTrigger = new Event(this, etype);
                        eventTriggers.Add(eventTrigger);
                    }

                    GameObject uiEvent = Instantiate(gameKit.scriptEventUIPrefab, gameKit.scriptEditorGrid.transform);

                    uiEvent.GetComponentInChildren<UILabel>().text = etype.name;

                    // On characters the Add button calls CameraPathAdd with this object and the
                    // event, rather than Event.NewCommand, so each command there is edited as a
                    // camera path.
                    EventDelegate d = new EventDelegate(gameKit, "CameraPathAdd");
                    d.parameters[0].value = gameObject;
                    d.parameters[1].value = eventTrigger;

                    uiEvent.GetChildByName("button (Add)").GetComponent<UIButton>().onClick.Add(d);
                    uiEvent.GetChildByName("button (Clear)").GetComponent<UIButton>().onClick.Add(new EventDelegate(eventTrigger.ClearCommands));

                    gridChildren.Add(uiEvent.transform);

                    if (eventTrigger != null)
                    {
                        foreach (Command iset in eventTrigger.commands)
                        {
                            GameObject uiCommand = Instantiate(gameKit.scriptCommandUIMoveCameraPrefab, gameKit.scriptEditorGrid.transform);

                            string parentName = iset.parameters[0].str;

                            d = new EventDelegate(gameKit, "CameraPathAddPoint");
                            d.parameters[0].value = gameObject;
                            d.parameters[1].value = iset;

                            uiCommand.GetChildByName("button (Add)").GetComponent<UIButton>().onClick.Add(d);

                            d = new EventDelegate(gameKit, "CameraPathClearPoints");
                            d.parameters[0].value = gameObject;
                            d.parameters[1].value = iset;

                            uiCommand.GetChildByName("button (Clear)").GetComponent<UIButton>().onClick.Add(d);

                            d = new EventDelegate(this, "TriggerCommand");
                            d.parameters[0].value = iset;
                            uiCommand.GetChildByName("button (Play)").GetComponent<UIButton>().onClick.Add(d);

                            gridChildren.Add(uiCommand.transform);

                            // ThreeVectors parameters become point rows whose Delete, Show and Set
                            // buttons carry the parameter's index i within the command, so those
                            // indices hold only until the grid is rebuilt. Other types get a text
                            // field.
                            for (int i = 0; i < iset.parameters.Count; i++)
                            {
                                Atom param = iset.parameters[i];

                                if (param.type == DataType.ThreeVectors)
                                {
                                    GameObject Clone = Instantiate(gameKit.scriptDataTypeUICameraPointPrefab, gameKit.scriptEditorGrid.transform);

                                    d = new EventDelegate(gameKit, "CameraPathDeletePoint");
                                    d.parameters[0].value = gameObject;
                                    d.parameters[1].value = iset;
                                    d.parameters[2].value = i;

                                    Clone.GetChildByName("button (Clear)").GetComponent<UIButton>().onClick.Add(d);

                                    d = new EventDelegate(gameKit, "CameraPathShowPoint");
                                    d.parameters[0].value = gameObject;
                                    d.parameters[1].value = iset;
                                    d.parameters[2].value = i;

                                    Clone.GetChildByName("button (Show)").GetComponent<UIButton>().onClick.Add(d);

                                    d = new EventDelegate(gameKit, "CameraPathSetPoint");
                                    d.parameters[0].value = gameObject;
                                    d.parameters[1].value = iset;
                                    d.parameters[2].value = i;

                                    Clone.GetChildByName("button (Set)").GetComponent<UIButton>().onClick.Add(d);

                                    gridChildren.Add(Clone.transform);
                                }
                                else
                                {
                                    GameObject Clone = Instantiate(gameKit.scriptParameterUIPrefab, gameKit.scriptEditorGrid.transform);
                                    Clone.GetComponentInChildren<UIInput>().value = param.ToString();

                                    // Every change to the field goes straight to the atom through
                                    // SetParameter.
                                    Clone.GetComponentInChildren<UIInput>().onChange.Add(new EventDelegate(param.SetParameter));
                                    gridChildren.Add(Clone.transform);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (EventType etype in isRobot ? RobotEventTypes : EventTypes)
                {
                    Event eventTrigger = eventTriggers.SingleOrDefault(x => x.e == etype);
                    if (eventTrigger == null)
                    {
                        Debug.LogWarning("Didn't find an event for " + etype.name + ", creating");
                        eventTrigger = new Event(this, etype);
                        eventTriggers.Add(eventTrigger);
                    }

                    GameObject uiEvent = Instantiate(gameKit.scriptEventUIPrefab, gameKit.scriptEditorGrid.transform);

                    uiEvent.GetComponentInChildren<UILabel>().text = etype.name;

                    uiEvent.GetChildByName("button (Add)").GetComponent<UIButton>().onClick.Add(new EventDelegate(eventTrigger.NewCommand));
                    uiEvent.GetChildByName("button (Clear)").GetComponent<UIButton>().onClick.Add(new EventDelegate(eventTrigger.ClearCommands));

                    gridChildren.Add(uiEvent.transform);

                    if (eventTrigger != null)
                        foreach (Command iset in eventTrigger.commands)
                        {
                            // The event's name, not its reference, decides that On Item Complete
                            // rows use the prefab with a link button; the same name test below
                            // wires that button.
                            GameObject uiCommand = Instantiate((eventTrigger.e.name == "On Item Complete") ? gameKit.scriptCommandUIPrefabWithLink : gameKit.scriptCommandUIPrefab, gameKit.scriptEditorGrid.transform);
                            // The popup is filled with robot or normal command names before its
                            // value is set to the command's current type. Choosing another entry
                            // calls iset.Change.
                            foreach (CommandType cType in (isRobot ? RobotCommandTypes : CommandTypes))
                            {
                                uiCommand.GetComponentInChildren<UIPopupListEx>().items.Add(cType.name);
                            }

                            uiCommand.GetComponentInChildren<UIPopupListEx>().value = iset.commandType.name;
                            uiCommand.GetComponentInChildren<UIPopupListEx>().onChange.Add(new EventDelegate(iset.Change));

                            if (eventTrigger.e.name == "On Item Complete")
                            {
                                // make our buttons work
                                EventDelegate d = new EventDelegate(gameKit, "StartSelectingLinkedItemForParameter");
                                d.parameters[0].value = iset;
                                uiCommand.GetChildByName("button (Link)").GetComponent<UIButton>().onClick.Add(d);
                                // The Link button's visual state shows whether the command already
                                // has a link point.
                                uiCommand.GetChildByName("button (Link)").GetComponent<MEButton>().SetState(iset.link != null ? "Linked" : "Unlinked");
                                uiCommand.GetComponentInChildren<UIInput>().value = iset.linkFilterID;
                                uiCommand.GetComponentInChildren<UIInput>().onChange.Add(new EventDelegate(iset.SetLinkFilterID));
                            }

                            gridChildren.Add(uiCommand.transform);

                            foreach (Atom param in iset.parameters)
                            {
                                GameObject Clone = Instantiate(gameKit.scriptParameterUIPrefab, gameKit.scriptEditorGrid.transform);
                                Clone.GetComponentInChildren<UIInput>().value = param.ToString();
                                Clone.GetComponentInChildren<UIInput>().onChange.Add(new EventDelegate(param.SetParameter));
                                gridChildren.Add(Clone.transform);
                            }
                        }
                }
            }

            // Lays out, in the grid, all the rows added above.
            gameKit.scriptEditorGrid.Reposition();
        }

        /// <summary>
        /// Writes only the active lists: the current state's events and conditions when states
        /// exist, otherwise eventTriggers and conditions, so no other state is included. The stream
        /// is flat and order-dependent, e.g. EVENT On Touch, COMMAND Say, String hi, CONDITION
        /// Distance To, Int 4, Float 3.5, COMMAND Say, String near. The loaders give each parameter
        /// to the most recent COMMAND or CONDITION before it.
        /// </summary>
        public List<DataModelGameKitAtom> Serialise()
        {
            List<DataModelGameKitAtom> atomList = new List<DataModelGameKitAtom>();

            List<Event> eventList = eventTriggers;
            if (states.Count > 0)
            {
                eventList = currentState.eventTriggers;
            }

            foreach (Event eventTrigger in eventList)
            {
                DataModelGameKitAtom eventAtom = new DataModelGameKitAtom();
                eventAtom.type = DataModelGameKitDataType.EVENT;
                eventAtom.str = eventTrigger.e.name;
                atomList.Add(eventAtom);

                foreach (Command command in eventTrigger.commands)
                {
                    DataModelGameKitAtom commandAtom = new DataModelGameKitAtom();
                    commandAtom.type = DataModelGameKitDataType.COMMAND;
                    // A link is stored as the command atom's v0, with str2 holding the filter. The
                    // loaders restore a link only when v0 is non-null.
                    commandAtom.str = command.commandType.name;
                    if (command.link != null)
                    {
                        commandAtom.v0 = new SerializableVector3(command.link.X, command.link.Y, command.link.Z);
                        commandAtom.str2 = command.linkFilterID;
                    }
                    atomList.Add(commandAtom);

                    foreach (Atom parameter in command.parameters)
                    {
                        DataModelGameKitAtom atomAtom = new DataModelGameKitAtom();
                        // The cast relies on DataType and DataModelGameKitDataType sharing numeric
                        // values. Parameter types must also never equal EVENT, COMMAND or
                        // CONDITION, which the loaders treat as block boundaries.
                        atomAtom.type = (DataModelGameKitDataType)parameter.type;
                        atomAtom.str = parameter.str;
                        atomAtom.i = parameter.i;
                        atomAtom.f = parameter.f;
                        // v0, v1 and v2 are written for command parameters, matching what the
                        // loaders read.
                        atomAtom.v0 = new SerializableVector3(parameter.v0.x, parameter.v0.y, parameter.v0.z);
                        atomAtom.v1 = new SerializableVector3(parameter.v1.x, parameter.v1.y, parameter.v1.z);
                        atomAtom.v2 = new SerializableVector3(parameter.v2.x, parameter.v2.y, parameter.v2.z);
                        atomList.Add(atomAtom);
                    }
                }
            }

            List<Condition> conditionList = conditions;
            if (states.Count > 0)
            {
                conditionList = currentState.conditionTriggers;
            }

            // A condition's own parameters are written before its commands, because the loader
            // attaches parameter atoms to the condition until the first COMMAND appears.
            foreach (Condition conditionTrigger in conditionList)
            {
                DataModelGameKitAtom conditionAtom = new DataModelGameKitAtom();
                conditionAtom.type = DataModelGameKitDataType.CONDITION;
                conditionAtom.str = conditionTrigger.conditionType.name;
                atomList.Add(conditionAtom);

                foreach (Atom parameter in conditionTrigger.parameters)
                {
                    DataModelGameKitAtom atomAtom = new DataModelGameKitAtom();
                    atomAtom.type = (DataModelGameKitDataType)parameter.type;
                    atomAtom.str = parameter.str;
                    atomAtom.i = parameter.i;
                    atomAtom.f = parameter.f;
                    atomAtom.v0 = new SerializableVector3(parameter.v0.x, parameter.v0.y, parameter.v0.z);
                    atomAtom.v1 = new SerializableVector3(parameter.v1.x, parameter.v1.y, parameter.v1.z);
                    atomList.Add(atomAtom);
                }

                foreach (Command command in conditionTrigger.commands)
                {
                    DataModelGameKitAtom commandAtom = new DataModelGameKitAtom();
                    commandAtom.type = DataModelGameKitDataType.COMMAND;
                    commandAtom.str = command.commandType.name;
                    if (command.link != null)
                    {
                        commandAtom.v0 = new SerializableVector3(command.link.X, command.link.Y, command.link.Z);
                        commandAtom.str2 = command.linkFilterID;
                    }
                    atomList.Add(commandAtom);

                    foreach (Atom parameter in command.parameters)
                    {
                        DataModelGameKitAtom atomAtom = new DataModelGameKitAtom();
                        atomAtom.type = (DataModelGameKitDataType)parameter.type;
                        atomAtom.str = parameter.str;
                        atomAtom.i = parameter.i;
                        atomAtom.f = parameter.f;
                        atomAtom.v0 = new SerializableVector3(parameter.v0.x, parameter.v0.y, parameter.v0.z);
                        atomAtom.v1 = new SerializableVector3(parameter.v1.x, parameter.v1.y, parameter.v1.z);
                        atomAtom.v2 = new SerializableVector3(parameter.v2.x, parameter.v2.y, parameter.v2.z);
                        atomList.Add(atomAtom);
                    }
                }
            }

            return atomList;
        }

        /// <summary>
        /// Shared by every Script instance. It is true only while atoms are being parsed and is
        /// cleared in finally even when a name lookup throws.
        /// </summary>
        public static bool deserialising = false;

        /// <summary>
        /// Both lists are parsed before either field changes, so a lookup failure leaves the
        /// current events and conditions intact while the exception still propagates. A null list
        /// only logs an error. Clear empties the old list objects before the new ones replace them,
        /// which also affects any other holder of those references.
        /// </summary>
        public void Deserialise(List<DataModelGameKitAtom> atoms)
        {
            if (atoms == null)
            {
                Debug.LogError("No list to deserialise.");
                return;
            }

            deserialising = true;

            try
            {
                List<Event> newEvents = GetEventTriggersFromAtoms(atoms);
                List<Condition> newConditions = GetConditionsFromAtoms(atoms);

                eventTriggers.Clear();

                eventTriggers = newEvents;

                conditions.Clear();

                conditions = newConditions;
            }
            finally
            {
                deserialising = false;
            }
        }

        /// <summary>
        /// Each saved state becomes a new State, and one with null itemAtoms keeps its constructor
        /// defaults. The states list is swapped only after every state has parsed, and the first
        /// state becomes current without firing OnStateStart.
        /// </summary>
        public void DeserialiseStates(List<ItemState> savedStates)
        {
            if (savedStates == null)
            {
                Debug.LogError("No list to deserialise.");
                return;
            }

            deserialising = true;

            List<State> newStates = new List<State>();
            try
            {
                foreach (ItemState s in savedStates)
                {
                    State state = new State(this);
                    state.title = s.title;
                    state.description = s.description;

                    if (s.itemAtoms != null)
                    {
                        state.eventTriggers = GetEventTriggersFromAtoms(s.itemAtoms);
                        state.conditionTriggers = GetConditionsFromAtoms(s.itemAtoms);
                    }

                    newStates.Add(state);
                }
            }
            finally
            {
                deserialising = false;
            }

            states.Clear();
            states.AddRange(newStates);

            if (states.Count > 0)
                currentState = states[0];
        }

        /// <summary>
        /// Each CONDITION atom starts a block that runs until the next EVENT or CONDITION atom.
        /// Parameter atoms before any COMMAND belong to the condition, later ones to the latest
        /// command. Example: CONDITION Distance To, Int 4, Float 3.5, COMMAND Say, String near
        /// gives a condition with two parameters and one Say command with one.
        /// </summary>
        public List<Condition> GetConditionsFromAtoms(List<DataModelGameKitAtom> atoms)
        {
            List<Condition> returnVal = new List<Condition>();

            List<int> conditionIndexes = Enumerable.Range(0, atoms.Count).Where(i => atoms[i].type == DataModelGameKitDataType.CONDITION).ToList();

            for (int i = 0; i < conditionIndexes.Count; i++)
            {
                // An unknown condition name makes First() throw, which aborts the whole load.
                Condition condition = new Condition(this, ConditionTypes.Where(x => x.name == atoms[conditionIndexes[i]].str).First());

                Command command = null;
                for (int j = conditionIndexes[i] + 1; j < atoms.Count; j++)
                {
                    DataModelGameKitAtom atom = atoms[j];

                    if (atom.type == DataModelGameKitDataType.EVENT || atom.type == DataModelGameKitDataType.CONDITION)
                    {
                        break;
                    }
                    else if (atom.type == DataModelGameKitDataType.COMMAND)
                    {
                        // Commands under conditions resolve only against CommandTypes, so robot
                        // command names cannot load here.
                        command = new Command(condition, CommandTypes.Where(x => x.name == atom.str).First());

                        // link it up
                        if (atom.v0 != null)
                        {
                            // Link coordinates are cast to int, which truncates toward zero: 2.9
                            // becomes 2 and -2.9 becomes -2.
                            command.link = new PicaVoxelPoint((int)atom.v0.x, (int)atom.v0.y, (int)atom.v0.z);
                            command.linkFilterID = atom.str2;
                        }

                        condition.commands.Add(command);
                    }
                    else
                    {
                        Atom parameter;

                        if (command == null)
                            parameter = new Atom(condition, (DataType)atom.type);
                        else
                            parameter = new Atom(command, (DataType)atom.type);

                        parameter.i = atom.i;
                        parameter.f = atom.f;
                        parameter.str = atom.str;
                        if (atom.v0 != null)
                            parameter.v0 = new Vector3(atom.v0.x, atom.v0.y, atom.v0.z);
                        if (atom.v1 != null)
                            parameter.v1 = new Vector3(atom.v1.x, atom.v1.y, atom.v1.z);
                        if (atom.v2 != null)
                            parameter.v2 = new Vector3(atom.v2.x, atom.v2.y, atom.v2.z);

                        if (command == null)
                        {
                            condition.parameters.Add(parameter);
                        }
                        else
                            command.parameters.Add(parameter);
                    }
                }

                returnVal.Add(condition);
            }

            return returnVal;
        }

        /// <summary>
        /// Mirrors GetConditionsFromAtoms for EVENT blocks, but every atom that is not a marker is
        /// a command parameter. A parameter atom must therefore follow a COMMAND inside its event
        /// block; while command is still null, the Add call throws.
        /// </summary>
        public List<Event> GetEventTriggersFromAtoms(List<DataModelGameKitAtom> atoms)
        {
            List<Event> returnVal = new List<Event>();

            List<int> eventIndexes = Enumerable.Range(0, atoms.Count).Where(i => atoms[i].type == DataModelGameKitDataType.EVENT).ToList();

            for (int i = 0; i < eventIndexes.Count; i++)
            {
                // Event names are looked up in EventTypes and RobotEventTypes, and an unknown name
                // makes First() throw.
                Event newEvent = new Event(this, EventTypes.Concat(RobotEventTypes).Where(x => x.name == atoms[eventIndexes[i]].str).First());

                Command command = null;
                for (int j = eventIndexes[i] + 1; j < atoms.Count; j++)
                {

                    DataModelGameKitAtom atom = atoms[j];

                    if (atom.type == DataModelGameKitDataType.EVENT || atom.type == DataModelGameKitDataType.CONDITION)
                    {
                        break;
                    }
                    else if (atom.type == DataModelGameKitDataType.COMMAND)
                    {
                        // Event commands resolve against CommandTypes first, then
                        // RobotCommandTypes. CommandNOP appears in both lists, but First() returns
                        // the same static object either way.
                        command = new Command(newEvent, CommandTypes.Concat(RobotCommandTypes).Where(x => x.name == atom.str).First());
                        // link it up
                        if (atom.v0 != null)
                        {
                            command.link = new PicaVoxelPoint((int)atom.v0.x, (int)atom.v0.y, (int)atom.v0.z);
                            command.linkFilterID = atom.str2;
                        }

                        newEvent.commands.Add(command);
                    }
                    else
                    {
                        Atom parameter = new Atom(command, (DataType)atom.type);
                        parameter.i = atom.i;
                        parameter.f = atom.f;
                        parameter.str = atom.str;
                        if (atom.v0 != null)
                            parameter.v0 = new Vector3(atom.v0.x, atom.v0.y, atom.v0.z);
                        if (atom.v1 != null)
                            parameter.v1 = new Vector3(atom.v1.x, atom.v1.y, atom.v1.z);
                        if (atom.v2 != null)
                            parameter.v2 = new Vector3(atom.v2.x, atom.v2.y, atom.v2.z);

                        command.parameters.Add(parameter);
                    }
                }

                returnVal.Add(newEvent);
            }

            return returnVal;
        }
        /// <summary>
        /// Runs the Say On Press command of the first current-state condition that has one, then
        /// stops. Later conditions, and any further Say On Press commands in the same condition,
        /// are not run. currentState must be set.
        /// </summary>
        public void TalkButtonPressed()
        {
            foreach (Condition condition in currentState.conditionTriggers)
            {
                Command command = condition.commands.Where(x => x.commandType == CommandSayOnPress).FirstOrDefault();
                if (command != null)
                {
                    command.InvokeCommand(gameObject);
                    break;
                }
            }
        }
    }
}
