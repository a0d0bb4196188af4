// Stand-in for PicaVoxel.Voxel (PicaVoxel): one voxel; data 0 is empty, any other value is the palette index of a filled voxel.
using System;

namespace PicaVoxel
{
    [Serializable]
    public struct Voxel
    {
        public byte data;

        public Voxel(byte data) { this.data = data; }

        /// <summary>The same byte as data (the field's other name).</summary>
        public byte _data { get { return data; } set { data = value; } }

        public bool Active { get { return data != 0; } }
        public VoxelState State { get { return data != 0 ? VoxelState.Active : VoxelState.Inactive; } set { if (value != VoxelState.Active) data = 0; else if (data == 0) data = 1; } }
    }
}
