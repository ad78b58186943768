/*
 * Describes a reference ellipsoid from its name, semi-major axis and flattening, and precomputes
 * derived constants that other classes read through internal properties. SetConstants fills every
 * derived field in one pass. It runs from the constructor when calculateConstants is true and
 * again whenever Semimajoraxis or Flattening is set, so the derived values follow the current axis
 * and flattening. The internal helpers give per-latitude radii of curvature and the
 * footpoint-latitude series.
 */
using System;

namespace Bratetia.CoordinateSystem
{
    public abstract class Datum
    {
        private string name;
        private double semiMajorAxis;
        private double semiMinorAxis;
        private double flattening;
        private double eccentricitySqr;
        private double secondEccentricitySqr;
        private double secondFlattening;
        private double paramE1;

        private double paramM0, paramM1, paramM2, paramM3;

        private double Fi1_z, Fi1_A, Fi1_B, Fi1_C;

        private double se8, se9, se252;

        #region Constructors

        public Datum(string name, double a, double f): this(name, a, f, true)
        {}

        /// <summary>
        /// With calculateConstants false only name, a and f are stored; Semiminoraxis, the
        /// eccentricities and all series terms stay 0 until a setter runs SetConstants.
        /// </summary>
        public Datum(string name, double a, double f, bool calculateConstants)
        {
            this.name = name;
            this.semiMajorAxis = a;
            this.flattening = f;

            if(calculateConstants)
            {
                SetConstants(a, f);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Order matters: semiMinorAxis, secondEccentricitySqr, paramE1 and the series below each
        /// read values set above them.
        /// </summary>
        private void SetConstants(double a, double f)
        {
            this.semiMajorAxis = a;
            this.flattening = f;

            // Example with f = 0.5: e² = 0.5 × 1.5 = 0.75, secondFlattening = 1/3, b = a/2, e′² =
            // 0.75 / 0.25 = 3, paramE1 = (1 − 0.5)/(1 + 0.5) = 1/3.
            this.secondFlattening = f / (2 - f);
            this.eccentricitySqr = f * (2 - f);

            this.semiMinorAxis = this.semiMajorAxis - this.semiMajorAxis * f;

            this.secondEccentricitySqr = this.eccentricitySqr / (1 - this.eccentricitySqr);

            

            this.paramE1 = (1 - Math.Sqrt(1 - this.eccentricitySqr)) / (1 + Math.Sqrt(1 - this.eccentricitySqr));


            double eSqr2 = Math.Pow(this.eccentricitySqr, 2);
            double eSqr3 = Math.Pow(this.eccentricitySqr, 3);
            double eSqr24 = Math.Pow(this.eccentricitySqr, 24);
            // paramM0 to paramM3 are coefficients of the meridian-arc series in e², read only
            // through the internal properties.
            paramM0 = 1 - this.eccentricitySqr / 4 - 3 * eSqr2 / 64 - 5 * eSqr3 / 256 - 7 * eSqr24 / 16384;
            paramM1 = 3 * this.eccentricitySqr / 8 + 3 * eSqr2 / 32 + 45 * eSqr3 / 1024;
            paramM2 = 15 * eSqr2 / 256 + 45 * eSqr3 / 1024;
            paramM3 = 35 * eSqr3 / 3072;



            // Fi1_z is the divisor that turns a northing into the rectifying angle μ in Fi1Param.
            this.Fi1_z = this.semiMajorAxis * (1 - this.eccentricitySqr / 4 - 3 * eSqr2 / 64 - 5 * eSqr3 / 256);
            // Fi1_A, Fi1_B and Fi1_C weight sin 2μ, sin 4μ and sin 6μ in the footpoint-latitude
            // series.
            this.Fi1_A = 3 * this.paramE1 / 2 - 27 * Math.Pow(this.paramE1, 3) / 32;
            this.Fi1_B = 21 * Math.Pow(this.paramE1, 2) / 16 - 55 * Math.Pow(this.paramE1, 4) / 32;
            this.Fi1_C = 151 * Math.Pow(this.paramE1, 3) / 96;


            this.se8 = this.secondEccentricitySqr * 8;
            this.se9 = this.secondEccentricitySqr * 9;
            this.se252 = this.secondEccentricitySqr * 252;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Names of the datums of this library, as Name returns them.
        /// </summary>
        public const string ED50 = "ED50";
        public const string ETRS89 = "ETRS89";
        public const string WGS84 = "WGS84";

        public string Name
        {
            get { return this.name; }
        }

        public double Semimajoraxis
        {
            get { return this.semiMajorAxis; }
            // Setting the axis recomputes all derived constants with the current flattening; the
            // Flattening setter does the same with the current axis.
            set { SetConstants(value, this.flattening); }
        }
        public double Semiminoraxis
        {
            get { return this.semiMinorAxis; }
        }
        public double Flattening
        {
            get { return this.flattening; }
            set { SetConstants(this.semiMajorAxis, value); }
        }

        public double SecondFlattening
        {
            get { return this.secondFlattening; }
        }

        public double EccentricitySqr
        {
            get { return this.eccentricitySqr; }
        }

        public double SecondEccentricitySqr
        {
            get { return this.secondEccentricitySqr; }
        }

        public double E1Param
        {
            get { return this.paramE1; }
        }

        #endregion

        #region Internal properties

        internal double ParamM3
        {
            get { return paramM3; }
        }
        internal double ParamM2
        {
            get { return paramM2; }
        }
        internal double ParamM1
        {
            get { return paramM1; }
        }
        internal double ParamM0
        {
            get { return paramM0; }
        }

        internal double Se8
        {
            get { return this.se8; }
        }

        internal double Se9
        {
            get { return this.se9; }
        }

        internal double Se252
        {
            get { return this.se252; }
        }

        #endregion

        #region Internal Methods

        internal double ParamCi(double lat)
        {
            return this.secondEccentricitySqr * Math.Pow(Math.Cos(lat), 2);
        }

        internal double ParamNi(double lat)
        {
            // At lat 0 this equals a; lat is in radians.
            return this.semiMajorAxis / Math.Sqrt(1 - this.eccentricitySqr * Math.Pow(Math.Sin(lat), 2));
        }

        internal double Fi1Param(double y, double falseNorth, double scaleFactor)
        {
            // falseNorth is added unscaled to y/scaleFactor; the result is μ plus the sine series,
            // in radians. Example: y = 0 and falseNorth = 0 give μ = 0 and a result of 0.
            double p1 = falseNorth + y / scaleFactor;
            double p2 = p1 / this.Fi1_z;
            double p3 = p2 + this.Fi1_A * Math.Sin(2 * p2);
            double p4 = this.Fi1_B * Math.Sin(4 * p2) + this.Fi1_C * Math.Sin(6 * p2);
            return (p3 + p4);
        }

        internal double R1Param(double angle)
        {
            // Meridian radius of curvature; at the equator it is a(1 − e²), its smallest value.
            double p1 = Math.Pow(1 - this.eccentricitySqr * Math.Pow(Math.Sin(angle), 2), 1.5);
            return (this.semiMajorAxis * (1 - this.eccentricitySqr) / p1);
        }

        #endregion

        #region Other properties

        public double[][] ParameterMatriz
        { 
          get
          {
              return null;
          }
        }

        #endregion

    }
}
