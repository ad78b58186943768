/*
 * Pairs an arc with an end index (nodo) as one element of a polygon outline. The copy constructor
 * shares the same XArco instance instead of copying it.
 */
namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    // Elementos del contorno de un polígono (nodo y arco)
    public class XArcPol {

        // el via
        public XArcPol() { }

        // inicializar por valor
        public XArcPol(int inv, XArco pA) {
            nodo = inv;
            arco = pA;
        }

        // inicializar por copia
        public XArcPol(XArcPol ap) {
            nodo = ap.nodo;
            arco = ap.arco;
        }

        public int Nodo { get { return nodo; } }

        public XArco Arco { get { return arco; } }

        void Invierte() {
        }

        bool Concatena(XArcPol ap) {
            return false;
        }

        bool ContienePto(XPunto p) {
            return false;
        }

        XPunto UltimoPto() {
            return null;
        }

        XPunto PrimerPto() {
            return null;
        }

        double Area() {
            // Negating for nodo 1 gives the value the arc would have with its points reversed,
            // because XArco's trapezoid sum changes sign under reversal.
            if (nodo == 1) {
                return -arco.Area;
            }
            return arco.Area;
        }

        double Longitud() {
            return arco.Long;
        }

        int nodo;
        XArco arco;
    }
}
