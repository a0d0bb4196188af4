/*
 * Holds the base state of the print-check state machine and the clean-up, idle and
 * data-preparation states. Data preparation runs as a coroutine split across frames by a time
 * budget. It gathers the canvas shapes whose renderer is enabled, sets decimation from their total
 * triangle count and turns each shape into one mesh input. Shapes that yield several inputs are
 * first split into pieces, and the resulting map is stored on the FSM. Execute polls that
 * coroutine and then moves to union processing, or shows a popup and moves to clean-up when no
 * input was found. Clean-up clears intermediate records, waits one frame, then cancels the union
 * and thickness work and resets the FSM.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Custom.Tool;
using Cysharp.Threading.Tasks;
using CyneRa.Actions;
using CyneRa.Legacy;
using MCut_Dotnet;
using MEC;
using SmartLocalization;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Vector3 = UnityEngine.Vector3;

namespace CyneRa.PrintCheck.FSM
{
	/// <summary>
	/// Every state gets its FSM from Enter, so subclasses must call base.Enter before touching
	/// ParentFSM, and callers must pass the PrintCheckFSM as the data object.
	/// </summary>
	public class PrintCheckState : ICustomStateGeneric
	{
		public PrintCheckFSM ParentFSM { get; protected set; }

		public virtual void Enter(object dataObj)
		{
			// The `as` cast leaves ParentFSM null when the data object is not a PrintCheckFSM, and
			// later ParentFSM access in the subclasses would then throw.
			ParentFSM = dataObj as PrintCheckFSM;
		}

		public virtual void Execute(object dataObj)
		{
		}

		public virtual void Exit(object dataObj)
		{
		}

		public virtual void Dispose()
		{
		}
	}

	public class PrintCheckState_CleanUp : PrintCheckState
	{
		private CoroutineHandle _delayHandle;

		public override void Enter(object dataObj)
		{
			base.Enter(dataObj);
			// With SingletonBehavior.Overwrite, entering clean-up again while a previous run is
			// pending kills that run and starts a new one on the same handle.
			_delayHandle = Timing.RunCoroutineSingleton(DelayCleanUp(), _delayHandle, SingletonBehavior.Overwrite);
		}

		IEnumerator<float> DelayCleanUp()
		{
			ParentFSM.CleanUpIntermRecords();
			// Only the record clean-up happens on the entry frame; cancelling the union,
			// cancelling the thickness test and the reset all run on the next frame.
			yield return Timing.WaitForOneFrame;
			MCutController.CancelMultiCCUnionOperation();
			ParentFSM.vertexThickness.CancelThicknessTest();
			ParentFSM.PrintCheckReset();
		}
	}

	public class PrintCheckState_Idle : PrintCheckState
	{

	}

	public class PrintCheckState_PrepareData : PrintCheckState
	{
		/// <summary>
		/// Time budget per frame for the preparation loops: once the stopwatch reaches 20 ms, the
		/// coroutine yields one frame and restarts the stopwatch.
		/// </summary>
		private const long kPrepareFrameBudgetMs = 20L;
		private CoroutineHandle _prepareHandle;
		/// <summary>
		/// Set when Enter launches the coroutine and cleared once Execute acts on its completion,
		/// so the state change happens only once.
		/// </summary>
		private bool _prepareLaunched;

		public override void Enter(object dataObj)
		{
			base.Enter(dataObj);
			ParentFSM.CleanUpPrintCheckData();
			ParentFSM.printPanel.SetDisplayState(PrintCheckStateType.Union);
			ParentFSM.printPanel.SetProgress(0f);
			ParentFSM.LastResult = new PrintCheckResult();
			_prepareLaunched = true;
			_prepareHandle = Timing.RunCoroutineSingleton(_RunPrepareData(), _prepareHandle, SingletonBehavior.Overwrite);
		}

		public override void Execute(object dataObj)
		{
			base.Execute(dataObj);
			if (!_prepareLaunched)
			{
				return;
			}

			if (_prepareHandle.IsRunning)
			{
				return;
			}

			_prepareLaunched = false;
			// Any non-empty map moves to union processing; a null or empty map means no shape
			// produced a usable input.
			if (ParentFSM.ViewShapeToMCutInputMap != null && ParentFSM.ViewShapeToMCutInputMap.Count > 0)
			{
				ParentFSM.ChangeState(new PrintCheckState_ProcessUnion(), dataObj: ParentFSM);
				SocialManager.Instance.HitFunnelEvent("PrintCheck:Start");
				return;
			}
			PopupManager.Instance.ShowInfoPopup(
				LanguageManager.Instance.GetTextValue("CheckpointPasswordHeaderMismatch"),
				LanguageManager.Instance.GetTextValue("PrintShopOldShape"),
				LanguageManager.Instance.GetTextValue("ButtonOk"));
			ParentFSM.ChangeState(new PrintCheckState_CleanUp(), dataObj: ParentFSM);
		}

		public override void Exit(object dataObj)
		{
			base.Exit(dataObj);
			// Leaving the state early kills the preparation coroutine, so it stops before it can
			// publish a partial map.
			Timing.KillCoroutines(_prepareHandle);
		}

		private List<ViewShape> GetVisibleViewShapesFromGOs(List<GameObject> targetShapeGOs)
		{
			List<ViewShape> viewShapes = new List<ViewShape>();
			foreach (var shapeGO in targetShapeGOs)
			{
				var targetViewShape = shapeGO.GetComponent<ViewShape>();
				var meshRenderer = shapeGO.GetComponent<MeshRenderer>();
				// Shapes lacking a ViewShape or MeshRenderer, or with a disabled renderer, are
				// left out of the print check.
				if (targetViewShape == null || meshRenderer == null || meshRenderer.enabled == false)
				{
					continue;
				}

				viewShapes.Add(targetViewShape);
			}

			return viewShapes;
		}

		/// <summary>
		/// Sums the triangles of each sub-mesh as its index count divided by 3, so a 36-index cube
		/// adds 12; shapes without a MeshFilter or shared mesh add nothing.
		/// </summary>
		private long GetTotalTriangleCount(List<ViewShape> targetViewShapes)
		{
			long totalTriangles = 0L;
			foreach (var targetViewShape in targetViewShapes)
			{
				if (targetViewShape == null)
				{
					continue;
				}

				var meshFilter = targetViewShape.GetComponent<MeshFilter>();
				var sharedMesh = meshFilter != null ? meshFilter.sharedMesh : null;
				if (sharedMesh == null)
				{
					continue;
				}

				for (int subMeshIndex = 0; subMeshIndex < sharedMesh.subMeshCount; subMeshIndex++)
				{
					totalTriangles += sharedMesh.GetIndexCount(subMeshIndex) / 3u;
				}
			}

			return totalTriangles;
		}

		private IEnumerator<float> _RunPrepareData()
		{
			var tempVisibleShapes = GetVisibleViewShapesFromGOs(ParentFSM.TargetCanvas.ShapesInCanvas);
			var tempShapeCount = tempVisibleShapes.Count;
			PrintCheckHelper.ActiveInputShapeCount = tempShapeCount;
			// Decimation settings depend on the design's total triangle count and shape count, so
			// they are set before any input below is decimated.
			PrintCheckHelper.ConfigureDecimationForDesign(GetTotalTriangleCount(tempVisibleShapes), tempShapeCount);
			ParentFSM.printPanel.SetProgress(0.02f);
			yield return Timing.WaitForOneFrame;
			var foundNoneSingleCCViewShapes = new List<ViewShape>();
			// Keyed by each input's UniqueId with ordinal comparison; Add throws if two inputs
			// share an id.
			var foundViewShapeInputMap = new Dictionary<string, (MCutInput mcutInput, ViewShape viewShape)>(StringComparer.Ordinal);
			var frameBudget = Stopwatch.StartNew();
			for (int i = 0; i < tempShapeCount; i++)
			{
				var targetViewShape = tempVisibleShapes[i];
				var targetMCutInputs = targetViewShape.GetMCutObjs();
				if (targetMCutInputs == null)
				{
					ParentFSM.MarkUnsupportedShapes(new List<int>() { targetViewShape.dataModelShape.modelBase.shapeID });
					continue;
				}

				// A shape yielding zero or several inputs is deferred to the split pass below;
				// only single-input shapes are decimated and mapped here.
				if (targetMCutInputs.Length != 1)
				{
					foundNoneSingleCCViewShapes.Add(targetViewShape);
				}
				else
				{
					var targetMCutInput = targetMCutInputs[0];
					PrintCheckHelper.DecimateInputInPlace(targetMCutInput);
					foundViewShapeInputMap.Add(targetMCutInput.UniqueId, (targetMCutInput, targetViewShape));
				}

				if (frameBudget.ElapsedMilliseconds >= kPrepareFrameBudgetMs)
				{
					// Maps loop progress into 0.02 to 0.38: with 10 shapes and i = 4, (4 + 1) / 10
					// = 0.5 gives 0.02 + 0.36 × 0.5 = 0.2.
					ParentFSM.printPanel.SetProgress(Mathf.Lerp(0.02f, 0.38f, (i + 1f) / Mathf.Max(1, tempShapeCount)));
					yield return Timing.WaitForOneFrame;
					frameBudget.Restart();
				}
			}

			foreach (var targetViewShape in foundNoneSingleCCViewShapes)
			{
				// Splits the shape into separate view shapes right away; its undo records are
				// added to the FSM's intermediate split records.
				var action = new ShaperAction_SplitTextToMesh(targetViewShape, ParentFSM.TargetCanvas);
				action.InstantExecute();
				ParentFSM.IntermediateSplitShapeActionRecords.AddRange(action.UndoRecords);
				if (action.AddedSplitViewShapes == null || action.AddedSplitViewShapes.Count == 0)
				{
					continue;
				}

				foreach (ViewShape splitViewShape in action.AddedSplitViewShapes)
				{
					var splitShapeMCutInputs = splitViewShape.GetMCutObjs();
					if (splitShapeMCutInputs == null)
					{
						// The shape ID marked here belongs to the original shape, not to the split
						// piece.
						ParentFSM.MarkUnsupportedShapes(new List<int>()
							{ targetViewShape.dataModelShape.modelBase.shapeID });
						continue;
					}

					if (splitShapeMCutInputs.Length != 1)
					{
						UnityEngine.Debug.LogError("ValidateShapesToSingleConnectedComponent: Error - split view shape still contains multiple MCutInputs...");
						continue;
					}

					var splitShapeMCutInput = splitShapeMCutInputs[0];
					PrintCheckHelper.DecimateInputInPlace(splitShapeMCutInput);
					foundViewShapeInputMap.Add(splitShapeMCutInput.UniqueId, (splitShapeMCutInput, splitViewShape));
				}

				// The budget is checked once per original shape, so all pieces of one shape are
				// processed within the same frame.
				if (frameBudget.ElapsedMilliseconds >= kPrepareFrameBudgetMs)
				{
					yield return Timing.WaitForOneFrame;
					frameBudget.Restart();
				}
			}

			// The map is handed to the FSM only after both passes, and the 0.4 progress value is
			// where union processing starts its band.
			ParentFSM.ViewShapeToMCutInputMap = foundViewShapeInputMap;
			ParentFSM.printPanel.SetProgress(0.4f);
		}
	}
}
