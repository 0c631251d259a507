/*
 * Lists online packs from ProductProxy. Each label shows a downloading, downloaded or
 * guest-forbidden suffix, or the plain name. The download button is disabled for packs already
 * stored locally or forbidden to guests. On a carrier network a confirmation dialog appears before
 * downloading. ProductDownloadProxy reports finished downloads through ComplateCallback, and
 * OnItemLoaded only records the id and queues it. CheckItemLabelUpdate, run every second,
 * refreshes the queued labels.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.UI;

public class OnlinePDPacks : MonoBehaviour
{
    public GameObject ItemPrefab;
    public Transform ItemContainer;

    ProductDownloadProxy downloadProxy;
    ProductProxy productProxy;
    Dictionary<int, OnlinePDPackItem> ItemDic = new Dictionary<int, OnlinePDPackItem>();
    Dictionary<int, bool> LocalPackIdDic;
    List<int> IDToCheckLabelUpdate = new List<int>();
    
    void Awake()
    {
        productProxy = PureMVC.Patterns.Facade.Instance.RetrieveProxy(ProductProxy.NAME) as ProductProxy;
        downloadProxy = PureMVC.Patterns.Facade.Instance.RetrieveProxy("ProductDownloadProxy") as ProductDownloadProxy;
        // This is added to the proxy's callback and removed again in OnDestroy.
        downloadProxy.ComplateCallback += OnItemLoaded;
        //get local id list
        List<int> list = productProxy.GetLocalPackIdList();
        // Used as a set of local pack ids; the bool value is always true.
        LocalPackIdDic = new Dictionary<int, bool>();
        foreach(int id in list)
        {
            LocalPackIdDic[id] = true;
        }
        // First run after 0.1 s, then every 1 s; the string must match the method name.
        InvokeRepeating("CheckItemLabelUpdate", 0.1f, 1f);
    }

	void Start () {
        // SetDataList is passed as the callback that receives the online pack list.
        productProxy.GetOnlineProductPacks(SetDataList);
	}

    public void SetDataList(List<OnlinePDPackData> datas)
    {
        ItemDic = new Dictionary<int, OnlinePDPackItem>();
        for (int i = 0; i < datas.Count; i++)
        {
            var data = datas[i];
            var obj = Instantiate(ItemPrefab, ItemContainer, false);
            var item = obj.GetComponent<OnlinePDPackItem>();
            item.LoadThumb(Config.WebHost + data.thumb);
            item.Data = data;
            ItemDic[data.pack_id] = item;

            //update lable
            UpdateItemLabel(data.pack_id);

            // Disabling the Button component blocks clicks without adding a listener.
            if (LocalPackIdDic.ContainsKey(data.pack_id) || isGuestForbiden(data))
            {
                item.BtnDownload.enabled = false;
            }
            else
            {
                item.BtnDownload.onClick.AddListener(()=>{
                    // On 4G or 3G the download only starts if the user confirms; the null cancel
                    // action does nothing.
                    if(Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
                    {
                        Dialog.Create("当前在使用4G或3G网络，是否要进行下载？",()=>{
                            downloadPack(data,item.BtnDownload);
                        }, null);
                    }
                    else
                    {
                        downloadPack(data,item.BtnDownload);
                    }
                });
            }
        }
    }

    void downloadPack(OnlinePDPackData data,Button downloadBtn)
    {
        downloadProxy.DownloadPack(data);
        // Refreshed right after starting, so the downloading suffix appears if the proxy already
        // reports this pack as in progress.
        UpdateItemLabel(data.pack_id);
        downloadBtn.enabled = false;
    }

    bool isGuestForbiden(OnlinePDPackData data)
    {
        if(Authority.IsGuest && !data.guest_useable)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only records the id; the label is updated later by CheckItemLabelUpdate, not from inside the
    /// callback.
    /// </summary>
    void OnItemLoaded(int id)
    {
        LocalPackIdDic[id] = true;
        IDToCheckLabelUpdate.Add(id);
    }

    void UpdateItemLabel(int id)
    {
        if (ItemDic.ContainsKey(id))
        {
            OnlinePDPackItem item = ItemDic[id];
            OnlinePDPackData data = item.Data;
            // Check order matters: downloading takes priority over downloaded, and downloaded over
            // guest-forbidden.
            if (downloadProxy.IsCurrentlyDownloading(id))
            {
                item.Label.text = data.name + Languages.ONLINE_TP_LABEL_DOWNLOADING;
            }
            else if (LocalPackIdDic.ContainsKey(id))
            {
                item.Label.text = data.name + Languages.ONLINE_TP_LABEL_DOWNLOADED;
            }
            else if(isGuestForbiden(data))
            {
                item.Label.text = data.name + Languages.ONLINE_TP_LABEL_GUEST_UNUSEABLE;
                // Font size 20 is applied only in this branch and is not restored by the other
                // branches.
                item.Label.fontSize = 20;
            }
            else
            {
                item.Label.text = data.name;
            }
        }
    }

    void OnDestroy()
    {
        downloadProxy.ComplateCallback -= OnItemLoaded;
    }

    void CheckItemLabelUpdate()
    {
        if (IDToCheckLabelUpdate.Count > 0)
        {
            foreach (int id in IDToCheckLabelUpdate)
            {
                UpdateItemLabel(id);
            }
            // Cleared after the loop, because the list cannot be changed while foreach iterates
            // it.
            IDToCheckLabelUpdate.Clear();
        }
    }
}
