/*
 * A base job that runs on a pool thread and reports cancellation if its token is already
 * cancelled, or completion otherwise.
 */
using System.Threading;

namespace Custom.Tool
{
    public class CustomNativeJob
    {
        public virtual void CustomJob(object state, int key, CustomThreadJobSystem owner)
        {
            if (((CancellationToken)state).IsCancellationRequested)
            {
                owner.OnCancelRequested(key);
                return;
            }
            owner.OnCompleteRequest(key);
        }
      
    }
}
