// Stand-in for the ArcView shape file library: the .dbf beside a .shp is read record by record
// (DbfReader of NetTopologySuite.IO.Esri.Shapefile); the fields hold the values of the record loaded.
// Text is read in the code page the file names (.cpg or header language driver), else in the
// Windows code page 1252, as the ArcView library read it.
using System;
using System.Collections;
using System.IO;
using System.Text;
using NetTopologySuite.Features;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;

namespace ArcViewShapeFileDLLNET
{
    public class ShapeFiles
    {
        public enum eReadMode { None = 0, ReadInMemory = 1 }
        public enum eNew { CreateNew, Attach }
        public enum eShapeType { Null = 0, Point = 1, PolyLine = 3, Polygon = 5 }
        public enum DBFType
        {
            DBFType_Character, DBFType_Date, DBFType_Number, DBFType_Float, DBFType_Logical,
            DBFType_OLE, DBFType_Currency, DBFType_Integer, DBFType_DoubleFloat
        }

        private string dbfFile;
        private DbfReader reader;
        private int position;
        private readonly ShapeFieldCollection shapeFields = new ShapeFieldCollection();

        /// <summary>With ReadInMemory, MoveNext also loads the record it moves to.</summary>
        public eReadMode ReadDataOnMove { get; set; }

        /// <summary>The fields of the .dbf, numbered from 1.</summary>
        public ShapeFieldCollection ShapeFields
        {
            get { return shapeFields; }
        }

        public int RecordCount { get; private set; }

        /// <summary>Reads the fields and the record count of the .dbf beside the shape file (an
        /// empty or missing .dbf has none).</summary>
        public void OpenShape(string shapeFile, eNew mode, eShapeType shapeType)
        {
            dbfFile = Path.ChangeExtension(shapeFile, ".dbf");
            shapeFields.Clear();
            RecordCount = 0;
            OpenDbf();
            if (reader != null)
            {
                foreach (DbfField field in reader.Fields)
                    shapeFields.Add(new ShapeField(field.Name, TypeOf(field.FieldType)));
                RecordCount = reader.RecordCount;
            }
        }

        /// <summary>Opens the .dbf again, at its first record.</summary>
        public void OpenDbf()
        {
            CloseDbf();
            position = 0;
            if (File.Exists(dbfFile) && new FileInfo(dbfFile).Length > 0)
                reader = new DbfReader(dbfFile, GetEncoding(dbfFile));
        }

        public void CloseDbf()
        {
            if (reader != null)
                reader.Dispose();
            reader = null;
        }

        /// <summary>Puts the values of the current record in the fields.</summary>
        public void LoadDBFData()
        {
            if (reader == null || position >= RecordCount)
                return;
            IAttributesTable values = reader.ReadEntry(position);
            foreach (ShapeField field in shapeFields)
                field.Value = values[field.FieldName];
        }

        public void MoveNext()
        {
            position++;
            if (ReadDataOnMove == eReadMode.ReadInMemory)
                LoadDBFData();
        }

        /// <summary>Null when the file names its code page, for the reader to read it; the
        /// drivers 0x03 and 0x57 name the Windows one.</summary>
        private static Encoding GetEncoding(string dbfFile)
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

        private static DBFType TypeOf(DbfType type)
        {
            switch (type)
            {
                case DbfType.Character: return DBFType.DBFType_Character;
                case DbfType.Date: return DBFType.DBFType_Date;
                case DbfType.Float: return DBFType.DBFType_Float;
                case DbfType.Logical: return DBFType.DBFType_Logical;
                default: return DBFType.DBFType_Number;
            }
        }
    }

    public class ShapeFilesFast : ShapeFiles
    {
    }

    public class ShapeField
    {
        public ShapeField(string fieldName, ShapeFiles.DBFType fieldType)
        {
            FieldName = fieldName;
            FieldType = fieldType;
        }

        public string FieldName { get; private set; }
        public ShapeFiles.DBFType FieldType { get; private set; }
        /// <summary>The value in the record loaded last, null before any.</summary>
        public object Value { get; set; }
    }

    public class ShapeFieldCollection : CollectionBase
    {
        /// <summary>Fields are numbered from 1.</summary>
        public ShapeField this[long index]
        {
            get { return (ShapeField)List[(int)index - 1]; }
        }

        internal void Add(ShapeField field)
        {
            List.Add(field);
        }
    }
}
