// Stand-in for the old NetTopologySuite ShapefileReader (not served): reads the .shp records with
// NetTopologySuite.IO.Esri.Shapefile and hands them out as ZenlaVo geometries.
using System;
using System.IO;
using NetTopologySuite.IO.Esri.Shapefiles.Readers;
using NetTopologySuite.IO.Esri.Shp;
using NetTopologySuite.IO.Esri.Shp.Readers;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.ShapeIO
{
    /// <summary>
    /// Reads the geometries of a .shp in file order. Progress goes by the bytes read.
    /// </summary>
    public class ShapefileReader : IDisposable
    {
        private readonly Stream stream;
        private readonly ShpReader reader;

        public ShapefileReader(string fileName)
        {
            stream = File.OpenRead(fileName);
            // Shapes are read as stored, invalid ones too, as by ShapefileDataReader.
            reader = Shp.OpenRead(stream, new ShapefileReaderOptions { GeometryBuilderMode = GeometryBuilderMode.IgnoreInvalidShapes });
            Header = new ShapefileHeader((ShapeGeometryType)reader.ShapeType);
        }

        /// <summary>
        /// Used by ShapefileDataReader, which reads the records itself and only raises Notify here.
        /// </summary>
        internal ShapefileReader(ShapefileHeader header)
        {
            Header = header;
        }

        public event EventHandler<NotifyEventArgs> Notify;

        public ShapefileHeader Header { get; private set; }

        /// <summary>
        /// The geometry of the current record; null for a null shape.
        /// </summary>
        public IGeometryShape Geometry { get; internal set; }

        protected long CurrentItem { get; set; }

        /// <summary>
        /// False at the end of the file or when a Notify listener cancels.
        /// </summary>
        public bool Read()
        {
            if (!reader.Read())
                return false;
            Geometry = ShapeConverter.ToShape(reader.Geometry);
            CurrentItem++;
            return OnItemRead();
        }

        protected virtual bool OnItemRead()
        {
            return RaiseNotify(stream.Position, stream.Length);
        }

        internal bool RaiseNotify(long currentItem, long maxItems)
        {
            var handler = Notify;
            if (handler == null)
                return true;
            var e = new NotifyEventArgs { Action = NotifyAction.CurrentItem, CurrentItem = currentItem, MaxItems = maxItems };
            handler(this, e);
            return !e.Cancel;
        }

        public void Dispose()
        {
            if (reader != null) reader.Dispose();
            if (stream != null) stream.Dispose();
        }
    }

    /// <summary>
    /// Reader for a .shp with its .shx index: the record count comes from the index, and progress
    /// goes by records.
    /// </summary>
    public class ShapefileReaderEx : ShapefileReader
    {
        private readonly long recordCount;

        public ShapefileReaderEx(string fileName)
            : base(fileName)
        {
            // 100-byte header, then 8 bytes (offset and length) per record.
            recordCount = (new FileInfo(Path.ChangeExtension(fileName, ".shx")).Length - 100) / 8;
        }

        protected override bool OnItemRead()
        {
            return RaiseNotify(CurrentItem, recordCount);
        }
    }
}
