using System;
using System.Data.SqlTypes;
using System.Collections.Generic;
using Microsoft.SqlServer.Types;
using System.IO;

namespace Bratetia.Argos.Sinks.WellKnownBinary
{
    /// <summary>
    /// Generador de la representación WKB (Well-Known Binary) de una geometría
    /// </summary>
    public class WellKnownBinaryBuilder : IGeometrySink
    {
        /// <summary>
        /// Tracks the current and enclosing geometry type as plain integers matching
        /// OpenGisGeometryType values: 1 Point, 2 LineString, 3 Polygon, 4 MultiPoint, 7
        /// GeometryCollection.
        /// </summary>
        private WellKnownBinaryBuilderContext context;

        private double pointX;
        private double pointY;

        private Stream strDestino;
        private BinaryWriter bWriter;

        /// <summary>
        /// Each open geometry or ring pushes a count and the stream offset reserved for it; Pop
        /// goes back and writes the final count once the elements are known.
        /// </summary>
        private Stack<UInt32> counts = new Stack<UInt32>();
        private Stack<Int64> offsets = new Stack<Int64>();

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="Bratetia.Argos.Sinks.WellKnownBinary.WellKnownBinaryBuilder"/>
        /// </summary>
        /// <param name="stream">Stream de destino de los datos en formato WKB</param>
        public WellKnownBinaryBuilder(Stream stream) 
        {
            strDestino = stream;
            // The writer stays bound to this stream; Push and Pop seek on it directly, so the
            // stream must be seekable.
            bWriter = new BinaryWriter(stream);
        }

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="Bratetia.Argos.Sinks.WellKnownBinary.WellKnownBinaryBuilder"/>
        /// </summary>
        public WellKnownBinaryBuilder() : this(new MemoryStream())
        { }

        /// <summary>
        /// Obtiene un array de bytes correspondiente a los datos concatenados
        /// </summary>
        public Byte[] ConstructedWKB 
        {
            // Only valid when the destination is a MemoryStream (the parameterless constructor or
            // Reset()); any other stream makes this cast throw.
            get { return ((MemoryStream)bWriter.BaseStream).ToArray(); }
        }

        /// <summary>
        /// Reinicia el generador con un nuevo destino de datos
        /// </summary>
        /// <param name="stream">Destino de los datos</param>
        public void Reset(Stream stream)
        {
            // The count and offset stacks are not cleared here, so a reset in the middle of a
            // geometry leaves stale entries behind.
            strDestino = stream;
            bWriter = new BinaryWriter(stream);
        }

        /// <summary>
        /// Reinicia el generador, creándose un nuevo destino de datos
        /// </summary>
        public void Reset() 
        { 
            Reset(new MemoryStream()); 
        }



        /// <summary>
        /// Añade una línea a la geometría, e indica las coordenadas de la siguiente conexión
        /// </summary>
        /// <param name="x">Coordenada X del segmento</param>
        /// <param name="y">Coordenada Y del segmento</param>
        /// <param name="z">Valor de Z en el punto; no se utiliza, la geometría generada tiene 2 dimensiones</param>
        /// <param name="m">Valor de M en el punto; no se utiliza, la geometría generada tiene 2 dimensiones</param>
        public void AddLine(double x, double y, double? z, double? m)
        {
            context.AddLine();

            // Each vertex after the first adds one to the point count of the open line string or
            // ring.
            Increment();
            WritePoint(x, y);
        }


