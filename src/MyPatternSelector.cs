/*
 * Builds one thumbnail item per pattern from the proxy's list when the component starts, indexing
 * each item by its id. Clicking an item passes its data to the select callback and, when
 * ClickToLoadTexture is set, also sends it as a "selectTextureData" notification. A selection
 * asked for through SelectPattern is kept until the index exists, so a call made before Start
 * still takes effect once the items are built.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using PureMVC.Patterns;

public class MyPatternSelector : MonoBehaviour, ITextureSelector
{
    public Transform ListContainer;
    public GameObject ItemPrefab;
    private Dictionary<int, TextureItem> itemDic;
    private MyPatternProxy proxy;

    public Action<ITextureData> TextureSelectCallback { get; set; }
    public bool ClickToLoadTexture { get; set; }


    void Start()
    {
        proxy = Facade.Instance.RetrieveProxy("MyPatternProxy") as MyPatternProxy;
        var list = proxy.GetList();
        itemDic = new Dictionary<int, TextureItem>();
        foreach (var data in list)
        {
            var go = GameObject.Instantiate(ItemPrefab, ListContainer, false);
            var item = go.GetComponent<TextureItem>();
            item.data = data;
            item.LoadThumb(FileUtil.GetPersistantFileURL(data.thumb));
            item.SelectCallback = delegate ()
            {
                if (TextureSelectCallback != null)
                    TextureSelectCallback(data);
                if (this.ClickToLoadTexture)
                    Facade.Instance.SendNotification("selectTextureData", data);
            };

            // A later entry with the same id replaces the earlier one in the index, though both
            // items stay in the list.
            itemDic[data.id] = item;
        }
        CheckToSelectPattern();
    }

    private int PatternToSelect;
    public void SelectPattern(int id)
    {
        this.PatternToSelect = id;
        CheckToSelectPattern();
    }
    private void CheckToSelectPattern()
    {
        // Zero means nothing is pending, and a null index means Start has not run yet.
        if (this.itemDic != null && this.PatternToSelect != 0)
        {
            if (itemDic.ContainsKey(PatternToSelect))
                itemDic[PatternToSelect].SelectThis();
            // The request is cleared after one try even when the id is unknown, so it is not
            // retried later.
            PatternToSelect = 0;
        }
    }

}
