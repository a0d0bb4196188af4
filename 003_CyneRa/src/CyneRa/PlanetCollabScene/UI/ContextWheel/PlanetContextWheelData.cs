/*
 * Asset type for planet context-wheel data, adding nothing to the generic data beyond a
 * Create-menu entry.
 */
using Custom.ContextWheel;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI.ContextWheel
{
	[CreateAssetMenu(fileName = "PlanetContextWheelData", menuName = "CustomContextWheel/DataContainer/PlanetContextWheelData", order = 1)]
	public class PlanetContextWheelData : GenericContextWeelData
	{
	}
}
