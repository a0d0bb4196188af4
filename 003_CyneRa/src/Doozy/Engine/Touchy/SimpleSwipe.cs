/*
 * Swipe directions with None as the zero default.
 */
namespace Doozy.Engine.Touchy
{
    public enum SimpleSwipe { None, Left, Right, Up, Down }
}
