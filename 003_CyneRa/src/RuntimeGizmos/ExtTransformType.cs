/*
 * Tells whether a gizmo mode covers a given transform type: an exact match always does, and All
 * covers Move and Rotate, and Scale only in local space.
 */
namespace RuntimeGizmos
{
    public static class ExtTransformType
    {
        public static bool TransformTypeContains(this TransformType mainType, TransformType type, TransformSpace space)
        {
            if (type == mainType)
                return true;
            if (mainType != TransformType.All)
                return false;

            switch (type)
            {
                case TransformType.Move:
                case TransformType.Rotate:
                    return true;
                // In any other space, All does not include Scale.
                case TransformType.Scale when space == TransformSpace.Local:
                    return true;
                default:
                    return false;
            }
        }
    }
}
