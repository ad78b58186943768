using System;
using System.Collections.Generic;

using Indexing;

namespace Bratetia.Geometry
{
    /// <summary>
    /// Class to manage the intersection or difference operations between a big geometry (source) like a state border poligon
    /// and many small poligons (targets) like municipality poligons.
    /// This class splits in many small boxes the area occupied by the state and identifies which municipalities occupy each
    /// of all this small boxes dividing the whole geometry.
    /// During the operations this class finds which boxes intersect the target poligon (municipality poligon) and extract
    /// from the state poligon a set og big small poligons (called in this class WideArea). This new small poligons make performing the
    /// operation  (intersecion or difference) much faster than performing the operation directly against the big state poligon.
    /// </summary>
    public class WideAreaOperations
    {
        /// <summary>
        /// Tolerance to prevent topological errors due to floating point issues.
        /// at this moment the SnapperTolerance = 2.0 unit
        /// </summary>
        private double _distanciaSnapper = 2.0;

        // último polígono que contuvo el punto solicitado en IsInterior(XPoint p);
        private GArea _areaInteresect;

        /// <summary>
        /// Replacing this through the WideArea setter rebuilds the index and the cached box, and
        /// forgets the piece cached by IsInterior(XPoint).
        /// </summary>
        private GAreaCollection _wideArea;

        // estructura auxiliar para búsquedas rápidas de intersección de poligonos entra la geometria en
        // modo ANCHA (WideArea) con el poligono solicitado
        private SizedIndex _indexerManager;

        // la caja union de todos los elementos de la geometria
        private XBox _wideAreaBox;

        // lado de la caja minima (el mas pequeño de los dos lados -alto y ancho-)
        // de la caja ancha (WideArea)
        private int _minBoxSide = 50000;
        // nº máximo de regiones a usar, los que nos pasen por encima lo reducimos
        private int _maxRegions = 2;

        // Flag para controlar el área de redondeo de POs
        public bool redondeo = true;

