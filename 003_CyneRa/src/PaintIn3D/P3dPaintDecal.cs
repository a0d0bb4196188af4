// Stand-in for PaintIn3D.P3dPaintDecal (Paint in 3D): a decal brush; keeps its radius, colour and texture (painting is not done).
using UnityEngine;

namespace PaintIn3D
{
	public class P3dPaintDecal : MonoBehaviour
	{
		[SerializeField] private float radius = 0.1f;
		[SerializeField] private Color color = Color.white;
		[SerializeField] private Texture texture;

		public float Radius { set { radius = value; } get { return radius; } }
		public Color Color { set { color = value; } get { return color; } }
		public Texture Texture { set { texture = value; } get { return texture; } }
	}
}
