using System;
using ZenlaVo.Common.Types.Geometry;

namespace  ZenlaVo.Common.DinaMap.Interfaces.DocumentModel
{
    /// <summary>
    /// Interfaz que debería implementar cualquier capa de nuestro Documento.
    /// </summary>
    public interface ILayer
    {
        #region properties
        /// <summary>
        /// LayerName is read-only while DisplayName may be changed, so LayerName is the stable
        /// name.
        /// </summary>
        String LayerName { get; }
        String DisplayName { get; set;}
        /// <summary>
        /// The extent is returned in the requested SRID.
        /// </summary>
        DoubleBox GetExtension(int SRID);

        #endregion 
    }
}
