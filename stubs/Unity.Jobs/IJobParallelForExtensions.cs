// Stand-in for Unity.Jobs.IJobParallelForExtensions (Unity engine): Schedule runs Execute(i) for every index in batches on workers, Run on the calling thread.
using System.Threading.Tasks;

namespace Unity.Jobs
{
    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            int batch = innerloopBatchCount < 1 ? 1 : innerloopBatchCount;
            int batches = (arrayLength + batch - 1) / batch;
            return JobHandle.Start(() => Parallel.For(0, batches, b =>
            {
                int end = System.Math.Min(arrayLength, (b + 1) * batch);
                for (int i = b * batch; i < end; i++) jobData.Execute(i);
            }), dependsOn);
        }

        public static void Run<T>(this T jobData, int arrayLength) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
        }
    }
}
