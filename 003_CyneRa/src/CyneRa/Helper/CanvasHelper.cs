/*
 * Builds DataModelMesh records from Unity meshes and checks designs for CSG use. Both mesh
 * builders copy the vertices and, when given a source transform, move them and the flat polygon
 * vertex list into that transform's frame. That frame comes from the transform's "mcut" child when
 * one exists, read through a temporary clone from GetClone and converted by the
 * ConvertMeshDataToLocalSpace pair. The builders then fill in UVs, generate the split mesh, save,
 * and register the record with MeshManager. ValidateUsedLibraries looks at current shapes first
 * and then at undo history, and marks any non-null design as validated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI.Extensions;
using DataModel;
using CyneRa.Legacy;

namespace CyneRa.Helper
{
    #region mesh creation

    public static class CanvasHelper
    {
        #region Public APIs

        /// <summary>
        /// Builds, saves and registers a mesh record named by name; an empty or null uid gets a
        /// fresh GUID, and objString is stored as given. polygonVerts must be non-null and hold
        /// flat x, y, z triples, because it is converted three values at a time and copied with
        /// ToArray. When sourceTransform is null, vertices and polygon data stay in the space they
        /// arrived in.
        /// </summary>
        public static DataModelMesh CreateDataModelMeshFromNativeMesh(string name, Transform sourceTransform, Mesh newMesh, List<double> polygonVerts,
            List<List<int>> polygonIndices = null, string uid = "", string objString = "")
        {
            DataModelMesh tempDataMesh = new DataModelMesh();

            tempDataMesh.uniqueID = !string.IsNullOrEmpty(uid) ? uid : SocialManager.Instance.GenerateGUID();
            tempDataMesh.ownerID = SocialManager.Instance.m_nUserID;
            tempDataMesh.ownerName = SocialManager.Instance.m_sUsername;
            tempDataMesh.meshName = name;
            tempDataMesh.SetLocalisedName(tempDataMesh.meshName);
            tempDataMesh.meshType = MeshType.Basic;

            tempDataMesh.isBaseDataLoaded = true;
            tempDataMesh.attachmentPoints = new Vector3[0];
            tempDataMesh.attachmentRotations = new Vector3[0];
            tempDataMesh.initialScale = 1.0f;
            tempDataMesh.isGenerated = true;

            tempDataMesh.vertices = new Vector3[newMesh.vertices.Length];
            Array.Copy(newMesh.vertices, tempDataMesh.vertices, newMesh.vertices.Length);

            var tempPolyVerts = polygonVerts;
            Vector2[] tempUVs;

            if (sourceTransform != null)
            {
                var tempCutTransform = sourceTransform.Find("mcut");
                if (tempCutTransform == null)
                {
                    tempCutTransform = sourceTransform;
                }

                // The clone takes world position and rotation with unit scale, and the conversion
                // reads only position and rotation, so no scale of the source is undone.
                var tempDummyCutTransform = GetClone(tempCutTransform, false, false, true);
                tempDataMesh.vertices = ConvertMeshDataToLocalSpace(tempDataMesh.vertices, tempDummyCutTransform.position, tempDummyCutTransform.rotation);
                tempPolyVerts = ConvertMeshDataToLocalSpace(tempPolyVerts, tempDummyCutTransform.position, tempDummyCutTransform.rotation);

                // Unity defers Object.Destroy to the end of the frame; by then both conversions
                // have already read the clone's position and rotation.
                UnityEngine.Object.Destroy(tempDummyCutTransform.gameObject);
            }

            tempDataMesh.doubleVerts = tempPolyVerts.ToArray();

            tempUVs = new Vector2[newMesh.vertices.Length];
            // Generated UVs are assigned onto newMesh itself, so the caller's mesh changes as a
            // side effect. The copy below needs at least one UV per vertex.
            if (newMesh.uv.Length == 0)
            {
                newMesh.uv = UvCalculator.CalculateUVs(newMesh.vertices, 1f);
            }

            Array.Copy(newMesh.uv, tempUVs, newMesh.vertices.Length);

            tempDataMesh.uv = tempUVs;
            tempDataMesh.triangles = newMesh.triangles;
            tempDataMesh.polygonIndices = polygonIndices;
            tempDataMesh.objStr = objString;

            // Runs only after every geometry field is filled; Save and AddMeshData come last, once
            // the record is complete.
            tempDataMesh.GenerateSmoothSplitMesh();

            tempDataMesh.Save(true, true, true, false, true);
            MeshManager.Instance.AddMeshData(tempDataMesh);

            return tempDataMesh;
        }

        /// <summary>
        /// Same pipeline as the overload above, except that the mesh name is the unique ID and
        /// objStr is left unset. Only an empty-string meshId triggers GUID generation.
        /// </summary>
        public static DataModelMesh CreateDataModelMeshFromNativeMesh(string meshId, Mesh newMesh, List<double> polygonVerts,
            List<List<int>> polygonIndices = null, Transform sourceTransform = null)
        {
            DataModelMesh tempDataMesh = new DataModelMesh();

            tempDataMesh.uniqueID = meshId != "" ? meshId : SocialManager.Instance.GenerateGUID();
            tempDataMesh.ownerID = SocialManager.Instance.m_nUserID;
            tempDataMesh.ownerName = SocialManager.Instance.m_sUsername;
            tempDataMesh.meshName = tempDataMesh.uniqueID;
            tempDataMesh.SetLocalisedName(tempDataMesh.meshName);
            tempDataMesh.meshType = MeshType.Basic;

            tempDataMesh.isBaseDataLoaded = true;
            tempDataMesh.attachmentPoints = new Vector3[0];
            tempDataMesh.attachmentRotations = new Vector3[0];
            tempDataMesh.initialScale = 1.0f;
            tempDataMesh.isGenerated = true;

            tempDataMesh.vertices = new Vector3[newMesh.vertices.Length];
            Array.Copy(newMesh.vertices, tempDataMesh.vertices, newMesh.vertices.Length);

            var tempPolyVerts = polygonVerts;
            Vector2[] tempUVs;

            if (sourceTransform != null)
            {
                var tempCutTransform = sourceTransform.Find("mcut");
                if (tempCutTransform == null)
                {
                    tempCutTransform = sourceTransform;
                }

                var tempDummyCutTransform = GetClone(tempCutTransform, false, false, true);
                tempDataMesh.vertices = ConvertMeshDataToLocalSpace(tempDataMesh.vertices, tempDummyCutTransform.position, tempDummyCutTransform.rotation);
                tempPolyVerts = ConvertMeshDataToLocalSpace(tempPolyVerts, tempDummyCutTransform.position, tempDummyCutTransform.rotation);

                UnityEngine.Object.Destroy(tempDummyCutTransform.gameObject);
            }

            tempDataMesh.doubleVerts = tempPolyVerts.ToArray();

            tempUVs = new Vector2[newMesh.vertices.Length];
            if (newMesh.uv.Length == 0)
            {
                newMesh.uv = UvCalculator.CalculateUVs(newMesh.vertices, 1f);
            }

            Array.Copy(newMesh.uv, tempUVs, newMesh.vertices.Length);

            tempDataMesh.uv = tempUVs;
            tempDataMesh.triangles = newMesh.triangles;
            tempDataMesh.polygonIndices = polygonIndices;

            tempDataMesh.GenerateSmoothSplitMesh();

            tempDataMesh.Save(true, true, true, false, true);
            MeshManager.Instance.AddMeshData(tempDataMesh);

            return tempDataMesh;
        }

        /// <summary>
        /// Sets hasCSGUsed and hasValidatedBoolean; a null design is left untouched. Live shapes
        /// are checked first. Undo history, which needs each saved shape deserialized, is scanned
        /// only when no live shape uses CSG, and both loops stop at the first hit.
        /// </summary>
        public static void ValidateUsedLibraries(DesignInfo targetDesign)
        {
            if (targetDesign == null)
            {
                return;
            }

            bool tempHasCsgUsage = false;

            if (targetDesign.shapeList != null && targetDesign.shapeList.Count > 0)
            {
                foreach (var tempShape in targetDesign.shapeList)
                {
                    if (tempShape.IsUsingCSG())
                    {
                        tempHasCsgUsage = true;
                        break;
                    }
                }
            }

            if (tempHasCsgUsage)
            {
                targetDesign.hasCSGUsed = true;
                targetDesign.hasValidatedBoolean = true;
                return;
            }

            // Current shapes are safe, but deleted CSG shapes may still exist in undo history.
            if (targetDesign.undoList != null && targetDesign.undoList.Count > 0)
            {
                foreach (var tempUndoHistory in targetDesign.undoList)
                {
                    if (tempUndoHistory == null || tempUndoHistory.serializedShapes == null || tempUndoHistory.serializedShapes.Count == 0)
                    {
                        continue;
                    }

                    foreach (var tempUndoState in tempUndoHistory.serializedShapes)
                    {
                        if (tempUndoState.bufferDataModelShape == null || tempUndoState.bufferDataModelShape.Length == 0)
                        {
                            continue;
                        }

                        // Each buffered undo state is rebuilt into a throwaway shape only to ask
                        // IsUsingCSG; the shape is not added to the design.
                        var tempShape = new DataModelShape();
                        tempShape.DoDeserialize(tempUndoState.bufferDataModelShape);

                        if (tempShape.IsUsingCSG())
                        {
                            tempHasCsgUsage = true;
                            break;
                        }
                    }

                    if (tempHasCsgUsage)
                    {
                        break;
                    }
                }
            }

            if (tempHasCsgUsage)
            {
                targetDesign.hasCSGUsed = true;
                targetDesign.hasValidatedBoolean = true;
                return;
            }

            // Reached only when neither live shapes nor any undo state uses CSG; the design is
            // still marked as validated.
            targetDesign.hasCSGUsed = false;
            targetDesign.hasValidatedBoolean = true;
        }

        #endregion

        #region Converters

        /// <summary>
        /// Subtracts the offset, then applies the inverse rotation. Example: offset (1, 0, 0),
        /// identity rotation and vertex (3, 2, 0) give (2, 2, 0); with a 90 degree rotation about
        /// Z, that result is then turned back by 90 degrees. Returns a new array and leaves verts
        /// unchanged.
        /// </summary>
        private static Vector3[] ConvertMeshDataToLocalSpace(Vector3[] verts, in Vector3 worldSpaceOffset, in Quaternion worldSpaceRotOffset)
        {
            var tempVertices = new Vector3[verts.Length];
            for (var i = 0; i < verts.Length; i++)
            {
                tempVertices[i] = Quaternion.Inverse(worldSpaceRotOffset) * (verts[i] - worldSpaceOffset); // Align with world space normal
            }

            return tempVertices;
        }

        /// <summary>
        /// Applies the same transform to a flat list of x, y, z doubles, so the count must be a
        /// multiple of three because each step reads i + 1 and i + 2. Values pass through float and
        /// lose precision: 1e8 + 1 comes back as 1e8.
        /// </summary>
        private static List<double> ConvertMeshDataToLocalSpace(List<double> verts, in Vector3 worldSpaceOffset, in Quaternion worldSpaceRotOffset)
        {
            var tempVertices = new List<double>();
            for (var i = 0; i < verts.Count; i += 3)
            {
                var tempVert = new Vector3((float)verts[i], (float)verts[i + 1], (float)verts[i + 2]);
                var tempConvertedVert = Quaternion.Inverse(worldSpaceRotOffset) * (tempVert - worldSpaceOffset); // Align with world space normal

                tempVertices.Add(tempConvertedVert[0]);
                tempVertices.Add(tempConvertedVert[1]);
                tempVertices.Add(tempConvertedVert[2]);
            }

            return tempVertices;
        }

        /// <summary>
        /// The new transform copies the target's world position, world rotation and local scale,
        /// and each flag replaces its part with zero, identity or one. The caller owns the new
        /// GameObject and must destroy it.
        /// </summary>
        private static Transform GetClone(Transform targetTransform, bool ignorePos = false, bool ignoreRot = false, bool ignoreScale = false)
        {
            var tempTransform = new GameObject("DummyTransform").GetOrAddComponent<Transform>();
            tempTransform.position = ignorePos ? Vector3.zero : targetTransform.position;
            tempTransform.rotation = ignoreRot ? Quaternion.identity : targetTransform.rotation;
            tempTransform.localScale = ignoreScale ? Vector3.one : targetTransform.localScale;

            return tempTransform;
        }

        #endregion
    }

    #endregion
}
