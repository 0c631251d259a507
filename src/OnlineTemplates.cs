/*
 * Lists scene templates fetched from the server and marks each one against the locally downloaded
 * templates. LocalTPDic maps a local template_id to its local copy. A tile's download button is
 * disabled when that copy has the same version, or when a guest may not use the template. When the
 * download proxy reports a finished download, OnItemLoaded refreshes LocalTPDic and queues the id.
 * A repeating timer then redraws the queued labels about once a second.
 */
using PureMVC.Patterns;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class OnlineTemplates : BaseScenePage
{
    private SceneTemplateDownloadProxy downloadProxy;

    private SceneProxy sceneProxy;

    private Dictionary<int, OnlineTemplateItem> ItemDic;

    private Dictionary<int, LocalSceneTPData> LocalTPDic;

    /// <summary>
    /// Ids whose downloads finished, waiting for CheckItemLabelUpdate to redraw their labels.
    /// </summary>
    private List<int> IDToCheckLabelUpdate = new List<int>();

    private void Awake()
    {
        this.downloadProxy = (PureMVC.Patterns.Facade.Instance.RetrieveProxy("SceneTemplateDownloadProxy") as SceneTemplateDownloadProxy);
        this.sceneProxy = (PureMVC.Patterns.Facade.Instance.RetrieveProxy("SceneProxy") as SceneProxy);
        this.downloadProxy.ComplateCallback += this.OnItemLoaded;
        List<LocalSceneTPData> localTemplates = this.sceneProxy.GetLocalTemplates(null);
        this.LocalTPDic = new Dictionary<int, LocalSceneTPData>();
        foreach (LocalSceneTPData item in localTemplates)
        {
            // A later entry with the same template_id replaces an earlier one.
            this.LocalTPDic[item.template_id] = item;
        }
        // The first check runs after 0.1 s, then one runs every second.
        this.InvokeRepeating("CheckItemLabelUpdate", 0.1f, 1f);
    }

    protected override void UpdateDateList()
    {
        base.UpdateDateList();
        // The list arrives through the proxy's callback, so SetListData may run after this method
        // returns.
        this.sceneProxy.GetOnlineTemplates(this.sortBarHelper.GetSortFilter(), delegate (List<OnlineSceneTPData> dataList)
        {
            this.SetListData(dataList);
        });
    }

    public void SetListData(List<OnlineSceneTPData> datas)
    {
        this.FreeItemObjs();
        Resources.UnloadUnusedAssets();
        // Rebuilt on each refresh, so labels are updated only for tiles showing the current list.
        this.ItemDic = new Dictionary<int, OnlineTemplateItem>();
        for (int i = 0; i < datas.Count; i++)
        {
            OnlineSceneTPData data = datas[i];
            GameObject itemObj = this.GetItemObj();
            OnlineTemplateItem item = itemObj.GetComponent<OnlineTemplateItem>();
            item.Data = data;
            item.LoadThumb(Config.WebHost + data.thumb);
            this.ItemDic[data.id] = item;
            this.UpdateItemLabel(data.id);
            // For example, a local copy at version 3 disables the button for online version 3 but
            // not for version 4, which the label then marks as updateable.
            if ((this.LocalTPDic.ContainsKey(data.id) && data.version == this.LocalTPDic[data.id].version) || this.isGuestForbiden(data))
            {
                // A disabled Button component ignores clicks, so handlers left on a pooled tile do
                // not fire.
                item.BtnDownload.enabled = false;
            }
            else
            {
                item.BtnDownload.enabled = true;
                item.BtnDownload.onClick.RemoveAllListeners();
                item.BtnDownload.onClick.AddListener(delegate
                {
                    // On a carrier data network, the download waits for confirmation in a dialog;
                    // declining does nothing.
                    if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
                    {
                        Dialog.Create("当前在使用4G或3G网络，是否要进行下载？", delegate
                        {
                            this.DownloadItem(item);
                        }, null);
                    }
                    else
                    {
                        this.DownloadItem(item);
                    }
                });
            }
        }
    }

    private void DownloadItem(OnlineTemplateItem item)
    {
        OnlineSceneTPData data = item.Data;
        this.downloadProxy.Download(data);
        // Refreshes the label right after starting so it can show the downloading state. The
        // button is disabled so the same template is not started twice.
        this.UpdateItemLabel(data.id);
        item.BtnDownload.enabled = false;
    }

    private bool isGuestForbiden(OnlineSceneTPData data)
    {
        return Authority.IsGuest && !data.guest_useable;
    }

    private void OnItemLoaded(int templateId)
    {
        // Only a template the proxy now finds locally is recorded. The label is redrawn on the
        // next timer tick rather than here.
        LocalSceneTPData localTemplate = this.sceneProxy.GetLocalTemplate(templateId);
        if (localTemplate != null)
        {
            this.LocalTPDic[templateId] = localTemplate;
            this.IDToCheckLabelUpdate.Add(templateId);
        }
    }

    private void UpdateItemLabel(int id)
    {
        // Ids without a tile in the current list are ignored.
        if (this.ItemDic.ContainsKey(id))
        {
            OnlineTemplateItem item = this.ItemDic[id];
            OnlineSceneTPData data = item.Data;
            string shortName = StringUtil.LimitCharCount(data.name, 18);
            // A pooled tile may keep the guest label's smaller font, so the prefab's size comes back first.
            item.Label.fontSize = this.ItemPrefab.GetComponent<OnlineTemplateItem>().Label.fontSize;
            // Checks run in this order: downloading, then local copy (updateable when versions
            // differ, else downloaded), then guest restriction, then the plain name cut to 18
            // characters.
            if (this.downloadProxy.IsCurrentlyDownloading(id))
            {
                item.Label.text = shortName + Languages.ONLINE_TP_LABEL_DOWNLOADING;
            }
            else if (this.LocalTPDic.ContainsKey(id))
            {
                if (this.LocalTPDic[id].version != data.version)
                {
                    item.Label.text = shortName + Languages.ONLINE_TP_LABEL_UPDATEABLE;
                }
                else
                {
                    item.Label.text = shortName + Languages.ONLINE_TP_LABEL_DOWNLOADED;
                }
            }
            else if (this.isGuestForbiden(data))
            {
                item.Label.text = shortName + Languages.ONLINE_TP_LABEL_GUEST_UNUSEABLE;
                item.Label.fontSize = 20;
            }
            else
            {
                item.Label.text = shortName;
            }
        }
    }

    private void CheckItemLabelUpdate()
    {
        if (this.IDToCheckLabelUpdate.Count > 0)
        {
            foreach (int id in this.IDToCheckLabelUpdate)
            {
                this.UpdateItemLabel(id);
            }
            this.IDToCheckLabelUpdate.Clear();
        }
    }

    private void OnDestroy()
    {
        this.downloadProxy.ComplateCallback -= this.OnItemLoaded;
    }
}
