/*
 * Keeps an in-memory copy of the customer table from the local SQLite file, keyed by id, and
 * writes changes through to the database. The constructor creates the table when missing and loads
 * every row, so the cache is full as soon as the proxy exists. Insert and delete update the
 * database first and then the dictionary. Each write then sends an addCustomer, changeCustomer or
 * deleteCustomer notification carrying the row or id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PureMVC.Patterns;
using Mono.Data.Sqlite;

public class CustomerProxy : Proxy
{
    public static string NAME = "CustomerProxy";
    private string table = "customer";
    /// <summary>
    /// Cache of all rows by id, kept in step by AddItem and DeleteItem.
    /// </summary>
    private Dictionary<int, CustomerData> Dic = new Dictionary<int, CustomerData>();

    public CustomerProxy() : base(NAME)
    {
        SQLiteHelper helper = DB.GetDBHelper();
        if (!helper.IsTableExist(table))
        {
            helper.ExecuteQuery("CREATE TABLE `customer` ( `id` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, `name` TEXT, `telephone` TEXT, `saler` TEXT, `community` TEXT, `comments` TEXT )");
        }
        SqliteDataReader reader = helper.ExecuteQuery("select * from " + table);
        List<CustomerData> list = SQLiteUtil.Read<CustomerData>(System.Type.GetType("CustomerData"), reader);
        foreach (CustomerData data in list)
        {
            // Indexer assignment means a duplicate id keeps the last row instead of throwing.
            Dic[data.id] = data;
        }
        helper.CloseConnection();
    }

    /// <summary>
    /// Returns a new list, so callers can change it without touching the cache.
    /// </summary>
    public List<CustomerData> GetCustomerList()
    {
        List<CustomerData> res = new List<CustomerData>();
        foreach (CustomerData data in Dic.Values)
        {
            res.Add(data);
        }
        return res;
    }

    private static SqliteConnection OpenConnection()
    {
        SqliteConnection connection = new SqliteConnection("URI=file:" + Application.persistentDataPath + "/" + "db.db");
        connection.Open();
        return connection;
    }

    /// <summary>
    /// Null properties become DBNull and are stored as SQL NULL. Parameter names must match the
    /// placeholders in the INSERT and UPDATE text.
    /// </summary>
    private static void AddCustomerParameters(SqliteCommand command, CustomerData data)
    {
        command.Parameters.Add(new SqliteParameter("@name", (object)data.name ?? DBNull.Value));
        command.Parameters.Add(new SqliteParameter("@telephone", (object)data.telephone ?? DBNull.Value));
        command.Parameters.Add(new SqliteParameter("@saler", (object)data.saler ?? DBNull.Value));
        command.Parameters.Add(new SqliteParameter("@community", (object)data.community ?? DBNull.Value));
        command.Parameters.Add(new SqliteParameter("@comments", (object)data.comments ?? DBNull.Value));
    }

    public void AddItem(CustomerData data)
    {
        using (SqliteConnection connection = OpenConnection())
        {
            using (SqliteCommand command = new SqliteCommand("INSERT INTO " + table + " (name, telephone, saler, community, comments) VALUES (@name, @telephone, @saler, @community, @comments)", connection))
            {
                AddCustomerParameters(command, data);
                command.ExecuteNonQuery();
            }
            // Uses the same connection as the insert, because SQLite reports the last inserted
            // rowid per connection.
            using (SqliteCommand command = new SqliteCommand("SELECT LAST_INSERT_ROWID()", connection))
            {
                object result = command.ExecuteScalar();
                if (result != null)
                {
                    // The key is written back into the caller's object before caching. The first
                    // row ever inserted gets id 1.
                    data.id = int.Parse(result.ToString());
                    Dic[data.id] = data;
                    SendNotification("addCustomer", data);
                }
            }
        }
    }

    public void DeleteItem(int id)
    {
        SQLiteHelper helper = DB.GetDBHelper();
        helper.ExecuteQuery("DELETE FROM " + table + " WHERE id=" + id);
        helper.CloseConnection();
        if (Dic.ContainsKey(id))
        {
            Dic.Remove(id);
        }
        // Sent even when no row or cache entry had this id.
        SendNotification("deleteCustomer", id);
    }

    /// <summary>
    /// Overwrites all five columns of the row with this id and leaves the dictionary untouched.
    /// </summary>
    public void EditItem(CustomerData data)
    {
        using (SqliteConnection connection = OpenConnection())
        {
            using (SqliteCommand command = new SqliteCommand("UPDATE " + table + " SET name=@name, telephone=@telephone, saler=@saler, community=@community, comments=@comments WHERE id=@id", connection))
            {
                AddCustomerParameters(command, data);
                command.Parameters.Add(new SqliteParameter("@id", data.id));
                command.ExecuteNonQuery();
            }
        }
        SendNotification("changeCustomer", data);
    }
}
