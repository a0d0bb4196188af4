/*
 * Float-only structs that mirror Unity's Vector3 and Quaternion, so positions and rotations can be
 * marked serializable and written field by field by the network writers. Implicit conversions in
 * both directions let them be assigned to and from the Unity types without casts. The empty
 * FN_SerializableDatas class holds nothing.
 */
using System;
using UnityEngine;

namespace CyneRa.FishNetModule.Common
{
    public class FN_SerializableDatas
    {

    }

    /// <summary>
    /// Serializable border data to converted to Vector3 when needed for logging.
    /// </summary>
    [System.Serializable]
    public struct SerializableVector3
    {
        public float x;
        public float y;
        public float z;

        /// <summary>
        /// Stores the three components as given, with no rounding or normalization.
        /// </summary>
        public SerializableVector3(float rX, float rY, float rZ)
        {
            this.x = rX;
            this.y = rY;
            this.z = rZ;
        }

        /// <summary>
        /// String.Format uses the current culture, so decimal separators can differ by machine; (1,
        /// 2.5, 0) gives "[1, 2.5, 0]" where the separator is a dot.
        /// </summary>
        override public string ToString()
        {
            return String.Format("[{0}, {1}, {2}]", x, y, z);
        }

        /// <summary>
        /// Component-wise copy; converting back and forth returns the same values.
        /// </summary>
        public static implicit operator Vector3(SerializableVector3 rValue)
        {
            return new Vector3(rValue.x, rValue.y, rValue.z);
        }

        public static implicit operator SerializableVector3(Vector3 rValue)
        {
            return new SerializableVector3(rValue.x, rValue.y, rValue.z);
        }
    }

    /// <summary>
    /// Serializable border data to converted to Quaternion when needed for logging.
    /// </summary>
    [System.Serializable]
    public struct SerializableQuaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public SerializableQuaternion(float rX, float rY, float rZ, float rW)
        {
            this.x = rX;
            this.y = rY;
            this.z = rZ;
            this.w = rW;
        }

        override public string ToString()
        {
            return String.Format("[{0}, {1}, {2}, {3}]", x, y, z, w);
        }

        /// <summary>
        /// Components are copied as they are, so a non-unit quaternion stays non-unit.
        /// </summary>
        public static implicit operator Quaternion(SerializableQuaternion rValue)
        {
            return new Quaternion(rValue.x, rValue.y, rValue.z, rValue.w);
        }

        public static implicit operator SerializableQuaternion(Quaternion rValue)
        {
            return new SerializableQuaternion(rValue.x, rValue.y, rValue.z, rValue.w);
        }
    }
}
