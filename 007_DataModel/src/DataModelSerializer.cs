/*
 * Serializes a DataModelShapeBase into a protobuf stream by hand. It writes fields 1 through 55 in
 * ascending order through ProtoWriter calls on the writer the caller passes in. A scalar is
 * written only when it differs from its type's default, and a string or collection only when it is
 * non-null. Enum members are turned into fixed wire integers by explicit switches, which throw on
 * any value they do not list. Repeated data goes out as one tagged entry per element, and each
 * keyframe and bevel handle is nested as a length-prefixed sub-message written by another Write
 * overload, so the bytes produced also depend on those overloads.
 */
using System;
using Math = System.Math;
using ProtoBuf;
using ProtoBuf.Serializers;

public sealed partial class DataModelSerializer : global::ProtoBuf.Meta.TypeModel {
    /// <summary>
    /// Appends every non-default field of obj to dest without opening a message of its own. A
    /// caller that nests a shape must therefore wrap this call in StartSubItem and EndSubItem, as
    /// this method does for its own child lists. obj is not checked for null, so a null argument
    /// fails at the GetType call below.
    /// </summary>
    private static void Write(global::DataModel.DataModelShapeBase obj, global::ProtoBuf.ProtoWriter dest) {
        // Demands the exact runtime type, so a derived shape is rejected rather than written with
        // only its base fields. The check runs before this method writes anything, so a rejected
        // object adds no bytes to dest.
        if (obj.GetType() != typeof(global::DataModel.DataModelShapeBase)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.DataModelShapeBase), obj.GetType());
        // write fields
        var keyframes = obj.keyframes;
        // A null list and an empty list both emit no field 1 at all, so whatever reads the stream
        // cannot tell the two apart.
        if (keyframes != null) {
            foreach (var item in keyframes) {
                // Each keyframe gets its own header: the tag is (1 << 3) | 2 = 10, the
                // length-delimited wire type, which fits in one byte. The length itself comes from
                // the sub-item calls that follow.
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
                // StartSubItem opens the length-prefixed frame, and the token it returns must be
                // handed to the matching EndSubItem after the nested Write. That order makes the
                // length cover exactly this element's bytes; closing early or mixing tokens would
                // frame the wrong bytes.
                var token = global::ProtoBuf.ProtoWriter.StartSubItem(item, dest);
                // Overload resolution picks the Write that matches the keyframe element type, and
                // that overload writes only the element's inner fields inside the frame opened
                // above.
                Write(item, dest);
                global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
            }
        }
        var meshUID = obj.meshUID;
        // Only null is skipped. A string of length zero passes this test and is written as a
        // zero-length field, so for strings, unlike lists, null and empty stay distinct on the
        // wire.
        if (meshUID != null) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(meshUID, dest);
        }
        var textureUID = obj.textureUID;
        if (textureUID != null) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(textureUID, dest);
        }
        var isText = obj.isText;
        // Booleans appear only when true, because false is the default and is omitted. A reader
        // that leaves a missing boolean at false therefore gets back the same value.
        if (isText != default(bool)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteBoolean(isText, dest);
        }
        var text = obj.text;
        if (text != null) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(text, dest);
        }
        var fontName = obj.fontName;
        if (fontName != null) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(fontName, dest);
        }
        var baseGradient = obj.baseGradient;
        // The skip test compares against the enum's underlying zero, not against the wire number.
        // Whichever member has underlying value 0 is never written, and every other member goes
        // through the switch, where the case labels fix the number on the wire.
        if (baseGradient != default(global::DataModel.GradientType)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(7, global::ProtoBuf.WireType.Variant, dest);
            switch (baseGradient) {
                // The wire numbers are spelled out, so renumbering the C# enum leaves the bytes
                // unchanged. A new GradientType member needs a case here and in the field 8
                // switch, or it reaches the throwing default.
                case global::DataModel.GradientType.Unknown: global::ProtoBuf.ProtoWriter.WriteInt32((int)0, dest); break;
                case global::DataModel.GradientType.Linear64: global::ProtoBuf.ProtoWriter.WriteInt32((int)1, dest); break;
                case global::DataModel.GradientType.Radial64: global::ProtoBuf.ProtoWriter.WriteInt32((int)2, dest); break;
                // When an undefined value such as a cast integer reaches this branch, the field 7
                // header and all earlier fields are already in dest. The stream therefore holds
                // partial output when the exception escapes.
                default: global::ProtoBuf.ProtoWriter.ThrowEnumException(dest, baseGradient); break;
            }
        }
        var textureGradient = obj.textureGradient;
        if (textureGradient != default(global::DataModel.GradientType)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(8, global::ProtoBuf.WireType.Variant, dest);
            // Same mapping and same zero skip as field 7, so the two switches have to change
            // together whenever GradientType changes.
            switch (textureGradient) {
                case global::DataModel.GradientType.Unknown: global::ProtoBuf.ProtoWriter.WriteInt32((int)0, dest); break;
                case global::DataModel.GradientType.Linear64: global::ProtoBuf.ProtoWriter.WriteInt32((int)1, dest); break;
                case global::DataModel.GradientType.Radial64: global::ProtoBuf.ProtoWriter.WriteInt32((int)2, dest); break;
                default: global::ProtoBuf.ProtoWriter.ThrowEnumException(dest, textureGradient); break;
            }
        }
        var isVideo = obj.isVideo;
        if (isVideo != default(bool)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(9, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteBoolean(isVideo, dest);
        }
        var groupUID = obj.groupUID;
        if (groupUID != null) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(10, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(groupUID, dest);
        }
        // Integer fields such as this one are omitted at 0, so an ID of 0 and an unset ID read
        // back identically.
        int groupCreatorID = obj.groupCreatorID;
        if (groupCreatorID != default(int)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(11, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(groupCreatorID, dest);
        }
        var baseGradientOrientation = obj.baseGradientOrientation;
        // The orientation field follows the gradient field's rule: Vertical maps to 0, and the
        // default value is skipped before the switch runs, so a shape that keeps the default
        // orientation carries no field 12.
        if (baseGradientOrientation != default(global::DataModel.GradientOrientation)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(12, global::ProtoBuf.WireType.Variant, dest);
            switch (baseGradientOrientation) {
                case global::DataModel.GradientOrientation.Vertical: global::ProtoBuf.ProtoWriter.WriteInt32((int)0, dest); break;
                case global::DataModel.GradientOrientation.Horizontal: global::ProtoBuf.ProtoWriter.WriteInt32((int)1, dest); break;
                default: global::ProtoBuf.ProtoWriter.ThrowEnumException(dest, baseGradientOrientation); break;
            }
        }
        var textureGradientOrientation = obj.textureGradientOrientation;
        if (textureGradientOrientation != default(global::DataModel.GradientOrientation)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(13, global::ProtoBuf.WireType.Variant, dest);
            switch (textureGradientOrientation) {
                case global::DataModel.GradientOrientation.Vertical: global::ProtoBuf.ProtoWriter.WriteInt32((int)0, dest); break;
                case global::DataModel.GradientOrientation.Horizontal: global::ProtoBuf.ProtoWriter.WriteInt32((int)1, dest); break;
                default: global::ProtoBuf.ProtoWriter.ThrowEnumException(dest, textureGradientOrientation); break;
            }
        }
        var modifiers = obj.modifiers;
        if (modifiers != null) {
            // Modifiers are written unpacked, one tag and one varint per element in list order,
            // and duplicates are kept. For example, a list of Inflate, Inflate produces two field
            // 14 entries, each with value 2.
            foreach (var item in modifiers) {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(14, global::ProtoBuf.WireType.Variant, dest);
                switch (item) {
                    case global::DataModel.ModifierType.Unknown: global::ProtoBuf.ProtoWriter.WriteInt32((int)0, dest); break;
                    case global::DataModel.ModifierType.Normals: global::ProtoBuf.ProtoWriter.WriteInt32((int)1, dest); break;
                    case global::DataModel.ModifierType.Inflate: global::ProtoBuf.ProtoWriter.WriteInt32((int)2, dest); break;
                    case global::DataModel.ModifierType.Dash: global::ProtoBuf.ProtoWriter.WriteInt32((int)3, dest); break;
                    case global::DataModel.ModifierType.Pierce: global::ProtoBuf.ProtoWriter.WriteInt32((int)4, dest); break;
                    case global::DataModel.ModifierType.Fracture: global::ProtoBuf.ProtoWriter.WriteInt32((int)5, dest); break;
                    case global::DataModel.ModifierType.Erode: global::ProtoBuf.ProtoWriter.WriteInt32((int)6, dest); break;
                    case global::DataModel.ModifierType.Dilate: global::ProtoBuf.ProtoWriter.WriteInt32((int)7, dest); break;
                    case global::DataModel.ModifierType.Loft: global::ProtoBuf.ProtoWriter.WriteInt32((int)8, dest); break;
                    case global::DataModel.ModifierType.Gear: global::ProtoBuf.ProtoWriter.WriteInt32((int)9, dest); break;
                    case global::DataModel.ModifierType.UsingMCut: global::ProtoBuf.ProtoWriter.WriteInt32((int)10, dest); break;
                    case global::DataModel.ModifierType.Extrude: global::ProtoBuf.ProtoWriter.WriteInt32((int)11, dest); break;
                    case global::DataModel.ModifierType.Bevel: global::ProtoBuf.ProtoWriter.WriteInt32((int)12, dest); break;
                    case global::DataModel.ModifierType.Subdivision: global::ProtoBuf.ProtoWriter.WriteInt32((int)13, dest); break;
                    // An unmapped modifier throws partway through the list, after the modifiers
                    // before it have already been written to dest.
                    default: global::ProtoBuf.ProtoWriter.ThrowEnumException(dest, item); break;
                }
            }
        }
        var isSnapping = obj.isSnapping;
        if (isSnapping != default(bool)) {
            // Field 15 is the last tag that fits in one byte: (15 << 3) | 0 = 120.
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(15, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteBoolean(isSnapping, dest);
        }
        var isIgnoringBoolean = obj.isIgnoringBoolean;
        if (isIgnoringBoolean != default(bool)) {
            // From here on every tag needs two varint bytes, since (16 << 3) | 0 = 128 is above
            // the 127 a single varint byte can hold.
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(16, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteBoolean(isIgnoringBoolean, dest);
        }
        int shapeID = obj.shapeID;
        if (shapeID != default(int)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(17, global::ProtoBuf.WireType.Variant, dest);
            // WriteInt32 on the Variant wire type sign-extends negatives, so an ID of -1 costs ten
            // bytes plus its two-byte tag, while a positive ID below 128 costs one byte.
            global::ProtoBuf.ProtoWriter.WriteInt32(shapeID, dest);
        }
        int parentShapeID = obj.parentShapeID;
        if (parentShapeID != default(int)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(18, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(parentShapeID, dest);
        }
        var visibilityFlags = obj.visibilityFlags;
        if (visibilityFlags != null) {
            // Each flag string becomes its own field 19 entry, in list order with duplicates kept;
            // as with the other lists, a null list writes nothing.
            foreach (var item in visibilityFlags) {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(19, global::ProtoBuf.WireType.String, dest);
                global::ProtoBuf.ProtoWriter.WriteString(item, dest);
            }
        }
        var isFlipped = obj.isFlipped;
        if (isFlipped != default(bool)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(20, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteBoolean(isFlipped, dest);
        }
        float gearRadius = obj.gearRadius;
        // The test uses float equality, so -0.0f equals the default and is dropped, while NaN
        // never equals 0 and is always written.
        if (gearRadius != default(float)) {
            // A Fixed32 float always takes exactly four bytes after its tag, whatever its
            // magnitude. For example, gearRadius 2.5 costs a two-byte tag, (21 << 3) | 5 = 173,
            // plus four bytes.
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(21, global::ProtoBuf.WireType.Fixed32, dest);
            global::ProtoBuf.ProtoWriter.WriteSingle(gearRadius, dest);
        }
        float gearThickness = obj.gearThickness;
        if (gearThickness != default(float)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(22, global::ProtoBuf.WireType.Fixed32, dest);
            global::ProtoBuf.ProtoWriter.WriteSingle(gearThickness, dest);
        }
        int toothCount = obj.toothCount;
        if (toothCount != default(int)) {
            // A toothCount of 0 is omitted like every other zero integer, so a reader sees it the
            // same as an unset count.
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(23, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(toothCount, dest);
        }
        float toothLength = obj.toothLength;
        if (toothLength != default(float)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(24, global::ProtoBuf.WireType.Fixed32, dest);
            global::ProtoBuf.ProtoWriter.WriteSingle(toothLength, dest);
        }
        float toothWidth = obj.toothWidth;
        if (toothWidth != default(float)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(25, global::ProtoBuf.WireType.Fixed32, dest);
            global::ProtoBuf.ProtoWriter.WriteSingle(toothWidth, dest);
        }
        float toothAngleOffset = obj.toothAngleOffset;
        if (toothAngleOffset != default(float)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(26, global::ProtoBuf.WireType.Fixed32, dest);
            global::ProtoBuf.ProtoWriter.WriteSingle(toothAngleOffset, dest);
        }
        float toothValleySize = obj.toothValleySize;
        if (toothValleySize != default(float)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(27, global::ProtoBuf.WireType.Fixed32, dest);
            global::ProtoBuf.ProtoWriter.WriteSingle(toothValleySize, dest);
        }
        float toothValleyAngleOffset = obj.toothValleyAngleOffset;
        if (toothValleyAngleOffset != default(float)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(28, global::ProtoBuf.WireType.Fixed32, dest);
            global::ProtoBuf.ProtoWriter.WriteSingle(toothValleyAngleOffset, dest);
        }
        float toothSkew = obj.toothSkew;
        if (toothSkew != default(float)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(29, global::ProtoBuf.WireType.Fixed32, dest);
            global::ProtoBuf.ProtoWriter.WriteSingle(toothSkew, dest);
        }
        float twistAngle = obj.twistAngle;
        // twistAngle follows the float rule: zero and negative zero are omitted, and any other
        // value, NaN included, is written.
        if (twistAngle != default(float)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(30, global::ProtoBuf.WireType.Fixed32, dest);
            global::ProtoBuf.ProtoWriter.WriteSingle(twistAngle, dest);
        }
        var hasPower = obj.hasPower;
        if (hasPower != default(bool)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(31, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteBoolean(hasPower, dest);
        }
        var isJoined = obj.isJoined;
        if (isJoined != default(bool)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(32, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteBoolean(isJoined, dest);
        }
        int joinedGearID = obj.joinedGearID;
        // joinedGearID and joinedPinIndex are written independently, so a shape can carry one
        // without the other, and a pin index of 0 never appears on the wire.
        if (joinedGearID != default(int)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(33, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(joinedGearID, dest);
        }
        int joinedPinIndex = obj.joinedPinIndex;
        if (joinedPinIndex != default(int)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(34, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(joinedPinIndex, dest);
        }
        int groupID = obj.groupID;
        if (groupID != default(int)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(35, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(groupID, dest);
        }
        var isGroupKing = obj.isGroupKing;
        if (isGroupKing != default(bool)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(36, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteBoolean(isGroupKing, dest);
        }
        var isFlippedY = obj.isFlippedY;
        if (isFlippedY != default(bool)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(37, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteBoolean(isFlippedY, dest);
        }
        var isFlippedZ = obj.isFlippedZ;
        if (isFlippedZ != default(bool)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(38, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteBoolean(isFlippedZ, dest);
        }
        var wasMergedByBoolean = obj.wasMergedByBoolean;
        if (wasMergedByBoolean != default(bool)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(39, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteBoolean(wasMergedByBoolean, dest);
        }
        var createdByShapes = obj.createdByShapes;
        if (createdByShapes != null) {
            foreach (var item in createdByShapes) {
                // Shape references go out as separate tagged varints rather than one packed block.
                // Tag (40 << 3) | 0 = 320 takes two bytes, so an entry of 5 costs three bytes in
                // all.
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(40, global::ProtoBuf.WireType.Variant, dest);
                global::ProtoBuf.ProtoWriter.WriteInt32(item, dest);
            }
        }
        int booleanMaster = obj.booleanMaster;
        if (booleanMaster != default(int)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(41, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(booleanMaster, dest);
        }
        int booleanStyleMaster = obj.booleanStyleMaster;
        if (booleanStyleMaster != default(int)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(42, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(booleanStyleMaster, dest);
        }
        var isLocked = obj.isLocked;
        if (isLocked != default(bool)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(43, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteBoolean(isLocked, dest);
        }
        var isAnnotation = obj.isAnnotation;
        if (isAnnotation != default(bool)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(44, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteBoolean(isAnnotation, dest);
        }
        var facesCamera = obj.facesCamera;
        if (facesCamera != default(bool)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(45, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteBoolean(facesCamera, dest);
        }
        int orderBy = obj.orderBy;
        if (orderBy != default(int)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(46, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(orderBy, dest);
        }
        var username = obj.username;
        // username and audioID follow the string rule: written whenever non-null, including when
        // their length is zero.
        if (username != null) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(47, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(username, dest);
        }
        int userID = obj.userID;
        if (userID != default(int)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(48, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(userID, dest);
        }
        var audioID = obj.audioID;
        if (audioID != null) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(49, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(audioID, dest);
        }
        var isAudioUploaded = obj.isAudioUploaded;
        if (isAudioUploaded != default(bool)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(50, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteBoolean(isAudioUploaded, dest);
        }
        var createdByNodeIds = obj.createdByNodeIds;
        if (createdByNodeIds != null) {
            // Node IDs are strings, written one tag per element in list order, like
            // visibilityFlags.
            foreach (var item in createdByNodeIds) {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(51, global::ProtoBuf.WireType.String, dest);
                global::ProtoBuf.ProtoWriter.WriteString(item, dest);
            }
        }
        float extrudedHeight = obj.extrudedHeight;
        if (extrudedHeight != default(float)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(52, global::ProtoBuf.WireType.Fixed32, dest);
            global::ProtoBuf.ProtoWriter.WriteSingle(extrudedHeight, dest);
        }
        float actionFloatValue = obj.actionFloatValue;
        // actionFloatValue and actionIntValue are checked separately, so either one can be present
        // without the other, and a zero in either is omitted.
        if (actionFloatValue != default(float)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(53, global::ProtoBuf.WireType.Fixed32, dest);
            global::ProtoBuf.ProtoWriter.WriteSingle(actionFloatValue, dest);
        }
        int actionIntValue = obj.actionIntValue;
        if (actionIntValue != default(int)) {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(54, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(actionIntValue, dest);
        }
        var bevelEdgeHandles = obj.bevelEdgeHandles;
        if (bevelEdgeHandles != null) {
            // Bevel handles nest the same way as keyframes, each inside its own StartSubItem and
            // EndSubItem pair. Their tag, (55 << 3) | 2 = 442, takes two bytes, and as the highest
            // field number they are the last bytes this method writes.
            foreach (var item in bevelEdgeHandles) {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(55, global::ProtoBuf.WireType.String, dest);
                var token = global::ProtoBuf.ProtoWriter.StartSubItem(item, dest);
                Write(item, dest);
                global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
            }
        }
    }
}
