// Stand-in for NGUI's UI2DSprite (NGUI): a widget showing a Unity Sprite; keeps the sprite set.
using UnityEngine;

public class UI2DSprite : UIBasicSprite
{
    public Sprite sprite2D { get; set; }
}
