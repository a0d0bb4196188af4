// Stand-in for Battlehub.RTCommon.IRTE (Battlehub Runtime Editor): the runtime editor's services.
namespace Battlehub.RTCommon
{
    public interface IRTE
    {
        IRuntimeSelection Selection { get; }
        IRuntimeUndo Undo { get; }
        RuntimeTools Tools { get; }
        IRuntimeObjects Object { get; }
    }
}
