/*
 * Lists the user's saved scenes from SceneProxy for the current sort filter, recycling tiles from
 * the base page's pool. Each tile's load button sends a viewScene notification with its scene. Its
 * menu button moves one shared menu onto that tile. From that menu the user can delete the scene
 * with its folder, share it when a network is reachable, or open the share history for that scene.
 */
using PureMVC.Patterns;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MyScenes : BaseScenePage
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
        this.SetListData(this.sceneProxy.GetMySceneList(this.sortBarHelper.GetSortFilter()));
    }

    public void SetListData(List<MySceneData> datas)
    {
        this.FreeItemObjs();
        Resources.UnloadUnusedAssets();
        // Each iteration declares its own data and item locals, so every handler below acts on its
        // own scene.
        for (int i = 0; i < datas.Count; i++)
        {
            GameObject itemObj = this.GetItemObj();
            MySceneItem item = itemObj.GetComponent<MySceneItem>();
            MySceneData data = datas[i];
            item.Data = data;
            item.LoadThumb(FileUtil.GetPersistantFileURL(data.thumb));
            item.BtnMenu.onClick.RemoveAllListeners();
            item.BtnMenu.onClick.AddListener(delegate
            {
                this.ShowMenu(item);
            });
            item.BtnLoad.onClick.RemoveAllListeners();
            item.BtnLoad.onClick.AddListener(delegate
            {
                PureMVC.Patterns.Facade.Instance.SendNotification("viewScene", data);
            });
            item.Label.text = StringUtil.LimitCharCount(data.name, 20);
        }
        // The empty tip shows only when the filtered list has no scenes.
        this.EmptyTip.SetActive(datas.Count == 0);
    }

    private void ShowMenu(MySceneItem item)
    {
        // The menu is made once, with CloseWhenOutInteract added. Destroying the tile it sits on
        // destroys it too, and it is made again on the next call.
        if (this.ItemMenu == null)
        {
            this.ItemMenu = Object.Instantiate(this.ItemMenuPrefab);
            this.ItemMenu.AddComponent<CloseWhenOutInteract>();
        }
        // Parented with worldPositionStays false and then zeroed, so the menu sits at the tile's
        // pivot.
        this.ItemMenu.transform.SetParent(item.transform, false);
        this.ItemMenu.transform.localPosition = Vector2.zero;
        // Clears the previous item's handlers so one tap acts only on this item.
        foreach (Button button in this.ItemMenu.GetComponentsInChildren<Button>())
        {
            button.onClick.RemoveAllListeners();
        }
        this.ItemMenu.transform.Find("BtnDelete").gameObject.GetComponent<Button>().onClick.AddListener(delegate
        {
            // The scene record is removed first. Then its folder under MyScene, named by the
            // scene's flag, is deleted with all its contents if it exists.
            this.sceneProxy.DeleteScene(item.Data.id);
            DirectoryInfo directoryInfo = new DirectoryInfo(FileUtil.GetPersistantFilePath("MyScene/" + item.Data.flag));
            if (directoryInfo.Exists)
            {
                Directory.Delete(directoryInfo.FullName, true);
            }
            // DestroyImmediate, so the count below no longer includes this item; inactive pooled
            // tiles are not counted.
            Object.DestroyImmediate(item.gameObject);
            this.EmptyTip.SetActive(this.ActiveItemCount() == 0);
        });
        this.ItemMenu.transform.Find("BtnShare").gameObject.GetComponent<Button>().onClick.AddListener(delegate
        {
            // Any reachable network allows sharing; with none, an alert is shown and nothing is
            // sent.
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                // The share helper lives on the framework object until its share ends or fails;
                // a new one is added for the next share.
                SceneShareHelper sceneShareHelper = FrameWork.Instace.GetComponent<SceneShareHelper>();
                if (sceneShareHelper == null)
                {
                    sceneShareHelper = FrameWork.Instace.gameObject.AddComponent<SceneShareHelper>();
                }
                sceneShareHelper.ShareScene(item.Data);
            }
            else
            {
                Alert.Create("请先连接上网络");
            }
        });
        this.ItemMenu.transform.Find("BtnShareHistory").GetComponent<Button>().onClick.AddListener(delegate
        {
            // Opens the share history view and lists only the entries for this scene's id.
            ShareHistory shareHistory = ModuleUtil.DisplayShareHistory();
            shareHistory.ListHistoryByScene(item.Data.id);
        });
    }
}
