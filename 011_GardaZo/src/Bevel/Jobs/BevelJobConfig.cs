using UnityEngine;

namespace GardaZo.Bevel.Jobs
{
    /// <summary>
    /// Runtime toggle for Burst Jobs acceleration of the bevel pipeline.
    /// </summary>
    public static class BevelJobConfig
    {
        /// <summary>Master switch for Jobs+Burst acceleration. Default: enabled.</summary>
        public static bool UseBurstJobs = true;

        /// <summary>Use ProfileSamplingJob for superellipse profile computation.</summary>
        public static bool UseProfileSamplingJob = true;

        /// <summary>Use VMeshSubdivisionJob for Step 5 subdivision.</summary>
        public static bool UseVMeshSubdivisionJob = true;

        /// <summary>Use NormalComputeJob for Step 6 normal computation.</summary>
        public static bool UseNormalComputeJob = true;
    }
}
