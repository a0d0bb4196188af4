using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace CyneRa.Common
{
    /// <summary>
    /// Serialises async file operations per path, allowing one at a time for each key string.
    /// </summary>
    public static class FileWriteQueue
    {
        private static readonly ConcurrentDictionary<string, SemaphoreSlim> _locks
            = new();

        /// <summary>
        /// Կանչեք ԱՆԿԵԸ _մեջ_ ֆայլի գործողությանը («read→write», «read only» և այլն)։
        /// path—ը՝ FullName / AbsolutePath / whatever․ but նույն ուղին պետք է լինի բոլորի դեպքում։
        /// </summary>
        public static async Task EnqueueAsync(string path, System.Func<Task> writeAction)
        {
            // Ապահովում ենք, որ նույն path-ի համար SemaphoreSlim(1) միշտ նույն օբյեկտն ունի
            var fileLock = _locks.GetOrAdd(path, _ => new SemaphoreSlim(1, 1));

            // Different spellings of the same file give different keys, and so they do not exclude
            // each other.
            await fileLock.WaitAsync();
            try
            {
                await writeAction();
            }
            finally
            {
                // The lock is released in finally, so an operation that throws does not block
                // later ones on the same path.
                fileLock.Release();
            }
        }
    }
}
