/*
 * Builds three tab toggles in a toggle group and keeps one tab prefab instantiated under this
 * object at a time, swapping it when a toggle changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabProducts : MonoBehaviour
{
    public Transform SliceToggleContainer;
    public ToggleGroup SliceToggleGroup;

    GameObject sliceTogglePrefab;

    GameObject CurTabObj;

    void Awake()
    {
        sliceTogglePrefab = Resources.Load<GameObject>("Components/SliceToggle");

        AddSliceToggle("已下载产品库", "Tabs/products/LocalProduct", true);
        AddSliceToggle("在线产品库", "Tabs/products/OnlinePDPacks");
        AddSliceToggle("个人产品", "Tabs/products/personal/PersonalProduct");
    }

    private void AddSliceToggle(string label, string prefabPath, bool setIsOn = false)
    {
        
        var tabTogglerObj = GameObject.Instantiate<GameObject>(sliceTogglePrefab, SliceToggleContainer);
        var sliceToggle = tabTogglerObj.GetComponent<SliceToggle>();

        sliceToggle.Label = label;
        sliceToggle.toggle.group = SliceToggleGroup;

        // Any change, on or off, calls ShowTab with this toggle's path; a path matching the
        // current tab leaves that tab in place.
        sliceToggle.toggle.onValueChanged.AddListener((isOn) =>
        {
            ShowTab(prefabPath);
        });

        // Setting isOn fires the listener when the value changes, which shows the first tab.
        if (setIsOn)
        {
            sliceToggle.toggle.isOn = setIsOn;
        }
    }

    void ShowTab(string prefabPath)
    {
        if (CurTabObj != null && CurTabObj.name != prefabPath)
        {
            Destroy(CurTabObj);
            CurTabObj = null;
        }

        if (CurTabObj == null && prefabPath != null && prefabPath != string.Empty)
        {
            CurTabObj = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>(prefabPath), transform, false);
            // The instance is named after its prefab path, which ShowTab compares to tell whether
            // the requested tab is already shown.
            CurTabObj.name = prefabPath;
        }
    }


}
