// Stand-in for PicaVoxel.Helper (PicaVoxel): copying voxel boxes between arrays and finding room for a box.
namespace PicaVoxel
{
    public static class Helper
    {
        static int Index(PicaVoxelPoint size, int x, int y, int z) { return x + size.X * (y + size.Y * z); }

        /// <summary>Copies the voxels of srcBox in src into dstBox in dst (same box size), clipped to both arrays.</summary>
        public static void CopyVoxelsInBox(ref Voxel[] src, ref Voxel[] dst, PicaVoxelBox srcBox, PicaVoxelBox dstBox, PicaVoxelPoint srcSize, PicaVoxelPoint dstSize)
        {
            CopyVoxelsInBox(ref src, ref dst, srcBox, dstBox, srcSize, dstSize, false);
        }

        /// <summary>Copies a whole array into another of the same size (clipped to both).</summary>
        public static void CopyVoxelsInBox(ref Voxel[] src, ref Voxel[] dst, PicaVoxelPoint srcSize, PicaVoxelPoint dstSize, bool onlyActive)
        {
            var box = new PicaVoxelBox(PicaVoxelPoint.zero, srcSize - PicaVoxelPoint.one);
            CopyVoxelsInBox(ref src, ref dst, box, box, srcSize, dstSize, onlyActive);
        }

        /// <summary>As CopyVoxelsInBox; with onlyActive, empty source voxels leave the destination as it is.</summary>
        public static void CopyVoxelsInBox(ref Voxel[] src, ref Voxel[] dst, PicaVoxelBox srcBox, PicaVoxelBox dstBox, PicaVoxelPoint srcSize, PicaVoxelPoint dstSize, bool onlyActive)
        {
            var size = srcBox.GetSize();
            for (int z = 0; z < size.Z; z++)
                for (int y = 0; y < size.Y; y++)
                    for (int x = 0; x < size.X; x++)
                    {
                        int sx = srcBox.BottomLeftFront.X + x, sy = srcBox.BottomLeftFront.Y + y, sz = srcBox.BottomLeftFront.Z + z;
                        int dx = dstBox.BottomLeftFront.X + x, dy = dstBox.BottomLeftFront.Y + y, dz = dstBox.BottomLeftFront.Z + z;
                        if (sx < 0 || sy < 0 || sz < 0 || sx >= srcSize.X || sy >= srcSize.Y || sz >= srcSize.Z) continue;
                        if (dx < 0 || dy < 0 || dz < 0 || dx >= dstSize.X || dy >= dstSize.Y || dz >= dstSize.Z) continue;
                        var v = src[Index(srcSize, sx, sy, sz)];
                        if (onlyActive && !v.Active) continue;
                        dst[Index(dstSize, dx, dy, dz)] = v;
                    }
        }

        /// <summary>An empty box of boxSize in the volume, nearest the middle of the floor (the last z layer: the volume's up is -z); null when none fits.</summary>
        public static PicaVoxelBox GetCentralEmptyBox(ref Voxel[] voxels, PicaVoxelPoint volumeSize, PicaVoxelPoint boxSize)
        {
            if (boxSize.X > volumeSize.X || boxSize.Y > volumeSize.Y || boxSize.Z > volumeSize.Z) return null;
            int cx = (volumeSize.X - boxSize.X) / 2, cy = (volumeSize.Y - boxSize.Y) / 2;
            PicaVoxelBox best = null;
            int bestDistance = int.MaxValue;
            for (int z = volumeSize.Z - boxSize.Z; z >= 0 && best == null; z--)
                for (int y = 0; y + boxSize.Y <= volumeSize.Y; y++)
                    for (int x = 0; x + boxSize.X <= volumeSize.X; x++)
                    {
                        int distance = System.Math.Abs(x - cx) + System.Math.Abs(y - cy);
                        if (distance >= bestDistance || !IsEmpty(voxels, volumeSize, x, y, z, boxSize)) continue;
                        bestDistance = distance;
                        best = new PicaVoxelBox(new PicaVoxelPoint(x, y, z), new PicaVoxelPoint(x + boxSize.X - 1, y + boxSize.Y - 1, z + boxSize.Z - 1));
                    }
            return best;
        }

        static bool IsEmpty(Voxel[] voxels, PicaVoxelPoint volumeSize, int x0, int y0, int z0, PicaVoxelPoint boxSize)
        {
            for (int z = z0; z < z0 + boxSize.Z; z++)
                for (int y = y0; y < y0 + boxSize.Y; y++)
                    for (int x = x0; x < x0 + boxSize.X; x++)
                        if (voxels[Index(volumeSize, x, y, z)].Active) return false;
            return true;
        }
    }
}
