// Stand-in for Unity.Jobs.IJob (Unity engine): a job run once on a worker.
namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }
}
