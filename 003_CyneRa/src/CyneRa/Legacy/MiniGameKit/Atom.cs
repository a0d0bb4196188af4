/*
 * Models the mini-game kit's editable scripts as a tree of parent links. Events, States and
 * Conditions point to a Script, Commands belong to an Event or a Condition, and Atoms, which each
 * hold one typed parameter value, belong to a Command or a Condition. Edits arrive through UI
 * callbacks that read UIInput.current or UIPopupListEx.current and update the tree. Most of them
 * then rebuild the Script's UI, and unless Script.deserialising is set or the script is a robot's,
 * they re-serialise the whole Script into the itemAtoms of the game item at the script's voxel
 * position. At run time a Command checks its atoms against its CommandType, then passes them by
 * command name to a CommandInvoke in the active GameKit's or PlanetMaker's commandDictionary.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy.MiniGameKit
{
    /// <summary>
    /// One typed parameter value. Only the field that matches type is meaningful: str for String,
    /// None and Command; i for Int and BlockerColour; f for Float; and v0 to v2 for the vector
    /// types, as ToString reads them.
    /// </summary>
    [System.Serializable]
    public class Atom
    {
        public Command parent;
        public Condition conditionParent;
        public DataType type;
	
        public string str;
        public int i;
        public float f;
        public Vector3 v0;
        public Vector3 v1;
        public Vector3 v2;

        /// <summary>
        /// Leaves both parents null. Atoms made this way and passed to a Command constructor as
        /// initialParameters get their parent set there. Outside deserialisation, SetParameter
        /// needs one of the two parents to reach the Script.
        /// </summary>
        public Atom(DataType type){
            this.type = type;
        }

        public Atom(Command parent, DataType type){
            this.parent = parent;
            this.type = type;
        }

        public Atom(Condition parent, DataType type){
            this.conditionParent = parent;
            this.type = type;
        }

        /// <summary>
        /// UI callback that parses the sending input's text into every value field at once, so the
        /// field that matches type is filled whichever type it is. Example: "(1,2,3)" sets str to
        /// "(1,2,3)" and sets i and f to 0, because TryParse fails and writes 0; after the brackets
        /// are stripped and the text split into three parts, v0 becomes (1,2,3) and v1 keeps its
        /// old value. Text "5" sets i and f to 5 and leaves both vectors unchanged.
        /// </summary>
        public void SetParameter()
        {
            str = UIInput.current.value;
            int.TryParse(UIInput.current.value, out i);
            float.TryParse(UIInput.current.value, out f);

            // Brackets are removed wherever they appear and the rest is split on commas, so the
            // "(x, y, z)" text that ToString writes for vectors splits into 3 or 6 numbers. Any
            // part that does not parse becomes 0.
            string[] params0 = UIInput.current.value.Replace("(", "").Replace(")", "").Split(',');
            float[] floats = new float[params0.Length];
            for (int j = 0; j < params0.Length; j++)
                float.TryParse(params0[j], out floats[j]);
            // A vector is overwritten only when enough parts exist: 3 parts fill v0, and 6 fill v1
            // as well. With 4 or 5 parts the extras are ignored, and v2 is never set here.
            if (params0.Length >= 3)
                v0 = new Vector3(floats[0], floats[1], floats[2]);
            if (params0.Length >= 6)
                v1 = new Vector3(floats[3], floats[4], floats[5]);

            // Outside deserialisation, an edit writes the whole script back to the item at the
            // script's voxel position. Robot scripts are not written back to a world item.
            if (!Script.deserialising)
            {
                // Finds the owning Script. A condition's atom uses the condition's Script. A
                // command's atom goes through the command's Event to its Script, or through the
                // command's Condition when the command has no Event.
                var p = conditionParent != null ? conditionParent.parent
                    : parent.parent != null ? parent.parent.parent : parent.conditionParent.parent;
                if (p.isRobot) return;
                var vp = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(p.transform.position);
                GameMaker.Instance.ActiveGame.GetItemAtPoint(vp).itemAtoms = p.Serialise();
            }
        }

        /// <summary>
        /// Renders the field that matches type. Vector types use Vector3's own "(x, y, z)" text
        /// joined by commas, which SetParameter can read back.
        /// </summary>
        public override string ToString()
        {
            if(type == DataType.String || type == DataType.None || type == DataType.Command)
            {
                return str;
            }else if(type == DataType.Int || type == DataType.BlockerColour)
            {
                return i.ToString();
            }else if(type == DataType.Float)
            {
                return f.ToString();
            }else if(type == DataType.OneVector)
            {
                return v0.ToString();
            }else if(type == DataType.TwoVectors)
            {
                return v0.ToString() + "," + v1.ToString();
            }else if(type == DataType.ThreeVectors)
            {
                return v0.ToString() + "," + v1.ToString() + "," + v2.ToString();
            }

            // Any other DataType renders as an empty string.
            return "";
        }
    }

    /// <summary>
    /// Describes a command kind: its name, which is also the key into a game's commandDictionary,
    /// and the DataTypes its atoms must have, in order.
    /// </summary>
    public class CommandType
    {
        public string name;
        public List<DataType> parameters;
        /// <summary>
        /// When true, InvokeCommand accepts more atoms than parameters lists and checks types only
        /// at the listed positions. Fewer atoms are rejected either way.
        /// </summary>
        public bool extendableParameters;

        public CommandType(string name, List<DataType> parameters, bool extendableParameters)
        {
            this.name = name;
            this.parameters = parameters;
            this.extendableParameters = extendableParameters;
        }
    }

    /// <summary>
    /// One scripted action: a CommandType plus the atoms filled in for it. It is owned either by an
    /// Event (parent) or by a Condition (conditionParent), and Change tries parent first.
    /// </summary>
    [System.Serializable]
    public class Command
    {
        public Event parent;
        public Condition conditionParent;
        public CommandType commandType;
        public List<Atom> parameters;
        public PicaVoxel.PicaVoxelPoint link;
        public string linkFilterID = "";

        /// <summary>
        /// A null command type becomes Script.CommandNOP. Any initialParameters are re-parented to
        /// this command and the list itself is kept rather than copied. Without them the command
        /// starts with no atoms, even when its type declares parameters.
        /// </summary>
        public Command(Event parent, CommandType ct = null, List<Atom> initialParameters = null)
        {
            if (ct == null) ct = Script.CommandNOP;
            this.parent = parent;
            this.commandType = ct;
            if (initialParameters != null)
            {
                foreach (var p in initialParameters) p.parent = this;
                this.parameters = initialParameters;
                return;
            }
            parameters = new List<Atom>();
        }

        /// <summary>
        /// Same as the Event constructor, except the command is owned by a Condition, so parent
        /// stays null.
        /// </summary>
        public Command(Condition parent, CommandType ct = null, List<Atom> initialParameters = null)
        {
            if (ct == null) ct = Script.CommandNOP;
            this.conditionParent = parent;
            this.commandType = ct;
            if (initialParameters != null)
            {
                foreach (var p in initialParameters) p.parent = this;
                this.parameters = initialParameters;
                return;
            }
            parameters = new List<Atom>();
        }

        /// <summary>
        /// UI callback for the command popup. It looks up the selected name in the robot or normal
        /// command list, depending on the owning Script, and acts only when the name is found and
        /// differs from the current type. Choosing the current type again, or a name that is not in
        /// the list, changes nothing.
        /// </summary>
        public void Change()
        {
            Script s = parent != null ? parent.parent : conditionParent.parent;
            List<CommandType> type = s.isRobot ? Script.RobotCommandTypes : Script.CommandTypes;
            for (int i = 0; i < type.Count; i++)
            {
                if (type[i].name == UIPopupListEx.current.value && commandType != type[i])
                {
                    commandType = type[i];

                    // Old values are discarded, and one fresh empty atom is made per declared
                    // DataType of the new type.
                    parameters.Clear();
                    foreach (DataType d in type[i].parameters)
                        parameters.Add(new Atom(this, d));
                    s.UpdateUI();
                    if (!Script.deserialising && !s.isRobot)
                    {
                        var vp = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(s.transform.position);
                        GameMaker.Instance.ActiveGame.GetItemAtPoint(vp).itemAtoms = s.Serialise();
                    }

                    return;
                }
            }
        }
        /// <summary>
        /// Runs the command for sender. The atom count must equal the declared count, or be at
        /// least that many when extendableParameters is set. Example: a type declaring [String]
        /// accepts 1 or 3 atoms when extendable but rejects 0; without the flag only 1 passes. Each
        /// declared position must then hold an atom of exactly that DataType. Any mismatch is
        /// logged and nothing runs.
        /// </summary>
        public void InvokeCommand(GameObject sender)
        {
            if ((parameters.Count != commandType.parameters.Count && !commandType.extendableParameters) ||
                parameters.Count < commandType.parameters.Count)
            {
                Debug.LogError("  Wrong number of params! " + parameters.Count + " != " +
                               commandType.parameters.Count);
                return;
            }
            for (int i = 0; i < commandType.parameters.Count; i++)
            {
                if (parameters[i].type != commandType.parameters[i])
                {
                    Debug.LogError("  Wrong parameter type at " + i + " -- got " + parameters[i].type + ", expected " +
                                   commandType.parameters[i] + " sent by " + sender.name);
                    return;
                }
            }

            // Only GameKit and PlanetMaker games are dispatched to. A command name with no entry
            // in the dictionary is skipped silently.
            if (GameMaker.Instance.ActiveGame is GameKit)
            {
                GameKit game = GameMaker.Instance.ActiveGame as GameKit;
                if (game.commandDictionary.ContainsKey(commandType.name))
                {
                    game.commandDictionary[commandType.name].Invoke(parameters, sender);
                }
            }
            else if (GameMaker.Instance.ActiveGame is PlanetMaker)
            {
                PlanetMaker game = GameMaker.Instance.ActiveGame as PlanetMaker;
                if (game.commandDictionary.ContainsKey(commandType.name))
                    game.commandDictionary[commandType.name].Invoke(parameters, sender);
            }
        }

        /// <summary>
        /// Forwards a condition becoming true to the registered CommandInvoke. The lookup is the
        /// same as in InvokeCommand, with no atom checks since no atoms are passed.
        /// </summary>
        public void ConditionMet(GameObject sender)
        {
            if (GameMaker.Instance.ActiveGame is GameKit)
            {
                GameKit game = GameMaker.Instance.ActiveGame as GameKit;
                if (game.commandDictionary.ContainsKey(commandType.name))
                    game.commandDictionary[commandType.name].ConditionMet(sender);
            }
            else if (GameMaker.Instance.ActiveGame is PlanetMaker)
            {
                PlanetMaker game = GameMaker.Instance.ActiveGame as PlanetMaker;
                if (game.commandDictionary.ContainsKey(commandType.name))
                    game.commandDictionary[commandType.name].ConditionMet(sender);
            }
        }
        /// <summary>
        /// Counterpart of ConditionMet for a condition becoming false. CommandSayOnPress, for one,
        /// uses this pair to show and hide a talk button.
        /// </summary>
        public void ConditionFailed(GameObject sender)
        {
            if (GameMaker.Instance.ActiveGame is GameKit)
            {
                GameKit game = GameMaker.Instance.ActiveGame as GameKit;
                if (game.commandDictionary.ContainsKey(commandType.name))
                    game.commandDictionary[commandType.name].ConditionFailed(sender);
            }
            else if (GameMaker.Instance.ActiveGame is PlanetMaker)
            {
                PlanetMaker game = GameMaker.Instance.ActiveGame as PlanetMaker;
                if (game.commandDictionary.ContainsKey(commandType.name))
                    game.commandDictionary[commandType.name].ConditionFailed(sender);
            }
        }

        /// <summary>
        /// UI callback that stores the sending input's raw text, with no trimming or validation.
        /// </summary>
        public void SetLinkFilterID()
        {
            linkFilterID = UIInput.current.value;
        }
    }

    /// <summary>
    /// Names an event kind, with an optional number that defaults to 0.
    /// </summary>
    [System.Serializable]
    public class EventType
    {
        public string name;
        public float value = 0;

        public EventType(string name){
            this.name = name;
        }
        public EventType(string name, float value) {
            this.name = name;
            this.value = value;
        }
    }

    /// <summary>
    /// An EventType plus the Commands attached to it. Its edit methods refresh the parent Script's
    /// UI and, outside deserialisation and for non-robot scripts, write the re-serialised script
    /// back to its world item.
    /// </summary>
    [System.Serializable]
    public class Event
    {
        public Script parent;
        public EventType e;
        public List<Command> commands;

        public PicaVoxel.PicaVoxelPoint point;

        public Event(Script parent, EventType e)
        {
            this.parent = parent;
            this.e = e;
            this.commands = new List<Command>();
        }

        /// <summary>
        /// Parameterless overload, usable as a UI callback. It adds a NOP command with no atoms
        /// through the overload below.
        /// </summary>
        public void NewCommand()
        {
            NewCommand(null, null);
        }

        /// <summary>
        /// The command is added before the UI refresh and serialisation, so both include it.
        /// </summary>
        public void NewCommand(CommandType ct = null, List<Atom> initialParameters = null)
        {
            commands.Add(new Command(this, ct, initialParameters));
            parent.UpdateUI();
            if (Script.deserialising == false && !parent.isRobot)
            {
                var p = parent;
                var vp = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(p.transform.position);
                GameMaker.Instance.ActiveGame.GetItemAtPoint(vp).itemAtoms = p.Serialise();
            }
        }

        /// <summary>
        /// Removes every command of this event; the Event itself stays.
        /// </summary>
        public void ClearCommands()
        {
            commands.Clear();
            parent.UpdateUI();
            if (Script.deserialising == false && !parent.isRobot)
            {
                var p = parent;
                var vp = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelArrayPosition(p.transform.position);
                GameMaker.Instance.ActiveGame.GetItemAtPoint(vp).itemAtoms = p.Serialise();
            }
        }

        /// <summary>
        /// Hands this event's EventType to the parent Script's TriggerEvent.
        /// </summary>
        public void Trigger()
        {
            parent.TriggerEvent(e);
        }
    }

    /// <summary>
    /// Groups a title, a description and the event and condition triggers under one Script. Both
    /// trigger lists start empty.
    /// </summary>
    [System.Serializable]
    public class State
    {
        public Script parent;
        public string title, description;
        public List<Event> eventTriggers;
        public List<Condition> conditionTriggers;

        public State(Script parent)
        {
            this.parent = parent;
            eventTriggers = new List<Event>();
            conditionTriggers = new List<Condition>();
        }
    }

    /// <summary>
    /// Describes a condition kind by name and the DataTypes of its parameters. Unlike CommandType,
    /// it has no extendable flag.
    /// </summary>
    public class ConditionType
    {
        public string name;
        public List<DataType> parameters;

        public ConditionType(string name, List<DataType> parameters)
        {
            this.name = name;
            this.parameters = parameters;
        }
    }

    /// <summary>
    /// A condition attached to a Script, with its own atoms and commands. Atoms and commands made
    /// with the Condition constructors point back to it through conditionParent.
    /// </summary>
    [System.Serializable]
    public class Condition
    {
        public ConditionType conditionType;

        public Script parent; //A condition can be attached to more than one event

        public List<Atom> parameters; //Conditions can have parameters because otherwise they cant be generic
        public List<Command> commands;

        public Condition(Script parent, ConditionType ct)
        {
            this.conditionType = ct;
            this.parent = parent;
            this.parameters = new List<Atom>();
            this.commands = new List<Command>();
        }
    }
}
