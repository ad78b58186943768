using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Types;
using System.Data.SqlTypes;

namespace Bratetia.Geometry.Sinks
{
    /// <summary>
    /// Un builder que construye un polígono válido a partir de shape(s) alimentados sucesivamente
    /// </summary>
    public class PolygonValidateBuilder : IGeometrySink
    {
        /// <summary>
        /// One entry per figure, in arrival order. Each point is stored as {x, y, z, m}, where z
        /// and m may be null.
        /// </summary>
        private List<List<Double?[]>> listaFiguras;
        private int _srid;

        /// <summary>
        /// Index of the figure that AddLine appends to. An AddLine before any BeginFigure indexes
        /// -1 and throws.
        /// </summary>
        private int indexListaFiguras;

        #region Constructor
        public PolygonValidateBuilder()
        {
            listaFiguras = new List<List<double?[]>>();
            indexListaFiguras = -1;
        }
        #endregion

        /// <summary>
        /// Devuelve el objeto final construido
        /// </summary>
        public SqlGeometry ConstructedGeometry
        {
            get
            {
                // Stays -1 until the first BeginFigure, so reading the result before any figure
                // throws.
                if (indexListaFiguras == -1)
                {
                    throw new Exception(Properties.Resources.NODatosAConstruirSinkPoligono);
                }
                //El primer bloque en la lista es el cerrado
                SqlGeometry primerBloque = construirBloque(listaFiguras[0]);
                //Dictionary para los anillos interiores y sus inclusiones
                Dictionary<SqlGeometry, List<SqlGeometry>> AnilloInterior = new Dictionary<SqlGeometry, List<SqlGeometry>>();
                //Comprobar la validez del bloque + si esta contenido en el
                if (primerBloque.STIsValid())
                {
                    AnilloInterior.Add(primerBloque, new List<SqlGeometry>());
                }
                else
                {
                    //Descomponer en partes y guardar todas
                    foreach (SqlGeometry parte in construirBloque(primerBloque.MakeValid()))
                    {
                        // MakeValid may return a collection. Only its polygons are kept as shells.
                        AnilloInterior.Add(parte, new List<SqlGeometry>());
                    }
                }
                //El resto de bloques no cerrados pares o islas y excluidos
                List<SqlGeometry> pares_islas_potenciales = new List<SqlGeometry>();
                // Index 0 is always the shell. Every later figure is a hole or a separate part. A
                // figure that throws here is dropped without notice.
                for (int i = 1; i < listaFiguras.Count; i++)
                {
                    try
                    {
                        SqlGeometry par_isla = construirBloque(listaFiguras[i]);
                        //Si es valido puede ser un par o isla por decirlo así
                        if (!par_isla.STIsEmpty() && par_isla.STIsValid())
                        {
                            pares_islas_potenciales.Add(par_isla);
                        }
                        else
                        {//descomponer en partes y guardar todas
                            foreach (SqlGeometry parte in construirBloque(par_isla.MakeValid()))
                            {
                                pares_islas_potenciales.Add(parte);
                            }
                        }
                    }
                    catch (Exception) { }
                }

                //Buscar inclusiones
                List<SqlGeometry> finalMultiple = new List<SqlGeometry>();
                foreach (SqlGeometry par_isla in pares_islas_potenciales)
                {
                    bool finalMult = false;
                    // Each part goes to the first shell that contains it. A part inside two
                    // overlapping shells becomes a hole of only one of them.
                    foreach (SqlGeometry key in AnilloInterior.Keys)
                    {
                        if (key.STContains(par_isla))
                        {
                            AnilloInterior[key].Add(par_isla);
                            finalMult = true;
                            break;
                        }
                    }
                    if (!finalMult)
                    {
                        finalMultiple.Add(par_isla);
                    }
                }

                // Taken before the shells are appended, so it counts only the parts no shell
                // contains.
                bool esMultipoligono = finalMultiple.Count > 0;

                //Reconstruir cascaron completo y añadirle las inclusiones que posea
                foreach (SqlGeometry bloqueInterior in AnilloInterior.Keys)
                {
                    finalMultiple.Add(construirBloque(bloqueInterior, AnilloInterior[bloqueInterior]));
                }

                // Exactly one shell and no outside parts: the result stays a plain Polygon, not a
                // multi-part shape.
                if (finalMultiple.Count == 1)
                {
                    //Garantizar que la geometria es válida
                    if (!finalMultiple[0].STIsValid())
                    {
                        finalMultiple[0] = finalMultiple[0].MakeValid();
                    }
                    return finalMultiple[0];
                }
                //Generar multipoligono aunque este compuesto de un único poligono
                SqlGeometry multiParPols = construirBloque(finalMultiple, esMultipoligono).MakeValid();

                // STPointN(1) is a vertex of the shape itself, so the union leaves the covered
                // area unchanged.
                return multiParPols.STUnion(multiParPols.STPointN(1));//la concatenación de una coordenada repetida al mismo poligono lo hará válido y por tanto bien formado

            }
        }

