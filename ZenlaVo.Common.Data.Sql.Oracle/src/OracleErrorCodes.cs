/*
 * Names Oracle error codes that the connection code checks by number.
 */
namespace ZenlaVo.Common.Data.Sql.Oracle
{
	public static class OracleErrorCodes
	{
		public const int TABLE_NOT_EXISTS = 942;
	}
}
