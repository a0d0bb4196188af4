/*
 * Per-entry state machine that owns one instantiated scroll view entry and moves it through the
 * Idle, Preload, Load and Active states. Awake builds the states, subscribes listeners,
 * instantiates the entry template under the root and stores its ScrollViewObjectBase on the shared
 * blackboard before entering Idle. Callers put a DesignInfo on the blackboard and raise an event.
 * The states read both blackboard entries, so the entry reference must be stored before any state
 * asks for it.
 */
using Custom.Editor;
using Custom.PriorityEventService;
using Custom.Tool;
using CyneRa.Legacy;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
	public class DesignScrollViewObjectFSM : CustomStateQueueGeneric
	{
		private void Awake()
		{
			// On failure, Awake stops here, with no listeners, no entry instance and no Idle
			// state.
			if (!base.InitStates())
			{
				Debug.Log("<color=blue>[DesignScrollViewObjectFSM]</color> <color=red>InitStates: Fail</color>");
				return;
			}
			Debug.Log("<color=blue>[DesignScrollViewObjectFSM]</color> <color=green>InitStates: Success</color>");
			this.InitListeners(true);
			GameObject scrollViewObjectInstance = Object.Instantiate<GameObject>(this._scrollViewObjectTemplate, this._scrollViewObjectRoot);
			this._localDataBlackBoard.TryAddData("DesignScrollViewObjectFSM_DesignScrollViewObjectReference", scrollViewObjectInstance.GetComponent<ScrollViewObjectBase>());
			this.ChangeState(this._runtimeStateDictionary["DesignScrollViewObjectState_Idle"], null, this._scrollViewObjectTemplate, false);
		}

		private void OnDestroy()
		{
			this.InitListeners(false);
			base.CleanUpBlackBoard();
		}

		public void InitScrollViewObject(DesignInfo itemData)
		{
			this._localDataBlackBoard.TryAddData("DesignScrollViewObjectFSM_DesignInfo", itemData);
			// InitLoad is answered by the Idle state; UpdateScrollViewObject below instead
			// requests Preload directly.
			this._localEventNotifier.NotifyEvent("DesignScrollViewObjectFSMEvent_InitLoad", null);
		}

		public void UpdateScrollViewObject(DesignInfo itemData)
		{
			this._localDataBlackBoard.TryAddData("DesignScrollViewObjectFSM_DesignInfo", itemData);
			this._localEventNotifier.NotifyEvent("OnTryChangeState", "DesignScrollViewObjectState_Preload");
		}

		public override void ChangeState(CustomEventStateGeneric newState, object exitData, object enterData, bool isParentNotChange = false)
		{
			// isParentNotChange is ignored and false is always passed on; the cached state becomes
			// null if the new state is not a DesignScrollViewObjectState_Base.
			base.ChangeState(newState, exitData, enterData, false);
			this._currentDesignDisplayState = (base.CurrentState as DesignScrollViewObjectState_Base);
		}

		[SerializeField]
		private GameObject _scrollViewObjectTemplate;

		[SerializeField]
		private Transform _scrollViewObjectRoot;

		[Header("DesignDisplay - Runtime")]
		[InspectorReadOnly]
		[SerializeField]
		private DesignScrollViewObjectState_Base _currentDesignDisplayState;
	}
}
