// Stand-in for PaintIn3D.P3dPaintSphere (Paint in 3D): a round brush; keeps its radius and colour (painting is not done).
using UnityEngine;

namespace PaintIn3D
{
	public class P3dPaintSphere : MonoBehaviour
	{
		[SerializeField] private float radius = 0.1f;
		[SerializeField] private Color color = Color.white;

		public float Radius { set { radius = value; } get { return radius; } }
		public Color Color { set { color = value; } get { return color; } }
	}
}
