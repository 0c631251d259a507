/*
 * Adds one text line per share record of a scene, read from ShareRemoteProxy's list for that scene
 * id, and shows the empty tip when there are none. Start only wires the close button.
 */
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 场景的分享记录：场景、客户、签名、平台和时间，数据来自 ShareRemoteProxy 的缓存列表。
/// </summary>
public class ShareHistory : UIBase
{
    public Transform Container;
    public GameObject ItemPrefab;
    public GameObject EmptyTip;
    public Button BtnClose;

    void Start()
    {
        BtnClose.onClick.AddListener(Close);
    }

    // Called right after the pop-up, before Start.
    public void ListHistoryByScene(int sceneId)
    {
        ShareRemoteProxy proxy = Facade.Instance.RetrieveProxy(ShareRemoteProxy.NAME) as ShareRemoteProxy;
        var list = proxy.GetListBySceneID(sceneId);
        foreach (ShareHistoryData data in list)
        {
            Text item = Instantiate(ItemPrefab, Container, false).GetComponent<Text>();
            // The platform is stored as a number and cast to SharePlatform to get its display
            // name; the time is printed to the minute.
            item.text = string.Format("{0}  客户:{1}  签名:{2}  {3}  {4:yyyy-MM-dd HH:mm}", data.scene_name, data.cus_name,
                data.saler_name, SharePlatformName.GetName((SharePlatform)data.platform), data.date_time);
        }
        EmptyTip.SetActive(list.Count == 0);
    }
}
