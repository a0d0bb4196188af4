// Stand-in for PicaVoxel.PicaVoxelBox (PicaVoxel): an inclusive box of voxel coordinates, corners ordered min/max.
using System;

namespace PicaVoxel
{
    [Serializable]
    public class PicaVoxelBox
    {
        public PicaVoxelPoint BottomLeftFront = new PicaVoxelPoint();
        public PicaVoxelPoint TopRightBack = new PicaVoxelPoint();

        public PicaVoxelBox() { }

        public PicaVoxelBox(PicaVoxelPoint a, PicaVoxelPoint b)
        {
            BottomLeftFront = new PicaVoxelPoint(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
            TopRightBack = new PicaVoxelPoint(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        }

        public PicaVoxelBox(PicaVoxelBox other) : this(other.BottomLeftFront, other.TopRightBack) { }

        public PicaVoxelBox(int x0, int y0, int z0, int x1, int y1, int z1) : this(new PicaVoxelPoint(x0, y0, z0), new PicaVoxelPoint(x1, y1, z1)) { }

        /// <summary>The number of voxels along each axis.</summary>
        public PicaVoxelPoint GetSize() { return TopRightBack - BottomLeftFront + PicaVoxelPoint.one; }
        public PicaVoxelPoint GetSizeMinusOne() { return TopRightBack - BottomLeftFront; }

        public bool Contains(PicaVoxelPoint p)
        {
            return p.X >= BottomLeftFront.X && p.X <= TopRightBack.X && p.Y >= BottomLeftFront.Y && p.Y <= TopRightBack.Y && p.Z >= BottomLeftFront.Z && p.Z <= TopRightBack.Z;
        }

        public void Encapsulate(PicaVoxelPoint p)
        {
            BottomLeftFront = new PicaVoxelPoint(Math.Min(BottomLeftFront.X, p.X), Math.Min(BottomLeftFront.Y, p.Y), Math.Min(BottomLeftFront.Z, p.Z));
            TopRightBack = new PicaVoxelPoint(Math.Max(TopRightBack.X, p.X), Math.Max(TopRightBack.Y, p.Y), Math.Max(TopRightBack.Z, p.Z));
        }

        public bool Intersects(PicaVoxelBox other)
        {
            return other != null && BottomLeftFront.X <= other.TopRightBack.X && TopRightBack.X >= other.BottomLeftFront.X
                && BottomLeftFront.Y <= other.TopRightBack.Y && TopRightBack.Y >= other.BottomLeftFront.Y
                && BottomLeftFront.Z <= other.TopRightBack.Z && TopRightBack.Z >= other.BottomLeftFront.Z;
        }

        /// <summary>The box moved by an offset.</summary>
        /// <summary>The box grown to hold the point (the project widens a stroke's changed extents so).</summary>
        public static PicaVoxelBox operator +(PicaVoxelBox box, PicaVoxelPoint point) { var grown = new PicaVoxelBox(box); grown.Encapsulate(point); return grown; }
        public static PicaVoxelBox operator -(PicaVoxelBox box, PicaVoxelPoint offset) { return new PicaVoxelBox(box.BottomLeftFront - offset, box.TopRightBack - offset); }

        public override string ToString() { return BottomLeftFront + " - " + TopRightBack; }
    }
}
