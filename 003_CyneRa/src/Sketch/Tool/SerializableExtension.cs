/*
 * Extension methods that convert Unity's Vector2, Vector3 and Matrix4x4 to and from their
 * serializable forms. Converting a null vector back gives the zero vector instead of failing. The
 * matrix methods hand the work to the helper conversions.
 */
using System;
using DataModel;
using Sketch.Helper;
using UnityEngine;

namespace Sketch.Tool
{
    /// <summary>
    /// Each use of this class raises a compiler warning that points callers to the replacement.
    /// </summary>
    [Obsolete("Use CyneRa.Common.SerializableExtension instead, this script will be removed in the future.")]
    public static class SerializableExtension
    {
        public static Vector2 ToVec2(this SerializableVector2 serializedVec2)
        {
            // Missing data reads as the origin, so loaded points with no value end up at (0, 0).
            if (serializedVec2 == null) return Vector2.zero;
            return new Vector2(serializedVec2.x, serializedVec2.y);
        }

        public static SerializableVector2 ToSerializeVec2(this Vector2 vec2)
        {
            return new SerializableVector2(vec2.x, vec2.y);
        }

        public static Vector3 ToVec3(this SerializableVector3 serializedVec3)
        {
            if (serializedVec3 == null) return Vector3.zero;
            return new Vector3(serializedVec3.x, serializedVec3.y, serializedVec3.z);
        }

        public static SerializableVector3 ToSerializeVec3(this Vector3 vec3)
        {
            return new SerializableVector3(vec3.x, vec3.y, vec3.z);
        }

        public static Matrix4x4 ToMatrix4(this SerializableMatrix serializedVMat)
        {
            return serializedVMat.SerializableMatrixToMatrix4x4();
        }

        public static SerializableMatrix ToSerializableMatrix(this Matrix4x4 mat4)
        {
            return mat4.Matrix4x4ToSerializableMatrix();
        }
    }
}
