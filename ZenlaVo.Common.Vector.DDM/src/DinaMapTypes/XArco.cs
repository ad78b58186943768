/*
 * Represents an arc as an ordered point list, the layer it belongs to, and polygons attached at
 * index 0 and 1. ReadFrom and WriteTo handle the base entity fields, then the layer ID, then the
 * x,y pairs. Reading needs Mapa, set by the constructor, to resolve the layer ID.
 * RecalculaPropiedades derives the bounding box, length and signed area from the points. ErrorNodo
 * checks one end point against the arcs returned by the layer's Nodo.
 */
using System;
using System.Collections.Generic;

namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    public class XArco : XEntidad {

        XCapa capa;

        public XArco(XMapa mapa) {
            Mapa = mapa;
            ListPoints = new List<XPunto>();
            // Two lists indexed by nodo 0 and 1; PoligonoAdyacente reads ListPolig[nodo], so any
            // other index throws.
            ListPolig = new List<XPolig>[] { new List<XPolig>(), new List<XPolig>() };
        }

        public List<XPunto> Points { get { return ListPoints; } }

        public XPunto PrimerPunto {
            // PrimerPunto and UltimoPunto throw ArgumentOutOfRangeException when the point list is
            // empty.
            get { return ListPoints[0]; }
        }

        public XPunto UltimoPunto {
            get { return ListPoints[ListPoints.Count - 1]; }
        }

        public double Area { get; private set; }

        public double Long { get; private set; }

        public XCapa Capa {
            get {
                return capa;
            }
            set {
                Salva();
                capa = value;
            }
        }

        public List<XPunto> ListPoints { get; private set; }

        public List<XPolig>[] ListPolig { get; private set; }

        public XPoliLinea PoliLinea { get; set; }

        internal void ReadFrom(System.IO.BinaryReader br) {
            
            base.ReadFrom(br);

            int idCapa = br.ReadInt32();
            // Assigns the field directly instead of going through the Capa setter.
            capa = Mapa.Capas[idCapa];

            int np = br.ReadInt32();
            // The list is replaced rather than appended to, so any points already held are dropped
            // before the np points are read.
            ListPoints = new List<XPunto>(np);
            for (int j = 0; j < np; j++) {
                double x = br.ReadDouble();
                double y = br.ReadDouble();
                XPunto p = new XPunto(x, y);
                Inserta(p);
            }
        }

        internal void WriteTo(System.IO.BinaryWriter bw) {

            base.WriteTo(bw);
            
            bw.Write(capa.ID);

            bw.Write(ListPoints.Count);
            foreach (XPunto p in ListPoints) {
                bw.Write(p.X);
                bw.Write(p.Y);
            }
        }

        void Inserta(XPunto p) {
            Salva();
            ListPoints.Add(p);
        }

        public void Vacia() {
            Salva();
            ListPoints.Clear();
        }

        public int IndexOfPoint(XPunto pt) {
            for (int i = 0; i < ListPoints.Count; i++) {
                if (pt.Equals(ListPoints[i])) {
                    return i;
                }
            }
            return -1;
        }

        internal override void RecalculaPropiedades() {
            // With no points, the old box, length and area are left as they were.
            if (ListPoints.Count < 1) {
                return;
            }
            Salva();
            Long = 0;
            Area = 0;
            XPunto q = null;
            foreach (XPunto p in ListPoints) {
                if (q == null) {
                    X1 = X2 = p.X;
                    Y1 = Y2 = p.Y;
                } else {
                    Extiende(p);
                    XPunto d = p - q;
                    Long += d.Modulo;
                    // Trapezoid term for one segment; summed over the arc it gives a signed area
                    // that changes sign if the points are reversed. Example: going from (0,1) to
                    // (2,3) adds 2*4/2 = 4 to Area and the Modulo of (2,2) to Long.
                    Area += (p.X - q.X) * (q.Y + p.Y) / 2;
                }
                q = p;
            }
        }

        public XPolig PoligonoAdyacente(XTema tema, int nodo) {
            foreach (XPolig p in ListPolig[nodo]) {
                if (p.Tema == tema) {
                    return p;
                }
            }
            return null;
        }

        public bool ErrorNodo(int nodo, XTema pM) {
            int n = 0;
            // nodo 0 tests the last point and any other value tests the first. Ends of returned
            // arcs that fall inside the XRect built around that point with 0.000001 are counted,
            // only for layers in pM when pM is given, and fewer than two counts as an error.
            XPunto q = nodo != 0 ? PrimerPunto : UltimoPunto;
            XRect r = new XRect(q, 0.000001);
            List<XArco> la = Capa.Nodo(q);
            for (int i = la.Count - 1; i >= 0; i--) {
                XArco a = la[i];
                if (pM == null || pM.ContainsCapa(a.capa)) {
                    if (r.Contiene(a.PrimerPunto)) {
                        n++;
                    }
                    if (r.Contiene(a.UltimoPunto)) {
                        n++;
                    }
                }
            }
            return n < 2;
        }

    }
}
