/*
 * Selects value, bounds, progress or inverse progress to drive.
 */
namespace Doozy.Engine.Progress
{
    public enum TargetVariable { Value, MinValue, MaxValue, Progress, InverseProgress }
}
