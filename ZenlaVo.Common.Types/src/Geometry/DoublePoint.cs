using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Types.Geometry
{
    /// <summary>
    /// Punto con coordenadas X, Y y, opcionalmente, Z y M
    /// </summary>
    public class DoublePoint : IGeometryShape
    {
        public const string WktType = "POINT";

        private double z;
        private double m;

        #region Constructores
        public DoublePoint()
        {
        }

        public DoublePoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public DoublePoint(int srid)
        {
            SRID = srid;
        }

        public DoublePoint(int srid, double x, double y)
        {
            SRID = srid;
            X = x;
            Y = y;
        }

        /// <summary>
        /// Copia de <paramref name="point"/> (coordenadas, Z y M) con el SRID indicado
        /// </summary>
        public DoublePoint(int srid, DoublePoint point)
        {
            SRID = srid;
            X = point.X;
            Y = point.Y;
            if (point.HasZ) Z = point.Z;
            if (point.HasM) M = point.M;
        }
        #endregion

        #region Propiedades
        public int SRID { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        /// <summary>
        /// Cota; al asignarla el punto pasa a tener Z
        /// </summary>
        public double Z
        {
            get { return z; }
            set
            {
                z = value;
                HasZ = true;
            }
        }

        /// <summary>
        /// Medida; al asignarla el punto pasa a tener M
        /// </summary>
        public double M
        {
            get { return m; }
            set
            {
                m = value;
                HasM = true;
            }
        }

        public bool HasZ { get; set; }

        public bool HasM { get; set; }

        public GeometryType Type
        {
            get { return GeometryType.Point; }
        }

        public DoubleBox Box
        {
            get { return new DoubleBox(X, Y, X, Y); }
        }

        public bool IsEmpty
        {
            get { return false; }
        }

        public int ShapeCount
        {
            get { return 1; }
        }

        public int NumPoints
        {
            get { return 1; }
        }

        public int CoordDimension
        {
            get { return 2 + (HasZ ? 1 : 0) + (HasM ? 1 : 0); }
        }
        #endregion

        #region Métodos
        public static double Distance(DoublePoint p1, DoublePoint p2)
        {
            return Math.Sqrt(Distance2(p1, p2));
        }

        /// <summary>
        /// Cuadrado de la distancia entre los puntos (para comparar distancias sin raíz)
        /// </summary>
        public static double Distance2(DoublePoint p1, DoublePoint p2)
        {
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;
            return dx * dx + dy * dy;
        }

        public double[] ToArray()
        {
            return HasZ ? new[] { X, Y, Z } : new[] { X, Y };
        }

        public List<IGeometryShape> GetShapes()
        {
            return new List<IGeometryShape> { this };
        }

        public IGeometryShape Clone()
        {
            return new DoublePoint(SRID, this);
        }

        public void ChangeSRID(IGeoTrf geoTrf)
        {
            if (geoTrf == null || SRID == geoTrf.ToSRID)
            {
                return;
            }
            if (SRID != geoTrf.FromSRID)
            {
                throw new ArgumentException(DoublePolygon.MSG_SRIDMismatch);
            }
            ChangeSridEx(geoTrf);
        }

        /// <summary>
        /// Transforma el punto en su sitio, sin comprobar su SRID
        /// </summary>
        public void ChangeSridEx(IGeoTrf geoTrf)
        {
            DoublePoint p = geoTrf.Trf(this);
            X = p.X;
            Y = p.Y;
            SRID = geoTrf.ToSRID;
        }

        /// <summary>
        /// Un punto no puede quedarse sin su único punto
        /// </summary>
        public bool DeletePoint(DoublePoint delPoint)
        {
            return false;
        }

        public List<DoublePoint> GetPoints()
        {
            return new List<DoublePoint> { this };
        }

        public bool DropDuplicatePoints(double tol)
        {
            return false;
        }

        public bool DropDuplicateSegment()
        {
            return false;
        }
        #endregion

        #region "As...(), ToWKT() & FromWKT()"
        /// <summary>
        /// Coordenadas separadas por espacios: "X Y [Z] [M]"
        /// </summary>
        public string AsText()
        {
            return string.Join(" ", Coordinates().Select(c => c.ToString("R", CultureInfo.InvariantCulture)));
        }

        public string AsText(int precision)
        {
            return AsText(precision, "");
        }

        /// <summary>
        /// Coordenadas redondeadas a <paramref name="precision"/> decimales y escritas con
        /// <paramref name="format"/> (vacío: sin formato)
        /// </summary>
        public string AsText(int precision, string format)
        {
            return string.Join(" ", Coordinates().Select(c => Math.Round(c, precision).ToString(format, CultureInfo.InvariantCulture)));
        }

        private IEnumerable<double> Coordinates()
        {
            yield return X;
            yield return Y;
            if (HasZ) yield return Z;
            if (HasM) yield return M;
        }

        public string ToWKT()
        {
            return GetWktType(WktType, CoordDimension, HasM) + "(" + AsText() + ")";
        }

        public string ToWKT(int precision)
        {
            return GetWktType(WktType, CoordDimension, HasM) + "(" + AsText(precision) + ")";
        }

        /// <summary>
        /// Nombre WKT del tipo con su sufijo de dimensión: "POINT", "POINT Z", "POINT M" o "POINT ZM"
        /// </summary>
        public static string GetWktType(string wktType, int coordDimension, bool hasM)
        {
            if (coordDimension >= 4)
                return wktType + " ZM";
            if (coordDimension == 3)
                return wktType + (hasM ? " M" : " Z");
            return wktType;
        }

        /// <summary>
        /// Lee "POINT [Z|M|ZM] (x y ...)", "(x y ...)" o "x y ...". Con tres coordenadas y sufijo M
        /// la tercera es M; si no, es Z.
        /// </summary>
        public static DoublePoint FromWKT(string wktPoint)
        {
            var text = wktPoint.ToUpper().Trim();
            if (text.StartsWith(WktType))
                text = text.Substring(WktType.Length).Trim();
            bool onlyM = false;
            if (text.StartsWith("ZM"))
                text = text.Substring(2);
            else if (text.StartsWith("Z"))
                text = text.Substring(1);
            else if (text.StartsWith("M"))
            {
                onlyM = true;
                text = text.Substring(1);
            }
            text = text.Trim().Trim('(', ')').Trim();

            var point = new DoublePoint();
            if (text == "EMPTY" || text.Length == 0)
                return point;

            var values = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                             .Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            point.X = values[0];
            point.Y = values[1];
            if (values.Length == 3)
            {
                if (onlyM) point.M = values[2];
                else point.Z = values[2];
            }
            else if (values.Length >= 4)
            {
                point.Z = values[2];
                point.M = values[3];
            }
            return point;
        }
        #endregion

        #region Igualdad
        /// <summary>
        /// Iguales si lo son X, Y y Z (cuando alguno la tiene); el SRID no cuenta
        /// </summary>
        public bool Equals(DoublePoint point)
        {
            if (point == null)
                return false;
            if (ReferenceEquals(this, point))
                return true;
            if (X != point.X || Y != point.Y)
                return false;
            if (HasZ || point.HasZ)
                return HasZ == point.HasZ && Z == point.Z;
            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DoublePoint);
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397);
        }
        #endregion

        public override string ToString()
        {
            return AsText();
        }
    }
}
