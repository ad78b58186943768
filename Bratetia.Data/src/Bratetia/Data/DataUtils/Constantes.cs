/*
 * Groups string names by kind in nested static classes. The top level holds three BESAN names, and
 * the nested classes hold column and table names, reached as Constantes.ColumnNames.ID_LAYER and
 * the like.
 */
namespace Bratetia.Data.DataUtils
{
    /// <summary>
    /// Names of the tables and columns the file data providers build and read. No file holds
    /// their values: each name stands for itself.
    /// </summary>
    public static class Constantes
    {
        public const string BESANADMOD = "BESANADMOD";
        public const string BESANINDICE = "BESANINDICE";
        public const string BESANDCOD_IDENTIFICATIVO = "BESANDCOD_IDENTIFICATIVO";

        public static class ColumnNames
        {
            public const string ACTIVO = "ACTIVO";
            public const string DERPERM = "DERPERM";
            public const string DESCRIPTION = "DESCRIPTION";
            public const string DN_OID = "DN_OID";
            public const string DN_PK = "DN_PK";
            public const string DN_SOURCE = "DN_SOURCE";
            public const string ID_LAYER = "ID_LAYER";
            public const string SelectId = "SelectId";
            /// <summary>
            /// TypeEnum adds one more level, so its member is written
            /// Constantes.ColumnNames.TypeEnum.TYPE_NAME.
            /// </summary>
            public static class TypeEnum
            {
                public const string TYPE_NAME = "TYPE_NAME";
            }
        }

        /// <summary>
        /// Columnnames differs from ColumnNames only in letter case, which C# treats as a different
        /// class; a wrong case picks the other set of names.
        /// </summary>
        public static class Columnnames
        {
            public const string Nombre_capa = "Nombre_capa";
            /// <summary>
            /// The value "DNX" differs from the member name and equals BlockNames64.Nombre_Campo_X,
            /// so both name one column; the XMIN, XMAX, YMIN and YMAX values likewise carry the DN
            /// prefix.
            /// </summary>
            public const string Nombre_Campo_X = "DNX";
            public const string Nombre_Campo_XMIN = "DNXMIN";
            public const string Nombre_Campo_XMAX = "DNXMAX";
            public const string Nombre_Campo_YMIN = "DNYMIN";
            public const string Nombre_Campo_YMAX = "DNYMAX";
        }

        public static class BlockNames64
        {
            public const string Nombre_Campo_X = "DNX";
            public const string Nombre_Campo_Y = "DNY";
        }

        public static class TableNames
        {
            public const string Order = "Order";
            public const string Provider_squema = "Provider_squema";
            public const string Provider_squema_dominios = "Provider_squema_dominios";
            public const string ProxyServidores = "ProxyServidores";
            public const string Selec = "Selec";
            public const string Tables = "Tables";
        }
    }
}
