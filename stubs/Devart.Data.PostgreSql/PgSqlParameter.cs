// Stand-in for Devart's PostgreSQL provider (Devart.Data.PostgreSql.PgSqlParameter and PgSqlType):
// an Npgsql parameter whose type is given as a PgSqlType; a value given as text is converted to
// that type, and a null value is a database NULL.
using System;
using Npgsql;
using NpgsqlTypes;

namespace Devart.Data.PostgreSql
{
    public enum PgSqlType
    {
        Boolean,
        SmallInt,
        Int,
        BigInt,
        Real,
        Double,
        Numeric,
        VarChar,
        TimeStamp,
        ByteA
    }

    public class PgSqlParameter : NpgsqlParameter
    {
        private readonly Type valueType;

        public PgSqlParameter()
        {
        }

        public PgSqlParameter(string parameterName, object value)
            : base(parameterName, value)
        {
        }

        public PgSqlParameter(string parameterName, PgSqlType dbType)
            : base(parameterName, ToNpgsql(dbType))
        {
            valueType = ToClr(dbType);
        }

        public PgSqlParameter(string parameterName, PgSqlType dbType, int size, string sourceColumn)
            : base(parameterName, ToNpgsql(dbType), size, sourceColumn)
        {
            valueType = ToClr(dbType);
        }

        /// <summary>
        /// Text set on a parameter of another type (a criterion read from a grid, "2" for an
        /// integer column) is converted to that type; null is sent as NULL (DBNull), as Devart does.
        /// </summary>
        public override object Value
        {
            get { return base.Value; }
            set { base.Value = value is string && valueType != null ? Convert.ChangeType(value, valueType) : value ?? DBNull.Value; }
        }

        private static Type ToClr(PgSqlType type)
        {
            switch (type)
            {
                case PgSqlType.Boolean: return typeof(bool);
                case PgSqlType.SmallInt: return typeof(short);
                case PgSqlType.Int: return typeof(int);
                case PgSqlType.BigInt: return typeof(long);
                case PgSqlType.Real: return typeof(float);
                case PgSqlType.Double: return typeof(double);
                case PgSqlType.Numeric: return typeof(decimal);
                case PgSqlType.TimeStamp: return typeof(DateTime);
                default: return null;
            }
        }

        private static NpgsqlDbType ToNpgsql(PgSqlType type)
        {
            switch (type)
            {
                case PgSqlType.Boolean: return NpgsqlDbType.Boolean;
                case PgSqlType.SmallInt: return NpgsqlDbType.Smallint;
                case PgSqlType.Int: return NpgsqlDbType.Integer;
                case PgSqlType.BigInt: return NpgsqlDbType.Bigint;
                case PgSqlType.Real: return NpgsqlDbType.Real;
                case PgSqlType.Double: return NpgsqlDbType.Double;
                case PgSqlType.Numeric: return NpgsqlDbType.Numeric;
                case PgSqlType.VarChar: return NpgsqlDbType.Varchar;
                case PgSqlType.TimeStamp: return NpgsqlDbType.Timestamp;
                case PgSqlType.ByteA: return NpgsqlDbType.Bytea;
                default: throw new ArgumentOutOfRangeException("type");
            }
        }
    }
}
