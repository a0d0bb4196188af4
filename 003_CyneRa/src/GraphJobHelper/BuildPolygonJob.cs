/*
 * Runs the polygon-mesh rebuild for the current sketch surface as a threaded job and logs when it
 * starts and when OnFinished runs.
 */
using System.Collections.Generic;
using Sketch.Core;
using UnityEngine;

namespace GraphJobHelper
{
    public class BuildPolygonJob : Job
    {
        public List<(List<string> vertices, List<Vector3> polyPoints)> foundCycles;

        protected override void ThreadFunction()
        {
            Debug.Log("Starting Polygon Build Job");
            SketchOnSurface.RebuildPolyMeshOnSurface(DrawingManager.CurrentSketchSurface,false);
       
        }

        protected override void OnFinished()
        {
            Debug.Log("Polygon Build Finished");
        }
    }
}