        /// <summary>
        /// Inicia una nueva figura en una geometría; esto, en la práctica, equivale a añadir una línea vacía, para su posterior relleno
        /// </summary>
        /// <param name="x">Coordenada X del inicio de la línea</param>
        /// <param name="y">Coordenada Y del inicio de la línea</param>
        /// <param name="z">Valor de Z en el punto; no se utiliza, la geometría generada tiene 2 dimensiones</param>
        /// <param name="m">Valor de M en el punto; no se utiliza, la geometría generada tiene 2 dimensiones</param>
        public void BeginFigure(double x, double y, double? z, double? m)
        {
            context.BeginFigure();
            switch (context.Type)
            {
                // A point's coordinates come only through BeginFigure, so they are held back and
                // written in EndGeometry together with the point header.
                case 1:
                    //Recordar la posición para escribir el punto al final
                    pointX = x;
                    pointY = y;

                    break;

                case 2:
                    // For a line string the first vertex counts toward the point count reserved in
                    // BeginGeometry.
                    Increment();

                    WritePoint(x, y);

                    break;

                case 3:
                    // A polygon's new ring counts as one ring for the polygon, then reserves its
                    // own point count, starting at 1 to cover this first vertex.
                    Increment();

                    Push(1);

                    WritePoint(x, y);
                    break;
            }
        }


        /// <summary>
        /// Inicia la generación de una geometría
        /// </summary>
        /// <param name="type">Tipo de geometría a generar</param>
        public void BeginGeometry(OpenGisGeometryType type)
        {
            context.Begin(type);

            // Inside a MultiPoint the member point is counted in EndGeometry, and only when it has
            // a figure, so that empty members never raise the count.
            if (context.Container != 4) 
            {
                Increment();
            }

            // A point has no element count, and its header waits until EndGeometry, when it is
            // known whether it holds a coordinate.
            if (type != OpenGisGeometryType.Point)
            {
                WriteHeader(type);
                Push(0);
            }
        }

        /// <summary>
        /// Indica si se han finalizado las tareas de una figura o línea concreta
        /// </summary>
        public void EndFigure()
        {
            context.EndFigure();
            // Closes the ring's point count; only polygons push a count for each figure.
            if (context.Type == 3) { Pop(); }
        }

        /// <summary> Indica si se han finalizado las tareas de una geometría concreta
        /// </summary>
        public void EndGeometry()
        {
            if (context.Type == 1)
            {
                //Dependiendo de si la geometría tiene al menos una figura o carece de ellas, se genera como un punto o como un multipunto vacío
                if (context.Figures > 0)
                {
                    // Delayed count for a MultiPoint member, matching the skip in BeginGeometry.
                    if (context.Container == 4) 
                    {
                        Increment();
                    }

                    WriteHeader(OpenGisGeometryType.Point);
                    WritePoint(pointX, pointY);
                }
                else if (context.Container != 4)
                {
                    // A standalone empty point is written as an empty MultiPoint; an empty member
                    // of a MultiPoint writes nothing.
                    WriteHeader(OpenGisGeometryType.MultiPoint);
                    WriteCount(0);
                }
            }
            else
            {
                // Every type other than Point pushed a count in BeginGeometry, so exactly one
                // count is closed here.
                Pop();
            }

            context.End();
        }

        /// <summary>
        /// Establece el SRID de la geometría. 
        /// NO SE UTILIZA PERO ES OBLIGATORIA SU DEFINICIÓN EN EL GENERADOR
        /// </summary>
        /// <param name="srid">identificador del sistema</param>
        public void SetSrid(int srid) { }


        /// <summary>
        /// Finaliza la generación de la geometría
        /// </summary>
        private void Finish() { }


        /// <summary>
        /// Incrementa en 1 el número de elementos del último nivel de la pila, si la pila no está vacía
        /// </summary>
        private void Increment()
        {
            if (counts.Count > 0) 
            {
                counts.Push(counts.Pop() + 1);
            }
        }


        /// <summary>
        /// Actualiza el número de elementos que contiene el objeto y dependiendo de si procede retrocede al elemento anterior para seguir concatenando elementos
        /// </summary>
        private void Pop()
        {
            // Remembers the end of the data so that writing resumes there after the count is
            // patched.
            long pos = strDestino.Position;

            strDestino.Seek(offsets.Pop(), SeekOrigin.Begin);

            WriteCount(counts.Pop());

            strDestino.Seek(pos, SeekOrigin.Begin);
        }


