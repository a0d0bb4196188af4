/*
 * Protobuf contracts for voxel box edits and their undo history. Integer points form axis-aligned
 * boxes, and each voxel is a single byte. An edited box bundles two boxes with its voxel array,
 * its chosen points and three palette arrays. DataModelBlockerUndoData keeps edited boxes as an
 * ordered list of steps. The typed atom record is not referenced by the other types here.
 */
using System.Collections.Generic;

namespace DataModel
{
    [ProtoBuf.ProtoContract()]
    public class DataModelIntVector3
    {
        [ProtoBuf.ProtoMember(1)]
        public int x;
        [ProtoBuf.ProtoMember(2)]
        public int y;
        [ProtoBuf.ProtoMember(3)]
        public int z;

        public DataModelIntVector3()
        {
            // The fields already start at zero, so this only makes the empty point explicit.
            // protobuf-net also relies on a parameterless constructor to create instances when it
            // reads a message.
            this.x = this.y = this.z = 0;
        }

        public DataModelIntVector3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    [ProtoBuf.ProtoContract()]
    public class DataModelGameKitAtom
    {
        /// <summary>
        /// The type value tags the record, and the other slots carry payloads of different kinds.
        /// Nothing in this class ties a type to the slots it uses.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public DataModelGameKitDataType type;
        
        [ProtoBuf.ProtoMember(2)]
        public string str;

        [ProtoBuf.ProtoMember(3)]
        public int i;

        [ProtoBuf.ProtoMember(4)]
        public float f;

        [ProtoBuf.ProtoMember(5)]
        public SerializableVector3 v0;

        [ProtoBuf.ProtoMember(6)]
        public SerializableVector3 v1;

        [ProtoBuf.ProtoMember(7)]
        public SerializableVector3 v2;

        [ProtoBuf.ProtoMember(8)]
        public string str2;
    }

    [ProtoBuf.ProtoContract()]
    public class DataModelIntAABB
    {
        [ProtoBuf.ProtoMember(1)]
        public DataModelIntVector3 a;
        [ProtoBuf.ProtoMember(2)]
        public DataModelIntVector3 b;

        public DataModelIntAABB()
        {
            // Both corners are allocated up front, so a newly constructed box never has a null
            // corner, and a and b are separate objects.
            a = new DataModelIntVector3(0, 0, 0);
            b = new DataModelIntVector3(0, 0, 0);
        }

        public DataModelIntAABB(int x1, int y1, int z1, int x2, int y2, int z2)
        {
            a = new DataModelIntVector3(x1, y1, z1);
            b = new DataModelIntVector3(x2, y2, z2);
        }
    }

    [ProtoBuf.ProtoContract()]
    public class DataModelVoxel
    {
        [ProtoBuf.ProtoMember(1)]
        public byte data;

        public DataModelVoxel()
        {
            data = 0;
        }
        public DataModelVoxel(byte b)
        {
            data = b;
        }
    }

    [ProtoBuf.ProtoContract()]
    public class DataModelBlockerEditedBox
    {
        [ProtoBuf.ProtoMember(1)]
        public DataModelIntAABB source;
        [ProtoBuf.ProtoMember(2)]
        public DataModelIntAABB selection;
        [ProtoBuf.ProtoMember(3)]
        public DataModelVoxel[] voxelData;
        [ProtoBuf.ProtoMember(4)]
        public DataModelIntVector3[] selectedPoints;

        [ProtoBuf.ProtoMember(5)]
        public SerializableColor[] paletteColours;
        [ProtoBuf.ProtoMember(6)]
        public byte[] paletteMetallic;
        [ProtoBuf.ProtoMember(7)]
        public byte[] paletteSmoothness;
    }

    [ProtoBuf.ProtoContract()]
    public class DataModelBlockerUndoData
    {
        [ProtoBuf.ProtoMember(1)]
        public List<DataModelBlockerEditedBox> steps = new List<DataModelBlockerEditedBox>();
    }
}
