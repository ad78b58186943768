/*
 * Creates Access connections, each opened from this database's connection string.
 */
namespace ZenlaVo.Common.Data.Sql.Access {
	public class AccessDatabase : CoreSqlDatabase {
		public override ISqlConnection OpenConnection() {
			return new AccessConnection(this, ConnectionString);
		}
	}
}
