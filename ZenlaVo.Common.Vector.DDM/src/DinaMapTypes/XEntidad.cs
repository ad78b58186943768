/*
 * Base for map entities: a rectangle with an ID and a position value stored in a binary stream,
 * plus membership in one spatial index chosen by runtime type. ReIndexa recomputes the bounds and
 * replaces the entity's Envelope box in that index. ReadFrom also raises Mapa.IDMAX to the largest
 * ID seen, so Mapa must be set before reading.
 */
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    public class XEntidad : XRect 
    {
        internal int IPos;

        public XEntidad()
        {
        }

        public XEntidad(double x1, double y1, double x2, double y2)
            : base(x1, y1, x2, y2)
        {
        }

        public XMapa Mapa { get; set; }

        public int ID { get; protected set; }
        protected ISpatialIndex m_ix;

        protected void Salva() {

        }

        public void ReIndexa() {

            if (m_ix == null) {
                // The index is resolved once and cached; if the owning layer or theme changes
                // later, m_ix still points at the old index.
                DeterminaIndice();
            }

            // Bounds are recomputed first so that the Envelope built by ixInserta uses current
            // coordinates; the removal uses the stored Envelope object, not the new bounds.
            RecalculaPropiedades();

            // eliminamos de indice antigua
            if (Envelope != null) {
                // After removal Envelope is cleared, so ixInserta inserts the new box
                // and the entity stays in the index.
                m_ix.Remove(Envelope, this);
                Envelope = null;
            }
            ixInserta();
        }

        // inserta el elemento en el indice
        private void ixInserta() {
            if (m_ix == null) {
                DeterminaIndice();
            }
            // actualizamos el objeto de la caja
            if (Envelope == null) {
                Envelope = new DoubleBox(X1, Y1, X2, Y2);
                m_ix.Insert(Envelope, this);
            }
        }

        // desconecta del indice
        private void ixDesconecta() {
            if (m_ix == null) {
                DeterminaIndice(); 
            }
            if (Envelope != null) {
                m_ix.Remove(Envelope, this);
            }
        }

        // determina colección de indice sobre la que actua el elemento
        private void DeterminaIndice() {

            // XArco and XTexto need Capa set and the other types need Tema set. Any type not
            // listed leaves m_ix null, and a later Insert or Remove then throws
            // NullReferenceException.
            if (this is XArco) {
                m_ix =  ((XArco)this).Capa.IxA;
                return;
            }
            if (this is XTexto) {
                m_ix =  ((XTexto)this).Capa.IxT;
                return;
            }

            if (this is XRecin) {
                m_ix = ((XRecin)this).Tema.IxR;
                return;
            }

            if (this is XIsla) {
                m_ix = ((XIsla)this).Tema.IxI;
                return;
            }

            if (this is XPoliLinea) {
                m_ix = ((XPoliLinea)this).Tema.IxP;
                return;
            }
        }

        internal virtual void RecalculaPropiedades() {
        }

        internal void ReadFrom(System.IO.BinaryReader br) {
            
            ID = br.ReadInt32();
            IPos = br.ReadInt32();

            if (ID > Mapa.IDMAX) {
                Mapa.IDMAX = ID;
            }
        }

        internal void WriteTo(System.IO.BinaryWriter bw) {

            bw.Write(ID);
            bw.Write(IPos);
        }
    }
}
