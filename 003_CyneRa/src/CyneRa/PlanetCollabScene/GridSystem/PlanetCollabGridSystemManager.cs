/*
 * Bridges event-bus messages to the grid building system. An init event instantiates the grid
 * system prefab under this object, takes the MultiGridManager singleton and publishes its active
 * grid system on the shared blackboard; a dispose event destroys that instance and withdraws the
 * entry. Mode events (reset, build, deconstruct) and the buildable events are passed on to every
 * builder in the manager's list, so InitGridSystem must run before any of them, since they all
 * read _gridManager. Once the buildable list is initialised and the blackboard entry exists,
 * Update publishes placement validity, pointer-over-UI and the snapped mouse position each frame.
 */
using Custom.PriorityEventService;
using LorleVia.EasyGridBuilderPro;
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.GridSystem
{
    public class PlanetCollabGridSystemManager : PlanetCollabEventBehaviour
    {
        [Header("Settings")]
        [Tooltip("The template grid system prefab.")]
        [SerializeField] private GameObject _gridSystemTemplate;

        #region TestObject
        /// <summary>
        /// Only the names of these objects are used: each name is passed to every builder to
        /// register a buildable list entry.
        /// </summary>
        [SerializeField] private List<GameObject> _ghostObjectTemplate;
        #endregion

        /// <summary>
        /// Set from MultiGridManager.Instance during init and null before that, so the mode and
        /// buildable handlers need an init event first.
        /// </summary>
        private MultiGridManager _gridManager;
        private GameObject _cacheGridSystem;
        /// <summary>
        /// Gates the per-frame blackboard publishing in Update. TriggerBuildableListInit sets it;
        /// reset and dispose clear it.
        /// </summary>
        private bool _isBuildObjectExist;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Passing false only removes the blackboard key, so other readers stop finding a grid
            // system once this object is gone.
            this.InitDataBlackBoardVariable(false);
        }

        /// <summary>
        /// Always removes the key first. Calling with true twice therefore leaves a single entry
        /// holding the latest active grid system, and calling with false just clears it.
        /// </summary>
        private void InitDataBlackBoardVariable(bool isAdd)
        {
            #region Stash Data
            this._externalDataBlackboard.TryRemoveData("PlanetCollab_GetCurrentActiveGridSytem");
            #endregion

            if (isAdd)
            {
                #region Grid System State
                // Stores the reference held at init time. If activeGridSystem later points to
                // another object, the blackboard keeps the old one until init runs again.
                this._externalDataBlackboard.TryAddData("PlanetCollab_GetCurrentActiveGridSytem", this._gridManager.activeGridSystem);
                #endregion
            }
        }

        protected override void OnExternalEventListener(string eventName, object eventData)
        {
            base.OnExternalEventListener(eventName, eventData);

            // Events not listed fall through and are ignored here; the base handler has already
            // seen them. Payloads are cast with 'as', so a payload of another type arrives as
            // null, which none of these handlers read.
            switch (eventName)
            {
                #region Grid System Event
                case "PlanetCollab_ResetCurrentGridSystemMode":
                    {
                        this.ResetCurrentGridSystemMode(eventData as CustomEventData);
                        break;
                    }
                case "PlanetCollab_SetCurrentGridSystemModeBuild":
                    {
                        this.SetCurrentGridSystemModeBuild(eventData as CustomEventData);
                        break;
                    }
                case "PlanetCollab_SetCurrentGridSystemModeDeconstruct":
                    {
                        this.SetCurrentGridSystemModeDeconstruct(eventData as CustomEventData);
                        break;
                    }
                case "PlanetCollab_OnTriggerBuildableListInit":
                    {
                        this.TriggerBuildableListInit(eventData as CustomEventData);
                        break;
                    }
                case "PlanetCollab_OnTriggerBuildablePlacement":
                    {
                        this.TriggerBuildablePlacement(eventData as CustomEventData);
                        break;
                    }
                case "PlanetCollab_OnInitGridSystem":
                    {
                        this.InitGridSystem(eventData as CustomEventData);
                        break;
                    }
                case "PlanetCollab_OnDisposeGridSystem":
                    {
                        this.DisposeGridSystem(eventData as CustomEventData);
                        break;
                    }
                    #endregion
            }
        }

        #region Grid System Event

        private void InitGridSystem(CustomEventData eventData)
        {
            // The instance is parented to this object and cached so DisposeGridSystem can destroy
            // it.
            this._cacheGridSystem = Instantiate(this._gridSystemTemplate, this.transform);
            this._gridManager = MultiGridManager.Instance;
            this.InitDataBlackBoardVariable(true);
        }

        private void DisposeGridSystem(CustomEventData eventData)
        {
            // Removes the blackboard entry and stops Update publishing. _gridManager is not
            // cleared, so mode events sent after this use the destroyed system.
            Destroy(this._cacheGridSystem);
            this.InitDataBlackBoardVariable(false);
            this._isBuildObjectExist = false;
        }


        /// <summary>
        /// Each builder is switched back to reset mode and then has its buildable destroyed.
        /// Clearing the flag afterwards stops Update from publishing until the list is initialised
        /// again.
        /// </summary>
        private void ResetCurrentGridSystemMode(CustomEventData eventData)
        {
            foreach (var easyGridBuilderPro in this._gridManager.easyGridBuilderProList)
            {
                easyGridBuilderPro.SetGridModeReset();
                easyGridBuilderPro.TriggerBuildableDestroy();
            }

            this._isBuildObjectExist = false;
        }

        private void SetCurrentGridSystemModeBuild(CustomEventData eventData)
        {
            foreach (var easyGridBuilderPro in this._gridManager.easyGridBuilderProList)
            {
                easyGridBuilderPro.SetGridModeBuilding();
            }
        }

        /// <summary>
        /// Every builder receives every template name. For example, 2 builders and 3 templates make
        /// 6 TriggerBuildableListUI calls.
        /// </summary>
        private void TriggerBuildableListInit(CustomEventData eventData)
        {
            foreach (var easyGridBuilderPro in this._gridManager.easyGridBuilderProList)
            {
                foreach (var item in this._ghostObjectTemplate)
                {
                    easyGridBuilderPro.TriggerBuildableListUI(item.name);
                }
            }

            this._isBuildObjectExist = true;
        }

        private void TriggerBuildablePlacement(CustomEventData eventData)
        {
            foreach (var easyGridBuilderPro in this._gridManager.easyGridBuilderProList)
            {
                easyGridBuilderPro.TriggerBuildablePlacement();
            }
        }

        private void SetCurrentGridSystemModeDeconstruct(CustomEventData eventData)
        {
            foreach (var easyGridBuilderPro in this._gridManager.easyGridBuilderProList)
            {
                easyGridBuilderPro.SetGridModeDestruction();
            }
        }

        #endregion

        /// <summary>
        /// TryGetData serves only as a presence check, so publishing needs both a live init and an
        /// initialised buildable list. The three values are written again every frame from
        /// activeGridSystem.
        /// </summary>
        private void Update()
        {
            if (this._externalDataBlackboard.TryGetData("PlanetCollab_GetCurrentActiveGridSytem", out var _) && this._isBuildObjectExist)
            {
                this._externalDataBlackboard.TryAddData("PlanetCollab_IsCurrentActiveGridSytemCanPlace", this._gridManager.activeGridSystem.NotPlaceableVisualCallerBuildableFreeObject());
                this._externalDataBlackboard.TryAddData("PlanetCollab_IsPointOverUI", this._gridManager.activeGridSystem.IsPointerOverUI());
                this._externalDataBlackboard.TryAddData("PlanetCollab_GetCurrentGridSystemMousePosition", this._gridManager.activeGridSystem.GetMouseWorldSnappedPosition());
            }
        }
    }
}
