using System;
using Cysharp.Threading.Tasks;
using DataModel;
using CyneRa.Legacy;

namespace CyneRa.Actions
{
	public class GameMakerAction_DeleteItem : GameMakerAction
	{
		/// <summary>
		/// Set on execute and cleared on undo; the records it clones are DeleteItem steps either
		/// way, as the canvas undoes and redoes a step by its own type.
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
			// As in the add step, execute fills UndoRecords and undo fills RedoRecords.
			UndoRecords.Add(tempNewRecord);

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
			RedoRecords.Add(tempNewRecord);

			if (LocalGameMaker != null && LocalGameMaker.ActiveGame != null)
			{
				LocalGameMaker.ActiveGame.UpdateItems();
			}

			onUnExecuteComplete?.Invoke(true, null);
		}

		protected override DesignEditorState CloneRecord(DesignEditorState templateState)
		{
			return new DesignEditorState(templateState.itemData, UndoRedoType.DeleteItem, 
				timeCode: 0, templateState.username);
		}
	}
}
