/*
 * Finds, for an area, the other input areas that share boundary segments with it and how long that
 * shared boundary is, and can merge areas with those neighbors. The constructor indexes each
 * segment between consecutive ring vertices in a hashtable keyed by segment. NeighborsReturn and
 * NeighborsListReturn look up every segment of a query area in it and build one Neighbor per
 * touching area, optionally measuring lengths after UTM projection. The collection Union builds a
 * thin diamond around each shared segment and unions them with the input areas. A tolerance-based
 * path (the parameterless Inic, CheckSegment, Isassociate) uses a spatial index and the
 * gAreaAdyacentes list instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Bratetia.Geometry;
using Indexing;
using Bratetia.CoordinateSystem;

namespace Bratetia.Geometry
{
    /// <summary>
    /// proceso encaminado a la búsqueda de colindantes y generación 
    /// de geometrías automáticas a partir de las areas colindantes
    /// </summary>
	public class CalculateAdjacent
	{
		/// <summary>
		/// Spatial index of SegmentOfArea entries, filled by the parameterless Inic and queried by
		/// CheckSegment; the hashtable lookups do not read it.
		/// </summary>
		private Indexer     gAreavertices;
		/// <summary>
		/// Input areas; both Inic overloads iterate this field rather than a parameter.
		/// </summary>
		private GAreaCollection  gacIn;
		/// <summary>
		/// Tolerance exposed by Tolerance; CheckSegment inflates a segment box by it.
		/// </summary>
		private double      dTolerance;
		/// <summary>
		/// Compared with squared distances from Distance2 and Length2, so it is in squared units
		/// and avoids square roots.
		/// </summary>
		private double      dTolerance2;
		/// <summary>
		/// Areas recorded by the parameterless Inic, each added once; its first two entries are
		/// checked for equal PK.
		/// </summary>
		private ArrayList   gAreaProcesadas;
		/// <summary>
		/// Neighbor list that Isassociate updates in place, keeping one entry per area PK.
		/// </summary>
		private ArrayList   gAreaAdyacentes;
		/// <summary>
		/// Area under study, read through AREA; CheckSegment skips indexed segments carrying its
		/// PK.
		/// </summary>
		private GArea       gAreaCurrent;
		/// <summary>
		/// When true, shared segments are projected to UTM before their length is measured; the
		/// three-argument NeighborsReturn sets it and the value stays for later calls,
		/// NeighborsListReturn included.
		/// </summary>
		public bool UtmCoor = false ;

        /// <summary>
        /// Diccionario de Indexador=GSegment Area
        /// </summary>
        private Hashtable dicIndexador = null;
        /// <summary>
        /// indexa los segmentos de las áreas de entrada
        /// </summary>
        /// <param name="gACin">colección de áreas</param>
        public CalculateAdjacent(GAreaCollection gACin)
        {
            this.gacIn = gACin;
            // Must follow the assignment above, because Inic iterates gacIn and not its parameter.
            Inic(gACin);
        }
        /// <summary>
        /// GAreaCollection entrada
        /// </summary>
		public GAreaCollection GacIn
		{
			get { return gacIn; }
		}
        /// <summary>
        /// tolerancia
        /// </summary>
		public double Tolerance
		{
			get { return dTolerance; }
		}
        /// <summary>
        /// Area 
        /// </summary>
		public GArea AREA
		{
			get {return gAreaCurrent;}
		}
        /// <summary>
        /// Builds dicIndexador, mapping each segment to a SortedList of the areas containing it,
        /// keyed and ordered by PK. Areas whose PK was already seen are skipped entirely, so with
        /// duplicate PKs only the first such area is indexed. GSegment equality ignores direction,
        /// so an edge walked A→B by one area and B→A by its neighbor lands under one key. Example:
        /// two squares sharing edge (1,0)-(1,1) are both listed under that key.
        /// </summary>
        private void Inic(GAreaCollection a)
        {
            dicIndexador = new Hashtable();
            SortedList<long,GArea> slIndSelectedTable;
            GSegment los;
            Hashtable hShpSelected = new Hashtable();
            Int32 i;
            foreach (GArea area in gacIn)
            {
                if (!hShpSelected.ContainsKey(area.PK))
                {
                    hShpSelected.Add(area.PK, null);
                    foreach (GRing ring in area)
                    {
                        // Pairs vertex i with vertex i+1 only, so the last-to-first edge is
                        // indexed only when the ring repeats its first vertex at the end.
                        for (i = 0; i <= ring.Count - 2; i++)
                        {
                            los = new GSegment(ring[i], ring[i + 1]);
                            // Keys match by exact point equality through GSegment.Equals and
                            // GetHashCode, with no tolerance.
                            if (dicIndexador.ContainsKey(los))
                            {
                                slIndSelectedTable = (SortedList<long,GArea>)dicIndexador[los];
                                if (!slIndSelectedTable.ContainsKey(area.PK))
                                {
                                    slIndSelectedTable.Add(area.PK, area);
                                }
                            }
                            else
                            {
                                slIndSelectedTable = new SortedList<long,GArea>();
                                slIndSelectedTable.Add(area.PK, area);
                                dicIndexador.Add(los, slIndSelectedTable);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores UtmCoor on the instance before delegating, so the choice stays in force for later
        /// calls.
        /// </summary>
        public ArrayList NeighborsReturn(GArea Area, double dTolerance, bool UtmCoor)
        {
            this.UtmCoor = UtmCoor;
            return NeighborsReturn(Area, dTolerance);
        }
        /// <summary>
        /// Returns one Neighbor per area sharing at least one exact segment with Area, each holding
        /// those segments and their summed length, longest total first. An indexed area with PK 0
        /// is accepted even when Area's PK is also 0. Example: segments of lengths 3 and 4 shared
        /// with PK 7 give one Neighbor with LengthUnion 7, placed ahead of a neighbor with 5.
        /// </summary>
        public ArrayList NeighborsReturn(GArea Area, double dTolerance)
        {
            ArrayList salida = new ArrayList();
            Hashtable auxiliar = new Hashtable();

            GSegment seg;
            Neighbor nasAux = null;
            short utmZone = 30;
            UtmProjector utm = null;
            // The zone comes from the first vertex of the first ring and is applied to every
            // segment of the area.
            if (UtmCoor)
            {
                utm = UtmProjector.GetInstance();
                XPoint pt = Area[0][0];
                utmZone = utm.GetUtmZone(pt) ;
            }
            GArea areas;
            SortedList<long,GArea> s1;
            foreach( GRing ring in Area)
            {
                for (int i =0; i <= ring.Count-2; i++)
                {
                    seg = new GSegment(ring[i],ring[i+1]);
                    // segGeo keeps the unprojected segment: seg is overwritten by its projection
                    // below, and each further area sharing it must be projected from the original
                    // coordinates.
                    GSegment segGeo = seg;
                    // Hashtable yields null for an absent key, so segments no indexed area
                    // contains are skipped.
                    s1= (SortedList<long,GArea>)dicIndexador[seg];
                    if (s1!=null)
                    {
                        // recorremos las áreas que comparten este segmento
                        System.Collections.Generic.IEnumerator<long> e1 = s1.Keys.GetEnumerator();
                        while (e1.MoveNext())
                        {
                            long cveLai = e1.Current;
                            areas = s1[cveLai];
                            // Excludes the query area itself by PK, since it is also indexed when
                            // it belongs to the input collection.
                            if (areas.PK == 0 || areas.PK != Area.PK)
                            {
                                if (this.UtmCoor)
                                    seg = new GSegment(utm.GeoToUtm(segGeo.P0, utmZone),
                                                       utm.GeoToUtm(segGeo.P1, utmZone));
                                // auxiliar maps PK to the Neighbor already in salida, so later
                                // shared segments extend that same object and its length.
                                if (auxiliar.ContainsKey(areas.PK))
                                {
                                    nasAux = (Neighbor) auxiliar[areas.PK];
                                    nasAux.AddSegment(seg);
                                }
                                else
                                {
                                    nasAux = new Neighbor(areas, seg.Length());
                                    nasAux.SegmentosColindantes.Add(seg);
                                    auxiliar.Add(areas.PK, nasAux);
                                    Int32 i0 = salida.Add(nasAux) ;
                                }
                            }
                        }
                    }
                }
            }
            // SortLongDesc compares LengthUnion, longest contact first; ArrayList.Sort is
            // unstable, so equal lengths keep no set order.
            salida.Sort(new SortLongDesc());
            return salida;
        }


        /// <summary>
        /// vecinos del área ordenados por longitud de contacto descendente
        /// </summary>
        /// <param name="AreaEstudio">área de estudio</param>
        public List<Neighbor> NeighborsListReturn(GArea AreaEstudio)
        {
            // Same lookup as NeighborsReturn, but typed, and using whatever UtmCoor value the
            // instance currently holds instead of taking it as an argument.
            short utmZone = 30;
            GSegment seg;
            Neighbor nasAux;
            UtmProjector utm=null;
            if (UtmCoor)
            {
                utm = UtmProjector.GetInstance();
                XPoint pt = AreaEstudio[0][0]; 
                utmZone = utm.GetUtmZone(pt);
            }
            List<Neighbor> salida = new List<Neighbor>();
            Hashtable auxiliar = new Hashtable();
            SortedList<long,GArea> s1;
            GArea areas;
            foreach (GRing ring in AreaEstudio)
            {
                for (int i =0; i <= ring.Count-2; i++)
                {
                    seg = new GSegment(ring[i],ring[i+1]);
                    GSegment segGeo = seg;
                    s1= (SortedList<long,GArea>)dicIndexador[seg];
                    if (s1!=null)
                    {
                        // recorremos las áreas que comparten este segmento
                        System.Collections.Generic.IEnumerator<long> e1 = s1.Keys.GetEnumerator();
                        while (e1.MoveNext())
                        {
                            long cveLai = e1.Current;
                            areas = s1[cveLai];
                            if (areas.PK == 0 || areas.PK != AreaEstudio.PK)
                            {
                                if (UtmCoor)
                                    seg = new GSegment(utm.GeoToUtm(segGeo.P0, utmZone),
                                                        utm.GeoToUtm(segGeo.P1, utmZone));
                                if (auxiliar.ContainsKey(areas.PK))
                                {
                                    nasAux =(Neighbor)auxiliar[areas.PK];
                                    nasAux.AddSegment(seg);
                                }
                                else
                                {
                                    nasAux = new Neighbor(areas, seg.Length());
                                    Int32 oi = nasAux.SegmentosColindantes.Add(seg) ;
                                    auxiliar.Add(areas.PK, nasAux);
                                    salida.Add(nasAux);
                                }
                            }
                        }
                    }
                }
            }
            // Ordered with SortLongDescNeighbor rather than SortLongDesc.
            salida.Sort(new SortLongDescNeighbor());
            return salida;
        }
        /// <summary>
        /// Unions the neighbor's area with area through PolyBoolOp.Union and returns the single
        /// resulting area, or null when the result holds zero or several areas, for instance when
        /// it stays in two pieces.
        /// </summary>
        public static GArea Union(GArea area, Neighbor VecinoColindante, double dOffset,bool roundCoordinates)
        {
            GArea areaSalida = null;

            GAreaCollection gacSalida = PolyBoolOp.Union(VecinoColindante.AREA, area);
            if (gacSalida.Count == 1)
            {
                areaSalida = gacSalida[0];
                return areaSalida;
            }
            return areaSalida;
        }
        /// <summary>
        /// Same computation as the four-argument overload.
        /// </summary>
        public static GArea Union(GArea area, Neighbor VecinoColindante, double dOffset)
        {
            GArea areaSalida = null;

            GAreaCollection gacSalida = PolyBoolOp.Union(VecinoColindante.AREA, area);
            if (gacSalida.Count == 1)
            {
                areaSalida = gacSalida[0];
                return areaSalida;
            }
            return areaSalida;
        }
        /// <summary>
        /// Neighbors come from a fresh CalculateAdjacent over the input, whose UtmCoor stays false,
        /// so diamonds are built in input coordinates. Each shared segment is met once from each
        /// side, so its diamond enters gac_Aux twice before the final union; dOffset is the
        /// half-width of each diamond.
        /// </summary>
        public static GAreaCollection Union(GAreaCollection gacEntrada, double dOffset)
        {
            GAreaCollection gacSalida = new GAreaCollection();
            ArrayList lstGacSalida = new ArrayList();
            CalculateAdjacent ca = new CalculateAdjacent(gacEntrada);
            for (Int32 i = 0; i < gacEntrada.Count; i++)
            {
                GArea area = gacEntrada[i];
                ArrayList naAux = ca.NeighborsReturn(area, dOffset);
                if (naAux.Count > 0)
                {
                    for (Int32 j = 0; j < naAux.Count; j++)
                    {
                        Neighbor nbsAux = (Neighbor)naAux[j];
                        // áreas de contacto con el vecino
                        GAreaCollection gac = CalculateTorusByNeighbor(area,
                                                                      nbsAux,
                                                                      dOffset);
                        lstGacSalida.Add(gac);
                    }
                }
            }
            // metemos en gacSalida lo que está en lstGacSalida
            GAreaCollection gac_Aux = new GAreaCollection();
            // Flattens the per-neighbor collections so a single union call receives all diamonds.
            foreach (GAreaCollection gacLaux in lstGacSalida)
            {
                foreach (GArea glaux in gacLaux)
                {
                    gac_Aux.Add(glaux);
                }
            }
            // With no shared segments gac_Aux is empty and only the input areas go through the
            // union.
            gacSalida = PolyBoolOp.Union(gacEntrada, gac_Aux);
            return gacSalida;
        }
        /// <summary>
        /// Builds one diamond area per segment in the neighbor's SegmentosColindantes, in that
        /// order.
        /// </summary>
        private static GAreaCollection  CalculateTorusByNeighbor(GArea a, Neighbor b, double d)
        {
            GAreaCollection gacSalida = new GAreaCollection();
            // la variable d es la distancia de los vértices añadidos
            // a cada segmento colindante
            for (int i=0; i < b.SegmentosColindantes.Count; i++)
            {
                GSegment SCAux = (GSegment)b.SegmentosColindantes[i];
                GArea areaAux = CalculateTorusByPoints(SCAux.P0, SCAux.P1, d);
                Int32 i0 = gacSalida.Add(areaAux);
            }
            return gacSalida;
        }
        /// <summary>
        /// Builds a four-sided ring around segment a–b from the two endpoints and the midpoint
        /// pushed d to each side along the perpendicular, closed by repeating a. (dx, dy) is d
        /// along the segment, so (-dy, dx) is perpendicular to it. Example: a=(0,0), b=(4,0), d=1
        /// gives (0,0),(2,1),(4,0),(2,-1),(0,0), a rhombus 2 units across the segment.
        /// </summary>
        private static GArea CalculateTorusByPoints(XPoint a, XPoint b, double d)
        {
            XPoint c = new XPoint((a.X + b.X) / 2.0, (a.Y + b.Y) / 2.0);
            double angle = Math.Atan2(b.Y - a.Y, b.X - a.X);
            double dx = d * Math.Cos(angle);
            double dy = d * Math.Sin(angle);
            XPoint [] xpts = new XPoint[5];
            xpts[4] = new XPoint(a.X,a.Y);
            xpts[0] = new XPoint(a.X, a.Y);
            xpts[1] = new XPoint(c.X - dy, c.Y + dx);
            xpts[2] = new XPoint(b.X, b.Y);
            xpts[3] = new XPoint(c.X + dy, c.Y - dx);
            // orientamos el anillo con superficie positiva
            GRing gr = new GRing(xpts);
            if (gr.SurfaceGeometryNoUtmTransform < 0)
             gr.Reverse();
            GArea gAreaSalida = new GArea();
            Int32 i0 = gAreaSalida.Add(gr);
            return gAreaSalida;
        }
        /// <summary>
        /// Tolerance-path index build: adds a SegmentOfArea for each consecutive vertex pair of
        /// each input area to gAreavertices and records each area once in gAreaProcesadas.
        /// </summary>
        private void Inic()
        {
           gAreavertices = new Indexer();
           gAreaProcesadas = new ArrayList();

           foreach (GArea area in gacIn )
           {
            if (!gAreaProcesadas.Contains(area))
            {
                Int32 i0 = gAreaProcesadas.Add(area);
            }
            // comporbación de identificadores internos de areas 
            // procesadas 
            if (gAreaProcesadas.Count >= 2)
            {
                // Only the first two recorded areas are compared; a shared PK raises
                // ArgumentException with embedded message 1, and the check repeats on each later
                // iteration.
                GArea area1 = (GArea)gAreaProcesadas[0];
                GArea area2 = (GArea)gAreaProcesadas[1];
                if (area1.PK == area2.PK) 
                    throw new ArgumentException(EmbeddedResources.GetString(1));
            }
            foreach( GRing ring in area)                      
            {
             for (Int32 i =0; i<=ring.Count -2;i++)     
             {
              XPoint p0 = ring[i];                    
              XPoint p1 = ring[i+1];  
              SegmentOfArea LOS = new SegmentOfArea(area,p0,p1);
              gAreavertices.Add(LOS);        
             }
            }
           }
        }
        /// <summary>
        /// True when the area was recorded by the parameterless Inic.
        /// </summary>
        private bool  IsNeighbord(GArea a)
        {
            if (gAreaProcesadas.Contains(a)) return true;
            else return false ;
        }
        /// <summary>
        /// True when the PKs differ; Isassociate negates it to find the Neighbor entry for the same
        /// PK.
        /// </summary>
        private bool  IsAsociate(GArea a,GArea b)
        {
             if (a.PK == b.PK) return false ;
             return true ;
        }

        /// <summary>
        /// This and the next two overloads wrap single areas in one-element lists and defer to the
        /// list-based Isassociate.
        /// </summary>
        private bool Isassociate( ArrayList collection1, GArea a, GSegment aux)
        {
            ArrayList gArr = new ArrayList();
            Int32 i0 =   gArr.Add(a);
            return Isassociate(collection1,gArr,aux);
        }
        
        private bool Isassociate(GArea a, GArea b, GSegment aux)
        {
            ArrayList collection1 = new ArrayList();
            ArrayList collection2 = new ArrayList();
            Int32 i0 = collection1.Add(a);
            Int32 i1 = collection2.Add(b);
            return Isassociate(collection1,collection2,aux);
        }
        private bool Isassociate(GArea a, ArrayList collection2,
           GSegment aux)
        {
            ArrayList collection1 = new ArrayList();
            Int32 i0 = collection1.Add(a);
            return Isassociate(collection1,collection2,aux);
        }
        
        /// <summary>
        /// Records segment aux against the first area of collection1 that is also in collection2.
        /// If gAreaAdyacentes already holds a Neighbor with that PK, it is replaced at the same
        /// index by one whose length adds aux's length and which takes over the old segment list
        /// with aux appended; otherwise a new Neighbor is appended. Example: an entry of length 5
        /// plus a segment of length 2 becomes one entry of length 7. Returns false when either list
        /// is empty or they share no area.
        /// </summary>
        private bool Isassociate(ArrayList collection1, 
                                 ArrayList collection2,
                                 GSegment aux)
        {
            Int32 i = 0;
            Double d = 0;
            bool bRet = false;
            short utmZone = 30;
            UtmProjector utm;
            // The projection zone is taken from the segment's first point, so separate calls can
            // use different zones.
            if (UtmCoor) {
                utm = UtmProjector.GetInstance();
                utmZone = utm.GetUtmZone(aux.P0) ;
            }
                
            if (collection1.Count == 0 || collection2.Count == 0) return false;
            foreach (GArea g in collection1)
            {
             if (collection2.Contains(g)) 
             {
              for (i=0; i < this.gAreaAdyacentes.Count ;i++)
              {
               Neighbor nbsaux = (Neighbor)gAreaAdyacentes[i];
               if (!IsAsociate(nbsaux.AREA,g))
               {
                bRet = true;                
                GSegment seg=null;
                if (UtmCoor)
                {
                    UtmProjector utm11 = UtmProjector.GetInstance();
                    XPoint pta, ptb;
                    pta = utm11.GeoToUtm(aux.P0,utmZone);
                    ptb = utm11.GeoToUtm(aux.P1,utmZone);
                    seg = new GSegment(pta, ptb);
                    d = nbsaux.LengthUnion + seg.Length();
                }
                else
                {
                    d = nbsaux.LengthUnion + aux.Length();
                }

                Neighbor na = new Neighbor(nbsaux.AREA,d);
                // al_sc is the old entry's own list, so the replacement shares it and the segment
                // is appended in place.
                ArrayList al_sc = ((Neighbor)gAreaAdyacentes[i]).SegmentosColindantes;
                if (UtmCoor)
                {
                    al_sc.Add(seg);
                }
                else
                {
                    al_sc.Add(aux);
                }
                na.SegmentosColindantes = al_sc;

                // Insert then RemoveAt(i+1) swaps in the replacement while keeping the entry's
                // position in the list.
                gAreaAdyacentes.Insert(i,na);
                gAreaAdyacentes.RemoveAt(i+1);
                break;
               }
              }
              // bRet still false means no entry with this PK exists yet.
              if (!bRet)
              {
               bRet = true;                
               
               if (UtmCoor)
               {
                UtmProjector utm11 = UtmProjector.GetInstance();
                XPoint pta, ptb;
                pta = utm11.GeoToUtm(aux.P0,utmZone);
                ptb = utm11.GeoToUtm(aux.P1,utmZone);
                GSegment seg = new GSegment(pta, ptb);                
                Neighbor na = new Neighbor(g, seg.Length());                
                Int32 i0 = na.SegmentosColindantes.Add(seg);
                gAreaAdyacentes.Add(na);
               }
               else
               {
                Neighbor na = new Neighbor(g,aux.Length());                
                Int32 i0 = na.SegmentosColindantes.Add(aux);
                gAreaAdyacentes.Add(na);               
               }              

              }
              // Returns after the first common area; further areas in collection1 are not
              // examined.
              return true;
             }
            }
            return bRet;
        }
        

        /// <summary>
        /// Compares segment a with candidates from gAreavertices.Overlapping that belong to areas
        /// other than AREA and are longer than the tolerance. The shared piece depends on which
        /// endpoints lie within tolerance of the other segment: all of a, all of soa, or a piece
        /// from an endpoint of one to an endpoint of the other. A piece of nonzero length is
        /// recorded against soa's area through Isassociate.
        /// </summary>
        private bool CheckSegment(GSegment a)
        {
            bool bRet = false;
            XBox xb = a.XBox;
            xb.Inflate(dTolerance);
            ArrayList al = gAreavertices.Overlapping(a);
            for (int i =0; i < al.Count ; i++)
            {
                SegmentOfArea soa = (SegmentOfArea)al[i];
                GSegment gSegment=null;
                if (soa.AREA.PK != AREA.PK)
                {
                    // Indexed segments no longer than the tolerance are ignored, so near-point
                    // slivers do not count as contact.
                    if (soa.Length2()  > dTolerance2 )
                    {
                        // Example with dTolerance2 0.01: a=(0,0)-(2,0) and soa=(1,0)-(3,0) fail
                        // the first two tests, but soa.P0 lies on a and a.P1 lies on soa, so the
                        // third case yields (1,0)-(2,0).
                        if (soa.Distance2(a.P0) <= dTolerance2 && soa.Distance2(a.P1) <= dTolerance2)
                        {
                            gSegment = new GSegment(a.P0, a.P1);
                        }
                        else if (a.Distance2(soa.P0) <= dTolerance2 && a.Distance2(soa.P1) <= dTolerance2)
                        {
                            gSegment = new GSegment(soa.P0, soa.P1);
                        }
                        else if (a.Distance2(soa.P0) <= dTolerance2 && soa.Distance2(a.P1) <= dTolerance2)
                        {
                            gSegment = new GSegment(soa.P0, a.P1);
                        }
                        else if (a.Distance2(soa.P1) <= dTolerance2 && soa.Distance2(a.P0) <= dTolerance2)
                        {
                            gSegment = new GSegment(a.P0, soa.P1);
                        }
                        if (gSegment != null)
                        {
                            // Drops pieces whose chosen endpoints coincide.
                            if (gSegment.P0.Distance2(gSegment.P1) > 0)
                            {
                                // Passing soa.AREA twice makes it the common area, so the piece is
                                // added to that area's Neighbor entry.
                                Isassociate(soa.AREA, soa.AREA, gSegment);
                            }
                        }
                    }
                }
            }
            return bRet;          
        }
	}
}
