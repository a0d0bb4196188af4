// Stand-in for PaintIn3D.P3dPaintable (Paint in 3D): marks an object whose renderer can be painted.
using UnityEngine;

namespace PaintIn3D
{
	public class P3dPaintable : MonoBehaviour
	{
	}
}
