namespace ZenlaVo.Common.Types.Geometry
{
    /// <summary>
    /// Punto en coordenadas enteras (píxeles del visor)
    /// </summary>
    public class IntPoint
    {
        public IntPoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public override string ToString()
        {
            return string.Format("{0} {1}", X, Y);
        }
    }
}
