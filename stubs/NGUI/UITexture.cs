// Stand-in for NGUI's UITexture (NGUI): keeps the texture, material and UV rect (nothing is drawn).
using UnityEngine;

public class UITexture : UIBasicSprite
{
    [SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);
    [SerializeField] Texture mTexture;
    [SerializeField] Material mMat;
    [SerializeField] Shader mShader;

    public override Texture mainTexture { get { return mTexture != null ? mTexture : (mMat != null ? mMat.mainTexture : null); } set { mTexture = value; } }
    public override Material material { get { return mMat; } set { mMat = value; } }
    public override Shader shader { get { return mShader; } set { mShader = value; } }
    public Rect uvRect { get { return mRect; } set { mRect = value; } }

    /// <summary>
    /// Sets the size straight to the texture's; NGUI also skips tiled types and rounds odd sizes up
    /// to even ones.
    /// </summary>
    public override void MakePixelPerfect()
    {
        var tex = mainTexture;
        if (tex != null) SetDimensions(tex.width, tex.height);
    }
}
