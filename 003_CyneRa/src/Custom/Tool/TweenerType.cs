/*
 * FadeAndMove is its own value, not a bitwise combination of flags.
 */
namespace Custom.Tool
{
    public enum TweenerType { None, Fade, Move, FadeAndMove }
}
