namespace XamarinForms.SQLite.SQLite
{
    /// <summary>
    /// Platform service: the connection to the app's local database file.
    /// </summary>
    public interface ISQLite
    {
        global::SQLite.SQLiteConnection GetConnection();
    }
}
