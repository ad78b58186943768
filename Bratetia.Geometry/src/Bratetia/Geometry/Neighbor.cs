using System.Collections;
using Bratetia.Geometry;

namespace Bratetia.Geometry
{
	/// <summary>
	/// An adjacent area, with the total length it shares and the shared segments that make up that
	/// length.
	/// </summary>
	public class Neighbor
    {
        private GArea gArea;
        private double length;
        /// <summary>
        /// segmentos que son colindantes lo formaran 
        /// para trabajos futuros, segmentos compartidos
        /// </summary>
        public ArrayList SegmentosColindantes = new ArrayList();
        /// <summary>
        /// GArea Colindante
        /// </summary>
		public GArea AREA
		{
			get { return gArea;}
		}

        /// <summary>
        /// Longitud que en planta una neighbor
        /// </summary>
        public double LengthUnion
        {
            get { return length; }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="area">Area</param>
        /// <param name="length">Perimetro</param>
        public Neighbor(GArea area, double length)
        {
            gArea = area;
            this.length = length;
        }
        /// <summary>
        /// añade un segmento colindante y suma su longitud
        /// </summary>
        /// <param name="segNuevo">segmento colindante</param>
        internal void AddSegment(GSegment segNuevo)
        {
            SegmentosColindantes.Add(segNuevo);
            length += segNuevo.Length();

        }
	}
}
