/*
 * Owns the three product tables and answers local queries on them. The constructor creates
 * product_pack, product_class and product when they are absent. Each query method opens a
 * connection, reads everything and closes the connection before returning. GetLocalPDPacks maps
 * rows by reflection over a cached property table. GetOnlineProductPacks loads the online pack
 * list once and serves the cached list afterward.
 */
using PureMVC.Patterns;
using UnityEngine.Networking;
using Mono.Data.Sqlite;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Reflection;


public class ProductProxy : Proxy {
    public static string NAME = "ProductProxy";

    public const string PackTableName = "product_pack";
    public const string PDClassTableName = "product_class";
    public const string PDTableName = "product";

    public ProductProxy() : base(NAME) {
        SQLiteHelper db = DB.GetDBHelper();

        if (!db.IsTableExist(PackTableName)) {
            db.ExecuteQuery("CREATE TABLE `"+ PackTableName + "` ( `local_id` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, `pack_id` INTEGER NOT NULL, `name` TEXT, `thumb` TEXT, `type1` INTEGER, `type2` INTEGER, `pack` TEXT, `version` TEXT, `state` INTEGER )");
        } else {
            // Existing tables get a state column through CheckToAddColumn with default 0, the
            // value the downloader treats as not yet downloaded.
            db.CheckToAddColumn(PackTableName, "state", "INTEGER", "0");
        }

        if (!db.IsTableExist(PDClassTableName)) {
            // product_class and product have no primary key, so their rows stay unique per pack
            // only because ProductDownloadProxy deletes a pack's rows before inserting.
            db.ExecuteQuery("CREATE TABLE `"+ PDClassTableName + "` ( `id` INTEGER NOT NULL, `pack_id` INTEGER NOT NULL, `name` TEXT)");
        }

        if (!db.IsTableExist(PDTableName)) {
            db.ExecuteQuery("CREATE TABLE `"+ PDTableName + "` ( `id` INTEGER NOT NULL, `pack_id` INTEGER, `name` TEXT, `type` INTEGER, `thumb` TEXT, `img` TEXT, `brand` TEXT, `intro` TEXT, `width` INTEGER, `height` INTEGER, `state` INTEGER)");
        } else {
            db.CheckToAddColumn(PDTableName, "state", "INTEGER", "0");
        }
        db.CloseConnection();
    }

    public List<LocalPDPackData> GetLocalPDPacks(Dictionary<string, int> filters=null) {
        SQLiteHelper db = DB.GetDBHelper();
        // where 1 lets every filter be appended as and column=value, and a value of 0 means no
        // filter. With type1=3 and type2=0, the query becomes select * from product_pack where 1
        // and type1=3.
        string sql = "select * from product_pack where 1";
        if (filters != null) {
            foreach(var filter in filters) {
                if (filter.Value != 0) {
                    sql += " and " + filter.Key + "=" + filter.Value;
                }
            }
        }
        // The property lookup is built once on first use from LocalPDPackPropNames and reused by
        // later calls.
        if(localPDPackDataPropDic == null) {
            localPDPackDataPropDic = new Dictionary<string, PropertyInfo>();
            Type type = System.Type.GetType("LocalPDPackData");
            foreach(string propName in LocalPDPackPropNames) {
                localPDPackDataPropDic[propName] = type.GetProperty(propName);
            }
        }
        SqliteDataReader reader = db.ExecuteQuery(sql);
        List<LocalPDPackData> list = new List<LocalPDPackData>();
        Type intType = typeof(int);
        while (reader.Read()) {
            LocalPDPackData item = new LocalPDPackData();
            foreach (string propName in LocalPDPackPropNames) {
                // int properties are read with GetInt32, and any other property is set from the
                // raw column value, so its type must accept the object the reader returns.
                if(localPDPackDataPropDic[propName].PropertyType == intType) {
                    localPDPackDataPropDic[propName].SetValue(item, reader.GetInt32(reader.GetOrdinal(propName)));
                } else {
                    localPDPackDataPropDic[propName].SetValue(item, reader[propName]);
                }
            }
            list.Add(item);
        }
        db.CloseConnection();
        return list;
    }

