/*
 * Returns the time elapsed since a fixed base date on the local clock, in milliseconds or minutes.
 */
using UnityEngine;

public static class TimeUtil {
    public static double GetTimestamp() {
        return (System.DateTime.Now - new System.DateTime(1970, 1, 1)).TotalMilliseconds;
    }

    public static double GetMinuteTimestamp()
    {
        return (System.DateTime.Now - new System.DateTime(1970, 1, 1)).TotalMinutes;
    }

}
