using UnityEngine;

namespace GraphJobHelper
{
    public class Job : ThreadedJob
    {
        public Vector3[] InData; // arbitrary job data
        public Vector3[] OutData; // arbitrary job data

        /// <summary>
        /// Both arrays must be non-empty, since a zero length makes % throw.
        /// </summary>
        protected override void ThreadFunction()
        {
            // Do your threaded task. DON'T use the Unity API here
            for (int i = 0; i < 100000000; i++)
            {
                // For example, with OutData length 3 and InData length 2, i = 4 adds InData[1] to
                // OutData[1].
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
