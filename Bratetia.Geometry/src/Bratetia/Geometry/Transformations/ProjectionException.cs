/*
 * Exception whose message joins a projection error text with the source and target spatial
 * reference codes, shown as EPSG codes.
 */
using System;

namespace Bratetia.Geometry.Transformations
{
    public class ProjectionException : System.Exception
    {
        public ProjectionException(int sridOrigin, int sridTarget, string msg)
            : base(string.Format("Se han producido errores en la proyección:.\n\n {0} \n\nDesde SREF origen: EPSG:{1}    a SREF destino: EPSG:{2}\n\n", msg, sridOrigin, sridTarget))
        { }

    }
}
