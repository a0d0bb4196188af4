/*
 * Runtime form of a sketch surface's serializable record, adding a normal, a root transform and a
 * constraint graph that JSON leaves out. The constructors bind a root transform, force its local
 * scale to one and store its local-to-world matrix. DoSerialize and DoDeserialize move the
 * persisted fields out and in, and ClearAndReset empties the history but keeps the id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Sketch.Core;
using Sketch.Helper;
using Sketch.Tool;
using UnityEngine;

namespace Sketch.Data
{
    public class SurfaceData : DataModel.SerializableSurfaceData
    {
        [JsonIgnore] public Vector3 Normal { get; set; }

        [JsonIgnore] public Transform SurfaceRootTransform { get; private set; }
        [JsonIgnore] public PlaneConstraintGraph SurfaceConstraintGraph { get; set; }

        public SurfaceData()
        {
        }

        /// <summary>
        /// Scale is reset before the matrix is captured, so the stored matrix holds the current
        /// position and rotation with a local scale of one.
        /// </summary>
        public SurfaceData(string uniqueId, Transform surfaceTransform, bool isDefaultPlane = false)
        {
            UniqueId = uniqueId;
            IsDefaultPlane = isDefaultPlane;
            SurfaceRootTransform = surfaceTransform;
            SurfaceRootTransform.localScale = Vector3.one;
            SurfaceTransformMatrix = SurfaceRootTransform.localToWorldMatrix.ToSerializableMatrix();
        }

        public SurfaceData(Vector3 normal, Vector3 point, Transform root, bool isDefaultPlane = false)
        {
            UniqueId = Math3d.CalculatePlaneEquationAsString(normal, point);
            SurfaceRootTransform = root;
            if (SurfaceRootTransform)
            {
                SurfaceRootTransform.localScale = Vector3.one;
            }

            // With no root, the matrix stays null and Normal is the passed normal. With a root,
            // Normal is the root's up axis mapped back into the root's own space, and the passed
            // normal is not used.
            SurfaceTransformMatrix = SurfaceRootTransform == null
                ? null
                : SurfaceRootTransform.localToWorldMatrix.ToSerializableMatrix();
            IsDefaultPlane = isDefaultPlane;
            Normal = SurfaceRootTransform == null
                ? normal
                : SurfaceRootTransform.InverseTransformVector(SurfaceRootTransform.up);
        }

        public void UpdateTransformValue(Transform targetTransform, Matrix4x4 newValue)
        {
            SurfaceRootTransform = targetTransform;
            // Position and rotation come from the matrix, while scale is skipped and then forced
            // to one, as in the constructors.
            SerializableHelper.SetTransformFromMatrix(SurfaceRootTransform, ref newValue, true);
            SurfaceRootTransform.localScale = Vector3.one;
        }

        public void ClearAndReset()
        {
            if (SurfaceActionRecords != null && SurfaceActionRecords.Count > 0) SurfaceActionRecords.Clear();
            MeshUID = string.Empty;
            CurrentActionIndex = 0;
            SurfaceConstraintGraph = null;
        }

        public DataModel.SerializableSurfaceData DoSerialize()
        {
            return GetSerializableData();
        }

        public void DoDeserialize(string meshUID, DataModel.SerializableSurfaceData baseData)
        {
            UniqueId = baseData.UniqueId;
            IsDefaultPlane = baseData.IsDefaultPlane;
            SurfaceTransformMatrix = baseData.SurfaceTransformMatrix;
            // The records are copied into a new list, so later edits leave baseData's list alone;
            // a null list there makes the List constructor throw. Normal and the root transform
            // are not restored here.
            SurfaceActionRecords = new List<DataModel.SketchRecordActionGeneric>(baseData.SurfaceActionRecords);
            CurrentActionIndex = baseData.CurrentActionIndex;
            MeshUID = meshUID;
        }
    }
}
