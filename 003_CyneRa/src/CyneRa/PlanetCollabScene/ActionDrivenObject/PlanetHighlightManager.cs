/*
 * Highlights whatever the mouse points at and manages a selection of objects, using HighlightPlus
 * HighlightEffect components. Each frame Update casts a ray from the cursor, mapped into a
 * downscaled render texture's pixel space, and moves the hover highlight onto the hit object
 * through SwitchesObject and Highlight. Selection changes come from named external events, which
 * pass through ToggleSelection, UnselectObject or ToggleHighlight. The selected and unselected
 * handlers registered in Start can veto a change, and they swap the selection profiles and turn
 * hover highlighting off while something is selected. _currentEffect, the selectedObjects list and
 * the shared fallback _baseEffect are shared by all of these paths.
 */
using System;
using System.Collections.Generic;
using FishNet.Object;
using HighlightPlus;
using CyneRa.Common;
using CyneRa.PlanetCollabScene.InputSystem;
using CyneRa.PlanetCollabScene.PlanetPlayerControlSystem;
using UnityEngine;
using Ray = UnityEngine.Ray;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    // This script allows to select objects with the mouse. 
    [DefaultExecutionOrder(100)]
    public class PlanetHighlightManager : PlanetCollabEventBehaviour
    {
      /// <summary>
      /// Handlers return a bool, and a false return vetoes the selection change in ToggleSelection.
      /// As with any multicast delegate, only the last handler's return value is seen.
      /// </summary>
      public event OnObjectSelectionEvent OnObjectSelected;
      public event OnObjectSelectionEvent OnObjectUnSelected;
      /// <summary>
      /// A false return from a start handler cancels the whole Highlight call. The return value of
      /// end handlers is ignored.
      /// </summary>
      public event OnObjectHighlightEvent OnObjectHighlightStart;
      public event OnObjectHighlightEvent OnObjectHighlightEnd;

      [SerializeField] private UnityEngine.Camera _raycastCamera;
      /// <summary>
      /// ~0 sets every bit, so all layers are hit by default. The same mask also filters the
      /// proximity enter and exit events.
      /// </summary>
      [SerializeField] private LayerMask _layerMask = ~0;

      [Tooltip("Minimum distance for target.")]
      [SerializeField] private float _minDistance;

      /// <summary>
      /// With 0 the ray length falls back to the camera's far clip plane, and the distance-based
      /// auto-deselect in DeselectObjectBaseOnLastHitPoint never fires.
      /// </summary>
      [Tooltip("Maximum distance for target. 0 = infinity")]
      [SerializeField] private float _maxDistance;

      [Tooltip("Enables highlight when pointer is over this object(for desktop only).")]
      [SerializeField] private bool _enableHighlight = true;

      [SerializeField, Tooltip("If the object will be selected by clicking with mouse or tapping on it.")] private bool _selectOnClick = false;
      [Tooltip("Keeps current selection when clicking outside of any selectable object")]
      [SerializeField] private bool _keepSelection = true;
      /// <summary>
      /// Effects currently marked selected. ToggleSelection adds to it without duplicates and
      /// removes from it, and Internal_DeselectAll empties it. The reference is readonly, but the
      /// contents can be changed by anyone.
      /// </summary>
      public readonly List<HighlightEffect> selectedObjects
           = new List<HighlightEffect>();

      [Header("Ohter Settings ")]
      [SerializeField] private HighlightProfile _desginProfile;
      [SerializeField] private HighlightProfile _playerProfile;
      [SerializeField] private RenderTexture _downScaleRenderTexture;

      [Header("Selection Settings (Only relevant if Select On Click is true)")]
      [SerializeField, Tooltip("Optional profile for objects selected by clicking on them")] private HighlightProfile _selectedProfile;
      [SerializeField, Tooltip("Profile to use whtn object is selected and highlighted.")] private HighlightProfile _selectedAndHighlightedProfile;
      [SerializeField, Tooltip("Automatically deselects other previously selected objects")] private bool _singleSelection = false;
      [SerializeField, Tooltip("Toggles selection on/off when clicking object")] private bool _toggle = false;
      /// <summary>
      /// Set and cleared by the selection handlers; DeselectObjectBaseOnLastHitPoint acts only
      /// while it is non-null.
      /// </summary>
      private GameObject _currentGameObject;
      [SerializeField] private bool _isAutoDeselect = true;

      private bool _isEnable = true;

      /// <summary>
      /// A tap deselects everything only while this value is below Time.frameCount. Setting it to
      /// the current frame therefore suppresses that deselection for one frame.
      /// </summary>
      public static int lastTriggerFrame;

      // private fields
      private HighlightEffect _baseEffect;
      /// <summary>
      /// The effect Highlight works on. Highlight dereferences it, so every caller sets it first.
      /// </summary>
      private HighlightEffect _currentEffect;
      private Transform _currentObject;
      /// <summary>
      /// Reference point for auto-deselect distance checks, written by the select and toggle
      /// events.
      /// </summary>
      private Vector3 _lastHitPoint;


      protected override void Awake()
      {
        base.Awake();
      }

      /// <summary>
      /// Guarantees _baseEffect exists before any hover or selection path reads it, reusing an
      /// effect on this GameObject or adding one.
      /// </summary>
      void Start()
      {
        _currentObject = null;
        _currentEffect = null;
        if (_baseEffect == null)
        {
          _baseEffect = GetComponent<HighlightEffect>();
          if (_baseEffect == null)
          {
            _baseEffect = gameObject.AddComponent<HighlightEffect>();
          }
        }

        OnObjectSelected += OnObjectSelectedAction;
        OnObjectUnSelected += OnObjectUnSelectedAction;
        
        InitDataBlackBoardVariable(true);

        PlanetInputProxy.Init();
      }


      /// <summary>
      /// Hover runs before the distance check. While the manager is disabled through the toggle
      /// event, both steps stop.
      /// </summary>
      void Update()
      {
        if (!_isEnable)
        {
          return;
        }
        SelectObject();
        DeselectObjectBaseOnLastHitPoint();
      }


      /// <summary>
      /// Moves the reference point to the collider surface point nearest the camera. When no
      /// collider is found, the earlier point (the object's position) is kept.
      /// </summary>
      void SetLastHitPointColliderTrigger(Collider collider)
      {
        if (_raycastCamera == null)
        {
          return;
        }
        if (collider != null)
        {
          _lastHitPoint = collider.ClosestPoint(_raycastCamera.transform.position);
        }
      }
      /// <summary>
      /// Scales screen pixels into the texture's pixels. For example, with a 1920x1080 screen and a
      /// 960x540 texture, both scales are 0.5, so (800, 600) becomes (400, 300). The texture must
      /// be assigned.
      /// </summary>
      private Vector2 ConvertScreenToRTSpace(Vector2 screenPos, RenderTexture rt)
      {
        float scaleX = (float)rt.width / UnityEngine.Screen.width;
        float scaleY = (float)rt.height / UnityEngine.Screen.height;
        return new Vector2(screenPos.x * scaleX, screenPos.y * scaleY);
      }

      /// <summary>
      /// On a valid hit the hover moves to the hit object and its effect is refreshed. On anything
      /// else a tap may deselect everything, and the hover is then cleared.
      /// </summary>
      void SelectObject()
      {
        if (_raycastCamera == null)
        {
          return;
        }
        // Pointing at UI drops the hover highlight rather than just skipping the frame.
        if (PlanetInputProxy.IsPointerOverUI())
        {
          SwitchesObject(null);
          return;
        }

        Vector2 mousePosInRT = ConvertScreenToRTSpace(PlanetInputProxy.MousePosition, _downScaleRenderTexture);
        Vector3 rayOrg = mousePosInRT;
        Ray ray = _raycastCamera.ScreenPointToRay(rayOrg);
        // A hit counts only inside [min, max] distance and only while hovering is enabled. For
        // example, with max 0 and a far clip plane of 1000 the ray is 1000 long, and a hit 0.5
        // away with min 1 is treated as a miss. Because the selection handlers clear
        // _enableHighlight, hover stops while something is selected.
        if (
            Physics.Raycast(ray, out var raycastHit,
              _maxDistance > 0 ? _maxDistance : _raycastCamera.farClipPlane,
              _layerMask) && Vector3.Distance(raycastHit.point, ray.origin) >= _minDistance && _enableHighlight)
        {
          // hit
          Transform o = raycastHit.collider.transform;
          // Switching only when the transform changes keeps the highlight start and end events
          // from firing every frame on the same object.
          if (o != _currentObject)
          {
            SwitchesObject(o);
          }
          // we got a valid object
          _currentEffect.Refresh(false);
          // Returning here skips the miss path, which clears the hover on every frame without a
          // valid hit.
          return;
        }

        // Keep current selection if no target hit
        // If selectOnClick is true and user clicks on a non-selectable object or on a UI element, we deselect current object
        if (_selectOnClick && !_keepSelection && PlanetInputProxy.GetTap(0) && lastTriggerFrame < Time.frameCount)
        {
          // deselect
          Internal_DeselectAll();
        }

        // Remove decals
        SwitchesObject(null);
      }

      /// <summary>
      /// For example, with max 50 and the camera 60 units from the last hit point, the current
      /// object is unselected. Player selections turn _isAutoDeselect off, so they are exempt.
      /// </summary>
      void DeselectObjectBaseOnLastHitPoint()
      {
        if (_currentGameObject == null || !_isAutoDeselect)
        {
          return;
        }
        if (_raycastCamera == null)
        {
          return;
        }
        if (_maxDistance > 0 && Vector3.Distance(_raycastCamera.transform.position, _lastHitPoint) > _maxDistance)
        {
          UnselectObject(_currentGameObject.transform);
          // Cleared here as well, because UnselectObject does nothing when the effect is not
          // marked selected.
          _currentGameObject = null;
        }
      }

      /// <summary>
      /// Ends the hover on the previous effect, then finds the effect for the new target in this
      /// order. First the object's own component, then a parent effect that includes it, and
      /// otherwise the shared base effect retargeted at it.
      /// </summary>
      void SwitchesObject(Transform newObject)
      {
        if (_currentEffect != null)
        {
          if (_enableHighlight)
          {
            // Restore previous effect
            Highlight(false);
          }
          _currentEffect = null;
        }

        _currentObject = newObject;
        if (newObject == null)
        {
          // no new object
          return;
        }
        HighlightEffect highlightEffect =
            _currentObject.GetComponent<HighlightEffect>();
        if (highlightEffect == null)
        {
          HighlightEffect parentHighlightEffect
              = _currentObject.GetComponentInParent<HighlightEffect>();
          // A parent effect is used only when it covers this child; otherwise the code falls
          // through to the base effect.
          if (parentHighlightEffect != null && parentHighlightEffect.Includes(newObject))
          {
            // parent includes the object
            _currentEffect = parentHighlightEffect;
            if (_enableHighlight)
            {
              Highlight(true);
            }
            return;
          }
        }

        _currentEffect = highlightEffect != null ? highlightEffect : _baseEffect;

        // The shared effect stays enabled only while it is the one in use, so it does not keep
        // outlining an earlier target.
        _baseEffect.enabled = _currentEffect == _baseEffect;
        _currentEffect.SetTarget(_currentObject);
        if (_enableHighlight)
        {
          Highlight(true);
        }

      }

      /// <summary>
      /// Runs the unselect handlers for each entry, and restores and unhighlights an entry only
      /// when no handler vetoes. Vetoed entries are still dropped from the list by Clear.
      /// </summary>
      void Internal_DeselectAll()
      {
        foreach (HighlightEffect h in selectedObjects)
        {
          if (h != null && h.gameObject != null)
          {
            if (OnObjectUnSelected == null || OnObjectUnSelected(h.gameObject))
            {
              h.RestorePreviousHighlightEffectSettings();
              h.isSelected = false;
              h.SetHighlighted(false);
            }
          }
        }
        selectedObjects.Clear();
      }

      /// <summary>
      /// Finds or creates the effect, then computes the new state as forceSelection || !isSelected.
      /// For example, force false with a selected effect gives false (deselect). Force true with a
      /// selected effect gives true, which is no change, so nothing happens.
      /// </summary>
      void ToggleSelection(Transform targetTransform, bool forceSelection)
      {
        HighlightEffect hfx = targetTransform.GetComponent<HighlightEffect>();
        if (hfx == null)
        {
          HighlightEffect parentHfx = targetTransform.GetComponentInParent<HighlightEffect>();
          if (parentHfx != null && parentHfx.Includes(targetTransform))
          {
            // parent includes the object
            hfx = parentHfx;
            // Snapshots the parent's current look so a later deselect can restore it.
            if (hfx.previousSettings == null)
            {
              hfx.previousSettings = ScriptableObject.CreateInstance<HighlightProfile>();
            }
            hfx.previousSettings.Save(hfx);
          }
          else
          {
            // add new effect
            hfx = targetTransform.gameObject.AddComponent<HighlightEffect>();
            hfx.camerasLayerMask = _baseEffect.camerasLayerMask;
            hfx.ignoreObjectVisibility = _baseEffect.ignoreObjectVisibility;
            hfx.previousSettings = ScriptableObject.CreateInstance<HighlightProfile>();
            hfx.previousSettings.Save(_baseEffect);
            hfx.previousSettings.Load(hfx);
          }
        }
        bool isPrevSelected = hfx.isSelected;
        bool newSelectedState = forceSelection || !isPrevSelected;
        if (newSelectedState != isPrevSelected)
        {
          // Under single selection, selecting clears all current selections before the selection
          // handlers run, even if a handler then vetoes this change.
          if (_singleSelection && newSelectedState)
          {
            Internal_DeselectAll();
          }
          if (newSelectedState)
          {
            // A vetoed selection returns before any flag, profile or list change. Under single
            // selection, the earlier deselect-all has still run.
            if (OnObjectSelected != null && !OnObjectSelected(targetTransform.gameObject))
            {
              return;
            }
          }
          else
          {
            if (OnObjectUnSelected != null && !OnObjectUnSelected(targetTransform.gameObject))
            {
              return;
            }

          }
          // From here on, the toggled effect is the one Highlight works on, replacing any hover
          // effect.
          _currentEffect = hfx;
          _currentEffect.isSelected = newSelectedState;
          _baseEffect.enabled = false; // disable base effect if other effects are present in the scene
          if (_currentEffect.isSelected)
          {
            // Save current effect settings
            if (_currentEffect.previousSettings == null)
            {
              _currentEffect.previousSettings = ScriptableObject.CreateInstance<HighlightProfile>();
            }
            // Saves the look before Highlight loads a selection profile, so the Load below can
            // restore it on deselect.
            hfx.previousSettings.Save(hfx);
            if (!selectedObjects.Contains(_currentEffect))
            {
              selectedObjects.Add(_currentEffect);
            }
          }
          else
          {
            if (_currentEffect.previousSettings != null)
            {
              _currentEffect.previousSettings.Load(hfx);
            }
            if (selectedObjects.Contains(_currentEffect))
            {
              selectedObjects.Remove(_currentEffect);
            }
          }
          // On select, this applies the selection profile. On deselect, isSelected is already
          // false, so the effect is simply unhighlighted.
          Highlight(newSelectedState);
        }
      }

      /// <summary>
      /// First notifies listeners, where a start event fires only on an
      /// unhighlighted-to-highlighted change and can abort the call. A selected effect then always
      /// stays lit with a profile chosen by state. Unselected effects follow state, except they are
      /// switched off when select-on-click is on and hovering is disabled.
      /// </summary>
      void Highlight(bool state)
      {
        // API
        if (state)
        {
          if (!_currentEffect.highlighted)
          {
            if (OnObjectHighlightStart != null && _currentEffect.target != null)
            {
              if (!OnObjectHighlightStart(_currentEffect.target.gameObject))
              {
                return;
              }
            }
          }
        }
        else
        {
          if (_currentEffect.highlighted)
          {
            if (OnObjectHighlightEnd != null && _currentEffect.target != null)
            {
              OnObjectHighlightEnd(_currentEffect.target.gameObject);
            }
          }
        }


        if (_selectOnClick || _currentEffect.isSelected)
        {
          if (_currentEffect.isSelected)
          {
            // Profile priority is selected-and-highlighted (when state is true), then selected,
            // then the saved previousSettings. ToggleSelection ensures previousSettings exists
            // before an effect is marked selected.
            if (state && _selectedAndHighlightedProfile != null)
            {
              _selectedAndHighlightedProfile.Load(_currentEffect);
            }
            else if (_selectedProfile != null)
            {
              _selectedProfile.Load(_currentEffect);
            }
            else
            {
              _currentEffect.previousSettings.Load(_currentEffect);
            }
            // An already lit effect only needs its material properties pushed again after the
            // profile load.
            if (_currentEffect.highlighted)
            {
              _currentEffect.UpdateMaterialProperties(false);
            }
            else
            {
              _currentEffect.SetHighlighted(true);
            }
            return;
          }
          else if (!_enableHighlight)
          {
            _currentEffect.SetHighlighted(false);
            return;
          }
        }

        _currentEffect.SetHighlighted(state);
      }


      /// <summary>
      /// Unsubscribes the handlers registered in Start and empties the list without restoring the
      /// look of the effects in it.
      /// </summary>
      protected override void OnDestroy()
      {
        base.OnDestroy();
        
        InitDataBlackBoardVariable(false);

        OnObjectSelected -= OnObjectSelectedAction;
        OnObjectUnSelected -= OnObjectUnSelectedAction;

        selectedObjects.Clear();
      }

      private void InitDataBlackBoardVariable(bool isAdd)
      {
      }

      /// <summary>
      /// The enable toggle is handled before the enabled check so it can turn the manager back on.
      /// Turning it off deselects everything. Unboxing with (bool) throws InvalidCastException for
      /// any other payload type.
      /// </summary>
      protected override void OnExternalEventListener(string eventName, object eventData)
      {
        base.OnExternalEventListener(eventName, eventData);
        if (eventName == "PlanetCollab_OnToggleHighlightManager")
        {
          bool isOnToggle = (bool)eventData;
          _isEnable = isOnToggle;
          if (!_isEnable)
          {
            Internal_DeselectAll();
          }
        }
        // While disabled, every other event is ignored.
        if (!_isEnable)
        {
          return;
        }
        // The cast yields null for tuple or pair payloads, which is why only the Transform-based
        // cases check it.
        Transform eventTransform = eventData as Transform;
        switch (eventName)
        {
          // Forces selection. The distance reference starts at the object's position and is moved
          // to the nearest collider point when a child collider exists.
          case "PlanetCollab_OnSelectObject" :
          {
            if (eventTransform == null)
            {
              return;
            }

            _lastHitPoint = eventTransform.position;
            SetLastHitPointColliderTrigger(eventTransform.GetComponentInChildren<Collider>());
            ToggleSelection(eventTransform, true);
            break;
          }
          case "PlanetCollab_OnToggleObject":
          {
            
            (RaycastHit, Transform)? ret = eventData as (RaycastHit, Transform)?;
            // The payload must be a boxed (RaycastHit, Transform) tuple; anything else is ignored.
            if (!ret.HasValue)
            {
              return;
            }
            // Only acts with select-on-click on. When _toggle is true, force is false and a click
            // flips the state; when it is false, every click selects.
            if (_selectOnClick)
            {
              _lastHitPoint = ret.Value.Item1.point;
              ToggleSelection(ret.Value.Item2, !_toggle);
            }
            break;
          }
          case "PlanetCollab_OnUnselectObject":
          {
            if (eventTransform == null)
            {
              return;
            }
            UnselectObject(eventTransform);
            break;
          }
          // Sets the highlight directly, with no selection state, list change or events.
          case "PlanetCollab_SetGameObjectHighlightEffect":
          {
            (GameObject,bool)? ret = eventData as (GameObject, bool)?;
            if (!ret.HasValue)
            {
              return;
            }
            ToggleHighlight(ret.Value.Item1.transform, ret.Value.Item2);
            break;
          }
          case "PlanetCollab_SetSelectOnClick":
          {
            bool isOn = (bool)eventData;
            _selectOnClick = isOn;
            break;
          }
          case "PlanetCollab_SetEnableHighlight":
          {
            bool isOn = (bool)eventData;
            _enableHighlight = isOn;
            break;
          }
          case "PlanetCollab_SetAutoDisable":
          {
            bool isOn = (bool)eventData;
            _isAutoDeselect = isOn;
            break;
          }
          // Highlights a design object when the local player's detector enters its mesh. The
          // mesh's layer must be in the mask; for example, layer 8 needs bit 1 << 8 = 256 set.
          case "Event_OnDetectableObjectEnter":
          {
            DetectableObjectPair pair = eventData as DetectableObjectPair;
            if (pair == null)
            {
              return;
            }
            MeshCollider meshCollider = pair.detectedCollider.GetComponent<MeshCollider>();
            if (meshCollider == null || (_layerMask.value & (1 << meshCollider.gameObject.layer)) == 0)
            {
              return;
            }
            // 角色特效只对当前角色生效
            PlanetPlayerController player = pair.sourceDetectable.GetComponent<PlanetPlayerController>();
            if (player == null || player.IsPlanetAvatarPaused)
            {
              // NOTE: 当前头像是被停用状态或是当前头像没在地表
              return;
            }
            // A player without a network object passes this check; only one that is known and not
            // owned here is rejected.
            if (player.LocalClientNetworkObject != null && player.LocalClientNetworkObject.IsOwner ==false)
            {
              return;
            }
            // Colliders without a PlanetDesignObject parent are ignored.
            PlanetDesignObject designObject = meshCollider.GetComponentInParent<PlanetDesignObject>();
            if (designObject == null)
            {
              return;
            }
            ToggleHighlight(designObject.transform, true);
            break;
          }
          // Mirrors the enter case with the same filters and turns the highlight off.
          case "Event_OnDetectableObjectExit":
          {
            DetectableObjectPair pair = eventData as DetectableObjectPair;
            if (pair == null)
            {
              return;
            }
            MeshCollider meshCollider = pair.detectedCollider.GetComponent<MeshCollider>();
            if (meshCollider == null || (_layerMask.value & (1 << meshCollider.gameObject.layer)) == 0)
            {
              return;
            }
            // 角色特效只对当前角色生效
            PlanetPlayerController player = pair.sourceDetectable.GetComponent<PlanetPlayerController>();
            if (player == null || player.IsPlanetAvatarPaused)
            {
              // NOTE: 当前头像是被停用状态或是当前头像没在地表
              return;
            }
            if (player.LocalClientNetworkObject != null && player.LocalClientNetworkObject.IsOwner ==false)
            {
              return;
            }
            PlanetDesignObject designObject = meshCollider.GetComponentInParent<PlanetDesignObject>();
            if (designObject == null)
            {
              return;
            }
            ToggleHighlight(designObject.transform, false);
            break;
          }
        }
      }

      /// <summary>
      /// Runs inside ToggleSelection before Highlight, so the profiles set here are the ones
      /// Highlight loads. It never vetoes, and it turns hover off while something is selected.
      /// </summary>
      bool OnObjectSelectedAction(GameObject currentObject)
      {
        PlanetDesignObject designObject = currentObject.GetComponentInParent<PlanetDesignObject>();
        if (designObject != null)
        {
          _selectedProfile =  _desginProfile;
          _selectedAndHighlightedProfile = _desginProfile;
          _externalEventNotifier.NotifyEvent("PlanetCollab_OnPlanetDesignObjectSelected",designObject);
          
          DesignDisplayLOD_Runtime o = currentObject.GetComponentInChildren<DesignDisplayLOD_Runtime>();
          if (o != null)
          {
            // Removing before adding keeps a single subscription when the same object is selected
            // again.
            o.OnLODMeshLoaded -= OnDesignDisplayLODObjectSelectedAction;
            o.OnLODMeshLoaded += OnDesignDisplayLODObjectSelectedAction;
          }
        }
        else
        {
          _selectedProfile =  _playerProfile;
          _selectedAndHighlightedProfile = _playerProfile;
          // Objects without a PlanetDesignObject parent are exempt from distance-based
          // auto-deselect.
          _isAutoDeselect = false;
        }

        _currentGameObject = currentObject;
        _enableHighlight = false;
        return true;
      }
      
      /// <summary>
      /// Reverses the selection handler, restoring hover highlighting and, for objects without a
      /// PlanetDesignObject parent, the design profiles and auto-deselect. It never vetoes.
      /// </summary>
      private bool OnObjectUnSelectedAction(GameObject currentObject)
      {
        PlanetDesignObject designObject = currentObject.GetComponentInParent<PlanetDesignObject>();
        if (designObject != null)
        {
          _externalEventNotifier.NotifyEvent("PlanetCollab_OnPlanetDesignObjectUnSelected",designObject);

          DesignDisplayLOD_Runtime o = currentObject.GetComponentInChildren<DesignDisplayLOD_Runtime>();
          if (o != null)
          {
            o.OnLODMeshLoaded -= OnDesignDisplayLODObjectSelectedAction;
          }
        }
        else
        {
          _selectedProfile =  _desginProfile;
          _selectedAndHighlightedProfile = _desginProfile;
          _isAutoDeselect = true;
        }

        _currentGameObject = null;
        _enableHighlight = true;
        return true;
      }

      /// <summary>
      /// Rebuilds the highlight after a LOD mesh loads, using the object's own effect or else the
      /// nearest parent's.
      /// </summary>
      private void OnDesignDisplayLODObjectSelectedAction(DesignDisplayLOD_Runtime objectTransform)
      {
        HighlightEffect hfx = objectTransform.GetComponent<HighlightEffect>();
        if (hfx == null)
        {
          hfx = objectTransform.GetComponentInParent<HighlightEffect>();
          hfx.Refresh(false);
          return;
        }
        hfx.Refresh(false);
      }
      /// <summary>
      /// Deselects only targets whose own or parent effect is marked selected, then clears any
      /// hover.
      /// </summary>
      public void UnselectObject(Transform targetTransform)
      {
        if (targetTransform == null)
        {
          return;
        }
        HighlightEffect hfx = targetTransform.GetComponent<HighlightEffect>();
        if (hfx == null)
        {
          hfx = targetTransform.GetComponentInParent<HighlightEffect>();
          if (hfx == null)
          {
            // not found / not included
            return;
          }
        }
        if (hfx.isSelected)
        {
          ToggleSelection(targetTransform, false);
          SwitchesObject(null);
        }
      }

      /// <summary>
      /// Lights or unlights a target without touching selection or _currentEffect. A new effect is
      /// added only when the target has a renderer, and it is seeded from the base settings and
      /// rebuilt.
      /// </summary>
      public void ToggleHighlight(Transform targetTransform, bool state)
      {
        if (targetTransform == null)
        {
          return;
        }
        HighlightEffect hfx = targetTransform.GetComponent<HighlightEffect>();
        if (hfx == null)
        {
          HighlightEffect parentHfx = targetTransform.GetComponentInParent<HighlightEffect>();
          if (parentHfx != null && parentHfx.Includes(targetTransform))
          {
            // parent includes the object
            hfx = parentHfx;
          }
          else
          {
            // add new effect
            if (targetTransform.GetComponentInChildren<Renderer>() == null)
            {
              Debug.LogWarning(targetTransform.name + " has no renderers for HighlightEffect.");
              return;
            }
            hfx = targetTransform.gameObject.AddComponent<HighlightEffect>();
            hfx.camerasLayerMask = _baseEffect.camerasLayerMask;
            hfx.ignoreObjectVisibility = _baseEffect.ignoreObjectVisibility;
            hfx.previousSettings = ScriptableObject.CreateInstance<HighlightProfile>();
            hfx.previousSettings.Save(_baseEffect);
            hfx.previousSettings.Load(hfx);
            hfx.Refresh(true);
          }
        }
        // Any other effect in use turns the shared base effect off so that two outlines are not
        // shown.
        if (hfx != _baseEffect)
        {
          _baseEffect.enabled = false; // disable base effect if other effects are present in the scene
        }
        hfx.SetHighlighted(state);
      }
    }
}
