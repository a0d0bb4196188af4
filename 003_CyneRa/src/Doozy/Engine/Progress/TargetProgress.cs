/*
 * Chooses between forward progress and inverse progress as target.
 */
namespace Doozy.Engine.Progress
{
    public enum TargetProgress { Progress, InverseProgress }
}
