/*
 * Reprojects geometries between spatial reference codes by passing their coordinates through a
 * chain of geometry sinks. The area, line and point overloads of ChangeSRID all call DoChangeSRID,
 * which turns failures into ProjectionException. DoChangeSRID in turn calls DoChangeSRID2, which
 * streams the geometry from a GTypesPopulator through the chain into a GTypesBuilder.
 * CreateTransformingSink builds that chain from the two codes: an optional input stage to
 * geographic coordinates, an optional datum shift, and an optional output stage. Boxes are
 * reprojected through their corner points, and SqlGeometry values use the same chain ending in a
 * SqlGeometryBuilder.
 */
using System;

using Microsoft.SqlServer.Types;

using Bratetia.IGNTransformation;
using Bratetia.Geometry.Sinks;
using Bratetia.Geometry.Sinks.IGN;
using Bratetia.Geometry.Sinks.Projectors;

namespace Bratetia.Geometry.Transformations
{
    public static class Transformations
    {
        private const string PROJECTION_PROBLEM = "Se han producido errores en la proyección:";
        /// <summary>
        /// Geographic EPSG codes; NormalizeSRID reduces every supported code to one of these three.
        /// </summary>
        private const int SREFCODE_WGS84 = 4326;
        private const int SREFCODE_EDM50 = 4230;
        private const int SREFCODE_ETRS89 = 4258;

        /// <summary>
        /// Simple reprojects only corners P1 and P2; Extended also reprojects PA and PB and builds
        /// the box from all four.
        /// </summary>
        public enum BoxProjectionMode
        {
            Simple,
            Extended 
        }

        #region Public API

        public static GArea ChangeSRID(GArea geom, int inputSRID, int outputSRID)
        {
            // Overloads without a grid argument use GetDefaultGrid.
            return ChangeSRID(geom, inputSRID, outputSRID, GetDefaultGrid());
        }
        public static GArea ChangeSRID(GArea geom, int inputSRID, int outputSRID, TransformationGrid grid)
        {
            // The as cast gives null rather than an exception if the builder produced a different
            // type.
            return DoChangeSRID(geom, inputSRID, outputSRID, grid) as GArea;
        }

        public static GLine ChangeSRID(GLine line, int inputSRID, int outputSRID)
        {
            return ChangeSRID(line, inputSRID, outputSRID, GetDefaultGrid());
        }

        public static GLine ChangeSRID(GLine line, int inputSRID, int outputSRID, TransformationGrid grid)
        {
            return DoChangeSRID(line, inputSRID, outputSRID, grid) as GLine;
        }

        public static XPoint ChangeSRID(XPoint pto, int inputSRID, int outputSRID)
        {
            return ChangeSRID(pto, inputSRID, outputSRID, GetDefaultGrid());
        }
        public static XPoint ChangeSRID(XPoint pto, int inputSRID, int outputSRID, TransformationGrid grid)
        {
            return DoChangeSRID(pto, inputSRID, outputSRID, grid) as XPoint;
        }

        public static XBox ChangeSRID(XBox box, int inputSRID, int outputSRID, BoxProjectionMode mode)
        {
            return ChangeSRID(box, inputSRID, outputSRID, mode, GetDefaultGrid());
        }

        public static XBox ChangeSRID(XBox box, int inputSRID, int outputSRID, BoxProjectionMode mode, TransformationGrid grid)
        {
            // A mode outside the two cases leaves gb null, and null is returned.
            XBox gb = null;
            XPoint p1 = null;
            XPoint p2 = null;

            switch (mode)
            {
                case BoxProjectionMode.Simple:
                    // Corners go through point ChangeSRID, so with equal codes the box is rebuilt
                    // from the original point objects.
                    p1 = ChangeSRID(box.P1, inputSRID, outputSRID, grid);
                    p2 = ChangeSRID(box.P2, inputSRID, outputSRID, grid);
                    gb = new XBox(p1, p2);
                    break;

                case BoxProjectionMode.Extended:

                    XPoint pb = null, pa = null;
                    pb = ChangeSRID(box.PB, inputSRID, outputSRID, grid); 
                    pa = ChangeSRID(box.PA, inputSRID, outputSRID, grid);
                    p1 = ChangeSRID(box.P1, inputSRID, outputSRID, grid);
                    p2 = ChangeSRID(box.P2, inputSRID, outputSRID, grid);

                    // After reprojection, P1 and P2 alone need not bound the transformed
                    // rectangle, so the box is built from all four projected corners.
                    XPoint[] gp = new XPoint[] { 
                        pb, 
                        pa,
                        p1,
                        p2
                    };
                    gb = new XBox(gp);

                    break;
                default:
                    break;
            }
        

            return gb;
        }
        #endregion

