// Stand-in for System.Data.SQLite's SQLiteParameter: holds the parameter and hands it on to
// Mono.Data.Sqlite's SqliteParameter when its command runs.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    public sealed class SQLiteParameter : DbParameter, ICloneable
    {
        private DbType? dbType;
        private string parameterName;
        private string sourceColumn;

        public SQLiteParameter()
        {
        }

        public SQLiteParameter(string parameterName)
        {
            this.parameterName = parameterName;
        }

        public SQLiteParameter(string parameterName, object value)
        {
            this.parameterName = parameterName;
            Value = value;
        }

        public SQLiteParameter(string parameterName, DbType dbType)
        {
            this.parameterName = parameterName;
            this.dbType = dbType;
        }

        public SQLiteParameter(string parameterName, DbType dbType, int size)
            : this(parameterName, dbType)
        {
            Size = size;
        }

        public SQLiteParameter(string parameterName, DbType dbType, int size, string sourceColumn)
            : this(parameterName, dbType, size)
        {
            this.sourceColumn = sourceColumn;
        }

        /// <summary>The type set, or else the one Mono.Data.Sqlite takes from the value.</summary>
        public override DbType DbType
        {
            get { return dbType ?? new SqliteParameter { Value = Value }.DbType; }
            set { dbType = value; }
        }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }

        public override string ParameterName
        {
            get { return parameterName ?? string.Empty; }
            set { parameterName = value; }
        }

        public override int Size { get; set; }

        public override string SourceColumn
        {
            get { return sourceColumn ?? string.Empty; }
            set { sourceColumn = value; }
        }

        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }

        public override void ResetDbType()
        {
            dbType = null;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        internal SqliteParameter ToInner()
        {
            SqliteParameter p = new SqliteParameter();
            if (!string.IsNullOrEmpty(parameterName))
                p.ParameterName = parameterName;
            if (dbType.HasValue)
                p.DbType = dbType.Value;
            p.Direction = Direction;
            p.Size = Size;
            p.Value = Value ?? DBNull.Value;
            return p;
        }
    }
}
