/*
 * Transforms points and boxes between coordinate systems given by SRID or WKT text. SRIDs resolve
 * to WKT through a table read once from SRID.csv inside SRID.zip and cached statically for all
 * instances. A CreateProjector overload must run first: it stores the source and destination
 * projected and geographic systems in instance fields, which Trf and TrfInv then pass to
 * Transform. Transform unprojects to geographic coordinates, then shifts the datum (an NTv2 grid
 * between ED50 and ETRS89/WGS84, the library otherwise), then projects again. Web Mercator SRIDs
 * use GoogleMapsHelper formulas instead of the library projection. ExistWKT works the other way
 * and maps WKT text back to an SRID.
 */
namespace ZenlaVo.Common.Geography
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SharpMap.CoordinateSystems;
    using ZenlaVo.Common.Types.Geometry;
    using ZenlaVo.Common.Types.Interfaces;
    using GeoAPI.CoordinateSystems.Transformations;
    using GeoAPI.CoordinateSystems;
    using ZenlaVo.Common.Types;
    using Ionic.Zip;
    using SharpMap.CoordinateSystems.Transformations;
    using System.IO;

    public class StdGeoTrf : IGeoTrf
    {

        /// <summary>
        /// Datum, description, box and parameter set for one SRID, with parameters held in a fixed
        /// seven-element array.
        /// </summary>
        public class Wgs84ConversionInfo
        {
            public int SRID { get; set; }
            public string Datum;
            public string Description { get; set; }
            public DoubleBox BBox { get; set; }

            private double[] p;
            public double[] Params
            {
                get
                {
                    return p;
                }
                // Copies into a new seven-element array. Unused trailing slots stay 0, more than
                // seven values throw IndexOutOfRangeException, and a null value throws.
                set
                {
                    p = new double[7];
                    for (int i = 0; i < value.Length; i++)
                    {
                        p[i] = value[i];
                    }
                }
            }
        }

        #region Cache

        /// <summary>
        /// Maps SRID to WKT text, filled on first use and shared by all instances.
        /// </summary>
        static private Dictionary<int, string> sridDictionary = null;
        /// <summary>
        /// Guards the first load of sridDictionary.
        /// </summary>
        static private readonly object locker = new object();
        #endregion
        
        
        static ICoordinateSystem mercatorCS = null;
        /// <summary>
        /// Supplies a WGS 84 geographic system for Web Mercator SRIDs, whose projection step
        /// GoogleMapsHelper handles.
        /// </summary>
        private static ICoordinateSystem GoogleMercatorCS()
        {
            if (mercatorCS == null)
            {
                const string wgs84WKT = "GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563,AUTHORITY[\"EPSG\",\"7030\"]],AUTHORITY[\"EPSG\",\"6326\"]],PRIMEM[\"Greenwich\",0,AUTHORITY[\"EPSG\",\"8901\"]],UNIT[\"degree\",0.01745329251994328,AUTHORITY[\"EPSG\",\"9122\"]],AUTHORITY[\"EPSG\",\"4326\"]]";

                mercatorCS = new CoordinateSystemFactory().CreateFromWkt(wgs84WKT);
            }
            return mercatorCS;
        }

        public int FromSRID { get; private set; }

        public int ToSRID { get; private set; }

        public Mallas Malla { get; private set; }

        public void CreateProjector(int fromSRID, int toSRID,
            Mallas malla = Mallas.SinDefinir)
        {
            // If the same SRID pair is already set, nothing is rebuilt, and the existing systems
            // and Malla stay as they are.
            if (FromSRID == fromSRID && ToSRID == toSRID) return;
            var fromWKT = SRID2WKT(fromSRID);
            var toWKT = SRID2WKT(toSRID);

            // The WKT overload resets both SRIDs to -1, so the SRIDs must be assigned after this
            // call.
            CreateProjector(fromWKT, toWKT);

            FromSRID = fromSRID;
            ToSRID = toSRID;
            Malla = malla;
        }

        public void CreateProjector(string fromWkt, int toSRID,
            Mallas malla = Mallas.SinDefinir)
        {
            var toWKT = SRID2WKT(toSRID);

            CreateProjector(fromWkt, toWKT);

            // -1 marks a side given as WKT; with -1 the Web Mercator checks in Transform never
            // match.
            FromSRID = -1;
            ToSRID = toSRID;
            Malla = malla;
        }

        public void CreateProjector(int fromSRID, string toWkt,
            Mallas malla = Mallas.SinDefinir)
        {
            var fromWKT = SRID2WKT(fromSRID);

            CreateProjector(fromWKT, toWkt);

            FromSRID = fromSRID;
            ToSRID = -1;
            Malla = malla;
        }

        /// <summary>
        /// For a projected system, the underlying geographic system is also kept for the datum
        /// step. For a system that is neither projected nor geographic, both fields stay null.
        /// </summary>
        public void CreateProjector(string fromWkt, string toWkt,
            Mallas malla = Mallas.SinDefinir)
        {
            FromSRID = -1;
            ToSRID = -1;
            
            CoordinateSystemFactory factory = new CoordinateSystemFactory();

            var dstCS = factory.CreateFromWkt(toWkt);
            var srcCS = factory.CreateFromWkt(fromWkt);
            
            srcPCS = srcCS as IProjectedCoordinateSystem;
            srcGCS = srcCS as IGeographicCoordinateSystem;
            if (srcGCS == null && srcPCS != null)
                srcGCS = srcPCS.GeographicCoordinateSystem;

            dstPCS = dstCS as IProjectedCoordinateSystem;
            dstGCS = dstCS as IGeographicCoordinateSystem;
            if (dstGCS == null && dstPCS != null)
                dstGCS = dstPCS.GeographicCoordinateSystem;

            Malla = malla;

        }

        IGeographicCoordinateSystem dstGCS;
        IProjectedCoordinateSystem dstPCS;
        IGeographicCoordinateSystem srcGCS;
        IProjectedCoordinateSystem srcPCS;

        /// <summary>
        /// EPSG codes of geographic systems, compared against AuthorityCode in Transform.
        /// </summary>
        const int ED50 = 4230; //Datum europeo de 1950
        const int ETRS89 = 4258; //European Terrestrial Reference System 1989 (datum europeo a partir de 1990)
        const int WGS84 = 4326;

        public DoublePoint Trf(DoublePoint point)
        {
            return Transform(point, FromSRID, srcPCS, srcGCS, ToSRID, dstGCS, dstPCS, Malla);
        }

        public DoublePoint TrfInv(DoublePoint point)
        {
            // Runs the same pipeline with source and destination swapped.
            return Transform(point, ToSRID, dstPCS, dstGCS, FromSRID, srcGCS, srcPCS, Malla);
        }

        /// <summary>
        /// Transforms the four corners and builds the result from them. The minimum X comes from
        /// the two left corners, the minimum Y from the two bottom corners, the maximum X from the
        /// right corners and the maximum Y from the top corners. A null box gives null.
        /// </summary>
        public DoubleBox Trf(DoubleBox box)
        {
            if (box == null) return null;

            var ll = new DoublePoint(box.XMin, box.YMin);
            var lh = new DoublePoint(box.XMin, box.YMax);
            var hl = new DoublePoint(box.XMax, box.YMin);
            var hh = new DoublePoint(box.XMax, box.YMax);

            ll = Trf(ll);
            lh = Trf(lh);
            hl = Trf(hl);
            hh = Trf(hh);

            return new DoubleBox(Math.Min(ll.X, lh.X), Math.Min(ll.Y, hl.Y), Math.Max(hl.X, hh.X), Math.Max(lh.Y, hh.Y));
        }

        public DoubleBox TrfInv(DoubleBox box)
        {
            if (box == null) return null;

            var ll = new DoublePoint(box.XMin, box.YMin);
            var lh = new DoublePoint(box.XMin, box.YMax);
            var hl = new DoublePoint(box.XMax, box.YMin);
            var hh = new DoublePoint(box.XMax, box.YMax);

            ll = TrfInv(ll);
            lh = TrfInv(lh);
            hl = TrfInv(hl);
            hh = TrfInv(hh);

            return new DoubleBox(Math.Min(ll.X, lh.X), Math.Min(ll.Y, hl.Y), Math.Max(hl.X, hh.X), Math.Max(lh.Y, hh.Y));
        }

        /// <summary>
        /// The double-checked lock loads the table once even under concurrent first calls.
        /// </summary>
        private static string SRID2WKT(int fromSRID)
        {
            if (sridDictionary == null)
            {
                lock (locker)
                {
                    if (sridDictionary == null)
                    {
                        sridDictionary = LoadSRIDDictionary();
                    }
                }
            }

            try
            {
                return sridDictionary[fromSRID];
            }
            catch (Exception ex)
            {
                // Wraps the lookup failure for an unknown SRID, keeping the SRID in the message
                // and the original exception as the inner exception.
                throw new Exception("SRID " + fromSRID + " no soportado", ex);
            }
        }

        private static bool IsGoogleMercator(int srid)
        {
            return srid == 3785 || srid == 900913 || srid == 3857;
        }

        /// <summary>
        /// Source systems arrive projected-first and destination systems geographic-first; TrfInv
        /// relies on this order when it swaps them.
        /// </summary>
        private static DoublePoint Transform(DoublePoint point, int fromSRID,
            ICoordinateSystem projectedCS1,
            ICoordinateSystem geographicCS1,
            int toSRID,
            ICoordinateSystem geographicCS2,
            ICoordinateSystem projectedCS2,
            Mallas Malla)
        {
            // Replacing the geographic side with WGS 84 makes the datum step see code 4326 for Web
            // Mercator.
            if (IsGoogleMercator(fromSRID)) geographicCS1 = GoogleMercatorCS();
            if (IsGoogleMercator(toSRID)) geographicCS2 = GoogleMercatorCS();

            var ctFactory = new CoordinateTransformationFactory();

            double[] pt = point.ToArray();

            // With no projected source system, pt is taken as already geographic.
            if (projectedCS1 != null)
            {
                if (IsGoogleMercator(fromSRID))
                {
                    pt[0] = GoogleMapsHelper.XToLon(pt[0]);
                    pt[1] = GoogleMapsHelper.YToLat(pt[1]);
                }
                else
                    pt = ctFactory.CreateFromCoordinateSystems(
                        projectedCS1, geographicCS1).MathTransform.Transform(pt);
            }

            // The datum test compares the authority codes of the geographic systems. Two systems
            // with the same code get no shift; systems without a code go through the library transform.
            var datum1 = geographicCS1.AuthorityCode;
            var datum2 = geographicCS2.AuthorityCode;

            // No shift is applied between ETRS89 and WGS84, which are treated as identical, or
            // between two systems with the same positive code. For example, 4258 to 4326 and 4230
            // to 4230 pass straight through, 4230 to 4258 runs Ed2Et, and 4326 to 4230 runs Et2Ed.
            if (!((datum1 == ETRS89 && datum2 == WGS84) ||
                (datum1 == WGS84 && datum2 == ETRS89) ||
                (datum1 == datum2 && datum1 > 0)))
            {
                if (datum1 == ED50 && (datum2 == ETRS89 || datum2 == WGS84))
                {
                    var ntrf = new NTV2DatumShift();
                    // The out arguments write the shifted pair back into pt, and Malla is passed
                    // through to the shift.
                    ntrf.Ed2Et(pt[0], pt[1], out pt[0], out pt[1], Malla);
                }
                else
                    if ((datum1 == ETRS89 || datum1 == WGS84) && datum2 == ED50)
                    {
                        var ntrf = new NTV2DatumShift();
                        ntrf.Et2Ed(pt[0], pt[1], out pt[0], out pt[1], Malla);
                    }
                    else
                        pt = ctFactory.CreateFromCoordinateSystems(
                            geographicCS1, geographicCS2).MathTransform.Transform(pt);
            }

            // With no projected destination system, the geographic result is returned as is.
            if (projectedCS2 != null)
            {
                if (IsGoogleMercator(toSRID))
                {
                    pt[0] = GoogleMapsHelper.LonToX(pt[0]);
                    pt[1] = GoogleMapsHelper.LatToY(pt[1]);
                }
                else
                    pt = ctFactory.CreateFromCoordinateSystems(
                        geographicCS2, projectedCS2).MathTransform.Transform(pt);
            }

            // X and Y are set from the transformed array and tagged with the destination SRID.
            return new DoublePoint(toSRID, point) { X = pt[0], Y = pt[1] };
        }

        /// <summary>
        /// Loads the table without the lock. An unknown SRID throws KeyNotFoundException unwrapped.
        /// </summary>
        public string GetWKT(int srid)
        {
            if (sridDictionary == null)
            {
                sridDictionary = LoadSRIDDictionary();
            }
            return sridDictionary[srid];
        }

        /// <summary>
        /// Returns 0 when the WKT does not parse. Otherwise it returns the system's own positive
        /// authority code if it has one, or else the first table entry whose parameters match.
        /// Failing that, it returns 0 for a projected system whose geographic code is -1, and -1
        /// with project set to true in any other case.
        /// </summary>
        public int ExistWKT(string wktIn, out bool project)
        {
            project = false;
            CoordinateSystemFactory csfIn = new CoordinateSystemFactory();

            if (sridDictionary == null)
            {
                lock (locker)
                {
                    if (sridDictionary == null)
                    {
                        sridDictionary = LoadSRIDDictionary();
                    }
                }
            }

            ICoordinateSystem inCS;

            try
            {
                inCS = csfIn.CreateFromWkt(wktIn);
            }
            catch
            {
                return 0;
            }

            var inPCS = inCS as IProjectedCoordinateSystem;
            var inGCS = inCS as IGeographicCoordinateSystem;

            if (inCS is IProjectedCoordinateSystem && inPCS.AuthorityCode > 0)
            {
                return (int)inPCS.AuthorityCode;
            }

            if (inCS is IGeographicCoordinateSystem && inGCS.AuthorityCode > 0)
            {
                return (int)inGCS.AuthorityCode;
            }

            // Every table WKT is parsed again on each call. When several entries match, the first
            // one in enumeration order wins.
            foreach (var item in sridDictionary)
            {
                var dstCS = csfIn.CreateFromWkt(item.Value);

                var dstPCS = dstCS as IProjectedCoordinateSystem;
                var dstGCS = dstCS as IGeographicCoordinateSystem;

                // Geographic systems are compared only with geographic entries, and projected
                // systems only with projected entries.
                if (inGCS != null && dstGCS != null)
                {
                    if (GeographicCompareWKT(inGCS, dstGCS))
                    {
                        return item.Key;
                    }
                }
                else if (inPCS != null && dstPCS != null)
                {
                    if (ProjectedCompareWKT(inPCS, dstPCS))
                    {
                        return item.Key;
                    }
                }
            }

            if (inCS is IProjectedCoordinateSystem && inPCS.GeographicCoordinateSystem.AuthorityCode == (-1))
            {
                return 0;
            }

            project = true;
            return -1;
        }

        /// <summary>
        /// Counts two systems as equal when their geographic systems match, their linear units have
        /// the same meters per unit, and EqualParams reports the same projection parameters.
        /// </summary>
        private bool ProjectedCompareWKT(IProjectedCoordinateSystem inPcs, IProjectedCoordinateSystem pCs)
        {
            if (GeographicCompareWKT(inPcs.GeographicCoordinateSystem, pCs.GeographicCoordinateSystem) &&
                inPcs.LinearUnit.MetersPerUnit == pCs.LinearUnit.MetersPerUnit &&
                inPcs.Projection.EqualParams(pCs.Projection))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Angular units are compared after rounding to 15 decimals; the prime meridian unit and
        /// longitude must match exactly.
        /// </summary>
        private bool GeographicCompareWKT(IGeographicCoordinateSystem inGcs, IGeographicCoordinateSystem gCs)
        {
            if (CompareDatumWKT(inGcs.HorizontalDatum, gCs.HorizontalDatum) &&
                Math.Round(inGcs.AngularUnit.RadiansPerUnit, 15) == Math.Round(gCs.AngularUnit.RadiansPerUnit, 15) &&
                inGcs.PrimeMeridian.AngularUnit.RadiansPerUnit == gCs.PrimeMeridian.AngularUnit.RadiansPerUnit &&
                inGcs.PrimeMeridian.Longitude == gCs.PrimeMeridian.Longitude)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only ellipsoid properties are compared, so two datums on the same ellipsoid count as
        /// equal.
        /// </summary>
        private bool CompareDatumWKT(IHorizontalDatum inHDatum, IHorizontalDatum hDatum)
        {
            if (inHDatum.Ellipsoid.AxisUnit.MetersPerUnit == hDatum.Ellipsoid.AxisUnit.MetersPerUnit &&
                inHDatum.Ellipsoid.InverseFlattening == hDatum.Ellipsoid.InverseFlattening &&
                inHDatum.Ellipsoid.IsIvfDefinitive == hDatum.Ellipsoid.IsIvfDefinitive &&
                inHDatum.Ellipsoid.SemiMajorAxis == hDatum.Ellipsoid.SemiMajorAxis &&
                inHDatum.Ellipsoid.SemiMinorAxis == hDatum.Ellipsoid.SemiMinorAxis)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Splits on '\n' only, so any '\r' stays at the end of the WKT. Lines starting with '#'
        /// are skipped, and only lines with exactly two ';' fields ("code;WKT") are kept. A
        /// non-numeric code throws FormatException and a duplicate code throws ArgumentException.
        /// </summary>
        private static Dictionary<int, string> LoadSRIDDictionary()
        {
            string t = ExtractFileContentFromZip(Path.Combine(Helpers.GetAppBinaryDirectory(), "SRID.zip"),
                                            "SRID.csv");

            var lines = t.Split(new char[] { '\n' });

            Dictionary<int, string> d = new Dictionary<int, string>();

            foreach (var line in lines)
            {
                if (!line.StartsWith("#"))
                {
                    var spl = line.Split(new char[] { ';' });
                    if (spl.Length == 2)
                    {
                        d.Add(int.Parse(spl[0]), spl[1]);
                    }
                }
            }
            return d;
        }

        private static string ExtractFileContentFromZip(string zipPath, string csvPath)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipFile zip = ZipFile.Read(zipPath))
                {
                    zip[csvPath].Extract(ms);
                }
                // Extract leaves the stream at its end, so it is rewound before reading.
                ms.Position = 0;
                using (StreamReader reader = new StreamReader(ms))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
