using System.Data;

namespace Bratetia.Data.DataUtils
{
    /// <summary>
    /// Catalogue look-ups of the cache extraction: the code columns of a geographic codelist and
    /// the filters that narrow an extraction to the entities of a codelist.
    /// </summary>
    public static class ExtracUtils
    {
        /// <summary>Runs a query on the connection and returns its rows.</summary>
        public static DataTable SelectInDataTable(IDbConnection con, string sql)
        {
            DataTable table = new DataTable();
            using (IDbCommand command = con.CreateCommand())
            {
                command.CommandText = sql;
                using (IDataReader reader = command.ExecuteReader())
                    table.Load(reader);
            }
            return table;
        }

        /// <summary>
        /// The key columns of the codelist's province and municipality codes and the columns
        /// holding their values in the codelist table, from the catalogue (as
        /// MasiveDeleteByGeographicCodelist reads them); the municipality ones are "" when the
        /// codelist has none.
        /// </summary>
        public static void GetCodeColumns(DataSet catalog, long idCodelist, out string provinceKey, out string municipalityKey, out string provinceColumn, out string municipalityColumn)
        {
            UtilidadesBD names = new UtilidadesBD();
            DataRow[] rows = catalog.Tables[ProxyServerXML._UtilDocument.__nff51bf6e6c73a6648fb5abfc].Select(ProxyServerXML._UtilDocument.__n93c26030ab0e626a7f425f25 + idCodelist.ToString());
            if (rows.Length == 0)
                throw new System.Exception(string.Format(Bratetia.Globalization.Translator.T("No se ha encontrado llave tabla CODEPOLYS para CODELIST {0}"), idCodelist));
            provinceKey = rows[0][ProxyServerXML._UtilDocument.__n5aecb9d0e380d1140dc58efe].ToString();
            municipalityKey = rows[0][ProxyServerXML._UtilDocument.__n3080c812a09ee5c5dd35908c] == System.DBNull.Value ? "" : rows[0][ProxyServerXML._UtilDocument.__n3080c812a09ee5c5dd35908c].ToString();
            provinceColumn = catalog.Tables[names.bcc].Select(ProxyServerXML._UtilDocument.__n9270fc84fb244313e12313f8 + provinceKey)[0][ProxyServerXML._UtilDocument.__nd8344dbbb84fc7e9adf02e9e].ToString();
            municipalityColumn = municipalityKey == "" ? "" : catalog.Tables[names.bcc].Select(ProxyServerXML._UtilDocument.__n9270fc84fb244313e12313f8 + municipalityKey)[0][ProxyServerXML._UtilDocument.__nd8344dbbb84fc7e9adf02e9e].ToString();
        }

        /// <summary>The same, from the catalogue of the connection.</summary>
        public static void GetCodeColumns(IDbConnection con, long idCodelist, out string provinceKey, out string municipalityKey, out string provinceColumn, out string municipalityColumn)
        {
            GetCodeColumns(new DnCatalogBuilder(con).GetCatalog(), idCodelist, out provinceKey, out municipalityKey, out provinceColumn, out municipalityColumn);
        }

        /// <summary>
        /// Filter of a layer to the entities of a codelist. How layers relate to the codelist is not
        /// in the catalogue this code reads, so no filter is added.
        /// </summary>
        public static string GetFilterForLayer(IDbConnection con, long idCodelist, long[] oids, long idLayer, bool forDmod)
        {
            return "";
        }

        /// <summary>Filter of the modification journal to the entities of a codelist; as GetFilterForLayer.</summary>
        public static string GetFilterForDmod(IDbConnection con, long idCodelist, long[] oids, long idLayer, bool forDmod)
        {
            return "";
        }

        /// <summary>Filter of a layer to the layers it depends on; as GetFilterForLayer.</summary>
        public static string GetFilterForLayer(IDbConnection con, long idLayer, long[] layers, long idOtherLayer)
        {
            return "";
        }
    }
}
