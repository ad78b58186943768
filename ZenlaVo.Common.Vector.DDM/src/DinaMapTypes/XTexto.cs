/*
 * A text label with a layer, an anchor point, text and an angle, plus one link to the enclosure,
 * polyline or arc it belongs to. Setters call Salva before changing a value, and the angle setter
 * caches its sine and cosine. ReadFrom and WriteTo share one field order.
 */
using System;
using System.IO;

namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    public class XTexto : XEntidad
    {
        private XCapa capa;
        protected XEntidad recinto;    // Al ser las JE partes del mismo recinto

        private XPunto punto;
        private string texto;
        private double angulo;

        public XTexto(XMapa mapa)
        {
            Mapa = mapa;
        }

        public XTexto(XMapa mapa, XCapa capa, XPunto punto, string texto)
        {
            Mapa = mapa;
            this.capa = capa;
            this.punto = punto;
            this.texto = texto;
        }

        public override string ToString()
        {
            return texto;
        }

        public string Texto
        {
            get { return texto; }
            set { Salva(); texto = value; }
        }

        public XPunto Punto
        {
            get { return punto; }
            set { Salva(); punto = value; }
        }

        /// <summary>
        /// Removes a half turn whenever the cosine is negative, so Coseno is never negative
        /// afterwards. Angles are not otherwise wrapped; e.g. 300 stays 300.
        /// </summary>
        public double Angulo
        {
            get { return angulo; }
            set
            {
                Salva();
                double ang = Global.Radianes(value);
                Seno = Math.Sin(ang);
                Coseno = Math.Cos(ang);
                angulo = value;
                // E.g. 150 degrees: cos<0, so sine and cosine are negated and the stored angle
                // becomes -30.
                if (Coseno < 0)
                {
                    Coseno = -Coseno;
                    Seno = -Seno;
                    angulo = angulo - 180;
                }
            }
        }

        public double Seno { get; private set; }

        public double Coseno { get; private set; }

        public XCapa Capa
        {
            get { return capa; }
            set { Salva(); capa = value; }
        }

        /// <summary>
        /// Reads fields in WriteTo's order, and the layer ID must be a key of Mapa.Capas. The
        /// Angulo, Texto and Punto setters call Salva, and Angulo recomputes the cached sine and
        /// cosine. The owner link is cleared.
        /// </summary>
        internal void ReadFrom(BinaryReader br)
        {
            base.ReadFrom(br);
            Int32 ix = br.ReadInt32();
            capa = Mapa.Capas[ix];
            X1 = br.ReadDouble(); Y1 = br.ReadDouble();
            X2 = br.ReadDouble(); Y2 = br.ReadDouble();
            Double ang = br.ReadDouble();
            Angulo = ang;
            String txt = br.ReadString();
            Texto = txt;
            Double x = br.ReadDouble(); Double y = br.ReadDouble();
            Punto = new XPunto(x, y);
            Recinto = null;
        }

        internal void WriteTo(BinaryWriter bw)
        {
            base.WriteTo(bw);
            bw.Write(capa.ID);
            bw.Write(X1); bw.Write(Y1);
            bw.Write(X2); bw.Write(Y2);
            bw.Write(Angulo);
            bw.Write(Texto);
            bw.Write(Punto.X); bw.Write(Punto.Y);
        }

        public XPunto P0
        {
            get { return Centro; }
        }

        /// <summary>
        /// Recinto, PoliLinea and Arco share the recinto field; each getter returns it only when it
        /// is of that type, otherwise null.
        /// </summary>
        public XRecin Recinto
        {
            get { return recinto as XRecin; }
            set { recinto = value; }
        }

        public XPoliLinea PoliLinea
        {
            get { return recinto as XPoliLinea; }
            set { Salva(); recinto = value; }
        }

        public XArco Arco
        {
            // Also returns null when the text starts with "#", even if the owner is an arc.
            get { return (!(recinto is XArco) || texto.StartsWith("#")) ? null : recinto as XArco; }
            set { Salva(); recinto = value; }
        }

        /// <summary>
        /// Has the same effect as the Arco setter: it calls Salva, then links the label to the arc.
        /// </summary>
        internal void AtributoDe(XArco arco)
        {// p.e. etiquetados según el campo del recinto poligno del que forma parte
            Salva();
            recinto = arco;
        }
    }
}
