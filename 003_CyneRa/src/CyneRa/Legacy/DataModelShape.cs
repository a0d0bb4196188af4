/*
 * Wraps a serialized shape record (modelBase) that holds a time-sorted list of keyframes, and
 * builds keyframe animation, material setup, transform editing and modifier bookkeeping on top of
 * it. Readers such as GetComponents, GetPosition or GetMatrix use GetKeyframeIndex to find the
 * pair of keyframes around a time, then interpolate between them. Each keyframe setter calls
 * GetKeyframeIndex in add mode, so an edit at a given time first creates or reuses a keyframe
 * there. Transform edits build a combined matrix and apply the change inside a pivot frame. They
 * then split the result back into position, rotation, snap rotation, scale, shear and a leftover
 * extra matrix. Modifier parameters live in one flat list per keyframe, laid out in modifier
 * order, and static helpers convert colours and matrices between Unity types and their
 * serializable forms.
 */
using DataModel;
using ProtoBuf;
using ProtoBuf.Meta;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace CyneRa.Legacy
{
    [System.Serializable]
    public class DataModelShape
    {
        /// <summary>
        /// Time tolerance used only when GetKeyframeIndex is asked to add. A keyframe whose time
        /// lies within 0.1 of the requested time is reused instead of a new one being inserted; for
        /// example, an edit at 1.05 lands on the keyframe at 1.0.
        /// </summary>
        const float KEYFRAME_RESOLUTION = 0.1f;

        /// <summary>
        /// The persisted record and the only state that DoSerialize writes. Its keyframes must stay
        /// in ascending time order, because every lookup and interpolation here scans them in that
        /// order.
        /// </summary>
        public DataModelShapeBase modelBase;

        /// <summary>
        /// Last angle produced by GetRotation, which overwrites it on every call; it sits outside
        /// modelBase.
        /// </summary>
        public float rotation;

        public Matrix4x4 booleanTransformMatrix = Matrix4x4.identity;

        /// <summary>
        /// Cached result of GetCSGType, refreshed by DoDeserialize and by AddModifier.
        /// </summary>
        public ModifierType tempRuntimeCsgType;

        /// <summary>
        /// Static counter shared by all shapes. CreateShape increments it and uses the new value as
        /// the shape id whenever no id is preassigned; a preassigned id leaves the counter
        /// unchanged.
        /// </summary>
        public static int lastShapeID;

        /// <summary>
        /// Runtime caches overwritten by GetSnapRotation and GetCombinedRotation; like rotation,
        /// they are not part of modelBase.
        /// </summary>
        public Quaternion snapRotation = Quaternion.identity;
        public Quaternion combinedRotation = Quaternion.identity;

        /// <summary>
        /// Reads keyframe 0 only, so the shape needs at least one keyframe; position and scale are
        /// printed with two decimals.
        /// </summary>
        public override string ToString()
        {
            return "Shape " + this.modelBase.shapeID + " with mesh " + this.modelBase.meshUID +
                " at " + this.modelBase.keyframes[0].positionX.ToString("F2") + "," + this.modelBase.keyframes[0].positionY.ToString("F2") + "," + this.modelBase.keyframes[0].positionZ.ToString("F2") +
                " scale " + this.modelBase.keyframes[0].scaleX.ToString("F2") + "," + this.modelBase.keyframes[0].scaleY.ToString("F2") + "," + this.modelBase.keyframes[0].scaleZ.ToString("F2");
        }

        /// <summary>
        /// Writes modelBase through DataModelSerializer into a memory stream and returns the bytes.
        /// Only modelBase is written, so the runtime fields of this class are not part of the
        /// result; CloneDataShape pairs this with DoDeserialize.
        /// </summary>
        public byte[] DoSerialize()
        {
            DataModelSerializer myModel = new DataModelSerializer();

            MemoryStream stream = new MemoryStream();
            myModel.Serialize(stream, modelBase);
            byte[] result = stream.ToArray();

            stream.Close();

            return result;
        }

        /// <summary>
        /// Reads the bytes back into the existing modelBase instance. The return value of
        /// Deserialize is discarded, so the outcome depends on the serializer filling that instance
        /// in place.
        /// </summary>
        public void DoDeserialize(byte[] data)
        {
            DataModelSerializer myModel = new DataModelSerializer();
            MemoryStream stream = new MemoryStream(data, 0, data.Length);

            myModel.Deserialize(stream, modelBase, typeof(DataModelShapeBase));
            stream.Close();

            // Other members loop over modifiers without null checks, so a missing list is replaced
            // by an empty one before the CSG type cache is refreshed from it.
            if (this.modelBase.modifiers == null)
                this.modelBase.modifiers = new List<ModifierType>();

            this.tempRuntimeCsgType = this.GetCSGType();
        }

        /// <summary>
        /// Interpolates each byte channel as a float and truncates the result back to a byte.
        /// Example: r going from 100 to 201 at t 0.5 gives 150.5, which is stored as 150.
        /// Mathf.Lerp clamps t to 0..1, so each channel stays between its two end values.
        /// </summary>
        public static SerializableColor LerpColor(SerializableColor from, SerializableColor to, float t)
        {
            SerializableColor c = new SerializableColor();
            c.r = (byte)Mathf.Lerp((float)from.r, (float)to.r, t);
            c.g = (byte)Mathf.Lerp((float)from.g, (float)to.g, t);
            c.b = (byte)Mathf.Lerp((float)from.b, (float)to.b, t);
            c.a = (byte)Mathf.Lerp((float)from.a, (float)to.a, t);
            return c;
        }

        public static Color32 SerializableColorToColor32(SerializableColor color)
        {
            return new Color32(color.r, color.g, color.b, color.a);
        }

        public static SerializableColor Color32ToSerializableColor(Color32 color)
        {
            return new SerializableColor(color.r, color.g, color.b, color.a);
        }

        /// <summary>
        /// Copies all sixteen elements one by one, so the identity starting value is fully
        /// overwritten.
        /// </summary>
        public static Matrix4x4 SerializableMatrixToMatrix4x4(SerializableMatrix m)
        {
            Matrix4x4 mat = Matrix4x4.identity;
            mat.m00 = m.m00;
            mat.m01 = m.m01;
            mat.m02 = m.m02;
            mat.m03 = m.m03;
            mat.m10 = m.m10;
            mat.m11 = m.m11;
            mat.m12 = m.m12;
            mat.m13 = m.m13;
            mat.m20 = m.m20;
            mat.m21 = m.m21;
            mat.m22 = m.m22;
            mat.m23 = m.m23;
            mat.m30 = m.m30;
            mat.m31 = m.m31;
            mat.m32 = m.m32;
            mat.m33 = m.m33;
            return mat;
        }

        /// <summary>
        /// Counterpart of SerializableMatrixToMatrix4x4, passing the elements in row-major order
        /// m00..m33; InsertKeyframe chains both converters to give a keyframe its own matrix
        /// values.
        /// </summary>
        public static SerializableMatrix Matrix4x4ToSerializableMatrix(Matrix4x4 m)
        {
            return new SerializableMatrix(m.m00, m.m01, m.m02, m.m03,
                                          m.m10, m.m11, m.m12, m.m13,
                                          m.m20, m.m21, m.m22, m.m23,
                                          m.m30, m.m31, m.m32, m.m33);
        }

        /// <summary>
        /// Starts with an empty record; CreateShape fills in keyframes and lists afterwards, and
        /// DoDeserialize overwrites the record.
        /// </summary>
        public DataModelShape()
        {
            this.modelBase = new DataModelShapeBase();
        }


        /// <summary>
        /// Wraps an existing record in place rather than copying it. A shape id of zero or below is
        /// replaced by minUnusedShapeID, which the caller must supply, and a null modifier list
        /// becomes empty.
        /// </summary>
        public DataModelShape(DataModelShapeBase dataModelBase, int minUnusedShapeID)
        {
            if (dataModelBase.shapeID <= 0)
            {
                // This must be an old file - generate a new shape id
                dataModelBase.shapeID = minUnusedShapeID;
            }

            this.modelBase = dataModelBase;

            if (this.modelBase.modifiers == null)
                this.modelBase.modifiers = new List<ModifierType>();
        }

        /// <summary>
        /// Builds a shape with exactly one keyframe at time 0 that holds the given position and
        /// scale plus fixed default colours, texture tiling and gradient ramps. Metallic,
        /// smoothness and normal strength come from ShapeManager's defaults. The shape starts with
        /// no modifiers, no snapping and an empty createdByShapes list.
        /// </summary>
        public static DataModelShape CreateShape(string meshId, string textureId, Vector3 vInitialPosition, Vector3 vInitialScale, int parentShapeID = -1, int preassignShapeId = -1)
        {
            DataModelShape shape = new DataModelShape();

            shape.modelBase.keyframes = new List<DataKeyframe>();
            shape.modelBase.createdByShapes = new List<int>();

            DataKeyframe kf = new DataKeyframe();
            kf.positionX = vInitialPosition.x;
            kf.positionY = vInitialPosition.y;
            kf.positionZ = vInitialPosition.z;

            kf.scaleX = vInitialScale.x;
            kf.scaleY = vInitialScale.y;
            kf.scaleZ = vInitialScale.z;

            kf.gradRamp = 0.2f;
            kf.gradTexRamp = 0.2f;

            kf.time = 0;
            kf.rotation = 0;

            kf.shearX = 0;
            kf.shearY = 0;

            kf.colorPrimary = new SerializableColor(200, 200, 200, 255);
            kf.colorSecondary = new SerializableColor(100, 100, 100, 255);
            kf.colorOutline = new SerializableColor(40, 40, 40, 255);
            kf.colorGradient = new SerializableColor(0, 0, 0, 255);
            kf.colorTexGradient = new SerializableColor(255, 255, 255, 255);
            kf.texScaleX = 0.5f;
            kf.texScaleY = 0.5f;
            kf.texOffsetX = 0;
            kf.texOffsetY = 0;
            kf.outlineWidth = 0;
            kf.outlineWidth = 1.0f;

            kf.snapOffsetZ = 0;
            kf.snapRotationX = 0;
            kf.snapRotationY = 0;
            kf.snapRotationZ = 0;

            kf.metallic = ShapeManager.Instance.defaultShapeMetallic;
            kf.smoothness = ShapeManager.Instance.defaultShapeSmoothness;
            kf.normalStrength = ShapeManager.Instance.defaultShapeNormalStrength;
            kf.matcap = 0;

            // The per-keyframe parameter list starts empty because the new shape has no modifiers;
            // AddModifier appends to it later.
            kf.modifierParams = new List<float>();

            shape.modelBase.keyframes.Add(kf);

            shape.modelBase.meshUID = meshId;
            shape.modelBase.textureUID = textureId;
            shape.modelBase.isVideo = false;
            shape.modelBase.isSnapping = false;
            shape.modelBase.modifiers = new List<ModifierType>();

            // -1 means no id was preassigned; any other value is used as given.
            if (preassignShapeId != -1)
            {
                shape.modelBase.shapeID = preassignShapeId;
            }
            else
            {
                ++lastShapeID;
                shape.modelBase.shapeID = lastShapeID;
            }

            // The default of -1 is the same value ToggleSnapping writes when it drops the parent.
            shape.modelBase.parentShapeID = parentShapeID;

            return shape;
        }

        /// <summary>
        /// Adds a keyframe at fTime at the position nIndex that GetKeyframeIndex found. Past the
        /// end it appends a copy of the last keyframe, at 0 it prepends a copy of the first, and
        /// otherwise it inserts a keyframe interpolated between its two neighbours. The copies keep
        /// every value of their source, so the animation does not change; only the time differs.
        /// </summary>
        private void InsertKeyframe(float fTime, int nIndex)
        {
            if (nIndex >= this.modelBase.keyframes.Count)
            {
                // Time is after the end, so just add it to the end
                this.modelBase.keyframes.Add(new DataKeyframe(this.modelBase.keyframes[nIndex - 1]));
                this.modelBase.keyframes[nIndex].time = fTime;
            }
            else if (nIndex == 0)
            {
                // Time is before the start, add to the start
                this.modelBase.keyframes.Insert(0, new DataKeyframe(this.modelBase.keyframes[0]));
                this.modelBase.keyframes[0].time = fTime;
            }
            else
            {
                // Fraction of the way from the previous keyframe to the next. Example: neighbours
                // at 1.0 and 2.0 with fTime 1.5 give 0.5, so each blended value lands halfway.
                float fLerp = (fTime - this.modelBase.keyframes[nIndex - 1].time) / (this.modelBase.keyframes[nIndex].time - this.modelBase.keyframes[nIndex - 1].time);
                DataKeyframe kf = new DataKeyframe();
                kf.time = fTime;
                kf.positionX = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].positionX, this.modelBase.keyframes[nIndex].positionX, fLerp);
                kf.positionY = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].positionY, this.modelBase.keyframes[nIndex].positionY, fLerp);
                kf.positionZ = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].positionZ, this.modelBase.keyframes[nIndex].positionZ, fLerp);
                kf.rotation = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].rotation, this.modelBase.keyframes[nIndex].rotation, fLerp);
                kf.scaleX = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].scaleX, this.modelBase.keyframes[nIndex].scaleX, fLerp);
                kf.scaleY = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].scaleY, this.modelBase.keyframes[nIndex].scaleY, fLerp);
                kf.scaleZ = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].scaleZ, this.modelBase.keyframes[nIndex].scaleZ, fLerp);
                kf.shearX = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].shearX, this.modelBase.keyframes[nIndex].shearX, fLerp);
                kf.shearY = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].shearY, this.modelBase.keyframes[nIndex].shearY, fLerp);

                kf.colorPrimary = LerpColor(this.modelBase.keyframes[nIndex - 1].colorPrimary, this.modelBase.keyframes[nIndex].colorPrimary, fLerp);
                kf.colorSecondary = LerpColor(this.modelBase.keyframes[nIndex - 1].colorSecondary, this.modelBase.keyframes[nIndex].colorSecondary, fLerp);
                kf.colorOutline = LerpColor(this.modelBase.keyframes[nIndex - 1].colorOutline, this.modelBase.keyframes[nIndex].colorOutline, fLerp);
                kf.colorGradient = LerpColor(this.modelBase.keyframes[nIndex - 1].colorGradient, this.modelBase.keyframes[nIndex].colorGradient, fLerp);
                kf.colorTexGradient = LerpColor(this.modelBase.keyframes[nIndex - 1].colorTexGradient, this.modelBase.keyframes[nIndex].colorTexGradient, fLerp);
                kf.texScaleX = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].texScaleX, this.modelBase.keyframes[nIndex].texScaleX, fLerp);
                kf.texScaleY = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].texScaleY, this.modelBase.keyframes[nIndex].texScaleY, fLerp);
                kf.texOffsetX = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].texOffsetX, this.modelBase.keyframes[nIndex].texOffsetX, fLerp);
                kf.texOffsetY = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].texOffsetY, this.modelBase.keyframes[nIndex].texOffsetY, fLerp);
                kf.gradRamp = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].gradRamp, this.modelBase.keyframes[nIndex].gradRamp, fLerp);
                kf.gradTexRamp = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].gradTexRamp, this.modelBase.keyframes[nIndex].gradTexRamp, fLerp);
                kf.outlineWidth = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].outlineWidth, this.modelBase.keyframes[nIndex].outlineWidth, fLerp);
                kf.metallic = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].metallic, this.modelBase.keyframes[nIndex].metallic, fLerp);
                kf.smoothness = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].smoothness, this.modelBase.keyframes[nIndex].smoothness, fLerp);
                kf.normalStrength = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].normalStrength, this.modelBase.keyframes[nIndex].normalStrength, fLerp);
                // Matcap and both matrices are taken from the following keyframe rather than
                // blended; the matrices pass through both converters, which produce new
                // SerializableMatrix values.
                kf.matcap = this.modelBase.keyframes[nIndex].matcap;
                kf.extraTransformMatrix = Matrix4x4ToSerializableMatrix(SerializableMatrixToMatrix4x4(this.modelBase.keyframes[nIndex].extraTransformMatrix));
                kf.totalTransformMatrix = Matrix4x4ToSerializableMatrix(SerializableMatrixToMatrix4x4(this.modelBase.keyframes[nIndex].totalTransformMatrix));

                // snapOffsetZ is set to 0 instead of being taken from either neighbour.
                kf.snapOffsetZ = 0;
                kf.snapRotationX = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].snapRotationX, this.modelBase.keyframes[nIndex].snapRotationX, fLerp);
                kf.snapRotationY = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].snapRotationY, this.modelBase.keyframes[nIndex].snapRotationY, fLerp);
                kf.snapRotationZ = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].snapRotationZ, this.modelBase.keyframes[nIndex].snapRotationZ, fLerp);

                // Parameters are blended pairwise by index, which relies on both neighbours
                // holding the same flat modifier layout.
                for (int i = 0; i < this.modelBase.keyframes[nIndex - 1].modifierParams.Count; ++i)
                {
                    kf.modifierParams.Add(Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].modifierParams[i], this.modelBase.keyframes[nIndex].modifierParams[i], fLerp));
                }

                this.modelBase.keyframes.Insert(nIndex, kf);
            }
        }

        /// <summary>
        /// Changes only the time and does not reorder the list. Call SortKeyframe afterwards,
        /// because GetKeyframeIndex and all interpolation assume ascending times.
        /// </summary>
        public void MoveKeyframe(int keyframeIndex, float ft)
        {
            if (this.modelBase.keyframes.Count > 0 && keyframeIndex < this.modelBase.keyframes.Count)
            {
                this.modelBase.keyframes[keyframeIndex].time = ft;
            }
        }

        public void SortKeyframe()
        {
            // Orders keyframes by ascending time using List.Sort, which is not stable, so
            // keyframes with equal times may swap places.
            this.modelBase.keyframes.Sort((k1, k2) => k1.time.CompareTo(k2.time));
        }

        /// <summary>
        /// Refuses to remove the only remaining keyframe, so a shape that has keyframes keeps at
        /// least one.
        /// </summary>
        public void DeleteKeyframe(int keyframeIndex)
        {
            if (this.modelBase.keyframes.Count > 1 && keyframeIndex < this.modelBase.keyframes.Count)
            {
                this.modelBase.keyframes.RemoveAt(keyframeIndex);
            }
        }

        /// <summary>
        /// Logs one line per keyframe showing its time, x/y position, rotation, x/y scale, shear
        /// and primary colour.
        /// </summary>
        public void OutputDebug(float fTime)
        {
            for (int i = 0; i < this.modelBase.keyframes.Count; ++i)
            {
                Debug.Log("keyframe " + i + " at " + this.modelBase.keyframes[i].time + " pos " + this.modelBase.keyframes[i].positionX + "," + this.modelBase.keyframes[i].positionY
                    + " rot " + this.modelBase.keyframes[i].rotation + " Scale " + this.modelBase.keyframes[i].scaleX + "," + this.modelBase.keyframes[i].scaleY
                    + " Shear " + this.modelBase.keyframes[i].shearX + "," + this.modelBase.keyframes[i].shearY + " Color" + SerializableColorToColor32(this.modelBase.keyframes[i].colorPrimary).ToString());
            }
        }

        /// <summary>
        /// Returns the time of the last keyframe, which is the largest once the keyframes are
        /// sorted; returns 0 when the record or the list is missing or empty.
        /// </summary>
        public float GetShapeAnimationLength()
        {
            if (this.modelBase != null && this.modelBase.keyframes != null)
            {
                if (this.modelBase.keyframes.Count > 0)
                    return this.modelBase.keyframes[this.modelBase.keyframes.Count - 1].time;
            }
            return 0.0f;
        }

        /// <summary>
        /// Finds the first keyframe whose time is greater than fTime; bEnclosed is true when a
        /// keyframe also exists before it, and callers then blend between nIndex-1 and nIndex.
        /// Example with times 0, 1, 2 in read mode: fTime 1.5 gives index 2 enclosed. fTime 1.0
        /// also gives 2 enclosed but with fraction 0, which yields keyframe 1's values. fTime -1
        /// gives 0 and fTime 3 gives 2, both not enclosed, so reads clamp to the end keyframes. An
        /// empty list gives -1.
        /// </summary>
        public void GetKeyframeIndex(float fTime, bool bAddIfNotExisting, out int nIndex, out bool bEnclosed)
        {
            // nIndex will be the index of the keyframe AFTER this time
            bEnclosed = false;
            for (int i = 0; i < this.modelBase.keyframes.Count; ++i)
            {
                // Hack fix for why multiple keyframes were being inserted for very similar times
                if (bAddIfNotExisting && Mathf.Abs(this.modelBase.keyframes[i].time - fTime) < KEYFRAME_RESOLUTION)
                {
                    // A near match returns its own index without inserting anything and leaves
                    // bEnclosed false.
                    nIndex = i;
                    return;
                }
                // In add mode the new keyframe is inserted exactly at this index, so nIndex then
                // points at it and the caller edits the new keyframe.
                if (fTime < this.modelBase.keyframes[i].time)
                {
                    nIndex = i;
                    if (nIndex != 0)
                        bEnclosed = true;
                    if (bAddIfNotExisting)
                        this.InsertKeyframe(fTime, i);
                    return;
                }
            }
            // Past the last keyframe, add mode appends a copy of the last keyframe at fTime and
            // points at it, while read mode points at the last keyframe.
            if (bAddIfNotExisting)
            {
                nIndex = this.modelBase.keyframes.Count;
                this.InsertKeyframe(fTime, this.modelBase.keyframes.Count);
            }
            else
            {
                nIndex = this.modelBase.keyframes.Count - 1;
            }
        }

        /// <summary>
        /// Evaluates every animated value at fTime in one call; HasUnusualTransform and
        /// SetComponentsToMaterial use it. Between two keyframes, numbers, vectors and colours are
        /// blended linearly, and shear is blended before it is turned into a matrix. Outside the
        /// keyframe range, the nearest keyframe's values are returned unchanged.
        /// </summary>
        public void GetComponents(
      float fTime,
      out Vector3 vPosition,
      out float fRotation,
      out Vector3 vScale,
      out Matrix4x4 mShearTransform,
      out Matrix4x4 mExtraTransform,
      out Color cColorPrimary,
      out Color cColorSecondary,
      out Color cColorOutline,
      out Color cColorGradient,
      out Color cColorTexGradient,
      out float fTexScaleX,
      out float fTexScaleY,
      out float fTexOffsetX,
      out float fTexOffsetY,
      out float fGradRamp,
      out float fGradTexRamp,
      out float fOutlineWidth,
      out Vector3 vSnapRotation,
      out float fMetallic,
      out float fSmoothness,
      out float fNormalStrength,
      out int iMatcap)
        {
            if (this.modelBase.keyframes != null && this.modelBase.keyframes.Count > 0)
            {
                int nIndex;
                bool bEnclosed;
                this.GetKeyframeIndex(fTime, false, out nIndex, out bEnclosed);
                if (bEnclosed)
                {
                    // Example: keyframes at 2 and 4 with fTime 2.5 give 0.25.
                    float fLerp = (fTime - this.modelBase.keyframes[nIndex - 1].time) / (this.modelBase.keyframes[nIndex].time - this.modelBase.keyframes[nIndex - 1].time);
                    vPosition = Vector3.Lerp(new Vector3(this.modelBase.keyframes[nIndex - 1].positionX, this.modelBase.keyframes[nIndex - 1].positionY, this.modelBase.keyframes[nIndex - 1].positionZ), new Vector3(this.modelBase.keyframes[nIndex].positionX, this.modelBase.keyframes[nIndex].positionY, this.modelBase.keyframes[nIndex].positionZ), fLerp);
                    fRotation = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].rotation, this.modelBase.keyframes[nIndex].rotation, fLerp);
                    vScale = Vector3.Lerp(new Vector3(this.modelBase.keyframes[nIndex - 1].scaleX, this.modelBase.keyframes[nIndex - 1].scaleY, this.modelBase.keyframes[nIndex - 1].scaleZ), new Vector3(this.modelBase.keyframes[nIndex].scaleX, this.modelBase.keyframes[nIndex].scaleY, this.modelBase.keyframes[nIndex].scaleZ), fLerp);
                    mShearTransform = this.GetShearMatrix(Vector2.Lerp(new Vector2(this.modelBase.keyframes[nIndex - 1].shearX, this.modelBase.keyframes[nIndex - 1].shearY), new Vector2(this.modelBase.keyframes[nIndex].shearX, this.modelBase.keyframes[nIndex].shearY), fLerp));
                    // The extra transform and the matcap are not blended; both come from the later
                    // keyframe of the pair.
                    mExtraTransform = DataModelShape.SerializableMatrixToMatrix4x4(this.modelBase.keyframes[nIndex].extraTransformMatrix);
                    cColorPrimary = DataModelShape.SerializableColorToColor32(DataModelShape.LerpColor(this.modelBase.keyframes[nIndex - 1].colorPrimary, this.modelBase.keyframes[nIndex].colorPrimary, fLerp));
                    cColorSecondary = DataModelShape.SerializableColorToColor32(DataModelShape.LerpColor(this.modelBase.keyframes[nIndex - 1].colorSecondary, this.modelBase.keyframes[nIndex].colorSecondary, fLerp));
                    cColorOutline = DataModelShape.SerializableColorToColor32(DataModelShape.LerpColor(this.modelBase.keyframes[nIndex - 1].colorOutline, this.modelBase.keyframes[nIndex].colorOutline, fLerp));
                    cColorGradient = DataModelShape.SerializableColorToColor32(DataModelShape.LerpColor(this.modelBase.keyframes[nIndex - 1].colorGradient, this.modelBase.keyframes[nIndex].colorGradient, fLerp));
                    cColorTexGradient = DataModelShape.SerializableColorToColor32(DataModelShape.LerpColor(this.modelBase.keyframes[nIndex - 1].colorTexGradient, this.modelBase.keyframes[nIndex].colorTexGradient, fLerp));
                    fTexScaleX = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].texScaleX, this.modelBase.keyframes[nIndex].texScaleX, fLerp);
                    fTexScaleY = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].texScaleY, this.modelBase.keyframes[nIndex].texScaleY, fLerp);
                    fTexOffsetX = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].texOffsetX, this.modelBase.keyframes[nIndex].texOffsetX, fLerp);
                    fTexOffsetY = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].texOffsetY, this.modelBase.keyframes[nIndex].texOffsetY, fLerp);
                    fGradRamp = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].gradRamp, this.modelBase.keyframes[nIndex].gradRamp, fLerp);
                    fGradTexRamp = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].gradTexRamp, this.modelBase.keyframes[nIndex].gradTexRamp, fLerp);
                    fOutlineWidth = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].outlineWidth, this.modelBase.keyframes[nIndex].outlineWidth, fLerp);
                    // Snap rotation is blended per Euler component here, unlike
                    // GetTransformComponents and GetSnapRotation, which slerp quaternions.
                    vSnapRotation = Vector3.Lerp(new Vector3(this.modelBase.keyframes[nIndex - 1].snapRotationX, this.modelBase.keyframes[nIndex - 1].snapRotationY, this.modelBase.keyframes[nIndex - 1].snapRotationZ), new Vector3(this.modelBase.keyframes[nIndex].snapRotationX, this.modelBase.keyframes[nIndex].snapRotationY, this.modelBase.keyframes[nIndex].snapRotationZ), fLerp);
                    fMetallic = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].metallic, this.modelBase.keyframes[nIndex].metallic, fLerp);
                    fSmoothness = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].smoothness, this.modelBase.keyframes[nIndex].smoothness, fLerp);
                    fNormalStrength = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].normalStrength, this.modelBase.keyframes[nIndex].normalStrength, fLerp);
                    iMatcap = this.modelBase.keyframes[nIndex].matcap;
                }
                else
                {
                    vPosition = new Vector3(this.modelBase.keyframes[nIndex].positionX, this.modelBase.keyframes[nIndex].positionY, this.modelBase.keyframes[nIndex].positionZ);
                    fRotation = this.modelBase.keyframes[nIndex].rotation;
                    vScale = new Vector3(this.modelBase.keyframes[nIndex].scaleX, this.modelBase.keyframes[nIndex].scaleY, this.modelBase.keyframes[nIndex].scaleZ);
                    mShearTransform = this.GetShearMatrix(new Vector2(this.modelBase.keyframes[nIndex].shearX, this.modelBase.keyframes[nIndex].shearY));
                    mExtraTransform = DataModelShape.SerializableMatrixToMatrix4x4(this.modelBase.keyframes[nIndex].extraTransformMatrix);
                    cColorPrimary = DataModelShape.SerializableColorToColor32(this.modelBase.keyframes[nIndex].colorPrimary);
                    cColorSecondary = DataModelShape.SerializableColorToColor32(this.modelBase.keyframes[nIndex].colorSecondary);
                    cColorOutline = DataModelShape.SerializableColorToColor32(this.modelBase.keyframes[nIndex].colorOutline);
                    cColorGradient = DataModelShape.SerializableColorToColor32(this.modelBase.keyframes[nIndex].colorGradient);
                    cColorTexGradient = DataModelShape.SerializableColorToColor32(this.modelBase.keyframes[nIndex].colorTexGradient);
                    fTexScaleX = this.modelBase.keyframes[nIndex].texScaleX;
                    fTexScaleY = this.modelBase.keyframes[nIndex].texScaleY;
                    fTexOffsetX = this.modelBase.keyframes[nIndex].texOffsetX;
                    fTexOffsetY = this.modelBase.keyframes[nIndex].texOffsetY;
                    fGradRamp = this.modelBase.keyframes[nIndex].gradRamp;
                    fGradTexRamp = this.modelBase.keyframes[nIndex].gradTexRamp;
                    fOutlineWidth = this.modelBase.keyframes[nIndex].outlineWidth;
                    vSnapRotation = new Vector3(this.modelBase.keyframes[nIndex].snapRotationX, this.modelBase.keyframes[nIndex].snapRotationY, this.modelBase.keyframes[nIndex].snapRotationZ);
                    fMetallic = this.modelBase.keyframes[nIndex].metallic;
                    fSmoothness = this.modelBase.keyframes[nIndex].smoothness;
                    fNormalStrength = this.modelBase.keyframes[nIndex].normalStrength;
                    iMatcap = this.modelBase.keyframes[nIndex].matcap;
                }
            }
            else
            {
                // Values returned when there are no keyframes; they differ from CreateShape's
                // defaults, for example zero scale and a fully transparent white secondary colour.
                vPosition = Vector3.zero;
                fRotation = 0f;
                vScale = Vector3.zero;
                mShearTransform = this.GetShearMatrix(Vector2.zero);
                mExtraTransform = Matrix4x4.identity;
                cColorPrimary = Color.white;
                cColorSecondary = new Color(1f, 1f, 1f, 0f);
                cColorOutline = Color.black;
                cColorGradient = Color.white;
                cColorTexGradient = Color.white;
                fTexScaleX = 0.5f;
                fTexScaleY = 0.5f;
                fTexOffsetX = 0f;
                fTexOffsetY = 0f;
                fGradRamp = 0f;
                fGradTexRamp = 0f;
                fOutlineWidth = 0f;
                vSnapRotation = Vector3.zero;
                fMetallic = 0.165f;
                fSmoothness = 0.35f;
                fNormalStrength = 0.75f;
                iMatcap = 0;
            }
        }


        /// <summary>
        /// Transform-only counterpart of GetComponents that also returns the stored total matrix;
        /// GetMatrix composes its result from these parts. GetKeyframeIndex is called before the
        /// emptiness check, which works because in read mode it returns -1 without reading an empty
        /// list.
        /// </summary>
        public void GetTransformComponents(float fTime, out Vector3 vPosition, out float fRotation, out Quaternion qSnapRotation, out Vector3 vScale, out Matrix4x4 mShearTransform, out Matrix4x4 mExtraTransformMatrix, out Matrix4x4 mTotalTransformMatrix)
        {
            int nIndex;
            bool bEnclosed;
            this.GetKeyframeIndex(fTime, false, out nIndex, out bEnclosed);

            if (this.modelBase.keyframes.Count > 0)
            {
                if (bEnclosed)
                {
                    float fLerp = (fTime - this.modelBase.keyframes[nIndex - 1].time) / (this.modelBase.keyframes[nIndex].time - this.modelBase.keyframes[nIndex - 1].time);
                    vPosition = Vector3.Lerp(new Vector3(this.modelBase.keyframes[nIndex - 1].positionX, this.modelBase.keyframes[nIndex - 1].positionY, this.modelBase.keyframes[nIndex - 1].positionZ), new Vector3(this.modelBase.keyframes[nIndex].positionX, this.modelBase.keyframes[nIndex].positionY, this.modelBase.keyframes[nIndex].positionZ), fLerp);
                    fRotation = Mathf.Lerp(this.modelBase.keyframes[nIndex - 1].rotation, this.modelBase.keyframes[nIndex].rotation, fLerp);
                    vScale = Vector3.Lerp(new Vector3(this.modelBase.keyframes[nIndex - 1].scaleX, this.modelBase.keyframes[nIndex - 1].scaleY, this.modelBase.keyframes[nIndex - 1].scaleZ), new Vector3(this.modelBase.keyframes[nIndex].scaleX, this.modelBase.keyframes[nIndex].scaleY, this.modelBase.keyframes[nIndex].scaleZ), fLerp);
                    mShearTransform = this.GetShearMatrix(Vector2.Lerp(new Vector2(this.modelBase.keyframes[nIndex - 1].shearX, this.modelBase.keyframes[nIndex - 1].shearY), new Vector2(this.modelBase.keyframes[nIndex].shearX, this.modelBase.keyframes[nIndex].shearY), fLerp));
                    mExtraTransformMatrix = SerializableMatrixToMatrix4x4(this.modelBase.keyframes[nIndex].extraTransformMatrix);
                    mTotalTransformMatrix = SerializableMatrixToMatrix4x4(this.modelBase.keyframes[nIndex].totalTransformMatrix);
                    // Snap rotations are slerped as quaternions, so snap angles of 350 and 10 meet
                    // at 0 halfway, rather than at the 180 that a per-component blend would give.
                    Quaternion A = Quaternion.Euler(new Vector3(this.modelBase.keyframes[nIndex - 1].snapRotationX, this.modelBase.keyframes[nIndex - 1].snapRotationY, this.modelBase.keyframes[nIndex - 1].snapRotationZ));
                    Quaternion B = Quaternion.Euler(new Vector3(this.modelBase.keyframes[nIndex].snapRotationX, this.modelBase.keyframes[nIndex].snapRotationY, this.modelBase.keyframes[nIndex].snapRotationZ));
                    qSnapRotation = Quaternion.Slerp(A, B, fLerp);
                }
                else
                {
                    vPosition = new Vector3(this.modelBase.keyframes[nIndex].positionX, this.modelBase.keyframes[nIndex].positionY, this.modelBase.keyframes[nIndex].positionZ);
                    fRotation = this.modelBase.keyframes[nIndex].rotation;
                    vScale = new Vector3(this.modelBase.keyframes[nIndex].scaleX, this.modelBase.keyframes[nIndex].scaleY, this.modelBase.keyframes[nIndex].scaleZ);
                    mShearTransform = this.GetShearMatrix(new Vector2(this.modelBase.keyframes[nIndex].shearX, this.modelBase.keyframes[nIndex].shearY));
                    mExtraTransformMatrix = SerializableMatrixToMatrix4x4(this.modelBase.keyframes[nIndex].extraTransformMatrix);
                    mTotalTransformMatrix = SerializableMatrixToMatrix4x4(this.modelBase.keyframes[nIndex].totalTransformMatrix);
                    qSnapRotation = Quaternion.Euler(new Vector3(this.modelBase.keyframes[nIndex].snapRotationX, this.modelBase.keyframes[nIndex].snapRotationY, this.modelBase.keyframes[nIndex].snapRotationZ));
                }
            }
            else
            {
                vPosition = Vector3.zero;
                fRotation = 0;
                vScale = Vector3.zero;
                mShearTransform = Matrix4x4.identity;
                mExtraTransformMatrix = Matrix4x4.identity;
                mTotalTransformMatrix = Matrix4x4.identity;
                qSnapRotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// True when the shape at time 0 has any shear or a non-identity extra transform, meaning
        /// position, rotation and scale alone cannot describe it. Only those two matrices are
        /// checked; the other outputs are ignored.
        /// </summary>
        public bool HasUnusualTransform()
        {
            Vector3 vPosition;
            float fRotation;
            Vector3 vScale;
            Matrix4x4 mShearTransform, mExtraTransform;
            Color cColorPrimary, cColorSecondary, cColorOutline;
            Color cColorGradient, cColorTexGradient;
            float fTexScaleX, fTexScaleY, fTexOffsetX, fTexOffsetY;
            float fGradRamp, fGradTexRamp, fOutlineWidth;
            Vector3 vSnapRotation;
            float fMetallic, fSmoothness, fNormalStrength;
            int iMatcap;

            this.GetComponents(
              0,
              out vPosition,
              out fRotation,
              out vScale,
              out mShearTransform,
              out mExtraTransform,
              out cColorPrimary,
              out cColorSecondary,
              out cColorOutline,
              out cColorGradient,
              out cColorTexGradient,
              out fTexScaleX,
              out fTexScaleY,
              out fTexOffsetX,
              out fTexOffsetY,
              out fGradRamp,
              out fGradTexRamp,
              out fOutlineWidth,
              out vSnapRotation,
              out fMetallic,
              out fSmoothness,
              out fNormalStrength,
              out iMatcap);

            return !mShearTransform.isIdentity || !mExtraTransform.isIdentity;
        }

        /// <summary>
        /// Writes the colours, texture tiling, gradient bounds and surface values evaluated at
        /// fTime onto the material's shader properties. It then picks the shader by matcap and sets
        /// the gradient styles from the record.
        /// </summary>
        public void SetComponentsToMaterial(Material material, float fTime)
        {
            Vector3 vPosition;
            float fRotation;
            Vector3 vScale;
            Matrix4x4 mShearMatrix, mExtraTransform;
            Color cColorPrimary, cColorSecondary, cColorOutline;
            Color cColorGradient, cColorTexGradient;
            float fTexScaleX, fTexScaleY, fTexOffsetX, fTexOffsetY;
            float fGradRamp, fGradTexRamp, fOutlineWidth;
            Vector3 vSnapRotation;
            float fMetallic, fSmoothness, fNormalStrength;
            int iMatcap;

            this.GetComponents(
              fTime,
              out vPosition,
              out fRotation,
              out vScale,
              out mShearMatrix,
              out mExtraTransform,
              out cColorPrimary,
              out cColorSecondary,
              out cColorOutline,
              out cColorGradient,
              out cColorTexGradient,
              out fTexScaleX,
              out fTexScaleY,
              out fTexOffsetX,
              out fTexOffsetY,
              out fGradRamp,
              out fGradTexRamp,
              out fOutlineWidth,
              out vSnapRotation,
              out fMetallic,
              out fSmoothness,
              out fNormalStrength,
              out iMatcap);
            material.SetColor("_Color", cColorPrimary);
            material.SetColor("_Color2", cColorSecondary);
            // Outline colour and width are written only when the width is positive; with a width
            // of 0 the material keeps whatever outline values it already had. The width goes
            // through RuntimeEditor.ConvertRange with a 0–1 source range and a 0–0.24 target
            // range.
            if (fOutlineWidth > 0)
            {
                material.SetColor("_OutlineColor", cColorOutline);
                material.SetFloat("_Outline", RuntimeEditor.ConvertRange(0f, 1f, 0f, 0.24f, fOutlineWidth));
            }
            material.SetColor("_Gradient", cColorGradient);
            material.SetColor("_TexGradient", cColorTexGradient);

            material.SetTextureScale("_MainTex", new Vector2(fTexScaleX, fTexScaleY));
            material.SetTextureOffset("_MainTex", new Vector2(fTexOffsetX, fTexOffsetY));

            // Both gradient ramps go through ConvertRange with a 0–1 source range and a 0–5 target
            // range.
            material.SetFloat("_Bound", RuntimeEditor.ConvertRange(0f, 1f, 0f, 5f, fGradRamp));
            material.SetFloat("_TexBound", RuntimeEditor.ConvertRange(0f, 1f, 0f, 5f, fGradTexRamp));

            material.SetFloat("_Metallic", fMetallic);
            material.SetFloat("_Smoothness", fSmoothness);
            material.SetFloat("_Scale", fNormalStrength);

            // Matcap 0 selects the plain shader variant. Any other value selects the matcap
            // variant and is used as an index into matcapTextures, so it must be a valid index
            // there.
            if (iMatcap == 0)
            {
                material.shader = Shader.Find("Hidden/Toony Colors Pro 2/Variants/Mobile Specular");
            }
            else
            {
                material.shader = Shader.Find("Hidden/Toony Colors Pro 2/Variants/Mobile Specular Matcap");
                material.SetTexture("_MatCap", DesignManager.Instance.customColour.matcapTextures[iMatcap]);
            }

            // Gradient styles map linear to 0.5, radial to 0 and shading to 1. Only radial also
            // writes an orientation: 0 for UP_DOWN and 1 otherwise. Any other GradientType leaves
            // the material's previous values.
            switch (this.modelBase.baseGradient)
            {
                case GradientType.LINEAR:
                    material.SetFloat("_GradStyle", 0.5f);
                    break;
                case GradientType.RADIAL:
                    material.SetFloat("_GradStyle", 0f);
                    material.SetFloat("_GradOrientation", (this.modelBase.baseGradientOrientation == GradientOrientation.UP_DOWN ? 0f : 1f));
                    break;
                case GradientType.SHADING:
                    material.SetFloat("_GradStyle", 1f);
                    break;
            }
            switch (this.modelBase.textureGradient)
            {
                case GradientType.LINEAR:
                    material.SetFloat("_TexGradStyle", 0.5f);
                    break;
                case GradientType.RADIAL:
                    material.SetFloat("_TexGradStyle", 0f);
                    material.SetFloat("_TexGradOrientation", this.modelBase.textureGradientOrientation == GradientOrientation.UP_DOWN ? 0f : 1f);
                    break;
                case GradientType.SHADING:
                    material.SetFloat("_TexGradStyle", 1f);
                    break;
            }
        }



        /// <summary>
        /// Returns the matcap of the keyframe at nIndex, which is the later keyframe when fTime
        /// falls between two; returns -1 when there are no keyframes.
        /// </summary>
        public int GetMatcap(float fTime = 0f)
        {
            int nIndex;
            bool bEnclosed;
            this.GetKeyframeIndex(fTime, false, out nIndex, out bEnclosed);
            if (this.modelBase.keyframes.Count > 0)
            {
                return this.modelBase.keyframes[nIndex].matcap;
            }
            return -1;
        }

        /// <summary>
        /// Returns metallic, smoothness and normal strength packed as x, y, z, interpolated the
        /// same way as in GetComponents; returns a zero vector without keyframes.
        /// </summary>
        public Vector3 GetMetallicSmoothnessNormalStrength(float fTime = 0f)
        {
            int nIndex;
            bool bEnclosed;
            this.GetKeyframeIndex(fTime, false, out nIndex, out bEnclosed);
            if (this.modelBase.keyframes.Count > 0)
            {
                if (bEnclosed)
                {
                    float fLerp = (fTime - this.modelBase.keyframes[nIndex - 1].time) / (this.modelBase.keyframes[nIndex].time - this.modelBase.keyframes[nIndex - 1].time);
                    return Vector3.Lerp(new Vector3(this.modelBase.keyframes[nIndex - 1].metallic,
                  this.modelBase.keyframes[nIndex - 1].smoothness,
                  this.modelBase.keyframes[nIndex - 1].normalStrength),
                      new Vector3(this.modelBase.keyframes[nIndex].metallic,
                      this.modelBase.keyframes[nIndex].smoothness,
                      this.modelBase.keyframes[nIndex].normalStrength), fLerp);

                }
                else
                {
                    return new Vector3(this.modelBase.keyframes[nIndex].metallic,
                      this.modelBase.keyframes[nIndex].smoothness,
                      this.modelBase.keyframes[nIndex].normalStrength);
                }
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Same lookup and blend as GetComponents, but for position only; returns a zero vector
        /// when there are no keyframes. Move reads the current position through this.
        /// </summary>
        public Vector3 GetPosition(float fTime = 0f)
        {
            int nIndex;
            bool bEnclosed;
            this.GetKeyframeIndex(fTime, false, out nIndex, out bEnclosed);
            if (this.modelBase.keyframes.Count > 0)
            {
                if (bEnclosed)
                {
                    float fLerp = (fTime - this.modelBase.keyframes[nIndex - 1].time) / (this.modelBase.keyframes[nIndex].time - this.modelBase.keyframes[nIndex - 1].time);
                    return Vector3.Lerp(new Vector3(this.modelBase.keyframes[nIndex - 1].positionX,
                      this.modelBase.keyframes[nIndex - 1].positionY,
                      this.modelBase.keyframes[nIndex - 1].positionZ),
                      new Vector3(this.modelBase.keyframes[nIndex].positionX,
                      this.modelBase.keyframes[nIndex].positionY,
                      this.modelBase.keyframes[nIndex].positionZ), fLerp);
                    
                }
                else
                {
                    return new Vector3(this.modelBase.keyframes[nIndex].positionX,
                      this.modelBase.keyframes[nIndex].positionY,
                      this.modelBase.keyframes[nIndex].positionZ);
                }
            }
            
            return Vector3.zero;
        }

        /// <summary>
        /// Checks only the keyframe at nIndex with exact float comparison, so between two keyframes
        /// only the later one counts. It needs at least one keyframe, because nIndex is -1
        /// otherwise.
        /// </summary>
        public bool IsSnapRotationZero(float fTime)
        {
            int nIndex;
            bool bEnclosed;
            this.GetKeyframeIndex(fTime, false, out nIndex, out bEnclosed);
            return (this.modelBase.keyframes[nIndex].snapRotationX == 0
                && this.modelBase.keyframes[nIndex].snapRotationY == 0
                && this.modelBase.keyframes[nIndex].snapRotationZ == 0);
        }

        /// <summary>
        /// Combines the snap rotation with the in-plane angle about -Z, with snap applied
        /// outermost, in the same order GetMatrix uses. Along the way it writes the snapRotation,
        /// rotation and combinedRotation fields.
        /// </summary>
        public Quaternion GetCombinedRotation(float fTime)
        {
            snapRotation = GetSnapRotation(fTime);
            float rotation = GetRotation(fTime);
            combinedRotation = snapRotation * Quaternion.AngleAxis(rotation, -Vector3.forward);
            return combinedRotation;
        }


        /// <summary>
        /// Slerps between quaternions built from the two keyframes' Euler angles and returns
        /// identity when there are no keyframes; the result is also stored in the snapRotation
        /// field.
        /// </summary>
        public Quaternion GetSnapRotation(float fTime = 0f)
        {
            int keyframeIndex;
            bool bEnclosed;
            GetKeyframeIndex(fTime, false, out keyframeIndex, out bEnclosed);
            if (modelBase.keyframes.Count > 0)
            {
                if (bEnclosed)
                {
                    float t = (fTime - modelBase.keyframes[keyframeIndex - 1].time) / (modelBase.keyframes[keyframeIndex].time - modelBase.keyframes[keyframeIndex - 1].time);
                    Quaternion q1 = Quaternion.Euler(new Vector3(modelBase.keyframes[keyframeIndex - 1].snapRotationX, modelBase.keyframes[keyframeIndex - 1].snapRotationY, modelBase.keyframes[keyframeIndex - 1].snapRotationZ));
                    Quaternion q2 = Quaternion.Euler(new Vector3(modelBase.keyframes[keyframeIndex].snapRotationX, modelBase.keyframes[keyframeIndex].snapRotationY, modelBase.keyframes[keyframeIndex].snapRotationZ));
                    snapRotation = Quaternion.Slerp(q1, q2, t);

                }
                else
                {
                    snapRotation = Quaternion.Euler(new Vector3(modelBase.keyframes[keyframeIndex].snapRotationX, modelBase.keyframes[keyframeIndex].snapRotationY, modelBase.keyframes[keyframeIndex].snapRotationZ));
                }
            }
            else
            {
                snapRotation = Quaternion.identity;
            }
            return snapRotation;
        }


        /// <summary>
        /// Blends the in-plane angle in degrees as a plain number, so 350 and 10 meet at 180
        /// halfway. The result is stored in the rotation field as well as returned.
        /// </summary>
        public float GetRotation(float fTime = 0f)
        {
            GetKeyframeIndex(fTime, false, out int index, out bool enclosed);
            if (modelBase.keyframes.Count > 0)
            {
                if (enclosed)
                {
                    float t = (fTime - modelBase.keyframes[index - 1].time) / (modelBase.keyframes[index].time - modelBase.keyframes[index - 1].time);
                    rotation = Mathf.Lerp(modelBase.keyframes[index - 1].rotation, modelBase.keyframes[index].rotation, t);

                }
                else
                {
                    rotation = modelBase.keyframes[index].rotation;
                }
            }
            else
            {
                rotation = 0f;
            }

            return rotation;
        }

        /// <summary>
        /// Scale at fTime, blended component by component; the local branch of Scale reads it.
        /// </summary>
        public Vector3 GetScale(float fTime = 0f)
        {
            GetKeyframeIndex(fTime, false, out int index, out bool enclosed);
            if (modelBase.keyframes.Count > 0)
            {
                if (enclosed)
                {
                    float t = (fTime - modelBase.keyframes[index - 1].time) / (modelBase.keyframes[index].time - modelBase.keyframes[index - 1].time);
                    return Vector3.Lerp(new Vector3(modelBase.keyframes[index - 1].scaleX, modelBase.keyframes[index - 1].scaleY, modelBase.keyframes[index - 1].scaleZ), new Vector3(modelBase.keyframes[index].scaleX, modelBase.keyframes[index].scaleY, modelBase.keyframes[index].scaleZ), t);

                }
                else
                {
                    return new Vector3(modelBase.keyframes[index].scaleX, modelBase.keyframes[index].scaleY, modelBase.keyframes[index].scaleZ);
                }
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Shear at fTime; with no keyframes, Vector3.zero converts implicitly to a zero Vector2.
        /// </summary>
        public Vector2 GetShear(float fTime)
        {
            GetKeyframeIndex(fTime, false, out int index, out bool enclosed);
            if (modelBase.keyframes.Count > 0)
            {
                if (enclosed)
                {
                    float t = (fTime - modelBase.keyframes[index - 1].time) / (modelBase.keyframes[index].time - modelBase.keyframes[index - 1].time);
                    return Vector2.Lerp(new Vector2(modelBase.keyframes[index - 1].shearX, modelBase.keyframes[index - 1].shearY), new Vector2(modelBase.keyframes[index].shearX, modelBase.keyframes[index].shearY), t);

                }
                return new Vector2(modelBase.keyframes[index].shearX, modelBase.keyframes[index].shearY);
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Builds a shear in the XY plane: x gains vShear.x times y, and y gains vShear.y times x,
        /// while Z and translation are untouched. Example: shear (0.5, 0) moves the point (0, 2) to
        /// (1, 2). SetComponentsFromMatrix reads these same two elements back.
        /// </summary>
        public Matrix4x4 GetShearMatrix(Vector2 vShear)
        {
            Matrix4x4 result = Matrix4x4.identity;
            result.m00 = 1f;
            result.m01 = vShear.x;
            result.m10 = vShear.y;
            result.m11 = 1f;
            return result;
        }

        /// <summary>
        /// Composes translation, rotation (snap rotation times the angle about -Z) and scale, then
        /// shear, then the extra matrix. Points therefore get the extra transform first and the
        /// translation last; SetComponentsFromMatrix peels these factors off in the reverse order.
        /// </summary>
        public Matrix4x4 GetMatrix(float fTime)
        {
            GetTransformComponents(fTime, out var vPosition, out var rotation, out var QubeRotation, out var vScale, out var mShearTransform,out var mExtraTransformMatrix, out var mTotalTransformMatrix);
            Matrix4x4 totalMatrix = Matrix4x4.TRS(new Vector3(vPosition.x, vPosition.y, vPosition.z), QubeRotation * Quaternion.AngleAxis(rotation, - Vector3.forward), new Vector3(vScale.x, vScale.y, vScale.z)) * mShearTransform *mExtraTransformMatrix;
            _ = mTotalTransformMatrix != totalMatrix;
            return totalMatrix;
        }

        /// <summary>
        /// Splits a full matrix into keyframe components at fTime, reversing GetMatrix. The input
        /// is first recorded as the total matrix. Translation, rotation, scale and shear are then
        /// read off one by one and each removed by left-multiplying with its inverse, and whatever
        /// remains becomes the extra matrix. Each setter runs GetKeyframeIndex in add mode, so the
        /// first may insert a keyframe and the later ones find that same keyframe.
        /// </summary>
        public void SetComponentsFromMatrix(float fTime, Matrix4x4 matrix)
        {
            this.SetTotalTransformMatrix(fTime, matrix);

            // matrix is a local struct copy, so peeling factors off it never changes the total
            // matrix already stored.
            Vector3 position = GetPositionFromMatrix(ref matrix);
            matrix = Matrix4x4.Translate(-position) * matrix;

            // Rotation is read from the Z and Y columns through LookRotation, which normalizes
            // them, so the scale left in those columns does not change the length of the
            // quaternion.
            Quaternion rotation = GetRotationFromMatrix(ref matrix);
            Matrix4x4 rotMatrix = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
            matrix = rotMatrix.inverse * matrix;

            // Scale is the length of each column across all four rows, measured after translation
            // and rotation are removed.
            Vector3 vScale = GetScaleFromMatrix(ref matrix);
            Matrix4x4 scaleMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, vScale);
            matrix = scaleMatrix.inverse * matrix;

            Vector3 vShear = GetShearFromMatrix(ref matrix);
            Matrix4x4 shearMatrix = this.GetShearMatrix(vShear);
            matrix = shearMatrix.inverse * matrix;

            this.SetPosition(fTime, position);
            // The in-plane angle is the negated Euler Z angle, matching the -Z axis that GetMatrix
            // rotates about.
            float fRotation = -rotation.eulerAngles.z;
            this.SetRotation(fTime, fRotation);
            this.SetScale(fTime, vScale);
            this.SetShear(fTime, vShear);
            this.SetExtraTransformMatrix(fTime, matrix);

            // Whatever remains after removing that Z part becomes the snap rotation, so the snap
            // rotation times AngleAxis(fRotation, -Z) reproduces the extracted rotation exactly.
            Quaternion zRotation = Quaternion.AngleAxis(fRotation, -Vector3.forward);
            rotation *= Quaternion.Inverse(zRotation);
            this.SetSnapRotation(rotation, fTime);
        }

        /// <summary>
        /// Angle in degrees of a rotation about Z, computed from m10 over m11 and negated. For a
        /// pure Z rotation by 30 degrees, m10/m11 is tan 30, which gives -30. Atan only returns
        /// angles between -90 and 90, so larger turns are not distinguished.
        /// </summary>
        static float GetZRotationFromMatrix(ref Matrix4x4 matrix)
        {
            return -Mathf.Rad2Deg * Mathf.Atan(matrix.m10 / matrix.m11);
        }

        /// <summary>
        /// Builds the rotation whose forward direction is the matrix's Z column and whose up
        /// direction is its Y column.
        /// </summary>
        public static Quaternion GetRotationFromMatrix(ref Matrix4x4 matrix)
        {
            Vector3 forward;
            forward.x = matrix.m02;
            forward.y = matrix.m12;
            forward.z = matrix.m22;

            Vector3 upwards;
            upwards.x = matrix.m01;
            upwards.y = matrix.m11;
            upwards.z = matrix.m21;

            return Quaternion.LookRotation(forward, upwards);
        }

        /// <summary>
        /// Translation is the fourth column.
        /// </summary>
        static Vector3 GetPositionFromMatrix(ref Matrix4x4 matrix)
        {
            float x = matrix.m03;
            float y = matrix.m13;
            float z = matrix.m23;
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Each axis scale is the magnitude of a whole column including the bottom row, which is 0
        /// for affine matrices. Example: a column (0, 3, 4, 0) gives a scale of 5.
        /// </summary>
        public static Vector3 GetScaleFromMatrix(ref Matrix4x4 matrix)
        {
            Vector3 scale;
            scale.x = new Vector4(matrix.m00, matrix.m10, matrix.m20, matrix.m30).magnitude;
            scale.y = new Vector4(matrix.m01, matrix.m11, matrix.m21, matrix.m31).magnitude;
            scale.z = new Vector4(matrix.m02, matrix.m12, matrix.m22, matrix.m32).magnitude;
            return scale;
        }

        /// <summary>
        /// Reads m01 and m10, the elements GetShearMatrix writes; the z component is always 0.
        /// </summary>
        static Vector3 GetShearFromMatrix(ref Matrix4x4 m)
        {
            return new Vector3(m.m01, m.m10, 0f);
        }

        /// <summary>
        /// Offsets the position at fTime by vDelta, inserting a keyframe there if needed. With
        /// moveChildren set, ShapeManager is asked to move the shapes whose parent is this shape's
        /// id by the same delta.
        /// </summary>
        public void Move(Vector3 vDelta, float fTime, bool moveChildren = true)
        {
            Vector3 position = this.GetPosition(fTime);
            Vector3 vPosition = position + new Vector3(vDelta.x, vDelta.y, vDelta.z);
            this.SetPosition(fTime, vPosition);

            if(moveChildren)
            {
                ShapeManager.Instance.MoveAllShapesWithParent(this.modelBase.shapeID, vDelta, fTime);
            }
        }

        /// <summary>
        /// Rotates about a pivot frame located at vCenter and oriented by qRotation. The shape
        /// matrix is moved into that frame, rotated by qRotationToApply, moved back out, and then
        /// split into keyframe components at fTime. qRotation only sets the frame; the amount of
        /// turning comes from qRotationToApply.
        /// </summary>
        public void Rotate(Vector3 vCenter, Quaternion qRotation, Quaternion qRotationToApply, float fTime)
        {
            Matrix4x4 sourceMat = GetMatrix(fTime);
            Matrix4x4 localRotationMat = Matrix4x4.TRS(Vector3.zero, qRotationToApply, Vector3.one);
            Matrix4x4 offsetMat = Matrix4x4.TRS(vCenter, qRotation, Vector3.one);
            Matrix4x4 invOffsetMat = offsetMat.inverse;

            // The matrices act right to left: the source first, then into the pivot frame, then
            // the rotation, then back out.
            Matrix4x4 destMat = offsetMat * localRotationMat * invOffsetMat * sourceMat;
            SetComponentsFromMatrix(fTime, destMat);
        }

        /// <summary>
        /// Local scaling multiplies the stored scale component by component and ignores the pivot.
        /// Otherwise the scale is applied along the pivot frame's axes and the result is decomposed
        /// as in Rotate, so a non-uniform scale on a rotated shape can leave shear or extra-matrix
        /// terms.
        /// </summary>
        public void Scale(Vector3 vCenter, Quaternion qRotation, Vector3 vScale, bool bLocalScale, float fTime)
        {
            if (bLocalScale)
            {
                Vector3 newScale = GetScale(fTime);
                newScale.Scale(vScale);
                this.SetScale(fTime, newScale);
            }
            else
            {
                Matrix4x4 sourceMat = this.GetMatrix(fTime);
                Matrix4x4 aroundOriginMat = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(vScale.x, vScale.y, vScale.z));
                Matrix4x4 offsetMat = Matrix4x4.TRS(vCenter, qRotation, Vector3.one);
                Matrix4x4 invOffsetMat = offsetMat.inverse;

                Matrix4x4 destMat = offsetMat * aroundOriginMat * invOffsetMat * sourceMat;
                this.SetComponentsFromMatrix(fTime, destMat);
            }
        }

        /// <summary>
        /// Uses the same pivot scheme as Rotate, with the matrix from GetShearMatrix as the middle
        /// factor.
        /// </summary>
        public void Shear(Vector3 vCenter, Quaternion qRotation, Vector2 vShear, float fTime)
        {
            Matrix4x4 sourceMat = this.GetMatrix(fTime);
            Matrix4x4 shearMat = this.GetShearMatrix(vShear);
            Matrix4x4 offsetMat = Matrix4x4.TRS(vCenter, qRotation, Vector3.one);
            Matrix4x4 invOffsetMat = offsetMat.inverse;

            Matrix4x4 destMat = offsetMat * shearMat * invOffsetMat * sourceMat;
            this.SetComponentsFromMatrix(fTime, destMat);
        }

        /// <summary>
        /// Changes the Z scale of the keyframe at fTime and returns the ratio of new to old. The
        /// delta is multiplied by 50 and subtracted, and the result is clamped to ShapeManager's
        /// minimum and maximum heights times 50. Example: scaleZ 10 with delta 0.1 gives 5 when
        /// inside the limits, a ratio of 0.5; a positive delta shrinks the shape.
        /// </summary>
        public float Extrude(float extrudeDelta, float fTime)
        {
            this.GetKeyframeIndex(fTime, true, out int nIndex, out bool bEnclosed);
            float zScaleMax = ShapeManager.Instance.maximumShapeHeight;
            float zScaleMin = ShapeManager.Instance.minimumShapeHeight;
            float fNewScaleZ = Mathf.Clamp(this.modelBase.keyframes[nIndex].scaleZ - 50.0f * extrudeDelta, zScaleMin * 50, zScaleMax * 50);
            float fScaleChange = fNewScaleZ / this.modelBase.keyframes[nIndex].scaleZ;
            this.modelBase.keyframes[nIndex].scaleZ = fNewScaleZ;
            return fScaleChange;
        }

        /// <summary>
        /// Adds fDelta to the Z position of the keyframe at fTime; unlike Move, it does not touch
        /// child shapes.
        /// </summary>
        public void Raise(float fDelta, float fTime)
        {
            this.GetKeyframeIndex(fTime, true, out int nIndex, out bool bEnclosed);
            this.modelBase.keyframes[nIndex].positionZ += fDelta;
        }

        /// <summary>
        /// Each setter from here on writes to the keyframe GetKeyframeIndex returns in add mode.
        /// That is either an existing keyframe within 0.1 of fTime or a new one inserted there, so
        /// an edit between keyframes fixes the current interpolated state into a new keyframe.
        /// </summary>
        public void SetPosition(float fTime, Vector3 vPosition)
        {
            this.GetKeyframeIndex(fTime, true, out int nIndex, out bool bEnclosed);
            this.modelBase.keyframes[nIndex].positionX = vPosition.x;
            this.modelBase.keyframes[nIndex].positionY = vPosition.y;
            this.modelBase.keyframes[nIndex].positionZ = vPosition.z;
        }

        public void SetRotation(float fTime, float fNewRotation)
        {
            this.GetKeyframeIndex(fTime, true, out int nIndex, out bool bEnclosed);
            this.modelBase.keyframes[nIndex].rotation = fNewRotation;
        }

        public void SetScale(float fTime, Vector3 vNewScale)
        {
            this.GetKeyframeIndex(fTime, true, out int nIndex, out bool bEnclosed);
            this.modelBase.keyframes[nIndex].scaleX = vNewScale.x;
            this.modelBase.keyframes[nIndex].scaleY = vNewScale.y;
            this.modelBase.keyframes[nIndex].scaleZ = vNewScale.z;
        }

        void SetShear(float fTime, Vector2 vShear)
        {
            this.GetKeyframeIndex(fTime, true, out int nIndex, out bool bEnclosed);
            this.modelBase.keyframes[nIndex].shearX = vShear.x;
            this.modelBase.keyframes[nIndex].shearY = vShear.y;
        }

        void SetTotalTransformMatrix(float fTime, Matrix4x4 m)
        {
            this.GetKeyframeIndex(fTime, true, out int nIndex, out bool bEnclosed);
            // The stored full matrix is what GetTransformComponents reports as the total
            // transform.
            this.modelBase.keyframes[nIndex].totalTransformMatrix = Matrix4x4ToSerializableMatrix(m);
        }

        void SetExtraTransformMatrix(float fTime, Matrix4x4 m)
        {
            this.GetKeyframeIndex(fTime, true, out int nIndex, out bool bEnclosed);
            // The leftover matrix that GetMatrix multiplies in last.
            this.modelBase.keyframes[nIndex].extraTransformMatrix = Matrix4x4ToSerializableMatrix(m);
        }

        /// <summary>
        /// A transformation about this keyframe's position, but not one of the regular
        /// transforms (position, scale, rotation, shear). Once a transformation is made, it's combined
        /// with the existing extra transform.
        /// </summary>
        public void ModifyExtraTransformMatrix(float fTime, Matrix4x4 mod)
        {
            this.GetKeyframeIndex(fTime, true, out int nIndex, out bool bEnclosed);
            Matrix4x4 extraTransform = SerializableMatrixToMatrix4x4(this.modelBase.keyframes[nIndex].extraTransformMatrix);
            // mod is on the left, so when applied to points it acts after the existing extra
            // transform.
            this.modelBase.keyframes[nIndex].extraTransformMatrix = Matrix4x4ToSerializableMatrix(mod * extraTransform);
        }

        /// <summary>
        /// colorName uses the same shader property names that SetComponentsToMaterial writes. An
        /// unknown name leaves the colours unchanged, though a keyframe may already have been
        /// inserted. The Color converts implicitly to Color32, so each channel is clamped and
        /// quantized to a byte.
        /// </summary>
        public void SetColor(Color color, string colorName, float fTime)
        {
            this.GetKeyframeIndex(fTime, true, out int nIndex, out bool bEnclosed);
            Color32 color32 = color;
            switch (colorName)
            {
                case "_Color":
                    this.modelBase.keyframes[nIndex].colorPrimary = Color32ToSerializableColor(color32);
                    break;
                case "_Color2":
                    this.modelBase.keyframes[nIndex].colorSecondary = Color32ToSerializableColor(color32);
                    break;
                case "_OutlineColor":
                    this.modelBase.keyframes[nIndex].colorOutline = Color32ToSerializableColor(color32);
                    break;
                case "_Gradient":
                    this.modelBase.keyframes[nIndex].colorGradient = Color32ToSerializableColor(color32);
                    break;
                case "_TexGradient":
                    this.modelBase.keyframes[nIndex].colorTexGradient = Color32ToSerializableColor(color32);
                    break;
            }
        }

        public void SetMatcap(int matcap, float fTime)
        {
            this.GetKeyframeIndex(fTime, true, out int nIndex, out bool bEnclosed);
            // 0 selects the non-matcap shader in SetComponentsToMaterial; any other value indexes
            // matcapTextures there.
            this.modelBase.keyframes[nIndex].matcap = matcap;
        }

        public void SetMetallic(float fValue, float fTime)
        {
            this.GetKeyframeIndex(fTime, true, out int nIndex, out bool bEnclosed);
            this.modelBase.keyframes[nIndex].metallic = fValue;
        }

        public void SetSmoothness(float fValue, float fTime)
        {
            this.GetKeyframeIndex(fTime, true, out int nIndex, out bool bEnclosed);
            this.modelBase.keyframes[nIndex].smoothness = fValue;
        }

        public void SetNormalStrength(float fValue, float fTime)
        {
            this.GetKeyframeIndex(fTime, true, out int nIndex, out bool bEnclosed);
            this.modelBase.keyframes[nIndex].normalStrength = fValue;
        }

        public void SetTextureScale(float fValueX, float fValueY, float fTime)
        {
            this.GetKeyframeIndex(fTime, true, out int nIndex, out bool bEnclosed);
            this.modelBase.keyframes[nIndex].texScaleX = fValueX;
            this.modelBase.keyframes[nIndex].texScaleY = fValueY;
        }

        public void SetTextureOffset(float fValueX, float fValueY, float fTime)
        {
            this.GetKeyframeIndex(fTime, true, out int nIndex, out bool bEnclosed);
            this.modelBase.keyframes[nIndex].texOffsetX = fValueX;
            this.modelBase.keyframes[nIndex].texOffsetY = fValueY;
        }

        /// <summary>
        /// Routes by colour name: "_Color" and "_Gradient" write the base ramp, and "_Color2" and
        /// "_TexGradient" write the texture ramp. SetComponentsToMaterial maps these to _Bound and
        /// _TexBound. Any other name changes nothing.
        /// </summary>
        public void SetGradRamp(float fValue, float fTime, string sColorTemp)
        {
            this.GetKeyframeIndex(fTime, true, out int nIndex, out bool bEnclosed);
            if (sColorTemp == "_Color" || sColorTemp == "_Gradient")
            {
                this.modelBase.keyframes[nIndex].gradRamp = fValue;
            }
            else if (sColorTemp == "_Color2" || sColorTemp == "_TexGradient")
            {
                this.modelBase.keyframes[nIndex].gradTexRamp = fValue;
            }
        }

        public void SetOutlineWidth(float fValue, float fTime)
        {
            this.GetKeyframeIndex(fTime, true, out int nIndex, out bool bEnclosed);
            // A width of 0 or below makes SetComponentsToMaterial skip the outline properties.
            this.modelBase.keyframes[nIndex].outlineWidth = fValue;
        }

        /// <summary>
        /// Flips the snapping flag and returns the new state. Switching off also resets the parent
        /// to -1; switching on leaves the parent as it is.
        /// </summary>
        public bool ToggleSnapping()
        {
            this.modelBase.isSnapping = !this.modelBase.isSnapping;

            // Now should we remove the parent?
            if (!this.modelBase.isSnapping)
            {
                this.modelBase.parentShapeID = -1;
            }

            return this.modelBase.isSnapping;
        }

        /// <summary>
        /// Stores the Euler angles Unity reports, each in the range 0..360; GetSnapRotation turns
        /// them back into a quaternion with Quaternion.Euler.
        /// </summary>
        public void SetSnapRotation(Quaternion rotation, float fTime)
        {
            this.GetKeyframeIndex(fTime, true, out int nIndex, out bool bEnclosed);
            this.modelBase.keyframes[nIndex].snapRotationX = rotation.eulerAngles.x;
            this.modelBase.keyframes[nIndex].snapRotationY = rotation.eulerAngles.y;
            this.modelBase.keyframes[nIndex].snapRotationZ = rotation.eulerAngles.z;
        }

        /// <summary>
        /// Number of parameter slots each modifier owns in every keyframe's flat modifierParams
        /// list: 0 for the listed boolean and cut types, and 3 for every other type, including
        /// CSG_INTERSECT.
        /// </summary>
        int GetNumParamsForModifier(ModifierType type)
        {
            int nParamCount = 3;
            if (type == ModifierType.CSG_UNION ||
              type == ModifierType.CSG_SUBTRACT ||
              type == ModifierType.MCUT_SUBTRACT_V2 ||
              type == ModifierType.MCUT_SUBTRACT_V3 ||
              type == ModifierType.MCUT_SUBTRACT_V4 ||
              type == ModifierType.CSG_CGAL)
                nParamCount = 0;
            return nParamCount;
        }

        /// <summary>
        /// Appends the modifier and its zero-filled parameter slots to the end of every keyframe's
        /// list, so parameter order stays equal to modifier order; returns the new modifier's
        /// index.
        /// </summary>
        public int AddModifier(ModifierType type)
        {
            this.modelBase.modifiers.Add(type);
            int nParamCount = this.GetNumParamsForModifier(type);
            for (int i = 0; i < this.modelBase.keyframes.Count; ++i)
            {
                for (int j = 0; j < nParamCount; ++j)
                    this.modelBase.keyframes[i].modifierParams.Add(0);
            }

            this.tempRuntimeCsgType = GetCSGType();

            return this.modelBase.modifiers.Count - 1;
        }

        /// <summary>
        /// Removes the first modifier of this type. Its parameter offset is the total slot count of
        /// the modifiers before it. For example, with a three-slot type, then CSG_UNION, then
        /// another three-slot type, removing the last one deletes slots 3..5 from each keyframe.
        /// The keyframe loop stops at the first keyframe holding fewer parameters than the modifier
        /// owns.
        /// </summary>
        public void RemoveModifier(ModifierType type)
        {
            int nParamCount = this.GetNumParamsForModifier(type);
            int nParamOffset = 0;
            for (int i = 0; i < this.modelBase.modifiers.Count; ++i)
            {
                if (this.modelBase.modifiers[i] == type)
                {
                    for (int j = 0; j < this.modelBase.keyframes.Count; ++j)
                    {
                        if (nParamCount <= this.modelBase.keyframes[j].modifierParams.Count)
                            this.modelBase.keyframes[j].modifierParams.RemoveRange(nParamOffset, nParamCount);
                        else
                            break;
                    }
                    break;
                }
                else nParamOffset += this.GetNumParamsForModifier(this.modelBase.modifiers[i]);
            }
            // List.Remove also drops only the first match, which is the same entry located above;
            // if the type is absent, nothing changes.
            this.modelBase.modifiers.Remove(type);
        }

        /// <summary>
        /// Text shapes never require subdivision; otherwise, any modifier other than CSG_UNION or
        /// CSG_SUBTRACT does.
        /// </summary>
        public bool GetRequiresSubdivision()
        {
            if (!this.modelBase.isText)
            {
                for (int i = 0; i < this.modelBase.modifiers.Count; ++i)
                {
                    if (this.modelBase.modifiers[i] != ModifierType.CSG_UNION && this.modelBase.modifiers[i] != ModifierType.CSG_SUBTRACT)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The first union or subtract in modifier order wins; returns NONE when neither is
        /// present.
        /// </summary>
        public ModifierType GetCSGType()
        {
            for (int i = 0; i < this.modelBase.modifiers.Count; ++i)
            {
                switch (this.modelBase.modifiers[i])
                {
                    case ModifierType.CSG_UNION:
                    case ModifierType.CSG_SUBTRACT:
                        return this.modelBase.modifiers[i];
                    default: break;
                }
            }
            return ModifierType.NONE;
        }

        public bool IsUsingCGAL()
        { 
            for (int i = 0; i < this.modelBase.modifiers.Count; ++i)
            { 
                switch (this.modelBase.modifiers[i])
                {
                    case ModifierType.CSG_CGAL: return true;
                    default: break;
                }
            }
            return false;
        }

        public bool IsUsingMCut()
        {
            for (int i = 0; i < this.modelBase.modifiers.Count; ++i)
            {
                switch (this.modelBase.modifiers[i])
                {
                    case ModifierType.MCUT_SUBTRACT_V2:
                    case ModifierType.MCUT_SUBTRACT_V3:
                    case ModifierType.MCUT_SUBTRACT_V4:
                        return true;
                    default: break;
                }
            }
            return false;
        }

        /// <summary>
        /// A CGAL or MCut modifier anywhere in the list returns false at once, even if a union,
        /// subtract or intersect came before it; for example, [CSG_UNION, MCUT_SUBTRACT_V2] gives
        /// false.
        /// </summary>
        public bool IsUsingCSG()
        {
            // This really is just used to decide whether to call the Boolean or not..
            bool bCsg = false;
            for (int i = 0; i < this.modelBase.modifiers.Count; ++i)
            {
                switch (this.modelBase.modifiers[i])
                {
                    case ModifierType.CSG_SUBTRACT: bCsg = true; break;
                    case ModifierType.CSG_UNION: bCsg = true; break;
                    case ModifierType.CSG_INTERSECT: bCsg = true; break;

                    case ModifierType.CSG_CGAL: return false;

                    case ModifierType.MCUT_SUBTRACT_V2: return false;
                    case ModifierType.MCUT_SUBTRACT_V3: return false;
                    case ModifierType.MCUT_SUBTRACT_V4: return false;
                    default: break;
                }
            }
            return bCsg;
        }

        /// <summary>
        /// True only when an MCUT_SUBTRACT_V3 modifier is present, the same type that
        /// GetMCutVersionType maps to OrderedResults.
        /// </summary>
        public bool ShouldOrderResults()
        {
            for (int i = 0; i < this.modelBase.modifiers.Count; ++i)
            {
                if (this.modelBase.modifiers[i] == ModifierType.MCUT_SUBTRACT_V3)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The first MCut modifier in list order decides the version; returns None when there is
        /// none.
        /// </summary>
        public MCut_Dotnet.McutVersionType GetMCutVersionType()
        {
            for (int i = 0; i < this.modelBase.modifiers.Count; ++i)
            {
                switch (this.modelBase.modifiers[i])
                { 
                    case ModifierType.MCUT_SUBTRACT_V2:
                        return MCut_Dotnet.McutVersionType.Original;
                    case ModifierType.MCUT_SUBTRACT_V3:
                        return MCut_Dotnet.McutVersionType.OrderedResults;
                    case ModifierType.MCUT_SUBTRACT_V4:
                        return MCut_Dotnet.McutVersionType.ImprovedV1;
                    default: break;
                }
            }
            return MCut_Dotnet.McutVersionType.None;
        }

        /// <summary>
        /// Collects, depth first and without duplicate entries, the ids of the shapes this one was
        /// created from, and recursively the shapes those were created from. Each id is looked up
        /// through ShapeManager and its ViewShape; an id whose shape is missing or lacks a
        /// ViewShape is still added but not expanded.
        /// </summary>
        public void GetCreatingShapes(ref List<int> shapes, bool usedMCut)
        {
            if (this.modelBase.createdByShapes == null || (this.modelBase.createdByShapes != null && this.modelBase.createdByShapes.Count == 0))
                return;

            List<int> createdByShapes = GetCreatedByShapesOnly(usedMCut);
            for (int i = 0; i < createdByShapes.Count; ++i)
            {
                int shapeId = createdByShapes[i];
                if (!shapes.Contains(shapeId))
                    shapes.Add(shapeId);
                GameObject shapeGo = ShapeManager.Instance.GetShapeById(shapeId);
                if (shapeGo != null && shapeGo.GetComponent<ViewShape>())
                {
                    shapeGo.GetComponent<ViewShape>().dataModelShape.GetCreatingShapes(ref shapes, usedMCut);
                }
            }
        }
        
        /// <summary>
        /// With MCut results, the last createdByShapes entry is taken as the generated shape's id.
        /// Without MCut, or with an empty or missing list, there is no such id and -1 is returned.
        /// </summary>
        public int GetGeneratedShapeIndex(bool usedMCut)
        {
            if (this.modelBase.createdByShapes == null)
                return -1;
            if (this.modelBase.createdByShapes.Count == 0)
                return -1;

            if (usedMCut && this.modelBase.createdByShapes.Count > 0)
                return this.modelBase.createdByShapes[this.modelBase.createdByShapes.Count - 1];

            return -1;
        }

        /// <summary>
        /// Without MCut it returns the stored list itself, so the caller's changes affect the
        /// record. With MCut it returns a new list of every entry except the last, which
        /// GetGeneratedShapeIndex reports separately.
        /// </summary>
        public List<int> GetCreatedByShapesOnly(bool usedMCut)
        { 
            if (!usedMCut)
                return this.modelBase.createdByShapes;

            if (this.modelBase.createdByShapes == null || this.modelBase.createdByShapes.Count == 0)
                return new List<int>();

            return this.modelBase.createdByShapes.GetRange(0, this.modelBase.createdByShapes.Count - 1);
        }

        /// <summary>
        /// Copies through a serialize and deserialize round trip into a fresh shape. Fields outside
        /// modelBase start at their defaults, apart from the CSG type, which DoDeserialize
        /// recomputes.
        /// </summary>
        public static DataModelShape CloneDataShape(DataModelShape template)
        {
            DataModelShape clone = new DataModelShape();
            clone.DoDeserialize(template.DoSerialize());
            return clone;
        }

        /// <summary>
        /// The stored lock flag only takes effect while ChallengeManager exists and has an active
        /// challenge.
        /// </summary>
        public bool IsLocked()
        {
            return modelBase.isLocked && ChallengeManager.Instance != null && ChallengeManager.Instance.activeChallenge != null;
        }
    }
}
