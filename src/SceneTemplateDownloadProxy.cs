/*
 * Downloads the model file and thumbnail of an online scene template into persistent storage. Each
 * template gets a Task in TaskDic that holds both requests. Every request completion calls
 * CheckTaskComplate, which acts only once both requests are done. If both succeed, the template is
 * recorded in scene_template, marked as downloaded and reported through ComplateCallback. If
 * anything fails, the task is dropped and Download is started again, up to three retries. Download
 * marks exist only in memory, so they cover only downloads finished while this proxy has existed.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Mono.Data.Sqlite;
using System.IO;

using UnityEngine.Networking;
using Newtonsoft.Json;

public class SceneTemplateDownloadProxy : Proxy {

    public new const string NAME = "SceneTemplateDownloadProxy";

    /// <summary>
    /// Only the keys matter: a template id counts as downloaded while it is present here.
    /// </summary>
    private Dictionary<int, bool> DownloadedMark = new Dictionary<int, bool>();

    /// <summary>
    /// Invoked with the template id after a download has been stored in the database.
    /// </summary>
    public Action<int> ComplateCallback;

    public Dictionary<int, Task> TaskDic = new Dictionary<int, Task>();

    /// <summary>
    /// Counts consecutive failed attempts per template id and is cleared on success or when retries
    /// are exhausted.
    /// </summary>
    private Dictionary<int, int> retriedTimes = new Dictionary<int, int>();

    public SceneTemplateDownloadProxy() : base("SceneTemplateDownloadProxy") { }

    public class Task {
        public UnityWebRequest ModelRequest;
        public UnityWebRequest ThumbRequest;
        public int cookie;
    }

    /// <summary>
    /// Returns without doing anything if a task for this id already exists. Only the model request
    /// is registered with DownloadTaskMgr under the cookie, although both requests are queued.
    /// </summary>
    public void Download(OnlineSceneTPData data) {
        if (!IsInPersistentFolder(data.model) || !IsInPersistentFolder(data.thumb)) {
            Alert.Create(Languages.DOWNLOAD_SCENE_WRITE_FAILED);
            return;
        }
        if (!TaskDic.ContainsKey(data.id)) {
            UnityWebRequest modelRequest = UnityWebRequest.Get(Config.WebHost + data.model);
            UnityWebRequest thumbRequest = UnityWebRequest.Get(Config.WebHost + data.thumb);
            int cookie = DownloadTaskMgr.Add("下载场景(" + data.name + ")", modelRequest);
            Task task = new Task() { ModelRequest = modelRequest, ThumbRequest = thumbRequest, cookie = cookie };
            TaskDic[data.id] = task;
            _Download(modelRequest, data.model, data);
            _Download(thumbRequest, data.thumb, data);
        }
    }

    /// <summary>
    /// Resolves both paths and requires the file path to start with the base folder plus a trailing
    /// separator. A path such as "../x" therefore resolves outside the folder and is refused, and a
    /// sibling folder whose name merely begins with the base name also fails. Any path exception
    /// also returns false.
    /// </summary>
    private static bool IsInPersistentFolder(string fileURI) {
        if (string.IsNullOrEmpty(fileURI)) {
            return false;
        }
        try {
            string basePath = Path.GetFullPath(FileUtil.GetPersistantFilePath(string.Empty))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(FileUtil.GetPersistantFilePath(fileURI));
            return fullPath.StartsWith(basePath, StringComparison.Ordinal);
        } catch (Exception) {
            return false;
        }
    }

    private void _Download(UnityWebRequest request, string fileURI, OnlineSceneTPData data) {
        DownloadTaskMgr.AddToQueue(request, (UnityWebRequest _request, bool downloadSucc) => {
            string fullFileName = FileUtil.GetPersistantFilePath(fileURI);
            // A failed request writes nothing, so a stored file stays as it was; CheckTaskComplate
            // then treats the task as an error.
            bool succ = !downloadSucc || FileUtil.SaveFile(fullFileName, request.downloadHandler.data);
            if (!succ) {
                Alert.Create(Languages.DOWNLOAD_SCENE_WRITE_FAILED);
            }
            CheckTaskComplate(data);
        });
    }

    /// <summary>
    /// The ContainsKey check lets only one of the two completion callbacks finish the task, because
    /// the first one to see both requests done removes the entry.
    /// </summary>
    private void CheckTaskComplate(OnlineSceneTPData data) {
        if (TaskDic.ContainsKey(data.id)) {
            Task curTask = TaskDic[data.id];
            if (curTask.ModelRequest.isDone && curTask.ThumbRequest.isDone) {
                bool anyError = false;
                DownloadTaskMgr.Remove(curTask.cookie);
                if (HttpUtil.IsRequestSuccess(curTask.ModelRequest) && HttpUtil.IsRequestSuccess(curTask.ThumbRequest)) {
                    SQLiteHelper dbHelper = DB.GetDBHelper();
                    try {
                        // Any existing row for this template is deleted before inserting, so a
                        // download that is run again leaves exactly one row.
                        SqliteDataReader result = dbHelper.ExecuteQuery("select id from scene_template where template_id=" + data.id);
                        if (result.HasRows) {
                            dbHelper.ExecuteQuery("delete from scene_template where template_id=" + data.id);
                        }
                        dbHelper.InsertIntoSpecific("scene_template"
                            , new string[] { "template_id", "name", "thumb", "type1", "type2", "type3", "model", "version" }
                            , new string[] { data.id.ToString(), StringUtil.QuotationStr(data.name), StringUtil.QuotationStr(data.thumb), data.type1.ToString(), data.type2.ToString(), data.type3.ToString(), StringUtil.QuotationStr(data.model), StringUtil.QuotationStr(data.version) }
                        );
                        dbHelper.CloseConnection();
                        DownloadedMark[data.id] = true;
                        retriedTimes.Remove(data.id);
                        if (ComplateCallback != null) {
                            ComplateCallback(data.id);
                        }
                    } catch (Exception) {
                        dbHelper.CloseConnection();
                        anyError = true;
                    }
                } else {
                    anyError = true;
                }
                // The entry is removed before any retry, because otherwise Download would see the
                // id and skip it.
                TaskDic.Remove(data.id);
                if (anyError) {
                    Resources.UnloadUnusedAssets();
                    if (retriedTimes.ContainsKey(data.id)) {
                        retriedTimes[data.id]++;
                    } else {
                        retriedTimes.Add(data.id, 1);
                    }
                    // The count reaches 1, 2 and 3 on the first three failures, and each of those
                    // starts a new Download. The fourth failure shows the alert and resets the
                    // count.
                    if (retriedTimes[data.id] < 4) {
                        Download(data);
                    } else {
                        retriedTimes.Remove(data.id);
                        Alert.Create("场景 " + data.name + " 下载失败，请退出手机其他应用后重新下载！");
                    }
                }
            }
        }
    }

    public bool IsCurrentlyDownloaded(int id) {
        return DownloadedMark.ContainsKey(id);
    }

    public bool IsCurrentlyDownloading(int id) {
        return TaskDic.ContainsKey(id);
    }

    public void UnmarkDownloadedItem(int templateId) {
        if (DownloadedMark.ContainsKey(templateId)) {
            DownloadedMark.Remove(templateId);
        }
    }

}
