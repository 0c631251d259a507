/*
 * Gives each caller a new SQLiteHelper on db.db in the persistent data path.
 */
using UnityEngine;
using Mono.Data.Sqlite;

public class DB
{
    public DB()
    {
    }

    private static string DBPath = "URI=file:" + Application.persistentDataPath + "/" + "db.db";

    public static SQLiteHelper GetDBHelper()
    {
        return new SQLiteHelper(DBPath);
    }
}
