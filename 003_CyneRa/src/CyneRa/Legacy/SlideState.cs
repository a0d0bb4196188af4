/*
 * Hidden is zero. The sliding states sit between hidden and showing.
 */
namespace CyneRa.Legacy
{
    //general-purpose slider states
    public enum SlideState
    {
        Hidden,
        SlidingIn,
        Showing,
        SlidingOut
    }
}
