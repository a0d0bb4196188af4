// Stand-in for Unity.Jobs.JobHandle (Unity engine): a scheduled job running on a worker thread; Complete waits for it.
using System.Threading.Tasks;

namespace Unity.Jobs
{
    public struct JobHandle
    {
        internal Task m_Task;

        internal JobHandle(Task task) { m_Task = task; }

        public bool IsCompleted => m_Task == null || m_Task.IsCompleted;

        public void Complete() { m_Task?.Wait(); }

        public static void ScheduleBatchedJobs() { }

        public static JobHandle CombineDependencies(JobHandle job0, JobHandle job1)
        {
            return new JobHandle(Task.WhenAll(job0.m_Task ?? Task.CompletedTask, job1.m_Task ?? Task.CompletedTask));
        }

        /// <summary>Starts work once dependsOn is done; an exception from a job is logged, as Unity does, and the handle completes.</summary>
        internal static JobHandle Start(System.Action work, JobHandle dependsOn)
        {
            var before = dependsOn.m_Task ?? Task.CompletedTask;
            return new JobHandle(before.ContinueWith(_ =>
            {
                try { work(); }
                catch (System.Exception e) { UnityEngine.Debug.LogException(e); }
            }, TaskScheduler.Default));
        }
    }
}
