/*
 * Turns game moments into named Facebook app events, sent through FB.LogAppEvent either bare or
 * with a dictionary of parameters. Awake publishes the component in the static instance field,
 * which callers use after it wakes. The two race-result events share the level, taps, average
 * drag, duration and fever count that RaceValues reads from a LevelRaceReport.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

/// <summary>
/// Reports the game's events, each with its values, to the analytics SDK.
/// </summary>
public class AnalyticsManager : MonoBehaviour
{
    /// <summary>
    /// Set by Awake; an AnalyticsManager that wakes later overwrites it.
    /// </summary>
    public static AnalyticsManager instance;

    void Awake()
    {
        instance = this;
    }

    public void ShowInterstitial()
    {
        FB.LogAppEvent("show_interstitial");
    }

    public void UnlockAvatar(string skinID, bool shown)
    {
        FB.LogAppEvent("unlock_avatar", null, new Dictionary<string, object> { { "skin", skinID }, { "shown", shown } });
    }

    public void LevelStart(int level)
    {
        FB.LogAppEvent("level_start", null, new Dictionary<string, object> { { "level", level } });
    }

    public void LevelCompleted(int level, LevelRaceReport report)
    {
        FB.LogAppEvent("level_completed", null, RaceValues(level, report));
    }

    public void LevelFailed(int level, int failedType, LevelRaceReport report)
    {
        Dictionary<string, object> values = RaceValues(level, report);
        // Added on top of the shared race values, so only level_failed carries failed_type.
        values["failed_type"] = failedType;
        FB.LogAppEvent("level_failed", null, values);
    }

    public void WatchedRewardedVideo()
    {
        FB.LogAppEvent("watched_rewarded_video");
    }

    Dictionary<string, object> RaceValues(int level, LevelRaceReport report)
    {
        return new Dictionary<string, object> {
            { "level", level },
            { "taps", report.taps },
            { "avg_drag", report.avgDrag },
            { "duration", report.duration },
            { "fever", report.feverNum }
        };
    }
}
