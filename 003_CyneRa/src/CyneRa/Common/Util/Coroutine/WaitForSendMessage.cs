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
            TargetGameObject.AddComponent<SendMessageReceiverInternal>().messageWaiter = this;
        }

        /// <summary>
        /// The finaliser runs on the garbage collector thread; the dummy object otherwise lives
        /// until the scene unloads.
        /// </summary>
        ~WaitForSendMessage()
        {
            UnityEngine.Object.Destroy(TargetGameObject);
        }

        private class SendMessageReceiverInternal : MonoBehaviour
        {
            internal WaitForSendMessage messageWaiter;

            internal void SendMessageTargetMethod()
            {
                messageWaiter._waiting = false;
            }
        }
    }
}
