// Stand-in for PicaVoxel.PicaVoxelPoint (PicaVoxel): an integer voxel coordinate; a class with value equality (the project compares it to null).
using System;
using UnityEngine;

namespace PicaVoxel
{
    [Serializable]
    public class PicaVoxelPoint : IEquatable<PicaVoxelPoint>
    {
        public int X;
        public int Y;
        public int Z;

        public static PicaVoxelPoint zero { get { return new PicaVoxelPoint(0, 0, 0); } }
        public static PicaVoxelPoint one { get { return new PicaVoxelPoint(1, 1, 1); } }

        public PicaVoxelPoint() { }
        public PicaVoxelPoint(int x, int y, int z) { X = x; Y = y; Z = z; }
        public PicaVoxelPoint(Vector3 v) { X = (int)v.x; Y = (int)v.y; Z = (int)v.z; }
        public PicaVoxelPoint(PicaVoxelPoint p) { X = p.X; Y = p.Y; Z = p.Z; }

        public Vector3 ToVector() { return new Vector3(X, Y, Z); }

        public static PicaVoxelPoint operator +(PicaVoxelPoint a, PicaVoxelPoint b) { return new PicaVoxelPoint(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static PicaVoxelPoint operator -(PicaVoxelPoint a, PicaVoxelPoint b) { return new PicaVoxelPoint(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static PicaVoxelPoint operator *(PicaVoxelPoint a, int s) { return new PicaVoxelPoint(a.X * s, a.Y * s, a.Z * s); }

        public static bool operator ==(PicaVoxelPoint a, PicaVoxelPoint b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(PicaVoxelPoint a, PicaVoxelPoint b) { return !(a == b); }

        public bool Equals(PicaVoxelPoint other) { return this == other; }
        public override bool Equals(object obj) { return obj is PicaVoxelPoint p && this == p; }
        public override int GetHashCode() { return (X * 73856093) ^ (Y * 19349663) ^ (Z * 83492791); }
        public override string ToString() { return "(" + X + ", " + Y + ", " + Z + ")"; }
    }
}
