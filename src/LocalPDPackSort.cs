/*
 * A collapsible section for one local pack. Its title button toggles a container of sort toggles,
 * which is built lazily from ProductProxy on the first expand. Each toggle joins the shared
 * ToggleGroup and passes its ProductSortData to SelectionCallback when switched on. Expanding or
 * retracting starts UpdateDisplay, which waits until the end of the frame, resizes this section
 * and raises LayoutChangeCallback so the parent can restack its sections.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

public class LocalPDPackSort : MonoBehaviour 
{
    public GameObject ItemPrefab;
    public RectTransform Title;
    public Button BtnTitle;
    public Text Label;
    public RectTransform ItemContainer;

    public LocalPDPackData PackData;

    public Action<ProductSortData> SelectionCallback;
    public Action LayoutChangeCallback;
    public Action<int> ExpandCallback;

    List<ProductSortData> SortDatas;
    Dictionary<int, Toggle> ToggleOfSort;
    int DefaultSort;

    public ToggleGroup group;

    void Awake()
    {
        BtnTitle.onClick.AddListener(()=>{
            if(ItemContainer.gameObject.activeInHierarchy)
            {
                Retract();
            }
            else
            {
                Expand();
            }
        });
        // Starts collapsed; Retract also schedules a resize, so the initial height is the title's
        // height only.
        Retract();
    }

	void Start () {
        
	}

    public void Expand()
    {
        // Sort data is fetched once and then cached for later expansions.
        if(SortDatas == null)
        {
            ProductProxy productProxy = PureMVC.Patterns.Facade.Instance.RetrieveProxy(ProductProxy.NAME) as ProductProxy;
            SortDatas = productProxy.GetSortOfPack(PackData.pack_id);
        }

        // Toggles are only built while the container is empty, so repeated expansions reuse them.
        if (ItemContainer.childCount == 0 && SortDatas != null)
        {
            ToggleOfSort = new Dictionary<int, Toggle>();
            for (int i = 0; i < SortDatas.Count; i++)
            {
                var data = SortDatas[i];
                if(i == 0)
                {
                    // The first sort's id becomes the default chosen by SelectFirst.
                    DefaultSort = data.id;
                }
                var obj = Instantiate(ItemPrefab,ItemContainer,false);
                obj.transform.Find("Label").GetComponent<Text>().text = data.name;
                var toggle = obj.GetComponent<Toggle>();
                toggle.group = group;
                // data is declared inside the loop, so each listener captures its own sort.
                toggle.onValueChanged.AddListener((selected)=>{
                    if(selected && SelectionCallback != null)
                    {
                        SelectionCallback(data);
                    }
                });
                ToggleOfSort[data.id] = toggle;
            }
        }
        if (!ItemContainer.gameObject.activeInHierarchy)
        {
            ItemContainer.gameObject.SetActive(true);
        }

        if(ExpandCallback != null)
        {
            ExpandCallback(PackData.local_id);
        }

        StartCoroutine(UpdateDisplay());
    }

    public void Retract()
    {
        ItemContainer.gameObject.SetActive(false);
        StartCoroutine(UpdateDisplay());
    }

    public void SelectFirst()
    {
        Expand();
        // DefaultSort stays 0 when no toggles were built, and the && stops before ToggleOfSort is
        // touched. Setting isOn fires onValueChanged, which reaches SelectionCallback.
        if(DefaultSort != 0 && ToggleOfSort.ContainsKey(DefaultSort))
        {
            ToggleOfSort[DefaultSort].isOn = true;
        }
    }

    /// <summary>
    /// Height is the title height plus the container height when the container is shown. For
    /// example, a 60 title with a 240 container gives 300 when expanded and 60 when collapsed. The
    /// wait lets the layout give the container its real size first.
    /// </summary>
    IEnumerator UpdateDisplay()
    {
        Debug.Log("before height:" + ItemContainer.sizeDelta.y + " active:" + ItemContainer.gameObject.activeInHierarchy);
        //wait for next frame for UI state update
        yield return new WaitForEndOfFrame();

        Debug.Log("after height:" + ItemContainer.sizeDelta.y + " active:" + ItemContainer.gameObject.activeInHierarchy);
        //then calculate UI size
        Vector2 size = (this.transform as RectTransform).sizeDelta;
        (this.transform as RectTransform).sizeDelta = new Vector2(size.x,
            Title.sizeDelta.y + (ItemContainer.gameObject.activeInHierarchy?ItemContainer.sizeDelta.y:0));

        //Notify that comm height has updated
        if (LayoutChangeCallback != null)
        {
            LayoutChangeCallback();
        }
    }

}
