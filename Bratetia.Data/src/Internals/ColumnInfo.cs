namespace Internals
{
    /// <summary>A column a spatial record adds to those of the record it reads: its name, type name and whether it may be null.</summary>
    internal class ColumnInfo
    {
        public readonly string Name;
        public readonly string Type;
        public readonly bool IsDbNull;

        public ColumnInfo(string name, string type, bool isDbNull)
        {
            Name = name;
            Type = type;
            IsDbNull = isDbNull;
        }
    }
}
