/*
 * Replays the start of a split: execute turns on the split label and records a SplitStart step,
 * while undo only records a redo step.
 */
using System;
using Cysharp.Threading.Tasks;
using DataModel;
using CyneRa.Legacy;

namespace CyneRa.Actions
{
	public class ReplayerAction_ReplaySplit : ShaperReplayAction
	{
		public ReplayerAction_ReplaySplit(DesignEditorState stateInfo, ShapeCanvas targetShaper, bool withTransition)
			: base(stateInfo, targetShaper, ReplayManager.Instance, withTransition, DesignManager.Instance.designLoadReason, ReplayManager.Instance.StepTime)
		{ }

		public async override UniTask Execute(Action<bool, object> onExecuteComplete)
		{
			// Reaches the label through ReplayManager.Instance directly, and UnExecute never turns
			// it off again.
			ReplayManager.Instance.ShowSplitLabel(true);

			DesignEditorState tempNewRecord = CloneRecord(LocalDesignEditorState);
			UndoRecords.Add(tempNewRecord);

			onExecuteComplete?.Invoke(true, null);
		}

		public async override UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
		{
			DesignEditorState tempNewRecord = CloneRecord(LocalDesignEditorState);
			RedoRecords.Add(tempNewRecord);

			onUnExecuteComplete?.Invoke(true, null);
		}

		protected override DesignEditorState CloneRecord(DesignEditorState templateState)
		{
			// The record keeps only the step type and user name; no camera or shape data is
			// copied.
			return new DesignEditorState(undoRedoType: UndoRedoType.SplitStart, templateState.username);
		}
	}
}
