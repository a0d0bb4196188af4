/*
 * Tears down a displayed design when the state machine enters this state, then asks to move to the
 * Idle state. Enter first copies the objects it needs from the shared data blackboard into fields.
 * It then restores the design info from its cached serialized bytes, destroys the design root's
 * children and clears the shape canvas. Next it frees combined meshes, their materials and the
 * progressive mesh, and finally drops the settings' completion callback. Exit raises a disposed
 * event with the value true.
 */
using System.Linq;
using UnityEngine;
using CyneRa.Legacy;
using System.Collections.Generic;
using MantisLODEditor;

namespace CyneRa.Common
{
	public	class	DesignDisplayState_Dispose	: DesignDisplayState_Base
	{
		public const	string	StateName	=	"DesignDisplayState_Dispose";

		[Header("Runtime Datas")]
		[SerializeField]	private	string					_targetDesignID;
		[SerializeField]	private	DesignInfo				_designToLoad;
		[SerializeField]	private	ShapeCanvas				_localShapeCanvas;
		[SerializeField]	private	Transform				_designRoot;
		[SerializeField]	private	DesignDisplayFSMSettings	_localSettings;
		/// <summary>
		/// Serialized copy of the design info read from the blackboard;
		/// ResetDesignDataWithCachedCopy deserializes it back into _designToLoad and then clears
		/// both.
		/// </summary>
		private	byte[]	_resetDesignInfoData	=	null;



		public override	string	GetStateName	=>	StateName;

		public override	void	Enter(object dataObj)
		{
			base.Enter(dataObj);

			Debug.Log($"[<color=blue>DesignDisplayFSM</color>]: <color=green>entering state - Dispose</color>");

			GetEssentialRuntimeDatas();

			ResetDesignDataWithCachedCopy();

			CleanUpCanvas();

			CleanUpCombiner();

			CleanUpRuntimeDatas();

			_localEventNotifier.NotifyEvent("OnTryChangeState", "DesignDisplayState_Idle");
		}

		public override	void	Exit(object dataObj)
		{
			base.Exit(dataObj);

			_localEventNotifier.NotifyEvent("DesignDisplayFSMEvent_OnDisposed", true);
		}



		/// <summary>
		/// Each blackboard key is optional: a missing key leaves its field holding whatever it held
		/// before. The string and byte-array casts throw on a value of another type, while the
		/// as-casts yield null instead.
		/// </summary>
		private	bool	GetEssentialRuntimeDatas()
		{
			if (_localDataBlackBoard.TryGetData("DesignDisplayFSM_DesignId", out object designID))
			{
				_targetDesignID		=	(string)designID;
			}
			if (_localDataBlackBoard.TryGetData("DesignDisplayFSM_DesignInfo", out object designInfo))
			{
				_designToLoad		=	designInfo as DesignInfo;
			}
			if (_localDataBlackBoard.TryGetData("DesignDisplayFSM_DesignRoot", out object designRoot))
			{
				_designRoot			=	designRoot as Transform;
			}
			if (_localDataBlackBoard.TryGetData("DesignDisplayFSM_ShapeCanvas", out object shapeCanvas))
			{
				_localShapeCanvas	=	shapeCanvas as ShapeCanvas;
			}
			if (_localDataBlackBoard.TryGetData("DesignDisplayFSM_Settings", out object localSettings))
			{
				_localSettings		=	localSettings as DesignDisplayFSMSettings;
			}
			if (_localDataBlackBoard.TryGetData("DesignDisplayFSM_SerializedDesignInfo", out object serializedDesignInfo))
			{
				_resetDesignInfoData	=	(byte[])serializedDesignInfo;
			}

			return	true;
		}
		private	void	CleanUpRuntimeDatas()
		{
			if (_localSettings == null)
			{
				return;
			}

			// Once cleared, nothing registered on this callback is reached through these settings
			// anymore.
			_localSettings.onSequenceCompleteAction	=	null;
		}
	
		private	void	CleanUpCanvas()
		{

			// The key is removed whether or not a root is cached, before the null check below.
			if (_localDataBlackBoard.TryGetData("DesignDisplayFSM_DesignRoot", out object designRootData))
			{
				_localDataBlackBoard.TryRemoveData("DesignDisplayFSM_DesignRoot");
			}
			if (_designRoot == null)
			{
				return;
			}
			foreach (Transform designRootChild in _designRoot)
			{
				Object.Destroy(designRootChild.gameObject);
			}
			_designRoot				=	null;
			
			// Reached only when a design root was cached, since the null-root return above exits
			// before the canvas is touched.
			if (_localShapeCanvas == null)
			{
				return;
			}
			
			// Undo and redo history are emptied along with the canvas shapes.
			_localShapeCanvas.undoStates.Clear();
			_localShapeCanvas.redoStates.Clear();
			_localShapeCanvas.ClearCanvasShapes(null, false, true);
			_localShapeCanvas		=	null;
			Object.Destroy(_localShapeCanvas);
		}

