using CyneRa.Legacy;
using DataModel;

namespace CyneRa.Common
{
    /// <summary>
    /// Scores how heavy a design is to display, by shape kind: a plain shape costs least, a text
    /// shape (built from glyphs), a drawn shape (its own sketch surface mesh) and a boolean shape
    /// (built by a CSG operation) cost more. The total is what the planet compares with its
    /// complexity threshold (5000 by default).
    /// </summary>
    public static class DesignComplexityHelper
    {
        public const int NormalShapeWeight = 10;
        public const int TextShapeWeight = 30;
        public const int DrawnShapeWeight = 50;
        public const int BooleanShapeWeight = 100;

        /// <summary>False when there is no design or no shape data to score.</summary>
        public static bool CalculateDesignComplexity(in DesignInfo design, out DesignComplexityInfo result)
        {
            result = null;
            if (design == null || design.shapeList == null) return false;

            result = new DesignComplexityInfo { designId = design.globalUID };
            foreach (var shape in design.shapeList)
            {
                var shapeBase = shape?.modelBase;
                if (shapeBase == null) continue;

                if (IsBooleanShape(shapeBase))
                    result.booleanShapeScore += BooleanShapeWeight;
                else if (shapeBase.isText)
                    result.textShapeScore += TextShapeWeight;
                else if (!string.IsNullOrEmpty(shapeBase.meshUID) && design.SketchSurfaceMeshes != null
                         && design.SketchSurfaceMeshes.ContainsKey(shapeBase.meshUID))
                    result.drawnShapeScore += DrawnShapeWeight;
                else
                    result.normalShapeScore += NormalShapeWeight;
            }

            result.totalScore = result.normalShapeScore + result.textShapeScore + result.drawnShapeScore + result.booleanShapeScore;
            return true;
        }

        private static bool IsBooleanShape(DataModelShapeBase shapeBase)
        {
            if (shapeBase.wasMergedByBoolean) return true;
            if (shapeBase.createdByShapes != null && shapeBase.createdByShapes.Count > 0) return true;
            return shapeBase.modifiers != null
                   && (shapeBase.modifiers.Contains(ModifierType.Intersect) || shapeBase.modifiers.Contains(ModifierType.Subtract));
        }
    }
}
