/*
 * Supplies the PostgreSQL vector source base class with a PostgreSQLDatabase, created with or
 * without user authentication. Before the base class maps a layer name to an internal name, any
 * dot-separated qualifier is removed from it.
 */
using System;
using System.Linq;
using ZenlaVo.Common.Data.Sql;
using ZenlaVo.Common.Data.Sql.Postgre;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Types.Sources;
using ZenlaVo.Common.Xml;
using ZenlaVo.Common.Vector.OpenGis;

namespace ZenlaVo.Common.Vector.PostgreSQLVectorSource
{
    public class DevartPostgreSQLVectorSource : PostgreSqlVectorSourceBase
    {
        static DevartPostgreSQLVectorSource()
        {
            #region Language

            Helpers.TranslateMessages<DevartPostgreSQLVectorSource>();

            #endregion
        }

		public DevartPostgreSQLVectorSource(IGeoTrfFactory iGeoTrfFactory, IDateTimeService iDateTimeService)
			: base(iGeoTrfFactory, iDateTimeService)
		{
            Database = new PostgreSQLDatabase();
		}

        /// <summary>
        /// Chains to the two-argument constructor, so an unauthenticated PostgreSQLDatabase is
        /// built first and then replaced by the authenticated one.
        /// </summary>
        public DevartPostgreSQLVectorSource(IGeoTrfFactory iGeoTrfFactory, IDatabaseUserAuthentication authentication, IDateTimeService iDateTimeService)
            : this(iGeoTrfFactory, iDateTimeService)
        {
            Database = new PostgreSQLDatabase(authentication);
        }

		public DevartPostgreSQLVectorSource(IGeoTrfFactory iGeoTrfFactory, IDatabaseUserAuthentication authentication, IOpenFileSource iOpenFileSource, IDateTimeService iDateTimeService)
			: base(iGeoTrfFactory, iOpenFileSource, iDateTimeService)
		{
			Database = new PostgreSQLDatabase(authentication);
		}

        public override string GetInternalName(string layerName)
        {
            // Keeps only the text after the last dot, so "public.roads" becomes "roads", and a
            // name without dots passes unchanged.
            var tableName = layerName.Split('.').Last();
            return base.GetInternalName(tableName);
        }
    }
}
