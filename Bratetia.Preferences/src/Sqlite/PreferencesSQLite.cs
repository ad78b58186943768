/*
 * SQLite backend for preference files: builds a connection string from the file path and the
 * password field inherited from PreferencesBase, and returns a SQLite DbDataManager for it.
 */
using System.Data;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Bratetia.Db_DataManager;

namespace Bratetia.Preferences.Sqlite
{
    class PreferencesSQLite : PreferencesBase
    {

        public PreferencesSQLite(string Path)
        {
            path = Path;
            con = string.Format("Data Source= {0}; Password ={1}", path, password);

        }
        
        internal override DbDataManager GetDbDataManager()
        {
            return DbDataManager.GetDbDataManager(con, DbDataManager.DbType.SQLite);
        }
    }
}
