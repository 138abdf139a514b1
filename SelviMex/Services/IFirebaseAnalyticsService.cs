using System.Collections.Generic;

namespace SelviMex.Services
{
    /// <summary>
    /// Analytics of the platform head; the start registers its implementation with DependencyService.
    /// </summary>
    public interface IFirebaseAnalyticsService
    {
        void LogScreenView(string screenName, string screenClass);

        void LogEvent(string eventName, IDictionary<string, string> parameters);
    }
}
