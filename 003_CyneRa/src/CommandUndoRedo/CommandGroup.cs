/*
 * Bundles several ICommand objects into one: Execute runs them in list order and UnExecute undoes
 * them in reverse, so a multi-step edit acts as one command.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CommandUndoRedo
{
    /// <summary>
    /// Command to execute many commands as one
    /// </summary>
    public class CommandGroup : ICommand
    {
        public List<ICommand> commands { get; private set; } = new List<ICommand>();

        public CommandGroup() { }

        /// <summary>
        /// Copies the given elements into the group's own list, so later changes to the caller's
        /// list are not seen.
        /// </summary>
        public CommandGroup(List<ICommand> commands)
        {
            this.commands.AddRange(commands);
        }

        /// <summary>
        /// Stores the caller's list instance itself, so the group and the caller share one list
        /// from then on.
        /// </summary>
        public void Set(List<ICommand> commands)
        {
            this.commands = commands;
        }

        public void Add(ICommand command)
        {
            commands.Add(command);
        }

        public void Remove(ICommand command)
        {
            commands.Remove(command);
        }

        public void Clear()
        {
            commands.Clear();
        }

        public void Execute()
        {
            for (int i = 0; i < commands.Count; i++)
            {
                commands[i].Execute();
            }
        }

        /// <summary>
        /// Reverse order: with commands A then B, B is undone before A, so each undo sees the state
        /// its own command left.
        /// </summary>
        public void UnExecute()
        {
            for (int i = commands.Count - 1; i >= 0; i--)
            {
                commands[i].UnExecute();
            }
        }
    }
}
