/*
 * Holds one mesh handed on for cutting: its name, transform, vertices as Vector3 and as flat
 * doubles, polygon index rows, a string form, a space flag, a scale and a winding order. Every
 * constructor gives the instance a fresh GUID as UniqueId. The copy constructor duplicates the
 * vertex lists but shares the inner index rows. The mesh-result constructor aliases all of the
 * lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MCut_Dotnet
{
    public class MCutInput
    {
        public string UniqueId { get; private set; }
        public string TargetName { get; set; }
        public Transform ShapeTransform { get; set; }
        public List<Vector3> Verts { get; set; } = new List<Vector3>();
        public List<double> DoubleVerts { get; set; } = new List<double>();
        public List<List<int>> PolygonIndices { get; set; } = new List<List<int>>();
        public string ObjString { get; set; }
        public bool IsWorldSpace { get; set; }
        /// <summary>
        /// Starts at Vector3.one; the mesh-result constructor never sets it, so it keeps that value
        /// there.
        /// </summary>
        public Vector3 ReferredLossyScale { get; set; } = Vector3.one;
        public WindOrderType WindOrderType { get; set; }

        public MCutInput()
        {
            // UniqueId has no initializer and a private setter, so it is still null here and the
            // check always passes.
            if (String.IsNullOrEmpty(this.UniqueId))
            {
                this.UniqueId = Guid.NewGuid().ToString();
            }
        }
        
        public MCutInput(MCutInput targetInput)
        {
            // A new id rather than the source's, so the copy is told apart from its source.
            this.UniqueId = Guid.NewGuid().ToString();
            this.TargetName = targetInput.TargetName;
            this.ShapeTransform = targetInput.ShapeTransform;
            this.Verts = new List<Vector3>(targetInput.Verts);
            this.DoubleVerts = new List<double>(targetInput.DoubleVerts);
            // Only the outer list is new; the inner index rows are shared with the source.
            this.PolygonIndices = new List<List<int>>(targetInput.PolygonIndices);
            this.ReferredLossyScale = targetInput.ReferredLossyScale;
            this.ObjString = targetInput.ObjString;
            this.IsWorldSpace = targetInput.IsWorldSpace;
            this.WindOrderType = targetInput.WindOrderType;
        }

        /// <summary>
        /// The lists are taken by reference from the mesh result, not copied.
        /// </summary>
        public MCutInput(Custom.Tool.TriangleMeshResult meshResult, bool isWorldSpace = true, WindOrderType facingType = MCut_Dotnet.WindOrderType.CW)
        {
            // ShapeTransform is left null and ReferredLossyScale stays at Vector3.one; unless the
            // caller passes other values, the input is marked world space with CW winding.
            this.UniqueId = Guid.NewGuid().ToString();
            this.TargetName = meshResult.meshName;
            this.Verts = meshResult.MeshVertices;
            this.DoubleVerts = meshResult.MeshDoubleVerts;
            this.PolygonIndices = meshResult.MeshIndices;
            this.ObjString = meshResult.ObjString;
            this.IsWorldSpace = isWorldSpace;
            this.WindOrderType = facingType;
        }
    }
}
