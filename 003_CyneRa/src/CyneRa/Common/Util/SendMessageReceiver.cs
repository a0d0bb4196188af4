/*
 * Creates a new scene object whose internal component answers a SendMessage call to
 * TargetMethodName by running the callback and then destroying that object. TargetMethodName must
 * match the method's name, because SendMessage finds methods by name.
 */
using System;
using UnityEngine;

namespace CyneRa.Common.Util
{
    public class SendMessageReceiver
    {
        public GameObject TargetGameObject { get; }
        public static string TargetMethodName => "SendMessageTargetMethod";

        public SendMessageReceiver(Action doneCallback)
        {
            TargetGameObject = new GameObject("SendMessageTargetDummy");
            TargetGameObject.AddComponent<SendMessageReceiverInternal>().doneAction = doneCallback;
        }

        private class SendMessageReceiverInternal : MonoBehaviour
        {
            internal Action doneAction;

            internal void SendMessageTargetMethod()
            {
                doneAction?.Invoke();
                Destroy(gameObject);
            }
        }
    }
}
