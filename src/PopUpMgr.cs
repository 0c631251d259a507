using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens pop-ups under PopUpLayer and closes them. While any modal pop-up is open, modeObj is
/// shown right beneath the topmost one.
/// </summary>
public class PopUpMgr {
    private static PopUpMgr instance;

    public static PopUpMgr getInstance() {
        if (instance == null) {
            instance = new PopUpMgr();
        }
        return instance;
    }

    public Transform PopUpLayer;
    public GameObject modeObj;

    private List<PopUpInfo> popUps = new List<PopUpInfo>();

    /// <summary>
    /// path is the project path "Resources/xxx/xxx"; the view is loaded from the part after
    /// "Resources/".
    /// </summary>
    public UIBase PopUp(string path, bool mode = false) {
        string resPath = path.StartsWith("Resources/") ? path.Substring("Resources/".Length) : path;
        GameObject obj = Object.Instantiate(Resources.Load<GameObject>(resPath), PopUpLayer, false);
        Add(obj, path, mode);
        return obj.GetComponent<UIBase>();
    }

    /// <summary>
    /// Moves an object the caller has already instantiated to the top of PopUpLayer.
    /// </summary>
    public UIBase PopUp(GameObject obj, bool mode = false) {
        obj.transform.SetParent(PopUpLayer, false);
        obj.transform.SetAsLastSibling();
        Add(obj, null, mode);
        return obj.GetComponent<UIBase>();
    }

    /// <summary>
    /// A ui that is already destroyed is ignored.
    /// </summary>
    public void Close(UIBase ui) {
        if (ui == null) {
            return;
        }
        ui._removedByInternal = true;
        GameObject obj = ui.gameObject;
        popUps.RemoveAll(info => info.UIObj == obj);
        Object.Destroy(obj);
        UpdateModeObj();
    }

    private void Add(GameObject obj, string path, bool mode) {
        popUps.Add(new PopUpInfo() { Mode = mode, Path = path, UIObj = obj });
        UpdateModeObj();
    }

    private void UpdateModeObj() {
        // Pop-ups destroyed by other means drop out here.
        popUps.RemoveAll(info => info.UIObj == null);
        if (modeObj == null) {
            return;
        }
        PopUpInfo top = popUps.FindLast(info => info.Mode);
        modeObj.SetActive(top != null);
        if (top != null && modeObj.transform.parent == top.UIObj.transform.parent) {
            int index = top.UIObj.transform.GetSiblingIndex();
            if (modeObj.transform.GetSiblingIndex() < index) {
                index--;
            }
            modeObj.transform.SetSiblingIndex(index);
        }
    }
}
