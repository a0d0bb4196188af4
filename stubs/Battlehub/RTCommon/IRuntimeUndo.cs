// Stand-in for Battlehub.RTCommon.IRuntimeUndo (Battlehub Runtime Editor): undo and redo of recorded changes.
using UnityEngine;

namespace Battlehub.RTCommon
{
    public interface IRuntimeUndo
    {
        bool CanUndo { get; }
        bool CanRedo { get; }
        bool IsRecording { get; }
        bool IsRecordingValues { get; }
        void BeginRecordTransform(Transform target);
        void EndRecordTransform(Transform target);
        void Undo();
        void Redo();
        void Purge();
    }
}
