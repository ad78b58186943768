using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Types.Geometry
{
    /// <summary>
    /// Polígono
    /// </summary>
    public class DoublePolygon : List<DoubleLine>, IGeometryShape
    {
        public static string MSG_SRIDMismatch = "El SRID es distinto de geoTrf.FromSRID";
        public static string MSG_CantDeletePoint = "No se puede borrar el punto porque sólo hay 3";
        public static string MSG_ILineShapeNull = "La línea pasada como argumento es null";

        public const string WktType = "POLYGON";

        /// <summary>
        /// Constructor de clase <see cref="DoublePolygon"/>
        /// </summary>
        static DoublePolygon()
        {
            // Runs once before the type is first used. The MSG_ fields are plain static fields,
            // not constants, so their text may change here, before any exception reads it.
            Helpers.TranslateMessages<DoublePolygon>();
        }

        /// <summary>
        /// Convertir Polígono a Multipolígono
        /// </summary>
        /// <param name="doublePolygon"></param>
        /// <returns></returns>
        public static explicit operator DoubleMultiPolygon(DoublePolygon doublePolygon)
        {
            // The new multipolygon takes this polygon's SRID and holds it as its only member.
            return new DoubleMultiPolygon(doublePolygon.SRID) { doublePolygon };
        }

        /// <summary>
        /// Tipo de Geometría
        /// </summary>
        public GeometryType Type
        {
            get { return GeometryType.Polygon; }
        }

        /// <summary>
        /// Sistema de referencia espacial
        /// </summary>
        [XmlIgnore]
        public int SRID
        {
            get;
            set;
        }

        /// <summary>
        /// Construye un Polígono vacío
        /// </summary>
        public DoublePolygon()
        {
        }

        /// <summary>
        /// Construye un Polígono vacío definiendo el SRID
        /// </summary>
        public DoublePolygon(int srid)
        {
            SRID = srid;
        }

        /// <summary>
        /// Construye un Polígono con el SRID pasado como parámetro con las líneas 
        /// existentes en <paramref name="shape"/>
        /// </summary>
        /// <param name="shape">Colección de líneas que definen el polígono</param>
        public DoublePolygon(int srid, IEnumerable<DoubleLine> shape)
            : this(srid)
        {
            AddRange(shape);
        }

        /// <summary>
        /// Construye un Polígono a partir de una caja
        /// </summary>
        /// <param name="box">Caja</param>
        public DoublePolygon(DoubleBox box)
            : this()
        {
            // The box becomes one ring of five points: XMin/YMin, XMax/YMin, XMax/YMax, XMin/YMax
            // and back to the start. It is already closed, so base.Add is used and the closing
            // check is skipped.
            var doubleLine = new DoubleLine
                {
                    { box.XMin, box.YMin },
                    { box.XMax, box.YMin },
                    { box.XMax, box.YMax },
                    { box.XMin, box.YMax },
                    { box.XMin, box.YMin }
                };
            base.Add(doubleLine);
        }

        /// <summary>
        /// Construye un Polígono a partir de una caja
        /// </summary>
        /// <param name="box">Caja</param>
        public DoublePolygon(int srid, DoubleBox box)
            : this(srid)
        {
            // Same ring as the box constructor without SRID.
            var doubleLine = new DoubleLine
                {
                    { box.XMin, box.YMin },
                    { box.XMax, box.YMin },
                    { box.XMax, box.YMax },
                    { box.XMin, box.YMax },
                    { box.XMin, box.YMin }
                };
            base.Add(doubleLine);
        }

        #region IBoundingBox Members

        /// <summary>
        /// Obtiene la caja que envulve el Polígono
        /// </summary>
        public DoubleBox Box
        {
            // Only the first line's box is used. An empty polygon returns null, so callers must
            // check for it.
            get { return !IsEmpty ? this[0].Box : (null); }
        }

        /// <summary>
        /// Indica si tiene o no puntos
        /// </summary>
        public bool IsEmpty
        {
            get { return Count == 0; }
        }

        #endregion

        #region IGeometryShape Members

        /// <summary>
        /// Número de Polígonos que contiene
        /// </summary>
        public int ShapeCount
        {
            get { return 1; }
        }

        /// <summary>
        /// Número de dimensiones de las coordenadas
        /// </summary>
        public int CoordDimension
        {
            get
            {
                // An empty polygon reports 2 dimensions. Otherwise this is the highest dimension
                // among its lines.
                return Count > 0 ? this.Max(geom => geom.CoordDimension) : 2;
            }
        }

        /// <summary>
        /// Indica si tiene ó no valores M
        /// </summary>
        public bool HasM
        {
            get { return this.Any(g => g.HasM); }
        }

        /// <summary>
        /// Indica si tiene ó no valores Z
        /// </summary>
        public bool HasZ
        {
            get { return this.Any(g => g.HasZ); }
        }

        /// <summary>
        /// Obtiene la colección de Geometrías simples que contiene
        /// </summary>
        public List<IGeometryShape> GetShapes()
        {
            return new List<IGeometryShape> { this };
        }

        /// <summary>
        /// Clona el objeto
        /// </summary>
        public IGeometryShape Clone()
        {
            // Lines are cloned and pass through Add again, so the closing check runs on each copy
            // and the SRID is kept.
            var lines = this.Select(item => (DoubleLine)item.Clone());
            return new DoublePolygon(SRID, lines);
        }
        #endregion

        #region IEqualityComparer<DoubleLine> Members

        /// <summary>
        /// Código hash
        /// </summary>
        public override int GetHashCode()
        {
            // Every polygon returns the same hash, so polygons that compare equal always hash
            // alike, even after their contents change.
            return 0;
        }

        /// <summary>
        /// Operador Equals
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Only an exact DoublePolygon can compare equal. An instance of a subclass never does.
            if (obj.GetType() != typeof(DoublePolygon))
            {
                return false;
            }
            return Equals((DoublePolygon)obj);
        }

        /// <summary>
        /// Operador Equals
        /// </summary>
        public bool Equals(DoublePolygon polygon)
        {
            if (polygon == null)
            {
                return false;
            }
            if (ReferenceEquals(this, polygon))
            {
                return true;
            }
            // Equality needs the same SRID and the same lines in the same order. The same holes
            // listed in a different order compare unequal.
            if (SRID != polygon.SRID)
            {
                return false;
            }
            if (Count != polygon.Count)
            {
                return false;
            }
            for (int i = 0; i < Count; i++)
            {
                if (!this[i].Equals(polygon[i]))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Añade una nueva geometría simple al polígono
        /// </summary>
        public new void Add(DoubleLine line)
        {
            // Every added line is closed first. A null line throws ArgumentException.
            CheckLine(line);
            base.Add(line);
        }

        /// <summary>
        /// Add a range of items
        /// </summary>
        /// <remarks>IT was needed to reimplement it to compose necesary role for the added lines</remarks>
        public new void AddRange(IEnumerable<DoubleLine> collection)
        {
            foreach (var line in collection)
            {
                // Each line goes through Add so the closing check runs; the inherited AddRange
                // would skip it.
                Add(line);
            }
        }
        /// <summary>
        /// Borra un punto IGUAL al punto  delPoint
        /// </summary>
        /// <param name="delPoint"></param>
        /// <returns></returns>
        public bool DeletePoint(DoublePoint delPoint)
        {
            foreach (var line in this)
            {
                // Only the first matching point is removed, in the first line that contains it.
                var i = line.IndexOf(delPoint);
                if (i != -1)
                {
                    //En los polígonos debe de haber al menos 3 puntos
                    //4 contando con que el primer/último punto están repetidos por ser la unión.
                    if (line.Count <= 4)
                    {
                        throw new Exception(MSG_CantDeletePoint);
                    }
                    // The first and last points form the shared closing vertex. Both are removed
                    // and the new first point is cloned onto the end. Example: deleting A from A B
                    // C D A gives B C D B.
                    if ((i == 0) || (i == line.Count - 1))
                    {
                        line.RemoveAt(0);
                        line.RemoveAt(line.Count - 1);
                        line.Add((DoublePoint)line[0].Clone());
                    }
                    else
                    {
                        line.RemoveAt(i);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Obtiene el número de puntos del Polígono
        /// </summary>
        public int NumPoints
        {
            get { return this.Sum(line => line.NumPoints); }
        }

        /// <summary>
        /// Obtiene los puntos del Polígono
        /// </summary>
        public List<DoublePoint> GetPoints()
        {
            // Closing points are stored in each line, so every ring's first point appears twice in
            // the result.
            return this.SelectMany(line => line).ToList();
        }

        /// <summary>
        /// Comprueba que el último punto de la línea es igual al primero para tener polígono cerrado
        /// </summary>
        /// <param name="line"></param>
        private static void CheckLine(DoubleLine line)
        {
            if (line == null)
            {
                throw new ArgumentException(MSG_ILineShapeNull);
            }
            var firstPoint = line[0];
            var lastPoint = line[line.Count - 1];
            // Only X and Y are compared, so ends that differ only in Z or M count as closed.
            if (firstPoint.X != lastPoint.X || firstPoint.Y != lastPoint.Y)
            {
                // A copy is appended so the ring closes without its two ends being the same
                // object.
                line.Add((DoublePoint)firstPoint.Clone());
            }
            else
            {
                // If both ends are one object, the last is replaced by a copy so editing one end
                // never changes the other.
                if (ReferenceEquals(firstPoint, lastPoint))
                {
                    line[line.Count - 1] = (DoublePoint)firstPoint.Clone();
                }
            }
        }

        #region "As...(), ToWKT() & FromWKT()"
        /// <summary>
        /// Escribe cada línea entre paréntesis con un punto y coma al final, y el Polígono entre paréntesis
        /// </summary>
        public string AsText()
        {
            // Each line's text plus a comma is appended, then the trailing comma is trimmed. Two
            // lines give "((…),(…))". No lines give "()", which ToWKT avoids by writing EMPTY.
            return this.Aggregate(
                "(",
                (current, doubleLine) =>
                current + (doubleLine.AsText() + ","))
                   .TrimEnd(new[] { ',' }) + ")";
        }

        /// <summary>
        /// Escribe cada línea entre paréntesis con un punto y coma al final, y el Polígono entre paréntesis
        /// </summary>
        public string AsText(int precision)
        {
            return this.Aggregate(
                "(",
                (current, doubleLine) =>
                current + (doubleLine.AsText(precision) + ","))
                   .TrimEnd(new[] { ',' }) + ")";
        }

        /// <summary>
        /// Obtiene la representación textual de Well Known Text
        /// </summary>
        public string ToWKT()
        {
            // Empty polygons are written as the type followed by " EMPTY". The type prefix depends
            // on the coordinate dimension and on whether M is present.
            string str = IsEmpty ? " EMPTY" : (AsText());
            return DoublePoint.GetWktType(WktType, CoordDimension, HasM) + str;
        }

        /// <summary>
        /// Obtiene la representación textual de Well Known Text
        /// </summary>
        public string ToWKT(int precision)
        {
            string str = IsEmpty ? " EMPTY" : (AsText(precision));
            return DoublePoint.GetWktType(WktType, CoordDimension, HasM) + str;
        }

        /// <summary>
        /// Crea un Polígono a partir de la representación textual en Well Known Text
        /// </summary>
        public static DoublePolygon FromWKT(string wktPolygon)
        {
            var polygon = new DoublePolygon();
            // Example: "polygon ((0 0,1 0,1 1,0 0),(…))" is upper-cased, loses "POLYGON" and is
            // trimmed to "((0 0,…),(…))". EMPTY, or text shorter than 3 characters, gives an empty
            // polygon with SRID 0.
            wktPolygon = wktPolygon.ToUpper().Replace(WktType, String.Empty);
            wktPolygon = wktPolygon.Trim();
            if (wktPolygon == "EMPTY" || wktPolygon.Length < 3)
            {
                return polygon;
            }
            // The outer parentheses are stripped. Then "),", the comma between rings, becomes ");"
            // so that ";" splits the rings while commas inside a ring still separate points.
            wktPolygon = wktPolygon.Substring(1, wktPolygon.Length - 2);
            wktPolygon = wktPolygon.Replace("),", ");");
            var split = wktPolygon.Split(';');
            // Rings go through AddRange, so a ring whose text was not closed gets closed.
            var lines = split.Select(DoubleLine.FromWKT);
            polygon.AddRange(lines);
            return polygon;
        }
        #endregion

        /// <summary>
        /// Cambia el sistema de referencia espacial
        /// </summary>
        /// <param name="geoTrf">Fórmula de transformación</param>
        public void ChangeSRID(IGeoTrf geoTrf)
        {
            // Nothing happens without a transformation or when the SRID already equals the target.
            // Any SRID other than the source throws.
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
        /// Cambia el sistema de referencia espacial
        /// </summary>
        /// <param name="geoTrf">Fórmula de transformación</param>
        public void ChangeSridEx(IGeoTrf geoTrf)
        {
            // No SRID check here. The SRID changes only after every line has been transformed.
            ForEach(line => line.ChangeSridEx(geoTrf));
            SRID = geoTrf.ToSRID;
        }

        /// <summary>
        /// Elimina todos los puntos duplicados dentro de cada línea del polígono con una tolerancia <paramref name="tol"/> 
        /// </summary>
        /// <param name="tol">Tolerancia</param>
        /// <returns>True si se ha eliminado alguna línea o punto</returns>
        public bool DropDuplicatePoints(double tol)
        {
            // The first line is treated as the outer ring: if cleaning leaves it with fewer than 4
            // points, the whole polygon is cleared. The other lines are cleaned, and those left
            // empty are removed.
            if (Count == 0)
            {
                return false;
            }
            DropDuplicatePoints(this[0], tol);
            if (this[0].IsEmpty)
            {
                Clear();
                return true;
            }
            foreach (var line in this.Skip(1))
            {
                line.DropDuplicatePoints(tol);
            }
            return RemoveAll(line => line.IsEmpty) > 0;
        }

        /// <summary>
        /// Elimina todos segmentos duplicados dentro de cada línea del polígono 
        /// </summary>
        /// <returns>True si se ha eliminado alguna línea o punto</returns>
        public bool DropDuplicateSegment()
        {
            if (Count == 0)
            {
                return false;
            }
            // Same rules as DropDuplicatePoints, applied to duplicate segments.
            DropDuplicateSegment(this[0]);
            if (this[0].IsEmpty)
            {
                Clear();
                return true;
            }
            foreach (var line in this.Skip(1))
            {
                line.DropDuplicateSegment();
            }
            return RemoveAll(line => line.IsEmpty) > 0;
        }

        /// <summary>
        /// Limpia duplicados dentro de la línea pasada como parámetro. La línea no será nula, pero puede quedar vacía
        /// </summary>
        private static bool DropDuplicatePoints(DoubleLine line, double tol)
        {
            // Cleaning may drop the closing point, so the ring is closed again before its size is
            // checked.
            bool res = line.DropDuplicatePoints(tol);

            CheckLine(line);
            // A ring needs at least 3 distinct points plus the closing one. Anything shorter is
            // emptied so the caller can drop it.
            if (line.Count < 4)
            {
                line.Clear();
            }
            return res;
        }

        /// <summary>
        /// Limpia duplicados dentro de la línea pasada como parámetro. La línea no será nula, pero puede quedar vacía
        /// </summary>
        private static bool DropDuplicateSegment(DoubleLine line)
        {
            bool res = line.DropDuplicateSegment();

            CheckLine(line);
            if (line.Count < 4)
            {
                line.Clear();
            }
            return res;
        }

        /// <summary>
        /// Corrige todos los huecos que se salgan del espectro de mayor línea.
        /// </summary>
        /// <param name="library">Librería que permita calcular la diferencia de figuras</param>
        public void CorrectHoles(IGeometryLibrary library)
        {
            // With fewer than two lines there is no hole to subtract.
            if (Count < 2)
            {
                return;
            }
            // The first line is the base shape. Every later line is subtracted from it in order
            // through the library.
            IGeometryShape geometryShape = new DoublePolygon(SRID) { this[0] };
            for (int i = 1; i < Count; i++)
            {
                var doublePolygon = new DoublePolygon(SRID) { this[i] };
                geometryShape = library.Difference(geometryShape, doublePolygon);
            }
            // The polygon is cleared before the result is copied in. The result's lines go through
            // AddRange, so they are closed.
            if (geometryShape.IsEmpty)
            {
                Clear();
            }
            else
            {
                if (geometryShape is DoublePolygon)
                {
                    Clear();
                    AddRange((DoublePolygon)geometryShape);
                }
            }
        }

        /// <summary>
        /// Elimina los puntos extras infuyan o nó a la línea y la simplifica
        /// </summary>
        /// <param name="tol">Tolerancia para evaluar los puntos</param>
        /// <returns>True si se le ha eliminado algún punto (original o añadido)</returns>
        public bool Despeckle(double tol)
        {
            // Counted before any change. The result compares this with the final count, closing
            // points included.
            int numPointsGuess = NumPoints;

            var angleThreshold = tol / 2;

            // Lines are walked backwards so RemoveAt(i) does not shift lines still to be visited.
            for (int i = Count - 1; i >= 0; i--)
            {
                var line = this[i];
                var first = line[0];
                //En caso de que los puntos inicial y final sean iguales los elimina para tenerlos en cuenta en los cálculos siguientes.
                while (first.Equals(line[line.Count - 1]))
                {
                    line.RemoveAt(line.Count - 1);
                }
                var removed = true;
                // Passes repeat until one removes nothing, because each removal changes the
                // neighbours of the remaining points.
                while (removed)
                {
                    removed = false;

                    for (int j = line.Count - 1; j >= 0; j--)
                    {
                        // Neighbours wrap around the cycle. With 5 points, j = 0 has jm = 4 and jp
                        // = 1, and j = 4 has jp = 0.
                        var jm = j > 0 ? j - 1 : line.Count - 1;
                        var jp = (j + 1) % line.Count;

                        // Both vectors point into point j, one from its previous neighbour and one
                        // from its next.
                        var v1 = new DoublePoint(line[j].X - line[jm].X, line[j].Y - line[jm].Y);
                        var v2 = new DoublePoint(line[j].X - line[jp].X, line[j].Y - line[jp].Y);

                        var v12 = VectorLength(v1);
                        var v22 = VectorLength(v2);

                        // A point is dropped when it coincides with a neighbour, or when its
                        // incoming edge is short next to its outgoing one. Example: tol = 0.1
                        // gives a threshold of 0.05, and edge lengths 1 and 30 give 0.033, so the
                        // point goes.
                        if (v12 == 0 || v22 == 0 || v12 / v22 < angleThreshold)
                        {
                            line.RemoveAt(j);
                            removed = true;
                            continue;
                        }

                        // These are the sine and cosine of the angle between the two vectors. cos
                        // > 0 puts both neighbours on the same side of j, and a small sin makes
                        // that angle narrow, so j is the tip of a spike. Example: v1 = (1, 0) and
                        // v2 = (1, 0.05) give sin ≈ 0.05 and cos ≈ 1, so the point is removed with
                        // tol = 0.1.
                        var sin = CrossProduct(v1, v2) / v12 / v22;
                        var cos = DotProduct(v1, v2) / v12 / v22;
                        if (cos > 0 && Math.Abs(sin) < tol)
                        {
                            line.RemoveAt(j);
                            removed = true;
                        }
                    }
                }
                // Fewer than 3 points cannot form a ring, so the whole line is removed, the first
                // line included.
                if (line.Count < 3)
                {
                    RemoveAt(i);
                    continue;
                }
                // The ring is closed again with a copy of the point that is first after the
                // scan.
                var point = line[0].Clone() as DoublePoint;
                line.Add(point);
            }
            return (numPointsGuess > NumPoints);
        }

        /// <summary>
        /// Producto escalar
        /// </summary>
        /// <param name="v1">Vector1</param>
        /// <param name="v2">Vector2</param>
        /// <returns>Producto escalar</returns>
        private static double DotProduct(DoublePoint v1, DoublePoint v2)
        {
            return v1.X * v2.X + v1.Y * v2.Y;
        }

        /// <summary>
        /// Producto vectorial
        /// </summary>
        /// <param name="v1">Vector1</param>
        /// <param name="v2">Vector2</param>
        /// <returns>Producto vectorial</returns>
        private static double CrossProduct(DoublePoint v1, DoublePoint v2)
        {
            // The z component of the 2D cross product, equal to |v1||v2|sin. Its sign gives the
            // turn direction.
            return v1.X * v2.Y - v1.Y * v2.X;
        }

        /// <summary>
        /// Longitud de vector
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        private static double VectorLength(DoublePoint v)
        {
            // Euclidean length. It is zero only for a zero vector.
            return Math.Sqrt(v.X * v.X + v.Y * v.Y);
        }
    }
}
