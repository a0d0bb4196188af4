/*
 * Contract for a time-driven camera effect that is updated with the current and maximum time and
 * can be reset.
 */
namespace CyneRa.Common.CameraEffect
{
    public interface ICameraEffect
    {
        void UpdateEffect(float currentTime, float maxTime);

        void ResetEffect();
    }
}
