using UnityEngine;

public static class MathUtil {
    /// <summary>
    /// 0.5 gives "50%".
    /// </summary>
    public static string GetPercentValue(float value) {
        return Mathf.RoundToInt(value * 100) + "%";
    }

    /// <summary>
    /// Two upper-case hex digits, 255 gives "FF".
    /// </summary>
    public static string ToHex(byte value) {
        return value.ToString("X2");
    }
}
