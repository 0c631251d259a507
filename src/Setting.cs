using UnityEngine;

/// <summary>
/// User settings by field name, kept in PlayerPrefs.
/// </summary>
public static class Setting {
    public static string GetField(string name, string defaultValue) {
        return PlayerPrefs.GetString(name, defaultValue);
    }

    public static void SetField(string name, string value) {
        PlayerPrefs.SetString(name, value);
        PlayerPrefs.Save();
    }
}
