/*
 * Builds Facebook app events for level starts, level finishes, ad views and the app version. Each
 * enum name is turned into a spaced event name with Utilites.SplitCamelCase. That name and an
 * optional parameter dictionary go to FacebookManager.LogEvent, which drops the event unless the
 * SDK is initialized.
 */
using System.Collections.Generic;
using UnityEngine;

public static class AnalyticsManager
{
    #region CustomEventsTypes
    public enum CustomEventType
    {
        LevelStarted,
        LevelFinished,
        AdWatched
    }

    public enum CustomUserSegments
    {
        Version,
    }
    #endregion

    #region Login analytics
    public static void LoginWithVersion()
    {
        var parameters = new Dictionary<string, object>
        {
            { CustomUserSegments.Version.ToString(), Application.version}
        };
        // The event name stays "Version" after splitting, and its one parameter carries the
        // build's Application.version string.
        FacebookManager.LogEvent(Utilites.SplitCamelCase(CustomUserSegments.Version.ToString()), parameters);
    }
    #endregion

    #region CustomEvents
    public static void LevelStarted(int levelNumber)
    {
        var parameters = new Dictionary<string, object>
        {
            { "Level", levelNumber }
        };
        // The event name becomes "Level Started", so LevelStarted(4) sends Level = 4.
        FacebookManager.LogEvent(Utilites.SplitCamelCase(CustomEventType.LevelStarted.ToString()), parameters);
    }

    public static void LevelFinished(int levelNumber, int attempts, bool isSuccess)
    {
        var parameters = new Dictionary<string, object>
        {
            { "Level", levelNumber },
            { "Attempts", attempts},
            { "Success", isSuccess}
        };
        FacebookManager.LogEvent(Utilites.SplitCamelCase(CustomEventType.LevelFinished.ToString()), parameters);
    }

    public static void AdWatched()
    {
        FacebookManager.LogEvent(Utilites.SplitCamelCase(CustomEventType.AdWatched.ToString()));
    }
    #endregion
}
