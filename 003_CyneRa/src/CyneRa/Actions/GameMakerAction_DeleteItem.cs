using System;
using Cysharp.Threading.Tasks;
using DataModel;
using CyneRa.Legacy;

namespace CyneRa.Actions
{
	public class GameMakerAction_DeleteItem : GameMakerAction
	{
		/// <summary>
		/// Mirrors the add step: DeleteItem on execute and AddItem on undo.
		/// </summary>
		public bool IsExecuteAction { get; private set; }
		public GameMakerAction_DeleteItem(DesignEditorState stateInfo, ShapeCanvas targetCanvas, GameMaker targetGameMaker)
			: base(stateInfo, targetCanvas, targetGameMaker)
		{ }

		public async override UniTask Execute(Action<bool, object> onExecuteComplete)
		{
			IsExecuteAction = true;
			// Removing by reference does nothing if the item is not in the list; the record is
			// still added.
			LocalShapeCanvas.editCanvasSaveInfo.gameData.items.Remove(LocalDesignEditorState.itemData);

			DesignEditorState tempNewRecord = CloneRecord(LocalDesignEditorState);
			// Unlike the add step, execute fills RedoRecords and undo fills UndoRecords.
			RedoRecords.Add(tempNewRecord);

			if (LocalGameMaker != null && LocalGameMaker.ActiveGame != null)
			{
				LocalGameMaker.ActiveGame.UpdateItems();
			}

			onExecuteComplete?.Invoke(true, null);
		}

		public async override UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
		{
			IsExecuteAction = false;
			LocalShapeCanvas.editCanvasSaveInfo.gameData.items.Add(LocalDesignEditorState.itemData);

			DesignEditorState tempNewRecord = CloneRecord(LocalDesignEditorState);
			UndoRecords.Add(tempNewRecord);

			if (LocalGameMaker != null && LocalGameMaker.ActiveGame != null)
			{
				LocalGameMaker.ActiveGame.UpdateItems();
			}

			onUnExecuteComplete?.Invoke(true, null);
		}

		protected override DesignEditorState CloneRecord(DesignEditorState templateState)
		{
			return new DesignEditorState(templateState.itemData, (IsExecuteAction) ? UndoRedoType.DeleteItem : UndoRedoType.AddItem, 
				timeCode: 0, templateState.username);
		}
	}
}
