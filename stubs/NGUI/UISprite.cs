// Stand-in for NGUI's UISprite (NGUI): keeps the sprite name, colours and gradient (nothing is drawn).
using UnityEngine;

public class UISprite : UIBasicSprite
{
    [SerializeField] string mSpriteName;
    public bool applyGradient = false;
    public Color gradientTop = Color.white;
    public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);

    public UnityEngine.Object atlas;

    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
    public bool isValid { get { return !string.IsNullOrEmpty(mSpriteName); } }
}
