    /*
     * Contract for handling a reply given as a dictionary of named values.
     */
    using System.Collections.Generic;
    using UnityEngine;

    namespace CyneRa.Legacy
    {
        public interface IMessageReplyHandler
        {
            void HandleReplies(Dictionary<string, object> data);
        }
    }
