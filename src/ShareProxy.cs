/*
 * Keeps a local SQLite history of scene shares in share_history. Each row records the scene, the
 * customer, the seller, the platform and a server timestamp. Rows can be listed newest first by
 * scene id or by customer id. ShareHistoryData is the record shape, and SharePlatformName turns a
 * platform value into a display label.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Mono.Data.Sqlite;

/// <summary>
/// Record for one share. It is also the item type that ShareRemoteProxy sends to and receives from
/// the server.
/// </summary>
public class ShareHistoryData : IRemoteData {

    public int id { get; set; }

    public int scene_id { get; set; }

    public int template_id { get; set; }

    public string scene_name { get; set; }

    public int cus_id { get; set; }

    public string cus_name { get; set; }

    public string saler_name { get; set; }

    public int platform { get; set; }

    public DateTime date_time { get; set; }

    public string thumb { get; set; }

}

public class SharePlatformName {
    /// <summary>
    /// Platforms not matched by a case get the fallback label.
    /// </summary>
    public static string GetName(SharePlatform platform) {
        switch (platform) {
            case SharePlatform.WECHAT: return "微信好友";
            case SharePlatform.WECHAT_MOMENT: return "朋友圈";
        }
        return "无";
    }
}

public class ShareProxy : Proxy {

    public new const string NAME = "ShareProxy";

    private const string tabName = "share_history";

    /// <summary>
    /// The order must match the values array that AddShare builds, because InsertIntoSpecific pairs
    /// columns and values by position.
    /// </summary>
    private static string[] fields = new string[] { "scene_id", "scene_name", "cus_id", "cus_name", "saler_name", "platform", "date_time" };

    public ShareProxy() : base(NAME) {
        SQLiteHelper dbHelper = DB.GetDBHelper();
        if (!dbHelper.IsTableExist(tabName)) {
            dbHelper.ExecuteQuery("CREATE TABLE `share_history` ( `id` INTEGER PRIMARY KEY AUTOINCREMENT, `scene_id` INTEGER, `scene_name` TEXT, `cus_id` INTEGER, `cus_name` TEXT, `saler_name` TEXT, `platform` INTEGER, `date_time` DATETIME )");
        }
        dbHelper.CloseConnection();
    }

    /// <summary>
    /// A null customer is stored as id 0 with a placeholder name. The time comes from
    /// Config.GetServerTime, formatted as "yyyy-MM-dd HH:mm:ss".
    /// </summary>
    public void AddShare(MySceneData sceneData, CustomerData customer, string salerName, SharePlatform platform) {
        SQLiteHelper dbHelper = DB.GetDBHelper();

        string[] values = new string[] {
            sceneData.id.ToString(),
            sceneData.name,
            customer != null ? customer.id.ToString() : "0",
            customer != null ? customer.name : "未指定",
            salerName,
            ((int)platform).ToString(),
            Config.GetServerTime().ToString("yyyy-MM-dd HH:mm:ss")
        };
        // The array is passed by ref, so the insert uses whatever values ToFieldValues leaves in
        // it.
        SQLiteUtil.ToFieldValues(ref values);
        dbHelper.InsertIntoSpecific(tabName, fields, values);
        dbHelper.CloseConnection();
    }



    public List<ShareHistoryData> GetListBySceneID(int sceneId) {
        return GetList("scene_id", sceneId);
    }

    public List<ShareHistoryData> GetListByCustomerID(int customerId) {
        return GetList("cus_id", customerId);
    }

    /// <summary>
    /// fieldName is placed into the SQL text as is, so it must be a column name. The results are
    /// ordered newest first by id.
    /// </summary>
    public List<ShareHistoryData> GetList(string fieldName, int fieldValue) {
        SQLiteHelper dbHelper = DB.GetDBHelper();
        SqliteDataReader data = dbHelper.ExecuteQuery("select * from share_history where " + fieldName + "=" + fieldValue + " order by id DESC");
        List<ShareHistoryData> arr = SQLiteUtil.Read<ShareHistoryData>(Type.GetType("ShareHistoryData"), data);
        dbHelper.CloseConnection();
        return arr;
    }

}
