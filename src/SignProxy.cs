/*
 * Keeps seller sign entries in the local SQLite table saler_sign, with name, contact and desc
 * columns. Each method opens the database helper and closes it before returning. The constructor
 * creates the table only if it is absent.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Mono.Data.Sqlite;

public class SignProxy : Proxy {

    public new const string NAME = "SignProxy";

    private static string tabName = "saler_sign";

    public SignProxy() : base("SignProxy") {
        SQLiteHelper dbHelper = DB.GetDBHelper();
        if (!dbHelper.IsTableExist(tabName)) {
            dbHelper.ExecuteQuery("CREATE TABLE `" + tabName + "` ( `id` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, `name` TEXT, `contact` TEXT, `desc` TEXT )");
        }
        dbHelper.CloseConnection();
    }


    /// <summary>
    /// SalerSignData.comment is stored in the desc column. The follow-up query reads back the row
    /// with the highest id, which is the one just inserted when no other insert happened in
    /// between.
    /// </summary>
    void AddSignItem(SalerSignData data) {
        SQLiteHelper dbHelper = DB.GetDBHelper();
        dbHelper.InsertIntoSpecific(tabName, new string[] { "name", "contact", "desc" }, new string[] {
            StringUtil.QuotationStr(data.name), StringUtil.QuotationStr(data.contact), StringUtil.QuotationStr(data.comment)
        });
        SqliteDataReader reader = dbHelper.ExecuteQuery("select * from " + tabName + " order by id desc limit 1");
        if (reader.HasRows) {
            List<SalerSignData> list = SQLiteUtil.Read<SalerSignData>(Type.GetType("SalerSignData"), reader);
            if (list.Count > 0) {
            }
        }
        dbHelper.CloseConnection();
    }

    void GetList() {
        SQLiteHelper dbHelper = DB.GetDBHelper();
        SqliteDataReader reader = dbHelper.ExecuteQuery("select * from " + tabName);
        List<SalerSignData> list = SQLiteUtil.Read<SalerSignData>(Type.GetType("SalerSignData"), reader);
        dbHelper.CloseConnection();
    }

    /// <summary>
    /// Overwrites name, contact and desc of the row whose id equals data.id, with the same
    /// comment-to-desc mapping as AddSignItem.
    /// </summary>
    void Edit(SalerSignData data) {
        SQLiteHelper dbHelper = DB.GetDBHelper();
        dbHelper.UpdateValues(tabName, new string[] { "name", "contact", "desc" }, new string[] { StringUtil.QuotationStr(data.name), StringUtil.QuotationStr(data.contact), StringUtil.QuotationStr(data.comment) }, "id", "=", data.id.ToString());
        dbHelper.CloseConnection();
    }

    /// <summary>
    /// Removes at most one row with the given id.
    /// </summary>
    void Delete(int id) {
        SQLiteHelper dbHelper = DB.GetDBHelper();
        SqliteDataReader reader = dbHelper.ExecuteQuery("delete from " + tabName + " where id=" + id + " limit 1");
        dbHelper.CloseConnection();
    }

}
