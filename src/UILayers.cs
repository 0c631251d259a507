using UnityEngine;

/// <summary>
/// The three UI layers of the main canvas, set once by MainMediator.
/// </summary>
public static class UILayers {
    public static RectTransform ZeroLevelLayer;
    public static RectTransform PopUpLayer;
    public static RectTransform UpOverPopupLayer;
}