    public List<int> GetLocalPackIdList () {
        SQLiteHelper db = DB.GetDBHelper();
        string sql = "select pack_id from product_pack";
        SqliteDataReader reader = db.ExecuteQuery(sql);
        List<int> list = new List<int>();
        while (reader.Read()) {
			list.Add (reader.GetInt32(0));
        }
        db.CloseConnection();
        return list;
    }

    private Dictionary<string, PropertyInfo> localPDPackDataPropDic;
    /// <summary>
    /// Each name serves both as a column name and as a LocalPDPackData property name.
    /// </summary>
    private string[] LocalPDPackPropNames = new string[] {"local_id", "pack_id", "name", "thumb", "type1", "type2", "pack"};

    /// <summary>
    /// Only the product_pack row is deleted, and class and product rows for the pack stay. Clearing
    /// the downloaded mark lets ProductDownloadProxy report the pack as not downloaded.
    /// </summary>
    public void DeleteLocalPDPack(LocalPDPackData data) {
        SQLiteHelper db = DB.GetDBHelper();
        string sql = "delete from product_pack where pack_id=" + data.pack_id;
        db.ExecuteQuery(sql);
        db.CloseConnection();
        (Facade.RetrieveProxy("ProductDownloadProxy") as ProductDownloadProxy).UnmarkDownloadedItem(data.pack_id);
    }

    public List<ProductSortData> GetSortOfPack(int packId) {
        List<ProductSortData> list = new List<ProductSortData>();
        SQLiteHelper db = DB.GetDBHelper();
        string sql = "select * from product_class where pack_id=" + packId;
        SqliteDataReader reader = db.ExecuteQuery(sql);
        while (reader.Read()) {
            list.Add(new ProductSortData(reader.GetInt32(reader.GetOrdinal("id")), (reader.GetInt32(reader.GetOrdinal("pack_id"))), reader.GetString(reader.GetOrdinal("name"))));
        }
        db.CloseConnection();
        return list;
    }

    public ProductSortData GetSort(int sortId) {
        SQLiteHelper db = DB.GetDBHelper();
        string sql = "select * from product_class where id=" + sortId;
        SqliteDataReader reader = db.ExecuteQuery(sql);
        ProductSortData data = SQLiteUtil.ReadOne<ProductSortData>(System.Type.GetType("ProductSortData"), reader);
        db.CloseConnection();
        return data;
    }

    /// <summary>
    /// Only products at state 1, whose images finished downloading, are returned; sortId is matched
    /// against the type column.
    /// </summary>
    public List<LocalPDData> GetProductList(int sortId) {
        SQLiteHelper db = DB.GetDBHelper();
        SqliteDataReader reader = db.ExecuteQuery("select * from " + PDTableName +" where state=1 AND type=" + sortId);
        List<LocalPDData> list = SQLiteUtil.Read<LocalPDData>(System.Type.GetType("LocalPDData"), reader);
        db.CloseConnection();
        return list;
    }

    /// <summary>
    /// Null until the first successful load; after that, GetOnlineProductPacks answers from it
    /// without a request.
    /// </summary>
    private List<OnlinePDPackData> OnlinePDPackDatas;

    /// <summary>
    /// The callback runs at once when the list is cached; otherwise it runs after the request
    /// completes.
    /// </summary>
    public void GetOnlineProductPacks(Action<List<OnlinePDPackData>> callback) {
        if (OnlinePDPackDatas == null) {
            FrameWork.Instace.StartCoroutine(LoadOnlineProductPacks(() => {
                callback(OnlinePDPackDatas);
            }));
        } else {
            callback(OnlinePDPackDatas);
        }
    }

    IEnumerator LoadOnlineProductPacks(Action callback) {
        UnityWebRequest request = UnityWebRequest.Get(Config.WebHost + "config/product_packs.json?ver=" + TimeUtil.GetMinuteTimestamp());
        yield return request.SendWebRequest();
        // On a failed request the callback never runs and OnlinePDPackDatas stays null for the
        // next try.
        if (HttpUtil.IsRequestSuccess(request)) {
            OnlinePDPackDatas = JsonConvert.DeserializeObject<List<OnlinePDPackData>>(request.downloadHandler.text);
            if (callback != null) {
                callback();
            }
        }
        request.Dispose();
    }
}
