/*
 * Static UI helpers: one tests whether the pointer is over an object on a named layer, and the
 * other sets a layer on an object and all of its descendants.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CyneRa.Common
{
    public static class UICanvasHelper
    {
        /// <summary>
        /// Checks the selected object first, then raycasts from the mouse position through the
        /// current EventSystem; returns false when no EventSystem exists. An unknown layer name
        /// maps to -1, which matches no object's layer, so the result is then false.
        /// </summary>
        public static bool IsPointerOnUI(string layerName = "UI")
        {
            if (EventSystem.current == null)
                return false;

            var layerMask = LayerMask.NameToLayer(layerName);
 
            if (EventSystem.current.currentSelectedGameObject && EventSystem.current.currentSelectedGameObject.layer == layerMask)
                return true;

            PointerEventData eventData = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition
            };
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, raycastResults);
            foreach (var raycastResult in raycastResults)
            {
                if (raycastResult.gameObject.layer == layerMask)
                    return true;
            }
            return false;
        }
    
        public static void SetGameLayerRecursive(GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            // Recurses depth-first through every child transform, inactive ones included.
            foreach (Transform transform in gameObject.transform)
            {
                SetGameLayerRecursive(transform.gameObject, layer);
            }
        }
    }
}
