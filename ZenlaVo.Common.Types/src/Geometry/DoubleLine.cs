using System;
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Types.Geometry
{
    /// <summary>
    /// Línea: lista ordenada de puntos con un SRID
    /// </summary>
    public class DoubleLine : List<DoublePoint>, IGeometryShape
    {
        public static string MSG_SRIDMismatch = "El SRID es distinto de geoTrf.FromSRID";
        public static string MSG_CantDeletePoint = "No se puede borrar el punto porque la línea sólo tiene dos";

        public const string WktType = "LINESTRING";

        static DoubleLine()
        {
            Helpers.TranslateMessages<DoubleLine>();
        }

        public DoubleLine()
        {
        }

        public DoubleLine(int srid)
        {
            SRID = srid;
        }

        /// <summary>
        /// Línea con los puntos de <paramref name="points"/> (los mismos objetos, no copias)
        /// </summary>
        public DoubleLine(int srid, IEnumerable<DoublePoint> points)
            : this(srid)
        {
            AddRange(points);
        }

        public GeometryType Type
        {
            get { return GeometryType.Line; }
        }

        public int SRID { get; set; }

        /// <summary>
        /// Añade un punto nuevo con el SRID de la línea (inicializador de colección {x, y})
        /// </summary>
        public void Add(double x, double y)
        {
            Add(new DoublePoint(SRID, x, y));
        }

        #region IGeometryShape
        /// <summary>
        /// Caja nueva que envuelve los puntos; null si la línea está vacía
        /// </summary>
        public DoubleBox Box
        {
            get
            {
                DoubleBox box = null;
                foreach (var point in this)
                {
                    if (box == null)
                        box = new DoubleBox(point.X, point.Y, point.X, point.Y);
                    else
                        box.Expand(point);
                }
                return box;
            }
        }

        public bool IsEmpty
        {
            get { return Count == 0; }
        }

        public int ShapeCount
        {
            get { return 1; }
        }

        public int NumPoints
        {
            get { return Count; }
        }

        public int CoordDimension
        {
            get { return Count > 0 ? this.Max(p => p.CoordDimension) : 2; }
        }

        public bool HasM
        {
            get { return this.Any(p => p.HasM); }
        }

        public bool HasZ
        {
            get { return this.Any(p => p.HasZ); }
        }

        public List<IGeometryShape> GetShapes()
        {
            return new List<IGeometryShape> { this };
        }

        /// <summary>
        /// Copia con copias de los puntos
        /// </summary>
        public IGeometryShape Clone()
        {
            return new DoubleLine(SRID, this.Select(p => (DoublePoint)p.Clone()));
        }

        public void ChangeSRID(IGeoTrf geoTrf)
        {
            if (geoTrf == null || SRID == geoTrf.ToSRID)
            {
                return;
            }
            if (SRID != geoTrf.FromSRID)
            {
                throw new ArgumentException(MSG_SRIDMismatch);
            }
            ChangeSridEx(geoTrf);
        }

        /// <summary>
        /// Transforma cada punto en su sitio, sin comprobar el SRID
        /// </summary>
        public void ChangeSridEx(IGeoTrf geoTrf)
        {
            ForEach(point => point.ChangeSridEx(geoTrf));
            SRID = geoTrf.ToSRID;
        }

        /// <summary>
        /// Borra el primer punto igual a <paramref name="delPoint"/>; una línea no puede quedar con
        /// menos de dos puntos
        /// </summary>
        public bool DeletePoint(DoublePoint delPoint)
        {
            int index = IndexOf(delPoint);
            if (index == -1)
            {
                return false;
            }
            if (Count <= 2)
            {
                throw new Exception(MSG_CantDeletePoint);
            }
            RemoveAt(index);
            return true;
        }

        public List<DoublePoint> GetPoints()
        {
            return new List<DoublePoint>(this);
        }

        /// <summary>
        /// Quita cada punto que está a menos de <paramref name="tol"/> del anterior que se queda
        /// </summary>
        /// <returns>True si se ha quitado algún punto</returns>
        public bool DropDuplicatePoints(double tol)
        {
            bool removed = false;
            for (int i = Count - 1; i > 0; i--)
            {
                if (DoublePoint.Distance(this[i - 1], this[i]) < tol)
                {
                    RemoveAt(i);
                    removed = true;
                }
            }
            return removed;
        }

        /// <summary>
        /// Quita los segmentos que vuelven sobre el anterior (A B A pasa a A)
        /// </summary>
        /// <returns>True si se ha quitado algún punto</returns>
        public bool DropDuplicateSegment()
        {
            bool removed = false;
            int i = 1;
            while (i < Count - 1)
            {
                if (this[i - 1].Equals(this[i + 1]))
                {
                    RemoveRange(i, 2);
                    removed = true;
                    if (i > 1) i--;
                }
                else
                {
                    i++;
                }
            }
            return removed;
        }
        #endregion

        #region "As...(), ToWKT() & FromWKT()"
        /// <summary>
        /// Puntos separados por comas entre paréntesis: "(x y,x y)"
        /// </summary>
        public string AsText()
        {
            return "(" + string.Join(",", this.Select(p => p.AsText())) + ")";
        }

        public string AsText(int precision)
        {
            return "(" + string.Join(",", this.Select(p => p.AsText(precision))) + ")";
        }

        public string ToWKT()
        {
            string str = IsEmpty ? " EMPTY" : AsText();
            return DoublePoint.GetWktType(WktType, CoordDimension, HasM) + str;
        }

        public string ToWKT(int precision)
        {
            string str = IsEmpty ? " EMPTY" : AsText(precision);
            return DoublePoint.GetWktType(WktType, CoordDimension, HasM) + str;
        }

        /// <summary>
        /// Lee "LINESTRING [Z|M|ZM] (x y,...)" o "(x y,...)"
        /// </summary>
        public static DoubleLine FromWKT(string wktLine)
        {
            var line = new DoubleLine();
            var text = wktLine.ToUpper().Trim();
            if (text.StartsWith(WktType))
                text = text.Substring(WktType.Length).Trim();
            string dimension = "";
            int open = text.IndexOf('(');
            if (open > 0)
            {
                dimension = text.Substring(0, open).Trim();
                text = text.Substring(open);
            }
            text = text.Trim().Trim('(', ')').Trim();
            if (text == "EMPTY" || text.Length == 0)
            {
                return line;
            }
            line.AddRange(text.Split(',').Select(p => DoublePoint.FromWKT(dimension + "(" + p + ")")));
            return line;
        }
        #endregion

        #region Igualdad
        public override int GetHashCode()
        {
            return 0;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(DoubleLine))
            {
                return false;
            }
            return Equals((DoubleLine)obj);
        }

        /// <summary>
        /// Mismo SRID y mismos puntos en el mismo orden
        /// </summary>
        public bool Equals(DoubleLine line)
        {
            if (line == null)
            {
                return false;
            }
            if (ReferenceEquals(this, line))
            {
                return true;
            }
            if (SRID != line.SRID || Count != line.Count)
            {
                return false;
            }
            for (int i = 0; i < Count; i++)
            {
                if (!this[i].Equals(line[i]))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        public override string ToString()
        {
            return ToWKT();
        }
    }
}
