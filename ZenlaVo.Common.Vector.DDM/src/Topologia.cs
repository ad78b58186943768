namespace ZenlaVo.Common.Vector.DDM
{
    /// <summary>
    /// Kind of geometry a layer holds.
    /// </summary>
    public enum Topologia { Poligonos, Puntos, Arcos,
        /// <summary>The name the provider gives a theme of enclosures (polygons).</summary>
        Sin_topologia = Poligonos };
}
