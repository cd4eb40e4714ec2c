/*
 * Keeps one process-wide map from int IDs to CancellationTokenSource instances, created lazily
 * under double-checked locking. Callers register a source with AddRequest, fetch it with
 * ReturnToken to cancel work, and drop it with RemoveRequest, which also disposes it.
 */
using System.Collections.Concurrent;
using System.Threading;

namespace FenbeRio.EPiServer.Workspace.Helpers
{
    public sealed class ManageTaskSingleton
    {
        private static ManageTaskSingleton _instance;
        private readonly ConcurrentDictionary<int, CancellationTokenSource> _cancellationTokensList;
        private static readonly object LockObj = new object();

        private ManageTaskSingleton()
        {
            _cancellationTokensList = new ConcurrentDictionary<int, CancellationTokenSource>();
        }

        public static ManageTaskSingleton Instance
        {
            get
            {
                if (_instance == null)
                    lock (LockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new ManageTaskSingleton();
                        }
                    }

                return _instance;
            }
        }

        public void AddRequest(int id, CancellationTokenSource token)
        {
            // TryAdd keeps the first source for an ID; a second source under the same ID is not
            // stored.
            _cancellationTokensList.TryAdd(id, token);
        }


        public CancellationTokenSource ReturnToken(int id)
        {
            // An unknown ID returns null, so callers must check before cancelling.
            if (!_cancellationTokensList.TryGetValue(id, out var value))
                return null;

            return value;
        }

        public void RemoveRequest(int id)
        {
            _cancellationTokensList.TryRemove(id, out var value);

            // The removed source is disposed, so a reference obtained earlier from ReturnToken
            // must not be used after this. An unknown ID does nothing.
            value?.Dispose();
        }
    }
}