        /// <summary>
        /// Método generico de construcción
        /// </summary>
        /// <returns></returns>
        private SqlGeometry construirBloque(List<SqlGeometry> listaGeo, bool multiPol)
        {
            SqlGeometryBuilder sgb = new SqlGeometryBuilder();
            //Añadir la referencia de coordenadas X e Y, en caso contrario el SqlGeometry se construye correctamente
            //pero al procesar ".MakeValid()" la glomerulación corrompe la topología
            sgb.SetSrid(_srid);
            // Here a true esMultipoligono (some part lies inside no shell) builds a
            // GeometryCollection, and false builds a MultiPolygon.
            if (!multiPol)
            {
                //Definimos el tipo de la figura
                sgb.BeginGeometry(OpenGisGeometryType.MultiPolygon);


            }
            else
            {
                sgb.BeginGeometry(OpenGisGeometryType.GeometryCollection);
            }
            //Anullamos la asignación de SRID para que no entre en conflicto con las X y las Y con el nSRID interno
            PartialGeometrySink psink = new PartialGeometrySink(EPartialSinkOption.OmitirSRID, sgb);
            foreach (SqlGeometry cachito in listaGeo)
            {
                cachito.Populate(psink);
            }
            sgb.EndGeometry();
            return sgb.ConstructedGeometry;
        }

        /// <summary>
        /// Método para construir un polígono a partir de un bloque cerrado y sus inclusiones
        /// </summary>
        /// <returns></returns>
        private SqlGeometry construirBloque(SqlGeometry bloqueCerrado, List<SqlGeometry> inclusiones)
        {
            SqlGeometryBuilder sgb = new SqlGeometryBuilder();
            //Añadir la referencia de coordenadas X e Y
            sgb.SetSrid(_srid);
            //Definimos el tipo de la figura
            sgb.BeginGeometry(OpenGisGeometryType.Polygon);
            // The shell is streamed first, so each inclusion after it lands in the same Polygon.
            PartialGeometrySink psink = new PartialGeometrySink(EPartialSinkOption.Ignorar | EPartialSinkOption.OmitirSRID, sgb);
            bloqueCerrado.Populate(psink);
            foreach (SqlGeometry inclusion in inclusiones)
            {
                inclusion.Populate(psink);
            }
            sgb.EndGeometry();
            return sgb.ConstructedGeometry;
        }

        /// <summary>
        /// Método para descomponer bloques de figura en otros tantos poligonos cerrados válidos
        /// </summary>
        /// <param name="mxSG"></param>
        /// <returns></returns>
        private IEnumerable<SqlGeometry> construirBloque(SqlGeometry mxSG)
        {
            // For a single polygon this is 1, and STGeometryN(1) returns the polygon itself.
            int numGeometrias = (int)mxSG.STNumGeometries();
            for (int i = 1; i <= numGeometrias; i++)
            {
                SqlGeometry sgbBloque = mxSG.STGeometryN(i);
                // Points and lines, such as those MakeValid can leave behind, match no case and
                // are dropped. Nested collections are flattened recursively.
                switch (sgbBloque.STGeometryType().ToString())
                {
                    case "POLYGON":
                        yield return sgbBloque;
                        break;
                    case "MULTIPOLYGON":
                    case "GEOMETRYCOLLECTION":
                        foreach (SqlGeometry singleGeom in construirBloque(sgbBloque))
                        {
                            yield return singleGeom;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Para la genreación de anillos cerrados
        /// </summary>
        /// <returns></returns>
        private SqlGeometry construirBloque(List<Double?[]> listaCoord)
        {
            try
            {
                SqlGeometryBuilder sgb = new SqlGeometryBuilder();
                //Añadir la referencia de coordenadas X e Y
                sgb.SetSrid(_srid);
                //Definimos el tipo de la figura
                sgb.BeginGeometry(OpenGisGeometryType.Polygon);
                // Never empty, because BeginFigure always stores the first point.
                Double?[] coord1 = listaCoord[0];
                sgb.BeginFigure((Double)coord1[0], (Double)coord1[1], coord1[2], coord1[3]);
                for (int i = 1; i < listaCoord.Count; i++)
                {//omitimos la cabeza
                    Double?[] coord2 = listaCoord[i];
                    sgb.AddLine((Double)coord2[0], (Double)coord2[1], coord2[2], coord2[3]);
                }
                sgb.EndFigure();
                sgb.EndGeometry();
                return sgb.ConstructedGeometry;
            }
            catch (Exception)
            {//Si estos están en el limite entraba en una regresión infinta el Sink
                // Any builder failure, such as too few points to close a ring, yields an empty
                // polygon with the same SRID.
                SqlGeometryBuilder sgb = new SqlGeometryBuilder();
                //Añadir la referencia de coordenadas X e Y
                sgb.SetSrid(_srid);
                //Definimos el tipo de la figura
                sgb.BeginGeometry(OpenGisGeometryType.Polygon);
                sgb.EndGeometry();
                return sgb.ConstructedGeometry;
            }
        }

        public void AddLine(double x, double y, double? z, double? m)
        {
            List<Double?[]> figActual = listaFiguras[indexListaFiguras];
            figActual.Add(new Double?[] { x, y, z, m });
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            // Every figure across all Polygon calls is appended to the same list. So with several
            // polygons, only the very first figure is the shell.
            indexListaFiguras++;
            listaFiguras.Add(new List<double?[]>());
            //Añadir una linea a la figura actual
            List<Double?[]> figActual = listaFiguras[indexListaFiguras];
            figActual.Add(new Double?[] { x, y, z, m });
        }

        public void BeginGeometry(OpenGisGeometryType type)
        {
            // Every geometry other than a Polygon is rejected, so multi-part input must arrive as
            // successive Polygon calls.
            if (type != OpenGisGeometryType.Polygon)
            {
                throw new ArgumentException(Properties.Resources.NoFigurasExceptoPoligonos, "type");
            }
        }

        /// <summary>
        /// Figures need no closing here; all assembly happens in ConstructedGeometry.
        /// </summary>
        public void EndFigure()
        {
            //Do nothing
        }

        public void EndGeometry()
        {
            //Do nothing
        }

        public void SetSrid(int srid)
        {
            _srid = srid;
        }
    }
}
