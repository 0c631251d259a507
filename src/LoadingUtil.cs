using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Loading overlays. The parent-less simple loading is the FrameWork's common modal; a simple
/// loading under a panel is an instance of SimpleLoadingPrefab; progress loadings are pop-ups of
/// ProgressPanelPrefab, known by a cookie that is never 0.
/// </summary>
public static class LoadingUtil {
    public static GameObject SimpleLoadingPrefab;
    public static GameObject ProgressPanelPrefab;

    private const string ModalFlag = "SimpleLoading";
    private static Dictionary<Transform, GameObject> simpleLoadings = new Dictionary<Transform, GameObject>();
    private static Dictionary<int, ProgressPanel> progressPanels = new Dictionary<int, ProgressPanel>();
    private static int cookieIncress = 0;

    /// <summary>
    /// bgAlpha is the opacity of the overlay's own backdrop (its root Graphic, if any).
    /// </summary>
    public static void ShowSimpleLoading(RectTransform parent = null, float bgAlpha = 0.5f) {
        if (parent == null) {
            FrameWork.Instace.DisplayCommonModal(ModalFlag);
            return;
        }
        GameObject obj;
        if (simpleLoadings.TryGetValue(parent, out obj) && obj != null) {
            return;
        }
        obj = Object.Instantiate(SimpleLoadingPrefab, parent, false);
        Graphic bg = obj.GetComponent<Graphic>();
        if (bg != null) {
            Color color = bg.color;
            color.a = bgAlpha;
            bg.color = color;
        }
        simpleLoadings[parent] = obj;
    }

    public static void CloseSimpleLoading() {
        FrameWork.Instace.CloseCommonModal(ModalFlag);
    }

    /// <summary>
    /// Closes the simple loading shown under parent; nothing happens if there is none.
    /// </summary>
    public static void CloseSimleLoading(Transform parent) {
        GameObject obj;
        if (parent != null && simpleLoadings.TryGetValue(parent, out obj)) {
            simpleLoadings.Remove(parent);
            if (obj != null) {
                Object.Destroy(obj);
            }
        }
    }

    public static int ShowProgressLoading(string label, bool mode) {
        GameObject obj = Object.Instantiate(ProgressPanelPrefab);
        PopUpMgr.getInstance().PopUp(obj, mode);
        ProgressPanel panel = obj.GetComponent<ProgressPanel>();
        panel.Label = label;
        panel.Progress = 0;
        int cookie = ++cookieIncress;
        progressPanels[cookie] = panel;
        return cookie;
    }

    public static void UpdateProgress(int cookie, float progress) {
        ProgressPanel panel;
        if (progressPanels.TryGetValue(cookie, out panel) && panel != null) {
            panel.Progress = progress;
        }
    }

    public static void CloseLoading(int cookie) {
        ProgressPanel panel;
        if (progressPanels.TryGetValue(cookie, out panel)) {
            progressPanels.Remove(cookie);
            if (panel != null) {
                PopUpMgr.getInstance().Close(panel.GetComponent<UIBase>());
            }
        }
    }
}
