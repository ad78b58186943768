/*
 * Describes an index by name, table and columns plus unique, clustered, primary-key and file group
 * settings, all settable. Equals treats two indexes on the same table over the same columns as
 * equal, whatever their column order, name or other settings.
 */
using System;

namespace Bratetia.Db_DataManager
{
    public class DbIndex
    {
        public DbIndex() { }
        public DbIndex(string Name, string Table, string[] Columns, bool Unique,bool Clustered,string FileGroup)
        {
            name = Name;
            table = Table;
            columns = Columns;
            unique = Unique;
            clustered = Clustered;
            fileGroup = FileGroup;
        }
        public DbIndex(string Name, string Table, string[] Columns, bool Unique, bool Clustered, string FileGroup,bool Ispk)
        {
            name = Name;
            table = Table;
            columns = Columns;
            unique = Unique;
            clustered = Clustered;
            fileGroup = FileGroup;
            ispk = Ispk;
        }
        private string name;
        private string table;
        private string[] columns;
        private bool unique;
        private bool ispk;
        private bool clustered;
        private string fileGroup;


        public string Name { get{return name;} set{name=value;} }
        public string Table { get{return table;} set{table=value;} }
        public string FileGroup { get { return fileGroup; } set { fileGroup = value; } }
        public string[] Columns { get{return columns;} set{columns=value;} }
        public bool Unique { get{return unique;} set{unique=value;} }
        public bool Ispk {
            get{return ispk;}
            set{ispk=value;}
        }
        public bool Clustered { get { return clustered; } set { clustered = value; } }
        public override string ToString()
        {
            return name.ToString();
        }
        public override bool Equals(object obj)
        {
            if (obj is DbIndex)
            {
                // Equal column counts are required before the per-column search; for example
                // {"A","B"} and {"b","a "} pass both checks.
                if (columns.Length != ((DbIndex)obj).Columns.Length)
                {
                    return false;
                }
                Boolean equal=false;
                // For each of this index's columns the inner loop looks for a trimmed, upper-cased
                // match; the first column without one stops the search with equal false.
                foreach (String col in columns)
                {
                    foreach (String cols in ((DbIndex)obj).Columns)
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
                

                // equal is also false when both column arrays are empty, so such indexes never
                // compare equal; the table check ignores case but not surrounding spaces.
                if (table.ToUpper() == ((DbIndex)obj).Table.ToUpper() && equal)
                {
                    return true;
                }
                
            } 
            return false;
        }
        
    }
}
