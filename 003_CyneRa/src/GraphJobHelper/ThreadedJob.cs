using System.Collections;
using System.Threading;

namespace GraphJobHelper
{
    /// <summary>
    /// Runs ThreadFunction on a worker thread; the owner polls Update (or yields WaitFor) on the
    /// main thread, which calls OnFinished there once the thread is done.
    /// </summary>
    public class ThreadedJob
    {
        private readonly object _handle = new object();
        private bool _isDone;
        private Thread _thread;

        public bool IsDone
        {
            get
            {
                lock (_handle)
                {
                    return _isDone;
                }
            }
            set
            {
                lock (_handle)
                {
                    _isDone = value;
                }
            }
        }

        public virtual void Start()
        {
            IsDone = false;
            _thread = new Thread(Run) { IsBackground = true };
            _thread.Start();
        }

        public virtual void Abort()
        {
            // Threads can't be aborted on .NET: the job is left to end; it is no longer waited for.
            _thread = null;
        }

        protected virtual void ThreadFunction() { }

        protected virtual void OnFinished() { }

        /// <summary>
        /// True once the job has finished and OnFinished has run (on the calling thread).
        /// </summary>
        public virtual bool Update()
        {
            if (IsDone)
            {
                OnFinished();
                return true;
            }
            return false;
        }

        public IEnumerator WaitFor()
        {
            while (!Update())
            {
                yield return null;
            }
        }

        private void Run()
        {
            ThreadFunction();
            IsDone = true;
        }
    }
}
