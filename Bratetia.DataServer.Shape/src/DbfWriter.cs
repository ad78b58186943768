/*
 * Writes a dBase III table file from rows. A list of Mapeo entries decides each field's source
 * key, header name, type, width and decimals. The constructor creates or truncates the file. Open
 * writes the header and fills the column definitions that every record write depends on, so it
 * must run before any WriteRecord. Each public WriteRecord overload goes through RowWrapper or
 * Record into one private method, which appends one fixed-width ASCII record. Close then patches
 * the record count into the header and appends the end marker.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;

namespace Bratetia.DataServer.Shape
{
    public class DbfWriter
    {
        /// <summary>
        /// Byte offsets inside the header. CrearCabecera patches the header length at offset 8, and
        /// Close patches the record count at offset 4, once their final values are known.
        /// </summary>
        private static int IX_LON_CABECERA = 8;
        private static int IX_NUM_REGISTROS = 4;
        private enum Padding
        {
            Left = 0,
            Right
        }
        /// <summary>
        /// Source of zero bytes for header padding; 17 is the longest zero run written at once.
        /// </summary>
        private byte[] ceros;
        /// <summary>
        /// Built by CrearCabecera and keyed by Mapeo.Origen. It stays null until Open runs, so
        /// writing a record before Open fails.
        /// </summary>
        private Dictionary<string, DefinicionColumna> definiciones;
        private System.IO.Stream destino;
        private List<Mapeo> mapeos;
        /// <summary>
        /// Incremented once per record; Close stores it as the header's 4-byte record count.
        /// </summary>
        private uint numRegistros;
        /// <summary>
        /// Running total of field bytes appended through the padded-text path, checked against the
        /// 2,000,000,000 limit after each record. The record status byte and the logical-field
        /// bytes are not added to it.
        /// </summary>
        private long bytesWrite;
        /// <summary>
        /// Number format with no group separator and '.' as decimal point, so numeric fields never
        /// carry culture-specific separators when parsed or formatted.
        /// </summary>
        private System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
        /// <summary>
        /// Makes Close idempotent, so the count is patched and the end byte appended only once.
        /// </summary>
        private bool closed = false;


        /// <summary>
        /// FileMode.Create replaces any existing file of that name. The mapping list is kept as
        /// given, and its order fixes both the descriptor order in the header and the field order
        /// in every record.
        /// </summary>
        internal DbfWriter(string dbfFile, List<Mapeo> mapeosCol)
        {
            mapeos=mapeosCol;
            destino = new FileStream(dbfFile, System.IO.FileMode.Create);
            ceros=new byte[17];

            nfi.NumberGroupSeparator = "";
            nfi.NumberDecimalSeparator = ".";
        }

        /// <summary>
        /// Writes the header first, so records appended later start right after the
        /// field-descriptor terminator.
        /// </summary>
        internal void Open()
        {
            CrearCabecera();
            numRegistros=0;
        }

        internal void Close()
        {
            if (closed) return;
            closed = true;

            // The count is only known now, so it is written over the zeros the header left at
            // offset 4. Bytes are reversed on big-endian hosts to keep the little-endian order
            // dBase uses.
            destino.Seek(IX_NUM_REGISTROS, SeekOrigin.Begin);
            byte[] bytesRegistros = BitConverter.GetBytes(numRegistros);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytesRegistros);
            }
            destino.Write(bytesRegistros, 0, 4);
            // Returns to the end of the stream before appending 0x1A, the dBase end-of-file byte,
            // after the last record.
            destino.Seek(0, SeekOrigin.End);
            destino.WriteByte(0x1A);
            destino.Close();
        }
        /// <summary>
        /// Rows are written in table order, each through the DataRow overload.
        /// </summary>
        internal void WriteRecords(DataTable registros)
        {
            foreach (DataRow registro in registros.Rows)
                WriteRecord(registro);
        }
        /// <summary>
        /// RowWrapper exposes the row as a dictionary, so DataRows and plain dictionaries share the
        /// same record writer.
        /// </summary>
        internal void WriteRecord(DataRow registro)
        {
            RowWrapper wrapper = new RowWrapper(registro);

            WriteRecord(wrapper);
        }

        internal void WriteRecord(IDictionary<string,object> registro)
        {
            Record record = new Record(registro);

            WriteRecord(record);
        }

        /// <summary>
        /// Appends one record: a status byte, then each mapped field in mapping order. Each field
        /// is read by its Origen key, then cut or padded to exactly Maxlen ASCII characters, so
        /// every record matches the record length stored in the header.
        /// </summary>
        private void WriteRecord(Record registro)
        {
            Padding pad = Padding.Left;
            string valor = string.Empty;
            string keyColSrc;
            Encoding ENC_ASCII = Encoding.ASCII;
            Encoding ENC_UNICODE = Encoding.Unicode;
            Encoding ENC_DEFAULT = Encoding.Default;
            Encoding ENC_UTF8 = Encoding.UTF8;
            Encoding ENC_LATIN1 = Encoding.GetEncoding("ISO-8859-1");


            // 0x20, a space, is the status byte of a record not marked deleted; it is the extra
            // byte counted in longRecord.
            destino.WriteByte(0x20);
            bool appendDato = true;
            int i = 0;
            for (i = 0; i< mapeos.Count; i++)
            {
                keyColSrc = mapeos[i].Origen;
                pad = Padding.Left;
                appendDato = true;
                // In each branch, null and DBNull become an empty string, which the padding step
                // later turns into Maxlen spaces.
                switch (definiciones[keyColSrc].Tipo)
                {
                    case 'I':
                        if (registro[keyColSrc] == null || registro[keyColSrc] == DBNull.Value )
                            valor = "";
                        else
                        {
                            valor = registro[keyColSrc].ToString();
                            valor = valor.Substring(0, Math.Min(valor.Length, definiciones[keyColSrc].Maxlen));
                        }
                        break;
                    // Commas become dots, so 3,5 from a comma-decimal culture is written as 3.5. A
                    // trailing dot left after cutting to Maxlen is dropped: 12.5 with Maxlen 3
                    // becomes "12." and then "12".
                    case 'O':
                        if (registro[keyColSrc] == null || registro[keyColSrc] == DBNull.Value)
                            valor = "";
                        else
                        {
                            valor = registro[keyColSrc].ToString().Replace(",",".");
                            valor = valor.Substring(0, Math.Min(valor.Length, definiciones[keyColSrc].Maxlen));
                            if (valor.EndsWith("."))
                                valor = valor.Substring(0, valor.Length - 1);
                        }
                        break;
                    case 'N':
                        if (registro[keyColSrc] == null || registro[keyColSrc] == DBNull.Value)
                            valor = "";
                        else
                        {
                            valor = registro[keyColSrc].ToString().Replace(",", ".");
                            valor = valor.Substring(0, Math.Min(valor.Length, definiciones[keyColSrc].Maxlen));
                            byte maxDecimales = (byte) definiciones[keyColSrc].Decimales;
                            int decimales = 0;
                            decimales = maxDecimales;

                            if (decimales > 0)
                            {
                                // With decimals set, the text is parsed with the invariant format
                                // and rewritten with exactly that many decimals, then cut to
                                // Maxlen again. For example, 3.14159265 with 5 decimals becomes
                                // "3.14159" and 2 becomes "2.00000"; with 0 decimals the text is
                                // kept as cut.
                                double valorNumerico = System.Convert.ToDouble(valor, nfi);
 

                                valor = valorNumerico.ToString("N" + decimales, nfi);
                                valor = valor.Substring(0, Math.Min(valor.Length, definiciones[keyColSrc].Maxlen));
                            }
                            
                            if (valor.EndsWith("."))
                                valor = valor.Substring(0, valor.Length - 1);
                        }
                        break;
                    // Logical fields are written directly as one byte, 'T' for true and 'F' for
                    // false or null. They skip the padding step, matching the width of 1 that
                    // GetLenFromType gives Boolean.
                    case 'L':
                        appendDato = false;
                        if (registro[keyColSrc] == null || registro[keyColSrc] == DBNull.Value)
                            destino.WriteByte(0x46);
                        else
                            if (Convert.ToBoolean(registro[keyColSrc]))
                                destino.WriteByte(0x54);
                            else
                                destino.WriteByte(0x46);
                        break;
                    // Date fields are right-aligned like numbers, so a null date becomes Maxlen
                    // spaces.
                    case 'D':
                        if (registro[keyColSrc] == null || registro[keyColSrc] == DBNull.Value)
                        {
                            valor = "";
                        }
                        else
                        {
                            try
                            {
                                
                                System.DateTime dt = Convert.ToDateTime(registro[keyColSrc]);

                                // Writes yyyyMMdd with the month and day padded to two digits, for
                                // example month 3 becomes "03". A value that does not convert to a
                                // date is written as its plain text, cut to the field width.
                                valor = dt.Year+"" + dt.Month.ToString().PadLeft(2,'0') + dt.Day.ToString().PadLeft(2, '0');
                                
                            }
                            catch (Exception ex) { valor = registro[keyColSrc].ToString(); valor = valor.Substring(0, Math.Min(valor.Length, definiciones[keyColSrc].Maxlen)); }
                        }
                        break;
                    default:
                        // Character and any other type: the text is left-aligned and filled with
                        // spaces on the right. A DateTime source here is the long-date case and is
                        // formatted as the 19-character dd/MM/yyyy HH:mm:ss, which fills the width
                        // GetLenFromType gives with LongDate.
                        pad = Padding.Right;
                        if (registro[keyColSrc] == null || registro[keyColSrc] == DBNull.Value)
                            valor = "";
                        else
                        {
                            if (mapeos[i].DataType == "System.DateTime")
                            {
                                pad = Padding.Left;
                                valor = Convert.ToDateTime(registro[keyColSrc]).ToString("dd/MM/yyyy HH:mm:ss");
                            }
                            else
                                valor = registro.GetStringFormattedValue(keyColSrc);

                            valor = valor.Substring(0, Math.Min(valor.Length, definiciones[keyColSrc].Maxlen));

                        }
                        break;
                }

                // Left padding right-aligns numbers and dates; right padding left-aligns text.
                // Either way the value ends up exactly Maxlen characters long, because it was
                // already cut to Maxlen.
                if (appendDato)
                {
                    switch(pad)
                    {
                        case Padding.Right:
                            valor = valor.PadRight(definiciones[keyColSrc].Maxlen);
                            break;
                        case Padding.Left:
                            valor = valor.PadLeft(definiciones[keyColSrc].Maxlen);
                            break;
                    }
                    // ASCII gives one byte per character, so the byte count equals Maxlen.
                    // Characters outside ASCII come out as '?'.
                    byte[] datosBytes = ENC_ASCII.GetBytes(valor);
                    destino.Write(datosBytes, 0, datosBytes.Length);
                    bytesWrite += datosBytes.Length;
                }
            }

            // The check runs after the record's bytes are written, so a record that crosses the
            // limit stays in the stream but is not added to numRegistros.
            if (bytesWrite > 2000000000)
                throw new OverflowException("Se alcanzo el límite de tamaño de un fichero shape. No se puede continuar.\nHaga una selección más pequeña para poder exportar los datos");

            numRegistros++;
        }

        /// <summary>
        /// Reports whether Convert.ToByte accepts the character, that is, whether its code is 0 to
        /// 255.
        /// </summary>
        private bool tryConvert(char c)
        {
            try
            {
                Byte val = Convert.ToByte(c);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds definiciones from the mappings, then writes the 32-byte file header, one 32-byte
        /// descriptor per field and the 0x0D terminator, and finally patches the header length at
        /// offset 8. Example: Int32, String and Boolean fields with default widths give a record
        /// length of 1+11+253+1 = 266 and a header length of 32+3*32+1 = 129.
        /// </summary>
        private void CrearCabecera()
        {
            char tipo;
            ushort longitud;
            ushort decimales;
            string keyColSrc;
            string valorDestino;

            ushort longRecord = 1; // Contamos el byte que contiene el asterisco de borrado
            definiciones = new Dictionary<string, DefinicionColumna>();

            string tipo_s;
            for (int i = 0; i < mapeos.Count; i++)
            {
                tipo_s = mapeos[i].DataType.ToString();
                // An explicit DbfType, LenCampo or Decimales wins over the value derived from
                // DataType. DataType must be a full .NET type name such as System.Int32 to match
                // the defaults.
                tipo = (mapeos[i].DbfType.HasValue?mapeos[i].DbfType:GetTipoDbfFromType(tipo_s, mapeos[i].LongDate)).Value;
                if (mapeos[i].LenCampo == null)
                    longitud = GetLenFromType(tipo_s,mapeos[i].LongDate);
                else
                    longitud = Convert.ToUInt16(mapeos[i].LenCampo);

                if (mapeos[i].Decimales == null)
                    decimales = GetDecimalesFromType(tipo_s);
                else
                    decimales = Convert.ToUInt16(mapeos[i].Decimales);

                // Dictionary.Add throws on a repeated Origen, so each source key can be mapped
                // only once.
                definiciones.Add(mapeos[i].Origen, new DefinicionColumna(tipo, longitud, decimales));
                longRecord += longitud;
            }

            destino.WriteByte(0x03); //Versión 3 del DBASE III

            DateTime hoy = DateTime.Now;

            destino.WriteByte((byte) (hoy.Year - 1900)); // Año de hoy (desde 1900)
            destino.WriteByte((byte) hoy.Month); // Mes de hoy
            destino.WriteByte((byte) hoy.Day); // Día de hoy

            // These six zeros reserve offsets 4 to 7 for the record count and 8 to 9 for the
            // header length, both patched later.
            destino.Write(ceros, 0, 6); // 6 ceros

            byte[] bytesLongRecord = BitConverter.GetBytes(longRecord);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytesLongRecord);
            }
            // The record length goes at offsets 10 and 11, little-endian.
            destino.Write(bytesLongRecord, 0, 2); // 2 bytes con la longitud del registro

            destino.Write(ceros, 0, 17); // Finalmente la cabecera del fichero tiene 32 bytes

            // Offset 29, followed by zeros at offsets 30 and 31, closes the 32-byte header.
            destino.WriteByte(0x03); // Byte de terminación de la cabecera
            destino.Write(ceros, 0, 2); // 2 bytes que no se usan y se rellenan con ceros

            for (int i = 0; i < mapeos.Count; i++)
            {
                keyColSrc = mapeos[i].Origen;
                valorDestino = mapeos[i].Destino;
                // Destino is cut to its first 10 characters or zero-filled up to 10;
                // Convert.ToByte throws for any character above code 255.
                for (int j = 0; j < 10; j++)
                {
                    // El nombre de la columna debe ocupar 11 bytes, incluido el byte de parada
                    if (j < valorDestino.Length)
                        destino.WriteByte(Convert.ToByte(valorDestino[j]));
                    else
                        destino.WriteByte(0x00);
                }
                destino.WriteByte(0x00); //Byte de final del primer nombre de campo

                destino.WriteByte(Convert.ToByte(definiciones[keyColSrc].Tipo));
                destino.Write(ceros, 0, 4); // 4 Bytes sin uso
                // Width and decimals are stored as one byte each, so a value above 255 keeps only
                // its low 8 bits here.
                destino.WriteByte((byte)definiciones[keyColSrc].Maxlen);
                destino.WriteByte((byte)definiciones[keyColSrc].Decimales);
                // Nullable fields get flag byte 0x02 at descriptor offset 18. In both branches the
                // descriptor totals 32 bytes: 11 name, 1 type, 4 unused, 1 width, 1 decimals and
                // 14 flag and padding.
                if (mapeos[i].AllowNull)
                {
                    
                    destino.WriteByte(0x02);
                    destino.Write(ceros, 0, 13);
                }
                else
                    destino.Write(ceros, 0, 14); // 14 Bytes siguientes sin uso
            }


            destino.WriteByte(0x0D); // Acaba el descriptor de campos

            // The stream length now equals the whole header, 32 + 32 per field + 1, and
            // Convert.ToUInt16 throws if it exceeds 65535. Seeking back to the end lets records
            // follow the terminator.
            bytesLongRecord = BitConverter.GetBytes(Convert.ToUInt16(destino.Length));
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytesLongRecord);
            }
            destino.Seek(IX_LON_CABECERA, SeekOrigin.Begin);
            destino.Write(bytesLongRecord, 0, 2); // 2 bytes con la longitud de la cabecera
            destino.Seek(0,SeekOrigin.End);

        }
        /// <summary>
        /// Maps a .NET type name to a dBase type code, and unlisted names fall back to 'C'. With
        /// longDate a DateTime becomes text, so WriteRecord's default branch can write date and
        /// time, which an 8-character 'D' field cannot hold.
        /// </summary>
        private char GetTipoDbfFromType(string tipo, bool longDate)
        {
            char valor = 'C';
            switch (tipo)
            {
                case "System.Boolean":
                    valor = 'L';             // Tipo "Logical" en DBase
                    break;
                case "System.SByte":
                case "System.Byte":
                case "System.Int16":
                case "System.Int32":
                case "System.UInt16":
                case "System.Single":
                case "System.Double":
                case "System.UInt64":
                case "System.Int64":
                case "System.Decimal":
                case "System.UInt32":
                    valor = 'N';             // Tipo "Numeric" en DBase
                    break;
                case "System.DateTime":
                    if (longDate)
                        valor = 'C';         // DBASE hace un tratamiento muy pobre de las fechas, así que se usa un campo de caracteres
                    else
                        valor = 'D';
                    break;
                case "System.String":
                case "System.Char":
                default:
                    valor = 'C';             // Tipo "Character" en DBase
                    break;
            }

            return valor;
        }

        /// <summary>
        /// Default widths, all below 256 so they fit the descriptor byte. Decimal gets 60, Char
        /// gets 1, and strings and unlisted types get 253.
        /// </summary>
        private ushort GetLenFromType(string tipo, bool longDate)
        {
            ushort valor = 253;
            switch (tipo)
            {
                case "System.Boolean":
                    valor = 1;             // Tipo "Logical" en DBase
                    break;
                case "System.Int16":
                    valor = 6;              // Se toma el valor máximo +1 (para creo el signo)
                    break;
                case "System.UInt16":
                    valor = 5;
                    break;
                case "System.Int32":
                case "System.UInt32":
                    valor = 11;              // Se toma el valor máximo +1 (para creo el signo)
                    break;
                case "System.Byte":
                    valor = 3;              // Se toma el número de dígitos del valor máximo
                    break;
                case "System.Single":
                case "System.Double":
                    valor = 20;              // Se toma el valor máximo+1 para dejar espacio para el punto
                    break;
                case "System.UInt64":
                case "System.Int64":
                    valor = 23;              // Se toma el valor máximo +1 (para creo el signo)
                    break;
                case "System.Decimal":
                    valor = 60;
                    break;
                case "System.DateTime":
                    if (longDate)
                        valor = 19; // El formato usado es "dd/MM/yyyy HH:mm:ss".
                    else
                        valor = 8; // El formato usado es "yyyyMMdd"
                    break;
                case "System.Char":
                    valor = 1; // Un único carácter
                    break;
                case "System.String":
                default:
                    valor = 253;
                    break;
            }

            return valor;
        }

        /// <summary>
        /// Only Single and Double get 5 default decimals, so a Double 2 is written as "2.00000" in
        /// a width-20 field. Every other type gets 0, which leaves the text unformatted.
        /// </summary>
        private ushort GetDecimalesFromType(string tipo)
        {
            ushort valor = 0;
            switch (tipo)
            {
                case "System.Single":
                case "System.Double":
                    valor = 5;              
                    break;
                default:
                    valor = 0;
                    break;
            }

            return valor;

        }

        /// <summary>
        /// Immutable per-field definition built once by CrearCabecera; ToString gives, for example,
        /// "N (20)".
        /// </summary>
        private class DefinicionColumna
        {
            private char tipo;
            private ushort maxlen;
            private ushort decimales;

            public char Tipo { get { return tipo;} }
            public ushort Maxlen { get { return maxlen; } }
            public ushort Decimales { get { return decimales; } }

            public DefinicionColumna(char aTipo, ushort aMaxLen, ushort aDecimales)
            {
                tipo = aTipo;
                maxlen = aMaxLen;
                decimales = aDecimales;
            }

            public override string ToString()
            {
                return tipo + " (" + maxlen.ToString() + ")";
            }
        }
    }

    /// <summary>
    /// One field mapping. Origen is the key read from each record, Destino is the header name (only
    /// its first 10 characters are written), and DataType is a full .NET type name. The nullable
    /// members override the type defaults when set.
    /// </summary>
    public class Mapeo
    {
        private string origen = "";
        private string destino = "";
        private int? lenCampo = null;
        private int? decimales = null;
        private string dataType = "";
        private char? dbfType = null;
        private bool allowNull = false;
        private bool longDate = false;

        public string Origen { get { return origen; } set { origen = value; } }
        public string Destino { get { return destino; } set { destino = value; } }
        /// <summary>
        /// Setting 0 stores null, so CrearCabecera falls back to the type's default width.
        /// </summary>
        public int? LenCampo { get { return lenCampo; } set {
            if (value == 0 && value != null)
                lenCampo = null;
            else
                lenCampo = value; 
        } }
        public int? Decimales { get { return decimales; } set { decimales = value; } }
        public string DataType { get { return dataType; } set { dataType = value; } }
        public char? DbfType { get { return dbfType; } set { dbfType = value; } }
        public bool AllowNull { get { return allowNull; } set { allowNull = value; } }
        public bool LongDate { get { return longDate; } set { longDate = value; } }

        public Mapeo()
        {
        }

        /// <summary>
        /// Assigns the fields directly, bypassing the LenCampo setter, so a Longitud of 0 is kept
        /// as 0. Decimales is always set here, so type-default decimals never apply to mappings
        /// built this way.
        /// </summary>
        public Mapeo(string Origen, string Destino, int Longitud, int Decimales, string DataType)
        {
            origen = Origen;
            destino = Destino;
            lenCampo = Longitud;
            decimales = Decimales;
            dataType = DataType;
        }
    }
}
