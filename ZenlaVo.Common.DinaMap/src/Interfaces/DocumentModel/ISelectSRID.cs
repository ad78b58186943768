using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.Interfaces.DocumentModel
{
    /// <summary>
    /// Interfaz que muestra la forma de proporcionar un selector de SRID,
    /// que muestre la lista de SRIDs disponibles y apuntados con lo que se va seleccionando
    /// 
    /// </summary>
    public interface ISelectSRID
    {
        Srid SRID { get; set; }
        /// <summary>
        /// Returns false when the user makes no choice; SRID only holds a new value after a true
        /// result.
        /// </summary>
        bool Select();
    }
}
