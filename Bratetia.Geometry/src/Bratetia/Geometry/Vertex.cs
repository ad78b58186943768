using Bratetia.Geometry;
using Microsoft.Win32;
using System.Resources;


namespace Bratetia.Geometry
{
    /// <summary>
    /// Vertex
    /// </summary>
    public class Vertex : IIndexable
    {
        private GArea gArea;
        private XPoint pt;
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="xpoint">Punto</param>
        /// <param name="ga">GArea</param>
        public Vertex(XPoint xpoint,GArea ga)
        {
            pt = xpoint ;
            gArea = ga;
        }
        /// <summary>
        /// GArea de este vertice
        /// </summary>
        public GArea AREA
        {
            get { return gArea;}
        }
        /// <summary>
        /// punto del vertice
        /// </summary>
        public XPoint Punto
        {
            get { return pt; }
            set { pt = value; }
        }

        /// <summary>
        /// X2 de este punto
        /// </summary>
        public double X2
        {
            get { return pt.X2; }
        }
        /// <summary>
        /// X1 de este punto
        /// </summary>
        public double X1
        {
            get { return pt.X1; }
        }
        /// <summary>
        /// Y2 dde este punto
        /// </summary>
        public double Y2
        {
            get { return pt.Y2; }
        }
        /// <summary>
        /// Y1 de este punto
        /// </summary>
        public double Y1
        {
            get { return pt.Y1; }
        }
    }
}
