/*
 * Provides serializable mirrors of Unity's Color and Quaternion, plus conversions between Unity
 * vectors and the SerializableVector types and between StableEdgeHandle or FaceAnchor and their
 * proto forms. Color and quaternion convert implicitly in both directions, and the vector and edge
 * conversions are extension methods. Writing an edge handle stores only its endpoints, faces,
 * indices and schema version; reading it back rebuilds the midpoint, length and direction from the
 * endpoints.
 */
using GardaZo.DataStructures;
using System.Collections.Generic;
using System.Linq;
using DataModel;
using UnityEngine;

namespace CyneRa.Common
{
    [System.Serializable]
    public struct SerializableColor
    {
        public float r;
        public float g;
        public float b;
        public float a;

        /// <summary>
        /// The four arguments map in order to r, g, b and a.
        /// </summary>
        public SerializableColor(float rX, float rY, float rZ, float rW)
        {
            r = rX;
            g = rY;
            b = rZ;
            a = rW;
        }

        public override string ToString()
        {
            // Bracketed and separated by a comma and a space, for example [1, 0, 0, 1].
            return $"[{r}, {g}, {b}, {a}]";
        }

        public static implicit operator Color(SerializableColor rValue)
        {
            return new Color(rValue.r, rValue.g, rValue.b, rValue.a);
        }

        public static implicit operator SerializableColor(Color rValue)
        {
            return new SerializableColor(rValue.r, rValue.g,  rValue.b, rValue.a);
        }
    }

    [System.Serializable]
    public struct SerializableQuaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public SerializableQuaternion(float rX, float rY, float rZ, float rW)
        {
            x = rX;
            y = rY;
            z = rZ;
            w = rW;
        }

        public override string ToString()
        {
            // Comma-separated with no brackets, unlike SerializableColor's format. Numbers use the
            // invariant culture, as the transform reader (PlanetCollabSocialReplyHelper) parses them.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3}", x, y, z, w);
        }

        /// <summary>
        /// A non-unit stored value yields a non-unit Quaternion, because nothing is normalized
        /// here.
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
    
    /// <summary>
    /// Component-wise copies between Unity vectors and their serializable counterparts, plus text
    /// forms of the serializable vectors.
    /// </summary>
    public static class SerializableExtension
    {
        public static Vector2 ToVec2(this SerializableVector2 serializedVec2)
        {
            return new Vector2(serializedVec2.x, serializedVec2.y);
        }

        public static SerializableVector2 ToSerializeVec2(this Vector2 vec2)
        {
            return new SerializableVector2(vec2.x, vec2.y);
        }
        
        public static Vector3 ToVec3(this SerializableVector3 serializedVec3)
        {
            return new Vector3(serializedVec3.x, serializedVec3.y, serializedVec3.z);
        }

        public static SerializableVector3 ToSerializeVec3(this Vector3 vec3)
        {
            return new SerializableVector3(vec3.x, vec3.y, vec3.z);
        }
        
        public static string ToValueString(this SerializableVector3 serializedVec3)
        {
            // Comma-separated with no spaces, for example "1,2.5,0". Numbers use the invariant
            // culture, as the reader (PlanetCollabSocialReplyHelper) parses them.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", serializedVec3.x, serializedVec3.y, serializedVec3.z);
        }

        public static string ToValueString(this SerializableVector2 serializedVec2)
        {
            return $"{serializedVec2.x},{serializedVec2.y}";
        }
    }
    
    public static class StableEdgeHandleProtoConverter
    {
        /// <summary>
        /// Midpoint, Length and Direction are not written; ToHandle rebuilds them from the two
        /// endpoints.
        /// </summary>
        public static StableEdgeHandleProto ToProto(this StableEdgeHandle h) => new StableEdgeHandleProto
        {
            schemaVersion = h.SchemaVersion,
            positionA = h.PositionA.ToSerializeVec3(),
            positionB = h.PositionB.ToSerializeVec3(),
            faceLeft = h.FaceLeft.ToProto(),
            faceRight = h.FaceRight.ToProto(),
            originalIndexA = h.OriginalIndexA,
            originalIndexB = h.OriginalIndexB,
        };

        public static StableEdgeHandle ToHandle(this StableEdgeHandleProto p)
        {
            var a = p.positionA.ToVec3();
            var b = p.positionB.ToVec3();
            // Example: A=(0,0,0) and B=(3,4,0) give a delta of (3,4,0), a length of 5, a midpoint
            // of (1.5,2,0) and a direction of (0.6,0.8,0).
            var delta = b - a;
            float len = delta.magnitude;
            // Coincident endpoints give length 0, and the direction falls back to the zero vector
            // instead of dividing by zero. A stored schemaVersion of 0 is read as 1, while any
            // other value is kept.
            return new StableEdgeHandle
            {
                PositionA = a,
                PositionB = b,
                Midpoint = (a + b) * 0.5f,
                Length = len,
                Direction = len > 0f ? delta / len : Vector3.zero,
                FaceLeft = p.faceLeft.ToAnchor(),
                FaceRight = p.faceRight.ToAnchor(),
                OriginalIndexA = p.originalIndexA,
                OriginalIndexB = p.originalIndexB,
                SchemaVersion = p.schemaVersion == 0 ? 1u : p.schemaVersion,
            };
        }

        /// <summary>
        /// Converts the whole sequence at once into a new list; a null sequence throws from LINQ's
        /// Select.
        /// </summary>
        public static List<StableEdgeHandleProto> ToProtoList(this IEnumerable<StableEdgeHandle> handles) =>
            handles.Select(h => h.ToProto()).ToList();

        /// <summary>
        /// Converts the whole sequence at once into a new array; a null sequence throws from LINQ's
        /// Select.
        /// </summary>
        public static StableEdgeHandle[] ToHandleArray(this IEnumerable<StableEdgeHandleProto> protos) =>
            protos.Select(p => p.ToHandle()).ToArray();

        public static FaceAnchorProto ToProto(this FaceAnchor a)
        {
            // A null anchor becomes the NullAnchor proto, and its centroid and normal are not
            // copied.
            if (a.IsNull) return FaceAnchorProto.NullAnchor();
            return new FaceAnchorProto
            {
                centroid = a.Centroid.ToSerializeVec3(),
                normal = a.Normal.ToSerializeVec3(),
                vertexCount = a.VertexCount,
                isNull = false
            };
        }

        public static FaceAnchor ToAnchor(this FaceAnchorProto p)
        {
            // A null proto or one flagged isNull becomes FaceAnchor.Null; a missing centroid or
            // normal becomes the zero vector instead of throwing.
            if (p == null || p.isNull) return FaceAnchor.Null;
            return new FaceAnchor
            {
                Centroid = p.centroid != null ? p.centroid.ToVec3() : Vector3.zero,
                Normal = p.normal != null ? p.normal.ToVec3() : Vector3.zero,
                VertexCount = p.vertexCount,
                IsNull = false,
            };
        }
    }
}
