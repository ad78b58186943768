// Stand-in for the old NetTopologySuite ShapefileDataWriter (not served): writes ZenlaVo entities,
// geometry and attributes, to a .shp, .shx and .dbf with NetTopologySuite.IO.Esri.Shapefile.
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;
using ZenlaVo.Common.ShapeIO.Dbase;
using ZenlaVo.Common.Types.Geometry;
using EsriWriter = NetTopologySuite.IO.Esri.Shapefiles.Writers.ShapefileWriter;

namespace ZenlaVo.Common.ShapeIO
{
    public class ShapefileDataWriter : IDisposable
    {
        private readonly string fileName;

        /// <param name="fileName">The path without extension.</param>
        public ShapefileDataWriter(string fileName)
        {
            this.fileName = fileName;
            ShapeWriter = new ShapefileWriter(fileName);
        }

        public DbaseFileHeader Header { get; set; }

        /// <summary>
        /// Raises Notify for each entity written.
        /// </summary>
        public ShapefileWriter ShapeWriter { get; private set; }

        /// <summary>
        /// Writes one record an entity. The attribute values at the positions in unsupportedIndex
        /// are left out; the others fill the Header's columns in order.
        /// </summary>
        public void Write(IList<IGeometryEntity> entities, GeometryType geometryType, List<int> unsupportedIndex)
        {
            // A file written over keeps the width and decimals of its fields of the same name and type,
            // and its code page; a new one is written in the Windows code page.
            System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(1252);
            if (System.IO.File.Exists(fileName + ".dbf"))
                using (var dbf = new NetTopologySuite.IO.Esri.Dbf.DbfReader(fileName + ".dbf", DbaseFileHeader.GetEncoding(fileName + ".dbf")))
                {
                    encoding = dbf.Encoding;
                    DbaseFieldDescriptor[] stored = new DbaseFileHeader(dbf.Fields, 0).Fields;
                    foreach (DbaseFieldDescriptor field in Header.Fields.Where(f => f.Length == 0))
                    {
                        DbaseFieldDescriptor read = stored.FirstOrDefault(f => f.Name == field.Name && f.Type == field.Type);
                        if (read != null) { field.Length = read.Length; field.DecimalCount = read.DecimalCount; }
                    }
                }
            ShapeType type = ShapeConverter.GetShapeType(entities.Select(e => e.Shape).ToList(), geometryType);
            var options = new ShapefileWriterOptions(type, Header.Fields.Select(f => f.ToDbfField()).ToArray()) { Encoding = encoding };
            using (EsriWriter writer = Shapefile.OpenWrite(fileName, options))
            {
                for (int i = 0; i < entities.Count; i++)
                {
                    IGeometryEntity entity = entities[i];
                    writer.Geometry = ShapeConverter.ToGeometry(entity.Shape, type);
                    object[] values = (entity.Attributes ?? new object[0]).Where((v, index) => !unsupportedIndex.Contains(index)).ToArray();
                    for (int col = 0; col < writer.Fields.Count; col++)
                    {
                        object value = col < values.Length ? values[col] : null;
                        writer.Fields[col].Value = value == DBNull.Value ? null : value;
                    }
                    writer.Write();
                    if (!ShapeWriter.RaiseNotify(i + 1, entities.Count))
                        break;
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
