/*
 * Holds a typed list of GArea polygons, each a list of GRing rings of XPoint vertices, and works
 * on the whole set: containment tests, summed surfaces and perimeters, bounding boxes, tolerant
 * equality and overlap reports against a GLine. It reads and writes the set as ED50 coordinate
 * text, as a header-tagged binary stream, and as a versioned sketch text. Two routines split ring
 * segments at the points where they cross other segments. Both build a quad tree of unique
 * segments plus a dictionary that caches each segment's split points, so a segment shared by
 * several rings is computed once and every ring gets the same points. A clean-up pass drops
 * duplicate points and segments, then removes rings or whole areas left too small or wrongly
 * oriented. A nested enumerator lets foreach over the collection yield GArea items directly.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Bratetia.CoordinateSystem;
using System.Text;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Types;
using Microsoft.SqlServer.Server;
using System.Linq;
using System.IO;
using Indexing;

namespace Bratetia.Geometry
{
    /// <summary>
    /// Represents the collection that holds <code>GArea</code> objects.For browsing the
    /// collection, see <see cref="GAreaEnumerator"/>
    /// </summary>
    /// <remarks>
    /// GAreaCollection is a typed collection of <code>GArea</code> objects.The collection
    /// provides the <code>Add</code>, <code>Insert</code> and <code>Remove</code> methods and
    /// an <code>AddRange</code> method.
    /// </remarks>
    public class GAreaCollection : GeometryCollection
    {
        /// <summary>
        /// Initializes a new instance of GAreaCollection.
        /// </summary>
        public GAreaCollection() { }

        /// <summary>
        /// Initializes a new instance of GAreaCollection copying the items of
        /// another GAreaCollection.
        /// </summary>
        public GAreaCollection(GAreaCollection value) { this.AddRange(value); }

        /// <summary>
        /// Initializes a new instance of GAreaCollection copiing any IList with
        /// all their items of type GArea.
        /// </summary>
        public GAreaCollection(IList value)
        {
            // Each item is cast to GArea, so a non-GArea element throws InvalidCastException, and
            // items added before it stay in the collection.
            for (int i = 0; i < value.Count; i++)
            {
                this.Add((GArea)value[i]);
            }
        }

        /// <summary>
        /// Initializes a new instance of GAreaCollection.
        /// </summary>
        /// <remarks>
        /// Agbrega los elementos del Array.
        /// </remarks>
        public GAreaCollection(GArea[] value) { this.AddRange(value); }

        /// <summary>
        /// Initializes a new instance of GAreaCollection.
        /// </summary>
        /// <remarks>
        /// Añade el objeto GArea a la Colección.
        /// </remarks>
        public GAreaCollection(GArea value) { this.Add(value); }

        /// <summary>
        /// Inicia la lista con el array pasado
        /// </summary>
        public GAreaCollection(List<GArea> gac)
        {
            for (int i = 0; i < gac.Count; i++)
            {
                this.Add(gac[i]);
            }
        }


        /// <summary>
        /// Returns true as soon as any area contains the point; an empty collection gives false.
        /// </summary>
        public bool Contains(XPoint gp)
        {
            foreach (GArea _area in this)
            {
                if (_area.Contains(gp))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Transforma las coordenadas del GAreaCollection de ED50 a SRID de la base de datos
        /// </summary>
        public string AsTextED50FromDatabaseSRID(short zone)
        {
            // An empty collection yields an empty string rather than a bare count.
            if (Count <= 0)
                return string.Empty;

            StringBuilder stringBuilder = new StringBuilder();
            // The text starts with the area count and a separator, then each area's own text with
            // no further separator between areas.
            stringBuilder.Append(this.Count.ToString() + EmbeddedResources.dp(2456));

            foreach (GArea gArea in this)
            {
                stringBuilder.Append(gArea.AsTextED50FromDatabaseSRID(zone));
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Transforma una cadena de coordenadas ED50 a el SRID de la base de datos
        /// </summary>
        public void FromTextED50ToDatabaseSRID(string str, short zone)
        {
            // Existing areas are discarded first, so the call replaces the contents rather than
            // appending.
            this.Clear();

            string[] tokens = str.Split(';');

            // The first token holds the number of areas; the area data starts at token 1.
            int size = System.Convert.ToInt32(tokens[0]);

            int loop = 1;

            for (int i = 0; i < size; i++)
            {
                GArea gArea = new GArea();
                // The token index is passed by reference so the area parser can advance it, and
                // the next area continues from wherever the previous one stopped.
                gArea.ParseEd50Rings(ref loop, tokens, zone);
                this.Add(gArea);
            }
        }

        /// <summary>
        /// Escribe una collección de áreas en el stream
        /// </summary>
        public static void ToBinaryStream(GAreaCollection gac, Stream stream)
        {
            // The writer is not disposed, so the caller's stream stays open and the caller keeps
            // ownership of it.
            BinaryWriter output = new BinaryWriter(stream);
            // A header string comes first; FromBinaryStream checks for the same string before
            // reading anything else.
            output.Write(EmbeddedResources.dp(2800));

            // Layout: area count, then per area Oid, PK, LyrId and ring count, then per ring a
            // point count followed by X and Y for each point. FromBinaryStream must read the
            // fields in exactly this order and with these types.
            output.Write(gac.Count);
            foreach (GArea gArea in gac)
            {
                output.Write(gArea.Oid);
                output.Write(gArea.PK);
                output.Write(gArea.LyrId);
                output.Write(gArea.Count);
                foreach (GRing gRing in gArea)
                {
                    output.Write(gRing.Count);
                    foreach (XPoint p in gRing)
                    {
                        output.Write(p.X);
                        output.Write(p.Y);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds a collection from the layout written by ToBinaryStream, reading the fields in
        /// the same order.
        /// </summary>
        public static GAreaCollection FromBinaryStream(Stream stream)
        {
            BinaryReader input = new BinaryReader(stream);
            string str = input.ReadString();
            // A stream that does not start with the expected header is rejected with an exception
            // before any area is read.
            if (str != EmbeddedResources.dp(2800))
                throw new Exception(EmbeddedResources.dp(2833));
            int count = input.ReadInt32();
            GAreaCollection gac = new GAreaCollection();
            for (int i = 0; i < count; i++)
            {
                GArea gArea = new GArea();
                // Oid, PK and LyrId are read as 64-bit integers and the counts as 32-bit integers,
                // matching the writer's field order.
                gArea.Oid = input.ReadInt64();
                gArea.PK = input.ReadInt64();
                gArea.LyrId = input.ReadInt64();
                // Each ring is filled point by point and then added to the area, and each area is
                // added only once all its rings are read.
                int rings = input.ReadInt32();
                for (int j = 0; j < rings; j++)
                {
                    GRing gRing = new GRing();
                    int points = input.ReadInt32();
                    for (int k = 0; k < points; k++)
                    {
                        double x = input.ReadDouble();
                        double y = input.ReadDouble();
                        gRing.Add(new XPoint(x, y));
                    }
                    gArea.Add(gRing);
                }
                gac.Add(gArea);
            }
            return gac;
        }

        /// <summary>
        /// Replaces the contents with areas parsed from a semicolon-separated sketch line laid out
        /// as area count, then per area a ring count, then per ring a point count and that many X,Y
        /// pairs. Coordinates are scaled down, made absolute for newer versions, moved to the
        /// zone's projected SRID, and each ring is closed and oriented.
        /// </summary>
        public void FromTextED50ToDatabaseSRIDCroquis(string strLine, short huso, short version)
        {
            this.Clear();

            int srid;

            // Zones above 28 use 23000 + huso and the others use 32600 + huso. Example: zone 29
            // gives 23029 and zone 28 gives 32628, as the sketch writer and XPoint use.
            if (huso > 28)
            {
                //versión corta es 23001 a 23030
                srid = 23000 + huso;
            }
            else
            {
                //versión corta es 32601 a 32629
                srid = 32600 + huso;
            }

            string[] tokens = strLine.Split(';');

            int loop = 0;
            // The token index starts at 0 and is post-incremented on every read, so each count and
            // coordinate consumes exactly one token in stream order.
            int _gAreaCount = int.Parse(tokens[loop++]);

            //Recorrer geometria
            for (int i = 0; i < _gAreaCount; i++)
            {
                GArea area = new GArea();
                // Each ring count is read right after its area begins and each point count right
                // before that ring's coordinates.
                int _gRingCount = int.Parse(tokens[loop++]);

                for (int k = 0; k < _gRingCount; k++)
                {
                    int pointsCount = int.Parse(tokens[loop++]);
                    GRing ring = new GRing();

                    // Previous-point accumulators are reset for every ring, so the first point of
                    // a ring is taken as an absolute value even in the relative format.
                    double lastX = 0.0;
                    double lastY = 0.0;

                    for (int p = 0; p < pointsCount; p++)
                    {
                        //algoritmo dividir entre 10000, aportada en el fichero
                        double x = (double.Parse(tokens[loop++])) / 10000;
                        // Example: tokens 4523456 and 123000 give 452.3456 and 12.3.
                        double y = (double.Parse(tokens[loop++])) / 10000;

                        double xTrans, yTrans;

                        // Below version 3 the scaled values are absolute coordinates; from version
                        // 3 on they are offsets from the previous point. Example for version 3:
                        // scaled pairs (1, 2) then (0.5, 0) give points (1, 2) and (1.5, 2).
                        if (version < 3)
                        {
                            xTrans = x;
                            yTrans = y;
                        }
                        else
                        {
                            //algoritmo dividir entre 10000, coordenada relativa con respecto ella anterior
                            xTrans = lastX + x;
                            yTrans = lastY + y;
                        }

                        // The point is transformed from the zone SRID chosen above to the
                        // projected SRID that SRID.GetProjectedSrid returns for this position and
                        // zone.
                        XPoint po = new XPoint(xTrans, yTrans);
                        //huso calculado en funcion de las coordenadas del recinto
                        XPoint output = Geometry.Transformations.Transformations.ChangeSRID(po, srid, SRID.GetProjectedSrid(po.X, po.Y, huso));
                        ring.Add(output);

                        // The accumulators keep the untransformed values, so the offsets add up in
                        // the source coordinates, not in the transformed ones.
                        lastX = xTrans;
                        lastY = yTrans;
                    }

                    // The ring is closed before its signed surface is measured for orientation.
                    ring.CloseRing();

                    // The first ring is the shell and is reversed if its signed surface is
                    // negative; later rings are holes and are reversed if positive. Shell and
                    // holes therefore always end up with opposite signs.
                    if ((k == 0) && (ring.SurfaceGeometryNoUtmTransform < 0))
                    {
                        ring.Reverse();
                    }
                    if ((k > 0) && (ring.SurfaceGeometryNoUtmTransform > 0))
                    {
                        ring.Reverse();
                    }

                    area.Add(ring);
                }

                this.Add(area);
            }
        }


        public GArea this[int index]
        {
            get
            {
                // Items are stored untyped in the base list and cast back on read.
                return ((GArea)(List[index]));
            }
            set
            {
                List[index] = value;
            }
        }


        public int Add(GArea value)
        {
            return (List.Add(value));
        }

        /// <summary>
        /// Añade un array de objeto de tipo GArea a la colección.
        /// </summary>
        public void AddRange(GArea[] value)
        {
            // Adds the array items one by one through Add, in array order.
            for (int i = 0; i < value.Length; i++)
            {
                this.Add(value[i]);
            }
        }

        /// <summary>
        /// Añade la lista src a la actual lista.
        /// </summary>
        public void AddRange(GAreaCollection value)
        {
            for (int i = 0; i < value.Count; i++)
            {
                this.Add(value[i]);
            }
        }


        public void CopyTo(GArea[] array, int index)
        {
            List.CopyTo(array, index);
        }

        public int IndexOf(GArea value)
        {
            return (List.IndexOf(value));
        }

        public void Insert(int index, GArea value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Returns the GAreaEnumerator
        /// </summary>
        /// <remarks>
        /// The GAreaEnumerator class is responsible for browsing a GAreaCollection
        /// </remarks>
        public GAreaEnumerator GetEnumerator()
        {
            // foreach over this collection binds to this public method, so loops in this file get
            // GArea items without casting.
            return new GAreaEnumerator(this);
        }

        public void Remove(GArea value)
        {
            List.Remove(value);
        }

        /// <summary>
        /// Suma y devuelve la superficie de todas las áreas de la colección.
        /// </summary>
        public double GetSumSurfaceAreas()
        {
            // Adds up each area's Surface; an empty collection gives 0. The next three methods sum
            // in the same way.
            double surf = 0;
            foreach (GArea gArea in this)
            {
                surf += gArea.Surface;
            }
            return surf;
        }

        /// <summary>
        /// Suma y devuelve la superficie no transformada de todas las áreas de la colección.
        /// </summary>
        public double GetSumSurfaceGeometryNoUtmTransform()
        {
            double surf = 0;
            foreach (GArea gArea in this)
            {
                surf += gArea.SurfaceGeometryNoUtmTransform;
            }
            return surf;
        }

        public double GetSumPerimeterAreas()
        {
            double peri = 0;
            foreach (GArea gArea in this)
            {
                peri += gArea.Perimeter;
            }
            return peri;
        }

        /// <summary>
        /// Sum and devuelve perimetro antes de transformación
        /// </summary>

        public double GetSumPerimeterAreasNoUtmTransform()
        {
            double peri = 0;
            foreach (GArea gArea in this)
            {
                peri += gArea.PerimeterNoUtmTransform;
            }
            return peri;
        }


        public List<GArea> ToList()
        {
            // The list is sized to the count up front and keeps the enumeration order.
            List<GArea> lista = new List<GArea>(this.Count);
            foreach (GArea gArea in this)
            {
                lista.Add(gArea);
            }

            return lista;
        }

        /// <summary>
        /// Compares two collections regardless of item order: counts must match, both sides are
        /// sorted by Surface, then Perimeter, X1 and Y1, and items at the same sorted position must
        /// pass GArea.EqualsLight. Two empty collections are equal.
        /// </summary>
        public bool EqualsLight(GAreaCollection gAreaCol)
        {
            List<GArea> gAreaListParam = new List<GArea>();
            List<GArea> gAreaListThis = new List<GArea>();
            if (gAreaCol.Count == this.Count) //si tienen el mismo número
            {
                gAreaListParam = gAreaCol.ToList();
                gAreaListThis = this.ToList();
                // The sort keys make the comparison independent of insertion order as long as
                // matching areas share surface, perimeter and first coordinates.
                IOrderedEnumerable<GArea> gaReorderedThisSurface = gAreaListParam.OrderBy(ga => ga.Surface);
                IOrderedEnumerable<GArea> gaReorderedThisPerimeter = gaReorderedThisSurface.ThenBy(ga => ga.Perimeter);
                IOrderedEnumerable<GArea> gaReorderedThisx1 = gaReorderedThisPerimeter.ThenBy(ga => ga.X1);
                IOrderedEnumerable<GArea> gaReorderedThis = gaReorderedThisx1.ThenBy(ga => ga.Y1);

                IOrderedEnumerable<GArea> gaReorderedParamSurface = gAreaListThis.OrderBy(ga => ga.Surface);
                IOrderedEnumerable<GArea> gaReorderedParamPerimeter = gaReorderedParamSurface.ThenBy(ga => ga.Perimeter);
                IOrderedEnumerable<GArea> gaReorderedParamx1 = gaReorderedParamPerimeter.ThenBy(ga => ga.X1);
                IOrderedEnumerable<GArea> gaReorderedParam = gaReorderedParamx1.ThenBy(ga => ga.Y1);

                //now, compare the areas
                for (int i = 0; i < gAreaListParam.Count; i++)
                {
                    // The first mismatching pair ends the comparison with false.
                    bool res = gaReorderedThis.ElementAt(i).EqualsLight(gaReorderedParam.ElementAt(i));
                    if (!res)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same order-insensitive comparison as the overload above, but each pair is checked with
        /// the given surface, distance and perimeter tolerances.
        /// </summary>
        public bool EqualsLight(GAreaCollection gAreaCol, double toleranceSurface, double toleranceDistance, double tolerancePerimeter)
        {
            List<GArea> gAreaListParam = new List<GArea>();
            List<GArea> gAreaListThis = new List<GArea>();
            if (gAreaCol.Count == this.Count) //si tienen el mismo número
            {
                gAreaListParam = gAreaCol.ToList();
                gAreaListThis = this.ToList();
                IOrderedEnumerable<GArea> gaReorderedThisSurface = gAreaListParam.OrderBy(ga => ga.Surface);
                IOrderedEnumerable<GArea> gaReorderedThisPerimeter = gaReorderedThisSurface.ThenBy(ga => ga.Perimeter);
                IOrderedEnumerable<GArea> gaReorderedThisx1 = gaReorderedThisPerimeter.ThenBy(ga => ga.X1);
                IOrderedEnumerable<GArea> gaReorderedThis = gaReorderedThisx1.ThenBy(ga => ga.Y1);

                IOrderedEnumerable<GArea> gaReorderedParamSurface = gAreaListThis.OrderBy(ga => ga.Surface);
                IOrderedEnumerable<GArea> gaReorderedParamPerimeter = gaReorderedParamSurface.ThenBy(ga => ga.Perimeter);
                IOrderedEnumerable<GArea> gaReorderedParamx1 = gaReorderedParamPerimeter.ThenBy(ga => ga.X1);
                IOrderedEnumerable<GArea> gaReorderedParam = gaReorderedParamx1.ThenBy(ga => ga.Y1);

                //now, compare the areas
                for (int i = 0; i < gAreaListParam.Count; i++)
                {
                    bool res = gaReorderedThis.ElementAt(i).EqualsLight(gaReorderedParam.ElementAt(i), toleranceSurface, toleranceDistance, tolerancePerimeter);
                    if (!res)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Computes an approximate box from the shell ring only (ring 0 of each area), sampling
        /// every step-th vertex. Returns null for an empty collection.
        /// </summary>
        public XBox BoxFast(int step)
        {
            if (Count == 0)
            {
                return null;
            }
            double minX, minY;
            minX = minY = double.MaxValue;
            double maxX, maxY;
            maxX = maxY = double.MinValue;

            // The step is clamped to 1..5. Example: a 10-point shell with step 3 samples indices
            // 0, 3, 6 and 9, so the box may be smaller than the exact one when step is above 1.
            if (step < 1) step = 1;
            if (step > 5) step = 5;

            foreach (GArea gArea in this)
            {
                // Areas with no rings are skipped; if every area is empty, the returned box keeps
                // the initial MaxValue minimum and MinValue maximum.
                if (gArea.Count == 0)
                {
                    continue;
                }
                GRing shell = gArea[0];
                for (int i = 0; i < shell.Count; i += step)
                {
                    XPoint p = shell[i];
                    if (p.X < minX) minX = p.X;
                    if (p.Y < minY) minY = p.Y;
                    if (p.X > maxX) maxX = p.X;
                    if (p.Y > maxY) maxY = p.Y;
                }
            }

            return new XBox(new XPoint(minX, minY), new XPoint(maxX, maxY));
        }

        /// <summary>
        /// Each area is copied through GArea.Clone, so the new collection does not share area
        /// objects with this one.
        /// </summary>
        public GAreaCollection Clone()
        {
            GAreaCollection gias = new GAreaCollection();
            foreach (GArea gArea in this)
            {
                gias.Add(gArea.Clone());
            }
            return gias;
        }
        // dividir lineas con intersecciones
        public void BreakIntersectionSegmentEx()
        {
            // Splits segments in place across the whole collection, with no clipping box and with
            // rounding of the new points.
            BreakIntersectionSegmentEx(null);
        }
        public void BreakIntersectionSegmentEx(XBox boxRecorte)
        {
            BreakIntersectionSegmentEx(boxRecorte, true);
        }
        /// <summary>
        /// Runs the split worker repeatedly. After each pass, the next pass is limited to the
        /// bounding box of the points just inserted, because new vertices can create new crossings
        /// near them.
        /// </summary>
        public void BreakIntersectionSegmentEx(XBox boxRecorte, Boolean roundNewCoordinates)
        {
            if (this == null || this.Count == 0) return;

            // The do-while with a post-decrement from 2 allows at most three passes: the checks
            // see 2, 1 and then 0.
            int veces = 2;
            XBox boxRecorteInterno;
            // The caller's box is cloned because later passes replace the working box.
            if (boxRecorte == null) boxRecorteInterno = null;
            else boxRecorteInterno = boxRecorte.Clone();
            do
            {
                HashSet<XPoint> temporalChangeCoordinates = BreakIntersectionSegmentExWorker(boxRecorteInterno, roundNewCoordinates);
                if (temporalChangeCoordinates.Count > 0)
                {
                    // A pass that inserted nothing ends the loop early.
                    boxRecorteInterno = this.GetBoundingBox(temporalChangeCoordinates);
                }
                else

                    if (temporalChangeCoordinates.Count <= 0) break;
            } while (veces-- > 0);
        }
        /// <summary>
        /// Returns null for an empty set; otherwise the box starts at the first point and grows to
        /// cover the rest.
        /// </summary>
        private XBox GetBoundingBox(HashSet<XPoint> points)
        {
            XBox box = null;
            foreach (XPoint p in points)
            {
                if (box == null)
                    box = new XBox(p);
                else
                    box.ExtendToPoint(p);
            }
            return box;
        }
        /// <summary>
        /// Inserts crossing points into the rings in place and returns the set of points it added.
        /// When a box is given, only segments overlapping it are considered. Phase one indexes each
        /// unique segment; phase two walks each ring and, for each indexed segment, computes its
        /// split points once and inserts them into the ring.
        /// </summary>
        public HashSet<XPoint> BreakIntersectionSegmentExWorker(XBox boxRecorte, Boolean roundNewCoordinates)
        {
            XBox b = Box;
            // expandimos area un 50% para poder realizar calculos y que no queden líneas infinitas
            b.Inflate(b.Width * 0.25, b.Height * 0.25);
            // The index covers the collection box enlarged by a quarter of its width and height.
            QuadTreeIndexerEx qti = new QuadTreeIndexerEx(b, this.Count * 5);
            // Maps each unique segment to a two-slot array: slot 0 is the origin point that split
            // distances are measured from, and slot 1 is the sorted list of split points. Both
            // slots stay null until the segment is first processed.
            Dictionary<GSegment, object[]> hashOfSegments = new Dictionary<GSegment, object[]>();

            long index = 0;
            foreach (GArea gArea in this)
            {
                foreach (GRing gRing in gArea)
                {
                    for (int i = 0; i < gRing.Count - 1; i++)
                    {
                        GSegment seg = new GSegment(gRing[i], gRing[i + 1]);
                        if (boxRecorte != null)
                        {
                            if (!seg.XBox.Overlaps(boxRecorte)) continue;
                        }
                        // A segment that repeats, for example an edge shared by two neighbouring
                        // areas, is indexed only once, so it is not tested against itself twice.
                        if (!hashOfSegments.ContainsKey(seg))
                        {
                            qti.Insert(seg, index++);
                            hashOfSegments.Add(seg, new Object[2]);
                        }
                    }
                }
            }

            HashSet<XPoint> changedPoints = new HashSet<XPoint>();

            foreach (GArea gArea in this)
            {
                foreach (GRing gRing in gArea)
                {
                    // The ring is walked backwards so that points inserted after index i leave the
                    // indices of the vertices still to be visited (all below i) unchanged.
                    XPoint lastPoint = gRing[gRing.Count - 1];
                    for (int i = gRing.Count - 2; i >= 0; i--)
                    {
                        XPoint currentPoint = gRing[i];
                        // The pair is (ring[i], ring[i + 1]), the same direction used when the
                        // segment was indexed.
                        GSegment pairSegment = new GSegment(currentPoint, lastPoint);

                        if (boxRecorte != null)
                        {
                            if (!pairSegment.XBox.Overlaps(boxRecorte))
                            {
                                // lastPoint must still advance when a segment is skipped, or the
                                // next pair would be built from the wrong vertex.
                                lastPoint = currentPoint;
                                continue;
                            }
                        }

                        if (hashOfSegments.ContainsKey(pairSegment))
                        {
                            Object[] tmp = hashOfSegments[pairSegment];
                            // posible punto de partición
                            XPoint p = (XPoint)tmp[0];
                            // obtenemos lista de particiones que se han realizado para este segmento
                            SortedList<double /*distance*/, XPoint/*new partition point*/> sl =
                                (SortedList<double, XPoint>)tmp[1];

                            // A null list means this segment has not been split yet. The result is
                            // then stored in the dictionary, so any other ring holding the same
                            // segment reuses exactly the same points.
                            if (sl == null)
                            {
                                // procesamos partición para este recinto, optimizado, tan sólo se hará una vez por cada par único de lineas

                                sl = new SortedList<double, XPoint>();
                                // The origin is the first point of the segment as seen by the
                                // first ring that processes it.
                                p = pairSegment.P0;
                                XBox box = pairSegment.XBox;
                                // expandimos un poco el box por si acaso falla por problemas de precisión de coordenadas (estará muy cerca)
                                box.Inflate(1);
                                // The search box is enlarged by 1 so that segments touching this
                                // one within coordinate precision are still found.
                                List<IIndexable> overSegments = qti.Overlapping(box);
                                foreach (GSegment seg in overSegments)
                                {
                                    // The segment is not tested against itself.
                                    if (!seg.Equals(pairSegment))
                                    {
                                        GSegment inte = pairSegment.Intersect(seg);
                                        if (inte != null)
                                        {
                                            XPoint temporalChanged = inte.P0.Clone();
                                            // An intersection can be a single point or an
                                            // overlapping stretch; both ends of an overlap are
                                            // considered as split points.
                                            AddPartitionPoint(roundNewCoordinates, pairSegment, p, sl, temporalChanged, changedPoints);
                                            if (inte.P1 != null)
                                            {
                                                temporalChanged = inte.P1.Clone();
                                                AddPartitionPoint(roundNewCoordinates, pairSegment, p, sl, temporalChanged, changedPoints);
                                            }
                                        }
                                    }
                                }
                                // Both slots are written back so later rings reuse the origin and
                                // the list.
                                hashOfSegments[pairSegment][0] = p;
                                hashOfSegments[pairSegment][1] = sl;
                            }
                            // por cada partición que hay que realizar en el recinto...
                            SplitLineInsideRingWithPoints(gArea, gRing, i, pairSegment, p, sl);
                        }
                        lastPoint = currentPoint;
                    }
                }
            }
            return changedPoints;
        }

        /// <summary>
        /// Adds a candidate split point, rounded if requested, unless it equals either end of the
        /// segment or is already in the list. The distance from the origin is the sort key, and
        /// each accepted point is also recorded as changed.
        /// </summary>
        private static void AddPartitionPoint(bool roundCoordinates, GSegment segment, XPoint origin, SortedList<double, XPoint> partitions, XPoint point, HashSet<XPoint> changedPoints)
        {
            if (roundCoordinates) point.RoundInternal();
            if (!point.Equals(segment.P0))
            {
                if (!point.Equals(segment.P1))
                {
                    if (!partitions.ContainsValue(point))
                    {
                        partitions.Add(origin.Distance(point), point);
                        changedPoints.Add(point);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the split points after vertex index. If the segment's P0 is the stored origin,
        /// the insert position moves forward after each point, keeping ascending distance.
        /// Otherwise every point goes to the same position, which reverses them. Example with
        /// origin A and splits p1, p2: A,B gives A,p1,p2,B; B,A gives B,p2,p1,A.
        /// </summary>
        private void SplitLineInsideRingWithPoints(GArea area, GLine line, int index, GSegment segment, XPoint origin, SortedList<double, XPoint> partitions)
        {
            // With no split points the ring is left untouched.
            if (partitions.Count == 0) return;
            // Copies are inserted so that rings sharing a segment do not share point instances.
            XPointCollection partitionPoints = new XPointCollection();
            foreach (XPoint pp in partitions.Values)
            {
                partitionPoints.Add(pp.Clone());
            }
            bool first = true;
            if (!segment.P0.Equals(origin))
            {
                first = false;
            }
            int pos = index + 1;
            foreach (XPoint partition in partitionPoints)
            {
                // Points the line already holds anywhere are skipped, which avoids duplicate
                // vertices when a pass repeats.
                if (!line.Contains(partition))
                {
                    line.Insert(pos, partition);
                    if (first)
                        pos++;
                }
            }
        }

        /// <summary>
        /// dividir lineas con intersecciones
        /// </summary>
        public GAreaCollection BreakIntersectionSegment()
        {
            // Returns a new collection with crossing segments split, rounding the new points.
            return BreakIntersectionSegment(true);
        }
        /// <summary>
        /// Works like the in-place version but builds new areas only for those that gain split
        /// points; unchanged areas are added to the result as the same instances. Segment pairs
        /// sharing an endpoint are skipped, and only single-point crossings become split points.
        /// </summary>
        public GAreaCollection BreakIntersectionSegment(Boolean roundNewCoordinates)
        {
            // An empty collection is returned as itself rather than as a copy.
            if (this == null || this.Count == 0) return this;
            GAreaCollection outFiles = new GAreaCollection();
            XBox b = Box;
            // expandimos area un 50% para poder realizar calculos y que no queden líneas infinitas
            b.Inflate(b.Width * 0.25, b.Height * 0.25);
            QuadTreeIndexerEx qti = new QuadTreeIndexerEx(b, this.Count * 5);
            Dictionary<GSegment, object[]> hashOfSegments = new Dictionary<GSegment, object[]>();
            long index = 0;
            foreach (GArea area in this)
            {
                foreach (GRing ring in area)
                {
                    for (int i = 0; i < ring.Count - 1; i++)
                    {
                        GSegment seg = new GSegment(ring[i], ring[i + 1]);
                        if (!hashOfSegments.ContainsKey(seg))
                        {
                            qti.Insert(seg, index++);
                            // Here the origin slot is filled at indexing time with the segment's
                            // first point, and BuildRingPoints later compares against it.
                            hashOfSegments.Add(seg, new Object[2] { seg.P0/*currentPoint*/, null });
                        }
                    }
                }
            }

            foreach (GArea area in this)
            {
                // Marks whether any segment of this area received split points, which decides
                // between rebuilding the area and reusing it.
                bool changed = false;
                foreach (GRing ring in area)
                {
                    for (int j = 0; j < ring.Count - 1; j++)
                    {
                        GSegment seg = new GSegment(ring[j], ring[j + 1]);
                        // dividir linea
                        SortedList<double /*distance*/, XPoint> sl =
                            (SortedList<double, XPoint>)hashOfSegments[seg][1];
                        // The list is computed only the first time a segment is seen; another area
                        // sharing the segment reuses it and gets the same points.
                        if (sl == null)
                        {
                            sl = new SortedList<double, XPoint>();
                            // The query uses the segment's own box with no margin, unlike the
                            // in-place worker.
                            List<IIndexable> overSegments = qti.Overlapping(seg.XBox);
                            foreach (GSegment seg2 in overSegments)
                            {
                                // comprobamos que no tengan los mismos puntos, si tiene los mismos no les calculamos la intersección
                                if (!seg.P0.Equals(seg2.P0))
                                    if (!seg.P0.Equals(seg2.P1))
                                        if (!seg.P1.Equals(seg2.P0))
                                            if (!seg.P1.Equals(seg2.P1))
                                            {
                                                GSegment inte = seg.Intersect(seg2);
                                                if (inte != null)
                                                {
                                                    // Overlapping stretches, where the intersection has
                                                    // a second point, are ignored here.
                                                    if (inte.P1 == null)
                                                    {
                                                        if (roundNewCoordinates) inte.P0.RoundInternal();
                                                        if (!sl.ContainsValue(inte.P0))
                                                            sl.Add(seg.P0.Distance(inte.P0), inte.P0);
                                                    }
                                                }
                                            }
                            }
                            // An empty list is stored too, so the segment is not tested again; the
                            // area is only marked changed when points were found.
                            hashOfSegments[seg][1] = sl;
                            if (sl.Count > 0) changed = true;
                        }
                    }
                }
                if (changed)
                    outFiles.Add(RebuildArea(area, hashOfSegments));
                else
                    outFiles.Add(area);
            }

            return outFiles;
        }

        /// <summary>
        /// Builds a replacement area from the ring point lists with splits inserted. Rings with
        /// fewer than two points are dropped, and PK, Oid and Row are copied from the source.
        /// </summary>
        private GArea RebuildArea(GArea source, Dictionary<GSegment, object[]> segments)
        {
            List<GRing> rings = new List<GRing>();
            foreach (GRing ring in source)
            {
                XPointCollection pointsUpdated = BuildRingPoints(segments, ring);
                if (pointsUpdated.Count > 1)
                    rings.Add(new GRing(pointsUpdated));
            }
            GArea area = new GArea(rings.ToArray());
            area.PK = source.PK;
            area.Oid = source.Oid;
            area.Row = source.Row;
            return area;
        }

        /// <summary>
        /// For each segment in order, adds a copy of its start point, then its split points, then a
        /// copy of its end point. The split order depends on whether the segment starts at the
        /// stored origin.
        /// </summary>
        private static XPointCollection BuildRingPoints(Dictionary<GSegment, object[]> segments, GRing ring)
        {
            XPointCollection includedPoints = new XPointCollection();
            for (int j = 0; j < ring.Count - 1; j++)
            {
                // realizamos la estructura temporal para simular la dirección, aunque hay que invertir a veces los puntos
                GSegment seg = new GSegment(ring[j], ring[j + 1]);
                includedPoints.Add(seg.P0.Clone());
                // obtenemos lista de particiones que se han realizado para este segmento
                SortedList<double /*distance*/, XPoint/*new partition point*/> sl = (SortedList<double, XPoint>)segments[seg][1];
                if (sl != null)
                {
                    if (sl.Count > 0)
                    {
                        // The list is sorted by distance from the stored origin. The points go
                        // forward when the segment starts there and backward when it is walked
                        // from the other end, so they always run from seg.P0 toward seg.P1.
                        XPoint firstPoint = (XPoint)segments[seg][0];
                        // al dividir en sortedlist por distancia, dependiendo de con que punto se haya empezado se habrá organizado ascendente o descendentemente
                        // asi que comprobamos si es necesario realizarle el reverse para añadir los puntos en el sitio que corresponde
                        if (seg.P0.Equals(firstPoint))
                        {
                            //inverse (ascending) order in relation with distance
                            for (int k = 0; k < sl.Count; k++)
                            {
                                includedPoints.Add(sl.Values[k].Clone());
                            }
                        }
                        else
                        {
                            //normal (descending) order in relation with distance
                            for (int k = sl.Count - 1; k >= 0; k--)
                            {
                                includedPoints.Add(sl.Values[k].Clone());
                            }
                        }
                    }
                }
                includedPoints.Add(seg.P1.Clone());
            }
            return includedPoints;
        }

        /// <summary>
        /// Elimina puntos y segmentos duplicados, y los anillos o áreas que quedan sin puntos suficientes
        /// </summary>
        public void DropDuplicatePointsAndSegments()
        {
            // Areas and rings are walked from the end so that RemoveAt does not shift items that
            // have not been visited yet.
            for (int i = this.Count - 1; i >= 0; i--)
            {
                GArea gArea = this[i];
                // An area with no rings is removed outright.
                if (gArea.Count == 0)
                {
                    this.RemoveAt(i);
                }
                else
                {
                    for (int j = gArea.Count - 1; j >= 0; j--)
                    {
                        GRing gRing = gArea[j];
                        // Points within 0.005 of each other are merged first, then repeated
                        // segments are removed, before the ring is judged.
                        gRing.DropOwnDuplicatePoints(0.005);
                        gRing.DropDuplicateSegment(gRing);
                        // si el anillo es el exterior y es demasiado pequeño, eliminamos el recinto el recinto es demasiado pequeño
                        if (j == 0)
                        {
                            // A shell is kept only with more than 3 points and either at least 8
                            // points or a positive signed surface; otherwise the whole area is
                            // removed. Example: 5 points with negative surface is removed; 8
                            // points is kept whatever the sign. Since j == 0 is the last ring
                            // visited, removing the area ends the work on it.
                            if(gRing.Count > 3)
                            {
                                if(gRing.Count >= 8 || gRing.SurfaceGeometryNoUtmTransform > 0)
                                {
                                    continue;
                                }
                            }
                            this.RemoveAt(i);
                        }
                        // si el anillo es un interior y no tiene suficientes puntos, eliminamos el hoyo
                        else
                        {
                            // A hole follows the same size rule but must have a negative surface
                            // when it has fewer than 8 points; failing holes are removed from the
                            // area alone.
                            if(gRing.Count > 3)
                            {
                                if(gRing.Count >= 8 || gRing.SurfaceGeometryNoUtmTransform < 0)
                                {
                                    continue;
                                }
                            }

                            gArea.RemoveAt(j);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// True if any area reports loops; false for an empty collection.
        /// </summary>
        public bool HasLoops()
        {
            foreach (GArea area in this)
            {
                if (area.HasLoops())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a text report of how a line meets the areas, skipping any area whose PK equals
        /// the excluded value. Returns an empty string when nothing is found.
        /// </summary>
        public string ComprobarCruceConGLine(GLine line, Int64 dn_pk_excluir)
        {
            string intersecciones = "";

            // First pass: each line vertex inside an area adds a message, worded one way when it
            // is one of that area's vertices and another way when it is not. The arguments are the
            // area index, its PK and the line vertex index.
            for (int l = 0; l < line.Count; l++)
            {
                for (int r = 0; r < this.Count; r++)
                {
                    GArea gArea = this[r];
                    if (gArea.PK == dn_pk_excluir) continue;

                    if (gArea.Contains(line[l]))
                    {
                        if (gArea.IsThisPointAVertex(line[l]))
                        {
                            intersecciones += string.Format(EmbeddedResources.dp(3175), r, gArea.PK, l);
                        }
                        else
                        {
                            intersecciones += string.Format(EmbeddedResources.dp(3270), r, gArea.PK, l);
                        }
                    }
                }
            }
            // Second pass: each line segment is tested against each ring segment. The arguments
            // give the line vertex pair, the area index, the ring index and the ring vertex pair.
            for (int l = 0; l < line.Count - 1; l++)
            {
                GSegment linegsegment = new GSegment(line[l], line[l + 1]);
                for (int r = 0; r < this.Count; r++)
                {
                    GArea gArea = this[r];
                    if (gArea.PK == dn_pk_excluir) continue;

                    for (int g = 0; g < gArea.Count; g++)
                    {
                        GRing gRing = gArea[g];
                        for (int i = 0; i < gRing.Count - 1; i++)
                        {
                            GSegment ring = new GSegment(gRing[i], gRing[i + 1]);
                            // A ring segment equal to the line segment is reported as such and not
                            // tested for intersection.
                            if (ring.Equals(linegsegment))
                            {
                                intersecciones += string.Format(EmbeddedResources.dp(3343), l, l + 1, r, g, i, i + 1);
                            }
                            else
                            {
                                GSegment inte = linegsegment.Intersect(ring);
                                if (inte != null)
                                {
                                    // An overlapping stretch is reported, then each of its two
                                    // ends is described by whether it is an endpoint of both the
                                    // ring segment and the line segment.
                                    if (inte.P1 != null)
                                    {
                                        intersecciones += string.Format(EmbeddedResources.dp(3493), l, l + 1, r, g, i, i + 1);
                                        if ((ring.P0.Equals(inte.P0) || ring.P1.Equals(inte.P0)) && (linegsegment.P0.Equals(inte.P0) || linegsegment.P1.Equals(inte.P0)))
                                        {
                                            intersecciones += string.Format(EmbeddedResources.dp(3616), inte.P0);
                                        }
                                        else
                                        {
                                            intersecciones += string.Format(EmbeddedResources.dp(3665), inte.P0);
                                        }
                                        if ((ring.P0.Equals(inte.P1) || ring.P1.Equals(inte.P1)) && (linegsegment.P0.Equals(inte.P1) || linegsegment.P1.Equals(inte.P1)))
                                        {
                                            intersecciones += string.Format(EmbeddedResources.dp(3698), inte.P1);
                                        }
                                        else
                                        {
                                            intersecciones += string.Format(EmbeddedResources.dp(3755), inte.P1);
                                        }
                                    }
                                    else
                                    {
                                        // A single crossing point is reported with wording that
                                        // depends on whether it is an endpoint of both segments.
                                        if ((ring.P0.Equals(inte.P0) || ring.P1.Equals(inte.P0)) && (linegsegment.P0.Equals(inte.P0) || linegsegment.P1.Equals(inte.P0)))
                                        {
                                            intersecciones += string.Format(EmbeddedResources.dp(3796), l, l + 1, r, g, i, i + 1, inte.P0);
                                        }
                                        else
                                        {
                                            intersecciones += string.Format(EmbeddedResources.dp(3958), l, l + 1, r, g, i, i + 1, inte.P0);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return intersecciones;
        }

        /// <summary>
        /// Comprueba si la coleccion contiene decimales
        /// </summary>
        public static Boolean ContieneDecimales(GAreaCollection gac)
        {
            // True as soon as any point of any ring in any area has a coordinate with more than
            // two decimals.
            for (int i = 0; i < gac.Count; i++)
            {
                if (ContieneDecimales(gac[i])) return true;
            }
            return false;
        }

        public static Boolean ContieneDecimales(GArea a)
        {
            for (int j = 0; j < a.Count; j++)
            {
                GRing gr = a[j];
                for (int k = 0; k < gr.Count; k++)
                {
                    if (ContieneDecimales(gr[k])) return true;
                }
            }
            return false;
        }
        public static Boolean ContieneDecimales(XPoint p)
        {
            // A coordinate counts when rounding to two decimals changes it. Example: 1.234 rounds
            // to 1.23 and counts; 1.5 does not.
            if (Math.Round(p.X, 2) != p.X || Math.Round(p.Y, 2) != p.Y)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clase que define el enumerador
        /// </summary>
        public class GAreaEnumerator : IEnumerator
        {
            /// <summary>
            /// Wraps the collection's untyped enumerator and casts each item to GArea on read.
            /// </summary>
            IEnumerator enumerator;
            IEnumerable collection;


            public GAreaEnumerator(GAreaCollection mappings)
            {
                // Going through the IEnumerable interface gets the base enumerator instead of the
                // typed GetEnumerator, so the constructor does not recurse into itself.
                this.collection = (IEnumerable)(mappings);
                this.enumerator = collection.GetEnumerator();
            }

            /// <summary>
            /// The typed Current casts to GArea, so a non-GArea item throws here; the untyped
            /// Current below returns the item as it is.
            /// </summary>
            public GArea Current
            {
                get
                {
                    return ((GArea)(enumerator.Current));
                }
            }


            object IEnumerator.Current
            {
                get
                {
                    return (enumerator.Current);
                }
            }

            public bool MoveNext()
            {
                return enumerator.MoveNext();
            }

            /// <summary>
            /// The explicit interface members forward to the same wrapped enumerator, so both views
            /// share one position.
            /// </summary>
            bool IEnumerator.MoveNext()
            {
                return enumerator.MoveNext();
            }

            public void Reset()
            {
                enumerator.Reset();
            }

            void IEnumerator.Reset()
            {
                enumerator.Reset();
            }
        }


    }

}
