/*
 * Keeps personal products in a SQLite table, and the constructor creates the table when absent and
 * records itself in the static instance field. AddItem inserts a row, fills in its id and notifies
 * onAddCallback. DeleteItem removes one row by id, and GetList returns every row newest first.
 */
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using PureMVC.Patterns;
using UnityEngine.Networking;

using Newtonsoft.Json;

public class PersonalPDProxy : Proxy {
    public const string NAME = "PersonalPDProxy";

    /// <summary>
    /// Points to the most recently constructed proxy.
    /// </summary>
    public static PersonalPDProxy instance;

	public Action<LocalPDData> onAddCallback;

    private string tabName = "personal_product";

	public PersonalPDProxy() : base(NAME) {
        instance = this;
        SQLiteHelper db = DB.GetDBHelper();
        if (!db.IsTableExist(tabName)) {
            db.ExecuteQuery("CREATE TABLE `"+ tabName+"` ( `id` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, `name` TEXT, `thumb` TEXT, `img` TEXT, `intro` TEXT, `width` INTEGER, `height` INTEGER )");
        }
        db.CloseConnection();
	}

    public void AddItem(LocalPDData data) {
        string[] values = new string[] { data.name, data.thumb, data.img, data.intro, data.width.ToString(), data.height.ToString() };
        // The values are passed through SQLiteUtil.ToFieldValues in place before the insert; their
        // order must match the column list on the next line.
        SQLiteUtil.ToFieldValues(ref values);
        SQLiteHelper db = DB.GetDBHelper();
        db.InsertIntoSpecific(tabName, new string[] { "name", "thumb", "img", "intro", "width", "height" }, values);
        // The highest id is taken as the new row's id and written into data before the callback
        // sees it.
        SqliteDataReader reader = db.ExecuteQuery("select id from "+tabName+" order by id DESC LIMIT 1");
        reader.Read();
        data.id = reader.GetInt32(0);
        db.CloseConnection();
        if (onAddCallback != null) {
            onAddCallback(data);
        }
    }

    public void DeleteItem(int id) {
        SQLiteHelper db = DB.GetDBHelper();
        db.ExecuteQuery("delete from " + tabName + " where id=" + id);
        db.CloseConnection();
    }

    public List<LocalPDData> GetList() {
        SQLiteHelper db = DB.GetDBHelper();
        SqliteDataReader reader = db.ExecuteQuery("select * from " + tabName + " order by id DESC");
        List<LocalPDData> list = SQLiteUtil.Read<LocalPDData>(System.Type.GetType("LocalPDData"), reader);
        db.CloseConnection();
        return list;
    }
}
