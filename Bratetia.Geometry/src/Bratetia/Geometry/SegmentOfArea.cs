using Bratetia.Geometry;
using System.Resources;

namespace Bratetia.Geometry
{
    /// <summary>
    /// segmento en una área determinada
    /// </summary>
	public class SegmentOfArea : GSegment
	{
        private GArea gArea;

        /// <summary>
        /// GArea colindante
        /// </summary>
		public GArea AREA
		{
			get { return gArea;}
		}
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="area">área</param>
        /// <param name="p0">XPoint</param>
        /// <param name="p1">segundo XPoint</param>
        public SegmentOfArea(GArea area, XPoint p0, XPoint p1):base(p0,p1)
        {
            gArea = area;
        }
		
	}
}
