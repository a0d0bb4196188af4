/*
 * Recognized touch gestures: tap, long tap and swipe.
 */
namespace Doozy.Engine.Touchy
{
    public enum GestureType { Tap, LongTap, Swipe }
}
