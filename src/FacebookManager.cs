/*
 * Starts the Facebook SDK, then activates the app and logs the version event. LogEvent forwards
 * app events only while the SDK reports itself initialized and silently drops any that come
 * earlier.
 */
using System.Collections.Generic;
using Facebook.Unity;

public static class FacebookManager
{
    public static void Init()
    {
        FB.Init(() => 
        {
            FB.ActivateApp();
            if (FB.IsInitialized)
            {
                AnalyticsManager.LoginWithVersion();
            }
        });
    }

    public static void LogEvent(string logEvent, Dictionary<string, object> parameters = null, float? valueToSum = null)
    {
        if (FB.IsInitialized)
        {
            FB.LogAppEvent(logEvent, valueToSum, parameters);
        }
    }
}
