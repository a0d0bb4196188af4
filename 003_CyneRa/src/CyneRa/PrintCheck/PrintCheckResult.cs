/*
 * Serializable outcome of a print check: a score, shape IDs grouped into three lists, and a
 * platform cut state starting at NotInitialized.
 */
using System;
using System.Collections.Generic;

namespace CyneRa.PrintCheck
{
    [Serializable]
    public class PrintCheckResult
    {
        public int printScore = 0;
        public List<int> floatingShapeIds = new List<int>();
        public List<int> unionedShapeIds = new List<int>();
        public List<int> unsupportedShapeIds = new List<int>();
        public PlatformCutState platformCutStatus = PlatformCutState.NotInitialized;
    }
}