        /// <summary> 
        /// Indica que hay un nuevo elemento (punto o intersección de línea, poligonal...) para una geometría compuesta
        /// </summary>
        /// <param name="count">Número de elementos a añadir</param>
        private void Push(UInt32 count)
        {
            offsets.Push(strDestino.Position);
            counts.Push(count);

            // Reserves 4 bytes, the size of the UInt32 count that Pop writes in later.
            strDestino.Seek(4, SeekOrigin.Current);
        }


        /// <summary>
        /// Escribe el número de elementos de un elemento multipunto o multilínea o multipoligonal en el flujo de datos
        /// </summary>
        /// <param name="count">Número de elementos a concatenar</param>
        private void WriteCount(UInt32 count)
        {
            bWriter.Write(count);
        }


        /// <summary> Escribe la cabecera de una geometría en el flujo de datos
        /// </summary>
        /// <param name="t">Tipo de geometría</param>
        private void WriteHeader(OpenGisGeometryType t)
        {
            // The byte-order flag follows the platform, because BinaryWriter writes in the
            // machine's native order: 1 means little-endian.
            bWriter.Write(BitConverter.IsLittleEndian ? (byte)1 : (byte)0);
            bWriter.Write((UInt32)t);
        }


        /// <summary>
        /// Escribe en el flujo de datos la información de un punto
        /// </summary>
        /// <param name="x">Coordenada X del segmento</param>
        /// <param name="y">Coordenada Y del segmento</param>
        private void WritePoint(double x, double y)
        {
            bWriter.Write(x);
            bWriter.Write(y);
        }


        /// <summary>
        /// Estructura que contiene los valores de contexto de la geometría en generación
        /// </summary>
        private struct WellKnownBinaryBuilderContext
        {
            private int _type;
            private int _container;
            private int _depth;
            private int _figures;

            /// <summary>
            /// Inicia el objeto 
            /// </summary>
            /// <param name="type">Tipo de geometría</param>
            public void Begin(OpenGisGeometryType type)
            {
                // Only one level of enclosing type is kept; End rebuilds the container
                // approximately instead of restoring it exactly.
                _container = _type;
                _type = (int)type;
                _depth++; //Aumenta la variable con el nivel de profundidad
                _figures = 0;
            }


            /// <summary>
            /// Inicia una geometría con referencia a la selección de una figura geométrica concreta
            /// </summary>
            public void BeginFigure()
            {
                _figures++;
            }


            /// <summary>
            /// Añade una línea o punto a una figura geométrica en concreto
            /// </summary>
            public void AddLine()
            {
            }


            /// <summary>
            /// Indica que se ha terminado de editar una figura geométrica en concreto
            /// </summary>
            public void EndFigure()
            {
            }


            /// <summary>
            /// Indica que se ha terminado de editar la geometría actual
            /// </summary>
            public void End()
            {
                _depth--;
                _type = _container;
                // After leaving a nested geometry, a depth above 1 is taken to be a
                // GeometryCollection (7) and a depth of 1 or less means no container (-1).
                _container = _depth > 1 ? 7 : -1;
            }


            /// <summary>
            /// Obtiene el tipo de geometría de este conjunto
            /// </summary>
            public int Type
            {
                get { return _type; }
            }


            /// <summary>
            /// Obtiene el tipo de geometría del contenedor
            /// </summary>
            public int Container
            {
                get { return _container; }
            }


            /// <summary>
            /// Indica si estamos trabajando con la primera figura de un ciclo de trabajo de figuras geométricas
            /// </summary>
            public bool IsFirstFigure
            {
                get { return _figures == 1; }
            }

            /// <summary>
            ///  Número de figura
            /// </summary>
            public int Figures
            {
                get { return _figures; }
            }

            public int Depth
            {
                get { return _depth; }
            }
        }
    }
}
