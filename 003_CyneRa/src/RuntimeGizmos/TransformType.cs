/*
 * Kinds of transform a gizmo offers; All names the combined set.
 */
namespace RuntimeGizmos
{
    public enum TransformType { Move, Rotate, Scale, All }
}
