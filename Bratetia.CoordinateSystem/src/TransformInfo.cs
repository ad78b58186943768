/*
 * Picks the WGS84 and ED50 transformation parameter rows for the box containing a point, and
 * stores them in static fields shared by every caller, so each call overwrites the previous rows.
 */
namespace Bratetia.CoordinateSystem
{
    /// <summary>
    /// Tranformation conversion parameter values of a given point
    /// </summary>
	public static class TransformInfo
	{
        public static void SetTransformParameters(CoordinateCartographic carto)
        {
            if (carto.Datum is DatumED50)
            {
                CoordinateUTM utm = carto.ToUtm();
                // NumBox returns 0 when no box in the point's zone contains it, so row 0 is stored
                // then; one index selects both tables.
                int cont = utm.NumBox();
                TransformInfo.TransformParametersWGS84 = DatumWGS84.ParameterMatriz[cont];
                TransformInfo.TransformParametersED50 = DatumED50.ParameterMatriz[cont];
            }
            else
            {
                // Other datums are first moved to ED50 by Molodensky, so the box lookup always
                // runs on ED50 UTM coordinates.
                DatumED50 datum2 = new DatumED50();
                CoordinateGeographic geo = carto.ToGeo();
                geo.ChangeDatumMolodensky(datum2);
                CoordinateUTM utm2 = Projection.GeoToUtm(geo);
                int cont = utm2.NumBox();
                TransformInfo.TransformParametersWGS84 = DatumWGS84.ParameterMatriz[cont];
                TransformInfo.TransformParametersED50 = DatumED50.ParameterMatriz[cont];
            }
        }

        public static double[] UTMCaja = new double[10];
        public static double[] TransformParametersWGS84 = new double[9];
        public static double[] TransformParametersED50 = new double[9];
        public static bool FixedTransformation = false;
	}
}
