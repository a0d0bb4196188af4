/*
 * Scales the runtime editor's transform handles and their selection margin with the camera zoom
 * distance read from a shared data blackboard, and shrinks both further when the camera renders
 * into a smaller render texture. Awake caches the base scale and margin and reads the texture and
 * default resolution from the blackboard. Update recomputes only when the zoom distance changes,
 * writes the results to the shared handle appearance, and copies them to the models of the two
 * handles other than the current tool.
 */
using System.Linq;
using Battlehub.RTCommon;
using Battlehub.Utils;
using Battlehub.RTHandles;
using UnityEngine;
using UnityEngine.Events;
using Custom.Editor;
using Custom.PriorityEventService;
using UnityEngine.Serialization;

namespace CyneRa.PlanetCollabScene.RuntimeEditor
{
    public class PlanetRuntimeHandlesComponent : MonoBehaviour
    {
        [SerializeField]
        private DataBlackboard _externalDataBlackboard;
        
        /// <summary>
        /// Handle scale and selection margin at zoom distance zero, taken from the appearance in
        /// Awake.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField]
        private float _baseScale;
        
        [InspectorReadOnly]
        [SerializeField]
        private float _baseSelectionMargin;
        
        [SerializeField]
        private float _minScale = 0.5f;
        
        [SerializeField]
        private float _maxScale = 1f;
        
        /// <summary>
        /// Scale grows by this per unit of zoom distance; the margin grows by this times
        /// _extendMultiplier, which also caps the margin at that multiple of its base.
        /// </summary>
        [SerializeField]
        private float _scaleMultiplier = 0.05f;
        
        [SerializeField]
        private float _extendMultiplier = 2f;

        [Tooltip("Reference for difference handle model for sync scale")]
        [SerializeField]
        private ScaleHandle _scaleHandleReference;
        
        [SerializeField]
        private PositionHandle _positionandleReference;
        
        [SerializeField]
        private RotationHandle _rotationHandleReference;

        [InspectorReadOnly]
        [SerializeField]
        private Vector2 _defaultRenderTextureSize;
        
        [InspectorReadOnly]
        [SerializeField]
        private RenderTexture _targetRenderTexture;
        
        private IRTE _runTimeEditor;
        
        private RuntimeHandlesComponent _runtimeHandlesComponentAppearance;
        /// <summary>
        /// Starts at -1 so the first zoom distance read differs from it and triggers a recompute.
        /// </summary>
        private float _lastZoomDistance = -1f;
        
        private void Awake()
        {
            _runTimeEditor = IOC.Resolve<IRTE>();
            
            RuntimeHandlesComponent.InitializeIfRequired(ref _runtimeHandlesComponentAppearance);
            _baseScale = _runtimeHandlesComponentAppearance.HandleScale;
            _baseSelectionMargin = _runtimeHandlesComponentAppearance.SelectionMargin;

            object renderTextureObject;
            if (_externalDataBlackboard.TryGetData("PlanetCollab_CameraDownScaleRenderTexture", out renderTextureObject))
            {
                this._targetRenderTexture = (RenderTexture) renderTextureObject;
            }

            object screenResolutionObject;
            if (_externalDataBlackboard.TryGetData("PlanetCollab_DefaultScreenResolution", out screenResolutionObject))
            {
                (int screenHeight, int screenWidth)? screenResolution = (screenResolutionObject as (int screenHeight, int screenWidth)?);
                if (!screenResolution.HasValue)
                {
                    Debug.LogError($"[{nameof(PlanetRuntimeHandlesComponent)}]: invalid resolution");
                    return;
                }

                // The first tuple element becomes x and the second y; x is later divided into the
                // texture width and y into its height.
                this._defaultRenderTextureSize =
                    new Vector2(screenResolution.Value.screenHeight, screenResolution.Value.screenWidth);
            }
        }

