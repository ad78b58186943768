namespace Bratetia.Data
{
    /// <summary>
    /// Tables of the internal catalogue.
    /// </summary>
    internal static class TablesName
    {
        internal const string CodelistVersion = "CodelistVersion";
        internal const string Dmod = "Dmod";
        internal const string GEOGRAPHIC_TABLE = "GEOGRAPHIC_TABLE";
    }

    /// <summary>
    /// Tables of the layer catalogue.
    /// </summary>
    internal static class CatalogTableNames
    {
        internal const string LAYERS = "LAYERS";
    }

    /// <summary>
    /// Columns of the global catalogue.
    /// </summary>
    internal static class GlobaCatalogColumnNames
    {
        internal const string ID_SOURCE = "ID_SOURCE";
    }

    /// <summary>
    /// Columns of the Dmod table.
    /// </summary>
    internal static class DmodColumnNames
    {
        internal const string DATA_PATH = "DATA_PATH";
        internal const string ID_GLOBA = "ID_GLOBA";
    }

    /// <summary>
    /// Columns of the layer table.
    /// </summary>
    internal static class LayerColumnNames
    {
        internal const string UPDATEMODE = "UPDATEMODE";
    }

    /// <summary>
    /// Columns of the codelist version table.
    /// </summary>
    internal static class CodelistVersionColumnNames
    {
        internal const string id_layer = "id_layer";
        internal const string num_updates = "num_updates";
    }

    /// <summary>
    /// Update modes of a layer.
    /// </summary>
    internal static class ModeUpdateLayer
    {
        internal const string DMOD = "DMOD";
    }

    /// <summary>
    /// Pieces of the filters built on catalogue tables.
    /// </summary>
    internal static class GlobalConstants
    {
        internal const string STRCMPEQUAL = " = ";
    }

    /// <summary>
    /// The values a yes/no catalogue column holds for yes, upper-cased.
    /// </summary>
    internal static class FactoryConstants
    {
        internal const string VI1_T_VALUE = "1";
        internal const string VI_T_VALUE = "T";
    }
}
