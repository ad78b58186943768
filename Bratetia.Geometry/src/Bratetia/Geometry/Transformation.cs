/*
 * Maps points, boxes and shapes between UTM coordinates, geographic coordinates and a pixel
 * rectangle, and builds GDI+ paths for areas and lines. Both constructors turn their input into a
 * UTM box. That box is clamped to a minimum size and a maximum width, then widened to the
 * rectangle's aspect ratio, and finally passed with the rectangle to Transformation_Init.
 * Transformation_Init stores the box and rectangle and builds the three mappers that the other
 * methods use. UTM↔view conversions use m_transformation, geographic↔UTM conversions use the
 * shared UtmProjector instance, fast geographic→view conversions use m_fastTrf, and direct
 * geographic paths use m_directTransformation. View→geographic conversions first call ViewToUtm
 * and then unproject with the stored zone.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Bratetia.TransverseMercator;
using Bratetia.CoordinateSystem;


namespace Bratetia.Geometry
{

	public class Transformation
	{

		#region Home Made Private Members

		/// <summary>
		/// Scale-and-offset mapper fitted on the stored UTM box and view rectangle; every UtmToView
		/// and ViewToUtm call goes through it.
		/// </summary>
		Trf4Points m_transformation;
		/// <summary>
		/// Same kind of mapper, fitted on the geographic box enclosing the UTM extent, so
		/// geographic coordinates reach the screen by a plain scale and offset.
		/// </summary>
		Trf4Points m_directTransformation;

		/// <summary>
		/// Built from the stored box and m_transformation; serves FastGeoToView and GenPath.
		/// </summary>
		FastTrf m_fastTrf;


		#region UtmBox related members
		/// <summary>
		/// Limited geometry to shown
		/// </summary>
		UtmBox m_limitedUtmBox;
		/// <summary>
		/// Target rectangle after Transformation_Init raised each side to at least 5 pixels.
		/// </summary>
		RectangleF m_viewRectangle;
		#endregion

		/// <summary>
		/// Geographic box obtained by unprojecting m_limitedUtmBox in its own zone; it is also the
		/// source box of m_directTransformation.
		/// </summary>
		XBox _includingGBox;

		bool m_bPaintGeographics;

		#endregion

		#region Constructor
		/// <summary>
		/// The box is limited before it is normalized: CalcScale inside NormalizeUtmBox divides by
		/// the box width and height, which LimitBox raises to at least 0.01.
		/// </summary>
		public Transformation(UtmBox ubEx, RectangleF rDst)
		{
			try
			{
				// Normalizamos UtmBox y el target RectangleF
				ubEx = NormalizeUtmBox(LimitBox(ubEx), rDst);
				// Inicializamos las transformaciones
				this.Transformation_Init(ubEx, rDst);
			}
			catch (Exception e)
			{
				// Exceptions go to ExceptionHandler and are not rethrown; if this happens before
				// Transformation_Init completes, the mapper fields stay unset.
				ExceptionHandler.ShowException(e);
			}

		}
		public Transformation(XBox gb, RectangleF rDst)
		{
			try
			{
				// The geographic box is projected in the zone the projector picks for it, then
				// limited and normalized exactly as in the UTM constructor.
				UtmProjector g2u = UtmProjector.GetInstance();
				// Normalizamos UtmBox y el target RectangleF
				UtmBox ubEx = new UtmBox((XBox)g2u.GeoToUtm(gb), g2u.GetUtmZone(gb));
				ubEx = NormalizeUtmBox(LimitBox(ubEx), rDst);
				// Inicializamos las transformaciones
				this.Transformation_Init(ubEx, rDst);
			}
			catch (Exception e)
			{
				ExceptionHandler.ShowException(e);
			}


		}

		#endregion



		#region Setter and getter methods

		public UtmBox UtmBox
		{
			get
			{
                // Builds a new box from the stored corners and zone on every read.
                return new UtmBox(new XBox(m_limitedUtmBox.P1,m_limitedUtmBox.P2),m_limitedUtmBox.Zone);
			}
		}
		public RectangleF Rectangle
		{
			get
			{
                // A negative side is reported as 5, because the Max of a negative number and 5 is
                // 5; for example, width -3 becomes 5 while width 120 stays 120.
                float width=(m_viewRectangle.Width<0)?System.Math.Max(m_viewRectangle.Width,5):m_viewRectangle.Width;
                float height=(m_viewRectangle.Height<0)?System.Math.Max(m_viewRectangle.Height,5):m_viewRectangle.Height;

                return new RectangleF(m_viewRectangle.Left, 
                                      m_viewRectangle.Top, 
                                      width, 
                                      height);
			}
		}
		public XBox IncludingGBox 
		{
			get
			{
				return _includingGBox;
			}
		}
		public bool PaintGeographics 
		{
			get
			{
				return m_bPaintGeographics;
				
			}
			set
            {
                m_bPaintGeographics = value;
            }
        }
        #endregion

        #region Projection

        #region Utm->View

        public PointF UtmToView(XPoint p)
        {
            // Uses only the X and Y scale and offset terms of the fit and rounds both results to
            // whole pixels.
            return m_transformation.ToView(p);
        }
        public PointF[] UtmToView(XPoint[] p)
        {
            return m_transformation.ToViewArray(p);
        }
        /// <summary>
        /// Corner P1 gives the left and bottom of the result and P2 the right and top, because the
        /// fit sends larger northings to smaller screen Y.
        /// </summary>
        public RectangleF UtmToView(UtmBox ub)
        {
            return m_transformation.ToViewRect(ub);
        }
        #endregion

        #region View->Utm



        public XPoint ViewToUtm(PointF p)
        {
            // Inverts the fit without rounding, so ViewToUtm(UtmToView(p)) can differ from p by up
            // to half a pixel on each axis.
            return m_transformation.ToUtm(p);
        }
        public XPoint[] ViewToUtm(PointF[] p)
        {
            XPoint[] ret = new XPoint[p.Length];
            int i = 0;
            foreach (PointF item in p)
            {
                ret[i++] = m_transformation.ToUtm(item);
            }
            return ret;
        }
        public UtmBox ViewToUtm(RectangleF r)
        {
            // The rectangle's bottom-left and top-right corners become the box corners; the zone
            // is always the stored box's zone.
            return new UtmBox(m_transformation.ToUtmBox(r), 
                m_limitedUtmBox.Zone);
        }
        #endregion

        #region Geo->Utm
        public XPoint GeoToUtm(XPoint gp, short zone)
        {
            UtmProjector g2u = UtmProjector.GetInstance();
            return g2u.GeoToUtm(gp, zone);

        }
        public XPoint[] GeoToUtm(XBox gb)
        {
            UtmProjector g2u = UtmProjector.GetInstance();
            // Returns the four corners of the projected box in the order P1, PA, P2, PB.
            UtmBox utmbox = g2u.GeoToUtm(gb);

            return new XPoint[] { 
                utmbox.P1, 
                utmbox.PA,
                utmbox.P2,
                utmbox.PB
            };
        }
        #endregion

        #region Utm->Geo
        public XPoint UtmToGeo(XPoint up, short zone)
        {
            UtmProjector g2u = UtmProjector.GetInstance();
            return g2u.UtmToGeo(up, zone);
        }
        public XPoint[] UtmToGeo(UtmBox ub)
        {
            UtmProjector g2u = UtmProjector.GetInstance();
            return g2u.UtmToGeo((XBox)ub, ub.Zone);
        }
        #endregion

        #region Fast Projections
        /// <summary>
        /// These overloads delegate to m_fastTrf, whose mapping is fixed by the box and UTM fit
        /// given to it in Transformation_Init.
        /// </summary>
        public PointF FastGeoToView(XPoint gp)
        {
            return m_fastTrf.ToScreenPoint(gp);
        }
        public PointF[] FastGeoToView(GLine gl)
        {
            return m_fastTrf.ProjectLine(gl);
        }
        public RectangleF FastGeoToView(XBox gb)
        {
            return m_fastTrf.BoxRectangle(gb);
        }
        #endregion

        #region Geo->View && View->Geo
        public XPoint ViewToGeo(PointF p)
        {
            // Unprojects with the stored box's zone, whichever zone the point itself would fall
            // in.
            XPoint up = this.ViewToUtm(p);
            UtmProjector g2u = UtmProjector.GetInstance();
            return g2u.UtmToGeo(up, m_limitedUtmBox.Zone);
        }
        public XBox ViewToGeo(RectangleF rf)
        {
            UtmBox ub = this.ViewToUtm(rf);
            UtmProjector g2u = UtmProjector.GetInstance();

            // ViewToUtm has already set this box's zone to the stored zone, so the unprojection
            // uses it.
            return new XBox(g2u.UtmToGeo((XBox)ub, ub.Zone));
        }
        
        #endregion

        #region Path Generation

        #region Direct transformation to GeoGraphics

        /// <summary>
        /// A null area gives an empty path, and rings with fewer than three points are left out.
        /// </summary>
        public GraphicsPath GenDirectPath(GArea ga)
        {
            return m_directTransformation.BuildAreaPath(ga);
        }
        /// <summary>
        /// A line with fewer than two points gives an empty path; otherwise the figure is left
        /// open.
        /// </summary>
        public GraphicsPath GenDirectPath(GLine gl)
        {
            return m_directTransformation.BuildLinePath(gl);
        }

        #endregion

        #region Utm to View
        public GraphicsPath GenPath(GArea ga)
        {
			// Unlike GenDirectPath, these paths come from m_fastTrf.
			return m_fastTrf.AreaPath(ga);
        }
        public GraphicsPath GenPath(GLine gl)
        {
            return m_fastTrf.LinePath(gl);
        }
        #endregion
        #endregion

        #endregion

        #region Helping Methods

        /// <summary>
        /// The minimum size is applied before the width cap, so the cap always sees sides of at
        /// least 0.01.
        /// </summary>
        public static UtmBox LimitBox(UtmBox ube)
        {

            ube = EnsureMinUtmBoxSize(ube);
            ube = EnsureMaximumProjectionError(ube);
            return ube;
        }

        /// <summary>
        /// Inicializa miembros privados 
        /// por ja el método se llama Init y no constructor
        /// </summary>
        /// <param name="ub">Extension en UTM</param>
        /// <param name="r">Rectangulo en view</param>
        private void Transformation_Init(UtmBox ub, RectangleF r)
        {
			// Sides under 5 pixels are raised to 5, so the fit and the stored rectangle are always
			// at least 5 by 5.
			if (r.Width < 5)
			{
				r.Width = 5;
			}

			if (r.Height < 5)
			{
				r.Height = 5;
			}


			// El ancho no puede ser 'cero'
            if (r.Width == 0 || r.Height == 0)  
            {
                throw new ArgumentException("El tamaño de la ventana no es válido.", "ventana");
            }

            

            // Both fields must be set before the mappers below, because the UtmBox property and
            // FastTrf read them.
            m_limitedUtmBox = ub;
            m_viewRectangle = r;

            // bbox ve utmBox+PA+PB implícito
            m_transformation = new Trf4Points(this.UtmBox, m_viewRectangle);
            // Pretendemos solucionar el problema de los BAD TRANSLATION. El
            // BAD TRANSLATION es consecuncia de la proyección UTM.
            m_fastTrf = new FastTrf(m_limitedUtmBox, m_transformation);

            // The enclosing geographic box and its direct mapper come from the UTM box just
            // stored, so both mappers cover the same extent.
            UtmProjector g2u = UtmProjector.GetInstance();

            _includingGBox = new XBox(
                g2u.UtmToGeo(m_limitedUtmBox, m_limitedUtmBox.Zone));

            m_directTransformation = new Trf4Points(_includingGBox, m_viewRectangle);

        }
        private static UtmBox EnsureMinUtmBoxSize(UtmBox ube)
        {
            // Sides under 0.01 UTM units become 0.01, which keeps the divisions in CalcScale
            // finite.
            if (ube.Width<0.01)
            {
                ube.Width=0.01;
            }
            if (ube.Height < 0.01)
            {
                ube.Height = 0.01;
            }
            return ube;
        }
        private static UtmBox EnsureMaximumProjectionError(UtmBox ube)
        {
            UtmBox ub = ube;

            // 0.2π radians, i.e. 36 degrees of longitude, is the widest span allowed.
            double alpha_lat_rad = 0.2 * System.Math.PI;

            XPoint utmcenter = ube.Center;

            // Treats the northing as arc length on a sphere of radius 6366198 m to approximate
            // latitude in radians; the parallel's radius is that radius times the cosine.
            double latitud = utmcenter.Y / 6366198.0;
            double radio_paralelo = 6366198.0 * System.Math.Cos(latitud);

            double dx = ube.Width;// Longitud del segmento de distancia en UTM

            // Length of 36 degrees along that parallel; at northing 0 it is about 0.6283 × 6366198
            // ≈ 4,000,000 m.
            double longTodasLasTintasDeLaLuz = alpha_lat_rad * radio_paralelo;

            if (dx > longTodasLasTintasDeLaLuz)
            {
                // A wider box is shrunk about its center by k on both axes, so its aspect ratio is
                // kept; at northing 0 a box 8,000,000 m wide gets k = 0.5 and ends up 4,000,000 m
                // wide. A box within the limit is returned unchanged.
                double k = longTodasLasTintasDeLaLuz / dx;

                double newx1 = utmcenter.X - (k * dx) / 2.0;
                double newx2 = utmcenter.X + (k * dx) / 2.0;
                double newy1 = utmcenter.Y - (k * ube.Height) / 2.0;
                double newy2 = utmcenter.Y + (k * ube.Height) / 2.0;

                ub = new UtmBox(new XPoint(newx1, newy1), new XPoint(newx2, newy2), ube.Zone);
            }
            return ub;
        }
        private UtmBox NormalizeUtmBox(UtmBox ub, RectangleF rSrc)
        {

            // Calculamos la escala 
            double k= CalcScale((XBox)ub, rSrc);

            // Half the pixel size is truncated to whole pixels and divided by k to give half-sizes
            // in UTM, and the box is rebuilt around its old center. Example: a 1000 × 500 box in a
            // 200 × 200 rectangle gives k = 0.2 and a 1000 × 1000 box.
            int wSrc = (int) (rSrc.Width/2);
            int hSrc = (int) (rSrc.Height/2);


            double k1 = wSrc / k;
            double k2 = hSrc / k;

            XPoint c = ub.Center;

            XPoint pnew1 = new XPoint(c.X - k1, c.Y - k2);
            XPoint pnew2 = new XPoint(c.X + k1, c.Y + k2);


            // Utilizamos XBox(XPoint P1, XPoint P2)
            return new UtmBox(new XBox(pnew1, pnew2), ub.Zone);
        }

        private double CalcScale(XBox b, RectangleF r)
        {

            // Pixels per UTM unit on each axis; the smaller one is returned so the whole box fits
            // in the rectangle and only the other axis grows.
            double kw = r.Width / (b.P2.X - b.P1.X);         // calculamos la k para el eje 'x'

            double kh = r.Height / (b.P2.Y - b.P1.Y);        // calculamos la k para el eje 'y'

            return System.Math.Min(kw, kh);                  // Devolvemos la escala para la min(w,h)


        }
        #endregion


    }
}
