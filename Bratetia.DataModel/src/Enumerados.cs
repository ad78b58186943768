    //----------------------------------------------------------------
    //---------------------- ENUMERADOS ------------------------------
    //----------------------------------------------------------------

namespace Bratetia.DataModel
{
    /// <summary>
    /// Stored as a byte, so every member must fit 0 to 255; values are explicit, so reordering
    /// members keeps their stored numbers.
    /// </summary>
    public enum TableType : byte
    {
        Alphanumeric = 0,
        DnPoint = 1,
        DnLine = 2,
        DnArea = 3,
        CodeList = 4
    }

    public enum RelationType : int
    {
        Feature = 1,
        Geometric = 2,
        Generic = 3
    }

    public enum TopologyErrorType : int
    {
        /// <summary>
        /// Zero, the default of an unset TopologyErrorType field.
        /// </summary>
        NONE = 0,
        OVERLAP = 1,
        NOT_CONTAINED = 2,
        GAP = 3
    }

}
