// Stand-in for TrailsFX.TrailStyle (Trails FX): how a trail is drawn.
namespace TrailsFX
{
    public enum TrailStyle
    {
        Color,
        TextureStamp,
        Clone,
        Outline,
        SpaceDistortion,
        Dash
    }
}
