/*
 * Holds one server reply waiting to be handled: the request id, method name, raw response text,
 * receiving GameObject, client data and two flags about the web request. The parsed data, the
 * processing, threadStarted and complete flags and the captured exception are not set by the
 * constructor and keep their defaults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class ReplyToProcess
    {
        public string id = "", sMethod = "", responseData = "";
        public GameObject pReceiver;
        public string clientData = "";
        public bool wwwIsNull = false, wwwHasError = false;
        public Dictionary<string, object> aData = null;
        public bool complete = false;
        public bool processing = false;
        public bool threadStarted = false;
        public Exception exception = null;

        public ReplyToProcess(string id, string sMethod, string responseData, GameObject pReceiver,
            string clientData, bool wwwIsNull, bool wwwHasError)
        {
            this.id = id;
            this.sMethod = sMethod;
            this.responseData = responseData;
            this.pReceiver = pReceiver;
            this.clientData = clientData;
            this.wwwIsNull = wwwIsNull;
            this.wwwHasError = wwwHasError;
        }
    }
}
