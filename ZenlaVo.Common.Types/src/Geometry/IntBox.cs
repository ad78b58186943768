namespace ZenlaVo.Common.Types.Geometry
{
    /// <summary>
    /// Caja en coordenadas enteras (píxeles del visor); XMax e YMax son como Right y Bottom de un
    /// rectángulo, así que el ancho es XMax - XMin
    /// </summary>
    public class IntBox
    {
        public IntBox(int xMin, int yMin, int xMax, int yMax)
        {
            XMin = xMin;
            YMin = yMin;
            XMax = xMax;
            YMax = yMax;
        }

        public IntBox(IntBox box) : this(box.XMin, box.YMin, box.XMax, box.YMax)
        {
        }

        public int XMin { get; set; }
        public int YMin { get; set; }
        public int XMax { get; set; }
        public int YMax { get; set; }

        public int Width
        {
            get { return XMax - XMin; }
        }

        public int Height
        {
            get { return YMax - YMin; }
        }

        /// <summary>
        /// El punto está dentro de la caja o en su borde
        /// </summary>
        public bool Contains(IntPoint point)
        {
            return point.X >= XMin && point.X <= XMax && point.Y >= YMin && point.Y <= YMax;
        }

        /// <summary>
        /// Dos cajas son iguales si tienen los mismos límites (el visor compara así si cambió el
        /// tamaño del lienzo)
        /// </summary>
        public override bool Equals(object obj)
        {
            var box = obj as IntBox;
            return !ReferenceEquals(box, null) && XMin == box.XMin && YMin == box.YMin && XMax == box.XMax && YMax == box.YMax;
        }

        public override int GetHashCode()
        {
            return XMin ^ (YMin * 397) ^ (XMax * 17) ^ (YMax * 31);
        }

        public static bool operator ==(IntBox a, IntBox b)
        {
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        }

        public static bool operator !=(IntBox a, IntBox b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return string.Format("{0} {1}, {2} {3}", XMin, YMin, XMax, YMax);
        }
    }
}
