/*
 * Serializable struct of four floats that converts implicitly to and from Color, so it can be
 * stored by Unity or .NET serialization and passed wherever a Color is expected.
 */
using System;
using UnityEngine;

namespace Custom.Tool
{
[Obsolete("Use CyneRa.Common.SerializableColor instead, this script will be removed in the future.")]
[System.Serializable]
public struct SerializableColor
{
    public float r, g, b, a;

    public SerializableColor(float rX, float rY, float rZ, float rW)
    {
        r = rX;
        g = rY;
        b = rZ;
        a = rW;
    }

    public override string ToString()
    {
        // Formats opaque red as [1, 0, 0, 1].
        return String.Format("[{0}, {1}, {2}, {3}]", r, g, b, a);
    }

    public static implicit operator Color(SerializableColor rValue)
    {
        return new Color(rValue.r, rValue.g, rValue.b, rValue.a);
    }

    public static implicit operator SerializableColor(Color rValue)
    {
        return new SerializableColor(rValue.r, rValue.g, rValue.b, rValue.a);
    }
}
}
