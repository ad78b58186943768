// Stand-in for the old NetTopologySuite DbaseFileHeader and DbaseFieldDescriptor (not served):
// the .dbf columns, handed on to the fields of NetTopologySuite.IO.Esri.Shapefile.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NetTopologySuite.IO.Esri.Dbf.Fields;

namespace ZenlaVo.Common.ShapeIO.Dbase
{
    public class DbaseFieldDescriptor
    {
        public string Name { get; set; }

        public Type Type { get; set; }

        public int Length { get; set; }

        public int DecimalCount { get; set; }

        /// <summary>
        /// The package takes names of at most 10 characters and no decimal type; a type it has no
        /// field for is written as text. A field with a Length keeps its width and decimals.
        /// </summary>
        internal DbfField ToDbfField()
        {
            string name = Name.Length > 10 ? Name.Substring(0, 10) : Name;
            // The package numbers the empty values of a field named "Id" (any case); with a NUL
            // after it, as the header pads names anyway, the values are written as given.
            if (name.Equals("Id", StringComparison.OrdinalIgnoreCase))
                name += "\0";
            if (Length > 0)
            {
                if (Type == typeof(string)) return new DbfCharacterField(name, Length);
                if (Type == typeof(int)) return new DbfNumericInt32Field(name, Length);
                if (Type == typeof(long)) return new DbfNumericInt64Field(name, Length);
                if (Type == typeof(double)) return new DbfNumericDoubleField(name, Length, DecimalCount);
                if (Type == typeof(decimal)) return new DbfNumericDecimalField(name, Length, DecimalCount);
            }
            if (Type == typeof(decimal))
                return new DbfNumericDoubleField(name);
            try
            {
                return DbfField.Create(name, Type);
            }
            catch (ArgumentException)
            {
                return new DbfCharacterField(name, 254);
            }
        }

        internal static Type GetType(DbfField field)
        {
            if (field is DbfLogicalField) return typeof(bool);
            if (field is DbfDateField) return typeof(DateTime);
            if (field is DbfNumericInt32Field) return typeof(int);
            if (field is DbfNumericInt64Field) return typeof(long);
            if (field is DbfNumericDecimalField) return typeof(decimal);
            if (field is DbfNumericDoubleField || field is DbfFloatField) return typeof(double);
            return typeof(string);
        }
    }

    public class DbaseFileHeader
    {
        /// <summary>
        /// The header of a .dbf to write: one column a name, with the type of the same position.
        /// </summary>
        public DbaseFileHeader(IList<string> columns, IList<Type> types, int numRecords)
        {
            Fields = columns.Select((name, i) => new DbaseFieldDescriptor { Name = name, Type = types[i] }).ToArray();
            NumRecords = numRecords;
        }

        internal DbaseFileHeader(DbfFieldCollection fields, int numRecords)
        {
            Fields = fields.Select(f => new DbaseFieldDescriptor { Name = f.Name, Type = DbaseFieldDescriptor.GetType(f), Length = f.Length, DecimalCount = f.NumericScale }).ToArray();
            NumRecords = numRecords;
        }

        public DbaseFieldDescriptor[] Fields { get; private set; }

        public int NumRecords { get; private set; }

        /// <summary>
        /// The code page of a .dbf's text: the one the file names (its .cpg or its header's
        /// language driver), given as null for the package to read it, or else the Windows code
        /// page 1252, as the old reader and writer took it. The drivers 0x03 and 0x57 name that
        /// code page too (the package takes them as the system's).
        /// </summary>
        internal static Encoding GetEncoding(string dbfFile)
        {
            if (File.Exists(Path.ChangeExtension(dbfFile, ".cpg")))
                return null;
            using (FileStream stream = File.OpenRead(dbfFile))
            {
                stream.Position = 29;
                int driver = stream.ReadByte();
                return driver == 0 || driver == 0x03 || driver == 0x57 ? Encoding.GetEncoding(1252) : null;
            }
        }
    }
}
