/*
 * An axis-aligned rectangle kept with X1 ≤ X2 and Y1 ≤ Y2; constructors and offsets pass corners
 * through AsignaEsquinas to hold that order. Other members grow, clip, move or recentre the box in
 * place. Some compute corners and bounds of the same box rotated about the middle of its bottom
 * edge. Corta clips a segment against the box by rewriting the segment's endpoints.
 */
using System;
using System.Collections.Generic;

namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    public class XRect : XCaja
    {
        public XRect()
        { }

        public XRect(double xa, double ya, double xb, double yb)
        {
            AsignaEsquinas(xa, ya, xb, yb);
        }

        public XRect(XPunto p1, XPunto p2)
        {
            AsignaEsquinas(p1.X, p1.Y, p2.X, p2.Y);
        }

        public XRect(XPunto p)
        {
            AsignaEsquinas(p.X, p.Y, p.X, p.Y);
        }

        public XRect(XPunto p, double tol)
        {
            AsignaEsquinas(p.X-tol, p.Y-tol, p.X + tol, p.Y + tol);
        }

        /// <summary>
        /// Copies corners as they are, without reordering them.
        /// </summary>
        public XRect(XRect r)
        {
            X1 = r.X1;
            Y1 = r.Y1;
            X2 = r.X2;
            Y2 = r.Y2;
        }

        public XPunto P1
        {
            get { return new XPunto(X1, Y1); }
        }

        public XPunto P2
        {
            get { return new XPunto(X2, Y2); }
        }

        public XPunto PA
        {
            get { return new XPunto(X1, Y2); }
        }

        public XPunto PB
        {
            get { return new XPunto(X2, Y1); }
        }

        /// <summary>
        /// Sorts each pair so the smaller value goes to X1 or Y1, whatever order the caller used.
        /// </summary>
        private void AsignaEsquinas(double xa, double ya, double xb, double yb)
        {
            if (xa < xb)
            { X1 = xa; X2 = xb; }
            else
            { X1 = xb; X2 = xa; }

            if (ya < yb)
            { Y1 = ya; Y2 = yb; }
            else
            { Y1 = yb; Y2 = ya; }
        }

        public double Ancho
        {
            get { return X2 - X1; }
        }

        public double Alto
        {
            get { return Y2 - Y1; }
        }

        public XPunto Centro
        {
            get { return new XPunto(X1 + Ancho / 2, Y1 + Alto / 2); }
        }

        /// <summary>
        /// A negative distance shrinks the box, and past zero the corners swap. E.g. X 0..2 with
        /// Offset(-3) gives 3 and −1, which is stored as −1..3.
        /// </summary>
        public void Offset(double dist)
        {
            AsignaEsquinas(X1 - dist, Y1 - dist, X2 + dist, Y2 + dist);
        }

        public void Offset(double dx, double dy)
        {
            AsignaEsquinas(X1 - dx, Y1 - dy, X2 + dx, Y2 + dy);
        }

        public void Union(XRect r)
        {
            if (r.X1 < X1) X1 = r.X1;
            if (r.Y1 < Y1) Y1 = r.Y1;
            if (r.X2 > X2) X2 = r.X2;
            if (r.Y2 > Y2) Y2 = r.Y2;
        }

        /// <summary>
        /// Clips this box to r in place; when they do not overlap, it returns false and leaves this
        /// box unchanged.
        /// </summary>
        public bool Interseccion(XRect r)
        {
            if (!Solapa(r)) return false;
            
            if (X1 < r.X1) X1 = r.X1;
            if (Y1 < r.Y1) Y1 = r.Y1;
            if (X2 > r.X2) X2 = r.X2;
            if (Y2 > r.Y2) Y2 = r.Y2;

            return true;
        }

        public void Extiende(XPunto p)
        {
            if (p.X < X1) X1 = p.X;
            if (p.Y < Y1) Y1 = p.Y;
            if (p.X > X2) X2 = p.X;
            if (p.Y > Y2) Y2 = p.Y;
        }

        /// <summary>
        /// The two values are handled as a point's coordinates to include, not as offsets.
        /// </summary>
        public void Extiende(double dx, double dy)
        {
            if (dx < X1) X1 = dx;
            if (dy < Y1) Y1 = dy;
            if (dx > X2) X2 = dx;
            if (dy > Y2) Y2 = dy;
        }

        public void Desplaza(XPunto v)
        {
            X1 += v.X; X2 += v.X; Y1 += v.Y; Y2 += v.Y;
        }

        public void Situa(XPunto p)
        {
            double w2 = Ancho / 2;
            double h2 = Alto / 2;

            X1 = p.X - w2; X2 = p.X + w2;
            Y1 = p.Y - h2; Y2 = p.Y + h2;
        }

        /// <summary>
        /// Takes p as the middle of the bottom edge and rotates the w×h box about it by ang. The
        /// box becomes the bounds of the four rotated corners. E.g. w=4, h=2, p=(0,0), ang=90 gives
        /// corners (0,−2), (−2,2), (0,2), (−2,−2), so the box is −2..0 by −2..2.
        /// </summary>
        public void Girar(XPunto p, double ang)
        {
            if (ang == 0) return;

            double w = Ancho; double h = Alto;
            double s = Math.Sin(Global.Radianes(ang));
            double c = Math.Cos(Global.Radianes(ang));

            XPunto pa = new XPunto(p.X - w / 2 * c, p.Y - w / 2 * s);
            XPunto pb = new XPunto(p.X - h * s + w / 2 * c, p.Y + h * c + w / 2 * s);
            XPunto pc = new XPunto(p.X + w / 2 * c, p.Y + w / 2 * s);
            XPunto pd = new XPunto(p.X - h * s - w / 2 * c, p.Y + h * c - w / 2 * s);

            // The first two corners seed a normalised box and the other two extend it.
            AsignaEsquinas(pa.X, pa.Y, pb.X, pb.Y);
            Extiende(pd); Extiende(pc);
        }

        /// <summary>
        /// This and the three methods below return the current corner, ignoring p, when ang is 0.
        /// Otherwise they use the same rotated corner formulas as Girar.
        /// </summary>
        public XPunto PuntoInferiorIzquierdo(XPunto p, double ang)
        {
            if (ang == 0) return new XPunto(X1, Y1);

            double w = Ancho;
            double s = Math.Sin(Global.Radianes(ang));
            double c = Math.Cos(Global.Radianes(ang));

            return new XPunto(p.X - w / 2 * c, p.Y - w / 2 * s);
        }

        public XPunto PuntoInferiorDerecho(XPunto p, double ang)
        {
            if (ang == 0) return new XPunto(X2, Y1);

            double w = Ancho;
            double s = Math.Sin(Global.Radianes(ang));
            double c = Math.Cos(Global.Radianes(ang));

            return new XPunto(p.X + w / 2 * c, p.Y + w / 2 * s);
        }

        public XPunto PuntoSuperiorIzquierdo(XPunto p, double ang)
        {
            if (ang == 0) return new XPunto(X1, Y2);

            double w = Ancho; double h = Alto;
            double s = Math.Sin(Global.Radianes(ang));
            double c = Math.Cos(Global.Radianes(ang));

            return new XPunto(p.X - h * s - w / 2 * c, p.Y + h * c - w / 2 * s);
        }

        public XPunto PuntoSuperiorDerecho(XPunto p, double ang)
        {
            if (ang == 0) return new XPunto(X2, Y2);

            double w = Ancho; double h = Alto;
            double s = Math.Sin(Global.Radianes(ang));
            double c = Math.Cos(Global.Radianes(ang));

            return new XPunto(p.X - h * s + w / 2 * c, p.Y + h * c + w / 2 * s);
        }

        /// <summary>
        /// Clips s to the box by overwriting its endpoints and returns whether any part lies
        /// inside. A segment wholly inside returns true untouched.
        /// </summary>
        public bool Corta(XSegmento s)
        {
            XRect r = new XRect(s.P1, s.P2);

            //Comprobamos que se solapan como rectángulo
            if (!Solapa(r)) return false;

            //Comprobamos si contiene al segmento totalmente
            if (Contiene(r)) return true;

            SortedList<double, XPunto> sort = new SortedList<double, XPunto>();

            //Hallamos las cuatro intersecciones de la recta con los lados
            double k = 0;
            double dx = s.P2.X - s.P1.X;
            double dy = s.P2.Y - s.P1.Y;

            // Sides are visited bottom, right, top, left. A hit counts only for 0<t<1 and strictly
            // between the side's ends, so hits exactly at corners are skipped.
            for (int i = 0; i < 4; i++)
            {
                if (i == 0) k = Y1;
                else if (i == 1) k = X2;
                else if (i == 2) k = Y2;
                else if (i == 3) k = X1;

                if (i == 0 || i == 2)
                {
                    if (dy == 0) continue; // son paralelas

                    double t = (k - s.P1.Y) / dy;
                    double x = s.P1.X + t * dx;

                    if (t > 0 && t < 1 && x > X1 && x < X2) sort.Add(t, new XPunto(x, k));
                }
                else
                {
                    if (dx == 0) continue; // son paralelas

                    double t = (k - s.P1.X) / dx;
                    double y = s.P1.Y + t * dy;

                    if (t > 0 && t < 1 && y > Y1 && y < Y2) sort.Add(t, new XPunto(k, y));
                }
            }

            int n = sort.Count;
            // With one hit, an endpoint inside keeps its place and the other endpoint becomes the
            // hit. E.g. box 0..10 and segment (−5,5)-(5,5) hit the left side at t=0.5, so P1
            // becomes (0,5).
            if (n == 1) //Sólo ha tocado en un punto
            {
                if (Contiene(s.P1))
                    s.P2 = sort.Values[0];
                else if (Contiene(s.P2))
                    s.P1 = sort.Values[0];
                return true;
            }
            // Hits are ordered by t, so P1 becomes the entry point and P2 the exit.
            if (n == 2)
            {
                s.P1 = sort.Values[0];
                s.P2 = sort.Values[1];
                return true;
            }

            return false;
        }
    }
}
