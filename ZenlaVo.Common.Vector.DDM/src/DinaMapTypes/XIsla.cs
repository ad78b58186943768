/*
 * An island polygon linked to a parent XRecin. After the base polygon fields, its stream record
 * holds the theme ID, which is resolved through Mapa.Temas when read.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    public class XIsla : XPolig
    {

        XRecin padre;

        public XIsla(XMapa mapa) {
            Mapa = mapa;
        }

        public XRecin Padre {
            get {
                return padre;
            }
            set {
                padre = value;
            }
        }

        internal void ReadFrom(System.IO.BinaryReader br) {
            
            base.ReadFrom(br);

            int IDTema = br.ReadInt32();
            try {
                // A missing key is rethrown as a plain Exception that names the ID.
                Tema = Mapa.Temas[IDTema];
            }
            catch (KeyNotFoundException) {
                throw new Exception("No existe el tema con ID " + IDTema);
            }
        }

        internal void WriteTo(System.IO.BinaryWriter bw) {

            base.WriteTo(bw);

            // Writes Tema.DdmTema.ID, which ReadFrom looks up as a key of Mapa.Temas, so the two
            // must agree for the record to read back.
            bw.Write(Tema.DdmTema.ID);
        }

        public void AsignaPadre() {
        }
    }
}
