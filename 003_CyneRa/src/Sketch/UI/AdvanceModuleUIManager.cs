/*
 * Keeps one scene-wide instance exposing the master canvas and its camera. It also offers a static
 * helper that shows a view in the SketchViews category by sending a Doozy game event.
 */
using Doozy.Engine;
using Doozy.Engine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sketch.UI
{
	[System.Obsolete("Will be replace with EventNotifier or DataBlackBoard")]
	public class AdvanceModuleUIManager : MonoBehaviour
	{
		public static AdvanceModuleUIManager Instance;

		[Header("Components")]
		[SerializeField] private Canvas _masterCanvas;
		[SerializeField] private Camera _masterCanvasCam;

		public Canvas MasterCanvas
		{
			get
			{
				return _masterCanvas;
			}
		}
		public Camera MasterCanvasCam
		{
			get
			{
				return _masterCanvasCam;
			}
		}

		private void Awake()
		{
			// A later copy destroys only this component, leaving the first Instance in place.
			if (Instance != null)
			{
				Destroy(this);
				return;
			}
			Instance = this;
		}

		/// <summary>
		/// Sends nothing if the view is already visible; "Hierarchy" would send "ShowHierarchy".
		/// </summary>
		public static void ShowView(string viewName)
		{
			if (!UIView.IsViewVisible("SketchViews", viewName))
			{
				Doozy.Engine.GameEventMessage.SendEvent($"Show{viewName}");
			}
		}
	}
}
