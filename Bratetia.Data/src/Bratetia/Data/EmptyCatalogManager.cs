/*
 * Builds empty, schema-only ADO.NET DataSets for three catalog layouts. GetEmptyDBCatalog,
 * GetEmptyCatalog and GetEmptyDistributedCatalog each create a fresh DataSet, define tables column
 * by column, set primary keys on some tables, and add the tables in a fixed order without any
 * rows. Every column goes through the six-argument AddColumnTable, which maps a CLR type name to a
 * DataColumn and applies length, default and nullability. The shorter overloads only fill in
 * defaults. SetPrimaryKey turns column names into the table's PrimaryKey array, so it must run
 * after those columns exist, and no state is kept between calls.
 */
using System;
using System.Data;

namespace Bratetia.Data
{
    /// <summary>
    /// Holds only static factories and helpers, so no instance state is involved in building any
    /// schema.
    /// </summary>
    public class EmptyCatalogManager
    {
        /// <summary>
        /// Nothing here depends on an instance, because every other member is static.
        /// </summary>
        public EmptyCatalogManager()
        { 
        }
        /// <summary>
        /// Returns a new DataSet of 28 empty tables. Each table is built fully, columns first and
        /// then the key, before the final adds. The add order at the end, not the build order,
        /// decides each table's index in Tables; for example the table built as
        /// tblCatalogoEntidades12 is added last and ends up at index 27.
        /// </summary>
        public static DataSet GetEmptyDBCatalog()
        {
            // A new DataSet per call means callers can fill or alter the result without affecting
            // later calls.
            DataSet _DataSet = new DataSet();
            // Columns passed false for allowNull reject DBNull once rows are added. The length
            // argument is set only on string columns here and becomes MaxLength, so
            // Codigo_Unidad_Administrativa accepts at most 40 characters.
            DataTable tblCatalogoEntidades = new DataTable("cat_Entidades");
            // ID_Entidad is made the key further down, which also makes it unique.
            AddColumnTable(tblCatalogoEntidades, "ID_Entidad", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades, "Codigo_Unidad_Administrativa", "System.String", 40, null, false);
            AddColumnTable(tblCatalogoEntidades, "Id_Sistema_Referencia", "System.Int16", 0, null, false);
            AddColumnTable(tblCatalogoEntidades, "Tabla_Maestre", "System.String", 40, null, false);
            AddColumnTable(tblCatalogoEntidades, "ID_Elemento_Maestre", Internal.StringTable.di(7056), 0, null, false);
            AddColumnTable(tblCatalogoEntidades, "Numero_Identificacion_General", "System.Int32", 0, null, false);
            // Fecha_Validez and the next four columns may be left empty in a row.
            AddColumnTable(tblCatalogoEntidades, "Fecha_Validez", "System.DateTime", 0, null, true);
            AddColumnTable(tblCatalogoEntidades, "Estado", "System.Int32", 0, null, true);
            AddColumnTable(tblCatalogoEntidades, "Fecha_Estado", Internal.StringTable.di(6258), 0, null, true);
            AddColumnTable(tblCatalogoEntidades, "Usuario", "System.Int16", 0, null, true);
            // Nombre_Local and Longitud get a default of 1, so a row from NewRow starts with that
            // value in these required columns instead of DBNull.
            AddColumnTable(tblCatalogoEntidades, "Nombre_Local", Internal.StringTable.di(7056), 0, 1, false);
            AddColumnTable(tblCatalogoEntidades, "Idioma", "System.String", 70, null, true);
            AddColumnTable(tblCatalogoEntidades, "Longitud", "System.String", 25, 1, false);
            // No default is given here, so new rows hold DBNull in Longitud_Nombre;
            // GetEmptyCatalog defines the same column with a default of 0.
            AddColumnTable(tblCatalogoEntidades, "Longitud_Nombre", "System.Int16", 0, null, true);

            // The first Int32 column becomes this table's single-column key below, and it is
            // followed by a required 40-character string and two nullable 200-character strings.
            DataTable tblCatalogoEntidades2 = new DataTable(Internal.StringTable.di(6561));
            AddColumnTable(tblCatalogoEntidades2, Internal.StringTable.di(16070), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades2, Internal.StringTable.di(33612), "System.Int16", 0, null, false);
            AddColumnTable(tblCatalogoEntidades2, Internal.StringTable.di(33633), "System.String", 40, null, false);
            AddColumnTable(tblCatalogoEntidades2, Internal.StringTable.di(33648), "System.String", 200, null, true);
            AddColumnTable(tblCatalogoEntidades2, Internal.StringTable.di(33677), "System.String", 200, null, true);
            AddColumnTable(tblCatalogoEntidades2, Internal.StringTable.di(33690), Internal.StringTable.di(6258), 0, null, true);

            // Only ID_Tabla is required; Modelo may be null and holds up to 50 characters.
            DataTable tblCatalogoEntidades3 = new DataTable("cat_TablasTematicas");
            AddColumnTable(tblCatalogoEntidades3, "ID_Tabla", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades3, "Modelo", "System.String", 50, null, true);
            AddColumnTable(tblCatalogoEntidades3, Internal.StringTable.di(33761), Internal.StringTable.di(6258), 0, null, true);

            // Keys for the first three tables are set only after all three are defined. Each key
            // column must already exist, because SetPrimaryKey looks columns up by name, and
            // assigning the key also marks those columns unique and non-nullable.
            SetPrimaryKey(tblCatalogoEntidades, "ID_Entidad");
            SetPrimaryKey(tblCatalogoEntidades2, Internal.StringTable.di(16070));
            SetPrimaryKey(tblCatalogoEntidades3, "ID_Tabla");

            // ID_Nivel is the key, so two rows with the same level number cannot coexist; Alias is
            // required and may hold 500 characters.
            DataTable tblCatalogoEntidades4 = new DataTable("cat_NivelesRelacionRT");
            AddColumnTable(tblCatalogoEntidades4, "ID_Nivel", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades4, "Alias", "System.String", 500, null, false);
            SetPrimaryKey(tblCatalogoEntidades4, "ID_Nivel");

            // All six columns are required, and ID_Atr_Comp_Eq alone identifies a row.
            DataTable tblCatalogoEntidades5 = new DataTable("cat_AtributosComparacion");
            AddColumnTable(tblCatalogoEntidades5, "ID_Atr_Comp_Eq", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades5, Internal.StringTable.di(23180), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades5, Internal.StringTable.di(33881), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades5, "Longitud_Alias", Internal.StringTable.di(7056), 0, null, false);
            AddColumnTable(tblCatalogoEntidades5, Internal.StringTable.di(14760), "System.Int16", 0, null, false);
            AddColumnTable(tblCatalogoEntidades5, Internal.StringTable.di(14723), "System.Int16", 0, null, false);
            // With a single-column key, Rows.Find on this table takes one Int32 value.
            SetPrimaryKey(tblCatalogoEntidades5, "ID_Atr_Comp_Eq");

            // The key spans two columns, so a row is identified by the pair. Rows.Find on this
            // table takes an object array with the values in that same order: the Int32 column
            // first, then ID_Atributo.
            DataTable tblCatalogoEntidades6 = new DataTable(Internal.StringTable.di(33933));
            AddColumnTable(tblCatalogoEntidades6, Internal.StringTable.di(33976), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades6, "ID_Atributo", Internal.StringTable.di(7056), 0, null, false);
            AddColumnTable(tblCatalogoEntidades6, Internal.StringTable.di(34030), "System.String", 50, null, false);
            AddColumnTable(tblCatalogoEntidades6, Internal.StringTable.di(34051), "System.String", 50, null, false);
            SetPrimaryKey(tblCatalogoEntidades6, new string[] { Internal.StringTable.di(33976), "ID_Atributo" });

            // All three columns form the key, so each triple can appear only once. Triples that
            // share one or two values, such as (1, "a", "b") and (1, "a", "c"), can both exist.
            DataTable tblCatalogoEntidades7 = new DataTable(Internal.StringTable.di(34072));
            AddColumnTable(tblCatalogoEntidades7, Internal.StringTable.di(34113), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades7, Internal.StringTable.di(34150), "System.String", 50, null, false);
            AddColumnTable(tblCatalogoEntidades7, Internal.StringTable.di(34171), "System.String", 50, null, false);
            SetPrimaryKey(tblCatalogoEntidades7, new string[] { Internal.StringTable.di(34113), Internal.StringTable.di(34150), Internal.StringTable.di(34171) });

            // Two-column key; the nullable DateTime column stays outside the key, so it may be
            // left empty.
            DataTable tblCatalogoEntidades8 = new DataTable(Internal.StringTable.di(34192));
            AddColumnTable(tblCatalogoEntidades8, Internal.StringTable.di(34229), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades8, Internal.StringTable.di(34260), "System.String", 50, null, false);
            AddColumnTable(tblCatalogoEntidades8, Internal.StringTable.di(34285), "System.DateTime", 0, null, true);
            SetPrimaryKey(tblCatalogoEntidades8, new string[] { Internal.StringTable.di(34229), Internal.StringTable.di(34260) });

            // This table and the next get no primary key, so duplicate rows are accepted and
            // Rows.Find cannot be used on them. All their columns allow null.
            DataTable tblCatalogoEntidades9 = new DataTable(Internal.StringTable.di(21311));
            AddColumnTable(tblCatalogoEntidades9, Internal.StringTable.di(34332), "System.Int32", 0, null, true);
            AddColumnTable(tblCatalogoEntidades9, Internal.StringTable.di(34351), "System.Int32", 0, null, true);
            AddColumnTable(tblCatalogoEntidades9, Internal.StringTable.di(34384), "System.Int32", 0, null, true);

            DataTable tblCatalogoEntidades10 = new DataTable(Internal.StringTable.di(21336));
            AddColumnTable(tblCatalogoEntidades10, Internal.StringTable.di(34413), "System.Int32", 0, null, true);
            AddColumnTable(tblCatalogoEntidades10, Internal.StringTable.di(34430), "System.Int32", 0, null, true);
            AddColumnTable(tblCatalogoEntidades10, Internal.StringTable.di(34461), "System.Int32", 0, null, true);

            // The key is built from the first, third and fourth columns. The second column holds
            // strings of at most one character.
            DataTable tblCatalogoEntidades11 = new DataTable(Internal.StringTable.di(1));
            AddColumnTable(tblCatalogoEntidades11, Internal.StringTable.di(34488), Internal.StringTable.di(6258), 0, null, false);
            // A MaxLength of 1 makes storing a two-character string in this column throw.
            AddColumnTable(tblCatalogoEntidades11, Internal.StringTable.di(2170), "System.String", 1, null, false);
            AddColumnTable(tblCatalogoEntidades11, Internal.StringTable.di(8668), "System.DateTime", 0, null, false);
            AddColumnTable(tblCatalogoEntidades11, Internal.StringTable.di(14833), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades11, Internal.StringTable.di(2891), Internal.StringTable.di(7056), 0, null, true);
            AddColumnTable(tblCatalogoEntidades11, Internal.StringTable.di(2910), "System.DateTime", 0, null, true);
            AddColumnTable(tblCatalogoEntidades11, Internal.StringTable.di(34507), Internal.StringTable.di(7137), 0, null, true);
            AddColumnTable(tblCatalogoEntidades11, Internal.StringTable.di(34518), Internal.StringTable.di(7056), 0, null, false);
            AddColumnTable(tblCatalogoEntidades11, Internal.StringTable.di(34535), "System.String", 50, null, false);
            AddColumnTable(tblCatalogoEntidades11, Internal.StringTable.di(34550), Internal.StringTable.di(7106), 0, null, false);
            AddColumnTable(tblCatalogoEntidades11, Internal.StringTable.di(34565), "System.Int32", 0, null, true);
            // The key order given here is the order Rows.Find expects its three values in.
            SetPrimaryKey(tblCatalogoEntidades11, new string[] { Internal.StringTable.di(34488), Internal.StringTable.di(8668), Internal.StringTable.di(14833) });

            // Uses the same column names and key as the previous table, with some differences. The
            // eighth column is Int16 rather than the type given there, and the ninth and tenth
            // columns allow null here. This table is added to the DataSet last.
            DataTable tblCatalogoEntidades12 = new DataTable(Internal.StringTable.di(34578));
            AddColumnTable(tblCatalogoEntidades12, Internal.StringTable.di(34488), Internal.StringTable.di(6258), 0, null, false);
            AddColumnTable(tblCatalogoEntidades12, Internal.StringTable.di(2170), "System.String", 1, null, false);
            AddColumnTable(tblCatalogoEntidades12, Internal.StringTable.di(8668), "System.DateTime", 0, null, false);
            AddColumnTable(tblCatalogoEntidades12, Internal.StringTable.di(14833), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades12, Internal.StringTable.di(2891), Internal.StringTable.di(7056), 0, null, true);
            AddColumnTable(tblCatalogoEntidades12, Internal.StringTable.di(2910), "System.DateTime", 0, null, true);
            AddColumnTable(tblCatalogoEntidades12, Internal.StringTable.di(34507), Internal.StringTable.di(7137), 0, null, true);
            AddColumnTable(tblCatalogoEntidades12, Internal.StringTable.di(34518), "System.Int16", 0, null, false);
            AddColumnTable(tblCatalogoEntidades12, Internal.StringTable.di(34535), "System.String", 50, null, true);
            AddColumnTable(tblCatalogoEntidades12, Internal.StringTable.di(34550), Internal.StringTable.di(7106), 0, null, true);
            AddColumnTable(tblCatalogoEntidades12, Internal.StringTable.di(34565), "System.Int32", 0, null, true);
            SetPrimaryKey(tblCatalogoEntidades12, new string[] { Internal.StringTable.di(34488), Internal.StringTable.di(8668), Internal.StringTable.di(14833) });

            // Two-column key over the first two columns; the third column, a 50-character string,
            // may be null.
            DataTable tblCatalogoEntidades13 = new DataTable(Internal.StringTable.di(34599));
            AddColumnTable(tblCatalogoEntidades13, Internal.StringTable.di(34622), Internal.StringTable.di(7106), 0, null, false);
            AddColumnTable(tblCatalogoEntidades13, Internal.StringTable.di(34637), Internal.StringTable.di(6258), 0, null, false);
            AddColumnTable(tblCatalogoEntidades13, Internal.StringTable.di(34658), "System.String", 50, null, true);
            SetPrimaryKey(tblCatalogoEntidades13, new string[] { Internal.StringTable.di(34622), Internal.StringTable.di(34637) });

            // DB_INFO has no key, so UDBName values may repeat; Value allows up to 8000 characters
            // and may be null.
            DataTable tblCatalogoEntidades14 = new DataTable("DB_INFO");
            AddColumnTable(tblCatalogoEntidades14, "UDBName", "System.String", 50, null, false);
            AddColumnTable(tblCatalogoEntidades14, "Value", "System.String", 8000, null, true);

            // Keyless table with one required 100-character string and one nullable Int32.
            DataTable tblCatalogoEntidades15 = new DataTable(Internal.StringTable.di(34700));
            AddColumnTable(tblCatalogoEntidades15, Internal.StringTable.di(34723), "System.String", 100, null, false);
            AddColumnTable(tblCatalogoEntidades15, Internal.StringTable.di(34744), "System.Int32", 0, null, true);

            // All three columns are declared nullable, but making the first column the key below
            // overrides that, so it still rejects null and duplicate values.
            DataTable tblCatalogoEntidades16 = new DataTable(Internal.StringTable.di(34771));
            AddColumnTable(tblCatalogoEntidades16, Internal.StringTable.di(34808), "System.Int32", 0, null, true);
            AddColumnTable(tblCatalogoEntidades16, Internal.StringTable.di(34831), "System.String", 50, null, true);
            AddColumnTable(tblCatalogoEntidades16, Internal.StringTable.di(34844), "System.String", 255, null, true);
            SetPrimaryKey(tblCatalogoEntidades16, Internal.StringTable.di(34808));

            // No key is set and every column is nullable, so any row is accepted, even one with no
            // values at all.
            DataTable tblCatalogoEntidades17 = new DataTable(Internal.StringTable.di(34861));
            AddColumnTable(tblCatalogoEntidades17, Internal.StringTable.di(34878), Internal.StringTable.di(6258), 0, null, true);
            AddColumnTable(tblCatalogoEntidades17, Internal.StringTable.di(34897), "System.DateTime", 0, null, true);
            AddColumnTable(tblCatalogoEntidades17, Internal.StringTable.di(34914), "System.Int32", 0, null, true);
            AddColumnTable(tblCatalogoEntidades17, Internal.StringTable.di(34925), Internal.StringTable.di(6258), 0, null, true);
            AddColumnTable(tblCatalogoEntidades17, Internal.StringTable.di(34954), Internal.StringTable.di(6258), 0, null, true);

            // This table and the following four Inv_IAT_ tables have no primary key and only
            // nullable columns. IUM_Asociado holds up to 8000 characters.
            DataTable tblCatalogoEntidades18 = new DataTable("Inv_IAT_Codificado");
            AddColumnTable(tblCatalogoEntidades18, Internal.StringTable.di(35008), Internal.StringTable.di(6258), 0, null, true);
            AddColumnTable(tblCatalogoEntidades18, "ID_Atr_Dependiente", Internal.StringTable.di(7106), 0, null, true);
            AddColumnTable(tblCatalogoEntidades18, "IUM_Asociado", "System.String", 8000, null, true);

            DataTable tblCatalogoEntidades19 = new DataTable("Inv_IAT_Codigo_IUM");
            AddColumnTable(tblCatalogoEntidades19, Internal.StringTable.di(35098), "System.String", 255, null, true);
            AddColumnTable(tblCatalogoEntidades19, "Campo_Maestre", "System.String", 1000, null, true);

            DataTable tblCatalogoEntidades20 = new DataTable("Inv_IAT_Descripcion");
            AddColumnTable(tblCatalogoEntidades20, Internal.StringTable.di(35175), Internal.StringTable.di(6258), 0, null, true);
            AddColumnTable(tblCatalogoEntidades20, "ID_Atributo_Original", Internal.StringTable.di(6258), 0, null, true);
            AddColumnTable(tblCatalogoEntidades20, "ID_Atributo_Codigo", Internal.StringTable.di(6258), 0, null, true);

            // Decimales and Peso are plain Int32 columns with no default, so a new row holds
            // DBNull in both.
            DataTable tblCatalogoEntidades21 = new DataTable("Inv_IAT_Numerico");
            AddColumnTable(tblCatalogoEntidades21, Internal.StringTable.di(35293), Internal.StringTable.di(6258), 0, null, true);
            AddColumnTable(tblCatalogoEntidades21, "Decimales", "System.Int32", 0, null, true);
            AddColumnTable(tblCatalogoEntidades21, "Peso", "System.Int32", 0, null, true);
            AddColumnTable(tblCatalogoEntidades21, Internal.StringTable.di(35342), "System.String", 8000, null, true);

            DataTable tblCatalogoEntidades22 = new DataTable("Inv_IAT_NumeroRelacionado");
            AddColumnTable(tblCatalogoEntidades22, Internal.StringTable.di(35400), "System.Int32", 0, null, true);
            AddColumnTable(tblCatalogoEntidades22, Internal.StringTable.di(35427), "System.Int32", 0, null, true);

            // Eleven columns, all required except the fifth, and no key. Its first three column
            // names repeat in tblCatalogoEntidades27 and tblCatalogoEntidades28.
            DataTable tblCatalogoEntidades23 = new DataTable(Internal.StringTable.di(18985));
            AddColumnTable(tblCatalogoEntidades23, Internal.StringTable.di(1827), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades23, Internal.StringTable.di(1702), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades23, Internal.StringTable.di(1838), Internal.StringTable.di(6258), 0, null, false);
            AddColumnTable(tblCatalogoEntidades23, Internal.StringTable.di(1777), Internal.StringTable.di(7106), 0, null, false);
            AddColumnTable(tblCatalogoEntidades23, Internal.StringTable.di(1806), Internal.StringTable.di(7106), 0, null, true);
            AddColumnTable(tblCatalogoEntidades23, Internal.StringTable.di(35440), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades23, Internal.StringTable.di(35469), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades23, Internal.StringTable.di(35500), "System.String", 40, null, false);
            AddColumnTable(tblCatalogoEntidades23, Internal.StringTable.di(35513), "System.String", 40, null, false);
            AddColumnTable(tblCatalogoEntidades23, Internal.StringTable.di(35528), "System.String", 40, null, false);
            AddColumnTable(tblCatalogoEntidades23, Internal.StringTable.di(35541), Internal.StringTable.di(7106), 0, null, false);

            // Both columns are nullable and no key is set.
            DataTable tblCatalogoEntidades24 = new DataTable(Internal.StringTable.di(35552));
            AddColumnTable(tblCatalogoEntidades24, Internal.StringTable.di(1838), Internal.StringTable.di(6258), 0, null, true);
            AddColumnTable(tblCatalogoEntidades24, Internal.StringTable.di(35597), Internal.StringTable.di(7106), 0, null, true);

            // Keyed on its first column; the two 50-character string columns after it are
            // required.
            DataTable tblCatalogoEntidades25 = new DataTable(Internal.StringTable.di(35612));
            AddColumnTable(tblCatalogoEntidades25, Internal.StringTable.di(29921), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades25, "Nombre_UA_ASCII", "System.String", 50, null, false);
            AddColumnTable(tblCatalogoEntidades25, "ID_Elemento", "System.String", 50, null, false);
            AddColumnTable(tblCatalogoEntidades25, "Codigo_UA_Madre", "System.Int32", 0, null, true);
            AddColumnTable(tblCatalogoEntidades25, "Nombre_UA_Local", "System.String", 50, null, true);
            AddColumnTable(tblCatalogoEntidades25, "ID_Coordenada1", "System.Int16", 0, false, true);
            SetPrimaryKey(tblCatalogoEntidades25, Internal.StringTable.di(29921));

            // Keyed on Identificacion_General. Sexo holds at most 5 characters and, like Telefono,
            // may be null.
            DataTable tblCatalogoEntidades26 = new DataTable(Internal.StringTable.di(31454));
            AddColumnTable(tblCatalogoEntidades26, "Identificacion_General", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades26, "Tipo", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades26, "Nombre", "System.String", 50, null, false);
            AddColumnTable(tblCatalogoEntidades26, "Domicilio", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades26, "Telefono", "System.String", 50, null, true);
            AddColumnTable(tblCatalogoEntidades26, "Sexo", "System.String", 5, null, true);
            SetPrimaryKey(tblCatalogoEntidades26, "Identificacion_General");

            // Shares its first three column names with tblCatalogoEntidades23 and
            // tblCatalogoEntidades28; no key is set.
            DataTable tblCatalogoEntidades27 = new DataTable(Internal.StringTable.di(35850));
            AddColumnTable(tblCatalogoEntidades27, Internal.StringTable.di(1827), Internal.StringTable.di(6258), 0, null, false);
            AddColumnTable(tblCatalogoEntidades27, Internal.StringTable.di(1702), Internal.StringTable.di(6258), 0, null, false);
            AddColumnTable(tblCatalogoEntidades27, Internal.StringTable.di(1838), Internal.StringTable.di(6258), 0, null, false);
            AddColumnTable(tblCatalogoEntidades27, Internal.StringTable.di(35899), "System.String", 40, null, false);
            AddColumnTable(tblCatalogoEntidades27, Internal.StringTable.di(35912), "System.String", 200, null, false);
            AddColumnTable(tblCatalogoEntidades27, Internal.StringTable.di(35929), "System.String", 200, null, true);

            // Ten columns with no key, of which only the fourth, fifth and last are nullable.
            DataTable tblCatalogoEntidades28 = new DataTable(Internal.StringTable.di(35958));
            AddColumnTable(tblCatalogoEntidades28, Internal.StringTable.di(1827), Internal.StringTable.di(6258), 0, null, false);
            AddColumnTable(tblCatalogoEntidades28, Internal.StringTable.di(1702), Internal.StringTable.di(6258), 0, null, false);
            AddColumnTable(tblCatalogoEntidades28, Internal.StringTable.di(1838), Internal.StringTable.di(6258), 0, null, false);
            AddColumnTable(tblCatalogoEntidades28, Internal.StringTable.di(2891), Internal.StringTable.di(7056), 0, null, true);
            AddColumnTable(tblCatalogoEntidades28, Internal.StringTable.di(2910), "System.DateTime", 0, null, true);
            AddColumnTable(tblCatalogoEntidades28, Internal.StringTable.di(35541), Internal.StringTable.di(7106), 0, null, false);
            AddColumnTable(tblCatalogoEntidades28, Internal.StringTable.di(35995), Internal.StringTable.di(6258), 0, null, false);
            AddColumnTable(tblCatalogoEntidades28, Internal.StringTable.di(36016), Internal.StringTable.di(6258), 0, null, false);
            AddColumnTable(tblCatalogoEntidades28, Internal.StringTable.di(36039), "System.String", 200, null, false);
            AddColumnTable(tblCatalogoEntidades28, Internal.StringTable.di(36062), "System.String", 20, null, true);

            // Adding a table ties it to this DataSet, so the same DataTable object cannot be added
            // to another DataSet. The add order fixes the Tables indices: tblCatalogoEntidades13
            // sits at index 11 because tblCatalogoEntidades12 is added only at the end.
            _DataSet.Tables.Add(tblCatalogoEntidades);
            _DataSet.Tables.Add(tblCatalogoEntidades2);
            _DataSet.Tables.Add(tblCatalogoEntidades3);
            _DataSet.Tables.Add(tblCatalogoEntidades4);
            _DataSet.Tables.Add(tblCatalogoEntidades5);
            _DataSet.Tables.Add(tblCatalogoEntidades6);
            _DataSet.Tables.Add(tblCatalogoEntidades7);
            _DataSet.Tables.Add(tblCatalogoEntidades8);
            _DataSet.Tables.Add(tblCatalogoEntidades9);
            _DataSet.Tables.Add(tblCatalogoEntidades10);
            _DataSet.Tables.Add(tblCatalogoEntidades11);
            _DataSet.Tables.Add(tblCatalogoEntidades13);
            _DataSet.Tables.Add(tblCatalogoEntidades14);
            _DataSet.Tables.Add(tblCatalogoEntidades15);
            _DataSet.Tables.Add(tblCatalogoEntidades16);
            _DataSet.Tables.Add(tblCatalogoEntidades17);
            _DataSet.Tables.Add(tblCatalogoEntidades18);
            _DataSet.Tables.Add(tblCatalogoEntidades19);
            _DataSet.Tables.Add(tblCatalogoEntidades20);
            _DataSet.Tables.Add(tblCatalogoEntidades21);
            _DataSet.Tables.Add(tblCatalogoEntidades22);
            _DataSet.Tables.Add(tblCatalogoEntidades23);
            _DataSet.Tables.Add(tblCatalogoEntidades24);
            _DataSet.Tables.Add(tblCatalogoEntidades25);
            _DataSet.Tables.Add(tblCatalogoEntidades26);
            _DataSet.Tables.Add(tblCatalogoEntidades27);
            _DataSet.Tables.Add(tblCatalogoEntidades28);
            _DataSet.Tables.Add(tblCatalogoEntidades12);

            // The returned tables have schemas only; the caller fills the rows.
            return _DataSet;
        }
        /// <summary>
        /// Returns a new DataSet of 15 empty tables. Several tables repeat ones from
        /// GetEmptyDBCatalog with different lengths, types, defaults or keys, so a change to one
        /// method is not mirrored in the other.
        /// </summary>
        public static DataSet GetEmptyCatalog()
        {
            DataSet _DataSet = new DataSet();

            DataTable tblCatalogoEntidades = new DataTable("cat_Entidades");
            AddColumnTable(tblCatalogoEntidades, "ID_Entidad", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades, "Codigo_Unidad_Administrativa", "System.String", 40, null, false);
            AddColumnTable(tblCatalogoEntidades, "Id_Sistema_Referencia", "System.Int16", 0, null, false);
            AddColumnTable(tblCatalogoEntidades, "Tabla_Maestre", "System.String", 40, null, false);
            AddColumnTable(tblCatalogoEntidades, "ID_Elemento_Maestre", Internal.StringTable.di(7056), 0, null, false);
            AddColumnTable(tblCatalogoEntidades, "Numero_Identificacion_General", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades, "Fecha_Validez", "System.DateTime", 0, null, true);
            AddColumnTable(tblCatalogoEntidades, "Estado", "System.Int32", 0, null, true);
            AddColumnTable(tblCatalogoEntidades, "Fecha_Estado", Internal.StringTable.di(6258), 0, null, true);
            AddColumnTable(tblCatalogoEntidades, "Usuario", "System.Int16", 0, null, true);
            AddColumnTable(tblCatalogoEntidades, "Nombre_Local", Internal.StringTable.di(7056), 0, 1, false);
            // Idioma allows 100 characters here, against 70 in GetEmptyDBCatalog.
            AddColumnTable(tblCatalogoEntidades, "Idioma", "System.String", 100, null, true);
            AddColumnTable(tblCatalogoEntidades, "Longitud", "System.String", 25, 1, false);
            // The default of 0 means new rows start at 0 here, whereas the other catalog leaves
            // this column without a default.
            AddColumnTable(tblCatalogoEntidades, "Longitud_Nombre", "System.Int16", 0, 0, true);

            DataTable tblCatalogoEntidades2 = new DataTable(Internal.StringTable.di(6561));
            AddColumnTable(tblCatalogoEntidades2, Internal.StringTable.di(16070), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades2, Internal.StringTable.di(33612), "System.Int16", 0, null, false);
            AddColumnTable(tblCatalogoEntidades2, Internal.StringTable.di(33633), "System.String", 40, null, false);
            AddColumnTable(tblCatalogoEntidades2, Internal.StringTable.di(33648), "System.String", 200, null, true);
            AddColumnTable(tblCatalogoEntidades2, Internal.StringTable.di(33677), "System.String", 200, null, true);
            AddColumnTable(tblCatalogoEntidades2, Internal.StringTable.di(33690), Internal.StringTable.di(6258), 0, null, true);
            // A seventh, nullable 40-character column that the same table in GetEmptyDBCatalog
            // does not have.
            AddColumnTable(tblCatalogoEntidades2, Internal.StringTable.di(36494), "System.String", 40, null, true);

            DataTable tblCatalogoEntidades3 = new DataTable("cat_TablasTematicas");
            AddColumnTable(tblCatalogoEntidades3, "ID_Tabla", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades3, "Modelo", "System.String", 50, null, true);
            AddColumnTable(tblCatalogoEntidades3, Internal.StringTable.di(33761), Internal.StringTable.di(6258), 0, null, true);

            SetPrimaryKey(tblCatalogoEntidades, "ID_Entidad");
            SetPrimaryKey(tblCatalogoEntidades2, Internal.StringTable.di(16070));
            SetPrimaryKey(tblCatalogoEntidades3, "ID_Tabla");

            DataTable tblCatalogoEntidades4 = new DataTable("cat_NivelesRelacionRT");
            AddColumnTable(tblCatalogoEntidades4, "ID_Nivel", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades4, "Alias", "System.String", 500, null, false);
            SetPrimaryKey(tblCatalogoEntidades4, "ID_Nivel");

            // Appears only in this catalog and is keyed on ID_Atr_Usuario. ID_Entidad is present,
            // but no relation to cat_Entidades is declared, so values missing from that table are
            // not rejected.
            DataTable tblCatalogoEntidades5 = new DataTable("cat_AtributosUsuario");
            AddColumnTable(tblCatalogoEntidades5, "ID_Atr_Usuario", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades5, "ID_Entidad", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades5, Internal.StringTable.di(513), "System.String", 50, null, false);
            AddColumnTable(tblCatalogoEntidades5, Internal.StringTable.di(22459), "System.String", 50, null, false);
            AddColumnTable(tblCatalogoEntidades5, Internal.StringTable.di(22505), "System.String", 50, null, true);
            AddColumnTable(tblCatalogoEntidades5, Internal.StringTable.di(22545), "System.String", 50, null, true);
            AddColumnTable(tblCatalogoEntidades5, Internal.StringTable.di(22593), "System.String", 50, null, true);
            AddColumnTable(tblCatalogoEntidades5, Internal.StringTable.di(22568), "System.Int16", 0, null, true);
            AddColumnTable(tblCatalogoEntidades5, Internal.StringTable.di(6148), Internal.StringTable.di(7056), 0, null, true);
            // Only the key is set here, so ID_Entidad values may repeat across rows.
            SetPrimaryKey(tblCatalogoEntidades5, "ID_Atr_Usuario");

            DataTable tblCatalogoEntidades6 = new DataTable("cat_AtributosComparacion");
            AddColumnTable(tblCatalogoEntidades6, "ID_Atr_Comp_Eq", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades6, Internal.StringTable.di(23180), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades6, Internal.StringTable.di(33881), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades6, "Longitud_Alias", Internal.StringTable.di(7056), 0, null, false);
            AddColumnTable(tblCatalogoEntidades6, Internal.StringTable.di(14760), "System.Int16", 0, null, false);
            AddColumnTable(tblCatalogoEntidades6, Internal.StringTable.di(14723), "System.Int16", 0, null, false);
            SetPrimaryKey(tblCatalogoEntidades6, "ID_Atr_Comp_Eq");

            // Uses the same column name arguments and key as tblCatalogoEntidades6 in
            // GetEmptyDBCatalog, but its last two columns are Int32 rather than 50-character
            // strings.
            DataTable tblCatalogoEntidades7 = new DataTable("Inv_IAT");
            AddColumnTable(tblCatalogoEntidades7, Internal.StringTable.di(33976), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades7, "ID_Atributo", Internal.StringTable.di(7056), 0, null, false);
            AddColumnTable(tblCatalogoEntidades7, Internal.StringTable.di(34030), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades7, Internal.StringTable.di(34051), "System.Int32", 0, null, false);
            SetPrimaryKey(tblCatalogoEntidades7, new string[] { Internal.StringTable.di(33976), "ID_Atributo" });

            // Three-column key whose parts are all Int32 here, while the matching names in the
            // other catalog use strings for two of them.
            DataTable tblCatalogoEntidades8 = new DataTable("Inv_IAC");
            AddColumnTable(tblCatalogoEntidades8, Internal.StringTable.di(34113), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades8, Internal.StringTable.di(34150), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades8, Internal.StringTable.di(34171), "System.Int32", 0, null, false);
            SetPrimaryKey(tblCatalogoEntidades8, new string[] { Internal.StringTable.di(34113), Internal.StringTable.di(34150), Internal.StringTable.di(34171) });

            // Keyed on its first column, with the same column names as tblCatalogoEntidades25 of
            // GetEmptyDBCatalog but different column types.
            DataTable tblCatalogoEntidades9 = new DataTable("Maestro_Unidad_Administrativa");
            AddColumnTable(tblCatalogoEntidades9, Internal.StringTable.di(29921), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades9, "Nombre_UA_ASCII", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades9, "ID_Elemento", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades9, "Codigo_UA_Madre", "System.Int32", 0, null, true);
            AddColumnTable(tblCatalogoEntidades9, "Nombre_UA_Local", "System.Int32", 0, null, true);
            AddColumnTable(tblCatalogoEntidades9, "ID_Coordenada1", "System.Int16", 0, false, true);
            SetPrimaryKey(tblCatalogoEntidades9, Internal.StringTable.di(29921));

            // Keyed on Identificacion_General; only Telefono and Sexo may be null.
            DataTable tblCatalogoEntidades10 = new DataTable("Maestro_Propietarios");
            AddColumnTable(tblCatalogoEntidades10, "Identificacion_General", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades10, "Tipo", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades10, "Nombre", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades10, "Domicilio", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades10, "Telefono", "System.Int32", 0, null, true);
            AddColumnTable(tblCatalogoEntidades10, "Sexo", "System.String", 5, null, true);
            SetPrimaryKey(tblCatalogoEntidades10, "Identificacion_General");

            // Eight columns keyed on the first column alone, so the Int32 and string pair that
            // follows may repeat across rows.
            DataTable tblCatalogoEntidades11 = new DataTable(Internal.StringTable.di(6380));
            AddColumnTable(tblCatalogoEntidades11, Internal.StringTable.di(36519), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades11, Internal.StringTable.di(34229), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades11, Internal.StringTable.di(34260), "System.String", 50, null, false);
            AddColumnTable(tblCatalogoEntidades11, Internal.StringTable.di(36530), "System.DateTime", 0, null, false);
            AddColumnTable(tblCatalogoEntidades11, Internal.StringTable.di(36545), "System.Int16", 0, null, false);
            AddColumnTable(tblCatalogoEntidades11, Internal.StringTable.di(36560), "System.DateTime", 0, null, true);
            AddColumnTable(tblCatalogoEntidades11, Internal.StringTable.di(36597), "System.DateTime", 0, null, true);
            AddColumnTable(tblCatalogoEntidades11, Internal.StringTable.di(34285), "System.Int32", 0, null, true);
            SetPrimaryKey(tblCatalogoEntidades11, Internal.StringTable.di(36519));

            // Composite key of the first and third columns; the second column is required but
            // outside the key.
            DataTable tblCatalogoEntidades12 = new DataTable(Internal.StringTable.di(6441));
            AddColumnTable(tblCatalogoEntidades12, Internal.StringTable.di(36638), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades12, Internal.StringTable.di(36661), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades12, Internal.StringTable.di(6148), "System.DateTime", 0, null, false);
            SetPrimaryKey(tblCatalogoEntidades12, new string[] { Internal.StringTable.di(36638), Internal.StringTable.di(6148) });

            // Unlike the tables built from the same arguments in GetEmptyDBCatalog, this table and
            // the next get a two-column key. That key makes their first two columns non-nullable
            // despite the true passed for them.
            DataTable tblCatalogoEntidades13 = new DataTable(Internal.StringTable.di(21311));
            AddColumnTable(tblCatalogoEntidades13, Internal.StringTable.di(34332), "System.Int32", 0, null, true);
            AddColumnTable(tblCatalogoEntidades13, Internal.StringTable.di(34351), "System.Int32", 0, null, true);
            AddColumnTable(tblCatalogoEntidades13, Internal.StringTable.di(34384), "System.Int32", 0, null, true);
            SetPrimaryKey(tblCatalogoEntidades13, new string[] { Internal.StringTable.di(34332), Internal.StringTable.di(34351) });

            DataTable tblCatalogoEntidades14 = new DataTable(Internal.StringTable.di(21336));
            AddColumnTable(tblCatalogoEntidades14, Internal.StringTable.di(34413), "System.Int32", 0, null, true);
            AddColumnTable(tblCatalogoEntidades14, Internal.StringTable.di(34430), "System.Int32", 0, null, true);
            AddColumnTable(tblCatalogoEntidades14, Internal.StringTable.di(34461), "System.Int32", 0, null, true);
            SetPrimaryKey(tblCatalogoEntidades14, new string[] { Internal.StringTable.di(34413), Internal.StringTable.di(34430) });

            // DB_INFO is defined the same way in both catalogs.
            DataTable tblCatalogoEntidades15 = new DataTable("DB_INFO");
            AddColumnTable(tblCatalogoEntidades15, "UDBName", "System.String", 50, null, false);
            AddColumnTable(tblCatalogoEntidades15, "Value", "System.String", 8000, null, true);

            // tblCatalogoEntidades3 is built early but added after tblCatalogoEntidades12, so it
            // lands at index 11. Any code that reads Tables by position depends on this order.
            _DataSet.Tables.Add(tblCatalogoEntidades);
            _DataSet.Tables.Add(tblCatalogoEntidades2);
            _DataSet.Tables.Add(tblCatalogoEntidades4);
            _DataSet.Tables.Add(tblCatalogoEntidades5);
            _DataSet.Tables.Add(tblCatalogoEntidades6);
            _DataSet.Tables.Add(tblCatalogoEntidades7);
            _DataSet.Tables.Add(tblCatalogoEntidades8);
            _DataSet.Tables.Add(tblCatalogoEntidades9);
            _DataSet.Tables.Add(tblCatalogoEntidades10);
            _DataSet.Tables.Add(tblCatalogoEntidades11);
            _DataSet.Tables.Add(tblCatalogoEntidades12);
            _DataSet.Tables.Add(tblCatalogoEntidades3);
            _DataSet.Tables.Add(tblCatalogoEntidades13);
            _DataSet.Tables.Add(tblCatalogoEntidades14);
            _DataSet.Tables.Add(tblCatalogoEntidades15);

            return _DataSet;
        }
        /// <summary>
        /// Returns a new DataSet of three keyless tables in which every column is required.
        /// </summary>
        public static DataSet GetEmptyDistributedCatalog()
        {
            DataSet _DataSet = new DataSet();
            // ParameterName and ParameterValue are Int32 and Control is a DateTime. With no key,
            // the same parameter can appear in several rows.
            DataTable tblCatalogoEntidades = new DataTable("CONFIGURACIONES_GLOBALES");
            AddColumnTable(tblCatalogoEntidades, "ParameterName", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades, "ParameterValue", "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades, "Control", "System.DateTime", 0, null, false);

            // Its first column is named with the same argument that the other two catalogs use as
            // a table name.
            DataTable tblCatalogoEntidades2 = new DataTable("DATOS_BASES_GEOGRAFICAS");
            AddColumnTable(tblCatalogoEntidades2, Internal.StringTable.di(6561), "System.Int32", 0, null, false);
            AddColumnTable(tblCatalogoEntidades2, Internal.StringTable.di(36692), "System.DateTime", 0, null, false);

            // A single required Int32 column with no key.
            DataTable tblCatalogoEntidades3 = new DataTable("MAPEO_ELEMENTOS_NAMESPACE");
            AddColumnTable(tblCatalogoEntidades3, Internal.StringTable.di(6561), "System.Int32", 0, null, false);

            _DataSet.Tables.Add(tblCatalogoEntidades);
            _DataSet.Tables.Add(tblCatalogoEntidades2);
            _DataSet.Tables.Add(tblCatalogoEntidades3);
            return _DataSet;
        }
        /// <summary>
        /// Adds one column unless the table is null or already has a column with that name; in
        /// either case nothing changes. Type.GetType resolves the type name, so it needs a full
        /// name such as System.Int32. A length of 0 leaves MaxLength unset, and a null default
        /// leaves the column default as DBNull.
        /// </summary>
        public static void AddColumnTable(System.Data.DataTable table, string ColumnName, string datatype, int length,object defaultvalue,bool allowNull)
        {
            // A null table is ignored without an error, so the caller gets no sign that nothing
            // was added.
            if (table == null)
            {
                return;
            }
            // A repeated name keeps the first definition. For example, calling this twice for
            // ID_Entidad with lengths 40 and 50 leaves the limit at 40.
            if (!table.Columns.Contains(ColumnName))
            {
                table.Columns.Add(new DataColumn(ColumnName, Type.GetType(datatype)));
                // The length is applied both as MaxLength, which makes storing a longer string
                // throw, and as a Length entry in ExtendedProperties for code that reads column
                // metadata.
                if (length != 0)
                {
                    table.Columns[ColumnName].MaxLength = length;
                    table.Columns[ColumnName].ExtendedProperties.Add("Length", length);
                }
                // Only non-null defaults are applied; passing null keeps the column's own default.
                if (defaultvalue != null)
                {
                    table.Columns[ColumnName].DefaultValue = defaultvalue;
                }
                // Set last on every new column. False means each row added later must carry a
                // value in this column.
                table.Columns[ColumnName].AllowDBNull = allowNull;
            }
        }
        /// <summary>
        /// Same as the six-argument form, with null always allowed.
        /// </summary>
        public static void AddColumnTable(System.Data.DataTable table, string ColumnName, string datatype, int length, object defaultvalue)
        {
            AddColumnTable(table, ColumnName, datatype, length, defaultvalue, true);
        }
        /// <summary>
        /// Same as the six-argument form, with no length limit and null allowed.
        /// </summary>
        public static void AddColumnTable(System.Data.DataTable table, string ColumnName, string datatype, object defaultvalue)
        {
            AddColumnTable(table, ColumnName, datatype, 0, defaultvalue, true);
        }
        /// <summary>
        /// Wraps a single name in a one-element array so both overloads share one path.
        /// </summary>
        internal static void SetPrimaryKey(DataTable table, string keyName)
        {
            SetPrimaryKey(table, new string[] { keyName });
        }
        /// <summary>
        /// Builds the PrimaryKey array in the given order, which is also the order Rows.Find
        /// expects values in; for keys {A, B} the call is Find(new object[] { a, b }). Each name
        /// must already exist as a column.
        /// </summary>
        internal static void SetPrimaryKey(DataTable table, string[] keyNames)
        {
            DataColumn[] keys = new DataColumn[keyNames.Length];
            for (int i = 0; i < keyNames.Length; ++i)
                keys[i] = table.Columns[keyNames[i]];
            // Assigning replaces any earlier key on the table rather than adding to it.
            table.PrimaryKey = keys;
        }
        /// <summary>
        /// Returns a standalone two-column table that is not added to any DataSet. Both columns are
        /// required and no key is set, so the caller decides where the table goes.
        /// </summary>
        internal static DataTable CreateDefaultTable()
        {
            DataTable tblCatalogoEntidades30 = new DataTable("TEXTOS_RELACIONADOS");
            AddColumnTable(tblCatalogoEntidades30, "ID", Internal.StringTable.di(6258), 0, null, false);
            AddColumnTable(tblCatalogoEntidades30, Internal.StringTable.di(6561), "System.Int32", 0, null, false);
            return tblCatalogoEntidades30;
        }
    }
}
