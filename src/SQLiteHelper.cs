using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

/// <summary>
/// One connection to a SQLite database. Values handed to the insert and update helpers are SQL
/// literals already (quoted with StringUtil.QuotationStr or SQLiteUtil.ToFieldValues, numbers
/// raw) and are used as given.
/// </summary>
public class SQLiteHelper {
    private SqliteConnection dbConnection;
    private SqliteCommand dbCommand;
    private SqliteDataReader dataReader;

    public SQLiteHelper(string connectionString) {
        dbConnection = new SqliteConnection(connectionString);
        dbConnection.Open();
    }

    /// <summary>
    /// Runs one statement or several joined by ';'. The reader of the previous statement is closed
    /// first.
    /// </summary>
    public SqliteDataReader ExecuteQuery(string queryString) {
        CloseReader();
        dbCommand = dbConnection.CreateCommand();
        dbCommand.CommandText = queryString;
        dataReader = dbCommand.ExecuteReader();
        return dataReader;
    }

    public bool IsTableExist(string tableName) {
        CloseReader();
        dbCommand = dbConnection.CreateCommand();
        dbCommand.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=@name";
        dbCommand.Parameters.Add(new SqliteParameter("@name", tableName));
        return Convert.ToInt32(dbCommand.ExecuteScalar()) > 0;
    }

    public SqliteDataReader InsertIntoSpecific(string tableName, string[] colNames, string[] colValues) {
        return ExecuteQuery(GenerateInsertIntoSpecificQuery(tableName, colNames, colValues));
    }

    /// <summary>
    /// UPDATE tableName SET col=value,... WHERE key operation value
    /// </summary>
    public SqliteDataReader UpdateValues(string tableName, string[] colNames, string[] colValues, string key, string operation, string value) {
        List<string> sets = new List<string>();
        for (int i = 0; i < colNames.Length; i++) {
            sets.Add("`" + colNames[i] + "`=" + colValues[i]);
        }
        return ExecuteQuery("UPDATE `" + tableName + "` SET " + string.Join(",", sets) + " WHERE `" + key + "`" + operation + value);
    }

    /// <summary>
    /// Adds the column with its default value when the table lacks it.
    /// </summary>
    public void CheckToAddColumn(string tableName, string colName, string colType, string defaultValue) {
        SqliteDataReader reader = ExecuteQuery("PRAGMA table_info(`" + tableName + "`)");
        while (reader.Read()) {
            if (reader["name"].ToString() == colName) {
                return;
            }
        }
        ExecuteQuery("ALTER TABLE `" + tableName + "` ADD COLUMN `" + colName + "` " + colType + " DEFAULT " + defaultValue);
    }

    /// <summary>
    /// The INSERT text without a trailing ';', so callers can join several.
    /// </summary>
    public static string GenerateInsertIntoSpecificQuery(string tableName, string[] colNames, string[] colValues) {
        return "INSERT INTO `" + tableName + "` (`" + string.Join("`,`", colNames) + "`) VALUES (" + string.Join(",", colValues) + ")";
    }

    public void CloseConnection() {
        CloseReader();
        if (dbConnection != null) {
            dbConnection.Close();
            dbConnection = null;
        }
    }

    private void CloseReader() {
        if (dataReader != null) {
            dataReader.Close();
            dataReader = null;
        }
        if (dbCommand != null) {
            dbCommand.Dispose();
            dbCommand = null;
        }
    }
}
