using Bratetia.Data;

namespace Internals {
  /// <summary>
  /// The ranges file of the caches (".pc"): a count at offset 0, then one fixed-size record a
  /// cache, its creation ticks and its range.
  /// </summary>
  partial class RangeEntry {
    /// <summary>Size of a record.</summary>
    internal static int RecordSize() {
      return 8 + 4 * 4;
    }

    /// <summary>Writes the number of records.</summary>
    internal static void WriteCount(StreamPag sp, short count) {
      sp.writeD(0, System.BitConverter.GetBytes(count), 2);
    }

    /// <summary>Reads the number of records.</summary>
    internal short ReadCount(StreamPag sp) {
      byte[] bytes = new byte[2];
      sp.readD(0, bytes, 2, null);
      return System.BitConverter.ToInt16(bytes, 0);
    }

    /// <summary>Writes this record at pos.</summary>
    internal void Write(uint pos, StreamPag sp) {
      sp.writeD(pos, Index);
      for (short i = 0; i < 4; i++)
        sp.writeD((ulong)(pos + 8 + i * 4), Range.getC(i));
    }

    /// <summary>Reads the record at pos into this one.</summary>
    internal void Read(uint pos, StreamPag sp) {
      Index = sp.readL(pos);
      Range.Set(sp.readD((ulong)(pos + 8)), sp.readD((ulong)(pos + 12)), sp.readD((ulong)(pos + 16)), sp.readD((ulong)(pos + 20)));
    }
  }
}
