// Stand-in for Shapes.PolylinePath (Shapes asset): the points of a polyline to draw; keeps them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Shapes
{
    public class PolylinePath : IDisposable
    {
        public readonly List<Vector3> points = new List<Vector3>();

        public int Count => points.Count;

        public void AddPoint(Vector3 point) { points.Add(point); }
        public void AddPoint(Vector3 point, float thickness, Color color) { points.Add(point); }
        public void ClearAllPoints() { points.Clear(); }
        public void Dispose() { points.Clear(); }
    }
}
