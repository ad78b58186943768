/*
 * Adds a list of label texts to a polygon-outline element; the default and value constructors
 * start with an empty list.
 */
using System.Collections.Generic;

namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    public class XArcPolPL : XArcPol
    {
        // el via
        public XArcPolPL() {
        }

        // inicializar por valor
        public XArcPolPL(int inv, XArco pA)
            : base(inv, pA)
        {
        }

        // inicializar por copia
        public XArcPolPL(XArcPolPL ap) : base(ap.Nodo, ap.Arco) {
            // Copies the list but not the XTexto objects, which stay shared; a null list stays
            // null.
            m_lpEtiq = ap.LpEtiq == null ? null : new List<XTexto>(ap.LpEtiq);
        }

        public List<XTexto> LpEtiq {
            get { return m_lpEtiq; }
            set { m_lpEtiq = value; }
        }

        List<XTexto> m_lpEtiq = new List<XTexto>();
    }
}
