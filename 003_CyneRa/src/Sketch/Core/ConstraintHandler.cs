/*
 * Defines serializable constraint records for sketch points: a base holding the constraint type
 * and value, a point variant with source and referenced point IDs plus a position vector, and an
 * angle variant with the three point IDs of the angle. They hold data only and contain no solving
 * logic.
 */
using System;
using Sketch.Tool;
using UnityEngine;

namespace Sketch.Core
{
    [Serializable]
    public class ConstraintGeneric
    {
        public PointConstraintType ConstraintType { get; set; }
        public float ConstraintValue { get; set; }
    }

    [Serializable]
    public class PointConstraint : ConstraintGeneric
    {
        public string SourcePointId { get; set; }
        public string ReferencedPointId { get; set; }
        public DataModel.SerializableVector2 ConstraintPosVector { get; set; }

        public PointConstraint(PointConstraintType type,
            string sourcePointId,
            string refPointId,
            float value,
            Vector2 posVec)
        {
            ConstraintType = type;
            SourcePointId = sourcePointId;
            ReferencedPointId = refPointId;
            ConstraintValue = value;
            // The Unity Vector2 is converted so the record stores only the serializable vector
            // type.
            ConstraintPosVector = posVec.ToSerializeVec2();
        }
    }

    [Serializable]
    public class AngleConstraint : ConstraintGeneric
    {
        public string refAngleLeftPointId;
        public string refAngleRightPointId;
        public string refAngleSourcePointId;

        public AngleConstraint(PointConstraintType type,
            string refLeft,
            string refRight,
            string refSource,
            float value)
        {
            ConstraintType = type;
            refAngleLeftPointId = refLeft;
            refAngleRightPointId = refRight;
            refAngleSourcePointId = refSource;
            ConstraintValue = value;
        }
    }
}
