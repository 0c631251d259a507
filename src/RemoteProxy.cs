/*
 * Keeps a list of records of type T in step with a server endpoint, grouped under an owner uid.
 * For a signed-in user the constructor first fills DataList from a cached JSON file and then asks
 * the server for the full list; a good reply replaces the list and rewrites the cache. Add and
 * Edit post to the server and change DataList only after a reply with code 0. Delete changes the
 * list at once and posts afterwards. Subclasses supply the endpoint and cache path and may set
 * note names so that changes are broadcast as PureMVC notifications.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns; 
using System;
using System.Collections.Generic;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class RemoteProxy<T> : Proxy where T : IRemoteData {

    public new const string NAME = "RemoteProxy";

    /// <summary>
    /// For a guest DataList stays empty and nothing is loaded, so lookups over it return nothing.
    /// </summary>
    public RemoteProxy(string name) : base(name) {
        DataList = new List<T>();
        if (!Authority.IsGuest) {
            string jsonData = FileUtil.ReadTextFile(GetListJsonURI());
            if (jsonData != null) {
                DataList = JArray.Parse(jsonData).ToObject<List<T>>();
            }
            Init();
        }
    }

    /// <summary>
    /// These start as null, and a null name means the matching change sends no notification.
    /// </summary>
    protected string addedNoteName;
    protected string deletedNoteName;
    protected string modifiedNoteName;

    protected virtual string GetListJsonURI() {
        return "user/" + Authority.GetAuthInfo().uid + "/customer.json";
    }

    protected virtual string API {
        get {
            return "http://api.example/server/api/cus.php";
        }
    }

    public List<T> DataList { get; set; }

    public void Init() {
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            return;
        }
        Dictionary<string, string> data = new Dictionary<string, string> {
            { "op", "list" },
            { "owner_id", Authority.GetAuthInfo().uid.ToString() }
        };
        HttpUtil.Send(API, data, OnLoadData);
    }

    /// <summary>
    /// If parsing throws, the exception is swallowed and both DataList and the cache file keep
    /// their old contents, because the save runs only after the parse has succeeded.
    /// </summary>
    private void OnLoadData(int reqId, UnityWebRequest request) {
        try {
            DataList = JArray.Parse(request.downloadHandler.text).ToObject<List<T>>();
            FileUtil.SaveTextFile(FileUtil.GetPersistantFilePath(GetListJsonURI()), request.downloadHandler.text);
        } catch {
        }
    }

    /// <summary>
    /// The callback runs after every response. A reply of {"code":0} with no data node gives (true,
    /// default), and DataList is left as it was.
    /// </summary>
    public void Add(IRemoteData data, Action<bool, T> callback = null) {
        Dictionary<string, string> postData = new Dictionary<string, string> {
            { "op", "add" },
            { "data", JObject.FromObject(data).ToString() },
            { "owner_id", Authority.GetAuthInfo() != null ? Authority.GetAuthInfo().uid.ToString() : string.Empty }
        };
        // If there is no auth info, owner_id is sent as an empty string.
        HttpUtil.Send(API, postData, (int reqId, UnityWebRequest request) => {
            bool succ = false;
            T itemData = default(T);
            try {
                JObject obj = JObject.Parse(request.downloadHandler.text);
                succ = IsSucc(obj);
                if (succ) {
                    itemData = GetItemData(obj);
                    if (itemData != null) {
                        DataList.Add(itemData);
                        if (addedNoteName != null) {
                            SendNotification(addedNoteName, itemData);
                        }
                    }
                }
            } catch {
            }
            if (callback != null) {
                callback(succ, itemData);
            }
        });
    }

    /// <summary>
    /// The callback receives the parsed T. A success reply whose id is not already in DataList
    /// changes nothing locally.
    /// </summary>
    public void Edit(IRemoteData data, Action<bool, IRemoteData> callback = null) {
        Dictionary<string, string> postData = new Dictionary<string, string> {
            { "op", "edit" },
            { "data", JObject.FromObject(data).ToString() }
        };
        HttpUtil.Send(API, postData, (int reqId, UnityWebRequest request) => {
            bool succ = false;
            T itemData = default(T);
            try {
                JObject obj = JObject.Parse(request.downloadHandler.text);
                succ = IsSucc(obj);
                if (succ) {
                    itemData = GetItemData(obj);
                    if (itemData != null) {
                        UpdateLocal(itemData);
                        if (modifiedNoteName != null) {
                            SendNotification(modifiedNoteName, itemData);
                        }
                    }
                }
            } catch {
            }
            if (callback != null) {
                callback(succ, itemData);
            }
        });
    }

    /// <summary>
    /// Replaces only the first entry with a matching id. When no id matches, nothing is inserted.
    /// </summary>
    protected virtual void UpdateLocal(T data) {
        for (int i = 0; i < DataList.Count; i++) {
            if (DataList[i].id == data.id) {
                DataList[i] = data;
                break;
            }
        }
    }

    /// <summary>
    /// Removal and notification happen before the request is sent, so the local list no longer has
    /// the item even if the server refuses. The callback reports only the server's answer.
    /// </summary>
    public void Delete(int id, Action<bool> callback = null) {
        RemoveFromLocal(id);
        if (deletedNoteName != null) {
            SendNotification(deletedNoteName, id);
        }
        Dictionary<string, string> postData = new Dictionary<string, string> {
            { "op", "del" },
            { "id", id.ToString() },
            { "owner_id", Authority.GetAuthInfo().uid.ToString() }
        };
        HttpUtil.Send(API, postData, (int reqId, UnityWebRequest request) => {
            bool succ = false;
            try {
                JObject obj = JObject.Parse(request.downloadHandler.text);
                succ = IsSucc(obj);
                if (succ) {
                }
            } catch {
            }
            if (callback != null) {
                callback(succ);
            }
        });
    }

    protected virtual void RemoveFromLocal(int id) {
        for (int i = 0; i < DataList.Count; i++) {
            if (DataList[i].id == id) {
                DataList.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// 获取返回的代码
    /// </summary>
    /// <param name="obj"></param>
    /// <returns>如果没有找到code节点，则返回-1</returns>
    static int GetCode(JObject obj) {
        JToken token = null;
        // A code node that is present but not an integer makes ToObject throw, and the callers'
        // catch blocks absorb that.
        return obj.TryGetValue("code", out token) ? token.ToObject<int>() : -1;
    }

    /// <summary>
    /// 返回object是否说明操作成功
    /// </summary>
    /// <param name="obj"></param>
    /// <returns>code为0时返回true</returns>
    static bool IsSucc(JObject obj) {
        return GetCode(obj) == 0;
    }

    /// <summary>
    /// 从反回的结果中获取数据
    /// </summary>
    static T GetItemData(JObject obj) {
        JToken token = null;
        return obj.TryGetValue("data", out token) ? token.ToObject<T>() : default(T);
    }

}
