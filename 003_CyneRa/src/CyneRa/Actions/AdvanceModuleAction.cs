/*
 * Base for advance-module steps: it merges the redo and undo records that a subclass collected
 * into the canvas history, and it broadcasts them through the shared notifier.
 */
using System.Collections.Generic;
using CyneRa.Legacy;
using UnityEngine;

namespace CyneRa.Actions
{
	public class AdvanceModuleAction : ShaperAction
	{
		public AdvanceModuleAction(DesignEditorState stateInfo, ShapeCanvas targetShaper, bool withTransition, float transitionTime)
			: base(stateInfo, targetShaper, withTransition, transitionTime)
		{ }

		public override void ApplyToHistory()
		{
			if (LocalShapeCanvas == null)
			{
				return;
			}

			// A null state is the undo or redo path, and only one record list may be filled.
			// Applying it empties the opposite canvas list. When a state is present, both lists
			// are appended and nothing is cleared.
			if (LocalDesignEditorState == null) // mean undo or redo
			{
				if (RedoRecords.Count > 0 && UndoRecords.Count > 0)
				{
					Debug.LogError("Error: unble to apply both redo and undo action records from user at the same time...");
					return;
				}

				if (RedoRecords.Count > 0)
				{
					LocalShapeCanvas.redoStates.AddRange(RedoRecords);
					LocalShapeCanvas.undoStates.Clear();
					return;
				}

				if (UndoRecords.Count > 0)
				{
					LocalShapeCanvas.undoStates.AddRange(UndoRecords);
					LocalShapeCanvas.redoStates.Clear();
					return;
				}
			}
			else
			{
				if (RedoRecords.Count > 0)
				{
					LocalShapeCanvas.redoStates.AddRange(RedoRecords);
				}

				if (UndoRecords.Count > 0)
				{
					LocalShapeCanvas.undoStates.AddRange(UndoRecords);
				}
			}
		}

		public override void NotifyChanges()
		{
			OnNotified?.Invoke(this, (RedoRecords, UndoRecords));
		}
	}
}
