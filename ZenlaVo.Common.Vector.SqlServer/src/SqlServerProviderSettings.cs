namespace ZenlaVo.Common.Vector.SqlServer
{
	using ZenlaVo.Common.Types.Providers;

	/// <summary>
	/// Defines the <see cref="SqlServerProviderSettings" />.
	/// </summary>
	public class SqlServerProviderSettings : ProviderSettings<DbProviderInnerSettings>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SqlServerProviderSettings"/> class.
		/// </summary>
		public SqlServerProviderSettings()
			: base()
		{

		}
	}
}
