/*
 * Describes one layer's display style and reads or writes it to a binary stream in a fixed field
 * order. ReadFrom and WriteTo must stay mirror images: name, three flags, line width and style,
 * four colours, the Lf text metrics and flag bytes, then a face name. The ID comes from the
 * constructor and is never part of the stream, so the caller has to track which record belongs to
 * which ID. The private fields are not exposed but are read and written so a record keeps its byte
 * layout when written back.
 */
using System.IO;

namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    public class DdmCapa {
        public DdmCapa(int id) {
            ID = id;
        }
        
        public int ID { get; private set; }
        public string Nombre { get; private set; }
        public bool Visible { get; private set; }
        public bool FondoLinea { get; private set; }
        public bool FondoTexto { get; private set; }
        public int AnchoLinea { get; private set; }
        public int EstiloLinea { get; private set; }
        public uint ColorLinea { get; private set; }
        public uint ColorTexto { get; private set; }
        public uint ColorFondoLinea { get; private set; }
        public uint ColorFondoTexto { get; private set; }
        public int LfHeight { get; private set; }
        public int LfWidth { get; private set; }
        int lfEscapement;
        int lfOrientation;
        public int LfWeight { get; private set; }
        public byte LfItalic { get; private set; }
        public byte LfUnderline { get; private set; }
        public byte LfStrikeOut { get; private set; }
        byte lfCharSet;
        byte lfOutPrecision;
        byte lfClipPrecision;
        byte lfQuality;
        byte lfPitchAndFamily;
        public string LfFaceName { get; private set; }

        public override string ToString() {
            return Nombre;
        }

        public void ReadFrom(BinaryReader br) {
            // ReadString expects a length-prefixed string, which is the format
            // BinaryWriter.Write(string) produces in WriteTo.
            Nombre = br.ReadString();
            // Each flag is stored as a 32-bit integer; any nonzero value reads as true, and
            // WriteTo writes back only 1 or 0.
            Visible = br.ReadInt32() != 0;
            FondoLinea = br.ReadInt32() != 0;
            FondoTexto = br.ReadInt32() != 0;
            AnchoLinea = br.ReadInt32();
            // The stored width is collapsed to two levels: a value above 3 becomes 2 and anything
            // else, including 0 or negatives, becomes 1. For example, 5 gives 2 and 3 gives 1.
            // WriteTo saves this reduced value, so a read and write cycle does not keep the
            // original width.
            AnchoLinea = AnchoLinea > 3 ? 2 : 1;
            EstiloLinea = br.ReadInt32();
            ColorLinea = br.ReadUInt32();
            ColorTexto = br.ReadUInt32();
            ColorFondoLinea = br.ReadUInt32();
            ColorFondoTexto = br.ReadUInt32();
            LfHeight = br.ReadInt32();
            LfWidth = br.ReadInt32();
            lfEscapement = br.ReadInt32();
            lfOrientation = br.ReadInt32();
            LfWeight = br.ReadInt32();
            LfItalic = br.ReadByte();
            LfUnderline = br.ReadByte();
            LfStrikeOut = br.ReadByte();
            lfCharSet = br.ReadByte();
            lfOutPrecision = br.ReadByte();
            lfClipPrecision = br.ReadByte();
            lfQuality = br.ReadByte();
            lfPitchAndFamily = br.ReadByte();
            LfFaceName = br.ReadString();
        }

        public void WriteTo(BinaryWriter wr) {
            wr.Write(Nombre);
            wr.Write(Visible ? 1 : 0);
            wr.Write(FondoLinea ? 1 : 0);
            wr.Write(FondoTexto ? 1 : 0);
            wr.Write(AnchoLinea);
            wr.Write(EstiloLinea);
            wr.Write(ColorLinea);
            wr.Write(ColorTexto);
            wr.Write(ColorFondoLinea);
            wr.Write(ColorFondoTexto);
            wr.Write(LfHeight);
            wr.Write(LfWidth);
            wr.Write(lfEscapement);
            wr.Write(lfOrientation);
            wr.Write(LfWeight);
            wr.Write(LfItalic);
            wr.Write(LfUnderline);
            wr.Write(LfStrikeOut);
            wr.Write(lfCharSet);
            wr.Write(lfOutPrecision);
            wr.Write(lfClipPrecision);
            wr.Write(lfQuality);
            wr.Write(lfPitchAndFamily);
            wr.Write(LfFaceName);
        }
    }
}
