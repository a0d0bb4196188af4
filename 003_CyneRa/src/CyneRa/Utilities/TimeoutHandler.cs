/*
 * Delegating handler that cancels a request once its timeout runs out and reports that as a
 * TimeoutException rather than a cancellation. The limit is the timeout stored on the request, or
 * DefaultTimeout when none is stored; an infinite timeout skips the extra token source.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
namespace CyneRa.Utilities
{
    public class TimeoutHandler : DelegatingHandler
    {
        public TimeSpan DefaultTimeout { get; set; } = TimeSpan.FromSeconds(100);
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            using (var cts = GetCancellationTokenSource(request, cancellationToken))
            {
                try
                {
                    return await base.SendAsync(request, cts?.Token ?? cancellationToken);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    // Reached only when the caller's token is not cancelled, so the cancellation
                    // came from the timer; a cancellation by the caller still propagates as
                    // OperationCanceledException.
                    throw new TimeoutException();
                }
            }
        }

        private CancellationTokenSource GetCancellationTokenSource(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var timeout = request.GetTimeout() ?? DefaultTimeout;
            if (timeout == Timeout.InfiniteTimeSpan)
            {
                // No need to create a CTS if there's no timeout
                return null;
            }
            else
            {
                // Linked so that either the caller's token or the timer cancels the send; the
                // using block in SendAsync disposes it.
                var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                cts.CancelAfter(timeout);
                return cts;
            }
        }
    }
}
