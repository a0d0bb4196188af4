/*
 * Base for game-maker steps: it never plays a transition and keeps the game maker to refresh. It
 * appends whatever records it gathered to the canvas undo and redo lists without clearing either.
 */
using System.Collections.Generic;
using UnityEngine;
using DataModel;
using CyneRa.Legacy;

namespace CyneRa.Actions
{
	public class GameMakerAction : ShaperAction
	{
		public GameMaker LocalGameMaker { get; protected set; }

		public GameMakerAction(DesignEditorState stateInfo, ShapeCanvas targetShaper, GameMaker targetGameMaker)
			: base(stateInfo, targetShaper, false, 0)
		{
			LocalGameMaker = targetGameMaker;
		}

		public override void ApplyToHistory()
		{
			if (LocalShapeCanvas == null)
			{
				return;
			}

			if (RedoRecords.Count > 0)
			{
				LocalShapeCanvas.redoStates.AddRange(RedoRecords);
			}

			if (UndoRecords.Count > 0)
			{
				LocalShapeCanvas.undoStates.AddRange(UndoRecords);
			}
		}

		public override void NotifyChanges()
		{
			OnNotified?.Invoke(this, (RedoRecords, UndoRecords));
		}
	}
}
