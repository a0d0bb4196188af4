// Stand-in for UnityEngine.Networking.UnityWebRequestAsyncOperation (Unity engine): done on the first frame after the reply came.
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
            m_Step = op => request.isDone;
            EngineLoop.AddOperation(this);
        }
    }
}