        /// <summary>
        /// Returns 1 without a render texture, otherwise the smaller side ratio clamped to [0.1,
        /// 1]; a 960x540 texture against (1920, 1080) gives 0.5, and a larger texture still gives
        /// 1.
        /// </summary>
        private float GetRenderTextureScaleFactor()
        {
            if (this._targetRenderTexture == null)
            {
                return 1;
            }

            float renderTextureScaleX = this._targetRenderTexture.width / this._defaultRenderTextureSize.x;
            float renderTextureScaleY = this._targetRenderTexture.height / this._defaultRenderTextureSize.y; 
            float renderTextureScaleMinimumSide = Mathf.Min(renderTextureScaleX, renderTextureScaleY);
            return Mathf.Clamp(renderTextureScaleMinimumSide, 0.1f, 1f);
        }

        private void Update()
        {
            object cameraZoomDistance;
            if (_externalDataBlackboard.TryGetData("CameraFSM_CameraZoomDistance", out cameraZoomDistance))
            {
                // The stored value must be a boxed float, or this unboxing throws.
                float zoomDistance = (float) cameraZoomDistance;
                // Unchanged distances return early, so a tool change alone copies nothing to the
                // handle models until the zoom moves.
                if (Mathf.Approximately(zoomDistance, this._lastZoomDistance))
                {
                    return;
                }
                
                this._lastZoomDistance = zoomDistance;
                
                float renderTextureScaleFactor = GetRenderTextureScaleFactor();
                // With base scale 1, zoom 10 and factor 0.5, scale is 1 + 10 * 0.05 = 1.5; times
                // 0.5 gives 0.75, clamped to [0.25, 0.5] gives 0.5.
                float scale = _baseScale + zoomDistance * _scaleMultiplier;
                _runtimeHandlesComponentAppearance.HandleScale =
                    Mathf.Clamp(scale * renderTextureScaleFactor, _minScale * renderTextureScaleFactor,
                        _maxScale * renderTextureScaleFactor);
                // With base margin 1, zoom 10 and factor 1, margin is 1 + 10 * 0.05 * 2 = 2,
                // inside [1, 2], so it stays 2.
                float margin = _baseSelectionMargin + zoomDistance * _scaleMultiplier * _extendMultiplier;
                _runtimeHandlesComponentAppearance.SelectionMargin = Mathf.Clamp(margin * renderTextureScaleFactor,
                    _baseSelectionMargin * renderTextureScaleFactor,
                    _baseSelectionMargin * _extendMultiplier * renderTextureScaleFactor);

                // The current tool's handle is not written here; other tools copy nothing.
                switch (_runTimeEditor.Tools.Current)
                {
                    case RuntimeTool.Scale:
                        _rotationHandleReference.Model.ModelScale = _runtimeHandlesComponentAppearance.HandleScale;
                        _positionandleReference.Model.ModelScale = _runtimeHandlesComponentAppearance.HandleScale;
                        _rotationHandleReference.Model.SelectionMargin = _runtimeHandlesComponentAppearance.SelectionMargin;
                        _positionandleReference.Model.SelectionMargin = _runtimeHandlesComponentAppearance.SelectionMargin;
                        break;
            
                    case RuntimeTool.Rotate:
                        _scaleHandleReference.Model.ModelScale = _runtimeHandlesComponentAppearance.HandleScale;
                        _positionandleReference.Model.ModelScale = _runtimeHandlesComponentAppearance.HandleScale;
                        _scaleHandleReference.Model.SelectionMargin = _runtimeHandlesComponentAppearance.SelectionMargin;
                        _positionandleReference.Model.SelectionMargin = _runtimeHandlesComponentAppearance.SelectionMargin;
                        break;

                    case RuntimeTool.Move:
                        _rotationHandleReference.Model.ModelScale = _runtimeHandlesComponentAppearance.HandleScale;
                        _scaleHandleReference.Model.ModelScale = _runtimeHandlesComponentAppearance.HandleScale;
                        _rotationHandleReference.Model.SelectionMargin = _runtimeHandlesComponentAppearance.SelectionMargin;
                        _scaleHandleReference.Model.SelectionMargin = _runtimeHandlesComponentAppearance.SelectionMargin;
                        break;
                    
                    default:
                        break;
                }
            }
        }
    }
}