        #region SqlGeometry

        public static SqlGeometry ChangeSRID(SqlGeometry geo, int outputSRID)
        {
            return ChangeSRID(geo, outputSRID, GetDefaultGrid());
        }
        public static SqlGeometry ChangeSRID(SqlGeometry geo, int outputSRID, TransformationGrid grid)
        {
            SqlGeometry geotemp;

            // The input code comes from the geometry's own STSrid; no rounding stage is added
            // here, unlike DoChangeSRID2 for 994 output codes.
            try
            {
                // Crear la estructura para recibir la conversión de geo
                SqlGeometryBuilder sgb = new SqlGeometryBuilder();
                
                // Conseguir la conversión
                geo.Populate(CreateTransformingSink(geo.STSrid.Value, outputSRID, sgb, grid));

                geotemp = sgb.ConstructedGeometry;
                
            }
            catch (Exception e)
            {
                throw new ProjectionException(geo.STSrid.Value, outputSRID, e.Message);
            }

            return geotemp;
        }
        #endregion

        #region Private Methods

        private static TransformationGrid GetDefaultGrid()
        {
            // 994258 selects the ETRS89 grid; 994230 and every other value select the ED50 grid.
            switch (SRID.SRIDpeninsula)
            {
                case 994230:
                    return TransformationGrid.TRANSFORMATION_GRID_EDM50;
                case 994258:
                    return TransformationGrid.TRANSFORMATION_GRID_ETRS89;
                default:
                    return TransformationGrid.TRANSFORMATION_GRID_EDM50;
            }
        }

        private static object DoChangeSRID(object inGeo, int inputSRID, int outputSRID, TransformationGrid grid)
        {
            object prGeo = null;

            try
            {
                prGeo = DoChangeSRID2(inGeo, inputSRID, outputSRID, grid);

                // The ProjectionException for a null result is itself caught by the handler below
                // and wrapped again, so its text ends up inside the outer message.
                if (prGeo == null)
                {
                    throw new ProjectionException(inputSRID, outputSRID, "No se ha podido realizar la proyección desde la geometría de partida.");
                }
            }
            catch (Exception e)
            {
                throw new ProjectionException(inputSRID, outputSRID, e.Message);
            }

            return prGeo;
        }
       
        private static object DoChangeSRID2(object inGeo, int inputSRID, int outputSRID, TransformationGrid grid)
        {
            // Equal codes return the input object itself, with no rounding.
            if (inputSRID == outputSRID)
            {
                return inGeo;
            }

            object gOut = null;
            GTypesPopulator o1Pop = new GTypesPopulator(inGeo);
            GTypesBuilder o2Bld = new GTypesBuilder();

            IGeometrySink junction;
            DelegateGeometrySink lnr;
            // For output codes starting with 994, a delegate sink placed just before the builder
            // rounds X and Y to two decimals through ReOpenValues.
            if (IsFactor(outputSRID))
            {
                lnr = new DelegateGeometrySink((TransformXYZMDelegate)ReOpenValues, o2Bld);
                junction = CreateTransformingSink(inputSRID, outputSRID, lnr, grid);
            }
            else
            {
                junction = CreateTransformingSink(inputSRID, outputSRID, o2Bld, grid);
            }

            // Every vertex passes through junction here; the builder holds the result only after
            // this call returns.
            o1Pop.Populate(junction, inputSRID, false);

            gOut = o2Bld.ConstructedGeometry;

            return gOut;
        }

