namespace Bratetia.Data
{
    /// <summary>
    /// Pieces of the SQL the servers build, the permission column of the data tables and the
    /// catalogue tables of the geographic codelists (their names are not in the tree: each reads
    /// as its name in brackets).
    /// </summary>
    public partial class UtilidadesBD
    {
        /// <summary>Column of a data table where the permission mask of each row is kept.</summary>
        public static readonly string fGId = "dc_type";

        internal readonly string razor = "";
        internal readonly string ordenSelect = "SELECT ";
        internal readonly string From = " FROM ";
        internal readonly string where = " WHERE ";
        internal readonly string coma = ",";
        internal readonly string comillas = " AND {0}";
        /// <summary>
        /// Rows whose extent, in the spatial index table {0}, meets the box with x max {1},
        /// x min {2}, y max {3} and y min {4}.
        /// </summary>
        internal readonly string boxIntersect = "ROWID IN (SELECT pkid FROM {0} WHERE xmin <= {1} AND xmax >= {2} AND ymin <= {3} AND ymax >= {4})";

        internal readonly string bfx = "[bfx]";
        internal readonly string bcd = "[bcd]";
        internal readonly string bcc = "[bcc]";
        internal readonly string bde = "[bde]";
    }
}
