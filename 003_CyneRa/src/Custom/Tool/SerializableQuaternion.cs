/*
 * Serializable struct holding a quaternion's four components, with implicit conversions to and
 * from Quaternion so it can be stored and then used in place of one.
 */
using System;
using UnityEngine;

namespace Custom.Tool
{
[Obsolete("Use CyneRa.Common.SerializableQuaternion instead, this script will be removed in the future.")]
[System.Serializable]
public struct SerializableQuaternion
{
    public float x, y, z, w;

    public SerializableQuaternion(float rX, float rY, float rZ, float rW)
    {
        x = rX;
        y = rY;
        z = rZ;
        w = rW;
    }

    public override string ToString()
    {
        return String.Format("[{0}, {1}, {2}, {3}]", x, y, z, w);
    }

    public static implicit operator Quaternion(SerializableQuaternion rValue)
    {
        // Components are copied as they are, with no normalisation, so a stored non-unit
        // quaternion comes back unchanged.
        return new Quaternion(rValue.x, rValue.y, rValue.z, rValue.w);
    }

    public static implicit operator SerializableQuaternion(Quaternion rValue)
    {
        return new SerializableQuaternion(rValue.x, rValue.y, rValue.z, rValue.w);
    }
}
}
