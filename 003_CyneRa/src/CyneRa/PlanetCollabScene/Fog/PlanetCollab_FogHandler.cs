/*
 * Applies fog presets to a Space Graphics Toolkit atmosphere and the main camera in response to
 * two external events. A setup event carries a preset index and a base colour: the colour is
 * written first, then the same path used by the plain setting-change event, which carries only an
 * index, copies the preset's radii, softness and far clip plane. Each preset then decides whether
 * its full colour or only its alpha is applied.
 */
using System.Collections.Generic;
using Custom.PriorityEventService;
using SpaceGraphicsToolkit;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.Fog
{
    public class PlanetCollab_FogHandler : PlanetCollabEventBehaviour
    {
        [SerializeField] private Camera _mainCam;
        [SerializeField] private SgtAtmosphere _atmosphere;
        [SerializeField] private List<PlanetCollab_FogDataScriptableObject> fogPresets;
        
        protected override void OnExternalEventListener(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName)) return;
            switch (eventName)
            {
                case "PlanetCollab_FogSettingChange":
                    // eventData must be a boxed int, since any other type throws
                    // InvalidCastException, and the value indexes fogPresets directly.
                    HandleFogChange((int)eventData);
                    break;
                case "PlanetCollab_FogSetUp":
                    var i = eventData as CustomEventData;
                    // If eventData is not a CustomEventData, i is null and reading it throws;
                    // GenericData must hold a boxed Color.
                    HandleFogSetup(i.CustomIntData, (Color)i.GenericData);
                    break;
            }
        }

        #region FOGSETUP
        private void HandleFogSetup(int mode, Color color)
        {
            // The colour is set before the preset is applied, so a preset without debugChangeColor
            // keeps this RGB and swaps in only its own alpha.
            _atmosphere.Color = color;
            HandleFogChange(mode);
        }
        private void HandleFogChange(int i)
        {
            // No bounds check is made, so an index outside fogPresets throws
            // ArgumentOutOfRangeException.
            _atmosphere.InnerMeshRadius = fogPresets[i].innerMeshRadius;
            _atmosphere.OuterMeshRadius = fogPresets[i].outerMeshRadius;
            _atmosphere.OuterSoftness = fogPresets[i].outerSoftness;
            _atmosphere.InnerMeshRadius = fogPresets[i].innerMeshRadius;
            _mainCam.farClipPlane = fogPresets[i].cameraFarClipPlane;

            
            if (fogPresets[i].debugChangeColor)
            {
               
                _atmosphere.Color = fogPresets[i].fogColor;
            }
            else
            {
                // Example: an atmosphere colour of (1, 0.5, 0.2, 1) with a preset alpha of 0.3
                // becomes (1, 0.5, 0.2, 0.3).
                _atmosphere.Color = new Color(_atmosphere.Color.r,_atmosphere.Color.g,_atmosphere.Color.b,fogPresets[i].fogColor.a);
            }
        }
        #endregion
   
    }
}
