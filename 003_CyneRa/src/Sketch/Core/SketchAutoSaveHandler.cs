using System.Threading;
using Cysharp.Threading.Tasks;
using CyneRa.Legacy;
using Sketch.Tool;

namespace Sketch.Core
{
    /// <summary>
    /// Keeps at most one background save loop alive; registering again cancels the previous loop
    /// before starting another.
    /// </summary>
    public class SketchAutoSaveHandler
    {
#region Variables
        // Settings
        private float autoSaveTimeGap = 60f;

        // Internal processes related
        private CancellationTokenSource _currentCancellationToken = null;
        private UniTask _currentRunningTask = new UniTask();
        private int _internalTaskCounter = 0;
#endregion

#region Methods
        public void RegisterAutoSavingSchedule()
        {
            // If previous task is running, close it. Then, create a new token for a new task.
            if (_currentCancellationToken != null)
            {
                _currentCancellationToken.Cancel();
                _currentCancellationToken = null;
            }
            _currentCancellationToken = new CancellationTokenSource();
            CancellationToken token = _currentCancellationToken.Token;
            // The loop runs on the thread pool and the token is attached outside it too, so
            // cancelling stops the await even if the loop is between checks.
            _currentRunningTask = UniTask.RunOnThreadPool(() => RunAutoSavingScheduler(token)).AttachExternalCancellation(token);
        }
        /// <summary>
        /// Safe to call repeatedly: a null token source means no loop is registered.
        /// </summary>
        public void DeregisterAutoSavingSchedule()
        {
            if (_currentCancellationToken != null)
            {
                _currentCancellationToken.Cancel();
                _currentCancellationToken = null;
            }
        }

        // Major logic component
        private async UniTask RunAutoSavingScheduler(CancellationToken _token)
        {
            // The token is captured at registration, so later registrations that replace the source do
            // not affect this loop's own cancellation.
            _internalTaskCounter++;
            while (true)
            {
                _token.ThrowIfCancellationRequested();
                // Every save waits the full gap first, so the first save happens autoSaveTimeGap
                // seconds (60 by default) after registering, never immediately.
                await UniTask.WaitForSeconds(autoSaveTimeGap).AttachExternalCancellation(_token);

                // Both outcomes of the save keep the loop going; a failed save is simply retried
                // after the next gap.
                if (!DrawingManager.ManualSaveSketchDesign().Item2)
                {
                    continue;
                }
                else
                {
                    continue;
                }
            }
        }
#endregion
    }
}
