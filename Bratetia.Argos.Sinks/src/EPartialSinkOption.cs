namespace Bratetia.Argos.Sinks
{
    /// <summary>
    /// Each value is a distinct bit, so several options can be combined with bitwise OR.
    /// </summary>
    public enum EPartialSinkOption
    {
        ///<summary>omite la llamada a SetSRID</summary>
        OmitirSRID=0x01,
        ///<summary>omite la llamada a BeginGeometry</summary>
        OmitirBeginGeo=0x02,
        ///<summary>omite la llamada a EndGeometry</summary>
        OmitirEndGeo=0x04,
        ///<summary>omite la llamada a BeginFigure</summary>
        OmitirBeginFig=0x08,
        ///<summary>omite la llamada a EndFigure</summary>
        OmitirEndFig=0x10,
        ///<summary>omite la llamada a AddLine</summary>
        OmitirAddLine=0x20,
    }
}
