// Stand-in for PaintIn3D.P3dHelper (Paint in 3D): the material at a renderer slot. Beside P3dSlot, which calls it.
using UnityEngine;

namespace PaintIn3D
{
	public static class P3dHelper
	{
		/// <summary>The renderer's shared material at index, or null when there is no renderer or no such slot.</summary>
		public static Material GetMaterial(GameObject gameObject, int materialIndex = 0)
		{
			if (gameObject == null) return null;
			var renderer = gameObject.GetComponent<Renderer>();
			if (renderer == null) return null;
			var materials = renderer.sharedMaterials;
			return materialIndex >= 0 && materialIndex < materials.Length ? materials[materialIndex] : null;
		}
	}
}
