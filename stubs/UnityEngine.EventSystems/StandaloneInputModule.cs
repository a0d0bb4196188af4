// Stand-in for UnityEngine.EventSystems.StandaloneInputModule (Unity UI): each frame updates the pointer data (position, delta, object under it) of the
// touches, or of the mouse when no finger is down. UI events themselves come from the Player's input lines, not from this module.
namespace UnityEngine.EventSystems
{
    public class StandaloneInputModule : PointerInputModule
    {
        public override void Process()
        {
            var touches = Input.touches;
            foreach (var touch in touches)
            {
                var data = UpdatePointerData(touch.fingerId, touch.position);
                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) RemovePointerData(data);
            }
            if (touches.Length == 0 && Input.mousePresent) UpdatePointerData(kMouseLeftId, Input.mousePosition);
        }
    }
}
