/*
 * Computes the bounding box of every vertex fed through the sink. Each coordinate from BeginFigure
 * or AddLine widens West/East by its x and South/North by its y. SetSrid insists that one SRID is
 * used across all calls.
 */
using System;
using System.Linq;
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks
{
    public class ExtentsSink : IGeometrySink
    {
        public double South { get; private set; }
        public double North { get; private set; }
        public double East { get; private set; }
        public double West { get; private set; }
        public int Srid { get; private set; }
        private bool sridSetted;

        public ExtentsSink()
        {
            // The bounds start inverted so that the first coordinate sets all four at once; if no
            // vertex ever arrives, South stays above North and West stays above East.
            this.South = double.MaxValue;
            this.North = double.MinValue;
            this.East = double.MinValue;
            this.West = double.MaxValue;
            this.sridSetted = false;
        }
        private void AddCoordinate(double x, double y)
        {
            this.South = Math.Min(this.South, y);
            this.North = Math.Max(this.North, y);
            this.East = Math.Max(this.East, x);
            this.West = Math.Min(this.West, x);
        }

        #region IGeometrySink Members

        public void AddLine(double x, double y, double? z, double? m)
        {
            AddCoordinate(x, y);
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            AddCoordinate(x, y);

        }

        public void BeginGeometry(OpenGisGeometryType type)
        {
        }

        public void EndFigure()
        {
        }

        public void EndGeometry()
        {
        }

        public void SetSrid(int srid)
        {
            // The first SRID is stored, and any later call with a different value throws; for
            // example 4326 followed by 3857 fails, while 4326 twice passes.
            if (!this.sridSetted)
            {
                this.Srid = srid;
                this.sridSetted = true;
            }
            else
            {
                if (srid != this.Srid)
                    throw new Exception("Srid must be uniform");
            }
        }
        #endregion

    }
}
