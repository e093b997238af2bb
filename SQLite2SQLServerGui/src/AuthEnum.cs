namespace SQLite2SQLServerGui
{
    /// <summary>
    /// Authentication to SQL Server, as chosen by RadioButtonWindows and RadioButtonSql.
    /// </summary>
    public enum AuthEnum
    {
        windows,
        sql
    }
}
