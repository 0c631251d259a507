/*
 * Keeps a local SQLite table of mask textures in step with a JSON list on the web host. The
 * constructor creates the table if it is absent and loads the table into DataList and DataOfId.
 * DownloadAll fetches the remote list once and queues each entry whose id is new or whose version
 * changed. The download coroutine then handles one queued entry per run, fetching its thumb, mask
 * and crack files in that order into the persistent data folder. It upserts the row only when all
 * three files were saved.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Networking;
using Mono.Data.Sqlite;
using Newtonsoft.Json;

public class MaskTextureProxy : PureMVC.Patterns.Proxy {
    public const string NAME = "MaskTextureProxy";

    private string tableName = "mask_texture";
    /// <summary>
    /// Order must match the values array that download() builds for inserts.
    /// </summary>
    private string[] fields = new string[] { "id", "type", "thumb", "mask", "crack", "channel_count", "version" };

    private List<MaskTextureData> DataList;
    private Dictionary<int, MaskTextureData> DataOfId;

    private List<MaskTextureData> downTask;
    private int taskIdx;
    /// <summary>
    /// Never cleared, so the remote list is requested at most once per proxy instance.
    /// </summary>
    private bool downloadCalled;

    public MaskTextureProxy () : base (NAME) {
		SQLiteHelper db = DB.GetDBHelper ();
        if (!db.IsTableExist(tableName)) {
            db.ExecuteQuery("CREATE TABLE `"+ tableName +"` ( `id` INTEGER PRIMARY KEY, `type` INTEGER, `thumb` TEXT, `mask` TEXT, `crack` TEXT, `channel_count` INTEGER, `version` TEXT )");
        }
        db.CloseConnection();
        // Loads DataOfId for the comparison in DownloadAll; the returned type-0 list is discarded.
        GetDataList(0);
	}

    /// <summary>
    /// Reloads the whole table on each call and rebuilds DataList and DataOfId as a side effect. It
    /// then returns only the entries whose type matches, or an empty list if none do.
    /// </summary>
    public List<MaskTextureData> GetDataList(int type) {
        SQLiteHelper db = DB.GetDBHelper();
        SqliteDataReader reader = db.ExecuteQuery("select * from " + tableName);
        DataList = SQLiteUtil.Read<MaskTextureData>(System.Type.GetType("MaskTextureData"), reader);
        DataOfId = new Dictionary<int, MaskTextureData>();
        foreach (MaskTextureData data in DataList) {
            DataOfId[data.id] = data;
        }
        db.CloseConnection();
        List<MaskTextureData> list = new List<MaskTextureData> ();
		foreach (MaskTextureData data in DataList) {
			if (data.type == type) {
				list.Add (data);
			}
		}
        return list;
    }

    public void DownloadAll() {
        if (downloadCalled) {
            return;
        }
        downloadCalled = true;
        HttpUtil.Send(Config.MaskTextureJson, null, (reqId, req) => {
            List<MaskTextureData> recent = JsonConvert.DeserializeObject<List<MaskTextureData>>(req.downloadHandler.text);
            downTask = new List<MaskTextureData>();
            if (DataOfId == null) {
                DataOfId = new Dictionary<int, MaskTextureData>();
            }
            foreach (MaskTextureData data in recent) {
                // An entry is queued when its id is not stored, or when the server sends a
                // non-null version that differs from the stored one. For example, stored 1.0 and
                // remote 1.1 for the same id is queued, while a null remote version never
                // re-queues a stored id.
                if (!DataOfId.ContainsKey(data.id) || (data.version != null && DataOfId[data.id].version != data.version)) {
                    downTask.Add(data);
                }
            }
            if (downTask.Count > 0) {
                taskIdx = 0;
                FrameWork.Instace.StartCoroutine(download());
            }
        });
    }

    private IEnumerator download() {
        if (taskIdx < downTask.Count) {
            MaskTextureData task = downTask[taskIdx];
            bool succ = false;
            UnityWebRequest thumbReq = UnityWebRequest.Get(Config.WebHost+task.thumb);
            yield return thumbReq.SendWebRequest();
            succ = HttpUtil.IsRequestSuccess(thumbReq);
            if (succ) {
                // A path rejected by IsPathInsideDataFolder counts as a failure and skips the
                // remaining files of this entry.
                succ = IsPathInsideDataFolder(task.thumb) && FileUtil.SaveFile(FileUtil.GetPersistantFilePath(task.thumb), thumbReq.downloadHandler.data);
            }
            thumbReq.Dispose();
            if (succ) {
                UnityWebRequest maskReq = UnityWebRequest.Get(Config.WebHost + task.mask);
                // Only the mask step is registered with DownloadTaskMgr, and its cookie removes it
                // once the request ends.
                int cookie = DownloadTaskMgr.Add("下载花片#"+task.id, maskReq);
                yield return maskReq.SendWebRequest();
                DownloadTaskMgr.Remove(cookie);
                succ = HttpUtil.IsRequestSuccess(maskReq);
                if (succ) {
                    succ = IsPathInsideDataFolder(task.mask) && FileUtil.SaveFile(FileUtil.GetPersistantFilePath(task.mask), maskReq.downloadHandler.data);
                }
                maskReq.Dispose();
            }
            if (succ) {
                UnityWebRequest crackReq = UnityWebRequest.Get(Config.WebHost + task.crack);
                yield return crackReq.SendWebRequest();
                succ = HttpUtil.IsRequestSuccess(crackReq);
                if (succ) {
                    succ = IsPathInsideDataFolder(task.crack) && FileUtil.SaveFile(FileUtil.GetPersistantFilePath(task.crack), crackReq.downloadHandler.data);
                }
                crackReq.Dispose();
            }
            // A failed entry is not written, so it stays absent or at its old version and is
            // queued again by a later comparison.
            if (succ) {
                SQLiteHelper db = DB.GetDBHelper();
                SqliteDataReader reader = db.ExecuteQuery("select id from " + tableName + " where id="+task.id);
                string[] values = new string[]{
                    task.id.ToString(), task.type.ToString(), StringUtil.QuotationStr(task.thumb), StringUtil.QuotationStr(task.mask),
                    StringUtil.QuotationStr(task.crack), task.channel_count.ToString(), StringUtil.QuotationStr(task.version)
                };
                if (!reader.HasRows) {
                    db.InsertIntoSpecific(tableName, fields, values);
                } else {
                    db.UpdateValues(tableName, new string[] {
                        "type","thumb", "mask", "crack", "channel_count", "version"
                    }, new string[] {
                        task.type.ToString(), StringUtil.QuotationStr(task.thumb), StringUtil.QuotationStr(task.mask),
                        StringUtil.QuotationStr(task.crack), task.channel_count.ToString(), StringUtil.QuotationStr(task.version)
                    },"id", "=", task.id.ToString());
                }
                db.CloseConnection();
            }
            // Advanced even after a failure, so one bad entry does not stall the rest of the
            // queue.
            taskIdx++;
            // The next run fetches the next entry, or shows the completion alert after the last.
            FrameWork.Instace.StartCoroutine(download());
        } else {
            Alert.Create("花片更新完成");
            yield return 0;
        }
    }

    /// <summary>
    /// Accepts only relative paths without parent segments: res/m/1.png passes, while /x, C:/x and
    /// res/../x fail, and a null uri passes. Segments are trimmed, so a padded .. fails too.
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
}
