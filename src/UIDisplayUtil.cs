/*
 * Layout helpers for RectTransforms that copy placement, hit-test a point and scale a size to fit.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDisplayUtil
{
    public static void CopyRectTransform(RectTransform source, RectTransform target)
    {
        target.anchorMin = source.anchorMin;
        target.anchorMax = source.anchorMax;
        target.anchoredPosition = source.anchoredPosition;
        target.pivot = source.pivot;
        target.sizeDelta = source.sizeDelta;
    }

    public static bool IsPointInTransform(RectTransform transform, Vector2 point)
    {
        return GetTransformWorldRect(transform).Contains(point);
    }

    public static Rect GetTransformWorldRect(RectTransform transform)
    {
        // Shifts the local rect by the world position and ignores rotation and scale.
        Rect rect = transform.rect;
        Vector3 worldPos = transform.position;
        rect.x = rect.x + worldPos.x;
        rect.y = rect.y + worldPos.y;
        return rect;
    }

    /// <summary>
    /// fitShort takes the smaller ratio so the result fits inside the target, otherwise it covers
    /// it. For example, 200x100 into 100x100 gives 0.5 (100x50) or 1 (200x100).
    /// </summary>
    public static float Scale(RectTransform transform, Vector2 oriSize, Vector2 targetSize, bool fitShort = true)
    {
        float wScale = targetSize.x / oriSize.x;
        float hScale = targetSize.y / oriSize.y;
        float scale = fitShort ? Mathf.Min(wScale, hScale) : Mathf.Max(wScale, hScale);
        transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, oriSize.x * scale);
        transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, oriSize.y * scale);
        return scale;
    }

}
