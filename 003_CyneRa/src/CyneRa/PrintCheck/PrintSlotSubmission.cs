/*
 * Serializable per-design print figures: identifier, score, floating shape count, cut-off flag,
 * bounds and volume.
 */
using System;
using UnityEngine;

namespace CyneRa.PrintCheck
{
    [Serializable]
    public class PrintSlotSubmission
    {
        public string designUID;
        public int printScore;
        public int floatingShapes;
        public bool isCutOff;
        public Vector3 bounds;
        public float volume;
    }
}
