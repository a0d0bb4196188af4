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
		public RenderTexture Current { get; private set; }

		public void Activate()
		{
			if (Activated) return;
			var source = texture as Texture2D;
			Current = source != null ? new RenderTexture(source.width, source.height, 0) : new RenderTexture(width, height, 0);
			if (source != null) Graphics.Blit(source, Current); else Clear(color);
			var material = slot.FindMaterial(gameObject);
			if (material != null) material.SetTexture(slot.Name, Current);
			Activated = true;
		}

		/// <summary>Fills the working texture with one colour.</summary>
		public void Clear(Color clearColor)
		{
			if (Current == null) return;
			var blank = new Texture2D(Current.width, Current.height);
			var pixels = new Color[Current.width * Current.height];
			for (int i = 0; i < pixels.Length; i++) pixels[i] = clearColor;
			blank.SetPixels(pixels);
			blank.Apply();
			Graphics.Blit(blank, Current);
		}

		/// <summary>Forgets the undo/redo states of the painting (none are kept: painting is not done).</summary>
		public void ClearStates() { }

		/// <summary>Tells the IPaintHandler components on this object and its children that it was painted.</summary>
		public void NotifyOnModified(bool preview)
		{
			foreach (var handler in GetComponentsInChildren<IPaintHandler>()) handler.HandlePaint(this, preview);
		}
	}
}
