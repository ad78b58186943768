using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Data;
using PSchema = Indexing.EmbeddedResources;

namespace Bratetia.Geometry
{
    /// <summary>
    /// Disolución de huecos
    /// </summary>
    public class DisolveHole
    {
        #region Delegados
        private delegate void HoleDissolver(ref GAreaCollection gacHuecosADisolver, ref GAreaCollection gacQueAbsorbe);
        private delegate bool AreaPredicate(GArea gaHueco, double tol);
        #endregion
        #region Privates
        private HoleDissolver disolver;
        private DisolveMethodEnum metodoDisolucion;
        private List<Int64> oidsIgnore;
        private bool useOidsIgnoreFinaly = false;
        private bool isCoserAlPatron = true;
        private const bool conTransformacion = true;
        private bool pasarAUTMEnFiltroWidht = false;
        private GArea geometriaExclusionHuecos = null;
        private PolyBoolOp.TypeReturnHoles tipoBusquedaHuecos;
        private byte porcentajePerimetro = 30;
        private const double TOLERANCIA_SNAPPING = 0.02;
        private const double BUFFER_TEST_FILTRO_WIDTH = 1;
        #endregion
        public DisolveHole()
        {
            DisolveMethod = DisolveMethodEnum.ByExtendingNeighbourSegments;
        }
        #region DisolveHoleByWidth
        /// <summary>
        /// Disuelve todos los huecos en un Shape que son estrechos (no caben una circunferencia de diametro dado) 
        /// o aquellos que tienen igual o más de PorcentajePerimetro compartido de sus segmentos
        /// </summary>
        /// <param name="gacToDisolve">vistas a las que hay que quitar los huecos</param>
        /// <param name="width">Anchura con la que se comprueba si anular el hueco o no(diametro de la circunferencia)</param>
        /// <param name="oidsIgnore">Oids de vistas que no se borraran</param>
        /// <param name="gacHuecosFueraTolerancia">Huecos no disueltos por no cumplir la restriccion de tolerancia</param>
        /// <param name="gacHuecosNoDisueltos">Huecos que no se han disuelto por no cumplir con la normativa</param>
        /// <returns>Todos los huecos disueltos</returns>
        public GAreaCollection DisolveHoleWidth(GAreaCollection gacToDisolve, double width, List<Int64> oidsIgnore, out GAreaCollection gacHuecosFueraTolerancia, out GAreaCollection gacHuecosNoDisueltos)
        {
            gacToDisolve = validarGAreaGacToDisolve(gacToDisolve);
            validarGAreas(ref gacToDisolve);
            GAreaCollection gacHuecos = Bratetia.Geometry.PolyBoolOp.ReturnHoles(gacToDisolve, tipoBusquedaHuecos, true);
            if (geometriaExclusionHuecos != null)
                gacHuecos = doFiltroGeometriaExcluir(gacHuecos);
            return DisolverHuecos(gacToDisolve, gacHuecos, oidsIgnore, filtroGARWidth, width, out gacHuecosFueraTolerancia, out gacHuecosNoDisueltos);
        }
        #endregion
        #region DisolveHoleBySurface
        /// <summary>
        /// Disuelve todos los huecos de un shape que tienen una superficie menor o igual a surface
        /// o aquellos que tienen igual o más de PorcentajePerimetro compartido de sus segmentos
        /// </summary>
        /// <param name="gacToDisolve">Vistas en las que hay que disolver los huecos</param>
        /// <param name="surface">Superficie máxima en m2 del hueco a borrar</param>
        /// <param name="oidsIgnore">Oids de vista que no deben borrarse aunque tenga hueco</param>
        /// <param name="gacHuecosFueraTolerancia">Huecos no disueltos por no cumplir la restriccion de tolerancia</param>
        /// <param name="gacHuecosNoDisueltos">Huecos que no se han disuelto por no cumplir con la normativa</param>
        /// <returns>Todos los huecos disueltos</returns>
        public GAreaCollection DisolveHoleSurface(GAreaCollection gacToDisolve, double surface, List<Int64> oidsIgnore, out GAreaCollection gacHuecosFueraTolerancia, out GAreaCollection gacHuecosNoDisueltos)
        {
            gacToDisolve = validarGAreaGacToDisolve(gacToDisolve);
            validarGAreas(ref gacToDisolve);
            GAreaCollection gacHuecos = Bratetia.Geometry.PolyBoolOp.ReturnHoles(gacToDisolve, tipoBusquedaHuecos, true);
            if (geometriaExclusionHuecos != null)
                gacHuecos = doFiltroGeometriaExcluir(gacHuecos);
            return DisolverHuecos(gacToDisolve, gacHuecos, oidsIgnore, filtroGARSurface, surface, out gacHuecosFueraTolerancia, out gacHuecosNoDisueltos);
        }
        #endregion
        #region DisolveHolePatternWidth
        /// <summary>
        /// Disuelve todos los huecos en un shape que son estrechos (no caben una circunferencia de diametro dado)
        /// o aquellos que tienen igual o más de PorcentajePerimetro compartido de sus segmentos
        /// </summary>
        /// <param name="gacToDisolve">vistas que hay que disolver</param>
        /// <param name="gacPatron">vistas en las que se comprueba si tiene huecos o no vistas de gacToDisolve</param>
        /// <param name="width">Anchura con la que se comprueba si anular el hueco o no(diametro de la circunferencia)</param>
        /// <param name="oidsIgnore">Oids de vistas que no se borraran</param>
        /// <param name="gacHuecosFueraTolerancia">Huecos no disueltos por no cumplir la restriccion de tolerancia</param>
        /// <param name="gacHuecosNoDisueltos">Huecos que no se han disuelto por no cumplir con la normativa</param>
        /// <param name="recortarContraPatron">si es true recorta las vistas de gacToDisolve respeckto al perimetro envolvente de las vistas de gacPatron</param>
        /// <param name="listaGAreasNuevas">Vistas de gacToDisolve que se han partido por no pertenecer con todos sus puntos al perimetro envolvente de las vistas de gacPatron</param>
        /// <returns>Todos los huecos disueltos</returns>
        public GAreaCollection DisolveHolePatternWidth(GAreaCollection gacToDisolve, ref GAreaCollection gacPatron, double width, List<Int64> oidsIgnore, out GAreaCollection gacHuecosFueraTolerancia, out GAreaCollection gacHuecosNoDisueltos, bool recortarContraPatron, out Dictionary<Int64, GAreaCollection> listaGAreasNuevas)
        {
            gacToDisolve = validarGAreaGacToDisolve(gacToDisolve);
            // Only the pattern variants reject DissolveMethodEnum.None.
            if (metodoDisolucion == DisolveMethodEnum.None)
                throw new Exception(PSchema.dp(1550));
            listaGAreasNuevas = new Dictionary<Int64, GAreaCollection>();
            if (recortarContraPatron)
                recortarPatron(ref gacToDisolve, ref gacPatron, ref listaGAreasNuevas);
                
            validarGAreas(ref gacToDisolve, ref listaGAreasNuevas);
            GAreaCollection gacHuecos = Bratetia.Geometry.PolyBoolOp.ReturnHolesPattern(gacToDisolve, gacPatron, true);
            return DisolverHuecos(gacToDisolve, gacHuecos, oidsIgnore, filtroGARWidth, width, out gacHuecosFueraTolerancia, out gacHuecosNoDisueltos);
        }
        /// <summary>
        /// comprueba que no hay vistas con el mismo poligono maestro
        /// </summary>
        /// <param name="gacValidar">gac a validar que no hay vistas con el mismo poligono maestro</param>
        private void validarGAreas(ref GAreaCollection gacValidar)
        {
            Hashtable datos = obtenerDictionaryGAreasCollection(ref gacValidar);

            ArrayList alListadoGAreas;

            foreach (long lidVistaPrincipal in datos.Keys)
            {
                alListadoGAreas = ((ArrayList)datos[lidVistaPrincipal]);
                if (alListadoGAreas.Count != 1)
                {
                    // Duplicates under one master Oid are ordered with the ordenacionSuperficie
                    // comparer before the extra entries are handled.
                    alListadoGAreas.Sort(new ordenacionSuperficie());
                    for (int i = alListadoGAreas.Count - 1; i > 0; i--)
                        alListadoGAreas.Remove(i);
                }
            }
        }
        /// <summary>
        /// comprueba que no hay vistas con el mismo poligono maestro, si las hay el resto de vistas pasa a ser vistas maestras y son disueltas en la de mas sueprficie
        /// </summary>
        /// <param name="gacValidar">gac a validar que no hay vistas con el mismo poligono maestro</param>
        /// <param name="listaGAreasNuevas">vistas que han cambiado de vista maestra</param>
        private void validarGAreas(ref GAreaCollection gacValidar, ref Dictionary<Int64, GAreaCollection> listaGAreasNuevas)
        {
            Hashtable datos = obtenerDictionaryGAreasCollection(ref gacValidar);

            ArrayList alListadoGAreas;
            long lOidBaseMayor = obtenerOidDeBaseNuevo(gacValidar);
            long lpkMayor = obtenerPKDeBaseNuevo(gacValidar);
            DataRow drAux;
            GArea gaPrincipal;
            foreach (long lidVistaPrincipal in datos.Keys)
            {
                alListadoGAreas = ((ArrayList)datos[lidVistaPrincipal]);
                if (alListadoGAreas.Count != 1)
                {
                    // After sorting, the first entry keeps the master identity.
                    alListadoGAreas.Sort(new ordenacionSuperficie());
                    gaPrincipal = (GArea)alListadoGAreas[0];
                    for (int i = 1; i < alListadoGAreas.Count; i++)
                    {
                        // The extra area gets a new row holding a copy of the values of the
                        // largest area's row. It also gets fresh negative PK and Oid values, and
                        // is recorded in listaGAreasNuevas under the Oid of the area that keeps
                        // the original identity.
                        drAux = gaPrincipal.Row.Table.NewRow();
                        drAux.ItemArray = gaPrincipal.Row.ItemArray;
                        ((GArea)alListadoGAreas[i]).Row = drAux;
                        ((GArea)alListadoGAreas[i]).PK = lpkMayor--;
                        ((GArea)alListadoGAreas[i]).Oid = lOidBaseMayor--;

                        if (listaGAreasNuevas.ContainsKey(gaPrincipal.Oid))
                            listaGAreasNuevas[gaPrincipal.Oid].Add((GArea)alListadoGAreas[i]);
                        else
                            listaGAreasNuevas.Add(gaPrincipal.Oid, new GAreaCollection((GArea)alListadoGAreas[i]));

                    }

                }


            }
        }
        private Hashtable obtenerDictionaryGAreasCollection(ref GAreaCollection gacValidar)
        {

            Hashtable datos = new Hashtable();
            ArrayList alListadoGAreas;
            GArea gaAux;

            foreach (GArea item in gacValidar)
            {
                gaAux = item;


                if (!datos.ContainsKey(gaAux.Oid))
                {
                    alListadoGAreas = new ArrayList();
                    alListadoGAreas.Add(gaAux);
                    datos.Add(gaAux.Oid, alListadoGAreas);
                }
                else
                {
                    alListadoGAreas = (ArrayList)datos[gaAux.Oid];
                    alListadoGAreas.Add(gaAux);
                }
            }
            return datos;
        }
        #endregion
        #region DisolveHolePatternSurface
        /// <summary>
        /// Disuelve todos los huecos de un shape que tienen una superficie menor o igual a surface
        /// o aquellos que tienen igual o más de PorcentajePerimetro compartido de sus segmentos
        /// </summary>
        /// <param name="gacToDisolve">vistas que se disolveran los huecos</param>
        /// <param name="gacPatron">vistas en las que se comprueba si tiene huecos o no vistas de gacToDisolve</param>
        /// <param name="surface">Superficie máxima en m2 del hueco a borrar</param>
        /// <param name="gacHuecosFueraTolerancia">Huecos no disueltos por no cumplir la restriccion de tolerancia</param>
        /// <param name="gacHuecosNoDisueltos">Huecos que no se han disuelto por no cumplir con la normativa</param>
        /// <param name="recortarContraPatron">si es true recorta las vistas de gacToDisolve respeckto al perimetro envolvente de las vistas de gacPatron</param>
        /// <param name="listaGAreasNuevas">Vistas de gacToDisolve que se han partido por no pertenecer con todos sus puntos al perimetro envolvente de las vistas de gacPatron</param>
        /// <returns>Todos los huecos disueltos</returns>
        public GAreaCollection DisolveHolePatternSurface(GAreaCollection gacToDisolve, ref GAreaCollection gacPatron, double surface, List<Int64> oidsIgnore, out GAreaCollection gacHuecosFueraTolerancia, out GAreaCollection gacHuecosNoDisueltos, bool recortarContraPatron, out Dictionary<Int64, GAreaCollection> listaGAreasNuevas)
        {
            gacToDisolve = validarGAreaGacToDisolve(gacToDisolve);
            if (metodoDisolucion == DisolveMethodEnum.None)
                throw new Exception(PSchema.dp(1550));

            listaGAreasNuevas = new Dictionary<Int64, GAreaCollection>();
            if (recortarContraPatron)
                recortarPatron(ref gacToDisolve, ref gacPatron, ref listaGAreasNuevas);
            validarGAreas(ref gacToDisolve, ref listaGAreasNuevas);
            GAreaCollection gacHuecos = Bratetia.Geometry.PolyBoolOp.ReturnHolesPattern(gacToDisolve, gacPatron, true);
            GAreaCollection gacMerge = DisolverHuecos(gacToDisolve, gacHuecos, oidsIgnore, filtroGARSurface, surface, out gacHuecosFueraTolerancia, out gacHuecosNoDisueltos);

            return gacMerge;
        }
        #endregion
        /// <summary>
        /// Metodo general para disolver holes indicandole un tipo de filtro (filtroGARSurface o filtroGARWidth)
        /// </summary>
        /// <param name="gacToDisolve">Gac de vistas a cambiar</param>
        /// <param name="gacHuecos">Huecos de las gac de entrada (gacToDisolve), estos huecos se quitaran y cogeran la geometria de los que absorben</param>
        /// <param name="oidsIgnore">Oids que se deben ignorar, es decir estas vistas no han de ser borradas aunque cumpla los filtros</param>
        /// <param name="filtro">Método del tipo filtroGARSurface o filtroGARWidth</param>
        /// <param name="tol">es la diameter o surface que se le pasa</param>
        /// <param name="gacHuecosFueraTolerancia">Huecos no disueltos por no cumplir la restriccion de tolerancia</param>
        /// <param name="gacHuecosNoDisueltos">Huecos que no se han disuelto por no cumplir con la normativa</param>
        /// <returns>Vista nuevas que absorben los huecos</returns>
        private GAreaCollection DisolverHuecos(GAreaCollection gacToDisolve, GAreaCollection gacHuecos, List<Int64> oidsIgnore, AreaPredicate filtro, double tol, out GAreaCollection gacHuecosFueraTolerancia, out GAreaCollection gacHuecosNoDisueltos)
        {
            // A null ignore list is treated as empty, so the Contains checks in Disolver always
            // have a list to look in.
            this.oidsIgnore = oidsIgnore == null ? new List<Int64>() : oidsIgnore;
            // The geometry is cloned, but Row, PK and Oid are copied over. Merged results
            // therefore keep the identity of the input areas while the input geometries stay as
            // they were.
            GAreaCollection gacNuevaVISTA = bulkCopyGAreaCollection(gacToDisolve);

            // Holes that fail the tolerance filter are removed here and are never dissolved. Only
            // the rest go on to the passes below.
            gacHuecosFueraTolerancia = filtrarHuecosFueraTolerancia(ref gacHuecos, filtro, tol);

            // The first pass uses the configured perimeter percentage. The chosen method then
            // splits or shares out what is left. A pass at 0% follows, which accepts any shared
            // boundary.
            Disolver(ref gacHuecos, ref gacNuevaVISTA, this.porcentajePerimetro);

            if (gacHuecos.Count > 0)
                this.disolver(ref gacHuecos, ref gacNuevaVISTA);
            if (gacHuecos.Count > 0)
                Disolver(ref gacHuecos, ref gacNuevaVISTA, 0);

            if (this.useOidsIgnoreFinaly)
                if (gacHuecos.Count > 0)
                {
                    // When UseOidsIgnoreFinaly is set, one last pass runs with no ignored Oids.
                    // Areas that were protected can then absorb holes that are still left.
                    this.oidsIgnore = new List<Int64>();
                    Disolver(ref gacHuecos, ref gacNuevaVISTA, 0);
                }

            if (gacHuecos.Count > 0)
            {
                GAreaCollection gacToDisolverClone = new GAreaCollection();

                foreach (GArea gaClon in gacNuevaVISTA)
                {
                    gacToDisolverClone.Add((GArea)gaClon.Clone());
                }
                // Segments are matched by equality, so a hole and its neighbour must have exactly
                // the same vertices. Here the hole vertices are snapped, within 0.02, to vertices
                // of a copy of the current result, and then a final pass runs at 0%.
                SnapperEx snapperAux = new SnapperEx(TOLERANCIA_SNAPPING, 2000);
                snapperAux.IntersectionNodes = false;
                snapperAux.CanSnapMasterVertexToOtherMasterVertex = true;

                snapperAux.SetSnapNodes(gacToDisolverClone, true);
                snapperAux.SnapToNodes(gacHuecos);

                Disolver(ref gacHuecos, ref gacNuevaVISTA, 0);
            }

            gacHuecosNoDisueltos = gacHuecos;

            return gacNuevaVISTA;
        }
        /// <summary>
        /// Descarta las geometrias sin superficie y separa en geometrias validas las que tienen bucles
        /// </summary>
        /// <param name="gacToDisolve"></param>
        /// <returns></returns>
        private GAreaCollection validarGAreaGacToDisolve(GAreaCollection gacToDisolve)
        {
            GAreaCollection gacAux = new GAreaCollection();
            foreach (GArea ga in gacToDisolve)
            {
                // Areas with no surface are dropped. Areas with loops are split into valid parts,
                // and every part inherits the original LyrId, Oid, PK and Row.
                if (ga.SurfaceGeometryNoUtmTransform > 0)
                {
                    if (ga.HasLoops())
                    {
                        GAreaCollection gacAux1 = 
                            PolyBoolOp.ValidarGeometria(ga, true);
                        for (int i = 0; i < gacAux1.Count; i++)
                        {
                            gacAux1[i].LyrId = ga.LyrId;
                            gacAux1[i].Oid = ga.Oid;
                            gacAux1[i].PK = ga.PK;
                            gacAux1[i].Row = ga.Row;
                            gacAux.Add(gacAux1[i]);
                        }

                    }
                    else
                        gacAux.Add(ga);
                }
            }
            return gacAux;
        }
        /// <summary>
        /// Hace un clon de todas las vistas de gacToDisolve y lo devuelve
        /// </summary>
        /// <param name="gacToDisolve">vistas a hacer una copia nueva en otro gac</param>
        /// <returns>el gac creado a traves de gacToDisolve</returns>
        private GAreaCollection bulkCopyGAreaCollection(GAreaCollection gacToDisolve)
        {
            GAreaCollection gacNuevaVISTA = new GAreaCollection();
            foreach (GArea item in gacToDisolve)
            {
                GArea gaAux = (GArea)item.Clone();
                gaAux.Row = item.Row;
                gaAux.PK = item.PK;
                gaAux.Oid = item.Oid;
                gacNuevaVISTA.Add(gaAux);
            }


            return gacNuevaVISTA;
        }
        /// <summary>
        /// Filtra un gac y devuelve aquellos huecos que quedan dentro de la geometria de exclusion
        /// (la diferencia entre su superficie y la de su interseccion no supera el 0.5%)
        /// </summary>
        /// <param name="gac">huecos a filtrar</param>
        /// <returns></returns>
        private GAreaCollection doFiltroGeometriaExcluir(GAreaCollection gac)
        {
            GAreaCollection gacAux = new GAreaCollection();
            foreach (GArea item in gac)
            {
                GAreaCollection gacAux2 = 
                    PolyBoolOp.Intersection((GArea)item.Clone(), (GArea)this.geometriaExclusionHuecos.Clone(), true);

                // A hole is kept only if its overlap with the exclusion geometry differs from its
                // own surface by at most 0.5%. For example, a hole of 200 needs an overlap between
                // 199 and 201. Holes with no overlap are always dropped.
                if (gacAux2.GetSumSurfaceAreas() > 0 && Math.Abs(gacAux2.GetSumSurfaceAreas() - item.Surface) / item.Surface * 100 <= 0.5) 
                {
                        gacAux.Add(item);
                }
            }
            return gacAux;
        }
        /// <summary>
        /// Devuelve las geometrias de gac que no tienen ningun vertice en la franja que rodea el perimetro de gaPerimetro
        /// </summary>
        /// <param name="gac">geometrias a filtrar</param>
        /// <param name="gaPerimetro">geometria de la que se toma el perimetro</param>
        /// <returns></returns>
        private GAreaCollection filtrarGAreasFueraDelPerimetro(GAreaCollection gac, GArea gaPerimetro)
        {
            // The band is the perimeter grown by 1 on each side, so it is 2 wide. A geometry with
            // any vertex inside the band is dropped.
            GAreaCollection gacFranja = PolyBoolOp.Difference(
                PolyBoolOp.Buffer(gaPerimetro, BUFFER_TEST_FILTRO_WIDTH, true),
                PolyBoolOp.Buffer(gaPerimetro, -BUFFER_TEST_FILTRO_WIDTH, true), true);
            GAreaCollection gacAux = new GAreaCollection();
            bool bTocaFranja = false;

            foreach (GArea gaActual in gac)
            {
                bTocaFranja = false;
                foreach (GRing grActual in gaActual)
                {
                    foreach (XPoint xpActual in grActual)
                    {
                        if (gacFranja.Contains(xpActual))
                        {
                            bTocaFranja = true;
                            break;
                        }
                    }
                    if (bTocaFranja)
                        break;
                }
                if (!bTocaFranja)
                    gacAux.Add(gaActual);
            }
            return gacAux;
        }
        /// <summary>
        /// Separa los huecos que cumplen el filtro (fuera de tolerancia), que se devuelven,
        /// y deja en gac los que no lo cumplen
        /// </summary>
        /// <param name="gac">huecos a filtrar, quedan solo los que no cumplen el filtro</param>
        /// <param name="delegadoTol">metodo que indica si gaHueco queda fuera de tolerancia</param>
        /// <param name="tol">valor de tolerancia que se pasa al filtro</param>
        /// <returns></returns>
        private GAreaCollection filtrarHuecosFueraTolerancia(ref GAreaCollection gac, AreaPredicate delegadoTol, double tol)
        {
            GAreaCollection gacAux = new GAreaCollection();
            GAreaCollection gacAux2 = new GAreaCollection();

            foreach (GArea item in gac)
            {
                if (delegadoTol(item, tol))
                {
                    gacAux.Add(item);
                }
                else
                {
                    gacAux2.Add(item);
                }
            }
            gac = gacAux2;
            return gacAux;
        }
        /// <summary>
        /// Comprueba si gaHueco en su interior cabe una circunferencia de diametro que se le pasa en tol
        /// </summary>
        /// <param name="gaHueco">hueco del que se comprobara que entra en el buffer de radio <paramref name="dWidth"/> que se le pasara en tol
        /// </param>
        /// <param name="dWidth">Diametro de la circunferencia que debe entrar en gaHueco</param>
        /// <returns>true=tiene el radio suficiente false=no cumple el radio exigido(diametro/2)</returns>
        private bool filtroGARWidth(GArea gaHueco, double dWidth)
        {
            GArea gaAux = (GArea)gaHueco.Clone();

            UtmProjector up;
            short sZUtm;

            // When enabled, the hole is projected to the UTM zone of its box before buffering, so
            // the width is applied in projected units.
            if(pasarAUTMEnFiltroWidht)
            {
                up = UtmProjector.GetInstance();       
                sZUtm  =up.GetUtmZone(gaAux.Box);
                gaAux = up.GeoToUtm(gaAux, sZUtm);
            }
            
            // A negative buffer of half the width that still has surface means a circle of that
            // diameter fits. For example, width 2 means a buffer of -1. Such a hole counts as out
            // of tolerance.
            GAreaCollection gacAux = PolyBoolOp.Buffer(gaAux, dWidth / 2 * -1);
            return gacAux.GetSumSurfaceAreas() > 0;
        }
        /// <summary>
        /// Comprueba si la superficie del hueco que se le pasa en gaHueco es mayor que la indicada en tol
        /// </summary>
        /// <param name="gaHueco">hueco del que se comprueba la superficie</param>
        /// <param name="dTolerancia">superficie a comprobar si el hueco es suficientemente pequeño</param>
        /// <returns>true=tiene superficie mayor false=tiene la superficie correcta</returns>
        private bool filtroGARSurface(GArea gaHueco, double dTolerancia)
        {
            // Strictly greater, so a hole whose surface equals the tolerance is still dissolved.
            return gaHueco.Surface > dTolerancia;
        }
        /// <summary>
        /// Método que trata a gac como gacPatron, el resultado es parcidad de geometrias respetando el perimetro
        /// de la vista de gac y el de gacPatron
        /// </summary>
        /// <param name="gac">Obtiene el resultado de partir gac respecto a gacPatron</param>
        /// <param name="gacPatron">Gac que recorta a gac</param>
        private void recortarPatron(ref GAreaCollection gac, ref GAreaCollection gacPatron, ref Dictionary<Int64, GAreaCollection> listaGAreasNuevas)
        {
            GAreaCollection gacRecortada = new GAreaCollection();

            // When CoserAPatron is true, the pattern's vertices are the masters, and the areas are
            // snapped to them before the intersection.
            if (this.isCoserAlPatron)
                ajustarColecciones(new GAreaCollection[] { gacPatron }, new GAreaCollection[] { gac });

            Int64 lidVista = 0;
            Int64 lidPoligono = 0;

            SortedList<double, GArea> slAreasOrdenadas;
            double dindice;
            foreach (GArea gar in gac)
            {
                // The pattern is copied for each area, because the intersection takes it by value.
                GAreaCollection gacTempResutado =
                    PolyBoolOp.Intersection(bulkCopyGAreaCollection(gacPatron), gar, true);
                if (gacTempResutado.Count > 1)
                {
                    // The new id bases are computed only once per call and are only needed when
                    // some area is actually split.
                    if (lidVista == 0)
                        lidVista = obtenerOidDeBaseNuevo(gac);
                    if (lidPoligono == 0)
                        lidPoligono = obtenerPKDeBaseNuevo(gac);

                    //ordenar por superficie de mayor a menor
                    slAreasOrdenadas = new SortedList<double, GArea>();
                    foreach (GArea GAResultado in gacTempResutado)
                    {
                        // The key is the negated surface, so the ascending SortedList yields
                        // pieces from largest to smallest. Equal surfaces are nudged by 1e-10, or
                        // to the next lower double when 1e-10 is too small to change the key,
                        // until the key is unique, because SortedList rejects duplicate keys.
                        dindice = GAResultado.Surface * -1;
                        while (slAreasOrdenadas.ContainsKey(dindice))
                        {
                            double dSiguiente = dindice - 0.0000000001;
                            dindice = dSiguiente != dindice ? dSiguiente : BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(dindice) + 1);
                        }
                        slAreasOrdenadas.Add(dindice, GAResultado);
                    }
                    gacTempResutado = null;
                    foreach (GArea gaarea in slAreasOrdenadas.Values)
                    {
                        // The largest piece is kept apart and later takes over the original Row,
                        // PK and Oid. Every smaller piece gets a copy of the row values and new
                        // negative PK and Oid values counting down.
                        if (gacTempResutado == null || gacTempResutado.Count == 0)
                        {
                            gacTempResutado = new GAreaCollection(gaarea);
                            continue;
                        }

                        DataRow drTemp = gar.Row.Table.NewRow();
                        drTemp.ItemArray = gar.Row.ItemArray;

                        gaarea.Row = drTemp;
                        gaarea.PK = lidPoligono--;
                        gaarea.Oid = lidVista--;

                        if (listaGAreasNuevas.ContainsKey(gar.Oid))
                            listaGAreasNuevas[gar.Oid].Add(gaarea);
                        else
                            listaGAreasNuevas.Add(gar.Oid, new GAreaCollection(gaarea));
                        gacRecortada.Add(gaarea);
                    }
                }
                // An area that intersects into a single piece keeps its Row, PK and Oid.
                if (gacTempResutado.Count == 1)
                {
                    GArea gaAux = gacTempResutado[0];
                    gaAux.Row = gar.Row;
                    gaAux.PK = gar.PK;
                    gaAux.Oid = gar.Oid;
                    gacRecortada.Add(gaAux);
                }
            }
            gac = gacRecortada;
        }
        /// <summary>
        /// Obtiene la ultima pk valida para crear una nueva vista a partir de la extensión 
        /// de la tabla descriptora
        /// </summary>
        /// <param name="gac">GareaCollection de las que se mirará el pk</param>
        /// <returns></returns>
        private Int64 obtenerPKDeBaseNuevo(GAreaCollection gac)
        {
            Int64 lBaseNuevasVistas = 0;
            foreach (GArea gar in gac)
            {
                if (gar.PK < lBaseNuevasVistas)
                    lBaseNuevasVistas = gar.PK;
            }
            // Returns the smaller of 0 and the lowest PK, minus 1. For example, PKs {5, -3} give
            // -4, and all-positive PKs give -1. New areas therefore get negative keys that do not
            // collide with existing ones.
            return lBaseNuevasVistas -= 1;
        }
        /// <summary>
        /// Obtiene el ultimo oid de la tabla geometrica
        /// </summary>
        /// <param name="gac">GareaCollection de las que se mirará el oid</param>
        /// <returns></returns>
        private Int64 obtenerOidDeBaseNuevo(GAreaCollection gac)
        {
            Int64 lBaseNuevasVistas = 0;

            foreach (GArea gar in gac)
            {
                if (gar.Oid < lBaseNuevasVistas)
                    lBaseNuevasVistas = gar.Oid;
            }
            // Same rule as for PK. For example, Oids {10, 20} give -1.
            return lBaseNuevasVistas -= 1;
        }
        /// <summary>
        /// Comprueba el % que tiene el hueco que se le pasa con ciertas areas de gacAbsorvente, si el tanto por cento es mayor que el establecido 
        /// se juntan gacAbsorvente y gacHuecoDisolver creando una sola geometria
        /// </summary>
        /// <param name="gacHuecosADisolver">Gac que se pretende disolver sus segmentos</param>
        /// <param name="gacQueAbsorbe">Gac que contiene los segmentos de las vistas que cambiaran con gacHuecosADisolver</param>
        private void Disolver(ref GAreaCollection gacHuecosADisolver, ref GAreaCollection gacQueAbsorbe, byte porcentaje)
        {
            if (gacHuecosADisolver == null || gacHuecosADisolver.Count == 0)
                return;

            Dictionary<GArea, GAreaCollection> disolucionBigGeometria = new Dictionary<GArea, GAreaCollection>();

            GAreaCollection gacNOdisueltos = new GAreaCollection();

            Dictionary<GSegment, List<GArea>> dicRelacionGAAbsorvente = obtenerSegmentosRelacionGanadores(gacQueAbsorbe);

            foreach (GArea gaHueco in gacHuecosADisolver)
            {
                // Hole segments are looked up in the neighbour index built from the absorbing
                // areas at the start of the pass. Areas replaced during the pass are not seen
                // until the next call.
                ArrayList alHuecoSegmentos = aSubSegmentos(gaHueco);

                double dHueco = 0;

                Dictionary<GArea, double> dicRelacionSegmentosEncontradosGA = new Dictionary<GArea, double>();
                foreach (GSegment gSegmentActual in alHuecoSegmentos)
                {
                    // dHueco is the total length of the hole's segments, and it is the base for
                    // the percentage test.
                    dHueco += gSegmentActual.Length();
                    
                    //buscar ese segmento en la relacion area absorbente
                    if (dicRelacionGAAbsorvente.ContainsKey(gSegmentActual))
                    {
                        //tenemos el segmento del hueco al que buscar en el diccionario pasandole el segmento del hueco
                        foreach (GArea gaQueAbsorbe in dicRelacionGAAbsorvente[gSegmentActual])
                        {
                            if (dicRelacionSegmentosEncontradosGA.ContainsKey(gaQueAbsorbe))
                            {
                                dicRelacionSegmentosEncontradosGA[gaQueAbsorbe] += gSegmentActual.Length(); 
                            }
                            else
                                dicRelacionSegmentosEncontradosGA.Add(gaQueAbsorbe, gSegmentActual.Length());

                        }
                    }
                }
                if (dicRelacionSegmentosEncontradosGA.Count > 0)
                {
                    GArea gaMayor =null;
                    double dCoincidencia = 0;

                    foreach (GArea idvClave in dicRelacionSegmentosEncontradosGA.Keys)
                    {
                        // Ties keep the first neighbour found. Neighbours whose Oid is in
                        // oidsIgnore are never picked. If every neighbour is ignored, gaMayor
                        // stays null and dCoincidencia stays 0, so the test below fails and the
                        // hole is not dissolved.
                        if (dicRelacionSegmentosEncontradosGA[idvClave] > dCoincidencia)
                        {
                            if (!this.oidsIgnore.Contains(idvClave.Oid))
                            {
                                gaMayor = idvClave;
                                dCoincidencia = dicRelacionSegmentosEncontradosGA[idvClave];
                            }
                        }
                    }
                    
                    // Only a neighbour sharing strictly more than the given percentage of the
                    // hole's perimeter absorbs it. For example, a perimeter of 100 at 30% needs
                    // more than 30 of shared length. With porcentaje 0, any shared length above
                    // zero is enough.
                    if (dCoincidencia > (dHueco * porcentaje / 100))
                    {
                        if (disolucionBigGeometria.ContainsKey(gaMayor))
                        {
                            disolucionBigGeometria[gaMayor].Add(gaHueco);
                        }
                        else
                        {
                            disolucionBigGeometria.Add(gaMayor, new GAreaCollection(gaHueco));
                        }
                    }
                    else
                        gacNOdisueltos.Add(gaHueco);
                }
                else
                    gacNOdisueltos.Add(gaHueco);
                
            }
            // Holes not assigned to any neighbour are handed back before the merges run, so later
            // passes only see what is still left.
            gacHuecosADisolver = gacNOdisueltos;

            //ya tenemos las relaciones  de vistas unidas por su byggest area proceder a disolver todos los
            //huecos que tiene la vista y sus processed byggest areas
            
            foreach (GArea idvListado in disolucionBigGeometria.Keys)
            {
                GArea gaActual = idvListado;
                GAreaCollection gacUnirAlaMismaVista = new GAreaCollection();

                foreach (GArea gaActual2 in disolucionBigGeometria[gaActual])
                {
                    //se unen a la vista los huecos cuyo centroide no esta contenido en ella
                    if (!gaActual.Contains(gaActual2.Centroid))
                    {
                        gacUnirAlaMismaVista.Add(gaActual2);
                    }
                }

                if (gacUnirAlaMismaVista.Count == 0)
                    continue;

                GAreaCollection gacAux = new GAreaCollection(gacUnirAlaMismaVista);
                gacAux.Add(gaActual);

                GAreaCollection gacAux2 = Bratetia.Geometry.PolyBoolOp.Union(gacAux);
                // If the union gives one polygon, it replaces the absorbing area and keeps its
                // Row, PK and Oid. Otherwise each hole is merged on its own, and any hole whose
                // union is not a single polygon without loops goes back to gacNOdisueltos. That is
                // the same collection object already handed back through gacHuecosADisolver.
                if (gacAux2.Count == 1)
                {
                    GArea gaAux = gacAux2[0];
                    gaAux.Row = gaActual.Row;
                    gaAux.PK = gaActual.PK;
                    gaAux.Oid = gaActual.Oid;
                    gacQueAbsorbe.Remove(gaActual);
                    gacQueAbsorbe.Add(gaAux);
                }
                else
                    foreach (GArea gaActual2  in gacUnirAlaMismaVista)
                    {
                        gacAux2 = Bratetia.Geometry.PolyBoolOp.Union(gaActual2, gaActual);
                        if (!gacAux2.HasLoops() && gacAux2.Count == 1)
                            gaActual.SetShape(gacAux2[0]);
                        else 
                            gacNOdisueltos.Add(gaActual2);
                    }
            }
        }

