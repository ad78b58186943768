/*
 * Describes one theme (topology kind, name, label layer ID, label field count, colour and style)
 * and serializes it as a fixed sequence of binary fields, which ReadFrom and WriteTo must keep in
 * the same order. The ID is supplied by the constructor and is not stored in the stream.
 */
using System.IO;

namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    public class DdmTema {
        public DdmTema(int id) {
            ID = id;
        }
        
        public int ID { get; private set; }
        public Topologia Topo { get; private set; }
        public string Nombre { get; private set; }
        public int IdCapaEtiq { get; private set; }
        public int NumCamposEtiq { get; private set; }
        public uint ColorTema { get; private set; }
        public int EstiloTema { get; private set; }

        public override string ToString() {
            return Nombre;
        }

        public void ReadFrom(BinaryReader br) {
            // The integer is cast to Topologia without a range check, so an undefined value is
            // kept as it is.
            Topo = (Topologia)br.ReadInt32();
            Nombre = br.ReadString();
            IdCapaEtiq = br.ReadInt32();
            NumCamposEtiq = br.ReadInt32();
            ColorTema = br.ReadUInt32();
            EstiloTema = br.ReadInt32();
        }

        public void WriteTo(BinaryWriter wr) {
            wr.Write((int)Topo);
            wr.Write(Nombre);
            wr.Write(IdCapaEtiq);
            wr.Write(NumCamposEtiq);
            wr.Write(ColorTema);
            wr.Write(EstiloTema);
        }
    }
}
