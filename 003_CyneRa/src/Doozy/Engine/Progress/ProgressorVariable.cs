/*
 * Selects value, progress or inverse progress from a progressor.
 */
namespace Doozy.Engine.Progress
{
    public enum ProgressorVariable { Value, Progress, InverseProgress }
}
