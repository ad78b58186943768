using System;
using System.Data.SqlTypes;
using Bratetia.Cryptography;
using Bratetia.CoordinateSystem;

namespace Bratetia.Geometry
{
	/// <summary>
	/// Box in UTM units tagged with a zone. The default zone is 30.
	/// </summary>
	public class UtmBox : XBox
	{

		#region Constructores
		private Datum _DatumENUtm;

		public UtmBox():base()
		{   
			Zone = 30;
		}
		public UtmBox(XPoint[] arrP, short zone):base(arrP)
		{   
			Zone = zone;
		}
		public UtmBox(XPoint p1, XPoint p2, short zone):base(p1, p2)
		{
			_Zone = zone;
		}
		public UtmBox(double x1, double y1, double x2, double y2, short zone):base(x1, y1, x2, y2)
		{
			_Zone = zone;
		}
		public UtmBox(XBox ub, short zone):base(ub.P1, ub.P2)
		{
			_Zone = zone;
		}
		
		public UtmBox(XBox ub, short zone, CoordinateSystem.Datum pdatum):base(ub.P1, ub.P2)
		{
			_Zone = zone;
			Datum = pdatum;
		}

		/// <summary>
		/// Copies the corners and the zone only. The datum and Srid are worked out again when first
		/// read.
		/// </summary>
		public UtmBox(UtmBox ube):base(ube.P1, ube.P2)
		{
			_Zone = ube.Zone;
		}
		#endregion Constructores

		#region Propiedades
		private short _Zone = 30;
		public short Zone
		{
			get
			{
				return _Zone;
			}
			set
			{
				_Zone = value;
			}
		}
		
		public double Perimeter
		{
            get
            {
                return 2 * (Width + Height);
            }
		}
        
        public double Surface
        {
            get
            {
                return Width * Height;
            }
        }

		/// <summary>
		/// Se establece o se lee el Datum de la Caja Rectangular de Coordenadas UTM 
		/// </summary>
		public Bratetia.CoordinateSystem.Datum Datum
		{
			get
			{
				// Computed once from the center and zone, then cached. Later moves of the box do
				// not refresh it.
				if (_DatumENUtm == null)
					_DatumENUtm = UtmProjector.GetDatum(this.Center.X, this.Center.Y, this.Zone);
				return _DatumENUtm;
			}

			set
			{
				_DatumENUtm = value;
			}
		}

        private int _Srid = 0;
		/// <summary>
		/// Se establece o se lee la proyección espacial SRID asociada a la Caja Rectangular de Coordenadas UTM.
		/// </summary>
		public int Srid
		{
			get
			{   
				// Zero means unset. Drops the first three digits of the base value and appends the
				// zone. Example: base 1234567 with zone 30 gives 456730.
				if (_Srid == 0)
				{
					int sridBase = SRID.GetDinanetSrid(this.Datum);
					// Si no es cero se hace pues en otro caso da error la conversión
					if (sridBase != 0)
						_Srid = Convert.ToInt32(sridBase.ToString().Remove(0, 3) + Zone);
				}
				return _Srid;
			}
			set
			{
				_Srid = value;
			}
		}
		/// <summary>
		/// Comprueba la igualdad o no de dos cajas de coordenadas UTM.
		/// </summary>
		/// <param name="ube">Caja Rectangular de coordenadas UTM a comparar con la actual.</param>
		/// <returns>Devuelve un booleano con el resultado de la comparación.</returns>
		public bool Equals(UtmBox ube)
		{
			// The datum is not compared.
			return (base.Equals((XBox)ube) && ube._Zone == _Zone);
		}
		
		/// <summary>
		/// Firma una UTM
		/// </summary>
		public void Sign()
		{
			// Order is P1.X, P1.Y, P2.X, P2.Y. The signed values are written straight into the
			// corners without normalizing.
			double[] coo = new double[]{this.P1.X, this.P1.Y, this.P2.X, this.P2.Y};
			coo = DoubleSignature.SignDoubleArr(coo);
			this.minCorner.X = coo[0];
			this.minCorner.Y = coo[1];
			this.maxCorner.X = coo[2];
			this.maxCorner.Y = coo[3];
		}
		#endregion Propiedades

	}
}
