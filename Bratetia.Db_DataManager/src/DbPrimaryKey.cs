/*
 * Describes a primary key by name, table, columns, clustered flag and file group; the single
 * constructor takes all five, and each can be replaced later through its setter.
 */
namespace Bratetia.Db_DataManager
{
    public class DbPrimaryKey
    {
        public DbPrimaryKey(string Name, string Table, string[] Columns, bool Clustered,string FileGroup)
        {
            name = Name;
            table = Table;
            columns = Columns;
            fileGroup = FileGroup;
            clustered = Clustered;
        }
        private string name;
        private string table;
        private string[] columns;
        private bool clustered;
        private string fileGroup;

        public string Name { get{return name;} set{name=value;} }
        public string Table { get{return table;} set{table=value;} }
        public string[] Columns { get{return columns;} set{columns=value;} }
        public bool Clustered { get{return clustered;} set{clustered=value;} }
        public string FileGroup { get { return fileGroup; } set { fileGroup = value; } }


        /// <summary>
        /// Returns the key name, so the object displays as its name wherever it is shown as text.
        /// </summary>
        public override string ToString()
        {
            return name.ToString();
        }
        
    }
}
