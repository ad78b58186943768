using System.Data;

namespace Dapper
{
    /// <summary>
    /// Provide a string with extra information related to its usage
    /// </summary>
    public sealed class DbString
    {
        /// <summary>
        /// Creates a new instance of DbString
        /// </summary>
        public DbString()
        {
            // -1 means no explicit length; AddParameter then treats the size as "max" unless the
            // value is short.
            Length = -1;
        }

        /// <summary>
        /// Ansi vs Unicode
        /// </summary>
        public bool IsAnsi { get; set; }
        /// <summary>
        /// Fixed length
        /// </summary>
        public bool IsFixedLength { get; set; }
        /// <summary>
        /// Length of the string -1 for max
        /// </summary>
        public int Length { get; set; }
        /// <summary>
        /// The value of the string
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Add the parameter to the command... internal use only
        /// </summary>
        /// <param name="command"></param>
        /// <param name="name"></param>
        public void AddParameter(IDbCommand command, string name)
        {
            // A fixed-length type needs a real size, so the -1 default is rejected before any
            // parameter is created.
            if (IsFixedLength && Length == -1)
            {
                throw new System.InvalidOperationException("If specifying IsFixedLength,  a Length must also be specified");
            }
            var param = command.CreateParameter();
            param.ParameterName = name;
            // A null Value is sent as DBNull so the provider passes SQL NULL.
            param.Value = (object)Value ?? System.DBNull.Value;
            // With no explicit length, values of up to 4000 characters all get size 4000, so short
            // strings share one parameter size. Longer or null values keep Length: a 5000-char
            // value gets -1.
            if (Length == -1 && Value != null && Value.Length <= 4000)
            {
                param.Size = 4000;
            }
            else
            {
                param.Size = Length;
            }
            param.DbType = IsAnsi
                ? (IsFixedLength ? System.Data.DbType.AnsiStringFixedLength : System.Data.DbType.AnsiString)
                : (IsFixedLength ? System.Data.DbType.StringFixedLength : System.Data.DbType.String);
            command.Parameters.Add(param);
        }
    }
}
