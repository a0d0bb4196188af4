/*
 * Common base for editor actions. It holds the target canvas, the state being applied, the undo
 * and redo records made while running, and a transition sequence that subclasses fill. Subclasses
 * override Execute and UnExecute; then ApplyToHistory merges the records into the canvas and
 * NotifyChanges publishes them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using CyneRa.Legacy;

namespace CyneRa.Actions
{
	public abstract class ShaperAction : IDesignAction
	{
		/// <summary>
		/// Static, so one set of subscribers hears from every action of every type.
		/// </summary>
		public static Action<object, object> OnNotified;

		public DesignEditorState LocalDesignEditorState { get; protected set; }
		public List<DesignEditorState> RedoRecords { get; protected set; } = new List<DesignEditorState>();
		public List<DesignEditorState> UndoRecords { get; protected set; } = new List<DesignEditorState>();
		public ShapeCanvas LocalShapeCanvas { get; protected set; }
		public bool WithTransition { get; protected set; }
		public float TransitionTime { get; protected set; }
		public string Error { get; protected set; }
		public Sequence TransitionSequences { get; protected set; }

		public ShaperAction(DesignEditorState stateInfo, ShapeCanvas targetShaper, bool withTransition, float transitionTime = 0f)
		{
			LocalDesignEditorState = stateInfo;
			LocalShapeCanvas = targetShaper;
			WithTransition = withTransition;
			TransitionTime = transitionTime;
			// Each action starts with its own empty sequence, which subclasses join their
			// animations into.
			TransitionSequences = DOTween.Sequence();
		}

		public abstract void ApplyToHistory();
		public abstract void NotifyChanges();

		public virtual async UniTask Execute(Action<bool, object> onExecuteComplete)
		{
			// An action that does not override these returns a faulted task carrying
			// NotImplementedException.
			await UniTask.FromException(new NotImplementedException());
		}

		public virtual async UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
		{
			await UniTask.FromException(new NotImplementedException());
		}

		public (bool status, object retData) InstantExecute()
		{
			(bool status, object retData) tempReturnValueHolder = (false, null);

			// Execute is not awaited, so the tuple holds the callback's values only if the
			// callback ran before Execute first yielded; otherwise the method returns (false,
			// null).
			Execute((bool status, object retData) =>
			{
				tempReturnValueHolder = (status, retData);
			});

			return tempReturnValueHolder;
		}

		public (bool status, object retData) InstantUnExecute()
		{
			(bool status, object retData) tempReturnValueHolder = (false, null);

			UnExecute((bool status, object retData) =>
			{
				tempReturnValueHolder = (status, retData);
			});

			return tempReturnValueHolder;
		}

		/// <summary>
		/// The two paths an action can take: from a recorded editor state (replay, undo and redo)
		/// or from a direct user request (no state). Actions that offer them override these.
		/// </summary>
		protected virtual bool DoActionBasedOnDataState()
		{
			return false;
		}

		protected virtual bool UnDoActionBasedOnDataState()
		{
			return false;
		}

		protected virtual bool DoActionBasedOnUser()
		{
			return false;
		}

		/// <summary>
		/// Undoes what the user path did by undoing the record it made, through the recorded-state
		/// path.
		/// </summary>
		protected virtual bool UnDoActionBasedOnUser()
		{
			if (UndoRecords.Count == 0)
			{
				return false;
			}

			// Pops the newest record: with UndoRecords [A, B], the state becomes B, the list is
			// left as [A], and B is undone through the recorded-state path.
			LocalDesignEditorState = UndoRecords[UndoRecords.Count - 1];
			UndoRecords.RemoveAt(UndoRecords.Count - 1);
			return UnDoActionBasedOnDataState();
		}

		protected virtual DesignEditorState CloneRecord(DesignEditorState templateState)
		{
			// Only the shape IDs are taken from the template's shape list. The canvas itself and
			// its last-change value are passed to the new state, and the other fields are copied
			// from the template.
			var tempUndoRedoState = templateState.shapeStatesList.Select(x => x.shapeID).ToList();

			return new DesignEditorState(LocalShapeCanvas, tempUndoRedoState, null, templateState.actionType,
				templateState.cameraPos, templateState.cameraDir, templateState.resizeMode,
				templateState.precisionType, LocalShapeCanvas.editCanvasSaveInfo.lastChange, templateState.username);
		}
	}
}
