// Stand-in for the old NetTopologySuite ShapefileDataReader (not served): reads the .shp records
// and their .dbf rows with NetTopologySuite.IO.Esri.Shapefile.
using System;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Shapefiles.Readers;
using ZenlaVo.Common.ShapeIO.Dbase;
using ZenlaVo.Common.Types.Geometry;
using EsriReader = NetTopologySuite.IO.Esri.Shapefiles.Readers.ShapefileReader;

namespace ZenlaVo.Common.ShapeIO
{
    public class ShapefileDataReader : IDisposable
    {
        private readonly EsriReader reader;
        private long currentItem;

        public ShapefileDataReader(string fileName)
        {
            // Shapes are read as stored, invalid ones too, so that they can be repaired.
            reader = Shapefile.OpenRead(fileName, new ShapefileReaderOptions { GeometryBuilderMode = GeometryBuilderMode.IgnoreInvalidShapes, Encoding = DbaseFileHeader.GetEncoding(System.IO.Path.ChangeExtension(fileName, ".dbf")) });
            ShapeHeader = new ShapefileHeader((ShapeGeometryType)reader.ShapeType);
            DbaseHeader = new DbaseFileHeader(reader.Fields, reader.RecordCount);
            ShpReader = new ShapefileReader(ShapeHeader);
        }

        /// <summary>
        /// Raises Notify for each record this reader reads.
        /// </summary>
        public ShapefileReader ShpReader { get; private set; }

        public ShapefileHeader ShapeHeader { get; private set; }

        public DbaseFileHeader DbaseHeader { get; private set; }

        public IGeometryShape Geometry { get; private set; }

        /// <summary>
        /// False at the end of the file or when a Notify listener of ShpReader cancels.
        /// </summary>
        public bool Read()
        {
            if (!reader.Read())
                return false;
            Geometry = ShapeConverter.ToShape(reader.Geometry);
            ShpReader.Geometry = Geometry;
            currentItem++;
            return ShpReader.RaiseNotify(currentItem, reader.RecordCount);
        }

        /// <summary>
        /// Copies the current row, in .dbf column order, into values; empty values become DBNull.
        /// Returns the number of values copied.
        /// </summary>
        public int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, reader.Fields.Count);
            for (int i = 0; i < count; i++)
            {
                values[i] = reader.Fields[i].Value ?? DBNull.Value;
            }
            return count;
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }

    /// <summary>
    /// Data reader for a shapefile with its .shx index. The records are read in file order as by
    /// ShapefileDataReader; the record count comes from the .dbf.
    /// </summary>
    public class ShapefileDataReaderEx : ShapefileDataReader
    {
        public ShapefileDataReaderEx(string fileName)
            : base(fileName)
        {
        }
    }
}
