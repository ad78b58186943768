/*
 * An axis-aligned box with corners X1,Y1 and X2,Y2, plus containment and overlap tests that assume
 * X1 <= X2 and Y1 <= Y2; the single-point constructor gives a zero-size box.
 */
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    public class XCaja : XPt {

        public XCaja() {
        }

        public XCaja(XPt pt) : this(pt, pt) {
        }

        public XCaja(XPt pt1, XPt pt2) : this(pt1.X, pt1.Y, pt2.X, pt2.Y) {
        }

        public XCaja(double x1, double y1, double x2, double y2) {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }

        public double X1 { get; protected set; }
        public double Y1 { get; protected set; }
        public double X2 { get; protected set; }
        public double Y2 { get; protected set; }
        public DoubleBox Envelope { get; set; }

        public override string ToString() {
            return "X1: " + X1 + ", X2: " + X2 + " , Y1: " + Y1 + " , Y2: " + Y2;
        }

        public bool Contiene(XPt p) {
            // Edges are inclusive, so box (0,0)-(2,2) contains (2,1); Solapa likewise treats boxes
            // that only touch as overlapping.
            return !(p.X > X2 || p.X < X1 || p.Y > Y2 || p.Y < Y1);
        }

        public bool Solapa(XCaja r) {
            return !(X2 < r.X1 || X1 > r.X2 || Y2 < r.Y1 || Y1 > r.Y2);
        }
    }
}
