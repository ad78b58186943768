/*
 * An enclosure polygon that owns its islands and its labels and takes its theme from its map.
 * Recalculating saves it, lets the base polygon compute its values, flags it when any arc's layer
 * has Etiq set, and adds each island's area and perimeter to its own. Its interior point comes
 * from a horizontal scan across the outer ring and all islands, taking the middle of the widest
 * inside stretch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    public class XRecin : XPolig
    {
        public XRecin(XMapa mapa)
        {
            ListIslas = new List<XIsla>();
            ListEtiq = new List<XTexto>();
            Mapa = mapa;
        }

        /// <summary>
        /// Creates the label on the theme's label layer, reindexes it and links it back to this
        /// enclosure before storing it.
        /// </summary>
        public void PonEtiqueta(string texto, double x, double y)
        {
            XTexto tex = new XTexto(Mapa, Tema.CapaEtiq, new XPunto(x, y), texto);
            tex.ReIndexa();
            tex.Recinto = this;
            ListEtiq.Add(tex);
        }

        public bool Etiq { get; set; }//-> indica que el recinto tiene alguna etiqueta sensible

        public List<XTexto> ListEtiq { get; set; }

        public List<XIsla> ListIslas { get; set; }

        /// <summary>
        /// Reads the base polygon data, then a 32-bit theme ID that must be a key of Mapa.Temas,
        /// mirroring WriteTo's order.
        /// </summary>
        internal void ReadFrom(BinaryReader br)
        {
            base.ReadFrom(br);

            Int32 id = br.ReadInt32();
            Tema = Mapa.Temas[id];
        }

        internal void WriteTo(BinaryWriter bw)
        {
            base.WriteTo(bw);
            bw.Write(Tema.DdmTema.ID);
        }

        internal override void RecalculaPropiedades()
        {
            Salva(); //Se salva el recinto sin las islas

            base.RecalculaPropiedades();

            Etiq = false;//-> indica que el recinto tiene alguna etiqueta sensible

            foreach (XArcPol arpol in ListArcPol)
                Etiq |= arpol.Arco.Capa.Etiq;

            // Each island is recalculated first so its current area and perimeter are what get
            // added.
            foreach (XIsla isla in ListIslas)
            {
                isla.RecalculaPropiedades();
                Area += isla.Area;
                Perim += isla.Perim;
            }
        }

        public XPunto Centroide()
        {
            List<XPolig> poligs = new List<XPolig>() {this};
            foreach (XIsla isla in ListIslas)
                poligs.Add(isla);

            return Centroide(poligs);
        }

        /// <summary>
        /// Crosses the line y = Centro.Y with every edge of every polygon and sorts the crossing x
        /// values. It pairs the crossings into inside stretches and returns the middle of the
        /// widest one, keeping the original Y.
        /// </summary>
        private XPunto Centroide(IEnumerable<XPolig> poligs)
        {
            SortedList<double, double> bufferIntersecciones = new SortedList<double, double>();

            XPunto pCentroide = Centro;

            //recorre las lineas del poligono
            double yCentral = pCentroide.Y;

            foreach (XPolig poli in poligs){

                List<XPunto> puntosDelPoligono = poli.GetPoints();

                double xAnterior = puntosDelPoligono[0].X;
                double yAnterior = puntosDelPoligono[0].Y;
            
                            // Only consecutive points in the list form edges; no edge from the
                            // last point back to the first is tested.
                            for (int iP = 1; iP < puntosDelPoligono.Count; iP++)
				{
                    double xActual = puntosDelPoligono[iP].X;
                    double yActual = puntosDelPoligono[iP].Y;

                    //corregimos si las coordenadas son iguales a la de la linea central para no pasar por el vertice
                    if (Math.Abs(yCentral - yActual) < 1E-06 || Math.Abs(yCentral - yAnterior) < 1E-06)
                        yCentral += 1E-06;

                    //vemos si hay intersección entre la primera coordenada y la segunda con la linea central
                    if ((yCentral - yAnterior) * (yCentral - yActual) <= 0)
                    {
                        //calculamos el X de esa intersección
                        double r = (yCentral - yAnterior) / (yActual - yAnterior);
                        double xInterseccion = xAnterior + r * (xActual - xAnterior);
                        //agregamos al sortedlist
                        bufferIntersecciones.Add(xInterseccion, 0);
                    }
                        
                    xAnterior = xActual;
                    yAnterior = yActual;
                }
            }

            //recorrer el sortedlist y buscar el mayor intervalo
            double xmax = 0;

            // Each inside stretch needs an entry and an exit, so an odd count throws. E.g. a 0..10
            // square with a 4..6 hole at y=5 gives 0,4,6,10 and two stretches of width 4. The
            // strict test keeps the first, so X = 2. SortedList.Add also throws if two crossings
            // share an x.
            if (bufferIntersecciones.Count % 2 == 0)
            {
                double[] bufferInterseccionesArray = bufferIntersecciones.Keys.ToArray();
                for (int i = 0; i < bufferIntersecciones.Count; i += 2)
                {
                    double x1 = bufferInterseccionesArray[i];
                    double x2 = bufferInterseccionesArray[i + 1];

                    double xdiff = x2 - x1;

                    if (xdiff > xmax)
                    {
                        pCentroide.X = x1 + xdiff / 2;
                        xmax = xdiff;
                    }
                }
            }
            else
                throw new Exception("ERROR calculando centroide: Debe reparar topología");

            return pCentroide;
        }
    }
}
