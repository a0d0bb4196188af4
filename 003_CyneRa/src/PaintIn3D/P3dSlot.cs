/*
 * Names one texture slot on a GameObject as a material index plus a texture property name. The
 * material is looked up through P3dHelper.GetMaterial, and the texture is read from it by property
 * name. Equality operators and the hash code are built from both fields.
 */
using System;
using UnityEngine;

namespace PaintIn3D
{
    [Serializable]
    public struct P3dSlot
    {
        public int Index;
        public string Name;

        public P3dSlot(int newIndex, string newName)
        {
            Index = newIndex;
            Name = newName;
        }

        public Material FindMaterial(GameObject gameObject)
        {
            return P3dHelper.GetMaterial(gameObject, Index);
        }

        public Texture FindTexture(GameObject gameObject)
        {
            var material = P3dHelper.GetMaterial(gameObject, Index);

            // Returns null when no material is found at Index, instead of calling GetTexture.
            if (material != null)
            {
                return material.GetTexture(Name);
            }

            return null;
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Combines both fields with XOR, so slots that are equal under == give the same hash.
            return Index.GetHashCode() ^ Name.GetHashCode();
        }

        public static bool operator ==(P3dSlot lhs, P3dSlot rhs)
        {
            // Two slots match only when both the index and the property name are equal; the names
            // are compared by string value.
            return lhs.Index == rhs.Index && lhs.Name == rhs.Name;
        }

        public static bool operator !=(P3dSlot lhs, P3dSlot rhs)
        {
            return lhs.Index != rhs.Index || lhs.Name != rhs.Name;
        }
    }
}
