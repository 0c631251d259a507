/*
 * Scene main screen: ensures the template download proxy is registered, builds three tab toggles
 * and keeps one tab prefab instantiated at a time. Toggles are stored by prefab path, so
 * SelectToggle can switch tabs from outside with a Tab constant.
 */
using System.Collections.Generic;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 场景主界面
/// </summary>
public class TabScenes : MonoBehaviour
{
    /// <summary>
    /// Prefab paths of the three tabs, which are also the ToggleDic keys that SelectToggle expects.
    /// </summary>
    public class Tab
    {
        public const string LOCAL_TP = "Tabs/LocalTemplates";
        public const string ONLINE_TP = "Tabs/OnlineTemplates";
        public const string MY_SCENE = "Tabs/Scenes/MyScenes";
    }

    public Transform SliceToggleContainer;
    public ToggleGroup SliceToggleGroup;

    GameObject sliceTogglePrefab;

    GameObject CurTabObj;

    Dictionary<string, SliceToggle> ToggleDic = new Dictionary<string, SliceToggle>();

    void Awake()
    {

        var pSceneTemplateDownload = Facade.Instance.RetrieveProxy("SceneTemplateDownloadProxy") as SceneTemplateDownloadProxy;

        // Registered here only when absent, so one instance is shared.
        if (pSceneTemplateDownload == null)
        {
            pSceneTemplateDownload = new SceneTemplateDownloadProxy();
            Facade.Instance.RegisterProxy(pSceneTemplateDownload);
        }


        sliceTogglePrefab = Resources.Load<GameObject>("Components/SliceToggle");

        // CurTabObj is still null in Awake, so the first tab starts on.
        AddSliceToggle("已下载模版", "Tabs/LocalTemplates", CurTabObj == null);
        AddSliceToggle("我的场景", "Tabs/Scenes/MyScenes");
        AddSliceToggle("更新模版", "Tabs/OnlineTemplates");
    }

    private void AddSliceToggle(string label, string prefabPath, bool setIsOn = false)
    {
        var tabTogglerObj = GameObject.Instantiate<GameObject>(sliceTogglePrefab, SliceToggleContainer);
        var sliceToggle = tabTogglerObj.GetComponent<SliceToggle>();

        sliceToggle.Label = label;
        sliceToggle.toggle.group = SliceToggleGroup;

        sliceToggle.toggle.onValueChanged.AddListener((isOn) =>
        {
            // Only the toggle that turns on acts, so the toggle turning off does not reload its
            // tab.
            if(isOn)
            {
                ShowTab(prefabPath);
            }
        });

        if (setIsOn)
        {
            sliceToggle.toggle.isOn = setIsOn;
        }

        // Keyed by prefab path; a repeated path would replace the earlier toggle.
        ToggleDic[prefabPath] = sliceToggle;
    }

    public void SelectToggle(string tab)
    {
        // An unregistered path throws from the dictionary indexer; setting isOn fires the listener
        // that shows the tab.
        var sliceToggle = ToggleDic[tab];

        if(sliceToggle != null)
        {
            sliceToggle.toggle.isOn = true;
        }
    }

    void ShowTab(string prefabPath)
    {
        if (CurTabObj != null && CurTabObj.name != prefabPath)
        {
            Destroy(CurTabObj);
            CurTabObj = null;
        }

        // Runs after the old tab is marked for destruction, to free assets no longer referenced.
        Resources.UnloadUnusedAssets();

        if (CurTabObj == null && prefabPath != null && prefabPath != string.Empty)
        {
            CurTabObj = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>(prefabPath), transform, false);
            // The name acts as the tab's identity for the comparison above.
            CurTabObj.name = prefabPath;
        }
    }


}
