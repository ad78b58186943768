namespace ZenlaVo.Common.Vector.DDM
{
    /// <summary>
    /// Kind of geometry a layer holds.
    /// </summary>
    public enum Topologia { Poligonos, Puntos, Arcos };
}
