// Stand-in for PicaVoxel.Frame (PicaVoxel): one frame of a voxel volume, a dense array of voxels indexed x + XSize*(y + YSize*z), and its
// chunks (the child "Chunks", a block of the volume's chunk size each) whose meshes are built when the frame updates them.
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
        PicaVoxelPoint chunkSize = new PicaVoxelPoint(16, 16, 16);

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
            DestroyChunks();
            UpdateAllChunks();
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

        public void DestroyChunks()
        {
            var old = gameObject != null ? transform.Find("Chunks") : null;
            if (old != null) DestroyImmediate(old.gameObject);
            chunks = new Chunk[0, 0, 0];
        }

        /// <summary>The chunk objects for the frame's size, made anew when the size has changed or they were destroyed.</summary>
        void MakeChunks()
        {
            if (gameObject == null) return;
            if (ParentVolume != null) chunkSize = new PicaVoxelPoint(ParentVolume.XChunkSize, ParentVolume.YChunkSize, ParentVolume.ZChunkSize);
            int cx = chunkSize.X, cy = chunkSize.Y, cz = chunkSize.Z;
            int nx = (XSize + cx - 1) / cx, ny = (YSize + cy - 1) / cy, nz = (ZSize + cz - 1) / cz;
            if (chunks != null && chunks.GetLength(0) == nx && chunks.GetLength(1) == ny && chunks.GetLength(2) == nz && transform.Find("Chunks") != null) return;
            DestroyChunks();
            var parent = new GameObject("Chunks");
            parent.transform.SetParent(transform, false);
            chunks = new Chunk[nx, ny, nz];
            for (int z = 0; z < nz; z++)
                for (int y = 0; y < ny; y++)
                    for (int x = 0; x < nx; x++)
                    {
                        var go = new GameObject("Chunk (" + x + "," + y + "," + z + ")");
                        go.transform.SetParent(parent.transform, false);
                        if (ParentVolume != null) go.layer = ParentVolume.ChunkLayer;
                        go.AddComponent<MeshFilter>();
                        go.AddComponent<MeshRenderer>().sharedMaterial = ParentVolume != null ? ParentVolume.Material : null;
                        var chunk = go.AddComponent<Chunk>();
                        chunk.ParentFrame = this;
                        chunk.Offset = new PicaVoxelPoint(x * cx, y * cy, z * cz);
                        chunk.XSize = Math.Min(cx, XSize - x * cx); chunk.YSize = Math.Min(cy, YSize - y * cy); chunk.ZSize = Math.Min(cz, ZSize - z * cz);
                        chunk.IsDirty = true;
                        chunks[x, y, z] = chunk;
                    }
        }

        public void SetVoxelAtArrayPosition(int x, int y, int z, Voxel voxel)
        {
            if (Voxels == null || !InBounds(x, y, z)) return;
            // While a stroke is edited, it draws into the editing copy; the volume's voxels stay as they were until it is applied.
            if (isEditingVoxels && EditingVoxels != null) EditingVoxels[Index(x, y, z)] = voxel;
            else Voxels[Index(x, y, z)] = voxel;
            SetChunkAtVoxelPositionDirty(x, y, z);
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

        /// <summary>The step to the neighbour on the named side.</summary>
        static PicaVoxelPoint Step(string direction)
        {
            switch (direction)
            {
                case "right": return new PicaVoxelPoint(1, 0, 0);
                case "left": return new PicaVoxelPoint(-1, 0, 0);
                case "up": return new PicaVoxelPoint(0, 1, 0);
                case "down": return new PicaVoxelPoint(0, -1, 0);
                case "forward": return new PicaVoxelPoint(0, 0, 1);
                default: return new PicaVoxelPoint(0, 0, -1);
            }
        }

        /// <summary>Whether a filled voxel lies next to the one at worldPosition, on the named side.</summary>
        public bool IsVoxelInDirectionOfWorldPosition(Vector3 worldPosition, string direction, Vector3 normal)
        {
            var v = GetVoxelAtArrayPosition(GetVoxelArrayPosition(worldPosition) + Step(direction));
            return v.HasValue && v.Value.Active;
        }

        /// <summary>Whether the voxel next to the one at worldPosition, on the named side, is inside the frame and empty.</summary>
        public bool IsEmptyVoxelInDirectionOfWorldPosition(Vector3 worldPosition, string direction, Vector3 normal = default(Vector3))
        {
            var v = GetVoxelAtArrayPosition(GetVoxelArrayPosition(worldPosition) + Step(direction));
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

        /// <summary>Marks the chunk holding the voxel, and those holding its six neighbours (their faces toward it), for the next update.</summary>
        public void SetChunkAtVoxelPositionDirty(int x, int y, int z) { SetChunkAtVoxelPositionDirty(x, y, z, false); }

        public void SetChunkAtVoxelPositionDirty(int x, int y, int z, bool immediate)
        {
            if (chunks == null) return;
            foreach (var (dx, dy, dz) in new[] { (0, 0, 0), (1, 0, 0), (-1, 0, 0), (0, 1, 0), (0, -1, 0), (0, 0, 1), (0, 0, -1) })
            {
                int cx = (x + dx) / chunkSize.X, cy = (y + dy) / chunkSize.Y, cz = (z + dz) / chunkSize.Z;
                if (!InBounds(x + dx, y + dy, z + dz) || cx >= chunks.GetLength(0) || cy >= chunks.GetLength(1) || cz >= chunks.GetLength(2)) continue;
                if (chunks[cx, cy, cz] != null) chunks[cx, cy, cz].IsDirty = true;
            }
        }

        /// <summary>Rebuilds the meshes of the chunks marked dirty.</summary>
        public void UpdateChunks(bool immediate)
        {
            MakeChunks();
            if (chunks != null) foreach (var chunk in chunks) if (chunk != null && chunk.IsDirty) chunk.GenerateMesh();
            CountPaletteUse();
        }

        public void UpdateAllChunks()
        {
            MakeChunks();
            if (chunks != null) foreach (var chunk in chunks) if (chunk != null) chunk.GenerateMesh();
            CountPaletteUse();
        }

        // The palette slots each frame's voxels use, as it was last updated.
        static readonly Dictionary<Frame, int[]> paletteUse = new Dictionary<Frame, int[]>();

        /// <summary>Sets the palette's ref counts to the voxels of the frames that are left using each slot.</summary>
        void CountPaletteUse()
        {
            var use = new int[256];
            if (Voxels != null) foreach (var v in Voxels) use[v.data]++;
            paletteUse[this] = use;
            foreach (var gone in new List<Frame>(paletteUse.Keys)) if (gone == null) paletteUse.Remove(gone);
            Array.Clear(Volume.PaletteRefCount, 0, Volume.PaletteRefCount.Length);
            foreach (var counts in paletteUse.Values)
                for (int i = 1; i < counts.Length; i++) Volume.PaletteRefCount[i] += counts[i];
        }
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
