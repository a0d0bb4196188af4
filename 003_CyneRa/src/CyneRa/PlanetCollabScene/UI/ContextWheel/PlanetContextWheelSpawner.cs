/*
 * Context-wheel spawner that takes its UI camera from a serialized field at Start and listens on
 * the external EventNotifier from Awake until OnDestroy. When the
 * PlanetCollab_OnPlanetInitComplete event arrives, it reads the scene camera from the data
 * blackboard. That camera then becomes the tracking scene camera which the wheels use to project
 * their targets.
 */
using Custom.ContextWheel;
using Custom.PriorityEventService;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI.ContextWheel
{
	public class PlanetContextWheelSpawner : GenericContextWheelSpawner
	{
		[SerializeField]
		private Camera _trackingUICamera;

		[SerializeField]
		private DataBlackboard _externalDataBlackboard;

		[SerializeField]
		private EventNotifier _externalEventNotifier;

		protected override void Awake()
		{
			base.Awake();
			_externalEventNotifier.OnEventNotified += OnExternalEventNotified;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			_externalEventNotifier.OnEventNotified -= OnExternalEventNotified;
		}

		protected override void Start()
		{
			TrackingUICamera = _trackingUICamera;
		}

		private void OnExternalEventNotified(string eventName, object eventData)
		{
			if (eventName == "PlanetCollab_OnPlanetInitComplete")
			{
				// The scene camera is taken only when the blackboard holds it at the moment of
				// this event; if it is absent, TrackingSceneCamera keeps its previous value.
				if (_externalDataBlackboard.TryGetData("PlanetCollab_SceneCamera", out var data))
				{
					TrackingSceneCamera = (Camera)data;
				}
			}
		}
	}
}
