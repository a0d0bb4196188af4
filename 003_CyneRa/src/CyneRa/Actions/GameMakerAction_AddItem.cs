/*
 * Adds the state's item to the canvas game data on execute and removes it on undo, refreshing the
 * active game's item list each time when one exists.
 */
using System;
using Cysharp.Threading.Tasks;
using DataModel;
using CyneRa.Legacy;

namespace CyneRa.Actions
{
	public class GameMakerAction_AddItem : GameMakerAction
	{
		/// <summary>
		/// Set on execute and cleared on undo; the records it clones are AddItem steps either way,
		/// as the canvas undoes and redoes a step by its own type.
		/// </summary>
		public bool IsExecuteAction { get; private set; }
		public GameMakerAction_AddItem(DesignEditorState stateInfo, ShapeCanvas targetCanvas, GameMaker targetGameMaker)
			: base(stateInfo, targetCanvas, targetGameMaker)
		{ }

		public async override UniTask Execute(Action<bool, object> onExecuteComplete)
		{
			IsExecuteAction = true;
			// The item object from the state goes in as is. UnExecute removes the first list entry
			// equal to it, so a repeated execute adds a second copy that a single undo leaves
			// behind.
			LocalShapeCanvas.editCanvasSaveInfo.gameData.items.Add(LocalDesignEditorState.itemData);

			DesignEditorState tempNewRecord = CloneRecord(LocalDesignEditorState);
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
			LocalShapeCanvas.editCanvasSaveInfo.gameData.items.Remove(LocalDesignEditorState.itemData);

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
			// Every record built here is an AddItem step with time code 0, carrying only the item
			// and user name from the template.
			return new DesignEditorState(templateState.itemData, UndoRedoType.AddItem,
				timeCode: 0, templateState.username);
		}
	}
}
