public static class StringUtil {
    /// <summary>
    /// A SQL string literal: "it's" gives 'it''s'; null gives NULL.
    /// </summary>
    public static string QuotationStr(string str) {
        if (str == null) {
            return "NULL";
        }
        return "'" + str.Replace("'", "''") + "'";
    }

    /// <summary>
    /// At most maxCount characters of str.
    /// </summary>
    public static string LimitCharCount(string str, int maxCount) {
        if (str == null || str.Length <= maxCount) {
            return str;
        }
        return str.Substring(0, maxCount);
    }
}