        /// <summary>
        /// A esta función, le proveemos un GeometrySink, creado por nostros, y retornos una versión, para
        /// responder ante eventos 'on-the-fly'.
        /// </summary>
        private static IGeometrySink CreateTransformingSink(int inputSRID, int outputSRID, IGeometrySink geoSink, TransformationGrid grid)
        {
            // Each stage wraps the chain built so far, so the chain grows from the output end and
            // the last sink wrapped is the first to see coordinates. For 23030 → 25830 the order
            // is UtmGeoSink, an ED50_2_ETRS89 IGNSink, GeoUtmSink for zone 30, then geoSink.
            IGeometrySink junctionGeoSink = geoSink;

            // Both codes are normalized before any sink is built, so an unsupported code throws
            // NotSupportedException first.
            int inSRID = NormalizeSRID(inputSRID);
            int outSRID = NormalizeSRID(outputSRID);

            /// CASO: Factorizar/Defactorizar
            if (IsFactor(outputSRID))
            {
                // Factorizamos/Defactorizamos
                junctionGeoSink = new FacGeoMulSink(junctionGeoSink);
            }
            else if (outputSRID != outSRID)
            {
                // A non-994 output that normalizes to a different code lies in one of the UTM
                // ranges, so the chain ends by projecting to the zone given by its last two
                // digits.
                junctionGeoSink = new GeoUtmSink(SridFactor(outputSRID), junctionGeoSink);
            }

            /// CASO: Transformar de/a ED50 o de/a ETRS89.
            if (inSRID == SREFCODE_WGS84 || inSRID == SREFCODE_ETRS89)
            {
                if (outSRID == SREFCODE_EDM50)
                {
                    junctionGeoSink = new IGNSink(EIGNTransformation.ETRS89_2_ED50, outSRID, junctionGeoSink, grid);
                }
            }
            else if (outSRID == SREFCODE_WGS84 || outSRID == SREFCODE_ETRS89)
            {
                junctionGeoSink = new IGNSink(EIGNTransformation.ED50_2_ETRS89, outSRID, junctionGeoSink, grid);
            }

            // The three 994 input codes start with FacGeoDivSink, UTM inputs start with
            // UtmGeoSink, and geographic inputs enter the datum stage directly.
            if (
                inputSRID == 994230
                || inputSRID == 994326
                || inputSRID == 994258
                )
            {
                junctionGeoSink = new FacGeoDivSink(junctionGeoSink);
            }
            else if (inputSRID != inSRID)
            {
                junctionGeoSink = new UtmGeoSink(junctionGeoSink);
            }


            return junctionGeoSink;
        }

        private static bool IsFactor(int inputSRID)
        {
            // Tests the decimal text, so any code whose digits begin with 994 counts.
            return inputSRID.ToString().StartsWith("994");
        }
        private static short SridFactor(int sridFactor)
        {
            // Last two digits of the code; for example, 25830 gives 30 and 32631 gives 31.
            return Convert.ToInt16(sridFactor % 100);
        }
        private static int NormalizeSRID(int srid)
        {
            if (srid == SREFCODE_WGS84 || srid == SREFCODE_EDM50 || srid == SREFCODE_ETRS89)
            {
                return srid;
            }

            // 994 codes map to the geographic code in their last four digits. The UTM ranges map
            // to their datum: 32601–32660 to WGS84, 23027–23038 to ED50, and 25827–25838 to
            // ETRS89.
            if (srid == 994326)
            {
                return SREFCODE_WGS84;
            }

            if (srid == 994230)
            {
                return SREFCODE_EDM50;
            }

            if (srid == 994258)
            {
                return SREFCODE_ETRS89;
            }

            if (srid >= 32601 && srid <= 32660)
            {
                return SREFCODE_WGS84;
            }

            if (srid >= 23027 && srid <= 23038)
            {
                return SREFCODE_EDM50;
            }

            if (srid >= 25827 && srid <= 25838)
            {
                return SREFCODE_ETRS89;
            }

            throw new NotSupportedException(string.Format("Problemas a la normalizar el srid: {0}.", srid));
        }
        private static void ReOpenValues(double a, double b, double? d, double? e, out double v, out double s, out double? z, out double? m)
        {
            // X and Y are rounded to two decimals; Z and M pass through unchanged.
            v = System.Math.Round(a, 2);
            s = System.Math.Round(b, 2);
            z = d;
            m = e;
        }
        #endregion

    }
}
