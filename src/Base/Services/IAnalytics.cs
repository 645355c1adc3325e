using System;
using System.Collections.Generic;

namespace TorvaNia.Base.Services
{
    /// <summary>
    /// Event and error logging. When the caller omits location, it defaults to null on LogError and
    /// LogException.
    /// </summary>
    public interface IAnalytics
    {
        void TrackEvent(string eventName, IDictionary<string, object> vals); //can only access IDictionary from outside this lib when it is Firebase version v5.1.0 or +

        void SetUserInfo(string id);

        void SetCurrentScreen(string screenName, string screenClassOverride);

        void LogInfo(string eventName, string e);

        void LogError(string e, string location = null);

        void LogException(Exception e, string location = null);
      
    }
}
