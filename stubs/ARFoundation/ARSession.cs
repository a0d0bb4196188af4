// Stand-in for UnityEngine.XR.ARFoundation.ARSession (AR Foundation): this machine has no AR device, so CheckAvailability answers Unsupported; SetAvailability (stand-in only: the Player's --ar-device) lets a caller say otherwise, and a session on such a device runs (initializing, then tracking) while enabled.
using System.Collections;

namespace UnityEngine.XR.ARFoundation
{
    public class ARSession : MonoBehaviour
    {
        static ARSessionState s_Available = ARSessionState.Unsupported;

        public static ARSessionState state { get; private set; } = ARSessionState.None;

        /// <summary>Stand-in only: what the next CheckAvailability finds.</summary>
        public static void SetAvailability(ARSessionState available)
        {
            s_Available = available;
            state = ARSessionState.None;
        }

        public static IEnumerator CheckAvailability()
        {
            state = ARSessionState.CheckingAvailability;
            yield return null;
            state = s_Available;
        }

        void Update()
        {
            if (state == ARSessionState.Ready || state == ARSessionState.SessionInitializing) state++;
        }

        /// <summary>Starts the session over: the planes it tracked are lost.</summary>
        public void Reset()
        {
            if (state == ARSessionState.SessionTracking) state = ARSessionState.SessionInitializing;
            foreach (var planes in FindObjectsOfType<ARPlaneManager>()) planes.LoseTracking();
        }
    }
}
