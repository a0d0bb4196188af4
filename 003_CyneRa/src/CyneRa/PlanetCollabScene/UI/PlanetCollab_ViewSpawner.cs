/*
 * Creates a view UI from `_viewUITemplate` under `_spawnRoot` the first time the Doozy `UIView`
 * starts showing, then reuses that instance on later shows. It also passes the view's hide start
 * and hide finish to the spawned UI's button disable and enable hooks. `Awake` binds the four show
 * and hide callbacks.
 */
using Custom.Editor;
using Doozy.Engine.UI;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    /// <summary>
    /// `_targetView` is still assigned in the inspector; this attribute does not fill it in.
    /// </summary>
    [RequireComponent(typeof(UIView))]
    public class PlanetCollab_ViewSpawner : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField]
        protected UIView _targetView;
        [SerializeField]
        protected Transform _spawnRoot;
        [SerializeField]
        protected GameObject _viewUITemplate;

        /// <summary>
        /// Set once by `InitializeChildViewUI` and reused for every later show.
        /// </summary>
        [InspectorReadOnly]
        protected PlanetCollab_BaseViewUI _runtimeViewUI;

        #region Unity Call Backs...
        protected virtual void Awake()
        {
            InitListeners();
        }
        #endregion

        /// <summary>
        /// I will be show and hide this view in planet...
        /// </summary>
        protected virtual void InitListeners()
        {
            if (_targetView == null)
            {
                Debug.LogError("[PlanetCollab_ViewSpawner]: target view not found...");
                return;
            }

            // Init the listen to the view show and hide event...
            _targetView.ShowBehavior.OnStart.Event.RemoveListener(OnViewStartDisplaying);
            _targetView.ShowBehavior.OnStart.Event.AddListener(OnViewStartDisplaying);

            _targetView.ShowBehavior.OnFinished.Event.RemoveListener(OnViewDisplayed);
            _targetView.ShowBehavior.OnFinished.Event.AddListener(OnViewDisplayed);

            _targetView.HideBehavior.OnStart.Event.RemoveListener(OnViewStartHiding);
            _targetView.HideBehavior.OnStart.Event.AddListener(OnViewStartHiding);

            _targetView.HideBehavior.OnFinished.Event.RemoveListener(OnViewHided);
            _targetView.HideBehavior.OnFinished.Event.AddListener(OnViewHided);
        }

        /// <summary>
        /// create the ui view...
        /// </summary>
        protected virtual void OnViewStartDisplaying()
        {
            InitializeChildViewUI();
        }
        protected virtual void OnViewDisplayed()
        {

        }
        /// <summary>
        /// Buttons are disabled for the hide animation and turned back on in `OnViewHided`.
        /// </summary>
        protected virtual void OnViewStartHiding()
        {
            if (_runtimeViewUI == null) return;
            _runtimeViewUI.DisableAllbutton();
        }
        protected virtual void OnViewHided()
        {
            if (_runtimeViewUI == null) return;
            _runtimeViewUI.EnableAllbutton();
        }

        /// <summary>
        /// The early return keeps a single instance. If the template's root lacks
        /// `PlanetCollab_BaseViewUI`, the field stays null and every show instantiates another
        /// copy.
        /// </summary>
        protected virtual void InitializeChildViewUI()
        {
            if (_runtimeViewUI != null) return;

            var newViewUIGO = Instantiate(_viewUITemplate, _spawnRoot);
            _runtimeViewUI = newViewUIGO.GetComponent<PlanetCollab_BaseViewUI>();
        }
    }
}
