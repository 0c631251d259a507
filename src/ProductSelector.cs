/*
 * Shows product packs as a vertical stack of sort headers and the products of the selected sort as
 * labeled thumbnails. Start builds one header per pack, lays the headers out and opens the first
 * pack. Choosing a sort lays the headers out again, returns the previous product items to the
 * pool, unloads unused assets and fills the pool with the new sort's products. Clicking a product
 * passes its data to the select callback and, when ClickToLoadTexture is set, also sends it as a
 * "selectTextureData" notification.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using PureMVC.Patterns;
using UnityEngine.UI;

public class ProductSelector : MonoBehaviour, ITextureSelector
{
    public Transform ProductContainer;
    public RectTransform SortContainer;
    public GameObject ProductItemPrefab;
    public GameObject PackSortComPrefab;

    private ProductProxy productProxy;
    private ToggleGroup group;
    private Dictionary<int, LocalPDPackSort> SortOfPack;
    private List<RectTransform> SortTransList;
    private GameObjPoolHelper poolHelper;
    public Action<ITextureData> TextureSelectCallback { get; set; }
    public bool ClickToLoadTexture { get; set; }

    void Start()
    {

        // One toggle group is shared by all headers.
        group = this.gameObject.AddComponent<ToggleGroup>();
        productProxy = Facade.Instance.RetrieveProxy(ProductProxy.NAME) as ProductProxy;
        poolHelper = new GameObjPoolHelper(this.ProductItemPrefab, this.ProductContainer);
        var list = productProxy.GetLocalPDPacks(null);


        SortOfPack = new Dictionary<int, LocalPDPackSort>();
        SortTransList = new List<RectTransform>();
        for (var i = 0; i < list.Count; ++i)
        {
            var packData = list[i];
            var sortGo = GameObject.Instantiate(PackSortComPrefab, SortContainer, false);
            var sortItem = sortGo.GetComponent<LocalPDPackSort>();
            sortItem.PackData = packData;
            sortItem.Label.text = packData.name;
            sortItem.group = this.group;
            sortItem.SelectionCallback = this.SortSelectionCallback;
            // A header reports when its size changes, so the stack below it can be moved.
            sortItem.LayoutChangeCallback = this.UpdateSortLayout;
            // Keyed by local_id, which is the id BrowsePack looks up.
            SortOfPack[packData.local_id] = sortItem;
            SortTransList.Add(sortGo.transform as RectTransform);
        }

        this.UpdateSortLayout();
        // With no packs, nothing is browsed and an alert is shown instead.
        if (list.Count > 0)
        {
            BrowsePack(list[0].local_id);
        }
        else
        {
            Alert.Create(Languages.USE_TEXTURE_NONE_PRODUCT_PACK);
        }
    }
    void OnSelectionChange(ProductSortData data)
    {
        Debug.Log(data.pack_id + " " + data.id);
    }

    public void BrowsePack(int packId)
    {
        // An unknown pack id does nothing.
        if (SortOfPack.ContainsKey(packId))
            SortOfPack[packId].SelectFirst();
    }

    private void SortSelectionCallback(ProductSortData data)
    {
        UpdateSortLayout();
        this.poolHelper.FreeItemObjs();
        // Called after the previous items are freed, so assets only they referenced count as
        // unused.
        Resources.UnloadUnusedAssets();
        var pdList = productProxy.GetProductList(data.id);
        for (var i = 0; i < pdList.Count; ++i)
        {
            var pdData = pdList[i];
            var go = poolHelper.GetItemObj();
            var item = go.GetComponent<LabeledTextureItem>();
            item.data = pdData;
            item.LabelField.text = pdData.name;
            item.LoadThumb(FileUtil.GetPersistantFileURL(pdData.thumb));
            // The delegate captures pdData, a new variable on each pass, so every item reports its
            // own product.
            item.SelectCallback = delegate ()
            {
                if (TextureSelectCallback != null)
                    TextureSelectCallback(pdData);
                if (this.ClickToLoadTexture)
                    Facade.Instance.SendNotification("selectTextureData", pdData);
            };
        }



    }

    /// <summary>
    /// Stacks the headers downward from the first one, which keeps its position. Each later
    /// header's y is the previous header's y minus that header's height minus a 4 unit gap.
    /// </summary>
    void UpdateSortLayout()
    {
        RectTransform prevTrans = null, curTrans = null;
        var pos = Vector2.zero;
        var space = 4f;
        var totalHeight = 0f;
        for (var i = 1; i < SortTransList.Count; ++i)
        {
            curTrans = SortTransList[i];
            prevTrans = SortTransList[i - 1];
            pos = curTrans.anchoredPosition;
            pos.y = prevTrans.anchoredPosition.y - prevTrans.rect.height - space;
            curTrans.anchoredPosition = pos;
            totalHeight += prevTrans.rect.height;
        }
        if (SortTransList.Count > 0)
        {
            // The container height is every header's height plus the gaps between them; for
            // example, three headers of height 30 give 30 + 30 from the loop, plus 30 + 2 * 4
            // here, which is 98.
            totalHeight += SortTransList[SortTransList.Count - 1].rect.height + (SortTransList.Count - 1) * space;
            SortContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight);
        }
    }

}
