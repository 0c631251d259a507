/*
 * Stores scene templates and the user's own scenes in local SQLite tables, and reads the
 * scene-class list and the online template catalogue from JSON on the web host. Each database
 * method gets a helper from DB.GetDBHelper and closes the connection before returning. Both JSON
 * sources are kept in memory after their first successful load. The scene classes are also saved
 * to persistent storage so that offline mode can read them. Deleting a local template also clears
 * its mark in SceneTemplateDownloadProxy, so that proxy must already be registered with the
 * facade.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using Mono.Data.Sqlite;
using System.Data;
using System.IO;
using Newtonsoft.Json;
using UnityEngine.Networking;
using System.Reflection;

/// <summary>
/// One scene category as it appears in the scene-class JSON, with parent holding the id of its
/// enclosing category.
/// </summary>
public class SceneClass {
    public int id;
    public int parent;
    public string name;
}

public class SceneProxy : Proxy {

    public new const string NAME = "SceneProxy";

    private List<OnlineSceneTPData> OnlineTemplateDatas;

    #region 本地场景相关

    public const string TableName = "scene_template";
    private const string MySceneTable = "my_scene";

    /// <summary>
    /// Creates both tables only when they are missing, so existing rows survive later
    /// constructions.
    /// </summary>
    public SceneProxy() : base("SceneProxy") {
        SQLiteHelper dbHelper = DB.GetDBHelper();
        Debug.Log("SceneProxy() datas count:start");

        if (!dbHelper.IsTableExist(TableName)) {
            dbHelper.ExecuteQuery("CREATE TABLE `scene_template` ( `id` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, `template_id` INTEGER NOT NULL, `name` TEXT, `thumb` TEXT, `type1` INTEGER, `type2` INTEGER, `type3` INTEGER, `model` TEXT, `version` TEXT )");
        }

        if (!dbHelper.IsTableExist(MySceneTable)) {
            dbHelper.ExecuteQuery("CREATE TABLE `my_scene` ( `id` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, `flag` TEXT, `template_id` INTEGER, `name` TEXT, `type1` INTEGER, `type2` INTEGER, `type3` INTEGER, `share_id` TEXT)");
        }
        dbHelper.CloseConnection();
        Debug.Log("SceneProxy() datas count:end");
    }

    SceneClass[] sceneClasses;

    /// <summary>
    /// After the first successful result, later calls reuse sceneClasses. If offline mode finds no
    /// cached file, an empty array is returned without being stored, so a later call tries again.
    /// </summary>
    public void GetClasses(Action<SceneClass[]> callback) {
        if (sceneClasses != null) {
            if (callback != null) {
                callback(sceneClasses);
            }
            return;
        }
        string fileURI = "config/scene_classes.json";
        if (!Config.offLineMode) {
            // The minute timestamp changes the query string each minute so caches along the way
            // cannot serve an older copy. The raw bytes are saved after the callback for later
            // offline use.
            HttpUtil.Send(Config.WebHost + fileURI + "?ver=" + TimeUtil.GetMinuteTimestamp(), null, (int cookie, UnityWebRequest request) => {
                sceneClasses = JsonConvert.DeserializeObject<SceneClass[]>(request.downloadHandler.text);
                if (callback != null) {
                    callback(sceneClasses);
                }

                FileUtil.SaveFile(FileUtil.GetPersistantFilePath(fileURI), request.downloadHandler.data);
            });

        } else {
            if (File.Exists(FileUtil.GetPersistantFilePath(fileURI))) {
                string json = File.ReadAllText(FileUtil.GetPersistantFilePath(fileURI));
                sceneClasses = JsonConvert.DeserializeObject<SceneClass[]>(json);
                if (callback != null) {
                    callback(sceneClasses);
                }
            } else {
                if (callback != null) {
                    callback(new SceneClass[0]);
                }
            }
        }
    }

    /// <summary>
    /// 获取本地已经存在的模板（实际上不会发到网络去，因为已经下载下来了）
    /// </summary>
    /// <param name="filters"></param>
    /// <returns></returns>
    string[] LocalTPPropNames = new string[] { "id", "template_id", "name", "thumb", "type1", "type2", "type3", "model", "version" };
    /// <summary>
    /// Built once on first use from LocalTPPropNames, which requires LocalSceneTPData to have a
    /// property named exactly like each column.
    /// </summary>
    Dictionary<string, PropertyInfo> localTPDataPropDic;
    /// <summary>
    /// A filter value of 0 means any value, so {type1:2, type2:0} produces "select * from
    /// scene_template where 1 and type1=2". A null filter returns every row. Int properties are
    /// read with GetInt32, and all other properties receive the raw column value.
    /// </summary>
    public List<LocalSceneTPData> GetLocalTemplates(Dictionary<string, int> filters) {
        SQLiteHelper dbHelper = DB.GetDBHelper();
        string sql = "select * from scene_template where 1";
        if (filters != null) {
            foreach (var one in filters) {
                if (one.Value != 0) {
                    sql += " and " + one.Key + "=" + one.Value;
                }
            }
        }
        if (localTPDataPropDic == null) {
            localTPDataPropDic = new Dictionary<string, PropertyInfo>();
            Type localTPType = Type.GetType("LocalSceneTPData");
            foreach (var propName in LocalTPPropNames) {
                localTPDataPropDic[propName] = localTPType.GetProperty(propName);
            }
        }
        SqliteDataReader data = dbHelper.ExecuteQuery(sql);
        List<LocalSceneTPData> arr = new List<LocalSceneTPData>();
        Type int32Type = typeof(int);
        while (data.Read()) {
            LocalSceneTPData tp = new LocalSceneTPData();
            foreach (string propName in LocalTPPropNames) {
                if (localTPDataPropDic[propName].PropertyType == int32Type) {
                    localTPDataPropDic[propName].SetValue(tp, data.GetInt32(data.GetOrdinal(propName)));
                } else {
                    localTPDataPropDic[propName].SetValue(tp, data[propName]);
                }
            }
            arr.Add(tp);
        }
        dbHelper.CloseConnection();
        return arr;
    }

    /// <summary>
    /// Returns the template_id of every locally stored template in the order the query yields them.
    /// </summary>
    public List<int> GetLocalTemplateIdList() {
        SQLiteHelper dbHelper = DB.GetDBHelper();
        string sql = "select template_id from scene_template";
        SqliteDataReader data = dbHelper.ExecuteQuery(sql);
        List<int> arr = new List<int>();
        while (data.Read()) {
            arr.Add(data.GetInt32(0));
        }
        dbHelper.CloseConnection();
        return arr;
    }

    /// <summary>
    /// Looks a template up by its online template id rather than by the local row id.
    /// </summary>
    public LocalSceneTPData GetLocalTemplate(int templateId) {
        SQLiteHelper dbHelper = DB.GetDBHelper();
        string sql = "select * from scene_template where template_id=" + templateId;
        SqliteDataReader data = dbHelper.ExecuteQuery(sql);
        LocalSceneTPData tp = SQLiteUtil.ReadOne<LocalSceneTPData>(Type.GetType("LocalSceneTPData"), data);
        dbHelper.CloseConnection();
        return tp;
    }

    /// <summary>
    /// The row is removed by local id while the download mark is cleared by template_id, so
    /// IsCurrentlyDownloaded reports false for that template afterwards.
    /// </summary>
    public void DeleteLocalTP(LocalSceneTPData data) {
        SQLiteHelper dbHelper = DB.GetDBHelper();
        string sql = "delete from scene_template where id=" + data.id;
        dbHelper.ExecuteQuery(sql);
        dbHelper.CloseConnection();

        SceneTemplateDownloadProxy proxy = Facade.RetrieveProxy(SceneTemplateDownloadProxy.NAME) as SceneTemplateDownloadProxy;
        proxy.UnmarkDownloadedItem(data.template_id);
    }

    #endregion

    #region 线上场景相关

    /// <summary>
    /// The first call loads the catalogue through a coroutine and filters once it arrives. If that
    /// load fails, the callback is never invoked and the cache stays null, so the next call tries
    /// again.
    /// </summary>
    public void GetOnlineTemplates(Dictionary<string, int> filters, Action<List<OnlineSceneTPData>> callback) {
        if (OnlineTemplateDatas == null) {
            FrameWork.Instace.StartCoroutine(LoadOnlineTemplateDatas(() => {
                _FilterOnlineTemplates(filters, callback);
            }));
        } else {
            _FilterOnlineTemplates(filters, callback);
        }
    }

    /// <summary>
    /// Unlike GetLocalTemplates, filters must be non-null here. Each key must name an int property
    /// of OnlineSceneTPData, because it is read by reflection and cast to int.
    /// </summary>
    private void _FilterOnlineTemplates(Dictionary<string, int> filters, Action<List<OnlineSceneTPData>> callback) {
        Dictionary<string, int> activeFilters = new Dictionary<string, int>();
        foreach (var one in filters) {
            if (one.Value != 0) {
                activeFilters.Add(one.Key, one.Value);
            }
        }
        Type onlineSceneType = Type.GetType("OnlineSceneTPData");

        List<OnlineSceneTPData> arr = new List<OnlineSceneTPData>();
        OnlineSceneTPData cur = null;
        bool pass = true;
        for (int i = 0; i < OnlineTemplateDatas.Count; i++) {
            cur = OnlineTemplateDatas[i];
            // Copies model_android into model on the cached object itself, so every later caller
            // also sees the Android path.
            cur.model = cur.model_android;
            pass = true;
            foreach (var one in activeFilters) {
                if ((int)onlineSceneType.GetProperty(one.Key).GetValue(cur) != one.Value) {
                    pass = false;
                    break;
                }
            }
            // A template with no model path is left out even when it passes every filter.
            if (pass && !string.IsNullOrEmpty(cur.model)) {
                arr.Add(cur);
            }
        }
        if (callback != null) {
            callback(arr);
        }
    }

    /// <summary>
    /// On failure OnlineTemplateDatas is left unchanged and the callback is skipped. The request is
    /// disposed on both paths.
    /// </summary>
    IEnumerator LoadOnlineTemplateDatas(Action callback = null) {
        UnityWebRequest request = UnityWebRequest.Get(Config.WebHost + "config/scene_templates.json" + "?ver=" + TimeUtil.GetMinuteTimestamp());
        yield return request.SendWebRequest();
        if (HttpUtil.IsRequestSuccess(request)) {
            Debug.Log("LoadOnlineTemplateDatas() json: " + request.downloadHandler.text);
            OnlineTemplateDatas = JsonConvert.DeserializeObject<List<OnlineSceneTPData>>(request.downloadHandler.text);
            Debug.Log("LoadOnlineTemplateDatas() datas count:" + OnlineTemplateDatas.Count);
            if (callback != null) {
                callback();
            }
        }
        request.Dispose();
    }


    #endregion

    /// <summary>
    /// Every value is quoted with StringUtil.QuotationStr. id comes from autoincrement and share_id
    /// stays unset until RelateShareId.
    /// </summary>
    public void SaveScene(string flag, int templateId, string name, int type1, int type2, int type3) {
        SQLiteHelper dbHelper = DB.GetDBHelper();
        dbHelper.InsertIntoSpecific(MySceneTable, new string[] { "flag", "template_id", "name", "type1", "type2", "type3" }, new string[]{
            StringUtil.QuotationStr(flag), StringUtil.QuotationStr(templateId.ToString()), StringUtil.QuotationStr(name)
            , StringUtil.QuotationStr(type1.ToString()), StringUtil.QuotationStr(type2.ToString()), StringUtil.QuotationStr(type3.ToString())
        });
        dbHelper.CloseConnection();
    }

    public void DeleteScene(int id) {
        SQLiteHelper dbHelper = DB.GetDBHelper();
        dbHelper.ExecuteQuery("delete from my_scene where id=" + id);
        dbHelper.CloseConnection();
    }

    /// <summary>
    /// Uses the same zero-means-any filter scheme as GetLocalTemplates, applied to my_scene.
    /// </summary>
    public List<MySceneData> GetMySceneList(Dictionary<string, int> filters) {
        SQLiteHelper dbHelper = DB.GetDBHelper();
        string sql = "select * from my_scene where 1";
        if (filters != null) {
            foreach (var one in filters) {
                if (one.Value != 0) {
                    sql += " and " + one.Key + "=" + one.Value;
                }
            }
        }
        SqliteDataReader data = dbHelper.ExecuteQuery(sql);
        List<MySceneData> arr = SQLiteUtil.Read<MySceneData>(typeof(MySceneData), data);
        dbHelper.CloseConnection();
        return arr;
    }

    /// <summary>
    /// Writes shareId into the share_id column of the my_scene row with the given id.
    /// </summary>
    public void RelateShareId(int id, string shareId) {
        SQLiteHelper dbHelper = DB.GetDBHelper();
        dbHelper.UpdateValues(MySceneTable, new string[] { "share_id" }, new string[] { StringUtil.QuotationStr(shareId) }, "id", "=", id.ToString());
        dbHelper.CloseConnection();
    }

}
