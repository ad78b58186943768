/*
 * Decodes the shapes stored in cache rows. A DN_GEOM byte buffer becomes a polyline or a polygon;
 * without that column, the DN_X and DN_Y values become a point. Each buffer starts with a
 * precision value that selects how points are read: raw doubles, or integer-encoded points where
 * each point after the first is a delta from the previous one. Every point is divided by
 * Params.FacGeo, and the shape's SRID is chosen from the X of its first point.
 */
using System;
using System.Data;
using System.IO;
using ZenlaVo.Common.Types.Geometry;
using Bratetia;

namespace ZenlaVo.Common.Vector.StdDinaNetCacheVectorSource
{
    internal class Unpacker
    {
        public Unpacker(int peninsulaSrid)
        {
            PeninsulaSrid = peninsulaSrid;
        }

        public int PeninsulaSrid { get; private set; }

        /// <summary>
        /// Starts with srid = PeninsulaSrid, so empty lines and polygons keep that SRID. A geometry
        /// kind other than 2 or 3 leaves the shape null, and null is returned.
        /// </summary>
        public IGeometryShape UnPack(DataRow r)
        {
            IGeometryShape geometryShape = null;
            int srid = PeninsulaSrid;
            if (r.Table.Columns.Contains("DN_GEOM"))
            {
                var buf = (byte[]) r["DN_GEOM"];
                int offset = 0;
                // The first encoded integer is skipped here; the second gives the geometry kind.
                // UnpackDoubleLine and UnpackDoublePolygon then decode the buffer again from
                // offset 0.
                Utils.DecodeInt(buf, ref offset);
                int tipoGeometria = Utils.DecodeInt(buf, ref offset);

                switch (tipoGeometria)
                {
                    case 2: //tipo polilinea
                        var doubleLine = UnpackDoubleLine(buf);
                        if (!doubleLine.IsEmpty)
                        {
                            srid = GetSrid(doubleLine[0].X);
                        }

                        geometryShape = doubleLine;
                        break;
                    case 3: //tipo poligono
                        var doublePolygon = UnpackDoublePolygon(buf);
                        if (!doublePolygon.IsEmpty && !doublePolygon[0].IsEmpty)
                        {
                            // Only the first point of the first ring decides the polygon's SRID.
                            srid = GetSrid(doublePolygon[0][0].X);
                        }

                        geometryShape = doublePolygon;
                        break;
                }
            }
            else
            {
                var doublePoint = GetDoublePoint(Convert.ToDouble(r["DN_X"]), Convert.ToDouble(r["DN_Y"]));
                srid = GetSrid(doublePoint.X);
                geometryShape = doublePoint;
            }

            if (geometryShape != null)
            {
                geometryShape.SRID = srid;
            }


            return geometryShape;
        }

        /// <summary>
        /// A UTM zone of 29 or more from SridInfo.GetUtmZone gives PeninsulaSrid; lower zones give
        /// WGS84.
        /// </summary>
        private int GetSrid(double longitude)
        {
            return SridInfo.GetUtmZone(longitude) >= 29
                       ? PeninsulaSrid
                       : SridInfo.WGS84;
        }

        public static DoublePoint GetDoublePoint(double x, double y)
        {
            // Both coordinates are divided by Params.FacGeo, not by the cache reader's FacGeo.
            return new DoublePoint(x/Params.FacGeo, y/Params.FacGeo);
        }

        public static DoublePolygon UnpackDoublePolygon(byte[] buf)
        {
            int offset = 0;
            GeometryStoragePrecision geometryStoragePrecision;
            int v = 0;
            try
            {
                // If decoding fails, the exception carries v, which is still 0 when the first
                // decode is the one that failed. The enum cast itself does not throw for an
                // undefined value.
                v = Utils.DecodeInt(buf, ref offset);
                geometryStoragePrecision = (GeometryStoragePrecision)v;
            }
            catch
            {
                throw new Exception(string.Format("Versión de compresión ({0}) de la geometría inválida.", v));
            }

            // The skipped total is not checked against the sum of the ring counts.
            Utils.DecodeInt(buf, ref offset); // Cantidad de puntos de la geometria
            int nl = Utils.DecodeInt(buf, ref offset); // cantidad de lineas del poligono
            var doublePolygon = new DoublePolygon();
            // Rings are read one after another from one shared offset, so each ring must end
            // exactly where the next one starts.
            for (int k = 0; k < nl; k++)
            {
                var doubleLine = new DoubleLine();
                ReadPoints(buf, ref offset, geometryStoragePrecision, doubleLine, true);
                doublePolygon.Add(doubleLine);
            }

            return doublePolygon;
        }

        public static DoubleLine UnpackDoubleLine(byte[] buf)
        {
            int offset = 0;
            GeometryStoragePrecision geometryStoragePrecision;
            int v = 0;
            try
            {
                v = Utils.DecodeInt(buf, ref offset);
                geometryStoragePrecision = (GeometryStoragePrecision)v;
            }
            catch
            {
                throw new Exception(string.Format("Versión de compresion ({0}) de la geométria invalida.", v));
            }

            Utils.DecodeInt(buf, ref offset); // Cantidad de puntos de la polilinea
            var doubleLine = new DoubleLine();
            ReadPoints(buf, ref offset, geometryStoragePrecision, doubleLine, false);
            return doubleLine;
        }

