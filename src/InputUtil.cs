using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public static class InputUtil {
    /// <summary>
    /// The raycasters of the UI layers, set by MainMediator.
    /// </summary>
    public static List<GraphicRaycaster> GraphicRaycasterList;

    public static bool IsPointerOverUGUI() {
        return IsPointerOverUGUI(Input.mousePosition);
    }

    /// <summary>
    /// True when any UI raycast target of the layers lies under the screen point.
    /// </summary>
    public static bool IsPointerOverUGUI(Vector2 screenPos) {
        if (GraphicRaycasterList == null) {
            return false;
        }
        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.position = screenPos;
        List<RaycastResult> results = new List<RaycastResult>();
        foreach (GraphicRaycaster raycaster in GraphicRaycasterList) {
            raycaster.Raycast(eventData, results);
            if (results.Count > 0) {
                return true;
            }
        }
        return false;
    }
}
