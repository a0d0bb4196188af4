/*
 * Performs and reverses a bevel step on the canvas. Execute finds the parent and child shapes
 * named in the current state and hides the parent's view. It brings in the child either by
 * regenerating its bevel mesh from the parent or by restoring it as a deleted object, then stores
 * a clone of the state as an undo record. UnExecute stores a redo record, removes the child and
 * brings the parent's view back. Both report through their callback and stop with false when a
 * shape cannot be found.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using CyneRa.Legacy;
using UnityEngine;
using CyneRa.Utilities;

namespace CyneRa.Actions
{
	public class AdvanceModuleAction_Bevel : AdvanceModuleAction
	{
		/// <summary>
		/// When true, Execute rebuilds the child's bevel mesh from the parent view instead of
		/// restoring the child from deleted objects.
		/// </summary>
		public bool ForceRegenerate { get; protected set; }

		public AdvanceModuleAction_Bevel(DesignEditorState stateInfo, ShapeCanvas targetShaper, bool withTransition, float transitionTime, bool forceRegenerate = false)
			: base(stateInfo, targetShaper, withTransition, transitionTime)
		{
			ForceRegenerate = forceRegenerate;
		}

		public async override UniTask Execute(Action<bool, object> onExecuteComplete)
		{
			if (!SketchCanvasBevelHelper.ExtractParentAndChildBevelShapes(LocalDesignEditorState, out DataModelShape tempFoundParentShapeInState, out DataModelShape tempFoundChildShapeInState))
			{
				onExecuteComplete?.Invoke(false, null);
				return;
			}

			GameObject tempFoundParentShapeInScene = LocalShapeCanvas.GetExistingShapeFromCanvasById(tempFoundParentShapeInState.modelBase.shapeID);
			GameObject tempFoundChildShapeInScene = LocalShapeCanvas.GetExistingShapeFromCanvasById(tempFoundChildShapeInState.modelBase.shapeID);

			if (tempFoundParentShapeInScene == null)
			{
				Debug.LogError($"[{nameof(AdvanceModuleAction_Bevel)}]: unable to find existing parent view shape...");
				onExecuteComplete?.Invoke(false, null);
				return;
			}

			ViewShape tempParentViewShape = tempFoundParentShapeInScene.GetComponent<ViewShape>();
			Sequence tempTransitionSequences = DOTween.Sequence();

			if (ForceRegenerate)
			{
				// if force to regenerate, first generate the child shape in the current scene, after success we hide the existing parent shape
				if (!await ForceRegenerateResults(tempParentViewShape, tempFoundChildShapeInState))
				{
					// A failed regeneration leaves the parent visible and records nothing.
					onExecuteComplete?.Invoke(false, null);
					return;
				}

				Sequence tempHideSequence = HideShape(tempParentViewShape);
				tempTransitionSequences.Join(tempHideSequence);
			}
			else
			{
				// else hide the parent shape and undo the deleted child shape
				Sequence tempHideSequence = HideShape(tempParentViewShape);
				tempTransitionSequences.Join(tempHideSequence);

				LocalShapeCanvas.UnDoDeletedObject(tempFoundChildShapeInState);
			}

			// The undo record is cloned only after the scene change, so a failed lookup or
			// regeneration leaves UndoRecords untouched.
			DesignEditorState tempNewRecord = CloneRecord(LocalDesignEditorState);
			UndoRecords.Add(tempNewRecord);

			// The hide sequence joins the shared TransitionSequences only when a transition was
			// asked for; otherwise it is built and dropped.
			if (WithTransition)
			{
				TransitionSequences.Join(tempTransitionSequences);
			}

			onExecuteComplete?.Invoke(true, null);
		}

		public async override UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
		{
			// The redo record is added before the shapes are looked up, so it stays in RedoRecords
			// even when the method then returns false.
			DesignEditorState tempNewRecord = CloneRecord(LocalDesignEditorState);
			RedoRecords.Add(tempNewRecord);

			if (!SketchCanvasBevelHelper.ExtractParentAndChildBevelShapes(LocalDesignEditorState, out DataModelShape tempFoundParentShapeInState, out DataModelShape tempFoundChildShapeInState))
			{
				onUnExecuteComplete?.Invoke(false, null);
				return;
			}

			GameObject tempFoundParentShapeInScene = LocalShapeCanvas.GetExistingShapeFromCanvasById(tempFoundParentShapeInState.modelBase.shapeID);
			GameObject tempFoundChildShapeInScene = LocalShapeCanvas.GetExistingShapeFromCanvasById(tempFoundChildShapeInState.modelBase.shapeID);

			if (tempFoundParentShapeInScene == null)
			{
				Debug.LogError($"[{nameof(AdvanceModuleAction_Bevel)}]: unable to find existing parent view shape...");
				onUnExecuteComplete?.Invoke(false, null);
				return;
			}

			// The child goes first; then the active flag, renderer and collider that HideShape
			// switched off are turned back on.
			LocalShapeCanvas.RemoveShape(tempFoundChildShapeInScene, false);

			ViewShape tempParentViewShape = tempFoundParentShapeInScene.GetComponent<ViewShape>();
			if (!tempParentViewShape.gameObject.activeSelf)
			{
				tempParentViewShape.gameObject.SetActive(true);
			}

			Renderer tempParentViewRenderer = tempParentViewShape.GetComponent<Renderer>();
			if (tempParentViewRenderer != null)
			{
				tempParentViewRenderer.enabled = true;
			}

			tempParentViewShape.OnMeshChanged();
			Collider tempParentViewCollider = tempParentViewShape.GetComponent<Collider>();
			if (tempParentViewCollider != null)
			{
				tempParentViewCollider.enabled = true;
			}

			onUnExecuteComplete?.Invoke(true, null);
		}

		private Sequence HideShape(ViewShape parentViewShape)
		{
			// The parent is hidden at once by switching off its renderer, collider and game
			// object. The returned sequence is empty and only gives callers something to join. A
			// null view still yields an empty sequence.
			Sequence tempSequnce = DOTween.Sequence();
			if (parentViewShape != null)
			{
				parentViewShape.CancelReveal();
				parentViewShape.RemoveHighlight();
				
				Renderer tempViewRenderer = parentViewShape.GetComponent<Renderer>();
				if (tempViewRenderer != null)
				{
					tempViewRenderer.enabled = false;
				}

				Collider tempViewCollider = parentViewShape.GetComponent<Collider>();
				if (tempViewCollider != null)
				{
					tempViewCollider.enabled = false;
				}

				if (parentViewShape.gameObject.activeSelf)
				{
					parentViewShape.gameObject.SetActive(false);
				}
			}
			return tempSequnce;
		}

		// this will re/genrate the bevel mesh for the child shape based on the existing parent view shape
		private UniTask<bool> ForceRegenerateResults(ViewShape tempFoundParentShapeInScene, DataModelShape tempGeneratedChildShape)
		{
			// Returns the helper's result unchanged, so true means the child mesh was made and
			// Execute may go on to hide the parent.
			return SketchCanvasBevelHelper.RegenerateBevelMeshForShape(LocalShapeCanvas, tempFoundParentShapeInScene, tempGeneratedChildShape);
		}
	}
}
