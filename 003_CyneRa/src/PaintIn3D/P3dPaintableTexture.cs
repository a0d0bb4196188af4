// Stand-in for PaintIn3D.P3dPaintableTexture (Paint in 3D): the texture of a material slot to paint on; Activate makes its working texture (the slot's Texture, or a blank of Color). Painting itself is not done; each paint is handed to the IPaintHandler components beside or under it.
using UnityEngine;

namespace PaintIn3D
{
	public class P3dPaintableTexture : P3dLinkedBehaviour<P3dPaintableTexture>
	{
		[SerializeField] private P3dSlot slot = new P3dSlot(0, "_MainTex");
		[SerializeField] private Texture texture;
		[SerializeField] private Color color = Color.white;
		[SerializeField] private int width = 512;
		[SerializeField] private int height = 512;

		public P3dSlot Slot { set { slot = value; } get { return slot; } }
		public Texture Texture { set { texture = value; } get { return texture; } }
		public Color Color { set { color = value; } get { return color; } }

		public bool Activated { get; private set; }
		public Texture Current { get; private set; }

		public void Activate()
		{
			if (Activated) return;
			if (texture != null)
			{
				Current = texture;
			}
			else
			{
				var blank = new Texture2D(width, height);
				var pixels = new Color[width * height];
				for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
				blank.SetPixels(pixels);
				blank.Apply();
				Current = blank;
			}
			var material = slot.FindMaterial(gameObject);
			if (material != null) material.SetTexture(slot.Name, Current);
			Activated = true;
		}

		/// <summary>Tells the IPaintHandler components on this object and its children that it was painted.</summary>
		public void NotifyOnModified(bool preview)
		{
			foreach (var handler in GetComponentsInChildren<IPaintHandler>()) handler.HandlePaint(this, preview);
		}
	}
}
