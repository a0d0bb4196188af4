// Stand-in for MoreMountains.Feedbacks.MMScaleShaker (Feel): shakes its object's scale; effects are inert.
namespace MoreMountains.Feedbacks
{
    public class MMScaleShaker : MMShaker
    {
    }
}
