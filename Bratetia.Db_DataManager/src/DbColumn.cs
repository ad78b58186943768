namespace Bratetia.Db_DataManager
{
    /// <summary>
    /// A column of a table as the info providers read and write it: Type is the native type of the
    /// database, NetType the .NET type name it maps to.
    /// </summary>
    public class DbColumn
    {
        public DbColumn() { }
        public DbColumn(string Name, string ParentTable, string NetType, int Order)
        {
            name = Name;
            parentTable = ParentTable;
            netType = NetType;
            order = Order;
        }
        private string name;
        private string parentTable;
        private string type;
        private string netType;
        private int order;
        private bool nullable = true;
        private object defaultValue;
        private string minValue;
        private string maxValue;
        private int size;
        private int precision;
        private int scale;

        public string Name { get { return name; } set { name = value; } }
        public string ParentTable { get { return parentTable; } set { parentTable = value; } }
        public string Type { get { return type; } set { type = value; } }
        public string NetType { get { return netType; } set { netType = value; } }
        public int Order { get { return order; } set { order = value; } }
        public bool Nullable { get { return nullable; } set { nullable = value; } }
        public object DefaultValue { get { return defaultValue; } set { defaultValue = value; } }
        public string MinValue { get { return minValue; } set { minValue = value; } }
        public string MaxValue { get { return maxValue; } set { maxValue = value; } }
        public int Size { get { return size; } set { size = value; } }
        public int Precision { get { return precision; } set { precision = value; } }
        public int Scale { get { return scale; } set { scale = value; } }
    }
}
