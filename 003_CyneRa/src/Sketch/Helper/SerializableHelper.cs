/*
 * Converts between Unity matrices, transforms and the serializable matrix type. The three
 * extractors read a column-major affine matrix: column 3 gives translation, columns 1 and 2 give
 * rotation, and column lengths give scale. DecomposeMatrix and SetTransformFromMatrix combine
 * these extractors. The two conversion methods copy all sixteen entries field by field, and small
 * byte-array and string helpers sit alongside.
 */
using System.Collections;
using DataModel;
using UnityEngine;

namespace Sketch.Helper
{
    public static class SerializableHelper
    {
        /// <summary>
        /// Cached identities. TranslationMatrix copies IdentityMatrix by value because Matrix4x4 is
        /// a struct, so the shared field itself is never changed.
        /// </summary>
        public static readonly Quaternion IdentityQuaternion = Quaternion.identity;
        public static readonly Matrix4x4 IdentityMatrix = Matrix4x4.identity;

        public static Vector3 ExtractTranslationFromMatrix(ref Matrix4x4 matrix)
        {
            return new Vector3(matrix.m03, matrix.m13, matrix.m23);
        }

        public static Quaternion ExtractRotationFromMatrix(ref Matrix4x4 matrix)
        {
            // LookRotation uses only the directions of the z column as forward and the y column as
            // up, so a scaled matrix gives the same rotation as an unscaled one.
            var forward = new Vector3(matrix.m02, matrix.m12, matrix.m22);
            var upwards = new Vector3(matrix.m01, matrix.m11, matrix.m21);
            return Quaternion.LookRotation(forward, upwards);
        }

        public static Vector3 ExtractScaleFromMatrix(ref Matrix4x4 matrix)
        {
            // Each scale is the length of a whole column, so its sign is lost: a mirrored column
            // (-2,0,0,0) gives 2. For an affine matrix the bottom-row entry is zero and adds
            // nothing to the length.
            var scaleX = new Vector4(matrix.m00, matrix.m10, matrix.m20, matrix.m30).magnitude;
            var scaleY = new Vector4(matrix.m01, matrix.m11, matrix.m21, matrix.m31).magnitude;
            var scaleZ = new Vector4(matrix.m02, matrix.m12, matrix.m22, matrix.m32).magnitude;
            return new Vector3(scaleX, scaleY, scaleZ);
        }

        public static void DecomposeMatrix(ref Matrix4x4 matrix, out Vector3 localPosition,
            out Quaternion localRotation, out Vector3 localScale)
        {
            localPosition = ExtractTranslationFromMatrix(ref matrix);
            localRotation = ExtractRotationFromMatrix(ref matrix);
            localScale = ExtractScaleFromMatrix(ref matrix);
        }


        public static void SetTransformFromMatrix(Transform transform, ref Matrix4x4 matrix, bool ignoreScale)
        {
            transform.localPosition = ExtractTranslationFromMatrix(ref matrix);
            transform.localRotation = ExtractRotationFromMatrix(ref matrix);
            // With ignoreScale set, the transform keeps whatever local scale it already had.
            if (!ignoreScale) transform.localScale = ExtractScaleFromMatrix(ref matrix);
        }

        public static Matrix4x4 TranslationMatrix(Vector3 offset)
        {
            var result = IdentityMatrix;
            result.m03 = offset.x;
            result.m13 = offset.y;
            result.m23 = offset.z;
            return result;
        }

        public static Matrix4x4 SerializableMatrixToMatrix4x4(this SerializableMatrix m)
        {
            var resultValue = Matrix4x4.identity;
            resultValue.m00 = m.m00;
            resultValue.m01 = m.m01;
            resultValue.m02 = m.m02;
            resultValue.m03 = m.m03;

            resultValue.m10 = m.m10;
            resultValue.m11 = m.m11;
            resultValue.m12 = m.m12;
            resultValue.m13 = m.m13;

            resultValue.m20 = m.m20;
            resultValue.m21 = m.m21;
            resultValue.m22 = m.m22;
            resultValue.m23 = m.m23;

            resultValue.m30 = m.m30;
            resultValue.m31 = m.m31;
            resultValue.m32 = m.m32;
            resultValue.m33 = m.m33;

            return resultValue;
        }

        public static SerializableMatrix Matrix4x4ToSerializableMatrix(this Matrix4x4 targetMatrix)
        {
            var result = new SerializableMatrix(
                targetMatrix.m00,
                targetMatrix.m01,
                targetMatrix.m02,
                targetMatrix.m03,
                targetMatrix.m10,
                targetMatrix.m11,
                targetMatrix.m12,
                targetMatrix.m13,
                targetMatrix.m20,
                targetMatrix.m21,
                targetMatrix.m22,
                targetMatrix.m23,
                targetMatrix.m30,
                targetMatrix.m31,
                targetMatrix.m32,
                targetMatrix.m33
            );

            // Any zero on the diagonal is stored as float.Epsilon, the smallest positive float, so
            // no diagonal entry is serialized as exactly zero. A matrix with m11 = 0 comes back
            // from SerializableMatrixToMatrix4x4 with m11 = float.Epsilon.
            if (targetMatrix.m00 == 0.0f)
                result.m00 = float.Epsilon;
            if (targetMatrix.m11 == 0.0f)
                result.m11 = float.Epsilon;
            if (targetMatrix.m22 == 0.0f)
                result.m22 = float.Epsilon;
            if (targetMatrix.m33 == 0.0f)
                result.m33 = float.Epsilon;

            return result;
        }

        public static bool ByteArraysEqual(byte[] a1, byte[] a2, bool lengthOnly = false)
        {
            // Lengths are compared first. With lengthOnly set, any two arrays of the same length
            // count as equal; otherwise the bytes are compared one by one in order.
            if (a1.Length != a2.Length) return false;
            if (lengthOnly) return true;
            return StructuralComparisons.StructuralEqualityComparer.Equals(a1, a2);
        }
        
        public static string Left(this string input, int length)
        {
            // The whole string is returned when it is shorter than length: "abc".Left(5) is "abc",
            // while "abcdef".Left(3) is also "abc".
            if (input.Length < length) return input;
            return input.Substring(0, length);
        }
    }
}
