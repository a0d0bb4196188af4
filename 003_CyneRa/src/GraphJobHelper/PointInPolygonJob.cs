using UnityEngine;

namespace GraphJobHelper
{
    public class PointInPolygonJob : Job
    {
        /// <summary>
        /// Same accumulation as Job. InData and OutData must both be non-empty, or the % throws.
        /// </summary>
        protected override void ThreadFunction()
        {
            // Do your threaded task. DON'T use the Unity API here
            for (int i = 0; i < 100000000; i++)
            {
                OutData[i % OutData.Length] +=
                    InData[(i + 1) % InData.Length];
            }
        }

        protected override void OnFinished()
        {
            // This is executed by the Unity main thread when the job is finished

            for (int i = 0; i < OutData.Length; i++)
            {
                Debug.Log("Results(" + i + "): " + OutData[i]);
            }
        }
    }
}
