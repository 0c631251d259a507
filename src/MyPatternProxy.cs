/*
 * Stores user patterns in a SQLite table and reads them back as MyPatternData objects. The
 * constructor creates the table when it is absent. SavePattern inserts a row and returns its new
 * id, and GetList returns all rows newest first.
 */
using UnityEngine;
using System.Collections.Generic;
using Mono.Data.Sqlite;

public class MyPatternData : ITextureData {
    public int id { set; get; }
    public int type { set; get; }
    public string thumb { set; get; }
    public string img { set; get; }
    public int width { set; get; }
    public int height { set; get; }

    /// <summary>
    /// Set by the constructor, so an instance built through it reports MY_PATTERN.
    /// </summary>
    public TextureType texture_type { set; get; }

    public MyPatternData() {
        texture_type = TextureType.MY_PATTERN;
    }
}

public class MyPatternProxy : PureMVC.Patterns.Proxy {
    public const string NAME = "MyPatternProxy";

    private string tableName = "my_pattern";

    public MyPatternProxy() : base(NAME) {
        SQLiteHelper db = DB.GetDBHelper();
        if (!db.IsTableExist(tableName)) {
            db.ExecuteQuery("CREATE TABLE `"+tableName+"` ( `id` INTEGER PRIMARY KEY AUTOINCREMENT, `type` INTEGER, `thumb` TEXT, `img` TEXT, `width` INTEGER, `height` INTEGER )");
        }
        db.CloseConnection();
    }

    public int SavePattern(int type, string thumb, string img, int width, int height) {
		SQLiteHelper db = DB.GetDBHelper();
        db.InsertIntoSpecific(tableName, new string[]{ "type", "thumb", "img", "width", "height" }, new string[]{ type.ToString(), StringUtil.QuotationStr(thumb), StringUtil.QuotationStr(img), width.ToString(), height.ToString() });
        // The highest id is read back as the id of the row just inserted. If the query yields no
        // row, SavePattern returns 0.
        SqliteDataReader reader = db.ExecuteQuery("select id from "+ tableName + " order by id desc limit 1");
        int id = 0;
        if (reader.Read()) {
            id= reader.GetInt32(0);
		}
        db.CloseConnection();
        return id;
	}

    public List<MyPatternData> GetList() {
        SQLiteHelper db = DB.GetDBHelper();
        SqliteDataReader reader = db.ExecuteQuery("select * from " + tableName+ " order by id DESC");
        List<MyPatternData> list = SQLiteUtil.Read<MyPatternData>(System.Type.GetType("MyPatternData"), reader);
        db.CloseConnection();
        return list;
    }
}
