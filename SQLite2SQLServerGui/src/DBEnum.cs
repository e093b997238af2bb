namespace SQLite2SQLServerGui
{
    /// <summary>
    /// Target database, as chosen by RadioButtonExisting and RadioButtonCreate.
    /// </summary>
    public enum DBEnum
    {
        existing,
        create
    }
}
