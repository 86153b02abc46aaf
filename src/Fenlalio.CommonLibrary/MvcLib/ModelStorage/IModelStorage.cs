/*
 * Hooks called at the start and end of the application, of each session and of each request.
 */
using System;

namespace Fenlalio.CommonLibrary.MvcLib.ModelStorage
{
    public interface IModelStorage
    {
        void OnApplicationStart();

        void OnApplicationEnd();

        void OnSessionStart(Guid? loginGuid, string sessionId);

        void OnSessionEnd(Guid? loginGuid, string sessionId);

        void OnRequestStart();
    }
}
