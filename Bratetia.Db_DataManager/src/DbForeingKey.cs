/*
 * Describes a foreign key by its name, owning table and columns, referenced table and columns, and
 * cascade flags, all of them settable. Equals decides whether two keys cover the same columns and
 * tables, ignoring column order and the key name, so a key can be matched to another one under a
 * different name.
 */
using System;

namespace Bratetia.Db_DataManager
{
    public class DbForeingKey
    {
        public DbForeingKey() { }
        public DbForeingKey(string Name,string Table, string[] Columns,string ReferencedTable,string[] ReferencesColumns)
        {
            name = Name;
            table = Table;
            columns = Columns;
            referencedTable = ReferencedTable;
            referencedColumns = ReferencesColumns;
        }
        public DbForeingKey(string Name, string Table, string[] Columns, string ReferencedTable, string[] ReferencesColumns, bool OnDeleteCascade, bool OnUpdateCascade)
        {
            name = Name;
            table = Table;
            columns = Columns;
            referencedTable = ReferencedTable;
            referencedColumns = ReferencesColumns;

            onDeleteCascade = OnDeleteCascade;
            onUpdateCascade = OnUpdateCascade;
        }
        private string name;
        private string table;
        private string referencedTable;
        private string[] columns;
        private string[] referencedColumns;
        private bool onDeleteCascade;
        private bool onUpdateCascade;
        private ModifyRule updateRule;
        public enum ModifyRule { NO_ACTION, CASCADE};

        public string Name { get{return name;} set{name=value;} }
        public string Table { get{return table;} set{table=value;} }
        public string ReferencedTable {get { return referencedTable; } set { referencedTable = value; } }
        public string[] Columns { get{return columns;} set{columns=value;} }
        public string[] ReferencedColumns { get{return referencedColumns;}set{referencedColumns=value;} }
        public bool OnDeleteCascade { get { return onDeleteCascade; } set { onDeleteCascade = value; } }
        public bool OnUpdateCascade { get { return onUpdateCascade; } set { onUpdateCascade = value; } }
        /// <summary>
        /// Check starts as true for every new key and changes only through its setter.
        /// </summary>
        private Boolean check = true;
        public Boolean Check { get { return check; } set { check = value; } }
        
        public override string ToString()
        {
            return name.ToString();
        }
        /// <summary>
        /// Keys with different column or referenced-column counts are unequal; otherwise each
        /// column of this key must appear among the other's columns, trimmed and compared in upper
        /// case, and each referenced column must appear exactly, case included, among the other's
        /// referenced columns.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is DbForeingKey)
            {
                //Compruebo que tenga las mismas columnas
                Boolean equal = false;
                if (columns.Length != ((DbForeingKey)obj).Columns.Length || referencedColumns.Length!= ((DbForeingKey)obj).ReferencedColumns.Length)
                {
                    return false;
                }
                // Each inner pass resets equal before searching, so after the inner loop the flag
                // says whether this one column was found; for example "Id " matches "ID". The
                // first column with no match ends the outer loop.
                foreach (String col in columns)
                {
                    foreach (String cols in ((DbForeingKey)obj).Columns)
                    {
                        equal = false;
                        if (col.Trim().ToUpper() == cols.Trim().ToUpper())
                        {
                            equal = true;
                            break;
                        }
                    }
                    if (equal == false)
                        break;
                }
                // With empty column arrays the loop never runs, equal stays false, and the keys
                // compare unequal.
                if (equal == false)
                    return false;

                foreach (String col in referencedColumns)
                {
                    foreach (String cols in ((DbForeingKey)obj).ReferencedColumns)
                    {
                        equal = false;
                        if (col == cols)
                        {
                            equal = true;
                            break;
                        }
                    }
                    if (equal == false)
                        break;
                }
                if (equal == false)
                    return false;

                // Tables are compared ignoring case but without trimming; Name and the cascade
                // flags play no part in the result.
                if (table.ToUpper() == ((DbForeingKey)obj).Table.ToUpper() && referencedTable.ToUpper() == ((DbForeingKey)obj).ReferencedTable.ToUpper())
                {
                    return true;
                }

            }
            return false;
        }
    }
}
