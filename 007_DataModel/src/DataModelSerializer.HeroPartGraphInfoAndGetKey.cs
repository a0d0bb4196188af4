/*
 * Hand-written protobuf-net routines that turn several DataModel types into wire format and back:
 * face anchors, hero part setups with their color replacements, graph node and edge containers, a
 * string-keyed edge entry and a game-kit enum. Each Write checks the exact runtime type and then
 * emits fields in ascending number order, leaving out nulls and zero defaults. Nested values go
 * through StartSubItem/EndSubItem around a recursive call to the matching Write. Each Read takes
 * an instance that may already exist, creates one lazily on the first field header and registers
 * it with NoteObject, then merges incoming fields into it and skips unknown ones. GetKeyImpl maps
 * a runtime type to the key the model uses for it, based on its position in knownTypes.
 */
using System;
using System.Collections.Generic;
using DataModel;
using ProtoBuf;
using ProtoBuf.Meta;
public sealed partial class DataModelSerializer : TypeModel
{

    /// <summary>
    /// Decodes one entry of a string-keyed map of edge containers, with field 1 as the key and
    /// field 2 as the value in a length-delimited sub-message. It starts from the incoming pair, so
    /// a field absent from the stream keeps the value passed in. A repeated key field overwrites
    /// the earlier one, while a repeated value field merges into it.
    /// </summary>
    private static KeyValuePair<string, DataModel.GraphEdgeInfoContainer> Read(KeyValuePair<string, DataModel.GraphEdgeInfoContainer> a, ProtoReader b)
    {
        string c=(a.Key);
        DataModel.GraphEdgeInfoContainer d=(a.Value);
        int e;
        while((e=b.ReadFieldHeader())>0)
        switch(e)
        {
        case 1:
            {
            // A null string from the reader leaves the key as it was.
            string f=(b.ReadString());
            if(f==(null))
            {}
            else
            {
            c=(f);
            }
            }
            break;
        case 2:
            {
            DataModel.GraphEdgeInfoContainer f=(d);
            SubItemToken g=ProtoReader.StartSubItem(b);
            // The current value is passed in so the nested Read fills it in place instead of
            // replacing it; when it is null, that Read creates and returns a fresh container.
            DataModel.GraphEdgeInfoContainer h=Read(f, b);
            ProtoReader.EndSubItem(g, b);
            if(h==(null))
            {}
            else
            {
            d=(h);
            }
            }
            break;
        // Unknown field numbers are skipped rather than rejected, so an entry carrying extra
        // fields still decodes.
        default:
            b.SkipField();
            break;
        }
        // KeyValuePair is immutable, so the result is a new pair built from the possibly updated
        // key and value.
        a=new KeyValuePair<string,DataModel.GraphEdgeInfoContainer>(c, d);
        return a;
    }
    /// <summary>
    /// Writes a face anchor. Fields that hold their default (null vectors, a zero vertexCount,
    /// isNull false) are left out entirely, so a reader sees them only as absent and keeps whatever
    /// the target instance already holds.
    /// </summary>
    private static void Write(DataModel.FaceAnchorProto a, ProtoWriter b)
    {
        // Only the exact type is accepted; a subclass instance is rejected here instead of being
        // written as its base type. The call also needs a to be non-null, since GetType is invoked
        // on it.
        if((((object)a).GetType())!=(typeof(DataModel.FaceAnchorProto)))
        {
        TypeModel.ThrowUnexpectedSubtype(typeof(DataModel.FaceAnchorProto), ((object)a).GetType());
        }
        DataModel.SerializableVector3 c=(a.centroid);
        if(c==(null))
        {}
        else
        {
        // WireType.String is the length-delimited wire type, used here for the nested vector
        // message. StartSubItem reserves the length prefix, and EndSubItem fills it in once the
        // inner Write finishes, so the two calls must stay paired around it.
        ProtoWriter.WriteFieldHeader(1, WireType.String, b);
        SubItemToken d=ProtoWriter.StartSubItem(c, b);
        Write(c, b);
        ProtoWriter.EndSubItem(d, b);
        }
        DataModel.SerializableVector3 e=(a.normal);
        if(e==(null))
        {}
        else
        {
        ProtoWriter.WriteFieldHeader(2, WireType.String, b);
        SubItemToken d=ProtoWriter.StartSubItem(e, b);
        Write(e, b);
        ProtoWriter.EndSubItem(d, b);
        }
        // vertexCount goes out as a plain Int32 varint; a negative count is still written but, as
        // in any Int32 varint, takes the full ten bytes.
        int f=(a.vertexCount);
        if(f==(0))
        {}
        else
        {
        ProtoWriter.WriteFieldHeader(3, WireType.Variant, b);
        ProtoWriter.WriteInt32(f, b);
        }
        // Only true is written; false is the default, so an anchor with isNull false produces no
        // field 4 at all.
        bool g=(a.isNull);
        if(g)
        {
        ProtoWriter.WriteFieldHeader(4, WireType.Variant, b);
        ProtoWriter.WriteBoolean(g, b);
        }
        else
        {}
    }
    /// <summary>
    /// Reads a face anchor into a, creating it when null. Every branch creates the instance before
    /// touching it, so a stream with only unknown fields still yields a fresh object. The final
    /// check also gives a non-null result for an empty message.
    /// </summary>
    private static DataModel.FaceAnchorProto Read(DataModel.FaceAnchorProto a, ProtoReader b)
    {
        int c;
        while((c=b.ReadFieldHeader())>0)
        {
        if(c==(1))
        {
            if(a==(null))
            {
            DataModel.FaceAnchorProto d=(new DataModel.FaceAnchorProto());
            // NoteObject registers the new instance with the reader as soon as it exists, before
            // any of its fields are filled in.
            ProtoReader.NoteObject(d, b);
            a=(d);
            }
            DataModel.FaceAnchorProto e=(a);
            // The existing centroid is handed to the nested Read so a partial vector message
            // merges into it; a null result leaves the current centroid untouched.
            DataModel.SerializableVector3 f=(a.centroid);
            SubItemToken g=ProtoReader.StartSubItem(b);
            DataModel.SerializableVector3 h=Read(f, b);
            ProtoReader.EndSubItem(g, b);
            if(h==(null))
            {}
            else
            {
            e.centroid=(h);
            }
            continue;
        }
        if(c==(2))
        {
            if(a==(null))
            {
            DataModel.FaceAnchorProto d=(new DataModel.FaceAnchorProto());
            ProtoReader.NoteObject(d, b);
            a=(d);
            }
            DataModel.FaceAnchorProto i=(a);
            DataModel.SerializableVector3 f=(a.normal);
            SubItemToken g=ProtoReader.StartSubItem(b);
            DataModel.SerializableVector3 j=Read(f, b);
            ProtoReader.EndSubItem(g, b);
            if(j==(null))
            {}
            else
            {
            i.normal=(j);
            }
            continue;
        }
        if(c==(3))
        {
            if(a==(null))
            {
            DataModel.FaceAnchorProto d=(new DataModel.FaceAnchorProto());
            ProtoReader.NoteObject(d, b);
            a=(d);
            }
            // A later field 3 in the same stream simply overwrites an earlier one, so the last
            // value wins.
            a.vertexCount=(b.ReadInt32());
            continue;
        }
        if(c==(4))
        {
            if(a==(null))
            {
            DataModel.FaceAnchorProto d=(new DataModel.FaceAnchorProto());
            ProtoReader.NoteObject(d, b);
            a=(d);
            }
            a.isNull=(b.ReadBoolean());
            continue;
        }
        // An unknown field still causes the instance to be created before the field is skipped.
        if(a==(null))
        {
        DataModel.FaceAnchorProto d=(new DataModel.FaceAnchorProto());
        ProtoReader.NoteObject(d, b);
        a=(d);
        }
        b.SkipField();
        }
        if(a==(null))
        {
        DataModel.FaceAnchorProto d=(new DataModel.FaceAnchorProto());
        ProtoReader.NoteObject(d, b);
        a=(d);
        }
        return a;
    }
    /// <summary>
    /// Writes a hero part setup as four optional fields: meshUID (1), the colorReplacements list
    /// (2), mountPointOverride (3) and meshUserId (4).
    /// </summary>
    private static void Write(DataModel.DataHeroPartSetup a, ProtoWriter b)
    {
        if((((object)a).GetType())!=(typeof(DataModel.DataHeroPartSetup)))
        {
        TypeModel.ThrowUnexpectedSubtype(typeof(DataModel.DataHeroPartSetup), ((object)a).GetType());
        }
        string g=(a.meshUID);
        if(g==(null))
        {}
        else
        {
        ProtoWriter.WriteFieldHeader(1, WireType.String, b);
        ProtoWriter.WriteString(g, b);
        }
        // A null list writes nothing. An empty list also writes nothing because the loop never
        // runs, so a reader cannot tell the two apart.
        List<DataModel.DataColorReplacement> h=(a.colorReplacements);
        if(h==(null))
        {}
        else
        {
        List<DataModel.DataColorReplacement> c=(h);
        using(var d=(c).GetEnumerator())
        {
        while ((d).MoveNext())
        {
            DataModel.DataColorReplacement i=(d).Current;
            // Each element gets its own field-2 header and length-delimited body, the unpacked
            // repeated form that the Read side collects again with TryReadFieldHeader. Elements
            // must be non-null, since the element Write calls GetType on them.
            ProtoWriter.WriteFieldHeader(2, WireType.String, b);
            SubItemToken e=ProtoWriter.StartSubItem(i, b);
            Write(i, b);
            ProtoWriter.EndSubItem(e, b);
        }
        }
        }
        // The zero enum value counts as the default and is omitted, so it never reaches the
        // mapping below; any other member is translated to its fixed wire number.
        MeshType j=(a.mountPointOverride);
        if(j==(0))
        {}
        else
        {
        ProtoWriter.WriteFieldHeader(3, WireType.Variant, b);
        MeshType f=(j);
        // Wire numbers are set explicitly rather than taken from the enum's own values. The first
        // five members map to 0 through 4 and the Hero and MARK members map to 100 through 117;
        // for example, HeroHair writes 100 and MARK_R1 writes 117. The Read method below uses the
        // same table.
        if(f==(MeshType.NONE))
        {
        ProtoWriter.WriteInt32(0, b);
        }
        else if(f==(MeshType.FEYE_LEFT))
        {
        ProtoWriter.WriteInt32(1, b);
        }
        else if(f==(MeshType.FEYE_RIGHT))
        {
        ProtoWriter.WriteInt32(2, b);
        }
        else if(f==(MeshType.FEAR_FRONT))
        {
        ProtoWriter.WriteInt32(3, b);
        }
        else if(f==(MeshType.FEAR_TOP))
        {
        ProtoWriter.WriteInt32(4, b);
        }
        else if(f==(MeshType.HeroHair))
        {
        ProtoWriter.WriteInt32(100, b);
        }
        else if(f==(MeshType.HeroEye))
        {
        ProtoWriter.WriteInt32(101, b);
        }
        else if(f==(MeshType.HeroNose))
        {
        ProtoWriter.WriteInt32(102, b);
        }
        else if(f==(MeshType.HeroMouth))
        {
        ProtoWriter.WriteInt32(103, b);
        }
        else if(f==(MeshType.HeroEar))
        {
        ProtoWriter.WriteInt32(104, b);
        }
        else if(f==(MeshType.HeroBeard))
        {
        ProtoWriter.WriteInt32(105, b);
        }
        else if(f==(MeshType.HeroHead))
        {
        ProtoWriter.WriteInt32(106, b);
        }
        else if(f==(MeshType.HeroCostume))
        {
        ProtoWriter.WriteInt32(107, b);
        }
        else if(f==(MeshType.HeroBack))
        {
        ProtoWriter.WriteInt32(108, b);
        }
        else if(f==(MeshType.HeroRightHand))
        {
        ProtoWriter.WriteInt32(109, b);
        }
        else if(f==(MeshType.HeroBase))
        {
        ProtoWriter.WriteInt32(110, b);
        }
        else if(f==(MeshType.HeroAura))
        {
        ProtoWriter.WriteInt32(111, b);
        }
        else if(f==(MeshType.HeroPose))
        {
        ProtoWriter.WriteInt32(112, b);
        }
        else if(f==(MeshType.HeroSkin))
        {
        ProtoWriter.WriteInt32(113, b);
        }
        else if(f==(MeshType.HeroLeftHand))
        {
        ProtoWriter.WriteInt32(114, b);
        }
        else if(f==(MeshType.HeroLook))
        {
        ProtoWriter.WriteInt32(115, b);
        }
        else if(f==(MeshType.HeroSound))
        {
        ProtoWriter.WriteInt32(116, b);
        }
        else if(f==(MeshType.MARK_R1))
        {
        ProtoWriter.WriteInt32(117, b);
        }
        else
        {
        // A value outside the listed members, such as a number cast to MeshType, raises an enum
        // exception instead of being written with an unmapped number.
        ProtoWriter.ThrowEnumException(b, f);
        }
        }
        // Zero is the default for meshUserId and is not written; when reading, an absent field 4
        // leaves the target's current value.
        int k=(a.meshUserId);
        if(k==(0))
        {}
        else
        {
        ProtoWriter.WriteFieldHeader(4, WireType.Variant, b);
        ProtoWriter.WriteInt32(k, b);
        }
    }
    /// <summary>
    /// Reads a hero part setup into a, creating and registering it on the first field. Fields that
    /// arrive more than once are merged rather than reset, and the list in field 2 is appended to.
    /// </summary>
    private static DataModel.DataHeroPartSetup Read(DataModel.DataHeroPartSetup a, ProtoReader b)
    {
        // Declared outside the loop; the field-3 branch sets it through its if-chain and then
        // copies it to the instance.
        MeshType m = default(MeshType);
        int c;
        while((c=b.ReadFieldHeader())>0)
        {
        if(c==(1))
        {
            if(a==(null))
            {
            DataModel.DataHeroPartSetup n=(new DataModel.DataHeroPartSetup());
            ProtoReader.NoteObject(n, b);
            a=(n);
            }
            DataModel.DataHeroPartSetup o=(a);
            string p=(b.ReadString());
            if(p==(null))
            {}
            else
            {
            o.meshUID=(p);
            }
            continue;
        }
        if(c==(2))
        {
            if(a==(null))
            {
            DataModel.DataHeroPartSetup n=(new DataModel.DataHeroPartSetup());
            ProtoReader.NoteObject(n, b);
            a=(n);
            }
            DataModel.DataHeroPartSetup q=(a);
            // d is the list to fill and e keeps the original reference, so afterwards the code can
            // tell whether a new list had to be created.
            List<DataModel.DataColorReplacement> d=q.colorReplacements, e;
            int r;
            e=(d);
            if(d==(null))
            {
            d=(new List<DataModel.DataColorReplacement>());
            }
            // Keeping the current field number lets the loop take a run of consecutive field-2
            // entries in one pass. TryReadFieldHeader stops at the first header with a different
            // number and leaves it for the outer loop.
            r=(b.FieldNumber);
            do
            {
                List<DataModel.DataColorReplacement> s=(d);
                SubItemToken f=ProtoReader.StartSubItem(b);
                // Each element is read with a null target, so every entry becomes a new
                // DataColorReplacement instead of merging into an existing one.
                DataModel.DataColorReplacement t=Read((DataModel.DataColorReplacement)null, b);
                ProtoReader.EndSubItem(f, b);
                s.Add(t);
            } while(b.TryReadFieldHeader(r));
            // If the object already had a list, items were appended to it in place and nothing is
            // reassigned; only a newly created list is stored back. For example, an existing list
            // of two plus three incoming entries ends up with five items.
            List<DataModel.DataColorReplacement> u=(object.ReferenceEquals(e, d) ? null : d);
            if(u==(null))
            {}
            else
            {
            q.colorReplacements=(u);
            }
            continue;
        }
        if(c==(3))
        {
            if(a==(null))
            {
            DataModel.DataHeroPartSetup n=(new DataModel.DataHeroPartSetup());
            ProtoReader.NoteObject(n, b);
            a=(n);
            }
            DataModel.DataHeroPartSetup v=(a);
            // The wire number is mapped back through the same table the Write method uses; for
            // example, 105 becomes HeroBeard, and numbers outside 0–4 and 100–117 go to the enum
            // exception.
            int r=(b.ReadInt32());
            if(r==(0))
            {
            m=(MeshType.NONE);
            }
            else if(r==(1))
            {
            m=(MeshType.FEYE_LEFT);
            }
            else if(r==(2))
            {
            m=(MeshType.FEYE_RIGHT);
            }
            else if(r==(3))
            {
            m=(MeshType.FEAR_FRONT);
            }
            else if(r==(4))
            {
            m=(MeshType.FEAR_TOP);
            }
            else if(r==(100))
            {
            m=(MeshType.HeroHair);
            }
            else if(r==(101))
            {
            m=(MeshType.HeroEye);
            }
            else if(r==(102))
            {
            m=(MeshType.HeroNose);
            }
            else if(r==(103))
            {
            m=(MeshType.HeroMouth);
            }
            else if(r==(104))
            {
            m=(MeshType.HeroEar);
            }
            else if(r==(105))
            {
            m=(MeshType.HeroBeard);
            }
            else if(r==(106))
            {
            m=(MeshType.HeroHead);
            }
            else if(r==(107))
            {
            m=(MeshType.HeroCostume);
            }
            else if(r==(108))
            {
            m=(MeshType.HeroBack);
            }
            else if(r==(109))
            {
            m=(MeshType.HeroRightHand);
            }
            else if(r==(110))
            {
            m=(MeshType.HeroBase);
            }
            else if(r==(111))
            {
            m=(MeshType.HeroAura);
            }
            else if(r==(112))
            {
            m=(MeshType.HeroPose);
            }
            else if(r==(113))
            {
            m=(MeshType.HeroSkin);
            }
            else if(r==(114))
            {
            m=(MeshType.HeroLeftHand);
            }
            else if(r==(115))
            {
            m=(MeshType.HeroLook);
            }
            else if(r==(116))
            {
            m=(MeshType.HeroSound);
            }
            else if(r==(117))
            {
            m=(MeshType.MARK_R1);
            }
            else
            {
            b.ThrowEnumException(typeof(MeshType), r);
            }
            v.mountPointOverride=(m);
            continue;
        }
        if(c==(4))
        {
            if(a==(null))
            {
            DataModel.DataHeroPartSetup n=(new DataModel.DataHeroPartSetup());
            ProtoReader.NoteObject(n, b);
            a=(n);
            }
            a.meshUserId=(b.ReadInt32());
            continue;
        }
        if(a==(null))
        {
        DataModel.DataHeroPartSetup n=(new DataModel.DataHeroPartSetup());
        ProtoReader.NoteObject(n, b);
        a=(n);
        }
        b.SkipField();
        }
        if(a==(null))
        {
        DataModel.DataHeroPartSetup n=(new DataModel.DataHeroPartSetup());
        ProtoReader.NoteObject(n, b);
        a=(n);
        }
        return a;
    }
    /// <summary>
    /// Writes the game-kit data type as field 1 holding its wire number, from NONE as 0 through END
    /// as 9. Unlike the message fields above, NONE is written too, so the field is present even for
    /// the default value.
    /// </summary>
    private static void Write(DataModel.DataModelGameKitDataType a, ProtoWriter b)
    {
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, b);
        if(a==(DataModel.DataModelGameKitDataType.NONE))
        {
        ProtoWriter.WriteInt32(0, b);
        }
        else if(a==(DataModel.DataModelGameKitDataType.BODY_DEFINITION))
        {
        ProtoWriter.WriteInt32(1, b);
        }
        else if(a==(DataModel.DataModelGameKitDataType.GRAPH_BINARY))
        {
        ProtoWriter.WriteInt32(2, b);
        }
        else if(a==(DataModel.DataModelGameKitDataType.GRAPH_JSON))
        {
        ProtoWriter.WriteInt32(3, b);
        }
        else if(a==(DataModel.DataModelGameKitDataType.HEAD))
        {
        ProtoWriter.WriteInt32(4, b);
        }
        else if(a==(DataModel.DataModelGameKitDataType.IRIS))
        {
        ProtoWriter.WriteInt32(5, b);
        }
        else if(a==(DataModel.DataModelGameKitDataType.MARKING))
        {
        ProtoWriter.WriteInt32(6, b);
        }
        else if(a==(DataModel.DataModelGameKitDataType.BODY_TRAITS))
        {
        ProtoWriter.WriteInt32(7, b);
        }
        else if(a==(DataModel.DataModelGameKitDataType.HEAD_TRAITS))
        {
        ProtoWriter.WriteInt32(8, b);
        }
        else if(a==(DataModel.DataModelGameKitDataType.END))
        {
        ProtoWriter.WriteInt32(9, b);
        }
        else
        {
        ProtoWriter.ThrowEnumException(b, a);
        }
    }
    /// <summary>
    /// Reads only the varint value, with no field header and no loop, so the reader must already be
    /// positioned on the value. The mapping mirrors the Write method; for example, 3 gives
    /// GRAPH_JSON.
    /// </summary>
    private static DataModel.DataModelGameKitDataType Read(DataModel.DataModelGameKitDataType a, ProtoReader b)
    {
        DataModel.DataModelGameKitDataType c = default(DataModel.DataModelGameKitDataType);
        int d=(b.ReadInt32());
        if(d==(0))
        {
        c=(DataModel.DataModelGameKitDataType.NONE);
        }
        else if(d==(1))
        {
        c=(DataModel.DataModelGameKitDataType.BODY_DEFINITION);
        }
        else if(d==(2))
        {
        c=(DataModel.DataModelGameKitDataType.GRAPH_BINARY);
        }
        else if(d==(3))
        {
        c=(DataModel.DataModelGameKitDataType.GRAPH_JSON);
        }
        else if(d==(4))
        {
        c=(DataModel.DataModelGameKitDataType.HEAD);
        }
        else if(d==(5))
        {
        c=(DataModel.DataModelGameKitDataType.IRIS);
        }
        else if(d==(6))
        {
        c=(DataModel.DataModelGameKitDataType.MARKING);
        }
        else if(d==(7))
        {
        c=(DataModel.DataModelGameKitDataType.BODY_TRAITS);
        }
        else if(d==(8))
        {
        c=(DataModel.DataModelGameKitDataType.HEAD_TRAITS);
        }
        else if(d==(9))
        {
        c=(DataModel.DataModelGameKitDataType.END);
        }
        else
        {
        // Values outside 0–9 are reported through the reader's enum exception.
        b.ThrowEnumException(typeof(DataModel.DataModelGameKitDataType), d);
        }
        return c;
    }
    /// <summary>
    /// Writes a graph node container with RefNodeId as field 1 and the WorldPos vector as nested
    /// field 2, each left out when null.
    /// </summary>
    private static void Write(DataModel.GraphNodeInfoContainer a, ProtoWriter b)
    {
        if((((object)a).GetType())!=(typeof(DataModel.GraphNodeInfoContainer)))
        {
        TypeModel.ThrowUnexpectedSubtype(typeof(DataModel.GraphNodeInfoContainer), ((object)a).GetType());
        }
        string d=(a.RefNodeId);
        if(d==(null))
        {}
        else
        {
        ProtoWriter.WriteFieldHeader(1, WireType.String, b);
        ProtoWriter.WriteString(d, b);
        }
        DataModel.SerializableVector3 e=(a.WorldPos);
        if(e==(null))
        {}
        else
        {
        ProtoWriter.WriteFieldHeader(2, WireType.String, b);
        SubItemToken c=ProtoWriter.StartSubItem(e, b);
        Write(e, b);
        ProtoWriter.EndSubItem(c, b);
        }
    }
    /// <summary>
    /// Reads a graph node container with the same lazy-create, merge and skip pattern as the other
    /// readers, returning a new registered instance even for an empty message.
    /// </summary>
    private static DataModel.GraphNodeInfoContainer Read(DataModel.GraphNodeInfoContainer a, ProtoReader b)
    {
        int c;
        while((c=b.ReadFieldHeader())>0)
        {
        if(c==(1))
        {
            if(a==(null))
            {
            DataModel.GraphNodeInfoContainer d=(new DataModel.GraphNodeInfoContainer());
            ProtoReader.NoteObject(d, b);
            a=(d);
            }
            DataModel.GraphNodeInfoContainer e=(a);
            string f=(b.ReadString());
            if(f==(null))
            {}
            else
            {
            e.RefNodeId=(f);
            }
            continue;
        }
        if(c==(2))
        {
            if(a==(null))
            {
            DataModel.GraphNodeInfoContainer d=(new DataModel.GraphNodeInfoContainer());
            ProtoReader.NoteObject(d, b);
            a=(d);
            }
            DataModel.GraphNodeInfoContainer g=(a);
            // Passing the current WorldPos lets a second field 2 in the stream merge into the
            // vector read earlier instead of replacing it.
            DataModel.SerializableVector3 h=(a.WorldPos);
            SubItemToken i=ProtoReader.StartSubItem(b);
            DataModel.SerializableVector3 j=Read(h, b);
            ProtoReader.EndSubItem(i, b);
            if(j==(null))
            {}
            else
            {
            g.WorldPos=(j);
            }
            continue;
        }
        if(a==(null))
        {
        DataModel.GraphNodeInfoContainer d=(new DataModel.GraphNodeInfoContainer());
        ProtoReader.NoteObject(d, b);
        a=(d);
        }
        b.SkipField();
        }
        if(a==(null))
        {
        DataModel.GraphNodeInfoContainer d=(new DataModel.GraphNodeInfoContainer());
        ProtoReader.NoteObject(d, b);
        a=(d);
        }
        return a;
    }
    /// <summary>
    /// Writes an edge container with three string ids as fields 1–3 and the two tangent vectors as
    /// nested fields 4 and 5, skipping null members.
    /// </summary>
    private static void Write(DataModel.GraphEdgeInfoContainer a, ProtoWriter b)
    {
        if((((object)a).GetType())!=(typeof(DataModel.GraphEdgeInfoContainer)))
        {
        TypeModel.ThrowUnexpectedSubtype(typeof(DataModel.GraphEdgeInfoContainer), ((object)a).GetType());
        }
        string d=(a.RefEdgeId);
        if(d==(null))
        {}
        else
        {
        ProtoWriter.WriteFieldHeader(1, WireType.String, b);
        ProtoWriter.WriteString(d, b);
        }
        string e=(a.StartNodeId);
        if(e==(null))
        {}
        else
        {
        ProtoWriter.WriteFieldHeader(2, WireType.String, b);
        ProtoWriter.WriteString(e, b);
        }
        string f=(a.EndNodeId);
        if(f==(null))
        {}
        else
        {
        ProtoWriter.WriteFieldHeader(3, WireType.String, b);
        ProtoWriter.WriteString(f, b);
        }
        DataModel.SerializableVector3 g=(a.StartTangent);
        if(g==(null))
        {}
        else
        {
        ProtoWriter.WriteFieldHeader(4, WireType.String, b);
        SubItemToken c=ProtoWriter.StartSubItem(g, b);
        Write(g, b);
        ProtoWriter.EndSubItem(c, b);
        }
        DataModel.SerializableVector3 h=(a.EndTangent);
        if(h==(null))
        {}
        else
        {
        ProtoWriter.WriteFieldHeader(5, WireType.String, b);
        SubItemToken c=ProtoWriter.StartSubItem(h, b);
        Write(h, b);
        ProtoWriter.EndSubItem(c, b);
        }
    }
    /// <summary>
    /// Reads an edge container field by field. String fields overwrite, tangent fields merge into
    /// the vectors already present, and unknown fields are skipped once the instance exists.
    /// </summary>
    private static DataModel.GraphEdgeInfoContainer Read(DataModel.GraphEdgeInfoContainer a, ProtoReader b)
    {
        int c;
        while((c=b.ReadFieldHeader())>0)
        {
        if(c==(1))
        {
            if(a==(null))
            {
            DataModel.GraphEdgeInfoContainer d=(new DataModel.GraphEdgeInfoContainer());
            ProtoReader.NoteObject(d, b);
            a=(d);
            }
            DataModel.GraphEdgeInfoContainer e=(a);
            string f=(b.ReadString());
            if(f==(null))
            {}
            else
            {
            e.RefEdgeId=(f);
            }
            continue;
        }
        if(c==(2))
        {
            if(a==(null))
            {
            DataModel.GraphEdgeInfoContainer d=(new DataModel.GraphEdgeInfoContainer());
            ProtoReader.NoteObject(d, b);
            a=(d);
            }
            DataModel.GraphEdgeInfoContainer g=(a);
            string h=(b.ReadString());
            if(h==(null))
            {}
            else
            {
            g.StartNodeId=(h);
            }
            continue;
        }
        if(c==(3))
        {
            if(a==(null))
            {
            DataModel.GraphEdgeInfoContainer d=(new DataModel.GraphEdgeInfoContainer());
            ProtoReader.NoteObject(d, b);
            a=(d);
            }
            DataModel.GraphEdgeInfoContainer i=(a);
            string j=(b.ReadString());
            if(j==(null))
            {}
            else
            {
            i.EndNodeId=(j);
            }
            continue;
        }
        if(c==(4))
        {
            if(a==(null))
            {
            DataModel.GraphEdgeInfoContainer d=(new DataModel.GraphEdgeInfoContainer());
            ProtoReader.NoteObject(d, b);
            a=(d);
            }
            DataModel.GraphEdgeInfoContainer k=(a);
            // As with the other nested vectors, the existing StartTangent is the merge target, so
            // only the vector components present in the sub-message change.
            DataModel.SerializableVector3 l=(a.StartTangent);
            SubItemToken e=ProtoReader.StartSubItem(b);
            DataModel.SerializableVector3 m=Read(l, b);
            ProtoReader.EndSubItem(e, b);
            if(m==(null))
            {}
            else
            {
            k.StartTangent=(m);
            }
            continue;
        }
        if(c==(5))
        {
            if(a==(null))
            {
            DataModel.GraphEdgeInfoContainer d=(new DataModel.GraphEdgeInfoContainer());
            ProtoReader.NoteObject(d, b);
            a=(d);
            }
            DataModel.GraphEdgeInfoContainer n=(a);
            DataModel.SerializableVector3 o=(a.EndTangent);
            SubItemToken e=ProtoReader.StartSubItem(b);
            DataModel.SerializableVector3 p=Read(o, b);
            ProtoReader.EndSubItem(e, b);
            if(p==(null))
            {}
            else
            {
            n.EndTangent=(p);
            }
            continue;
        }
        if(a==(null))
        {
        DataModel.GraphEdgeInfoContainer d=(new DataModel.GraphEdgeInfoContainer());
        ProtoReader.NoteObject(d, b);
        a=(d);
        }
        b.SkipField();
        }
        if(a==(null))
        {
        DataModel.GraphEdgeInfoContainer d=(new DataModel.GraphEdgeInfoContainer());
        ProtoReader.NoteObject(d, b);
        a=(d);
        }
        return a;
    }
    /// <summary>
    /// Writes a color replacement as two colors, the source in field 1 and the target in field 2,
    /// each as a nested message omitted when null.
    /// </summary>
    private static void Write(DataModel.DataColorReplacement a, ProtoWriter b)
    {
        if((((object)a).GetType())!=(typeof(DataModel.DataColorReplacement)))
        {
        TypeModel.ThrowUnexpectedSubtype(typeof(DataModel.DataColorReplacement), ((object)a).GetType());
        }
        DataModel.SerializableColor d=(a.colorToReplace);
        if(d==(null))
        {}
        else
        {
        ProtoWriter.WriteFieldHeader(1, WireType.String, b);
        SubItemToken c=ProtoWriter.StartSubItem(d, b);
        Write(d, b);
        ProtoWriter.EndSubItem(c, b);
        }
        DataModel.SerializableColor e=(a.targetColor);
        if(e==(null))
        {}
        else
        {
        ProtoWriter.WriteFieldHeader(2, WireType.String, b);
        SubItemToken c=ProtoWriter.StartSubItem(e, b);
        Write(e, b);
        ProtoWriter.EndSubItem(c, b);
        }
    }
    /// <summary>
    /// Reads a color replacement; as in the other readers, each color sub-message merges into the
    /// color the instance already has.
    /// </summary>
    private static DataModel.DataColorReplacement Read(DataModel.DataColorReplacement a, ProtoReader b)
    {
        int c;
        while((c=b.ReadFieldHeader())>0)
        {
        if(c==(1))
        {
            if(a==(null))
            {
            DataModel.DataColorReplacement d=(new DataModel.DataColorReplacement());
            ProtoReader.NoteObject(d, b);
            a=(d);
            }
            DataModel.DataColorReplacement e=(a);
            DataModel.SerializableColor f=(a.colorToReplace);
            SubItemToken g=ProtoReader.StartSubItem(b);
            DataModel.SerializableColor h=Read(f, b);
            ProtoReader.EndSubItem(g, b);
            if(h==(null))
            {}
            else
            {
            e.colorToReplace=(h);
            }
            continue;
        }
        if(c==(2))
        {
            if(a==(null))
            {
            DataModel.DataColorReplacement d=(new DataModel.DataColorReplacement());
            ProtoReader.NoteObject(d, b);
            a=(d);
            }
            DataModel.DataColorReplacement i=(a);
            DataModel.SerializableColor f=(a.targetColor);
            SubItemToken g=ProtoReader.StartSubItem(b);
            DataModel.SerializableColor j=Read(f, b);
            ProtoReader.EndSubItem(g, b);
            if(j==(null))
            {}
            else
            {
            i.targetColor=(j);
            }
            continue;
        }
        if(a==(null))
        {
        DataModel.DataColorReplacement d=(new DataModel.DataColorReplacement());
        ProtoReader.NoteObject(d, b);
        a=(d);
        }
        b.SkipField();
        }
        if(a==(null))
        {
        DataModel.DataColorReplacement d=(new DataModel.DataColorReplacement());
        ProtoReader.NoteObject(d, b);
        a=(d);
        }
        return a;
    }
    /// <summary>
    /// Maps a runtime type to its model key by looking up its position in knownTypes. The first
    /// five positions all share key 50, while any later position is its own key; for example, index
    /// 7 returns 7. A type not in the list gets -1 from IList.IndexOf, and that value is returned
    /// unchanged.
    /// </summary>
    protected override int GetKeyImpl(Type a)
    {
        int b=((System.Collections.IList)knownTypes).IndexOf(a);
        switch(b)
        {
        case 0:
        case 1:
        case 2:
        case 3:
        case 4:
            return 50;
        default:
            return b;
        }
    }
};
