/*
 * Lists the locally stored scene templates that SceneProxy returns for the current sort filter.
 * Each rebuild recycles all tiles and fills one tile per template. Each tile's load button sends a
 * loadSceneTemplate notification with its template. One shared menu is moved onto whichever tile's
 * menu button was tapped, and its delete button removes that template and its tile.
 */
using PureMVC.Patterns;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LocalTemplates : BaseScenePage
{
    public GameObject ItemMenuPrefab;

    public GameObject EmptyTip;

    private SceneProxy sceneProxy;

    private GameObject ItemMenu;

    private void Awake()
    {
        this.sceneProxy = (PureMVC.Patterns.Facade.Instance.RetrieveProxy("SceneProxy") as SceneProxy);
    }

    protected override void UpdateDateList()
    {
        base.UpdateDateList();
        this.SetListData(this.sceneProxy.GetLocalTemplates(this.sortBarHelper.GetSortFilter()));
    }

    public void SetListData(List<LocalSceneTPData> datas)
    {
        this.FreeItemObjs();
        // Runs after the tiles are freed, so textures no longer referenced can be unloaded.
        Resources.UnloadUnusedAssets();
        for (int i = 0; i < datas.Count; i++)
        {
            GameObject itemObj = this.GetItemObj();
            LocalTemplateItem item = itemObj.GetComponent<LocalTemplateItem>();
            LocalSceneTPData data = datas[i];
            item.Data = data;
            item.LoadThumb(FileUtil.GetPersistantFileURL(data.thumb));
            // Pooled tiles keep handlers from their last use, so each button is cleared before its
            // new handler is added.
            item.BtnMenu.onClick.RemoveAllListeners();
            item.BtnMenu.onClick.AddListener(delegate
            {
                this.ShowMenu(item);
            });
            item.BtnLoad.onClick.RemoveAllListeners();
            item.BtnLoad.onClick.AddListener(delegate
            {
                PureMVC.Patterns.Facade.Instance.SendNotification("loadSceneTemplate", data);
            });
            item.Label.text = StringUtil.LimitCharCount(data.name, 20);
        }
        this.EmptyTip.SetActive(datas.Count == 0);
    }

    private void ShowMenu(LocalTemplateItem item)
    {
        // The menu is made once. It sits as a child of a tile, so destroying that tile destroys
        // the menu too, and the next call then makes a new one.
        if (this.ItemMenu == null)
        {
            this.ItemMenu = Object.Instantiate(this.ItemMenuPrefab);
            this.ItemMenu.AddComponent<CloseWhenOutInteract>();
        }
        this.ItemMenu.transform.SetParent(item.transform, true);
        // Reparenting keeps the world position, so the local position is reset to place the menu
        // at the tile's pivot.
        this.ItemMenu.transform.localPosition = Vector2.zero;
        Button btnDelete = this.ItemMenu.transform.Find("BtnDelete").gameObject.GetComponent<Button>();
        btnDelete.onClick.RemoveAllListeners();
        btnDelete.onClick.AddListener(delegate
        {
            this.sceneProxy.DeleteLocalTP(item.Data);
            Object.DestroyImmediate(item.gameObject);
            // The item is removed with DestroyImmediate; inactive pooled tiles are not counted.
            this.EmptyTip.SetActive(this.ActiveItemCount() == 0);
        });
    }

    private void OnDestroy()
    {
        if (this.ItemMenu != null)
        {
            Object.Destroy(this.ItemMenu);
        }
    }
}