		private	void	CleanUpCombiner()
		{
			// When the key is missing, combinerRoot stays null and the renderer pass below is
			// skipped by the later null check.
			if (_localDataBlackBoard.TryGetData("DesignDisplayFSM_CombinerRoot", out object combinerRoot))
			{
				CleanUpMergedMeshComponents(combinerRoot as Transform);
				_localDataBlackBoard.TryRemoveData("DesignDisplayFSM_CombinerRoot");
			}

			// The progressive mesh is finished even when no combiner root is stored.
			var progressiveMeshObject	=	null as object;
			if (_localDataBlackBoard.TryGetData("DesignDisplayFSM_ProgressiveMesh", out progressiveMeshObject))
			{
				var _progressiveMesh		=	progressiveMeshObject as ProgressiveMesh;
				MantisLODEditorUtility.FinishRuntimeLOD(_progressiveMesh);
			}

			if (combinerRoot == null)
			{
				return;
			}
			
			// Unity defers Object.Destroy to the end of the frame, so the root scheduled for
			// destruction by CleanUpMergedMeshComponents can still be traversed here.
			var combiner			=	combinerRoot as Transform;
			var renderers			=	combiner.GetComponentsInChildren<Renderer>();
			if (renderers != null && renderers.Length > 0)
			{
				for (var i = 0; i < renderers.Length; i++)
				{
					var thisRenderer		=	renderers[i];

					if (thisRenderer is MeshRenderer meshRenderer)
					{
						Object.Destroy(meshRenderer.sharedMaterial);
						meshRenderer.sharedMaterial		=	null;

						var meshFilter			=	meshRenderer.GetComponent<MeshFilter>();
						// A MeshRenderer without a MeshFilter still has its material destroyed;
						// only the mesh step is skipped.
						if (meshFilter == null)	continue;
						Object.Destroy(meshFilter.sharedMesh);
						meshFilter.sharedMesh			=	null;

					} else if (thisRenderer is SkinnedMeshRenderer skinnedMeshRenderer) {

						Object.Destroy(skinnedMeshRenderer.sharedMesh);
						Object.Destroy(skinnedMeshRenderer.sharedMaterial);
						skinnedMeshRenderer.sharedMesh		=	null;
						skinnedMeshRenderer.sharedMaterial	=	null;
					}
				}
			}
			
			// Children are visited from the last index down to the first.
			for (int i = combiner.childCount - 1; i >= 0; i--) {
				Object.Destroy(combiner.GetChild(i).gameObject);
			}
		}

		/// <summary>
		/// Destroys each mesh filter's mesh and every material on the matching MeshRenderer, then
		/// schedules the whole root object for destruction.
		/// </summary>
		private void CleanUpMergedMeshComponents(Transform combinerRoot)
		{
			if (combinerRoot == null)
			{
				return;
			}
			
			List<MeshFilter> meshFilters = combinerRoot.GetComponentsInChildren<MeshFilter>().ToList();
			if (meshFilters != null)
			{
				for (int i = 0; i < meshFilters.Count; i++)
				{
					var filter = meshFilters[i];
					var meshRenderer = filter.GetComponent<MeshRenderer>();
					Object.Destroy(filter.sharedMesh);
					filter.sharedMesh = null;

					foreach (var mat in meshRenderer.sharedMaterials)
					{
						Object.Destroy(mat);
					}
				}
			}
			
			Object.Destroy(combinerRoot.gameObject);
		}

		/// <summary>
		/// Returns false without changes when either the design info or the cached bytes are
		/// missing; otherwise it restores the design info from the bytes and forgets both
		/// references.
		/// </summary>
		private bool ResetDesignDataWithCachedCopy()
		{
			if (_designToLoad == null)
			{
				return false;
			}

			if (_resetDesignInfoData == null)
			{
				return false;
			}

			_designToLoad.Deserialize(_resetDesignInfoData);   
			_designToLoad = null;
			_resetDesignInfoData = null;
			return true;
		}
	}
}
