// Stand-in for Cysharp UniTask's UniTaskScheduler (UniTask): where faults of forgotten tasks are reported (logged when nobody listens).
using System;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskScheduler
    {
        public static event Action<Exception> UnobservedTaskException;
        public static bool PropagateOperationCanceledException = false;

        public static void PublishUnobservedTaskException(Exception ex)
        {
            if (ex == null) return;
            if (!PropagateOperationCanceledException && ex is OperationCanceledException) return;
            if (UnobservedTaskException != null) UnobservedTaskException(ex);
            else Debug.LogException(ex);
        }
    }
}
