/*
 * Downloads product packs in two stages and records progress in SQLite. DownloadPack fetches the
 * pack thumbnail, then classes.json and list.json, and replaces that pack's rows in product_class,
 * product and product_pack at state 0. It then hands off to CheckToDownloadProductList, which
 * queues the pack's products still at state 0. processProductDownload fetches each product's thumb
 * and img in turn, sets each product to state 1, and sets the pack to state 1 after the last
 * product. TaskDic, keyed by pack id, blocks a second start for a pack that is already running.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Networking;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PureMVC.Patterns;
using System;

public class ProductDownloadProxy : Proxy {
    /// <summary>
    /// One running job: cookie is its DownloadTaskMgr handle, queue holds the products to fetch,
    /// and processIdx is the next index into queue.
    /// </summary>
    public class Task {
        public int cookie;
        public List<LocalPDData> queue;
        public int processIdx;
    }

    public const string NAME = "ProductDownloadProxy";

    /// <summary>
    /// At most one task per pack id; an entry means a download of that pack is in progress.
    /// </summary>
    public Dictionary<int, Task> TaskDic = new Dictionary<int, Task>();
    
    private Dictionary<int, bool> DownloadedMark = new Dictionary<int, bool>();

    public ProductDownloadProxy() : base(NAME) {
    }

    public void DownloadPack(OnlinePDPackData data) {
        // A pack already in TaskDic is ignored, whether it is in the metadata stage or the image
        // stage.
        if (!TaskDic.ContainsKey(data.pack_id)) {
            // Progress goes to 0.2 while the thumbnail loads, 0.6 for classes.json and 0.9 for
            // list.json.
            int cookie = DownloadTaskMgr.Add("正在下载产品库信息(" + data.name + ")", 0.2f);
            Task task = new Task();
            task.cookie = cookie;
            TaskDic[data.pack_id] = task;

            UnityWebRequest req = UnityWebRequest.Get(Config.WebHost + data.thumb);
            DownloadFile(req, (UnityWebRequest request) => {
                if (HttpUtil.IsRequestSuccess(request)) {
                    // A thumbnail with a rejected path is not saved, but the chain still goes on
                    // to classes.json.
                    if (IsPathInsideDataFolder(data.thumb)) {
                        FileUtil.SaveFile(FileUtil.GetPersistantFilePath(data.thumb), request.downloadHandler.data);
                    }
                    UnityWebRequest classJsonReq = UnityWebRequest.Get(Config.WebHost + GetPackClassJsonURI(data.pack_id));
                    DownloadTaskMgr.UpdateProgress(cookie, 0.6f);
                    DownloadFile(classJsonReq, (classReq) => {
                        if (HttpUtil.IsRequestSuccess(classReq)) {
                            UpdatePackClassDB(data.pack_id, classReq.downloadHandler.text);
                            UnityWebRequest listJsonReq = UnityWebRequest.Get(Config.WebHost + GetProductListJsonURI(data.pack_id));
                            DownloadTaskMgr.UpdateProgress(cookie, 0.9f);
                            DownloadFile(listJsonReq, (listReq) => {
                                // A failed list request cancels the task, as the two before it do.
                                if (!HttpUtil.IsRequestSuccess(listReq)) {
                                    CancelDownload(data.pack_id);
                                    return;
                                }
                                UpdateProductDB(data.pack_id, listReq.downloadHandler.text);
                                UpdatePackDB(data);
                                // The metadata task is removed first because
                                // CheckToDownloadProductList does nothing while the pack id is
                                // still in TaskDic. The image stage then starts under a new task.
                                RemoveTask(data.pack_id);
                                CheckToDownloadProductList(data.name, data.pack_id);
                            });
                        } else {
                            CancelDownload(data.pack_id);
                        }
                    });
                } else {
                    CancelDownload(data.pack_id);
                }
            });
        }
    }

    /// <summary>
    /// Deleting first keeps a re-download from leaving stale or duplicate class rows, since
    /// product_class has no primary key.
    /// </summary>
    private void UpdatePackClassDB(int packId, string jsonSrc) {
        JArray arr = JArray.Parse(jsonSrc);
        SQLiteHelper db = DB.GetDBHelper();
        db.ExecuteQuery("delete from product_class where pack_id=" + packId);
        foreach (JToken item in arr) {
            db.InsertIntoSpecific("product_class", new string[] { 
                "id", "pack_id", "name"
            }, new string[] {
                ((long)item["class_id"]).ToString(CultureInfo.InvariantCulture),
                ((long)item["pack_id"]).ToString(CultureInfo.InvariantCulture),
                StringUtil.QuotationStr(item["name"].ToString())
            });
        }
        db.CloseConnection();
    }

    /// <summary>
    /// Replaces the pack's products and stores them at state 0 so the image stage picks them up. An
    /// empty array leaves the pack with no products.
    /// </summary>
    private void UpdateProductDB(int packId, string jsonSrc) {
        JArray arr = JArray.Parse(jsonSrc);
        SQLiteHelper db = DB.GetDBHelper();
        db.ExecuteQuery("delete from product where pack_id=" + packId);
        db.CloseConnection();
        string sql = "";
        int sqlCounter = 0;
        for (int i=0;i< arr.Count; i++) {
            JToken item = arr[i];
            sql += SQLiteHelper.GenerateInsertIntoSpecificQuery("product", new string[] {
                "id", "pack_id", "name", "type", "thumb", "img", "brand", "intro", "width", "height", "state"
            }, new string[] {
                ((long)item["id"]).ToString(CultureInfo.InvariantCulture),
                ((long)item["pack_id"]).ToString(CultureInfo.InvariantCulture),
                StringUtil.QuotationStr(item["name"].ToString()),
                ((long)item["type"]).ToString(CultureInfo.InvariantCulture),
                StringUtil.QuotationStr(item["thumb"].ToString()),
                StringUtil.QuotationStr(item["img"].ToString()),
                StringUtil.QuotationStr(item["brand"].ToString()),
                StringUtil.QuotationStr(item["intro"].ToString()),
                ((double)item["width"]).ToString(CultureInfo.InvariantCulture),
                ((double)item["height"]).ToString(CultureInfo.InvariantCulture),
                "0"
            }) + ";";

            // The counter reaches 20 on the 21st row, so rows run in batches of 21 statements, one
            // connection each. For example, 45 rows run as 21, 21 and 3.
            if (sqlCounter >= 20 || i==arr.Count-1) {
                sqlCounter = 0;
                db = DB.GetDBHelper();
                db.ExecuteQuery(sql);
                db.CloseConnection();
                sql = string.Empty;
            } else {
                sqlCounter++;
            }
        }
    }

    /// <summary>
    /// Replaces the pack's row with a fresh one at state 0, which marks the pack as not yet fully
    /// downloaded. The table assigns a new local_id.
    /// </summary>
    private void UpdatePackDB(OnlinePDPackData data) {
        SQLiteHelper db = DB.GetDBHelper();
        db.ExecuteQuery("delete from product_pack where pack_id=" + data.pack_id);
        db.InsertIntoSpecific("product_pack", new string[] {
            "pack_id", "name", "thumb", "type1", "type2", "pack", "state"
        }, new string[] {
            data.pack_id.ToString(), StringUtil.QuotationStr(data.name), StringUtil.QuotationStr(data.thumb), data.type1.ToString(), data.type2.ToString(), StringUtil.QuotationStr(data.pack), "0"
        });
        db.CloseConnection();
    }

    /// <summary>
    /// Resumes the image stage for every pack left at state 0. The reader is fully read before the
    /// connection closes.
    /// </summary>
    public void CheckToContinueDownloadProductPack() {
        SQLiteHelper db = DB.GetDBHelper();
        SqliteDataReader reader = db.ExecuteQuery("select * from product_pack where state=0");
        if (reader.HasRows) {
            List<LocalPDPackData> list = SQLiteUtil.Read<LocalPDPackData>(System.Type.GetType("LocalPDPackData"), reader);
            foreach (LocalPDPackData item in list) {
                CheckToDownloadProductList(item.name, item.pack_id);
            }
        }
        db.CloseConnection();
    }

    public void CheckToDownloadProductList(string packName, int packId) {
        // An image task starts only when the pack has no running task and has products still at
        // state 0; otherwise nothing happens.
        if (!TaskDic.ContainsKey(packId)) {
            SQLiteHelper db = DB.GetDBHelper();
            SqliteDataReader reader = db.ExecuteQuery("select * from product where pack_id=" + packId + " and state=0");
            if (reader.HasRows) {
                List<LocalPDData> list = SQLiteUtil.Read<LocalPDData>(System.Type.GetType("LocalPDData"), reader);
                int cookie = DownloadTaskMgr.Add("下载产品库(" + packName +")", 0f);
                TaskDic[packId] = new Task() {
                    cookie = cookie,
                    processIdx = 0,
                    queue = list
                };
                processProductDownload(packName, packId);
            }
            db.CloseConnection();
        }
    }

    public Action<int> ComplateCallback;

    /// <summary>
    /// Handles the product at processIdx, thumbnail first and then image. It calls itself again
    /// from the completion callback, so products download strictly one at a time, and a task
    /// removed from TaskDic stops at the next call.
    /// </summary>
    private void processProductDownload(string packName, int packId) {
        if(TaskDic.ContainsKey(packId)) {
            Task task = TaskDic[packId];
            if (task.queue != null && task.processIdx < task.queue.Count) {
                LocalPDData data = task.queue[task.processIdx];
                UnityWebRequest request = UnityWebRequest.Get(Config.WebHost + data.thumb);
                // The label counts from 1. For example, the third of 12 products shows 3/12.
                DownloadTaskMgr.UpdateLabel(task.cookie, "下载产品库(" + packName + " "+ (task.processIdx + 1) + "/" + task.queue.Count  + ")");
                DownloadTaskMgr.UpdateProgress(task.cookie, 0f);
                DownloadFile(request, (req) => {
                    UnityWebRequest imgReq = UnityWebRequest.Get(Config.WebHost + data.img);
                    // The image request replaces the thumbnail request in the task's
                    // DownloadTaskMgr entry.
                    DownloadTaskMgr.UpdateRequest(task.cookie, imgReq);
                    DownloadFile(imgReq, (imgReq2) => {
                        SQLiteHelper db = DB.GetDBHelper();
                        // The product is marked done once the image request has completed, which
                        // makes it visible to ProductProxy.GetProductList.
                        db.UpdateValues("product", new string[] { "state" }, new string[] { "1" }, "id", "=", data.id.ToString());
                        db.CloseConnection();

                        task.processIdx++;
                        if (task.processIdx < task.queue.Count) {
                            processProductDownload(packName, packId);
                        } else {
                            db = DB.GetDBHelper();
                            // The pack id comes from the last product; every queued product was
                            // selected by the same pack id.
                            db.UpdateValues("product_pack", new string[] { "state" }, new string[] { "1" }, "pack_id", "=", data.pack_id.ToString());
                            db.CloseConnection();

                            DownloadedMark[data.pack_id] = true;

                            if (ComplateCallback != null) {
                                ComplateCallback(data.pack_id);
                            }
                            // Removed last, after the callback, so IsCurrentlyDownloading still
                            // reports true while ComplateCallback runs.
                            RemoveTask(packId);
                        }
                    }, true, data.img);
                }, true, data.thumb);
            }
        }
    }

    /// <summary>
    /// Example: pack 7 gives res/product/7/classes.json, appended to Config.WebHost.
    /// </summary>
    private static string GetPackClassJsonURI(int packId) {
        return "res/product/" + packId + "/classes.json";
    }

    private static string GetProductListJsonURI(int packId) {
        return "res/product/"+ packId + "/list.json";
    }

    /// <summary>
    /// Queues the request with DownloadTaskMgr. When the request completes, this method can save
    /// the body under fileURI in the persistent data folder, then calls callback with the same
    /// request. The completion success flag is not passed on, so a caller checks the request itself
    /// with HttpUtil.IsRequestSuccess.
    /// </summary>
    private void DownloadFile(UnityWebRequest request, Action<UnityWebRequest> callback, bool saveFile = false, string fileURI = null) {
        DownloadTaskMgr.AddToQueue(request, (_request, downloadSucc) => {
            if (saveFile && fileURI != null) {
                bool succ = IsPathInsideDataFolder(fileURI) && FileUtil.SaveFile(FileUtil.GetPersistantFilePath(fileURI), request.downloadHandler.data);
                if (!succ) {
                    Alert.Create(Languages.DOWNLOAD_PD_WRITE_FAILED);
                    // 只有写文件失败才会提示，文件下载错误不提示
                }
            }
            callback(request);
        });
    }
    
    /// <summary>
    /// Same check as in MaskTextureProxy: it accepts only relative paths with no leading slash or
    /// backslash, no colon and no .. segment, and a null uri passes.
    /// </summary>
    private static bool IsPathInsideDataFolder(string uri) {
        if (uri == null) {
            return true;
        }
        if (uri.StartsWith("/") || uri.StartsWith("\\") || uri.IndexOf(':') >= 0) {
            return false;
        }
        foreach (string part in uri.Split('/', '\\')) {
            if (part.Trim() == "..") {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Cancelling only drops the task; rows already written by earlier steps stay in the database.
    /// </summary>
    private void CancelDownload(int packId) {
        RemoveTask(packId);
    }

    private void RemoveTask(int packId) {
        if (TaskDic.ContainsKey(packId)) {
            Task task = TaskDic[packId];
            DownloadTaskMgr.Remove(task.cookie);
            TaskDic.Remove(packId);
        }
    }

    /// <summary>
    /// True only for packs finished in this session and not unmarked since.
    /// </summary>
    public bool IsCurrentlyDownloaded(int id) {
        return DownloadedMark.ContainsKey(id);
    }

    public bool IsCurrentlyDownloading(int packId) {
        return TaskDic.ContainsKey(packId);
    }

    /// <summary>
    /// Called when a local pack is deleted, so the pack is no longer reported as downloaded.
    /// </summary>
    public void UnmarkDownloadedItem(int packId) {
        if (DownloadedMark.ContainsKey(packId)) {
            DownloadedMark.Remove(packId);
        }
    }
}
