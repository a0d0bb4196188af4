/*
 * Space passed with TransformType to AxisInfo.Set and TransformTypeContains.
 */
namespace RuntimeGizmos
{
    public enum TransformSpace { Global, Local }
}
