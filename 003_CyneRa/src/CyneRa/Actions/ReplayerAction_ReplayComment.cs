/*
 * Replays a comment step: execute records it and may show the comment text, while undo only
 * records a redo entry.
 */
using System;
using Cysharp.Threading.Tasks;
using DataModel;
using CyneRa.Legacy;

namespace CyneRa.Actions
{
	public class ReplayerAction_ReplayComment : ShaperReplayAction
	{
		/// <summary>
		/// Takes the replay manager, load reason and step time from the shared singletons rather
		/// than from the caller.
		/// </summary>
		public ReplayerAction_ReplayComment(DesignEditorState stateInfo, ShapeCanvas targetShaper, bool withTransition)
			: base(stateInfo, targetShaper, ReplayManager.Instance, withTransition, DesignManager.Instance.designLoadReason, ReplayManager.Instance.StepTime)
		{ }

		public async override UniTask Execute(Action<bool, object> onExecuteComplete)
		{
			DesignEditorState tempNewRecord = CloneRecord(LocalDesignEditorState);
			UndoRecords.Add(tempNewRecord);

			// The comment text appears only when no validated comment camera is set and the step
			// plays with a transition; the record is stored either way.
			if (!HasValidatedCommentCamera)
			{
				if (WithTransition)
					LocalReplayManager.ShowComment(LocalDesignEditorState.text);
			}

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
			return new DesignEditorState(undoRedoType: UndoRedoType.Comment, comment: templateState.text,
				templateState.username, templateState.cameraPos, templateState.cameraDir);
		}
	}
}
