// Stand-in for Unity.Jobs.IJobExtensions (Unity engine): Schedule runs the job on a worker, Run on the calling thread.
namespace Unity.Jobs
{
    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            return JobHandle.Start(() => jobData.Execute(), dependsOn);
        }

        public static void Run<T>(this T jobData) where T : struct, IJob
        {
            jobData.Execute();
        }
    }
}
