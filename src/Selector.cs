/*
 * Drop-down chooser whose button opens a SelectorList in the overlay layer at this control's
 * lower-left corner. The list shares the same ItemData objects, so selections made there show
 * through SelectedItem.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Selector : MonoBehaviour {
    public Text LabelField;
    public Button Btn;
    public GameObject SelectorListPrefab;
    public System.Action<SelectorList.ItemData> SelectChangeCallback;
    public List<SelectorList.ItemData> DataList;

    private SelectorList selectorList;

    public SelectorList.ItemData SelectedItem{
        // Returns the first item flagged Selected, or null when none is flagged or DataList is
        // unset.
        get{
            if (DataList != null){
                foreach (SelectorList.ItemData item in DataList){
                    if (item.Selected){
                        return item;
                    }
                }
            }
            return null;
        }
    }
	void Start () {
        Btn.onClick.AddListener(()=>{
            
            // A list destroyed by its own outside-click check compares equal to null under Unity's
            // operator, so the selector can open again.
            if (DataList != null && DataList.Count > 0 && selectorList == null){
                RectTransform rectTransform = this.transform as RectTransform;
                Rect worldRect = rectTransform.rect;
                
                // rect holds offsets from the pivot. A centered 200×40 rect at (500,300) gives
                // (400,280), its lower-left corner at unit scale.
                worldRect.x += transform.position.x;
                worldRect.y += transform.position.y;
                GameObject go = Object.Instantiate(SelectorListPrefab, UILayers.UpOverPopupLayer, false);
                go.transform.position = new Vector2(worldRect.x, worldRect.y);
                selectorList = go.GetComponent<SelectorList>();
                selectorList.SetList(DataList);
                selectorList.SelectChangeCallback = SelectChangeCallback;
            }
        });


	}

    public string Label{
        set{
            LabelField.text = value;
        }
        get{
            return LabelField.text;
        }
    }
}
