// Stand-in for PicaVoxel.Frame (PicaVoxel): one frame of a voxel volume, a dense array of voxels indexed x + XSize*(y + YSize*z); chunk meshes are not built.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace PicaVoxel
{
    public class Frame : MonoBehaviour
    {
        public int XSize = 16;
        public int YSize = 16;
        public int ZSize = 16;

        public Voxel[] Voxels;
        public Voxel[] EditingVoxels;
        public bool isEditingVoxels;
        public byte[] bserializedVoxels;

        public Volume ParentVolume;

        Chunk[,,] chunks;

        public Chunk[,,] GetChunks { get { return chunks; } }

        float VoxelSize { get { return ParentVolume != null ? ParentVolume.VoxelSize : 1f; } }
        Vector3 Pivot { get { return ParentVolume != null ? ParentVolume.Pivot : Vector3.zero; } }

        public int Index(int x, int y, int z) { return x + XSize * (y + YSize * z); }

        public bool InBounds(int x, int y, int z) { return x >= 0 && y >= 0 && z >= 0 && x < XSize && y < YSize && z < ZSize; }

        public void GenerateNewFrame() { GenerateNewFrame(false); }

        public void GenerateNewFrame(bool clear)
        {
            if (clear || Voxels == null || Voxels.Length != XSize * YSize * ZSize)
            {
                Voxels = new Voxel[XSize * YSize * ZSize];
            }
            EditingVoxels = null;
            isEditingVoxels = false;
            chunks = new Chunk[0, 0, 0];
        }

        public void ClearData()
        {
            if (Voxels != null) Array.Clear(Voxels, 0, Voxels.Length);
            if (EditingVoxels != null) Array.Clear(EditingVoxels, 0, EditingVoxels.Length);
        }

        public Voxel? GetVoxelAtArrayPosition(PicaVoxelPoint p) { return GetVoxelAtArrayPosition(p.X, p.Y, p.Z); }
        public Voxel? GetVoxelAtArrayPosition(PicaVoxelPoint p, bool editing) { return GetVoxelAtArrayPosition(p.X, p.Y, p.Z, editing); }

        public Voxel? GetVoxelAtArrayPosition(int x, int y, int z, bool editing = false)
        {
            if (Voxels == null || !InBounds(x, y, z)) return null;
            var source = editing && isEditingVoxels && EditingVoxels != null ? EditingVoxels : Voxels;
            return source[Index(x, y, z)];
        }

        public void SetVoxelAtArrayPosition(PicaVoxelPoint p, Voxel voxel) { SetVoxelAtArrayPosition(p.X, p.Y, p.Z, voxel); }
        public void SetVoxelAtArrayPosition(PicaVoxelPoint p, Voxel voxel, bool updateMesh) { SetVoxelAtArrayPosition(p.X, p.Y, p.Z, voxel); }

        public Voxel? GetVoxelAtWorldPosition(Vector3 worldPosition) { return GetVoxelAtArrayPosition(GetVoxelArrayPosition(worldPosition)); }

        /// <summary>Whether a filled voxel is at the array position.</summary>
        public bool IsVoxelAtArrayPosition(PicaVoxelPoint p)
        {
            var v = GetVoxelAtArrayPosition(p);
            return v.HasValue && v.Value.Active;
        }

        public int GetNumActiveVoxels()
        {
            int n = 0;
            if (Voxels != null) foreach (var v in Voxels) if (v.Active) n++;
            return n;
        }

        /// <summary>The number of filled voxels inside the box.</summary>
        public int GetNumActiveVoxels(PicaVoxelBox box)
        {
            int n = 0;
            for (int z = box.BottomLeftFront.Z; z <= box.TopRightBack.Z; z++)
                for (int y = box.BottomLeftFront.Y; y <= box.TopRightBack.Y; y++)
                    for (int x = box.BottomLeftFront.X; x <= box.TopRightBack.X; x++)
                        if (IsVoxelAtArrayPosition(new PicaVoxelPoint(x, y, z))) n++;
            return n;
        }

        public void DestroyChunks() { chunks = new Chunk[0, 0, 0]; }

        public void SetVoxelAtArrayPosition(int x, int y, int z, Voxel voxel)
        {
            if (Voxels == null || !InBounds(x, y, z)) return;
            // While a stroke is edited, it draws into the editing copy; the volume's voxels stay as they were until it is applied.
            if (isEditingVoxels && EditingVoxels != null) EditingVoxels[Index(x, y, z)] = voxel;
            else Voxels[Index(x, y, z)] = voxel;
        }

        /// <summary>The world position of a voxel's centre.</summary>
        public Vector3 GetVoxelWorldPosition(int x, int y, int z)
        {
            var local = new Vector3((x + 0.5f) * VoxelSize, (y + 0.5f) * VoxelSize, (z + 0.5f) * VoxelSize) - Pivot;
            return gameObject != null ? transform.TransformPoint(local) : local;
        }

        public Vector3 GetVoxelWorldPosition(PicaVoxelPoint p) { return GetVoxelWorldPosition(p.X, p.Y, p.Z); }

        public PicaVoxelPoint GetVoxelArrayPosition(Vector3 worldPosition)
        {
            var local = (gameObject != null ? transform.InverseTransformPoint(worldPosition) : worldPosition) + Pivot;
            return new PicaVoxelPoint(Mathf.FloorToInt(local.x / VoxelSize), Mathf.FloorToInt(local.y / VoxelSize), Mathf.FloorToInt(local.z / VoxelSize));
        }

        /// <summary>Whether a filled voxel lies next to the one at worldPosition, on the named side.</summary>
        public bool IsVoxelInDirectionOfWorldPosition(Vector3 worldPosition, string direction, Vector3 normal)
        {
            var p = GetVoxelArrayPosition(worldPosition);
            PicaVoxelPoint step;
            switch (direction)
            {
                case "right": step = new PicaVoxelPoint(1, 0, 0); break;
                case "left": step = new PicaVoxelPoint(-1, 0, 0); break;
                case "up": step = new PicaVoxelPoint(0, 1, 0); break;
                case "down": step = new PicaVoxelPoint(0, -1, 0); break;
                case "forward": step = new PicaVoxelPoint(0, 0, 1); break;
                default: step = new PicaVoxelPoint(0, 0, -1); break;
            }
            var v = GetVoxelAtArrayPosition(p + step);
            return v.HasValue && v.Value.Active;
        }

        /// <summary>Whether the voxel next to the one at worldPosition, on the named side, is inside the frame and empty.</summary>
        public bool IsEmptyVoxelInDirectionOfWorldPosition(Vector3 worldPosition, string direction, Vector3 normal = default(Vector3))
        {
            var p = GetVoxelArrayPosition(worldPosition);
            PicaVoxelPoint step;
            switch (direction)
            {
                case "right": step = new PicaVoxelPoint(1, 0, 0); break;
                case "left": step = new PicaVoxelPoint(-1, 0, 0); break;
                case "up": step = new PicaVoxelPoint(0, 1, 0); break;
                case "down": step = new PicaVoxelPoint(0, -1, 0); break;
                case "forward": step = new PicaVoxelPoint(0, 0, 1); break;
                default: step = new PicaVoxelPoint(0, 0, -1); break;
            }
            var v = GetVoxelAtArrayPosition(p + step);
            return v.HasValue && !v.Value.Active;
        }

        /// <summary>The array positions of all filled voxels, moved by offset.</summary>
        public HashSet<PicaVoxelPoint> GetAllArrayPositions(PicaVoxelPoint offset)
        {
            var set = new HashSet<PicaVoxelPoint>();
            if (Voxels == null) return set;
            for (int z = 0; z < ZSize; z++)
                for (int y = 0; y < YSize; y++)
                    for (int x = 0; x < XSize; x++)
                        if (Voxels[Index(x, y, z)].Active) set.Add(new PicaVoxelPoint(x + offset.X, y + offset.Y, z + offset.Z));
            return set;
        }

        public bool IsEmpty()
        {
            if (Voxels == null) return true;
            foreach (var v in Voxels) if (v.Active) return false;
            return true;
        }

        /// <summary>The world box around the filled voxels; unchanged when the frame is empty.</summary>
        public void SetBoundsValues(ref Vector3 min, ref Vector3 max)
        {
            bool any = false;
            Vector3 lo = Vector3.zero, hi = Vector3.zero;
            if (Voxels != null)
            {
                for (int z = 0; z < ZSize; z++)
                    for (int y = 0; y < YSize; y++)
                        for (int x = 0; x < XSize; x++)
                        {
                            if (!Voxels[Index(x, y, z)].Active) continue;
                            var c = GetVoxelWorldPosition(x, y, z);
                            var h = Vector3.one * (VoxelSize * 0.5f);
                            if (!any) { lo = c - h; hi = c + h; any = true; }
                            else { lo = Vector3.Min(lo, c - h); hi = Vector3.Max(hi, c + h); }
                        }
            }
            if (any) { min = lo; max = hi; }
        }

        public void SetChunkAtVoxelPositionDirty(int x, int y, int z) { }
        public void SetChunkAtVoxelPositionDirty(int x, int y, int z, bool immediate) { }
        public void UpdateChunks(bool immediate) { }
        public void UpdateAllChunks() { }
        public void GenerateMeshColliders() { }

        /// <summary>Writes the frame into bserializedVoxels: the three sizes, then the gzip of one byte a voxel.</summary>
        public void SaveForSerialize()
        {
            if (Voxels == null) GenerateNewFrame();
            var data = new byte[Voxels.Length];
            for (int i = 0; i < Voxels.Length; i++) data[i] = Voxels[i].data;
            using (var ms = new MemoryStream())
            {
                var w = new BinaryWriter(ms);
                w.Write(XSize); w.Write(YSize); w.Write(ZSize);
                using (var gz = new GZipStream(ms, System.IO.Compression.CompressionLevel.Fastest, true)) gz.Write(data, 0, data.Length);
                bserializedVoxels = ms.ToArray();
            }
        }

        /// <summary>Reads what SaveForSerialize wrote.</summary>
        public void Deserialize(byte[] data)
        {
            if (data == null || data.Length < 12) { GenerateNewFrame(true); return; }
            using (var ms = new MemoryStream(data))
            {
                var r = new BinaryReader(ms);
                XSize = r.ReadInt32(); YSize = r.ReadInt32(); ZSize = r.ReadInt32();
                Voxels = new Voxel[XSize * YSize * ZSize];
                using (var gz = new GZipStream(ms, CompressionMode.Decompress))
                {
                    var buffer = new byte[Voxels.Length];
                    int read = 0, n;
                    while (read < buffer.Length && (n = gz.Read(buffer, read, buffer.Length - read)) > 0) read += n;
                    for (int i = 0; i < Voxels.Length; i++) Voxels[i].data = buffer[i];
                }
            }
            bserializedVoxels = data;
        }

        /// <summary>Colours are palette indices shared by all volumes, so nothing changes.</summary>
        public void AdjustToCurrentPalette() { }
    }
}
