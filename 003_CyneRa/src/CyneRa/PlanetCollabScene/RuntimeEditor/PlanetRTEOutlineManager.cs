/*
 * Outlines the renderers of objects selected in the runtime editor, and only under the standard
 * render pipeline. Start adds an outline effect to the camera, outlines the current selection, and
 * subscribes to selection changes and to objects being enabled or disabled. On a selection change
 * it removes the renderers of the objects passed by the event and adds those of the current
 * selection. Enable or disable events queue a full refresh one frame later. OnDestroy reverses
 * each subscription and registration made in Start.
 */
using Battlehub.RTCommon;
using Battlehub.RTHandles;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Battlehub.Utils;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.RuntimeEditor
{
	public class PlanetRTEOutlineManager : OutlineManager, IOutlineManager
	{
		private IRTE _editor;
		private RuntimeWindow _sceneWindow;
		private PlanetRTEOutlineEffect _planetOutlineEffect;
		/// <summary>
		/// Non-null while a refresh coroutine is pending, so many enable or disable events in one
		/// frame lead to one refresh.
		/// </summary>
		private IEnumerator _coUpdate;
		/// <summary>
		/// When set, refreshes and selection events read this selection instead of the editor's.
		/// </summary>
		private IRuntimeSelection _selectionOverride;

		private void Start()
		{
			// The component destroys itself here, so OnDestroy runs with every field still null
			// and its null checks skip each step.
			if (RenderPipelineInfo.Type != RPType.Standard)
			{
				Destroy(this);
				return;
			}

			// The camera comes from the inspector first, then from this object, then from
			// Camera.main.
			if (Camera == null)
			{
				Camera = GetComponent<Camera>();
			}

			if (Camera == null)
			{
				Camera = Camera.main;
			}

			this._planetOutlineEffect = Camera.gameObject.AddComponent<PlanetRTEOutlineEffect>();
			this._editor = IOC.Resolve<IRTE>();
			// Outlines whatever is already selected, since no SelectionChanged event reports it.
			TryToAddRenderers(this._editor.Selection);
			_editor.Selection.SelectionChanged += OnRuntimeEditorSelectionChanged;

			_editor.Object.Enabled += OnObjectEnabled;
			_editor.Object.Disabled += OnObjectDisabled;

			var rteComponent = GetComponentInParent<RTEComponent>();
			if (rteComponent != null)
			{
				this._sceneWindow = rteComponent.Window;
				// Registered as the fallback IOutlineManager in the scene window's container, so
				// lookups through that window reach this instance until OnDestroy unregisters it.
				this._sceneWindow.IOCContainer.RegisterFallback<IOutlineManager>(this);
			}
		}

		private void OnDestroy()
		{
			if (_sceneWindow != null)
			{
				_sceneWindow.IOCContainer.UnregisterFallback<IOutlineManager>(this);
			}

			if (_editor != null)
			{
				if (_editor.Selection != null)
				{
					_editor.Selection.SelectionChanged -= OnRuntimeEditorSelectionChanged;
				}

				if (_editor.Object != null)
				{
					_editor.Object.Enabled -= OnObjectEnabled;
					_editor.Object.Disabled -= OnObjectDisabled;
				}
			}

			if (_selectionOverride != null)
			{
				_selectionOverride.SelectionChanged -= OnSelectionChanged;
			}

			if (this._planetOutlineEffect != null)
			{
				Destroy(this._planetOutlineEffect);
			}

			if (_coUpdate != null)
			{
				StopCoroutine(_coUpdate);
				_coUpdate = null;
			}
		}

		private void OnObjectEnabled(ExposeToEditor exposedObject)
		{
			// StartCoroutine needs an active object, hence the activeInHierarchy test.
			if (_coUpdate == null && gameObject != null && gameObject.activeInHierarchy)
			{
				_coUpdate = CoUpdate();
				StartCoroutine(_coUpdate);
			}
		}

		private void OnObjectDisabled(ExposeToEditor exposedObject)
		{
			if (_coUpdate == null && gameObject != null && gameObject.activeInHierarchy)
			{
				_coUpdate = CoUpdate();
				StartCoroutine(_coUpdate);
			}
		}

		private IEnumerator CoUpdate()
		{
			// Waits one frame before rebuilding, so every event raised in the same frame is
			// covered by this single pass.
			yield return null;

			if (_selectionOverride != null)
			{
				OnSelectionChanged(_selectionOverride.objects);
			}
			else
			{
				// The whole current selection is passed as the list to remove, so each selected
				// renderer is removed and then re-added by its current active state.
				OnRuntimeEditorSelectionChanged(_editor.Selection.objects);
			}

			// Cleared so a later enable or disable event can queue a new refresh.
			_coUpdate = null;
		}

		private void OnRuntimeEditorSelectionChanged(UnityEngine.Object[] unselectedObject)
		{
			OnSelectionChanged(_editor.Selection, unselectedObject);
		}

		private void OnSelectionChanged(UnityEngine.Object[] unselectedObjects)
		{
			OnSelectionChanged(_selectionOverride, unselectedObjects);
		}

		private void OnSelectionChanged(IRuntimeSelection selection, UnityEngine.Object[] unselectedObjects)
		{
			// Removal runs before adding, so an object that stays selected is removed and then put
			// back rather than lost.
			TryToRemoveRenderers(unselectedObjects);
			TryToAddRenderers(selection);
		}

		private void TryToRemoveRenderers(UnityEngine.Object[] unselectedObjects)
		{
			// Removal skips the filters used when adding and includes inactive children, so
			// outlines are dropped even for objects hidden or deactivated after being added.
			if (unselectedObjects != null)
			{
				var renderers = unselectedObjects
					.Select(go => go as GameObject)
					.Where(go => go != null)
					.SelectMany(go => go.GetComponentsInChildren<Renderer>(true))
					.ToArray();

				_planetOutlineEffect.RemoveRenderers(renderers);

				var customRenderers = unselectedObjects
					.Select(go => go as GameObject)
					.Where(go => go != null)
					.SelectMany(go => go.GetComponentsInChildren<ICustomOutlinePrepass>(true))
					.ToArray();

				_planetOutlineEffect.RemoveRenderers(customRenderers);
			}
		}

		private void TryToAddRenderers(IRuntimeSelection selection)
		{
			if (selection.gameObjects != null)
			{
				var renderers = GetRenderers(selection.gameObjects);
				_planetOutlineEffect.AddRenderers(renderers.ToArray());

				var customRenderers = GetCustomRenderers(selection.gameObjects);
				_planetOutlineEffect.AddRenderers(customRenderers.ToArray());
			}
		}

		/// <summary>
		/// Keeps objects that are non-null, not prefabs, not hidden in the hierarchy and, if they
		/// carry ExposeToEditor, have ShowSelectionGizmo on; returns a new list.
		/// </summary>
		private IList<GameObject> FilterSelection(IList<GameObject> gameObjects)
		{
			IList<GameObject> filteredGameObjects = new List<GameObject>();
			for (int i = 0; i < gameObjects.Count; ++i)
			{
				GameObject go = gameObjects[i];
				if (go == null)
				{
					continue;
				}

				if (go.IsPrefab())
				{
					continue;
				}

				if ((go.hideFlags & HideFlags.HideInHierarchy) != 0)
				{
					continue;
				}

				ExposeToEditor exposeToEditor = go.GetComponent<ExposeToEditor>();
				if (exposeToEditor != null && !exposeToEditor.ShowSelectionGizmo)
				{
					continue;
				}

				filteredGameObjects.Add(go);
			}

			return filteredGameObjects;
		}

		private IList<Renderer> GetRenderers(IList<GameObject> gameObjects)
		{
			List<Renderer> renderers = new List<Renderer>();

			gameObjects = FilterSelection(gameObjects);
			for (int i = 0; i < gameObjects.Count; ++i)
			{
				// This GetComponentsInChildren overload skips inactive children; the test below
				// also drops renderers hidden in the hierarchy.
				Renderer[] rs = gameObjects[i].GetComponentsInChildren<Renderer>();
				for (int j = 0; j < rs.Length; ++j)
				{
					Renderer r = rs[j];
					if (r.gameObject.activeInHierarchy && (r.gameObject.hideFlags & HideFlags.HideInHierarchy) == 0)
					{
						renderers.Add(r);
					}
				}
			}

			return renderers;
		}

		private IList<ICustomOutlinePrepass> GetCustomRenderers(IList<GameObject> gameObjects)
		{
			List<ICustomOutlinePrepass> renderers = new List<ICustomOutlinePrepass>();

			gameObjects = FilterSelection(gameObjects);
			for (int i = 0; i < gameObjects.Count; ++i)
			{
				ICustomOutlinePrepass[] rs = gameObjects[i].GetComponentsInChildren<ICustomOutlinePrepass>();
				for (int j = 0; j < rs.Length; ++j)
				{
					ICustomOutlinePrepass r = rs[j];
					// Active state and hide flags are judged on the renderer the prepass reports,
					// not on the prepass's own object.
					Renderer renderer = r.GetRenderer();
					if (renderer.gameObject.activeInHierarchy && (renderer.gameObject.hideFlags & HideFlags.HideInHierarchy) == 0)
					{
						renderers.Add(r);
					}
				}
			}

			return renderers;
		}

		/// <summary>
		/// These IOutlineManager members forward to the effect created in Start and need Start to
		/// have run.
		/// </summary>
		public bool ContainsRenderer(Renderer renderer)
		{
			return _planetOutlineEffect.ContainsRenderer(renderer);
		}

		public void AddRenderers(Renderer[] renderers)
		{
			_planetOutlineEffect.AddRenderers(renderers);
		}

		public void RemoveRenderers(Renderer[] renderers)
		{
			_planetOutlineEffect.RemoveRenderers(renderers);
		}

		public void RecreateCommandBuffer()
		{
			_planetOutlineEffect.RecreateCommandBuffer();
		}
	}
}