        #region Constructors

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="area">arearegion. It is normalmente a State/Region/Province border of Spain using UTM 30N as SRID.</param>
        /// <param name="resolverBucles">
        /// <para>Flags for processing POs with regards border</para>
        /// <para>If true <paramref name="area"/> is processed to resolve all internal neightbour spikes</para>
        /// </param>
        public WideAreaOperations(GArea area, bool resolverBucles)
        {
            // Same path as the other constructors: the WideArea setter builds the index using the
            // current _minBoxSide, so that field must be set before this assignment.
            if (resolverBucles)
                this.WideArea = PolyBoolOp.ResolverBucles(area, _distanciaSnapper);
            else
                this.WideArea = new GAreaCollection(area);
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="area">arearegion. It is normalmente a State/Region/Province border of Spain using UTM 30N as SRID
        /// </param>
        /// <param name="resolverBucles">
        /// <para>Flags for processing POs with regards border</para>
        /// <para>If true <paramref name="area"/> is processed to resolve all internal neightbour spikes</para>
        /// </param>
        /// <param name="snapperTol">tolerance (a double number) in units</param>
        public WideAreaOperations(GArea area, bool resolverBucles, double snapperTol)
        {
            _distanciaSnapper = snapperTol;
            if (resolverBucles)
                this.WideArea = PolyBoolOp.ResolverBucles(area, snapperTol);
            else
                this.WideArea = new GAreaCollection(area);
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="area">arearegion. It is normalmente a State/Region/Province border of Spain using UTM 30N as SRID
        /// </param>
        /// <param name="NetBoxSide">grid box size</param>
        /// <param name="resolverBucles">
        /// <para>Flags for processing POs with regards border</para>
        /// <para>If true <paramref name="area"/> is processed to resolve all internal neightbour spikes</para>
        /// </param>
        public WideAreaOperations(GArea area, int NetBoxSide, bool resolverBucles)
        {
            _minBoxSide = NetBoxSide;
            if (resolverBucles)
                this.WideArea = PolyBoolOp.ResolverBucles(area, _distanciaSnapper);
            else
                this.WideArea = new GAreaCollection(area);
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="area">arearegion. It is normalmente a State/Region/Province border of Spain using UTM 30N as SRID
        /// </param>
        /// <param name="NetBoxSide">grid box size</param>
        /// <param name="resolverBucles">
        /// <para>Flags for processing POs with regards border</para>
        /// <para>If true <paramref name="area"/> is processed to resolve all internal neightbour spikes</para>
        /// </param>
        /// <param name="snapperTol">tolerance (a double number) in units</param>
        public WideAreaOperations(GArea area, int NetBoxSide, bool resolverBucles, double snapperTol)
        {
            _minBoxSide = NetBoxSide;
            _distanciaSnapper = snapperTol;
            if (resolverBucles)
                this.WideArea = PolyBoolOp.ResolverBucles(area, snapperTol);
            else
                this.WideArea = new GAreaCollection(area);
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="gac">arearegion. It is normalmente a State/Region/Province border of Spain using UTM 30N as SRID</param>
        /// <param name="resolverBucles">
        /// <para>Flags for processing POs with regards border</para>
        /// <para>If true <paramref name="gac"/> is processed to resolve all internal neightbour spikes</para>
        /// </param>
        public WideAreaOperations(GAreaCollection gac, bool resolverBucles)
        {
            if (resolverBucles)
                this.WideArea = PolyBoolOp.ResolverBucles(gac, _distanciaSnapper);
            else
                this.WideArea = gac;
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="gac">arearegion. It is normalmente a State/Region/Province border of Spain using UTM 30N as SRID
        /// </param>
        /// <param name="resolverBucles">
        /// <para>Flags for processing POs with regards border</para>
        /// <para>If true <paramref name="gac"/> is processed to resolve all internal neightbour spikes</para>
        /// </param>
        /// <param name="snapperTol">tolerance (a double number) in units</param>
        public WideAreaOperations(GAreaCollection gac, bool resolverBucles, double snapperTol)
        {
            _distanciaSnapper = snapperTol;
            if (resolverBucles)
                this.WideArea = PolyBoolOp.ResolverBucles(gac, snapperTol);
            else
                this.WideArea = gac;
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="gac">arearegion. It is normalmente a State/Region/Province border of Spain using UTM 30N as SRID
        /// </param>
        /// <param name="NetBoxSide">grid box size</param>
        /// <param name="resolverBucles">
        /// <para>Flags for processing POs with regards border</para>
        /// <para>If true <paramref name="gac"/> is processed to resolve all internal neightbour spikes</para>
        /// </param>
        public WideAreaOperations(GAreaCollection gac, int NetBoxSide, bool resolverBucles)
        {
            _minBoxSide = NetBoxSide;
            if (resolverBucles)
                this.WideArea = PolyBoolOp.ResolverBucles(gac, _distanciaSnapper);
            else
                this.WideArea = gac;
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="gac">arearegion. It is normalmente a State/Region/Province border of Spain using UTM 30N as SRID
        /// </param>
        /// <param name="NetBoxSide">grid box size</param>
        /// <param name="resolverBucles">
        /// <para>Flags for processing POs with regards border</para>
        /// <para>If true <paramref name="gac"/> is processed to resolve all internal neightbour spikes</para>
        /// </param>
        /// <param name="snapperTol">tolerance (a double number) in units</param>
        public WideAreaOperations(GAreaCollection gac, int NetBoxSide, bool resolverBucles, double snapperTol)
        {
            _distanciaSnapper = snapperTol;
            _minBoxSide = NetBoxSide;
            if (resolverBucles)
                this.WideArea = PolyBoolOp.ResolverBucles(gac, snapperTol);
            else
                this.WideArea = gac;
        }
        #endregion

        #region properties

        /// <summary>
        /// Tolerance to prevent topological errors due to floating point issues (amount of meters)
        /// </summary>
        public double SnapperTolerance
        {
            set
            {
                _distanciaSnapper = value;
            }
            get
            {
                return _distanciaSnapper;
            }
        }

        /// <summary>
        /// Minimum grid box size
        /// </summary>
        public int MinBoxSide
        {
            set
            {
                _minBoxSide = value;
            }
            get
            {
                return _minBoxSide;
            }
        }

        /// <summary>
        /// The geometry in wide area mode. This property has to be  set before call IsInterior, Intersection or Difference methods.
        /// </summary>
        public GAreaCollection WideArea
        {
            set
            {
                this._wideArea = value;
                this._areaInteresect = null;    // la pieza cacheada era de la geometria anterior
                // The index must be rebuilt before the box is cached; both follow the new
                // collection.
                RecalculateIndexerManager();
                this._wideAreaBox = this._wideArea.Box;  // se almacena para mayor velocidad
            }
            get
            {
                return this._wideArea;
            }
        }

        /// <summary>
        /// Creates the indexer for the current wide area, or updates the existing one
        /// </summary>
        private void RecalculateIndexerManager()
        {
            if (_indexerManager == null)
                _indexerManager = new SizedIndex(this._wideArea, this._minBoxSide);
            else
            {
                _indexerManager.NetBoxSide = this._minBoxSide;
                _indexerManager.WideArea = this._wideArea;
            }
            // Set after construction/update, so the index sees the flag value current at the time
            // WideArea is assigned.
            _indexerManager.RoundCoordinates = redondeo;    // Añadido redondeo (control de redondeo de áreas)
        }

        #endregion
        #region isInterior methodsadd

        /// <summary>
        /// Checks if geometry <paramref name="g"/> is contained in <see cref="WideArea"/>
        /// <para>For this operation it is used the table indexers, GAU PolyBoolOp.Union and then GAU PolyBoolOp.Intersection</para>
        /// </summary>
        /// <param name="g">The geometry to check if it is inside this WideArea</param>
        /// <returns>True if <paramref name="g"/> is inside this <see cref="WideArea"/>, false otherwise</returns>
        public bool IsInterior(GArea g)
        {
            // Cheap bounding-box rejection before any bucket search.
            if (!_wideAreaBox.Overlaps(g.Box))
                return false;

            // If the centroid of g lies in some indexed piece, g is reported interior without any
            // polygon operation.
            if (BuscarPolEnPOs(g)) return true;   // Aceleración de la función si un poligono es interior

            // Buckets are walked in ascending size order, and every branch that does work returns,
            // so only the first qualifying bucket decides the result.
            foreach (double k in _indexerManager.Buckets.Keys)
            {
                SizeBucket ci = _indexerManager.Buckets[k];
                ci.Processed = false;
                // Example: a box 900 wide uses any bucket whose size exceeds 300.
                if (ci.BucketSize > g.Box.Width / 3)
                {
                    System.Collections.Generic.List<IIndexable> indexables = ci.FindGeometriesThatOverlap(g);
                    if (indexables.Count > 0)
                    {
                        // Movemos el if agrupar poligonos (caso típico técnicos de sector)
                        // es mucho mas barato realizar la comprobación que la actual función aunque se lleve el mayor tiempo usado
                        // que realizar la función isinterior (que pasa a la sigüiente indexación de los poligonos a realizar con otro operativo gau).
                        if (indexables.Count < 6 && AllTagged(indexables))
                        {

                            GAreaCollection gCollection = UnionOf(indexables);
                            if (gCollection.Count == 1)
                            {
                                GArea gCollectOne = gCollection[0];
                                return ComprobarIsInterior(g, gCollectOne);
                            }
                        }
                    }
                    if (indexables.Count == 0)
                        return false;
                    else
                    {
                        foreach (GArea gar in indexables)
                        {
                            // Any non-empty intersection with one piece counts as interior, so
                            // this answers "touches the area" rather than full containment.
                            if (PolyBoolOp.Intersection(g, gar, redondeo).Count > 0) { return true; }  // Añadido redondeo (control de redondeo de áreas)
                        }
                        return false;
                    }
                }
                else
                {
                    if (_indexerManager.IsPasadaDePoligonosAnchos(ci.BucketSize))
                    {
                        System.Collections.Generic.List<IIndexable> indexables = ci.FindGeometriesThatOverlap(g);
                        if (indexables.Count == 0)
                            return false;
                        else
                            foreach (GArea gar in indexables)
                            {
                                if (redondeo)
                                {
                                    if (PolyBoolOp.Intersection(g, gar).Count > 0) { return true; } // Añadido redondeo (control de redondeo de áreas)
                                }
                                else
                                {
                                    if (PolyBoolOp.Intersection(g, gar, false).Count > 0) { return true; } // Añadido redondeo false(sin redondeo)
                                }
                            }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if Point is contained in <see cref="WideArea"/>
        /// <para>For this operation it is used the table indexers</para>
        /// </summary>
        /// <param name="p">The point to check if it is inside this WideArea</param>
        /// <returns>True if <paramref name="p"/> is inside this <see cref="WideArea"/>, false otherwise</returns>
        public bool IsInterior(XPoint p)
        {
            // Caches the last piece that contained a point, so runs of nearby points skip the
            // index lookup.
            if (!(_areaInteresect == null))
            {
                // busco si _areaInteresect sigue conteniendo el punto
                // si es así, no hay que seguir buscando
                if (_areaInteresect.Contains(p))
                    return true;
                else
                    _areaInteresect = null;
            }

            System.Collections.Generic.List<IIndexable> lindex;
            // Uses the smallest-size bucket, the finest grid. Throws if the index holds no
            // buckets.
            double k = _indexerManager.Buckets.Keys[0];
            SizeBucket ci = _indexerManager.Buckets[k];
            ci.Processed = false;
            lindex = ci.FindGeometriesThatOverlap(p);
            if (lindex.Count > 0)
            {
                foreach (GArea gar in lindex)
                {
                    if (gar.Contains(p))
                    {
                        this._areaInteresect = gar;
                        return true;
                    }
                }
                return false;
            }
            else
                return false;
        }

        private bool BuscarPolEnPOs(GArea area) // Aceleración de la función si un poligono es interior
        {
            // Only the centroid is tested, so a positive result depends on that single point.
            XPoint pto = area.Centroid;
            double k = _indexerManager.Buckets.Keys[0];
            SizeBucket ci = _indexerManager.Buckets[k];
            ci.Processed = false;
            List<IIndexable> lindex = ci.FindGeometriesThatOverlap(pto);
            if (lindex.Count > 0)
            {
                foreach (GArea gar in lindex)
                {
                    if (gar.Contains(pto))
                        return true;
                }
                return false;
            }
            else
                return false;
        }
        #endregion

        #region Intersection methodsadd

        /// <summary>
        /// Calculates de bit to show the index of a box
        /// </summary>
        /// <param name="x">number of the region</param>
        /// <returns></returns>
        private int[] CalculateBitsToHandlePasadaInd(int x)
        {
            int niveles = x / _maxRegions;

            if (niveles == 0)
                niveles = 1;

            List<int> temp = new List<int>();
            int tempX = 0;
            while (tempX < x)
            {
                temp.Add(tempX);
                tempX += niveles;
            }
            return temp.ToArray();
        }

        /// <summary>
        /// Calculates the intersection of an <see cref="GArea"/> or <see cref="GAreaCollection"/> with this <see cref="WideArea"/>
        /// </summary>
        /// <param name="area">The area to be used to calculate the intersection</param>
        /// <returns>A <see cref="GAreaCollection"/> with the result of the intersection. If there is no intersection the GAreaCollection is empty (Count = 0). Never returns null.</returns>
        public GAreaCollection Intersection(GArea area)
        {
            GAreaCollection _interseccion;
            _interseccion = new GAreaCollection();

            int i = 0;

            foreach (double k in _indexerManager.Buckets.Keys)
            {
                SizeBucket ci = _indexerManager.Buckets[k];

                ci.Processed = false;
                i++;
                // Same bucket choice as IsInterior: the first bucket larger than a third of the
                // area's width handles the whole call.
                if (ci.BucketSize > area.Box.Width / 3)
                {
                    #region modo con submallado

                    System.Collections.Generic.List<IIndexable> indexables = ci.FindGeometriesThatOverlap(area);
                    if (indexables.Count < 6)
                    {
                        if (AllTagged(indexables))
                        {
                            GAreaCollection gCollection = UnionOf(indexables);
                            if (gCollection.Count == 1)
                            {
                                GArea gCollectOne = gCollection[0];
                                // Shortcut result: box tests first, then one intersection against
                                // the merged polygon.
                                return ObtenerInterseccion(area, gCollectOne);          // Aceleracion interseccion0
                            }
                        }
                    }
                    if (indexables.Count == 0)
                        return _interseccion;
                    if (indexables.Count == 1)
                    {
                        if (_distanciaSnapper != 0d)
                        {

                            // Snapping moves vertices, so copies are snapped to keep the indexed
                            // pieces and the caller's area unchanged.
                            GArea g1 = (GArea)((GArea)indexables[0]).Clone();   // usamos los clones para no tocar las originales
                            GArea g2 = (GArea)area.Clone();
                            SnapperGeom(ref g1, ref g2);
                            // The snapped result is used only if snapping created no loops in
                            // either copy; otherwise the unsnapped originals are intersected.
                            if (!g1.HasLoops())
                            {
                                if (!g2.HasLoops())
                                {
                                    _interseccion = PolyBoolOp.Intersection(g2, g1, redondeo);
                                    return _interseccion;
                                }
                            }
                        }
                        // aqui entrará en el caso que tenga buclles o no estamos en snapper != 0, y todavia sigue dando distinta superf
                        // que SQL
                        GArea gCollectOne = (GArea)indexables[0];
                        _interseccion = PolyBoolOp.Intersection(area, gCollectOne, redondeo);
                        return _interseccion;

                    }
                    if (_indexerManager.IsPasadaDePoligonosAnchos(ci.BucketSize))
                    {
                        // aqui entrará en el caso cuando el lado del indexador es mas ancho que el tamaño mínimo de lado 
                        // en los poligonos que buscan poligonos anchos

                        GAreaCollection gCollection = new GAreaCollection();
                        for (int k2 = 0; k2 < indexables.Count; k2++)
                        {
                            GArea gAreaAux = (GArea)indexables[k2];
                            gCollection.Add(gAreaAux.Clone());
                        }
                        // A copy of the caller's area is snapped with the cloned index pieces, so
                        // neither the caller's area nor the index is changed.
                        area = (GArea)area.Clone();
                        SnapperGeom(ref gCollection, ref area);
                        _interseccion = PolyBoolOp.Intersection(area, gCollection, redondeo);
                        return _interseccion;
                    }
                    #endregion
                }
                else
                {
                    #region modo sin submallado
                    if (_indexerManager.IsPasadaDePoligonosAnchos(ci.BucketSize))
                    {
                        GAreaCollection gCollection = new GAreaCollection();

                        System.Collections.Generic.List<IIndexable> indexables = ci.FindGeometriesThatOverlap(area);
                        if (indexables.Count == 0)
                            return _interseccion;
                        for (int k2 = 0; k2 < indexables.Count; k2++)
                        {
                            GArea gAreaAux = (GArea)indexables[k2];
                            gCollection.Add(gAreaAux.Clone());
                        }
                        area = (GArea)area.Clone();
                        SnapperGeom(ref gCollection, ref area);
                        _interseccion = PolyBoolOp.Intersection(area, gCollection, redondeo);
                        return _interseccion;
                    }
                    #endregion

                }
            }

            // Reached when no bucket qualified, giving an empty collection.
            return _interseccion;
        }

        #endregion
        #region Direfence methods

        /// <summary>
        /// Calculates the difference of an <see cref="GArea"/> with this <see cref="WideArea"/>
        /// </summary>
        /// <param name="area">The area to be used to calculate the difference</param>
        /// <returns>A <see cref="GAreaCollection"/> with the result of the difference. If there is no difference the GAreaCollection is empty (Count = 0). Never returns null.</returns>
        public GAreaCollection Difference(GArea area)
        {
            GAreaCollection _interseccion;
            _interseccion = new GAreaCollection();

            int i = 0;

            foreach (double k in _indexerManager.Buckets.Keys)
            {
                SizeBucket ci = _indexerManager.Buckets[k];
                System.Collections.Generic.List<IIndexable> indexables;
                ci.Processed = false;
                i++;
                // Mirrors Intersection, but an empty overlap yields the whole area as the
                // difference.
                if (ci.BucketSize > area.Box.Width / 3)
                {
                    #region modo con submallado

                    indexables = ci.FindGeometriesThatOverlap(area);
                    if (indexables.Count < 6)
                    {
                        if (AllTagged(indexables))
                        {
                            GAreaCollection gCollection = UnionOf(indexables);
                            if (gCollection.Count == 1)
                            {
                                GArea gCollectOne = gCollection[0];
                                return ObtenerDifferencias(area, gCollectOne);  // Aceleracion interseccion0
                            }
                        }
                    }
                    if (indexables.Count == 0)
                        return new GAreaCollection(area);

                    if (indexables.Count == 1)
                    {
                        // Debido al problema de los nodos con aristas si que hay que realizar esto previamente
                        if (_distanciaSnapper != 0d)
                        {
                            GArea g1 = (GArea)((GArea)indexables[0]).Clone();   // usamos los clones para no tocar las originales
                            GArea g2 = (GArea)area.Clone();
                            SnapperGeom(ref g1, ref g2);
                            // Only the snapped area copy is checked for loops here, unlike
                            // Intersection which checks both.
                            if (!g2.HasLoops())
                            {
                                _interseccion = PolyBoolOp.Difference(g2, g1, redondeo);
                                return _interseccion;
                            }
                        }
                        // aqui entrará en el caso que tenga buclles o no estamos en snapper != 0, y todavia sigue dando distinta superf
                        // que SQL
                        GArea gCollectOne = (GArea)indexables[0];
                        _interseccion = PolyBoolOp.Difference(area, gCollectOne, redondeo);
                        return _interseccion;
                    }

                    if (_indexerManager.IsPasadaDePoligonosAnchos(ci.BucketSize))
                    {
                        // aqui entrará en el caso cuando el lado del indexador es mas ancho que el tamaño mínimo de lado 
                        // en los poligonos que buscan poligonos anchos

                        GAreaCollection gCollection = new GAreaCollection();
                        for (int k2 = 0; k2 < indexables.Count; k2++)
                        {
                            GArea gAreaAux = (GArea)indexables[k2];
                            gCollection.Add(gAreaAux.Clone());
                        }
                        area = (GArea)area.Clone();
                        SnapperGeom(ref gCollection, ref area);
                        _interseccion = PolyBoolOp.Difference(area, gCollection, redondeo);
                        return _interseccion;
                    }
                    #endregion
                }
                else
                {
                    #region modo sin submallado
                    if (_indexerManager.IsPasadaDePoligonosAnchos(ci.BucketSize))
                    {
                        GAreaCollection gCollection = new GAreaCollection();

                        indexables = ci.FindGeometriesThatOverlap(area);

                        // As in the branch above, no overlapping pieces leave the whole area as
                        // the difference.
                        if (indexables.Count == 0)
                            return new GAreaCollection(area);

                        for (int k2 = 0; k2 < indexables.Count; k2++)
                        {
                            GArea gAreaAux = (GArea)indexables[k2];
                            gCollection.Add(gAreaAux.Clone());
                        }
                        area = (GArea)area.Clone();
                        SnapperGeom(ref gCollection, ref area);
                        _interseccion = PolyBoolOp.Difference(area, gCollection, redondeo);
                        return _interseccion;
                    }
                    #endregion

                }
            }

            return _interseccion;
        }
        #endregion

        private GAreaCollection ObtenerDifferencias(GArea a, GArea b)
        {
            GAreaCollection gac = new GAreaCollection();
            XBox boxb = b.Box;
            XBox boxa = a.Box;

            if (!boxb.Overlaps(boxa))     // son disjuntos
                return new GAreaCollection(new GArea(a));

            // If the box of b contains the box of a, the difference is taken as empty without any
            // polygon test.
            if (boxb.Contains(boxa))      // la caja b contiene a la a, asi que la diferencia es nula
                return gac;

            GArea gb = new GArea(b);
            GArea ga = new GArea(a);
            gac = PolyBoolOp.Difference(ga, gb, redondeo);
            return gac;

        }

        private GAreaCollection ObtenerInterseccion(GArea a, GArea b)        // Aceleracion interseccion0
        {
            GAreaCollection gac = new GAreaCollection();
            XBox boxb = b.Box;
            XBox boxa = a.Box;

            if (!boxb.Overlaps(boxa))     // son disjuntos
                return gac;

            // Box containment is treated as full containment, returning a copy of a directly.
            if (boxb.Contains(boxa))      // la caja b contiene a la a
                return new GAreaCollection(new GArea(a));

            GArea gb = new GArea(b);
            GArea ga = new GArea(a);
            gac = PolyBoolOp.Intersection(ga, gb, redondeo);
            return gac;

        }

        private bool ComprobarIsInterior(GArea a, GArea b)     // Aceleracion interseccion0
        {
            GAreaCollection gac = new GAreaCollection();
            XBox boxb = b.Box;
            XBox boxa = a.Box;

            if (!boxb.Overlaps(boxa))     // son disjuntos
                return false;

            // Box containment alone answers true here.
            if (boxb.Contains(boxa))      // la caja b contiene a la a
                return true;

            GArea gb = new GArea(b);
            GArea ga = new GArea(a);
            gac = PolyBoolOp.Intersection(ga, gb, redondeo);
            return gac.Count > 0;
        }

        internal bool AllTagged(System.Collections.Generic.List<IIndexable> indexables)
        {
            for (int k2 = 0; k2 < indexables.Count; k2++)
            {
                GArea gArAux = indexables[k2] as GArea;
                // Tag must be a boxed bool; an untagged or false piece disables the union
                // shortcut. A non-GArea element would throw here.
                if (gArAux.Tag == null || !(bool)gArAux.Tag) { return false; }
            }
            return true;
        }

        internal GAreaCollection UnionOf(System.Collections.Generic.List<IIndexable> indexables)
        {
            GAreaCollection gCollection = new GAreaCollection(indexables.ToArray());
            return PolyBoolOp.Union(gCollection);
        }

        /// <summary>
        /// No-op when tolerance is zero. Snapping is limited to the overlap of both boxes, inflated
        /// by ten times the tolerance (tolerance 2 gives a 20 unit margin).
        /// </summary>
        public void SnapperGeom(ref GAreaCollection area1, ref GArea area2)
        {
            if (_distanciaSnapper == 0d) return;
            SnapperEx snapper = new SnapperEx(_distanciaSnapper);

            XBox boxTol = new XBox(area1.Box);
            boxTol.Intersection(area2.Box);
            boxTol.Inflate(_distanciaSnapper * 10d);
            snapper.LimitBox = boxTol;
            // Both node sets are registered before either geometry is snapped, so each snaps
            // toward the other's nodes as well as its own; area2 is moved first.
            snapper.SetSnapNodes(area1, true);
            snapper.SetSnapNodes(area2, false);
            snapper.SnapToNodes(area2);
            snapper.SnapToNodes(area1);

        }
        public void SnapperGeom(ref GArea area1, ref GArea area2)
        {
            if (_distanciaSnapper == 0d) return;
            SnapperEx snapper = new SnapperEx(_distanciaSnapper);

            XBox boxTol = new XBox(area1.Box);
            boxTol.Intersection(area2.Box);
            boxTol.Inflate(_distanciaSnapper * 10d);
            snapper.LimitBox = boxTol;
            snapper.SetSnapNodes(area1, true);
            snapper.SetSnapNodes(area2, false);
            snapper.SnapToNodes(area2);
            snapper.SnapToNodes(area1);

        }
    }
}
