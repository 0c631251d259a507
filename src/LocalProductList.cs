/*
 * Builds a stacked column of LocalPDPackSort sections, one per local pack, and a product area
 * filled from pooled tiles. All sections share one ToggleGroup, so only one sort is selected
 * across all packs. Selecting a sort refills the product area. Expanding a section retracts the
 * one expanded before it. Any section's height change restacks the column through
 * UpdateSortLayout.
 */
using UnityEngine;
using PureMVC.Patterns;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class LocalProductList : MonoBehaviour {
    public Transform ProductContainer;
    public RectTransform SortContainer;
    public GameObject ProductItemPrefab;
    public GameObject PackSortComPrefab;
    public Button BtnBack;
    public Action NavBackCallback;

    ProductProxy productProxy;
    ToggleGroup group;
    Dictionary<int, LocalPDPackSort> SortOfPack;
    List<RectTransform> SortTransList;
    GameObjPoolHelper poolHelper;

    int lastExpandedSortPackId;

	void Awake () 
    {
        // This group is handed to every section so their toggles exclude each other.
        group = this.gameObject.AddComponent<ToggleGroup>();
        productProxy = Facade.Instance.RetrieveProxy(ProductProxy.NAME) as ProductProxy;
        poolHelper = new GameObjPoolHelper(ProductItemPrefab,ProductContainer);
        // BtnBack is optional.
        if (BtnBack != null)
        {
            BtnBack.onClick.AddListener(() => {
                NavBackCallback();
            });
        }
        
        List<LocalPDPackData> pdpacks = productProxy.GetLocalPDPacks(null);
        SortOfPack = new Dictionary<int, LocalPDPackSort>();
        SortTransList = new List<RectTransform>();
        for (int i = 0; i < pdpacks.Count; i++)
        {
            var data = pdpacks[i];
            GameObject obj = Instantiate(PackSortComPrefab, SortContainer, false);
            LocalPDPackSort packSortCom = obj.GetComponent<LocalPDPackSort>();
            packSortCom.PackData = data;
            packSortCom.Label.text = data.name;
            packSortCom.group = group;
            packSortCom.SelectionCallback = SelectionCallback;
            packSortCom.LayoutChangeCallback = UpdateSortLayout;
            packSortCom.ExpandCallback = OnSortExpand;
            // Keyed by local_id, the same id that ExpandCallback and BrowsePack pass in.
            SortOfPack[data.local_id] = packSortCom;

            SortTransList.Add(obj.transform as RectTransform);
        }

        // Initial stacking of the sections before any height change is reported.
        UpdateSortLayout();
	}

    void OnSelectionChange(ProductSortData data)
    {
        Debug.Log(data.pack_id + " " + data.id);
    }

    void OnSortExpand(int localId)
    {
        // lastExpandedSortPackId starts at 0, so on the first expand the lookup normally fails and
        // nothing is retracted. Re-expanding the same section retracts nothing.
        if (localId != lastExpandedSortPackId && SortOfPack.ContainsKey(lastExpandedSortPackId))
        {
            SortOfPack[lastExpandedSortPackId].Retract();
        }
        lastExpandedSortPackId = localId;
    }

    public void BrowsePack(int localId)
    {
        if(SortOfPack.ContainsKey(localId))
        {
            SortOfPack[localId].SelectFirst();
        }
    }

    void SelectionCallback(ProductSortData data)
    {
        //release resource then create new one
        Resources.UnloadUnusedAssets();
        //free items object firstly
        poolHelper.FreeItemObjs();
        List<LocalPDData> list = productProxy.GetProductList(data.id);
        for (int i = 0; i < list.Count; i++)
        {
            LocalPDData pdData = list[i];
            // Tiles come from the pool after FreeItemObjs, so a tile may still carry a previous
            // listener.
            GameObject itemObj = poolHelper.GetItemObj();
            LocalPDItem item = itemObj.GetComponent<LocalPDItem>();
            item.LoadThumb(FileUtil.GetPersistantFileURL(pdData.thumb));
            item.Label.text = pdData.name;
            // Removes the listener left by the tile's earlier use, so one tap sends only this
            // product.
            item.Btn.onClick.RemoveAllListeners();
            item.Btn.onClick.AddListener(() => {
                // Sends the "inspectProduct" notification with this product's data.
                PureMVC.Patterns.Facade.Instance.SendNotification("inspectProduct", pdData);
            });
        }
    }

    /// <summary>
    /// Stacks each section below the previous one, using the previous section's y, its height and a
    /// gap of 4. For example, heights 60, 300 and 60 with the first at y 0 give y values of -64 and
    /// -368, and a container height of 60 + 300 + 60 + 2 × 4 = 428.
    /// </summary>
    void UpdateSortLayout()
    {
        RectTransform prevTans = null;
        RectTransform curTrans = null;
        Vector2 pos = Vector2.zero;
        float space = 4f;
        float allHeight = 0;
        for (int i = 1; i < SortTransList.Count; i++)
        {
            curTrans = SortTransList[i];
            prevTans = SortTransList[i - 1];
            pos = curTrans.anchoredPosition;
            pos.y = prevTans.anchoredPosition.y - prevTans.rect.height - space;
            curTrans.anchoredPosition = pos;
            allHeight += prevTans.rect.height;
        }
        if (SortTransList.Count > 0)
        {
            allHeight += SortTransList[SortTransList.Count - 1].rect.height + (SortTransList.Count - 1) * space;
            SortContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, allHeight);
        }
    }

    void OnDestroy()
    {
        // Releases assets, such as loaded thumbnails, that are no longer referenced once the page
        // is gone.
        Resources.UnloadUnusedAssets();
    }
}
