//Cálculos Geodésicos 2003 pag 64
namespace Bratetia.Argos.Sinks.Projectors.UTM
{
	public class Datum
	{
		public string Name { get; private set; }

	    /// <summary>
	    /// Each datum takes a semi-major axis in metres and a flattening; ETRS89 is given its
	    /// flattening as a decimal instead of a reciprocal.
	    /// </summary>
	    public static readonly Datum WGS84 = new Datum("WGS84", 6378137.0, 1.0 / 298.257223563);
	    public static readonly Datum ED50 = new Datum("ED50", 6378388.0, 1.0 / 297.0);
	    /// <summary>
	    /// These instances are shared statics, and the setters below change them for every user.
	    /// </summary>
	    public static readonly Datum ETRS89 = new Datum("ETRS89", 6378137.0, 0.003352810681182319);

        double semiMajorAxis;
        double semiMinorAxis;
        double f;
        double e;
        double E2; //Eccentricidad al cuadrado del elipsoide
        double _esp; //Segunda eccentricidad al cuadrado

        DistanceAlongMeridianTool _damTool;

        DistanceAlongMeridianTool damTool
        {
            get
            {
                if (_damTool == null)
                {
                    // Built from E2 only once; changing the axis or the flattening later does not
                    // rebuild it, so meridian lengths keep the old eccentricity.
                    _damTool = new DistanceAlongMeridianTool(this.E2);
                }
                return _damTool;
            }
        }

        /// <summary>
        /// Inicia una nueva instancia de la clase Datum
        /// </summary>
        /// <param name="name">Nombre del elipsoide</param>
        /// <param name="a">Semieje mayor del elipse en metros</param>
        /// <param name="f">Achatamiento del elipsoide</param>
        public Datum(string name, double a, double f) 
        {
            this.Name = name;
            this.SetValues(a, f);
        }

        /// <summary>
        /// Inicia o actualiza las variables derivadas de los parámetros
        /// </summary>
        /// <param name="a">Semeje mayor del elipsoide</param>
        /// <param name="f">Achatamiento del elipsoide</param>
        private void SetValues(double a, double f) 
        {
            this.semiMajorAxis = a;
            this.semiMinorAxis = a - a * f;

            this.f = f;
            // Holds the reciprocal of the flattening, for example about 298.257 for WGS84, and not
            // an eccentricity.
            this.e = 1.0 / f;

            // E2 = 2f - f²
            this.E2 = f * (2.0 - f);
            // Second eccentricity squared e'² = e²/(1−e²), about 0.0067395 for WGS84.
            this._esp = E2 / (1.0 - this.E2);
        }

        /// <summary>
        /// Obtiene o establece el valor del semieje mayor del elipsoide
        /// </summary>
        public double Semimajoraxis 
        {
            get { return this.semiMajorAxis; }
            set { SetValues(value, this.f); }
        }

        /// <summary>
        /// Obtiene el valor del semieje menor del elipsoide
        /// </summary>
        public double Semiminoraxis 
        {
            get { return this.semiMinorAxis; }
        }

        public double Flattening 
        {
            get { return this.f; }
            set { this.SetValues(this.semiMajorAxis, value); }
        }

        public double EccentricitySqr 
        {
            get { return this.E2; }
        }

        public double SecondEccentricitySqr 
        {
            get { return this._esp; }
        }

        /// <summary>
        /// Obtiene la longitude de un arco de meridiano definido por el centro de coordenadas y el punto phi
        /// </summary>
        /// <param name="phi">Valor de la latitud del extremo donde se calclará la longitud, usado con función inversa</param>
        /// <returns>Distancia entre el centro de coordenadas y el punto de latitud phi</returns>
        internal double MeridianLength(double phi) 
        {
            return this.damTool.Length(phi);
        }


        internal double Phi1(double arg) 
        {
            return damTool.Phi1(arg);
        }
	}
}
