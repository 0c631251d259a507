/*
 * Reports a long narrow screen when the width-to-height ratio is above 1.85 or below 0.54.
 */
using UnityEngine;

public static class DeviceUtil
{
    public static bool isLongNarrowDevice
    {
        get
        {
            return (float)Screen.width / (float)Screen.height > 1.85f || (float)Screen.width / (float)Screen.height < 0.54f;
        }
    }
}
