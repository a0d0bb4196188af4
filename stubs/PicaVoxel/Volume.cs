// Stand-in for PicaVoxel.Volume (PicaVoxel, with the project's palette and save format): a voxel volume of frames with a shared palette; edits go to the current frame, whose chunk meshes the updates build.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace PicaVoxel
{
    public class Volume : MonoBehaviour
    {
        public static Color32[] PaletteColors = new Color32[256];
        public static byte[] PaletteMetallic = new byte[256];
        public static byte[] PaletteSmoothness = new byte[256];
        public static int[] PaletteRefCount = new int[256];

        public int XSize = 32;
        public int YSize = 32;
        public int ZSize = 32;
        public int XChunkSize = 16;
        public int YChunkSize = 16;
        public int ZChunkSize = 16;
        public float VoxelSize = 0.1f;
        public Vector3 Pivot = Vector3.zero;
        public int ChunkLayer;
        public MeshingMode MeshingMode = MeshingMode.Greedy;
        public MeshingMode MeshColliderMeshingMode = MeshingMode.Greedy;
        public CollisionMode CollisionMode = CollisionMode.None;
        public bool GenerateMeshColliderSeparately;
        public Material Material;
        public GameObject FramePrefab;
        public List<Frame> Frames = new List<Frame>();
        public int CurrentFrame;

        public Frame GetCurrentFrame()
        {
            if (Frames == null || Frames.Count == 0) return null;
            return Frames[Mathf.Clamp(CurrentFrame, 0, Frames.Count - 1)];
        }

        public void AddFrame(int index)
        {
            GameObject frameObject = FramePrefab != null ? Instantiate(FramePrefab) : new GameObject("Frame");
            frameObject.transform.SetParent(transform, false);
            var frame = frameObject.GetComponent<Frame>() ?? frameObject.AddComponent<Frame>();
            frame.ParentVolume = this;
            frame.XSize = XSize; frame.YSize = YSize; frame.ZSize = ZSize;
            frame.GenerateNewFrame(true);
            Frames.Insert(Mathf.Clamp(index, 0, Frames.Count), frame);
            CurrentFrame = Frames.IndexOf(frame);
            for (int i = 0; i < Frames.Count; i++) Frames[i].name = "Frame " + (i + 1);
        }

        /// <summary>Empties the volume at a new size, keeping one frame.</summary>
        public void CreateNew(int xSize, int ySize, int zSize, bool keepPivot = true)
        {
            XSize = xSize; YSize = ySize; ZSize = zSize;
            if (Frames == null) Frames = new List<Frame>();
            Frames.RemoveAll(f => f == null);
            if (Frames.Count == 0) AddFrame(0);
            foreach (var frame in Frames)
            {
                frame.ParentVolume = this;
                frame.XSize = xSize; frame.YSize = ySize; frame.ZSize = zSize;
                frame.GenerateNewFrame(true);
            }
            CurrentFrame = 0;
        }

        public bool WillWeLoseDataAtNewSize(int xSize, int ySize, int zSize)
        {
            var frame = GetCurrentFrame();
            if (frame == null || frame.Voxels == null) return false;
            for (int z = 0; z < ZSize; z++)
                for (int y = 0; y < YSize; y++)
                    for (int x = 0; x < XSize; x++)
                        if ((x >= xSize || y >= ySize || z >= zSize) && frame.Voxels[frame.Index(x, y, z)].Active) return true;
            return false;
        }

        /// <summary>Resizes the volume, keeping the voxels that still fit.</summary>
        public void SetBounds(int xSize, int ySize, int zSize, bool keepData = true)
        {
            foreach (var frame in Frames)
            {
                var old = frame.Voxels;
                int ox = frame.XSize, oy = frame.YSize, oz = frame.ZSize;
                frame.XSize = xSize; frame.YSize = ySize; frame.ZSize = zSize;
                frame.Voxels = new Voxel[xSize * ySize * zSize];
                if (keepData && old != null)
                    for (int z = 0; z < Math.Min(oz, zSize); z++)
                        for (int y = 0; y < Math.Min(oy, ySize); y++)
                            for (int x = 0; x < Math.Min(ox, xSize); x++)
                                frame.Voxels[frame.Index(x, y, z)] = old[x + ox * (y + oy * z)];
            }
            XSize = xSize; YSize = ySize; ZSize = zSize;
        }

        /// <summary>Resizes the current frame, keeping the blocks that still fit.</summary>
        public void ChangeCurrentFrameSize(int xSize, int ySize, int zSize, bool loading = false) { SetBounds(xSize, ySize, zSize, true); }

        public bool IsEmpty()
        {
            var frame = GetCurrentFrame();
            return frame == null || frame.IsEmpty();
        }

        public bool IsPointOutsideOfFrame(PicaVoxelPoint p)
        {
            return p.X < 0 || p.Y < 0 || p.Z < 0 || p.X >= XSize || p.Y >= YSize || p.Z >= ZSize;
        }

        public PicaVoxelPoint GetVoxelArrayPosition(Vector3 worldPosition)
        {
            var frame = GetCurrentFrame();
            if (frame != null) return frame.GetVoxelArrayPosition(worldPosition);
            var local = transform.InverseTransformPoint(worldPosition) + Pivot;
            return new PicaVoxelPoint(Mathf.FloorToInt(local.x / VoxelSize), Mathf.FloorToInt(local.y / VoxelSize), Mathf.FloorToInt(local.z / VoxelSize));
        }

        /// <summary>The array position of a world point as a vector.</summary>
        public Vector3 GetVoxelPosition(Vector3 worldPosition) { return GetVoxelArrayPosition(worldPosition).ToVector(); }

        public Vector3 GetVoxelWorldPosition(int x, int y, int z)
        {
            var frame = GetCurrentFrame();
            return frame != null ? frame.GetVoxelWorldPosition(x, y, z) : transform.TransformPoint(new Vector3((x + 0.5f) * VoxelSize, (y + 0.5f) * VoxelSize, (z + 0.5f) * VoxelSize) - Pivot);
        }

        public Voxel? GetVoxelAtArrayPosition(PicaVoxelPoint p) { return GetVoxelAtArrayPosition(p.X, p.Y, p.Z); }
        public Voxel? GetVoxelAtArrayPosition(PicaVoxelPoint p, bool editing) { return GetVoxelAtArrayPosition(p.X, p.Y, p.Z, editing); }

        public Voxel? GetVoxelAtArrayPosition(int x, int y, int z, bool editing = false)
        {
            var frame = GetCurrentFrame();
            return frame == null ? null : frame.GetVoxelAtArrayPosition(x, y, z, editing);
        }

        public Voxel? GetVoxelAtWorldPosition(Vector3 worldPosition) { return GetVoxelAtArrayPosition(GetVoxelArrayPosition(worldPosition)); }

        public void SetVoxelAtArrayPosition(PicaVoxelPoint p, Voxel voxel) { SetVoxelAtArrayPosition(p.X, p.Y, p.Z, voxel, true); }
        public void SetVoxelAtArrayPosition(PicaVoxelPoint p, Voxel voxel, bool updateChunks) { SetVoxelAtArrayPosition(p.X, p.Y, p.Z, voxel, updateChunks); }
        public void SetVoxelAtArrayPosition(int x, int y, int z, Voxel voxel) { SetVoxelAtArrayPosition(x, y, z, voxel, true); }

        public void SetVoxelAtArrayPosition(int x, int y, int z, Voxel voxel, bool updateMesh)
        {
            var frame = GetCurrentFrame();
            if (frame != null) frame.SetVoxelAtArrayPosition(x, y, z, voxel);
        }

        /// <summary>Sets the voxel under a world point; false outside the volume.</summary>
        public bool SetVoxelAtWorldPosition(Vector3 worldPosition, Voxel voxel)
        {
            var p = GetVoxelArrayPosition(worldPosition);
            if (IsPointOutsideOfFrame(p)) return false;
            SetVoxelAtArrayPosition(p, voxel);
            return true;
        }

        public void UpdateChunks(bool immediate) { GetCurrentFrame()?.UpdateChunks(immediate); }
        public void UpdateAllChunks() { foreach (var frame in Frames) frame.UpdateAllChunks(); }

        /// <summary>The volume as saved: three size bytes, then the gzip of one byte a voxel.</summary>
        public byte[] SaveForSerialize()
        {
            var frame = GetCurrentFrame();
            var data = new byte[XSize * YSize * ZSize];
            if (frame != null && frame.Voxels != null)
                for (int i = 0; i < data.Length && i < frame.Voxels.Length; i++) data[i] = frame.Voxels[i].data;
            using (var ms = new MemoryStream())
            {
                ms.WriteByte((byte)XSize); ms.WriteByte((byte)YSize); ms.WriteByte((byte)ZSize);
                using (var gz = new GZipStream(ms, System.IO.Compression.CompressionLevel.Fastest, true)) gz.Write(data, 0, data.Length);
                return ms.ToArray();
            }
        }

        /// <summary>Loads what SaveForSerialize wrote (anything after the voxels in the decompressed stream is left for the caller); gives where the voxels end in that stream.</summary>
        public long LoadMainVolume(byte[] bytes)
        {
            int x = bytes[0], y = bytes[1], z = bytes[2];
            CreateNew(x, y, z);
            var frame = GetCurrentFrame();
            int count = x * y * z;
            using (var ms = new MemoryStream(bytes, 3, bytes.Length - 3))
            using (var gz = new GZipStream(ms, CompressionMode.Decompress))
            {
                var buffer = new byte[count];
                int read = 0, n;
                while (read < count && (n = gz.Read(buffer, read, count - read)) > 0) read += n;
                for (int i = 0; i < count; i++) frame.Voxels[i].data = buffer[i];
            }
            frame.UpdateAllChunks();
            return count;
        }
    }
}