        /// <summary>
        /// Obtiene la anchura de buffer aproximada (con precision de 5 unidades) a partir de la cual
        /// el buffer negativo de la geometria deja de tener superficie
        /// </summary>
        /// <param name="ga">geometria a comprobar</param>
        /// <returns>anchura obtenida</returns>
        private double obtenerWidthApropiadoParaParticion(GArea ga)
        {
            // Areas under 5 skip the search and get a fixed width of 600.
            if (ga.Surface < 5)
                return 600;

            double dActual = 10000;
            double dSalto = dActual;

            double? dFinalValidado = null;
            
            double dLarioAnterior = 0;

            // The search starts at 10000 and doubles while the negative buffer of half that width
            // still leaves surface. Once the buffer first comes out empty, the width is halved
            // back between the last good and the first bad value, until the gap is 5 or less.
            while (dFinalValidado == null || (dSalto - dLarioAnterior) > 5)
            {
                GAreaCollection gacAux = Bratetia.Geometry.PolyBoolOp.Buffer((GArea)ga.Clone(), dActual / 2 * -1);

                if (gacAux.Count > 0)
                {
                    if (dActual == dSalto)
                    {
                        dLarioAnterior = dActual;
                        dActual *= 2;
                        dSalto = dActual;
                    }
                    else
                    {
                        dLarioAnterior = dActual;
                        dActual += (dSalto - dLarioAnterior) / 2;
                    }
                }
                else
                {
                    dSalto = dActual;
                    dFinalValidado = dActual;
                    dActual -= (dSalto - dLarioAnterior) / 2;
                }
            }

            return (double)dFinalValidado;
        }

