using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.DocumentModel;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
    /// <summary>
    /// Argumentos para el comando de GetFeatureInfo
    /// </summary>
    public class WmsGetFeatureInfoArgs
    {
        /// <summary>
        /// Vista de la app
        /// </summary>
        public Visualization View { get; set; }

        /// <summary>
        /// Capa en el mapa
        /// </summary>
        public RasterLayer RasterLayer { get; set; }
 
        /// <summary>
        /// Nombre de la capa del WMS
        /// </summary>
        public List<string> LayerNames { get; set; }

        /// <summary>
        /// Coordenada X
        /// </summary>
        public int X { get; set; }
        /// <summary>
        /// Coordenada Y
        /// </summary>
        public int Y { get; set; }
    }
}
