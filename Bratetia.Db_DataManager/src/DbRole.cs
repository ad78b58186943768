/*
 * Pairs a role name with a DataTable of privileges and supplies the column layout for such a
 * table.
 */
using System;
using System.Data;

namespace Bratetia.Db_DataManager
{
    public class DbRole
    {
        public DbRole()
        {

        }
        public DbRole(string Name, DataTable Privileges)
        {
            name = Name;
            privileges = Privileges;
        }
        private string name;
        private DataTable privileges;

        public string Name { get{return name;} set{name=value;} }
        public DataTable Privileges { get{return privileges;} set{privileges=value;} }
        //retorna Los datacolumn necesarios para crear los campos de la tabla de priviléhgios de roles
        public static DataColumn[] getRoleTableSquema() {
                // New DataColumn objects are built on each call, which matters because a
                // DataColumn can belong to only one DataTable; the layout is a string Object
                // column followed by Select, Insert, Update, Delete and Execute flags.
                DataColumn[] columns= new DataColumn[6];
                columns[0] = new DataColumn("Object", typeof(string));
                columns[1] = new DataColumn("Select", typeof(bool));
                // Each permission column defaults to false, so a row added with only Object set
                // grants nothing.
                columns[1].DefaultValue = false;
                columns[2] = new DataColumn("Insert", typeof(bool));
                columns[2].DefaultValue = false;
                columns[3] = new DataColumn("Update", typeof(bool));
                columns[3].DefaultValue = false;
                columns[4] = new DataColumn("Delete", typeof(bool));
                columns[4].DefaultValue = false;
                columns[5] = new DataColumn("Execute", typeof(bool));
                columns[5].DefaultValue = false;
                return columns;
        }
        public override string ToString()
        {
            return name.ToString();
        }
    }
}
