namespace Bratetia.Geometry.Sinks
{
    /// <summary>
    /// Powers of two so that options can be combined as bit flags, though the enum has no Flags
    /// attribute.
    /// </summary>
    public enum EPartialSinkOption
    {
        OmitirSRID = 1,
        OmitirBeginGeo = 2,
        OmitirEndGeo = 4,
        OmitirBeginFig = 8,
        OmitirEndFig = 16,
        OmitirAddLine = 32,
        /// <summary>Omits BeginGeometry and EndGeometry, so figures join the geometry already open.</summary>
        Ignorar = OmitirBeginGeo | OmitirEndGeo
    }

    public enum ErrorType
    {
        None,
        MakeValid,
        NotEnoughtDiferentPoints,
        DiferentInitialAndEndPoints,
        Others
    }

    /// <summary>
    /// Z and M are nullable so that 2D input passes through without invented values.
    /// </summary>
    public delegate void TransformXYZMDelegate(double X, double Y, double? Z, double? M, out double TrX, out double TrY, out double? TrZ, out double? TrM);
}

namespace Bratetia.Geometry.Sinks.IGN
{
    public enum EIGNTransformation
    {
        ED50_2_ETRS89,
        ETRS89_2_ED50,
        /// <summary>The name the IGN sink gives ED50_2_ETRS89.</summary>
        ED50_ETRS89 = ED50_2_ETRS89
    }
}

namespace Bratetia.Geometry.Sinks.Rings
{
    public enum ERingOrientationAction
    {
        DoNothing,
        Reverse,
        SetClockWise,
        SetCounterClockWise,
        /// <summary>The name the ring sink gives DoNothing.</summary>
        None = DoNothing
    }
}