        /// <summary>
        /// Reparte cada hueco entre las vistas con las que comparte segmentos, asignando a cada vista
        /// la parte del hueco que cae dentro de un buffer alrededor de ella
        /// </summary>
        /// <param name="gacHuecosADisolver">Huecos a disolver, al terminar contiene los no disueltos</param>
        /// <param name="gacQueAbsorbe">Vistas que absorben los huecos</param>
        private void DisolverPorBuffer(ref GAreaCollection gacHuecosADisolver, ref GAreaCollection gacQueAbsorbe)
        {
            if (gacHuecosADisolver == null || gacHuecosADisolver.Count == 0)
                return;

            Dictionary<GArea, GAreaCollection> disolucionPorVista = new Dictionary<GArea, GAreaCollection>();

            GAreaCollection gacNOdisueltos = new GAreaCollection();

            Dictionary<GSegment, List<GArea>> dicRelacionGA = obtenerSegmentosRelacionGanadores(gacQueAbsorbe);

            foreach (GArea gaHueco in gacHuecosADisolver)
            {
                //pasar perimetro del hueco a segmentos
                ArrayList aDListaSegmentosHueco = aSubSegmentos(gaHueco);
                Dictionary<long, GArea> diVistasConEsteHueco = new Dictionary<long, GArea>();
                foreach (GSegment gsact in aDListaSegmentosHueco)
                {
                    //buscar ese segmento en la relacion area absorbente
                    if (dicRelacionGA.ContainsKey(gsact))
                    {
                        foreach (GArea idv in dicRelacionGA[gsact])
                        {
                            if (!diVistasConEsteHueco.ContainsKey(idv.Oid))
                                diVistasConEsteHueco.Add(idv.Oid, idv);
                        }
                    }
                }

                double dMinBufferQuePuedeEntrarEnGA = obtenerWidthApropiadoParaParticion(gaHueco);

                if (diVistasConEsteHueco.Count > 0)
                {
                    GAreaCollection gacRestoHueco = new GAreaCollection((GArea)gaHueco.Clone());
                    foreach (GArea gaVecina in diVistasConEsteHueco.Values)
                    {
                        if (gacRestoHueco.Count == 0)
                            break;
                        // Each neighbour is grown by half the width found for the hole. The part
                        // of the remaining hole inside that buffer goes to the neighbour and is
                        // cut out of the rest, so a part never goes to two neighbours.
                        GArea gaBuffer = PolyBoolOp.Buffer(gaVecina, dMinBufferQuePuedeEntrarEnGA / 2)[0];
                        GAreaCollection gacParte = PolyBoolOp.Intersection(gaBuffer, gacRestoHueco, true);
                        if (gacParte.Count != 0)
                        {
                            gacRestoHueco = PolyBoolOp.Difference(gacRestoHueco, gacParte, true);
                            if (disolucionPorVista.ContainsKey(gaVecina))
                            {
                                foreach (GArea gaParte in gacParte)
                                    disolucionPorVista[gaVecina].Add(gaParte);
                            }
                            else
                                disolucionPorVista.Add(gaVecina, new GAreaCollection(gacParte));
                        }
                    }
                    // Anything no neighbour's buffer reached is reported as not dissolved.
                    if (gacRestoHueco.Count > 0)
                    {
                        foreach (GArea gaResto in gacRestoHueco)
                            gacNOdisueltos.Add(gaResto);
                    }
                }
                else
                    gacNOdisueltos.Add(gaHueco);
            }
            gacHuecosADisolver = gacNOdisueltos;

            foreach (GArea gaActual in disolucionPorVista.Keys)
            {
                GAreaCollection gacUnirAlaMismaVista = new GAreaCollection();
                foreach (GArea gaParte in disolucionPorVista[gaActual])
                {
                    if (!gaActual.Contains(gaParte.Centroid))
                        gacUnirAlaMismaVista.Add(gaParte);
                }

                if (gacUnirAlaMismaVista.Count == 0)
                    continue;

                GAreaCollection gacAux = new GAreaCollection(gacUnirAlaMismaVista);
                gacAux.Add(gaActual);

                GAreaCollection gacAux2 = PolyBoolOp.Union(gacAux);
                if (gacAux2.Count == 1)
                {
                    GArea gaAux = gacAux2[0];
                    gaAux.Row = gaActual.Row;
                    gaAux.PK = gaActual.PK;
                    gaAux.Oid = gaActual.Oid;
                    gacQueAbsorbe.Remove(gaActual);
                    gacQueAbsorbe.Add(gaAux);
                }
                else
                    foreach (GArea gaParte in gacUnirAlaMismaVista)
                    {
                        gacAux2 = PolyBoolOp.Union(gaParte, gaActual);
                        if (!gacAux2.HasLoops() && gacAux2.Count == 1)
                            gaActual.SetShape(gacAux2[0]);
                        else
                            gacNOdisueltos.Add(gaParte);
                    }
            }
        }
        /// <summary>
        /// Método que busca a gac todos los segmentos que tienen la geometria que se le pasa, 
        /// con el segmento de la geometria devuelve la vista asociada
        /// </summary>
        /// <param name="gac">Gac con las geometrias que se desea sacar el vertice y su vista asociada</param>
        /// <returns>Dictionary con el resultado, con un segmento como clave y retorna uan lista de VistaClave perteneçientes a el</returns>
        private Dictionary<GSegment, List<GArea>> obtenerSegmentosRelacionGanadores(GAreaCollection gac)
        {
            Dictionary<GSegment, List<GArea>> dicRelacionDeAreaPorGeometriaXSegmento = new Dictionary<GSegment, List<GArea>>();
            foreach (GArea gar in gac)
            {
                ArrayList al = aSubSegmentos(gar);
                foreach (GSegment GSeg in al)
                {
                    if (dicRelacionDeAreaPorGeometriaXSegmento.ContainsKey(GSeg))
                    {
                        // A segment shared by several areas maps to all of them, each listed only
                        // once.
                        if (!dicRelacionDeAreaPorGeometriaXSegmento[GSeg].Contains(gar))
                            dicRelacionDeAreaPorGeometriaXSegmento[GSeg].Add(gar);
                    }
                    else
                    {
                        List<GArea> lAux = new List<GArea>();
                        lAux.Add(gar);
                        dicRelacionDeAreaPorGeometriaXSegmento.Add(GSeg, lAux);
                    }
                }
            }
            return dicRelacionDeAreaPorGeometriaXSegmento;
        }
        /// <summary>
        /// Descompone todos los anillos de la geometria en segmentos
        /// </summary>
        /// <param name="ga">geometria a descomponer</param>
        /// <returns>lista de GSegment</returns>
        private ArrayList aSubSegmentos(GArea ga)
        {
            ArrayList alSegmentos = new ArrayList();
            foreach (GRing gr in ga)
            {
                XPoint xpAnterior = gr[0];
                for (int i = 1; i < gr.Count; i++)
                {
                    GSegment gs = new GSegment(xpAnterior, gr[i]);
                    xpAnterior = gr[i];
                    alSegmentos.Add(gs);
                }
            }
            return alSegmentos;
        }
        /// <summary>
        /// Parte cada hueco extendiendo los segmentos de las vistas vecinas y disuelve las partes resultantes
        /// en las vistas que absorben
        /// </summary>
        /// <param name="gacHuecosADisolver">Huecos a disolver, al terminar contiene los no disueltos</param>
        /// <param name="gacQueAbsorbe">Vistas que absorben los huecos</param>
        private void DisolverExtendiendoSegmentosVecinos(ref GAreaCollection gacHuecosADisolver, ref GAreaCollection gacQueAbsorbe)
        {
            if (gacHuecosADisolver == null || gacHuecosADisolver.Count == 0)
                return;

            GAreaCollection gacResultado = new GAreaCollection();

            Dictionary<GSegment, List<GArea>> dicRelacionGA = obtenerSegmentosRelacionGanadores(gacQueAbsorbe);

            foreach (GArea gaHueco in gacHuecosADisolver)
            {
                ArrayList aDListaSegmentosHueco = aSubSegmentos(gaHueco);
                Dictionary<long, GArea> diVistasConEsteHueco = new Dictionary<long, GArea>();
                foreach (GSegment gsact in aDListaSegmentosHueco)
                {
                    if (dicRelacionGA.ContainsKey(gsact))
                    {
                        foreach (GArea idv in dicRelacionGA[gsact])
                        {
                            if (!diVistasConEsteHueco.ContainsKey(idv.Oid))
                                diVistasConEsteHueco.Add(idv.Oid, idv);
                        }
                    }
                }

                if (diVistasConEsteHueco.Count > 0)
                {
                    // The hole is marked with Oid long.MaxValue. The same value is passed to the
                    // split below, so the hole can be told apart from its neighbours.
                    gaHueco.Oid = long.MaxValue;
                    GAreaCollection gacHuecoYVecinas = new GAreaCollection(gaHueco);
                    foreach (GArea gaVecina in diVistasConEsteHueco.Values)
                        gacHuecoYVecinas.Add(gaVecina);

                    GAreaUtilities.GAreaArcCollection arcos = new GAreaUtilities.GAreaArcCollection(gacHuecoYVecinas);
                    GAreaCollection gacPartes;
                    try
                    {
                        // The split parts are revalidated. Parts with no surface are dropped, and
                        // parts with loops are broken into valid polygons.
                        gacPartes = arcos.SplitGAreaExtendingNeighbourSegments(0, long.MaxValue);
                        gacPartes = validarGAreaGacToDisolve(gacPartes);
                    }
                    catch
                    {
                        // If the split throws, the whole hole is kept as one piece and is still
                        // offered to the 0% passes below.
                        gacPartes = new GAreaCollection(gaHueco);
                    }

                    foreach (GArea gaParte in gacPartes)
                        gacResultado.Add(gaParte);

                    // Vertices created by the split are snapped into the neighbours, so the
                    // neighbours' segments match the parts exactly.
                    ajustarVerticesVecinos(gacPartes, diVistasConEsteHueco);
                }
                else
                    gacResultado.Add(gaHueco);
            }

            int iNumeroAnterior = 0;
            // The 0% pass repeats while it keeps absorbing parts. It stops once the count no
            // longer changes or nothing is left.
            while (gacResultado.Count > 0 && gacResultado.Count != iNumeroAnterior)
            {
                iNumeroAnterior = gacResultado.Count;
                Disolver(ref gacResultado, ref gacQueAbsorbe, 0);
            }
            gacHuecosADisolver = gacResultado;
        }
        /// <summary>
        /// Ajusta las vistas vecinas a los vertices nuevos de las partes que no estaban en ellas
        /// </summary>
        /// <param name="gacPartes">partes obtenidas del hueco</param>
        /// <param name="dicVecinas">vistas vecinas del hueco</param>
        private void ajustarVerticesVecinos(GAreaCollection gacPartes, Dictionary<long, GArea> dicVecinas)
        {
            // The dictionary is used as a set of all neighbour vertices. Part vertices not in it
            // are the new ones.
            Dictionary<XPoint, bool> dicVerticesVecinas = new Dictionary<XPoint, bool>();
            foreach (GArea gaVecina in dicVecinas.Values)
            {
                foreach (GRing grVecina in gaVecina)
                {
                    foreach (XPoint xpVecina in grVecina)
                    {
                        if (!dicVerticesVecinas.ContainsKey(xpVecina))
                            dicVerticesVecinas.Add(xpVecina, true);
                    }
                }
            }

            XPointCollection xpcVerticesNuevos = new XPointCollection();
            if (dicVerticesVecinas.Count > 0)
            {
                foreach (GArea gaParte in gacPartes)
                {
                    foreach (GRing grParte in gaParte)
                    {
                        foreach (XPoint xpParte in grParte)
                        {
                            if (!dicVerticesVecinas.ContainsKey(xpParte))
                            {
                                if (!xpcVerticesNuevos.Contains(xpParte))
                                    xpcVerticesNuevos.Add(xpParte);
                            }
                        }
                    }
                }
            }

            if (xpcVerticesNuevos.Count > 0)
            {
                GAreaCollection gacVecinas = new GAreaCollection();
                foreach (GArea gaVecina in dicVecinas.Values)
                    gacVecinas.Add(gaVecina);

                XBox xbEnvolvente = obtenerEnvolvente(new GAreaCollection[] { gacPartes, gacVecinas });
                // The snapper is limited to the box around the parts and their neighbours. It is
                // fed only the new vertices as nodes, and it moves only the neighbours.
                SnapperEx snapperAux = new SnapperEx(xbEnvolvente, TOLERANCIA_SNAPPING, 2000);
                snapperAux.IntersectionNodes = false;
                snapperAux.CanSnapMasterVertexToOtherMasterVertex = true;
                snapperAux.SetSnapNodes(xpcVerticesNuevos, true);
                snapperAux.SnapToNodes(gacVecinas);
            }
        }
        /// <summary>
        /// Obtiene la caja envolvente de todas las colecciones
        /// </summary>
        private XBox obtenerEnvolvente(GAreaCollection[] colecciones)
        {
            XBox xbEnvolvente = null;
            if (colecciones.Length > 0)
            {
                // The first collection's box is used even when that collection is empty. Later
                // collections add to the box only when they have items.
                xbEnvolvente = colecciones[0].Box;
                for (int i = 1; i < colecciones.Length; i++)
                {
                    if (colecciones[i].Count > 0)
                        xbEnvolvente.Union(colecciones[i].Box);
                }
            }
            return xbEnvolvente;
        }
        /// <summary>
        /// Obtiene la caja envolvente de todas las colecciones de ambos grupos
        /// </summary>
        private XBox obtenerEnvolvente(GAreaCollection[] colecciones1, GAreaCollection[] colecciones2)
        {
            XBox xbEnvolvente1 = obtenerEnvolvente(colecciones1);
            XBox xbEnvolvente2 = obtenerEnvolvente(colecciones2);
            XBox xbResultado;
            // If only one group gives a box, that box is used. If neither does, the result is
            // null.
            if (xbEnvolvente1 != null)
            {
                xbResultado = xbEnvolvente1;
                if (xbEnvolvente2 != null)
                    xbResultado.Union(xbEnvolvente2);
            }
            else
                xbResultado = xbEnvolvente2;
            return xbResultado;
        }
        /// <summary>
        /// Ajusta entre si los vertices de las colecciones maestras y esclavas y valida el resultado
        /// </summary>
        /// <param name="gacMaestras">colecciones cuyos vertices son maestros</param>
        /// <param name="gacEsclavas">colecciones cuyos vertices no son maestros</param>
        private void ajustarColecciones(GAreaCollection[] gacMaestras, GAreaCollection[] gacEsclavas)
        {
            XBox xbEnvolvente = obtenerEnvolvente(gacMaestras, gacEsclavas);
            SnapperEx snapperAux = new SnapperEx(xbEnvolvente, TOLERANCIA_SNAPPING, 2000);
            snapperAux.IntersectionNodes = true;
            snapperAux.CanSnapMasterVertexToOtherMasterVertex = true;
            // All master and slave nodes are registered before any snapping, so every collection
            // snaps against the full node set. Both groups are revalidated afterwards, because
            // snapping can create loops or zero-area shapes.
            foreach (GAreaCollection gac in gacMaestras)
                snapperAux.SetSnapNodes(gac, true);
            foreach (GAreaCollection gac in gacEsclavas)
                snapperAux.SetSnapNodes(gac, false);
            foreach (GAreaCollection gac in gacMaestras)
                snapperAux.SnapToNodes(gac);
            foreach (GAreaCollection gac in gacEsclavas)
                snapperAux.SnapToNodes(gac);
            for (int i = 0; i < gacMaestras.Length; i++)
                gacMaestras[i] = validarGAreaGacToDisolve(gacMaestras[i]);
            for (int i = 0; i < gacEsclavas.Length; i++)
                gacEsclavas[i] = validarGAreaGacToDisolve(gacEsclavas[i]);
        }
        /// <summary>
        /// Method of removal
        /// </summary>
        public DisolveMethodEnum DisolveMethod
        {
            get { return this.metodoDisolucion; }
            set
            {
                this.metodoDisolucion = value;
                // Setting None, or any other unlisted value, leaves the previously assigned
                // dissolver delegate in place.
                switch (this.metodoDisolucion)
                {
                    case DisolveMethodEnum.ByBuffer:
                        this.disolver = new HoleDissolver(DisolverPorBuffer);
                        break;
                    case DisolveMethodEnum.ByExtendingNeighbourSegments:
                        this.disolver = new HoleDissolver(DisolverExtendiendoSegmentosVecinos);
                        break;
                }
            }
        }
        /// <summary>
        /// Se borraran todos aquellos huecos que poseian la vista indicada aunque el resultado no sea exitoso
        /// </summary>
        public bool UseOidsIgnoreFinaly
        {
            get { return useOidsIgnoreFinaly; }
            set { useOidsIgnoreFinaly = value; }
        }
        public bool CoserAPatron
        {
            get { return this.isCoserAlPatron; }
            set { this.isCoserAlPatron = value; }
        }
        /// <summary>
        /// Establece con que unidades trabaja
        /// </summary>
        public bool PasarAUTMParaFiltroWidht
        {
            get { return pasarAUTMEnFiltroWidht; }
            set { pasarAUTMEnFiltroWidht = value; }
        }
        /// <summary>
        /// Geometria dentro de la cual deben quedar los huecos a disolver
        /// </summary>
        public GArea GeometriaExclusionHuecos
        {
            get { return geometriaExclusionHuecos; }
            set 
            {
                geometriaExclusionHuecos = value;
            }
        }
        /// <summary>
        /// Define la busqueda de vistas que absorben huecos
        /// </summary>
        public PolyBoolOp.TypeReturnHoles TipoBusquedaHuecos
        {
            get { return this.tipoBusquedaHuecos; }
            set { this.tipoBusquedaHuecos = value; }
        }
        /// <summary>
        /// Porcentaje de perimetro minimo compartido entre un hueco y la vista que lo puede absorver
        /// </summary>
        public byte PorcentajePerimetro
        {
            get { return this.porcentajePerimetro; }
            set { this.porcentajePerimetro = value; }
        }
    }
}
