using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The program's start: builds what the main scene holds (the canvas with its three layers, the
/// modal backdrop, FrameWork, MainMediator and the main camera), then runs the player on the
/// console.
/// </summary>
public static class Program
{
    public static void Main()
    {
        // The canvas covers the screen, so UI units are screen pixels.
        RectTransform canvas = (RectTransform)new GameObject("Canvas", typeof(RectTransform)).transform;
        canvas.sizeDelta = new Vector2(Screen.width, Screen.height);
        canvas.anchoredPosition = canvas.sizeDelta / 2;
        Transform zeroLevelLayer = Layer("ZeroLevelLayer", canvas);
        Transform popUpLayer = Layer("PopUpLayer", canvas);
        Transform upOverPopupLayer = Layer("UpOverPopupLayer", canvas);

        GameObject popUpModeObj = Stretched(new GameObject("PopUpModeObj", typeof(RectTransform), typeof(Image)), popUpLayer);
        popUpModeObj.GetComponent<Image>().color = new Color(0, 0, 0, 0.5f);
        popUpModeObj.SetActive(false);

        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";

        FrameWork frameWork = new GameObject("FrameWork").AddComponent<FrameWork>();
        frameWork.commonModal = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Components/SimpleLoading"), upOverPopupLayer, false);
        frameWork.commonModal.SetActive(false);

        // Built inactive so that Awake finds its fields set, as in a loaded scene.
        GameObject mainObj = new GameObject("MainMediator");
        mainObj.SetActive(false);
        MainMediator main = mainObj.AddComponent<MainMediator>();
        main.InputFieldErrorTipPrefab = Resources.Load<GameObject>("Components/InputFieldErrorTip");
        main.SimpleLoadingPrefab = Resources.Load<GameObject>("Components/SimpleLoading");
        main.ProgressPanelPrefab = Resources.Load<GameObject>("Components/ProgressPanel");
        main.AlertPrefab = Resources.Load<GameObject>("Components/Alert");
        main.ZeroLevelLayer = zeroLevelLayer;
        main.PopUpLayer = popUpLayer;
        main.UpOverPopupLayer = upOverPopupLayer;
        main.PopUpModeObj = popUpModeObj;
        mainObj.SetActive(true);

        Player.Run(Console.In, Console.Out);
    }

    static Transform Layer(string name, Transform canvas)
    {
        return Stretched(new GameObject(name, typeof(RectTransform), typeof(GraphicRaycaster)), canvas).transform;
    }

    static GameObject Stretched(GameObject obj, Transform parent)
    {
        RectTransform rect = (RectTransform)obj.transform;
        rect.SetParent(parent, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
        return obj;
    }
}
