// Stand-in for the old NetTopologySuite ShapefileWriter (not served): writes ZenlaVo geometries to
// a .shp and its .shx with NetTopologySuite.IO.Esri.Shapefile, with no .dbf.
using System;
using System.Collections.Generic;
using System.IO;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Shp.Writers;
using ZenlaVo.Common.Types.Geometry;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace ZenlaVo.Common.ShapeIO
{
    public class ShapefileWriter : IDisposable
    {
        private readonly string fileName;

        /// <param name="fileName">The path without extension.</param>
        public ShapefileWriter(string fileName)
        {
            this.fileName = fileName;
        }

        public event EventHandler<NotifyEventArgs> Notify;

        /// <summary>
        /// Writes one record a shape; no shape, or one of another kind than geometryType, is
        /// written as a null shape. Stops when a Notify listener cancels.
        /// </summary>
        public void Write(IList<IGeometryShape> shapes, GeometryType geometryType)
        {
            // One shape type is chosen for the whole file before either file is created, because
            // each Shp writer is built for a single type.
            ShapeType type = ShapeConverter.GetShapeType(shapes, geometryType);
            // File.Create overwrites any existing .shp and .shx, so each call to Write replaces
            // the earlier output instead of adding to it.
            using (Stream shp = File.Create(fileName + ".shp"))
            using (Stream shx = File.Create(fileName + ".shx"))
            {
                switch (type)
                {
                    case ShapeType.Point:
                    case ShapeType.PointZM:
                        Write(new ShpPointWriter(shp, shx, type), shapes, type);
                        break;
                    case ShapeType.MultiPoint:
                    case ShapeType.MultiPointZM:
                        Write(new ShpMultiPointWriter(shp, shx, type), shapes, type);
                        break;
                    case ShapeType.PolyLine:
                    case ShapeType.PolyLineZM:
                        Write(new ShpPolyLineWriter(shp, shx, type), shapes, type);
                        break;
                    // Every type not listed above, polygon types included, is written with the
                    // polygon writer.
                    default:
                        Write(new ShpPolygonWriter(shp, shx, type), shapes, type);
                        break;
                }
            }
        }

        private void Write<T>(ShpWriter<T> writer, IList<IGeometryShape> shapes, ShapeType type) where T : NtsGeometry
        {
            // The writer is disposed inside the stream blocks of the caller, so it finishes before
            // the .shp and .shx streams are closed.
            using (writer)
            {
                for (int i = 0; i < shapes.Count; i++)
                {
                    // A null returned by ToGeometry passes the cast.
                    writer.Geometry = (T)ShapeConverter.ToGeometry(shapes[i], type);
                    writer.Write();
                    // The record that was just written is kept. Cancelling at the third
                    // notification leaves three records in the files.
                    if (!RaiseNotify(i + 1, shapes.Count))
                        break;
                }
            }
        }

        /// <summary>
        /// The handler is copied to a local first, so a listener removed between the null check and
        /// the call cannot cause a null call. With no listeners the run always continues.
        /// </summary>
        internal bool RaiseNotify(long currentItem, long maxItems)
        {
            var handler = Notify;
            if (handler == null)
                return true;
            var e = new NotifyEventArgs { Action = NotifyAction.CurrentItem, CurrentItem = currentItem, MaxItems = maxItems };
            handler(this, e);
            return !e.Cancel;
        }

        /// <summary>
        /// Nothing to release: the streams and writers are opened and closed within each Write.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
