using System;
using UnityEngine;

namespace CyneRa.Common.Util.Coroutine
{
    /// <summary>
    /// Yield instruction that ends when SendMessageTargetMethod is sent to TargetGameObject. It can
    /// be reused because it re-arms itself after each completion.
    /// </summary>
    public class WaitForSendMessage : CustomYieldInstruction
    {
        public GameObject TargetGameObject { get; }
        public static string TargetMethodName => "SendMessageTargetMethod";

        private bool _waiting = true;
        
        public override bool keepWaiting
        {
            get
            {
                if (_waiting)
                {
                    return true;
                }

                // Re-arms the instruction, so each message releases exactly one wait.
                _waiting = true;
                return false;
            }
        }

        public WaitForSendMessage()
        {
            TargetGameObject = new GameObject("SendMessageTargetDummy");
            TargetGameObject.AddComponent<SendMessageReceiverInternal>().messageWaiter = new WeakReference<WaitForSendMessage>(this);
        }

        /// <summary>
        /// The finaliser runs on the garbage collector thread, so it makes no engine calls; the
        /// receiver destroys the dummy object on the main thread once this instance is collected.
        /// </summary>
        ~WaitForSendMessage()
        {
            // Engine objects may only be destroyed on the main thread.
        }

        private class SendMessageReceiverInternal : MonoBehaviour
        {
            internal WeakReference<WaitForSendMessage> messageWaiter;

            private void Update()
            {
                if (!messageWaiter.TryGetTarget(out _))
                {
                    Destroy(gameObject);
                }
            }

            internal void SendMessageTargetMethod()
            {
                if (messageWaiter.TryGetTarget(out var waiter))
                {
                    waiter._waiting = false;
                }
            }
        }
    }
}