        /// <summary>
        /// Reads the point count n, then the points in the given precision. Any other precision
        /// leaves the line empty and the offset where it was.
        /// </summary>
        internal static void ReadPoints(byte[] buf, ref int offset, GeometryStoragePrecision precision, DoubleLine line, bool isRing)
        {
            int n = Utils.DecodeInt(buf, ref offset);
            line.Capacity = n;

            switch (precision)
            {
                case GeometryStoragePrecision.FULLDOUBLEPRECISION:
                    using (var ms = new MemoryStream(buf))
                    {
                        using (var br = new BinaryReader(ms))
                        {
                            // The raw doubles start at the current offset. Writing the position
                            // back afterwards lets the next ring continue from there. Points are
                            // read as X then Y, with no delta decoding and no ring closing.
                            br.BaseStream.Position = offset;
                            for (int k = 0; k < n; k++)
                            {
                                double x = br.ReadDouble();
                                double y = br.ReadDouble();
                                line.Add(GetDoublePoint(x, y));
                            }

                            offset = (int) br.BaseStream.Position;
                        }

                        ms.Close();
                    }
                    break;

                case GeometryStoragePrecision.Int32:
                case GeometryStoragePrecision.Int32Redondeo2D:
                    ReadPoints(buf, ref offset, n, precision, line, isRing);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Expects n of at least 1: the first point is read even when n is 0, and closing a ring
        /// indexes n - 1.
        /// </summary>
        private static void ReadPoints(byte[] buf, ref int offset, int n, GeometryStoragePrecision precision, System.Collections.Generic.IList<DoublePoint> line, bool isRing)
        {
            DoublePoint point;
            // point3 keeps the last unscaled, rounded point, because deltas add to that value and
            // not to the scaled output.
            DoublePoint point3 = point = ReadXPoint(buf, ref offset, precision);
            DoublePoint point2 = GetDoublePoint(point.X, point.Y);
            line.Add(point2);
            
            for (int k = 1; k < n; k++)
            {
                DoublePoint point4 = ReadXPoint(buf, ref offset, precision);
                // For example, a first point (100, 200) and a delta (5, -3) give (105, 197), which
                // is then rounded and divided by Params.FacGeo.
                point = new DoublePoint(point3.X + point4.X, point3.Y + point4.Y);
                // Rounding after each addition keeps floating-point error from building up over
                // long chains of deltas.
                RoundInternal(point, precision);
                point3 = point;
                point2 = GetDoublePoint(point.X, point.Y);
                line.Add(point2);
            }

            // Cerrar el poligono: Se necesita porque el rounding de los puntos puede hacer que este dejen de coincidir
            // y en vez de obtener un poligono obtenemos una polilinea
            if (isRing)
            {
                // Overwrites the last point with the first one, so rounding cannot leave the ring
                // open.
                line[n - 1].X = line[0].X;
                line[n - 1].Y = line[0].Y;
            }
        }

        /// <summary>
        /// Int32 rounds to whole numbers and Int32Redondeo2D to two decimals. Full double precision
        /// and unknown values are left unchanged.
        /// </summary>
        internal static void RoundInternal(DoublePoint point, GeometryStoragePrecision precision)
        {
            switch (precision)
            {
                case GeometryStoragePrecision.FULLDOUBLEPRECISION:
                    break;

                case GeometryStoragePrecision.Int32:
                    point.X = Math.Round(point.X);
                    point.Y = Math.Round(point.Y);
                    break;

                case GeometryStoragePrecision.Int32Redondeo2D:
                    point.X = Math.Round(point.X, 2);
                    point.Y = Math.Round(point.Y, 2);
                    break;

                default:
                    break;
            }
        }

        public static DoublePoint ReadXPoint(byte[] buf, ref int offset, GeometryStoragePrecision geometryStoragePrecision)
        {
            // Int32 points are read as two DecodeInt values and used without scaling.
            if (geometryStoragePrecision == GeometryStoragePrecision.Int32)
            {
                double x = Utils.DecodeInt(buf, ref offset);
                double y = Utils.DecodeInt(buf, ref offset);
                return new DoublePoint(x, y);
            }

            if (geometryStoragePrecision == GeometryStoragePrecision.Int32Redondeo2D)
            {
                // Int32Redondeo2D values are read as Int64 and divided by 100, so a stored 12345
                // becomes 123.45.
                double x = Utils.DecodeInt64(buf, ref offset);
                double y = Utils.DecodeInt64(buf, ref offset);
                return new DoublePoint(Math.Round(x / 100.0, 2), Math.Round(y / 100.0, 2));
            }

            // Full double precision is read in ReadPoints and never reaches here, so any other
            // value throws.
            throw new Exception(string.Format("Versión ({0}) de compresión no soportada", geometryStoragePrecision));
        }
    }
}
