/*
 * A yield instruction that passes a completion callback to the given function at construction, and
 * keeps the coroutine waiting until that callback stores its Result.
 */
using System;
using UnityEngine;

namespace CyneRa.Common.Util.Coroutine
{
    public class WaitForCallback<ResultType> : CustomYieldInstruction
    {
        public ResultType Result { get; private set; }

        private bool _done = false;
        public override bool keepWaiting => !_done;

        public WaitForCallback(Action<Action<ResultType>> callCallback)
        {
            callCallback.Invoke(Callback);
            return;

            void Callback(ResultType r)
            {
                Result = r;
                _done = true;
            }
        }
    }
}
