/*
 * Holds one header record and moves it to and from a StreamPag at a fixed byte size. Serialize
 * stages the persisted fields in the shared Writer buffer, WriteTo sends that buffer to Address,
 * and LoadFrom reads HeaderSize bytes into the shared Reader buffer before ReadFrom parses them in
 * the same field order. Fields that Serialize does not write, such as Flags, Address, the markers,
 * Count, Limit, ChangeVersions and SlotIndexes, live only in memory.
 */
using System;

namespace Bratetia.Data {
  public class boxCelda {
    // 1 byte
    internal byte Kind;

    //int 4 bytes
    internal int Start;

    // 4 bytes
    internal int Size;

    internal arrayVersion Versions = new arrayVersion ();
    internal uint Flags;
    internal uint Reference;
    internal uint Checksum, Revision;
    internal ulong Position;
    internal uint Address;// pos en el fichero

    internal byte MarkerA, MarkerB, MarkerC;

    // 8
    internal long Stamp, LastWrite;

    internal int Count, Limit;
    internal static uint HeaderSize () {
      // 33 + 512 + 8 = 553, matching what Serialize writes: 37 bytes of fixed fields, two 2-byte
      // sentinels and the 512-byte version block.
      return 33 + arrayVersion.size + 2 + 2 + 2 + 2;
    }

    internal arrayVersion ChangeVersions = new arrayVersion ();

    private short sentinel = 77;
    internal int[] SlotIndexes = new int[4];

    internal boxCelda () {
      Kind = 0;
    }

    internal void WriteTo (StreamPag b) {
      Serialize (b);
      int b0 = b.writeD (Address, ((System.IO.MemoryStream) b.Writer.BaseStream).GetBuffer (), (int) HeaderSize ());
    }

    internal void Serialize (StreamPag truch) {
      // Truncating the shared stream to 0 makes the record start at byte 0 whatever the stream
      // held before.
      long currentpos = truch.Writer.Seek (0, System.IO.SeekOrigin.Begin);
      ((System.IO.MemoryStream) truch.Writer.BaseStream).SetLength (currentpos);
      truch.Writer.Write (Kind);
      truch.Writer.Write (Start);
      truch.Writer.Write (Size);
      if (Reference == -1) {
        Reference = 0xFFFFFFFFu;
      }
      truch.Writer.Write (Reference);
      truch.Writer.Write (Checksum);
      truch.Writer.Write (Revision);
      truch.Writer.Write (Position);
      truch.Writer.Write (Stamp);
      truch.Writer.Write (sentinel);
      Versions.writev (truch.Writer);
      truch.Writer.Write (sentinel);
    }

    internal void ReadFrom (System.IO.BinaryReader aritran) {
      Kind = aritran.ReadByte ();
      Start = aritran.ReadInt32 ();
      Size = aritran.ReadInt32 ();
      Reference = aritran.ReadUInt32 ();
      if (Reference == -1) {
        Reference = 0xFFFFFFFFu;
      }
      Checksum = aritran.ReadUInt32 ();
      Revision = aritran.ReadUInt32 ();
      Position = aritran.ReadUInt64 ();
      Stamp = aritran.ReadInt64 ();
      sentinel = aritran.ReadInt16 ();
      Versions.read (aritran);
      sentinel = aritran.ReadInt16 ();
    }

    internal void LoadFrom (StreamPag truch, uint donde0) {
      // readD resets truch.Buffer to position 0 and length HeaderSize, so Reader parses from the
      // first byte of the record.
      truch.readD (donde0, ((System.IO.MemoryStream) truch.Reader.BaseStream).GetBuffer (), (int) HeaderSize (), truch.Buffer);
      ReadFrom (truch.Reader);
    }

  }
}
