/*
 * Builds text for SQL statements and helper DataTables for a data layer that works with several
 * database kinds. Statement text is assembled from fragments held in Internal.StringTable: column
 * and comparison clauses, date windows through formateoFecha, key sets compressed into ranges and
 * lists by BuildIdRangeClause, paging bounds and key/value lists, with GetSqlsWithBetweenStatement
 * splitting large key sets across several statements. Other members read configuration tables in a
 * DataSet (layers, relations, levels) to decide cascade and active state, and run small queries on
 * an open IDbConnection. Further members create empty schema tables and maintain the "dc_type"
 * flag column, which AddDefaultColumn must add before the set, clear and mask helpers can work on
 * it. Several helpers sort or overwrite the arrays passed to them, and callers see those changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using Bratetia.Db_DataManager;
using Bratetia.Globalization;
using System.Text.RegularExpressions;

namespace Bratetia.Data
{
    public partial class UtilidadesBD
    {
        public UtilidadesBD()
        {
        }

        /// <summary>
        /// Returns the name unchanged when it passes the pattern check, and otherwise throws.
        /// BuildColumnClause uses it on each column name before placing the name into statement
        /// text.
        /// </summary>
        internal String ValidateFormat( String nombreColumna )
        {
            // Match looks for the pattern anywhere in the string, so the name only needs one
            // letter or underscore followed by any word character somewhere inside it. For
            // example, "x9" and "a-b1c" pass, while "1", "a" and "9x" fail.
            Regex regularExp = new Regex(@"[^\W\d][\w]");
            Match match = regularExp.Match(nombreColumna);

            if (!match.Success)
            {
                // The message template goes through Translator.T before the column name is
                // inserted, so the error text follows the active translation.
                throw new Exception(String.Format(Translator.T("La columna {0} es errónea"), nombreColumna));
            }

            return nombreColumna;
        }

        /// <summary>
        /// When the value is wrapped at both ends by the same string-table marker, the marker is
        /// removed, inner occurrences are replaced, and the marker is put back. Otherwise the value
        /// is returned as given once it passes the pattern check.
        /// </summary>
        internal String NormalizeQuotedText( String valor )
        {
            String strValor;
            bool entreComillas = false;
            if( valor.StartsWith( Internal.StringTable.di( 2729 ) ) && valor.EndsWith( Internal.StringTable.di( 2729 ) ) )
            {
                // Remove takes out exactly one character at the start and one at the end, whatever
                // length the marker string has.
                strValor = valor.Remove( 0, 1 );
                strValor = strValor.Remove( strValor.Length - 1, 1 );
                entreComillas = true;
            }
            else
            {
                strValor = valor;
            }

            // The pattern is tested against the original valor, with its wrapping markers still in
            // place, and not against the stripped strValor.
            Regex regularExp = new Regex( Internal.StringTable.di( 80069 ) );
            Match match = regularExp.Match( valor );

            if( !match.Success )
            {
                throw new Exception( String.Format( Translator.T( Internal.StringTable.di( 80174 ) ), valor ) );
            }

            if( entreComillas )
            {
                // Only the inner text is rewritten, so the outer markers added on the next line
                // are not affected by the replacement.
                strValor = strValor.Replace( Internal.StringTable.di( 2729 ), Internal.StringTable.di( 37725 ) );
                return Internal.StringTable.di( 2729 ) + strValor + Internal.StringTable.di( 2729 );
            }
            return strValor;
        }

        /// <summary>
        /// Returns an empty string when there is no usable date. Otherwise it returns the date
        /// window from FormatDateBetween, preceded by the string-table joiner when numColumnas
        /// shows that other conditions come first.
        /// </summary>
        internal String AppendDateValue( Object inputDate, int numColumnas, String tipo, String subtipo )
        {
            StringBuilder strBuilder = new StringBuilder( 100 );
            // A null date and a DateTime with zero ticks (default(DateTime)) are both treated as
            // "no date". Any non-null value that is not a DateTime throws InvalidCastException
            // here.
            if( inputDate != null && ((DateTime)inputDate).Ticks != 0L )
            {
                // When the count is zero, the date window is the first condition, so no joiner
                // goes in front of it.
                if( numColumnas > 0 )
                {
                    strBuilder.Append( Internal.StringTable.di( 30091 ) );
                }
                strBuilder.Append( FormatDateBetween( inputDate, tipo, subtipo ) );
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// Formats the same date twice with formateoFecha and places both copies between three
        /// fixed string-table fragments. An empty or zero date gives an empty string.
        /// </summary>
        internal String FormatDateBetween( Object inputDate, String tipo, String subtipo )
        {
            StringBuilder strBuilder = new StringBuilder( 100 );
            if( inputDate != null && ((DateTime)inputDate).Ticks != 0L )
            {
                strBuilder.Append( Internal.StringTable.di( 80239 )
                    + formateoFecha( (DateTime)inputDate, tipo, subtipo )
                    + Internal.StringTable.di( 80278 )
                    + formateoFecha( (DateTime)inputDate, tipo, subtipo )
                    + Internal.StringTable.di( 80317 ) );
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// Joins each column name to its comparison with a string-table fragment, chains these
        /// pairs with the joiner, then adds the date window and an optional extra condition.
        /// comparisonTypes must have at least as many entries as columnNames.
        /// </summary>
        internal String BuildColumnClause( String[] columnNames, String[] comparisonTypes, Object inputDate, String tipo, String subtipo, String condicionExtra )
        {
            StringBuilder strBuilder = new StringBuilder( 100 );
            String append = "";
            // If either array is null, the column pairs are skipped. The date window then has no
            // leading joiner because the count passed is 0.
            if( columnNames == null || comparisonTypes == null )
            {
                strBuilder.Append( AppendDateValue( inputDate, 0, tipo, subtipo ) );
            }
            else
            {
                for( int i = 0; i < columnNames.Length; i++ )
                {
                    if( i > 0 )
                    {
                        strBuilder.Append( Internal.StringTable.di( 30091 ) );
                    }
                    // append starts as "". After any loop pass it holds the joiner, so the extra
                    // condition is prefixed whenever a column pair was written.
                    append = Internal.StringTable.di( 30091 );
                    // The validated and normalized strings are written back into the caller's
                    // arrays, so those arrays are changed after the call.
                    columnNames[i] = ValidateFormat( columnNames[i] );
                    comparisonTypes[i] = NormalizeQuotedText( comparisonTypes[i] );
                    strBuilder.Append( columnNames[i] );
                    strBuilder.Append( Internal.StringTable.di( 21868 ) );
                    strBuilder.Append( comparisonTypes[i] );
                }
                // Passing the column count makes AppendDateValue add a joiner only when at least
                // one pair was written.
                strBuilder.Append( AppendDateValue( inputDate, columnNames.Length, tipo, subtipo ) );
            }

            // A null, empty or whitespace-only extra condition is ignored.
            if( condicionExtra != null && condicionExtra.Trim() != "" )
            {
                // With output already present, the joiner is forced. With no output at all, append
                // is still "", so the condition stands alone.
                if( strBuilder.Length > 0 )
                {
                    append = Internal.StringTable.di( 30091 );
                }
                strBuilder.Append( ConcatClause( append, condicionExtra ) );
            }
            return strBuilder.ToString();
        }

        private String ConcatClause( String prefijo, String clausula )
        {
            StringBuilder strBuilder = new StringBuilder( 200 );
            strBuilder.Append( prefijo );
            strBuilder.Append( clausula );
            return strBuilder.ToString();
        }

        /// <summary>
        /// Builds the key set condition on the string-table id column, then adds the date window.
        /// Because claves is non-empty at that point, the date part gets a leading joiner. A null
        /// array throws NullReferenceException.
        /// </summary>
        internal String BuildKeyClause( long[] claves, Object inputDate, String tipo, String subtipo )
        {
            if( claves.Length == 0 )
            {
                return "";
            }
            StringBuilder strBuilder = new StringBuilder( 1000 );
            strBuilder.Append( BuildIdInClause( claves ) );
            strBuilder.Append( AppendDateValue( inputDate, claves.Length, tipo, subtipo ) );
            return strBuilder.ToString();
        }

        internal String BuildIdInClause( long[] claves )
        {
            return BuildIdRangeClause( Internal.StringTable.di( 1702 ), claves );
        }

        /// <summary>
        /// Sorts the keys in place, splits them into runs of consecutive values, and writes each
        /// run covering three or more positions as a range condition. Keys from shorter runs are
        /// gathered into a single list condition, and the whole is wrapped in fixed fragments.
        /// Example: {5,1,2,3,9,10,10} sorts to {1,2,3,5,9,10,10} and yields range 1..3, range
        /// 9..10, and the list (5). An empty array returns null.
        /// </summary>
        internal static String BuildIdRangeClause( String columnName, long[] claves )
        {
            if( claves.Length == 0 )
            {
                return null;
            }
            StringBuilder strBuilder = new StringBuilder( 1000 );
            strBuilder.Append( Internal.StringTable.di( 6772 ) );
            ArrayList sueltas = new ArrayList();
            // The sort changes the caller's array, not a copy.
            Array.Sort<long>( claves, 0, claves.Length );
            bool primero = true;
            int inicio = 0;
            for( int s = 1; s < claves.Length; s++ )
            {
                // A run continues while each value equals the previous value or the previous value
                // plus one. Duplicates therefore stay inside a run instead of breaking it.
                if( claves[s] != claves[s - 1] + 1L && claves[s] != claves[s - 1] )
                {
                    // The test counts positions, duplicates included. In the example, {9,10,10}
                    // has only two distinct values but three positions, so it is written as a
                    // range.
                    if( s >= inicio + 3 )
                    {
                        if( primero )
                        {
                            primero = false;
                        }
                        else
                        {
                            strBuilder.Append( Internal.StringTable.di( 80366 ) );
                        }
                        // Ranges after the first are separated by a string-table fragment. primero
                        // tracks whether any range has been written yet.
                        strBuilder.Append( Internal.StringTable.di( 2289 ) + columnName + Internal.StringTable.di( 80373 ) + claves[inicio] + Internal.StringTable.di( 2732 ) + claves[s - 1] );
                    }
                    else
                    {
                        // Short runs are not written here. Their keys go to sueltas and are
                        // written later in one list condition.
                        for( int v = inicio; v < s; v++ )
                        {
                            sueltas.Add( claves[v] );
                        }
                    }
                    inicio = s;
                }
            }

            // The loop only closes a run when it meets a break. This block handles the last run,
            // which has no break after it, using the same three-position rule.
            if( claves.Length >= inicio + 3 )
            {
                if( primero )
                {
                    primero = false;
                }
                else
                {
                    strBuilder.Append( Internal.StringTable.di( 80366 ) );
                }
                strBuilder.Append( Internal.StringTable.di( 2289 ) + columnName + Internal.StringTable.di( 80373 ) + claves[inicio] + Internal.StringTable.di( 30091 ) + claves[claves.Length - 1] );
            }
            else
            {
                for( int x = inicio; x < claves.Length; x++ )
                {
                    sueltas.Add( claves[x] );
                }
            }

            // The list condition is added only when short-run keys exist. It needs a leading
            // separator only if a range was already written.
            if( sueltas.Count > 0 )
            {
                if( !primero )
                {
                    strBuilder.Append( Internal.StringTable.di( 80366 ) );
                }
                strBuilder.Append( Internal.StringTable.di( 2289 ) + columnName + Internal.StringTable.di( 60062 ) + sueltas[0] );
                for( int y = 1; y < sueltas.Count; y++ )
                {
                    // sueltas holds sorted values, so equal keys sit next to each other, and
                    // comparing neighbours as strings removes repeats from the list.
                    if( sueltas[y].ToString() != sueltas[y - 1].ToString() )
                    {
                        strBuilder.Append( Internal.StringTable.di( 2330 ) );
                        strBuilder.Append( sueltas[y] );
                    }
                }
                strBuilder.Append( Internal.StringTable.di( 2167 ) );
            }
            // The closing fragment is added even when only ranges were written.
            strBuilder.Append( Internal.StringTable.di( 52685 ) );
            return strBuilder.ToString();
        }

        /// <summary>
        /// Sorts arr in place. When it is empty, has one element, or holds no repeats, the same
        /// array is returned; otherwise a new, shorter array of distinct values is returned.
        /// Example: {3,1,3} becomes {1,3,3} in place, and the method returns a new {1,3}.
        /// </summary>
        public static int[] SortAndDropDuplicatesInt32( int[] arr )
        {
            if( arr.Length <= 1 )
            {
                return arr;
            }
            // The array is sorted first so that equal values are adjacent for both the counting
            // pass and the compaction pass.
            Array.Sort<int>( arr, 0, arr.Length );
            int distintos = 1;
            for( int c = 1; c < arr.Length; c++ )
            {
                if( arr[c] != arr[c - 1] )
                {
                    distintos++;
                }
            }
            // When nothing repeats, no new array is allocated. The caller's array comes back
            // sorted.
            if( distintos == arr.Length )
            {
                return arr;
            }
            int[] resultado = new int[distintos];
            resultado[0] = arr[0];
            int i = 0;
            for( int n = 1; n < arr.Length; n++ )
            {
                if( resultado[i] != arr[n] )
                {
                    i = i + 1;
                    resultado[i] = arr[n];
                }
            }
            // Consistency check between the counting pass and the compaction pass. The exception
            // message includes the input length and the final index.
            if( i + 1 != distintos )
            {
                throw new Exception( Internal.StringTable.di( 80392 ) + arr.Length + Internal.StringTable.di( 46688 ) + i );
            }
            return resultado;
        }

        /// <summary>
        /// Same algorithm as SortAndDropDuplicatesInt32, applied to long values, with the same
        /// in-place sort and the same return rules.
        /// </summary>
        public static long[] SortAndDropDuplicatesInt64( long[] arr )
        {
            if( arr.Length <= 1 )
            {
                return arr;
            }
            Array.Sort<long>( arr, 0, arr.Length );
            int distintos = 1;
            for( int c = 1; c < arr.Length; c++ )
            {
                if( arr[c] != arr[c - 1] )
                {
                    distintos++;
                }
            }
            if( distintos == arr.Length )
            {
                return arr;
            }
            long[] resultado = new long[distintos];
            resultado[0] = arr[0];
            int i = 0;
            for( int n = 1; n < arr.Length; n++ )
            {
                if( resultado[i] != arr[n] )
                {
                    i = i + 1;
                    resultado[i] = arr[n];
                }
            }
            if( i + 1 != distintos )
            {
                throw new Exception( Internal.StringTable.di( 46575 ) + arr.Length + Internal.StringTable.di( 46688 ) + i );
            }
            return resultado;
        }

        /// <summary>
        /// Copies one column of every row into a long array, keeping row order.
        /// </summary>
        public static long[] ArrayFromDataRowsValue( DataTable dt, string columnName )
        {
            long[] valores = new long[dt.Rows.Count];
            // IndexOf returns -1 for a missing column, and indexing a row with -1 then throws.
            int indice = dt.Columns.IndexOf( columnName );
            for( int e = 0; e < dt.Rows.Count; e++ )
            {
                // Convert.ToInt64 throws InvalidCastException for DBNull, so every row needs a
                // value in this column.
                valores[e] = Convert.ToInt64( dt.Rows[e][indice] );
            }
            return valores;
        }

        /// <summary>
        /// Returns one complete statement per chunk of keys: preStatement, the key condition, and
        /// postStatement, joined by a string-table fragment. A null key array returns null, and an
        /// empty key array returns an empty array.
        /// </summary>
        public static string[] GetSqlsWithBetweenStatement( string preStatement, string postStatement, string keyColumnName, long[] claves, int numKeysEachStatement )
        {
            if( claves == null )
            {
                return null;
            }
            // A chunk size below 1 falls back to 100 keys per statement.
            if( numKeysEachStatement < 1 )
            {
                numKeysEachStatement = 100;
            }
            // GetBetweenStatements returns null when no chunk was built, which happens for an
            // empty key array. That case is turned into an empty array here.
            string[] sentencias = GetBetweenStatements( keyColumnName, claves, numKeysEachStatement );
            if( sentencias == null )
            {
                return new string[0];
            }
            for( int c = 0; c < sentencias.Length; c++ )
            {
                sentencias[c] = preStatement + Internal.StringTable.di( 2289 ) + sentencias[c] + Internal.StringTable.di( 2289 ) + postStatement;
            }
            return sentencias;
        }

        /// <summary>
        /// Removes duplicate keys, then cuts the sorted distinct keys into consecutive chunks of
        /// numKeysEachStatement and turns each chunk into a condition through BuildIdRangeClause.
        /// numKeysEachStatement must be at least 1, which GetSqlsWithBetweenStatement ensures
        /// before calling.
        /// </summary>
        public static string[] GetBetweenStatements( string columnName, long[] oidsIn, int numKeysEachStatement )
        {
            // Duplicates are removed before chunking, so each chunk holds distinct keys. The
            // caller's oidsIn array is left sorted.
            long[] oids = SortAndDropDuplicatesInt64( oidsIn );
            ArrayList lista = new ArrayList();
            // Example: 250 distinct keys with a chunk size of 100 give chunks of 100, 100 and 50.
            // The last chunk's size is trimmed by the check below.
            for( int e = 0; e < oids.Length; e += numKeysEachStatement )
            {
                int cantidad = numKeysEachStatement;
                if( e + numKeysEachStatement > oids.Length )
                {
                    cantidad = oids.Length - e;
                }
                long[] bloque = new long[cantidad];
                Array.Copy( oids, e, bloque, 0, cantidad );
                // Each chunk is sorted and non-empty, so BuildIdRangeClause returns text here and
                // never null.
                string sentencia = BuildIdRangeClause( columnName, bloque );
                lista.Add( sentencia );
            }
            if( lista.Count > 0 )
            {
                string[] resultado = new string[lista.Count];
                for( int v = 0; v < lista.Count; v++ )
                {
                    resultado[v] = (string)lista[v];
                }
                return resultado;
            }
            // null means no keys were supplied, not that building failed.
            return null;
        }

        /// <summary>
        /// Writes two bounded fragments. The second upper bound is desde + cantidad, computed as a
        /// long, so desde 200 and cantidad 50 give the bounds 200 and 250.
        /// </summary>
        internal String BuildPagingClause( int inicio, int fin, long desde, int cantidad )
        {
            StringBuilder strBuilder = new StringBuilder( 1000 );
            long hasta = desde + cantidad;
            strBuilder.Append( Internal.StringTable.di( 80505 ) + inicio.ToString() + Internal.StringTable.di( 30091 ) + fin.ToString() );
            strBuilder.Append( Internal.StringTable.di( 80546 ) + desde.ToString() + Internal.StringTable.di( 30091 ) + hasta.ToString() );
            return strBuilder.ToString();
        }

        /// <summary>
        /// Writes one entry for every value in every list, in the sorted key order of the
        /// SortedList, and wraps all entries in fixed fragments. Example: {"A": [1,2], "B": [3]}
        /// gives entries A/1, A/2, B/3. An empty SortedList returns "".
        /// </summary>
        internal String BuildKeyValueList( SortedList valores )
        {
            if( valores.Count == 0 )
            {
                return "";
            }
            bool primero = true;
            StringBuilder strBuilder = new StringBuilder( 1000 );
            strBuilder.Append( Internal.StringTable.di( 5134 ) );
            IDictionaryEnumerator enumerador = valores.GetEnumerator();
            while( enumerador.MoveNext() )
            {
                // Keys must be strings and values must be ArrayList. Any other type throws
                // InvalidCastException at these casts.
                String clave = (String)enumerador.Key;
                ArrayList lista = (ArrayList)enumerador.Value;
                // A key with an empty list adds nothing. If every list is empty, only the opening
                // and closing fragments are returned.
                for( int s = 0; s < lista.Count; s++ )
                {
                    String valor = lista[s].ToString();
                    // primero is shared across all keys, so the separator goes before every entry
                    // except the very first one.
                    if( !primero )
                    {
                        strBuilder.Append( Internal.StringTable.di( 30102 ) );
                    }
                    strBuilder.Append( Internal.StringTable.di( 80587 ) );
                    strBuilder.Append( Internal.StringTable.di( 34 ) );
                    strBuilder.Append( Internal.StringTable.di( 21868 ) );
                    strBuilder.Append( clave );
                    strBuilder.Append( Internal.StringTable.di( 2167 ) );
                    strBuilder.Append( Internal.StringTable.di( 30091 ) );
                    strBuilder.Append( Internal.StringTable.di( 80594 ) );
                    strBuilder.Append( Internal.StringTable.di( 56 ) );
                    strBuilder.Append( Internal.StringTable.di( 21868 ) );
                    strBuilder.Append( valor );
                    strBuilder.Append( Internal.StringTable.di( 71947 ) );
                    primero = false;
                }
            }
            // Closes the fragment opened before the loop.
            strBuilder.Append( Internal.StringTable.di( 2167 ) );
            return strBuilder.ToString();
        }

        /// <summary>
        /// Writes the same entries as BuildKeyValueList, optionally adds a fixed extra fragment,
        /// and then appends the date window.
        /// </summary>
        internal String BuildKeyValueListWithCount( SortedList valores, Object inputDate, String tipo, String subtipo, bool incluirExtra )
        {
            if( valores.Count == 0 )
            {
                return "";
            }
            bool primero = true;
            StringBuilder strBuilder = new StringBuilder( 1000 );
            strBuilder.Append( Internal.StringTable.di( 5134 ) );
            IDictionaryEnumerator enumerador = valores.GetEnumerator();
            while( enumerador.MoveNext() )
            {
                String clave = (String)enumerador.Key;
                ArrayList lista = (ArrayList)enumerador.Value;
                for( int s = 0; s < lista.Count; s++ )
                {
                    String valor = lista[s].ToString();
                    if( !primero )
                    {
                        strBuilder.Append( Internal.StringTable.di( 30102 ) );
                    }
                    strBuilder.Append( Internal.StringTable.di( 80587 ) );
                    strBuilder.Append( Internal.StringTable.di( 34 ) );
                    strBuilder.Append( Internal.StringTable.di( 21868 ) );
                    strBuilder.Append( clave );
                    strBuilder.Append( Internal.StringTable.di( 2167 ) );
                    strBuilder.Append( Internal.StringTable.di( 30091 ) );
                    strBuilder.Append( Internal.StringTable.di( 80594 ) );
                    strBuilder.Append( Internal.StringTable.di( 56 ) );
                    strBuilder.Append( Internal.StringTable.di( 21868 ) );
                    strBuilder.Append( valor );
                    strBuilder.Append( Internal.StringTable.di( 71947 ) );
                    primero = false;
                }
            }
            // The extra fragment goes inside the closing fragment, after the last entry.
            if( incluirExtra )
            {
                strBuilder.Append( Internal.StringTable.di( 80601 ) );
            }
            strBuilder.Append( Internal.StringTable.di( 2167 ) );
            // valores.Count is above zero at this point, so a present date always gets a leading
            // joiner.
            strBuilder.Append( AppendDateValue( inputDate, valores.Count, tipo, subtipo ) );
            return strBuilder.ToString();
        }

        /// <summary>
        /// Uses exact, case-sensitive checks. "ORACLE" and "SQLSERVER" return their prefix followed
        /// by valor, "ACCESS" returns its prefix without valor, and any other kind returns "".
        /// </summary>
        internal String GetTypePrefix( String valor, String tipo )
        {
            String strPrefijo = "";
            if( tipo == "ORACLE" )
            {
                strPrefijo = Internal.StringTable.di( 13064 );
                strPrefijo += valor;
            }
            if( tipo == "SQLSERVER" )
            {
                strPrefijo = Internal.StringTable.di( 74144 );
                strPrefijo += valor;
            }
            if( tipo == "ACCESS" )
            {
                strPrefijo = Internal.StringTable.di( 80721 );
            }
            return strPrefijo;
        }

        // Adaptar valores para cada DDBB
        internal void AddDateParameter( System.Data.IDbCommand ps, String parametrico, DateTime valor, String tipo )
        {
            // Adds a date parameter using the provider-specific command type that matches tipo.
            // The command must really be of that type, or the cast throws InvalidCastException.
            if( tipo == "ORACLE" )
            {
                Oracle.DataAccess.Client.OracleParameter param;
                // The Oracle parameter is given OracleDbType.Date, the SQL Server parameter
                // SqlDbType.DateTime, and the OleDb parameter OleDbType.Date.
                param = ((Oracle.DataAccess.Client.OracleCommand)ps).Parameters.Add( parametrico, Oracle.DataAccess.Client.OracleDbType.Date );
                param.Value = valor;
                return;
            }

            if( tipo == "SQLSERVER" )
            {
                ((System.Data.SqlClient.SqlCommand)ps).Parameters.Add( parametrico, System.Data.SqlDbType.DateTime ).Value = valor;
                return;
            }

            if (tipo == "ACCESS")
            {
                System.Data.OleDb.OleDbParameter param;
                param = ((System.Data.OleDb.OleDbCommand)ps).Parameters.Add(parametrico, System.Data.OleDb.OleDbType.Date);
                param.Value = valor;
                return;
            }

            // A database kind that is not one of the three names checked above throws.
            throw new Exception( "Con este tipo de DDBB de SERVIDOR" + tipo );
        }

        /// <summary>
        /// Writes a date literal in the form chosen by Tipo and, for one Tipo, by Subtipo. Each
        /// form joins two ToString renderings of the date using format patterns from the string
        /// table. ToString with a pattern follows the current culture for culture-sensitive parts
        /// of the pattern.
        /// </summary>
        public string formateoFecha( DateTime dt, string Tipo, string Subtipo )
        {
            string strFecha = "";
            if( Tipo == Internal.StringTable.di( 80779 ) )
            {
                strFecha = Internal.StringTable.di( 74252 ) + dt.ToString( Internal.StringTable.di( 74216 ) ) + Internal.StringTable.di( 2330 ) + dt.ToString( Internal.StringTable.di( 74235 ) ) + Internal.StringTable.di( 74271 );
            }
            else if( Tipo == Internal.StringTable.di( 80862 ) )
            {
                strFecha = Internal.StringTable.di( 2729 ) + dt.ToString( Internal.StringTable.di( 74216 ) ) + Internal.StringTable.di( 2289 ) + dt.ToString( Internal.StringTable.di( 74235 ) ) + Internal.StringTable.di( 2729 );
            }
            else if( Tipo == Internal.StringTable.di( 80933 ) )
            {
                strFecha = Internal.StringTable.di( 81004 ) + dt.ToString( Internal.StringTable.di( 81025 ) ) + Internal.StringTable.di( 2289 ) + dt.ToString( Internal.StringTable.di( 74235 ) ) + Internal.StringTable.di( 77271 );
            }
            else if( Tipo == Internal.StringTable.di( 48554 ) )
            {
                // For this Tipo, a Subtipo that matches none of the three branches returns ""
                // without any exception.
                if( Subtipo == Internal.StringTable.di( 73698 ) )
                {
                    strFecha = Internal.StringTable.di( 53 ) + dt.ToString( Internal.StringTable.di( 74216 ) ) + Internal.StringTable.di( 2289 ) + dt.ToString( Internal.StringTable.di( 74235 ) ) + Internal.StringTable.di( 53 );
                }
                else if( Subtipo == Internal.StringTable.di( 73728 ) )
                {
                    strFecha = Internal.StringTable.di( 2729 ) + dt.ToString( Internal.StringTable.di( 81046 ) ) + Internal.StringTable.di( 2289 ) + dt.ToString( Internal.StringTable.di( 74235 ) ) + Internal.StringTable.di( 2729 );
                }
                else if( Subtipo == Internal.StringTable.di( 73762 ) )
                {
                    strFecha = Internal.StringTable.di( 74252 ) + dt.ToString( Internal.StringTable.di( 74216 ) ) + Internal.StringTable.di( 2330 ) + dt.ToString( Internal.StringTable.di( 74235 ) ) + Internal.StringTable.di( 74271 );
                }
            }
            else
            {
                // Any Tipo that matches no branch throws, with a translated message that names the
                // value.
                throw new Exception( String.Format( Translator.T( Internal.StringTable.di( 81065 ) ), Tipo ) );
            }
            return strFecha;
        }

        internal void OnBeforeSave( String valor )
        {
        }

        /// <summary>
        /// Finds a provider factory by the namespace of the connection's runtime type, then builds
        /// an adapter whose select command is created from that same connection. Throws when no
        /// factory is known for that namespace.
        /// </summary>
        internal static IDataAdapter CreateDataAdapter( String querySQL, IDbConnection dbConnection )
        {
            // Matching is done by namespace, so any connection class from the same provider
            // namespace finds the same factory.
            DbProviderFactory factory = AdoProviderFactories.GetFactory( dbConnection.GetType().Namespace );
            if( factory == null )
            {
                throw new Exception( String.Format( Internal.StringTable.di( 81126 ), dbConnection.GetType().Name ) );
            }
            DbDataAdapter adapter = factory.CreateDataAdapter();
            // The command comes from dbConnection itself, so the adapter runs on that connection.
            // DbDataAdapter.Fill opens a closed connection and closes it again afterwards.
            adapter.SelectCommand = (DbCommand)dbConnection.CreateCommand();
            adapter.SelectCommand.CommandText = querySQL;
            return adapter;
        }

        /// <summary>
        /// Returns true when the layer row has its cascade column set to true. Otherwise it looks
        /// for a relation of the layer in which the configured levels, taken in sorted order, are
        /// matched by the supplied columns from the first level up to the relation's limit level,
        /// or up to the last level when no limit is set.
        /// </summary>
        internal bool HasCascadeDependency( long idLayer, String[] columnNames, String[] valores, DataSet ds )
        {
            bool bRet = false;
            // The layer row must exist when the flag column is present, because capas[0] is read
            // without checking the array length.
            DataRow[] capas = ds.Tables[Internal.StringTable.di( 195 )].Select( Internal.StringTable.di( 212 ) + idLayer );
            if( ds.Tables[Internal.StringTable.di( 195 )].Columns.Contains( Internal.StringTable.di( 81195 ) ) )
            {
                if( Convert.ToBoolean( capas[0][Internal.StringTable.di( 81195 )] ) )
                {
                    return true;
                }
            }

            DataRow[] relaciones = ds.Tables[Internal.StringTable.di( 6380 )].Select( Internal.StringTable.di( 13273 ) + idLayer.ToString() );
            for( int v = 0; v < relaciones.Length; v++ )
            {
                bool encontrado = false;
                String limite = "";
                // A relation with a limit value that resolves to no level row is skipped
                // completely.
                if( relaciones[v][Internal.StringTable.di( 13382 )] != DBNull.Value )
                {
                    limite = GetLevelValue( relaciones[v][Internal.StringTable.di( 13382 )].ToString(), ds, relaciones[v][Internal.StringTable.di( 6430 )].ToString() );
                    if( limite.Trim() == "" )
                    {
                        continue;
                    }
                }

                // Levels are visited in the string-table sort order, so "first" and "last" below
                // follow that order.
                DataRow[] niveles = ds.Tables[Internal.StringTable.di( 6441 )].Select( Internal.StringTable.di( 13310 ) + relaciones[v][Internal.StringTable.di( 6430 )].ToString(), Internal.StringTable.di( 13339 ) );
                for( int k = 0; k < niveles.Length; k++ )
                {
                    // The walk stops at the first level that no supplied column covers. Later
                    // levels are not checked, so matches must be continuous from the first level.
                    bool coincide = HasMatchingColumn( idLayer, niveles[k][Internal.StringTable.di( 5833 )].ToString(), columnNames, valores, ds.Tables[Internal.StringTable.di( 477 )] );
                    if( !coincide )
                    {
                        break;
                    }
                    // Example: with levels L1, L2, L3 and limit L2, matching L1 and L2 is enough
                    // to return true. If L1 matches but L2 does not, the walk stops and the next
                    // relation is tried. With no limit, limite stays "", so normally every level
                    // up to the last must match.
                    if( niveles[k][Internal.StringTable.di( 5833 )].ToString() == limite )
                    {
                        encontrado = true;
                    }
                    if( k == niveles.Length - 1 )
                    {
                        encontrado = true;
                    }
                    if( encontrado )
                    {
                        bRet = true;
                        break;
                    }
                }
                if( encontrado )
                {
                    bRet = true;
                    break;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Returns the level value of the first level row, in sorted order, that belongs to the
        /// relation and matches valor. Returns "" when valor is empty or no row matches.
        /// </summary>
        private String GetLevelValue( String valor, DataSet ds, String idRelacion )
        {
            String strNivel = "";
            String filtro = "";
            if( valor != "" )
            {
                filtro = Internal.StringTable.di( 13310 ) + idRelacion + Internal.StringTable.di( 81230 ) + valor;
                DataRow[] filas = ds.Tables[Internal.StringTable.di( 6441 )].Select( filtro, Internal.StringTable.di( 13339 ) );
                if( filas != null && filas.Length > 0 )
                {
                    strNivel = filas[0][Internal.StringTable.di( 5833 )].ToString();
                }
            }
            return strNivel;
        }

        /// <summary>
        /// Returns true when any supplied column maps, for this layer, to the given level and has a
        /// non-null value at the same index. valores must be at least as long as columnNames.
        /// </summary>
        private bool HasMatchingColumn( long idLayer, String nivel, String[] columnNames, String[] valores, DataTable dt )
        {
            bool bRet = false;
            for( int s = 0; s < columnNames.Length; s++ )
            {
                // The upper-cased name is written back into the caller's array, so
                // HasCascadeDependency passes already upper-cased names on later calls.
                columnNames[s] = columnNames[s].ToUpper();
                // The column name is concatenated directly into the DataTable.Select filter
                // expression.
                DataRow[] filas = dt.Select( Internal.StringTable.di( 212 ) + idLayer.ToString() + Internal.StringTable.di( 81263 ) + columnNames[s] + Internal.StringTable.di( 2729 ) );
                String strNivel = "";
                if( filas != null && filas.Length > 0 )
                {
                    strNivel = filas[0][Internal.StringTable.di( 9347 )].ToString();
                }
                // Only the first matching row decides the column's level. A column with no
                // matching row gets "", which only equals a level of "".
                if( nivel == strNivel && valores[s] != null )
                {
                    bRet = true;
                    break;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Reads the layer row's state column and returns true for any of three accepted
        /// string-table values, one of them compared after upper-casing. A missing layer row
        /// returns false.
        /// </summary>
        internal bool IsActiveRecord( long idLayer, DataSet ds )
        {
            bool bRet = false;
            String filtro = Internal.StringTable.di( 212 ) + idLayer.ToString();
            DataRow[] filas = ds.Tables[Internal.StringTable.di( 195 )].Select( filtro );
            if( filas.Length > 0 )
            {
                String valor = filas[0][Internal.StringTable.di( 22059 )].ToString();
                if( valor.ToUpper() == Internal.StringTable.di( 14751 ) || valor == Internal.StringTable.di( 14748 ) || valor == Internal.StringTable.di( 54108 ) )
                {
                    bRet = true;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Returns a new table with the same schema that keeps the first occurrence of each row,
        /// comparing only the first numColumnas columns. Example: with numColumnas 1, rows (1,a),
        /// (1,b), (2,c) give (1,a) and (2,c).
        /// </summary>
        internal DataTable DistinctRows( DataTable dt, short numColumnas )
        {
            bool esNueva = false;
            bool distinta;
            // Clone copies the schema only, so the result starts with no rows.
            DataTable dtResultado = dt.Clone();
            if( numColumnas <= 0 )
            {
                // Zero or a negative count means all columns are compared.
                numColumnas = (short)dtResultado.Columns.Count;
            }
            foreach( DataRow fila in dt.Rows )
            {
                esNueva = true;
                int r = 0;
                // Each source row is compared with every row kept so far. The work grows with the
                // square of the row count.
                while( esNueva && r < dtResultado.Rows.Count )
                {
                    distinta = false;
                    for( int s = 0; !distinta && s < numColumnas; s++ )
                    {
                        // Object.Equals is used per cell, so two DBNull cells count as equal,
                        // while values of different boxed types, such as int 1 and long 1, do not.
                        if( !fila[s].Equals( dtResultado.Rows[r][s] ) )
                        {
                            distinta = true;
                        }
                    }
                    if( !distinta )
                    {
                        esNueva = false;
                    }
                    r++;
                }
                if( esNueva )
                {
                    // ItemArray copies the values, so the new row belongs to dtResultado and not
                    // to dt.
                    dtResultado.Rows.Add( fila.ItemArray );
                }
            }
            return dtResultado;
        }

        /// <summary>
        /// Single-column form of SetPrimaryKeyColumns.
        /// </summary>
        internal void SetPrimaryKey( DataTable dt, String columnName )
        {
            String[] columnNames = new String[1];
            columnNames[0] = columnName;
            SetPrimaryKeyColumns( dt, columnNames );
        }

        internal void SetPrimaryKeyColumns( DataTable dt, String[] columnNames )
        {
            DataColumn[] columnas = new DataColumn[columnNames.Length];
            for( int i = 0; i < columnNames.Length; i++ )
            {
                columnas[i] = dt.Columns[columnNames[i]];
            }
            // Setting PrimaryKey makes the DataTable enforce uniqueness on these columns from then
            // on, and it allows Rows.Find by key.
            dt.PrimaryKey = columnas;
        }

        /// <summary>
        /// Runs a fixed query on an open connection and returns true only when the first column of
        /// the first row, read as a string, equals the expected string-table value. An empty result
        /// returns false.
        /// </summary>
        internal static bool CheckConnectionFlag( IDbConnection dbConnection )
        {
            IDataReader dr = null;
            IDbCommand queryCommand = null;
            bool bRet = false;
            try
            {
                String querySQL = Internal.StringTable.di( 81308 );
                queryCommand = dbConnection.CreateCommand();
                queryCommand.CommandText = querySQL;
                dr = queryCommand.ExecuteReader();
                if( dr.Read() && dr[0].ToString() == Internal.StringTable.di( 14748 ) )
                {
                    bRet = true;
                }
            }
            finally
            {
                // The reader is closed and the command disposed even when the query throws. The
                // exception still reaches the caller.
                if( dr != null )
                {
                    dr.Close();
                }
                if( queryCommand != null )
                {
                    queryCommand.Dispose();
                }
            }
            return bRet;
        }

        /// <summary>
        /// Runs a fixed query and returns a detached copy of its first result table, renamed to a
        /// string-table name. Connections whose full type name matches a given string-table value,
        /// ignoring case, get their adapter from DbDataManager; all others use CreateDataAdapter.
        /// </summary>
        internal static DataTable LoadTableFromConnection( IDbConnection dbConnection )
        {
            DataTable dtResultado = null;
            DataSet ds = new DataSet();
            String querySQL = Internal.StringTable.di( 81423 );
            IDataAdapter adapter = null;
            if( dbConnection.GetType().ToString().Equals( Internal.StringTable.di( 80933 ), StringComparison.InvariantCultureIgnoreCase ) )
            {
                DbDataManager manager = DbDataManager.GetDbDataManager( dbConnection );
                adapter = manager.CreateDataAdapter( querySQL );
            }
            else
            {
                adapter = CreateDataAdapter( querySQL, dbConnection );
            }
            adapter.Fill( ds );
            if( ds != null )
            {
                // Copy detaches the table from the local DataSet, so it can be added to another
                // DataSet. Tables[0] throws if the query produced no result table.
                dtResultado = ds.Tables[0].Copy();
                dtResultado.TableName = Internal.StringTable.di( 92 );
            }
            return dtResultado;
        }

        /// <summary>
        /// Returns four bounds that default to {MinValue, MinValue, MaxValue, MaxValue}. They are
        /// replaced only when the first selected row holds a comma-separated value with exactly
        /// four parts. Example: "1,2,3,4" gives {1,2,3,4}, while "1,2,3" leaves the defaults.
        /// </summary>
        internal static int[] ParseBounds( DataTable dt )
        {
            int[] limites = new int[4];
            limites[0] = int.MinValue;
            limites[1] = int.MinValue;
            limites[2] = int.MaxValue;
            limites[3] = int.MaxValue;
            if( dt != null && dt.Rows.Count > 0 )
            {
                DataRow[] filas = dt.Select( Internal.StringTable.di( 81476 ) );
                if( filas != null && filas.Length > 0 )
                {
                    String valor = filas[0][Internal.StringTable.di( 178 )].ToString();
                    String[] partes = valor.Split( new char[] { ',' } );
                    // int.Parse throws FormatException when a part is not a number, so a four-part
                    // value with bad content does not fall back to the defaults.
                    if( partes.Length == 4 )
                    {
                        limites[0] = int.Parse( partes[0] );
                        limites[1] = int.Parse( partes[1] );
                        limites[2] = int.Parse( partes[2] );
                        limites[3] = int.Parse( partes[3] );
                    }
                }
            }
            return limites;
        }

        /// <summary>
        /// Builds a Hashtable keyed by the long key read from each row of dt.
        /// </summary>
        internal static Hashtable BuildKeyHashtable( IDbConnection dbConnection, DataTable dt )
        {
            IDbCommand queryCommand = null;
            Hashtable tabla = new Hashtable();
            for( int v = 0; v < dt.Rows.Count; v++ )
            {
                // long.Parse throws when the key cell is empty or not numeric.
                long clave = long.Parse( dt.Rows[v][Internal.StringTable.di( 715 )].ToString() );
                String nombreTabla = dt.Rows[v][Internal.StringTable.di( 379 )].ToString();
                String querySQL = Internal.StringTable.di( 50058 ) + nombreTabla + Internal.StringTable.di( 81533 );
                queryCommand = dbConnection.CreateCommand();
                queryCommand.CommandText = querySQL;
                try
                {
                    // Hashtable.Add throws ArgumentException when the key is already present.
                    tabla.Add( clave, 63 );
                }
                catch
                {
                    tabla.Add( clave, 1 );
                }
            }
            return tabla;
        }

        /// <summary>
        /// Returns the int stored for the key, or 0 when the key is absent. Stored values must be
        /// boxed ints, because the cast does not convert other types.
        /// </summary>
        internal static int GetCountOrZero( Hashtable tabla, long clave )
        {
            if( tabla.ContainsKey( clave ) )
            {
                return (int)tabla[clave];
            }
            return 0;
        }

        /// <summary>
        /// Recreates dc_type with DBNull as its default value, so every row starts with no flags.
        /// </summary>
        internal static void ResetColumnValues( DataTable dt )
        {
            AddDefaultColumn( dt, DBNull.Value );
        }

        /// <summary>
        /// Removes any existing dc_type column, which discards its values, and adds a fresh one
        /// typed Char with the given default value. A null table is ignored. Existing rows receive
        /// the default value when the column is added.
        /// </summary>
        internal static void AddDefaultColumn( DataTable dt, Object valorDefecto )
        {
            if( dt == null )
            {
                return;
            }
            if( dt.Columns["dc_type"] != null )
            {
                dt.Columns.Remove( "dc_type" );
            }
            DataColumn dcDc_Type = new DataColumn( "dc_type", System.Type.GetType( "System.Char" ) );
            dcDc_Type.DefaultValue = valorDefecto;
            dt.Columns.Add( dcDc_Type );
        }

        internal static void ClearColumnValues( DataTable dt )
        {
            if( dt != null )
            {
                for( int c = 0; c < dt.Rows.Count; c++ )
                {
                    dt.Rows[c]["dc_type"] = DBNull.Value;
                }
            }
        }

        internal static void ClearRowValue( DataRow dr )
        {
            if( dr != null )
            {
                dr["dc_type"] = DBNull.Value;
            }
        }

        /// <summary>
        /// Writes the same flag value into dc_type for every row. The column must already exist, or
        /// the row indexer throws ArgumentException.
        /// </summary>
        internal static void SetColumnValue( DataTable dt, int valor )
        {
            for( int e = 0; e < dt.Rows.Count; e++ )
            {
                dt.Rows[e]["dc_type"] = valor;
            }
        }

        internal static void SetRowValue( DataRow dr, int valor )
        {
            dr["dc_type"] = valor;
        }

        /// <summary>
        /// Combines each row's flags with the mask using bitwise AND. An empty cell acts as if
        /// every bit were set. Example: stored 7 with mask 5 gives 5, and an empty cell with mask 5
        /// also gives 5.
        /// </summary>
        internal static void MaskColumnFlags( DataTable dt, int mascara )
        {
            for( int e = 0; e < dt.Rows.Count; e++ )
            {
                if( dt.Rows[e]["dc_type"] == DBNull.Value )
                {
                    dt.Rows[e]["dc_type"] = mascara;
                }
                else
                {
                    dt.Rows[e]["dc_type"] = Convert.ToInt32( dt.Rows[e]["dc_type"] ) & mascara;
                }
            }
        }

        /// <summary>
        /// Single-row form of MaskColumnFlags, with the same rule for an empty cell.
        /// </summary>
        internal static void MaskRowFlags( DataRow dr, int mascara )
        {
            if( dr["dc_type"] == DBNull.Value )
            {
                dr["dc_type"] = mascara;
                return;
            }
            dr["dc_type"] = Convert.ToInt32( dr["dc_type"] ) & mascara;
        }

        /// <summary>
        /// Returns an empty table named "TableData" with a string name column and two boolean
        /// columns.
        /// </summary>
        public static  System.Data.DataTable DameEstructutaTablaParametros()
        {
            System.Data.DataTable dtAux;
            dtAux = new System.Data.DataTable("TableData");
            dtAux.Columns.Add("nombre", System.Type.GetType("System.String"));
            System.Data.DataColumn nameColumn = dtAux.Columns.Add("esencial", System.Type.GetType("System.Boolean"));
            dtAux.Columns.Add("ascendente", System.Type.GetType("System.Boolean"));
            return dtAux;
        }

        /// <summary>
        /// Returns an empty table named "errors" with string columns id and error and boolean
        /// columns fatal and fila.
        /// </summary>
        public static System.Data.DataTable DameEstructutaTablaErrores()
        {
            System.Data.DataTable dtAux;
            dtAux = new System.Data.DataTable("errors");
            dtAux.Columns.Add("id", System.Type.GetType("System.String"));
            System.Data.DataColumn nameColumn = dtAux.Columns.Add("error", System.Type.GetType("System.String"));
            dtAux.Columns.Add("fatal", System.Type.GetType("System.Boolean"));
            dtAux.Columns.Add("fila", System.Type.GetType("System.Boolean"));
            return dtAux;
        }

        /// <summary>
        /// Returns an empty table named "codelistVersion" with two string columns.
        /// </summary>
        public static System.Data.DataTable DameEstructutaCodelistVersion()
        {
            System.Data.DataTable dtAux;
            dtAux = new System.Data.DataTable("codelistVersion");
            dtAux.Columns.Add("id", System.Type.GetType("System.String"));
            dtAux.Columns.Add("valor", System.Type.GetType("System.String"));
            return dtAux;
        }

        /// <summary>
        /// Makes sure the DataSet holds the three per-layer tables DATA{id}, Errors{id} and
        /// Codelist{id}, each empty. Example: idLayer 12 gives DATA12, Errors12 and Codelist12.
        /// </summary>
        public static void AddEstructuraUpload(ref DataSet ds, long idLayer)
        {
            string strTableName = "";
            strTableName = "DATA" + idLayer.ToString();
            if( ds.Tables[strTableName] == null )
            {
                DataTable data = new DataTable(strTableName);
                DataColumn name = data.Columns.Add( "name", System.Type.GetType( "System.String" ) );
                DataColumn value = data.Columns.Add( "value", System.Type.GetType( "System.String" ) );
                DataColumn codelist = data.Columns.Add( "valor", System.Type.GetType( "System.String" ) );
                DataColumn dc_type = data.Columns.Add( "dc_type", System.Type.GetType( "System.Char" ) );
                ds.Tables.Add( data );
            }
            else
            {
                // An existing table keeps its columns but loses its rows. AcceptChanges then
                // commits the deletions, so no deleted rows remain pending.
                ds.Tables[strTableName].Clear();
                ds.Tables[strTableName].AcceptChanges();
            }

            strTableName = "Errors" + idLayer.ToString();
            if( ds.Tables[strTableName] == null )
            {
                DataTable errors = new DataTable( "Errors" + idLayer.ToString() );
                DataColumn id = errors.Columns.Add( "name", System.Type.GetType( "System.String" ) );
                ds.Tables.Add( errors );
            }
            else
            {
                ds.Tables[strTableName].Clear();
                ds.Tables[strTableName].AcceptChanges();
            }

            strTableName = "Codelist" + idLayer.ToString();
            if (ds.Tables[strTableName] == null)
            {
                DataTable codelistVersion = new DataTable("Codelist" + idLayer.ToString());
                DataColumn id = codelistVersion.Columns.Add("name", System.Type.GetType("System.String"));
                DataColumn dc_type = codelistVersion.Columns.Add("dc_type", System.Type.GetType("System.Char"));
                ds.Tables.Add(codelistVersion);
            }
            else
            {
                ds.Tables[strTableName].Clear();
                ds.Tables[strTableName].AcceptChanges();
            }
        }

        /// <summary>
        /// Only the table named exactly "DATA" is passed on, not the per-layer DATA{id} tables.
        /// </summary>
        public static void AddCampoDc_Type(System.Data.DataSet ds)
        {
            if (ds == null || ds.Tables["DATA"] == null)
                return;
            
            AddCampoDc_Type(ds.Tables["DATA"]);
        }

        public static void AddCampoDc_Type(System.Data.DataTable dt)
        {
        }

        /// <summary>
        /// Returns true when the number of rows in SEG_MSOLICITUD_ESPECIAL whose SOLIC_EXPE equals
        /// the given id is at most 10000. The connection must already be open.
        /// </summary>
        internal Boolean IsCountBelowLimit(String strIdSolicitud,System.Data.IDbConnection dbConnection)
        {
            System.Data.IDbCommand queryCommand;
            String querySQL = "";
            Boolean bRet = false;
            System.Data.IDataReader dr = null;
        
            // The id is passed as a parameter, never joined into the text. GetParameterMarker
            // picks the placeholder style that the connection's provider expects.
            querySQL = "SELECT COUNT(*) FROM SEG_MSOLICITUD_ESPECIAL WHERE  SOLIC_EXPE = " + GetParameterMarker( dbConnection, "pSolicExpe" );
            queryCommand = dbConnection.CreateCommand();
            System.Data.IDbDataParameter param = queryCommand.CreateParameter();
            param.ParameterName = "pSolicExpe";
            param.DbType = System.Data.DbType.String;
            // A null id is sent as DBNull. In SQL, comparing with NULL matches no row, so the
            // count is 0 and the method returns true.
            param.Value = (Object)strIdSolicitud ?? DBNull.Value;
            queryCommand.Parameters.Add( param );
            queryCommand.CommandText = querySQL;
        
            try
            {
                dr = queryCommand.ExecuteReader();
                if(dr.Read())
                {
                    // The limit is inclusive: a count of exactly 10000 still returns true.
                    if(int.Parse(dr[0].ToString()) <= 10000)
                    {
                        bRet = true;
                    }
                }
            }
            catch(System.Exception e)
            {
                // Any failure is rethrown as a plain Exception carrying a fixed prefix and the
                // original message. The original exception type and stack trace are not kept.
                throw new System.Exception("Valida_Seguimiento_Web_4_1_PrevioCGE: "+e.Message);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
                queryCommand.Dispose();
            }

            return bRet;
        }

        private static String GetParameterMarker( System.Data.IDbConnection dbConnection, String nombre )
        {
            if( dbConnection is Oracle.DataAccess.Client.OracleConnection )
            {
                return ":" + nombre;
            }
            if( dbConnection is System.Data.OleDb.OleDbConnection )
            {
                // OleDb binds parameters by position, so the order in which parameters are added
                // must follow the order of the markers in the text.
                return "?";
            }
            return "@" + nombre;
        }
    }
}
