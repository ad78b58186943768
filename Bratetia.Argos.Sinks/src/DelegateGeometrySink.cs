namespace Bratetia.Argos.Sinks
{
	/// <summary>
	/// Sumidero que transforma las coordenadas mediante un delegado y las redirige a otro sumidero.
	/// </summary>
	public class DelegateGeometrySink: Microsoft.SqlServer.Types.IGeometrySink
	{
        /// <summary>
        /// The transformed values are kept in fields only so they can serve as out targets; one
        /// instance must not be used from several threads at once.
        /// </summary>
        TransformXYZMDelegate trCoorDelegate;
        Microsoft.SqlServer.Types.IGeometrySink sink;

        double trX;
        double trY;
        double? trZ;
        double? trM;

        public Microsoft.SqlServer.Types.IGeometrySink OutputSink
        {
            get { return sink; }
            // The output sink can be swapped between geometries so that one transform can feed
            // several builders.
            set { this.sink = value; }
        }

        public DelegateGeometrySink(TransformXYZMDelegate transformDelegate, Microsoft.SqlServer.Types.IGeometrySink outputSink) 
        {
            this.trCoorDelegate = transformDelegate; //Delegado de transformaciones
            this.sink = outputSink; //Generador de objetos SqlGeometry
        }

        /// <summary>
        /// Añade una línea al objeto que se está editando
        /// </summary>
        /// <param name="x">Ccoordenada X del segmento</param>
        /// <param name="y">Coordenada Y del segmento</param>
        /// <param name="z">Coordenada Z opcional del segmento</param>
        /// <param name="m">Medida opcional del segmento</param>
        public void AddLine(double x, double y, double? z, double? m)
        {
            // Both figure starts and line points go through the delegate; SRID and structure calls
            // pass through unchanged.
            trCoorDelegate(x, y, z, m, out trX, out trY, out trZ, out trM);
            sink.AddLine(trX, trY, trZ, trM);
        }


        /// <summary>
        /// Inicia la edición de una línea en un objeto tipo LineString
        /// </summary>
        /// <param name="x">Coordenada X del primer segmento de la línea</param>
        /// <param name="y">Coordenada Y del primer segmento de la línea</param>
        /// <param name="z">Coordenada Z opcional del primer segmento de la línea</param>
        /// <param name="m">Medida opcional del primer segmento de la línea</param>
        public void BeginFigure(double x, double y, double? z, double? m)
        {
            trCoorDelegate(x, y, z, m, out trX, out trY, out trZ, out trM);
            sink.BeginFigure(trX, trY, trZ, trM);
        }

        /// <summary>
        /// Inicia la edición de una geometría de un tipo en concreto
        /// </summary>
        /// <param name="type">Tipo de Geometría a editar</param>
        public void BeginGeometry(Microsoft.SqlServer.Types.OpenGisGeometryType type)
        {
            sink.BeginGeometry(type);
        }

        /// <summary>
        /// Indica que una línea de un objeto tipo LineString ha sido terminada de edición
        /// </summary>
        public void EndFigure()
        {
            sink.EndFigure();
        }

        /// <summary>
        /// Indica que el objeto ha sido terminado de editar
        /// </summary>
        public void EndGeometry()
        {
            sink.EndGeometry();
        }

        /// <summary>
        /// Establece el sistema de coordenadas del objeto
        /// </summary>
        /// <param name="srid">Sistema de coordenadas en el que está definido el objeto SqlGeometry</param>
        public void SetSrid(int srid)
        {
            sink.SetSrid(srid);
        }
	}
}
