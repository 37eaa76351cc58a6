using System.IO;
using ObreRel.Droid;
using SQLite;
using Xamarin.Forms;
using XamarinForms.SQLite.SQLite;

[assembly: Dependency(typeof(SQLite_Android))]
namespace ObreRel.Droid
{
    /// <summary>
    /// The app's database file in the app's private files folder.
    /// </summary>
    public class SQLite_Android : ISQLite
    {
        public SQLiteConnection GetConnection()
        {
            var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "ObreRel.db3");
            return new SQLiteConnection(path);
        }
    }
}
