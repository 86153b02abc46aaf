/*
 * Keeps one model dictionary per session in process memory, created when the session starts and
 * dropped when it ends. Application start and end clear every session.
 */
using System;
using System.Collections.Concurrent;

namespace Fenlalio.CommonLibrary.MvcLib.ModelStorage.InMemory
{
    public class InMemoryModelStorage : IModelStorage
    {
        /// <summary>
        /// The outer key is the session id; each inner dictionary maps names to model objects.
        /// </summary>
        readonly ConcurrentDictionary<string, ConcurrentDictionary<string, object>> _sessionModels = new ConcurrentDictionary<string, ConcurrentDictionary<string, object>>();

        public void OnApplicationStart()
        {
            _sessionModels.Clear();
        }

        public void OnApplicationEnd()
        {
            _sessionModels.Clear();
        }

        public void OnSessionStart(Guid? loginGuid, string sessionId)
        {
            // If the session id is already present, its existing dictionary is kept rather than
            // replaced.
            _sessionModels.TryAdd(sessionId, new ConcurrentDictionary<string, object>());
        }

        public void OnSessionEnd(Guid? loginGuid, string sessionId)
        {
            // The removed dictionary is discarded. The login id plays no part in either hook.
            _sessionModels.TryRemove(sessionId, out _);
        }

        public void OnRequestStart()
        {
        }
    }
}
