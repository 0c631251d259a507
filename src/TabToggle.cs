/*
 * Builds a row of grouped toggles, one per tab, and loads the selected tab's prefab from Resources
 * into TabContainer, keeping only one tab instance alive. Tabs are keyed by flag. The loaded
 * instance is named after its flag, so reselecting the same tab keeps it instead of reloading.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class TabToggle : MonoBehaviour
{
    public GameObject TogglePrefab;
    public RectTransform ToggleContainer;
    public RectTransform TabContainer;
    public Action<string, GameObject> TabShowCallback;
    private ToggleGroup toggleGroup;
    private GameObject CurTabObj;
    private Dictionary<string, SliceToggle> ToggleDic = new Dictionary<string, SliceToggle>();

    void Awake() {
        toggleGroup = gameObject.AddComponent<ToggleGroup>();
    }

    public void AddTab(string label, string prefabPath, string flag, bool setIsOn = false) {
        GameObject go = GameObject.Instantiate(TogglePrefab, ToggleContainer);
        var sliceToggle = go.GetComponent<SliceToggle>();
        sliceToggle.Label = label;
        sliceToggle.toggle.group = toggleGroup;
        // Registered before isOn is set below, so a tab added with setIsOn loads at once.
        sliceToggle.toggle.onValueChanged.AddListener(delegate(bool isOn) {
            if(isOn) {
                ShowTab(prefabPath, flag);
            }
        });
        if(setIsOn) {
            sliceToggle.toggle.isOn = setIsOn;
        }
        ToggleDic[flag] = sliceToggle;
    }

    public void SelectToggle(string flag, bool forceReload = false) {
        // Destroying the instance and cycling isOn false then true makes onValueChanged fire with
        // true, so ShowTab instantiates a fresh copy. The flag must have been added, or the
        // dictionary lookup throws.
        if(forceReload) {
            if(CurTabObj != null){
                Destroy(CurTabObj);
                CurTabObj = null;
            }
            if(ToggleDic[flag] != null){
                ToggleDic[flag].toggle.isOn = false;
            }
        }
        var tog = ToggleDic[flag];
        if(tog != null){
            tog.toggle.isOn = true;
        }
    }

    private void ShowTab(string prefabPath, string flag){
        if(CurTabObj != null && CurTabObj.name != flag){
            Destroy(CurTabObj);
            CurTabObj = null;
        }
        // Runs on every tab show to release assets the destroyed tab left unreferenced.
        Resources.UnloadUnusedAssets();
        if(CurTabObj == null && prefabPath != null && prefabPath != string.Empty){
            CurTabObj = GameObject.Instantiate(Resources.Load<GameObject>(prefabPath), TabContainer, false);
            CurTabObj.name = flag;
            if(TabShowCallback != null){
                TabShowCallback(flag, CurTabObj);
            }
        }
    }
}
