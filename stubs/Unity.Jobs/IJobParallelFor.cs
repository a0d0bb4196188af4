// Stand-in for Unity.Jobs.IJobParallelFor (Unity engine): a job run once per index, spread over workers.
namespace Unity.Jobs
{
    public interface IJobParallelFor
    {
        void Execute(int index);
    }
}
