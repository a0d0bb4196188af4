/*
 * Delegate for selection handlers that take a GameObject and return a bool.
 */
using UnityEngine;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    public delegate bool OnObjectSelectionEvent(GameObject targetObject);
}
