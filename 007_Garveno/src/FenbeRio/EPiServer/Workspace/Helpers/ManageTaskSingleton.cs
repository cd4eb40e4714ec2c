/*
 * Process-wide registry of cancellation token sources keyed by integer id. Instance creates the
 * single object on first use under a double-checked lock. The dictionary itself is concurrent, so
 * adding, looking up and removing need no further locking.
 */
using System.Collections.Concurrent;
using System.Threading;

namespace FenbeRio.EPiServer.Workspace.Helpers
{
    public sealed class ManageTaskSingleton
    {
        private static ManageTaskSingleton _instance;
        private static readonly object LockObj = new object();
        private readonly ConcurrentDictionary<int, CancellationTokenSource> _cancellationTokensList;

        private ManageTaskSingleton()
        {
            _cancellationTokensList = new ConcurrentDictionary<int, CancellationTokenSource>();
        }

        public static ManageTaskSingleton Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (LockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new ManageTaskSingleton();
                        }
                    }
                }

                return _instance;
            }
        }

        public void AddRequest(int id, CancellationTokenSource token)
        {
            // A duplicate id keeps the first source; the new one is neither stored nor disposed.
            _cancellationTokensList.TryAdd(id, token);
        }

        public CancellationTokenSource ReturnToken(int id)
        {
            // Returns null when the id is absent.
            return _cancellationTokensList.TryGetValue(id, out var oldToken) ? oldToken : null;
        }

        public void RemoveRequest(int id)
        {
            _cancellationTokensList.TryRemove(id, out var oldToken);
            // Removal disposes the source, so callers must not use a token obtained earlier for
            // that id.
            oldToken?.Dispose();
        }
    }
}
