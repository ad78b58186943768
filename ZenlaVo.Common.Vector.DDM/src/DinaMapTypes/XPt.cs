using System;

namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    /// <summary>
    /// Coordenada X,Y en double
    /// </summary>
    public class XPt
    {
        protected double x;
        protected double y;
        /// <summary>
        /// Constructor por defecto.
        /// Genera un punto sin valores.
        /// </summary>
        public XPt() { }
        /// <summary>
        /// Crear un punto con coordenada X,Y especificada
        /// </summary>
        /// <param name="x">Coordenada X del punto.</param>
        /// <param name="y">Coordenada Y del punto.</param>
        public XPt(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
        /// <summary>
        /// Crear un punto a partir de otro punto
        /// </summary>
        public XPt(XPt pt)
        {
            this.x = pt.X;
            this.y = pt.Y;
        }

        /// <summary>
        /// Coordenada X del punto en unidades de mapa.
        /// </summary>
        public double X
        {
            get
            {
                return x;
            }
            set
            {
                // Non-zero values are truncated with TruncaDeci using 1000000, so stored
                // coordinates can differ slightly from the input.
                x = value;
                if (x != 0.0)
                {
                    x = Global.TruncaDeci(x, 1000000);
                }
            }
        }
        /// <summary>
        /// Coordenada Y del punto en unidades de mapa.
        /// </summary>
        public double Y
        {
            get
            {
                return y;
            }
            set
            {
                y = value;
                if (y != 0.0)
                {
                    y = Global.TruncaDeci(y, 1000000);
                }
            }
        }
        /// <summary>
        /// Compara dos puntos
        /// </summary>
        public bool Equals(XPt p)
        {
            // Compares truncated values exactly, with no tolerance.
            return (p != null && this.X == p.X && this.Y == p.Y);
        }
        public override bool Equals(object obj)
        {
            if (obj is XPt)
            {
                return Equals((XPt)obj);
            }
            return base.Equals(obj);
        }

    }
}
