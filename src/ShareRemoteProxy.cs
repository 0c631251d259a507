/*
 * Share history kept through RemoteProxy, with its own cache file and endpoint for each user uid.
 * AddShare builds a ShareHistoryData from the scene and customer and posts it. The lookups filter
 * the in-memory DataList, so they reflect the last list loaded from cache or server together with
 * any local changes.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections.Generic;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class ShareRemoteProxy : RemoteProxy<ShareHistoryData> {
    
    public new const string NAME = "ShareRemoteProxy";

    public ShareRemoteProxy() : base(NAME) {
    }

    protected override string GetListJsonURI() {
        return "user/" + Authority.GetAuthInfo().uid + "/share.json";
    }

    protected override string API {
        get {
            return "http://api.example/server/api/share_his.php";
        }
    }

    /// <summary>
    /// Add is called without a callback, and this class sets no note names, so the result shows
    /// only as the new item in DataList once the server reports success.
    /// </summary>
    public void AddShare(MySceneData sceneData, CustomerData customer, string salerName, SharePlatform platform, string thumbFileURI) {
        ShareHistoryData shareHistoryData = new ShareHistoryData() {
            scene_id = sceneData.id,
            template_id = sceneData.template_id,
            scene_name = sceneData.name,
            cus_id = customer != null ? customer.id : 0,
            cus_name = customer != null ? customer.name : "未指定",
            saler_name = salerName,
            platform = (int)platform,
            date_time = Config.GetServerTime(),
            thumb = thumbFileURI
        };
        Add(shareHistoryData);
    }

    /// <summary>
    /// Scans DataList in order. It returns an empty list for a guest, whose DataList stays empty.
    /// </summary>
    public List<ShareHistoryData> GetListBySceneID(int sceneId) {
        List<ShareHistoryData> arr = new List<ShareHistoryData>();
        if (DataList != null) {
            for (int i = 0; i < DataList.Count; i++) {
                if (DataList[i].scene_id == sceneId) {
                    arr.Add(DataList[i]);
                }
            }
        }
        return arr;
    }

    /// <summary>
    /// Matches on cus_id, so shares made without a customer are grouped under 0.
    /// </summary>
    public List<ShareHistoryData> GetListByCustomerID(int customerId) {
        List<ShareHistoryData> arr = new List<ShareHistoryData>();
        if (DataList != null) {
            for (int i = 0; i < DataList.Count; i++) {
                if (DataList[i].cus_id == customerId) {
                    arr.Add(DataList[i]);
                }
            }
        }
        return arr;
    }

}
