using System;
using System.Collections.Generic;
using System.Reflection;
using Mono.Data.Sqlite;

public static class SQLiteUtil {
    /// <summary>
    /// Reads every row into a new object of type, column by column into the settable property of
    /// the same name. Columns without one are skipped, NULL leaves the property at its default,
    /// and values are converted to the property's type (SQLite integers are Int64).
    /// </summary>
    public static List<T> Read<T>(Type type, SqliteDataReader reader) {
        List<T> list = new List<T>();
        while (reader.Read()) {
            list.Add(ReadRow<T>(type, reader));
        }
        return list;
    }

    /// <summary>
    /// The first row, or default when there is none.
    /// </summary>
    public static T ReadOne<T>(Type type, SqliteDataReader reader) {
        return reader.Read() ? ReadRow<T>(type, reader) : default(T);
    }

    /// <summary>
    /// Turns raw strings into SQL literals in place; null becomes NULL.
    /// </summary>
    public static void ToFieldValues(ref string[] values) {
        for (int i = 0; i < values.Length; i++) {
            values[i] = StringUtil.QuotationStr(values[i]);
        }
    }

    private static T ReadRow<T>(Type type, SqliteDataReader reader) {
        object item = Activator.CreateInstance(type);
        for (int i = 0; i < reader.FieldCount; i++) {
            PropertyInfo prop = GetProperty(type, reader.GetName(i));
            if (prop == null || prop.GetSetMethod() == null || reader.IsDBNull(i)) {
                continue;
            }
            object value = reader.GetValue(i);
            Type propType = prop.PropertyType;
            if (!propType.IsInstanceOfType(value)) {
                value = Convert.ChangeType(value, propType);
            }
            prop.SetValue(item, value, null);
        }
        return (T)item;
    }

    /// <summary>
    /// The most derived public property of that name, so a property hidden by a get-only one
    /// (MySceneData.thumb) is not written.
    /// </summary>
    private static PropertyInfo GetProperty(Type type, string name) {
        for (Type t = type; t != null; t = t.BaseType) {
            PropertyInfo prop = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (prop != null) {
                return prop;
            }
        }
        return null;
    }
}
