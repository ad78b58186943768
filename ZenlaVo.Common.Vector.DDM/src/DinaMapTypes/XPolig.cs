/*
 * A polygon base built from an ordered list of arc references, where each reference's Nodo chooses
 * the direction in which the arc is walked. The extent, area and perimeter are derived by
 * combining the arcs.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap;

namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    public class XPolig : XEntidad
    {
        public XTema Tema { get; protected set; }
        public double Perim { get; protected set; }
        public double Area { get; protected set; }

        internal List<XArcPol> ListArcPol { get; private set; }

        public XPolig()
        {
            ListArcPol = new List<XArcPol>();
        }
        public XPolig(XTema pM, List<XArcPol> lap)
        {
            this.ListArcPol = new List<XArcPol>();
        }

        public void Inserta(XArcPol ap)
        {
            ListArcPol.Add(ap);
        }

        /// <summary>
        /// The first arc sets the extent and the rest are merged in with Union. Area and Perim are
        /// plain sums of each arc's Area and Long. With no arcs, both are 0 and the extent is left
        /// unchanged.
        /// </summary>
        internal override void RecalculaPropiedades()
        {
            Area = 0;
            Perim = 0;
            int nap = 0;
            foreach (XArcPol ap in ListArcPol)
            {
                if (nap++ == 0)
                {
                    X1 = ap.Arco.X1;
                    X2 = ap.Arco.X2;
                    Y1 = ap.Arco.Y1;
                    Y2 = ap.Arco.Y2;
                }
                else
                {
                    Union(ap.Arco);
                }
                Area += ap.Arco.Area;
                Perim += ap.Arco.Long;
            }
        }

        public List<XPunto> GetPoints()
        {
            //funcion que retorna todos los puntos de todos los arcos que forman el poligono en el orden correcto teniendo en cuenta el nodo de cada arco.
            List<XPunto> puntos = new List<XPunto>();
            foreach (XArcPol ap in ListArcPol)
            {
                // A nonzero Nodo walks the arc backwards. The points are copied into a new list
                // before Reverse, so the arc's own point order is untouched.
                if (ap.Nodo != 0)
                {
                    List<XPunto> auxpuntos = new List<XPunto>(ap.Arco.Points);
                    auxpuntos.Reverse();
                    puntos.AddRange(auxpuntos);
                }
                else
                {
                    puntos.AddRange(ap.Arco.Points);
                }
            }

            return puntos;
        }


    }
}
