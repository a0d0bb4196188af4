/*
 * Contract for undoable commands, pairing Execute with UnExecute.
 */
namespace CommandUndoRedo
{
    public interface ICommand
    {
        void Execute();
        void UnExecute();
    }
}
