/*
 * Pop-up list of toggles built from ItemData. A ToggleGroup added in Awake makes the items
 * mutually exclusive. Each toggle writes its state back into its ItemData and reports a newly
 * selected item through SelectChangeCallback. A mouse release outside Container destroys the whole
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SelectorList : MonoBehaviour {
    public GameObject ItemPrefab;
    public Transform Container;
    
    public System.Action<ItemData> SelectChangeCallback;
    ToggleGroup toggleGroup;
    // Use this for initialization
    void Awake () {
        toggleGroup = gameObject.AddComponent<ToggleGroup>();
    }

    int SelectedIdx = -1;
	void Start () {
	}
	
    public void SetList(List<ItemData> list){
        GameObject go = null;
        Toggle toggle = null;
        for(int i = 0; i < list.Count; i++){
            ItemData item = list[i];
            item.Idx = i;
            go = Instantiate(ItemPrefab, Container, false);
            go.transform.Find("Label").GetComponent<Text>().text = item.Label;
            toggle = go.GetComponent<Toggle>();
            // isOn is set before the listener and the group are attached, so the initial state
            // fires no callback.
            toggle.isOn = item.Selected;
            if (toggle.isOn){
                SelectedIdx = i;
            }

            toggle.group = toggleGroup;
            // item is declared inside the loop, so each listener captures its own entry.
            toggle.onValueChanged.AddListener((bool isOn) => {
                item.Selected = isOn;
                // Turning a toggle off only clears its flag; the callback fires when a different
                // index turns on. With A (index 0) selected, clicking B clears A.Selected, sets
                // SelectedIdx to 1 and reports B.
                if (isOn && SelectedIdx != item.Idx){
                    SelectedIdx = item.Idx;
                    if (SelectChangeCallback != null){
                        SelectChangeCallback(item);
                    }
                }
            });
        }
    }

    void Update(){
        if(Input.GetMouseButtonUp(0) && 
            !UIDisplayUtil.IsPointInTransform(Container as RectTransform, Input.mousePosition)
        ){
            Destroy(this.gameObject);
        }
    }

    public class ItemData{
        public int Idx;
        public string Label;
        public object Data;
        public bool Selected;

        public ItemData(string label, object data, bool selected){
            Label = label;
            Data = data;
            Selected = selected;
        }
    }
}
