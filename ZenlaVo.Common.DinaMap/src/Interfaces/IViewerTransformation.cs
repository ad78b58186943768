using System;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.Interfaces
{
    public interface IViewerTransformation
    {
        #region "Properties"

        int SRID { get; set; }
        SridInfo SridInfo { get; }
        /// <summary>
        /// VectorBox and ViewerBox together set the map-to-screen mapping; changing either raises
        /// Updated.
        /// </summary>
        BoxEntity VectorBox { get; set; }
        IntBox ViewerBox { get; set; }

        double AreaVisible { get; }

        int Level { get; }
   
        FastTransformationGroup FastTrfGroup { get; }
        #endregion

        IViewerTransformation Clone();
        /// <summary>
        /// The box is given in its own srid and compared with the visible area.
        /// </summary>
        bool Overlaps(DoubleBox box, int srid);

        // Pasa una longitud del sistema de coordenadas de la ventana a 
        // el sistema de coordenadas del vector. [Double]
        int VectorToViewerD(double d);
        /// <summary>
        /// Converts a screen length to a map length, the inverse of VectorToViewerD.
        /// </summary>
        double ViewerToVectorD(double d);

        /// <summary>
        /// The point is converted from the given srid to the panel SRID before mapping to the
        /// screen.
        /// </summary>
        IntPoint   VectorToViewer(DoublePoint p, int srid); // Pasa un punto
        IntBox     VectorToViewer(DoubleBox r);             // Pasa una caja

        /// <summary>
        /// Recibe un punto de pantalla, lo transforma, y lo devuelve
        /// en el SRID del panel.
        /// </summary>
        /// <param name="x">Coordenada X del punto</param>
        /// <param name="y">Coordenada Y del punto</param>
        /// <returns>Punto en el SRID del panel actual</returns>
        DoublePoint ViewerToVector(int x, int y);  
        DoublePoint   ViewerToVector(IntPoint p);    
        /// <summary>
        /// Returns a BoxEntity carrying the panel SRID.
        /// </summary>
        BoxEntity     ViewerToVector(IntBox r);

        /// <summary>
        /// Raised when the transformation changes, so cached screen coordinates must be recomputed.
        /// </summary>
        event EventHandler Updated;

    }
}
